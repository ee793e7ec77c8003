/*
 * Adds new C# items to a project for whichever wizard customParams[0] names. The method compares
 * that name against a fixed set of WIZARD_NAME strings. In the matching branch it checks project
 * references, loads an embedded template and fills its tokens through ProcessItemTemplate, then
 * adds the result with AddProjectItem. Most branches then build a second, designer file from the
 * shared DesignerSupport template and attach it using the item returned by the first add. The
 * event-class branches add one file only, and the smart-tag branch adds a third. Each add runs
 * only after the step before it succeeded, and the method returns the last wizardResult obtained,
 * or wizardResultCancel when a check fails or no name matches.
 */
using System;
using System.IO;
using System.Xml.Xsl;
using System.Collections;
using EnvDTE;
using EnvDTE80;
using System.Windows.Forms;
using System.Drawing;
using ObroVik.Projects.Common;
using ObroVik.Projects.Packager;
using System.Security;
using System.Resources;
using System.Security.Cryptography;
using ObroVik.Projects.Templating;

namespace ObroVik.Wizard {
	// <summary>
	/// The IDTWizard interface must be implemented by all wizards loaded by the VS .NET environment.
	/// </summary>
	public partial class OBDELIXWizard : IDTWizard, IWin32Window {
        /// <summary>
        /// Picks a branch by the wizard name and returns that branch's final wizardResult. Within
        /// each branch, every later step runs only if the previous AddProjectItem returned
        /// wizardResultSuccess, so a failure stops the chain and its result is returned unchanged.
        /// Items added before a failure stay in the project, because nothing in this method removes
        /// them. Every branch computes its inputs from the shared locals set up before the
        /// comparisons.
        /// </summary>
        private EnvDTE.wizardResult AddItemToCSharpProject(string projectName, EnvDTE.ProjectItems projectItems, string newItemLocation,
                string newItemName, string productInstallDirectory, bool runSilent, object[] customParams, string sdkRoot)
        {
            // The as cast yields null instead of throwing when Parent is not a Project. All items
            // below are added to vsProject.ProjectItems, the project's root collection, not to the
            // projectItems argument; only the XLL module branch uses projectItems directly.
            EnvDTE.Project vsProject = projectItems.Parent as EnvDTE.Project;

            // customParams must hold at least one element, and that element must be a string. An
            // empty array throws IndexOutOfRangeException, a non-string value throws
            // InvalidCastException, and a null value throws NullReferenceException on Trim.
            // Trimming lets a name with surrounding spaces still match the comparisons below.
            string Wizard_name = ((string)customParams[0]).Trim();

            // CheckProjectType is skipped for the additional-module wizard and the ClickTwice
            // module wizard, so only those two can add items to a project that CheckProjectType
            // would reject. Every other wizard name, including names that match no branch, must
            // pass this check first.
            if (!Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ") &&
                !Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = CLICKTWICEMODULEWIZ"))
            {
                if (!CheckProjectType(vsProject))
                    return wizardResult.wizardResultCancel;
            }

            // Only the last path segment of RegistryRoot is kept; for example "A\B\C" becomes "C".
            // That segment is passed unchanged as the second argument of every ProcessItemTemplate
            // call below.
            string safeHostInterface = application.RegistryRoot;
            safeHostInterface = Path.GetFileName(safeHostInterface);

            string itemContent;
            // Computed once and passed only as the last argument of the designer-file
            // AddProjectItem calls; it is true when the major version is 11 or higher. The
            // single-file branches pass false in that position instead.
            bool useExtendedAppsAssemblies = GetMajorVSVersion() >= 11;
            // The extension is stripped before normalizing, so "Module1.cs" is passed in as
            // "Module1". The result feeds every template call, the smart-tag Impl file name and
            // the XLL manifest class name.
            string normalizedItemName = NormalizeItemName(Path.GetFileNameWithoutExtension(newItemName));
            string projectNamespace = GetProjectNamespace(projectName, vsProject);

            // The ".Designer" suffix is inserted before the original extension, so "Module1.cs"
            // gives "Module1.Designer.cs". A name without an extension gives "Module1.Designer".
            // This is computed once, before the smart-tag branch reassigns newItemName, so that
            // reassignment does not change it.
            string designerFileName = Path.GetFileNameWithoutExtension(newItemName) + ".Designer" + Path.GetExtension(newItemName);

            // The comparisons run in order, and the first match wins. Every matching branch ends
            // in a return, so control reaches the final cancel only when no name matches.
            if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = OLPROPERTYPAGEWIZ")) // PropertyPage
            {
                // Each branch checks references for the project kind its item belongs to; this one
                // and most others check the Addin kind. A failed check cancels before any template
                // is loaded or any file is added.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.PropertyPage.cs");
                // itemContent is passed by ref, so ProcessItemTemplate works on the template text
                // in place, and the file name and location are supplied with it. AddProjectItem
                // below receives only the combined path, never the text itself.
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                EnvDTE.ProjectItem lastItem;
                // This overload returns the created item through lastItem. The designer step needs
                // that item, which is why these branches use this form rather than the one with
                // two bool flags.
                EnvDTE.wizardResult retvalLocal = AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, out lastItem);
                // The designer file is only built if the main item was added; otherwise the main
                // item's result is returned as it stands.
                if (retvalLocal == wizardResult.wizardResultSuccess)
                {
                    string designerContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    string initializeProperties;
                    // Builds the text for the $InitializeProperties$ slot. The first line carries
                    // no tabs, each later line starts with three tabs, and the last line has no
                    // trailing line break. The Replace runs before ProcessItemTemplate, so tokens
                    // such as $ClassName$ in the inserted text are present when the template is
                    // processed.
                    initializeProperties = "//\r\n";
                    initializeProperties += "\t\t\t// $ClassName$\r\n";
                    initializeProperties += "\t\t\t//\r\n";
                    initializeProperties += "\t\t\tthis.Name = \"$ClassName$\";\r\n";
                    initializeProperties += "\t\t\tthis.Size = new System.Drawing.Size(413, 358);";
                    designerContent = designerContent.Replace("$InitializeProperties$", initializeProperties);
                    ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, designerFileName,
                        newItemLocation, ref designerContent);
                    // The designer file is added through the overload that takes the main item
                    // first. Its result overwrites retvalLocal, so the branch reports the designer
                    // step's outcome whenever the main add succeeded.
                    retvalLocal = AddProjectItem(lastItem, Path.Combine(newItemLocation, designerFileName),
                        true, useExtendedAppsAssemblies);
                }
                // Returns the main item's result if that add failed, otherwise the designer file's
                // result.
                return retvalLocal;
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = ADDINMODULEWIZ"))
            {
                // The module branch follows the same two-file sequence as the property page
                // branch. Only the inserted initializer differs: here it assigns AddinName, where
                // the property page branch set Name and a fixed Size.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.AddinModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                EnvDTE.ProjectItem lastItem;
                EnvDTE.wizardResult retvalLocal = AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, out lastItem);
                if (retvalLocal == wizardResult.wizardResultSuccess)
                {
                    string designerContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    string initializeProperties;
                    initializeProperties = "//\r\n";
                    initializeProperties += "\t\t\t// $ClassName$\r\n";
                    initializeProperties += "\t\t\t//\r\n";
                    initializeProperties += "\t\t\tthis.AddinName = \"$ClassName$\";";
                    designerContent = designerContent.Replace("$InitializeProperties$", initializeProperties);
                    ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, designerFileName,
                        newItemLocation, ref designerContent);
                    retvalLocal = AddProjectItem(lastItem, Path.Combine(newItemLocation, designerFileName),
                        true, useExtendedAppsAssemblies);
                }
                return retvalLocal;
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ"))
            {
                // This branch is reachable even for project types that CheckProjectType would
                // reject, because the check near the top skipped this wizard name. The reference
                // check here still applies.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.AddinAdditionalModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                EnvDTE.ProjectItem lastItem;
                EnvDTE.wizardResult retvalLocal = AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, out lastItem);
                if (retvalLocal == wizardResult.wizardResultSuccess)
                {
                    string designerContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    string initializeProperties;
                    initializeProperties = "//\r\n";
                    initializeProperties += "\t\t\t// $ClassName$\r\n";
                    initializeProperties += "\t\t\t//\r\n";
                    initializeProperties += "\t\t\tthis.ModuleName = \"$ClassName$\";";
                    designerContent = designerContent.Replace("$InitializeProperties$", initializeProperties);
                    ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, designerFileName,
                        newItemLocation, ref designerContent);
                    retvalLocal = AddProjectItem(lastItem, Path.Combine(newItemLocation, designerFileName),
                        true, useExtendedAppsAssemblies);
                }
                return retvalLocal;
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = EXCELADDINMODULEWIZ"))
            {
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                ArrayList supVers;
                SupportedOfficeVersion supMajVer;

                // CheckExcelSupport fills supMajVer and supVers through out parameters. Both are
                // needed by GenerateHostAccess below, and a false return cancels before anything
                // is added.
                if (!CheckExcelSupport(DallaRenLang.CSharp, vsProject.ProjectItems, out supMajVer, out supVers))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.ExcelAddinModule.cs");
                string userSafeHostAccessUsingSection = string.Empty;
                string userSafeHostAccessMainSection = string.Empty;
                // The host-access template gets the fixed value "_Application" for
                // %SAFE_HOST_INTERFACE%, not the registry-derived safeHostInterface used by
                // ProcessItemTemplate.
                string userSafeHostAccessTemplate = Utilities.GetEmbeddedStream_s(
                    "ObroVik.Wizard.Templates.NewProject.Common.HostAccess.cs");
                userSafeHostAccessTemplate = userSafeHostAccessTemplate.Replace("%SAFE_HOST_INTERFACE%", "_Application");
                // GenerateHostAccess writes both sections through ref parameters, so they start as
                // empty strings. If it leaves one unchanged, the matching placeholder below is
                // replaced with an empty string.
                GenerateHostAccess(DallaRenLang.CSharp, supVers, supMajVer, userSafeHostAccessTemplate,
                    ref userSafeHostAccessMainSection, ref userSafeHostAccessUsingSection);

                // Both host-access sections are inserted before ProcessItemTemplate runs, so any
                // tokens inside the generated text are also present for template processing.
                itemContent = itemContent.Replace("$UsingSection$", userSafeHostAccessUsingSection);
                itemContent = itemContent.Replace("$HostAccess$", userSafeHostAccessMainSection);

                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                EnvDTE.ProjectItem lastItem;
                EnvDTE.wizardResult retvalLocal = AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, out lastItem);
                if (retvalLocal == wizardResult.wizardResultSuccess)
                {
                    string designerContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    // This designer file gets no property initializer; the slot is replaced with
                    // an empty string so the placeholder does not remain in the file.
                    designerContent = designerContent.Replace("$InitializeProperties$", string.Empty);
                    ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, designerFileName,
                        newItemLocation, ref designerContent);
                    retvalLocal = AddProjectItem(lastItem, Path.Combine(newItemLocation, designerFileName), 
                        true, useExtendedAppsAssemblies);
                }
                return retvalLocal;
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ"))
            {
                // The items-events class is a single file with no designer part. The result of
                // this one AddProjectItem call, which passes false for both flags, is the branch's
                // result.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.OutlookItemsEventsClass.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                return AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, false, false);
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ"))
            {
                // Like the items-events branch, this adds one file with both flags false and no
                // designer step.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.OutlookFoldersEventsClass.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                return AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, false, false);
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ"))
            {
                // This is another single-file branch; it differs from the two before it only in
                // the embedded template it loads.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.OutlookItemEventsClass.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                return AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, false, false);
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ"))
            {
                // The worksheet events class is also single-file, unlike the worksheet module
                // branch that follows, which adds a designer file.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.ExcelWorksheetEventsClass.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                return AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, false, false);
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = XLWORKSHEETMODULEWIZ"))
            {
                // This branch follows the two-file sequence, and its initializer assigns
                // ModuleName, as in the additional-module branch.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.ExcelSheetModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                EnvDTE.ProjectItem lastItem;
                EnvDTE.wizardResult retvalLocal = AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, out lastItem);
                if (retvalLocal == wizardResult.wizardResultSuccess)
                {
                    string designerContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    string initializeProperties;
                    initializeProperties = "//\r\n";
                    initializeProperties += "\t\t\t// $ClassName$\r\n";
                    initializeProperties += "\t\t\t//\r\n";
                    initializeProperties += "\t\t\tthis.ModuleName = \"$ClassName$\";";
                    designerContent = designerContent.Replace("$InitializeProperties$", initializeProperties);
                    ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, designerFileName,
                        newItemLocation, ref designerContent);
                    retvalLocal = AddProjectItem(lastItem, Path.Combine(newItemLocation, designerFileName),
                        true, useExtendedAppsAssemblies);
                }
                return retvalLocal;
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = WDDOCUMENTMODULEWIZ"))
            {
                // This branch follows the same two-file pattern as the worksheet module branch;
                // only the embedded template name differs.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.WordDocumentModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                EnvDTE.ProjectItem lastItem;
                EnvDTE.wizardResult retvalLocal = AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, out lastItem);
                if (retvalLocal == wizardResult.wizardResultSuccess)
                {
                    string designerContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    string initializeProperties;
                    initializeProperties = "//\r\n";
                    initializeProperties += "\t\t\t// $ClassName$\r\n";
                    initializeProperties += "\t\t\t//\r\n";
                    initializeProperties += "\t\t\tthis.ModuleName = \"$ClassName$\";";
                    designerContent = designerContent.Replace("$InitializeProperties$", initializeProperties);
                    ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, designerFileName,
                        newItemLocation, ref designerContent);
                    retvalLocal = AddProjectItem(lastItem, Path.Combine(newItemLocation, designerFileName),
                        true, useExtendedAppsAssemblies);
                }
                return retvalLocal;
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = CLICKONCEMODULEWIZ"))
            {
                // The ClickOnce module branch uses the same two-file sequence with a ModuleName
                // initializer. Its reference check uses the Addin kind, unlike the ClickTwice
                // branch, which checks the Deployment kind.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.ClickOnceModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                EnvDTE.ProjectItem lastItem;
                EnvDTE.wizardResult retvalLocal = AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, out lastItem);
                if (retvalLocal == wizardResult.wizardResultSuccess)
                {
                    string designerContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    string initializeProperties;
                    initializeProperties = "//\r\n";
                    initializeProperties += "\t\t\t// $ClassName$\r\n";
                    initializeProperties += "\t\t\t//\r\n";
                    initializeProperties += "\t\t\tthis.ModuleName = \"$ClassName$\";";
                    designerContent = designerContent.Replace("$InitializeProperties$", initializeProperties);
                    ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, designerFileName,
                        newItemLocation, ref designerContent);
                    retvalLocal = AddProjectItem(lastItem, Path.Combine(newItemLocation, designerFileName),
                        true, useExtendedAppsAssemblies);
                }
                return retvalLocal;
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = XLLADDITIONALMODULEWIZ"))
            {
                // The XLL additional module checks references for the XLLAddin kind rather than
                // Addin, but otherwise mirrors the ModuleName two-file branches.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.XLLAddin))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.XLLAdditionalModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                EnvDTE.ProjectItem lastItem;
                EnvDTE.wizardResult retvalLocal = AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, out lastItem);
                if (retvalLocal == wizardResult.wizardResultSuccess)
                {
                    string designerContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    string initializeProperties;
                    initializeProperties = "//\r\n";
                    initializeProperties += "\t\t\t// $ClassName$\r\n";
                    initializeProperties += "\t\t\t//\r\n";
                    initializeProperties += "\t\t\tthis.ModuleName = \"$ClassName$\";";
                    designerContent = designerContent.Replace("$InitializeProperties$", initializeProperties);
                    ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, designerFileName,
                        newItemLocation, ref designerContent);
                    retvalLocal = AddProjectItem(lastItem, Path.Combine(newItemLocation, designerFileName),
                        true, useExtendedAppsAssemblies);
                }
                return retvalLocal;
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = RTDSERVERMODULEWIZ"))
            {
                // This branch checks references for the RTDServer kind, and its designer file gets
                // an empty initializer, like the worksheet-support branch.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.RTDServer))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.RTDServerModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                EnvDTE.ProjectItem lastItem;
                EnvDTE.wizardResult retvalLocal = AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, out lastItem);
                if (retvalLocal == wizardResult.wizardResultSuccess)
                {
                    string designerContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    designerContent = designerContent.Replace("$InitializeProperties$", string.Empty);
                    ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, designerFileName,
                        newItemLocation, ref designerContent);
                    retvalLocal = AddProjectItem(lastItem, Path.Combine(newItemLocation, designerFileName),
                        true, useExtendedAppsAssemblies);
                }
                return retvalLocal;
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = SMARTTAGMODULEWIZ"))
            {
                // This branch checks the SmartTags kind and adds up to three files in order: the
                // module, its designer file, then a separate Impl file.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.SmartTags))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.SmartTagModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                EnvDTE.ProjectItem lastItem;
                EnvDTE.wizardResult retvalLocal = AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, out lastItem);
                if (retvalLocal == wizardResult.wizardResultSuccess)
                {
                    string designerContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    string initializeProperties;

                    initializeProperties = "//\r\n";
                    initializeProperties += "\t\t\t// $ClassName$\r\n";
                    initializeProperties += "\t\t\t//\r\n";
                    // This initializer uses the $RootNamespaceLower$ and $RootNamespace$ tokens.
                    // They are left in the text so that they are present when ProcessItemTemplate
                    // processes the designer content.
                    initializeProperties += "\t\t\tthis.NamespaceURI = \"$RootNamespaceLower$/smarttagmodule\";\r\n";
                    initializeProperties += "\t\t\tthis.LibraryName = new ObroVik.SmartTag.OBDELIXLocalizedList();\r\n";
                    initializeProperties += "\t\t\tthis.LibraryName.Add(0, \"$RootNamespace$\");\r\n";
                    initializeProperties += "\t\t\tthis.Description = new ObroVik.SmartTag.OBDELIXLocalizedList();\r\n";
                    initializeProperties += "\t\t\tthis.Description.Add(0, \"This is a description\");";
                    designerContent = designerContent.Replace("$InitializeProperties$", initializeProperties);
                    ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, designerFileName,
                        newItemLocation, ref designerContent);
                    retvalLocal = AddProjectItem(lastItem, Path.Combine(newItemLocation, designerFileName),
                        true, useExtendedAppsAssemblies);
                    // The Impl file is only added when the designer file was added. If this third
                    // add fails, its result is returned while the first two items stay in the
                    // project.
                    if (retvalLocal == wizardResult.wizardResultSuccess)
                    {
                        // Reassigns newItemName from the normalized name, so "Tags.cs" yields
                        // "TagsImpl.cs". designerFileName was computed earlier, so this
                        // reassignment does not affect it.
                        newItemName = normalizedItemName + "Impl.cs";
                        itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.SmartTagModuleImpl.cs");
                        ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                            newItemLocation, ref itemContent);
                        retvalLocal = AddProjectItem(Path.Combine(newItemLocation, newItemName),
                            vsProject.ProjectItems, false, false);
                    }
                }
                return retvalLocal;
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = XLLMODULEWIZ"))
            {
                // After the reference check, ConvertToXllProject runs on the projectItems argument
                // before any item is added. A false return cancels, but a project it has already
                // changed stays changed if a later step fails.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.XLLAddin))
                    return wizardResult.wizardResultCancel;

                if (!ConvertToXllProject(projectItems))
                    return wizardResult.wizardResultCancel;

                // The manifest path is built from the containing project's file location. A
                // project at "D:\P\P.csproj" gives "D:\P\Loader\adxloader.dll.manifest". The path
                // is only used after both files are added.
                string itemPackage = Path.Combine(Path.GetDirectoryName(projectItems.ContainingProject.FullName), "Loader");
                string xllManifest = Path.Combine(itemPackage, "adxloader.dll.manifest");

                itemContent = Utilities.GetEmbeddedStream_s(
                    "ObroVik.Wizard.Templates.NewItem.CSharp.XLLModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace,
                    newItemName, newItemLocation, ref itemContent);
                EnvDTE.ProjectItem lastItem;
                EnvDTE.wizardResult retvalLocal = AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, out lastItem);
                if (retvalLocal == wizardResult.wizardResultSuccess)
                {
                    string designerContent = Utilities.GetEmbeddedStream_s(
                        "ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    string initializeProperties;
                    initializeProperties = "//\r\n";
                    initializeProperties += "\t\t\t// $ClassName$\r\n";
                    initializeProperties += "\t\t\t//\r\n";
                    initializeProperties += "\t\t\tthis.AddinName = \"$ClassName$\";";
                    designerContent = designerContent.Replace("$InitializeProperties$", initializeProperties);
                    ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, designerFileName,
                        newItemLocation, ref designerContent);
                    retvalLocal = AddProjectItem(lastItem, Path.Combine(newItemLocation, designerFileName),
                        true, useExtendedAppsAssemblies);
                    // The manifest is written only after both the module and its designer file
                    // were added. It receives the full class name, namespace plus normalized item
                    // name: "MyXll" and "Module1" give "MyXll.Module1". Its outcome does not
                    // change retvalLocal.
                    if (retvalLocal == wizardResult.wizardResultSuccess)
                    {
                        // set the project class name
                        SetXllClassNameInManifest(xllManifest, projectNamespace + "." + 
                            normalizedItemName);
                    }
                }
                return retvalLocal;
            }
            else if (Utilities.CompareOBDELIXStrings(Wizard_name, "WIZARD_NAME = CLICKTWICEMODULEWIZ"))
            {
                // This branch is reachable without passing CheckProjectType, because that check
                // skipped this wizard name, and it checks references for the Deployment kind
                // rather than Addin.
                if (!CheckReferences(vsProject, OBDELIXNewProjectType.Deployment))
                    return wizardResult.wizardResultCancel;

                itemContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.ClickTwiceModule.cs");
                ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, newItemName,
                    newItemLocation, ref itemContent);
                EnvDTE.ProjectItem lastItem;
                EnvDTE.wizardResult retvalLocal = AddProjectItem(Path.Combine(newItemLocation, newItemName),
                    vsProject.ProjectItems, out lastItem);
                if (retvalLocal == wizardResult.wizardResultSuccess)
                {
                    string designerContent = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.CSharp.DesignerSupport.cs");
                    string initializeProperties;
                    initializeProperties = "//\r\n";
                    initializeProperties += "\t\t\t// $ClassName$\r\n";
                    initializeProperties += "\t\t\t//\r\n";
                    initializeProperties += "\t\t\tthis.ModuleName = \"$ClassName$\";";
                    designerContent = designerContent.Replace("$InitializeProperties$", initializeProperties);
                    ProcessItemTemplate(DallaRenLang.CSharp, safeHostInterface, normalizedItemName, projectNamespace, designerFileName,
                        newItemLocation, ref designerContent);
                    retvalLocal = AddProjectItem(lastItem, Path.Combine(newItemLocation, designerFileName),
                        true, useExtendedAppsAssemblies);
                }
                return retvalLocal;
            }

            // Reached only when the trimmed name matches none of the branches above. Nothing has
            // been added to the project at this point.
            return wizardResult.wizardResultCancel;
        }
	}
}
