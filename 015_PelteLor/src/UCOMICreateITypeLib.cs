// The ICreateTypeLib COM interface (oaidl.h) under the name TypelibExporter casts the exported
// type library to, to save it. Only SaveAllChanges is called; the slots before it keep the vtable.
using System;
using System.Runtime.InteropServices;

namespace PelteLor
{
    [ComImport, Guid("00020406-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface UCOMICreateITypeLib
    {
        void CreateTypeInfo();
        void SetName();
        void SetVersion();
        void SetGuid();
        void SetDocString();
        void SetHelpFileName();
        void SetHelpContext();
        void SetLcid();
        void SetLibFlags();
        void SaveAllChanges();
    }
}
