/*
 * Declares an interface that reports product information, returning resource ids as uint and texts
 * as BSTR, each with its HRESULT as an int.
 */
using System.Runtime.InteropServices;

namespace ObroVik.Projects.Common {
  [ComImport]
  [Guid("098FCA58-5F42-11D3-8BDC-00C04F8EC28C")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  internal interface IVsInstalledProduct
  {
    [PreserveSig]
    int IdBmpSplash(out uint pIdBmp);

    [PreserveSig]
    int OfficialName([MarshalAs(UnmanagedType.BStr)] out string pbstrName);

    [PreserveSig]
    int ProductID([MarshalAs(UnmanagedType.BStr)] out string pbstrPID);

    [PreserveSig]
    int ProductDetails([MarshalAs(UnmanagedType.BStr)] out string pbstrProductDetails);

    [PreserveSig]
    int IdIcoLogoForAboutbox(out uint pIdIco);
  }
}
