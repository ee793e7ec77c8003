/*
 * Acts as the Visual Studio root designer for an additional XLL module component. It offers
 * designer verbs and, when the registry allows it, hosts an embedded visual designer view. While
 * this designer's window is active, it forwards the IDE's Cut, Copy, Paste and Delete commands to
 * that view. It also checks renames of Excel function and parameter descriptors against the
 * project's code. The check walks the active project's items, namespaces and classes through the
 * EnvDTE code model, picks classes whose bases resolve to ADXXLLAdditionalModule, and reads public
 * shared functions of their nested XLLContainer class. Initialize sets up the shared OLE provider,
 * change-service handlers, visual designer, edit-command hooks and a one-shot license timer, and
 * Dispose removes the hooks and handlers.
 */
namespace ObroVik.Design
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using ObroVik.MSO;
    using ObroVik.Extensions.Design;
    using ObroVik.Projects.Common;
    using EnvDTE;

    /// <summary>
    /// ComVisible(false) hides this designer type from COM clients, even though it talks to the IDE
    /// through COM automation objects.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class XLLContainerDesigner : ComponentDocumentDesigner, IRootDesigner, IHelpPanel
    {
        /// <summary>
        /// Wraps a raw window handle as an IWin32Window so that MessageBox.Show and Form.ShowDialog
        /// can take the IDE main window from GetHWND as their owner. A zero handle is passed
        /// through unchanged.
        /// </summary>
        private class MainWindow : IWin32Window
        {
            IntPtr handle = IntPtr.Zero;

            public MainWindow(IntPtr handle)
            {
                this.handle = handle;
            }

            #region IWin32Window Members
            public IntPtr Handle
            {
                get { return this.handle; }
            }
            #endregion
        }

        /// <summary>
        /// Filled in only by the Verbs getter from the DTE.Edition string. Any edition string other
        /// than the three Express names leaves FullVersion.
        /// </summary>
        private enum VSHostEdition
        {
            FullVersion = 0,
            VCSharpExpress = 1,
            VBExpress = 2,
            DesktopExpress = 3
        }

        /// <summary>
        /// The values are bit flags, so combinations are sums: ProjectOrProtected is Project (4)
        /// plus Protected (8), giving 12.
        /// </summary>
        private enum vsCMAccess
        {
            vsCMAccessPublic = 1,
            vsCMAccessPrivate = 2,
            vsCMAccessProject = 4,
            vsCMAccessProtected = 8,
            vsCMAccessProjectOrProtected = 12,
            vsCMAccessDefault = 32,
            vsCMAccessAssemblyOrFamily = 64,
            vsCMAccessWithEvents = 128
        }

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
        /// Each value is a distinct power of two, so several function kinds can be combined in one
        /// value as flags.
        /// </summary>
        private enum vsCMFunction
        {
            vsCMFunctionOther = 0,
            vsCMFunctionConstructor = 1,
            vsCMFunctionPropertyGet = 2,
            vsCMFunctionPropertyLet = 4,
            vsCMFunctionPropertySet = 8,
            vsCMFunctionPutRef = 16,
            vsCMFunctionPropertyAssign = 32,
            vsCMFunctionSub = 64,
            vsCMFunctionFunction = 128,
            vsCMFunctionTopLevel = 256,
            vsCMFunctionDestructor = 512,
            vsCMFunctionOperator = 1024,
            vsCMFunctionVirtual = 2048,
            vsCMFunctionPure = 4096,
            vsCMFunctionConstant = 8192,
            vsCMFunctionShared = 16384,
            vsCMFunctionInline = 32768,
            vsCMFunctionComMethod = 65536
        }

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
        /// The designed root component, cast to ADXXLLAdditionalModule. It is null when the
        /// component is of another type. The function-rename check reads its Container to find
        /// sibling descriptors.
        /// </summary>
        private ADXXLLAdditionalModule instance;
        /// <summary>
        /// Kept so that Dispose can remove the same five handlers that Initialize attached.
        /// </summary>
        private IComponentChangeService iComponentChangeService;
        private Guid regMenuGroup;
        /// <summary>
        /// Built lazily on the first Verbs access and reused after that.
        /// </summary>
        private DesignerVerbCollection verbCollection;
        /// <summary>
        /// Overwritten by every GetDTE call, so it reflects the ProjectItem service at the time of
        /// the last call.
        /// </summary>
        private Object dteObj = null;
        /// <summary>
        /// Static, so it is shared by every designer instance. The first Initialize that obtains a
        /// non-null provider stores it, and later instances reuse it without asking their own site.
        /// </summary>
        private static IOleServiceProvider VSOLEServises;
        /// <summary>
        /// Set once in the constructor from the license check and read only by the license timer
        /// handler.
        /// </summary>
        private bool trialPeriodExpired = false;
        /// <summary>
        /// Null when the embedded designer is disabled in the registry, when no OLE service
        /// provider was found, or when its construction threw. Each user checks it for null.
        /// </summary>
        private VisualDesigner visualDesigner;
        /// <summary>
        /// Keys 0 to 3 are the indices that IHelpPanel.ExecuteVerb switches on. The list stays
        /// empty unless Initialize reaches the visual-designer setup.
        /// </summary>
        private SortedList helpVerbs = new SortedList();

        /// <summary>
        /// Held in fields so that the event objects, and with them the attached handlers, stay
        /// reachable for the designer's lifetime and can be detached in DisconnectEditCommands.
        /// </summary>
        private CommandEvents cutEvent = null;
        private CommandEvents copyEvent = null;
        private CommandEvents pasteEvent = null;
        private CommandEvents deleteEvent = null;

        /// <summary>
        /// Kept in fields so that their Checked marks can be synced with the visual designer's
        /// state after the verbs are built.
        /// </summary>
        private DesignerVerb helpPanelVerb;
        private DesignerVerb autoArrangeVerb;

        private VSHostEdition hostEdition = VSHostEdition.FullVersion;
        private System.Windows.Forms.Timer licenseTimer;
        /// <summary>
        /// The license is validated once per designer instance; the result only matters when
        /// licenseTimer_Tick runs.
        /// </summary>
        public XLLContainerDesigner()
        {
            if (!ObroVik.Projects.Common.EvaluationChecker.ValidateLicense())
            {
                this.trialPeriodExpired = true;
            }
        }

        public Object DTEObj
        {
            get
            {
                return this.dteObj;
            }
        }

        /// <summary>
        /// Clears dteObj first, so a missing ProjectItem service leaves null rather than a value
        /// from an earlier call.
        /// </summary>
        private void GetDTE()
        {
            dteObj = null;

            ProjectItem projectItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
            if (projectItem != null)
            {
                dteObj = projectItem.DTE;
            }
        }

        /// <summary>
        /// DTE's MainWindow.HWnd is an integer and is widened through long into an IntPtr.
        /// IntPtr.Zero comes back when no DTE object is available.
        /// </summary>
        public IntPtr GetHWND()
        {
            GetDTE();
            if (dteObj is DTE)
            {
                return new IntPtr((long)(dteObj as DTE).MainWindow.HWnd);
            }
            return IntPtr.Zero;
        }

        #region Verbs

        /// <summary>
        /// Host edition detection happens here on the first access. Until something asks for the
        /// verbs, hostEdition stays FullVersion, which changes the branch taken by
        /// licenseTimer_Tick.
        /// </summary>
        public override DesignerVerbCollection Verbs
        {
            get
            {
                if (this.verbCollection == null)
                {
                    ProjectItem projectItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
                    if (projectItem != null)
                    {
                        // These are exact, case-sensitive string comparisons against DTE.Edition.
                        if (projectItem.DTE.Edition == "C# Express")
                        {
                            this.hostEdition = VSHostEdition.VCSharpExpress;
                        }
                        else if (projectItem.DTE.Edition == "VB Express")
                        {
                            this.hostEdition = VSHostEdition.VBExpress;
                        }
                        else if (projectItem.DTE.Edition == "Desktop Express")
                        {
                            this.hostEdition = VSHostEdition.DesktopExpress;
                        }
                    }

                    // The verbs appear in a fixed order: add category, auto arrange, help panel,
                    // about.
                    DesignerVerb[] newVerbs = new DesignerVerb[4];
                    newVerbs[0] = new DesignerVerb("Add Excel Function Category",
                        new EventHandler(this.OnVerbExcelFunctionCategory));

                    this.autoArrangeVerb = new DesignerVerb("Auto Arrange", new EventHandler(this.OnVerbAutoArrange));
                    newVerbs[1] = this.autoArrangeVerb;

                    this.helpPanelVerb = new DesignerVerb("Help Panel", new EventHandler(this.OnVerbHelpPanel));
                    newVerbs[2] = this.helpPanelVerb;

                    newVerbs[3] = new DesignerVerb("About...", new EventHandler(OnVerbAbout));

                    this.verbCollection = new DesignerVerbCollection(newVerbs);
                }
                return this.verbCollection;
            }
        }

        #endregion

        #region Edit commands
        /// <summary>
        /// Looks each edit command up by its canonical name, with -1 as the ID argument, and
        /// subscribes to BeforeExecute on that command's events object. All four lookups share one
        /// try block, so if one throws, the remaining commands are not hooked, while the ones
        /// already hooked stay hooked.
        /// </summary>
        private void ConnectToEditCommands()
        {
            Command command = null;
            ProjectItem projectItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
            if (projectItem != null)
            {
                try
                {
                    command = projectItem.DTE.Commands.Item("Edit.Copy", -1);
                    if (command != null)
                    {
                        this.copyEvent = projectItem.DTE.Events.get_CommandEvents(command.Guid, command.ID);
                        this.copyEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(CopyBeforeExecute);
                    }

                    command = projectItem.DTE.Commands.Item("Edit.Cut", -1);
                    if (command != null)
                    {
                        this.cutEvent = projectItem.DTE.Events.get_CommandEvents(command.Guid, command.ID);
                        this.cutEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(CutBeforeExecute);
                    }

                    command = projectItem.DTE.Commands.Item("Edit.Paste", -1);
                    if (command != null)
                    {
                        this.pasteEvent = projectItem.DTE.Events.get_CommandEvents(command.Guid, command.ID);
                        this.pasteEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(PasteBeforeExecute);
                    }

                    command = projectItem.DTE.Commands.Item("Edit.Delete", -1);
                    if (command != null)
                    {
                        this.deleteEvent = projectItem.DTE.Events.get_CommandEvents(command.Guid, command.ID);
                        this.deleteEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(DeleteBeforeExecute);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Removing a freshly created delegate works because delegates compare equal by target and
        /// method. Each field is nulled after its handler is detached, so a second call does
        /// nothing.
        /// </summary>
        private void DisconnectEditCommands()
        {
            try
            {
                if (this.cutEvent != null)
                {
                    this.cutEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(CutBeforeExecute);
                    this.cutEvent = null;
                }

                if (this.copyEvent != null)
                {
                    this.copyEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(CopyBeforeExecute);
                    this.copyEvent = null;
                }

                if (this.pasteEvent != null)
                {
                    this.pasteEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(PasteBeforeExecute);
                    this.pasteEvent = null;
                }

                if (this.deleteEvent != null)
                {
                    this.deleteEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(DeleteBeforeExecute);
                    this.deleteEvent = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns true only when the IDE's active window hosts a designer whose root component
        /// equals this designer's root component. Comparing the roots lets several open designers
        /// each react only to commands issued in their own window. Any exception along the way ends
        /// in false.
        /// </summary>
        private bool IsModuleSelected()
        {
            ProjectItem projectItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
            if (projectItem != null)
            {
                try
                {
                    DTE dte = projectItem.DTE;
                    if (dte != null)
                    {
                        Window window = null;
                        try
                        {
                            window = dte.ActiveWindow;
                        }
                        catch { }

                        if (window != null)
                        {
                            IDesignerHost designerHost = null;
                            try
                            {
                                designerHost = (window.Object) as IDesignerHost;
                            }
                            catch { }

                            // If this designer's own IDesignerHost service is missing, this
                            // dereference throws, and the outer catch turns that into false.
                            if (designerHost != null && (this.GetService(typeof(IDesignerHost)) as IDesignerHost).RootComponent.Equals(designerHost.RootComponent))
                            {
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
        /// Each edit handler passes CancelDefault by reference to the visual designer, which can
        /// set it to suppress the IDE's default command. The handler does nothing when another
        /// window is active or no visual designer exists.
        /// </summary>
        private void CutBeforeExecute(string Guid, int ID, Object CustomIn, Object CustomOut, ref bool CancelDefault)
        {
            if (this.IsModuleSelected() && this.visualDesigner != null)
            {
                visualDesigner.CutBeforeExecute(ref CancelDefault);
            }
        }
        private void CopyBeforeExecute(string Guid, int ID, Object CustomIn, Object CustomOut, ref bool CancelDefault)
        {
            if (this.IsModuleSelected() && this.visualDesigner != null)
            {
                visualDesigner.CopyBeforeExecute(ref CancelDefault);
            }
        }
        private void PasteBeforeExecute(string Guid, int ID, Object CustomIn, Object CustomOut, ref bool CancelDefault)
        {
            if (this.IsModuleSelected() && this.visualDesigner != null)
            {
                visualDesigner.PasteBeforeExecute(ref CancelDefault);
            }
        }
        private void DeleteBeforeExecute(string Guid, int ID, Object CustomIn, Object CustomOut, ref bool CancelDefault)
        {
            if (this.IsModuleSelected() && this.visualDesigner != null)
            {
                visualDesigner.DeleteBeforeExecute(ref CancelDefault);
            }
        }
        #endregion

        #region Overrides
        public override void Initialize(System.ComponentModel.IComponent component)
        {
            // The base initialization must run first, because the GetService calls below and the
            // Control property depend on the designer being sited.
            base.Initialize(component);

            if (XLLContainerDesigner.VSOLEServises == null)
            {
                // Only the first instance fills the static provider; later instances skip the
                // lookup even if their own site could supply one.
                XLLContainerDesigner.VSOLEServises = this.GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
            }

            // A new GUID is generated on every Initialize, so each designer instance gets its own
            // value.
            this.regMenuGroup = Guid.NewGuid();
            this.instance = component as ADXXLLAdditionalModule;

            this.iComponentChangeService = (IComponentChangeService)this.GetService(typeof(IComponentChangeService));
            // The service may be absent, in which case no change notifications arrive and the
            // rename checks in ComponentPropertyChanging never run.
            if (this.iComponentChangeService != null)
            {
                this.iComponentChangeService.ComponentAdding += new ComponentEventHandler(this.ComponentAdding);
                this.iComponentChangeService.ComponentAdded += new ComponentEventHandler(this.ComponentAdded);
                this.iComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(this.ComponentPropertyChanged);
                this.iComponentChangeService.ComponentChanging += new ComponentChangingEventHandler(this.ComponentPropertyChanging);
                this.iComponentChangeService.ComponentRemoving += new ComponentEventHandler(this.ComponentRemoving);
            }

            // The embedded view needs both the registry switch and the OLE provider; otherwise
            // GetView falls back to the base Control and the help verbs stay empty.
            if (this.IsEmbeddedDesignerEnabled() && XLLContainerDesigner.VSOLEServises != null)
            {
                try
                {
                    // The keys are the integer indices that IHelpPanel.ExecuteVerb handles.
                    helpVerbs[0] = "Getting Started";
                    helpVerbs[1] = "Deployment";
                    helpVerbs[2] = "Learning Center";
                    helpVerbs[3] = "Contact Support Service";

                    this.visualDesigner = new VisualDesigner(XLLContainerDesigner.VSOLEServises);
                    visualDesigner.Initialize(this, this.Control, this.GetService(typeof(IDesignerHost)) as IDesignerHost,
                                                            "AdditionalXLLModule", true, false);
                    // Edit-command hooks are attached only after the visual designer has been set
                    // up, because the handlers forward to it.
                    this.ConnectToEditCommands();
                }
                catch (Exception ex)
                {
                    // Any failure while creating the view or hooking the commands is reported in a
                    // dialog owned by the IDE main window rather than propagated out of
                    // Initialize.
                    MessageBox.Show(new MainWindow(this.GetHWND()), ex.Message, "ObroVik for Microsoft Office and .NET",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // The flag is static state on TrialPopup, so only the first designer initialized while
            // it is unset starts the timer. Later designers skip it.
            if (!TrialPopup.IsTrialPopupShown)
            {
                TrialPopup.IsTrialPopupShown = true;
                licenseTimer = new System.Windows.Forms.Timer();
                // 2000 ms, so the license dialog appears about two seconds after the designer
                // loads, when the timer first ticks on the UI thread.
                licenseTimer.Interval = 2000;
                licenseTimer.Tick += new EventHandler(licenseTimer_Tick);
                licenseTimer.Enabled = true;
            }
        }

        #endregion

        #region private methods

        #region IRootDesigner Members

        /// <summary>
        /// Only the default view technology is offered, matching the object returned by GetView.
        /// </summary>
        ViewTechnology[] IRootDesigner.SupportedTechnologies
        {
            get
            {
                return new ViewTechnology[] { ViewTechnology.Default };
            }
        }

        /// <summary>
        /// Returns the embedded designer's view when one exists, and otherwise the base designer's
        /// Control.
        /// </summary>
        object IRootDesigner.GetView(ViewTechnology technology)
        {
            if (visualDesigner != null)
            {
                return visualDesigner.View;
            }
            return this.Control;
        }

        #endregion
        /// <summary>
        /// Reads EmbeddedDesignerEnabled under the current user's settings key. A missing value
        /// defaults to 1, and a missing key returns true. Only the integer 1 enables the view, so a
        /// stored 0 disables it.
        /// </summary>
        private bool IsEmbeddedDesignerEnabled()
        {
            using (ObroVik.Projects.Common.OBDELIXRegistry rootKey = ObroVik.Projects.Common.OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik\User Settings\ObroVik 9 for Microsoft Office and .NET\", false))
            {
                if (rootKey.CurrentKey != null)
                {
                    return (int)rootKey.CurrentKey.GetValue("EmbeddedDesignerEnabled", 1) == 1;
                }
            }
            return true;
        }

        #region IHelpPanel interface memebers	
        /// <summary>
        /// Each status query also refreshes the Help Panel verb's check mark from the visual
        /// designer. Only commandId 297 is reported as supported.
        /// </summary>
        public bool QueryCommandStatus(uint commandId)
        {
            const uint ID_HELP_OVERVIEW_BAR = 297;

            if (this.visualDesigner != null && this.helpPanelVerb != null)
            {
                this.helpPanelVerb.Checked = visualDesigner.IsHelpPanelVisible;
            }
            if (commandId == ID_HELP_OVERVIEW_BAR)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For command 297, the visual designer's auto-arrange state is copied onto the Auto
        /// Arrange verb's check mark and onto the component tray. The tray's AutoArrange is
        /// assigned only when its value differs.
        /// </summary>
        public void VerbCommandExecute(uint commandId)
        {
            const uint ID_HELP_OVERVIEW_BAR = 297;

            if (commandId == ID_HELP_OVERVIEW_BAR && this.visualDesigner != null)
            {
                bool isAutoArrange = visualDesigner.IsAutoArrange;
                if (autoArrangeVerb != null)
                    autoArrangeVerb.Checked = isAutoArrange;
                ComponentTray componentTray = this.Control as ComponentTray;
                if (componentTray != null)
                {
                    if (componentTray.AutoArrange != isAutoArrange)
                        componentTray.AutoArrange = isAutoArrange;
                }
            }
        }
        #endregion


        /// <summary>
        /// Appends each parameter name of memberObj to list unless a matching name is already
        /// there. EnvDTE code collections are 1-based, hence the loop from 1 to Count inclusive.
        /// </summary>
        private void ProcessParameters(CodeFunction memberObj, ArrayList list)
        {
            CodeParameter codeParameter = null;

            CodeElements parameters = null;

            parameters = memberObj.Parameters;

            for (int i = 1; i <= parameters.Count; i++)
            {
                codeParameter = parameters.Item(i) as CodeParameter;

                bool exists = false;
                for (int j = 0; j < list.Count; j++)
                {
                    // Names that CompareOBDELIXStrings treats as equal are added only once, so a
                    // parameter name shared by overloads shows up once.
                    if (Utilities.CompareOBDELIXStrings((string)list[j], codeParameter.Name))
                    {
                        exists = true; break;
                    }
                }
                if (!exists)
                {
                    list.Add(codeParameter.Name);
                }
            }
        }

        /// <summary>
        /// Returns true when a class-kind base, or one of its own bases reached recursively,
        /// resolves to baseType or a subclass of it. Each base name is converted from C++ "::"
        /// notation to dots and looked up with Type.GetType, ignoring case and without throwing. A
        /// base that resolves to an unrelated type is skipped without recursion. A base that does
        /// not resolve is searched through its own code-model bases. Any exception ends the search
        /// with false.
        /// </summary>
        private bool ProcessBases(CodeClass classObj, Type baseType)
        {
            Type _baseType;
            string strBase;


            CodeElement codeBase = null;
            CodeElements bases = null;

            try
            {
                bases = classObj.Bases;

                for (int i = 1; i <= bases.Count; i++)
                {
                    codeBase = bases.Item(i);
                    if (codeBase.Kind == EnvDTE.vsCMElement.vsCMElementClass || codeBase.Kind == EnvDTE.vsCMElement.vsCMElementVCBase)
                    {
                        strBase = codeBase.FullName;
                        strBase = strBase.Replace("::", ".");

                        // A base name with no dot is assumed to be a ObroVik.MSO type, so that a
                        // short name such as ADXXLLAdditionalModule can still be resolved.
                        if (strBase.IndexOf(".") == -1)
                        {
                            strBase = "ObroVik.MSO." + strBase;
                        }

                        // With a namespace-qualified name and no assembly, Type.GetType looks only
                        // in the calling assembly and the core library, so types in other
                        // assemblies come back null and fall through to the recursive search.
                        _baseType = Type.GetType(strBase, false, true);

                        if (_baseType != null)
                        {
                            if (_baseType.IsSubclassOf(baseType) || _baseType.Equals(baseType))
                            {
                                return true;
                            }

                            continue;
                        }

                        if (ProcessBases(codeBase as CodeClass, baseType))
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }

            return false;
        }
        /// <summary>
        /// Works in one of two modes, chosen by functionName. With an empty name, it adds the
        /// distinct names of the XLLContainer's public shared functions to fxList. With a non-empty
        /// name, it adds the parameters of the first function whose name matches and stops. Only
        /// classes that pass ProcessBases are examined, and only their first child named
        /// XLLContainer.
        /// </summary>
        private void ProcessClass(CodeClass _class, String functionName, ArrayList fxList, Type baseType)
        {
            string memberName;

            CodeElement obj = null;
            CodeElement member = null;

            CodeElements members = null;
            CodeElements classMembers = null;

            if (this.ProcessBases(_class, baseType))
            {
                classMembers = _class.Children;

                for (int i = 1; i <= classMembers.Count; i++)
                {
                    obj = classMembers.Item(i);

                    memberName = obj.Name;

                    if (Utilities.CompareOBDELIXStrings(memberName, "XLLContainer"))
                    {
                        members = (obj as CodeClass).Members;

                        for (int j = 1; j <= members.Count; j++)
                        {
                            member = members.Item(j);

                            // Only public, shared, ordinary functions qualify. Instance methods,
                            // constructors and property accessors are skipped.
                            if (member.Kind == EnvDTE.vsCMElement.vsCMElementFunction && (member as CodeFunction).Access == EnvDTE.vsCMAccess.vsCMAccessPublic &&
                                (member as CodeFunction).IsShared && (member as CodeFunction).FunctionKind == EnvDTE.vsCMFunction.vsCMFunctionFunction)
                            {
                                memberName = member.Name;

                                // Only an exact empty string selects name collection; a null
                                // functionName falls into the parameter branch below.
                                if (functionName == string.Empty)
                                {
                                    bool exists = false;
                                    for (int k = 0; k < fxList.Count; k++)
                                    {
                                        if (Utilities.CompareOBDELIXStrings((string)fxList[k], memberName))
                                        {
                                            exists = true; break;
                                        }
                                    }
                                    if (!exists)
                                    {
                                        fxList.Add(memberName);
                                    }
                                }
                                else if (Utilities.CompareOBDELIXStrings(functionName, memberName, false))
                                {
                                    // Stops at the first matching function, so later same-named
                                    // members of this class contribute no parameters.
                                    this.ProcessParameters(member as CodeFunction, fxList); return;
                                }
                            }
                        }
                        // Returning here means that after the first XLLContainer child, no further
                        // children of this class are looked at.
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Visits every class and nested namespace inside the namespace; other element kinds are
        /// ignored. Results accumulate in the shared fxList.
        /// </summary>
        private void ProcessNamespace(CodeNamespace _namespace, string functionName, ArrayList fxList, Type baseType)
        {
            CodeElement obj = null;
            CodeElements members = null;

            members = _namespace.Members;

            for (int i = 1; i <= members.Count; i++)
            {
                obj = members.Item(i);

                switch (obj.Kind)
                {
                    case EnvDTE.vsCMElement.vsCMElementClass:
                        this.ProcessClass(obj as CodeClass, functionName,
                                                fxList, baseType);
                        break;

                    case EnvDTE.vsCMElement.vsCMElementNamespace:
                        ProcessNamespace(obj as CodeNamespace, functionName,
                                                    fxList, baseType);
                        break;
                }
            }
        }
        /// <summary>
        /// Walks project items depth first. An item with a FileCodeModel has its top-level classes
        /// and namespaces scanned. An item without one, such as a folder, is descended into through
        /// its ProjectItems. Items that do have a code model are not descended into.
        /// </summary>
        private void GetExcelFunctionNames(ProjectItems rootObj, Type baseType, string functionName,
                                                                                ArrayList fxList)
        {
            int i, j;

            FileCodeModel fcm = null;
            ProjectItem projectItem = null;
            CodeElement obj = null;
            CodeElements codeElements = null;
            ProjectItems projectItems = null;

            projectItems = rootObj;

            for (i = 1; i <= projectItems.Count; i++)
            {
                projectItem = projectItems.Item(i);

                fcm = projectItem.FileCodeModel;
                if (fcm != null)
                {
                    codeElements = fcm.CodeElements;

                    for (j = 1; j <= codeElements.Count; j++)
                    {
                        obj = codeElements.Item(j);

                        switch (obj.Kind)
                        {
                            case EnvDTE.vsCMElement.vsCMElementClass:
                                this.ProcessClass(obj as CodeClass, functionName, fxList, baseType);
                                break;

                            case EnvDTE.vsCMElement.vsCMElementNamespace:
                                ProcessNamespace(obj as CodeNamespace, functionName,
                                                        fxList, baseType);
                                break;
                        }
                    }
                }
                else
                {
                    this.GetExcelFunctionNames(projectItem.ProjectItems, baseType, functionName, fxList);
                }
            }
        }
        /// <summary>
        /// Picks the first entry of DTE.ActiveSolutionProjects. When that is empty, it takes the
        /// project of the first selected item, or that item's containing project. If none applies,
        /// it returns null. It throws ApplicationException when GetDTE finds no DTE object.
        /// </summary>
        public Project GetActiveProject()
        {
            GetDTE();
            if (DTEObj == null)
            {
                throw (new ApplicationException("Error: The active process of Visual Studio is not found."));
            }

            // The property is read late-bound through reflection on the COM object rather than
            // through the typed interface.
            Array arr = dteObj.GetType().InvokeMember("ActiveSolutionProjects", System.Reflection.BindingFlags.GetProperty, null, dteObj, null) as Array;
            
            if (arr.Length > 0)
            {
                return arr.GetValue(0) as Project;
            }
            else
            {
                DTE dte = DTEObj as DTE;
                if (dte.SelectedItems != null && dte.SelectedItems.Count > 0)
                {
                    EnvDTE.SelectedItem item = dte.SelectedItems.Item(1);
                    if (item.Project != null) return item.Project;
                    if (item.ProjectItem != null) return item.ProjectItem.ContainingProject;
                }
            }
            return null;
        }
        /// <summary>
        /// The list box is only bracketed with BeginUpdate and EndUpdate; no items are added to it
        /// here. The caller receives the distinct function names in fxList, or an empty list when
        /// there is no active project.
        /// </summary>
        public ArrayList ScanFunctions(ListBox listBox)
        {
            Project project = GetActiveProject();

            ArrayList fxList = new ArrayList();

            if (project != null)
            {
                try
                {
                    listBox.BeginUpdate();
                    this.GetExcelFunctionNames(project.ProjectItems, typeof(ADXXLLAdditionalModule),
                                                                    string.Empty, fxList);
                }
                finally
                {
                    listBox.EndUpdate();
                }
            }

            return fxList;
        }
        /// <summary>
        /// Same walk as ScanFunctions, but with functionName set, so fxList receives parameter
        /// names of the matching XLLContainer functions.
        /// </summary>
        public ArrayList ScanParameters(ListBox listBox, string functionName)
        {
            Project project = GetActiveProject();

            ArrayList fxList = new ArrayList();

            if (project != null)
            {
                try
                {
                    listBox.BeginUpdate();
                    this.GetExcelFunctionNames(project.ProjectItems, typeof(ADXXLLAdditionalModule),
                                                                        functionName, fxList);
                }
                finally
                {
                    listBox.EndUpdate();
                }
            }
            return fxList;
        }

        /// <summary>
        /// Runs before a property changes. Throwing an exception here propagates to the code that
        /// announced the change, which stops the property assignment. Renames of Name are blocked
        /// while the collection editor is open. FunctionName and ParameterName values are checked
        /// against the project's code and against existing descriptors.
        /// </summary>
        protected virtual void ComponentPropertyChanging(object sender, ComponentChangingEventArgs e)
        {
            if (e.Member == null)
                return;
            if (e.Member.Name == "Name")
            {
                // raise an exception if the Name property is changed while the collection editor is open
                if (OBDELIXCustomTreeViewCollectionEditor.ActiveInstance != null)
                {
                    throw new ApplicationException("This property can only be changed in the Properties window of Visual Studio. Please close the designer window and choose the component in the Properties window.");
                }
            }
            else if (e.Component is OBDELIXExcelFunctionDescriptor)
            {
                if (Utilities.CompareOBDELIXStrings(e.Member.Name, "FunctionName"))
                {
                    OBDELIXExcelFunctionDescriptorEditor ued = null;
                    OBDELIXForCheckingPurposesConverter tdpc = null;

                    try
                    {
                        string newName = string.Empty;

                        // ComponentChangingEventArgs does not carry the new value, so it is read
                        // from the property's UI type editor, or, when the editor holds none, from
                        // its type converter. Both are expected to have stored it in NewValue
                        // before the change was announced.
                        ued = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].GetEditor(typeof(UITypeEditor)) as OBDELIXExcelFunctionDescriptorEditor;
                        tdpc = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].Converter as OBDELIXForCheckingPurposesConverter;
                        
                        if (ued != null && ued.NewValue != string.Empty)
                        {
                            newName = ued.NewValue;
                        }
                        if (newName == string.Empty && tdpc != null)
                        {
                            newName = tdpc.NewValue;
                        }

                        // When neither source holds a value, nothing is checked and the change
                        // goes ahead.
                        if (newName != string.Empty)
                        {
                            Project project = GetActiveProject();
                            if (project != null)
                            {
                                bool exists = false;
                                ArrayList fnList = new ArrayList();

                                try
                                {
                                    // Scan errors are swallowed here, so a failed scan leaves an
                                    // incomplete list, and a name missing from it is rejected
                                    // below.
                                    this.GetExcelFunctionNames(project.ProjectItems, typeof(ADXXLLAdditionalModule), string.Empty, fnList);
                                }
                                catch { }

                                for (int j = 0; j < fnList.Count; j++)
                                {
                                    if (Utilities.CompareOBDELIXStrings((string)fnList[j], newName, false))
                                    {
                                        exists = true; break;
                                    }
                                }

                                if (!exists)
                                {
                                    throw new ApplicationException("A function with the '" + newName + "' name doesn't exist in the 'XLLContainer' class.");
                                }

                                // Rejects a name already used by another function descriptor in
                                // the same container. Equals(e.Component) skips the descriptor
                                // being renamed, so renaming B to "Sum" throws only if some other
                                // descriptor A already has FunctionName "Sum".
                                for (int i = 0; i < this.instance.Container.Components.Count; i++)
                                {
                                    if (this.instance.Container.Components[i] is OBDELIXExcelFunctionDescriptor)
                                    {
                                        OBDELIXExcelFunctionDescriptor descriptor = this.instance.Container.Components[i] as OBDELIXExcelFunctionDescriptor;
                                        if (!descriptor.Equals(e.Component) && Utilities.CompareOBDELIXStrings(descriptor.FunctionName, newName, false))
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
                        // NewValue is cleared even when a check above threw, so the next change
                        // does not pick up a stale name.
                        if (ued != null)
                        {
                            ued.NewValue = string.Empty;
                        }
                        if (tdpc != null)
                        {
                            tdpc.NewValue = string.Empty;
                        }
                    }
                }

            }
            else if (e.Component is OBDELIXExcelParameterDescriptor)
            {
                if (Utilities.CompareOBDELIXStrings(e.Member.Name, "ParameterName"))
                {
                    OBDELIXExcelParameterDescriptorEditor ued = null;
                    OBDELIXForCheckingPurposesConverter tdpc = null;

                    try
                    {
                        string newName = string.Empty;

                        ued = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].GetEditor(typeof(UITypeEditor)) as OBDELIXExcelParameterDescriptorEditor;
                        tdpc = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].Converter as OBDELIXForCheckingPurposesConverter;

                        if (ued != null && ued.NewValue != string.Empty)
                        {
                            newName = ued.NewValue;
                        }
                        if (newName == string.Empty && tdpc != null)
                        {
                            newName = tdpc.NewValue;
                        }

                        if (newName != string.Empty)
                        {
                            Project project = GetActiveProject();
                            if (project != null)
                            {
                                bool exists = false;
                                ArrayList fnList = new ArrayList();

                                // The owning function's name limits the scan to that function's
                                // parameters. Unlike the function-name branch, errors from this
                                // scan are not caught here and propagate out of the handler.
                                string functionName = (e.Component as OBDELIXExcelParameterDescriptor).Collection.Owner.FunctionName;

                                this.GetExcelFunctionNames(project.ProjectItems, typeof(ADXXLLAdditionalModule), functionName, fnList);

                                for (int j = 0; j < fnList.Count; j++)
                                {
                                    if (Utilities.CompareOBDELIXStrings((string)fnList[j], newName, false))
                                    {
                                        exists = true; break;
                                    }
                                }

                                if (!exists)
                                {
                                    throw new ApplicationException("A parameter with the '" + newName + "' name doesn't exist in the '" + functionName + "' function.");
                                }

                                // Checks the new name against every parameter descriptor of the
                                // owning function and rejects the change if any of them already
                                // carries it.
                                OBDELIXExcelFunctionDescriptor owner = (e.Component as OBDELIXExcelParameterDescriptor).Collection.Owner;
                                for (int k = 0; k < owner.ParameterDescriptors.Count; k++)
                                {
                                    if (Utilities.CompareOBDELIXStrings(owner.ParameterDescriptors[k].ParameterName, newName, false))
                                    {
                                        throw new ApplicationException("A parameter with the '" + newName + "' name was already added to the collection.");
                                    }
                                }

                            }
                        }

                    }
                    finally
                    {
                        // Cleared in finally for the same reason as in the function branch: a
                        // stored value must not leak into the next change.
                        if (ued != null)
                        {
                            ued.NewValue = string.Empty;
                        }
                        if (tdpc != null)
                        {
                            tdpc.NewValue = string.Empty;
                        }
                    }
                }
            }
        }

        #region Component modification methods
        /// <summary>
        /// Commits the caller's transaction when creation succeeds. If creation or the commit
        /// throws, it cancels the transaction, shows the error and returns null. The caller still
        /// owns the transaction object and disposes it.
        /// </summary>
        private IComponent CreateComponent(IDesignerHost host, DesignerTransaction transaction, Type t)
        {
            IComponent component = null;
            try
            {
                component = host.CreateComponent(t);
                transaction.Commit();
            }
            catch (Exception ex)
            {
                transaction.Cancel();
                MessageBox.Show(new MainWindow(this.GetHWND()), ex.Message, "ObroVik for Microsoft Office and .NET",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return component;
        }

        /// <summary>
        /// Same pattern as CreateComponent for removal: commit on success, cancel and report on any
        /// exception.
        /// </summary>
        private void DestroyComponent(IDesignerHost host, DesignerTransaction transaction, IComponent component)
        {
            try
            {
                host.DestroyComponent(component);
                transaction.Commit();
            }
            catch (Exception ex)
            {
                transaction.Cancel();
                MessageBox.Show(new MainWindow(this.GetHWND()), ex.Message, "ObroVik for Microsoft Office and .NET",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Verb handlers

        /// <summary>
        /// Resolves the category type by name through the designer host's type resolution, creates
        /// an instance inside an undoable transaction, selects it, and sets its CategoryName to the
        /// name the designer assigned to its site. When the type cannot be resolved, nothing
        /// happens.
        /// </summary>
        protected void OnVerbExcelFunctionCategory(object sender, EventArgs e)
        {
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type typeExcelFunctionCategory = host.GetType("ObroVik.MSO.OBDELIXExcelFunctionCategory");
                if (typeExcelFunctionCategory != null)
                {
                    DesignerTransaction transaction = host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXExcelFunctionCategory...");
                    using (transaction)
                    {
                        IComponent component = CreateComponent(host, transaction, typeExcelFunctionCategory);
                        if (component != null)
                        {
                            ISelectionService iSelectionService = this.GetService(typeof(ISelectionService)) as ISelectionService;
                            if (iSelectionService != null)
                                iSelectionService.SetSelectedComponents(new IComponent[] { component });
                            (component as OBDELIXExcelFunctionCategory).CategoryName = component.Site.Name;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flips the visual designer's auto-arrange state; the verb's check mark is updated later,
        /// in VerbCommandExecute.
        /// </summary>
        private void OnVerbAutoArrange(object sender, EventArgs e)
        {
            if (this.visualDesigner != null)
                this.visualDesigner.IsAutoArrange = !this.visualDesigner.IsAutoArrange;
        }

        /// <summary>
        /// Flips the help panel's visibility; the verb's check mark is updated through
        /// IHelpPanel.VisibleChanged and QueryCommandStatus.
        /// </summary>
        private void OnVerbHelpPanel(object sender, EventArgs e)
        {
            if (this.visualDesigner != null)
                this.visualDesigner.IsHelpPanelVisible = !this.visualDesigner.IsHelpPanelVisible;
        }
        #endregion

        #region IHelpPanel interface members
        /// <summary>
        /// Returns the live list object, not a copy, so the keys it shows are the ones filled in
        /// Initialize.
        /// </summary>
        SortedList IHelpPanel.GetVerbs()
        {
            return this.helpVerbs;
        }


        /// <summary>
        /// The visible argument is not used; the check mark is taken from the visual designer's
        /// current state instead.
        /// </summary>
        void IHelpPanel.VisibleChanged(bool visible)
        {
            if (this.visualDesigner != null && this.helpPanelVerb != null)
                this.helpPanelVerb.Checked = this.visualDesigner.IsHelpPanelVisible;
        }

        /// <summary>
        /// Index 0 and index 1 each open a help topic. DTE.Version "10.0" selects one identifier
        /// form, and any other version selects the other. Index 2 and index 3 hand a fixed target
        /// to Utilities.StartHelpProcess; index 3 embeds Environment.TickCount in the target and
        /// passes an empty third argument. Other indices do nothing, and every exception is
        /// swallowed.
        /// </summary>
        void IHelpPanel.ExecuteVerb(int index)
        {
            try
            {
                ProjectItem projectItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
                if (projectItem != null)
                {
                    switch (index)
                    {
                        case 0:
                            if (projectItem.DTE.Version == "10.0")
                            {
                                Utilities.StartHelpProcess(projectItem.DTE.Version, "ObdelixNetXLLAddinSample", "office");
                            }
                            else
                            {
                                Utilities.StartHelpProcess(projectItem.DTE.Version, "bc357554-3b8c-4e8c-acea-9dc14b20380e", "office");
                            }

                            break;

                        case 1:
                            if (projectItem.DTE.Version == "10.0")
                            {
                                Utilities.StartHelpProcess(projectItem.DTE.Version, "ObdelixNetDeployment", "office");
                            }
                            else
                            {
                                Utilities.StartHelpProcess(projectItem.DTE.Version, "4b033ade-a33b-4fd3-b0ab-f139a0b79973", "office");
                            }
                            break;

                        case 2:
                            Utilities.StartHelpProcess(projectItem.DTE.Version, "http://www.add-in-express.com/learning-center/office-addin-net.php", "office");
                            break;

                        case 3:
                            Utilities.StartHelpProcess(projectItem.DTE.Version, "mailto:support@add-in-express.com?subject=Add-in%20Express.com%20feedback:%20Trial%20{ID:" + Environment.TickCount.ToString() + "}", string.Empty);
                            break;
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// The timer handler to check license status
        /// </summary>
        /// <param name="sender">the timer</param>
        /// <param name="e">event args</param>
        private void licenseTimer_Tick(object sender, EventArgs e)
        {
            // The timer is disabled first, so the handler runs only once per timer.
            this.licenseTimer.Enabled = false;
            // The expiry warning appears only for an Express edition, as detected in the Verbs
            // getter, when the license check failed. In every other case, the About dialog opens
            // modally with status "Trial" and is disposed when it closes.
            if (this.hostEdition != VSHostEdition.FullVersion && this.trialPeriodExpired)
            {
                MessageBox.Show(new MainWindow(this.GetHWND()), "Your trial period has expired. You can either purchase a license or uninstall the ObroVik for Microsoft Office and .NET product.",
                "ObroVik for Microsoft Office and .NET",
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                About form = new About();
                if (form != null)
                {
                    form.Status = "Trial";
                    form.ShowDialog(new MainWindow(this.GetHWND()));
                    form.Dispose();
                }
            }
        }

        /// <summary>
        /// Shows the About dialog modally over the IDE main window with status "Trial", then
        /// disposes it.
        /// </summary>
        public void OnVerbAbout(object sender, EventArgs e)
        {
            About form = new About();
            if (form != null)
            {
                form.Status = "Trial";
                form.ShowDialog(new MainWindow(this.GetHWND()));
                form.Dispose();
            }
        }


        /// <summary>
        /// These empty virtual handlers are attached in Initialize, so a derived designer can react
        /// to change-service events just by overriding them.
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
        /// Tears down in this order: edit-command hooks, the visual designer, then the five
        /// change-service handlers, and finally the base designer. The static OLE provider is left
        /// in place for other instances.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DisconnectEditCommands();
                if (visualDesigner != null)
                {
                    visualDesigner.Dispose();
                    visualDesigner = null;
                }
                if (this.iComponentChangeService != null)
                {
                    this.iComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(this.ComponentPropertyChanged);
                    this.iComponentChangeService.ComponentChanging -= new ComponentChangingEventHandler(this.ComponentPropertyChanging);
                    this.iComponentChangeService.ComponentAdding -= new ComponentEventHandler(this.ComponentAdding);
                    this.iComponentChangeService.ComponentAdded -= new ComponentEventHandler(this.ComponentAdded);
                    this.iComponentChangeService.ComponentRemoving -= new ComponentEventHandler(this.ComponentRemoving);
                }
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
