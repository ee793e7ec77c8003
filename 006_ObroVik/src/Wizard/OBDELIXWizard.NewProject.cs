/*
 * Builds a new Office-extension project inside the host IDE. A dialog first collects the language,
 * the strong-name key choice, the target applications and the interop version, and the chosen
 * language and interop version are saved for the next run. On OK, the project folder is emptied
 * and recreated, a solution is created or reused, the key file is copied or generated, and interop
 * assemblies are copied into the copiedInteropPaths list that every later template call receives.
 * Each language branch then expands embedded templates through ProcessTemplate, writes them,
 * copies two loader DLLs and a manifest into a Loader folder, and adds the project file to the
 * solution. Finally the main module item is located and opened, and the dialog result is mapped to
 * a wizardResult value.
 */
using System;

using System.Globalization;

using EnvDTE;
using EnvDTE80;

// Shell COM stuff
using Microsoft.VisualStudio.Shell.Interop;

using System.IO;
using System.Text;

using MVS = EnvDTE80;
using System.IO.Compression;
using System.Linq;
using ObroVik.Projects.Common;
using Utilities = ObroVik.Projects.Common.Utilities;
using System.ComponentModel;
using Microsoft.Win32;

namespace ObroVik.Wizard {
    public partial class OBDELIXWizard : EnvDTE.IDTWizard, System.Windows.Forms.IWin32Window
    {

        /// <summary>
        /// Returns wizardResultSuccess after generating and adding the project, and
        /// wizardResultBackOut when the dialog ends with Retry. It returns wizardResultCancel on
        /// Cancel, and wizardResultFailure for any other dialog result or when AddFromFile fails on
        /// hosts at or above the WM_PAINT threshold. Exceptions from the key-file check and from
        /// the file-writing steps after the logged setup block are not caught here.
        /// newSolutionName, exclusiveProject and runtimeVersion can be reassigned inside, so the
        /// incoming values are only starting points.
        /// </summary>
        private wizardResult NewProject(
            OBDELIXNewProjectType prjType,
            string newProjectName,
            string newProjectLocation, 
            string vsInstallDiretory,
            bool exclusiveProject,
            string newSolutionName, 
            bool runSilent, 
            object[] customParams,
            string assembliesFolder,
            string sdkRoot)
        {
            // Each language branch below assigns its own value to cdiProjectLang before any
            // template call. The initial CSharp value only matters when no language option is
            // checked after the dialog.
            DallaRenLang cdiProjectLang = DallaRenLang.CSharp;
            // newSNKFile carries the key path from the dialog through resolution and copying to
            // every ProcessTemplate call. It is first set from the project name further down.
            string newSNKFile = string.Empty;
            bool createSNK = false;
            bool isChromeInstalled = false;
            // SupportedOfficeVersion.Unknown selects the version-neutral interop list below. Any
            // other value is turned into a zero-based table index by subtracting one.
            SupportedOfficeVersion cdiUsedPIAs = SupportedOfficeVersion.Unknown;

            // RegistryRoot is the host's registry path. Only its last segment is kept, and
            // everything from the first underscore on is dropped. For a root ending in
            // "16.0_ab12", GetFileName yields "16.0_ab12", the underscore sits at index 4, and
            // HostVersion becomes "16.0". Every later version test compares this string against
            // literals such as "7.1" or "10.0", so it must hold just the numeric part.
            string HostVersion = ((DTE)application).RegistryRoot;
            HostVersion = Path.GetFileName(HostVersion);

            int underLinePos = HostVersion.IndexOf("_");
            // The test is greater than zero, so a segment that starts with an underscore (index 0)
            // is kept whole. A segment without an underscore (index -1) is kept whole as well.
            if (underLinePos > 0)
            {
                HostVersion = HostVersion.Substring(0, underLinePos);
            }

            // obdelixBin is the source folder for the interop copies. Its ..\Redistributables
            // sibling supplies the two loader DLLs copied into every new project.
            string obdelixBin = ObroVik.Projects.Common.Utilities.GetOBDELIXProductBinDirectory();

            // Key generation is requested unconditionally. createSNK only turns false if creating
            // the key file fails, and the key path is passed to the templates either way.
            createSNK = true;
            // Chrome availability is looked up for this host version and is combined with the host
            // edition before the Chrome option is enabled.
            isChromeInstalled = IsChromeInstalled(HostVersion);

            // The result starts as Cancel. When wizard_UI is false and wizard_Language matches
            // none of the listed codes, no dialog is shown and the outer switch returns
            // wizardResultCancel.
            System.Windows.Forms.DialogResult tmpDialogResult = System.Windows.Forms.DialogResult.Cancel;
            // ohaUnknown stays in place only if the form is never created; otherwise the finally
            // block overwrites it with the form's SupportedApps.
            TargetApplications targetApplications = TargetApplications.ohaUnknown;

            // wizUI is declared outside the try block so the finally block can read the user's
            // selections and dispose the form. This happens whether the dialog was confirmed or
            // cancelled, or an exception was thrown.
            OBDELIXWizUI wizUI = null;
            try
            {
                // If the form constructor throws, wizUI stays null, and the finally block skips
                // saving and disposing before the exception leaves the method.
                wizUI = new OBDELIXWizUI(HostVersion);
                wizUI.ProjectType = prjType;

                // The project type sets the caption and copies the same note into all three note
                // labels. EnableSelectedPIAs is called with (0, true) for COM add-ins and XLL
                // add-ins, and with (1, false) for RTD servers and smart tags. A prjType outside
                // these four leaves the form with its default caption and notes.
                switch (prjType)
                {
                    case OBDELIXNewProjectType.Addin:
                        wizUI.Text = "New Microsoft Office COM Add-in";
                        wizUI.LbNote.Text = "This will create a COM add-in project for Microsoft Office.";
                        wizUI.LbNote1.Text = wizUI.LbNote.Text;
                        wizUI.LbNote2.Text = wizUI.LbNote.Text;
                        wizUI.EnableSelectedPIAs(0, true);
                        break;
                    case OBDELIXNewProjectType.RTDServer:
                        wizUI.Text = "New Microsoft Excel RTD Server";
                        wizUI.LbNote.Text = "This will create an RTD server project for Microsoft Excel.";
                        wizUI.LbNote1.Text = wizUI.LbNote.Text;
                        wizUI.LbNote2.Text = wizUI.LbNote.Text;
                        wizUI.EnableSelectedPIAs(1, false);
                        break;
                    case OBDELIXNewProjectType.SmartTags:
                        wizUI.Text = "New Microsoft Office Smart Tag";
                        wizUI.LbNote.Text = "This will create a smart tag project for Microsoft Office.";
                        wizUI.LbNote1.Text = wizUI.LbNote.Text;
                        wizUI.LbNote2.Text = wizUI.LbNote.Text;
                        wizUI.EnableSelectedPIAs(1, false);
                        break;
                    case OBDELIXNewProjectType.XLLAddin:
                        wizUI.Text = "New Microsoft Excel XLL Add-in";
                        wizUI.LbNote.Text = "This will create a XLL add-in project for Microsoft Excel.";
                        wizUI.LbNote1.Text = wizUI.LbNote.Text;
                        wizUI.LbNote2.Text = wizUI.LbNote.Text;
                        wizUI.EnableSelectedPIAs(0, true);
                        break;
                }

                // Chrome is offered only when it is installed for this host version and the
                // edition is FullVersion. The forced-language cases below can change this state
                // again.
                wizUI.Chrome.Enabled = isChromeInstalled && vsHostEdition == VSHostEdition.FullVersion;

                // Default key file name derived from the project name: "MyAddin" gives
                // "MyAddin.snk". It is replaced only if the user chooses an existing key file in
                // the dialog.
                newSNKFile = newProjectName + ".snk";

                // With wizard_UI set, the user may choose among all installed languages. Otherwise
                // wizard_Language fixes the language, and the other options are disabled before
                // the dialog is shown.
                if (wizard_UI)
                {
                    // C# is enabled when its language GUID is registered for this host version and
                    // the edition is not VBExpress. It is also enabled on the VCSharpExpress and
                    // DesktopExpress editions, even if the registry lookup fails.
                    wizUI.CSharp.Enabled = ((IsLanguageInstalled(HostVersion, "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}") &&
                        vsHostEdition != VSHostEdition.VBExpress) ||
                        vsHostEdition == VSHostEdition.VCSharpExpress ||
                        vsHostEdition == VSHostEdition.DesktopExpress);
                    // VB mirrors the C# rule. It is enabled when registered and the edition is not
                    // VCSharpExpress, and also on VBExpress and DesktopExpress.
                    wizUI.VB.Enabled = ((IsLanguageInstalled(HostVersion, "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}") &&
                        vsHostEdition != VSHostEdition.VCSharpExpress) ||
                        vsHostEdition == VSHostEdition.VBExpress ||
                        vsHostEdition == VSHostEdition.DesktopExpress);
                    // C++ and J# also require the FullVersion edition, so every express edition
                    // leaves them disabled even when the language is registered.
                    wizUI.CPP.Enabled = (IsLanguageInstalled(HostVersion, "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}") && vsHostEdition == VSHostEdition.FullVersion);
                    wizUI.JSharp.Enabled = (IsLanguageInstalled(HostVersion, "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}") && vsHostEdition == VSHostEdition.FullVersion);

                    // A default language is picked as the first enabled option in the order C#,
                    // VB, C++, J#, Chrome. If none is enabled, nothing is checked here, and the
                    // last-language step below cannot check one either, since it also requires the
                    // option to be enabled.
                    if (wizUI.CSharp.Enabled)
                    {
                        wizUI.CSharp.Checked = true;
                    }
                    else if (wizUI.VB.Enabled)
                    {
                        wizUI.VB.Checked = true;
                    }
                    else if (wizUI.CPP.Enabled)
                    {
                        wizUI.CPP.Checked = true;
                    }
                    else if (wizUI.JSharp.Enabled)
                    {
                        wizUI.JSharp.Checked = true;
                    }
                    else if (wizUI.Chrome.Enabled)
                    {
                        wizUI.Chrome.Checked = true;
                    }

                    // GetLastLanguage returns what SaveLastOptions stored after an earlier
                    // confirmed run. It overrides the default above only when that option is still
                    // enabled. For example, if VB was used last but the host is VCSharpExpress, VB
                    // stays disabled and the C# default remains.
                    switch (GetLastLanguage())
                    {
                        case DallaRenLang.CSharp:
                            if (wizUI.CSharp.Enabled)
                            {
                                wizUI.CSharp.Checked = true;
                            }
                            break;
                        case DallaRenLang.VB:
                            if (wizUI.VB.Enabled)
                            {
                                wizUI.VB.Checked = true;
                            }
                            break;
                        case DallaRenLang.CPP:
                            if (wizUI.CPP.Enabled)
                            {
                                wizUI.CPP.Checked = true;
                            }
                            break;
                        case DallaRenLang.JSharp:
                            if (wizUI.JSharp.Enabled)
                            {
                                wizUI.JSharp.Checked = true;
                            }
                            break;
                        case DallaRenLang.Chrome:
                            if (wizUI.Chrome.Enabled)
                            {
                                wizUI.Chrome.Checked = true;
                            }
                            break;
                    }

                    // The dialog is shown modally with this wizard as owner, which the class
                    // provides through its IWin32Window implementation. Its DialogResult decides
                    // what the finally block saves and which case of the outer switch runs.
                    tmpDialogResult = wizUI.ShowDialog(this);
                } 
                else 
                {
                    // Each recognised code checks its language and disables the others before
                    // showing the dialog. The "VJ#" case leaves Chrome's enabled state as computed
                    // above, while "VB", "VC" and "VC#" disable Chrome explicitly. An unrecognised
                    // code shows no dialog at all.
                    switch (wizard_Language)
                    {
                        // In every forced-language case the dialog is still shown, so the user can
                        // set the key and target options while the language stays fixed.
                        case "VB":
                            wizUI.VB.Checked = true;
                            wizUI.CPP.Enabled = false;
                            wizUI.CSharp.Enabled = false;
                            wizUI.JSharp.Enabled = false;
                            wizUI.Chrome.Enabled = false;
                            tmpDialogResult = wizUI.ShowDialog(this);
                            break;
                        case "VC":
                            wizUI.CPP.Checked = true;
                            wizUI.VB.Enabled = false;
                            wizUI.CSharp.Enabled = false;
                            wizUI.JSharp.Enabled = false;
                            wizUI.Chrome.Enabled = false;
                            tmpDialogResult = wizUI.ShowDialog(this);
                            break;
                        case "VC#":
                            wizUI.CSharp.Checked = true;
                            wizUI.VB.Enabled = false;
                            wizUI.CPP.Enabled = false;
                            wizUI.JSharp.Enabled = false;
                            wizUI.Chrome.Enabled = false;
                            tmpDialogResult = wizUI.ShowDialog(this);
                            break;
                        case "VJ#":
                            wizUI.JSharp.Checked = true;
                            wizUI.VB.Enabled = false;
                            wizUI.CPP.Enabled = false;
                            wizUI.CSharp.Enabled = false;
                            tmpDialogResult = wizUI.ShowDialog(this);
                            break;
                        case "Chrome":
                            wizUI.JSharp.Enabled = false;
                            wizUI.VB.Enabled = false;
                            wizUI.CPP.Enabled = false;
                            wizUI.CSharp.Enabled = false;
                            wizUI.Chrome.Checked = true;

                            tmpDialogResult = wizUI.ShowDialog(this);
                            break;
                    }
                }
                // Key settings are resolved only after OK. On any other result newSNKFile keeps
                // the default name, which goes unused because only the OK case builds a project.
                if (tmpDialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    // When the user opts for an existing key, the trimmed text box path must name
                    // an existing file. Otherwise a FileNotFoundException leaves the method. The
                    // finally block still runs first, so the language choice is saved and the form
                    // disposed even though no project is created.
                    if (wizUI.RBChooseSNK.Checked)
                    {
                        newSNKFile = wizUI.tbExistingSNKFile.Text.Trim();
                        if (!System.IO.File.Exists(newSNKFile))
                        {
                            // The message quotes the path after trimming, so the user sees exactly
                            // which path was rejected.
                            throw new System.IO.FileNotFoundException("The '" + newSNKFile + "' file doesn't exist.");
                        }
                    }

                    // A non-empty key path gets ".snk" appended unless it already ends with it,
                    // compared in lower case under the installed UI culture. "mykey" becomes
                    // "mykey.snk", while "My.SNK" is left unchanged.
                    if (!Utilities.IsNullOrEmpty(newSNKFile))
                    {
                        if (!newSNKFile.ToLower(CultureInfo.InstalledUICulture).EndsWith(".snk"))
                        {
                            newSNKFile += ".snk";
                        }
                    }
                }
            }
            finally
            {
                // The finally block copies SupportedApps and SelectedOfficeVersion out of the form
                // before disposing it. The interop selection and every template call below depend
                // on those two values.
                if (wizUI != null)
                {
                    targetApplications = wizUI.SupportedApps;
                    cdiUsedPIAs = wizUI.SelectedOfficeVersion;

                    // The language and interop version are saved only on OK. The options are
                    // tested in the same order as the default selection, and GetLastLanguage reads
                    // the result back on the next run.
                    if (tmpDialogResult == System.Windows.Forms.DialogResult.OK)
                    {
                        if (wizUI.CSharp.Checked)
                        {
                            SaveLastOptions(DallaRenLang.CSharp, cdiUsedPIAs);
                        }
                        else if (wizUI.VB.Checked)
                        {
                            SaveLastOptions(DallaRenLang.VB, cdiUsedPIAs);
                        }
                        else if (wizUI.CPP.Checked)
                        {
                            SaveLastOptions(DallaRenLang.CPP, cdiUsedPIAs);
                        }
                        else if (wizUI.JSharp.Checked)
                        {
                            SaveLastOptions(DallaRenLang.JSharp, cdiUsedPIAs);
                        }
                        else if (wizUI.Chrome.Checked)
                        {
                            SaveLastOptions(DallaRenLang.Chrome, cdiUsedPIAs);
                        }
                    }

                    // The form is disposed on every path that created it, including the exception
                    // path from the key-file check.
                    wizUI.Dispose();
                }
            }

            // Only OK builds a project. Retry maps to wizardResultBackOut, Cancel to
            // wizardResultCancel, and any other result to wizardResultFailure.
            switch (tmpDialogResult)
            {
                case System.Windows.Forms.DialogResult.OK:

                    // copiedInteropPaths starts empty and is replaced only by a successful
                    // CopyInterops call. It is passed to every ProcessTemplate call, so when no
                    // applications are targeted or copying fails, the templates receive an empty
                    // list.
                    System.Collections.ArrayList copiedInteropPaths = new System.Collections.ArrayList();

                    string solutionFile = string.Empty;
                    EnvDTE.Project newDTEProj = null;
                    // The same solution object is used throughout. It may be recreated below, is
                    // saved after the project is added, and for some C++ hosts is closed and
                    // reopened.
                    EnvDTE.Solution currentSolution = ((EnvDTE._DTE)application).Solution;
                    // A caller-supplied solution name marks a named solution, which is placed one
                    // folder above the project folder instead of inside it.
                    bool isNamedSolution = !Utilities.IsNullOrEmpty(newSolutionName);

                    // Setup failures inside this try block are shown through
                    // PackageLogger.LogAndMessage. These cover solution creation, key handling and
                    // interop selection. Execution then continues with template generation, so
                    // files are still written with whatever state was reached.
                    try
                    {
                        // Get the name and location of the project
                        if (!isNamedSolution)
                        {
                            // Without a supplied name, the solution name comes from the open
                            // solution's file name without extension, or from the project name
                            // when no solution is open. An open "C:\Work\Tools.sln" gives "Tools".
                            if (currentSolution.FullName != string.Empty)
                            {
                                newSolutionName = System.IO.Path.GetFileNameWithoutExtension(currentSolution.FullName);
                            }
                            else
                            {
                                newSolutionName = newProjectName;
                            }
                        }

                        // Any existing folder at the project location is deleted with all its
                        // contents before generation. Errors from the delete are swallowed, so a
                        // partly deleted folder is reused and the creation step below is skipped.
                        if (Directory.Exists(newProjectLocation))
                        {
                            try
                            {
                                // The recursive delete removes every file and subfolder it can.
                                // The empty catch means locked files or missing permissions do not
                                // stop the wizard.
                                Directory.Delete(newProjectLocation, true);
                            }
                            catch { }
                        }

                        if (!Directory.Exists(newProjectLocation))
                        {
                            // The folder is recreated empty before any solution or template file
                            // is written into it.
                            Directory.CreateDirectory(newProjectLocation);
                        }

                        // With no solution open there is nothing to join, so the project is
                        // treated as exclusive. This makes a new solution get created below, and
                        // the flag is also passed to AddFromFile.
                        if (!exclusiveProject && Utilities.IsNullOrEmpty(currentSolution.FullName))
                        {
                            exclusiveProject = true;
                        }

                        if (exclusiveProject)
                        {
                            // For a named solution the .sln goes into the parent of the project
                            // folder. With location C:\Work\Tools\MyAddin and name Tools,
                            // GetFullPath resolves the "..\" to C:\Work\Tools\, and the file is
                            // saved as C:\Work\Tools\Tools.sln.
                            if (isNamedSolution)
                            {
                                string solutionDirectory = System.IO.Path.GetFullPath(System.IO.Path.Combine(newProjectLocation, @"..\"));
                                // Create sets up the solution for the given folder and name.
                                // SaveAs then writes the .sln, so FileName below returns that
                                // path.
                                currentSolution.Create(solutionDirectory, newSolutionName);
                                currentSolution.SaveAs(System.IO.Path.Combine(solutionDirectory, newSolutionName + ".sln"));
                            }
                            else
                            {
                                // For an unnamed exclusive project the .sln is written into the
                                // project folder itself. This gives C:\Work\MyAddin\MyAddin.sln
                                // when the name falls back to the project name.
                                currentSolution.Create(newProjectLocation, newSolutionName);
                                currentSolution.SaveAs(System.IO.Path.Combine(newProjectLocation, newSolutionName + ".sln"));
                            }
                        }

                        // solutionFile is captured after any creation. SaveSolutionSafely and the
                        // C++ reopen step therefore use the path of the solution the project is
                        // added to.
                        solutionFile = (currentSolution).FileName;

                        // Falls back to the project-derived key name if the key path ended up
                        // empty.
                        if (Utilities.IsNullOrEmpty(newSNKFile))
                        {
                            newSNKFile = newProjectName + ".snk";
                        }
                        // A rooted key path that exists is copied into the project folder,
                        // overwriting any file of that name, and the path is redirected to the
                        // copy. D:\Keys\shared.snk becomes <location>\shared.snk. A rooted path to
                        // a missing file is left unchanged, so the key may be generated at that
                        // outside location below.
                        if (Path.IsPathRooted(newSNKFile))
                        {
                            if (File.Exists(newSNKFile))
                            {
                                string tmpNewSNKFile = Path.Combine(newProjectLocation, Path.GetFileName(newSNKFile));
                                File.Copy(newSNKFile, tmpNewSNKFile, true);
                                newSNKFile = tmpNewSNKFile;
                            }
                        }
                        else
                        {
                            // A relative key path is resolved against the project folder:
                            // "MyAddin.snk" becomes <location>\MyAddin.snk. If the resolved file
                            // exists outside the project folder, as "..\shared.snk" would, it is
                            // copied in and the path is redirected to the copy.
                            newSNKFile = Path.GetFullPath(Path.Combine(newProjectLocation, newSNKFile));
                            if (File.Exists(newSNKFile) && !Utilities.CompareOBDELIXStrings(newProjectLocation, Path.GetDirectoryName(newSNKFile)))
                            {
                                string tmpNewSNKFile = Path.Combine(newProjectLocation, Path.GetFileName(newSNKFile));
                                File.Copy(newSNKFile, tmpNewSNKFile, true);
                                newSNKFile = tmpNewSNKFile;
                            }
                        }

                        // A key is generated only when the resolved path does not already exist.
                        // On failure the user is told to create the key later and createSNK is
                        // cleared. newSNKFile still names the missing file and is passed to the
                        // templates unchanged.
                        if (createSNK && !File.Exists(newSNKFile))
                        {
                            try
                            {
                                // sn.exe is found by appending Bin\sn.exe to sdkRoot, so sdkRoot
                                // C:\SDK gives C:\SDK\Bin\sn.exe. CreateSNKFile writes the key to
                                // newSNKFile.
                                Utilities.CreateSNKFile(Path.Combine(sdkRoot, @"Bin\sn.exe"), newSNKFile);
                            }
                            catch
                            {
                                createSNK = false;
                                System.Windows.Forms.MessageBox.Show(this, "The wizard fired an exception when creating the .snk file for the project. Please try to create the .snk file later " +
                                  "in the Properties window of the Visual Studio project.", "ObroVik for Microsoft Office and .NET", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            }
                        }

                        // Interop assemblies are prepared only when at least one target
                        // application was selected. With ohaUnknown both lists stay empty and so
                        // does copiedInteropPaths.
                        if (targetApplications != TargetApplications.ohaUnknown)
                        {
                            // GUIDs holds the identifiers passed to CopyInterops alongside the
                            // assembly names. It is filled only for a concrete interop version.
                            System.Collections.ArrayList GUIDs = new System.Collections.ArrayList();
                            System.Collections.ArrayList inputInteropPaths = new System.Collections.ArrayList();

                            // With the Unknown interop version, version-neutral assembly names are
                            // collected and GUIDs stays empty. The VBIDE and Office interops are
                            // always included, followed by the entries for each selected
                            // application flag.
                            if (cdiUsedPIAs == SupportedOfficeVersion.Unknown)
                            {
                                inputInteropPaths.Add("Interop.VBIDE.dll");
                                inputInteropPaths.Add("Interop.Office.dll");
                                // Each application is a bit flag tested with a bitwise AND, so
                                // several can be combined. Excel plus Word yields
                                // Interop.VBIDE.dll, Interop.Office.dll, Interop.Excel.dll and
                                // Interop.Word.dll, in that order.
                                if ((targetApplications & TargetApplications.ohaAccess) > 0)
                                {
                                    inputInteropPaths.Add("Interop.Access.dll");
                                    inputInteropPaths.Add("Interop.DAO.dll");
                                    inputInteropPaths.Add("Interop.ADODB.dll");
                                }
                                if ((targetApplications & TargetApplications.ohaExcel) > 0)
                                {
                                    inputInteropPaths.Add("Interop.Excel.dll");
                                }
                                if ((targetApplications & TargetApplications.ohaWord) > 0)
                                {
                                    inputInteropPaths.Add("Interop.Word.dll");
                                }
                                if ((targetApplications & TargetApplications.ohaOutlook) > 0)
                                {
                                    inputInteropPaths.Add("Interop.Outlook.dll");
                                }
                                if ((targetApplications & TargetApplications.ohaPowerPoint) > 0)
                                {
                                    inputInteropPaths.Add("Interop.PowerPoint.dll");
                                }
                                if ((targetApplications & TargetApplications.ohaMSProject) > 0)
                                {
                                    inputInteropPaths.Add("Interop.MSProject.dll");
                                }
                                if ((targetApplications & TargetApplications.ohaMSFrontPage) > 0)
                                {
                                    inputInteropPaths.Add("Interop.FrontPage.dll");
                                    inputInteropPaths.Add("Interop.FrontPageEditor.dll");
                                }
                                if ((targetApplications & TargetApplications.ohaMapPoint) > 0)
                                {
                                    inputInteropPaths.Add("Interop.MapPoint.dll");
                                }
                                if ((targetApplications & TargetApplications.ohaVisio) > 0)
                                {
                                    inputInteropPaths.Add("Interop.Visio.dll");
                                }
                                if ((targetApplications & TargetApplications.ohaPublisher) > 0)
                                {
                                    inputInteropPaths.Add("Interop.Publisher.dll");
                                    // Publisher adds Office.dll next to its own interop in the
                                    // version-neutral list.
                                    inputInteropPaths.Add("Office.dll");
                                }
                                if ((targetApplications & TargetApplications.ohaInfoPath) > 0)
                                {
                                    inputInteropPaths.Add("Interop.InfoPath.dll");
                                    inputInteropPaths.Add("Interop.MSXML2.dll");
                                }
                                if ((targetApplications & TargetApplications.ohaOneNote) > 0)
                                {
                                    inputInteropPaths.Add("Interop.OneNote.dll");
                                }
                            }
                            else
                            {
                                // For a concrete version, each *_PIANames table is indexed by the
                                // enum value minus one, so value 1 reads element 0. GUIDs and
                                // assembly names are appended in step, so each GUID sits at the
                                // same index as its assembly name. MapPoint adds an empty GUID
                                // entry to keep that alignment.
                                GUIDs.Add(OBDELIXConstants.Vbe_PIANames[(int) cdiUsedPIAs - 1]);
                                inputInteropPaths.Add("Microsoft.Vbe.Interop.dll");
                                // The Office assembly is paired with the Office identifier for the
                                // chosen version, in the second slot of both lists.
                                GUIDs.Add(OBDELIXConstants.Office_PIANames[(int) cdiUsedPIAs - 1]);
                                inputInteropPaths.Add("Office.dll");
                                if ((targetApplications & TargetApplications.ohaAccess) > 0)
                                {
                                    inputInteropPaths.Add("Microsoft.Office.Interop.Access.dll");

                                    // Access selects one of two DAO assembly names, depending on
                                    // whether the numeric interop version is below 4.
                                    if ((int) cdiUsedPIAs < 4)
                                    {
                                        inputInteropPaths.Add("dao.dll");
                                    }
                                    else
                                    {
                                        inputInteropPaths.Add("Microsoft.Office.interop.access.dao.dll");
                                    }

                                    // Access also pulls in ADODB, OWC and MSCOMCTL assemblies. The
                                    // five Access-related GUIDs below are appended in the same
                                    // order as these five names.
                                    inputInteropPaths.Add("adodb.dll");
                                    inputInteropPaths.Add("Microsoft.Office.Interop.Owc.dll");
                                    inputInteropPaths.Add("mscomctl.dll");

                                    GUIDs.Add(OBDELIXConstants.Access_PIANames[(int) cdiUsedPIAs - 1]);
                                    GUIDs.Add(OBDELIXConstants.DAO_PIANames[(int) cdiUsedPIAs - 1]);
                                    GUIDs.Add(OBDELIXConstants.ADODB_PIANames[(int) cdiUsedPIAs - 1]);
                                    GUIDs.Add(OBDELIXConstants.OWC_PIANames[(int) cdiUsedPIAs - 1]);
                                    GUIDs.Add(OBDELIXConstants.MSCOMCtl_PIANames[(int) cdiUsedPIAs - 1]);
                                }
                                if ((targetApplications & TargetApplications.ohaExcel) > 0)
                                {
                                    inputInteropPaths.Add("Microsoft.Office.Interop.Excel.dll");
                                    GUIDs.Add(OBDELIXConstants.Excel_PIANames[(int) cdiUsedPIAs - 1]);
                                }
                                if ((targetApplications & TargetApplications.ohaWord) > 0)
                                {
                                    inputInteropPaths.Add("Microsoft.Office.Interop.Word.dll");
                                    GUIDs.Add(OBDELIXConstants.Word_PIANames[(int) cdiUsedPIAs - 1]);
                                }
                                if ((targetApplications & TargetApplications.ohaOutlook) > 0)
                                {
                                    inputInteropPaths.Add("Microsoft.Office.Interop.Outlook.dll");
                                    GUIDs.Add(OBDELIXConstants.Outlook_PIANames[(int) cdiUsedPIAs - 1]);
                                }
                                if ((targetApplications & TargetApplications.ohaPowerPoint) > 0)
                                {
                                    inputInteropPaths.Add("Microsoft.Office.Interop.PowerPoint.dll");
                                    GUIDs.Add(OBDELIXConstants.PowerPoint_PIANames[(int) cdiUsedPIAs - 1]);
                                }
                                if ((targetApplications & TargetApplications.ohaMSProject) > 0)
                                {
                                    inputInteropPaths.Add("Microsoft.Office.Interop.MSProject.dll");
                                    GUIDs.Add(OBDELIXConstants.Project_PIANames[(int) cdiUsedPIAs - 1]);
                                }
                                if ((targetApplications & TargetApplications.ohaMSFrontPage) > 0)
                                {
                                    inputInteropPaths.Add("Microsoft.Office.Interop.FrontPage.dll");
                                    inputInteropPaths.Add("Microsoft.Office.Interop.FrontPageEditor.dll");
                                    GUIDs.Add(OBDELIXConstants.FrontPage_PIANames[(int) cdiUsedPIAs - 1]);
                                    GUIDs.Add(OBDELIXConstants.FrontPageEditor_PIANames[(int) cdiUsedPIAs - 1]);
                                }
                                if ((targetApplications & TargetApplications.ohaMapPoint) > 0)
                                {
                                    inputInteropPaths.Add("Interop.MapPoint.dll");
                                    GUIDs.Add("");
                                }
                                if ((targetApplications & TargetApplications.ohaVisio) > 0)
                                {
                                    inputInteropPaths.Add("Microsoft.Office.Interop.Visio.dll");
                                    GUIDs.Add(OBDELIXConstants.Visio_PIANames[(int) cdiUsedPIAs - 1]);
                                }
                                if ((targetApplications & TargetApplications.ohaPublisher) > 0)
                                {
                                    inputInteropPaths.Add("Microsoft.Office.Interop.Publisher.dll");
                                    GUIDs.Add(OBDELIXConstants.Publisher_PIANames[(int) cdiUsedPIAs - 1]);
                                }
                                if ((targetApplications & TargetApplications.ohaInfoPath) > 0)
                                {
                                    inputInteropPaths.Add("Microsoft.Office.Interop.InfoPath.dll");
                                    inputInteropPaths.Add("Microsoft.Office.Interop.InfoPath.Xml.dll");

                                    GUIDs.Add(OBDELIXConstants.InfoPath_PIANames[(int) cdiUsedPIAs - 1]);
                                    GUIDs.Add(OBDELIXConstants.InfoPathXml_PIANames[(int) cdiUsedPIAs - 1]);
                                }
                                if ((targetApplications & TargetApplications.ohaOneNote) > 0)
                                {
                                    inputInteropPaths.Add("Microsoft.Office.Interop.OneNote.dll");
                                    GUIDs.Add(OBDELIXConstants.OneNote_PIANames[(int) cdiUsedPIAs - 1]);
                                }
                            }

                            // Both branches above add at least two names, so this check is met
                            // whenever application flags were selected.
                            if (inputInteropPaths.Count > 0)
                            {
                                // The untyped lists are converted for CopyInterops; passing
                                // typeof(string) makes ToArray return a string[] that the casts
                                // accept.
                                string[] originalGuids = (string[]) GUIDs.ToArray(typeof (string));
                                string[] originalInterops = (string[])inputInteropPaths.ToArray(typeof(string));

                                try
                                {
                                    // CopyInterops receives the version index (enum value minus
                                    // one), which is -1 for the Unknown, version-neutral case. Its
                                    // returned list replaces the empty one and is passed to every
                                    // template.
                                    copiedInteropPaths = Utilities.CopyInterops(newProjectLocation, obdelixBin, (int)cdiUsedPIAs - 1, originalGuids, originalInterops);
                                }
                                catch
                                {
                                    // The failure message points to Add References or to
                                    // version-neutral interops. copiedInteropPaths stays the empty
                                    // list created before the try block.
                                    System.Windows.Forms.MessageBox.Show(this, "The wizard fired an exception when creating interop assemblies for the project. Please try to add required interop assemblies later " +
                                    "via the Add References dialog of the Visual Studio project. Or just choose Version-neutral interops in the Add New Project wizard.", "ObroVik for Microsoft Office and .NET", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Errors from the whole setup block end here and are not rethrown, so the
                        // language selection below runs afterwards.
                        PackageLogger.LogAndMessage(this, ex);
                    }

                    // The language branch is chosen from the dialog's checked options, in the same
                    // order used when saving them. Each branch sets cdiProjectLang, writes its
                    // files, copies the loaders and adds the project file to currentSolution.
                    if (wizUI.CSharp.Checked)
                    {
                        cdiProjectLang = DallaRenLang.CSharp;

                        // Base loader names. Only XLL add-ins extend them with the project name,
                        // e.g. "adxloader.MyXll" and "adxloader64.MyXll", which become the DLL
                        // file names inside the Loader folder.
                        string tmpObdelixLoader = "adxloader";
                        string tmpObdelixLoader64 = "adxloader64";
                        // appFile is where the processed project template is written and also the
                        // path later passed to AddFromFile, so both uses share one value.
                        string appFile = Path.Combine(newProjectLocation, newProjectName + ".csproj");

                        // Hosts other than "7.1" keep AssemblyInfo.cs under Properties, so that
                        // folder is created before SaveItem writes into it.
                        if (!Utilities.CompareOBDELIXStrings(HostVersion, "7.1") &&
                            !Directory.Exists(Path.Combine(newProjectLocation, "Properties")))
                        {
                            Directory.CreateDirectory(Path.Combine(newProjectLocation, "Properties"));
                        }

                        // HostAccess.cs is loaded once and passed to every ProcessTemplate call in
                        // this branch.
                        string hostAccessTemplate = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.HostAccess.cs");
                        string tmpStrBuffer;

                        // Each project kind writes the project file first, then its module,
                        // designer and AssemblyInfo sources. Every template is read into
                        // tmpStrBuffer, rewritten in place by ProcessTemplate through ref, and
                        // saved as UTF-8. The buffer is therefore reloaded before each file.
                        switch (prjType)
                        {
                            case OBDELIXNewProjectType.Addin:
                                {
                                    string AddinxName = string.Empty;
                                    // The AddinxName value depends only on whether HostVersion is
                                    // "7.1".
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        AddinxName = "ObroVik.MSO";
                                    }
                                    else
                                    {
                                        AddinxName = "ObroVik.MSO.2005";
                                    }

                                    // The "7.1" host gets its own project template variant; all
                                    // other hosts share one.
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewAddin.MyAddin_2003.csproj");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewAddin.MyAddin.csproj");
                                    }

                                    // The module name is "AddinModule" for the project file,
                                    // module and AssemblyInfo, and "AddinModule.Designer" only for
                                    // the designer file.
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    // The project file is saved to appFile, the same path
                                    // AddFromFile receives later.
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewAddin.AddinModule.cs");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "AddinModule.cs"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewAddin.AddinModule.Designer.cs");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule.Designer", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "AddinModule.Designer.cs"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.cs");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    // AssemblyInfo.cs goes into the project root for "7.1" and
                                    // into Properties for every other host, matching the folder
                                    // created above.
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, "AssemblyInfo.cs"), tmpStrBuffer, Encoding.UTF8);
                                    }
                                    else
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.cs"),
                                            tmpStrBuffer, Encoding.UTF8);
                                    }
                                }
                                break;
                            // RTD servers follow the Addin pattern, with their own AddinxName
                            // values and templates and the "RTDServerModule" module name.
                            case OBDELIXNewProjectType.RTDServer:
                                {
                                    string AddinxName = string.Empty;
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        AddinxName = "ObroVik.RTD";
                                    }
                                    else
                                    {
                                        AddinxName = "ObroVik.RTD.2005";
                                    }

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewRtd.MyRTDServer_2003.csproj");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewRtd.MyRTDServer.csproj");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewRtd.RTDServerModule.cs");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "RTDServerModule.cs"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewRtd.RTDServerModule.Designer.cs");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule.Designer", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "RTDServerModule.Designer.cs"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.cs");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, "AssemblyInfo.cs"), tmpStrBuffer, Encoding.UTF8);
                                    }
                                    else
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.cs"),
                                            tmpStrBuffer, Encoding.UTF8);
                                    }
                                }
                                break;
                            // Smart tags add a fourth source, SmartTagImpl.cs, which is processed
                            // under the "SmartTagModule" name like the module itself.
                            case OBDELIXNewProjectType.SmartTags:
                                {
                                    string AddinxName = string.Empty;
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        AddinxName = "ObroVik.SmartTag";
                                    }
                                    else
                                    {
                                        AddinxName = "ObroVik.SmartTag.2005";
                                    }

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewSmartTag.MySmartTag_2003.csproj");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewSmartTag.MySmartTag.csproj");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewSmartTag.SmartTagModule.cs");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "SmartTagModule.cs"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewSmartTag.SmartTagModule.Designer.cs");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule.Designer", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "SmartTagModule.Designer.cs"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewSmartTag.SmartTagImpl.cs");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "SmartTagImpl.cs"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.cs");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, "AssemblyInfo.cs"), tmpStrBuffer, Encoding.UTF8);
                                    }
                                    else
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.cs"),
                                            tmpStrBuffer, Encoding.UTF8);
                                    }
                                }
                                break;
                            case OBDELIXNewProjectType.XLLAddin:
                                {
                                    // XLL add-ins rename both loader copies with the project name
                                    // suffix; other kinds keep the plain adxloader names.
                                    tmpObdelixLoader = tmpObdelixLoader + "." + newProjectName;
                                    tmpObdelixLoader64 = tmpObdelixLoader64 + "." + newProjectName;

                                    // XLL add-ins use one AddinxName and one project template for
                                    // every host version, and always put AssemblyInfo.cs under
                                    // Properties.
                                    string AddinxName = "ObroVik.MSO.2005";

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewXll.MyXLLAddin.csproj");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewXll.XLLModule.cs");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "XLLModule.cs"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.CSharp.NewXll.XLLModule.Designer.cs");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule.Designer", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "XLLModule.Designer.cs"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.cs");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.cs"),
                                        tmpStrBuffer, Encoding.UTF8);
                                }
                                break;
                        }

                        // The Loader folder receives both loader DLLs from the Redistributables
                        // folder beside obdelixBin. This step lies outside the logged setup block,
                        // so an exception from it leaves the method.
                        string loadersDirPath = Path.Combine(newProjectLocation, "Loader");

                        if (!Directory.Exists(loadersDirPath))
                        {
                            Directory.CreateDirectory(loadersDirPath);
                        }

                        // File.Copy is called without the overwrite flag, so it throws an
                        // IOException if a file with the target name already exists. With
                        // obdelixBin C:\P\Bin, the source is
                        // C:\P\Bin\..\Redistributables\adxloader.dll and the target is
                        // Loader\adxloader.dll, or Loader\adxloader.MyXll.dll for an XLL add-in.
                        File.Copy(Path.Combine(obdelixBin, @"..\Redistributables\adxloader.dll"),
                            Path.Combine(newProjectLocation, @"Loader\" + tmpObdelixLoader + ".dll"));
                        File.Copy(Path.Combine(obdelixBin, @"..\Redistributables\adxloader64.dll"),
                            Path.Combine(newProjectLocation, @"Loader\" + tmpObdelixLoader64 + ".dll"));

                        // CreateLoaderManifest writes into the same Loader folder and receives the
                        // project name, project type and interop version.
                        CreateLoaderManifest(loadersDirPath, newProjectName, prjType, cdiUsedPIAs);
                        // When GetMajorVSVersion is at least WM_PAINT, a failing AddFromFile shows
                        // a message and returns wizardResultFailure. On lower versions the same
                        // call is unguarded, and an exception leaves the method.
                        if (GetMajorVSVersion() >= WM_PAINT)
                        {
                            try
                            {
                                // exclusiveProject is passed as the Exclusive argument of
                                // AddFromFile, so the choice made during setup also governs how
                                // the project joins the solution.
                                newDTEProj = currentSolution.AddFromFile(appFile, exclusiveProject);
                            }
                            catch (Exception)
                            {
                                System.Windows.Forms.MessageBox.Show(this, "The project can't be created. Make sure you have .NET desktop development package installed in Visual Studio.", "ObroVik for Microsoft Office and .NET", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                                // Returning here skips the save and item-opening steps. The
                                // generated files and the Loader folder remain in the project
                                // location.
                                return wizardResult.wizardResultFailure;
                            }
                        }
                        else newDTEProj = currentSolution.AddFromFile(appFile, exclusiveProject);
                        // SaveSolutionSafely receives the solution path captured before
                        // generation.
                        SaveSolutionSafely(currentSolution, solutionFile);
                    }
                    else if (wizUI.VB.Checked)
                    {
                        // The VB branch mirrors the C# one. It uses .vb templates, a "My Project"
                        // folder instead of Properties, and a few extra My Project files.
                        cdiProjectLang = DallaRenLang.VB;

                        string tmpObdelixLoader = "adxloader";
                        string tmpObdelixLoader64 = "adxloader64";
                        string appFile = Path.Combine(newProjectLocation, newProjectName + ".vbproj");
                        // Hosts other than "7.1" store AssemblyInfo.vb and the extra settings
                        // files in "My Project", so the folder must exist before SaveItem writes
                        // there.
                        if (!Utilities.CompareOBDELIXStrings(HostVersion, "7.1") &&
                            !Directory.Exists(Path.Combine(newProjectLocation, "My Project")))
                        {
                            Directory.CreateDirectory(Path.Combine(newProjectLocation, "My Project"));
                        }

                        // HostAccess.vb plays the same role as HostAccess.cs in the C# branch and
                        // is passed to every template call here.
                        string hostAccessTemplate = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.HostAccess.vb");
                        string tmpStrBuffer;

                        switch (prjType)
                        {
                            // For each kind, the VB templates, AddinxName values and module names
                            // match those of the C# branch.
                            case OBDELIXNewProjectType.Addin:
                                {
                                    string AddinxName = string.Empty;
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        AddinxName = "ObroVik.MSO";
                                    }
                                    else
                                    {
                                        AddinxName = "ObroVik.MSO.2005";
                                    }

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewAddin.MyAddin_2003.vbproj");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewAddin.MyAddin.vbproj");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewAddin.AddinModule.vb");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "AddinModule.vb"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewAddin.AddinModule.Designer.vb");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule.Designer", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "AddinModule.Designer.vb"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.vb");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, "AssemblyInfo.vb"), tmpStrBuffer, Encoding.UTF8);
                                    }
                                    else
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"My Project\AssemblyInfo.vb"),
                                            tmpStrBuffer, Encoding.UTF8);
                                    }
                                }
                                break;
                            case OBDELIXNewProjectType.RTDServer:
                                {
                                    string AddinxName = string.Empty;
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        AddinxName = "ObroVik.RTD";
                                    }
                                    else
                                    {
                                        AddinxName = "ObroVik.RTD.2005";
                                    }

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewRtd.MyRTDServer_2003.vbproj");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewRtd.MyRTDServer.vbproj");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewRtd.RTDServerModule.vb");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "RTDServerModule.vb"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewRtd.RTDServerModule.Designer.vb");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule.Designer", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "RTDServerModule.Designer.vb"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.vb");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, "AssemblyInfo.vb"), tmpStrBuffer, Encoding.UTF8);
                                    }
                                    else
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"My Project\AssemblyInfo.vb"),
                                            tmpStrBuffer, Encoding.UTF8);
                                    }
                                }
                                break;
                            case OBDELIXNewProjectType.SmartTags:
                                {
                                    string AddinxName = string.Empty;
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        AddinxName = "ObroVik.SmartTag";
                                    }
                                    else
                                    {
                                        AddinxName = "ObroVik.SmartTag.2005";
                                    }

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewSmartTag.MySmartTag_2003.vbproj");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewSmartTag.MySmartTag.vbproj");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewSmartTag.SmartTagModule.vb");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "SmartTagModule.vb"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewSmartTag.SmartTagModule.Designer.vb");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule.Designer", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "SmartTagModule.Designer.vb"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewSmartTag.SmartTagImpl.vb");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "SmartTagImpl.vb"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.vb");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, "AssemblyInfo.vb"), tmpStrBuffer, Encoding.UTF8);
                                    }
                                    else
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"My Project\AssemblyInfo.vb"),
                                            tmpStrBuffer, Encoding.UTF8);
                                    }
                                }
                                break;
                            case OBDELIXNewProjectType.XLLAddin:
                                {
                                    // As in the C# branch, VB XLL add-ins suffix both loader names
                                    // with the project name.
                                    tmpObdelixLoader = tmpObdelixLoader + "." + newProjectName;
                                    tmpObdelixLoader64 = tmpObdelixLoader64 + "." + newProjectName;

                                    string AddinxName = "ObroVik.MSO.2005";

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewXll.MyXLLAddin.vbproj");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewXll.XLLModule.vb");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "XLLModule.vb"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.VB.NewXll.XLLModule.Designer.vb");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule.Designer", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "XLLModule.Designer.vb"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.vb");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"My Project\AssemblyInfo.vb"),
                                        tmpStrBuffer, Encoding.UTF8);
                                }
                                break;
                        }

                        // Hosts other than "7.1" also get Application.myapp, Resources.resx and
                        // Settings.settings, copied unprocessed into My Project. The resource
                        // template is stored as Resources.dat and saved under the .resx name.
                        if (!Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                        {
                            tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.Application.myapp");
                            Utilities.SaveItem(Path.Combine(newProjectLocation, @"My Project\Application.myapp"), tmpStrBuffer, Encoding.UTF8);

                            tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.Resources.dat");
                            Utilities.SaveItem(Path.Combine(newProjectLocation, @"My Project\Resources.resx"), tmpStrBuffer, Encoding.UTF8);

                            tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.Settings.settings");
                            Utilities.SaveItem(Path.Combine(newProjectLocation, @"My Project\Settings.settings"), tmpStrBuffer, Encoding.UTF8);
                        }

                        string loadersDirPath = Path.Combine(newProjectLocation, "Loader");

                        if (!Directory.Exists(loadersDirPath))
                        {
                            Directory.CreateDirectory(loadersDirPath);
                        }

                        File.Copy(Path.Combine(obdelixBin, @"..\Redistributables\adxloader.dll"),
                            Path.Combine(newProjectLocation, @"Loader\" + tmpObdelixLoader + ".dll"));

                        File.Copy(Path.Combine(obdelixBin, @"..\Redistributables\adxloader64.dll"),
                            Path.Combine(newProjectLocation, @"Loader\" + tmpObdelixLoader64 + ".dll"));


                        CreateLoaderManifest(loadersDirPath, newProjectName, prjType, cdiUsedPIAs);

                        // This is the same guarded AddFromFile as in the C# branch. Without braces
                        // the else binds to this if, so the try/catch runs only at or above
                        // WM_PAINT.
                        if (GetMajorVSVersion() >= WM_PAINT)
                            try
                            {
                                newDTEProj = currentSolution.AddFromFile(appFile, exclusiveProject);
                            }
                            catch (Exception)
                            {
                                System.Windows.Forms.MessageBox.Show(this, "The project can't be created. Make sure you have .NET desktop development package installed in Visual Studio.", "ObroVik for Microsoft Office and .NET", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                                return wizardResult.wizardResultFailure;
                            }
                        else newDTEProj = currentSolution.AddFromFile(appFile, exclusiveProject);

                        // OptionStrict is set from GetStrictState after the project exists. Any
                        // exception is ignored and the project is kept.
                        try
                        {
                            // The property is looked up by name in the DTE project's Properties
                            // collection and assigned through Value.
                            newDTEProj.Properties.Item("OptionStrict").Value = GetStrictState();
                        }
                        catch (Exception)
                        {
                        }

                        SaveSolutionSafely(currentSolution, solutionFile);
                    }
                    else if (wizUI.CPP.Checked)
                    {
                        // The C++ branch differs most from the others. It picks a runtime version
                        // and project file format per host, writes .cpp/.h pairs and shared Stdafx
                        // files, and may reopen the solution.
                        cdiProjectLang = DallaRenLang.CPP;

                        string tmpObdelixLoader = "adxloader";
                        string tmpObdelixLoader64 = "adxloader64";

                        string tmpStrBuffer = string.Empty;
                        string appFile = string.Empty;

                        // runtimeVersion is filled only when empty, and since it is not a local,
                        // the value it gets here persists after this call. "16.0" gives "4.7.2",
                        // "14.0" or "15.0" give "4.5.2", "12.0" gives "4.5.1", "11.0" gives "4.5"
                        // and "10.0" gives "4.0". Each of these hosts gets a .vcxproj file.
                        if (Utilities.CompareOBDELIXStrings(HostVersion, "16.0"))
                        {
                            if (string.IsNullOrEmpty(runtimeVersion))
                            {
                                runtimeVersion = "4.7.2";
                            }

                            appFile = Path.Combine(newProjectLocation, newProjectName + ".vcxproj");
                        }
                        else if (Utilities.CompareOBDELIXStrings(HostVersion, "14.0") || Utilities.CompareOBDELIXStrings(HostVersion, "15.0"))
                        {
                            if (string.IsNullOrEmpty(runtimeVersion))
                            {
                                runtimeVersion = "4.5.2";
                            }

                            appFile = Path.Combine(newProjectLocation, newProjectName + ".vcxproj");
                        }
                        else if (Utilities.CompareOBDELIXStrings(HostVersion, "12.0"))
                        {
                            if (string.IsNullOrEmpty(runtimeVersion))
                            {
                                runtimeVersion = "4.5.1";
                            }

                            appFile = Path.Combine(newProjectLocation, newProjectName + ".vcxproj");
                        }
                        else if (Utilities.CompareOBDELIXStrings(HostVersion, "11.0"))
                        {
                            if (string.IsNullOrEmpty(runtimeVersion))
                            {
                                runtimeVersion = "4.5";
                            }

                            appFile = Path.Combine(newProjectLocation, newProjectName + ".vcxproj");
                        }
                        else if (Utilities.CompareOBDELIXStrings(HostVersion, "10.0"))
                        {
                            if (string.IsNullOrEmpty(runtimeVersion))
                            {
                                runtimeVersion = "4.0";
                            }

                            appFile = Path.Combine(newProjectLocation, newProjectName + ".vcxproj");
                        }
                        else
                        {
                            // Any HostVersion not listed above, such as "7.1", "8.0" or "9.0",
                            // keeps runtimeVersion as it is and uses the .vcproj extension.
                            appFile = Path.Combine(newProjectLocation, newProjectName + ".vcproj");
                        }

                        // HostAccess.cpp is loaded once and passed to every template call of the
                        // C++ branch, including the shared AssemblyInfo and Stdafx sources.
                        string hostAccessTemplate = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.HostAccess.cpp");

                        switch (prjType)
                        {
                            case OBDELIXNewProjectType.Addin:
                                {
                                    string AddinxName = string.Empty;
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        AddinxName = "ObroVik.MSO";
                                    }
                                    else
                                    {
                                        AddinxName = "ObroVik.MSO.2005";
                                    }

                                    // Three template generations are chosen: the _2003 .vcproj for
                                    // "7.1", the .vcproj for "8.0" and "9.0", and a .vcxproj for
                                    // any other host. In the .vcxproj case the .vcxproj.filters
                                    // companion is written first.
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewAddin.MyAddin_2003.vcproj");
                                    }
                                    else if (Utilities.CompareOBDELIXStrings(HostVersion, "8.0") || Utilities.CompareOBDELIXStrings(HostVersion, "9.0"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewAddin.MyAddin.vcproj");
                                    }
                                    else
                                    {
                                        // The filters file is saved straight from the embedded
                                        // resource without ProcessTemplate. It is named after the
                                        // project so it pairs with the .vcxproj.
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewAddin.MyAddin.vcxproj.filters");
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, newProjectName + ".vcxproj.filters"), tmpStrBuffer, Encoding.UTF8);

                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewAddin.MyAddin.vcxproj");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    // The processed project template is saved to appFile, whose
                                    // extension was chosen above from HostVersion.
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    // The source and header templates have separate "7.1"
                                    // variants, and both are processed under the module name
                                    // "AddinModule".
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewAddin.AddinModule_2003.cpp");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewAddin.AddinModule.cpp");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "AddinModule.cpp"), tmpStrBuffer, Encoding.UTF8);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewAddin.AddinModule_2003.h");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewAddin.AddinModule.h");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "AddinModule.h"), tmpStrBuffer, Encoding.UTF8);
                                }
                                break;
                            // RTD servers follow the Addin layout. The project template call
                            // passes "SmartTagModule" as the module name, while the .cpp and .h
                            // calls pass "RTDServerModule".
                            case OBDELIXNewProjectType.RTDServer:
                                {
                                    string AddinxName = string.Empty;
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        AddinxName = "ObroVik.RTD";
                                    }
                                    else
                                    {
                                        AddinxName = "ObroVik.RTD.2005";
                                    }

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewRtd.MyRTDServer_2003.vcproj");
                                    }
                                    else if (Utilities.CompareOBDELIXStrings(HostVersion, "8.0") || Utilities.CompareOBDELIXStrings(HostVersion, "9.0"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewRtd.MyRTDServer.vcproj");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewRtd.MyRTDServer.vcxproj.filters");
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, newProjectName + ".vcxproj.filters"), tmpStrBuffer, Encoding.UTF8);

                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewRtd.MyRTDServer.vcxproj");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewRtd.RTDServerModule_2003.cpp");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewRtd.RTDServerModule.cpp");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "RTDServerModule.cpp"), tmpStrBuffer, Encoding.UTF8);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewRtd.RTDServerModule_2003.h");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewRtd.RTDServerModule.h");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "RTDServerModule.h"), tmpStrBuffer, Encoding.UTF8);
                                }
                                break;
                            // Smart tags write two .cpp/.h pairs, SmartTagModule and SmartTagImpl,
                            // each with a "7.1" variant and all processed under the
                            // "SmartTagModule" name.
                            case OBDELIXNewProjectType.SmartTags:
                                {
                                    string AddinxName = string.Empty;
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        AddinxName = "ObroVik.SmartTag";
                                    }
                                    else
                                    {
                                        AddinxName = "ObroVik.SmartTag.2005";
                                    }

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.MySmartTag_2003.vcproj");
                                    }
                                    else if (Utilities.CompareOBDELIXStrings(HostVersion, "8.0") || Utilities.CompareOBDELIXStrings(HostVersion, "9.0"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.MySmartTag.vcproj");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.MySmartTag.vcxproj.filters");
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, newProjectName + ".vcxproj.filters"), tmpStrBuffer, Encoding.UTF8);

                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.MySmartTag.vcxproj");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.SmartTagModule_2003.cpp");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.SmartTagModule.cpp");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "SmartTagModule.cpp"), tmpStrBuffer, Encoding.UTF8);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.SmartTagModule_2003.h");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.SmartTagModule.h");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "SmartTagModule.h"), tmpStrBuffer, Encoding.UTF8);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.SmartTagImpl_2003.cpp");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.SmartTagImpl.cpp");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "SmartTagImpl.cpp"), tmpStrBuffer, Encoding.UTF8);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.SmartTagImpl_2003.h");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewSmartTag.SmartTagImpl.h");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "SmartTagImpl.h"), tmpStrBuffer, Encoding.UTF8);
                                }
                                break;
                            // XLL add-ins suffix the loader names, use one AddinxName, and put
                            // "7.1", "8.0" and "9.0" on the .vcproj template. Their .cpp and .h
                            // files have no "7.1" variant.
                            case OBDELIXNewProjectType.XLLAddin:
                                {
                                    tmpObdelixLoader = tmpObdelixLoader + "." + newProjectName;
                                    tmpObdelixLoader64 = tmpObdelixLoader64 + "." + newProjectName;

                                    string AddinxName = "ObroVik.MSO.2005";

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1") ||
                                        Utilities.CompareOBDELIXStrings(HostVersion, "8.0") || Utilities.CompareOBDELIXStrings(HostVersion, "9.0"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewXll.MyXLLAddin.vcproj");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewXll.MyXLLAddin.vcxproj.filters");
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, newProjectName + ".vcxproj.filters"), tmpStrBuffer, Encoding.UTF8);

                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewXll.MyXLLAddin.vcxproj");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewXll.XLLModule.cpp");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "XLLModule.cpp"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Cpp.NewXll.XLLModule.h");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "XLLModule.h"), tmpStrBuffer, Encoding.UTF8);
                                }
                                break;
                        }

                        // AssemblyInfo.cpp and Stdafx.cpp are written for every project kind,
                        // processed with an empty AddinxName and the "AddinModule" name. Stdafx.h
                        // is saved as embedded, without processing.
                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.cpp");
                        ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                            string.Empty, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                        Utilities.SaveItem(Path.Combine(newProjectLocation, "AssemblyInfo.cpp"), tmpStrBuffer, Encoding.UTF8);

                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.Stdafx.cpp");
                        ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                            string.Empty, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                        Utilities.SaveItem(Path.Combine(newProjectLocation, "Stdafx.cpp"), tmpStrBuffer, Encoding.UTF8);

                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.Stdafx.h");
                        Utilities.SaveItem(Path.Combine(newProjectLocation, "Stdafx.h"), tmpStrBuffer, Encoding.UTF8);

                        string loadersDirPath = Path.Combine(newProjectLocation, "Loader");

                        if (!Directory.Exists(loadersDirPath))
                        {
                            Directory.CreateDirectory(loadersDirPath);
                        }

                        // The C++ branch copies the same two loader files into Loader as the other
                        // branches, with the same no-overwrite behaviour.
                        File.Copy(Path.Combine(obdelixBin, @"..\Redistributables\adxloader.dll"),
                            Path.Combine(newProjectLocation, @"Loader\" + tmpObdelixLoader + ".dll"));

                        File.Copy(Path.Combine(obdelixBin, @"..\Redistributables\adxloader64.dll"),
                            Path.Combine(newProjectLocation, @"Loader\" + tmpObdelixLoader64 + ".dll"));


                        // The manifest is written after both loader copies succeed, in the same
                        // Loader folder.
                        CreateLoaderManifest(loadersDirPath, newProjectName, prjType, cdiUsedPIAs);

                        // This is the same guarded AddFromFile as in the other branches; again the
                        // else binds to this braceless if.
                        if (GetMajorVSVersion() >= WM_PAINT)
                            try
                            {
                                newDTEProj = currentSolution.AddFromFile(appFile, exclusiveProject);
                            }
                            catch (Exception)
                            {
                                System.Windows.Forms.MessageBox.Show(this, "The project can't be created. Make sure you have .NET desktop development package installed in Visual Studio.", "ObroVik for Microsoft Office and .NET", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                                return wizardResult.wizardResultFailure;
                            }
                        else newDTEProj = currentSolution.AddFromFile(appFile, exclusiveProject);

                        // For "7.1", "8.0" and "9.0" the solution is just saved. On other hosts an
                        // exclusive project is saved, closed and reopened from solutionFile. A
                        // non-exclusive project on these hosts is not saved here.
                        if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1") ||
                            Utilities.CompareOBDELIXStrings(HostVersion, "8.0") || Utilities.CompareOBDELIXStrings(HostVersion, "9.0"))
                        {
                            SaveSolutionSafely(currentSolution, solutionFile);
                        }
                        else if (exclusiveProject)
                        {
                            SaveSolutionSafely(currentSolution, solutionFile);
                            // Close(false) closes without saving again and relies on the save just
                            // made. Open then reloads the solution from the captured solutionFile.
                            currentSolution.Close(false);
                            currentSolution.Open(solutionFile);
                            // An exclusive project was placed in a freshly created solution, so
                            // the first project of the reopened solution is the new one.
                            // newDTEProj is refreshed so the start-program and item-opening steps
                            // below work on the reloaded project.
                            newDTEProj = currentSolution.Projects.Item(1);
                        }
                    }
                    else if (wizUI.JSharp.Checked)
                    {
                        // The J# branch follows the C# layout with .jsl templates, putting
                        // AssemblyInfo.jsl under Properties on hosts other than "7.1". Its kinds
                        // have no designer files.
                        cdiProjectLang = DallaRenLang.JSharp;

                        string tmpObdelixLoader = "adxloader";
                        string tmpObdelixLoader64 = "adxloader64";
                        string appFile = Path.Combine(newProjectLocation, newProjectName + ".vjsproj");

                        if (!Utilities.CompareOBDELIXStrings(HostVersion, "7.1") &&
                            !Directory.Exists(Path.Combine(newProjectLocation, "Properties")))
                        {
                            // Properties holds AssemblyInfo.jsl on hosts other than "7.1", so it
                            // is created before any template is saved.
                            Directory.CreateDirectory(Path.Combine(newProjectLocation, "Properties"));
                        }

                        // HostAccess.jsl is the J# counterpart of the host access template and is
                        // passed to every template call here.
                        string hostAccessTemplate = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.HostAccess.jsl");
                        string tmpStrBuffer;

                        switch (prjType)
                        {
                            case OBDELIXNewProjectType.Addin:
                                {
                                    string AddinxName = string.Empty;
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        AddinxName = "ObroVik.MSO";
                                    }
                                    else
                                    {
                                        AddinxName = "ObroVik.MSO.2005";
                                    }

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.JSharp.NewAddin.MyAddin_2003.vjsproj");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.JSharp.NewAddin.MyAddin.vjsproj");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.JSharp.NewAddin.AddinModule.jsl");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "AddinModule.jsl"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.jsl");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, "AssemblyInfo.jsl"), tmpStrBuffer, Encoding.UTF8);
                                    }
                                    else
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.jsl"),
                                            tmpStrBuffer, Encoding.UTF8);
                                    }
                                }
                                break;
                            case OBDELIXNewProjectType.RTDServer:
                                {
                                    string AddinxName = string.Empty;
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        AddinxName = "ObroVik.RTD";
                                    }
                                    else
                                    {
                                        AddinxName = "ObroVik.RTD.2005";
                                    }

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.JSharp.NewRtd.MyRTDServer_2003.vjsproj");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.JSharp.NewRtd.MyRTDServer.vjsproj");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.JSharp.NewRtd.RTDServerModule.jsl");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "RTDServerModule.jsl"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.jsl");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, "AssemblyInfo.jsl"), tmpStrBuffer, Encoding.UTF8);
                                    }
                                    else
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.jsl"),
                                            tmpStrBuffer, Encoding.UTF8);
                                    }
                                }
                                break;
                            case OBDELIXNewProjectType.SmartTags:
                                {
                                    string AddinxName = string.Empty;
                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        AddinxName = "ObroVik.SmartTag";
                                    }
                                    else
                                    {
                                        AddinxName = "ObroVik.SmartTag.2005";
                                    }

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.JSharp.NewSmartTag.MySmartTag_2003.vjsproj");
                                    }
                                    else
                                    {
                                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.JSharp.NewSmartTag.MySmartTag.vjsproj");
                                    }

                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.JSharp.NewSmartTag.SmartTagModule.jsl");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "SmartTagModule.jsl"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.JSharp.NewSmartTag.SmartTagImpl.jsl");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "SmartTagImpl.jsl"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.jsl");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1"))
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, "AssemblyInfo.jsl"), tmpStrBuffer, Encoding.UTF8);
                                    }
                                    else
                                    {
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.jsl"),
                                            tmpStrBuffer, Encoding.UTF8);
                                    }
                                }
                                break;
                            case OBDELIXNewProjectType.XLLAddin:
                                {
                                    // J# XLL add-ins also suffix both loader names with the
                                    // project name.
                                    tmpObdelixLoader = tmpObdelixLoader + "." + newProjectName;
                                    tmpObdelixLoader64 = tmpObdelixLoader64 + "." + newProjectName;

                                    string AddinxName = "ObroVik.MSO.2005";

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.JSharp.NewXll.MyXLLAddin.vjsproj");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.JSharp.NewXll.XLLModule.jsl");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "XLLModule.jsl"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.jsl");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.jsl"),
                                        tmpStrBuffer, Encoding.UTF8);
                                }
                                break;
                        }

                        string loadersDirPath = Path.Combine(newProjectLocation, "Loader");

                        if (!Directory.Exists(loadersDirPath))
                        {
                            Directory.CreateDirectory(loadersDirPath);
                        }

                        File.Copy(Path.Combine(obdelixBin, @"..\Redistributables\adxloader.dll"),
                            Path.Combine(newProjectLocation, @"Loader\" + tmpObdelixLoader + ".dll"));
                        File.Copy(Path.Combine(obdelixBin, @"..\Redistributables\adxloader64.dll"),
                            Path.Combine(newProjectLocation, @"Loader\" + tmpObdelixLoader64 + ".dll"));

                        CreateLoaderManifest(loadersDirPath, newProjectName, prjType, cdiUsedPIAs);

                        // This is the same guarded AddFromFile as in the C# branch, with braces
                        // here.
                        if (GetMajorVSVersion() >= WM_PAINT)
                        {
                            try
                            {
                                newDTEProj = currentSolution.AddFromFile(appFile, exclusiveProject);
                            }
                            catch (Exception)
                            {
                                System.Windows.Forms.MessageBox.Show(this, "The project can't be created. Make sure you have .NET desktop development package installed in Visual Studio.", "ObroVik for Microsoft Office and .NET", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                                return wizardResult.wizardResultFailure;
                            }
                        }
                        else newDTEProj = currentSolution.AddFromFile(appFile, exclusiveProject);
                        SaveSolutionSafely(currentSolution, solutionFile);
                    }
                    else if (wizUI.Chrome.Checked)
                    {
                        // The Chrome branch writes .oxygene project files and .pas sources. It has
                        // no "7.1" variants, so its AddinxName values are fixed and
                        // AssemblyInfo.pas always goes into Properties.
                        cdiProjectLang = DallaRenLang.Chrome;

                        string tmpObdelixLoader = "adxloader";
                        string tmpObdelixLoader64 = "adxloader64";
                        string appFile = Path.Combine(newProjectLocation, newProjectName + ".oxygene");
                        // Properties receives AssemblyInfo.pas, Resources.resx and
                        // Settings.settings in this branch.
                        if (!Utilities.CompareOBDELIXStrings(HostVersion, "7.1") &&
                            !Directory.Exists(Path.Combine(newProjectLocation, "Properties")))
                        {
                            Directory.CreateDirectory(Path.Combine(newProjectLocation, "Properties"));
                        }

                        // HostAccess.pas is the Chrome counterpart of the host access template and
                        // is passed to every template call here.
                        string hostAccessTemplate = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.HostAccess.pas");
                        string tmpStrBuffer;

                        switch (prjType)
                        {
                            case OBDELIXNewProjectType.Addin:
                                {
                                    string AddinxName = "ObroVik.MSO.2005";

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Prizm.NewAddin.MyAddin.oxygene");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Prizm.NewAddin.AddinModule.pas");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "AddinModule.pas"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.pas");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "AddinModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.pas"),
                                        tmpStrBuffer, Encoding.UTF8);
                                }
                                break;
                            case OBDELIXNewProjectType.RTDServer:
                                {
                                    string AddinxName = "ObroVik.RTD.2005";

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Prizm.NewRtd.MyRTDServer.oxygene");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Prizm.NewRtd.RTDServerModule.pas");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "RTDServerModule.pas"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.pas");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "RTDServerModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.pas"),
                                        tmpStrBuffer, Encoding.UTF8);
                                }
                                break;
                            case OBDELIXNewProjectType.SmartTags:
                                {
                                    string AddinxName = "ObroVik.SmartTag.2005";

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Prizm.NewSmartTag.MySmartTag.oxygene");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Prizm.NewSmartTag.SmartTagModule.pas");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "SmartTagModule.pas"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Prizm.NewSmartTag.SmartTagImpl.pas");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "SmartTagImpl.pas"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.pas");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "SmartTagModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.pas"),
                                        tmpStrBuffer, Encoding.UTF8);
                                }
                                break;
                            case OBDELIXNewProjectType.XLLAddin:
                                {
                                    // Chrome XLL add-ins also suffix both loader names with the
                                    // project name.
                                    tmpObdelixLoader = tmpObdelixLoader + "." + newProjectName;
                                    tmpObdelixLoader64 = tmpObdelixLoader64 + "." + newProjectName;

                                    string AddinxName = "ObroVik.MSO.2005";

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Prizm.NewXll.MyXLLAddin.oxygene");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(appFile, tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Prizm.NewXll.XLLModule.pas");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "XLLModule.pas"), tmpStrBuffer, Encoding.UTF8);

                                    tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.AssemblyInfo.pas");
                                    ProcessTemplate(cdiProjectLang, runtimeVersion, HostVersion, targetApplications, "XLLModule", newSNKFile, copiedInteropPaths,
                                        AddinxName, hostAccessTemplate, cdiUsedPIAs, ref tmpStrBuffer);

                                    Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\AssemblyInfo.pas"),
                                        tmpStrBuffer, Encoding.UTF8);
                                }
                                break;
                        }

                        // Every Chrome project also gets Resources.resx, from the Resources.dat
                        // template, and Settings.settings under Properties, both copied without
                        // processing.
                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.Resources.dat");
                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\Resources.resx"), tmpStrBuffer, Encoding.UTF8);

                        tmpStrBuffer = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.Settings.settings");
                        Utilities.SaveItem(Path.Combine(newProjectLocation, @"Properties\Settings.settings"), tmpStrBuffer, Encoding.UTF8);

                        string loadersDirPath = Path.Combine(newProjectLocation, "Loader");

                        if (!Directory.Exists(loadersDirPath))
                        {
                            Directory.CreateDirectory(loadersDirPath);
                        }

                        File.Copy(Path.Combine(obdelixBin, @"..\Redistributables\adxloader.dll"),
                            Path.Combine(newProjectLocation, @"Loader\" + tmpObdelixLoader + ".dll"));

                        File.Copy(Path.Combine(obdelixBin, @"..\Redistributables\adxloader64.dll"),
                            Path.Combine(newProjectLocation, @"Loader\" + tmpObdelixLoader64 + ".dll"));

                        CreateLoaderManifest(loadersDirPath, newProjectName, prjType, cdiUsedPIAs);

                        // This is the same guarded AddFromFile as the other branches; the else
                        // binds to this braceless if.
                        if (GetMajorVSVersion() >= WM_PAINT)
                            try
                            {
                                newDTEProj = currentSolution.AddFromFile(appFile, exclusiveProject);
                            }
                            catch (Exception)
                            {
                                System.Windows.Forms.MessageBox.Show(this, "The project can't be created. Make sure you have .NET desktop development package installed in Visual Studio.", "ObroVik for Microsoft Office and .NET", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                                return wizardResult.wizardResultFailure;
                            }
                        else newDTEProj = currentSolution.AddFromFile(appFile, exclusiveProject);
                        SaveSolutionSafely(currentSolution, solutionFile);
                    }

                    // The first open window whose object implements IVsdFileSystemEditor is closed
                    // with its changes saved. The loop stops there, so at most one such window is
                    // closed. DTE window indexes start at 1.
                    EnvDTE.Window tmpStartPageWnd = null;
                    for (int i = 1; i <= ((EnvDTE._DTE)application).Windows.Count; i++)
                    {
                        // Count is re-read on each pass, so the bound reflects the current window
                        // collection.
                        tmpStartPageWnd = ((EnvDTE._DTE)application).Windows.Item(i);
                        if (tmpStartPageWnd.Object is ObroVik.Projects.Common.IVsdFileSystemEditor)
                        {
                            tmpStartPageWnd.Close(vsSaveChanges.vsSaveChangesYes);
                            break;
                        }
                    }

                    // Solution Explorer is made visible and activated so the new project is on
                    // screen.
                    EnvDTE.Window tmpDocPrWindow = ((EnvDTE._DTE)application).Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer);
                    tmpDocPrWindow.Visible = true;
                    tmpDocPrWindow.Activate();

                    // These locals hold the module name to open, and the process name and host
                    // path used as the start program.
                    ProjectItem tmpItem = null;
                    EnvDTE.ProjectItems tmpItems = null;
                    string classNameFile = string.Empty;
                    string processName = null;
                    string appName = null;

                    // Chrome projects skip this step, so classNameFile stays empty and no start
                    // program is set.
                    if (cdiProjectLang != DallaRenLang.Chrome)
                    {
                        switch (prjType)
                        {
                            // For COM add-ins the start program is the first selected application
                            // whose host is found, tested in a fixed order from Excel to OneNote.
                            // processName is overwritten each time a flag is tested, and appName
                            // is filled by the first successful lookup. Once appName is non-empty,
                            // the later tests are skipped.
                            case OBDELIXNewProjectType.Addin:
                                classNameFile = "AddinModule";
                                // With no target applications only the module name is set, and no
                                // start program is configured.
                                if (targetApplications == TargetApplications.ohaUnknown)
                                {
                                    break;
                                }

                                if ((targetApplications & TargetApplications.ohaExcel) > 0 && string.IsNullOrEmpty(appName))
                                {
                                    // processName is set before the lookup, so when the lookup
                                    // succeeds it names the host just found.
                                    processName = "Excel.exe";
                                    Utilities.IsValidHostInstalled("{00020813-0000-0000-C000-000000000046}", ref appName); // excel
                                }
                                if ((targetApplications & TargetApplications.ohaWord) > 0 && string.IsNullOrEmpty(appName))
                                {
                                    processName = "WinWord.exe";
                                    Utilities.IsValidHostInstalled("{00020905-0000-0000-C000-000000000046}", ref appName); // word
                                }
                                if ((targetApplications & TargetApplications.ohaOutlook) > 0 && string.IsNullOrEmpty(appName))
                                {
                                    processName = "Outlook.exe";
                                    Utilities.IsValidHostInstalled("{00062FFF-0000-0000-C000-000000000046}", ref appName); // outlook
                                }
                                if ((targetApplications & TargetApplications.ohaPowerPoint) > 0 && string.IsNullOrEmpty(appName))
                                {
                                    processName = "PowerPnt.exe";
                                    Utilities.IsValidHostInstalled("{91493440-5A91-11CF-8700-00AA0060263B}", ref appName); // powerpoint
                                }
                                if ((targetApplications & TargetApplications.ohaAccess) > 0 && string.IsNullOrEmpty(appName))
                                {
                                    processName = "MSAccess.exe";
                                    Utilities.IsValidHostInstalled("{4AFFC9A0-5F99-101B-AF4E-00AA003F0F07}", ref appName); // access
                                }
                                if ((targetApplications & TargetApplications.ohaMSProject) > 0 && string.IsNullOrEmpty(appName))
                                {
                                    processName = "WinProj.exe";
                                    Utilities.IsValidHostInstalled("{A7107640-94DF-1068-855E-00DD01075445}", ref appName); // msproject
                                }
                                if ((targetApplications & TargetApplications.ohaMSFrontPage) > 0 && string.IsNullOrEmpty(appName))
                                {
                                    processName = "FrontPg.exe";
                                    Utilities.IsValidHostInstalled("{3824BCD5-7042-11CE-8E17-0020AF9F9648}", ref appName); // frontpage
                                }
                                if ((targetApplications & TargetApplications.ohaMapPoint) > 0 && string.IsNullOrEmpty(appName))
                                {
                                    processName = "MapPoint.exe";
                                    Utilities.IsValidHostInstalled("{15A40120-24D2-4FDB-8155-5F65FCE7017F}", ref appName); // mappoint
                                }
                                if ((targetApplications & TargetApplications.ohaVisio) > 0 && string.IsNullOrEmpty(appName))
                                {
                                    processName = "Visio.exe";
                                    Utilities.IsValidHostInstalled("{00021A98-0000-0000-C000-000000000046}", ref appName); // visio
                                }
                                if ((targetApplications & TargetApplications.ohaPublisher) > 0 && string.IsNullOrEmpty(appName))
                                {
                                    processName = "MSPub.exe";
                                    Utilities.IsValidHostInstalled("{0002123C-0000-0000-C000-000000000046}", ref appName); // publisher
                                }
                                if ((targetApplications & TargetApplications.ohaInfoPath) > 0 && string.IsNullOrEmpty(appName))
                                {
                                    processName = "InfoPath.exe";
                                    // InfoPath is tried under two class GUIDs; the second lookup
                                    // runs only when the first returns false.
                                    if (!Utilities.IsValidHostInstalled("{FD34A360-115F-43CA-8D6F-BBD45FD6F828}", ref appName)) // infopath 11
                                    {
                                        Utilities.IsValidHostInstalled("{FD34A370-115F-43CA-8D6F-BBD45FD6F828}", ref appName); // infopath 12
                                    }
                                }
                                if ((targetApplications & TargetApplications.ohaOneNote) > 0 && string.IsNullOrEmpty(appName))
                                {
                                    processName = "OneNote.exe";
                                    Utilities.IsValidHostInstalled("{0EA692EE-BB50-4E3C-AEF0-356D91732725}", ref appName); // onenote
                                }
                                // Only the folder of the registered host path is kept and joined
                                // with processName. A lookup giving C:\Apps\Office\excel.exe
                                // becomes C:\Apps\Office\Excel.exe. If no lookup succeeded,
                                // appName stays empty and the project keeps its default start
                                // settings.
                                if (!string.IsNullOrEmpty(appName))
                                {
                                    appName = Path.Combine(Path.GetDirectoryName(appName), processName);
                                    // SetStartExternalProgram receives the project and the full
                                    // host path.
                                    this.SetStartExternalProgram(newDTEProj, appName);
                                }
                                break;
                            // RTD servers always start Excel and smart tags always start Word when
                            // the host is found, regardless of the selected application flags.
                            case OBDELIXNewProjectType.RTDServer:
                                classNameFile = "RTDServerModule";
                                Utilities.IsValidHostInstalled("{00020813-0000-0000-C000-000000000046}", ref appName); // excel
                                if (!string.IsNullOrEmpty(appName))
                                {
                                    appName = Path.Combine(Path.GetDirectoryName(appName), "Excel.exe");
                                    this.SetStartExternalProgram(newDTEProj, appName);
                                }
                                break;
                            case OBDELIXNewProjectType.SmartTags:
                                classNameFile = "SmartTagModule";
                                Utilities.IsValidHostInstalled("{00020905-0000-0000-C000-000000000046}", ref appName); // word
                                if (!string.IsNullOrEmpty(appName))
                                {
                                    appName = Path.Combine(Path.GetDirectoryName(appName), "WinWord.exe");
                                    this.SetStartExternalProgram(newDTEProj, appName);
                                }
                                break;
                            // XLL add-ins also start Excel when it is found.
                            case OBDELIXNewProjectType.XLLAddin:
                                {
                                    classNameFile = "XLLModule";
                                    Utilities.IsValidHostInstalled("{00020813-0000-0000-C000-000000000046}", ref appName); // excel
                                    if (!string.IsNullOrEmpty(appName))
                                    {
                                        appName = Path.Combine(Path.GetDirectoryName(appName), "Excel.exe");
                                        this.SetStartExternalProgram(newDTEProj, appName);
                                    }
                                }
                                break;
                        }
                    }

                    // The module item is searched among the top-level project items, comparing
                    // names without extension, so "AddinModule.cs" matches "AddinModule". Hosts
                    // "7.1" to "10.0" open it in the designer at once. Newer hosts store it in
                    // autoOpenItem and enable itemDesignerTimer so it is opened later. The break
                    // ends the whole search at the first match.
                    if (newDTEProj.ProjectItems != null)
                    {
                        for (int i = 1; i <= newDTEProj.ProjectItems.Count; i++)
                        {
                            // tmpItem keeps the current top-level item so its children can be
                            // searched when the name does not match.
                            tmpItem = newDTEProj.ProjectItems.Item(i);
                            if (Utilities.CompareOBDELIXStrings(Path.GetFileNameWithoutExtension(newDTEProj.ProjectItems.Item(i).Name), classNameFile))
                            {
                                if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1") ||
                                    Utilities.CompareOBDELIXStrings(HostVersion, "8.0") ||
                                    Utilities.CompareOBDELIXStrings(HostVersion, "9.0") ||
                                    Utilities.CompareOBDELIXStrings(HostVersion, "10.0"))
                                {
                                    // Open with the designer view kind returns a window, which is
                                    // activated immediately.
                                    newDTEProj.ProjectItems.Item(i).Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                                }
                                else
                                {
                                    // The item and the timer are fields, so the deferred open
                                    // happens after this method has returned.
                                    autoOpenItem = newDTEProj.ProjectItems.Item(i);
                                    itemDesignerTimer.Enabled = true;
                                }
                                break;
                            }

                            // When a top-level item does not match, its children are searched for
                            // the header "<module>.h", e.g. "XLLModule.h", as written by the C++
                            // branch.
                            tmpItems = tmpItem.ProjectItems;
                            if (tmpItems != null)
                            {
                                if (tmpItems.Count > 0)
                                {
                                    for (int j = 1; j <= tmpItems.Count; j++)
                                    {
                                        if (Utilities.CompareOBDELIXStrings(tmpItems.Item(j).Name, classNameFile + ".h"))
                                        {
                                            // A nested header opens in the designer on hosts "7.1"
                                            // to "10.0", is deferred through autoOpenItem and the
                                            // timer on "11.0", and opens in the code view on any
                                            // newer host. The break below ends only the inner
                                            // loop, so the outer loop keeps checking the remaining
                                            // top-level items.
                                            if (Utilities.CompareOBDELIXStrings(HostVersion, "7.1") ||
                                                Utilities.CompareOBDELIXStrings(HostVersion, "8.0") ||
                                                Utilities.CompareOBDELIXStrings(HostVersion, "9.0") ||
                                                Utilities.CompareOBDELIXStrings(HostVersion, "10.0"))
                                            {
                                                tmpItems.Item(j).Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                                            }
                                            else
                                            {
                                                if (Utilities.CompareOBDELIXStrings(HostVersion, "11.0"))
                                                {
                                                    autoOpenItem = tmpItems.Item(j);
                                                    itemDesignerTimer.Enabled = true;
                                                }
                                                else
                                                {
                                                    tmpItems.Item(j).Open(EnvDTE.Constants.vsViewKindCode).Activate();
                                                }

                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Success is returned once the project is added and its module has been opened
                    // or queued, even if setup errors were logged earlier.
                    return wizardResult.wizardResultSuccess;

                case System.Windows.Forms.DialogResult.Retry:
                    // Retry means the user went back. No files have been written at this point,
                    // because only the OK case touches the disk.
                    return wizardResult.wizardResultBackOut;

                case System.Windows.Forms.DialogResult.Cancel:
                    // Cancel, including the case where no dialog was shown, creates nothing.
                    return wizardResult.wizardResultCancel;

                default:
                    // Any other dialog result is reported as a failure without creating files.
                    return wizardResult.wizardResultFailure;
            }
        }
    }
}
