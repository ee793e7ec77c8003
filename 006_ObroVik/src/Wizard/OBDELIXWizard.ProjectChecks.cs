/*
 * Checks and prepares Visual Studio projects for the wizard in two ways: it looks on disk for a
 * Loader folder beside the project file, and it reads the project's reference list through
 * late-bound reflection calls on the DTE project object. The Loader checks share one pattern: find
 * the folder, require adxloader.dll.manifest, and on any failure show a warning box and return
 * false. The reference checks walk the References collection. If any late-bound call throws, they
 * save the solution and search a list from Projects.Common.Utilities.GetReferenceList instead.
 * CheckExcelSupport calls CheckReference to decide whether Excel interop assemblies must be copied
 * and referenced.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;


#pragma warning disable 649
namespace ObroVik.Wizard {
	public partial class OBDELIXWizard : IDTWizard, IWin32Window
	{
        /// <summary>
        /// Returns true only after three checks pass: the manifest exists, the manifest yields a
        /// non-empty assembly name, and one of the two loader DLL names exists. Only then does
        /// RenameLoader run, once for the 32-bit base name and once for the 64-bit one, and both
        /// runs get the same assembly name.
        /// </summary>
        private bool ConvertToXllProject(EnvDTE.ProjectItems projectItems)
        {
            // The Loader folder is found relative to the project file, e.g.
            // C:\Src\MyAddin\MyAddin.csproj gives C:\Src\MyAddin\Loader.
            string loaderDir = Path.Combine(Path.GetDirectoryName(projectItems.ContainingProject.FullName), "Loader");
            if (!File.Exists(Path.Combine(loaderDir, "adxloader.dll.manifest")))
            {
                MessageBox.Show(this, "The wrong project type.", "ObroVik for Microsoft Office and .NET",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // An empty name sends control to the else branch as a wrong project type. With a name
            // such as "MyAddin", the check below also accepts Loader\adxloader.MyAddin.dll.
            string assemblyName = GetAssemblyNameFromManifest(Path.Combine(loaderDir, "adxloader.dll.manifest"));
            if (assemblyName != String.Empty)
            {
                // Either DLL name is enough. The check fails only when both are missing.
                if (!File.Exists(Path.Combine(loaderDir, "adxloader.dll")) &&
                    !File.Exists(Path.Combine(loaderDir, "adxloader." + assemblyName + ".dll")))
                {
                    MessageBox.Show(this, "The wrong project type.", "ObroVik for Microsoft Office and .NET",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            else
            {
                MessageBox.Show(this, "The wrong project type.", "ObroVik for Microsoft Office and .NET",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            RenameLoader("adxloader", loaderDir, assemblyName, projectItems);
            RenameLoader("adxloader64", loaderDir, assemblyName, projectItems);
            return true;
        }
        /// <summary>
        /// Reads the PIA version from the loader manifest and makes sure the project references the
        /// matching Excel interop, copying and adding one if needed. It returns false only when the
        /// manifest is missing or yields Unknown. Errors while copying or adding interops only show
        /// a warning, and the method still returns true.
        /// </summary>
        private bool CheckExcelSupport(DallaRenLang lang, 
            EnvDTE.ProjectItems projectItems, out SupportedOfficeVersion officeVersion, out ArrayList interops)
        {
            // The out parameters are set first, so the early-return paths hand back Unknown and
            // null.
            officeVersion = SupportedOfficeVersion.Unknown;
            interops = null;
            string loaderDir = Path.Combine(Path.GetDirectoryName(projectItems.ContainingProject.FullName), "Loader");
            if (!File.Exists(Path.Combine(loaderDir, "adxloader.dll.manifest")))
            {
                MessageBox.Show(this, "The wrong project type.", "ObroVik for Microsoft Office and .NET",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            officeVersion = GetPIAsVersionFromManifest(Path.Combine(loaderDir, "adxloader.dll.manifest"));
            if (officeVersion != SupportedOfficeVersion.Unknown)
            {
                string interopName = "Interop.Excel.dll";
                // Versions whose enum value is above zero look for the PIA file name. Any other
                // value keeps the version-neutral Interop.Excel.dll.
                if (officeVersion > 0)
                    interopName = "Microsoft.Office.Interop.Excel.dll";

                // CheckReference matches by name prefix. When it finds the reference in the
                // fallback list rather than through DTE, it returns true but leaves interops
                // empty.
                if (!CheckReference(projectItems.ContainingProject, interopName, out interops))
                {
                    string[] originalNames;
                    string[] fileNames;
                    // The Common version has no original-name list and copies under the neutral
                    // name. Other versions index Excel_PIANames with (int)officeVersion - 1, so
                    // enum value 1 reads element 0, and the same offset goes to CopyInterops.
                    if (officeVersion == SupportedOfficeVersion.Common)
                    {
                        originalNames = new string[] { };
                        fileNames = new string[] { "Interop.Excel.dll" };
                    }
                    else
                    {
                        originalNames = new string[] { Projects.Common.OBDELIXConstants.Excel_PIANames[(int)officeVersion - 1] };
                        fileNames = new string[] { "Microsoft.Office.Interop.Excel.dll" };
                    }
                    try
                    {
                        interops = Projects.Common.Utilities.CopyInterops(Path.GetDirectoryName(projectItems.ContainingProject.FullName), Projects.Common.Utilities.GetOBDELIXProductBinDirectory(), 
                            (int)officeVersion - 1, originalNames, fileNames);

                        object references = null;
                        object obj = projectItems.ContainingProject.Object;
                        // The References property is fetched by name from the project's
                        // language-specific object, not through a typed interface.
                        references = obj.GetType().InvokeMember("References",
                            BindingFlags.GetProperty, null, obj, null);
                        if (references != null)
                        {
                            // Only the first path returned by CopyInterops becomes a reference. An
                            // empty list throws here and ends in the catch below.
                            object reference = references.GetType().InvokeMember("Add",
                                BindingFlags.InvokeMethod, null, references, new object[] { (string)interops[0] });
                            // EmbedInteropTypes is set to false only for C# and VB projects. Other
                            // languages keep whatever Add produced.
                            if (lang == DallaRenLang.CSharp || lang == DallaRenLang.VB)
                            {
                                reference.GetType().InvokeMember("EmbedInteropTypes",
                                    BindingFlags.SetProperty, null, reference, new object[] { false });
                            }
                        }
                    }
                    catch (Exception) {
                        // Any exception from copying or adding is reported here and not rethrown,
                        // so the method still returns true.
                        MessageBox.Show(this, @"The wizard fired an exception when creating interop assemblies for the project."+ 
                            " Please try to add required interop assemblies later via the Add References dialog"+
                            " of the Visual Studio project. Or just choose Version-neutral interops in the Add New Project wizard.", "ObroVik for Microsoft Office and .NET",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            else
            {
                MessageBox.Show(this, "The wrong project type.", "ObroVik for Microsoft Office and .NET",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true only when the Loader folder and its manifest both exist. Otherwise it shows
        /// a warning and returns false.
        /// </summary>
        private bool CheckProjectType(EnvDTE.Project project)
        {
            bool res = false;
            var dir = Path.GetDirectoryName(project.FullName);
            if (Directory.Exists(Path.Combine(dir, "Loader")))
                if (File.Exists(Path.Combine(dir, "Loader\\adxloader.dll.manifest")))
                    res = true;
            if (!res)
            {
                MessageBox.Show(this, @"It is not allowable to add this item to a non ObroVik based project.",
                    "ObroVik for Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return res;
        }
        /// <summary>
        /// Looks for the product assembly that fits the project type and adds it when it is absent.
        /// A Deployment project must also reference System.Windows.Forms. After a scan through DTE
        /// it returns true, whether the references were already there or were just added. If a
        /// late-bound call throws, the fallback only searches and never adds, and it returns true
        /// only if a match is found. Otherwise it asks the user to verify the references and
        /// returns false.
        /// </summary>
        private bool CheckReferences(EnvDTE.Project project, OBDELIXNewProjectType projectType)
        {
            object references;
            bool error = false;
            // The expected-name list is filled on the first reference seen and is used only for
            // the final warning. If no reference was seen, it stays null and no warning is shown.
            string[] OBDELIXRefNames = null;
            bool r1 = false;
            bool r2 = false;

            try
            {
                object obj = project.Object;
                references = obj.GetType().InvokeMember("References",
                    BindingFlags.GetProperty, null, obj, null);
                if (references != null)
                {
                    String name;

                    object reference = null;
                    var RefEnum = references.GetType().InvokeMember("GetEnumerator",
                        BindingFlags.InvokeMethod, null, references, null) as IEnumerator;

                    while (RefEnum.MoveNext())
                    {
                        reference = RefEnum.Current;
                        if (reference != null)
                        {
                            name = (string)reference.GetType().InvokeMember("Name",
                                BindingFlags.GetProperty, null, reference, null);

                            // For each reference, a name containing the product string (index not
                            // -1) sets r1.
                            switch (projectType)
                            {
                                case OBDELIXNewProjectType.Addin:
                                    if (Projects.Common.Utilities.IndexOfOBDELIXString(name, "ObroVik.MSO") != -1)
                                        r1 = true;
                                    if (OBDELIXRefNames == null)
                                        OBDELIXRefNames = new string[] { "ObroVik.MSO.2005.dll" };
                                    break;
                                case OBDELIXNewProjectType.RTDServer:
                                    if (Projects.Common.Utilities.IndexOfOBDELIXString(name, "ObroVik.RTD") != -1)
                                        r1 = true;
                                    if (OBDELIXRefNames == null)
                                        OBDELIXRefNames = new string[] { "ObroVik.RTD.2005.dll" };
                                    break;
                                case OBDELIXNewProjectType.SmartTags:
                                    if (Projects.Common.Utilities.IndexOfOBDELIXString(name, "ObroVik.SmartTag") != -1)
                                        r1 = true;
                                    if (OBDELIXRefNames == null)
                                        OBDELIXRefNames = new string[] { "ObroVik.SmartTag.2005.dll" };
                                    break;
                                case OBDELIXNewProjectType.XLLAddin:
                                    if (Projects.Common.Utilities.IndexOfOBDELIXString(name, "ObroVik.MSO") != -1)
                                        r1 = true;
                                    if (OBDELIXRefNames == null)
                                        OBDELIXRefNames = new string[] { "ObroVik.MSO.2005.dll" };
                                    break;
                                case OBDELIXNewProjectType.Deployment:
                                    // Because of the else-if, one reference can set r1 or r2,
                                    // never both.
                                    if (Projects.Common.Utilities.IndexOfOBDELIXString(name, "ObroVik.Deployment") != -1)
                                        r1 = true;
                                    else if (Projects.Common.Utilities.IndexOfOBDELIXString(name, "System.Windows.Forms") != -1)
                                        r2 = true;
                                    if (OBDELIXRefNames == null)
                                        OBDELIXRefNames = new string[] { "System.Windows.Forms.dll", "ObroVik.Deployment.dll" };
                                    break;
                            }
                        }
                    }
                    if (!r1)
                    {
                        // Each of the five handled project types sets a path under the product bin
                        // directory. Any other type leaves fileName empty when it is passed to
                        // Add.
                        string fileName = string.Empty;
                        switch (projectType)
                        {
                            case OBDELIXNewProjectType.Addin:
                            case OBDELIXNewProjectType.XLLAddin:
                                fileName = Path.Combine(Projects.Common.Utilities.GetOBDELIXProductBinDirectory(), "ObroVik.MSO.2005.dll");
                                break;
                            case OBDELIXNewProjectType.RTDServer:
                                fileName = Path.Combine(Projects.Common.Utilities.GetOBDELIXProductBinDirectory(), "ObroVik.RTD.2005.dll");
                                break;
                            case OBDELIXNewProjectType.SmartTags:
                                fileName = Path.Combine(Projects.Common.Utilities.GetOBDELIXProductBinDirectory(), "ObroVik.SmartTag.2005.dll");
                                break;
                            case OBDELIXNewProjectType.Deployment:
                                fileName = Path.Combine(Projects.Common.Utilities.GetOBDELIXProductBinDirectory(), "ObroVik.Deployment.dll");
                                break;
                        }
                        object newReference = references.GetType().InvokeMember("Add",
                            BindingFlags.InvokeMethod, null, references, new object[] { fileName });
                        // The added product assembly is marked not to be copied to the output
                        // folder.
                        newReference.GetType().InvokeMember("CopyLocal",
                            BindingFlags.SetProperty, null, newReference, new object[] { false });
                        // SpecificVersion is cleared only when the project Kind differs from this
                        // GUID. Projects of that Kind keep the default.
                        if (!Projects.Common.Utilities.CompareOBDELIXStrings(project.Kind, "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}"))
                            newReference.GetType().InvokeMember("SpecificVersion",
                                BindingFlags.SetProperty, null, newReference, new object[] { false });
                    }
                    // System.Windows.Forms is added by bare file name, not by a bin-directory
                    // path.
                    if (projectType == OBDELIXNewProjectType.Deployment && !r2)
                    {
                        references.GetType().InvokeMember("Add",
                            BindingFlags.InvokeMethod, null, references, new object[] { "System.Windows.Forms.dll" });
                    }
                    // A true result here covers both references that were already present and
                    // references that were just added.
                    return true;
                }
            }
            catch
            {
                error = true;
            }
            // This block runs only after an exception. If References itself came back null, error
            // stays false, the names stay null, and the method returns false without a message.
            if (error)
            {
                // The solution is saved before the fallback reference list is read.
                SaveSolution();
                string fileName;
                foreach (string reference in Projects.Common.Utilities.GetReferenceList(project))
                {
                    // Fallback entries are handled as file paths, and each is compared by its file
                    // name without extension. In this path, Deployment looks only for
                    // ObroVik.Deployment and does not check System.Windows.Forms.
                    fileName = Path.GetFileNameWithoutExtension(reference);
                    switch (projectType)
                    {
                        case OBDELIXNewProjectType.Addin:
                            if (Projects.Common.Utilities.IndexOfOBDELIXString(fileName, "ObroVik.MSO") != -1)
                                r1 = true;
                            if (OBDELIXRefNames == null)
                                OBDELIXRefNames = new string[] { "ObroVik.MSO.2005.dll" };
                            break;
                        case OBDELIXNewProjectType.RTDServer:
                            if (Projects.Common.Utilities.IndexOfOBDELIXString(fileName, "ObroVik.RTD") != -1)
                                r1 = true;
                            if (OBDELIXRefNames == null)
                                OBDELIXRefNames = new string[] { "ObroVik.RTD.2005.dll" };
                            break;
                        case OBDELIXNewProjectType.SmartTags:
                            if (Projects.Common.Utilities.IndexOfOBDELIXString(fileName, "ObroVik.SmartTag") != -1)
                                r1 = true;
                            if (OBDELIXRefNames == null)
                                OBDELIXRefNames = new string[] { "ObroVik.SmartTag.2005.dll" };
                            break;
                        case OBDELIXNewProjectType.XLLAddin:
                            if (Projects.Common.Utilities.IndexOfOBDELIXString(fileName, "ObroVik.MSO") != -1)
                                r1 = true;
                            if (OBDELIXRefNames == null)
                                OBDELIXRefNames = new string[] { "ObroVik.MSO.2005.dll" };
                            break;
                        case OBDELIXNewProjectType.Deployment:
                            if (Projects.Common.Utilities.IndexOfOBDELIXString(fileName, "ObroVik.Deployment") != -1)
                                r1 = true;
                            if (OBDELIXRefNames == null)
                                OBDELIXRefNames = new string[] { "ObroVik.Deployment.dll" };
                            break;
                    }
                }
                // The fallback never adds references, so success here means the assembly was
                // already listed.
                if (r1)
                    return true;
            }
            if (OBDELIXRefNames != null)
            {
                // Two names appear only when the DTE loop set the Deployment pair before an
                // exception. The fallback never replaces a list that is already set. For example,
                // a throw on the second reference of a Deployment project keeps both names in the
                // warning.
                if (OBDELIXRefNames.Length > 1)
                {
                    MessageBox.Show(this, "The wizard can't check if the project refers '" + OBDELIXRefNames[0] + "' and '" + OBDELIXRefNames[1] + "' assemblies. Please verify if such assemblies are listed in the References section of the project.", "ObroVik for Microsoft Office and .NET",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    MessageBox.Show(this, "The wizard can't check if the project refers '" + OBDELIXRefNames[0] + "' assembly. Please verify if such assembly is listed in the References section of the project.", "ObroVik for Microsoft Office and .NET",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return false;
        }
        /// <summary>
        /// Looks for a reference whose name starts with fileName minus its extension. For example,
        /// "Microsoft.Office.Interop.Excel.dll" is matched as the prefix
        /// "Microsoft.Office.Interop.Excel". Through DTE the match ignores case, stops at the first
        /// hit and records that reference's Path in interops. The fallback after an exception uses
        /// the default StartsWith, which is culture-sensitive and case-sensitive, and it adds
        /// nothing to interops.
        /// </summary>
        private bool CheckReference(EnvDTE.Project project, string fileName, out ArrayList interops)
        {
            bool error = false;
            object references;
            bool result = false;
            // interops is never null on return, even when nothing matches or an exception occurs.
            interops = new ArrayList();

            // fileName is reassigned to the stem here, and both the DTE and fallback comparisons
            // use that stem.
            fileName = Path.GetFileNameWithoutExtension(fileName);
            try
            {
                object obj = project.Object;
                references = obj.GetType().InvokeMember("References",
                    BindingFlags.GetProperty, null, obj, null);
                if (references != null)
                {
                    object reference = null;
                    var RefEnum = references.GetType().InvokeMember("GetEnumerator",
                        BindingFlags.InvokeMethod, null, references, null) as IEnumerator;

                    while (RefEnum.MoveNext())
                    {
                        reference = RefEnum.Current;
                        if (reference != null)
                        {
                            if (((string)reference.GetType().InvokeMember("Name",
                                BindingFlags.GetProperty, null, reference, null))
                                .StartsWith(fileName, StringComparison.OrdinalIgnoreCase))
                            {
                                // Only the first matching reference is recorded, so interops holds
                                // at most one path.
                                interops.Add((string)reference.GetType().InvokeMember("Path",
                                    BindingFlags.GetProperty, null, reference, null));
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch 
            {
                error = true;
            }
            if (error)
            {
                SaveSolution();
                foreach (string reference in Projects.Common.Utilities.GetReferenceList(project))
                {
                    if (Path.GetFileNameWithoutExtension(reference).StartsWith(fileName))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
	}
}
#pragma warning restore 649
