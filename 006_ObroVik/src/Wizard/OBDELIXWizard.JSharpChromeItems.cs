/*
 * Turns a wizard request from the IDE into a new source file in a J# or Chrome project. Each of
 * the two dispatch methods reads the wizard name from the first custom parameter and checks the
 * project type and references. It then loads the embedded template for the matching item kind,
 * lets ProcessItemTemplate fill it using the item name and project namespace, and hands the
 * resulting path to an add helper. The J# path uses the AddProjectItem overloads, which add the
 * file, open it in designer or code view and save the project; the Chrome path uses
 * AddChromeProjectItem, which adds the file and opens it in code view only. A deferred designer
 * opening goes through the shared autoOpenItem field and itemDesignerTimer, which are always set
 * together, and any unmatched wizard name, failed check or caught exception ends in
 * wizardResultFailure.
 */
using EnvDTE;
using ObroVik.Projects.Common;
using Common = ObroVik.Projects.Common;
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Resources;
using System.Linq.Expressions;
using System.Security.Principal;

namespace ObroVik.Wizard {
  public partial class OBDELIXWizard : IDTWizard, IWin32Window {

    /// <summary>
    /// Dispatches on the wizard name to one of the J# item kinds. Each branch runs in the same
    /// order: reference check, template load, ProcessItemTemplate, then an add helper, and it
    /// returns at the first failing check. A name that matches no branch, or a two-step branch
    /// whose first add fails, reaches the failure return at the end.
    /// </summary>
    private wizardResult AddItemToJSharpProject(string projectName, EnvDTE.ProjectItems projectItems, string newItemLocation, string newItemName,
      string productInstallDirectory, bool runSilent, object[] customParams, string sdkRoot) {

      // The as-cast yields null when the parent of projectItems is not a Project. Branches add
      // through project.ProjectItems rather than projectItems, while IsRTDProject,
      // ConvertToXllProject and the loader folder work from projectItems.ContainingProject.
      EnvDTE.Project project = projectItems.Parent as EnvDTE.Project;

      // customParams must hold at least one element and the first must be a string, or the index
      // or cast throws. Trimming lets the value match the fixed "WIZARD_NAME = ..." strings below
      // despite surrounding whitespace.
      string wizardName = ((string) customParams[0]).Trim();

      // The additional-module and ClickTwice module wizards skip CheckProjectType, so they can add
      // items to projects that fail that check. Every other wizard name, including unknown ones,
      // must pass it first.
      if ((!Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ")) &&
          (!Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = CLICKTWICEMODULEWIZ"))) {
        if (CheckProjectType(project) == false)
          return wizardResult.wizardResultFailure;
      }

      string registryRoot = application.RegistryRoot;
      // Path.GetFileName keeps only the text after the last separator, so a root such as "A\B\C"
      // becomes "C". ProcessItemTemplate receives this last segment, not the full root.
      registryRoot = Path.GetFileName(registryRoot);
      // When GetMajorVSVersion returns 11 or more, every designer-opening branch below defers the
      // designer through itemDesignerTimer; with lower values the designer opens immediately.
      bool designerActivator = GetMajorVSVersion() >= 11;

      // The extension is dropped before normalizing, so "Module1.jsl" starts as "Module1". The
      // result is passed to ProcessItemTemplate and reused for the SmartTag Impl file name and the
      // XLL manifest class name, while newItemName stays the file name on disk.
      string itemName = NormalizeItemName(Path.GetFileNameWithoutExtension(newItemName));
      // Computed once here and passed unchanged to every branch's ProcessItemTemplate call.
      string namespaceOfProject = GetProjectNamespace(projectName, project);

      if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = OLPROPERTYPAGEWIZ")) {

        // Add-in style branches check references for the Addin project type before touching the
        // template; a false result returns failure before this method reads or adds anything.
        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        // The resource name selects a template embedded in this assembly. ProcessItemTemplate gets
        // it by ref together with the item name, namespace, file name and target folder.
        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.PropertyPage.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        // The file is added from newItemLocation plus newItemName, the same folder and name
        // ProcessItemTemplate received. Passing true asks for the designer view, and
        // designerActivator decides whether that opening is deferred.
        return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true, designerActivator);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADDINMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.AddinModule.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true, designerActivator);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.AddinAdditionalModule.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true, designerActivator);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = EXCELADDINMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        SupportedOfficeVersion officeVersion;
        ArrayList vstoComponents;
        // CheckExcelSupport fills the Office version and VSTO component list through out
        // parameters. Both are needed by GenerateHostAccess below, and a false result stops before
        // any template is loaded.
        if (CheckExcelSupport(DallaRenLang.JSharp, project.ProjectItems, out officeVersion, out vstoComponents) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.ExcelAddinModule.jsl");

        // Both start empty, so if GenerateHostAccess leaves them unchanged the replacements below
        // simply remove the placeholders.
        string UsingSection = String.Empty;
        string HostAccess = String.Empty;

        string hostAccessForConnectionModule =
          Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.HostAccess.jsl");
        // The shared host-access snippet has its %SAFE_HOST_INTERFACE% marker replaced with
        // _Application before GenerateHostAccess receives it.
        hostAccessForConnectionModule = hostAccessForConnectionModule.Replace("%SAFE_HOST_INTERFACE%", "_Application");

        GenerateHostAccess(DallaRenLang.JSharp, vstoComponents, officeVersion, hostAccessForConnectionModule, ref HostAccess, ref UsingSection);

        // The $UsingSection$ and $HostAccess$ placeholders are filled before ProcessItemTemplate
        // runs, so the inserted host-access text also goes through that template processing.
        sContent = sContent.Replace("$UsingSection$", UsingSection);
        sContent = sContent.Replace("$HostAccess$", HostAccess);

        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true, designerActivator);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.OutlookItemsEventsClass.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        // Event classes open in code view right away: with both flags false there is no designer
        // and no timer.
        return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, false, false);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.OutlookFoldersEventsClass.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, false, false);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.OutlookItemEventsClass.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, false, false);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.ExcelWorksheetEventsClass.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, false, false);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = XLWORKSHEETMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.ExcelSheetModule.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true, designerActivator);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = WDDOCUMENTMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.WordDocumentModule.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true, designerActivator);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = CLICKONCEMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.ClickOnceModule.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true, designerActivator);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = XLLADDITIONALMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.XLLAdditionalModule.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true, designerActivator);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = RTDSERVERMODULEWIZ")) {

        // RTD server modules check references for the RTDServer type and then require IsRTDProject
        // on the containing project; either failure returns before the template is read.
        if (CheckReferences(project, OBDELIXNewProjectType.RTDServer) == false)
          return wizardResult.wizardResultFailure;

        if (!IsRTDProject(projectItems.ContainingProject))
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.RTDServerModule.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true, designerActivator);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = SMARTTAGMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.SmartTags) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.SmartTagModule.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);
        // The SmartTag item takes two files. The companion file is built and added only after the
        // main module is added successfully. If that first add fails, no return is taken here and
        // control falls to the failure return at the end.
        if (AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true, designerActivator) == wizardResult.wizardResultSuccess) {
          // The companion name reuses the normalized item name, so "SmartTag1.jsl" gives
          // "SmartTag1Impl.jsl" when NormalizeItemName leaves "SmartTag1" unchanged. newItemName
          // is overwritten so that the following ProcessItemTemplate call and add use the Impl
          // file.
          newItemName = itemName + "Impl.jsl";
          sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.SmartTagModuleImpl.jsl");
          ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);
          // The method's result is that of this second add alone; the companion opens in code view
          // at once without the timer.
          return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, false, false);
        }

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = XLLMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        // ConvertToXllProject runs before the template is loaded or the item added, so a later
        // failing add leaves the project already converted.
        if (!ConvertToXllProject(projectItems))
          return wizardResult.wizardResultFailure;

        // The loader folder sits beside the project file: a project at "D:\Work\Proj1.vjsproj"
        // gives "D:\Work\Loader". The manifest updated after a successful add is looked up in this
        // folder.
        string loaderFolder = Path.Combine(Path.GetDirectoryName(projectItems.ContainingProject.FullName), "Loader");

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.XLLModule.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);
        // The result is kept in a variable so the manifest is only touched on success.
        wizardResult res = AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true, designerActivator);
        if (res == wizardResult.wizardResultSuccess) {
          // The manifest receives the full class name, built from the project namespace and the
          // normalized item name. For example, namespace "MyAddin" and
          // "XLLModule1.jsl" give "MyAddin.XLLModule1". If adding the item fails, the manifest is
          // left untouched and the method returns failure at the end.
          SetXllClassNameInManifest(Path.Combine(loaderFolder, "adxloader.dll.manifest"), namespaceOfProject + "." + itemName);
          return res;
        }

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = CLICKTWICEMODULEWIZ")) {

        // ClickTwice modules check references for the Deployment type instead of Addin, and are
        // not required to pass CheckProjectType above.
        if (CheckReferences(project, OBDELIXNewProjectType.Deployment) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.JSharp.ClickTwiceModule.jsl");
        ProcessItemTemplate(DallaRenLang.JSharp, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true, designerActivator);

      }

      // Reached by a wizard name that no branch matches, and by the SmartTag and XLL branches when
      // their first add fails.
      return wizardResult.wizardResultFailure;

    }

    /// <summary>
    /// Chrome counterpart of AddItemToJSharpProject, using the same wizard names with .pas
    /// templates from the Prizm resources and DallaRenLang.Chrome. There is no designerActivator,
    /// and every item goes through AddChromeProjectItem. The RTD branch has no IsRTDProject check.
    /// No branch handles the XLL module or XLL additional module names, so those fall to failure.
    /// </summary>
    private wizardResult AddItemToChromeProject(string projectName, EnvDTE.ProjectItems projectItems, string newItemLocation, string newItemName,
      string productInstallDirectory, bool runSilent, object[] customParams, string sdkRoot) {

      EnvDTE.Project project = projectItems.Parent as EnvDTE.Project;

      string wizardName = ((string) customParams[0]).Trim();

      // Same exemption as in the J# path: additional modules and ClickTwice modules skip
      // CheckProjectType.
      if ((!Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ")) &&
          (!Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = CLICKTWICEMODULEWIZ"))) {
        if (CheckProjectType(project) == false)
          return wizardResult.wizardResultFailure;
      }

      string registryRoot = application.RegistryRoot;
      // Only the last segment of the registry root is kept, as in the J# path.
      registryRoot = Path.GetFileName(registryRoot);

      // Extension dropped, then normalized; the result also names the SmartTag Impl companion
      // below.
      string itemName = NormalizeItemName(Path.GetFileNameWithoutExtension(newItemName));
      string namespaceOfProject = GetProjectNamespace(projectName, project);

      if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = OLPROPERTYPAGEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.PropertyPage.pas");
        ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        // AddChromeProjectItem takes no view flags, so even designer-style items such as this
        // property page open in code view, and the project is not saved by this helper.
        return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADDINMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.AddinModule.pas");
        ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.AddinAdditionalModule.pas");
        ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = EXCELADDINMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        SupportedOfficeVersion officeVersion;
        ArrayList vstoComponents;
        // CheckExcelSupport is called with DallaRenLang.Chrome, and the host-access snippet below
        // comes from the .pas resource, so both follow the project's language.
        if (CheckExcelSupport(DallaRenLang.Chrome, project.ProjectItems, out officeVersion, out vstoComponents) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.ExcelAddinModule.pas");

        string UsingSection = String.Empty;
        string HostAccess = String.Empty;

        string hostAccessForConnectionModule =
          Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.HostAccess.pas");
        // The %SAFE_HOST_INTERFACE% marker is set to _Application before GenerateHostAccess
        // receives the snippet, as in the J# path.
        hostAccessForConnectionModule = hostAccessForConnectionModule.Replace("%SAFE_HOST_INTERFACE%", "_Application");

        GenerateHostAccess(DallaRenLang.Chrome, vstoComponents, officeVersion, hostAccessForConnectionModule, ref HostAccess, ref UsingSection);

        // Placeholders are filled before ProcessItemTemplate so the inserted text is processed
        // with the rest of the template.
        sContent = sContent.Replace("$UsingSection$", UsingSection);
        sContent = sContent.Replace("$HostAccess$", HostAccess);

        ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.OutlookItemsEventsClass.pas");
        ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.OutlookFoldersEventsClass.pas");
        ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.OutlookItemEventsClass.pas");
        ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.ExcelWorksheetEventsClass.pas");
        ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = XLWORKSHEETMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.ExcelSheetModule.pas");
        ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = WDDOCUMENTMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.WordDocumentModule.pas");
        ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = CLICKONCEMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Addin) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.ClickOnceModule.pas");
        ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = RTDSERVERMODULEWIZ")) {

        // Unlike the J# path, only the RTDServer reference check guards this branch.
        if (CheckReferences(project, OBDELIXNewProjectType.RTDServer) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.RTDServerModule.pas");
        ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems);

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = SMARTTAGMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.SmartTags) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.SmartTagModule.pas");
        ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);
        // As in the J# path, the Impl companion is written only after the main module is added; a
        // failed first add ends in the final failure return.
        if (AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems) == wizardResult.wizardResultSuccess) {
          // The companion takes the .pas extension, so "SmartTag1" gives "SmartTag1Impl.pas";
          // newItemName is overwritten for the next two calls.
          newItemName = itemName + "Impl.pas";
          sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.SmartTagModuleImpl.pas");
          ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);
          return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems);
        }

      } else if (Common.Utilities.CompareOBDELIXStrings(wizardName, "WIZARD_NAME = CLICKTWICEMODULEWIZ")) {

        if (CheckReferences(project, OBDELIXNewProjectType.Deployment) == false)
          return wizardResult.wizardResultFailure;

        string sContent = Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Prizm.ClickTwiceModule.pas");
        ProcessItemTemplate(DallaRenLang.Chrome, registryRoot, itemName, namespaceOfProject, newItemName, newItemLocation, ref sContent);

        return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems);

      }

      // Reached for unmatched wizard names, including the XLL names this method does not handle,
      // and for a SmartTag main module that failed to add.
      return wizardResult.wizardResultFailure;

    }

    /// <summary>
    /// Adds an existing file and saves its project without opening any view. The out item is
    /// cleared first, so callers see null if AddFromFile throws. If Save throws instead, theItem
    /// still holds the added item even though failure is returned. Exceptions are logged and shown
    /// through PackageLogger rather than rethrown.
    /// </summary>
    private wizardResult AddProjectItem(string fileName, ProjectItems projectItems, out ProjectItem theItem) {
      theItem = null;
      try {
        theItem = projectItems.AddFromFile(fileName);
        // The project is saved to its own FullName right after the add so the new item is written
        // to the project file.
        theItem.ContainingProject.Save(theItem.ContainingProject.FullName);
        return wizardResult.wizardResultSuccess;
      } catch (Exception ex) {
        Common.PackageLogger.LogAndMessage(this, ex);
      }
      return wizardResult.wizardResultFailure;
    }

    /// <summary>
    /// Adds a file and opens it in code view when activateDesigner is false. Otherwise it opens the
    /// designer, either at once or later when waitALittle is true. The project is saved after the
    /// view request. An exception from the add, open or save is logged and turns into failure, so
    /// the file may already be in the project when failure is returned.
    /// </summary>
    private wizardResult AddProjectItem(string fileName, ProjectItems projectItems,
      bool activateDesigner, bool waitALittle) {
      try {
        ProjectItem projectItem = projectItems.AddFromFile(fileName);
        if (activateDesigner) {
          if (waitALittle) {
            // The item is parked in the shared autoOpenItem field and the timer is enabled,
            // leaving the opening to the timer's handler. A second call before it fires overwrites
            // the parked item.
            autoOpenItem = projectItem;
            itemDesignerTimer.Enabled = true;
          } else
            projectItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
        } else
          projectItem.Open(EnvDTE.Constants.vsViewKindCode).Activate();
        // Saved through projectItems.ContainingProject, so the item's project is saved even when
        // projectItems belongs to a folder.
        projectItems.ContainingProject.Save(projectItems.ContainingProject.FullName);
        return wizardResult.wizardResultSuccess;
      } catch (Exception ex) {
        Common.PackageLogger.LogAndMessage(this, ex);
      }
      return wizardResult.wizardResultFailure;
    }

    /// <summary>
    /// Adds a designer file as a child of an existing item, then opens the parent, not the child,
    /// in the requested view. In the deferred case the parent is parked in autoOpenItem. Saving and
    /// error handling match the overload above.
    /// </summary>
    private wizardResult AddProjectItem(ProjectItem theParentItem, string designerFileName, 
      bool activateDesigner, bool waitALittle) {
      try {
        theParentItem.ProjectItems.AddFromFile(designerFileName);
        if (activateDesigner) {
          if (waitALittle) {
            autoOpenItem = theParentItem;
            itemDesignerTimer.Enabled = true;
          } else
            theParentItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
        } else
          theParentItem.Open(EnvDTE.Constants.vsViewKindCode).Activate();
        theParentItem.ContainingProject.Save(theParentItem.ContainingProject.FullName);
        return wizardResult.wizardResultSuccess;
      } catch (Exception ex) {
        Common.PackageLogger.LogAndMessage(this, ex);
      }
      return wizardResult.wizardResultFailure;
    }

    /// <summary>
    /// Adds the file, opens it in code view and activates it in one chain; an exception at any step
    /// is logged and reported as failure. Unlike the J# helpers, it does not save the project.
    /// </summary>
    private wizardResult AddChromeProjectItem(string fileName, ProjectItems projectItems) {
      try {
        projectItems.AddFromFile(fileName).Open(EnvDTE.Constants.vsViewKindCode).Activate();
        return wizardResult.wizardResultSuccess;
      } catch (Exception ex) {
        Common.PackageLogger.LogAndMessage(this, ex);
      }
      return wizardResult.wizardResultFailure;
    }

  }

}
