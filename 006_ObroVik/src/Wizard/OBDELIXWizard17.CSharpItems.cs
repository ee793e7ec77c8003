/*
 * Adds a new C# item to a project by picking one of a fixed set of item kinds from the wizard name
 * in the first custom parameter. For each kind it checks the project's references, loads an
 * embedded template, runs it through ProcessItemTemplate with the app name, normalised module name
 * and root namespace, and then adds the file. Most kinds also get a .Designer file, built from a
 * shared designer template whose $InitializeProperties$ slot holds lines for that kind, and it is
 * added under the main item only after the main item succeeds. Excel, smart tag and XLL modules
 * have extra steps.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Security.Cryptography;
using EnvDTE;
using VSLangProj;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using ObroVik.Projects.Common;
using ObroVik.Projects.SolutionManagement;

namespace ObroVik.Wizard
{
	public partial class OBDELIXWizard17 : IDTWizard, IWin32Window
	{
        /// <summary>
        /// Returns the wizardResult of the last add step that ran, or failure when a check rejects
        /// the request. The kind is chosen by comparing the parameter with wizard-name strings
        /// through CompareOBDELIXStrings, so a new item kind needs its own branch here.
        /// </summary>
        private wizardResult AddItemToCSharpProject(string projectName, ProjectItems projectItems, string newItemLocation, string newItemName, string productInstallDirectory, bool runSilent, object[] customParams, string sdkRoot)
        {
            // The as-cast gives null instead of throwing when the parent of projectItems is not a
            // Project. Each branch adds its files through project.ProjectItems, so items land in
            // the project root rather than in projectItems itself; only the XLL branch reads
            // projectItems directly.
            Project project = projectItems.Parent as Project;
            // Only the first custom parameter is read. It is cast to string and trimmed, so
            // whitespace around the template's parameter does not affect the comparisons below.
            string customParam = ((string)customParams[0]).Trim();
            // The project-type check is skipped for the additional-module and ClickTwice kinds:
            // for those names one of the first two conditions is false, so the whole condition is
            // false and the method goes on even if CheckProjectType would reject the project. For
            // any other name, a false CheckProjectType returns failure before anything is loaded
            // or added.
            if (!ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ")
                && !ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = CLICKTWICEMODULEWIZ")
                && !CheckProjectType(project))
                return wizardResult.wizardResultFailure;

            // Path.GetFileName keeps only the last segment of the registry root, so "A\B\C" gives
            // "C". That segment is the appName passed to each ProcessItemTemplate call below.
            string appName = application.RegistryRoot;
            appName = Path.GetFileName(appName);

            // Shared scratch text for the designer property lines. Each branch that uses it starts
            // again with the "//" assignment, so nothing carries over from one kind to another.
            string s;
            // True when GetMajorVSVersion reports 11 or higher. It is passed only as the last
            // argument when a designer file is added, never for standalone items.
            var isCSharp_v15 = this.GetMajorVSVersion() >= 11;
            // Built from the item's base name without its extension, so "Module1.cs" becomes
            // NormalizeItemName("Module1"). The templates and the XLL manifest class name both use
            // this value.
            var safeModuleName = NormalizeItemName(Path.GetFileNameWithoutExtension(newItemName));
            var rootNameSpace = GetProjectNamespace(projectName, project);
            // Derived from the raw newItemName, not the normalised name, so "AddinModule1.cs"
            // gives "AddinModule1.Designer.cs", named after the main file. It is fixed here,
            // before the smart tag branch reassigns newItemName.
            var designerFile = Path.GetFileNameWithoutExtension(newItemName) + ".Designer" + Path.GetExtension(newItemName);

            // Each kind below follows the same order: check references, load and process the main
            // template, add it, then add the designer file under it. Every branch returns, so at
            // most one branch runs per call.
            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = OLPROPERTYPAGEWIZ"))
            {
                // A failed reference check returns before any template is loaded, so nothing has
                // been added to the project at that point.
                if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultFailure;

                // Templates are embedded resources named after the kind. The main template is
                // processed with newItemName, while the designer template is processed with
                // designerFile.
                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.PropertyPage.cs");
                // ProcessItemTemplate takes the text by ref, so itemTemplate holds the processed
                // text afterwards. It runs before AddProjectItem, which is given only the path and
                // not the text.
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                ProjectItem projectItem;
                // This overload returns the added item through projectItem, and that item becomes
                // the parent of the designer file.
                var result = AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, out projectItem);
                // The designer file is attempted only when the main file was added. If the main
                // add fails, its result is returned unchanged.
                if (result == wizardResult.wizardResultSuccess)
                {
                    string designerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    // The property lines use CRLF and three tabs so they line up inside the
                    // designer template. They keep the $ClassName$ token and are spliced in before
                    // ProcessItemTemplate runs on the designer text, so that processing also
                    // covers the inserted lines. The page gets a fixed size of 413 by 358.
                    s = "//";
                    s += "\r\n\t\t\t// $ClassName$";
                    s += "\r\n\t\t\t//";
                    s += "\r\n\t\t\tthis.Name = \"$ClassName$\";";
                    s += "\r\n\t\t\tthis.Size = new System.Drawing.Size(413, 358);";
                    designerSupport = designerSupport.Replace("$InitializeProperties$", s);
                    ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, designerFile, newItemLocation, ref designerSupport);
                    // The main item is passed first and true third, unlike the standalone adds
                    // further down, which pass false twice. The designer add's result replaces the
                    // main result.
                    result = AddProjectItem(projectItem, Path.Combine(newItemLocation, designerFile), true, isCSharp_v15);

                }

                // Success here means both the page file and its designer file were added.
                return result;
            }

            // Add-in modules set only AddinName in the designer, using the same $ClassName$ token
            // as the property page.
            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = ADDINMODULEWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultFailure;

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.AddinModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                ProjectItem projectItem;
                var result = AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, out projectItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    string designerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    s = "//";
                    s += "\r\n\t\t\t// $ClassName$";
                    s += "\r\n\t\t\t//";
                    s += "\r\n\t\t\tthis.AddinName = \"$ClassName$\";";
                    designerSupport = designerSupport.Replace("$InitializeProperties$", s);
                    ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, designerFile, newItemLocation, ref designerSupport);
                    result = AddProjectItem(projectItem, Path.Combine(newItemLocation, designerFile), true, isCSharp_v15);
                }

                return result;
            }

            // This kind passed the top check without CheckProjectType, so the Addin reference
            // check is the only project validation it gets.
            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultFailure;

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.AddinAdditionalModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                ProjectItem projectItem;
                var result = AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, out projectItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    string designerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    s = "//";
                    s += "\r\n\t\t\t// $ClassName$";
                    s += "\r\n\t\t\t//";
                    s += "\r\n\t\t\tthis.ModuleName = \"$ClassName$\";";
                    designerSupport = designerSupport.Replace("$InitializeProperties$", s);
                    ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, designerFile, newItemLocation, ref designerSupport);
                    result = AddProjectItem(projectItem, Path.Combine(newItemLocation, designerFile), true, isCSharp_v15);
                }

                return result;
            }

            // Excel add-in modules need two checks: the Addin references and CheckExcelSupport.
            // The second check also supplies the minimum service-pack version and the host-access
            // list that drive code generation below.
            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = EXCELADDINMODULEWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultFailure;

                ArrayList hostAccess;
                SupportedOfficeVersion officeServicePackMinVersion;
                if (!CheckExcelSupport(DallaRenLang.CSharp, project.ProjectItems, out officeServicePackMinVersion, out hostAccess))
                    return wizardResult.wizardResultFailure;

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.ExcelAddinModule.cs");
                // Both strings start empty and are filled by GenerateHostAccess through ref. If it
                // adds nothing, the two placeholders below are replaced with empty text.
                string sUsingSection = string.Empty;
                string sHostAccess = string.Empty;

                // The shared host-access template gets _Application as its host interface before
                // generation, so the code generated from it refers to that interface.
                string hostAccessTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.HostAccess.cs");
                hostAccessTemplate = hostAccessTemplate.Replace("%SAFE_HOST_INTERFACE%", "_Application");
                this.GenerateHostAccess(DallaRenLang.CSharp, hostAccess, officeServicePackMinVersion, hostAccessTemplate, ref sHostAccess, ref sUsingSection);

                // Both placeholders are replaced before ProcessItemTemplate runs, so any tokens
                // inside the generated host-access code are processed with the rest of the
                // template.
                itemTemplate = itemTemplate.Replace("$UsingSection$", sUsingSection);
                itemTemplate = itemTemplate.Replace("$HostAccess$", sHostAccess);
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                ProjectItem projectItem;
                var result = AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, out projectItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    string designerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    // No property lines are added for this kind. The slot is cleared so the
                    // placeholder does not remain in the designer file.
                    designerSupport = designerSupport.Replace("$InitializeProperties$", string.Empty);
                    ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, designerFile, newItemLocation, ref designerSupport);
                    result = AddProjectItem(projectItem, Path.Combine(newItemLocation, designerFile), true, isCSharp_v15);
                }

                return result;
            }

            // The Outlook and Excel events-class kinds produce a single file with no designer.
            // They use the overload that takes the target collection and two false flags, and
            // return its result directly.
            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultFailure;

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.OutlookItemsEventsClass.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                // No ProjectItem is kept, because nothing is nested under this file.
                return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, false, false);
            }

            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultFailure;

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.OutlookFoldersEventsClass.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, false, false);
            }

            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultFailure;

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.OutlookItemEventsClass.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, false, false);
            }

            // Worksheet events classes follow the same single-file pattern and are still gated
            // only on the Addin references.
            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultFailure;

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.ExcelWorksheetEventsClass.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, false, false);
            }

            // Sheet, document and ClickOnce modules share the add-in module pattern, but set
            // ModuleName rather than AddinName in the designer.
            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = XLWORKSHEETMODULEWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultFailure;

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.ExcelSheetModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                ProjectItem projectItem;
                var result = AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, out projectItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    string designerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    s = "//";
                    s += "\r\n\t\t\t// $ClassName$";
                    s += "\r\n\t\t\t//";
                    s += "\r\n\t\t\tthis.ModuleName = \"$ClassName$\";";
                    designerSupport = designerSupport.Replace("$InitializeProperties$", s);
                    ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, designerFile, newItemLocation, ref designerSupport);
                    result = AddProjectItem(projectItem, Path.Combine(newItemLocation, designerFile), true, isCSharp_v15);
                }

                return result;
            }

            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = WDDOCUMENTMODULEWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultFailure;

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.WordDocumentModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                ProjectItem projectItem;
                var result = AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, out projectItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    string designerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    s = "//";
                    s += "\r\n\t\t\t// $ClassName$";
                    s += "\r\n\t\t\t//";
                    s += "\r\n\t\t\tthis.ModuleName = \"$ClassName$\";";
                    designerSupport = designerSupport.Replace("$InitializeProperties$", s);
                    ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, designerFile, newItemLocation, ref designerSupport);
                    result = AddProjectItem(projectItem, Path.Combine(newItemLocation, designerFile), true, isCSharp_v15);
                }

                return result;
            }

            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = CLICKONCEMODULEWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultFailure;

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.ClickOnceModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                ProjectItem projectItem;
                var result = AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, out projectItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    string designerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    s = "//";
                    s += "\r\n\t\t\t// $ClassName$";
                    s += "\r\n\t\t\t//";
                    s += "\r\n\t\t\tthis.ModuleName = \"$ClassName$\";";
                    designerSupport = designerSupport.Replace("$InitializeProperties$", s);
                    ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, designerFile, newItemLocation, ref designerSupport);
                    result = AddProjectItem(projectItem, Path.Combine(newItemLocation, designerFile), true, isCSharp_v15);
                }

                return result;
            }

            // XLL additional modules are checked against the XLLAddin references instead of Addin.
            // Otherwise the flow matches the module branches above.
            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = XLLADDITIONALMODULEWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.XLLAddin))
                    return wizardResult.wizardResultFailure;

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.XLLAdditionalModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                ProjectItem projectItem;
                var result = AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, out projectItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    string designerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    s = "//";
                    s += "\r\n\t\t\t// $ClassName$";
                    s += "\r\n\t\t\t//";
                    s += "\r\n\t\t\tthis.ModuleName = \"$ClassName$\";";
                    designerSupport = designerSupport.Replace("$InitializeProperties$", s);
                    ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, designerFile, newItemLocation, ref designerSupport);
                    result = AddProjectItem(projectItem, Path.Combine(newItemLocation, designerFile), true, isCSharp_v15);
                }

                return result;
            }

            // RTD server modules check the RTDServer references and, like the Excel branch, add a
            // designer file with an empty properties slot.
            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = RTDSERVERMODULEWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.RTDServer))
                    return wizardResult.wizardResultFailure;

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.RTDServerModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                ProjectItem projectItem;
                var result = AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, out projectItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    string designerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    designerSupport = designerSupport.Replace("$InitializeProperties$", string.Empty);
                    ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, designerFile, newItemLocation, ref designerSupport);
                    result = AddProjectItem(projectItem, Path.Combine(newItemLocation, designerFile), true, isCSharp_v15);
                }

                return result;
            }

            // Smart tag modules produce three files: the module, its designer and an Impl class.
            // Each later file is attempted only when the one before it was added.
            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = SMARTTAGMODULEWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.SmartTags))
                    return wizardResult.wizardResultFailure;

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.SmartTagModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                ProjectItem projectItem;

                var result = AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, out projectItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    string designerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    s = "//";
                    s += "\r\n\t\t\t// $ClassName$";
                    s += "\r\n\t\t\t//";
                    // The namespace URI uses $RootNamespaceLower$ and the library name uses
                    // $RootNamespace$. Both tokens are left in place for ProcessItemTemplate to
                    // handle on the designer text.
                    s += "\r\n\t\t\tthis.NamespaceURI = \"$RootNamespaceLower$/smarttagmodule\";";
                    s += "\r\n\t\t\tthis.LibraryName = new ObroVik.SmartTag.OBDELIXLocalizedList();";
                    s += "\r\n\t\t\tthis.LibraryName.Add(0, \"$RootNamespace$\");";
                    s += "\r\n\t\t\tthis.Description = new ObroVik.SmartTag.OBDELIXLocalizedList();";
                    s += "\r\n\t\t\tthis.Description.Add(0, \"This is a description\");";
                    designerSupport = designerSupport.Replace("$InitializeProperties$", s);
                    ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, designerFile, newItemLocation, ref designerSupport);
                    result = AddProjectItem(projectItem, Path.Combine(newItemLocation, designerFile), true, isCSharp_v15);

                    if (result == wizardResult.wizardResultSuccess)
                    {
                        // newItemName is reassigned for the Impl file, so safeModuleName
                        // "SmartTag1" gives "SmartTag1Impl.cs". designerFile was computed earlier
                        // from the original name, so it is not affected.
                        newItemName = safeModuleName + "Impl.cs";
                        itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.SmartTagModuleImpl.cs");
                        ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                        // The Impl file is added as a standalone item in the project root, not
                        // nested under the module, and its result becomes the branch result.
                        result = AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, false, false);
                    }
                }

                return result;
            }

            // XLL modules change the project before any file is added. After the reference check,
            // ConvertToXllProject must succeed, and nothing here undoes that conversion if a later
            // add fails.
            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = XLLMODULEWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.XLLAddin))
                    return wizardResult.wizardResultFailure;

                if (!this.ConvertToXllProject(projectItems))
                    return wizardResult.wizardResultFailure;

                // The loader folder comes from the containing project's file path, so
                // Src\MyAddin\MyAddin.csproj gives Src\MyAddin\Loader. It is computed here but
                // used for the manifest only after both files are added.
                string loaderDir = Path.Combine(Path.GetDirectoryName(projectItems.ContainingProject.FullName), "Loader");

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.XLLModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                ProjectItem projectItem;
                var result = AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, out projectItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    string designerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    s = "//";
                    s += "\r\n\t\t\t// $ClassName$";
                    s += "\r\n\t\t\t//";
                    s += "\r\n\t\t\tthis.AddinName = \"$ClassName$\";";
                    designerSupport = designerSupport.Replace("$InitializeProperties$", s);
                    ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, designerFile, newItemLocation, ref designerSupport);
                    result = AddProjectItem(projectItem, Path.Combine(newItemLocation, designerFile), true, isCSharp_v15);
                    if (result == wizardResult.wizardResultSuccess)
                    {
                        // The manifest receives the fully qualified class, the root namespace plus
                        // the item's normalised base name; for example, "MyAddin.XLLModule1". This step runs
                        // only after both files are added, and its outcome does not change the
                        // returned result. Because it uses safeModuleName, the manifest name
                        // matches the generated class even when normalisation changed the
                        // file name.
                        SetXllClassNameInManifest(Path.Combine(loaderDir, "adxloader.dll.manifest"), rootNameSpace + "." + safeModuleName);
                    }
                }

                return result;
            }

            // ClickTwice modules check the Deployment references. They also skipped
            // CheckProjectType at the top, so this is their only project validation.
            if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(customParam, "WIZARD_NAME = CLICKTWICEMODULEWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.Deployment))
                    return wizardResult.wizardResultFailure;

                string itemTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.ClickTwiceModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, newItemName, newItemLocation, ref itemTemplate);
                ProjectItem projectItem;
                var result = AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, out projectItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    string designerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    s = "//";
                    s += "\r\n\t\t\t// $ClassName$";
                    s += "\r\n\t\t\t//";
                    s += "\r\n\t\t\tthis.ModuleName = \"$ClassName$\";";
                    designerSupport = designerSupport.Replace("$InitializeProperties$", s);
                    ProcessItemTemplate(DallaRenLang.CSharp, appName, safeModuleName, rootNameSpace, designerFile, newItemLocation, ref designerSupport);
                    result = AddProjectItem(projectItem, Path.Combine(newItemLocation, designerFile), true, isCSharp_v15);
                }

                return result;
            }

            // Reached when the trimmed parameter matches none of the kinds above. An unknown
            // wizard name adds nothing and reports failure.
            return wizardResult.wizardResultFailure;
        }
    }

}
