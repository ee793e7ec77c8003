/*
 * Provides the Visual Studio root designer for an ADXXLLModule component. It builds the designer
 * verb menu and, when the registry setting allows, hosts an embedded VisualDesigner view that
 * receives the IDE's Edit.Cut, Copy, Paste and Delete commands while this module's designer is the
 * active window. Initialize is the entry point: it reads the host edition and project through the
 * Verbs getter, creates a Registrator in Express editions, subscribes to component change events,
 * and schedules a one-shot About or trial dialog. Dispose undoes these subscriptions. Through the
 * EnvDTE code model it lists the public static functions, and their parameters, of a nested
 * XLLContainer class in classes derived from ADXXLLModule; it uses these lists to fill list boxes
 * and to check FunctionName and ParameterName edits before they are applied. The publish and
 * signing verbs pass the built output to forms that are configured through reflection.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using ObroVik.Projects.Common;
using ObroVik.MSO;
using ObroVik.Extensions.Design;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Design;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;

namespace ObroVik.Design
{
	/// <summary>
	/// Root designer for one ADXXLLModule document. It also implements IHelpPanel, so the embedded
	/// VisualDesigner can fetch the help verb list and report changes in panel visibility.
	/// Per-document state lives in instance fields. Only VSOLEServises is static, so it is shared
	/// by every designer in the process.
	/// </summary>
	[ComVisible(false)]
	public class XLLModuleDesigner : ComponentDocumentDesigner, IRootDesigner, IHelpPanel
	{
		/// <summary>
		/// P/Invoke to the COM API that returns the running object table. The result is an HRESULT,
		/// and the reserved argument must be zero.
		/// </summary>
		[DllImport("ole32.dll", EntryPoint = "GetRunningObjectTable")]
		public static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

		/// <summary>
		/// P/Invoke to the COM API that creates a bind context. The result is an HRESULT, and the
		/// reserved argument must be zero.
		/// </summary>
		[DllImport("ole32.dll", EntryPoint = "CreateBindCtx")]
		public static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);
		
		/// <summary>
		/// The component passed to Initialize, cast to ADXXLLModule. It is null when the component
		/// is another type. ComponentPropertyChanging reads its Container to find sibling function
		/// descriptors.
		/// </summary>
		private ObroVik.MSO.ADXXLLModule instance;
		/// <summary>
		/// Kept so that Dispose can detach the same five handlers that Initialize attached.
		/// </summary>
		private IComponentChangeService iComponentChangeService = null;
        /// <summary>
        /// Set to a fresh GUID on every Initialize call.
        /// </summary>
        private Guid regMenuGroup;
        /// <summary>
        /// Built once on the first read of Verbs and returned unchanged after that. Enabled states
        /// are therefore fixed when it is built.
        /// </summary>
        private DesignerVerbCollection verbCollection = null;
        /// <summary>
        /// The automation DTE taken from the ProjectItem service. GetDTE resets it on every call,
        /// so it is null whenever that service is unavailable.
        /// </summary>
        private object dteObj = null;
        /// <summary>
        /// Static. The first designer that initializes stores the IOleServiceProvider here, and
        /// later instances reuse it. The embedded designer, the Express services and the publish
        /// form all depend on it.
        /// </summary>
        private static IOleServiceProvider VSOLEServises = null;
        /// <summary>
        /// This field and the next two are filled only in Express editions and are passed to
        /// Registrator.ConnectToDTE. They stay null when no OLE provider was found.
        /// </summary>
        private IVsThreadedWaitDialogFactory dialogFactory;
		private IVsUIShell uiShell;
		private IVsStatusbar vsStatusBar;
		/// <summary>
		/// Null when the embedded designer is disabled or failed to construct. Every forwarding
		/// path checks for null before using it.
		/// </summary>
		private VisualDesigner visualDesigner = null;
        /// <summary>
        /// Created only in Express editions. The register and unregister verbs do nothing while it
        /// is null.
        /// </summary>
        private Registrator regHelper = null;
        /// <summary>
        /// True only when a folder named Loader exists next to the project file. It gates the
        /// Express-only verbs.
        /// </summary>
        private bool validProject = false;
        /// <summary>
        /// The containing project, resolved lazily in the Verbs getter. The publish, sign and
        /// component-error dialogs dereference it to find the main window handle.
        /// </summary>
        private EnvDTE.Project project = null;
        /// <summary>
        /// The four CommandEvents objects are held in fields so that Dispose can unsubscribe from
        /// them. A DTE events object that is held only in a local variable can be collected, and it
        /// then stops raising events.
        /// </summary>
        private CommandEvents cutEvent = null;
        private CommandEvents copyEvent = null;
        private CommandEvents pasteEvent = null;
        private CommandEvents deleteEvent = null;
        /// <summary>
        /// Kept so that its Checked mark can be synced with the VisualDesigner's help panel state
        /// in QueryCommandStatus and IHelpPanel.VisibleChanged.
        /// </summary>
        private DesignerVerb helpPanelVerb = null;
        /// <summary>
        /// Kept so that VerbCommandExecute can set its Checked mark from the VisualDesigner's
        /// auto-arrange state.
        /// </summary>
        private DesignerVerb autoArrangeVerb = null;
        /// <summary>
        /// Help panel entries keyed 0 to 3. IHelpPanel.ExecuteVerb switches on the same integer
        /// keys, so the two must stay aligned.
        /// </summary>
        private SortedList helpVerbs = new SortedList();
        /// <summary>
        /// Set once in the constructor. It disables several Express verbs and selects the
        /// expired-trial warning in licenseTimer_Tick.
        /// </summary>
        private bool trialPeriodExpired = false;
        /// <summary>
        /// One-shot timer that shows the startup dialog. It is created only by the first designer
        /// that finds TrialPopup.IsTrialPopupShown false.
        /// </summary>
        private System.Windows.Forms.Timer licenseTimer;
        /// <summary>
        /// Stays FullVersion unless the Verbs getter matches one of the three Express edition
        /// strings.
        /// </summary>
        private VSHostEdition hostEdition = VSHostEdition.FullVersion;
        /// <summary>
        /// Set by the Registrator through RegistratorCallback. While it is true, the register and
        /// unregister verbs ignore clicks.
        /// </summary>
        private bool wizardBusy = false;

        /// <summary>
        /// Any DTE.Edition string not matched in the Verbs getter maps to FullVersion.
        /// </summary>
        private enum VSHostEdition
		{
			FullVersion,
			VCSharpExpress,
			VBExpress,
			DesktopExpress
        }

        #region VSMSO 4.1 compatibility code
        /// <summary>
        /// Private copy of the EnvDTE type-reference values with the same names and numbers. The
        /// code-model walks below use EnvDTE's own enums.
        /// </summary>
        private enum vsCMTypeRef
        {
            vsCMTypeRefOther = 0,
            vsCMTypeRefCodeType = 1,
            vsCMTypeRefArray = 2,
            vsCMTypeRefVoid = 3,
            vsCMTypeRefPointer = 4,
            vsCMTypeRefString = 5,
            vsCMTypeRefObject = 6,
            vsCMTypeRefByte = 7,
            vsCMTypeRefChar = 8,
            vsCMTypeRefShort = 9,
            vsCMTypeRefInt = 10,
            vsCMTypeRefLong = 11,
            vsCMTypeRefFloat = 12,
            vsCMTypeRefDouble = 13,
            vsCMTypeRefDecimal = 14,
            vsCMTypeRefBool = 15,
            vsCMTypeRefVariant = 16
        }

        /// <summary>
        /// Private copy of the EnvDTE code-element kinds. The walks below compare element.Kind
        /// against EnvDTE.vsCMElement instead.
        /// </summary>
        private enum vsCMElement
        {
            vsCMElementOther = 0,
            vsCMElementClass = 1,
            vsCMElementFunction = 2,
            vsCMElementVariable = 3,
            vsCMElementProperty = 4,
            vsCMElementNamespace = 5,
            vsCMElementParameter = 6,
            vsCMElementAttribute = 7,
            vsCMElementInterface = 8,
            vsCMElementDelegate = 9,
            vsCMElementEnum = 10,
            vsCMElementStruct = 11,
            vsCMElementUnion = 12,
            vsCMElementLocalDeclStmt = 13,
            vsCMElementFunctionInvokeStmt = 14,
            vsCMElementPropertySetStmt = 15,
            vsCMElementAssignmentStmt = 16,
            vsCMElementInheritsStmt = 17,
            vsCMElementImplementsStmt = 18,
            vsCMElementOptionStmt = 19,
            vsCMElementVBAttributeStmt = 20,
            vsCMElementVBAttributeGroup = 21,
            vsCMElementEventsDeclaration = 22,
            vsCMElementUDTDecl = 23,
            vsCMElementDeclareDecl = 24,
            vsCMElementDefineStmt = 25,
            vsCMElementTypeDef = 26,
            vsCMElementIncludeStmt = 27,
            vsCMElementUsingStmt = 28,
            vsCMElementMacro = 29,
            vsCMElementMap = 30,
            vsCMElementIDLImport = 31,
            vsCMElementIDLImportLib = 32,
            vsCMElementIDLCoClass = 33,
            vsCMElementIDLLibrary = 34,
            vsCMElementImportStmt = 35,
            vsCMElementMapEntry = 36,
            vsCMElementVCBase = 37,
            vsCMElementEvent = 38,
            vsCMElementModule = 39
        }

        /// <summary>
        /// These values are bit flags, so vsCMAccessProjectOrProtected is Project | Protected, that
        /// is 4 | 8 = 12.
        /// </summary>
        private enum vsCMAccess
        {
            vsCMAccessPublic = 1, //1
            vsCMAccessPrivate = 2, //2
            vsCMAccessProject = 4, //4
            vsCMAccessProtected = 8, //8
            vsCMAccessProjectOrProtected = 12, //12
            vsCMAccessDefault = 32, //32
            vsCMAccessAssemblyOrFamily = 64, //64
            vsCMAccessWithEvents = 128 //128
        }

        /// <summary>
        /// These values are bit flags and can be combined. ProcessClass tests FunctionKind against
        /// EnvDTE's Function | Sub, which is 128 | 64 = 192.
        /// </summary>
        private enum vsCMFunction
        {
            vsCMFunctionOther = 0, //0
            vsCMFunctionSub = 64, //64
            vsCMFunctionFunction = 128,  //128
            vsCMFunctionPropertyGet = 2, //2
            vsCMFunctionPropertyLet = 4, //4
            vsCMFunctionPropertySet = 8, //8
            vsCMFunctionPropertyAssign = 32, //32
            vsCMFunctionConstructor = 1, // 1
            vsCMFunctionDestructor = 512, //512
            vsCMFunctionOperator = 1024, //1024
            vsCMFunctionConstant = 8192, //8192
            vsCMFunctionVirtual = 2048, //2048
            vsCMFunctionPure = 4096, //4096
            vsCMFunctionShared = 16384, //16384
            vsCMFunctionInline = 32768, //32768
            vsCMFunctionComMethod = 65536, //65536
            vsCMFunctionTopLevel = 256, //256
            vsCMFunctionPutRef = 16 //16
        }

        #endregion

        /// <summary>
        /// The license is checked once per designer instance. Only the outcome is recorded here;
        /// the Verbs getter and the startup timer read it later.
        /// </summary>
        public XLLModuleDesigner()
        {
            if (!EvaluationChecker.ValidateLicense())
            {
                trialPeriodExpired = true;
            }
        }

        #region Helper methods
        /// <summary>
        /// Wraps a raw window handle as an IWin32Window, so that MessageBox.Show and ShowDialog can
        /// take the Visual Studio main window as their owner.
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
                get { return handle; }
            }
        }

        /// <summary>
        /// Returns whatever GetDTE last stored. Callers that need a current value call GetDTE
        /// first, as GetActiveProject does.
        /// </summary>
        public object DTEObj
        {
            get { return dteObj; }
        }

        /// <summary>
        /// Clears the field before looking it up again, so a failed lookup leaves null rather than
        /// a stale DTE.
        /// </summary>
        private void GetDTE()
        {
            dteObj = null;
            EnvDTE.ProjectItem projectItem = GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
            if (projectItem != null)
            {
                dteObj = projectItem.DTE;
            }
        }
        #endregion

        /// <summary>
        /// Refreshes the DTE on every call. When the object is not a DTE, it returns IntPtr.Zero,
        /// and the dialogs that use it then get no owner handle.
        /// </summary>
        public IntPtr GetHWND()
        {
            GetDTE();
            if (dteObj is DTE)
            {
                return (dteObj as DTE).MainWindow.HWnd;
            }
            return IntPtr.Zero;
        }

        public override DesignerVerbCollection Verbs
        {
            get
            {
                // The project, host edition and validProject are resolved on first access to
                // Verbs, which Initialize makes.
                if (project == null)
                {
                    EnvDTE.ProjectItem projectItem = GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
                    if (projectItem != null)
                    {
                        // The edition strings are compared exactly. Any other value leaves
                        // hostEdition as FullVersion.
                        if (projectItem.DTE.Edition == "C# Express")
						{
							hostEdition = VSHostEdition.VCSharpExpress;
                        }
						else if (projectItem.DTE.Edition == "VB Express")
						{
							hostEdition = VSHostEdition.VBExpress;
                        }
						else if (projectItem.DTE.Edition == "Desktop Express")
						{
							hostEdition = VSHostEdition.DesktopExpress;
                        }
						// The project is assigned only here. While the ProjectItem service is
						// missing, project stays null and this block runs again on the next read
						// of Verbs.
						project = projectItem.ContainingProject;
						// For a project file in folder P, the check looks for P\Loader. The
						// project must therefore sit beside that folder for the Express verbs to
						// be enabled.
						if (Directory.Exists(Path.Combine(Path.GetDirectoryName(project.FullName), "Loader")))
							validProject = true;
					}
                }
                // Once built, the collection is never rebuilt. Later changes to validProject or
                // the trial state do not change the Enabled flags.
                if (verbCollection == null)
                {
					// c is 4 in Express editions and 0 otherwise, and the five common verbs start
					// at index c. An Express edition gets 9 verbs, with the common ones at 4 to 8.
					// A full edition gets 5 verbs at 0 to 4.
					int c = hostEdition == VSHostEdition.VBExpress || hostEdition == VSHostEdition.VCSharpExpress || hostEdition == VSHostEdition.DesktopExpress ? 4 : 0;
					DesignerVerb[] verbs = new DesignerVerb[5 + c];
					if (c > 0)
					{
						verbs[0] = new DesignerVerb("Register OBDELIX Project", new EventHandler(OnVerbRegister));
						verbs[0].Enabled = validProject && !trialPeriodExpired;
                        verbs[1] = new DesignerVerb("Unregister OBDELIX Project", new EventHandler(OnVerbUnregister));
						// Unregister depends only on validProject, so it stays available after the
						// trial expires.
						verbs[1].Enabled = validProject;
						verbs[2] = new DesignerVerb("Publish OBDELIX Project", new EventHandler(OnVerbPublish));
						verbs[2].Enabled = validProject && !trialPeriodExpired;
						verbs[3] = new DesignerVerb("Signing Options", new EventHandler(OnVerbSign));
						verbs[3].Enabled = validProject && !trialPeriodExpired;
                    }

					// Common verbs. autoArrangeVerb and helpPanelVerb are also stored in fields so
					// that their check marks can be updated later.
					verbs[c] = new DesignerVerb("Add Excel Function Category", new EventHandler(OnVerbExcelFunctionCategory));
					autoArrangeVerb = new DesignerVerb("Auto Arrange", new EventHandler(OnVerbAutoArrange));
					verbs[c + 1] = autoArrangeVerb;
					helpPanelVerb = new DesignerVerb("Help Panel", new EventHandler(OnVerbHelpPanel));
					verbs[c + 2] = helpPanelVerb;
					verbs[c + 3] = new DesignerVerb("Host Configuration", new EventHandler(OnVerbHostConfig));
					verbs[c + 4] = new DesignerVerb("About...", new EventHandler(OnVerbAbout));
					verbCollection = new DesignerVerbCollection(verbs);
                }
                return verbCollection;
            }
        }

        /// <summary>
        /// Subscribes BeforeExecute on the IDE's Copy, Cut, Paste and Delete commands, looked up by
        /// name. These events fire for the whole IDE, so the handlers filter with IsModuleSelected.
        /// If any step throws, the remaining subscriptions are skipped, the ones already made stay
        /// in place, and the fields for the skipped commands remain null.
        /// </summary>
        private void ConnectToEditCommands()
        {
            EnvDTE.Command command = null;
            EnvDTE.ProjectItem projectItem = GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
            if (projectItem != null)
            {
                try
                {
                    command = projectItem.DTE.Commands.Item("Edit.Copy", -1);
                    if (command != null)
                    {
                        copyEvent = projectItem.DTE.Events.get_CommandEvents(command.Guid, command.ID) as CommandEvents;
                        copyEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(this.CopyBeforeExecute);
                    }
                    command = projectItem.DTE.Commands.Item("Edit.Cut", -1);
                    if (command != null)
                    {
                        cutEvent = projectItem.DTE.Events.get_CommandEvents(command.Guid, command.ID) as CommandEvents;
                        cutEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(this.CutBeforeExecute);
                    }
                    command = projectItem.DTE.Commands.Item("Edit.Paste", -1);
                    if (command != null)
                    {
                        pasteEvent = projectItem.DTE.Events.get_CommandEvents(command.Guid, command.ID) as CommandEvents;
                        pasteEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(this.PasteBeforeExecute);
                    }
                    command = projectItem.DTE.Commands.Item("Edit.Delete", -1);
                    if (command != null)
                    {
                        deleteEvent = projectItem.DTE.Events.get_CommandEvents(command.Guid, command.ID) as CommandEvents;
                        deleteEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(this.DeleteBeforeExecute);
                    }
                }
                catch
                {
                    //bury any exception
                }
            }
        }

        /// <summary>
        /// Removes each handler with a new delegate to the same method on this instance, which
        /// compares equal to the one added. Each field is then nulled, so a second call does
        /// nothing.
        /// </summary>
        private void DisconnectEditCommands()
        {
            try
            {
                if (cutEvent != null)
                {
                    cutEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(this.CutBeforeExecute);
                    cutEvent = null;
                }
                if (copyEvent != null)
                {
                    copyEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(this.CopyBeforeExecute);
                    copyEvent = null;
                }
                if (pasteEvent != null)
                {
                    pasteEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(this.PasteBeforeExecute);
                    pasteEvent = null;
                }
                if (deleteEvent != null)
                {
                    deleteEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(this.DeleteBeforeExecute);
                    deleteEvent = null;
                }
            }
            catch (Exception)
            {
                //bury any exception
            }
        }

        /// <summary>
        /// Returns true only when the IDE's active window hosts an IDesignerHost whose root
        /// component is this designer's root component. This lets the global edit-command handlers
        /// act only for this document. A missing DTE, no active window, a non-designer window or
        /// any exception gives false.
        /// </summary>
        private bool IsModuleSelected()
        {
            EnvDTE.ProjectItem projectItem = GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
            if (projectItem != null)
                try
                {
                    DTE dte = projectItem.DTE;
                    if (dte != null)
                    {
                        EnvDTE.Window win = null;
                        try
                        {
                            win = dte.ActiveWindow;
                        }
                        catch { }
                        if (win != null)
                        {
                            IDesignerHost activeDesigner = null;
                            try
                            {
                                activeDesigner = win.Object as IDesignerHost;
                            }
                            catch { }
                            if (activeDesigner != null && (GetService(typeof(IDesignerHost)) as IDesignerHost).RootComponent.Equals(activeDesigner.RootComponent))
                                return true;
                        }
                    }
                }
                catch
                {
                    //bury any exception
                }
            return false;
        }

		/// <summary>
		/// Each of the four forwarding handlers passes CancelDefault by reference, so the
		/// VisualDesigner can stop the IDE's default cut, copy, paste or delete for this document.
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
            // Must run first, because GetService on a ComponentDesigner goes through the
            // component's site, which base.Initialize sets up.
            base.Initialize(component);

            // The provider is fetched only when no earlier designer in the process stored one.
            if (VSOLEServises == null)
                VSOLEServises = GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;

            // This Express-only block depends on hostEdition, which the Verbs getter reads
            // (DTE.Edition); a designer host calls Initialize before it reads the verbs.
            _ = this.Verbs;
            if (hostEdition == VSHostEdition.VBExpress || hostEdition == VSHostEdition.VCSharpExpress || hostEdition == VSHostEdition.DesktopExpress)
			{
				// In Express editions the Registrator handles the register and unregister verbs.
				// Its busy callback keeps wizardBusy current.
				this.regHelper = new Registrator(OBDELIXRuntimeType.Office, true);
				this.regHelper.BusyCallback = new RegistratorCallback_Delegate(RegistratorCallback);
				// The Verbs getter does not fill dteObj, so it is looked up here when still null.
				if (this.dteObj == null)
				{
					GetDTE();
				}
				if (this.dteObj != null)
				{
					// If no OLE provider exists, the three services stay null, but ConnectToDTE is
					// still called with them.
					if (VSOLEServises != null)
					{
						// The package's own view of the OLE provider, as in the other module designers.
						using (ObroVik.Wizard.ServiceProvider sp = new ObroVik.Wizard.ServiceProvider(VSOLEServises))
						{
							// The wait-dialog factory comes through the package provider. The UI
							// shell and status bar come from the designer's own GetService.
							dialogFactory = sp.GetService(typeof(SVsThreadedWaitDialogFactory)) as IVsThreadedWaitDialogFactory;
							uiShell = GetService(typeof(SVsUIShell)) as IVsUIShell;
							vsStatusBar = GetService(typeof(SVsStatusbar)) as IVsStatusbar;
						}
					}
					this.regHelper.ConnectToDTE(this.dteObj as _DTE, this.dialogFactory, this.uiShell, this.vsStatusBar);
				}
			}

			// A new GUID on each Initialize call.
			this.regMenuGroup = System.Guid.NewGuid();

			// Null when the component is not an ADXXLLModule.
			instance = component as ObroVik.MSO.ADXXLLModule;

			// The same five handlers are removed in Dispose. ComponentChanging is the one that
			// validates edits.
			iComponentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			if (iComponentChangeService != null)
			{
				iComponentChangeService.ComponentAdding += new ComponentEventHandler(ComponentAdding);
				iComponentChangeService.ComponentAdded += new ComponentEventHandler(ComponentAdded);
				iComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(ComponentPropertyChanged);
				iComponentChangeService.ComponentChanging += new ComponentChangingEventHandler(ComponentPropertyChanging);
				iComponentChangeService.ComponentRemoving += new ComponentEventHandler(ComponentRemoving);
			}

			// The embedded view needs both the registry setting and an OLE provider. Without
			// either, GetView falls back to the base Control.
			if (this.IsEmbeddedDesignerEnabled() && VSOLEServises != null)
			{
				try
				{
					// Keys 0 to 3 must match the cases in IHelpPanel.ExecuteVerb.
					this.helpVerbs[0] = "Getting Started";
					this.helpVerbs[1] = "Deployment";
					this.helpVerbs[2] = "Learning Center";
					this.helpVerbs[3] = "Contact Support Service";
					this.visualDesigner = new VisualDesigner(VSOLEServises);
					this.visualDesigner.Initialize(this, Control, (IDesignerHost)GetService(typeof(IDesignerHost)), "XLLModule", true, false);
					// The edit commands are connected only after the VisualDesigner is constructed
					// and initialized. If either step throws, the error is shown and the commands
					// stay unconnected, but visualDesigner keeps the object already assigned.
					this.ConnectToEditCommands();
				}
				catch (Exception error)
				{
					// Shown with the Visual Studio main window as owner, taken from GetHWND.
					MessageBox.Show(new MainWindow(this.GetHWND()), error.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			// The flag is set before the timer is created, so the first designer that finds it
			// false schedules the startup dialog. Any designer that checks later skips it.
			if (!TrialPopup.IsTrialPopupShown)
			{
				TrialPopup.IsTrialPopupShown = true;
				this.licenseTimer = new System.Windows.Forms.Timer();
				// At a 2000 ms interval the dialog appears about two seconds after Initialize. A
				// Windows Forms timer raises Tick on the UI thread.
				this.licenseTimer.Interval = 2000;
				this.licenseTimer.Tick += new EventHandler(this.licenseTimer_Tick);
				this.licenseTimer.Enabled = true;
			}
		}

		/// <summary>
		/// Reports only the default view technology, which GetView accepts whatever value is
		/// passed.
		/// </summary>
		ViewTechnology[] IRootDesigner.SupportedTechnologies
		{
			get { return new ViewTechnology[] { ViewTechnology.Default }; }
		}

		/// <summary>
		/// Returns the embedded VisualDesigner view when one exists, and otherwise the base
		/// designer's Control.
		/// </summary>
		Object IRootDesigner.GetView(ViewTechnology technology)
		{
			if (this.visualDesigner != null)
				return this.visualDesigner.View;
			return this.Control;
		}

		/// <summary>
		/// Returns false only when the EmbeddedDesignerEnabled value exists and is not 1. A missing
		/// key or value counts as enabled. A value stored as a non-integer type makes the int cast
		/// throw.
		/// </summary>
		private bool IsEmbeddedDesignerEnabled()
		{
			using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik\User Settings\ObroVik 9 for Microsoft Office and .NET\", false))
			{
				if (reg.CurrentKey != null)
					return ((int)reg.CurrentKey.GetValue("EmbeddedDesignerEnabled", 1) == 1);
			}
			return true;
		}

		/// <summary>
		/// Each status query also refreshes the Help Panel verb's check mark from the
		/// VisualDesigner. Only command id 297 is reported as supported, the same id that
		/// VerbCommandExecute handles.
		/// </summary>
		public bool QueryCommandStatus(uint commandId)
		{
			if (this.visualDesigner != null)
				this.helpPanelVerb.Checked = this.visualDesigner.IsHelpPanelVisible;

			if (commandId == 297u)
				return true;
			
			return false;
		}

		/// <summary>
		/// For command id 297, copies the VisualDesigner's auto-arrange state onto the verb check
		/// mark and then onto the component tray. The tray is written only when its value differs.
		/// </summary>
		public void VerbCommandExecute(uint commandId)
		{
			if (commandId == 297u)
			{
				if (this.visualDesigner != null)
				{
					this.autoArrangeVerb.Checked = this.visualDesigner.IsAutoArrange;
					ComponentTray tray = this.Control as ComponentTray;
					if (tray != null && tray.AutoArrange != this.autoArrangeVerb.Checked)
						tray.AutoArrange = this.autoArrangeVerb.Checked;
				}
			}
		}

		/// <summary>
		/// Appends the parameter names of one code-model function to list. EnvDTE collections are
		/// 1-based, so the loop runs from 1 to Count inclusive.
		/// </summary>
		private void ProcessParameters(EnvDTE.CodeFunction memberObj, ArrayList list)
        {
            EnvDTE.CodeParameter param = null;
            EnvDTE.CodeElements cElements = memberObj.Parameters;

            if (cElements != null)
            {
                for (int i = 1; i <= cElements.Count; i++)
                {
                    param = cElements.Item(i) as EnvDTE.CodeParameter;
                    bool isLocated = false;

                    // Parameter names are added only once; duplicates are detected with
                    // Utilities.CompareOBDELIXStrings, so the list has no repeats under that
                    // comparison.
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (Utilities.CompareOBDELIXStrings((string)list[j], param.Name))
                        {
                            isLocated = true;
                            break;
                        }
                    }
                    if (!isLocated)
                    {
                        list.Add(param.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when any class base of classObj resolves, through Type.GetType
        /// (non-throwing, case-insensitive), to baseType or a subclass of it. A C++ base name
        /// written with "::" is rewritten with dots. A base that cannot be resolved to a runtime
        /// type is searched recursively through its own code-model bases. For A : B where B is not
        /// resolvable, the method looks at B's bases next. Any exception, including a base that is
        /// not a CodeClass, gives false.
        /// </summary>
        private bool ProcessBases(EnvDTE.CodeClass classObj, Type baseType)
        {
            // ObroVik.MSO...
            Type targetType;
            string elementFullName;
            EnvDTE.CodeElement cBaseElement = null;
            EnvDTE.CodeElements cBaseElements = null;

            try
            {
                cBaseElements = classObj.Bases;
                for (int j = 1; j <= cBaseElements.Count; j++)
                {
                    cBaseElement = cBaseElements.Item(j);
                    if (cBaseElement.Kind == EnvDTE.vsCMElement.vsCMElementClass || cBaseElement.Kind == EnvDTE.vsCMElement.vsCMElementVCBase)
                    {
                        elementFullName = cBaseElement.FullName;
                        elementFullName = elementFullName.Replace("::", ".");
                        // Unqualified base names are assumed to be in ObroVik.MSO so Type.GetType
                        // can resolve them; e.g. "ADXXLLModule" becomes
                        // "ObroVik.MSO.ADXXLLModule".
                        if (elementFullName.IndexOf(".") == -1)
                        {
                            elementFullName = "ObroVik.MSO." + elementFullName;
                        }
                        targetType = Type.GetType(elementFullName, false, true);
                        if (targetType != null)
                        {
                            if (targetType.IsSubclassOf(baseType) || targetType.Equals(baseType))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (ProcessBases(cBaseElement as EnvDTE.CodeClass, baseType))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Only classes that pass ProcessBases are scanned. The first child named XLLContainer is
        /// taken as a class, and only its public, static, Function- or Sub-kind members count. An
        /// empty functionName collects unique function names into fxList. A non-empty name finds
        /// that function, appends its parameter names instead, and stops at the first match.
        /// </summary>
        private void ProcessClass(EnvDTE.CodeClass _class, string functionName, ArrayList fxList, Type baseType)
        {
            if (ProcessBases(_class, baseType))
            {
                string name;
                EnvDTE.CodeElement cElement, mElement;
                EnvDTE.CodeElements cElements;
                EnvDTE.CodeElements mElements;
                cElements = _class.Children;
                if (cElements != null)
                {
                    for (int count = 1; count <= cElements.Count; count++)
                    {
                        cElement = cElements.Item(count);
                        if (Utilities.CompareOBDELIXStrings(cElement.Name, "XLLContainer"))
                        {
                            mElements = (cElement as EnvDTE.CodeClass).Members;
                            for (int j = 1; j <= mElements.Count; j++)
                            {
                                mElement = mElements.Item(j);
                                if (mElement.Kind == EnvDTE.vsCMElement.vsCMElementFunction &&
                                    (mElement as EnvDTE.CodeFunction).Access == EnvDTE.vsCMAccess.vsCMAccessPublic &&
                                    (mElement as EnvDTE.CodeFunction).IsShared &&
                                    ((mElement as EnvDTE.CodeFunction).FunctionKind & (EnvDTE.vsCMFunction.vsCMFunctionFunction | EnvDTE.vsCMFunction.vsCMFunctionSub)) > 0)
                                {
                                    name = mElement.Name;
                                    // Exactly string.Empty selects name-listing mode. Any other
                                    // value, including null, selects parameter mode.
                                    if (functionName == string.Empty)
                                    {
                                        bool isLocated = false;
                                        for (int k = 0; k < fxList.Count; k++)
                                        {
                                            if (Utilities.CompareOBDELIXStrings((string)fxList[k], name))
                                            {
                                                isLocated = true;
                                                break;
                                            }
                                        }
                                        if (!isLocated)
                                        {
                                            fxList.Add(name);
                                        }
                                    }
                                    else
                                    {
                                        if (Utilities.CompareOBDELIXStrings(functionName, name, false))
                                        {
                                            ProcessParameters(mElement as EnvDTE.CodeFunction, fxList);
                                            return;
                                        }
                                    }
                                }
                            }
                            // Only the first XLLContainer child is scanned, whether or not it held
                            // a match.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recurses into nested namespaces and passes classes to ProcessClass. Other element kinds
        /// are ignored, and classes nested inside classes are reached only through the XLLContainer
        /// lookup.
        /// </summary>
        private void ProcessNamespace(EnvDTE.CodeNamespace _namespace, string functionName, ArrayList fxList, Type baseType)
        {
            EnvDTE.CodeElements elements = null;
            EnvDTE.CodeElement element = null;
            elements = _namespace.Members;
            for (int i = 1; i <= elements.Count; i++)
            {
                element = elements.Item(i);
                switch (element.Kind)
                {
                    case EnvDTE.vsCMElement.vsCMElementClass:
                        ProcessClass(element as EnvDTE.CodeClass, functionName, fxList, baseType);
                        break;
                    case EnvDTE.vsCMElement.vsCMElementNamespace:
                        ProcessNamespace(element as EnvDTE.CodeNamespace, functionName, fxList, baseType);
                        break;
                }
            }
        }

        /// <summary>
        /// Walks project items recursively. Items with a FileCodeModel are code files, and their
        /// top-level classes and namespaces are scanned. Items without one, such as folders, are
        /// descended into. A code file's own child items are not visited, because recursion happens
        /// only when FileCodeModel is null. Results accumulate in fxList in the mode that
        /// functionName selects.
        /// </summary>
        private void GetExcelFunctionNames(ProjectItems rootObj, Type baseType, string functionName, ArrayList fxList)
        {
            int i, j;
            EnvDTE.FileCodeModel fModel = null;
            EnvDTE.ProjectItem projectItem = null;
            EnvDTE.CodeElement element = null;
            EnvDTE.CodeElements elements = null;
            EnvDTE.ProjectItems projectItems = null;

            projectItems = rootObj;
            for (i = 1; i <= projectItems.Count; i++)
            {
                projectItem = projectItems.Item(i);
                fModel = projectItem.FileCodeModel;
                if (fModel != null)
                {
                    elements = fModel.CodeElements;
                    for (j = 1; j <= elements.Count; j++)
                    {
                        element = elements.Item(j);
                        switch (element.Kind)
                        {
                            case EnvDTE.vsCMElement.vsCMElementClass:
                                ProcessClass(element as EnvDTE.CodeClass, functionName, fxList, baseType);
                                break;
                            case EnvDTE.vsCMElement.vsCMElementNamespace:
                                ProcessNamespace(element as EnvDTE.CodeNamespace, functionName, fxList, baseType);
                                break;
                        }
                    }
                }
                else
                {
                    GetExcelFunctionNames(projectItem.ProjectItems, baseType, functionName, fxList);
                }
            }
        }

        /// <summary>
        /// Throws ApplicationException when no DTE is available. ActiveSolutionProjects is read
        /// late-bound through reflection, and the first entry is returned. With no active project,
        /// the method falls back to the first selected item's project or that item's containing
        /// project. Otherwise it returns null.
        /// </summary>
        public EnvDTE.Project GetActiveProject()
        {
            GetDTE();
            if (DTEObj == null)
            {
                throw new ApplicationException("Error: The active process of Visual Studio is not found.");
            }
            Array array = DTEObj.GetType().InvokeMember("ActiveSolutionProjects", BindingFlags.GetProperty, null, DTEObj, null) as Array;
            if (array.Length > 0)
            {
                return (array.GetValue(0) as EnvDTE.Project);
            }
            else
            {
                DTE dte = DTEObj as DTE;
                if (dte.SelectedItems != null && dte.SelectedItems.Count > 0)
                {
                    EnvDTE.SelectedItem selectedItem = dte.SelectedItems.Item(1);
                    if (selectedItem.Project != null)
                    {
                        return selectedItem.Project;
                    }
                    else if (selectedItem.ProjectItem != null)
                    {
                        return selectedItem.ProjectItem.ContainingProject;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the unique public static function names found in XLLContainer classes of
        /// ADXXLLModule-derived classes. The list box only gets BeginUpdate and EndUpdate around
        /// the scan; the caller adds the names. Exceptions from GetActiveProject or the scan
        /// propagate.
        /// </summary>
        public ArrayList ScanFunctions(ListBox listBox)
        {
            ArrayList list = new ArrayList();
            EnvDTE.Project p = GetActiveProject();
            if (p != null)
            {
                try
                {
                    listBox.BeginUpdate();
                    GetExcelFunctionNames(p.ProjectItems, typeof(ADXXLLModule), String.Empty, list);
                }
                finally
                {
                    listBox.EndUpdate();
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the parameter names of the function called functionName. The list is empty when
        /// no such function or project is found.
        /// </summary>
        public ArrayList ScanParameters(ListBox listBox, string functionName)
        {
            ArrayList list = new ArrayList();
            EnvDTE.Project p = GetActiveProject();
            if (p != null)
            {
                try
                {
                    listBox.BeginUpdate();
                    GetExcelFunctionNames(p.ProjectItems, typeof(ADXXLLModule), functionName, list);
                }
                finally
                {
                    listBox.EndUpdate();
                }
            }
            return list;
        }
		
		// ObroVik.MSO...
		private bool ProcessBases2(EnvDTE.CodeClass classObj, Type baseType)
		{
			Type targetType;
			string elementFullName;
			EnvDTE.CodeElement cBaseElement = null;
			EnvDTE.CodeElements cBaseElements = null;

			try
			{
				cBaseElements = classObj.Bases;
				for (int j = 1; j <= cBaseElements.Count; j++)
				{
					cBaseElement = cBaseElements.Item(j);
					if (cBaseElement.Kind == EnvDTE.vsCMElement.vsCMElementClass || cBaseElement.Kind == EnvDTE.vsCMElement.vsCMElementVCBase)
					{
						elementFullName = cBaseElement.FullName;
						elementFullName = elementFullName.Replace("::", ".");
						if (elementFullName.IndexOf(".") == -1)
							elementFullName = "ObroVik.MSO." + elementFullName;
						targetType = Type.GetType(elementFullName, false, true);
						if (targetType != null)
						{
							if (targetType.IsSubclassOf(baseType) || targetType.Equals(baseType))
								return true;
							if (ProcessBases(cBaseElement as EnvDTE.CodeClass, baseType))
								return true;
						}
						else
						{
							if (ProcessBases(cBaseElement as EnvDTE.CodeClass, baseType))
								return true;
						}
					}
				}
			}
            catch { }
			return false;
		}

		/// <summary>
		/// Adds each matching class straight to the list box, without removing duplicates. When
		/// asProgId is true and the class has a ProgIdAttribute, the attribute's source text is
		/// added with double quotes removed, so "\"A.B\"" becomes A.B. Otherwise the class's full
		/// name is added with "::" replaced by ".".
		/// </summary>
		private void ProcessClass2(EnvDTE.CodeClass _class, ListBox listBox, Type baseType, bool asProgId)
		{
			string exAddinProgId;
			EnvDTE.CodeAttribute attribute = null;
			EnvDTE.CodeElements cElements = null;

			if (ProcessBases2(_class, baseType))
			{
				if (asProgId)
				{
					bool isLocated = false;
					cElements = _class.Attributes;
					for (int count = 1; count <= cElements.Count; count++)
					{
						attribute = cElements.Item(count) as EnvDTE.CodeAttribute;
						if (Utilities.CompareOBDELIXStrings(attribute.FullName.Replace("::", "."), "System.Runtime.InteropServices.ProgIdAttribute"))
						{
							isLocated = true;
							exAddinProgId = attribute.Value;
							exAddinProgId = exAddinProgId.Replace("\"", String.Empty);
							listBox.Items.Add(exAddinProgId);
							break;
						}
					}
					if (!isLocated)
					{
						string fullName = _class.FullName;
						listBox.Items.Add(fullName.Replace("::", "."));
					}
				}
				else
				{
					string fullName = _class.FullName;
					listBox.Items.Add(fullName.Replace("::", "."));
				}
			}
		}

		/// <summary>
		/// Same namespace recursion as ProcessNamespace, but the matching classes go to the list
		/// box through ProcessClass2.
		/// </summary>
		private void ProcessNamespace2(EnvDTE.CodeNamespace _namespace, ListBox listBox, Type baseType, bool asProgId)
		{
			EnvDTE.CodeElements elements = null;
			EnvDTE.CodeElement element = null;
			elements = _namespace.Members;
			for (int i = 1; i <= elements.Count; i++)
			{
				element = elements.Item(i);
				switch (element.Kind)
				{
					case EnvDTE.vsCMElement.vsCMElementClass:
						ProcessClass2(element as EnvDTE.CodeClass, listBox, baseType, asProgId);
						break;
					case EnvDTE.vsCMElement.vsCMElementNamespace:
						ProcessNamespace2(element as EnvDTE.CodeNamespace, listBox, baseType, asProgId);
						break;
				}
			}
		}

		/// <summary>
		/// Same project-item walk as GetExcelFunctionNames: code files are scanned, and items
		/// without a code model are descended into.
		/// </summary>
		private void ProcessItems(EnvDTE.ProjectItems rootObj, ListBox listBox, Type baseType, bool asProgId)
		{
			int i, j;
			EnvDTE.FileCodeModel fModel = null;
			EnvDTE.ProjectItem projectItem = null;
			EnvDTE.CodeElement element = null;
			EnvDTE.CodeElements elements = null;
			EnvDTE.ProjectItems projectItems = null;
			projectItems = rootObj;
			for (i = 1; i <= projectItems.Count; i++)
			{
				projectItem = projectItems.Item(i);
				fModel = projectItem.FileCodeModel;
				if (fModel != null)
				{
					elements = fModel.CodeElements;
					for (j = 1; j <= elements.Count; j++)
					{
						element = elements.Item(j);
						switch (element.Kind)
						{
							case EnvDTE.vsCMElement.vsCMElementClass:
								ProcessClass2(element as EnvDTE.CodeClass, listBox, baseType, asProgId);
								break;
							case EnvDTE.vsCMElement.vsCMElementNamespace:
								ProcessNamespace2(element as EnvDTE.CodeNamespace, listBox, baseType, asProgId);
								break;
						}
					}
				}
				else
					this.ProcessItems(projectItem.ProjectItems, listBox, baseType, asProgId);
			}
		}

		/// <summary>
		/// Lists, by full name, every class in the active project that derives from
		/// ADXXLLAdditionalModule. Exceptions from GetActiveProject propagate to the caller.
		/// </summary>
		public void ScanXLLAdditionalModules(ListBox listBox)
		{
			EnvDTE.Project project = GetActiveProject();
			if (project != null)
			{
				try
				{
					listBox.BeginUpdate();
					this.ProcessItems(project.ProjectItems, listBox, typeof(ADXXLLAdditionalModule), false);
				}
				finally
				{
					listBox.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Validates an edit before it is applied. An invalid edit is rejected by throwing
		/// ApplicationException out of the ComponentChanging event, so the exception reaches
		/// whatever raised the change. A change with no Member, such as a whole-component change,
		/// is never checked.
		/// </summary>
		protected virtual void ComponentPropertyChanging(object sender, ComponentChangingEventArgs e)
        {
            if (e.Member == null)
                return;

            // Renaming a component is refused while a OBDELIXCustomTreeViewCollectionEditor
            // instance is active.
            if (e.Member.Name == "Name")
            {
                if (OBDELIXCustomTreeViewCollectionEditor.ActiveInstance != null)
                {
                    throw new ApplicationException("This property can only be changed in the Properties window of Visual Studio. Please close the designer window and choose the component in the Properties window.");
                }
            }
            else if (e.Component is OBDELIXExcelFunctionDescriptor)
            {
                if (Utilities.CompareOBDELIXStrings(e.Member.Name, "FunctionName"))
                {
                    OBDELIXExcelFunctionDescriptorEditor editor = null;
                    OBDELIXForCheckingPurposesConverter converter = null;
                    try
                    {
                        // ComponentChangingEventArgs does not carry the new value. It is read from
                        // the property's UI editor first and from its converter when the editor
                        // has none. If both are empty, nothing is checked.
                        string newName = String.Empty;

                        editor = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].
                            GetEditor(typeof(System.Drawing.Design.UITypeEditor)) as OBDELIXExcelFunctionDescriptorEditor;
                        converter = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].
                            Converter as OBDELIXForCheckingPurposesConverter;
                        
                        if (editor != null && editor.NewValue != string.Empty)
                        {
                            newName = editor.NewValue;
                        }
                        if (newName == string.Empty && converter != null)
                        {
                            newName = converter.NewValue;
                        }
                        if (newName != string.Empty)
                        {
                            EnvDTE.Project p = GetActiveProject();
                            if (p != null)
                            {
                                bool isLocated = false;
                                ArrayList list = new ArrayList();
                                try
                                {
                                    // Scan errors are swallowed. The list then stays empty, and
                                    // the name is rejected as not existing.
                                    GetExcelFunctionNames(p.ProjectItems, typeof(ADXXLLModule), String.Empty, list);
                                }
                                catch { }
                                for (int i = 0; i < list.Count; i++)
                                {
                                    if (Utilities.CompareOBDELIXStrings((string)list[i], newName, false))
                                    {
                                        isLocated = true;
                                        break;
                                    }
                                }

                                if (!isLocated)
                                {
                                    throw new ApplicationException("A function with the '" + newName + "' name doesn't exist in the 'XLLContainer' class.");
                                }

                                OBDELIXExcelFunctionDescriptor fx;
                                // Rejects the name when another function descriptor in the
                                // module's container already uses it. The component being edited
                                // is excluded.
                                for (int i = 0; i < instance.Container.Components.Count; i++)
                                {
                                    if (instance.Container.Components[i] is OBDELIXExcelFunctionDescriptor)
                                    {
                                        fx = instance.Container.Components[i] as OBDELIXExcelFunctionDescriptor;
                                        if (!fx.Equals(e.Component) && Utilities.CompareOBDELIXStrings(fx.FunctionName, newName, false))
                                        {
                                            throw new ApplicationException("A function with the '" + newName + "' name was already added to the XLLModule.");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Always clears both pending values, even when validation throws, so the
                        // next check cannot pick up a stale name.
                        if (editor != null)
                        {
                            editor.NewValue = string.Empty;
                        }
                        if (converter != null)
                        {
                            converter.NewValue = string.Empty;
                        }
                    }
                }
            }
            else if (e.Component is OBDELIXExcelParameterDescriptor)
            {
                if (Utilities.CompareOBDELIXStrings(e.Member.Name, "ParameterName"))
                {
                    OBDELIXExcelParameterDescriptorEditor editor = null;
                    OBDELIXForCheckingPurposesConverter converter = null;
                    try
                    {
                        string newName = String.Empty;

                        editor = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].
                            GetEditor(typeof(System.Drawing.Design.UITypeEditor)) as OBDELIXExcelParameterDescriptorEditor;
                        converter = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].
                            Converter as OBDELIXForCheckingPurposesConverter;

                        if (editor != null && editor.NewValue != string.Empty)
                        {
                            newName = editor.NewValue;
                        }
                        if (newName == string.Empty && converter != null)
                        {
                            newName = converter.NewValue;
                        }
                        if (newName != string.Empty)
                        {
                            EnvDTE.Project p = GetActiveProject();
                            if (p != null)
                            {
                                bool isLocated = false;
                                ArrayList list = new ArrayList();

                                // Checks the parameter name against the owner function's
                                // parameters as found in code. Unlike the function-name path, scan
                                // exceptions here propagate to the caller.
                                string functionName = (e.Component as OBDELIXExcelParameterDescriptor).Collection.Owner.FunctionName;

                                GetExcelFunctionNames(p.ProjectItems, typeof(ADXXLLModule), functionName, list);
                                for (int i = 0; i < list.Count; i++)
                                {
                                    if (Utilities.CompareOBDELIXStrings((string)list[i], newName, false))
                                    {
                                        isLocated = true;
                                        break;
                                    }
                                }

                                if (!isLocated)
                                {
                                    throw new ApplicationException("A parameter with the '" + newName + "' name doesn't exist in the '" + functionName + "' function.");
                                }

                                OBDELIXExcelFunctionDescriptor fx = (e.Component as OBDELIXExcelParameterDescriptor).Collection.Owner;
                                // Any descriptor in the owner's ParameterDescriptors that already
                                // has the new name rejects the edit.
                                for (int i = 0; i < fx.ParameterDescriptors.Count; i++)
                                {
                                    if (Utilities.CompareOBDELIXStrings(fx.ParameterDescriptors[i].ParameterName, newName, false))
                                    {
                                        throw new ApplicationException("A parameter with the '" + newName + "' name was already added to the collection.");
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (editor != null)
                        {
                            editor.NewValue = string.Empty;
                        }
                        if (converter != null)
                        {
                            converter.NewValue = string.Empty;
                        }
                    }
                }
            }
        }

        #region Create/Destroy component
        /// <summary>
        /// Commits the caller's transaction on success. On failure it cancels the transaction,
        /// shows the error with the project's main window as owner, and returns null. The caller's
        /// using block disposes the transaction.
        /// </summary>
        private IComponent CreateComponent(IDesignerHost host, DesignerTransaction transaction, Type t)
        {
            IComponent component = null;
            try
            {
                component = host.CreateComponent(t);
                transaction.Commit();
            }
            catch (System.Exception exp)
            {
                transaction.Cancel();
                MessageBox.Show(new MainWindow(project.DTE.MainWindow.HWnd), exp.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return component;
        }

        /// <summary>
        /// Commits on success. On failure it cancels the transaction and shows the error with the
        /// project's main window as owner.
        /// </summary>
        private void DestroyComponent(IDesignerHost host, DesignerTransaction transaction, IComponent component)
        {
            try
            {
                host.DestroyComponent(component);
                transaction.Commit();
            }
            catch (System.Exception exp)
            {
                transaction.Cancel();
                MessageBox.Show(new MainWindow(project.DTE.MainWindow.HWnd), exp.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Verb methods
        /// <summary>
        /// Resolves the category type by name through the designer host and creates it inside an
        /// undoable transaction. It then selects the new component and sets its CategoryName to the
        /// site name the host assigned. If the type cannot be resolved, or creation fails, nothing
        /// changes.
        /// </summary>
        protected void OnVerbExcelFunctionCategory(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type cType = host.GetType("ObroVik.MSO.OBDELIXExcelFunctionCategory");
                if (cType != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXExcelFunctionCategory..."))
                    {
                        IComponent component = CreateComponent(host, transaction, cType);
                        if (component != null)
                        {
                            ISelectionService selSvc = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selSvc != null)
                                selSvc.SetSelectedComponents(new IComponent[] { component });
                            (component as ObroVik.MSO.OBDELIXExcelFunctionCategory).CategoryName = component.Site.Name;
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs the host configuration with this designer's host and the Visual Studio window as
		/// owner.
		/// </summary>
		private void OnVerbHostConfig(object sender, EventArgs e)
		{
			HostConfig.RunHostConfig(GetService(typeof(IDesignerHost)) as IDesignerHost, new MainWindow(this.GetHWND()));
		}

		/// <summary>
		/// Toggles only the VisualDesigner's state. The verb's check mark follows later, in
		/// VerbCommandExecute.
		/// </summary>
		private void OnVerbAutoArrange(object sender, EventArgs e)
		{
			if (this.visualDesigner != null)
				this.visualDesigner.IsAutoArrange = !this.visualDesigner.IsAutoArrange;
		}

		/// <summary>
		/// Toggles only the panel. The verb's check mark follows through IHelpPanel.VisibleChanged
		/// or QueryCommandStatus.
		/// </summary>
		private void OnVerbHelpPanel(object sender, EventArgs e)
		{
			if (this.visualDesigner != null)
				this.visualDesigner.IsHelpPanelVisible = !this.visualDesigner.IsHelpPanelVisible;	
        }
        #endregion

        /// <summary>
        /// Returns the same SortedList instance that Initialize filled, not a copy.
        /// </summary>
        SortedList IHelpPanel.GetVerbs()
		{
			return this.helpVerbs;
		}

        /// <summary>
        /// Ignores the argument and reads visibility back from the VisualDesigner.
        /// </summary>
        void IHelpPanel.VisibleChanged(bool visible)
        {
			if (this.visualDesigner != null)
				this.helpPanelVerb.Checked = this.visualDesigner.IsHelpPanelVisible;
        }

        #region IHelpPanel Members
        /// <summary>
        /// Index values match the helpVerbs keys. The first two entries pass one topic identifier
        /// when DTE.Version is exactly "10.0" and a different identifier for any other version. The
        /// last two pass fixed address strings. An unknown index does nothing, and any exception is
        /// swallowed.
        /// </summary>
        void IHelpPanel.ExecuteVerb(int index)
		{
			try
			{
				EnvDTE.ProjectItem projectItem = GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
				if (projectItem != null)
				{
					switch (index)
					{
						case 0:
							if (projectItem.DTE.Version == "10.0")
								Utilities.StartHelpProcess(projectItem.DTE.Version, "ObdelixNetXLLAddinSample", "office");
							else
								Utilities.StartHelpProcess(projectItem.DTE.Version, "bc357554-3b8c-4e8c-acea-9dc14b20380e", "office");
							break;
						case 1:
							if (projectItem.DTE.Version == "10.0")
								Utilities.StartHelpProcess(projectItem.DTE.Version, "ObdelixNetDeployment", "office");
							else
								Utilities.StartHelpProcess(projectItem.DTE.Version, "4b033ade-a33b-4fd3-b0ab-f139a0b79973", "office");
							break;
						case 2:
							Utilities.StartHelpProcess(projectItem.DTE.Version, "http://www.vendor.example/learning-center/office-addin-net.php", "office");
							break;
						case 3:
							// Environment.TickCount is appended inside the subject string, so the
							// subject differs from one call to the next.
							Utilities.StartHelpProcess(projectItem.DTE.Version, "mailto:support@vendor.example?subject=Vendor%20feedback:%20Trial%20{ID:" + Environment.TickCount.ToString() + "}", string.Empty);
							break;
					}
				}
			}
			catch (System.Exception)
			{
				//bury any exception
			}
		}
		#endregion

		/// <summary>
		/// Disables the timer first, so the dialog is shown once. The expired warning appears only
		/// in an Express edition with an expired trial. In every other case, including an expired
		/// full edition, the About dialog opens with status "Trial".
		/// </summary>
		private void licenseTimer_Tick(object sender, EventArgs e)
		{
			this.licenseTimer.Enabled = false;

			if (hostEdition != VSHostEdition.FullVersion && trialPeriodExpired)
			{
				MessageBox.Show(new MainWindow(this.GetHWND()), "Your trial period has expired. You can either purchase a license or uninstall the ObroVik for Microsoft Office and .NET product.",
					"ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else
			{
				About fAbout = new About();
				if (fAbout != null)
				{
					fAbout.Status = "Trial";
					fAbout.ShowDialog(new MainWindow(this.GetHWND()));
					fAbout.Dispose();
				}
			}
		}

		/// <summary>
		/// A dialog shown with ShowDialog is not disposed when it closes, so it is disposed
		/// explicitly afterwards.
		/// </summary>
		public void OnVerbAbout(object sender, EventArgs e)
		{
			About fAbout = new About();
			if (fAbout != null)
			{
				fAbout.Status = "Trial";
				fAbout.ShowDialog(new MainWindow(this.GetHWND()));
				fAbout.Dispose();
			}
		}

		#region Registration
		/// <summary>
		/// Called by the Registrator with true while it is working and with false when it finishes.
		/// </summary>
		private void RegistratorCallback(bool busy)
		{
			this.wizardBusy = busy;
		}

		/// <summary>
		/// Ignored while the Registrator reports busy. The project passed is the one resolved
		/// lazily in the Verbs getter.
		/// </summary>
		private void OnVerbRegister(object sender, EventArgs e)
		{
			if (!this.wizardBusy)
			{
				if (this.regHelper != null)
					this.regHelper.RegisterDallaRen(this.project);
			}
		}

		/// <summary>
		/// Ignored while the Registrator reports busy. The project passed is the one resolved
		/// lazily in the Verbs getter.
		/// </summary>
		private void OnVerbUnregister(object sender, EventArgs e)
		{
			if (!this.wizardBusy)
			{
				if (this.regHelper != null)
					this.regHelper.UnregisterDallaRen(this.project);
			}
		}
		#endregion

		#region Publish
		/// <summary>
		/// Takes the last segment of the registry root, so a root ending in \10.0 gives "10.0".
		/// </summary>
		private string GetVSVersion(DTE dte)
		{
			return Path.GetFileName(dte.RegistryRoot);
		}


		/// <summary>
		/// "10.0" splits into "10" and "0", which gives 10. Split always returns at least one
		/// element, so the fallback of 10 is reached only when parsing throws.
		/// </summary>
		private int GetMajorVSVersion(DTE dte)
		{
			try
			{
				string[] sa = this.GetVSVersion(dte).Split('.');
				if (sa.Length > 0)
					return Convert.ToInt32(sa[0]);
			}
			catch (System.Exception)
			{
				//bury any exception
			}
			return 10;
		}

		/// <summary>
		/// Requires the project's primary output file to exist. Otherwise it warns that the project
		/// is not built. It reads assembly metadata from that file and creates the publication form
		/// late-bound from its ProgID. It then sets the form's properties by name, calls
		/// LoadData(project, file) and shows the form modally. All errors are shown in a message
		/// box, and the form is disposed in every case.
		/// </summary>
		private void OnVerbPublish(object sender, EventArgs e)
		{
			Utilities.ToUpperOBDELIXString(project.Kind);
			SolutionBuild solutionBuild = project.DTE.Solution.SolutionBuild;
			string outputPath;
			string file = Registrator.GetPrimaryOutput(project, out outputPath);
			if (File.Exists(file))
			{
				Form form = null;
				try
				{
					int supportedApps = 0;
					string version = string.Empty;
					string frameworkShortName = string.Empty;
					string exeName = string.Empty;
					string displayName = string.Empty;
					string culture = string.Empty;
					string manifestDependencies = string.Empty;
					string imageRuntimeVersion = string.Empty;
					string publisher = string.Empty;

					Utilities.ExamineAssembly(false, file, project.DTE.MainWindow.HWnd, ref displayName, ref version, ref frameworkShortName, ref culture, ref manifestDependencies, ref exeName, ref publisher, ref supportedApps, ref imageRuntimeVersion);

					form = Activator.CreateInstance(Type.GetTypeFromProgID("ObroVik.Projects.Common.WebPublicationForm", true), new object[] { project.DTE.MainWindow.HWnd }) as Form;
					if (form != null)
					{
						uint targetFramework = 0;
						// TargetFramework is read only when the major version is 10 or above. A
						// missing or unreadable property leaves 0.
						if (this.GetMajorVSVersion(project.DTE) >= 10)
						{
							try
							{
								targetFramework = Convert.ToUInt32(project.Properties.Item("TargetFramework").Value);
							}
							catch { }
						}
						
						// Every property is assigned before LoadData runs. A property the form
						// does not declare is silently skipped by SetProperty.
						this.SetProperty("Package", form, null);
						this.SetProperty("VSOLEServises", form, VSOLEServises);
						this.SetProperty("TargetFramework", form, targetFramework);
						this.SetProperty("ImageRuntimeVersion", form, imageRuntimeVersion);
						this.SetProperty("Processor", form, "x86");
						this.SetProperty("Culture", form, culture);
						this.SetProperty("PublicToken", form, "");
						this.SetProperty("ClickOnceVersion", form, version);
						this.SetProperty("SupportedApps", form, supportedApps);
						this.SetProperty("ApplicationManifest", form, Path.GetFileNameWithoutExtension(file));
						this.SetProperty("DeploymentManifest", form, Path.GetFileNameWithoutExtension(file).ToLower());
						this.SetProperty("Dependencies", form, manifestDependencies);

						this.SetProperty("ApplicationName", form, exeName);
						this.SetProperty("Publisher", form, publisher);
						this.SetProperty("DTEVersion", form, project.DTE.Version);
						this.InvokeMethod("LoadData", form, project, file);
						form.ShowDialog(new MainWindow(project.DTE.MainWindow.HWnd));
					}
				}
				catch (System.Exception exp)
				{
					MessageBox.Show(new MainWindow(project.DTE.MainWindow.HWnd), exp.Message, exp.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					if (form != null)
						form.Dispose();
				}
			}
			else
				MessageBox.Show(new MainWindow(project.DTE.MainWindow.HWnd), "The project is not built.", "ObroVik for Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Opens the signing dialog for the lazily resolved project. An UnauthorizedAccessException
		/// is shown as a plain message box, and any other exception goes to
		/// OBDELIXExceptionManager.ShowError.
		/// </summary>
		private void OnVerbSign(object sender, EventArgs e)
		{
			MainWindow windows = new MainWindow(project.DTE.MainWindow.HWnd);
			try
			{
				using (SignForm f = new SignForm())
				{
					f.LoadData(project);
					f.ShowDialog(windows);
				}
			}
			catch (UnauthorizedAccessException ax)
			{
				MessageBox.Show(windows, ax.Message, ax.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (System.Exception ax)
			{
				OBDELIXExceptionManager.ShowError(this, ax);
			}
		}

		/// <summary>
		/// Looks the property up by name among public members. A missing property does nothing. A
		/// value of the wrong type makes SetValue throw, which OnVerbPublish catches and shows.
		/// </summary>
		private void SetProperty(string name, object obj, object value)
		{
			PropertyInfo pi = obj.GetType().GetProperty(name);
			if (pi != null)
				pi.SetValue(obj, value, null);
		}

		/// <summary>
		/// Calls the named public method with two arguments. A missing method does nothing. If
		/// several public methods share the name, GetMethod throws AmbiguousMatchException.
		/// </summary>
		private void InvokeMethod(string name, object obj, object value1, object value2)
		{
			MethodInfo mi = obj.GetType().GetMethod(name);
			if (mi != null)
				mi.Invoke(obj, new object[] { value1, value2 });
		}
		#endregion

		/// <summary>
		/// Empty virtual hook, subscribed in Initialize, that a subclass can override. The same
		/// applies to the three hooks below.
		/// </summary>
		protected virtual void ComponentPropertyChanged(object sender, ComponentChangedEventArgs e)
        {
        }

        protected virtual void ComponentRemoving(object sender, ComponentEventArgs e)
        {
        }

        protected virtual void ComponentAdding(object sender, ComponentEventArgs e)
        {
        }

        protected virtual void ComponentAdded(object sender, ComponentEventArgs e)
        {

        }

        /// <summary>
        /// Edit commands are disconnected first, so no IDE command can reach the VisualDesigner
        /// after it is disposed. The change-service handlers and the Registrator are released next,
        /// and the base designer is disposed last.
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

				if (iComponentChangeService != null)
				{
					iComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(ComponentPropertyChanged);
					iComponentChangeService.ComponentChanging -= new ComponentChangingEventHandler(ComponentPropertyChanging);
					iComponentChangeService.ComponentAdding -= new ComponentEventHandler(ComponentAdding);
					iComponentChangeService.ComponentAdded -= new ComponentEventHandler(ComponentAdded);
					iComponentChangeService.ComponentRemoving -= new ComponentEventHandler(ComponentRemoving);
				}

				if (regHelper != null)
				{
					regHelper.Dispose();
				}
			}
            base.Dispose(disposing);
        }
    }
}
