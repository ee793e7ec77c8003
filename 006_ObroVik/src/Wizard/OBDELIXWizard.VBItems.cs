/*
 * Adds a new Visual Basic item to a project, choosing the template from the wizard name passed in
 * customParams[0]. Each recognized name leads to a branch that checks the project's references,
 * reads an embedded template, passes it to ProcessItemTemplate and adds the resulting file through
 * AddProjectItem. Most branches then build a companion .Designer file from a shared
 * designer-support template and add it under the first item, so the designer step runs only after
 * the main file was added successfully. The smart-tag branch adds a third implementation file, and
 * the XLL branch converts the project first and writes the class name into a loader manifest
 * afterwards. The method reads the application field and helper methods from elsewhere in the
 * partial class, and returns wizardResultCancel when a check fails or the name is not recognized.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel.Design;
using Microsoft.Win32;
using EnvDTE;
using EnvDTE80;
using ObroVik.Projects.Common;
namespace ObroVik.Wizard
{
    public partial class OBDELIXWizard : EnvDTE.IDTWizard, IWin32Window
    {
        //-------------- doc/project items
        private wizardResult AddItemToVBProject(string projectName, ProjectItems projectItems,
                                        string newItemLocation, string newItemName, string productInstallDirectory,
                                        bool runSilent, object[] customParams, string sdkRoot)
        {
            // These locals are shared by every branch. result holds the outcome of the latest
            // AddProjectItem call, and newItem receives the main file so that the designer file
            // can be added under it.
            EnvDTE.Project proj;
            ProjectItem newItem = null;
            wizardResult result;
            string regRoot;
            string propDesigner;
            string fileName;
            string projNamespace;
            string designerFileName;
            bool isThirdPartyDesignerSupported;
            // When Parent is not a Project, the as cast yields null instead of throwing. Files are
            // later added to proj.ProjectItems, the project's top-level collection. The passed
            // projectItems is used only by the XLL branch, for the conversion and the project
            // path.
            proj = projectItems.Parent as EnvDTE.Project;
            // The first custom parameter holds the wizard name, for example "WIZARD_NAME =
            // ADDINMODULEWIZ", and surrounding spaces are trimmed before any comparison. An empty
            // customParams array throws IndexOutOfRangeException, and a null element throws
            // NullReferenceException at Trim.
            string wizName = ((string)customParams[0]).Trim();
            // The two names tested here skip CheckProjectType and go straight to their branches.
            // Every other name, including one that no branch recognizes, must first pass
            // CheckProjectType, or the method cancels before any file is touched.
            if (!Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ") &&
                !Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = CLICKTWICEMODULEWIZ"))
                if (!CheckProjectType(proj))
                    return wizardResult.wizardResultCancel;
            // The registry root comes from the application field, and only its last path segment
            // is kept. A root shaped like Root\Sub\Last becomes Last, and that value is passed to
            // every ProcessItemTemplate call.
            regRoot = application.RegistryRoot;
            regRoot = Path.GetFileName(regRoot);
            // Computed once for all branches and passed to every designer-file AddProjectItem
            // call. It is true only when GetMajorVSVersion returns 11 or more.
            isThirdPartyDesignerSupported = GetMajorVSVersion() >= 11;
            // fileName is the item name without its extension, after NormalizeItemName has run on
            // it. It is used in template processing, and it also forms the Impl file name in the
            // smart-tag branch and the manifest class name in the XLL branch.
            fileName = NormalizeItemName(Path.GetFileNameWithoutExtension(newItemName));
            projNamespace = GetProjectNamespace(projectName, proj);
            // The designer name is built from the raw item name, not from the normalized fileName,
            // and keeps the original extension: Module1.vb gives Module1.Designer.vb.
            designerFileName = Path.GetFileNameWithoutExtension(newItemName) + ".Designer" + Path.GetExtension(newItemName);
            // Branches are tried in order and each one returns, so at most one runs. Names are
            // matched with Utilities.CompareOBDELIXStrings against the full "WIZARD_NAME = ..."
            // text.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = OLPROPERTYPAGEWIZ"))
            {
                // References are checked before any template is read or file created, so a cancel
                // here leaves the project unchanged.
                if (!CheckReferences(proj, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;
                // The template text comes from an embedded resource and is passed by ref to
                // ProcessItemTemplate together with the item name and location. The main file is
                // then added from Path.Combine(newItemLocation, newItemName).
                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.PropertyPage.vb");
                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                // This overload returns the created item through newItem. The designer step runs
                // only on success, and a failure result is returned unchanged.
                result = AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems,
                    out newItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    // propDesigner is reused for the designer-support template, replacing the main
                    // template text that was already handed to ProcessItemTemplate.
                    propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
                    // The initializer snippet is VB source: comment lines around the class name
                    // token, then property assignments, with later lines indented by three tabs.
                    // The $ClassName$ token is not replaced in this method; it stays in the text
                    // that ProcessItemTemplate receives.
                    string initPropsVB = "'\r\n";
                    initPropsVB += "\t\t\t' " + "$ClassName$" + "\r\n";
                    initPropsVB += "\t\t\t'\r\n";
                    initPropsVB += "\t\t\tMe.Name = \"" + "$ClassName$" + "\"\r\n";
                    // Unlike the lines before it, the Size line has no trailing line break, so the
                    // snippet ends right after New System.Drawing.Size(413, 358).
                    initPropsVB += "\t\t\tMe.Size = New System.Drawing.Size(413, 358)";
                    // Only $InitializeProperties$ is filled here. The text then goes through
                    // ProcessItemTemplate with designerFileName as the item name.
                    propDesigner = propDesigner.Replace("$InitializeProperties$", initPropsVB);
                    ProcessItemTemplate(DallaRenLang.CSharp, regRoot, fileName, projNamespace,
                            designerFileName, newItemLocation, ref propDesigner);
                    // This overload takes the main item first, along with the designer path, true
                    // and the version flag. Its result overwrites the earlier success value, so
                    // the returned result reflects whether the designer file was added.
                    result = AddProjectItem(newItem,
                        Path.Combine(newItemLocation, designerFileName), true, isThirdPartyDesignerSupported);
                }
                return result;
            }
            // Add-in module follows the same two-file pattern as the property page, but its
            // designer snippet sets AddinName instead of Name and sets no Size.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = ADDINMODULEWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;
                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.AddinModule.vb");
                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                result = AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems,
                    out newItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
                    string initPropsVB = "'\r\n";
                    initPropsVB += "\t\t\t' " + "$ClassName$" + "\r\n";
                    initPropsVB += "\t\t\t'\r\n";
                    initPropsVB += "\t\t\tMe.AddinName = \"" + "$ClassName$" + "\"\r\n";
                    propDesigner = propDesigner.Replace("$InitializeProperties$", initPropsVB);
                    ProcessItemTemplate(DallaRenLang.CSharp, regRoot, fileName, projNamespace,
                                designerFileName, newItemLocation, ref propDesigner);
                    result = AddProjectItem(newItem,
                        Path.Combine(newItemLocation, designerFileName), true, isThirdPartyDesignerSupported);
                }
                return result;
            }
            // This name skipped CheckProjectType above, so CheckReferences is the only check
            // before files are created.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.AddinAdditionalModule.vb");
                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                result = AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems,
                    out newItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
                    string initPropsVB = "'\r\n";
                    initPropsVB += "\t\t\t' " + "$ClassName$" + "\r\n";
                    initPropsVB += "\t\t\t'\r\n";
                    // The additional module's designer snippet sets ModuleName rather than
                    // AddinName.
                    initPropsVB += "\t\t\tMe.ModuleName = \"" + "$ClassName$" + "\"\r\n";
                    propDesigner = propDesigner.Replace("$InitializeProperties$", initPropsVB);
                    ProcessItemTemplate(DallaRenLang.CSharp, regRoot, fileName, projNamespace,
                                designerFileName, newItemLocation, ref propDesigner);
                    result = AddProjectItem(newItem,
                        Path.Combine(newItemLocation, designerFileName), true, isThirdPartyDesignerSupported);
                }
                return result;
            }
            // Excel add-in module needs the Addin reference check and also CheckExcelSupport,
            // which returns the Office version and the project references used to generate
            // host-access code.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = EXCELADDINMODULEWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                // Declared without values. CheckExcelSupport assigns both through out, and
                // GenerateHostAccess reads them.
                ArrayList projRefs;
                SupportedOfficeVersion officeVer;
                // A false return cancels before the module template is even read.
                if (!CheckExcelSupport(DallaRenLang.VB,  proj.ProjectItems, out officeVer, out projRefs))
                    return wizardResult.wizardResultCancel;
                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.ExcelAddinModule.vb");

                // Both sections start empty. If GenerateHostAccess leaves them unchanged, the
                // $UsingSection$ and $HostAccess$ placeholders are simply removed from the
                // template.
                string usingSection = string.Empty;
                string hostAccess = string.Empty;
                // The shared host-access template has its %SAFE_HOST_INTERFACE% placeholder set to
                // _Application before it is passed in as comBridge.
                string comBridge = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.HostAccess.vb");
                comBridge = comBridge.Replace("%SAFE_HOST_INTERFACE%", "_Application");
                GenerateHostAccess(DallaRenLang.VB, projRefs, officeVer, comBridge, ref hostAccess, ref usingSection);
                // These placeholders are replaced before ProcessItemTemplate receives the text, so
                // the generated sections are part of what it processes.
                propDesigner = propDesigner.Replace("$UsingSection$", usingSection);
                propDesigner = propDesigner.Replace("$HostAccess$", hostAccess);

                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                result = AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems,
                    out newItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
                    // This designer file gets no initializer lines, because the placeholder is
                    // replaced with an empty string.
                    propDesigner = propDesigner.Replace("$InitializeProperties$", string.Empty);
                    ProcessItemTemplate(DallaRenLang.CSharp, regRoot, fileName, projNamespace,
                                designerFileName, newItemLocation, ref propDesigner);
                    result = AddProjectItem(newItem,
                        Path.Combine(newItemLocation, designerFileName), true, isThirdPartyDesignerSupported);
                }
                return result;
            }
            // The Outlook items events class is a single plain file with no designer. It is added
            // by the overload that takes two false flags and returns no item.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.OutlookItemsEventsClass.vb");
                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                // The call's result is returned directly, since nothing follows it in this branch.
                return AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems, false, false);
            }
            // Same single-file pattern, using the folders-events template.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.OutlookFoldersEventsClass.vb");
                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                return AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems, false, false);
            }
            // Same single-file pattern, using the item-events template.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.OutlookItemEventsClass.vb");
                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                return AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems, false, false);
            }
            // Same single-file pattern, using the worksheet-events template.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.ExcelWorksheetEventsClass.vb");
                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                return AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems, false, false);
            }
            // Worksheet module uses the two-file pattern, with a ModuleName initializer like the
            // additional-module branch.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = XLWORKSHEETMODULEWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.ExcelSheetModule.vb");
                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                result = AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems,
                    out newItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
                    string initPropsVB = "'\r\n";
                    initPropsVB += "\t\t\t' " + "$ClassName$" + "\r\n";
                    initPropsVB += "\t\t\t'\r\n";
                    initPropsVB += "\t\t\tMe.ModuleName = \"" + "$ClassName$" + "\"\r\n";
                    propDesigner = propDesigner.Replace("$InitializeProperties$", initPropsVB);
                    ProcessItemTemplate(DallaRenLang.CSharp, regRoot, fileName, projNamespace,
                                designerFileName, newItemLocation, ref propDesigner);
                    result = AddProjectItem(newItem,
                        Path.Combine(newItemLocation, designerFileName), true, isThirdPartyDesignerSupported);
                }
                return result;
            }
            // Word document module follows the same two-file pattern with a ModuleName
            // initializer.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = WDDOCUMENTMODULEWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.WordDocumentModule.vb");
                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                result = AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems,
                    out newItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
                    string initPropsVB = "'\r\n";
                    initPropsVB += "\t\t\t' " + "$ClassName$" + "\r\n";
                    initPropsVB += "\t\t\t'\r\n";
                    initPropsVB += "\t\t\tMe.ModuleName = \"" + "$ClassName$" + "\"\r\n";
                    propDesigner = propDesigner.Replace("$InitializeProperties$", initPropsVB);
                    ProcessItemTemplate(DallaRenLang.CSharp, regRoot, fileName, projNamespace,
                                designerFileName, newItemLocation, ref propDesigner);
                    result = AddProjectItem(newItem,
                        Path.Combine(newItemLocation, designerFileName), true, isThirdPartyDesignerSupported);
                }

                return result;
            }
            // The ClickOnceModule template uses the same two-file pattern with a ModuleName
            // initializer.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = CLICKONCEMODULEWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.ClickOnceModule.vb");
                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                result = AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems,
                    out newItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
                    string initPropsVB = "'\r\n";
                    initPropsVB += "\t\t\t' " + "$ClassName$" + "\r\n";
                    initPropsVB += "\t\t\t'\r\n";
                    initPropsVB += "\t\t\tMe.ModuleName = \"" + "$ClassName$" + "\"\r\n";
                    propDesigner = propDesigner.Replace("$InitializeProperties$", initPropsVB);
                    ProcessItemTemplate(DallaRenLang.CSharp, regRoot, fileName, projNamespace,
                                designerFileName, newItemLocation, ref propDesigner);
                    result = AddProjectItem(newItem,
                        Path.Combine(newItemLocation, designerFileName), true, isThirdPartyDesignerSupported);
                }
                return result;
            }
            // Unlike the XLLMODULEWIZ branch below, this one neither calls ConvertToXllProject nor
            // touches the manifest.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = XLLADDITIONALMODULEWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;

                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.XLLAdditionalModule.vb");
                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                result = AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems,
                    out newItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
                    string initPropsVB = "'\r\n";
                    initPropsVB += "\t\t\t' " + "$ClassName$" + "\r\n";
                    initPropsVB += "\t\t\t'\r\n";
                    initPropsVB += "\t\t\tMe.ModuleName = \"" + "$ClassName$" + "\"\r\n";
                    propDesigner = propDesigner.Replace("$InitializeProperties$", initPropsVB);
                    ProcessItemTemplate(DallaRenLang.CSharp, regRoot, fileName, projNamespace,
                                designerFileName, newItemLocation, ref propDesigner);
                    result = AddProjectItem(newItem,
                        Path.Combine(newItemLocation, designerFileName), true, isThirdPartyDesignerSupported);
                }
                return result;
            }
            // The RTD server module checks RTDServer references instead of Addin ones.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = RTDSERVERMODULEWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.RTDServer))
                    return wizardResult.wizardResultCancel;
                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.RTDServerModule.vb");
                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                result = AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems,
                    out newItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
                    // As in the Excel add-in branch, the designer file gets no initializer lines.
                    propDesigner = propDesigner.Replace("$InitializeProperties$", string.Empty);
                    ProcessItemTemplate(DallaRenLang.CSharp, regRoot, fileName, projNamespace,
                                designerFileName, newItemLocation, ref propDesigner);
                    result = AddProjectItem(newItem,
                        Path.Combine(newItemLocation, designerFileName), true, isThirdPartyDesignerSupported);
                }
                return result;
            }
            // The smart-tag module adds up to three files in sequence: the module, its designer
            // file under it, and then a separate Impl file. Each step runs only if the one before
            // it succeeded.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = SMARTTAGMODULEWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.SmartTags))
                    return wizardResult.wizardResultCancel;
                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.SmartTagModule.vb");
                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                result = AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems,
                    out newItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
                    string initPropsVB = "'\r\n";
                    initPropsVB += "\t\t\t' " + "$ClassName$" + "\r\n";
                    initPropsVB += "\t\t\t'\r\n";
                    // The namespace URI is the $RootNamespaceLower$ token followed by
                    // /smarttagmodule. LibraryName and Description are each created as an
                    // OBDELIXLocalizedList, filled by one Add call with a first argument of 0.
                    initPropsVB += "\t\t\tMe.NamespaceURI = \"" + "$RootNamespaceLower$" + "/smarttagmodule" + "\"\r\n";
                    initPropsVB += "\t\t\tMe.LibraryName = New ObroVik.SmartTag.OBDELIXLocalizedList()\r\n";
                    initPropsVB += "\t\t\tMe.LibraryName.Add(0, \"" + "$RootNamespace$" + "\")\r\n";
                    initPropsVB += "\t\t\tMe.Description = New ObroVik.SmartTag.OBDELIXLocalizedList()\r\n";
                    initPropsVB += "\t\t\tMe.Description.Add(0, \"This is a description\")";
                    propDesigner = propDesigner.Replace("$InitializeProperties$", initPropsVB);
                    ProcessItemTemplate(DallaRenLang.CSharp, regRoot, fileName, projNamespace,
                                designerFileName, newItemLocation, ref propDesigner);
                    result = AddProjectItem(newItem,
                        Path.Combine(newItemLocation, designerFileName), true, isThirdPartyDesignerSupported);
                    if (result == wizardResult.wizardResultSuccess)
                    {
                        // newItemName is overwritten here, so the Impl name uses the normalized
                        // fileName and a fixed .vb extension. If NormalizeItemName leaves Tags1
                        // unchanged, an item named Tags1.vb yields Tags1Impl.vb.
                        newItemName = fileName + "Impl.vb";
                        propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.SmartTagModuleImpl.vb");
                        ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                            newItemName, newItemLocation, ref propDesigner);
                        // The Impl file is added to proj.ProjectItems through the plain-file
                        // overload rather than under newItem, and its result becomes the branch
                        // result.
                        result = AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems, false, false);
                    }
                }
                return result;
            }
            // XLL module runs ConvertToXllProject before adding any file, and a false return
            // cancels the wizard.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = XLLMODULEWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.Addin))
                    return wizardResult.wizardResultCancel;
                if (!ConvertToXllProject(projectItems))
                    return wizardResult.wizardResultCancel;
                // The loader folder is next to the project file: a project at Proj\My.vbproj gives
                // Proj\Loader. The manifest path is built from this folder only after both files
                // were added.
                var xllProjLoaderPath = Path.Combine(Path.GetDirectoryName(projectItems.ContainingProject.FullName), "Loader");
                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.XLLModule.vb");
                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                result = AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems,
                    out newItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
                    string initPropsVB = "'\r\n";
                    initPropsVB += "\t\t\t' " + "$ClassName$" + "\r\n";
                    initPropsVB += "\t\t\t'\r\n";
                    // Here AddinName is set from the $RootNamespace$ token, not from the class
                    // name as in the add-in module branch.
                    initPropsVB += "\t\t\tMe.AddinName = \"" + "$RootNamespace$" + "\"\r\n";
                    propDesigner = propDesigner.Replace("$InitializeProperties$", initPropsVB);
                    ProcessItemTemplate(DallaRenLang.CSharp, regRoot, fileName, projNamespace,
                                designerFileName, newItemLocation, ref propDesigner);
                    result = AddProjectItem(newItem,
                        Path.Combine(newItemLocation, designerFileName), true, isThirdPartyDesignerSupported);
                    if (result == wizardResult.wizardResultSuccess)
                    {
                        // The manifest records the full class name, namespace plus normalized base file name,
                        // so "MyAddin" with "XllModule1.vb" gives "MyAddin.XllModule1". This
                        // happens only after both the module and its designer file were added.
                        SetXllClassNameInManifest(Path.Combine(xllProjLoaderPath, "adxloader.dll.manifest"), projNamespace + "." + fileName);
                    }
                }
                return result;
            }
            // This name skipped CheckProjectType and checks Deployment references instead of Addin
            // ones. Otherwise it follows the two-file pattern with a ModuleName initializer.
            if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = CLICKTWICEMODULEWIZ"))
            {
                if (!CheckReferences(proj, OBDELIXNewProjectType.Deployment))
                    return wizardResult.wizardResultCancel;

                propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.ClickTwiceModule.vb");

                ProcessItemTemplate(DallaRenLang.VB, regRoot, fileName, projNamespace,
                    newItemName, newItemLocation, ref propDesigner);
                result = AddProjectItem(Path.Combine(newItemLocation, newItemName), proj.ProjectItems,
                    out newItem);
                if (result == wizardResult.wizardResultSuccess)
                {
                    propDesigner = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
                    string initPropsVB = "'\r\n";
                    initPropsVB += "\t\t\t' " + "$ClassName$" + "\r\n";
                    initPropsVB += "\t\t\t'\r\n";
                    initPropsVB += "\t\t\tMe.ModuleName = \"" + "$ClassName$" + "\"\r\n";
                    propDesigner = propDesigner.Replace("$InitializeProperties$", initPropsVB);
                    ProcessItemTemplate(DallaRenLang.CSharp, regRoot, fileName, projNamespace,
                                designerFileName, newItemLocation, ref propDesigner);
                    result = AddProjectItem(newItem,
                        Path.Combine(newItemLocation, designerFileName), true, isThirdPartyDesignerSupported);
                }
                return result;
            }
            // Reached only when no branch matched the wizard name. No file has been added by then,
            // so cancelling leaves the project as it was.
            return wizardResult.wizardResultCancel;
        }
    }
}
