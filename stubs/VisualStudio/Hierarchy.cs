// Stand-in for a project's hierarchy in Visual Studio (IVsHierarchy), the member the registrar calls:
// the automation object (EnvDTE.Project) of the hierarchy's root.
// Called members only; the rest throw NotImplementedException.
using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudio.Stubs
{
    public class Hierarchy : IVsHierarchy
    {
        private const uint VSITEMID_ROOT = 0xFFFFFFFE;
        private readonly EnvDTE.Project project;

        public Hierarchy(EnvDTE.Project project)
        {
            this.project = project;
        }

        public int GetProperty(uint itemid, int propid, out object pvar)
        {
            pvar = null;
            // Only the root item's ExtObject is answered, and any other item or property gives
            // E_NOTIMPL. A real project hierarchy also answers properties such as the name and
            // caption, and items below the root.
            if (itemid != VSITEMID_ROOT || propid != (int)__VSHPROPID.VSHPROPID_ExtObject)
                return unchecked((int)0x80004001);
            pvar = project;
            return 0;
        }

        // Not called by the product: the real Visual Studio object would answer these.
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.SetSite(global::Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.GetSite(out global::Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.QueryClose(out int pfCanClose) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.Close() { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.GetGuidProperty(uint itemid, int propid, out global::System.Guid pguid) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.SetGuidProperty(uint itemid, int propid, ref global::System.Guid rguid) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.SetProperty(uint itemid, int propid, object var) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.GetNestedHierarchy(uint itemid, ref global::System.Guid iidHierarchyNested, out global::System.IntPtr ppHierarchyNested, out uint pitemidNested) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.GetCanonicalName(uint itemid, out string pbstrName) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.ParseCanonicalName(string pszName, out uint pitemid) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.Unused0() { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.AdviseHierarchyEvents(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchyEvents pEventSink, out uint pdwCookie) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.UnadviseHierarchyEvents(uint dwCookie) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.Unused1() { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.Unused2() { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.Unused3() { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy.Unused4() { throw new NotImplementedException(); }
    }
}
