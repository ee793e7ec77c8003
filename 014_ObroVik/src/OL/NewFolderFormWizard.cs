/*
 * Implements a COM-visible Visual Studio item wizard that adds a form or task-pane item to the
 * project the IDE names, with a designer file for C# and VB projects. Execute reads the context
 * and custom parameters, finds the target project and its kind, and makes sure the needed assembly
 * references exist. It then calls a per-language method that renders numbered templates to files
 * and copies them into the chosen project folder. Rendering passes every template line through
 * ProcessString, which replaces each [% name %] placeholder with a value from EvaluateFragment;
 * those values come from fields that Execute must set first, such as the item name, directory,
 * project kind and sub-namespace. Errors mostly go to a dialog whose Cancel button rethrows, and
 * the static register functions add or remove the class's Control registry key during COM
 * registration.
 */
namespace ObroVik.OL
{
    using EnvDTE;
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml.Schema;
    using Microsoft.Win32;
    using ObroVik.Projects.Common;

    /// <summary>
    /// The IDE creates this class through its ProgId and GUID. As an IWin32Window it exposes the
    /// IDE main window as an owner window, and the static functions at the end run when the
    /// assembly is registered or unregistered for COM.
    /// </summary>
    [Guid("AE59CD4F-AD9D-453D-946F-F03191A2E142"), ComVisible(true), ProgId("ADXOL2022.NewFolderFormWizard")]
    public sealed class NewFolderFormWizard : IDTWizard, IWin32Window
    {
        /// <summary>
        /// Kind GUID of the target project that Execute finds. It stays empty when no project
        /// matches; then IsChrome is false and every kind switch falls to its default and throws
        /// "Unsupported project type".
        /// </summary>
        private string _sProjectKind = string.Empty;
        /// <summary>
        /// These three fields come from the Key=Value custom parameters. Each value passes through
        /// ProcessString first, so placeholders inside a value are expanded before it is stored.
        /// </summary>
        private string _sTemplateFileControl = "";
        private string _sTemplateFileHTM = "";
        private string _sWizardName = "";
        /// <summary>
        /// Cache for the registry lookup in OBDELIXAssembliesFolder. It is static, so one
        /// successful lookup serves every wizard instance in the process.
        /// </summary>
        private static string obdelixAssembliesFolder = string.Empty;
        /// <summary>
        /// Culture for the case-insensitive comparisons in CompareOBDELIXStrings. The invariant
        /// culture keeps results the same on every user locale.
        /// </summary>
        private CultureInfo wizardLocalization = CultureInfo.InvariantCulture;
        /// <summary>
        /// IDE automation object cast from Execute's first argument. Handle and every solution
        /// lookup read it, so they work only after Execute has assigned it.
        /// </summary>
        private DTE application;
        /// <summary>
        /// State captured from ContextParams in Execute. EvaluateFragment reads it while templates
        /// render, so Execute must set all of it before any template is processed.
        /// </summary>
        private string _sProjectname;
        private ProjectItems _projitems;
        private ProjectItem _selectedProjItem;
        /// <summary>
        /// Folder the rendered files are written to. When the wizard starts on a selected folder,
        /// Execute replaces it with that folder's path.
        /// </summary>
        private string _sNewItemDir;
        private string _sNewItemName;
        /// <summary>
        /// Derived name of the companion designer file; for example, MyForm.cs gives
        /// MyForm.Designer.cs.
        /// </summary>
        private string _sNewItemNameDesigner;
        private string _sLangInstallDir;
        private bool _bRunSilent;
        /// <summary>
        /// Dotted path of the destination folder relative to the project, for example Forms.Sub.
        /// The namespace placeholder appends it to the project's default namespace.
        /// </summary>
        private string _currentSubNameSpace;
        /// <summary>
        /// ProcessAddinModuleFile hands this component to ImportManager.AddImportSection.
        /// </summary>
        private ObroVik.OL.ImportManager.ManagerComponent currentManagerComponent;

        /// <summary>
        /// Writes the message to the trace output and shows the error dialog with OK and Cancel
        /// buttons. OK returns control to the caller, so its code continues after the failure.
        /// Cancel rethrows the exception to the caller.
        /// </summary>
        private void DoError(Exception e, object sender, string whereHappened)
        {
            var s = "Error occured in " + whereHappened + " . See 'Details' section to get more detailed information about the error.";
            Trace.WriteLine(e.Message, s);
            if (ObroVik.Projects.Common.OBDELIXExceptionManager.ShowDialog(string.Format("{0} error: ", sender.GetType().FullName), s, e, MessageBoxButtons.OKCancel, MessageBoxIcon.Error, ObroVik.Projects.Common.OBDELIXExceptionManager.UserErrorDefaultButton.Button3) == DialogResult.Cancel)
            {
                throw e;
            }
        }

        /// <summary>
        /// Window handle of the IDE main window, used when the wizard acts as an owner window. The
        /// getter dereferences application, so it is valid only after Execute has set that field.
        /// </summary>
        public IntPtr Handle
        {
            get { return (IntPtr)(this.application.MainWindow.HWnd); }
        }

        /// <summary>
        /// Depth-first search by case-insensitive name. It returns the given project when its name
        /// matches; otherwise it walks the project's items and recurses into each item whose Object
        /// is itself a Project, returning the first match or null. DTE collections are 1-based, so
        /// the loop runs from 1 to Count.
        /// </summary>
        public Project GetProject(Project project, string projectName)
        {
            Project p;
            if (project == null) return null;
            if (CompareOBDELIXStrings(project.Name, projectName)) return project;
            if (project.ProjectItems != null)
            {
                for (var i = 1; i <= project.ProjectItems.Count; i++)
                {
                    p = project.ProjectItems.Item(i).Object as Project;
                    if (p != null)
                    {
                        var found = GetProject(p, projectName);
                        if (found != null) return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the installation folder from the registry once and caches it in the static field.
        /// While the cache is empty, each access runs the lookup again, so a failed lookup is
        /// retried next time.
        /// </summary>
        public static string OBDELIXAssembliesFolder
        {
            get
            {
                if (obdelixAssembliesFolder.Length == 0)
                {
                    RegistryKey key = null;
                    try
                    {
                        try
                        {
                            // OpenSubKey returns null for a missing key, so in this chained call
                            // the next OpenSubKey throws at the first missing level. The catch
                            // turns that into a null key and a trace line.
                            key = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey(".NETFramework").OpenSubKey("AssemblyFolders").OpenSubKey("ObroVik for Microsoft Office and .NET");
                        }
                        catch (Exception exception1)
                        {
                            key = null;
                            System.Diagnostics.Trace.WriteLine("obdelixAssemblyFolderKey exception: " + exception1.Message);
                        }
                        if (key == null)
                        {
                            try
                            {
                                // The second attempt reads the 32-bit registry view explicitly,
                                // for a process whose default view doesn't show the key.
                                key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey(".NETFramework").OpenSubKey("AssemblyFolders").OpenSubKey("ObroVik for Microsoft Office and .NET");
                            }
                            catch (Exception exception2)
                            {
                                key = null;
                                System.Diagnostics.Trace.WriteLine("obdelixAssemblyFolderKey exception2: " + exception2.Message);
                            }
                        }
                        // The assert reports through tracing when both views failed. Execution
                        // continues, and the folder stays empty.
                        System.Diagnostics.Trace.Assert(key != null, "obdelixAssemblyFolderKey != null");
                        if (key != null)
                        {
                            // The key's default (unnamed) value holds the folder path.
                            // Path.Combine later joins it with the DLL file name, for example
                            // "<folder>\ObroVik.OL.2005.dll".
                            obdelixAssembliesFolder = (string)key.GetValue(string.Empty);
                        }
                    }
                    finally
                    {
                        // The handle is closed in finally, so it is released whether or not
                        // reading the value succeeded.
                        if (key != null)
                        {
                            key.Close();
                        }
                    }
                }
                return obdelixAssembliesFolder;
            }
        }

        /// <summary>
        /// Project kind GUIDs in upper case. Callers upper-case the project's Kind before
        /// comparing, so a lower-case GUID reported by the IDE still matches these switch labels.
        /// </summary>
        internal class NativeMethods
        {
            public const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
            public const string VBProjectKind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
            public const string VCProjectKind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
            public const string JSharpProjectKind = "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
            public const string ChromeProjectKind = "{656346D9-4656-40DA-A068-22D5425D4639}";
        }

        /// <summary>
        /// True only when the found project has the Chrome kind. In that case the reference checks
        /// in Execute and the reference lookups in EvaluateFragment are skipped.
        /// </summary>
        private bool IsChrome
        {
            get { return _sProjectKind.ToUpper().CompareTo(NativeMethods.ChromeProjectKind) == 0; }
        }

        /// <summary>
        /// Adds an import section to the given project item through ImportManager, using the
        /// current manager component.
        /// </summary>
        public void ProcessAddinModuleFile(ProjectItem projectItem, CodeClass codeClass)
        {
            ImportManager.AddImportSection(projectItem, currentManagerComponent);
        }

        /// <summary>
        /// The IDE calls this entry point. ContextParams[0] selects the mode: the first fixed
        /// identifier ends in failure, the second runs the add-item flow below, and any other value
        /// also fails. Any exception goes to the exception manager and sets a failure result, so no
        /// exception escapes to the IDE.
        /// </summary>
        public void Execute(object Application, IntPtr hwndOwner, ref object[] ContextParams, ref object[] CustomParams, ref wizardResult retval)
        {
            try
            {
                this.application = (DTE)Application;
                string sVersion = (string)ContextParams[0];
                if (string.Compare(sVersion, "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}", true) == 0)
                {
                    var sProjectPath = (string)ContextParams[1];
                    var sProjectItemPath = (string)ContextParams[2];
                    var sLanguageGUID = (string)ContextParams[3];
                    bool fExclusive = (bool)ContextParams[4];
                    var sLangInstallDir = (string)ContextParams[5];
                    bool fIsLocalProject = (bool)ContextParams[6];
                    // This mode always reports failure after unpacking its parameters, and it
                    // leaves the project unchanged.
                    retval = wizardResult.wizardResultFailure;
                    return;
                }
                if (string.Compare(sVersion, "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}", true) == 0)
                {
                    _sProjectname = (string)ContextParams[1];
                    _projitems = (ProjectItems)ContextParams[2];
                    _sNewItemDir = (string)ContextParams[3];
                    _sNewItemName = (string)ContextParams[4];
                    _sLangInstallDir = (string)ContextParams[5];
                    // Inserts ".Designer" before the extension, so MyForm.cs becomes
                    // MyForm.Designer.cs and MyForm.vb becomes MyForm.Designer.vb.
                    _sNewItemNameDesigner = Path.GetFileNameWithoutExtension(_sNewItemName) + ".Designer" + Path.GetExtension(_sNewItemName);
                    // The silent flag is read only when the array has a seventh element, so a
                    // six-element array still works and the flag keeps its default of false.
                    if (ContextParams.GetUpperBound(0) >= 6)
                    {
                        _bRunSilent = (bool)ContextParams[6];
                    }
                    try
                    {
                        // The selection is used only when exactly one item is selected. A physical
                        // file can't hold child items, so it is dropped, and the wizard falls back
                        // to the item collection passed in ContextParams.
                        if (this.application.SelectedItems != null && this.application.SelectedItems.Count == 1)
                        {
                            SelectedItem item = this.application.SelectedItems.Item(1);
                            if (item.ProjectItem != null)
                            {
                                this._selectedProjItem = item.ProjectItem;
                                if (this._selectedProjItem != null)
                                {
                                    if (this.CompareOBDELIXStrings(this._selectedProjItem.Kind, ProjectItemKinds.PhysicalFile))
                                    {
                                        this._selectedProjItem = null;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure while reading the selection also falls back to the default
                        // destination instead of aborting the wizard.
                        this._selectedProjItem = null;
                    }
                    // Each custom parameter must have the form Key=Value. The string is split at
                    // the first '=', both halves are trimmed, and unknown keys are ignored. For
                    // example, 'WIZARD_NAME = ADXOLFOLDERFORM' gives the key WIZARD_NAME and the
                    // value ADXOLFOLDERFORM. An entry without '=' throws, and the outer catch
                    // reports it.
                    foreach (string sTmp in CustomParams)
                    {
                        int idx = sTmp.IndexOf("=");
                        if (idx < 0) throw new Exception("Bad parameter format. Expected [Key]=[Value]. Got\n\n" + sTmp);
                        string Key = sTmp.Substring(0, idx).Trim();
                        string Value = sTmp.Substring(idx + 1).Trim();
                        switch (Key)
                        {
                            case "TEMPLATE_FILE_CONTROL":
                                {
                                    _sTemplateFileControl = ProcessString(Value);
                                    break;
                                }
                            case "TEMPLATE_FILE_HTM":
                                {
                                    _sTemplateFileHTM = ProcessString(Value);
                                    break;
                                }
                            case "WIZARD_NAME":
                                {
                                    _sWizardName = ProcessString(Value);
                                    break;
                                }
                        }
                    }

                    // Searches every top-level project, and through GetProject its nested
                    // projects, for the name the IDE passed. The first match supplies the kind and
                    // is kept in acur for OpenDesigner.
                    Project acur = null;
                    for (var i = 1; i <= this.application.Solution.Projects.Count; i++)
                    {
                        acur = GetProject(this.application.Solution.Projects.Item(i), _sProjectname);
                        if (acur != null)
                        {
                            _sProjectKind = acur.Kind;
                            break;
                        }
                    }

                    // Diagnostic text used only in the unsupported-project exception. When no
                    // project matched, it lists the name of every top-level project to help find
                    // the mismatch.
                    var s = new StringBuilder();
                    s.Append(Environment.NewLine + "New ADXOLForm Wizard ...");
                    if (_sProjectKind == string.Empty)
                    {
                        s.Append(Environment.NewLine + "Current project: " + _sProjectname + ".");
                        for (var i = 1; i <= this.application.Solution.Projects.Count; i++)
                        {
                            s.Append(Environment.NewLine + "Project[" + i.ToString() + "]: " + this.application.Solution.Projects.Item(i).Name + ".");
                        }
                        s.Append(Environment.NewLine + "Current project kind: [not found]");
                    }
                    else
                    {
                        s.Append(Environment.NewLine + "Current project kind: [" + _sProjectKind + "]");
                    }

                    // The language-specific project object that SolutionManager works on.
                    // References are read only for non-Chrome projects, so oref stays null for
                    // Chrome.
                    object oprj = _projitems.ContainingProject.Object;
                    object oref = null;
                    if (!this.IsChrome)
                    {
                        oref = SolutionManager.GetReferences(oprj, this.IsChrome);
                    }

                    // The trimmed first custom parameter selects the item type. The comparisons
                    // below match the whole entry case-insensitively, so the entry must have
                    // single spaces around '=', as in 'WIZARD_NAME = ADXXXLFORM';
                    // 'WIZARD_NAME=ADXXXLFORM' matches none of them.
                    var arg1 = ((string)CustomParams[0]).Trim();
                    if (!this.IsChrome)
                    {
                        // The base ObroVik.MSO.2005 reference is required. Without it the wizard
                        // shows a message and fails before touching the project.
                        if (!SolutionManager.ExistsReference(oprj, "ObroVik.MSO.2005", this.IsChrome))
                        {
                            retval = wizardResult.wizardResultFailure;
                            Trace.WriteLine("This item can be added to an ObroVik for Office and .NET project only." + Environment.NewLine + "(ObroVik.MSO.2005)");
                            MessageBox.Show("This item can be added to an ObroVik for Office and .NET project only." + Environment.NewLine, "ObroVik for Office and .NET");
                            return;
                        }
                    }

                    // For the matching item type, an existing reference is reused. When it is
                    // absent, it is added from the cached install folder, and newRef records the
                    // addition so a setup hint appears after success. Chrome projects skip this
                    // step and always set newRef.
                    bool newRef = false;
                    object xref = null;
                    if (!this.IsChrome)
                    {
                        if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXOLFOLDERFORM"))
                        {
                            xref = SolutionManager.FindReference(oref, "ObroVik.OL.2005", this.IsChrome);
                            if (xref == null)
                            {
                                newRef = true;
                                xref = SolutionManager.AddReferenceToProject(oprj, Path.Combine(OBDELIXAssembliesFolder, "ObroVik.OL.2005.dll"), "ObroVik.OL.2005", this.IsChrome);
                            }
                        }

                        if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXXLFORM"))
                        {
                            xref = SolutionManager.FindReference(oref, "ObroVik.XL.2005", this.IsChrome);
                            if (xref == null)
                            {
                                newRef = true;
                                xref = SolutionManager.AddReferenceToProject(oprj, Path.Combine(OBDELIXAssembliesFolder, "ObroVik.XL.2005.dll"), "ObroVik.XL.2005", this.IsChrome);
                            }
                        }

                        if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXWDFORM"))
                        {
                            xref = SolutionManager.FindReference(oref, "ObroVik.WD.2005", this.IsChrome);
                            if (xref == null)
                            {
                                newRef = true;
                                xref = SolutionManager.AddReferenceToProject(oprj, Path.Combine(OBDELIXAssembliesFolder, "ObroVik.WD.2005.dll"), "ObroVik.WD.2005", this.IsChrome);
                            }
                        }

                        if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXPPFORM"))
                        {
                            xref = SolutionManager.FindReference(oref, "ObroVik.PP.2005", this.IsChrome);
                            if (xref == null)
                            {
                                newRef = true;
                                xref = SolutionManager.AddReferenceToProject(oprj, Path.Combine(OBDELIXAssembliesFolder, "ObroVik.PP.2005.dll"), "ObroVik.PP.2005", this.IsChrome);
                            }
                        }
                    }
                    else
                    {
                        newRef = true;
                    }

                    // Name of the found or added reference, read through SolutionManager; it stays
                    // empty when there is no reference.
                    string assemblyOutput = string.Empty;
                    if (xref != null)
                    {
                        assemblyOutput = SolutionManager.ReferenceName(xref, this.IsChrome);
                    }

                    // For a non-Chrome project, a null reference here means the lookup and the add
                    // both failed. Each known item type then throws with a hint naming the manager
                    // it needs, and the outer catch shows that hint.
                    if (!this.IsChrome)
                    {
                        if (xref == null)
                        {
                            retval = wizardResult.wizardResultFailure;
                            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXXLFORM"))
                            {
                                throw new Exception("To add new Excel forms you should add an Excel Forms Manager to the add-in module");
                            }
                            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXOLFOLDERFORM"))
                            {
                                throw new Exception("To add new Outlook forms you should add an Outlook Forms Manager to the add-in module");
                            }
                            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXWDFORM"))
                            {
                                throw new Exception("To add new Word forms you should add an Word Forms Manager to the add-in module");
                            }
                            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXPPFORM"))
                            {
                                throw new Exception("To add new PowerPoint task panes you should add an PowerPoint Task Panes Manager to the add-in module");
                            }
                        }
                    }

                    // The current SuppressUI value is saved, and SuppressUI is forced on while
                    // files are added so the IDE shows no dialogs during the copy. The finally
                    // block restores the saved value even when adding throws.
                    bool flag4 = this.application.SuppressUI;

                    this.application.SuppressUI = true;
                    try
                    {
                        // New items go into the selected item's child collection when one was
                        // chosen; otherwise they go into the collection the IDE passed.
                        ProjectItems destination = null;
                        if (_selectedProjItem != null)
                        {
                            destination = this._selectedProjItem.ProjectItems;
                        }
                        if (destination == null)
                        {
                            destination = this._projitems;
                        }
                        // This must run before any template renders, because the namespace
                        // placeholder reads this field.
                        _currentSubNameSpace = GetSubNameSpace(destination);

                        // For a selected folder, rendered files are written inside that folder's
                        // own path instead of the directory the IDE passed, so the file on disk
                        // and the project folder agree.
                        if (_selectedProjItem != null && ProjectItemIsFolder(_selectedProjItem))
                        {
                            _sNewItemDir = GetProjectItemFirstFileName(_selectedProjItem);
                        }

                        // Dispatches on the upper-cased kind. An empty kind or any other kind
                        // throws with the diagnostic text built above.
                        switch (_sProjectKind.ToUpper())
                        {
                            case NativeMethods.CSharpProjectKind:
                                retval = AddItemToCSharpProject(_sProjectname, destination, _sNewItemDir, _sNewItemName, _sNewItemNameDesigner, CustomParams);
                                break;
                            case NativeMethods.VBProjectKind:
                                retval = AddItemToVBProject(_sProjectname, destination, _sNewItemDir, _sNewItemName, _sNewItemNameDesigner, CustomParams);
                                break;
                            case NativeMethods.ChromeProjectKind:
                                retval = AddItemToChromeProject(_sProjectname, destination, _sNewItemDir, _sNewItemName, CustomParams);
                                break;
                            default:
                                throw new Exception("Unsupported project type " + _sProjectKind.ToUpper() + "." +
                                    Environment.NewLine + "C# " + NativeMethods.CSharpProjectKind + Environment.NewLine +
                                    "VB " + NativeMethods.VBProjectKind + Environment.NewLine +
                                    "Chrome " + NativeMethods.ChromeProjectKind +
                                    Environment.NewLine + s);
                        }
                        // Looks up the new item by base name under the found project and opens its
                        // designer view; errors there only show the dialog.
                        this.OpenDesigner(acur, _sNewItemName);
                    }
                    finally
                    {
                        this.application.SuppressUI = flag4;
                    }
                    // Reached only when adding the item and opening the designer did not throw out
                    // of the try block.
                    retval = wizardResult.wizardResultSuccess;

                    // The hint appears after a reference was added in this run, or always for
                    // Chrome projects. It tells the user which manager the new item needs in the
                    // add-in module.
                    if (newRef)
                    {
                        if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXXLFORM"))
                        {
                            MessageBox.Show("For the task pane to work, you need to add the Excel Taskpanes Manager to the add-in module and configure it as described in the product documentation.", "ObroVik for Office and .NET");
                        }
                        if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXOLFOLDERFORM"))
                        {
                            MessageBox.Show("For the form to work, you need to add the Outlook Forms Manager to the add-in module and configure it as described in the product documentation.", "ObroVik for Office and .NET");
                        }
                        if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXWDFORM"))
                        {
                            MessageBox.Show("For the task pane to work, you need to add the Word Taskpanes Manager to the add-in module and configure it as described in the product documentation.", "ObroVik for Office and .NET");
                        }
                        if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXPPFORM"))
                        {
                            MessageBox.Show("For the task pane to work, you need to add the PowerPoint Taskpanes Manager to the add-in module and configure it as described in the product documentation.", "ObroVik for Office and .NET");
                        }
                    }
                }
                else
                {
                    // Any unrecognised context identifier fails without changing the project.
                    retval = wizardResult.wizardResultFailure;
                }
            }
            catch (Exception e)
            {
                // The central exception manager reports the error, and the IDE receives a failure
                // result instead of an exception.
                OBDELIXExceptionManager.DoError(e, this, "NewFolderFormWizard.Execute");
                retval = wizardResult.wizardResultFailure;
            }
        }

        /// <summary>
        /// Examines only top-level items that cast to Project. When such an item has child items,
        /// the children are compared by name with the new file's base name. When it has none, the
        /// item's own base name is compared. The first match is opened and activated in the
        /// designer view. A match among children ends only the inner loop, while a match on the
        /// item itself ends the whole scan. Errors go to the exception manager instead of failing
        /// the wizard.
        /// </summary>
        private void OpenDesigner(Project currentProject, string _sNewItemName)
        {
            try
            {
                Project project;
                ProjectItems projectItems;

                for (int i = 1; i <= currentProject.ProjectItems.Count; i++)
                {
                    project = currentProject.ProjectItems.Item(i) as Project;
                    if (project != null)
                    {
                        projectItems = project.ProjectItems;
                        if (projectItems != null && projectItems.Count > 0)
                        {
                            for (int j = 1; j <= projectItems.Count; j++)
                            {
                                if (CompareOBDELIXStrings(projectItems.Item(j).Name, Path.GetFileNameWithoutExtension(_sNewItemName)))
                                {
                                    projectItems.Item(j).Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (CompareOBDELIXStrings(Path.GetFileNameWithoutExtension(currentProject.ProjectItems.Item(i).Name), Path.GetFileNameWithoutExtension(_sNewItemName)))
                            {
                                currentProject.ProjectItems.Item(i).Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                OBDELIXExceptionManager.DoError(e, this, "OpenDesigner");
            }
        }

        /// <summary>
        /// For the item type named by the first custom parameter, renders one template to
        /// newItemName and another to the designer name, adds both files to the destination
        /// collection, and opens the main item in the designer. Each item type uses its own pair of
        /// template ids, and the quote character is passed as separator. An unmatched type returns
        /// failure without touching the project.
        /// </summary>
        private wizardResult AddItemToCSharpProject(string projectName, ProjectItems projectItems, string newItemDir, string newItemName, string newItemNameDesigner, object[] customParams)
        {
            var arg1 = ((string)customParams[0]).Trim();
            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXOLFOLDERFORM"))
            {
                var newProjItem = AddProjectItem(RenderTemplate(5102, newItemName, newItemDir, projectName, projectItems, '\''), projectItems, false);
                AddProjectItem(RenderTemplate(51021, newItemNameDesigner, newItemDir, projectName, projectItems, '\''), projectItems, false);
                newProjItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                return wizardResult.wizardResultSuccess;
            }

            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXXLFORM"))
            {
                var newProjItem = AddProjectItem(RenderTemplate(6102, newItemName, newItemDir, projectName, projectItems, '\''), projectItems, false);
                AddProjectItem(RenderTemplate(61021, newItemNameDesigner, newItemDir, projectName, projectItems, '\''), projectItems, false);
                newProjItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                return wizardResult.wizardResultSuccess;
            }

            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXWDFORM"))
            {
                var newProjItem = AddProjectItem(RenderTemplate(7102, newItemName, newItemDir, projectName, projectItems, '\''), projectItems, false);
                AddProjectItem(RenderTemplate(71021, newItemNameDesigner, newItemDir, projectName, projectItems, '\''), projectItems, false);
                newProjItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                return wizardResult.wizardResultSuccess;
            }

            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXPPFORM"))
            {
                var newProjItem = AddProjectItem(RenderTemplate(8102, newItemName, newItemDir, projectName, projectItems, '\''), projectItems, false);
                AddProjectItem(RenderTemplate(81021, newItemNameDesigner, newItemDir, projectName, projectItems, '\''), projectItems, false);
                newProjItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                return wizardResult.wizardResultSuccess;
            }
            return wizardResult.wizardResultFailure;
        }

        /// <summary>
        /// Uses the same dispatch as the C# method but renders only one file, with no designer
        /// companion and no designer view opened. It passes '@' as the separator and its own
        /// template ids.
        /// </summary>
        private wizardResult AddItemToChromeProject(string projectName, ProjectItems projectItems, string newItemDir, string newItemName, object[] customParams)
        {
            var arg1 = ((string)customParams[0]).Trim();
            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXOLFOLDERFORM"))
            {
                AddProjectItem(RenderTemplate(5802, newItemName, newItemDir, projectName, projectItems, '@'), projectItems, false);
                return wizardResult.wizardResultSuccess;
            }

            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXXLFORM"))
            {
                AddProjectItem(RenderTemplate(6802, newItemName, newItemDir, projectName, projectItems, '@'), projectItems, false);
                return wizardResult.wizardResultSuccess;
            }

            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXWDFORM"))
            {
                AddProjectItem(RenderTemplate(7802, newItemName, newItemDir, projectName, projectItems, '@'), projectItems, false);
                return wizardResult.wizardResultSuccess;
            }

            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXPPFORM"))
            {
                AddProjectItem(RenderTemplate(8802, newItemName, newItemDir, projectName, projectItems, '@'), projectItems, false);
                return wizardResult.wizardResultSuccess;
            }

            return wizardResult.wizardResultFailure;
        }

        /// <summary>
        /// Produces the same pair of main and designer files as the C# method, rendered from VB
        /// template ids with ';' as the separator, then opens the main item in the designer.
        /// </summary>
        private wizardResult AddItemToVBProject(string projectName, ProjectItems projectItems, string newItemDir, string newItemName, string newItemNameDesigner, object[] customParams)
        {
            var arg1 = ((string)customParams[0]).Trim();
            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXOLFOLDERFORM"))
            {
                var newProjItem = AddProjectItem(RenderTemplate(5202, newItemName, newItemDir, projectName, projectItems, ';'), projectItems, false);
                AddProjectItem(RenderTemplate(52021, newItemNameDesigner, newItemDir, projectName, projectItems, ';'), projectItems, false);
                newProjItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                return wizardResult.wizardResultSuccess;
            }

            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXXLFORM"))
            {
                var newProjItem = AddProjectItem(RenderTemplate(6202, newItemName, newItemDir, projectName, projectItems, ';'), projectItems, false);
                AddProjectItem(RenderTemplate(62021, newItemNameDesigner, newItemDir, projectName, projectItems, ';'), projectItems, false);
                newProjItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                return wizardResult.wizardResultSuccess;
            }

            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXWDFORM"))
            {
                var newProjItem = AddProjectItem(RenderTemplate(7202, newItemName, newItemDir, projectName, projectItems, ';'), projectItems, false);
                AddProjectItem(RenderTemplate(72021, newItemNameDesigner, newItemDir, projectName, projectItems, ';'), projectItems, false);
                newProjItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                return wizardResult.wizardResultSuccess;
            }

            if (CompareOBDELIXStrings(arg1, "WIZARD_NAME = ADXXPPFORM"))
            {
                var newProjItem = AddProjectItem(RenderTemplate(8202, newItemName, newItemDir, projectName, projectItems, ';'), projectItems, false);
                AddProjectItem(RenderTemplate(82021, newItemNameDesigner, newItemDir, projectName, projectItems, ';'), projectItems, false);
                newProjItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                return wizardResult.wizardResultSuccess;
            }
            return wizardResult.wizardResultFailure;
        }

        /// <summary>
        /// Returns the first on-disk path of an item, or an empty string for a null item or an item
        /// with no files. Errors are rethrown as a plain Exception that carries the method name and
        /// the original message.
        /// </summary>
        private string GetProjectItemFirstFileName(ProjectItem projectItem)
        {
            if (projectItem == null)
            {
                return string.Empty;
            }
            try
            {
                if (projectItem.FileCount > 0)
                {
                    return projectItem.get_FileNames(0);
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                throw new Exception("GetProjectItemFirstFileName: " + e.Message);
            }
        }

        /// <summary>
        /// Copies the rendered file into the project collection, then compares the path the project
        /// reports for the new item with the source path. When they differ, the IDE holds its own
        /// copy, so the rendered source file is deleted. When they are equal, the file was rendered
        /// in place and is kept. On error, OK in the dialog returns null, and Cancel rethrows.
        /// </summary>
        private ProjectItem AddProjectItem(string fileName, ProjectItems projectItems, bool Activate)
        {
            try
            {
                ProjectItem newProjItem = null;

                newProjItem = projectItems.AddFromFileCopy(fileName);

                string newFile = GetProjectItemFirstFileName(newProjItem);

                if (!CompareOBDELIXStrings(fileName, newFile))
                {
                    File.Delete(fileName);
                }

                if (Activate)
                {
                    newProjItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                }

                return newProjItem;
            }
            catch (Exception e)
            {
                this.DoError(this, e);
            }

            return null;
        }

        /// <summary>
        /// Case-insensitive match of the item's kind against the physical-folder kind constant.
        /// </summary>
        private bool ProjectItemIsFolder(ProjectItem projectItem)
        {
            return CompareOBDELIXStrings(projectItem.Kind, ProjectItemKinds.PhysicalFolder);
        }

        /// <summary>
        /// Builds the dotted folder path of the collection's parent relative to the project folder.
        /// Example: folder path C:\Proj\Forms\Sub\ and project file C:\Proj\App.csproj give project
        /// folder C:\Proj. Stripping that leaves \Forms\Sub\, replacing separators gives
        /// .Forms.Sub., and trimming one character at each end gives Forms.Sub. A collection whose
        /// parent is not a ProjectItem, such as the project root, gives an empty string, as does a
        /// parent that is not a folder.
        /// </summary>
        private string GetSubNameSpace(ProjectItems projectItems)
        {
            try
            {
                string result = string.Empty;
                ProjectItem parent = projectItems.Parent as ProjectItem;

                if (parent == null)
                {
                    return result;
                }
                if (ProjectItemIsFolder(parent))
                {
                    string fileName = GetProjectItemFirstFileName(parent);
                    string projectFolder = Path.GetDirectoryName(parent.ContainingProject.FileName);
                    result = fileName.Replace(projectFolder, string.Empty);

                    result = result.Replace(Path.DirectorySeparatorChar, '.');
                    // The two removals drop the leading separator and the trailing separator of
                    // the folder path, so this step expects the folder path to end with a
                    // separator.
                    result = result.Remove(0, 1);
                    return result.Remove(result.Length - 1, 1);

                }
                return string.Empty;
            }
            catch (Exception e)
            {
                // The error is rethrown with the method name prefixed; Execute's catch reports it.
                throw new Exception("GetSubNameSpace: " + e.Message);
            }
        }

        /// <summary>
        /// Fetches the template lines by id, expands placeholders in each line, and writes the
        /// lines to destdir\newItemName, then returns that path for AddProjectItem. An empty
        /// template writes nothing and returns an empty string. Any error also returns an empty
        /// string after the user presses OK in the dialog; Cancel rethrows instead.
        /// </summary>
        private string RenderTemplate(int template, string newItemName, string destdir, string projectName, ProjectItems projectItems, char separator)
        {
            FileStream fileStream = null;
            StreamWriter streamWriter = null;
            try
            {
                var sTemp = string.Empty;
                // Walks the 1-based property collection of the containing project to find the
                // DefaultNamespace property by exact name.
                for (int i = 1; i <= projectItems.ContainingProject.Properties.Count; i++)
                {
                    if (projectItems.ContainingProject.Properties.Item(i).Name == "DefaultNamespace")
                    {
                        sTemp = (string)projectItems.ContainingProject.Properties.Item(i).Value;
                        break;
                    }
                }

                var className = Path.GetFileNameWithoutExtension(newItemName);
                string[] template1 = TemplateGenerator.GetTemplate(template);

                if (template1.Length > 0)
                {
                    for (int i = 0; i < template1.Length; i++)
                    {
                        // Placeholders are expanded in place before the output file is opened, so
                        // a rethrown expansion error leaves no half-written file.
                        template1[i] = this.ProcessString(template1[i]);
                    }
                    // FileMode.Create truncates an existing file with the same name, so rendering
                    // the same item twice overwrites the first result.
                    fileStream = new FileStream(Path.Combine(destdir, newItemName), FileMode.Create, FileAccess.Write);
                    streamWriter = new StreamWriter(fileStream);
                    for (int j = 0; j < template1.Length; j++)
                    {
                        streamWriter.WriteLine(template1[j]);
                    }
                    streamWriter.Close();
                    fileStream.Close();
                    return Path.Combine(destdir, newItemName);
                }
            }
            catch (Exception e)
            {
                this.DoError(this, e);
                // Closes the streams on the error path; the success path closes them before
                // returning.
                if (streamWriter != null)
                {
                    streamWriter.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Repeats until no '[%' remains. Each pass takes the text between the first '[%' and the
        /// first '%]', trims it, asks EvaluateFragment for its value, and splices the value in
        /// place of the whole marker. For 'class [% filenamebase %]' with item MyForm.cs, the
        /// fragment is 'filenamebase' and the result is 'class MyForm'. A '[%' without any '%]'
        /// throws into the error dialog; after OK, the string is returned as it stood when the
        /// error happened.
        /// </summary>
        private string ProcessString(string s)
        {
            try
            {
                while (s.IndexOf("[%") >= 0)
                {
                    var f1 = s.IndexOf("[%");
                    // f0 and l0 are the positions just past the two-character opening and closing
                    // markers.
                    var f0 = f1 + 2;

                    var l1 = s.IndexOf("%]");
                    var l0 = l1 + 2;
                    if (l1 < 0)
                    {
                        throw new System.Exception("No end marker %] found in '" + s + "'!");
                    }

                    var fragment = s.Substring(f0, l1 - f0);
                    fragment = fragment.Trim();
                    var rs = this.EvaluateFragment(fragment);

                    // Removing from f1 to l0 drops the markers together with the name. For
                    // example, '[%a%]' starting at index 3 has l1 at 6 and l0 at 8, so five
                    // characters, 3 through 7, are removed before the value is inserted at 3.
                    s = s.Remove(f1, l0 - f1);
                    s = s.Insert(f1, rs);
                }
                return s;
            }
            catch (Exception ex)
            {
                DoError(ex, this, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            return s;
        }

        /// <summary>
        /// Maps one placeholder name, matched exactly and case-sensitively, to its text using the
        /// wizard's fields, the environment and the project's references. Unknown names yield a
        /// visible '[Unknown fragment: name]' marker instead of an error, and that text contains no
        /// '[%', so ProcessString's loop moves on.
        /// </summary>
        private string EvaluateFragment(string fragment)
        {
            var s = "";

            switch (fragment)
            {
                case "outlookinterop":
                    // Variables declared in this case are in scope for the whole switch but are
                    // only assigned here, so the later cases reset oref and assign oprj themselves
                    // before using them.
                    object oprj = _projitems.ContainingProject.Object;
                    object oref = null;
                    if (!this.IsChrome)
                    {
                        oref = SolutionManager.GetReferences(oprj, this.IsChrome);
                        oref = SolutionManager.FindReference(oref, "Microsoft.Office.Interop.Outlook", this.IsChrome);
                    }
                    if (oref != null)
                    {
                        var sreferenceName = SolutionManager.ReferenceName(oref, this.IsChrome);

                        // The alias import is emitted only when a reference was found and its name
                        // matches the interop assembly name. Otherwise the placeholder becomes
                        // empty, including in Chrome projects, where no lookup is made.
                        if (CompareOBDELIXStrings(sreferenceName, "Microsoft.Office.Interop.Outlook"))
                        {
                            switch (_sProjectKind.ToUpper())
                            {
                                case NativeMethods.CSharpProjectKind:
                                    s = "using Outlook = Microsoft.Office.Interop.Outlook;"; break;
                                case NativeMethods.VBProjectKind:
                                    s = "Imports Outlook = Microsoft.Office.Interop.Outlook"; break;
                                case NativeMethods.JSharpProjectKind:
                                    s = string.Empty; break;
                                case NativeMethods.ChromeProjectKind:
                                    s = "," + Environment.NewLine + "  Microsoft.Office.Interop.Outlook"; break;
                                default:
                                    throw new Exception("Unsupported project type " + _sProjectKind.ToUpper() + "." +
                                        Environment.NewLine + "C# " + NativeMethods.CSharpProjectKind + Environment.NewLine +
                                        "VB " + NativeMethods.VBProjectKind + Environment.NewLine +
                                        "Chrome " + NativeMethods.ChromeProjectKind);
                            }
                        }
                        else
                        {
                            s = string.Empty;
                        }
                    }
                    else
                    {
                        s = string.Empty;
                    }
                    break;

                // Follows the same rule as the Outlook case, for the Excel interop reference and
                // an Excel alias.
                case "excelinterop":
                    oref = null;
                    if (!this.IsChrome)
                    {
                        oprj = _projitems.ContainingProject.Object;
                        oref = SolutionManager.FindReference(SolutionManager.GetReferences(oprj, this.IsChrome), "Microsoft.Office.Interop.Excel", this.IsChrome);
                    }
                    if (oref != null)
                    {
                        var sreferenceName = SolutionManager.ReferenceName(oref, this.IsChrome);
                        if (CompareOBDELIXStrings(sreferenceName, "Microsoft.Office.Interop.Excel"))
                        {
                            switch (_sProjectKind.ToUpper())
                            {
                                case NativeMethods.CSharpProjectKind:
                                    s = "using Excel = Microsoft.Office.Interop.Excel;"; break;
                                case NativeMethods.VBProjectKind:
                                    s = "Imports Excel = Microsoft.Office.Interop.Excel"; break;
                                case NativeMethods.JSharpProjectKind:
                                    s = string.Empty; break;
                                case NativeMethods.ChromeProjectKind:
                                    s = "," + Environment.NewLine + "  Microsoft.Office.Interop.Excel"; break;
                                default:
                                    throw new Exception("Unsupported project type " + _sProjectKind.ToUpper() + "." +
                                        Environment.NewLine + "C# " + NativeMethods.CSharpProjectKind + Environment.NewLine +
                                        "VB " + NativeMethods.VBProjectKind + Environment.NewLine +
                                        "Chrome " + NativeMethods.ChromeProjectKind);
                            }
                        }
                        else
                        {
                            s = string.Empty;
                        }
                    }
                    else
                    {
                        s = string.Empty;
                    }
                    break;

                // Follows the same rule as the Outlook case, for the Word interop reference and a
                // Word alias.
                case "wordinterop":
                    oref = null;
                    if (!this.IsChrome)
                    {
                        oprj = _projitems.ContainingProject.Object;
                        oref = SolutionManager.FindReference(SolutionManager.GetReferences(oprj, this.IsChrome), "Microsoft.Office.Interop.Word", this.IsChrome);
                    }
                    if (oref != null)
                    {
                        var sreferenceName = SolutionManager.ReferenceName(oref, this.IsChrome);
                        if (CompareOBDELIXStrings(sreferenceName, "Microsoft.Office.Interop.Word"))
                        {
                            switch (_sProjectKind.ToUpper())
                            {
                                case NativeMethods.CSharpProjectKind:
                                    s = "using Word = Microsoft.Office.Interop.Word;"; break;
                                case NativeMethods.VBProjectKind:
                                    s = "Imports Word = Microsoft.Office.Interop.Word"; break;
                                case NativeMethods.JSharpProjectKind:
                                    s = string.Empty; break;
                                case NativeMethods.ChromeProjectKind:
                                    s = "," + Environment.NewLine + "  Microsoft.Office.Interop.Word"; break;
                                default:
                                    throw new Exception("Unsupported project type " + _sProjectKind.ToUpper() + "." +
                                        Environment.NewLine + "C# " + NativeMethods.CSharpProjectKind + Environment.NewLine +
                                        "VB " + NativeMethods.VBProjectKind + Environment.NewLine +
                                        "Chrome " + NativeMethods.ChromeProjectKind);
                            }
                        }
                        else
                        {
                            s = string.Empty;
                        }
                    }
                    else
                    {
                        s = string.Empty;
                    }
                    break;

                // Follows the same rule as the Outlook case, for the PowerPoint interop reference
                // and a PowerPoint alias.
                case "powerpointinterop":
                    oref = null;
                    if (!this.IsChrome)
                    {
                        oprj = _projitems.ContainingProject.Object;
                        oref = SolutionManager.FindReference(SolutionManager.GetReferences(oprj, this.IsChrome), "Microsoft.Office.Interop.PowerPoint", this.IsChrome);
                    }
                    if (oref != null)
                    {
                        var sreferenceName = SolutionManager.ReferenceName(oref, this.IsChrome);
                        if (CompareOBDELIXStrings(sreferenceName, "Microsoft.Office.Interop.PowerPoint"))
                        {
                            switch (_sProjectKind.ToUpper())
                            {
                                case NativeMethods.CSharpProjectKind:
                                    s = "using PowerPoint = Microsoft.Office.Interop.PowerPoint;"; break;
                                case NativeMethods.VBProjectKind:
                                    s = "Imports PowerPoint = Microsoft.Office.Interop.PowerPoint"; break;
                                case NativeMethods.JSharpProjectKind:
                                    s = string.Empty; break;
                                case NativeMethods.ChromeProjectKind:
                                    s = "," + Environment.NewLine + "  Microsoft.Office.Interop.PowerPoint"; break;
                                default:
                                    throw new Exception("Unsupported project type " + _sProjectKind.ToUpper() + "." +
                                        Environment.NewLine + "C# " + NativeMethods.CSharpProjectKind + Environment.NewLine +
                                        "VB " + NativeMethods.VBProjectKind + Environment.NewLine +
                                        "Chrome " + NativeMethods.ChromeProjectKind);
                            }
                        }
                        else
                        {
                            s = string.Empty;
                        }
                    }
                    else
                    {
                        s = string.Empty;
                    }
                    break;

                // Base class name for the generated form. It is the same text for C#, VB and
                // Chrome, empty for the JSharp kind, and any other kind throws.
                case "parentclass":
                    switch (_sProjectKind.ToUpper())
                    {
                        case NativeMethods.CSharpProjectKind:
                            s = "ObroVik.OL.OBDELIXOlForm"; break;
                        case NativeMethods.VBProjectKind:
                            s = "ObroVik.OL.OBDELIXOlForm"; break;
                        case NativeMethods.JSharpProjectKind:
                            s = string.Empty; break;
                        case NativeMethods.ChromeProjectKind:
                            s = "ObroVik.OL.OBDELIXOlForm"; break;
                        default:
                            throw new Exception("Unsupported project type " + _sProjectKind.ToUpper() + "." +
                                Environment.NewLine + "C# " + NativeMethods.CSharpProjectKind + Environment.NewLine +
                                "VB " + NativeMethods.VBProjectKind + Environment.NewLine +
                                "Chrome " + NativeMethods.ChromeProjectKind);
                    }
                    break;

                // fullfilename, filename, filenamebase and directory all come from the item name
                // and folder that Execute captured. For item MyForm.cs in C:\P they give
                // C:\P\MyForm.cs, MyForm.cs, MyForm and C:\P. The folder may already have been
                // replaced by a selected folder's path.
                case "fullfilename":
                    s = Path.Combine(_sNewItemDir, _sNewItemName);
                    break;

                case "filename":
                    s = Path.GetFileName(_sNewItemName);
                    break;

                case "filenamebase":
                    s = Path.GetFileNameWithoutExtension(_sNewItemName);
                    break;

                case "directory":
                    s = _sNewItemDir;
                    break;

                // Resolves the display name through the directory lookup in GetFullName; a failure
                // there propagates to ProcessString's error dialog.
                case "fullusername":
                    s = GetFullName(Environment.UserDomainName + "\\" + Environment.UserName);
                    break;

                // The project's default namespace plus the folder sub-namespace; for example, App
                // and Forms.Sub give App.Forms.Sub. Any error is swallowed, and s keeps whatever
                // it held, which is empty if the property read itself failed.
                case "namespace":
                    try
                    {
                        s = _projitems.ContainingProject.Properties.Item("DefaultNamespace").Value as string;
                        if (_currentSubNameSpace.Length > 0)
                        {
                            s = s + "." + _currentSubNameSpace;
                        }
                    }
                    catch
                    {
                    }
                    break;

                case "domainname":
                    s = Environment.UserDomainName;
                    break;

                case "username":
                    s = Environment.UserName;
                    break;

                // Unlike the separate domainname and username placeholders, this reads the name of
                // the current Windows identity in one call.
                case "domainusername":
                    s = WindowsIdentity.GetCurrent().Name;
                    break;

                case "machinename":
                    s = Environment.MachineName;
                    break;

                case "projectname":
                    s = _sProjectname;
                    break;

                // Today's date in the current culture's short date format.
                case "curdate":
                    s = DateTime.Today.ToShortDateString();
                    break;

                default:
                    s = "[Unknown fragment: " + fragment + "]";
                    break;
            }
            return s;
        }

        private string GetFullName(string strLogin)
        {
            int BackSlackPos;
            string Computer;
            string User;
            BackSlackPos = strLogin.IndexOf('\\');
            if (BackSlackPos == -1)
            {
                BackSlackPos = strLogin.IndexOf('@');
            }
            if (BackSlackPos != -1)
            {
                Computer = strLogin.Substring(0, BackSlackPos);
                User = strLogin.Substring(BackSlackPos + 1);
            }
            else
            {
                Computer = Environment.MachineName;
                User = strLogin;
            }
            // Binds to the WinNT provider path for that account and reads its FullName property; a
            // missing account or an unreadable property makes this throw.
            System.DirectoryServices.DirectoryEntry User1 = new System.DirectoryServices.DirectoryEntry("WinNT://" + Computer + "/" + User);
            return User1.Properties["FullName"].Value.ToString();
        }

        /// <summary>
        /// Turns every schema validation event, warning or error alike, into an exception that
        /// carries the severity and the message.
        /// </summary>
        private static void ValidationHandler(object sender, ValidationEventArgs args)
        {
            throw new Exception(args.Severity.ToString() + " " + args.Message);
        }

        /// <summary>
        /// Case-insensitive comparison under the wizard's invariant culture. Two nulls compare
        /// equal, so the result is true in that case, while a null against any string is false.
        /// </summary>
        private bool CompareOBDELIXStrings(string str1, string str2)
        {
            if (string.Compare(str1, str2, true, this.wizardLocalization) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Differs from the other overload by writing no trace output and by using the sender's
        /// type name in the text. Cancel rethrows the exception, and OK returns to the caller.
        /// </summary>
        private void DoError(object sender, Exception e)
        {
            var s = "Error occured in the code of " + sender.GetType().Name + " . See 'Details' section to get more detailed information about the error.";
            if (OBDELIXExceptionManager.ShowDialog(string.Format("{0} error: the add-in installation has fired an exception. ", sender.GetType().FullName), s, e, MessageBoxButtons.OKCancel, MessageBoxIcon.Error, OBDELIXExceptionManager.UserErrorDefaultButton.Button3) == DialogResult.Cancel)
            {
                throw e;
            }
        }

        /// <summary>
        /// Adds or removes an empty 'Control' subkey under this class's CLSID entry in
        /// HKEY_CLASSES_ROOT.
        /// </summary>
        internal class ComHelper
        {
            public static void ControlRegister(Type t)
            {
                RegistryKey key = null;
                RegistryKey key2 = null;
                try
                {
                    // The key is opened writable, as CreateSubKey requires. A missing CLSID key
                    // leaves nothing to do, and no error is raised.
                    key = Registry.ClassesRoot.OpenSubKey("CLSID\\{" + t.GUID.ToString() + "}", true);
                    if (key != null)
                    {
                        key2 = key.CreateSubKey("Control");
                        if (key2 != null)
                        {
                            key2.Close();
                        }
                        if (key != null)
                        {
                            key.Close();
                        }
                    }
                }
                catch
                {
                    // On error, the keys are closed and the error is dropped, so COM registration
                    // itself does not fail at this step.
                    if (key != null)
                    {
                        key.Close();
                    }
                    if (key2 != null)
                    {
                        key2.Close();
                    }
                }
            }

            public static void ControlUnregister(Type t)
            {
                RegistryKey key = null;
                try
                {
                    key = Registry.ClassesRoot.OpenSubKey("CLSID\\{" + t.GUID.ToString() + "}", true);
                    if (key != null)
                    {

                        // Passing false means a missing Control subkey is not treated as an error.
                        key.DeleteSubKey("Control", false);
                        key.Close();
                    }
                }
                catch
                {
                    if (key != null)
                    {
                        key.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Runs during COM registration of the assembly, for example through regasm, and receives
        /// this class's type.
        /// </summary>
        [ComRegisterFunction()]
        public static void RegisterFunction(Type t)
        {
            NewFolderFormWizard.ComHelper.ControlRegister(t);
        }

        /// <summary>
        /// Runs during COM unregistration and removes the subkey that registration added.
        /// </summary>
        [ComUnregisterFunction()]
        public static void UnregisterFunction(Type t)
        {
            NewFolderFormWizard.ComHelper.ControlUnregister(t);
        }
    }
}
