/*
 * Provides the Visual Studio design surface for an OBDELIXSmartTagModule component. It builds the
 * verb menu, hosts an embedded VisualDesigner view when that is enabled, and forwards IDE edit
 * commands to that view. Initialize reads Verbs first, which records the host edition and whether
 * the project is valid. In Express editions it then creates a Registrator tied to DTE and shell
 * services, hooks component change events, and sets up the VisualDesigner and the Edit command
 * hooks. Verb handlers add smart tags inside designer transactions, toggle view options, and drive
 * registration, publishing and signing. Dispose unhooks every subscription and releases the view
 * and the registrator.
 */
namespace ObroVik.Design
{
    #region using directives

    using System;
    using System.Collections;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Windows.Forms.Design;
    using System.Drawing.Design;
    using System.Reflection;
    using System.CodeDom;
    using System.IO;
    using System.Drawing.Text;
    using System.Resources;
    using System.Collections.Generic;
    using ObroVik.Wizard;
    #endregion

    /// <summary>
    /// ComVisible(false) keeps this designer type out of COM registration even if the assembly as a
    /// whole is COM-visible.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class OBDELIXSmartTagModuleDesigner : ComponentDocumentDesigner, IRootDesigner, IHelpPanel
    {
        /// <summary>
        /// Set only by the Verbs getter from the DTE.Edition string. FullVersion is the zero value,
        /// so any edition string not matched there leaves the designer treated as a full edition.
        /// </summary>
        enum VSHostEdition
        {
            FullVersion, VCSharpExpress,
            VBExpress, DesktopExpress
        }

        /// <summary>
        /// Wraps a raw HWND so it can be passed as the owner to MessageBox.Show and
        /// Form.ShowDialog, which take an IWin32Window. A zero handle is passed through unchanged.
        /// </summary>
        class MainWindow : IWin32Window
        {
            private IntPtr handle = IntPtr.Zero;
            public MainWindow(IntPtr handle)
            {
                this.handle = handle;
            }
            #region IWin32Window Members

            public IntPtr Handle
            {
                get
                {
                    return this.handle;
                }
            }

            #endregion
        }

        /// <summary>
        /// The only command ID that QueryCommandStatus reports as supported and that
        /// VerbCommandExecute acts on.
        /// </summary>
        private const int cmdidPropertyPropsPage = 297;
        /// <summary>
        /// Filled in Initialize with an as-cast, so it is null when the designed component is some
        /// other type; ComponentPropertyChanged then does nothing.
        /// </summary>
        private ObroVik.SmartTag.OBDELIXSmartTagModule instance;
        private IComponentChangeService iComponentChangeService;

        private DesignerVerbCollection verbCollection;
        /// <summary>
        /// Cached DTE object; GetHWND and GetActiveProject refresh it through GetDTE on every call.
        /// </summary>
        private object dteObj;
        /// <summary>
        /// Static, so the first designer instance to run Initialize stores the OLE service provider
        /// and every later instance in the process reuses it.
        /// </summary>
        private static IOleServiceProvider VSOLEServises;
        private Microsoft.VisualStudio.Shell.Interop.IVsThreadedWaitDialogFactory dialogFactory;
        private Microsoft.VisualStudio.Shell.Interop.IVsUIShell uiShell;
        private Microsoft.VisualStudio.Shell.Interop.IVsStatusbar vsStatusBar;
        /// <summary>
        /// Stays null when the embedded designer is disabled in the registry or its setup threw;
        /// every use below checks for null first.
        /// </summary>
        private VisualDesigner visualDesigner;

        /// <summary>
        /// Created only in Express host editions; the Register and Unregister verbs check it for
        /// null.
        /// </summary>
        private ObroVik.Projects.Common.Registrator regHelper;
        /// <summary>
        /// True only when the containing project's folder has a "Loader" subfolder; it gates the
        /// Register, Unregister, Publish and Signing verbs.
        /// </summary>
        private bool validProject;

        /// <summary>
        /// Set once by the Verbs getter. OnVerbPublish, OnVerbSign and the error dialogs in
        /// CreateComponent and DestroyComponent use it and its DTE.
        /// </summary>
        private EnvDTE.Project project;
        /// <summary>
        /// The CommandEvents objects are kept in fields so DisconnectEditCommands can later remove
        /// the same subscriptions.
        /// </summary>
        private EnvDTE.CommandEvents cutEvent;
        private EnvDTE.CommandEvents copyEvent;
        private EnvDTE.CommandEvents pasteEvent;
        private EnvDTE.CommandEvents deleteEvent;

        private DesignerVerb helpPanelVerb;
        private DesignerVerb autoArrangeVerb;
        /// <summary>
        /// Set by the constructor when license validation fails. It disables the Register, Publish
        /// and Signing verbs and selects the expiry warning in licenseTimer_Tick.
        /// </summary>
        private bool trialPeriodExpired;
        private Timer licenseTimer;

        /// <summary>
        /// Keys 0 to 3 are the indexes that IHelpPanel.ExecuteVerb switches on; a SortedList keeps
        /// them in key order for the help panel.
        /// </summary>
        private SortedList helpVerbs = new SortedList();
        private VSHostEdition hostEdition;
        /// <summary>
        /// Updated through RegistratorCallback; while it is true, Register and Unregister do
        /// nothing.
        /// </summary>
        private bool wizardBusy;
        public OBDELIXSmartTagModuleDesigner()
        {
            // The license check runs once per designer instance, before Initialize, so
            // trialPeriodExpired is already known when the verbs are built.
            if (!ObroVik.Projects.Common.EvaluationChecker.ValidateLicense())
            {
                this.trialPeriodExpired = true;
            }
        }

        public object DTEObj
        {
            get
            {
                return this.dteObj;
            }
        }

        /// <summary>
        /// Clears the cache first, so dteObj ends up null whenever no ProjectItem service is
        /// available.
        /// </summary>
        private void GetDTE()
        {
            dteObj = null;

            EnvDTE.ProjectItem currentProjectItem = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
            if (currentProjectItem != null)
                dteObj = currentProjectItem.DTE;
        }

        /// <summary>
        /// Returns IntPtr.Zero when there is no DTE, so dialogs shown through MainWindow then get
        /// no owner window.
        /// </summary>
        public IntPtr GetHWND()
        {
            this.GetDTE();
            if (dteObj is EnvDTE.DTE)
            {
                return (dteObj as EnvDTE.DTE).MainWindow.HWnd;
            }
            return IntPtr.Zero;
        }

        public override DesignerVerbCollection Verbs
        {
            get
            {
                // Runs until a project is found. If the ProjectItem service is missing, a later
                // read tries again.
                if (project == null)
                {
                    EnvDTE.ProjectItem projectItemObj = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
                    if (projectItemObj != null)
                    {
                        // Only these three edition strings are recognised; any other value keeps
                        // the FullVersion default.
                        if (projectItemObj.DTE.Edition == "C# Express")
                        {
                            this.hostEdition = VSHostEdition.VCSharpExpress;
                        }
                        else if (projectItemObj.DTE.Edition == "VB Express")
                        {
                            this.hostEdition = VSHostEdition.VBExpress;
                        }
                        else if (projectItemObj.DTE.Edition == "Desktop Express")
                        {
                            this.hostEdition = VSHostEdition.DesktopExpress;
                        }

                        this.project = projectItemObj.ContainingProject;
                        // Takes the folder of project.FullName and checks for a "Loader" subfolder
                        // beside the project file.
                        if (System.IO.Directory.Exists(Path.Combine(System.IO.Path.GetDirectoryName(project.FullName), "Loader")))
                        {
                            validProject = true;
                        }
                    }
                }

                // The collection is built once, so each Enabled state reflects validProject and
                // trialPeriodExpired as they were at that moment.
                if (verbCollection == null)
                {
                    // Example: in an Express edition 5 + 4 = 9 verbs are made, with Register to
                    // Signing at 0 to 3, Add Smart Tag at 4 and About at 8. In a full edition
                    // there are 5 verbs, with Add Smart Tag at 0.
                    const int standardVerbs = 5;
                    int expressVerbs = 0;
                    if (this.hostEdition == VSHostEdition.VBExpress ||
                        this.hostEdition == VSHostEdition.VCSharpExpress || this.hostEdition == VSHostEdition.DesktopExpress)
                        expressVerbs = 4;

                    DesignerVerb[] verbs = new DesignerVerb[standardVerbs + expressVerbs];
                    if (expressVerbs > 0)
                    {
                        verbs[0] = new DesignerVerb("Register OBDELIX Project", new EventHandler(OnVerbRegister));
                        verbs[0].Enabled = validProject && !this.trialPeriodExpired;
                        verbs[1] = new DesignerVerb("Unregister OBDELIX Project", new EventHandler(OnVerbUnregister));
                        // Unregister needs only a valid project, so it stays available after the
                        // trial has expired.
                        verbs[1].Enabled = validProject;
                        verbs[2] = new DesignerVerb("Publish OBDELIX Project", new EventHandler(OnVerbPublish));
                        verbs[2].Enabled = validProject && !this.trialPeriodExpired;
                        verbs[3] = new DesignerVerb("Signing Options", new EventHandler(OnVerbSign));
                        verbs[3].Enabled = validProject && !this.trialPeriodExpired;
                    }

                    verbs[expressVerbs] = new DesignerVerb("Add Smart Tag", new EventHandler(OnVerbAddSmartTag));
                    this.autoArrangeVerb = new DesignerVerb("Auto Arrange", new EventHandler(OnVerbAutoArrange));
                    verbs[expressVerbs + 1] = this.autoArrangeVerb;
                    this.helpPanelVerb = new DesignerVerb("Help Panel", new EventHandler(OnVerbHelpPanel));
                    verbs[expressVerbs + 2] = helpPanelVerb;
                    verbs[expressVerbs + 3] = new DesignerVerb("Host Configuration", new EventHandler(OnVerbHostConfig));
                    verbs[expressVerbs + 4] = new DesignerVerb("About...", new EventHandler(OnVerbAbout));

                    verbCollection = new DesignerVerbCollection(verbs);
                }
                return verbCollection;
            }
        }

        /// <summary>
        /// Subscribes to BeforeExecute on the global Copy, Cut, Paste and Delete commands. The
        /// single catch means the first failing lookup stops the remaining subscriptions, while
        /// those already made stay in place.
        /// </summary>
        private void ConnectToEditCommands()
        {
            EnvDTE.Command command = null;
            EnvDTE.ProjectItem projectItemObj = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;

            if (projectItemObj != null)
            {
                try
                {
                    // The second argument of -1 asks DTE for the command by name alone, without a
                    // specific command ID.
                    command = projectItemObj.DTE.Commands.Item("Edit.Copy", -1);
                    if (command != null)
                    {
                        this.copyEvent = projectItemObj.DTE.Events.get_CommandEvents(command.Guid, command.ID);
                        this.copyEvent.BeforeExecute +=
                            new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(CopyBeforeExecute);
                    }

                    command = projectItemObj.DTE.Commands.Item("Edit.Cut", -1);
                    if (command != null)
                    {
                        this.cutEvent = projectItemObj.DTE.Events.get_CommandEvents(command.Guid, command.ID);
                        this.cutEvent.BeforeExecute +=
                            new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(CutBeforeExecute);
                    }

                    command = projectItemObj.DTE.Commands.Item("Edit.Paste", -1);
                    if (command != null)
                    {
                        this.pasteEvent = projectItemObj.DTE.Events.get_CommandEvents(command.Guid, command.ID);
                        this.pasteEvent.BeforeExecute +=
                            new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(PasteBeforeExecute);
                    }

                    command = projectItemObj.DTE.Commands.Item("Edit.Delete", -1);
                    if (command != null)
                    {
                        this.deleteEvent = projectItemObj.DTE.Events.get_CommandEvents(command.Guid, command.ID);
                        this.deleteEvent.BeforeExecute +=
                            new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(DeleteBeforeExecute);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Removes each handler that was added and clears its field, so a second call does nothing.
        /// Exceptions are swallowed so Dispose can continue.
        /// </summary>
        private void DisconnectEditCommands()
        {
            try
            {
                if (this.cutEvent != null)
                {
                    this.cutEvent.BeforeExecute -=
                        new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(CutBeforeExecute);
                    this.cutEvent = null;
                }

                if (this.copyEvent != null)
                {
                    this.copyEvent.BeforeExecute -=
                        new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(CopyBeforeExecute);
                    this.copyEvent = null;
                }

                if (this.pasteEvent != null)
                {
                    this.pasteEvent.BeforeExecute -=
                        new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(PasteBeforeExecute);
                    this.pasteEvent = null;
                }

                if (this.deleteEvent != null)
                {
                    this.deleteEvent.BeforeExecute -=
                        new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(DeleteBeforeExecute);
                    this.deleteEvent = null;
                }
            }
            catch(Exception ){}
        }

        /// <summary>
        /// DTE command events fire for every window in the IDE. This returns true only when the
        /// active window's object is a designer host whose root component is this designer's root
        /// component.
        /// </summary>
        private bool IsModuleSelected()
        {
            EnvDTE.ProjectItem projectItemObj = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;

            if (projectItemObj != null)
            {
                try
                {
                    EnvDTE.DTE dte = projectItemObj.DTE;
                    if (dte != null)
                    {
                        EnvDTE.Window activeWindow = null;
                        try { activeWindow = dte.ActiveWindow; }
                        catch { }
                        if (activeWindow != null)
                        {
                            IDesignerHost host = null;
                            try { host = activeWindow.Object as IDesignerHost; }
                            catch { }
                            if (host != null)
                            {
                                // If this designer has no IDesignerHost service, the dereference
                                // throws. The outer catch handles that and the method returns
                                // false.
                                if ((this.GetService(typeof(IDesignerHost)) as IDesignerHost).RootComponent.Equals(host.RootComponent))
                                    return true;
                            }
                        }
                    }
                }
                catch { }
            }

            return false;
        }

        /// <summary>
        /// CancelDefault is passed by ref so VisualDesigner can stop Visual Studio's own cut when
        /// it handles the command itself; the three handlers below work the same way.
        /// </summary>
        private void CutBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            if (IsModuleSelected() && visualDesigner != null)
                visualDesigner.CutBeforeExecute(ref CancelDefault);
        }

        private void CopyBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            if (IsModuleSelected() && visualDesigner != null)
                visualDesigner.CopyBeforeExecute(ref CancelDefault);
        }

        private void PasteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            if (IsModuleSelected() && visualDesigner != null)
                visualDesigner.PasteBeforeExecute(ref CancelDefault);
        }

        private void DeleteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            if (IsModuleSelected() && visualDesigner != null)
                visualDesigner.DeleteBeforeExecute(ref CancelDefault);
        }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);

            // Only the first designer to initialize fetches the provider; later ones keep the
            // stored static value.
            if (VSOLEServises == null)
                VSOLEServises = this.GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;

            // hostEdition is set in the Verbs getter, which a designer host reads after Initialize,
            // so it is read here first. Every verb that uses regHelper checks it for null first.
            _ = this.Verbs;
            if (hostEdition == VSHostEdition.VBExpress ||
                hostEdition == VSHostEdition.VCSharpExpress || hostEdition == VSHostEdition.DesktopExpress)
            {
                // The Registrator's busy callback feeds wizardBusy, which blocks Register and
                // Unregister while a registration is in progress.
                regHelper = new ObroVik.Projects.Common.Registrator(ObroVik.Projects.Common.OBDELIXRuntimeType.Office, true);
                regHelper.BusyCallback = new ObroVik.Projects.Common.RegistratorCallback_Delegate(RegistratorCallback);
                // Initialize does not call GetDTE itself, so the DTE is fetched here if nothing
                // has loaded it yet.
                if (dteObj == null)
                    GetDTE();

                if (dteObj != null)
                {
                    if (VSOLEServises != null)
                    {
                        // The wait dialog factory comes from the OLE provider, while the UI shell
                        // and status bar come from this designer's own GetService.
                        using (ServiceProvider sp = new ServiceProvider(VSOLEServises))
                        {
                            dialogFactory = sp.GetService(typeof(Microsoft.VisualStudio.Shell.Interop.SVsThreadedWaitDialogFactory))
                                as Microsoft.VisualStudio.Shell.Interop.IVsThreadedWaitDialogFactory;

                            uiShell = this.GetService(typeof(Microsoft.VisualStudio.Shell.Interop.SVsUIShell))
                                as Microsoft.VisualStudio.Shell.Interop.IVsUIShell;
                            vsStatusBar = this.GetService(typeof(Microsoft.VisualStudio.Shell.Interop.SVsStatusbar))
                                as Microsoft.VisualStudio.Shell.Interop.IVsStatusbar;
                        }
                    }

                    // When VSOLEServises is null, the three shell services stay null but
                    // ConnectToDTE is still called.
                    regHelper.ConnectToDTE(dteObj as EnvDTE._DTE, dialogFactory, uiShell, vsStatusBar);
                }
            }

            this.instance = component as ObroVik.SmartTag.OBDELIXSmartTagModule;
            // The direct cast throws if the host returns a service of another type; a null result
            // simply skips the subscriptions.
            this.iComponentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
            if (iComponentChangeService != null)
            {
                // Handlers are attached here and detached in Dispose with matching delegates.
                iComponentChangeService.ComponentAdding += new ComponentEventHandler(this.ComponentAdding);
                iComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(this.ComponentPropertyChanged);
            }

            // The embedded view needs both the registry switch and the OLE provider. Without
            // either, GetView falls back to the base Control.
            if (this.IsEmbeddedDesignerEnabled() && VSOLEServises != null)
            {
                try
                {
                    // general help verbs
                    this.helpVerbs[0] = "Getting Started";
                    this.helpVerbs[1] = "Deployment";
                    this.helpVerbs[2] = "Learning Center";
                    this.helpVerbs[3] = "Contact Support Service";

                    // The view is built before the edit commands are hooked, so the forwarding
                    // handlers find visualDesigner already set.
                    visualDesigner = new VisualDesigner(VSOLEServises);
                    visualDesigner.Initialize(this, this.Control, (IDesignerHost)GetService(typeof(IDesignerHost)), "SmartTagModule", false, false);
                    ConnectToEditCommands();
                }
                catch (System.Exception ex)
                {
                    // Any failure during setup is shown to the user, and the designer continues
                    // without Edit command forwarding.
                    MessageBox.Show(new OBDELIXSmartTagModuleDesigner.MainWindow(this.GetHWND()), ex.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // The static flag lets only the first designer that reaches this point, while the flag
            // is false, start the one-shot timer.
            if (!TrialPopup.IsTrialPopupShown)
            {
                TrialPopup.IsTrialPopupShown = true;
                this.licenseTimer = new Timer();
                // The Windows Forms timer fires on the UI thread about two seconds after
                // Initialize, once Initialize has returned.
                licenseTimer.Interval = 2000;
                licenseTimer.Tick += new EventHandler(licenseTimer_Tick);
                licenseTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Only the default view technology is offered, and GetView ignores its argument.
        /// </summary>
        ViewTechnology[] IRootDesigner.SupportedTechnologies
        {
            get
            {
                return new ViewTechnology[] { ViewTechnology.Default };
            }
        }

        /// <summary>
        /// Returns the embedded view when it exists, otherwise the base designer's Control.
        /// </summary>
        object IRootDesigner.GetView(ViewTechnology technology)
        {
            if (visualDesigner != null)
                return visualDesigner.View;
            else
                return Control;
        }

        /// <summary>
        /// Reads EmbeddedDesignerEnabled with a default of 1. A missing key or a missing value
        /// means enabled; a stored 0 disables the embedded view.
        /// </summary>
        private bool IsEmbeddedDesignerEnabled()
        {
            using (ObroVik.Projects.Common.OBDELIXRegistry root = ObroVik.Projects.Common.OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik\User Settings\ObroVik 9 for Microsoft Office and .NET\", false))
            {
                if (root.CurrentKey != null)
                {
                    return ((int)root.CurrentKey.GetValue("EmbeddedDesignerEnabled", 1) == 1);
                }
            }
            return true;
        }

        /// <summary>
        /// Throws ApplicationException when no DTE is found. Otherwise it returns the first active
        /// solution project, then the project of the first selected item, then null.
        /// </summary>
        public EnvDTE.Project GetActiveProject()
        {
            this.GetDTE();
            if (DTEObj == null)
            {
                throw new ApplicationException("Error: The active process of Visual Studio is not found.");
            }

            Array projects;

            // ActiveSolutionProjects is read by late-bound reflection on the DTE object and cast
            // to Array.
            projects = DTEObj.GetType().InvokeMember("ActiveSolutionProjects",
                BindingFlags.GetProperty, null, DTEObj,
                null) as Array;

            if (projects.Length > 0)
            {
                return projects.GetValue(0) as EnvDTE.Project;
            }

            // last chance
            EnvDTE.DTE dte = this.DTEObj as EnvDTE.DTE;

            if (dte.SelectedItems != null && dte.SelectedItems.Count > 0)
            {
                // DTE collections are 1-based, so Item(1) is the first selected item.
                EnvDTE.SelectedItem selectedItem = dte.SelectedItems.Item(1);
                if (selectedItem.Project != null)
                {
                    return selectedItem.Project;
                }
                // When the selection is a file rather than a project, its containing project is
                // used.
                if (selectedItem.ProjectItem != null)
                {
                    return selectedItem.ProjectItem.ContainingProject;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the folder of the active project's file, or an empty string when there is no
        /// project, it has no file name, or an error was shown.
        /// </summary>
        public string GetProjectFolder()
        {
            try
            {
                EnvDTE.Project project = GetActiveProject();
                if (project != null)
                {
                    string projectFilename = project.FileName;
                    if (!string.IsNullOrEmpty(projectFilename))
                    {
                        return System.IO.Path.GetDirectoryName(projectFilename);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// Each status query also syncs the Help Panel verb's check mark with the view's current
        /// state.
        /// </summary>
        public bool QueryCommandStatus(uint commandId)
        {
            if (visualDesigner != null)
                helpPanelVerb.Checked = visualDesigner.IsHelpPanelVisible;
            if (commandId == cmdidPropertyPropsPage)
                return true;
            return false;
        }

        /// <summary>
        /// For the supported command, copies the view's auto-arrange state to the verb's check mark
        /// and to the ComponentTray, if the Control is one.
        /// </summary>
        public void VerbCommandExecute(uint commandId)
        {
            if (commandId == cmdidPropertyPropsPage && visualDesigner != null)
            {
                this.autoArrangeVerb.Checked = visualDesigner.IsAutoArrange;
                ComponentTray tray = this.Control as ComponentTray;
                if (tray != null && tray.AutoArrange != autoArrangeVerb.Checked)
                    tray.AutoArrange = autoArrangeVerb.Checked;
            }
        }

        /// <summary>
        /// Sets the design-time Modifiers property to MemberAttributes.Private if it is not
        /// already. Components with no such property, or where setting it throws, are left as they
        /// are.
        /// </summary>
        private void SetPrivateModifier(object component)
        {
            try
            {
                foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(component))
                {
                    if (descriptor.Name == "Modifiers" && (MemberAttributes)descriptor.GetValue(component) != MemberAttributes.Private)
                        descriptor.SetValue(component, MemberAttributes.Private);
                }
            }
            catch { }
        }

        /// <summary>
        /// Commits the transaction after the component is created. On failure it cancels, shows the
        /// error and returns null, so callers must check the result.
        /// </summary>
        private IComponent CreateComponent(IDesignerHost host, DesignerTransaction transaction, Type t)
        {
            IComponent comp = null;
            try
            {
                comp = host.CreateComponent(t);
                transaction.Commit();
            }
            catch (System.Exception ex)
            {
                transaction.Cancel();
                MessageBox.Show(new OBDELIXSmartTagModuleDesigner.MainWindow(this.project.DTE.MainWindow.HWnd), ex.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return comp;
        }

        /// <summary>
        /// Same commit-or-cancel pattern as CreateComponent, for removing a component.
        /// </summary>
        private void DestroyComponent(IDesignerHost host, DesignerTransaction transaction, IComponent component)
        {
            try
            {
                host.DestroyComponent(component);
                transaction.Commit();
            }
            catch (System.Exception ex)
            {
                transaction.Cancel();
                MessageBox.Show(new OBDELIXSmartTagModuleDesigner.MainWindow(this.project.DTE.MainWindow.HWnd), ex.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnVerbAddSmartTag(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;

            if (host != null)
            {
                // The type is resolved by name through the designer host. If it cannot be
                // resolved, the verb does nothing.
                Type controlType = host.GetType("ObroVik.SmartTag.OBDELIXSmartTag");
                if (controlType != null)
                {
                    // The using block disposes the transaction. CreateComponent has already
                    // committed or cancelled it by then.
                    using (DesignerTransaction tran = host.CreateTransaction("Creating new ObroVik.SmartTag.OBDELIXSmartTag..."))
                    {
                        IComponent component = CreateComponent(host, tran, controlType);
                        if (component != null)
                        {
                            // Selecting the new component puts it into the property grid right
                            // away.
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            SetPrivateModifier(component);

                            try
                            {
                                // Drops the first three characters of the site name. Example:
                                // "obdelixSmartTag1" gives an OBDELIXTag of "MySmartTag1" and a caption of
                                // "My SmartTag1". A name shorter than three characters throws, and
                                // the catch below leaves the defaults in place.
                                string str = component.Site.Name.Remove(0, 3);
                                foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(component))
                                {
                                    if (descriptor.Name == "OBDELIXTag")
                                    {
                                        descriptor.SetValue(component, "My" + str);
                                    }
                                    else if (descriptor.Name == "Caption")
                                    {
                                        ObroVik.SmartTag.OBDELIXLocalizedList coll = descriptor.GetValue(component) as ObroVik.SmartTag.OBDELIXLocalizedList;
                                        if (coll != null)
                                        {
                                            // Only the first entry of the localized caption list
                                            // is replaced.
                                            coll[0] = "My " + str;
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The timer is disabled first, so this body runs only once.
        /// </summary>
        private void licenseTimer_Tick(object sender, EventArgs e)
        {
            licenseTimer.Enabled = false;
            // The expiry warning appears only outside a full edition. Otherwise the About dialog
            // opens with the status text "Trial".
            if (this.hostEdition != VSHostEdition.FullVersion && this.trialPeriodExpired)
            {
                MessageBox.Show(new OBDELIXSmartTagModuleDesigner.MainWindow(this.GetHWND()), "Your trial period has expired. You can either purchase a license or uninstall the ObroVik for Microsoft Office and .NET product.", "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                About dlg = new About();
                if (dlg != null)
                {
                    dlg.Status = "Trial";
                    dlg.ShowDialog(new OBDELIXSmartTagModuleDesigner.MainWindow(this.GetHWND()));
                    dlg.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds, shows modally and then disposes an About dialog owned by the IDE main window.
        /// </summary>
        public void OnVerbAbout(object sender, EventArgs e)
        {
            About dlg = new About();
            if (dlg != null)
            {
                dlg.Status = "Trial";
                dlg.ShowDialog(new OBDELIXSmartTagModuleDesigner.MainWindow(this.GetHWND()));
                dlg.Dispose();
            }
        }

        /// <summary>
        /// The designer host and an owner window built from the IDE handle are passed to
        /// HostConfig.
        /// </summary>
        private void OnVerbHostConfig(object sender, EventArgs e)
        {
            HostConfig.RunHostConfig(GetService(typeof(IDesignerHost)) as IDesignerHost, new OBDELIXSmartTagModuleDesigner.MainWindow(this.GetHWND()));
        }

        /// <summary>
        /// Only flips the view's flag; VerbCommandExecute later copies it to the verb and the tray.
        /// </summary>
        private void OnVerbAutoArrange(object sender, EventArgs e)
        {
            if (visualDesigner != null)
                visualDesigner.IsAutoArrange = !visualDesigner.IsAutoArrange;
        }

        private void OnVerbHelpPanel(object sender, EventArgs e)
        {
            if (visualDesigner != null)
                visualDesigner.IsHelpPanelVisible = !visualDesigner.IsHelpPanelVisible;
        }

        /// <summary>
        /// Returns the live helpVerbs list, not a copy, so the help panel sees the entries filled
        /// in Initialize.
        /// </summary>
        SortedList IHelpPanel.GetVerbs()
        {
            return helpVerbs;
        }
        /// <summary>
        /// Keeps the Help Panel verb's check mark in line with the view when the panel is shown or
        /// hidden.
        /// </summary>
        void IHelpPanel.VisibleChanged(bool visible)
        {
            if (visualDesigner != null)
                helpPanelVerb.Checked = visualDesigner.IsHelpPanelVisible;
        }
        /// <summary>
        /// The index matches the helpVerbs keys; any other index, and any exception, does nothing.
        /// </summary>
        void IHelpPanel.ExecuteVerb(int index)
        {
            try
            {
                EnvDTE.ProjectItem currentProjectItem = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
                if (currentProjectItem != null)
                {
                    switch (index)
                    {
                        case 0: // Getting Started
                            {
                                // DTE version "10.0" gets a named topic key, and other versions
                                // get a different identifier string.
                                if (currentProjectItem.DTE.Version == "10.0")
                                    ObroVik.Projects.Common.Utilities.StartHelpProcess(currentProjectItem.DTE.Version, "ObdelixNetSmartTagSample", "office");
                                else
                                    ObroVik.Projects.Common.Utilities.StartHelpProcess(currentProjectItem.DTE.Version, "877fe16e-0d90-4f9a-8ebe-b0c19cdf0833", "office");
                            }
                            break;
                        case 1: // Deployment
                            {
                                if (currentProjectItem.DTE.Version == "10.0")
                                    ObroVik.Projects.Common.Utilities.StartHelpProcess(currentProjectItem.DTE.Version, "ObdelixNetDeployment", "office");
                                else
                                    ObroVik.Projects.Common.Utilities.StartHelpProcess(currentProjectItem.DTE.Version, "4b033ade-a33b-4fd3-b0ab-f139a0b79973", "office");
                            }
                            break;
                        case 2: // Learning Center
                            ObroVik.Projects.Common.Utilities.StartHelpProcess(currentProjectItem.DTE.Version, "http://www.add-in-express.com/learning-center/office-addin-net.php", "office");
                            break;
                        case 3: // Contact Support Service
                            // Environment.TickCount is added to the subject text, so each message
                            // gets a different number.
                            ObroVik.Projects.Common.Utilities.StartHelpProcess(currentProjectItem.DTE.Version, "mailto:support@add-in-express.com?subject=Add-in%20Express.com%20feedback:%20Trial%20{ID:" + Environment.TickCount.ToString() + "}", string.Empty);
                            break;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Called by the Registrator to report whether it is busy.
        /// </summary>
        private void RegistratorCallback(bool busy)
        {
            this.wizardBusy = busy;
        }

        /// <summary>
        /// Skipped while the Registrator reports busy, or when it was never created in a
        /// non-Express edition.
        /// </summary>
        private void OnVerbRegister(object sender, EventArgs e)
        {
            if (!this.wizardBusy && regHelper != null)
                regHelper.RegisterDallaRen(this.project);
        }

        private void OnVerbUnregister(object sender, EventArgs e)
        {
            if (!this.wizardBusy && regHelper != null)
                regHelper.UnregisterDallaRen(this.project);
        }

        /// <summary>
        /// Returns the last path segment of DTE.RegistryRoot, which GetMajorVSVersion treats as a
        /// dotted version.
        /// </summary>
        private string GetVSVersion(EnvDTE.DTE dte)
        {
            return System.IO.Path.GetFileName(dte.RegistryRoot);
        }
        /// <summary>
        /// Example: a segment of "9.0" splits to "9" and "0" and returns 9. A segment that cannot
        /// be parsed throws inside the try and returns 10.
        /// </summary>
        private int GetMajorVSVersion(EnvDTE.DTE dte)
        {
            try
            {
                string[] versions = GetVSVersion(dte).Split('.');
                if (versions.Length > 0)
                    return System.Convert.ToInt32(versions[0]);
            }
            catch (System.Exception) { }
            return 10;
        }

        private void OnVerbPublish(object sender, EventArgs e)
        {
            string projectKind = ObroVik.Projects.Common.Utilities.ToUpperOBDELIXString(this.project.Kind);
            EnvDTE.SolutionBuild build = this.project.DTE.Solution.SolutionBuild;
            string fullPath = string.Empty;
            // Finds the built primary output of the project; if that file does not exist, the user
            // is told the project is not built.
            string path = ObroVik.Projects.Common.Registrator.GetPrimaryOutput(this.project, out fullPath);
            if (File.Exists(path))
            {
                System.Windows.Forms.Form f = null;
                try
                {
                    int supportedApps = 0;
                    string culture = string.Empty;
                    string publicToken = string.Empty;
                    string clickOnceVersion = string.Empty;
                    string applicationName = string.Empty;
                    string dependencies = string.Empty;
                    string imageRuntimeVersion = string.Empty;
                    string allowedCLSIDList = string.Empty;
                    string publisher = string.Empty;

                    // Fills the ref locals from the built assembly; they are then handed to the
                    // publication form.
                    ObroVik.Projects.Common.Utilities.ExamineAssembly(false, path, this.project.DTE.MainWindow.HWnd,
                        ref publicToken, ref clickOnceVersion, ref allowedCLSIDList, ref culture,
                        ref dependencies, ref applicationName, ref publisher,
                        ref supportedApps, ref imageRuntimeVersion);

                    // The form is created from a COM ProgID, with the IDE handle as its
                    // constructor argument. Passing true makes a missing ProgID throw into the
                    // catch below.
                    f = System.Activator.CreateInstance(System.Type.GetTypeFromProgID("ObroVik.Projects.Common.WebPublicationForm", true),
                        this.project.DTE.MainWindow.HWnd) as System.Windows.Forms.Form;

                    if (f != null)
                    {
                        // Stays 0 below major version 10, or when reading TargetFramework fails.
                        uint targerFramworkVersion = 0;
                        if (GetMajorVSVersion(this.project.DTE) >= 10)
                        {
                            try
                            {
                                targerFramworkVersion = System.Convert.ToUInt32(project.Properties.Item("TargetFramework").Value);
                            }
                            catch { }
                        }
                        // SetProperty skips names the form does not expose, so each of these
                        // assignments is optional on the form's side.
                        SetProperty("Package", f, null);
                        SetProperty("VSOLEServises", f, VSOLEServises);
                        SetProperty("TargetFramework", f, targerFramworkVersion);
                        SetProperty("ImageRuntimeVersion", f, imageRuntimeVersion);
                        SetProperty("Processor", f, "x86");
                        SetProperty("Culture", f, culture);
                        SetProperty("PublicToken", f, string.Empty);
                        SetProperty("ClickOnceVersion", f, clickOnceVersion);
                        SetProperty("SupportedApps", f, supportedApps);
                        SetProperty("ApplicationManifest", f, System.IO.Path.GetFileNameWithoutExtension(path));
                        // Example: an output of "MyModule.dll" gives an ApplicationManifest of
                        // "MyModule" and a DeploymentManifest of "mymodule".
                        SetProperty("DeploymentManifest", f, System.IO.Path.GetFileNameWithoutExtension(path).ToLower());
                        SetProperty("Dependencies", f, dependencies);
                        SetProperty("ApplicationName", f, applicationName);
                        SetProperty("Publisher", f, publisher);
                        SetProperty("DTEVersion", f, this.project.DTE.Version);

                        // LoadData runs only after every property has been set, with the project
                        // and the output path as its two arguments.
                        InvokeMethod("LoadData", f, project, path);
                        f.ShowDialog(new OBDELIXSmartTagModuleDesigner.MainWindow(this.project.DTE.MainWindow.HWnd));
                    }
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(new OBDELIXSmartTagModuleDesigner.MainWindow(this.project.DTE.MainWindow.HWnd), ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // The form is disposed whether the dialog closed normally or an exception was
                    // shown.
                    if (f != null)
                    {
                        f.Dispose();
                    }
                }
            }
            else
            {
                MessageBox.Show(new OBDELIXSmartTagModuleDesigner.MainWindow(this.project.DTE.MainWindow.HWnd), "The project is not built.", "ObroVik for Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Access errors get a plain message box; any other error goes to OBDELIXExceptionManager.
        /// </summary>
        private void OnVerbSign(object sender, EventArgs e)
        {
            OBDELIXSmartTagModuleDesigner.MainWindow wnd = new OBDELIXSmartTagModuleDesigner.MainWindow(this.project.DTE.MainWindow.HWnd);
            try
            {
                using (ObroVik.Projects.Common.SignForm f = new ObroVik.Projects.Common.SignForm())
                {
                    f.LoadData(project);
                    f.ShowDialog(wnd);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBox.Show(wnd, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (System.Exception ex)
            {
                ObroVik.Projects.Common.OBDELIXExceptionManager.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Looks up a public instance property by name and sets it; a missing property is ignored
        /// without error.
        /// </summary>
        private void SetProperty(string name, object obj, object value)
        {
            PropertyInfo pi = obj.GetType().GetProperty(name);
            if (pi != null)
            {
                pi.SetValue(obj, value, null);
            }
        }

        /// <summary>
        /// Finds a public method by name and calls it with exactly two arguments; a missing method
        /// is ignored without error.
        /// </summary>
        private void InvokeMethod(string name, object obj, object value1, object value2)
        {
            MethodInfo mi = obj.GetType().GetMethod(name);
            if (mi != null)
            {
                mi.Invoke(obj, new object[] { value1, value2 });
            }
        }

        /// <summary>
        /// Throws for any Windows Forms Control, so adding one to this module fails with that
        /// message, while other components are allowed.
        /// </summary>
        private void ComponentAdding(object sender, ComponentEventArgs e)
        {
            if (e.Component is Control)
            {
                throw new System.Exception("Non OBDELIX components cannot be added.");
            }
        }

        /// <summary>
        /// Changes that report no specific member are ignored; any member change makes the module
        /// update its loader manifest.
        /// </summary>
        private void ComponentPropertyChanged(object sender, ComponentChangedEventArgs e)
        {
            if (e.Member == null)
                return;
            if (instance != null)
                instance.UpdateLoaderManifest();
        }

        /// <summary>
        /// Unhooks the DTE command events before disposing the view, so the forwarding handlers no
        /// longer reach a released view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisconnectEditCommands();
                if (visualDesigner != null)
                {
                    visualDesigner.Dispose();
                    visualDesigner = null;
                }

                if (this.iComponentChangeService != null)
                {
                    // Removing new delegates works because delegate equality compares the target
                    // and method, so these match the ones added in Initialize.
                    iComponentChangeService.ComponentAdding -= new ComponentEventHandler(this.ComponentAdding);
                    iComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(this.ComponentPropertyChanged);
                }

                if (regHelper != null)
                    regHelper.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
