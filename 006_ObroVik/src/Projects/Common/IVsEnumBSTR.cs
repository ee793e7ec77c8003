/*
 * Declares a COM enumerator of BSTR strings. Each method returns its HRESULT as an int instead of
 * throwing.
 */
using System.Runtime.InteropServices;

namespace ObroVik.Projects.Common {
  [ComImport]
  [Guid("A0A9C2B0-95A3-4819-ADA3-5BD9756BBD36")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  internal interface IVsEnumBSTR
  {
    /// <summary>
    /// Writes up to celt strings into rgelt, which must hold at least celt slots, and reports in
    /// pceltFetched how many were actually written.
    /// </summary>
    [PreserveSig]
    int Next([In] uint celt, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.BStr, SizeParamIndex = 0)] [Out] string[] rgelt, out uint pceltFetched);

    [PreserveSig]
    int Skip([In] uint celt);

    [PreserveSig]
    int Reset();

    [PreserveSig]
    int Clone([MarshalAs(UnmanagedType.Interface)] out IVsEnumBSTR ppEnum);

    [PreserveSig]
    int GetCount(out uint pceltCount);
  }
}
