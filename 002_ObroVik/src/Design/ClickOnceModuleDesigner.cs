/*
 * Acts as the root designer for a component document in Visual Studio. It hosts a VisualDesigner
 * view when the registry setting allows it and falls back to the base component tray otherwise.
 * Initialize caches an OLE service provider, builds the VisualDesigner and hooks the IDE's
 * Edit.Copy, Cut, Paste and Delete commands, whose BeforeExecute events are passed on only while
 * this document's designer is the active window. Designer verbs toggle VisualDesigner state, and
 * the command and help-panel callbacks copy that state back into the verbs' check marks. A timer
 * started in Initialize later shows either an expiry warning or the About dialog, and Dispose
 * unhooks the commands before disposing the VisualDesigner.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Flavor;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;
using ObroVik.Projects.Common;

namespace ObroVik.Design
{
    [ComVisible(false)]
    public class ClickOnceModuleDesigner :
        ComponentDocumentDesigner, IRootDesigner, IHelpPanel
    {
        /// <summary>
        /// Holds the automation object found by the most recent GetDTE call, or null when no
        /// ProjectItem service was available then.
        /// </summary>
        private object dteObj = null;
        public object DTEObj
        {
            get
            {
                return dteObj;
            }
        }
        private DesignerVerbCollection verbCollection = null;
        /// <summary>
        /// Static, so it is shared by every designer instance: the first Initialize that obtains a
        /// provider stores it, and later instances reuse that one without asking their own site.
        /// </summary>
        private static IOleServiceProvider VSOLEServises = null;
        private bool trialPeriodExpired = false; // must not be static(no shared trial popup)

        /// <summary>
        /// The license is checked once per instance at construction, and only the resulting flag is
        /// kept for licenseTimer_Tick to read.
        /// </summary>
        public ClickOnceModuleDesigner()
        {
            if (!EvaluationChecker.ValidateLicense())
            {
                trialPeriodExpired = true;
            }
        }

        private void GetDTE()
        {
            // Cleared first so that an object from an earlier call does not survive when the
            // ProjectItem service is no longer available.
            dteObj = null;
            ProjectItem prjItem = GetService(typeof(ProjectItem)) as ProjectItem;
            if (null != prjItem)
            {
                dteObj = prjItem.DTE;
            }
        }

        public IntPtr GetHWND()
        {
            GetDTE();
            if (dteObj is EnvDTE.DTE)
            {
                // The handle is widened to long before it is wrapped. Callers pass the result, or
                // IntPtr.Zero when no DTE is found, as the owner of modal dialogs through
                // MainWindow.
                return new IntPtr((long)(dteObj as EnvDTE.DTE).MainWindow.HWnd);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Keys are the integer indexes 0 to 3, which IHelpPanel.ExecuteVerb switches on. The list
        /// is filled in Initialize only when the embedded designer is created, so otherwise it
        /// stays empty.
        /// </summary>
        private SortedList helpVerbs = new SortedList();

        /// <summary>
        /// Built once and cached. The edition check runs in the same pass, so hostEdition keeps its
        /// default FullVersion until this property is first read, and any edition string other than
        /// the three matched ones also leaves FullVersion.
        /// </summary>
        public override DesignerVerbCollection Verbs
        {
            get
            {
                if (verbCollection == null)
                {
                    ProjectItem prjItem = GetService(typeof(ProjectItem)) as ProjectItem;
                    if (null != prjItem)
                    {
                        if (prjItem.DTE.Edition == "C# Express")
                        {
                            this.hostEdition = VSHostEdition.VCSharpExpress;
                        }
                        else if (prjItem.DTE.Edition == "VB Express")
                        {
                            this.hostEdition = VSHostEdition.VBExpress;
                        }
                        else if (prjItem.DTE.Edition == "Desktop Express")
                        {
                            this.hostEdition = VSHostEdition.DesktopExpress;
                        }
                    }
                    // Fixed order: index 0 is auto arrange, 1 is help panel and 2 is About. The
                    // first two verbs are also kept in fields so that their Checked state can be
                    // updated later from VisualDesigner state.
                    DesignerVerb[] verbs = new DesignerVerb[3];
                    autoArrangeVerb = new DesignerVerb("Auto Arrange", new EventHandler(OnVerbAutoArrange));
                    verbs[0] = autoArrangeVerb;
                    helpPanelVerb = new DesignerVerb("Help Panel",
                        new EventHandler(OnVerbHelpPanel));
                    verbs[1] = helpPanelVerb;
                    verbs[2] = new DesignerVerb("About...",
                        new EventHandler(OnVerbAbout));
                    verbCollection = new DesignerVerbCollection(verbs);
                }
                return verbCollection;
            }
        }

        /// <summary>
        /// Each command is looked up by name and its CommandEvents object is stored in a field, so
        /// DisconnectEditCommands can later detach the same handler. An exception stops the
        /// remaining lookups silently, and handlers attached before it stay attached.
        /// </summary>
        private void ConnectToEditCommands()
        {
            Command curCmd = null;
            ProjectItem prjItem = GetService(typeof(ProjectItem)) as ProjectItem;
            if (null != prjItem)
            {
                try
                {
                    curCmd = prjItem.DTE.Commands.Item("Edit.Copy", -1);
                    if (null != curCmd)
                    {
                        copyEvent = prjItem.DTE.Events.get_CommandEvents(curCmd.Guid, curCmd.ID);
                        copyEvent.BeforeExecute +=
                            new _dispCommandEvents_BeforeExecuteEventHandler(CopyBeforeExecute);
                    }
                    curCmd = prjItem.DTE.Commands.Item("Edit.Cut", -1);
                    if (null != curCmd)
                    {
                        cutEvent = prjItem.DTE.Events.get_CommandEvents(curCmd.Guid, curCmd.ID);
                        cutEvent.BeforeExecute +=
                          new _dispCommandEvents_BeforeExecuteEventHandler(CutBeforeExecute);
                    }
                    curCmd = prjItem.DTE.Commands.Item("Edit.Paste", -1);
                    if (null != curCmd)
                    {
                        pasteEvent = prjItem.DTE.Events.get_CommandEvents(curCmd.Guid, curCmd.ID);
                        pasteEvent.BeforeExecute +=
                          new _dispCommandEvents_BeforeExecuteEventHandler(PasteBeforeExecute);
                    }
                    curCmd = prjItem.DTE.Commands.Item("Edit.Delete", -1);
                    if (null != curCmd)
                    {
                        deleteEvent = prjItem.DTE.Events.get_CommandEvents(curCmd.Guid, curCmd.ID);
                        deleteEvent.BeforeExecute +=
                             new _dispCommandEvents_BeforeExecuteEventHandler(DeleteBeforeExecute);
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Detaches each hooked handler and nulls its field, so a second call does nothing. An
        /// exception is swallowed and skips the handlers not yet reached.
        /// </summary>
        private void DisconnectEditCommands()
        {
            try
            {
                if (cutEvent != null)
                {
                    cutEvent.BeforeExecute -=
                        new _dispCommandEvents_BeforeExecuteEventHandler(CutBeforeExecute);
                    cutEvent = null;
                }
                if (copyEvent != null)
                {
                    copyEvent.BeforeExecute -=
                        new _dispCommandEvents_BeforeExecuteEventHandler(CopyBeforeExecute);
                    copyEvent = null;
                }
                if (pasteEvent != null)
                {
                    pasteEvent.BeforeExecute -=
                        new _dispCommandEvents_BeforeExecuteEventHandler(PasteBeforeExecute);
                    pasteEvent = null;
                }
                if (deleteEvent != null)
                {
                    deleteEvent.BeforeExecute -=
                        new _dispCommandEvents_BeforeExecuteEventHandler(DeleteBeforeExecute);
                    deleteEvent = null;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// IDE command events fire whatever window is active, so this compares the root component
        /// of the active window's designer host with this designer's own root. A missing DTE,
        /// window or host, or any exception, including one from a null designer host service,
        /// yields false.
        /// </summary>
        private bool IsModuleSelected()
        {
            ProjectItem prjItem = GetService(typeof(ProjectItem)) as ProjectItem;
            if (null != prjItem)
            {
                try
                {
                    EnvDTE.DTE dte = prjItem.DTE;
                    if (null != dte)
                    {
                        Window win = null;
                        try
                        {
                            win = dte.ActiveWindow;
                        }
                        catch
                        { }
                        if (null != win)
                        {
                            IDesignerHost selectedHost = null;

                            try
                            {
                                selectedHost = win.Object as IDesignerHost;
                            }
                            catch
                            { }
                            if ((null != selectedHost) &&
                                (GetService(typeof(IDesignerHost)) as IDesignerHost).RootComponent.Equals(selectedHost.RootComponent))
                            {
                                return true;
                            }
                        }
                    }
                }
                catch
                { }
            }
            return false;
        }

        /// <summary>
        /// Each of the four handlers forwards only while this document is active and a
        /// VisualDesigner exists. The VisualDesigner may set CancelDefault to suppress the IDE's
        /// built-in command.
        /// </summary>
        private void CutBeforeExecute(string Guid, int ID, Object CustomIn, Object CustomOut, ref bool CancelDefault)
        {
            if (IsModuleSelected() && visualDesigner != null)
            {
                visualDesigner.CutBeforeExecute(ref CancelDefault);
            }
        }

        private void CopyBeforeExecute(string Guid, int ID, Object CustomIn, Object CustomOut, ref bool CancelDefault)
        {
            if (IsModuleSelected() && visualDesigner != null)
            {
                visualDesigner.CopyBeforeExecute(ref CancelDefault);
            }
        }

        private void PasteBeforeExecute(string Guid, int ID, Object CustomIn, Object CustomOut, ref bool CancelDefault)
        {
            if (IsModuleSelected() && visualDesigner != null)
            {
                visualDesigner.PasteBeforeExecute(ref CancelDefault);
            }
        }

        private void DeleteBeforeExecute(string Guid, int ID, Object CustomIn, Object CustomOut, ref bool CancelDefault)
        {
            if (IsModuleSelected() && visualDesigner != null)
            {
                visualDesigner.DeleteBeforeExecute(ref CancelDefault);
            }
        }

        /// <summary>
        /// Stays null when the registry disables the embedded designer or no OLE service provider
        /// was found. In that case GetView returns the base Control and the verbs do nothing.
        /// </summary>
        private VisualDesigner visualDesigner = null;
        EnvDTE.CommandEvents cutEvent = null;
        EnvDTE.CommandEvents copyEvent = null;
        EnvDTE.CommandEvents pasteEvent = null;
        EnvDTE.CommandEvents deleteEvent = null;

        public override void Initialize(IComponent component)
        {

            base.Initialize(component);

            // Only the first instance queries the service. Later instances skip this even if their
            // own site could supply one.
            if (VSOLEServises == null)
            {
                VSOLEServises = GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
            }
            if (IsEmbeddedDesignerEnabled() && VSOLEServises != null)
            {
                try
                {
                    helpVerbs[0] = "Getting Started";
                    helpVerbs[1] = "Deployment";
                    helpVerbs[2] = "Learning Center";
                    helpVerbs[3] = "Contact Support Service";
                    visualDesigner = new VisualDesigner(VSOLEServises);
                    // Edit commands are hooked only after this call returns, so forwarding is set
                    // up only once a VisualDesigner has been initialized.
                    visualDesigner.Initialize(this, Control,
                        (IDesignerHost)GetService(typeof(IDesignerHost)),
                        "ClickOnceModule", false, false);
                    ConnectToEditCommands();
                }
                catch (Exception ex)
                {
                    // A failure is reported in a message box owned by the IDE main window instead
                    // of being thrown, so Initialize still completes and the timer logic below
                    // still runs.
                    MessageBox.Show(new MainWindow(GetHWND()), ex.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // The static flag is set before the timer starts, so only the first designer that
            // finds it unset schedules the popup. The popup appears about 2000 ms later, after the
            // designer has loaded.
            if (!TrialPopup.IsTrialPopupShown)
            {
                TrialPopup.IsTrialPopupShown = true;
                licenseTimer = new Timer();
                licenseTimer.Interval = 2000;
                licenseTimer.Tick += new EventHandler(licenseTimer_Tick);
                licenseTimer.Enabled = true;
            }
        }

        ViewTechnology[] IRootDesigner.SupportedTechnologies
        {
            get
            {
                return new ViewTechnology[] { ViewTechnology.Default };
            }
        }
        /// <summary>
        /// Prefers the VisualDesigner's view and falls back to the base component tray control when
        /// none was created.
        /// </summary>
        object IRootDesigner.GetView(ViewTechnology technology)
        {
            if (visualDesigner != null)
            {
                return visualDesigner.View;
            }
            return this.Control;
        }
        private bool IsEmbeddedDesignerEnabled()
        {
            // A missing key or value counts as enabled. Only the integer 1 enables the designer: a
            // stored 0, for example, makes this return false.
            using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.OpenKey("SOFTWARE\\ObroVik\\User Settings\\ObroVik 9 for Microsoft Office and .NET\\", false))
            {
                if (reg.CurrentKey != null)
                {
                    return ((int)reg.CurrentKey.GetValue("EmbeddedDesignerEnabled", 1) == 1);
                }
            }
            return true;
        }
        /// <summary>
        /// Refreshes the help-panel check mark as a side effect, then reports command id 297 as the
        /// only supported one.
        /// </summary>
        public bool QueryCommandStatus(uint commandId)
        {
            if (visualDesigner != null && helpPanelVerb != null)
            {
                helpPanelVerb.Checked = visualDesigner.IsHelpPanelVisible;
            }
            switch (commandId)
            {
                case 297:
                    return true;
            }
            return false;
        }
        public void VerbCommandExecute(uint commandId)
        {
            switch (commandId)
            {
                // Copies the VisualDesigner's auto-arrange state into the verb's check mark and,
                // when Control is a ComponentTray, into the tray. The tray is written only when
                // its value differs.
                case 297:
                    if (visualDesigner != null)
                    {
                        bool isAutoArrange = visualDesigner.IsAutoArrange;
                        if (autoArrangeVerb != null)
                            autoArrangeVerb.Checked = isAutoArrange;
                        ComponentTray compArea = this.Control as ComponentTray;
                        if (compArea != null && compArea.AutoArrange != isAutoArrange)
                        {
                            compArea.AutoArrange = isAutoArrange;
                        }
                    }
                    break;
            }
        }
        private void OnVerbHostConfig(object sender, EventArgs e)
        {
            ObroVik.Design.HostConfig.RunHostConfig(
                this.GetService(typeof(IDesignerHost)) as IDesignerHost,
                new MainWindow(GetHWND()));
        }

        DesignerVerb autoArrangeVerb;
        /// <summary>
        /// Only flips the VisualDesigner state. The verb check mark and the tray follow later
        /// through VerbCommandExecute.
        /// </summary>
        private void OnVerbAutoArrange(object sender, EventArgs e)
        {
            if (visualDesigner != null)
            {
                visualDesigner.IsAutoArrange = !visualDesigner.IsAutoArrange;
            }
        }
        DesignerVerb helpPanelVerb;
        /// <summary>
        /// Only flips visibility. The check mark is refreshed by IHelpPanel.VisibleChanged or
        /// QueryCommandStatus.
        /// </summary>
        private void OnVerbHelpPanel(object sender, EventArgs e)
        {
            if (visualDesigner != null)
            {
                visualDesigner.IsHelpPanelVisible = !visualDesigner.IsHelpPanelVisible;
            }
        }
        SortedList IHelpPanel.GetVerbs()
        {
            return helpVerbs;
        }
        /// <summary>
        /// Ignores the passed flag and reads the VisualDesigner's current visibility, so the check
        /// mark reflects that state instead.
        /// </summary>
        void IHelpPanel.VisibleChanged(bool visible)
        {
            if (visualDesigner != null && helpPanelVerb != null)
            {
                helpPanelVerb.Checked = visualDesigner.IsHelpPanelVisible;
            }
        }
        /// <summary>
        /// Maps help-panel indexes 0 to 3, matching the entries in helpVerbs, to StartHelpProcess
        /// calls. Indexes 0 and 1 choose a different topic identifier when DTE.Version is "10.0".
        /// Any other index does nothing, and exceptions are swallowed.
        /// </summary>
        void IHelpPanel.ExecuteVerb(int index)
        {
            try
            {
                ProjectItem prjItem = GetService(typeof(ProjectItem)) as ProjectItem;
                if (null != prjItem)
                {
                    switch (index)
                    {
                        case 0:
                            if (prjItem.DTE.Version == "10.0")
                            {
                                ObroVik.Projects.Common.Utilities.StartHelpProcess(prjItem.DTE.Version, "ObdelixNetOfficeAddinSample", "office");
                            }
                            else
                            {
                                ObroVik.Projects.Common.Utilities.StartHelpProcess(prjItem.DTE.Version, "573e5146-2e23-4027-ba37-bcef465c6d44", "office");
                            }
                            break;
                        case 1:
                            if (prjItem.DTE.Version == "10.0")
                            {
                                ObroVik.Projects.Common.Utilities.StartHelpProcess(prjItem.DTE.Version, "ObdelixNetDeployment", "office");
                            }
                            else
                            {
                                ObroVik.Projects.Common.Utilities.StartHelpProcess(prjItem.DTE.Version, "4b033ade-a33b-4fd3-b0ab-f139a0b79973", "office");
                            }
                            break;
                        case 2:
                            ObroVik.Projects.Common.Utilities.StartHelpProcess(prjItem.DTE.Version, "http://www.add-in-express.com/learning-center/office-addin-net.php", "office");
                            break;
                        case 3:
                            // Embeds the current Environment.TickCount in the text, so each call
                            // passes a different string, and passes an empty third argument unlike
                            // the other cases.
                            ObroVik.Projects.Common.Utilities.StartHelpProcess(prjItem.DTE.Version, "mailto:support@add-in-express.com?subject=Add-in%20Express.com%20feedback:%20Trial%20{ID:" + Environment.TickCount.ToString() + "}", System.String.Empty);
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Command events are unhooked first, so no IDE edit command is forwarded while the
                // VisualDesigner is being disposed and cleared.
                DisconnectEditCommands();
                if (visualDesigner != null)
                {
                    visualDesigner.Dispose();
                    visualDesigner = null;
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Wraps a raw window handle as an IWin32Window, so MessageBox.Show and ShowDialog can use
        /// the IDE main window as owner.
        /// </summary>
        private class MainWindow : IWin32Window
        {
            private IntPtr handle = IntPtr.Zero;
            public MainWindow(IntPtr handle)
            {
                this.handle = handle;
            }
            public IntPtr Handle
            {
                get
                {
                    return this.handle;
                }
            }
        }


        /// <summary>
        /// Values are assigned from exact DTE.Edition string matches in the Verbs getter.
        /// FullVersion is also the field's default when nothing matched.
        /// </summary>
        private enum VSHostEdition
        {
            FullVersion = 0,
            VCSharpExpress = 1,
            VBExpress = 2,
            DesktopExpress = 3
        }

        /// <summary>
        /// Created only by the first designer to find TrialPopup.IsTrialPopupShown unset.
        /// </summary>
        private Timer licenseTimer = null;
        private VSHostEdition hostEdition;

        /// <summary>
        /// Shows a modal About dialog with status "Trial", owned by the IDE main window, and
        /// disposes it when the dialog closes.
        /// </summary>
        public void OnVerbAbout(Object sender, EventArgs e)
        {
            using (About form = new About())
            {
                form.Status = "Trial";
                form.ShowDialog(new MainWindow(GetHWND()));
            }
        }

        private void licenseTimer_Tick(object sender, EventArgs e)
        {
            // Disabled before anything else, so the tick runs once even though the modal dialogs
            // below keep it busy longer than the interval.
            licenseTimer.Enabled = false;
            // The warning needs both a non-FullVersion edition and a failed license check in the
            // constructor. In every other combination, the About dialog is shown instead.
            if (hostEdition != VSHostEdition.FullVersion &&
                this.trialPeriodExpired)
            {
                MessageBox.Show(new MainWindow(GetHWND()), "Your trial period has expired. You can either purchase a license or uninstall the ObroVik for Microsoft Office and .NET product.", "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                About f = new About();
                if (f != null)
                {
                    f.Status = "Trial";
                    f.ShowDialog(new MainWindow(GetHWND()));
                    f.Dispose();
                }
            }
        }
    }
}
