/*
 * Builds a new Office extension project from a wizard dialog. The dialog collects the language,
 * target applications, Office version and strong-name key. The code then prepares the solution,
 * project folder, key file and interop assemblies, and writes language-specific files from
 * embedded templates. It also copies native loaders with a manifest, adds the project to the open
 * solution and sets a debug host and the first item to open. Control runs in one method through
 * fixed stages: dialog, setup, interop copying, per-language generation, then post-creation
 * tuning. Choices read from the dialog flow into every later ProcessTemplate call, and the method
 * also reads and writes instance state such as application, runtimeVersion, autoOpenItem and
 * itemDesignerTimer.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using EnvDTE;
using ObroVik.Projects.Common;
using System.Windows.Forms;

namespace ObroVik.Wizard
{
    #region MyClass

    public partial class OBDELIXWizard17 : IDTWizard, IWin32Window
    {
        #region Custom methods


        /// <summary>
        /// Runs the whole new-project flow and maps the dialog outcome to a wizardResult. OK leads
        /// to generation and success unless adding the project to the solution fails; Retry backs
        /// out, Cancel cancels, and any other result fails. A non-empty newSolutionName is read as
        /// a supplied solution name, and exclusiveProject decides whether a fresh solution is
        /// created. newProjectLocation receives every generated file and is wiped first if it
        /// already exists. sdkRoot must contain Bin\sn.exe for key creation to work.
        /// </summary>
        wizardResult NewProject(OBDELIXNewProjectType prjType, string newProjectName, string newProjectLocation, string vsInstallDiretory,
            bool exclusiveProject,
            string newSolutionName,
            bool runSilent,
            object[] customParams,
            string assembliesFolder,
            string sdkRoot)
        {
            #region local vars
            // Starts empty, then becomes the default key name or the key the user picked. During
            // setup it is resolved to an absolute path inside the project folder.
            string newSNKFile = string.Empty;
            // Assigned only inside the chosen language branch and then passed to every
            // ProcessTemplate call of that branch.
            DallaRenLang prjLang;
            // Becomes false only when key creation with sn.exe throws; nothing later in this
            // method resets it.
            bool newSNKFileValid = true;
            // Unknown selects the version-neutral interops. Any other value indexes the
            // per-version PIA name tables by its numeric value minus one.
            var officeVersion = SupportedOfficeVersion.Unknown;
            // Despite its name, this holds the IDE version prefix taken from the registry root. It
            // is passed to the form, to the language check and to every template.
            string supportedPIAs = string.Empty;
            // Flag set of target applications, tested bit by bit with & when choosing interops and
            // the debug host.
            var electedApps = TargetApplications.ohaUnknown;

            #endregion local vars

            // Takes the last segment of the IDE registry root and cuts it at the first underscore.
            // For a last segment of 17.0_1a2b the result is 17.0. A segment with no underscore, or
            // with one at position 0, is kept whole because the check needs a position above zero.
            supportedPIAs = application.RegistryRoot;
            supportedPIAs = Path.GetFileName(supportedPIAs);
            var delimiterPos = supportedPIAs.IndexOf("_");
            if (delimiterPos > 0)
            {
                supportedPIAs = supportedPIAs.Substring(0, delimiterPos);
            }

            // Product bin folder. The loaders are copied from its sibling Redistributables folder,
            // and the folder is also passed to interop copying.
            string ideBinDir = Utilities.GetOBDELIXProductBinDirectory();

            // Declared outside the try so the finally block can read the selections and dispose
            // the form even when an exception leaves the try.
            OBDELIXWizUI wizForm = null;
            // Defaults to Cancel, so a path that never shows the dialog ends in
            // wizardResultCancel. An unrecognised wizard_Language is one such path.
            DialogResult showWizardDialogResult = DialogResult.Cancel;
            electedApps = TargetApplications.ohaUnknown;
            try
            {
                // The form is built with the IDE version prefix. The switch below sets only the
                // caption, the three note labels and the interop selector. A project type outside
                // the four cases keeps the form's defaults.
                wizForm = new OBDELIXWizUI(supportedPIAs);
                wizForm.ProjectType = prjType;
                switch (prjType)
                {
                    // All three note labels get the same text, so whichever page of the form is
                    // visible shows the same description.
                    case OBDELIXNewProjectType.Addin:
                        wizForm.Text = "New Microsoft Office COM Add-in";
                        wizForm.LbNote.Text = "This will create a COM add-in project for Microsoft Office.";
                        wizForm.LbNote1.Text = wizForm.LbNote.Text;
                        wizForm.LbNote2.Text = wizForm.LbNote.Text;
                        // Add-in and XLL projects call EnableSelectedPIAs with (0, true), while
                        // RTD and smart tag projects pass (1, false).
                        wizForm.EnableSelectedPIAs(0, true);
                        break;
                    case OBDELIXNewProjectType.RTDServer:
                        wizForm.Text = "New Microsoft Excel RTD Server";
                        wizForm.LbNote.Text = "This will create an RTD server project for Microsoft Excel.";
                        wizForm.LbNote1.Text = wizForm.LbNote.Text;
                        wizForm.LbNote2.Text = wizForm.LbNote.Text;
                        wizForm.EnableSelectedPIAs(1, false);
                        break;
                    case OBDELIXNewProjectType.SmartTags:
                        wizForm.Text = "New Microsoft Office Smart Tag";
                        wizForm.LbNote.Text = "This will create a smart tag project for Microsoft Office.";
                        wizForm.LbNote1.Text = wizForm.LbNote.Text;
                        wizForm.LbNote2.Text = wizForm.LbNote.Text;
                        wizForm.EnableSelectedPIAs(1, false);
                        break;
                    case OBDELIXNewProjectType.XLLAddin:
                        wizForm.Text = "New Microsoft Excel XLL Add-in";
                        wizForm.LbNote.Text = "This will create a XLL add-in project for Microsoft Excel.";
                        wizForm.LbNote1.Text = wizForm.LbNote.Text;
                        wizForm.LbNote2.Text = wizForm.LbNote.Text;
                        wizForm.EnableSelectedPIAs(0, true);
                        break;
                }
                // The Chrome language option is disabled and hidden for every project type and in
                // both UI modes.
                wizForm.Chrome.Enabled = false;
                wizForm.Chrome.Visible = false;

                // Default key name; for a project named MyAddin it is MyAddin.snk. It is kept
                // unless the user picks an existing key file.
                newSNKFile = newProjectName + ".snk";

                // wizard_UI selects the interactive path, where language options depend on what
                // the IDE has installed. Otherwise wizard_Language fixes a single language.
                if (wizard_UI)
                {
                    // Because && binds tighter than ||, C# is enabled when the language is
                    // installed and the host is not VB Express. It is also enabled whenever the
                    // host is the C# or Desktop Express edition. The VB line mirrors this with the
                    // two single-language Express editions swapped.
                    wizForm.CSharp.Enabled = this.IsLanguageInstalled(supportedPIAs,
                        "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}") && vsHostEdition != VSHostEdition.VBExpress ||
                        (vsHostEdition == VSHostEdition.VCSharpExpress || vsHostEdition == VSHostEdition.DesktopExpress);
                    wizForm.VB.Enabled = this.IsLanguageInstalled(supportedPIAs,
                        "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") && vsHostEdition != VSHostEdition.VCSharpExpress ||
                        (vsHostEdition == VSHostEdition.VBExpress || vsHostEdition == VSHostEdition.DesktopExpress);
                    // C++ has no Express override, so every Express edition leaves it disabled
                    // even when the language is installed.
                    wizForm.CPP.Enabled = this.IsLanguageInstalled(supportedPIAs,
                       "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}") && vsHostEdition == VSHostEdition.FullVersion;
                    // J# can never be chosen; it is only shown, greyed, for IDE major versions
                    // below 17.
                    wizForm.JSharp.Enabled = false;
                    wizForm.JSharp.Visible = GetMajorVSVersion() < 17;
                    // The first enabled language in the order C#, VB, C++ becomes the default
                    // selection. If none is enabled, nothing is checked.
                    if (wizForm.CSharp.Enabled)
                    {
                        wizForm.CSharp.Checked = true;
                    }
                    else if (wizForm.VB.Enabled)
                    {
                        wizForm.VB.Checked = true;
                    }
                    else if (wizForm.CPP.Enabled)
                    {
                        wizForm.CPP.Checked = true;
                    }
                    // The language saved by the last successful run overrides that default, but
                    // only if its option is enabled in this IDE. A saved language that is now
                    // disabled leaves the default in place.
                    switch (GetLastLanguage())
                    {
                        case DallaRenLang.CSharp:
                            if (wizForm.CSharp.Enabled)
                            {
                                wizForm.CSharp.Checked = true;
                            }
                            break;
                        case DallaRenLang.VB:
                            if (wizForm.VB.Enabled)
                            {
                                wizForm.VB.Checked = true;
                            }
                            break;
                        case DallaRenLang.CPP:
                            if (wizForm.CPP.Enabled)
                            {
                                wizForm.CPP.Checked = true;
                            }
                            break;
                    }
                    // Modal dialog owned by this wizard instance, which implements IWin32Window
                    // for exactly this purpose.
                    showWizardDialogResult = wizForm.ShowDialog(this);
                }
                else
                {
                    // Non-interactive mode still shows the dialog, with the fixed language checked
                    // and every other language disabled. Values other than VB, VC and VC# show
                    // nothing, so the result stays Cancel and the method returns
                    // wizardResultCancel.
                    switch (wizard_Language)
                    {
                        case "VB":
                            wizForm.VB.Checked = true;
                            wizForm.CPP.Enabled = false;
                            wizForm.CSharp.Enabled = false;
                            wizForm.JSharp.Enabled = false;
                            wizForm.Chrome.Enabled = false;
                            showWizardDialogResult = wizForm.ShowDialog(this);
                            break;
                        case "VC":
                            wizForm.CPP.Checked = true;
                            wizForm.VB.Enabled = false;
                            wizForm.CSharp.Enabled = false;
                            wizForm.JSharp.Enabled = false;
                            wizForm.Chrome.Enabled = false;
                            showWizardDialogResult = wizForm.ShowDialog(this);
                            break;
                        case "VC#":
                            wizForm.CSharp.Checked = true;
                            wizForm.VB.Enabled = false;
                            wizForm.CPP.Enabled = false;
                            wizForm.JSharp.Enabled = false;
                            wizForm.Chrome.Enabled = false;
                            showWizardDialogResult = wizForm.ShowDialog(this);
                            break;
                    }
                }
                // Key checks run only after OK. On any other result the default key name is left
                // unused, because the later switch returns before setup.
                if (showWizardDialogResult == DialogResult.OK)
                {
                    if (wizForm.RBChooseSNK.Checked)
                    {
                        // A user-chosen key must exist at its trimmed path. A missing file throws
                        // FileNotFoundException out of NewProject, after the finally block has
                        // saved the options and disposed the form.
                        newSNKFile = wizForm.tbExistingSNKFile.Text.Trim();
                        if (!File.Exists(newSNKFile))
                        {
                            throw new FileNotFoundException("The '" + newSNKFile + "' file doesn't exist.");
                        }
                    }
                    // Adds the extension when it is missing, comparing after lowering with the
                    // installed UI culture. C:\Keys\my.SNK is kept as is, while key becomes
                    // key.snk. The existence check above runs earlier, on the name as typed.
                    if (!Utilities.IsNullOrEmpty(newSNKFile) &&
                        !newSNKFile.ToLower(CultureInfo.InstalledUICulture).EndsWith(".snk"))
                    {
                        newSNKFile += ".snk";
                    }
                }
            }
            finally
            {
                // Runs even when an exception leaves the try, so whenever the form was created its
                // selections are read and it is disposed.
                if (wizForm != null)
                {
                    // Target apps and Office version are read whatever the dialog result was; they
                    // only matter on the OK path.
                    electedApps = wizForm.SupportedApps;
                    officeVersion = wizForm.SelectedOfficeVersion;

                    // Only an OK result saves the chosen language and Office version.
                    // GetLastLanguage reads them back on the next run to preselect a language. C#
                    // wins if more than one option reports Checked.
                    if (showWizardDialogResult == DialogResult.OK)
                    {
                        if (wizForm.CSharp.Checked)
                        {
                            SaveLastOptions(DallaRenLang.CSharp, officeVersion);
                        }
                        else if (wizForm.VB.Checked)
                        {
                            SaveLastOptions(DallaRenLang.VB, officeVersion);
                        }
                        else if (wizForm.CPP.Checked)
                        {
                            SaveLastOptions(DallaRenLang.CPP, officeVersion);
                        }
                    }
                    // The form is disposed here, so later code must not rely on its controls still
                    // behaving as live UI.
                    wizForm.Dispose();
                }
            } // try
            // Starts empty and goes into every template. It stays empty if no target app was
            // selected or if interop copying throws.
            var newPIAFiles = new ArrayList();	// array of copied interop file names (w/o path)
            // Only OK continues into generation. Every other result returns at once, before any
            // folder, solution or file is touched.
            switch (showWizardDialogResult)
            {
                case DialogResult.OK:
                    // Filled after the solution is created or saved. The exclusive C++ path
                    // reopens this path and SaveSolutionSafely receives it.
                    string prevSolutionFile = string.Empty;
                    // Set by AddFromFile in the language branch. Post-creation tuning reads it for
                    // the start program and for the item to open.
                    Project newAddInProject = null;
                    Solution solution = application.Solution;
                    // A non-empty newSolutionName is taken to mean the caller supplied the
                    // solution name; otherwise the name is derived below.
                    bool targetSolutionAlreadyOpened = !Utilities.IsNullOrEmpty(newSolutionName);
                    try
                    {
                        // Without a supplied name, the open solution's name is reused; for
                        // C:\Work\Tools.sln that gives Tools. With no open solution the project
                        // name is used instead.
                        if (!targetSolutionAlreadyOpened)
                        {
                            if (solution.FullName != string.Empty)
                            {
                                newSolutionName = Path.GetFileNameWithoutExtension(solution.FullName);
                            }
                            else
                            {
                                newSolutionName = newProjectName;
                            }
                        }
                        // An existing project folder is deleted recursively before regeneration. A
                        // failed delete is ignored and the remaining folder is reused as it is.
                        if (Directory.Exists(newProjectLocation))
                        {
                            try
                            {
                                Directory.Delete(newProjectLocation, true);
                            }
                            catch
                            {
                                // just continue
                            }
                        }
                        // Recreates the folder so that every later copy and template save has a
                        // target directory.
                        if (!Directory.Exists(newProjectLocation))
                        {
                            Directory.CreateDirectory(newProjectLocation);
                        }
                        // With no solution open there is nothing to add a project to, so a new
                        // solution is forced even when the caller asked for a non-exclusive
                        // project.
                        if (!exclusiveProject &&
                            Utilities.IsNullOrEmpty(solution.FullName)) // no solution opened
                        {
                            exclusiveProject = true;
                        }
                        if (exclusiveProject)
                        {
                            // With a supplied solution name the .sln goes one level above the
                            // project folder. For C:\Src\App\MyAddin it is created and saved as
                            // C:\Src\App\ plus the name and .sln.
                            if (targetSolutionAlreadyOpened)
                            {
                                string targetDir = Path.GetFullPath(Path.Combine(newProjectLocation, @"..\"));
                                solution.Create(targetDir, newSolutionName);
                                solution.SaveAs(Path.Combine(targetDir, newSolutionName + ".sln"));
                            }

                            else
                            {
                                // Otherwise the new solution lives inside the project folder
                                // itself, next to the project file written later.
                                solution.Create(newProjectLocation, newSolutionName);
                                // save solution before adding a project
                                solution.SaveAs(Path.Combine(newProjectLocation, newSolutionName + ".sln"));
                            }
                        }
                        // Read after any SaveAs, so for a new solution it holds the freshly saved
                        // .sln path.
                        prevSolutionFile = solution.FileName;
                        // Falls back to the default key name if the selection left the path empty.
                        if (Utilities.IsNullOrEmpty(newSNKFile))
                        {
                            newSNKFile = newProjectName + ".snk";
                        }

                        // A rooted key path that exists is copied into the project folder,
                        // overwriting any file of the same name, and the copy is used from then
                        // on. A rooted path that does not exist is kept unchanged and handed to
                        // key creation below.
                        if (Path.IsPathRooted(newSNKFile))
                        {
                            if (File.Exists(newSNKFile))
                            {
                                string tmpSNKFile = Path.Combine(newProjectLocation, Path.GetFileName(newSNKFile));
                                File.Copy(newSNKFile, tmpSNKFile, true);
                                newSNKFile = tmpSNKFile;
                            }
                        }
                        else
                        {
                            // A relative name is resolved against the project folder. For
                            // MyAddin.snk in C:\P\MyAddin the result is C:\P\MyAddin\MyAddin.snk;
                            // its folder equals the project folder, so nothing is copied. A name
                            // like ..\key.snk resolves outside the folder, and an existing file
                            // there is copied in.
                            newSNKFile = Path.GetFullPath(Path.Combine(newProjectLocation, newSNKFile));
                            if (File.Exists(newSNKFile) &&
                                !Utilities.CompareOBDELIXStrings(newProjectLocation, Path.GetDirectoryName(newSNKFile)))
                            {
                                string tmpSNKFile = Path.Combine(newProjectLocation, Path.GetFileName(newSNKFile));
                                File.Copy(newSNKFile, tmpSNKFile, true);
                                newSNKFile = tmpSNKFile;
                            }
                        }
                        // A key that still does not exist is generated with sn.exe from the SDK
                        // Bin folder. On failure the user is only warned, and the templates still
                        // receive the key path.
                        if (newSNKFileValid && !File.Exists(newSNKFile))
                        {
                            try
                            {
                                Utilities.CreateSNKFile(Path.Combine(sdkRoot, @"Bin\sn.exe"), newSNKFile);
                            }
                            catch
                            {
                                newSNKFileValid = false;
                                MessageBox.Show(this,
                                    "The wizard fired an exception when creating the .snk file for the project. Please try to create the .snk file later in the Properties window of the Visual Studio project.",
                                    "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                            }
                        }
                        // Interops are prepared only when the form reported at least one target
                        // application.
                        if (electedApps != TargetApplications.ohaUnknown)
                        {
                            #region process PIA
                            // In the version-specific branch the two lists grow in step, so entry
                            // i of one pairs with entry i of the other. They are handed to the
                            // copy helper as the s and d arrays.
                            var interopNames = new ArrayList(); // interop names
                            var piaNames = new ArrayList(); // PIA names

                            // Version-neutral mode fills only piaNames with fixed Interop names;
                            // interopNames stays empty.
                            if (officeVersion == SupportedOfficeVersion.Unknown) // version neutral
                            {
                                // .NET interops
                                piaNames.Add(@"Interop.VBIDE.dll");
                                // The VBIDE and Office interops are added for every selection;
                                // each selected application flag then appends its own assemblies.
                                piaNames.Add(@"Interop.Office.dll");
                                // Access adds three assemblies and FrontPage and InfoPath two
                                // each. Publisher also brings Office.dll.
                                if ((electedApps & TargetApplications.ohaAccess) > 0)
                                {
                                    piaNames.Add(@"Interop.Access.dll");
                                    piaNames.Add(@"Interop.DAO.dll");
                                    piaNames.Add(@"Interop.ADODB.dll");
                                }
                                if ((electedApps & TargetApplications.ohaExcel) > 0)
                                {
                                    piaNames.Add(@"Interop.Excel.dll");
                                }
                                if ((electedApps & TargetApplications.ohaWord) > 0)
                                {
                                    piaNames.Add(@"Interop.Word.dll");
                                }
                                if ((electedApps & TargetApplications.ohaOutlook) > 0)
                                {
                                    piaNames.Add(@"Interop.Outlook.dll");
                                }
                                if ((electedApps & TargetApplications.ohaPowerPoint) > 0)
                                {
                                    piaNames.Add(@"Interop.PowerPoint.dll");
                                }
                                if ((electedApps & TargetApplications.ohaMSProject) > 0)
                                {
                                    piaNames.Add(@"Interop.MSProject.dll");
                                }
                                if ((electedApps & TargetApplications.ohaFrontPage) > 0)
                                {
                                    piaNames.Add(@"Interop.FrontPage.dll");
                                    piaNames.Add(@"Interop.FrontPageEditor.dll");
                                }
                                if ((electedApps & TargetApplications.ohaMapPoint) > 0)
                                {
                                    piaNames.Add(@"Interop.MapPoint.dll");
                                }
                                if ((electedApps & TargetApplications.ohaVisio) > 0)
                                {
                                    piaNames.Add(@"Interop.Visio.dll");
                                }
                                if ((electedApps & TargetApplications.ohaPublisher) > 0)
                                {
                                    piaNames.Add(@"Interop.Publisher.dll");
                                    piaNames.Add(@"Office.dll");
                                }
                                if ((electedApps & TargetApplications.ohaInfoPath) > 0)
                                {
                                    piaNames.Add(@"Interop.InfoPath.dll");
                                    piaNames.Add(@"Interop.MSXML2.dll");
                                }
                                if ((electedApps & TargetApplications.ohaOneNote) > 0)
                                {
                                    piaNames.Add(@"Interop.OneNote.dll");
                                }
                            }
                            else
                            {
                                // PIA
                                interopNames.Add(OBDELIXConstants.Vbe_PIANames[(int)(officeVersion) - 1]);
                                // Both lists start with the VBE and Office entries, each interop
                                // name taken from a table indexed by the Office version value
                                // minus one.
                                piaNames.Add(@"Microsoft.Vbe.Interop.dll");
                                interopNames.Add(OBDELIXConstants.Office_PIANames[(int)(officeVersion) - 1]);
                                piaNames.Add(@"Office.dll");
                                if ((electedApps & TargetApplications.ohaAccess) > 0)
                                {
                                    piaNames.Add(@"Microsoft.Office.Interop.Access.dll");
                                    // Access uses dao.dll below Office2007 and the Office-prefixed
                                    // DAO assembly from Office2007 on. This relies on the enum
                                    // values being ordered by release.
                                    if (officeVersion < SupportedOfficeVersion.Office2007)
                                    {
                                        piaNames.Add(@"dao.dll");
                                    }
                                    else
                                    {
                                        piaNames.Add(@"Microsoft.Office.interop.access.dao.dll");
                                    } // Office 12
                                    piaNames.Add(@"adodb.dll");
                                    piaNames.Add(@"Microsoft.Office.Interop.Owc.dll");
                                    piaNames.Add(@"mscomctl.dll");

                                    // These five interop names match the five assembly names added
                                    // just above, keeping the two lists aligned.
                                    interopNames.Add(OBDELIXConstants.Access_PIANames[(int)(officeVersion) - 1]);
                                    interopNames.Add(OBDELIXConstants.DAO_PIANames[(int)(officeVersion) - 1]);
                                    interopNames.Add(OBDELIXConstants.ADODB_PIANames[(int)(officeVersion) - 1]);
                                    interopNames.Add(OBDELIXConstants.OWC_PIANames[(int)(officeVersion) - 1]);
                                    interopNames.Add(OBDELIXConstants.MSCOMCtl_PIANames[(int)(officeVersion) - 1]);
                                }
                                if ((electedApps & TargetApplications.ohaExcel) > 0)
                                {
                                    piaNames.Add(@"Microsoft.Office.Interop.Excel.dll");
                                    interopNames.Add(OBDELIXConstants.Excel_PIANames[(int)(officeVersion) - 1]);
                                }
                                if ((electedApps & TargetApplications.ohaWord) > 0)
                                {
                                    piaNames.Add(@"Microsoft.Office.Interop.Word.dll");
                                    interopNames.Add(OBDELIXConstants.Word_PIANames[(int)(officeVersion) - 1]);
                                }
                                if ((electedApps & TargetApplications.ohaOutlook) > 0)
                                {
                                    piaNames.Add(@"Microsoft.Office.Interop.Outlook.dll");
                                    interopNames.Add(OBDELIXConstants.Outlook_PIANames[(int)(officeVersion) - 1]);
                                }
                                if ((electedApps & TargetApplications.ohaPowerPoint) > 0)
                                {
                                    piaNames.Add(@"Microsoft.Office.Interop.PowerPoint.dll");
                                    interopNames.Add(OBDELIXConstants.PowerPoint_PIANames[(int)(officeVersion) - 1]);
                                }
                                if ((electedApps & TargetApplications.ohaMSProject) > 0)
                                {
                                    piaNames.Add(@"Microsoft.Office.Interop.MSProject.dll");
                                    interopNames.Add(OBDELIXConstants.Project_PIANames[(int)(officeVersion) - 1]);
                                }
                                if ((electedApps & TargetApplications.ohaFrontPage) > 0)
                                {
                                    piaNames.Add(@"Microsoft.Office.Interop.FrontPage.dll");
                                    piaNames.Add(@"Microsoft.Office.Interop.FrontPageEditor.dll");
                                    interopNames.Add(OBDELIXConstants.FrontPage_PIANames[(int)(officeVersion) - 1]);
                                    interopNames.Add(OBDELIXConstants.FrontPageEditor_PIANames[(int)(officeVersion) - 1]);
                                }
                                if ((electedApps & TargetApplications.ohaMapPoint) > 0)
                                {
                                    piaNames.Add(@"Interop.MapPoint.dll");
                                    // MapPoint has no per-version table, so an empty entry keeps
                                    // interopNames aligned with piaNames.
                                    interopNames.Add(string.Empty);
                                }
                                if ((electedApps & TargetApplications.ohaVisio) > 0)
                                {
                                    piaNames.Add(@"Microsoft.Office.Interop.Visio.dll");
                                    interopNames.Add(OBDELIXConstants.Visio_PIANames[(int)(officeVersion) - 1]);
                                }
                                if ((electedApps & TargetApplications.ohaPublisher) > 0)
                                {
                                    piaNames.Add(@"Microsoft.Office.Interop.Publisher.dll");
                                    interopNames.Add(OBDELIXConstants.Publisher_PIANames[(int)(officeVersion) - 1]);
                                }
                                if ((electedApps & TargetApplications.ohaInfoPath) > 0)
                                {
                                    piaNames.Add(@"Microsoft.Office.Interop.InfoPath.dll");
                                    piaNames.Add(@"Microsoft.Office.Interop.InfoPath.Xml.dll");
                                    interopNames.Add(OBDELIXConstants.InfoPath_PIANames[(int)(officeVersion) - 1]);
                                    interopNames.Add(OBDELIXConstants.InfoPathXml_PIANames[(int)(officeVersion) - 1]);
                                }
                                if ((electedApps & TargetApplications.ohaOneNote) > 0)
                                {
                                    piaNames.Add(@"Microsoft.Office.Interop.OneNote.dll");
                                    interopNames.Add(OBDELIXConstants.OneNote_PIANames[(int)(officeVersion) - 1]);
                                }
                            }
                            // Both branches add at least two assembly names, so once this block is
                            // reached the count is above zero.
                            if (piaNames.Count > 0)
                            {
                                // ToArray with typeof(string) returns a string array typed as
                                // Array, and the casts expose it as string[].
                                var s = (string[])interopNames.ToArray(typeof(string));
                                var d = (string[])piaNames.ToArray(typeof(string));
                                try
                                {
                                    // The returned list replaces the empty newPIAFiles and is
                                    // passed to every template. If the copy throws, the list stays
                                    // empty and the user is told to add references manually.
                                    newPIAFiles = Utilities.CopyInterops(newProjectLocation, ideBinDir,
                                        (int)(officeVersion) - 1, s, d);
                                }
                                catch
                                {
                                    MessageBox.Show(this,
                                        "The wizard fired an exception when creating interop assemblies for the project. Please try to add required interop assemblies later via the Add References dialog of the Visual Studio project. Or just choose Version-neutral interops in the Add New Project wizard.",
                                        "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                                }
                            }
                            #endregion process PIA
                        }
                    }
                    catch (Exception te)
                    {
                        // A failure anywhere in solution, folder, key or interop setup is logged
                        // and shown to the user. Generation then still proceeds with whatever was
                        // prepared.
                        PackageLogger.LogAndMessage(this, te);
                    }

                    //-------------------------------| UpdateProjects |------------------------------
                    if (wizForm.CSharp.Checked)
                    {
                        #region CSharp project

                        // The C# branch writes the project file, module, designer file and
                        // Properties\AssemblyInfo.cs for the chosen type. Each file is loaded from
                        // an embedded template, rewritten by ref in ProcessTemplate and saved as
                        // UTF-8.
                        prjLang = DallaRenLang.CSharp;
                        // Base names for the 32-bit and 64-bit loader copies. Only the XLL type
                        // appends the project name; every other type ships adxloader.dll and
                        // adxloader64.dll in Loader.
                        var clientNameMin = "adxloader";
                        var clientNameMax = "adxloader64";

                        // Project file path. It is passed to AddFromFile only after all items are
                        // written, so the IDE opens a project whose files already exist.
                        string newProject = Path.Combine(newProjectLocation, newProjectName + ".csproj");
                        // The Properties folder must exist before AssemblyInfo.cs is saved into
                        // it.
                        if (!Directory.Exists(Path.Combine(newProjectLocation, "Properties")))
                        {
                            Directory.CreateDirectory(Path.Combine(newProjectLocation, "Properties"));
                        }

                        // HostAccess template text, passed unchanged as the xml argument of every
                        // ProcessTemplate call in this branch.
                        var xml = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.HostAccess.cs");

                        switch (prjType)
                        {
                            case OBDELIXNewProjectType.Addin:
                                #region CSharp Addin
                                // Product constant passed to every template of this type. The RTD
                                // and smart tag types use their own constants, while XLL reuses
                                // this one.
                                var productConst = "ObroVik.MSO.2005";
                                string headerCS;
                                // .csproj
                                headerCS = Utilities.GetEmbeddedStream_s(
                                "ObroVik.Wizard.Templates.NewProject.CSharp.NewAddin.MyAddin.csproj");
                                // The module name argument differs per file: AddinModule for the
                                // project, code and AssemblyInfo files, and AddinModule.Designer
                                // for the designer file.
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "AddinModule", newSNKFile,
                                    newPIAFiles, productConst, xml, officeVersion, ref headerCS);
                                Utilities.SaveItem(newProject, headerCS, System.Text.Encoding.UTF8);
                                // .cs
                                headerCS = Utilities.GetEmbeddedStream_s(
                                "ObroVik.Wizard.Templates.NewProject.CSharp.NewAddin.AddinModule.cs");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "AddinModule", newSNKFile,
                                    newPIAFiles, productConst, xml, officeVersion, ref headerCS);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"AddinModule.cs"), headerCS, System.Text.Encoding.UTF8);
                                // .designer.cs
                                headerCS = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.CSharp.NewAddin.AddinModule.Designer.cs");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "AddinModule.Designer",
                                    newSNKFile, newPIAFiles, productConst, xml, officeVersion, ref headerCS);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"AddinModule.Designer.cs"), headerCS, System.Text.Encoding.UTF8);
                                // assemblyinfo.cs
                                headerCS = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.cs");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "AddinModule", newSNKFile,
                                    newPIAFiles, productConst, xml, officeVersion, ref headerCS);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.cs"), headerCS, System.Text.Encoding.UTF8);
                                #endregion CSharp Addin
                                break;
                            case OBDELIXNewProjectType.RTDServer:
                                #region CSharp Rtd
                                var productConstRtd = "ObroVik.RTD.2005";
                                string headerCSRtd;
                                // .csproj
                                headerCSRtd = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.CSharp.NewRtd.MyRTDServer.csproj");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "RTDServerModule",
                                    newSNKFile, newPIAFiles, productConstRtd, xml, officeVersion, ref headerCSRtd);
                                Utilities.SaveItem(newProject, headerCSRtd, System.Text.Encoding.UTF8);
                                // .cs
                                headerCSRtd = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.CSharp.NewRtd.RTDServerModule.cs");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "RTDServerModule",
                                    newSNKFile, newPIAFiles, productConstRtd, xml, officeVersion, ref headerCSRtd);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"RTDServerModule.cs"), headerCSRtd, System.Text.Encoding.UTF8);
                                // .designer.cs
                                headerCSRtd = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.CSharp.NewRtd.RTDServerModule.Designer.cs");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps,
                                    "RTDServerModule.Designer", newSNKFile, newPIAFiles, productConstRtd, xml,
                                    officeVersion, ref headerCSRtd);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"RTDServerModule.Designer.cs"),
                                    headerCSRtd, System.Text.Encoding.UTF8);
                                // assemblyinfo.cs
                                headerCSRtd = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.cs");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "RTDServerModule",
                                    newSNKFile, newPIAFiles, productConstRtd, xml, officeVersion, ref headerCSRtd);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.cs"),
                                    headerCSRtd, System.Text.Encoding.UTF8);
                                #endregion CSharp Rtd
                                break;
                            // Smart tag projects add a fifth file, SmartTagImpl.cs, processed with
                            // the SmartTagModule name like the main module.
                            case OBDELIXNewProjectType.SmartTags:
                                #region CSharp SmartTag
                                var productConstSmartTag = "ObroVik.SmartTag.2005";
                                string headerCSSmartTag;
                                // .csproj
                                headerCSSmartTag = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.CSharp.NewSmartTag.MySmartTag.csproj");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "SmartTagModule",
                                    newSNKFile, newPIAFiles, productConstSmartTag, xml, officeVersion,
                                    ref headerCSSmartTag);
                                Utilities.SaveItem(newProject, headerCSSmartTag, System.Text.Encoding.UTF8);
                                // .cs
                                headerCSSmartTag = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.CSharp.NewSmartTag.SmartTagModule.cs");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "SmartTagModule",
                                    newSNKFile, newPIAFiles, productConstSmartTag, xml, officeVersion,
                                    ref headerCSSmartTag);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"SmartTagModule.cs"),
                                    headerCSSmartTag, System.Text.Encoding.UTF8);
                                // .designer.cs
                                headerCSSmartTag = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.CSharp.NewSmartTag.SmartTagModule.Designer.cs");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps,
                                    "SmartTagModule.Designer", newSNKFile, newPIAFiles, productConstSmartTag, xml,
                                    officeVersion, ref headerCSSmartTag);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"SmartTagModule.Designer.cs"),
                                    headerCSSmartTag, System.Text.Encoding.UTF8);
                                // .impl.cs
                                headerCSSmartTag = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.CSharp.NewSmartTag.SmartTagImpl.cs");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "SmartTagModule",
                                    newSNKFile, newPIAFiles, productConstSmartTag, xml, officeVersion,
                                    ref headerCSSmartTag);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"SmartTagImpl.cs"), headerCSSmartTag, System.Text.Encoding.UTF8);
                                // assemblyinfo.cs
                                headerCSSmartTag = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.cs");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "SmartTagModule",
                                    newSNKFile, newPIAFiles, productConstSmartTag, xml, officeVersion,
                                    ref headerCSSmartTag);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.cs"),
                                    headerCSSmartTag, System.Text.Encoding.UTF8);
                                #endregion CSharp SmartTag
                                break;
                            case OBDELIXNewProjectType.XLLAddin:
                                #region CSharp XLLAddin
                                // For a project named Calc the loaders become adxloader.Calc.dll
                                // and adxloader64.Calc.dll. productConst and headerCS are declared
                                // in the Addin section; all C# switch sections share one scope, so
                                // they are assigned here without a new declaration.
                                clientNameMin += "." + newProjectName;
                                clientNameMax += "." + newProjectName;
                                productConst = "ObroVik.MSO.2005";
                                // .csproj
                                headerCS = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.CSharp.NewXll.MyXLLAddin.csproj");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "XLLModule", newSNKFile,
                                    newPIAFiles, productConst, xml, officeVersion, ref headerCS);
                                Utilities.SaveItem(newProject, headerCS, System.Text.Encoding.UTF8);
                                // .cs
                                headerCS = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.CSharp.NewXll.XLLModule.cs");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "XLLModule", newSNKFile,
                                    newPIAFiles, productConst, xml, officeVersion, ref headerCS);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"XLLModule.cs"), headerCS, System.Text.Encoding.UTF8);
                                // .designer.cs
                                headerCS = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.CSharp.NewXll.XLLModule.Designer.cs");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "XLLModule.Designer",
                                    newSNKFile, newPIAFiles, productConst, xml, officeVersion, ref headerCS);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"XLLModule.Designer.cs"), headerCS, System.Text.Encoding.UTF8);
                                // assemblyinfo.cs
                                headerCS = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.cs");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "XLLModule", newSNKFile,
                                    newPIAFiles, productConst, xml, officeVersion, ref headerCS);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.cs"), headerCS, System.Text.Encoding.UTF8);
                                #endregion CSharp XLLAddin
                                break;
                        }

                        // loader
                        string loaderDir = Path.Combine(newProjectLocation, "Loader");
                        // Loader is created next to the project file so the copies below have a
                        // target folder.
                        if (!Directory.Exists(loaderDir))
                        {
                            Directory.CreateDirectory(loaderDir);
                        }
                        // Both loaders are copied without overwrite from the Redistributables
                        // folder beside the product bin folder.
                        File.Copy(Path.Combine(ideBinDir, @"..\Redistributables\adxloader.dll"), Path.Combine(newProjectLocation, @"Loader\" + clientNameMin + ".dll"));
                        File.Copy(Path.Combine(ideBinDir, @"..\Redistributables\adxloader64.dll"), Path.Combine(newProjectLocation, @"Loader\" + clientNameMax + ".dll"));
                        // Writes a manifest into Loader for the project name, type and Office
                        // version.
                        CreateLoaderManifest(loaderDir, newProjectName, prjType, officeVersion);
                        // From IDE major version 15 on, a failed AddFromFile is reported as a
                        // missing workload and ends with wizardResultFailure, leaving the written
                        // files on disk. On older versions the exception leaves the method.
                        if (GetMajorVSVersion() >= 15)
                        {
                            try
                            {
                                // The second argument is true for a new solution, as the EnvDTE
                                // Exclusive flag for AddFromFile.
                                newAddInProject = solution.AddFromFile(newProject, exclusiveProject);
                            }
                            catch (Exception)
                            {
                                MessageBox.Show(this,
                                    "The project can't be created. Make sure you have .NET desktop development package installed in Visual Studio.",
                                    "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);

                                return wizardResult.wizardResultFailure;
                            }
                        }
                        else
                        {
                            newAddInProject = solution.AddFromFile(newProject, exclusiveProject);
                        }

                        // Saves the solution after the project is added, handing over the path
                        // captured during setup.
                        SaveSolutionSafely(solution, prevSolutionFile); // Update solution

                        #endregion CSharp project
                    }
                    else if (wizForm.VB.Checked)
                    {
                        #region VB.NET project

                        // The VB branch mirrors the C# one with .vbproj and .vb templates, and
                        // writes AssemblyInfo.vb under My Project.
                        prjLang = DallaRenLang.VB;
                        var clientNameMin = "adxloader";
                        var clientNameMax = "adxloader64";
                        string newProject = Path.Combine(newProjectLocation, newProjectName + ".vbproj");
                        // My Project is created unless the version prefix equals 7.1, compared
                        // through the shared string helper.
                        if (!Utilities.CompareOBDELIXStrings(supportedPIAs, "7.1") &&
                            !Directory.Exists(Path.Combine(newProjectLocation, @"My Project")))
                        {
                            Directory.CreateDirectory(Path.Combine(newProjectLocation, @"My Project"));
                        }

                        // HostAccess.vb text plays the same role here that HostAccess.cs plays in
                        // the C# branch.
                        string xml = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.HostAccess.vb");
                        // One variable serves the Addin and XLL sections and is reused for the My
                        // Project files written after the switch.
                        string headerCS;
                        switch (prjType)
                        {
                            case OBDELIXNewProjectType.Addin:
                                #region VB.NET Addin
                                var productConst = "ObroVik.MSO.2005";
                                // .vbproj
                                headerCS = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.VB.NewAddin.MyAddin.vbproj");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "AddinModule",
                                    newSNKFile, newPIAFiles, productConst, xml, officeVersion, ref headerCS);
                                Utilities.SaveItem(newProject, headerCS, System.Text.Encoding.UTF8);
                                // .vb
                                headerCS = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.VB.NewAddin.AddinModule.vb");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "AddinModule",
                                    newSNKFile, newPIAFiles, productConst, xml, officeVersion, ref headerCS);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"AddinModule.vb"), headerCS, System.Text.Encoding.UTF8);
                                // .designer.vb
                                headerCS = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.VB.NewAddin.AddinModule.Designer.vb");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "AddinModule.Designer",
                                    newSNKFile, newPIAFiles, productConst, xml, officeVersion, ref headerCS);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"AddinModule.Designer.vb"), headerCS, System.Text.Encoding.UTF8);
                                // assemblyinfo.vb
                                headerCS = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.vb");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "AddinModule",
                                    newSNKFile, newPIAFiles, productConst, xml, officeVersion,
                                    ref headerCS);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"My Project\AssemblyInfo.vb"),
                                    headerCS, System.Text.Encoding.UTF8);
                                #endregion VB.NET Addin
                                break;
                            case OBDELIXNewProjectType.RTDServer:
                                #region VB.NET Rtd
                                var productConstRtd = "ObroVik.RTD.2005";
                                string headerCSRtd;
                                // .vbproj
                                headerCSRtd = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.VB.NewRtd.MyRTDServer.vbproj");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "RTDServerModule",
                                    newSNKFile, newPIAFiles, productConstRtd, xml, officeVersion, ref headerCSRtd);
                                Utilities.SaveItem(newProject, headerCSRtd, System.Text.Encoding.UTF8);
                                // .vb
                                headerCSRtd = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.VB.NewRtd.RTDServerModule.vb");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "RTDServerModule",
                                    newSNKFile, newPIAFiles, productConstRtd, xml, officeVersion, ref headerCSRtd);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"RTDServerModule.vb"), headerCSRtd, System.Text.Encoding.UTF8);
                                // .designer.vb
                                headerCSRtd = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.VB.NewRtd.RTDServerModule.Designer.vb");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps,
                                    "RTDServerModule.Designer", newSNKFile, newPIAFiles, productConstRtd, xml,
                                    officeVersion, ref headerCSRtd);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"RTDServerModule.Designer.vb"),
                                    headerCSRtd, System.Text.Encoding.UTF8);
                                // assemblyinfo.vb
                                headerCSRtd = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.vb");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "RTDServerModule",
                                    newSNKFile, newPIAFiles, productConstRtd, xml, officeVersion,
                                    ref headerCSRtd);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"My Project\AssemblyInfo.vb"),
                                    headerCSRtd, System.Text.Encoding.UTF8);
                                #endregion VB.NET Rtd
                                break;
                            case OBDELIXNewProjectType.SmartTags:
                                #region VB.NET SmartTag
                                var productConstSmartTag = "ObroVik.SmartTag.2005";
                                string headerCSSmartTag;
                                // .vbproj
                                headerCSSmartTag =
                                    Utilities.GetEmbeddedStream_s(
                                        "ObroVik.Wizard.Templates.NewProject.VB.NewSmartTag.MySmartTag.vbproj");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "SmartTagModule",
                                    newSNKFile, newPIAFiles, productConstSmartTag, xml, officeVersion,
                                    ref headerCSSmartTag);
                                Utilities.SaveItem(newProject, headerCSSmartTag, System.Text.Encoding.UTF8);
                                // .vb
                                headerCSSmartTag =
                                    Utilities.GetEmbeddedStream_s(
                                        "ObroVik.Wizard.Templates.NewProject.VB.NewSmartTag.SmartTagModule.vb");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "SmartTagModule",
                                    newSNKFile, newPIAFiles, productConstSmartTag, xml, officeVersion,
                                    ref headerCSSmartTag);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"SmartTagModule.vb"),
                                    headerCSSmartTag, System.Text.Encoding.UTF8);
                                // .designer.vb
                                headerCSSmartTag = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.VB.NewSmartTag.SmartTagModule.Designer.vb");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps,
                                    "SmartTagModule.Designer", newSNKFile, newPIAFiles, productConstSmartTag, xml,
                                    officeVersion, ref headerCSSmartTag);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"SmartTagModule.Designer.vb"),
                                    headerCSSmartTag, System.Text.Encoding.UTF8);
                                // .impl.vb
                                headerCSSmartTag = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.VB.NewSmartTag.SmartTagImpl.vb");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "SmartTagModule",
                                    newSNKFile, newPIAFiles, productConstSmartTag, xml, officeVersion,
                                    ref headerCSSmartTag);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"SmartTagImpl.vb"), headerCSSmartTag,
                                    System.Text.Encoding.UTF8);
                                // assemblyinfo.vb
                                headerCSSmartTag = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.vb");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "SmartTagModule",
                                    newSNKFile, newPIAFiles, productConstSmartTag, xml, officeVersion,
                                    ref headerCSSmartTag);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"My Project\AssemblyInfo.vb"),
                                    headerCSSmartTag, System.Text.Encoding.UTF8);
                                #endregion VB.NET SmartTag
                                break;
                            case OBDELIXNewProjectType.XLLAddin:
                                #region VB.NET XLLAddin
                                // XLL naming matches the C# branch. productConst and headerCS come
                                // from the Addin section's shared switch scope.
                                clientNameMin += "." + newProjectName;
                                clientNameMax += "." + newProjectName;
                                productConst = "ObroVik.MSO.2005";
                                // .vbproj
                                headerCS = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.VB.NewXll.MyXLLAddin.vbproj");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "XLLModule",
                                    newSNKFile, newPIAFiles, productConst, xml, officeVersion, ref headerCS);
                                Utilities.SaveItem(newProject, headerCS, System.Text.Encoding.UTF8);
                                // .vb
                                headerCS = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.VB.NewXll.XLLModule.vb");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "XLLModule",
                                    newSNKFile, newPIAFiles, productConst, xml, officeVersion, ref headerCS);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"XLLModule.vb"), headerCS, System.Text.Encoding.UTF8);
                                // .designer.vb
                                headerCS = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.VB.NewXll.XLLModule.Designer.vb");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "XLLModule.Designer",
                                    newSNKFile, newPIAFiles, productConst, xml, officeVersion, ref headerCS);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"XLLModule.Designer.vb"), headerCS, System.Text.Encoding.UTF8);
                                // assemblyinfo.vb
                                headerCS = Utilities.GetEmbeddedStream_s(
                                    "ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.vb");
                                ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "XLLModule",
                                    newSNKFile, newPIAFiles, productConst, xml, officeVersion,
                                    ref headerCS);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, @"My Project\AssemblyInfo.vb"),
                                    headerCS, System.Text.Encoding.UTF8);
                                #endregion VB.NET XLLAddin
                                break;
                        }

                        // Application.myapp, Resources.resx and Settings.settings are written for
                        // every VB project type. The resx content comes from the template named
                        // Resources.dat.
                        headerCS = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.Application.myapp");
                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"My Project\Application.myapp"), headerCS, System.Text.Encoding.UTF8);
                        headerCS = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.Resources.dat");
                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"My Project\Resources.resx"), headerCS, System.Text.Encoding.UTF8);
                        headerCS = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.Settings.settings");
                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"My Project\Settings.settings"), headerCS, System.Text.Encoding.UTF8);

                        // The loader copies and manifest follow the same steps as in the C#
                        // branch.
                        string loaderDir = Path.Combine(newProjectLocation, "Loader");
                        if (!Directory.Exists(loaderDir))
                        {
                            Directory.CreateDirectory(loaderDir);
                        }
                        File.Copy(Path.Combine(ideBinDir, @"..\Redistributables\adxloader.dll"), Path.Combine(newProjectLocation, @"Loader\" + clientNameMin + ".dll"));
                        File.Copy(Path.Combine(ideBinDir, @"..\Redistributables\adxloader64.dll"), Path.Combine(newProjectLocation, @"Loader\" + clientNameMax + ".dll"));
                        CreateLoaderManifest(loaderDir, newProjectName, prjType, officeVersion);
                        // Uses the same version-dependent failure handling for AddFromFile as the
                        // C# branch.
                        if (GetMajorVSVersion() >= 15)
                        {
                            try
                            {
                                newAddInProject = solution.AddFromFile(newProject, exclusiveProject);
                            }
                            catch (Exception)
                            {
                                MessageBox.Show(this,
                                    "The project can't be created. Make sure you have .NET desktop development package installed in Visual Studio.",
                                    "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                                return wizardResult.wizardResultFailure;
                            }
                        }
                        else
                        {
                            newAddInProject = solution.AddFromFile(newProject, exclusiveProject);
                        }

                        try
                        {
                            // Option Strict is set from GetStrictState through the project's
                            // automation properties; any exception here is ignored.
                            newAddInProject.Properties.Item("OptionStrict").Value = GetStrictState();
                        }
                        catch (Exception)
                        { }

                        // The solution is saved only after the Option Strict change, so the saved
                        // state includes it.
                        SaveSolutionSafely(solution, prevSolutionFile); // Update solution

                        #endregion VB.NET project
                    }
                    else if (wizForm.CPP.Checked)
                    {
                        #region C++ project

                        // C++ projects get .vcxproj, .vcxproj.filters, .cpp and .h files, plus
                        // AssemblyInfo.cpp and the Stdafx files shared by all types.
                        prjLang = DallaRenLang.CPP;
                        var clientNameMin = "adxloader";
                        var clientNameMax = "adxloader64";

                        // runtimeVersion is not declared in this method, so the 4.7.2 default
                        // stays on the instance and also affects later calls that read it.
                        if (string.IsNullOrEmpty(runtimeVersion))
                        {
                            runtimeVersion = "4.7.2";
                        }

                        string newProject = Path.Combine(newProjectLocation, newProjectName + ".vcxproj");
                        // Here headerCS holds the HostAccess.cpp text and takes the place of xml
                        // from the managed branches.
                        var headerCS = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.HostAccess.cpp");
                        string header;
                        switch (prjType)
                        {
                            case OBDELIXNewProjectType.Addin:
                                {
                                    #region CPP Addin
                                    var productConst = "ObroVik.MSO.2005";
                                    // .vcxproj.filters
                                    header =
                                        Utilities.GetEmbeddedStream_s(
                                            "ObroVik.Wizard.Templates.NewProject.Cpp.NewAddin.MyAddin.vcxproj.filters");
                                    // Each .vcxproj.filters file is saved as loaded, without going
                                    // through ProcessTemplate.
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, newProjectName + ".vcxproj.filters"), header, System.Text.Encoding.UTF8);
                                    // .vcxproj
                                    header =
                                        Utilities.GetEmbeddedStream_s(
                                            "ObroVik.Wizard.Templates.NewProject.Cpp.NewAddin.MyAddin.vcxproj");
                                    ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "AddinModule",
                                        newSNKFile, newPIAFiles, productConst, headerCS, officeVersion, ref header);
                                    Utilities.SaveItem(newProject, header, System.Text.Encoding.UTF8);
                                    // .cpp
                                    header =
                                        Utilities.GetEmbeddedStream_s(
                                            "ObroVik.Wizard.Templates.NewProject.Cpp.NewAddin.AddinModule.cpp");
                                    ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "AddinModule",
                                        newSNKFile, newPIAFiles, productConst, headerCS, officeVersion, ref header);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"AddinModule.cpp"), header, System.Text.Encoding.UTF8);
                                    // .h
                                    header = Utilities.GetEmbeddedStream_s(
                                        "ObroVik.Wizard.Templates.NewProject.Cpp.NewAddin.AddinModule.h");
                                    ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "AddinModule",
                                        newSNKFile, newPIAFiles, productConst, headerCS, officeVersion, ref header);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"AddinModule.h"), header, System.Text.Encoding.UTF8);
                                }
                                #endregion CPP Addin
                                break;
                            case OBDELIXNewProjectType.RTDServer:
                                {
                                    #region CPP Rtd
                                    var productConstRtd = "ObroVik.RTD.2005";
                                    string headerRtd;
                                    // .vcxproj.filters
                                    headerRtd = Utilities.GetEmbeddedStream_s(
                                        "ObroVik.Wizard.Templates.NewProject.Cpp.NewRtd.MyRTDServer.vcxproj.filters");
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, newProjectName + ".vcxproj.filters"),
                                        headerRtd, System.Text.Encoding.UTF8);
                                    // .vcxproj
                                    headerRtd = Utilities.GetEmbeddedStream_s(
                                        "ObroVik.Wizard.Templates.NewProject.Cpp.NewRtd.MyRTDServer.vcxproj");
                                    // The RTD project file is processed with the SmartTagModule
                                    // name, while its .cpp and .h use RTDServerModule.
                                    ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps,
                                        "SmartTagModule", newSNKFile, newPIAFiles, productConstRtd, headerCS, officeVersion,
                                        ref headerRtd);
                                    Utilities.SaveItem(newProject, headerRtd, System.Text.Encoding.UTF8);
                                    // .cpp
                                    headerRtd = Utilities.GetEmbeddedStream_s(
                                        "ObroVik.Wizard.Templates.NewProject.Cpp.NewRtd.RTDServerModule.cpp");
                                    ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "RTDServerModule",
                                        newSNKFile, newPIAFiles, productConstRtd, headerCS, officeVersion, ref headerRtd);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"RTDServerModule.cpp"), headerRtd,
                                        System.Text.Encoding.UTF8);
                                    // .h
                                    headerRtd = Utilities.GetEmbeddedStream_s(
                                        "ObroVik.Wizard.Templates.NewProject.Cpp.NewRtd.RTDServerModule.h");
                                    ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "RTDServerModule",
                                        newSNKFile, newPIAFiles, productConstRtd, headerCS, officeVersion, ref headerRtd);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"RTDServerModule.h"), headerRtd,
                                        System.Text.Encoding.UTF8);
                                    #endregion CPP Rtd
                                }
                                break;
                            case OBDELIXNewProjectType.SmartTags:
                                {
                                    #region CPP SmartTag
                                    var productConstSmartTag = "ObroVik.SmartTag.2005";
                                    string headerSmartTag;
                                    // .vcxproj.filters
                                    headerSmartTag =
                                        Utilities.GetEmbeddedStream_s(
                                            "ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.MySmartTag.vcxproj.filters");
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, newProjectName + ".vcxproj.filters"),
                                        headerSmartTag, System.Text.Encoding.UTF8);
                                    // .vcxproj
                                    headerSmartTag = Utilities.GetEmbeddedStream_s(
                                        "ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.MySmartTag.vcxproj");
                                    ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "SmartTagModule",
                                        newSNKFile, newPIAFiles, productConstSmartTag, headerCS, officeVersion,
                                        ref headerSmartTag);
                                    Utilities.SaveItem(newProject, headerSmartTag, System.Text.Encoding.UTF8);
                                    // .cpp
                                    headerSmartTag =
                                        Utilities.GetEmbeddedStream_s(
                                            "ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.SmartTagModule.cpp");
                                    ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "SmartTagModule",
                                        newSNKFile, newPIAFiles, productConstSmartTag, headerCS, officeVersion,
                                        ref headerSmartTag);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"SmartTagModule.cpp"),
                                        headerSmartTag, System.Text.Encoding.UTF8);
                                    // .h
                                    headerSmartTag =
                                        Utilities.GetEmbeddedStream_s(
                                            "ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.SmartTagModule.h");
                                    ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "SmartTagModule",
                                        newSNKFile, newPIAFiles, productConstSmartTag, headerCS, officeVersion,
                                        ref headerSmartTag);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"SmartTagModule.h"), headerSmartTag, System.Text.Encoding.UTF8);
                                    // .impl.cpp
                                    headerSmartTag =
                                        Utilities.GetEmbeddedStream_s(
                                            "ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.SmartTagImpl.cpp");
                                    // Smart tag projects add SmartTagImpl.cpp and SmartTagImpl.h,
                                    // both processed with the SmartTagModule name.
                                    ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "SmartTagModule",
                                        newSNKFile, newPIAFiles, productConstSmartTag, headerCS, officeVersion,
                                        ref headerSmartTag);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"SmartTagImpl.cpp"),
                                        headerSmartTag, System.Text.Encoding.UTF8);
                                    // .impl.h
                                    headerSmartTag =
                                        Utilities.GetEmbeddedStream_s(
                                            "ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.SmartTagImpl.h");
                                    ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "SmartTagModule",
                                        newSNKFile, newPIAFiles, productConstSmartTag, headerCS, officeVersion,
                                        ref headerSmartTag);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"SmartTagImpl.h"),
                                        headerSmartTag, System.Text.Encoding.UTF8);
                                    #endregion CPP SmartTag
                                }
                                break;
                            case OBDELIXNewProjectType.XLLAddin:
                                {
                                    #region CPP XLL Addin
                                    // XLL loaders carry the project name here too; productConst is
                                    // declared fresh because each C++ section has its own braces.
                                    clientNameMin += "." + newProjectName;
                                    clientNameMax += "." + newProjectName;
                                    var productConst = "ObroVik.MSO.2005";
                                    // .vcxproj.filters
                                    header =
                                        Utilities.GetEmbeddedStream_s(
                                            "ObroVik.Wizard.Templates.NewProject.Cpp.NewXll.MyXLLAddin.vcxproj.filters");
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, newProjectName + ".vcxproj.filters"),
                                        header, System.Text.Encoding.UTF8);
                                    // .vcxproj
                                    header =
                                        Utilities.GetEmbeddedStream_s(
                                            "ObroVik.Wizard.Templates.NewProject.Cpp.NewXll.MyXLLAddin.vcxproj");
                                    ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps,
                                        "XLLModule", newSNKFile, newPIAFiles, productConst, headerCS, officeVersion,
                                        ref header);
                                    Utilities.SaveItem(newProject, header, System.Text.Encoding.UTF8);
                                    // -cpp
                                    header = Utilities.GetEmbeddedStream_s(
                                        "ObroVik.Wizard.Templates.NewProject.Cpp.NewXll.XLLModule.cpp");
                                    ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "XLLModule",
                                        newSNKFile, newPIAFiles, productConst, headerCS, officeVersion, ref header);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"XLLModule.cpp"), header, System.Text.Encoding.UTF8);
                                    // .h
                                    header =
                                        Utilities.GetEmbeddedStream_s(
                                            "ObroVik.Wizard.Templates.NewProject.Cpp.NewXll.XLLModule.h");
                                    ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "XLLModule",
                                        newSNKFile, newPIAFiles, productConst, headerCS, officeVersion,
                                        ref header); Utilities.SaveItem(Path.Combine(newProjectLocation, @"XLLModule.h"), header, System.Text.Encoding.UTF8);
                                }
                                #endregion CPP XLL Addin
                                break;
                        }
                        // AssemblyInfo.cpp and Stdafx.cpp get an empty product constant and the
                        // AddinModule name for every project type.
                        header =
                            Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.cpp");
                        // assemblyinfo.cpp
                        ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "AddinModule", newSNKFile,
                            newPIAFiles, string.Empty, headerCS, officeVersion, ref header);
                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"AssemblyInfo.cpp"), header, System.Text.Encoding.UTF8);
                        // stdafx.cpp
                        header = Utilities.GetEmbeddedStream_s(
                            "ObroVik.Wizard.Templates.NewProject.Common.Stdafx.cpp");
                        ProcessTemplate(prjLang, runtimeVersion, supportedPIAs, electedApps, "AddinModule", newSNKFile,
                            newPIAFiles, string.Empty, headerCS, officeVersion, ref header);
                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"Stdafx.cpp"), header, System.Text.Encoding.UTF8);
                        // stdafx.h
                        header = Utilities.GetEmbeddedStream_s(
                            "ObroVik.Wizard.Templates.NewProject.Common.Stdafx.h");
                        // Stdafx.h is saved exactly as loaded from its template.
                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"Stdafx.h"), header, System.Text.Encoding.UTF8);

                        // loader
                        var loaderDir = Path.Combine(newProjectLocation, "Loader");
                        if (!Directory.Exists(loaderDir))
                        {
                            Directory.CreateDirectory(loaderDir);
                        }
                        File.Copy(Path.Combine(ideBinDir, @"..\Redistributables\adxloader.dll"), Path.Combine(newProjectLocation, @"Loader\" + clientNameMin + ".dll"));
                        File.Copy(Path.Combine(ideBinDir, @"..\Redistributables\adxloader64.dll"), Path.Combine(newProjectLocation, @"Loader\" + clientNameMax + ".dll"));
                        CreateLoaderManifest(loaderDir, newProjectName, prjType, officeVersion);

                        // C++ projects are added with failure handling on every IDE version, not
                        // only from version 15 on.
                        try
                        {
                            newAddInProject = solution.AddFromFile(newProject, exclusiveProject);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(this,
                                "The project can't be created. Make sure you have .NET desktop development package installed in Visual Studio.",
                                "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            return wizardResult.wizardResultFailure;
                        }

                        // For a new solution the project is saved, the solution closed without
                        // saving, and the saved .sln reopened.
                        if (exclusiveProject)
                        {
                            SaveSolutionSafely(solution, prevSolutionFile); // Update solution
                            solution.Close(false);
                            solution.Open(prevSolutionFile);

                            // The earlier reference came from the closed solution, so the project
                            // is fetched again as the reopened solution's first item.
                            newAddInProject = solution.Projects.Item(1); // Just 1 project is loaded in IDE
                        }

                        #endregion C++ project
                    }

                    #region Post-creation tunes
                    //-------------------------------| Post-creation tunes |------------------------------
                    string nameMask = string.Empty;
                    // Closes the first IDE window whose object is an IVsdFileSystemEditor, saving
                    // its changes. DTE window indexes start at 1.
                    for (int i = 1; i <= application.Windows.Count; i++)
                    {
                        var w = application.Windows.Item(i);
                        if (w.Object is IVsdFileSystemEditor)
                        {
                            w.Close(vsSaveChanges.vsSaveChangesYes);
                            break;
                        }
                    }
                    // A tool window looked up by a fixed GUID is then made visible and activated.
                    var editorWindow = application.Windows.Item("{3AE79031-E1BC-11D0-8F78-00A0C9110057}");
                    editorWindow.Visible = true;
                    editorWindow.Activate();

                    // IsValidHostInstalled fills exePath by reference. exeName names the
                    // executable that replaces the file name in that path.
                    string exeName = null;
                    string exePath = null;

                    switch (prjType)
                    {
                        case OBDELIXNewProjectType.Addin:
                            {
                                // nameMask is the base name of the main module item searched for
                                // after setup.
                                nameMask = "AddinModule";
                                // XOR with 0 leaves electedApps unchanged, so this holds when the
                                // flag value is above zero.
                                if ((electedApps ^ 0) > 0)
                                {
                                    // Hosts are tried in a fixed order: Excel, Word, Outlook,
                                    // PowerPoint, Access, Project, FrontPage, MapPoint, Visio,
                                    // Publisher, InfoPath, OneNote. Each block runs only while
                                    // exePath is still empty, so the first selected host found
                                    // wins. With Word and Outlook selected and Word found, the
                                    // Outlook block is skipped.
                                    if ((electedApps & TargetApplications.ohaExcel) > 0 && string.IsNullOrEmpty(exePath))
                                    {
                                        exeName = "Excel.exe";
                                        // exeName is set before the lookup, so a failed lookup
                                        // leaves a stale name that the next matching block
                                        // overwrites.
                                        Utilities.IsValidHostInstalled("{00020813-0000-0000-C000-000000000046}", ref exePath);
                                    }
                                    if ((electedApps & TargetApplications.ohaWord) > 0 && string.IsNullOrEmpty(exePath))
                                    {
                                        exeName = "WinWord.exe";
                                        Utilities.IsValidHostInstalled("{00020905-0000-0000-C000-000000000046}", ref exePath);
                                    }
                                    if ((electedApps & TargetApplications.ohaOutlook) > 0 && string.IsNullOrEmpty(exePath))
                                    {
                                        exeName = "Outlook.exe";
                                        Utilities.IsValidHostInstalled("{00062FFF-0000-0000-C000-000000000046}", ref exePath);
                                    }
                                    if ((electedApps & TargetApplications.ohaPowerPoint) > 0 && string.IsNullOrEmpty(exePath))
                                    {
                                        exeName = "PowerPnt.exe";
                                        Utilities.IsValidHostInstalled("{91493440-5A91-11CF-8700-00AA0060263B}", ref exePath);
                                    }
                                    if ((electedApps & TargetApplications.ohaAccess) > 0 && string.IsNullOrEmpty(exePath))
                                    {
                                        exeName = "MSAccess.exe";
                                        Utilities.IsValidHostInstalled("{4AFFC9A0-5F99-101B-AF4E-00AA003F0F07}", ref exePath);
                                    }
                                    if ((electedApps & TargetApplications.ohaMSProject) > 0 && string.IsNullOrEmpty(exePath))
                                    {
                                        exeName = "WinProj.exe";
                                        Utilities.IsValidHostInstalled("{A7107640-94DF-1068-855E-00DD01075445}", ref exePath);
                                    }
                                    if ((electedApps & TargetApplications.ohaFrontPage) > 0 && string.IsNullOrEmpty(exePath))
                                    {
                                        exeName = "FrontPg.exe";
                                        Utilities.IsValidHostInstalled("{3824BCD5-7042-11CE-8E17-0020AF9F9648}", ref exePath);
                                    }
                                    if ((electedApps & TargetApplications.ohaMapPoint) > 0 && string.IsNullOrEmpty(exePath))
                                    {
                                        exeName = "MapPoint.exe";
                                        Utilities.IsValidHostInstalled("{15A40120-24D2-4FDB-8155-5F65FCE7017F}", ref exePath);
                                    }
                                    if ((electedApps & TargetApplications.ohaVisio) > 0 && string.IsNullOrEmpty(exePath))
                                    {
                                        exeName = "Visio.exe";
                                        Utilities.IsValidHostInstalled("{00021A98-0000-0000-C000-000000000046}", ref exePath);
                                    }
                                    if ((electedApps & TargetApplications.ohaPublisher) > 0 && string.IsNullOrEmpty(exePath))
                                    {
                                        exeName = "MSPub.exe";
                                        Utilities.IsValidHostInstalled("{0002123C-0000-0000-C000-000000000046}", ref exePath);
                                    }
                                    if ((electedApps & TargetApplications.ohaInfoPath) > 0 && string.IsNullOrEmpty(exePath))
                                    {
                                        exeName = "InfoPath.exe";

                                        // InfoPath tries a second GUID when the first lookup
                                        // returns false.
                                        if (!Utilities.IsValidHostInstalled("{FD34A360-115F-43CA-8D6F-BBD45FD6F828}", ref exePath))
                                        {
                                            Utilities.IsValidHostInstalled("{FD34A370-115F-43CA-8D6F-BBD45FD6F828}", ref exePath);
                                        }
                                    }
                                    if ((electedApps & TargetApplications.ohaOneNote) > 0 && string.IsNullOrEmpty(exePath))
                                    {
                                        exeName = "OneNote.exe";
                                        Utilities.IsValidHostInstalled("{0EA692EE-BB50-4E3C-AEF0-356D91732725}", ref exePath);
                                    }

                                    // Only the folder of the found path is kept, and the chosen
                                    // executable name is appended. If no host was found, no start
                                    // program is set.
                                    if (!string.IsNullOrEmpty(exePath))
                                    {
                                        exePath = Path.Combine(Path.GetDirectoryName(exePath), exeName);
                                        SetStartExternalProgram(newAddInProject, exePath);
                                    }
                                }
                                break;
                            }
                        case OBDELIXNewProjectType.RTDServer:
                            {
                                nameMask = "RTDServerModule";
                                // RTD and XLL projects always probe the host paired with
                                // Excel.exe, and smart tags the one paired with WinWord.exe,
                                // whatever applications were selected.
                                Utilities.IsValidHostInstalled("{00020813-0000-0000-C000-000000000046}", ref exePath);
                                if (!string.IsNullOrEmpty(exePath))
                                {
                                    exePath = Path.Combine(Path.GetDirectoryName(exePath), "Excel.exe");
                                    SetStartExternalProgram(newAddInProject, exePath);
                                }
                                break;
                            }
                        case OBDELIXNewProjectType.SmartTags:
                            {
                                nameMask = "SmartTagModule";
                                Utilities.IsValidHostInstalled("{00020905-0000-0000-C000-000000000046}", ref exePath);
                                if (!string.IsNullOrEmpty(exePath))
                                {
                                    exePath = Path.Combine(Path.GetDirectoryName(exePath), "WinWord.exe");
                                    SetStartExternalProgram(newAddInProject, exePath);
                                }
                                break;
                            }
                        case OBDELIXNewProjectType.XLLAddin:
                            {
                                nameMask = "XLLModule";
                                Utilities.IsValidHostInstalled("{00020813-0000-0000-C000-000000000046}", ref exePath);
                                if (!string.IsNullOrEmpty(exePath))
                                {
                                    exePath = Path.Combine(Path.GetDirectoryName(exePath), "Excel.exe");
                                    SetStartExternalProgram(newAddInProject, exePath);
                                }
                                break;
                            }
                    }
                    // Scans top-level items for the first whose name without extension equals
                    // nameMask. That item is stored in autoOpenItem and itemDesignerTimer is
                    // enabled, which ends the scan. Each non-matching item has its children
                    // checked for nameMask.h, which is opened in its primary view.
                    if (newAddInProject.ProjectItems != null)
                    {
                        for (int n = 1; n <= newAddInProject.ProjectItems.Count; n++)
                        {
                            var pi = newAddInProject.ProjectItems.Item(n);
                            if (Utilities.CompareOBDELIXStrings(
                                Path.GetFileNameWithoutExtension(
                                    newAddInProject.ProjectItems.Item(n).Name), nameMask))
                            {
                                // The item is not opened here; only the field and the timer are
                                // set.
                                autoOpenItem = newAddInProject.ProjectItems.Item(n);
                                itemDesignerTimer.Enabled = true;
                                break;
                            }
                            var pics = pi.ProjectItems;
                            if (pics != null && pics.Count > 0)
                            {
                                for (var z = 1; z <= pics.Count; z++)
                                {
                                    // This break stops only the child scan; the outer loop goes on
                                    // with the next top-level item.
                                    if (Utilities.CompareOBDELIXStrings(pics.Item(z).Name, nameMask + ".h"))
                                    {
                                        pics.Item(z).Open(EnvDTE.Constants.vsViewKindPrimary).Activate();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    #endregion Post-creation tunes
                    break;
                // Retry from the dialog maps to wizardResultBackOut and Cancel to
                // wizardResultCancel.
                case DialogResult.Retry:
                    return wizardResult.wizardResultBackOut;
                case DialogResult.Cancel:
                    return wizardResult.wizardResultCancel;
                // Any other dialog result is treated as a failure.
                default:
                    return wizardResult.wizardResultFailure;
            }
            // Reached only from the OK path, after generation and post-creation tuning.
            return wizardResult.wizardResultSuccess;
        }

        #endregion Custom methods
    }
    #endregion MyClass
}
