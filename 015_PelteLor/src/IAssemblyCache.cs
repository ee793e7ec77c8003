// The fusion (assembly cache) COM interfaces that GACInstall calls, declared as fusion.h defines
// them. Only the methods GACInstall calls are declared, plus the vtable slots before them.
using System;
using System.Runtime.InteropServices;

namespace PelteLor
{
    /// <summary>
    /// Every method here is PreserveSig, so each returns its HRESULT as an int instead of throwing,
    /// and the caller must check it. Declaration order is the native vtable order, so reordering or
    /// inserting a method makes calls land on the wrong native slot.
    /// </summary>
    [ComImport, Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAssemblyCache
    {
        /// <summary>
        /// pRefData is a raw pointer, so the caller builds that structure's memory (or passes
        /// IntPtr.Zero) and owns it for the call.
        /// </summary>
        [PreserveSig]
        int UninstallAssembly(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName, IntPtr pRefData, out uint pulDisposition);

        [PreserveSig]
        int QueryAssemblyInfo(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName, IntPtr pAsmInfo);

        [PreserveSig]
        int CreateAssemblyCacheItem(uint dwFlags, IntPtr pvReserved, out IntPtr ppAsmItem, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName);

        [PreserveSig]
        int CreateAssemblyScavenger(out IntPtr ppAsmScavenger);

        [PreserveSig]
        int InstallAssembly(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszManifestFilePath, IntPtr pRefData);
    }

    /// <summary>
    /// Declared with no members, so it can be held or passed as a reference, but no method can be
    /// called through it.
    /// </summary>
    [ComImport, Guid("CD193BC0-B4BC-11d2-9833-00C04FC31D2E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAssemblyName
    {
    }

    [ComImport, Guid("56b1a988-7c0c-4aa2-8639-c3eb5a90226f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IInstallReferenceEnum
    {
        /// <summary>
        /// The item comes back through the out parameter only when the returned HRESULT allows it.
        /// </summary>
        [PreserveSig]
        int GetNextInstallReferenceItem(out IInstallReferenceItem ppRefItem, uint dwFlags, IntPtr pvReserved);
    }

    [ComImport, Guid("582dac66-e678-449f-aba6-6faaec8a9394"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IInstallReferenceItem
    {
    }
}
