// Stand-in for the Visual Studio shell service (SVsUIShell / IVsUIShell).
// Nothing of it is called; every member throws NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public partial class UIShell : Microsoft.VisualStudio.Shell.Interop.IVsUIShell
    {
        // The IDE shell: nothing of it is called by the product's package start-up beyond being handed on.

        // Not called by the product: the real Visual Studio object would answer these.
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.GetToolWindowEnum(out global::Microsoft.VisualStudio.Shell.Interop.IEnumWindowFrames ppenum) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.GetDocumentWindowEnum(out global::Microsoft.VisualStudio.Shell.Interop.IEnumWindowFrames ppenum) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.FindToolWindow(uint grfFTW, ref global::System.Guid rguidPersistenceSlot, out global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame ppWindowFrame) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.CreateToolWindow(uint grfCTW, uint dwToolWindowId, object punkTool, ref global::System.Guid rclsidTool, ref global::System.Guid rguidPersistenceSlot, ref global::System.Guid rguidAutoActivate, global::Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp, string pszCaption, int[] pfDefaultPosition, out global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame ppWindowFrame) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.CreateDocumentWindow(uint grfCDW, string pszMkDocument, global::Microsoft.VisualStudio.Shell.Interop.IVsUIHierarchy pUIH, uint itemid, IntPtr punkDocView, IntPtr punkDocData, ref global::System.Guid rguidEditorType, string pszPhysicalView, ref global::System.Guid rguidCmdUI, global::Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp, string pszOwnerCaption, string pszEditorCaption, int[] pfDefaultPosition, out global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame ppWindowFrame) { throw new NotImplementedException(); }
        /// <summary>
        /// SetErrorInfo throws in this stub, unlike Visual Studio, which records the error
        /// description for a later ReportErrorInfo to show.
        /// </summary>
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.SetErrorInfo(int hr, string pszDescription, uint dwReserved, string pszHelpKeyword, string pszSource) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.ReportErrorInfo(int hr) { throw new NotImplementedException(); }
        /// <summary>
        /// GetDialogOwnerHwnd throws in this stub, unlike Visual Studio, which returns the window
        /// handle that dialogs should use as their owner.
        /// </summary>
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.GetDialogOwnerHwnd(out IntPtr phwnd) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.EnableModeless(int fEnable) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.SaveDocDataToFile(global::Microsoft.VisualStudio.Shell.Interop.VSSAVEFLAGS grfSave, object pPersistFile, string pszUntitledPath, out string pbstrDocumentNew, out int pfCanceled) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.SetupToolbar(IntPtr hwnd, global::Microsoft.VisualStudio.Shell.Interop.IVsToolWindowToolbar ptwt, out global::Microsoft.VisualStudio.Shell.Interop.IVsToolWindowToolbarHost pptwth) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.SetForegroundWindow() { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.TranslateAcceleratorAsACmd(global::Microsoft.VisualStudio.OLE.Interop.MSG[] pMsg) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.UpdateCommandUI(int fImmediateUpdate) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.UpdateDocDataIsDirtyFeedback(uint docCookie, int fDirty) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.RefreshPropertyBrowser(int dispid) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.SetWaitCursor() { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.PostExecCommand(ref global::System.Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, ref object pvaIn) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.ShowContextMenu(uint dwCompRole, ref global::System.Guid rclsidActive, int nMenuId, global::Microsoft.VisualStudio.Shell.Interop.POINTS[] pos, global::Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget pCmdTrgtActive) { throw new NotImplementedException(); }
        /// <summary>
        /// ShowMessageBox throws NotImplementedException in this stub, unlike Visual Studio, which
        /// shows the message box and returns the pressed button through pnResult.
        /// </summary>
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.ShowMessageBox(uint dwCompRole, ref global::System.Guid rclsidComp, string pszTitle, string pszText, string pszHelpFile, uint dwHelpContextID, global::Microsoft.VisualStudio.Shell.Interop.OLEMSGBUTTON msgbtn, global::Microsoft.VisualStudio.Shell.Interop.OLEMSGDEFBUTTON msgdefbtn, global::Microsoft.VisualStudio.Shell.Interop.OLEMSGICON msgicon, int fSysAlert, out int pnResult) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.SetMRUComboText(ref global::System.Guid pguidCmdGroup, uint dwCmdID, string lpszText, int fAddToList) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.SetToolbarVisibleInFullScreen(global::System.Guid[] pguidCmdGroup, uint dwToolbarId, int fVisibleInFullScreen) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.FindToolWindowEx(uint grfFTW, ref global::System.Guid rguidPersistenceSlot, uint dwToolWinId, out global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame ppWindowFrame) { throw new NotImplementedException(); }
        /// <summary>
        /// GetAppName throws in this stub, unlike Visual Studio, which returns the application's
        /// name in pbstrAppName.
        /// </summary>
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.GetAppName(out string pbstrAppName) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.GetVSSysColor(global::Microsoft.VisualStudio.Shell.Interop.VSSYSCOLOR dwSysColIndex, out uint pdwRGBval) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.SetMRUComboTextW(global::System.Guid[] pguidCmdGroup, uint dwCmdID, string pwszText, int fAddToList) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.PostSetFocusMenuCommand(ref global::System.Guid pguidCmdGroup, uint nCmdID) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.GetCurrentBFNavigationItem(out global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame ppWindowFrame, out string pbstrData, out object ppunk) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.AddNewBFNavigationItem(global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame pWindowFrame, string bstrData, object punk, int fReplaceCurrent) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.OnModeChange(global::Microsoft.VisualStudio.Shell.Interop.DBGMODE dbgmodeNew) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.GetErrorInfo(out string pbstrErrText) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.GetOpenFileNameViaDlg(global::Microsoft.VisualStudio.Shell.Interop.VSOPENFILENAMEW[] pOpenFileName) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.GetSaveFileNameViaDlg(global::Microsoft.VisualStudio.Shell.Interop.VSSAVEFILENAMEW[] pSaveFileName) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.GetDirectoryViaBrowseDlg(global::Microsoft.VisualStudio.Shell.Interop.VSBROWSEINFOW[] pBrowse) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.CenterDialogOnWindow(IntPtr hwndDialog, IntPtr hwndParent) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.GetPreviousBFNavigationItem(out global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame ppWindowFrame, out string pbstrData, out object ppunk) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.GetNextBFNavigationItem(out global::Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame ppWindowFrame, out string pbstrData, out object ppunk) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.GetURLViaDlg(string pszDlgTitle, string pszStaticLabel, string pszHelpTopic, out string pbstrURL) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.RemoveAdjacentBFNavigationItem(global::Microsoft.VisualStudio.Shell.Interop.RemoveBFDirection rdDir) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsUIShell.RemoveCurrentNavigationDupes(global::Microsoft.VisualStudio.Shell.Interop.RemoveBFDirection rdDir) { throw new NotImplementedException(); }
    }
}
