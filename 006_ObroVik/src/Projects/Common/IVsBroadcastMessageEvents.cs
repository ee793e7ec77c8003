/*
 * Declares an IUnknown-based callback whose OnBroadcastMessage receives a message code with two
 * pointer-sized arguments and returns an HRESULT as an int.
 */
using System;
using System.Runtime.InteropServices;

namespace ObroVik.Projects.Common {
  [ComImport]
  [Guid("FC5EF273-DCE3-4DBB-AEE3-F54F91F00286")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  internal interface IVsBroadcastMessageEvents
  {
    [PreserveSig]
    int OnBroadcastMessage([In] uint msg, [In] IntPtr wParam, [In] IntPtr lParam);
  }
}
