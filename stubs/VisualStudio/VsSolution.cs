// Stand-in for Visual Studio's solution service (SVsSolution, IVsSolution), the member the registrar
// calls: the hierarchy of a project of the open solution by its unique name.
// Called members only; the rest throw NotImplementedException.
using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudio.Stubs
{
    public class VsSolution : IVsSolution
    {
        private readonly Dte dte;

        public VsSolution(Dte dte)
        {
            this.dte = dte;
        }

        public int GetProjectOfUniqueName(string pszUniqueName, out IVsHierarchy ppHierarchy)
        {
            ppHierarchy = null;
            foreach (EnvDTE.Project project in ((EnvDTE.DTE)dte).Solution.Projects)
                if (string.Equals(project.UniqueName, pszUniqueName, StringComparison.OrdinalIgnoreCase))
                {
                    ppHierarchy = new Hierarchy(project);
                    // Zero is S_OK, the success HRESULT.
                    return 0;
                }
            // When no project matches, ppHierarchy stays null and the method returns a failure
            // HRESULT (its high bit is set), so callers that check with ErrorHandler or Marshal
            // see an error.
            return unchecked((int)0x80070057);
        }

        // Not called by the product: the real Visual Studio object would answer these.
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjectEnum(uint grfEnumFlags, ref global::System.Guid rguidEnumOnlyThisType, out global::Microsoft.VisualStudio.Shell.Interop.IEnumHierarchies ppenum) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.CreateProject(ref global::System.Guid rguidProjectType, string lpszMoniker, string lpszLocation, string lpszName, uint grfCreateFlags, ref global::System.Guid iidProject, out global::System.IntPtr ppProject) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GenerateUniqueProjectName(string lpszRoot, out string pbstrProjectName) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjectOfGuid(ref global::System.Guid rguidProjectID, out global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy ppHierarchy) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetGuidOfProject(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierarchy, out global::System.Guid pguidProjectID) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetSolutionInfo(out string pbstrSolutionDirectory, out string pbstrSolutionFile, out string pbstrUserOptsFile) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.AdviseSolutionEvents(global::Microsoft.VisualStudio.Shell.Interop.IVsSolutionEvents pSink, out uint pdwCookie) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.UnadviseSolutionEvents(uint dwCookie) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.SaveSolutionElement(uint grfSaveOpts, global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHier, uint docCookie) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.CloseSolutionElement(uint grfCloseOpts, global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHier, uint docCookie) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjectOfProjref(string pszProjref, out global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy ppHierarchy, out string pbstrUpdatedProjref, global::Microsoft.VisualStudio.Shell.Interop.VSUPDATEPROJREFREASON[] puprUpdateReason) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjrefOfProject(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierarchy, out string pbstrProjref) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjectInfoOfProjref(string pszProjref, int propid, out object pvar) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.AddVirtualProject(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierarchy, uint grfAddVPFlags) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetItemOfProjref(string pszProjref, out global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy ppHierarchy, out uint pitemid, out string pbstrUpdatedProjref, global::Microsoft.VisualStudio.Shell.Interop.VSUPDATEPROJREFREASON[] puprUpdateReason) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjrefOfItem(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierarchy, uint itemid, out string pbstrProjref) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetItemInfoOfProjref(string pszProjref, int propid, out object pvar) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetUniqueNameOfProject(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierarchy, out string pbstrUniqueName) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProperty(int propid, out object pvar) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.SetProperty(int propid, object var) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.OpenSolutionFile(uint grfOpenOpts, string pszFilename) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.QueryEditSolutionFile(out uint pdwEditResult) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.CreateSolution(string lpszLocation, string lpszName, uint grfCreateFlags) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjectFactory(uint dwReserved, global::System.Guid[] pguidProjectType, string pszMkProject, out global::Microsoft.VisualStudio.Shell.Interop.IVsProjectFactory ppProjectFactory) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjectTypeGuid(uint dwReserved, string pszMkProject, out global::System.Guid pguidProjectType) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.OpenSolutionViaDlg(string pszStartDirectory, int fDefaultToAllProjectsFilter) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.AddVirtualProjectEx(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierarchy, uint grfAddVPFlags, ref global::System.Guid rguidProjectID) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.QueryRenameProject(global::Microsoft.VisualStudio.Shell.Interop.IVsProject pProject, string pszMkOldName, string pszMkNewName, uint dwReserved, out int pfRenameCanContinue) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.OnAfterRenameProject(global::Microsoft.VisualStudio.Shell.Interop.IVsProject pProject, string pszMkOldName, string pszMkNewName, uint dwReserved) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.RemoveVirtualProject(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierarchy, uint grfRemoveVPFlags) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.CreateNewProjectViaDlg(string pszExpand, string pszSelect, uint dwReserved) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetVirtualProjectFlags(global::Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierarchy, out uint pgrfAddVPFlags) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GenerateNextDefaultProjectName(string pszBaseName, string pszLocation, out string pbstrProjectName) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.GetProjectFilesInSolution(uint grfGetOpts, uint cProjects, string[] rgbstrProjectNames, out uint pcProjectsFetched) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsSolution.CanCreateNewProjectAtLocation(int fCreateNewSolution, string pszFullProjectFilePath, out int pfCanCreate) { throw new NotImplementedException(); }
    }
}
