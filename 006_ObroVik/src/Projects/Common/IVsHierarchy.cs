/*
 * Declares a native hierarchy interface called through vtable slots in declaration order, with
 * each method returning its HRESULT as an int for the caller to check. Unused0 through Unused4
 * keep the later slots lined up with the native layout.
 */
using System;
using System.Runtime.InteropServices;

namespace ObroVik.Projects.Common {
  [ComImport]
  [Guid("59B2D1D0-5DB0-4F9F-9609-13F0168516D6")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [ComConversionLoss]
  [ComVisible(false)]
  public interface IVsHierarchy
  {
    [PreserveSig]
    int SetSite([MarshalAs(UnmanagedType.Interface)] [In] IServiceProvider psp);

    [PreserveSig]
    int GetSite([MarshalAs(UnmanagedType.Interface)] out IServiceProvider ppSP);

    [PreserveSig]
    int QueryClose(out int pfCanClose);

    [PreserveSig]
    int Close();

    /// <summary>
    /// Items are addressed by a uint itemid and properties by an int propid. GetProperty and
    /// SetProperty carry the value as a VARIANT.
    /// </summary>
    [PreserveSig]
    int GetGuidProperty([In] uint itemid, [In] int propid, out Guid pguid);

    [PreserveSig]
    int SetGuidProperty([In] uint itemid, [In] int propid, [In] ref Guid rguid);

    [PreserveSig]
    int GetProperty([In] uint itemid, [In] int propid, [MarshalAs(UnmanagedType.Struct)] out object pvar);

    [PreserveSig]
    int SetProperty([In] uint itemid, [In] int propid, [In] [MarshalAs(UnmanagedType.Struct)] object var);

    /// <summary>
    /// The nested hierarchy comes back as a raw IntPtr. Following COM rules, the caller owns that
    /// reference and must release it with Marshal.Release once done, and should check the returned
    /// HRESULT before using the pointer.
    /// </summary>
    [PreserveSig]
    int GetNestedHierarchy([In] uint itemid, [In] ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested);

    [PreserveSig]
    int GetCanonicalName([In] uint itemid, [MarshalAs(UnmanagedType.BStr)] out string pbstrName);

    [PreserveSig]
    int ParseCanonicalName([In] [MarshalAs(UnmanagedType.LPWStr)] string pszName, out uint pitemid);

    [PreserveSig]
    int Unused0();

    /// <summary>
    /// Keep the returned cookie: it is what UnadviseHierarchyEvents takes to detach the same sink.
    /// </summary>
    [PreserveSig]
    int AdviseHierarchyEvents([In] [MarshalAs(UnmanagedType.Interface)] IVsHierarchyEvents pEventSink, out uint pdwCookie);

    [PreserveSig]
    int UnadviseHierarchyEvents([In] uint dwCookie);

    [PreserveSig]
    int Unused1();

    [PreserveSig]
    int Unused2();

    [PreserveSig]
    int Unused3();

    [PreserveSig]
    int Unused4();
  }
}
