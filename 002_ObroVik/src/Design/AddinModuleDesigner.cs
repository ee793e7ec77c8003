/*
 * Acts as the Visual Studio root designer for an add-in module component. Initialize loads plug-in
 * command entries from the registry, reads the host edition and project through the Verbs getter,
 * hooks component-change, build and edit-command events, and may build an embedded visual designer
 * that GetView then returns. Designer verbs and numeric command ids lead to handlers that create a
 * component in a designer transaction, select it and make its generated field private. Change
 * handlers enforce uniqueness rules and are skipped from build start until half a second after
 * build completion. Dispose removes the subscriptions Initialize made.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using System.Windows.Forms;
using System.Xml;
using Microsoft.VisualStudio.Shell.Design;
using System.IO;

using System.Collections.Generic;

using VSOBJECTWITHHELP = System.Object;
using VSITEMSELECTION = System.Object;
using EnvDTE;

using ObroVik.Projects.Common;
using Microsoft.VisualStudio.Shell.Interop;
using ObroVik.Wizard;
using ObroVik.MSO;
using ObroVik.Extensions.Design;
using Microsoft.Win32;
using System.Threading;
using Process = System.Diagnostics.Process;
using System.Xml.Serialization;
using IServiceProvider = System.IServiceProvider;
using File = System.IO.File;

namespace ObroVik.Design
{
    [ComVisible(false)]
    public partial class AddinModuleDesigner : ComponentDocumentDesigner, IRootDesigner, IHelpPanel
    {
        /// <summary>
        /// Wraps a raw window handle as an IWin32Window so message boxes and dialogs can be given
        /// the IDE main window as their owner without a managed Form for it.
        /// </summary>
        private class MainWindow : IWin32Window
        {
            /// <summary>
            /// Stored exactly as passed in; GetHWND yields IntPtr.Zero when no DTE object is found,
            /// and that value is wrapped unchanged.
            /// </summary>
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

        #region VSHostEdition enum

        /// <summary>
        /// Set by the Verbs getter from the DTE.Edition string; any edition text other than the
        /// three Express names leaves FullVersion. A non-FullVersion value selects the long Express
        /// verb list, makes Initialize create the registration helper, and lets licenseTimer_Tick
        /// show the expired-trial warning.
        /// </summary>
        enum VSHostEdition
        {
            FullVersion = 0,
            VCSharpExpress = 1,
            VBExpress = 2,
            DesktopExpress = 3
        }
        #endregion VSHostEdition enum

        #region vsCMElement enum

        enum vsCMElement
        {
            vsCMElementAssignmentStmt = 16,
            vsCMElementAttribute = 7,
            vsCMElementClass = 1,
            vsCMElementDeclareDecl = 24,
            vsCMElementDefineStmt = 25,
            vsCMElementDelegate = 9,
            vsCMElementEnum = 10,
            vsCMElementEvent = 38,
            vsCMElementEventsDeclaration = 22,
            vsCMElementFunction = 2,
            vsCMElementFunctionInvokeStmt = 14,
            vsCMElementIDLCoClass = 33,
            vsCMElementIDLImport = 31,
            vsCMElementIDLImportLib = 32,
            vsCMElementIDLLibrary = 34,
            vsCMElementImplementsStmt = 18,
            vsCMElementImportStmt = 35,
            vsCMElementIncludeStmt = 27,
            vsCMElementInheritsStmt = 17,
            vsCMElementInterface = 8,
            vsCMElementLocalDeclStmt = 13,
            vsCMElementMacro = 29,
            vsCMElementMap = 30,
            vsCMElementMapEntry = 36,
            vsCMElementModule = 39,
            vsCMElementNamespace = 5,
            vsCMElementOptionStmt = 19,
            vsCMElementOther = 0,
            vsCMElementParameter = 6,
            vsCMElementProperty = 4,
            vsCMElementPropertySetStmt = 15,
            vsCMElementStruct = 11,
            vsCMElementTypeDef = 26,
            vsCMElementUDTDecl = 23,
            vsCMElementUnion = 12,
            vsCMElementUsingStmt = 28,
            vsCMElementVariable = 3,
            vsCMElementVBAttributeGroup = 21,
            vsCMElementVBAttributeStmt = 20,
            vsCMElementVCBase = 37
        }
        #endregion vsCMElement

        #region vsCMAccess enum

        enum vsCMAccess
        {
            vsCMAccessAssemblyOrFamily = 64,
            vsCMAccessDefault = 32,
            vsCMAccessPrivate = 2,
            vsCMAccessProject = 4,
            vsCMAccessProjectOrProtected = 12,
            vsCMAccessProtected = 8,
            vsCMAccessPublic = 1,
            vsCMAccessWithEvents = 128,
        }

        #endregion vsCMAccess enum

        /// <summary>
        /// The designed root component, cast in Initialize. SetRibbonDefault, OnVerbAddEvents, the
        /// help panel and all change handlers read it directly, so they rely on Initialize having
        /// run with an OBDELIXAddinModule.
        /// </summary>
        private ObroVik.MSO.OBDELIXAddinModule instance;

        /// <summary>
        /// Kept so that Dispose can remove exactly the six handlers Initialize attached to the same
        /// service instance.
        /// </summary>
        private IComponentChangeService iComponentChangeService;

        private System.Guid regMenuGroup;

        /// <summary>
        /// Built on the first Verbs read that reaches a build branch and then returned unchanged;
        /// later changes to commands, validProject or the trial state do not alter it.
        /// </summary>
        private DesignerVerbCollection verbCollection;

        /// <summary>
        /// Overwritten by every GetDTE call, which sets it to null first. ScanShimProjects and
        /// GetOutputAssembly read it right after GetActiveProject has refreshed it, so that call
        /// must come first.
        /// </summary>
        private object dteObj = null;

        private int editRibbonControls = 0;
        private bool locked = false;

        #region VSOLEServices
        /// <summary>
        /// Static, so it is shared by every designer instance in the process; the first Initialize
        /// that obtains a non-null provider keeps it for all later ones. It feeds the visual
        /// designer, the wait-dialog lookup and the publish form.
        /// </summary>
        private static IOleServiceProvider VSOLEServises = null;
        #endregion VSOLEServices

        #region Related to VS Readiness
        /// <summary>
        /// Object that implements the vsshell.h"IVsThreadedWaitDialogFactory" interface exposed by VS.
        /// </summary>
        private IVsThreadedWaitDialogFactory dialogFactory = null;

        /// <summary>
        /// Object that implements the IVsUIShell interface exposed by VS.
        /// </summary>
        private IVsUIShell uiShell = null;
        /// <summary>
        /// Looked up together with dialogFactory and uiShell only in Express hosts, and all three
        /// are handed to regHelper.ConnectToDTE; any of them may stay null.
        /// </summary>
        private IVsStatusbar vsStatusBar=null;
        #endregion Related to VS Readiness

        /// <summary>
        /// Result of ConnectBuildEvents; DisconnectBuildEvents does nothing unless this is true.
        /// </summary>
        private bool buildEventsConnected = false;
        /// <summary>
        /// The BuildEvents object is kept in a field so that the same instance can have its
        /// handlers removed later.
        /// </summary>
        private EnvDTE.BuildEvents buildEvents = null;
        /// <summary>
        /// True from OnBuildBegin until the delayBuildDone tick about 500 ms after OnBuildDone;
        /// while it is true ComponentAdding, ComponentAdded, ComponentRemoving, ComponentRemoved
        /// and ComponentPropertyChanging return at once.
        /// </summary>
        private bool buildStarted = false;

        /// <summary>
        /// Created in Initialize only when IsEmbeddedDesignerEnabled returns true and the OLE
        /// service provider is known; otherwise null, and every user checks for null before calling
        /// it.
        /// </summary>
        private VisualDesigner visualDesigner;
        /// <summary>
        /// Created only for Express editions; OnVerbRegister and OnVerbUnregister test it for null
        /// before use.
        /// </summary>
        private ObroVik.Projects.Common.Registrator regHelper;
        /// <summary>
        /// Set by the Verbs getter when a folder named Loader exists in the project file's
        /// directory; it enables the Register, Unregister, Publish and Signing verbs of the Express
        /// list.
        /// </summary>
        private bool validProject = false;
        /// <summary>
        /// The project that contains the designed item, assigned once by the Verbs getter.
        /// CreateComponent, DestroyComponent, OnVerbPublish, OnVerbSign and the register verbs use
        /// it, so they depend on that getter having run, as Initialize ensures.
        /// </summary>
        private Project project = null;
        /// <summary>
        /// These four CommandEvents objects stay referenced by fields while subscribed, and
        /// DisconnectEditCommands uses the same objects to remove the handlers.
        /// </summary>
        private CommandEvents cutEvent = null;
        private CommandEvents copyEvent = null;
        private CommandEvents pasteEvent = null;
        private CommandEvents deleteEvent = null;

        /// <summary>
        /// Filled in Initialize with keys 0 to 3 only when the embedded designer is being created;
        /// the keys line up with the index cases of IHelpPanel.ExecuteVerb.
        /// </summary>
        private SortedList helpVerbs = new SortedList();
        /// <summary>
        /// Both verb references are captured when the verb list is built so QueryCommandStatus,
        /// VerbCommandExecute and IHelpPanel.VisibleChanged can update their Checked state.
        /// </summary>
        private DesignerVerb helpPanelVerb = null;
        private DesignerVerb autoArrangeVerb = null;

        /// <summary>
        /// Set once in the constructor from the license check; it disables three Express verbs and
        /// selects the warning in licenseTimer_Tick.
        /// </summary>
        private bool trialPeriodExpired = false;
        /// <summary>
        /// One-shot timer created in Initialize only for the first designer in the process; the
        /// tick handler disables it before showing anything.
        /// </summary>
        private System.Windows.Forms.Timer licenseTimer = null;
        /// <summary>
        /// Created in the constructor with a 500 ms interval and started by OnBuildDone; its tick
        /// ends the build suppression window.
        /// </summary>
        private System.Windows.Forms.Timer delayBuildDone = null;
        private VSHostEdition hostEdition = VSHostEdition.FullVersion;
        /// <summary>
        /// Maps a plug-in command name to "pluginName:typeName"; a SortedList, so the plug-in verbs
        /// appear sorted by command name.
        /// </summary>
        private SortedList commands = null;
        /// <summary>
        /// Set by the registration helper's busy callback; while true the register and unregister
        /// verbs do nothing.
        /// </summary>
        private bool wizardBusy = false;
        /// <summary>
        /// Starts at construction time, so an UpdateRibbonsProperty prompt requested within the
        /// first 2000 ms after the designer is created is skipped and reported as false.
        /// </summary>
        private DateTime lastShowWarningTime = DateTime.Now;

        [DllImport("user32", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        private static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Runs the license check once per designer and only configures the build-done timer; the
        /// timer does not run until OnBuildDone starts it.
        /// </summary>
        public AddinModuleDesigner()
        {
            if (!ObroVik.Projects.Common.EvaluationChecker.ValidateLicense())
            {
                trialPeriodExpired = true;
            }

            this.delayBuildDone = new System.Windows.Forms.Timer();
            this.delayBuildDone.Interval = 500;
            this.delayBuildDone.Tick += new System.EventHandler(this.DelayBuildDone_Tick);
        }

        /// <summary>
        /// Returns whatever the last GetDTE call stored, which may be null; it does not look the
        /// DTE up itself.
        /// </summary>
        public object DTEObj
        {
            get
            {
                return dteObj;
            }
        }

        /// <summary>
        /// Clears the field first so a DTE from an earlier call never survives a failed lookup; the
        /// DTE comes from the ProjectItem service of the designer's site.
        /// </summary>
        private void GetDTE()
        {
            dteObj = null;
            EnvDTE.ProjectItem item = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
            if (item != null)
            {
                dteObj = item.DTE;
            }
        }

        /// <summary>
        /// Refreshes the DTE on every call and returns the main window handle, converting the
        /// integer HWnd through long; with no DTE it returns IntPtr.Zero.
        /// </summary>
        public IntPtr GetHWND()
        {
            GetDTE();
            if (dteObj is EnvDTE.DTE)
            {
                return new IntPtr((long)(dteObj as EnvDTE.DTE).MainWindow.HWnd);
            }
            return IntPtr.Zero;
        }

        #region Scan Assemblies

        /// <summary>
        /// Walks a code-model class's bases to decide whether it derives from baseType. DTE
        /// collections are 1-based. A name without a dot is assumed to be in ObroVik.MSO. Type
        /// lookup is case-insensitive and does not throw. A base whose type cannot be loaded is
        /// still followed through its own bases. Any exception counts as not derived.
        /// </summary>
        private bool ProcessBases(EnvDTE.CodeClass classObj, Type baseType)
        {
            EnvDTE.CodeElement child = null;
            EnvDTE.CodeElements children = null;
            Type childType;
            string childName;
            try
            {
                children = (EnvDTE.CodeElements)classObj.Bases;
                for (int index = 1; index <= children.Count; index++)
                {
                    child = children.Item(index);
                    // Only class and VC base elements are followed; interface entries in Bases are
                    // skipped.
                    if ((child.Kind == EnvDTE.vsCMElement.vsCMElementClass) || (child.Kind == EnvDTE.vsCMElement.vsCMElementVCBase))
                    {
                        childName = child.FullName;
                        // C++ code model names use "::" as separator; after this step
                        // "MSO::OBDELIXOlPropertyPage" reads "MSO.OBDELIXOlPropertyPage".
                        childName = childName.Replace(@"::", ".");
                        if (childName.IndexOf(".") == -1)
                        {
                            // A bare name such as "OBDELIXOlPropertyPage" becomes
                            // "ObroVik.MSO.OBDELIXOlPropertyPage", so unqualified bases are looked
                            // up in that namespace.
                            childName = "ObroVik.MSO." + childName;
                        }
                        // A name without an assembly part is resolved by Type.GetType only in the
                        // calling assembly and mscorlib, so most project classes give null here
                        // and the search continues through the code model instead.
                        childType = Type.GetType(childName, false, true);
                        if (childType != null)
                        {
                            if (childType.IsSubclassOf(baseType) || childType.Equals(baseType))
                            {
                                return true;
                            }
                            else
                            {
                                // A loaded type that is neither baseType nor derived from it still
                                // has its code-model bases searched, because the loaded type may
                                // differ from the project's class of that name.
                                if (ProcessBases(child as EnvDTE.CodeClass, baseType))
                                {
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            if (ProcessBases(child as EnvDTE.CodeClass, baseType))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            { }

            return false;
        }

        /// <summary>
        /// Adds the class to the list only when ProcessBases finds baseType in its ancestry;
        /// asProgId selects whether a ProgId attribute value is preferred over the class's full
        /// name.
        /// </summary>
        private void ProcessClass(EnvDTE.CodeClass _class, ListBox listBox, Type baseType, bool asProgId)
        {
            string val;

            if (ProcessBases(_class, baseType))
            {
                if (asProgId)
                {
                    bool exist = false;

                    EnvDTE.CodeAttribute attr = null;
                    EnvDTE.CodeElements children = null;
                    children = _class.Attributes;
                    for (int index = 1; index <= children.Count; index++)
                    {
                        attr = children.Item(index) as EnvDTE.CodeAttribute;
                        // Attribute names are compared in the same "::"-to-"." form as class
                        // names, and only the first matching ProgId attribute is used.
                        if (Utilities.CompareOBDELIXStrings(attr.FullName.Replace("::", "."), "System.Runtime.InteropServices.ProgIdAttribute"))
                        {
                            exist = true;
                            val = attr.Value;
                            // The code model returns the attribute argument with its quotes, so a
                            // value written as "\"MyAddin.Page\"" is listed as MyAddin.Page.
                            val = val.Replace("\"", string.Empty);
                            listBox.Items.Add(val);
                            break;
                        }
                    }
                    // A class without a ProgId attribute falls back to its full name, with "::"
                    // turned into ".".
                    if (!exist)
                    {
                        val = _class.FullName;
                        listBox.Items.Add(val.Replace("::", "."));
                    }
                }
                else
                {
                    val = _class.FullName;
                    listBox.Items.Add(val.Replace("::", "."));
                }
            }
        }

        /// <summary>
        /// Visits classes and nested namespaces of a namespace; classes declared inside other
        /// classes are not reached, because ProcessClass does not look at members.
        /// </summary>
        private void ProcessNamespace(EnvDTE.CodeNamespace _namespace, ListBox listBox, Type baseType, bool asProgId)
        {
            EnvDTE.CodeElements children = null;
            EnvDTE.CodeElement child = null;
            children = _namespace.Members;
            for (int index = 1; index <= children.Count; index++)
            {
                child = children.Item(index);
                switch (child.Kind)
                {
                    case EnvDTE.vsCMElement.vsCMElementClass:
                        ProcessClass(child as EnvDTE.CodeClass, listBox, baseType, asProgId);
                        break;
                    case EnvDTE.vsCMElement.vsCMElementNamespace:
                        ProcessNamespace(child as EnvDTE.CodeNamespace, listBox, baseType, asProgId);
                        break;
                }
            }
        }

        /// <summary>
        /// Walks project items depth first: items without a FileCodeModel, such as folders, are
        /// entered through their child items, and code files have only their top-level classes and
        /// namespaces examined.
        /// </summary>
        private void ProcessItems(EnvDTE.ProjectItems rootObj, ListBox listBox, Type baseType, bool asProgId)
        {
            int i, k;

            EnvDTE.FileCodeModel fileCodeModel = null;
            EnvDTE.ProjectItem rootObject = null;
            EnvDTE.CodeElement codeElement = null;
            EnvDTE.CodeElements codeChildren = null;
            EnvDTE.ProjectItems children = null;

            children = (EnvDTE.ProjectItems)rootObj;
            for (i = 1; i <= children.Count; i++)
            {
                rootObject = children.Item(i);
                fileCodeModel = rootObject.FileCodeModel;
                if (fileCodeModel == null)
                {
                    ProcessItems(rootObject.ProjectItems, listBox, baseType, asProgId);
                }
                else
                {
                    codeChildren = (EnvDTE.CodeElements)fileCodeModel.CodeElements;
                    for (k = 1; k <= codeChildren.Count; k++)
                    {
                        codeElement = codeChildren.Item(k);
                        switch (codeElement.Kind)
                        {
                            case EnvDTE.vsCMElement.vsCMElementClass:
                                ProcessClass(codeElement as EnvDTE.CodeClass, listBox, baseType, asProgId);
                                break;
                            case EnvDTE.vsCMElement.vsCMElementNamespace:
                                ProcessNamespace(codeElement as EnvDTE.CodeNamespace, listBox, baseType, asProgId);
                                break;
                        }
                    }
                }
            }
        }

        private void FindRGSFiles(EnvDTE.Project rootObj, ListBox listBox)
        {
            int i;
            EnvDTE.ProjectItem rootObject = null;
            EnvDTE.ProjectItems children = null;

            children = rootObj.ProjectItems;
            for (i = 1; i <= children.Count; i++)
            {
                rootObject = children.Item(i);
            }
        }

        /// <summary>
        /// Lists nothing by itself; it selects solution projects related to the active one and
        /// hands each to FindRGSFiles.
        /// </summary>
        public void ScanShimProjects(ListBox listBox)
        {
            EnvDTE.Project project = null;
            EnvDTE.Project selectedProject = null;
            EnvDTE.Projects projectsCollection = null;
            string projectName;
            string selectedProjectName;

            selectedProject = GetActiveProject();
            // Returns before BeginUpdate, so the list is untouched when there is no active
            // project; GetActiveProject throws instead when no DTE is found.
            if (selectedProject == null) return;

            try
            {
                listBox.BeginUpdate();

                selectedProjectName = selectedProject.Name;

                // Relies on dteObj having been refreshed by the GetActiveProject call above;
                // Solution is read by late binding from that object.
                projectsCollection = (dteObj.GetType().InvokeMember("Solution",
                    BindingFlags.GetProperty, null, dteObj, null) as EnvDTE.Solution).Projects;
                for (int i = 1; i <= projectsCollection.Count; i++)
                {
                    project = projectsCollection.Item(i);
                    projectName = project.Name;
                    // A project qualifies when its name contains the active project's name and
                    // contains "Shim" at a position after the first character; for an active
                    // project Addin1, Addin1Shim qualifies while a name starting with Shim does
                    // not.
                    if (Utilities.IndexOfOBDELIXString(projectName, selectedProjectName) >= 0)
                        if (Utilities.IndexOfOBDELIXString(projectName, "Shim") > 0)
                        {
                            FindRGSFiles(project, listBox);
                        }
                }
            }
            finally
            {
                listBox.EndUpdate();
            }
        }

        /// <summary>
        /// Lists classes of the active project deriving from OBDELIXAddinAdditionalModule, always
        /// by full name; BeginUpdate and EndUpdate bracket the walk so the list redraws once, even
        /// if the walk throws.
        /// </summary>
        public void ScanAdditionalModules(ListBox listBox)
        {
            EnvDTE.Project selectedProject = null;
            selectedProject = GetActiveProject();
            if (selectedProject == null) return;

            try
            {
                listBox.BeginUpdate();

                ProcessItems(selectedProject.ProjectItems, listBox, typeof(ObroVik.MSO.OBDELIXAddinAdditionalModule), false);

            }
            finally
            {
                listBox.EndUpdate();
            }
        }

        /// <summary>
        /// Same walk as ScanAdditionalModules for OBDELIXOlPropertyPage descendants, listing ProgId
        /// attribute values when asProgId is true.
        /// </summary>
        public void ScanOlPropertyPages(ListBox listBox, bool asProgId)
        {
            EnvDTE.Project selectedProject = null;
            selectedProject = GetActiveProject();
            if (selectedProject == null) return;

            try
            {
                listBox.BeginUpdate();

                ProcessItems(selectedProject.ProjectItems, listBox, typeof(ObroVik.MSO.OBDELIXOlPropertyPage), asProgId);

            }
            finally
            {
                listBox.EndUpdate();
            }
        }

        /// <summary>
        /// Same walk with System.Windows.Forms.UserControl as base type; a class counts only if its
        /// base chain resolves through Type.GetType or is followed in the code model.
        /// </summary>
        public void ScanTaskPanes(ListBox listBox, bool asProgId)
        {
            EnvDTE.Project selectedProject = null;
            selectedProject = GetActiveProject();
            if (selectedProject == null) return;

            try
            {
                listBox.BeginUpdate();

                ProcessItems(selectedProject.ProjectItems, listBox, typeof(System.Windows.Forms.UserControl), asProgId);
            }
            finally
            {
                listBox.EndUpdate();
            }
        }

        #endregion Scan Assemblies

        /// <summary>
        /// Returns the first active solution project; throws ApplicationException when no DTE is
        /// found, and returns null when neither the active projects nor the selection yield a
        /// project.
        /// </summary>
        public EnvDTE.Project GetActiveProject()
        {
            GetDTE();
            if (DTEObj == null)
            {
                throw (new ApplicationException("Error: The active process of Visual Studio is not found."));
            }
            // ActiveSolutionProjects is read by late binding and cast to an Array; its first
            // element wins when it has any.
            Array activeProjects = dteObj.GetType().InvokeMember("ActiveSolutionProjects",
               BindingFlags.GetProperty, null, dteObj, null) as Array;
            if (activeProjects.Length != 0)
            {
                return activeProjects.GetValue(0) as EnvDTE.Project;
            }

            // it's ActiveSolutionProjects issue in express editions!
            EnvDTE.DTE dte = (DTEObj as EnvDTE.DTE);
            // The fallback takes the first selected item (DTE collections start at 1): its own
            // project if it has one, otherwise the containing project of its project item.
            if ((dte.SelectedItems != null) && (dte.SelectedItems.Count > 0))
            {
                EnvDTE.SelectedItem item = dte.SelectedItems.Item(1);
                if (item.Project != null)
                {
                    return item.Project;
                }
                else
                {
                    if (item.ProjectItem != null)
                    {
                        return item.ProjectItem.ContainingProject;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the designer verbs once and caches them; the first call also detects the host
        /// edition, the containing project and whether that project has a Loader folder.
        /// </summary>
        public override DesignerVerbCollection Verbs
        {
            get
            {
                #region All Versions

                // Runs only while project is null, so edition and project detection happen on the
                // first call that can get a ProjectItem service, and are never refreshed
                // afterwards.
                if (project == null)
                {
                    EnvDTE.ProjectItem item = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
                    if (item != null)
                    {
                        if (item.DTE.Edition == "C# Express")
                        {
                            hostEdition = VSHostEdition.VCSharpExpress;
                        }
                        else if (item.DTE.Edition == "VB Express")
                        {
                            hostEdition = VSHostEdition.VBExpress;
                        }
                        else if (item.DTE.Edition == "Desktop Express")
                        {
                            hostEdition = VSHostEdition.DesktopExpress;
                        }

                        project = item.ContainingProject;

                        // The project counts as valid when a directory named Loader exists next to
                        // the project file; for a project file under a folder P, that is P\Loader.
                        if (Directory.Exists(Path.Combine(Path.GetDirectoryName(project.FullName), "Loader")))
                        {
                            validProject = true;
                        }
                    }
                }

                #endregion All Versions

                if ((hostEdition == VSHostEdition.VBExpress) ||
                    (hostEdition == VSHostEdition.VCSharpExpress) ||
                    (hostEdition == VSHostEdition.DesktopExpress))
                {
                    if (verbCollection == null)
                    {
                        // Without the plug-in command list nothing is cached and null is returned,
                        // so a later call can still build the verbs once commands exists;
                        // Initialize loads it before its first Verbs read.
                        if (commands == null)
                        {
                            return null;
                        }
                        else
                        {
                            // The array holds 21 fixed verbs, one per plug-in command, then 5 tail
                            // verbs; with 2 plug-in commands it has 28 slots, the commands take
                            // indexes 21 and 22, and Add Events through About take 23 to 27.
                            DesignerVerb[] verbs = new DesignerVerb[26 + commands.Count];
                            verbs[0] = new DesignerVerb("Register OBDELIX Project", new EventHandler(OnVerbRegister));
                            // Register, Publish and Signing Options need a valid project and an
                            // unexpired trial; Unregister needs only a valid project. The other
                            // verbs keep their default enabled state.
                            verbs[0].Enabled = (validProject && !this.trialPeriodExpired);

                            verbs[1] = new DesignerVerb("Unregister OBDELIX Project", new EventHandler(OnVerbUnregister));
                            verbs[1].Enabled = validProject;

                            verbs[2] = new DesignerVerb("Publish OBDELIX Project", new EventHandler(OnVerbPublish));
                            verbs[2].Enabled = validProject && !this.trialPeriodExpired;

                            verbs[3] = new DesignerVerb("Signing Options", new EventHandler(OnVerbSign));
                            verbs[3].Enabled = validProject && !this.trialPeriodExpired;

                            verbs[4] = new DesignerVerb("Add CommandBar", new EventHandler(OnVerbAddCommandBar));
                            verbs[5] = new DesignerVerb("Add Main Menu", new EventHandler(OnVerbAddMainMenu));
                            verbs[6] = new DesignerVerb("Add Context Menu", new EventHandler(OnVerbAddContextMenu));
                            verbs[7] = new DesignerVerb("Add Explorer CommandBar", new EventHandler(OnVerbAddOlExplorerCommandBar));
                            verbs[8] = new DesignerVerb("Add Explorer Main Menu", new EventHandler(OnVerbAddOlExplorerMainMenu));
                            verbs[9] = new DesignerVerb("Add Inspector CommandBar", new EventHandler(OnVerbAddOlInspectorCommandBar));
                            verbs[10] = new DesignerVerb("Add Inspector Main Menu", new EventHandler(OnVerbAddOlInspectorMainMenu));
                            verbs[11] = new DesignerVerb("Add Built-in Control Connector", new EventHandler(OnVerbAddBuiltInControl));
                            verbs[12] = new DesignerVerb("Add Keyboard Shortcut", new EventHandler(OnVerbAddShortcut));
                            verbs[13] = new DesignerVerb("Add Outlook Bar Shortcut Manager", new EventHandler(OnVerbAddOlShortcut));
                            verbs[14] = new DesignerVerb("Add Ribbon Tab", new EventHandler(OnVerbAddRibbonTab));
                            verbs[15] = new DesignerVerb("Add Ribbon Command", new EventHandler(OnVerbAddRibbonCommand));
                            verbs[16] = new DesignerVerb("Add Ribbon Quick Access Toolbar", new EventHandler(OnVerbAddRibbonQAT));
                            verbs[17] = new DesignerVerb("Add Ribbon Office Menu", new EventHandler(OnVerbAddRibbonOfficeMenu));
                            verbs[18] = new DesignerVerb("Add Ribbon Context Menu", new EventHandler(OnVerbAddRibbonContextMenu));
                            verbs[19] = new DesignerVerb("Add Backstage View", new EventHandler(OnVerbAddRibbonBackstageView));
                            verbs[20] = new DesignerVerb("Add Outlook Solution Module", new EventHandler(OnVerbAddSOlutionModule));

                            // Plug-in verbs follow the SortedList key order and all share
                            // OnVerbCommandsEx, which finds the command by the verb's text, so the
                            // caption must stay equal to the key.
                            for (int i = 0; i < commands.GetKeyList().Count; i++)
                            {
                                verbs[21 + i] = new DesignerVerb(((string)commands.GetKeyList()[i]), new EventHandler(OnVerbCommandsEx));
                            }

                            verbs[21 + commands.Count] = new DesignerVerb("Add Events", new EventHandler(OnVerbAddEvents));
                            autoArrangeVerb = new DesignerVerb("Auto Arrange", new EventHandler(OnVerbAutoArrange));
                            verbs[22 + commands.Count] = autoArrangeVerb;
                            helpPanelVerb = new DesignerVerb("Help Panel", new EventHandler(OnVerbHelpPanel));
                            verbs[23 + commands.Count] = helpPanelVerb;
                            verbs[24 + commands.Count] = new DesignerVerb("Host Configuration", new EventHandler(OnVerbHostConfig));
                            verbs[25 + commands.Count] = new DesignerVerb("About...", new EventHandler(OnVerbAbout));

                            verbCollection = new DesignerVerbCollection(verbs);
                        }
                    }
                }
                else
                {
                    #region All Versions

                    // Non-Express hosts get only five verbs; the add actions stay reachable
                    // through QueryCommandStatus and VerbCommandExecute, which work with numeric
                    // command ids.
                    if (verbCollection == null)
                    {
                        DesignerVerb[] verbs = new DesignerVerb[5];
                        verbs[0] = new DesignerVerb("Add Events", new EventHandler(OnVerbAddEvents));
                        autoArrangeVerb = new DesignerVerb("Auto Arrange", new EventHandler(OnVerbAutoArrange));
                        verbs[1] = autoArrangeVerb;
                        helpPanelVerb = new DesignerVerb("Help Panel", new EventHandler(OnVerbHelpPanel));
                        verbs[2] = helpPanelVerb;
                        verbs[3] = new DesignerVerb("Host Configuration", new EventHandler(OnVerbHostConfig));
                        verbs[4] = new DesignerVerb("About...", new EventHandler(OnVerbAbout));

                        verbCollection = new DesignerVerbCollection(verbs);
                    }

                    #endregion All Versions
                }

                return verbCollection;
            }
        }

        #region IHelpPanel implementation

        /// <summary>
        /// Just a test method
        /// </summary>
        private void addKeyword(object sender, EventArgs e)
        {
            IHelpService helpService = (IHelpService)this.Component.Site.GetService(typeof(IHelpService));

            helpService.AddContextAttribute("keyword", "IHelpService interface", HelpKeywordType.F1Keyword);
            helpService.ShowHelpFromKeyword("IHelpService interface");
        }

        /// <summary>
        /// Just a test method
        /// </summary>
        private void removeKeyword(object sender, EventArgs e)
        {
            IHelpService helpService = (IHelpService)this.Component.Site.GetService(typeof(IHelpService));
            helpService.RemoveContextAttribute("keyword", "IHelpService interface");
        }
        #endregion IHelpPanel implementation

        /// <summary>
        /// Subscribes BeforeExecute of Edit.Copy, Edit.Cut, Edit.Paste and Edit.Delete so the
        /// handlers below can pass them to the embedded designer; Initialize calls it only after
        /// the visual designer was created.
        /// </summary>
        private void ConnectToEditCommands()
        {
            EnvDTE.Command command = null;
            EnvDTE.ProjectItem item = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
            if (item != null)
            {
                try
                {
                    // The -1 id makes Commands.Item look the command up by name; an exception from
                    // the lookup is swallowed.
                    command = item.DTE.Commands.Item("Edit.Copy", -1);
                }
                catch { }
                if (command != null)
                {
                    // CommandEvents for one command are obtained from its Guid and ID and stored
                    // in a field before the handler is attached, so DisconnectEditCommands can
                    // detach from the same object.
                    this.copyEvent = item.DTE.Events.get_CommandEvents(command.Guid, command.ID);
                    this.copyEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(CopyBeforeExecute);
                }
                try
                {
                    command = item.DTE.Commands.Item("Edit.Cut", -1);
                }
                catch { }
                if (command != null)
                {
                    this.cutEvent = item.DTE.Events.get_CommandEvents(command.Guid, command.ID);
                    this.cutEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(CutBeforeExecute);
                }
                try
                {
                    command = item.DTE.Commands.Item("Edit.Paste", -1);
                }
                catch { }
                if (command != null)
                {
                    this.pasteEvent = item.DTE.Events.get_CommandEvents(command.Guid, command.ID);
                    this.pasteEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(PasteBeforeExecute);
                }
                try
                {
                    command = item.DTE.Commands.Item("Edit.Delete", -1);
                }
                catch { }
                if (command != null)
                {
                    this.deleteEvent = item.DTE.Events.get_CommandEvents(command.Guid, command.ID);
                    this.deleteEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(DeleteBeforeExecute);
                }
            }
        }

        /// <summary>
        /// Detaches each stored handler and clears its field; any exception ends the loop quietly,
        /// leaving later fields as they were.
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
            catch (Exception)
            { }
        }

        /// <summary>
        /// Runs the component tray's Line Up Icons command only when the IDE reports it available,
        /// so calling it with no tray visible does nothing.
        /// </summary>
        private void LineUpIcons()
        {
            EnvDTE.Command command = null;
            EnvDTE.ProjectItem item = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
            if (item != null)
            {
                try
                {
                    command = item.DTE.Commands.Item("OtherContextMenus.ComponentTray.LineUpIcons", -1);
                }
                catch { }
                if ((command != null) && command.IsAvailable)
                {
                    item.DTE.ExecuteCommand("OtherContextMenus.ComponentTray.LineUpIcons", "");
                }
            }
        }

        #region Build Events

        /// <summary>
        /// Returns true only when the IDE's active window hosts a designer whose root component
        /// equals this designer's root; the edit-command handlers use it so that only the active
        /// module's designer reacts. Any failure yields false.
        /// </summary>
        private bool IsModuleSelected()
        {
            EnvDTE.ProjectItem item = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
            if (item != null)
            {
                try
                {
                    EnvDTE.DTE dteObj = (item.DTE as EnvDTE.DTE);
                    if (dteObj != null)
                    {
                        EnvDTE.Window window = null;
                        try
                        {
                            window = dteObj.ActiveWindow;
                        }
                        catch { }
                        if (window != null)
                        {
                            IDesignerHost idh = null;
                            try
                            {
                                idh = (window.Object as IDesignerHost);
                            }
                            catch { }
                            if (idh != null)
                            {
                                IDesignerHost dh = (this.GetService(typeof(IDesignerHost)) as IDesignerHost);
                                // Comparing root components, not windows, tells apart two open
                                // module designers, since each has its own root.
                                if (dh.RootComponent.Equals(idh.RootComponent))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch { }
            }
            return false;
        }
        /// <summary>
        /// Subscribes build begin and done on the DTE's BuildEvents and returns true on success;
        /// the result is kept in buildEventsConnected.
        /// </summary>
        private bool ConnectBuildEvents()
        {
            EnvDTE.ProjectItem item = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
            if (item != null)
            {
                try
                {
                    EnvDTE.DTE dteObj = (item.DTE as EnvDTE.DTE);
                    if (dteObj != null)
                    {
                        this.buildEvents = dteObj.Events.BuildEvents;
                        this.buildEvents.OnBuildBegin += new _dispBuildEvents_OnBuildBeginEventHandler(BuildEvents_OnBuildBegin);
                        this.buildEvents.OnBuildDone += new _dispBuildEvents_OnBuildDoneEventHandler(BuildEvents_OnBuildDone);
                        return true;
                    }
                }
                catch (Exception)
                { }
            }
            return false;
        }
        /// <summary>
        /// Does nothing unless ConnectBuildEvents succeeded; removal errors are swallowed, and
        /// buildEvents is cleared only after both handlers are removed.
        /// </summary>
        private void DisconnectBuildEvents()
        {
            if (buildEventsConnected)
            {
                EnvDTE.ProjectItem item = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
                if (item != null)
                {
                    try
                    {
                        EnvDTE.DTE dteObj = (item.DTE as EnvDTE.DTE);
                        if (dteObj != null)
                        {
                            this.buildEvents.OnBuildBegin -= new _dispBuildEvents_OnBuildBeginEventHandler(BuildEvents_OnBuildBegin);
                            this.buildEvents.OnBuildDone -= new _dispBuildEvents_OnBuildDoneEventHandler(BuildEvents_OnBuildDone);
                            this.buildEvents = null;
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
        }
        /// <summary>
        /// Raises buildStarted before anything else so component change handlers ignore the build,
        /// then moves the selection to the root component so no child stays selected while the
        /// build runs.
        /// </summary>
        private void BuildEvents_OnBuildBegin(vsBuildScope Scope, vsBuildAction Action)
        {
            buildStarted = true;
            try
            {
                IDesignerHost dh = (this.GetService(typeof(IDesignerHost)) as IDesignerHost);
                if (dh != null)
                {
                    ISelectionService selectionService = (this.GetService(typeof(ISelectionService)) as ISelectionService);
                    if (selectionService != null)
                    {
                        selectionService.SetSelectedComponents(new IComponent[] { dh.RootComponent });
                    }
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Does not clear buildStarted directly; the delay timer clears it about 500 ms later, so
        /// change notifications that arrive just after the build still count as build-time ones.
        /// </summary>
        private void BuildEvents_OnBuildDone(vsBuildScope Scope, vsBuildAction Action)
        {
            delayBuildDone.Start();
        }

        /// <summary>
        /// Stopping first makes the timer one-shot; a build finishing again restarts the full 500
        /// ms.
        /// </summary>
        private void DelayBuildDone_Tick(object sender, EventArgs e)
        {
            delayBuildDone.Stop();
            buildStarted = false;
        }

        #endregion Build Events

        #region Edit Commands Events

        /// <summary>
        /// Passes the Cut command to the embedded designer only when this module's designer is
        /// active; the designer may set CancelDefault so the IDE skips its own handling. Copy,
        /// Paste and Delete below follow the same rule.
        /// </summary>
        private void CutBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            if (IsModuleSelected() && visualDesigner != null)
            {
                visualDesigner.CutBeforeExecute(ref CancelDefault);
            }
        }
        private void CopyBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            if (IsModuleSelected() && visualDesigner != null)
            {
                visualDesigner.CopyBeforeExecute(ref CancelDefault);
            }
        }
        private void PasteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            if (IsModuleSelected() && visualDesigner != null)
            {
                visualDesigner.PasteBeforeExecute(ref CancelDefault);
            }
        }
        private void DeleteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            if (IsModuleSelected() && visualDesigner != null)
            {
                visualDesigner.DeleteBeforeExecute(ref CancelDefault);
            }
        }

        #endregion Edit Commands Events

        /// <summary>
        /// Sets up the designer in a fixed order: plug-in commands before base initialization and
        /// before the verbs are read, then edition-specific registration, change and build
        /// subscriptions, the optional embedded designer, and the one-time trial popup timer.
        /// </summary>
        public override void Initialize(IComponent component)
        {
            // Loading plug-in commands first means the Express verb list, built during the Verbs
            // read below, already contains them.
            this.LoadOBDELIXExtensionsTypes();

            base.Initialize(component);

            // Only the first instance fills the static provider; later instances reuse it even if
            // their own site could supply one.
            if (VSOLEServises == null)
            {
                VSOLEServises = GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
            }

            // The Verbs getter reads the edition (DTE.Edition) and the project; a designer host calls
            // Initialize before it reads the verbs, so they are read here first.
            _ = this.Verbs;
            if ((this.hostEdition == VSHostEdition.VBExpress) ||
                (this.hostEdition == VSHostEdition.VCSharpExpress) ||
                (this.hostEdition == VSHostEdition.DesktopExpress))
            {
                // Registration Helper
                regHelper = new ObroVik.Projects.Common.Registrator(ObroVik.Projects.Common.OBDELIXRuntimeType.Office, true);
                // The helper reports when it is busy through this callback, which sets wizardBusy
                // and so blocks the register verbs meanwhile.
                regHelper.BusyCallback = new ObroVik.Projects.Common.RegistratorCallback_Delegate(this.RegistratorCallback);

                // Related to VS Readiness
                if (dteObj == null)
                {
                    // The Verbs getter does not set dteObj, so it is fetched here when still null.
                    this.GetDTE();
                }
                if (dteObj != null)
                {
                    if (VSOLEServises != null)
                    {
                        // The wait-dialog factory comes through the OLE service provider wrapper,
                        // while the UI shell and status bar come from this designer's own
                        // GetService.
                        using (ServiceProvider servProvider = new ServiceProvider(VSOLEServises))
                        {
                            dialogFactory = servProvider.GetService(typeof(SVsThreadedWaitDialogFactory)) as IVsThreadedWaitDialogFactory;
                            uiShell = this.GetService(typeof(SVsUIShell)) as IVsUIShell;
                            vsStatusBar = this.GetService(typeof(SVsStatusbar)) as IVsStatusbar;
                        }
                    }
                    // Connects whenever a DTE exists, even when the OLE provider is missing and
                    // all three services are still null.
                    regHelper.ConnectToDTE(dteObj as EnvDTE._DTE, dialogFactory, uiShell, vsStatusBar);
                }
            }

            this.regMenuGroup = System.Guid.NewGuid();
            instance = component as ObroVik.MSO.OBDELIXAddinModule;

            // The six handlers attached here are removed in Dispose; without the service none of
            // the uniqueness checks or ribbon id assignment run.
            iComponentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
            if (iComponentChangeService != null)
            {
                iComponentChangeService.ComponentAdding += new ComponentEventHandler(this.ComponentAdding);
                iComponentChangeService.ComponentAdded += new ComponentEventHandler(this.ComponentAdded);
                iComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(this.ComponentPropertyChanged);
                iComponentChangeService.ComponentChanging += new ComponentChangingEventHandler(this.ComponentPropertyChanging);
                iComponentChangeService.ComponentRemoving += new ComponentEventHandler(this.ComponentRemoving);
                iComponentChangeService.ComponentRemoved += new ComponentEventHandler(this.ComponentRemoved);
            }

            // Build events are hooked in every edition, independently of the embedded designer.
            buildEventsConnected = ConnectBuildEvents();

            if (((this.IsEmbeddedDesignerEnabled() && (VSOLEServises != null))))
            {
                try
                {
                    #region HELP Verbs

                    // The four captions are stored by index so the help panel can show them and
                    // pass the index back to IHelpPanel.ExecuteVerb.
                    helpVerbs[0] = "Getting Started";
                    helpVerbs[1] = "Deployment";
                    helpVerbs[2] = "Learning Center";
                    helpVerbs[3] = "Contact Support Service";

                    #endregion HELP Verbs

                    // visualDesigner is assigned before its Initialize runs, so if that call
                    // throws the field stays set while the error message is shown.
                    this.visualDesigner = new VisualDesigner(VSOLEServises);
                    this.visualDesigner.Initialize(this, this.Control, GetService(typeof(IDesignerHost)) as IDesignerHost,
                        "AddinModule", true, true);

                    // Edit commands and icon alignment are set up only on this embedded-designer
                    // path; without it the component tray stays the view and those commands keep
                    // their default behavior.
                    ConnectToEditCommands();

                    LineUpIcons();
                }
                catch (Exception exc)
                {
                    MessageBox.Show(new MainWindow(GetHWND()), exc.Message, "ObroVik for Microsoft Office and .NET",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // IsTrialPopupShown is static on TrialPopup, so only the first designer opened in the
            // process starts the 2-second timer that shows the trial or about dialog.
            if (!TrialPopup.IsTrialPopupShown)
            {
                TrialPopup.IsTrialPopupShown = true;
                licenseTimer = new System.Windows.Forms.Timer();
                licenseTimer.Interval = 2000;
                licenseTimer.Tick += new System.EventHandler(this.licenseTimer_Tick);
                licenseTimer.Enabled = true;
            }
        }

        #region IRootDesigner Members

        ViewTechnology[] IRootDesigner.SupportedTechnologies
        {
            get
            {
                // Only the default view technology is offered; GetView ignores its argument.
                return new ViewTechnology[] { ViewTechnology.Default };
            }
        }

        /// <summary>
        /// Returns the embedded designer's view when it exists, otherwise the standard component
        /// tray control of the base designer.
        /// </summary>
        object IRootDesigner.GetView(ViewTechnology technology)
        {
            if (this.visualDesigner != null)
            {
                return this.visualDesigner.View;
            }
            else
            {
                return this.Control;
            }
        }

        #endregion IRootDesigner Members

        /// <summary>
        /// Reads EmbeddedDesignerEnabled from the current user's settings key with a default of 1;
        /// only the exact value 1 enables it, and a missing key also enables it. The key wrapper is
        /// disposed on every path.
        /// </summary>
        private bool IsEmbeddedDesignerEnabled()
        {

            OBDELIXRegistry xKey = null;
            try
            {
                xKey = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik\User Settings\ObroVik 9 for Microsoft Office and .NET\", false);
                if (xKey.CurrentKey != null)
                {
                    return ((int)xKey.CurrentKey.GetValue("EmbeddedDesignerEnabled", 0x1) == 0x1 ? true : false);
                }
            }
            finally
            {
                if (xKey != null) xKey.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Walks the local machine Plugins key: each plug-in subkey may hold a "VS2005 Commands"
        /// key whose default value is the plug-in name and whose subkeys are command names with the
        /// type name as default value. Missing keys add nothing; commands is only created here when
        /// still null.
        /// </summary>
        private void LoadOBDELIXExtensionsTypes()
        {
            if (commands == null) commands = new SortedList();

            string key;
            string pluginsPath = @"SOFTWARE\ObroVik\InstalledProducts\ObroVik 9 for Microsoft Office and .NET\Plugins";
            OBDELIXRegistry rootKey = OBDELIXRegistry.LocalMachine.OpenKey(pluginsPath, false);
            try
            {
                if (rootKey.CurrentKey != null)
                {
                    // Each level of registry key is disposed in its own finally, so a failure
                    // deeper down still releases the outer keys.
                    string[] subKeys = rootKey.CurrentKey.GetSubKeyNames();
                    for (int i = 0; i < subKeys.Length; i++)
                    {
                        OBDELIXRegistry ksubKeys = OBDELIXRegistry.OpenSubKey(rootKey, subKeys[i], false);
                        try
                        {
                            if (ksubKeys.CurrentKey != null)
                            {
                                OBDELIXRegistry kCommands = OBDELIXRegistry.OpenSubKey(ksubKeys, "VS2005 Commands", false);
                                try
                                {
                                    if (kCommands.CurrentKey != null)
                                    {
                                        string pluginName = (string)kCommands.CurrentKey.GetValue(string.Empty, string.Empty);
                                        string[] vsCommands = kCommands.CurrentKey.GetSubKeyNames();
                                        for (int j = 0; j < vsCommands.Length; j++)
                                        {
                                            OBDELIXRegistry ksubKey = OBDELIXRegistry.OpenSubKey(kCommands, vsCommands[j], false);
                                            try
                                            {
                                                if (ksubKey.CurrentKey != null)
                                                {
                                                    key = (string)ksubKey.CurrentKey.GetValue(@"", string.Empty);
                                                    if (key != string.Empty)
                                                    {
                                                        // Entries have the form "pluginName:typeName", for
                                                        // example "MyPlugin.Assembly:My.Type".
                                                        // CreateOBDELIXExtensionsType splits on ':' and treats
                                                        // part 0 as the assembly to load and part 1 as the
                                                        // type. A command with an empty default value is
                                                        // skipped, and a command name that appears again
                                                        // under a later plug-in overwrites the earlier
                                                        // entry.
                                                        commands[vsCommands[j]] = pluginName + ":" + key;
                                                    }
                                                }
                                            }
                                            finally
                                            {
                                                if (ksubKey != null) ksubKey.Dispose();
                                            }
                                        }

                                    }
                                }
                                finally
                                {
                                    if (kCommands != null) kCommands.Dispose();
                                }
                            }
                        }
                        finally
                        {
                            if (ksubKeys != null) ksubKeys.Dispose();
                        }
                    }
                }
            }
            finally
            {
                if (rootKey != null) rootKey.Dispose();
            }
        }

        /// <summary>
        /// Reports which numeric command ids this designer handles; it also refreshes the Help
        /// Panel verb's check mark as a side effect whenever the embedded designer exists.
        /// </summary>
        public bool QueryCommandStatus(uint commandId)
        {
            if (this.visualDesigner != null)
            {
                this.helpPanelVerb.Checked = this.visualDesigner.IsHelpPanelVisible;
            }
            switch (commandId)
            {
                case (uint)VerbCommands.AddCommandBar:
                case (uint)VerbCommands.AddMainMenu:
                case (uint)VerbCommands.AddContextMenu:
                case (uint)VerbCommands.AddOlExplorerCommandBar:
                case (uint)VerbCommands.AddOlExplorerMainMenu:
                case (uint)VerbCommands.AddOlInspectorCommandBar:
                case (uint)VerbCommands.AddOlInspectorMainMenu:
                case (uint)VerbCommands.AddBuiltInControl:
                case (uint)VerbCommands.AddShortcut:
                case (uint)VerbCommands.AddOlShortcut:
                case (uint)VerbCommands.AddRibbonTab:
                case (uint)VerbCommands.AddRibbonCommand:
                case (uint)VerbCommands.AddRibbonQAT:
                case (uint)VerbCommands.AddRibbonOfficeMenu:
                case (uint)VerbCommands.AddRibbonContextMenu:
                case (uint)VerbCommands.AddRibbonBackstageView:
                case (uint)VerbCommands.AddSolutionModule:
                    return true;

                case (uint)VerbCommands.AddOBDELIXAllExcelTaskPanesManager:
                case (uint)VerbCommands.AddOBDELIXAllOlFormsManager:
                case (uint)VerbCommands.AddOBDELIXAllPowerPointTaskPanesManager:
                case (uint)VerbCommands.AddOBDELIXAllWordTaskPanesManager:
                    // The four manager commands count as available once any plug-in command was
                    // loaded, even if their own names are absent from the list.
                    return ((commands != null) && (commands.Count > 0));
                case (uint)VerbCommands.AutoArrange:
                    return true;
                case (uint)VerbCommands.HelpPanel:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Dispatches numeric command ids to the same handlers the verbs use; ids not listed do
        /// nothing.
        /// </summary>
        public void VerbCommandExecute(uint commandId)
        {
            switch (commandId)
            {
                case (uint)VerbCommands.AddCommandBar:
                    OnVerbAddCommandBar(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddMainMenu:
                    OnVerbAddMainMenu(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddContextMenu:
                    OnVerbAddContextMenu(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddOlExplorerCommandBar:
                    OnVerbAddOlExplorerCommandBar(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddOlExplorerMainMenu:
                    OnVerbAddOlExplorerMainMenu(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddOlInspectorCommandBar:
                    OnVerbAddOlInspectorCommandBar(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddOlInspectorMainMenu:
                    OnVerbAddOlInspectorMainMenu(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddBuiltInControl:
                    OnVerbAddBuiltInControl(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddShortcut:
                    OnVerbAddShortcut(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddOlShortcut:
                    OnVerbAddOlShortcut(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddRibbonTab:
                    OnVerbAddRibbonTab(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddRibbonCommand:
                    OnVerbAddRibbonCommand(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddRibbonQAT:
                    OnVerbAddRibbonQAT(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddRibbonOfficeMenu:
                    OnVerbAddRibbonOfficeMenu(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddRibbonContextMenu:
                    OnVerbAddRibbonContextMenu(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddRibbonBackstageView:
                    OnVerbAddRibbonBackstageView(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddSolutionModule:
                    OnVerbAddSOlutionModule(this, EventArgs.Empty);
                    return;
                case (uint)VerbCommands.AddOBDELIXAllExcelTaskPanesManager:
                    // These fixed names are looked up in commands; when the registry holds no
                    // command with exactly that name, CreateOBDELIXExtensionsType finds no entry
                    // and does nothing.
                    CreateOBDELIXExtensionsType("Add Excel Task Panes Manager");
                    return;
                case (uint)VerbCommands.AddOBDELIXAllOlFormsManager:
                    CreateOBDELIXExtensionsType("Add Outlook Forms Manager");
                    return;
                case (uint)VerbCommands.AddOBDELIXAllPowerPointTaskPanesManager:
                    CreateOBDELIXExtensionsType("Add PowerPoint Task Panes Manager");
                    return;
                case (uint)VerbCommands.AddOBDELIXAllWordTaskPanesManager:
                    CreateOBDELIXExtensionsType("Add Word Task Panes Manager");
                    return;
                case (uint)VerbCommands.AutoArrange:
                    // Unlike OnVerbAutoArrange this does not toggle; it copies the embedded
                    // designer's auto-arrange state to the verb and to the component tray, writing
                    // the tray only when they differ.
                    if (this.visualDesigner != null)
                    {
                        this.autoArrangeVerb.Checked = this.visualDesigner.IsAutoArrange;
                        ComponentTray tray = this.Control as ComponentTray;
                        if ((tray != null) && (tray.AutoArrange != this.autoArrangeVerb.Checked))
                        {
                            tray.AutoArrange = this.autoArrangeVerb.Checked;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Looks for the design-time Modifiers property among the component's properties and sets
        /// it to Private when different; a component without that property is left alone and every
        /// error is swallowed.
        /// </summary>
        private void SetPrivateModifier(object component)
        {
            try
            {
                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(component);
                foreach (PropertyDescriptor pd in pdc)
                {
                    if (pd.Name == "Modifiers")
                    {
                        if ((System.CodeDom.MemberAttributes)pd.GetValue(component) != System.CodeDom.MemberAttributes.Private)
                        {
                            pd.SetValue(component, System.CodeDom.MemberAttributes.Private);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Creates the component and commits the caller's transaction; on failure it cancels the
        /// transaction, shows the error over the IDE window and returns null, so callers only need
        /// a null check.
        /// </summary>
        private IComponent CreateComponent(IDesignerHost host, DesignerTransaction transaction, Type t)
        {
            IComponent component = null;
            try
            {
                component = host.CreateComponent(t);
                transaction.Commit();
            }
            catch (Exception exc)
            {
                transaction.Cancel();
                // Uses project.DTE, so the Verbs getter must already have assigned project.
                MessageBox.Show(new MainWindow(project.DTE.MainWindow.HWnd), exc.Message, "ObroVik for Microsoft Office and .NET",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return component;
        }

        /// <summary>
        /// Mirror of CreateComponent for removal: commit on success, cancel and show the error on
        /// failure.
        /// </summary>
        private void DestroyComponent(IDesignerHost host, DesignerTransaction transaction, IComponent component)
        {
            try
            {
                host.DestroyComponent(component);
                transaction.Commit();
            }
            catch (Exception exc)
            {
                transaction.Cancel();
                MessageBox.Show(new MainWindow(project.DTE.MainWindow.HWnd), exc.Message, "ObroVik for Microsoft Office and .NET",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Every add verb below follows the same steps: get the designer host, open a named
        /// transaction, create the component through CreateComponent, set any defaults, make it the
        /// Properties window selection and set its field modifier to private.
        /// </summary>
        protected void OnVerbAddSOlutionModule(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = typeof(ObroVik.MSO.ADXOLSolutionModule);
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new " + "ObroVik.MSO.ADXOLSolutionModule..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For an added command bar, CommandBarName is set to the site name, so a component sited
        /// as commandBar1 gets that caption; the string type check guards against a property of
        /// another type.
        /// </summary>
        protected void OnVerbAddCommandBar(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = typeof(ObroVik.MSO.OBDELIXCommandBar);
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new " + "ObroVik.MSO.OBDELIXCommandBar..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            PropertyDescriptor po = TypeDescriptor.GetProperties(component)["CommandBarName"];
                            if (po != null)
                            {
                                if (po.PropertyType == typeof(string))
                                {
                                    po.SetValue(component, component.Site.Name);
                                }
                            }

                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        protected void OnVerbAddMainMenu(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = typeof(ObroVik.MSO.OBDELIXMainMenu);
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new " + "ObroVik.MSO.OBDELIXMainMenu..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A new context menu gets Temporary set to true when it has a boolean property of that
        /// name.
        /// </summary>
        protected void OnVerbAddContextMenu(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = typeof(ObroVik.MSO.OBDELIXContextMenu);
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new " + "ObroVik.MSO.OBDELIXContextMenu..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            PropertyDescriptor po = TypeDescriptor.GetProperties(component)["Temporary"];
                            if (po != null)
                            {
                                if (po.PropertyType == typeof(bool))
                                {
                                    po.SetValue(component, true);
                                }
                            }

                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both defaults apply here: the site name becomes CommandBarName and Temporary is set to
        /// true.
        /// </summary>
        protected void OnVerbAddOlExplorerCommandBar(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = typeof(ObroVik.MSO.OBDELIXOlExplorerCommandBar);
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new " + "ObroVik.MSO.OBDELIXOlExplorerCommandBar..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            PropertyDescriptor po = TypeDescriptor.GetProperties(component)["CommandBarName"];
                            if (po != null)
                            {
                                if (po.PropertyType == typeof(string))
                                {
                                    po.SetValue(component, component.Site.Name);
                                }
                            }

                            po = TypeDescriptor.GetProperties(component)["Temporary"];
                            if (po != null)
                            {
                                if (po.PropertyType == typeof(bool))
                                {
                                    po.SetValue(component, true);
                                }
                            }

                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets Temporary to true on the new Explorer main menu, with the same type guard as the
        /// other menu verbs.
        /// </summary>
        protected void OnVerbAddOlExplorerMainMenu(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = typeof(ObroVik.MSO.OBDELIXOlExplorerMainMenu);
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new " + "ObroVik.MSO.OBDELIXOlExplorerMainMenu..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            PropertyDescriptor po = TypeDescriptor.GetProperties(component)["Temporary"];
                            if (po != null)
                            {
                                if (po.PropertyType == typeof(bool))
                                {
                                    po.SetValue(component, true);
                                }
                            }

                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same defaults as the Explorer command bar: CommandBarName from the site name and
        /// Temporary set to true.
        /// </summary>
        protected void OnVerbAddOlInspectorCommandBar(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = typeof(ObroVik.MSO.OBDELIXOlInspectorCommandBar);
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new " + "ObroVik.MSO.OBDELIXOlInspectorCommandBar..."))
                    {

                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            PropertyDescriptor po = TypeDescriptor.GetProperties(component)["CommandBarName"];
                            if (po != null)
                            {
                                if (po.PropertyType == typeof(string))
                                {
                                    po.SetValue(component, component.Site.Name);
                                }
                            }

                            po = TypeDescriptor.GetProperties(component)["Temporary"];
                            if (po != null)
                            {
                                if (po.PropertyType == typeof(bool))
                                {
                                    po.SetValue(component, true);
                                }
                            }

                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only Temporary is set for the Inspector main menu; the name is left as the designer host
        /// assigned it.
        /// </summary>
        protected void OnVerbAddOlInspectorMainMenu(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = typeof(ObroVik.MSO.OBDELIXOlInspectorMainMenu);
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new " + "ObroVik.MSO.OBDELIXOlInspectorMainMenu..."))
                    {

                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            PropertyDescriptor po = TypeDescriptor.GetProperties(component)["Temporary"];
                            if (po != null)
                            {
                                if (po.PropertyType == typeof(bool))
                                {
                                    po.SetValue(component, true);
                                }
                            }

                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a built-in control connector with no extra defaults beyond selection and the
        /// private modifier.
        /// </summary>
        protected void OnVerbAddBuiltInControl(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = typeof(ObroVik.MSO.OBDELIXBuiltInControl);
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new " + "ObroVik.MSO.OBDELIXBuiltInControl..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Besides creating the shortcut component, sets HandleShortcuts on the root module to true
        /// through its property descriptor, so the change goes through the designer's change
        /// notifications.
        /// </summary>
        protected void OnVerbAddShortcut(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = typeof(ObroVik.MSO.OBDELIXKeyboardShortcut);
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new " + "ObroVik.MSO.OBDELIXKeyboardShortcut..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            PropertyDescriptor po = TypeDescriptor.GetProperties(host.RootComponent)["HandleShortcuts"];
                            if (po != null)
                            {
                                po.SetValue(host.RootComponent, true);
                            }

                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the Outlook bar shortcut manager with only the common selection and modifier steps.
        /// </summary>
        protected void OnVerbAddOlShortcut(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = typeof(ObroVik.MSO.OBDELIXOlBarShortcutManager);
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new " + "ObroVik.MSO.OBDELIXOlBarShortcutManager..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Narrows a new ribbon component's Ribbons flags to the module's supported hosts and sets
        /// its Caption to the given name.
        /// </summary>
        private void SetRibbonDefault(ObroVik.MSO.IADXRibbonComponent ribbonControl, string name)
        {
            ObroVik.MSO.OBDELIXOfficeHostApp currentHost = this.instance.SupportedApps;
            PropertyDescriptor pd_R = TypeDescriptor.GetProperties(ribbonControl)["Ribbons"];
            if (pd_R != null)
            {
                // A module with no supported hosts gets all Ribbons flags cleared.
                if (currentHost == 0)
                    pd_R.SetValue(ribbonControl, (ObroVik.MSO.OBDELIXRibbons)0);
                else
                {
                    // Starts from the control's current flags and clears only the bits of
                    // unsupported hosts; with Excel and Word supported, the PowerPoint, Outlook
                    // mail, Access, InfoPath, OneNote, Project and Visio bits are cleared, while
                    // Excel and WordDocument keep whatever value they had.
                    ObroVik.MSO.OBDELIXRibbons selHosts = ribbonControl.Ribbons;
                    if ((int)(currentHost & ObroVik.MSO.OBDELIXOfficeHostApp.ohaExcel) == 0)
                        selHosts = selHosts & ~ObroVik.MSO.OBDELIXRibbons.Excel;
                    if ((int)(currentHost & ObroVik.MSO.OBDELIXOfficeHostApp.ohaPowerPoint) == 0)
                        selHosts = selHosts & ~ObroVik.MSO.OBDELIXRibbons.PowerPointExplorer;
                    if ((int)(currentHost & ObroVik.MSO.OBDELIXOfficeHostApp.ohaWord) == 0)
                        selHosts = selHosts & ~ObroVik.MSO.OBDELIXRibbons.WordDocument;
                    if ((int)(currentHost & ObroVik.MSO.OBDELIXOfficeHostApp.ohaOutlook) == 0)
                        selHosts = selHosts & ~ObroVik.MSO.OBDELIXRibbons.MailItemRead &
                                                ~ObroVik.MSO.OBDELIXRibbons.MailItemCompose;
                    if ((int)(currentHost & ObroVik.MSO.OBDELIXOfficeHostApp.ohaAccess) == 0)
                        selHosts = selHosts & ~ObroVik.MSO.OBDELIXRibbons.AccessDatabase;
                    if ((int)(currentHost & ObroVik.MSO.OBDELIXOfficeHostApp.ohaInfoPath) == 0)
                        selHosts = selHosts & ~ObroVik.MSO.OBDELIXRibbons.InfoPathDesigner &
                                                ~ObroVik.MSO.OBDELIXRibbons.InfoPathFiller &
                                                ~ObroVik.MSO.OBDELIXRibbons.InfoPathPrintPreview;
                    if ((int)(currentHost & ObroVik.MSO.OBDELIXOfficeHostApp.ohaOneNote) == 0)
                        selHosts = selHosts & ~ObroVik.MSO.OBDELIXRibbons.OneNote;
                    if ((int)(currentHost & ObroVik.MSO.OBDELIXOfficeHostApp.ohaMSProject) == 0)
                        selHosts = selHosts & ~ObroVik.MSO.OBDELIXRibbons.Project;
                    if ((int)(currentHost & ObroVik.MSO.OBDELIXOfficeHostApp.ohaMSVisio) == 0)
                        selHosts = selHosts & ~ObroVik.MSO.OBDELIXRibbons.VisioDrawing;
                    pd_R.SetValue(ribbonControl, selHosts);
                }
            }
            // Caption is set in every case, even when the Ribbons property is missing.
            pd_R = TypeDescriptor.GetProperties(ribbonControl)["Caption"];
            if (pd_R != null)
            {
                pd_R.SetValue(ribbonControl, name);
            }
        }

        /// <summary>
        /// The ribbon type is resolved by name through the designer host's type resolution, so
        /// nothing is created when that name cannot be resolved; defaults are applied after
        /// selection, then the field is made private.
        /// </summary>
        protected void OnVerbAddRibbonTab(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.MSO.OBDELIXRibbonTab");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating a new " + "ObroVik.MSO.OBDELIXRibbonTab..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetRibbonDefault(component as ObroVik.MSO.IADXRibbonComponent,
                                component.Site.Name);
                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as the ribbon tab verb for OBDELIXRibbonCommand, with Ribbons narrowed and Caption
        /// set to the site name.
        /// </summary>
        protected void OnVerbAddRibbonCommand(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.MSO.OBDELIXRibbonCommand");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating a new " + "ObroVik.MSO.OBDELIXRibbonCommand..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetRibbonDefault(component as ObroVik.MSO.IADXRibbonComponent,
                                component.Site.Name);
                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the Quick Access Toolbar component; ComponentAdding rejects a second component
        /// whose XmlType is "qat", in which case CreateComponent reports the error and returns
        /// null.
        /// </summary>
        protected void OnVerbAddRibbonQAT(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.MSO.OBDELIXRibbonQuickAccessToolbar");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating a new " + "ObroVik.MSO.OBDELIXRibbonQuickAccessToolbar..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetRibbonDefault(component as ObroVik.MSO.IADXRibbonComponent, component.Site.Name);
                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps for the ribbon Office menu component.
        /// </summary>
        protected void OnVerbAddRibbonOfficeMenu(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.MSO.OBDELIXRibbonOfficeMenu");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating a new " + "ObroVik.MSO.OBDELIXRibbonOfficeMenu..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetRibbonDefault(component as ObroVik.MSO.IADXRibbonComponent, component.Site.Name);
                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps for the ribbon context menu component.
        /// </summary>
        protected void OnVerbAddRibbonContextMenu(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.MSO.OBDELIXRibbonContextMenu");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating a new " + "ObroVik.MSO.OBDELIXRibbonContextMenu..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetRibbonDefault(component as ObroVik.MSO.IADXRibbonComponent, component.Site.Name);
                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps for the backstage view component.
        /// </summary>
        protected void OnVerbAddRibbonBackstageView(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.MSO.OBDELIXBackstageView");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating a new " + "ObroVik.MSO.OBDELIXBackstageView..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetRibbonDefault(component as ObroVik.MSO.IADXRibbonComponent, component.Site.Name);
                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the type by name through the host and adds it with the common steps, without
        /// ribbon defaults.
        /// </summary>
        protected void OnVerbAddMAPIManager(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.MSO.ADXMAPIManager");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating a new " + "ObroVik.MSO.ADXMAPIManager..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            #region Sets the Selected Component in the Properties Window

                            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                            if (selectionService != null)
                            {
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            }

                            #endregion Sets the Selected Component in the Properties Window

                            SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows a check list of twelve application event classes, pre-checks those already
        /// present, and after OK creates the newly checked ones and removes the unchecked ones;
        /// unchanged entries are left alone.
        /// </summary>
        private void OnVerbAddEvents(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                OBDELIXEventsForm form = new OBDELIXEventsForm();

                form.ChkBox.Items.Add("Microsoft Outlook Events", false);
                form.ChkBox.Items.Add("Microsoft Word Events", false);
                form.ChkBox.Items.Add("Microsoft Excel Events", false);
                form.ChkBox.Items.Add("Microsoft Project Events", false);
                form.ChkBox.Items.Add("Microsoft PowerPoint Events", false);
                form.ChkBox.Items.Add("Microsoft Visio Events", false);
                form.ChkBox.Items.Add("Microsoft MapPoint Events", false);
                form.ChkBox.Items.Add("Microsoft Publisher Events", false);
                form.ChkBox.Items.Add("Microsoft FrontPage Events", false);
                form.ChkBox.Items.Add("Microsoft Access Events", false);
                form.ChkBox.Items.Add("Microsoft InfoPath Events", false);
                form.ChkBox.Items.Add("Microsoft OneNote Events", false);

                SortedList classes = new SortedList();

                // Existing event components are keyed by ClassName, and a check mark is set only
                // when a ClassName equals one of the list captions exactly.
                foreach (IComponent c in instance.Container.Components)
                {
                    if (c is ObroVik.MSO.OBDELIXBaseAppEvents)
                    {
                        classes[(c as ObroVik.MSO.OBDELIXBaseAppEvents).ClassName] = c;

                        int indx = form.ChkBox.Items.IndexOf((c as ObroVik.MSO.OBDELIXBaseAppEvents).ClassName);
                        if (indx != -1)
                        {
                            form.ChkBox.SetItemChecked(indx, true);
                        }
                    }
                }
                // Nothing changes unless the dialog returns OK; the form is disposed in both
                // cases.
                if (form.ShowDialog(new MainWindow(GetHWND())) == DialogResult.OK)
                {
                    for (int i = 0; i < form.ChkBox.Items.Count; i++)
                    {
                        if (form.ChkBox.GetItemChecked(i))
                        {
                            // A missing key yields null from the SortedList indexer, so a checked
                            // caption without a component leads to creation.
                            if (classes[form.ChkBox.Items[i].ToString()] == null)
                            {
                                this.CreateEventsByClassName(form.ChkBox.Items[i].ToString(), host);
                            }
                        }
                        else
                        {
                            if (classes[form.ChkBox.Items[i].ToString()] != null)
                            {
                                // Each removal runs in its own transaction named after the
                                // caption.
                                using (DesignerTransaction transaction = host.CreateTransaction("Removing " + form.ChkBox.Items[i].ToString() + "..."))
                                {
                                    this.DestroyComponent(host, transaction, classes[form.ChkBox.Items[i].ToString()] as Component);
                                }
                            }
                        }
                    }
                }
                form.Dispose();
            }

        }

        /// <summary>
        /// Maps one of the twelve captions to its event component type and creates it in its own
        /// transaction, then makes its field private.
        /// </summary>
        public void CreateEventsByClassName(string className, IDesignerHost host)
        {

            Type t = null;
            string tName = string.Empty;

            switch (className)
            {

                case "Microsoft Outlook Events":
                    t = typeof(ObroVik.MSO.OBDELIXOutlookAppEvents);
                    break;
                case "Microsoft Word Events":
                    t = typeof(ObroVik.MSO.OBDELIXWordAppEvents);
                    break;
                case "Microsoft Excel Events":
                    t = typeof(ObroVik.MSO.OBDELIXExcelAppEvents);
                    break;
                case "Microsoft Project Events":
                    t = typeof(ObroVik.MSO.DallaRenAppEvents);
                    break;
                case "Microsoft PowerPoint Events":
                    t = typeof(ObroVik.MSO.OBDELIXPowerPointAppEvents);
                    break;
                case "Microsoft Visio Events":
                    t = typeof(ObroVik.MSO.OBDELIXVisioAppEvents);
                    break;
                case "Microsoft MapPoint Events":
                    t = typeof(ObroVik.MSO.OBDELIXMapPointAppEvents);
                    break;
                case "Microsoft Publisher Events":
                    t = typeof(ObroVik.MSO.OBDELIXPublisherAppEvents);
                    break;
                case "Microsoft FrontPage Events":
                    t = typeof(ObroVik.MSO.OBDELIXFrontPageAppEvents);
                    break;
                case "Microsoft Access Events":
                    t = typeof(ObroVik.MSO.OBDELIXAccessAppEvents);
                    break;
                case "Microsoft InfoPath Events":
                    t = typeof(ObroVik.MSO.OBDELIXInfoPathAppEvents);
                    break;
                case "Microsoft OneNote Events":
                    t = typeof(ObroVik.MSO.OBDELIXOneNoteAppEvents);
                    break;
            }

            using (DesignerTransaction transaction = host.CreateTransaction("Creating new " + className + "..."))
            {
                IComponent component = CreateComponent(host, transaction, t);
                if (component != null)
                {
                    SetPrivateModifier(component);
                }
            }
        }

        #region Registration

        /// <summary>
        /// Called by the registration helper with its busy state.
        /// </summary>
        private void RegistratorCallback(bool busy)
        {
            this.wizardBusy = busy;
        }

        /// <summary>
        /// Ignored while the helper reports busy; otherwise registers the containing project found
        /// by the Verbs getter.
        /// </summary>
        private void OnVerbRegister(object sender, EventArgs e)
        {
            if (!this.wizardBusy && (null != regHelper))
            {
                regHelper.RegisterDallaRen(project);
            }
        }

        private void OnVerbUnregister(object sender, EventArgs e)
        {
            if (!this.wizardBusy && (null != regHelper))
            {
                regHelper.UnregisterDallaRen(project);
            }
        }

        #endregion Registration

        /// <summary>
        /// Returns the last segment of DTE.RegistryRoot; a root ending in "\10.0" gives "10.0".
        /// </summary>
        private string GetVSVersion(EnvDTE.DTE dte)
        {
            string sVS = Path.GetFileName(dte.RegistryRoot);
            return sVS;
        }

        /// <summary>
        /// Takes the part before the first dot as the major version, so "10.0" gives 10; any parse
        /// failure also gives 10.
        /// </summary>
        private int GetMajorVSVersion(EnvDTE.DTE dte)
        {
            try
            {
                string[] numbers = GetVSVersion(dte).Split(new char[] { '.' });
                if (numbers.Length > 0)
                {
                    return Convert.ToInt32(numbers[0]);
                }
            }
            catch (Exception) { }

            return 10;
        }

        /// <summary>
        /// Opens the publish form for the project's primary output, showing a warning when that
        /// file does not exist yet.
        /// </summary>
        private void OnVerbPublish(object sender, EventArgs e)
        {
            string fPath;
            string prOutPut = string.Empty;

            string _projectKind = Utilities.ToUpperOBDELIXString(project.Kind);

            prOutPut = Registrator.GetPrimaryOutput(project, out fPath);
            if (File.Exists(prOutPut))
            {
                Form form = null;
                try
                {
                    int supMajorVerApp = 0;
                    string startedFrom = string.Empty;
                    string clickOnceVersion = string.Empty;
                    string fullName = string.Empty;
                    string manifest = string.Empty;
                    string lang = string.Empty;
                    string deps = string.Empty;
                    string runtime = string.Empty;
                    string publisher = string.Empty;
                    uint fwrk = 0;

                    // ExamineAssembly fills the ref values from the built assembly; they are
                    // passed on to the form unchanged below.
                    Utilities.ExamineAssembly(false, prOutPut,
                        project.DTE.MainWindow.HWnd, ref startedFrom, ref clickOnceVersion,
                        ref manifest, ref lang, ref deps, ref fullName, ref publisher, ref supMajorVerApp, ref runtime);

                    // The form type is created through its COM ProgID, which throws when that
                    // ProgID is not registered; the catch below shows the message.
                    Type type = Type.GetTypeFromProgID("ObroVik.Projects.Common.WebPublicationForm", true);
                    object[] args = new object[1];
                    args[0] = project.DTE.MainWindow.HWnd;

                    form = Activator.CreateInstance(type, args) as Form;

                    if (form != null)
                    {
                        // TargetFramework is read only when the major version is 10 or higher; any
                        // failure leaves fwrk at 0.
                        if (GetMajorVSVersion(project.DTE) >= 10)
                        {
                            try
                            {
                                fwrk = Convert.ToUInt32(project.Properties.Item("TargetFramework").Value);
                            }
                            catch { }
                        }
                        // SetProperty skips names the form does not expose, so each line is
                        // optional for the form. For an output MyAddin.dll the application
                        // manifest name is MyAddin and the deployment manifest name is myaddin.
                        SetProperty("Package", form, null);
                        SetProperty("VSOLEServises", form, VSOLEServises);
                        SetProperty("TargetFramework", form, fwrk);
                        SetProperty("ImageRuntimeVersion", form, runtime);
                        SetProperty("Processor", form, "x86");
                        SetProperty("Culture", form, lang);
                        SetProperty("PublicToken", form, string.Empty);
                        SetProperty("ClickOnceVersion", form, clickOnceVersion);
                        SetProperty("SupportedApps", form, supMajorVerApp);
                        SetProperty("ApplicationManifest", form, Path.GetFileNameWithoutExtension(prOutPut));
                        SetProperty("DeploymentManifest", form, Path.GetFileNameWithoutExtension(prOutPut).ToLower());
                        SetProperty("Dependencies", form, deps);
                        SetProperty("ApplicationName", form, fullName);
                        SetProperty("Publisher", form, publisher);
                        SetProperty("DTEVersion", form, project.DTE.Version);
                        // LoadData receives the project and the output path after all properties
                        // are set, so it can rely on them.
                        InvokeMethod("LoadData", form, project, prOutPut);
                        form.ShowDialog(new MainWindow(project.DTE.MainWindow.HWnd));
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(new MainWindow(project.DTE.MainWindow.HWnd), exc.Message, exc.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // The form is disposed in every case, including when showing it failed.
                    if (form != null)
                    {
                        form.Dispose();
                    }
                }
            }
            else
            {
                MessageBox.Show(new MainWindow(project.DTE.MainWindow.HWnd),
                        "The project is not built.",
                        "ObroVik for Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Opens the signing dialog for the project; access-denied errors get a plain message box,
        /// and any other error goes through the exception manager.
        /// </summary>
        private void OnVerbSign(object sender, EventArgs e)
        {
            MainWindow w = new MainWindow(project.DTE.MainWindow.HWnd);
            try
            {
                using (SignForm form = new SignForm())
                {
                    form.LoadData(project);
                    form.ShowDialog(w);
                }
            }
            catch (System.UnauthorizedAccessException exc)
            {
                MessageBox.Show(w, exc.Message, exc.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception exc)
            {
                OBDELIXExceptionManager.ShowError(this, exc);
            }
        }

        /// <summary>
        /// Sets a public instance property by name through reflection; a missing property is
        /// skipped silently.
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
        /// Invokes a public method by name with exactly two arguments; a missing method is skipped
        /// silently.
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
        /// Turns a full assembly name into a path in the 32-bit GAC folder next to the system
        /// directory. Spaces are removed and parts split on commas, so "Name, Version=V, Culture=C,
        /// PublicKeyToken=T" gives GAC_32\Name\V__T\Name.dll; the culture part is not used and at
        /// least four parts are needed.
        /// </summary>
        private string BuildFullPath(string fullName)
        {
            string[] items;
            string fPath;
            string tToken = string.Empty;
            string aName;
            string aPath;
            string path = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.System), @"..\assembly\GAC_32"));

            fullName = fullName.Replace(" ", string.Empty);
            items = fullName.Split(new char[] { ',' });
            fPath = Path.Combine(items[0], items[1].Split(new char[] { '=' })[1] + "__" + items[3].Split(new char[] { '=' })[1]);
            aPath = Path.Combine(path, fPath);
            aName = items[0] + ".dll";
            aName = Path.Combine(aPath, aName);
            return aName;
        }

        /// <summary>
        /// Returns the directory of the active project's file, or an empty string when there is no
        /// project, no file name, or an error, which is also shown in a message box.
        /// </summary>
        public string GetProjectFolder()
        {
            string fPath = string.Empty;
            EnvDTE.Project project;

            try
            {
                project = GetActiveProject();
                if (project != null)
                {
                    fPath = project.FileName;
                    if (!string.IsNullOrEmpty(fPath))
                    {
                        return Path.GetDirectoryName(fPath);
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, exc.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// Computes the active project's output assembly path by project kind; unknown kinds and
        /// any swallowed error return whatever path was built so far, often empty.
        /// </summary>
        public string GetOutputAssembly()
        {
            string prOutPut = string.Empty;

            EnvDTE.Project vsProject = GetActiveProject();

            if (vsProject != null)
            {
                try
                {
                    ObroVik.MSO.IVSProject vsProjectObj = vsProject as IVSProject;
                    ObroVik.MSO.IVSSolution vsSolutionObj = dteObj.GetType().InvokeMember("Solution",
                        BindingFlags.GetProperty, null, dteObj, null) as IVSSolution;

                    ObroVik.MSO.IVSSolutionBuild vsSolutionBuildObj = vsSolutionObj.SolutionBuild;

                    // Kinds are compared upper-cased because the case labels use upper-case hex
                    // digits.
                    string _projectKind = Utilities.ToUpperOBDELIXString(vsProjectObj.Kind);
                    ObroVik.MSO.IVSProperty vsPropertyObj=null;

                    string startpath = string.Empty;
                    string filename = string.Empty;

                    switch (_projectKind)
                    {
                        case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}":  // CSharp project 
                        case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}":  // VBasic project 
                        case "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}":  // J# project 
                            {
                                // Scans all project properties for FullPath and OutputFileName; a
                                // later property with the same name overwrites the earlier value.
                                for (int i = 1; i <= vsProjectObj.Properties.Count; i++)
                                {
                                    vsPropertyObj = vsProjectObj.Properties.Item(i);
                                    if (Utilities.CompareOBDELIXStrings(vsPropertyObj.Name, "FULLPATH"))
                                    {
                                        startpath = (string)vsPropertyObj.Value;
                                    }
                                    else if (Utilities.CompareOBDELIXStrings(vsPropertyObj.Name, "OUTPUTFILENAME"))
                                    {
                                        filename = (string)vsPropertyObj.Value;
                                    }
                                }
                                prOutPut = Path.Combine(startpath, filename);
                                // The active configuration's OutputPath decides the folder: rooted
                                // paths are used as is, relative ones are resolved against the
                                // project folder. For project folder C:\P\, OutputPath bin\Debug\
                                // and file A.dll the result is C:\P\bin\Debug\A.dll.
                                string outputPath = Convert.ToString(vsProjectObj.ConfigurationManager.ActiveConfiguration.Properties.Item("OutputPath").Value);
                                if (outputPath != string.Empty)
                                {
                                    if (Path.IsPathRooted(outputPath))
                                    {
                                        prOutPut = Path.Combine(outputPath, filename);
                                    }
                                    else
                                    {
                                        prOutPut = Path.GetFullPath(Path.Combine(startpath, outputPath));
                                        prOutPut = Path.Combine(prOutPut, filename);
                                    }
                                }
                                else
                                {
                                    // With an empty OutputPath the file is taken straight from the
                                    // project folder.
                                    prOutPut = Path.Combine(startpath, filename);
                                }
                                break;
                            }
                        
                        case "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}":  // C++ project 
                            {
                                // The configurations are reached by late binding on the project's
                                // Object; the first whose name contains the active solution
                                // configuration name wins, so "Debug" matches "Debug|Win32".
                                object configurations = vsProjectObj.Object;
                                object cf = configurations.GetType().InvokeMember("Configurations",
                                    BindingFlags.GetProperty, null, configurations, null);
                                int count = Convert.ToInt32(cf.GetType().InvokeMember("Count",
                                    BindingFlags.GetProperty, null, cf, null));
                                for (int i = 1; i <= count; i++)
                                {
                                    object activecf = cf.GetType().InvokeMember("Item",
                                        BindingFlags.InvokeMethod, null, cf, new object[] { i });
                                    startpath = Convert.ToString(activecf.GetType().InvokeMember("Name",
                                        BindingFlags.GetProperty, null, activecf, null));
                                    if (Utilities.IndexOfOBDELIXString(startpath, vsSolutionBuildObj.ActiveConfiguration.Name) >= 0)
                                    {
                                        prOutPut = Convert.ToString(activecf.GetType().InvokeMember("PrimaryOutput",
                                            BindingFlags.GetProperty, null, activecf, null));
                                        break;
                                    }
                                }
                                break;
                            }

                        case "{656346D9-4656-40DA-A068-22D5425D4639}": // Chrome project
                            {
                                try
                                {
                                    // The project is saved first because GetChromeOutputPath reads
                                    // the project file from disk; a save error is ignored.
                                    vsProjectObj.Save(vsProjectObj.FullName);
                                }
                                catch { }

                                string fullpath = string.Empty;
                                string assemblyname = string.Empty;
                                for (int i = 1; i <= vsProjectObj.Properties.Count; i++)
                                {
                                    vsPropertyObj = vsProjectObj.Properties.Item(i);
                                    if (Utilities.CompareOBDELIXStrings(vsPropertyObj.Name, "FULLPATH"))
                                    {
                                        fullpath = (string)vsPropertyObj.Value;
                                    }
                                    else if (Utilities.CompareOBDELIXStrings(vsPropertyObj.Name, "ASSEMBLYNAME"))
                                    {
                                        assemblyname = (string)vsPropertyObj.Value;
                                    }
                                }

                                // The output path comes from the project file for the active
                                // configuration; the file name is the assembly name with any
                                // extension replaced by .dll.
                                string outputPath = GetChromeOutputPath(vsProjectObj.FullName, 
                                    vsProjectObj.ConfigurationManager.ActiveConfiguration.ConfigurationName);
                                if (outputPath != string.Empty)
                                {
                                    if (Path.IsPathRooted(outputPath))
                                    {
                                        prOutPut = Path.Combine(outputPath, Path.GetFileNameWithoutExtension(assemblyname) + ".dll");
                                    }
                                    else
                                    {
                                        prOutPut = Path.GetFullPath(Path.Combine(fullpath, outputPath));
                                        prOutPut = Path.Combine(prOutPut, Path.GetFileNameWithoutExtension(assemblyname) + ".dll");
                                    }
                                }
                                else
                                {
                                    // Without an output path the assembly name is combined with
                                    // the project folder as is, with no .dll added.
                                    prOutPut = Path.Combine(fullpath, assemblyname);
                                }
                            }
                            break;
                    }
                }
                catch { }
            }
            return prOutPut;
        }

        /// <summary>
        /// Reads the project file forward only and returns the first non-empty OutputPath element
        /// found after a PropertyGroup whose Condition contains the configuration name past its
        /// first character; errors and a missing match give an empty string.
        /// </summary>
        private string GetChromeOutputPath(string fullPath, string configuration)
        {
            bool throughCondition = false;
            XmlTextReader xtr = null;
            string _version = string.Empty;

            try
            {
                xtr = new XmlTextReader(fullPath);
                // With no resolver, external resources referenced by the file are not fetched.
                xtr.XmlResolver = null;

                xtr.MoveToContent();

                xtr.Read();

                while (!xtr.EOF)
                {
                    xtr.Read();
                    xtr.MoveToContent();

                    if (xtr.NodeType == XmlNodeType.Element)
                    {
                        if (Utilities.CompareOBDELIXStrings(xtr.Name, "PropertyGroup"))
                        {
                            // Every PropertyGroup resets the flag, so an OutputPath counts only
                            // when its most recent enclosing or preceding group matched; a
                            // Condition such as " '$(Configuration)' == 'Debug' " matches Debug.
                            throughCondition = false;
                            if (xtr.HasAttributes)
                            {
                                if (Utilities.IndexOfOBDELIXString(xtr.GetAttribute("Condition"), configuration) > 0)
                                {
                                    throughCondition = true;
                                }
                            }

                        }
                        else
                        {
                            if (throughCondition)
                            {
                                if (Utilities.CompareOBDELIXStrings(xtr.Name, "OutputPath"))
                                {
                                    if (!xtr.IsEmptyElement)
                                    {
                                        // An empty OutputPath element is skipped and the search
                                        // continues with later elements.
                                        return xtr.ReadElementString();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            finally
            {
                if (xtr != null)
                {
                    xtr.Close();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses the clicked verb's caption as the command name, which works because the Verbs
        /// getter created these verbs from the command keys.
        /// </summary>
        protected void OnVerbCommandsEx(object sender, EventArgs e)
        {
            DesignerVerb verb = (sender as DesignerVerb);
            CreateOBDELIXExtensionsType(verb.Text);
        }

        /// <summary>
        /// Adds the component type registered for a plug-in command: loads the plug-in assembly,
        /// makes sure the project references it, then creates the component through the designer
        /// host. Unknown or empty entries do nothing.
        /// </summary>
        private void CreateOBDELIXExtensionsType(string cmdName)
        {
            System.Reflection.Assembly targetAssembly = null;
            Exception execption = null;
            bool throughCodeExecuted = false;
            string Assembly = string.Empty;

            string name_Value = (string)commands[cmdName];
            if (name_Value != null)
            {
                if (name_Value != string.Empty)
                {
                    IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
                    if (host != null)
                    {

                        object objected = null;
                        object reference = null;
                      
                        try
                        {
                            EnvDTE.ProjectItem item = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
                            if (item == null)
                            {
                                throw (new ApplicationException("Error: Failed to get the current project."));
                            }

                            EnvDTE.Project project = item.ContainingProject;
                        
                            // The part before ':' is loaded as an assembly name and the part after
                            // it is the type name, as built by LoadOBDELIXExtensionsTypes.
                            targetAssembly = System.Reflection.Assembly.Load(name_Value.Split(new char[] { ':' })[0]);
                            Assembly = targetAssembly.FullName;
                           
                            string prKind = project.Kind;

                            object Vsproject = project.Object;
                     
                            // References of the project are reached by late binding and matched by
                            // Name against the assembly's simple name; when several match, the
                            // last one is used.
                            object references = Vsproject.GetType().InvokeMember("References",
                                BindingFlags.GetProperty, null, Vsproject, null);
                            int Vscount = Convert.ToInt32(references.GetType().InvokeMember("Count",
                                BindingFlags.GetProperty, null, references, null));
                          
                            for (int i = 1; i <= Vscount; i++)
                            {
                                objected = references.GetType().InvokeMember("Item",
                                    BindingFlags.InvokeMethod, null, references, new object[] { i });
                                if (Utilities.CompareOBDELIXStrings(Convert.ToString(objected.GetType().InvokeMember("Name",
                                    BindingFlags.GetProperty, null, objected, null)), targetAssembly.GetName().Name))
                                {
                                    reference = objected;
                                }
                            }

                            // A missing reference is added from the product bin directory under
                            // the assembly's simple name with a .dll extension.
                            if (reference == null)
                            {
                                string pluginsPath = Utilities.GetOBDELIXProductBinDirectory();
                                reference = references.GetType().InvokeMember("Add",
                                    BindingFlags.InvokeMethod, null, references, new object[] { Path.Combine(pluginsPath, targetAssembly.GetName().Name + ".dll") });
                            }

                            // CopyLocal is turned off for the reference, and SpecificVersion too
                            // for the two project kinds compared here, which GetOutputAssembly
                            // also treats as managed kinds.
                            reference.GetType().InvokeMember("CopyLocal",
                                BindingFlags.SetProperty, null, reference, new object[] { false });
                            if (Utilities.CompareOBDELIXStrings(prKind, "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}") ||
                                    Utilities.CompareOBDELIXStrings(prKind, "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}"))
                            {
                                reference.GetType().InvokeMember("SpecificVersion",
                                    BindingFlags.SetProperty, null, reference, new object[] { false });
                            }
                          
                            throughCodeExecuted = true;
             
                        }
                        catch (Exception exc)
                        {
                            // Only the message is kept; the creation step below decides how to
                            // report it.
                            execption = new Exception(exc.Message);
                        }

                        try
                        {
                            // When the assembly loaded but the reference step failed, a warning is
                            // shown and creation is still attempted; when the assembly did not
                            // load, the saved exception is rethrown so the catch below shows its
                            // message.
                            if (execption != null)
                            {
                                if (!string.IsNullOrEmpty(Assembly))
                                {
                                    MessageBox.Show("The '" + name_Value.Split(new char[] { ':' })[1] +
                                        "' type requires '" + Assembly + "' assembly to be added to the References section of the project.", "ObroVik for Microsoft Office and .NET",
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                else
                                {
                                    throw execption;
                                }
                            }

                            EnvDTE.ProjectItem item = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
                            using (DesignerTransaction transaction = host.CreateTransaction("Creating a new external component..."))
                            {
                                // An instance is created only to obtain its Type by name, ignoring
                                // case; the designer host then creates the actual component from
                                // that Type.
                                object obj = targetAssembly.CreateInstance(name_Value.Split(new char[] { ':' })[1], true);
                                IComponent component = CreateComponent(host, transaction, obj.GetType());
                                if (component != null)
                                {
                                 
                                    #region Sets the Selected Component in the Properties Window

                                    ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
                                    if (selectionService != null)
                                    {
                                        selectionService.SetSelectedComponents(new IComponent[] { component });
                                    }
                                    #endregion Sets the Selected Component in the Properties Window

                                    SetPrivateModifier(component);
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // If the reference step had failed and creation also fails, a second
                            // warning asks to check the references; when the reference step
                            // succeeded, the creation error's own message is shown.
                            if (!string.IsNullOrEmpty(Assembly) && !throughCodeExecuted)
                            {
                                System.Windows.Forms.MessageBox.Show("Please check if the '" + Assembly + "' assembly is added to the References section of the project.", "ObroVik for Microsoft Office and .NET",
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else if (execption != null)
                            {
                                System.Windows.Forms.MessageBox.Show(execption.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show(exc.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                    }
                }
            }
        }

        #region Help panel verbs

        /// <summary>
        /// Toggles auto-arrange in the embedded designer; the verb's check mark is synced later by
        /// VerbCommandExecute.
        /// </summary>
        private void OnVerbAutoArrange(object sender, EventArgs e)
        {
            if (this.visualDesigner != null)
            {
                this.visualDesigner.IsAutoArrange = !this.visualDesigner.IsAutoArrange;
            }
        }

        /// <summary>
        /// Toggles the help panel; its visibility change is reported back through
        /// IHelpPanel.VisibleChanged, which updates the verb.
        /// </summary>
        private void OnVerbHelpPanel(object sender, EventArgs e)
        {
            if (this.visualDesigner != null)
            {
                this.visualDesigner.IsHelpPanelVisible = !this.visualDesigner.IsHelpPanelVisible;
            }
        }

        /// <summary>
        /// Returns the same list the help panel shows, empty unless Initialize created the embedded
        /// designer.
        /// </summary>
        SortedList IHelpPanel.GetVerbs()
        {
            return this.helpVerbs;
        }

        void IHelpPanel.VisibleChanged(bool visible)
        {
            if (this.visualDesigner != null)
            {
                this.helpPanelVerb.Checked = this.visualDesigner.IsHelpPanelVisible;
            }
        }

        /// <summary>
        /// Opens the help target for a panel index; index 0 picks an Outlook-specific topic when
        /// the module's supported hosts include Outlook. Topics 0 and 1 use a named topic when
        /// DTE.Version is exactly "10.0" and another identifier otherwise. All errors are
        /// swallowed.
        /// </summary>
        void IHelpPanel.ExecuteVerb(int index)
        {
            try
            {
                EnvDTE.ProjectItem item = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
                if (item != null)
                {
                    switch (index)
                    {
                        case 0: // Getting Started
                            if (this.instance != null)
                            {
                                if ((this.instance.SupportedApps & ObroVik.MSO.OBDELIXOfficeHostApp.ohaOutlook) ==
                                    ObroVik.MSO.OBDELIXOfficeHostApp.ohaOutlook)
                                {
                                    if (item.DTE.Version == "10.0")
                                    {
                                        Utilities.StartHelpProcess(item.DTE.Version, "ObdelixNetOutlookAddinSample", "office");
                                    }
                                    else
                                    {
                                        Utilities.StartHelpProcess(item.DTE.Version, "11a2d14e-b0bb-47d5-8ebe-c28a895865b0", "office");
                                    }
                                }
                                else
                                {
                                    if (item.DTE.Version == "10.0")
                                    {
                                        Utilities.StartHelpProcess(item.DTE.Version, "ObdelixNetOfficeAddinSample", "office");
                                    }
                                    else
                                    {

                                        Utilities.StartHelpProcess(item.DTE.Version, "573e5146-2e23-4027-ba37-bcef465c6d44", "office");
                                    }
                                }
                            }
                            else
                            {
                                if (item.DTE.Version == "10.0")
                                {
                                    Utilities.StartHelpProcess(item.DTE.Version, "ObdelixNetOfficeAddinSample", "office");
                                }
                                else
                                {
                                    Utilities.StartHelpProcess(item.DTE.Version, "573e5146-2e23-4027-ba37-bcef465c6d44", "office");
                                }
                            }
                            break;
                        case 1: // How to Deploy the Projects
                            if (item.DTE.Version == "10.0")
                            {
                                Utilities.StartHelpProcess(item.DTE.Version, "ObdelixNetDeployment", "office");
                            }
                            else
                            {
                                Utilities.StartHelpProcess(item.DTE.Version, "4b033ade-a33b-4fd3-b0ab-f139a0b79973", "office");
                            }
                            break;
                        case 2: //Learning Center
                            // Indexes 2 and 3 pass a fixed target string; index 3 appends
                            // Environment.TickCount to it and passes an empty third argument.
                            Utilities.StartHelpProcess(item.DTE.Version, "http://www.vendor.example/learning-center/office-net.php", "office");
                            break;
                        case 3: //Contact Support Service
                            {
                                Utilities.StartHelpProcess(
                                    item.DTE.Version,
                                    "mailto:support@vendor.example?subject=Add-in%20Express.com%20feedback:%20Trial%20{ID:" +
                                    Environment.TickCount.ToString() + "}",
                                    string.Empty);
                                break;
                            }
                    }
                }
            }
            catch (Exception) { }
        }
        #endregion Help panel verbs

        /// <summary>
        /// Runs the host configuration with the designer host and the IDE main window as owner.
        /// </summary>
        private void OnVerbHostConfig(object sender, EventArgs e)
        {
            HostConfig.RunHostConfig(GetService(typeof(IDesignerHost)) as IDesignerHost, new MainWindow(GetHWND()));
        }

        /// <summary>
        /// Fires once about two seconds after the first designer opened; Express hosts with an
        /// expired trial get a warning, every other case shows the About dialog marked Trial.
        /// </summary>
        private void licenseTimer_Tick(object sender, EventArgs e)
        {
            licenseTimer.Enabled = false;
            if ((this.hostEdition != VSHostEdition.FullVersion) && this.trialPeriodExpired)
            {
                MessageBox.Show(new MainWindow(GetHWND()), "Your trial period has expired. You can either purchase a license or uninstall the " +
                    "ObroVik for Microsoft Office and .NET product.", "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                About aboutF = new About();
                if (aboutF != null)
                {
                    aboutF.Status = "Trial";
                    aboutF.ShowDialog(new MainWindow(GetHWND()));
                    aboutF.Dispose();
                }
            }
        }

        /// <summary>
        /// Shows the About dialog with Status set to Trial, owned by the IDE main window, and
        /// disposes it afterwards.
        /// </summary>
        public void OnVerbAbout(object sender, EventArgs e)
        {
            About aboutF = new About();
            if (aboutF != null)
            {
                aboutF.Status = "Trial";
                aboutF.ShowDialog(new MainWindow(GetHWND()));
                aboutF.Dispose();
            }
        }

        /// <summary>
        /// Combines the registry InstallRoot with "v" and the running runtime's Major.Minor.Build,
        /// so components 1, 2 and 3 give v1.2.3 under that root; any error or missing key returns
        /// an empty string.
        /// </summary>
        private string GetFrameworkPath()
        {
            string rez = string.Empty;
            try
            {
                using (OBDELIXRegistry root = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\.NETFramework", false))
                {
                    if (root.CurrentKey != null)
                    {
                        string installPath = (string)root.CurrentKey.GetValue("InstallRoot", "");
                        string version = "v" + System.Environment.Version.Major.ToString() + "." + System.Environment.Version.Minor.ToString() + "." + System.Environment.Version.Build.ToString();
                        rez = Path.Combine(installPath, version);
                    }
                }
            }
            catch { }
            return rez;
        }

        /// <summary>
        /// Runs before a property changes and throws to reject it; rename attempts are refused
        /// while the custom tree view collection editor is open, and duplicate ModuleProgID or
        /// PageType values are refused within the module's collections.
        /// </summary>
        protected virtual void ComponentPropertyChanging(object sender, ComponentChangingEventArgs e)
        {
            if (buildStarted)
            {
                return;
            }
            if (e.Member != null)
            {
                if (e.Member.Name == "Name")
                {
                    if (OBDELIXCustomTreeViewCollectionEditor.ActiveInstance != null)
                    {
                        throw (new ApplicationException("This property can only be changed in the Properties window " +
                                "of Visual Studio. Please close the designer window and choose the " +
                                "component in the Properties window."));
                    }
                }
                else if (e.Component is ObroVik.MSO.OBDELIXAddinAdditionalModuleItem)
                {
                    if (Utilities.CompareOBDELIXStrings(e.Member.Name, "ModuleProgID"))
                    {
                        // The proposed value is not in the event arguments, so it is read from the
                        // editor's NewValue or, when that is empty, from the converter's NewValue.
                        OBDELIXProgIdEditor editor = null;
                        OBDELIXForCheckingPurposesConverter converter = null;
                        try
                        {
                            editor = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].GetEditor(typeof(UITypeEditor)) as OBDELIXProgIdEditor;
                            converter = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].Converter as OBDELIXForCheckingPurposesConverter;

                            string val = string.Empty;
                            if (editor != null)
                            {
                                val = editor.NewValue;
                            }
                            if ((val == string.Empty) && (converter != null))
                            {
                                val = converter.NewValue;
                            }

                            if (val != string.Empty)
                            {
                                // Re-entering the item's current ProgID is allowed. Any other
                                // value already present in instance.Modules is rejected; the
                                // comparison uses the OBDELIX string comparer.
                                if (!Utilities.CompareOBDELIXStrings((e.Component as ObroVik.MSO.OBDELIXAddinAdditionalModuleItem).ModuleProgID, val))
                                {
                                    // Re-entering the item's current value passes; otherwise any
                                    // module in instance.Modules with an equal ProgID rejects the
                                    // change.
                                    for (int i = 0; i < instance.Modules.Count; i++)
                                    {
                                        if (Utilities.CompareOBDELIXStrings(instance.Modules[i].ModuleProgID, val))
                                        {
                                            throw (new ApplicationException("An item with the '" + val + "' ProgID was already added to the collection."));
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // NewValue is reset in every case so a stale value cannot affect the
                            // next check.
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
                else if (e.Component is ObroVik.MSO.OBDELIXOlFolderPage)
                {
                    // For folder pages only PageType is checked; PageProgID changes and all other
                    // properties pass without a check.
                    if (!Utilities.CompareOBDELIXStrings(e.Member.Name, "PageProgID"))
                    {
                        if (Utilities.CompareOBDELIXStrings(e.Member.Name, "PageType"))
                        {
                            OBDELIXProgIdEditor editor = null;
                            OBDELIXForCheckingPurposesConverter converter = null;
                            try
                            {
                                editor = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].GetEditor(typeof(UITypeEditor)) as OBDELIXProgIdEditor;
                                converter = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].Converter as OBDELIXForCheckingPurposesConverter;

                                string val = string.Empty;
                                if (editor != null)
                                {
                                    val = editor.NewValue;
                                }
                                if ((val == string.Empty) && (converter != null))
                                {
                                    val = converter.NewValue;
                                }

                                if (val != string.Empty)
                                {
                                    if (!Utilities.CompareOBDELIXStrings((e.Component as ObroVik.MSO.OBDELIXOlFolderPage).PageType, val))
                                    {
                                        // Same rule as for module ProgIDs: keeping the current
                                        // PageType passes, a value already used by another folder
                                        // page is rejected.
                                        for (int i = 0; i < instance.FolderPages.Count; i++)
                                        {
                                            if (Utilities.CompareOBDELIXStrings(instance.FolderPages[i].PageType, val))
                                            {
                                                throw (new ApplicationException("An item with the '" + val + "' type name was already added to the collection."));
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
            }
        }

        /// <summary>
        /// Maps Ribbons flags to ribbon names in a fixed order; any Outlook flag also appends
        /// Office.IMLayerUI after the Outlook names, so Excel with MailItemRead gives Excel,
        /// Outlook.Mail.Read, Office.IMLayerUI. Zero flags give an empty array.
        /// </summary>
        private string[] RibbonsToArray(ObroVik.MSO.OBDELIXRibbons ribbons)
        {
            List<string> installedRibbons = new List<string>();
            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.AccessDatabase) != 0)
            {
                installedRibbons.Add("Access");
            }

            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.Excel) != 0)
            {
                installedRibbons.Add("Excel");
            }

            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.PowerPointExplorer) != 0)
            {
                installedRibbons.Add("PowerPoint");
            }

            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.WordDocument) != 0)
            {
                installedRibbons.Add("Word");
            }

            bool isOutlook = false;
            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.AppointmentItem) != 0)
            {
                installedRibbons.Add("Outlook.Appointment");
                isOutlook = true;
            }
            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.ContactItem) != 0)
            {
                installedRibbons.Add("Outlook.Contact");
                isOutlook = true;
            }
            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.MailItemRead) != 0)
            {
                installedRibbons.Add("Outlook.Mail.Read");
                isOutlook = true;
            }
            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.MeetingRequestItemRead) != 0)
            {
                installedRibbons.Add("Outlook.MeetingRequest.Read");
                isOutlook = true;
            }
            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.MeetingResponseItemPropose) != 0)
            {
                installedRibbons.Add("Outlook.MeetingResponse.Propose");
                isOutlook = true;
            }
            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.MeetingResponseItemRead) != 0)
            {
                installedRibbons.Add("Outlook.MeetingResponse.Read");
                isOutlook = true;
            }
            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.PostItemRead) != 0)
            {
                installedRibbons.Add("Outlook.Post.Read");
                isOutlook = true;
            }
            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.ReportItem) != 0)
            {
                installedRibbons.Add("Outlook.Report");
                isOutlook = true;
            }
            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.RssItem) != 0)
            {
                installedRibbons.Add("Outlook.RSS");
                isOutlook = true;
            }
            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.TaskItem) != 0)
            {
                installedRibbons.Add("Outlook.Task");
                isOutlook = true;
            }
            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.Explorer) != 0)
            {
                installedRibbons.Add("Outlook.Explorer");
                isOutlook = true;
            }
            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.MultimediaMessageRead) != 0)
            {
                installedRibbons.Add("Outlook.MultimediaMessage.Read");
                isOutlook = true;
            }
            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.ResponseSend) != 0)
            {
                installedRibbons.Add("Outlook.Response.Send");
                isOutlook = true;
            }
            if (isOutlook)
            {
                installedRibbons.Add("Office.IMLayerUI");
            }

            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.InfoPathDesigner) != 0)
            {
                installedRibbons.Add("InfoPath.Designer");
            }

            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.InfoPathFiller) != 0)
            {
                installedRibbons.Add("InfoPath.Filler");
            }

            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.Publisher) != 0)
            {
                installedRibbons.Add("Publisher");
            }

            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.Project) != 0)
            {
                installedRibbons.Add("Project");
            }

            if ((ribbons & ObroVik.MSO.OBDELIXRibbons.VisioDrawing) != 0)
            {
                installedRibbons.Add("Visio.Drawing");
            }

            return installedRibbons.ToArray();
        }

        /// <summary>
        /// Prefers the IDE's IUIService to show the error; without it a message box shows the
        /// message, or the full ToString when the message is empty.
        /// </summary>
        private void DisplayError(Exception e)
        {
            IUIService uiService = (IUIService)this.GetService(typeof(IUIService));



            if (uiService != null)
            {
                uiService.ShowError(e);
            }
            else
            {
                string message = e.Message;

                if (message == null || message.Length == 0)
                {
                    message = e.ToString();
                }

                MessageBox.Show(message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Applies a Ribbons value to every control in the collection and, recursively, to each
        /// control's child collections. showWarning is passed by reference, so at most one question
        /// is asked per top-level call.
        /// </summary>
        private bool UpdateRibbonsProperty(ObroVik.MSO.OBDELIXRibbonControlCollection collection, ObroVik.MSO.OBDELIXRibbons value, ref bool showWarning)
        {
            // The question is asked only for a non-empty collection while showWarning is still
            // true; it is cleared at once so nested calls never ask.
            if ((collection.Count > 0) & showWarning)
            {
                showWarning = false;

                TimeSpan spn = DateTime.Now.Subtract(lastShowWarningTime);
                // Any answer within the last 2000 ms suppresses the question and applies nothing:
                // an answer at t makes a call at t plus 1.5 s return false, while one at t plus
                // 2.5 s asks again.
                if (spn.TotalMilliseconds <= 2000)
                {
                    return false;
                }

                if (MessageBox.Show(new MainWindow(GetHWND()),
                    "Do you want to apply the modified Ribbons property value to the child components as well?",
                    "ObroVik for Microsoft Office and .NET",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.No)
                {
                    lastShowWarningTime = DateTime.Now;
                    return false;
                }

                // A Yes also records the time, so a second top-level call within two seconds is
                // skipped.
                lastShowWarningTime = DateTime.Now;
            }

            for (int i = 0; i < collection.Count; i++)
            {
                // Values are set through property descriptors so each change goes through the
                // designer's change notifications.
                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(collection[i]);
                pdc["Ribbons"].SetValue(collection[i], value);

                // Six child collections are walked, and their return values are ignored.
                if (collection[i].AsRibbon.Controls != null)
                {
                    UpdateRibbonsProperty(collection[i].AsRibbon.Controls, value, ref showWarning);
                }

                if (collection[i].AsRibbon.TopItems != null)
                {
                    UpdateRibbonsProperty(collection[i].AsRibbon.TopItems, value, ref showWarning);
                }

                if (collection[i].AsRibbon.BottomItems != null)
                {
                    UpdateRibbonsProperty(collection[i].AsRibbon.BottomItems, value, ref showWarning);
                }

                if (collection[i].AsRibbon.PrimaryItem != null)
                {
                    UpdateRibbonsProperty(collection[i].AsRibbon.PrimaryItem, value, ref showWarning);
                }

                if (collection[i].AsRibbon.FirstColumn != null)
                {
                    UpdateRibbonsProperty(collection[i].AsRibbon.FirstColumn, value, ref showWarning);
                }

                if (collection[i].AsRibbon.SecondColumn != null)
                {
                    UpdateRibbonsProperty(collection[i].AsRibbon.SecondColumn, value, ref showWarning);
                }
            }
            return true;
        }

        /// <summary>
        /// Sets Size on every control in the collection and recurses into the children of non-menu
        /// controls; a collection owned by a ribbon menu is left untouched and returns false.
        /// </summary>
        private bool UpdateSizeProperty(ObroVik.MSO.OBDELIXRibbonControlCollection collection, ObroVik.MSO.OBDELIXRibbonXControlSize value)
        {
            if (collection.Owner is ObroVik.MSO.OBDELIXRibbonMenu)
            {
                return false;
            }

            for (int i = 0; i < collection.Count; i++)
            {
                PropertyDescriptor pd = TypeDescriptor.GetProperties(collection[i])["Size"];
                if (pd != null)
                {
                    pd.SetValue(collection[i], value);

                    // Menus keep their own sizing, so their children are not visited; controls
                    // without a Size property are skipped with their children.
                    if (!(collection[i] is ObroVik.MSO.OBDELIXRibbonMenu))
                    {
                        if (collection[i].AsRibbon.Controls != null)
                        {
                            UpdateSizeProperty(collection[i].AsRibbon.Controls, value);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Menus get ItemSize set to the value; other controls get Size mapped from it, where
        /// rxisNormal gives rxcsNormal and any other value gives rxcsLarge. Both kinds recurse into
        /// their children when they have the property.
        /// </summary>
        private bool UpdateItemSizeProperty(ObroVik.MSO.OBDELIXRibbonControlCollection collection, ObroVik.MSO.OBDELIXRibbonXItemSize value)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                if (collection[i] is ObroVik.MSO.OBDELIXRibbonMenu)
                {
                    PropertyDescriptor pd = TypeDescriptor.GetProperties(collection[i])["ItemSize"];
                    if (pd != null)
                    {
                        pd.SetValue(collection[i], value);

                        if (collection[i].AsRibbon.Controls != null)
                        {
                            UpdateItemSizeProperty(collection[i].AsRibbon.Controls, value);
                        }
                    }
                }
                else
                {
                    PropertyDescriptor pd = TypeDescriptor.GetProperties(collection[i])["Size"];
                    if (pd != null)
                    {
                        if (value == ObroVik.MSO.OBDELIXRibbonXItemSize.rxisNormal)
                        {
                            pd.SetValue(collection[i], ObroVik.MSO.OBDELIXRibbonXControlSize.rxcsNormal);
                        }
                        else
                        {
                            pd.SetValue(collection[i], ObroVik.MSO.OBDELIXRibbonXControlSize.rxcsLarge);
                        }

                        if (collection[i].AsRibbon.Controls != null)
                        {
                            UpdateItemSizeProperty(collection[i].AsRibbon.Controls, value);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Before an ImageList is removed, clears references to it: controls using the module's
        /// Images lose their image index, controls with their own list equal to it lose that list,
        /// and advanced controls pointing at it lose their Control.
        /// </summary>
        protected virtual void ComponentRemoving(object sender, ComponentEventArgs e)
        {
            bool setImageIndex = false;
            if (buildStarted)
            {
                return;
            }
            if (e.Component is System.Windows.Forms.ImageList)
            {
                for (int i = 0; i < instance.Container.Components.Count; i++)
                {
                    IComponent c = instance.Container.Components[i];
                    if (c is ObroVik.MSO.OBDELIXCommandBarButton)
                    {
                        ObroVik.MSO.OBDELIXCommandBarButton button = (c as ObroVik.MSO.OBDELIXCommandBarButton);
                        if (button.ImageList == null)
                        {
                            // For a button without its own list the module's Images applies; that
                            // image index becomes -1 and module Images is cleared after the loop.
                            if (e.Component.Equals(instance.Images))
                            {
                                setImageIndex = true;
                                button.Image = -1;
                            }
                        }
                        else
                        {
                            // A button with its own list keeps its image index; only the list
                            // reference is dropped.
                            if (e.Component.Equals(button.ImageList))
                            {
                                button.ImageList = null;
                            }
                        }
                    }

                    if (c is ObroVik.MSO.OBDELIXCommandBarAdvancedControl)
                    {
                        ObroVik.MSO.OBDELIXCommandBarAdvancedControl advanced = (c as ObroVik.MSO.OBDELIXCommandBarAdvancedControl);
                        if (advanced.Control != null)
                        {
                            if (e.Component.Equals(advanced.Control))
                            {
                                advanced.Control = null;
                            }
                        }
                    }

                    if (c is ObroVik.MSO.IADXRibbonComponent)
                    {
                        ObroVik.MSO.IADXRibbonComponent ribbon = (c as ObroVik.MSO.IADXRibbonComponent);
                        if (ribbon.ImageList == null)
                        {
                            if (e.Component.Equals(instance.Images))
                            {
                                setImageIndex = true;
                                ribbon.Image = -1;
                            }
                        }
                        else
                        {
                            if (e.Component.Equals(ribbon.ImageList))
                            {
                                ribbon.ImageList = null;
                            }
                        }
                    }
                }
            }

            // Clearing Images after the loop keeps the comparisons inside the loop working against
            // the list being removed.
            if (setImageIndex)
            {
                instance.Images = null;
            }
        }

        /// <summary>
        /// Reports an AddinName change with equal old and new values, which tells the change
        /// service that the module changed after a removal.
        /// </summary>
        protected virtual void ComponentRemoved(object sender, ComponentEventArgs e)
        {
            if (buildStarted)
            {
                return;
            }
            RaiseComponentChanged(TypeDescriptor.GetProperties(instance)["AddinName"], instance.AddinName, instance.AddinName);
        }

        /// <summary>
        /// Runs before a component is added and throws to reject duplicates; the exception surfaces
        /// in CreateComponent, which cancels the transaction and shows the message.
        /// </summary>
        protected virtual void ComponentAdding(object sender, ComponentEventArgs e)
        {
            if (buildStarted)
            {
                return;
            }
            if (e.Component is ObroVik.MSO.OBDELIXBaseAppEvents)
            {
                IComponent component;
                int count = 0;
                // At most one application events component per ClassName is allowed; the new
                // component is not yet in the container, so any match is an older one.
                string comp = (e.Component as ObroVik.MSO.OBDELIXBaseAppEvents).ClassName;
                for (int i = 0; i < instance.Container.Components.Count; i++)
                {
                    component = instance.Container.Components[i];
                    if ((component is ObroVik.MSO.OBDELIXBaseAppEvents) && (Utilities.CompareOBDELIXStrings(comp,
                        (component as ObroVik.MSO.OBDELIXBaseAppEvents).ClassName)))
                    {
                        count++;
                    }
                }
                if (count > 0)
                {
                    throw new Exception("This component is already added.");
                }

            }
            else if (Utilities.IndexOfOBDELIXString(e.Component.ToString(), "OBDELIXControlAdapter") >= 0)
            {
                IComponent component;
                int host = 0;
                // Control adapters are recognized by their ToString text and their HostType is
                // read by reflection, including non-public members; a second adapter for the same
                // host type is rejected.
                ObroVik.MSO.OBDELIXOfficeHostApp H = (ObroVik.MSO.OBDELIXOfficeHostApp)Convert.ToInt32(e.Component.GetType().InvokeMember("HostType",
                BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, e.Component, null));
                for (int i = 0; i < instance.Container.Components.Count; i++)
                {
                    component = instance.Container.Components[i];
                    if (Utilities.IndexOfOBDELIXString(component.ToString(), "OBDELIXControlAdapter") >= 0)
                    {
                        if (Convert.ToInt32(H) == Convert.ToInt32(component.GetType().InvokeMember("HostType",
                            BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, component, null)))
                        {
                            host++;
                        }
                    }
                }
                if (host > 0)
                {
                    throw new Exception("This type of the host adapters is already added.");
                }
            }
            else if (e.Component is ObroVik.MSO.IADXRibbonComponent)
            {
                IComponent component;
                int count = 0;
                string xmlType = (e.Component as ObroVik.MSO.IADXRibbonComponent).XmlType;
                // Among ribbon components only one with XmlType "qat" is allowed; other XmlTypes
                // always pass because count stays 0.
                if (Utilities.CompareOBDELIXStrings(xmlType, "qat"))
                {
                    for (int i = 0; i < instance.Container.Components.Count; i++)
                    {
                        component = instance.Container.Components[i];
                        if ((component is ObroVik.MSO.IADXRibbonComponent) && (Utilities.CompareOBDELIXStrings(xmlType,
                            (component as ObroVik.MSO.IADXRibbonComponent).XmlType)))
                        {
                            count++;
                        }
                    }
                }

                if (count > 0)
                {
                    throw new Exception("This component is already added.");
                }
            }
        }

        public int EditRibbonControls
        {
            get
            {
                return editRibbonControls;
            }
            set
            {
                editRibbonControls = value;
            }
        }

        /// <summary>
        /// After a component is added, makes command bar tags and control tags unique and gives
        /// ribbon components an Id when they have none.
        /// </summary>
        protected virtual void ComponentAdded(object sender, ComponentEventArgs e)
        {
            if (buildStarted)
            {
                return;
            }

            if (e.Component is ObroVik.MSO.OBDELIXCommandBar)
            {
                IComponent component;
                ObroVik.MSO.OBDELIXCommandBar myCommandBar = (e.Component as ObroVik.MSO.OBDELIXCommandBar);
                string commandBarTag = myCommandBar.CommandBarTag;
                for (int i = 0; i < instance.Container.Components.Count; i++)
                {
                    component = instance.Container.Components[i];
                    // Only the first duplicate matters: the new command bar gets a fresh GUID tag
                    // and its name reset to the site name, and the method returns.
                    if ((component is ObroVik.MSO.OBDELIXCommandBar) && (!component.Equals(myCommandBar)) &&
                        (Utilities.CompareOBDELIXStrings(commandBarTag, (component as ObroVik.MSO.OBDELIXCommandBar).CommandBarTag)))
                    {
                        myCommandBar.CommandBarTag = System.Guid.NewGuid().ToString();
                        myCommandBar.CommandBarName = myCommandBar.Site.Name;
                        return;
                    }
                }
            }
            else if (e.Component is ObroVik.MSO.OBDELIXCommandBarControl)
            {
                IComponent component;
                ObroVik.MSO.OBDELIXCommandBarControl myCommandBarControl = (e.Component as ObroVik.MSO.OBDELIXCommandBarControl);
                string controlTag = myCommandBarControl.ControlTag;
                for (int i = 0; i < instance.Container.Components.Count; i++)
                {
                    component = instance.Container.Components[i];
                    if ((component is ObroVik.MSO.OBDELIXCommandBarControl) && (!component.Equals(myCommandBarControl)) &&
                        (Utilities.CompareOBDELIXStrings(controlTag, (component as ObroVik.MSO.OBDELIXCommandBarControl).ControlTag)))
                    {
                        // A duplicate control tag is replaced with a new GUID; the other control
                        // keeps its tag.
                        myCommandBarControl.ControlTag = System.Guid.NewGuid().ToString();
                        return;
                    }
                }
            }
            else if (e.Component is ObroVik.MSO.IADXRibbonComponent)
            {
                ObroVik.MSO.IADXRibbonComponent ribbonControl = (e.Component as ObroVik.MSO.IADXRibbonComponent);
                // A ribbon control without an Id gets one built from its type name and a GUID. For
                // OBDELIXRibbonTab this gives "obdelixRibbonTab_" followed by 32 hex digits, because the
                // braces and hyphens of the "B" GUID format are stripped in the next three lines.
                // An existing Id is never replaced.
                if (ribbonControl.Id == string.Empty)
                {
                    ribbonControl.Id = ribbonControl.GetType().Name.Replace("OBDELIX", "obdelix") +
                        "_" + System.Guid.NewGuid().ToString("B");
                    ribbonControl.Id = ribbonControl.Id.Replace("-", string.Empty);
                    ribbonControl.Id = ribbonControl.Id.Replace("{", string.Empty);
                    ribbonControl.Id = ribbonControl.Id.Replace("}", string.Empty);
                }
            }
        }

        /// <summary>
        /// Undoes Initialize when disposing: edit-command and change-service handlers are removed,
        /// the embedded designer and build-done timer are disposed, build events are detached and
        /// the registration helper is disposed, before the base designer is disposed.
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
                    iComponentChangeService.ComponentRemoved -= new ComponentEventHandler(ComponentRemoved);
                }
                if (delayBuildDone != null)
                {
                    delayBuildDone.Dispose();
                    delayBuildDone = null;
                }
                DisconnectBuildEvents();
                if (regHelper != null) regHelper.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
