/*
 * Adds a new C++ item to an open Visual Studio project and positions wizard dialogs over the IDE
 * window. AddItemToCppProject reads the wizard name from the first custom parameter, checks the
 * project and its references, and then picks one branch per wizard name. Each branch loads
 * embedded header and source templates, hands them with the normalized item name, namespace and
 * registry root to ProcessItemTemplate, and registers the resulting paths through
 * AddVCProjectItem. A few branches do extra work: the Excel module fills host-access placeholders,
 * the smart tag module adds a second pair of files, and the XLL module converts the project and
 * edits the loader manifest. SetWindowPosition is separate and only moves a form.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.IO;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Path = System.IO.Path;
using Directory = System.IO.Directory;
using File = System.IO.File;
using ObroVik.Projects.Common;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Marshal = System.Runtime.InteropServices.Marshal;

namespace ObroVik.Wizard {
	#region OBDELIXWizard17
	public partial class OBDELIXWizard17 : IDTWizard, IWin32Window {
		#region private members
		/// <summary>
		/// Returns wizardResultSuccess only when the chosen branch's AddVCProjectItem call reports
		/// success. Any failed check, an unknown wizard name, or a failed add in the smart tag or
		/// XLL branches ends in wizardResultFailure. projectName is used only to work out the
		/// namespace, and productInstallDirectory and sdkRoot are not read here.
		/// </summary>
		private wizardResult AddItemToCppProject(string projectName, ProjectItems projectItems, string newItemLocation, string newItemName,
			string productInstallDirectory, Object[] customParams, string sdkRoot) {
			// The as cast yields null rather than throwing when the parent of projectItems is not
			// a Project. Every later step reads the project through this variable.
			Project currentProject = projectItems.Parent as Project;

			// customParams[0] must be a string holding text of the form "WIZARD_NAME = ...". Trim
			// removes surrounding whitespace so that every later comparison sees the bare text.
			string newProjectType = ((string)customParams[0]).Trim();

			// The project-type check is skipped for the additional add-in module and the
			// ClickTwice module. Because && short-circuits, CheckProjectType is not even called
			// when the name is one of those two. Every other wizard name, including unknown ones,
			// must pass CheckProjectType before anything else runs.
			if (!Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ") &&
				!Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = CLICKTWICEMODULEWIZ") &&
				!CheckProjectType(currentProject))
				return wizardResult.wizardResultFailure;

			// Every ProcessItemTemplate and AddVCProjectItem call in this method receives this
			// value.
			string RegRootForProj = application.RegistryRoot;
			// Path.GetFileName keeps only the last backslash-separated segment of the registry
			// root, so "A\B\C" becomes "C".
			RegRootForProj = Path.GetFileName(RegRootForProj);

			// The extension is stripped before normalizing, so "Module1.h" becomes "Module1" and
			// then goes through NormalizeItemName. The result is the base name of every generated
			// file, such as Module1.h, Module1.cpp or Module1Impl.h.
			string newItemNameN = NormalizeItemName(Path.GetFileNameWithoutExtension(newItemName));

			// The namespace goes into every processed template and, in the XLL branch, into the
			// manifest class name.
			string NamespaceForProj = GetProjectNamespace(projectName, currentProject);

			#region attempt to add a new item to the project
			// Each branch below follows the same pattern: check references for the required
			// project type, load the .h then the .cpp template, process each with its target file
			// name, then add both paths. The paths handed to AddVCProjectItem are built from the
			// same location and names that ProcessItemTemplate received, so a name change must be
			// made in both places.
			if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = OLPROPERTYPAGEWIZ")) {
				// A failed reference check returns before any template is loaded or any item is
				// added.
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.Addin))
					return wizardResult.wizardResultFailure;

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.PropertyPage.h");
				// The template text is passed by ref, so ProcessItemTemplate can rewrite it in
				// place. The target file name and location tell it which file the text belongs to.
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.PropertyPage.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				// The final boolean passed here is true; the Outlook items, folders and item
				// events classes and the worksheet events class pass false instead.
				return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, true);
			}

			if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = ADDINMODULEWIZ")) {
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.Addin))
					return wizardResult.wizardResultFailure;

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.AddinModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.AddinModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, true);
			}

			if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ")) {
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.Addin))
					return wizardResult.wizardResultFailure;

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.AddinAdditionalModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.AddinAdditionalModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, true);
			}

			// The Excel add-in module is the only branch whose header gets host-access code built
			// at run time, and only the header receives it.
			if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = EXCELADDINMODULEWIZ")) {
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.Addin))
					return wizardResult.wizardResultFailure;

				ArrayList validRefNames;
				SupportedOfficeVersion supportedOfficeVersion;
				// CheckExcelSupport supplies the supported Office version and the list of valid
				// reference names through out parameters. If it fails, nothing is added.
				if (!CheckExcelSupport(DallaRenLang.CPP, currentProject.ProjectItems, out supportedOfficeVersion, out validRefNames)) {
					return wizardResult.wizardResultFailure;
				}

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.ExcelAddinModule.h");
				// Both strings start empty and are filled by GenerateHostAccess through ref. If it
				// adds nothing, the placeholders below are replaced with empty text.
				string UsingSection = string.Empty;
				string HostAccess = string.Empty;

				string NewItemTemplateCppHA = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.HostAccess.cpp");
				// The shared HostAccess snippet is fixed to the _Application interface before
				// being handed to GenerateHostAccess as its pattern.
				NewItemTemplateCppHA = NewItemTemplateCppHA.Replace("%SAFE_HOST_INTERFACE%", "_Application");
				GenerateHostAccess(DallaRenLang.CPP, validRefNames, supportedOfficeVersion, NewItemTemplateCppHA, ref HostAccess, ref UsingSection);

				// The $UsingSection$ and $HostAccess$ placeholders are filled before
				// ProcessItemTemplate runs, so the template processing sees the finished text.
				NewItemTemplateH = NewItemTemplateH.Replace("$UsingSection$", UsingSection);
				// Every asterisk in the generated host-access text becomes a caret before it is
				// inserted into the header; for example, "a*" turns into "a^".
				HostAccess = HostAccess.Replace("*", "^");
				NewItemTemplateH = NewItemTemplateH.Replace("$HostAccess$", HostAccess);
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.ExcelAddinModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, true);
			}

			if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ")) {
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.Addin))
					return wizardResult.wizardResultFailure;

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.OutlookItemsEventsClass.h");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.OutlookItemsEventsClass.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				// This is the first branch that passes false as the last argument to
				// AddVCProjectItem; the files are still added the same way.
				return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, false);
			}

			if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ")) {
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.Addin))
					return wizardResult.wizardResultFailure;

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.OutlookFoldersEventsClass.h");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.OutlookFoldersEventsClass.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, false);
			}

			if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ")) {
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.Addin))
					return wizardResult.wizardResultFailure;

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.OutlookItemEventsClass.h");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.OutlookItemEventsClass.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, false);
			}

			if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ")) {
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.Addin))
					return wizardResult.wizardResultFailure;

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.ExcelWorksheetEventsClass.h");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.ExcelWorksheetEventsClass.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, false);
			}

			// The worksheet module and the Word document module go back to passing true.
			if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = XLWORKSHEETMODULEWIZ")) {
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.Addin))
					return wizardResult.wizardResultFailure;

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.ExcelSheetModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.ExcelSheetModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, true);
			}

			if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = WDDOCUMENTMODULEWIZ")) {
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.Addin))
					return wizardResult.wizardResultFailure;

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.WordDocumentModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.WordDocumentModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, true);
			}

			// The ClickOnce module has only a header template. String.Empty takes the place of the
			// .cpp path when the item is added.
			if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = CLICKONCEMODULEWIZ")) {
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.Addin))
					return wizardResult.wizardResultFailure;

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.ClickOnceModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), String.Empty, currentProject.ProjectItems, RegRootForProj, true);
			}

			if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = XLLADDITIONALMODULEWIZ")) {
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.Addin))
					return wizardResult.wizardResultFailure;

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.XLLAdditionalModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.XLLAdditionalModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, true);
			}

			// The RTD server module checks references for OBDELIXNewProjectType.RTDServer rather
			// than Addin.
			if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = RTDSERVERMODULEWIZ")) {
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.RTDServer))
					return wizardResult.wizardResultFailure;

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.RTDServerModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.RTDServerModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, true);
			}

			if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = SMARTTAGMODULEWIZ")) {
				// The smart tag module checks references against the SmartTags project type.
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.SmartTags))
					return wizardResult.wizardResultFailure;

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.SmartTagModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.SmartTagModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				// The smart tag module adds two pairs of files. The Impl pair is generated and
				// added only when the first pair was added successfully.
				if (AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, true)
					== wizardResult.wizardResultSuccess) {

					NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.SmartTagModuleImpl.h");
					// The Impl files reuse the same normalized base name with "Impl" appended, so
					// item "Tag1" gives Tag1Impl.h and Tag1Impl.cpp.
					ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + "Impl.h", newItemLocation, ref NewItemTemplateH);

					NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.SmartTagModuleImpl.cpp");
					ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + "Impl.cpp", newItemLocation, ref NewItemTemplateCpp);

					// The result of adding the Impl pair becomes the method's result, and it is
					// added with false as the last argument.
					return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + "Impl.h"), Path.Combine(newItemLocation, newItemNameN + "Impl.cpp"), currentProject.ProjectItems, RegRootForProj, false);
				}

			}
			else if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = XLLMODULEWIZ")) {
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.Addin))
					return wizardResult.wizardResultFailure;

				// The project is converted before any template is processed. If the conversion
				// fails, no XLL files are generated or added.
				if (!ConvertToXllProject(projectItems))
					return wizardResult.wizardResultFailure;

				// The Loader folder sits beside the project file. A project at C:\P\My.vcxproj
				// gives C:\P\Loader as the folder whose manifest is edited below.
				string destinationLoaderFolder = Path.Combine(Path.GetDirectoryName(projectItems.ContainingProject.FullName), "Loader");

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.XLLModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.XLLModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				// The result is kept in a variable because the manifest update further down
				// depends on it.
				wizardResult res = AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, true);

				if (res == wizardResult.wizardResultSuccess) {
					// The manifest class name is built from the normalized item name, as the
					// files are. Namespace "Addin" with item "Module1.h" gives "Addin.Module1".
					// The manifest is touched only after the item was added.
					SetXllClassNameInManifest(Path.Combine(destinationLoaderFolder, "adxloader.dll.manifest"), NamespaceForProj + "." + newItemNameN);
					// A failed XLL add skips the manifest update and falls through to the failure
					// return below, even if res held a different non-success value.
					return res;
				}
				
			}
			else if (Utilities.CompareOBDELIXStrings(newProjectType, "WIZARD_NAME = CLICKTWICEMODULEWIZ")) {
				// The ClickTwice module checks references against the Deployment project type. It
				// is one of the two wizard names exempt from the project-type check at the top.
				if (!CheckReferences(currentProject, OBDELIXNewProjectType.Deployment))
					return wizardResult.wizardResultFailure;

				string NewItemTemplateH = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.ClickTwiceModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".h", newItemLocation, ref NewItemTemplateH);

				string NewItemTemplateCpp = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.Cpp.ClickTwiceModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, RegRootForProj, newItemNameN, NamespaceForProj, newItemNameN + ".cpp", newItemLocation, ref NewItemTemplateCpp);

				return AddVCProjectItem(Path.Combine(newItemLocation, newItemNameN + ".h"), Path.Combine(newItemLocation, newItemNameN + ".cpp"), currentProject.ProjectItems, RegRootForProj, true);
			}
			#endregion
			// This line is reached for a wizard name no branch matches. It is also reached when
			// the smart tag or XLL add does not succeed.
			return wizardResult.wizardResultFailure;
		}
		/// <summary>
		/// Centers the form over the foreground window, but only when that window's class name
		/// starts with "HwndWrapper["; otherwise the form keeps its current location. For example,
		/// a window spanning Left 100 to Right 1100 and Top 50 to Bottom 850, with a 400 by 300
		/// form, gives x = 100 + (500 - 200) = 400 and y = 50 + (400 - 150) = 300.
		/// </summary>
		private void SetWindowPosition(Form form) {
			IntPtr hWnd = Utilities.GetForegroundWindow();
			// A zero handle means there is no foreground window to read, so the form is left where
			// it is.
			if (hWnd != IntPtr.Zero) {
				string lpClassName = Utilities.GetClassName(hWnd);
				// The null-or-empty test comes first, so StartsWith is never called on a missing
				// class name.
				if (!string.IsNullOrEmpty(lpClassName) && lpClassName.StartsWith("HwndWrapper[")) {
					WinAPI.RECT lpRect;
					WinAPI.GetWindowRect(hWnd, out lpRect);
					// All values are ints, so each halving is integer division. An odd width or
					// height is rounded toward zero before the offsets are combined.
					form.Location = new System.Drawing.Point(lpRect.Left + (((lpRect.Right - lpRect.Left) / 2) - (form.Width / 2)), lpRect.Top + (((lpRect.Bottom - lpRect.Top) / 2) - (form.Height / 2)));
				}
			}
		}
		#endregion
	}
	#endregion
}
