/*
 * Generates C++ source files for a Visual Studio project from embedded templates, choosing them by
 * the wizard name passed as the first custom parameter. AddItemToCppProject first validates the
 * project and derives a class name, a namespace and a build folder name. It then runs one branch
 * per wizard name. Each branch checks project references, loads a header and usually a .cpp
 * template, fills both through ProcessItemTemplate with the same values, and passes the resulting
 * paths to AddVCProjectItem. The Excel module builds host access code first, the smart tag module
 * adds a second Impl pair only after the first pair succeeds, and the XLL module converts the
 * project before adding files and updates a loader manifest afterwards.
 */
using System;
using System.IO;
using System.Security;
using System.Collections;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Build.Tasks;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using EnvDTE;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace ObroVik.Wizard
{
	public partial class OBDELIXWizard : IDTWizard, IWin32Window
	{		
		#region AddItemToCppProject

		/// <summary>
		/// Returns the result of the last AddVCProjectItem call its branch makes, or
		/// wizardResultFailure when a check fails, when a smart tag or XLL add does not succeed, or
		/// when no branch matches. customParams[0] must be a string holding the whole wizard name
		/// line, e.g. "WIZARD_NAME = ADDINMODULEWIZ", or the cast throws. newItemName supplies the
		/// class name, and newItemLocation is the folder for every generated file.
		/// </summary>
		private EnvDTE.wizardResult AddItemToCppProject(string projectName, EnvDTE.ProjectItems projectItems, string newItemLocation, string newItemName, 
			string productInstallDirectory, object[] customParams, string sdkRoot)
		{
			EnvDTE.Project project;
			// The as-cast yields null when the parent of projectItems is not a Project, yet every
			// branch below dereferences project, so it must resolve to a Project here.
			project = projectItems.Parent as EnvDTE.Project;
            // Trim removes surrounding whitespace before the comparisons, and each comparison uses
            // the whole "WIZARD_NAME = ..." line, not just the name after the equals sign.
            string strWizardName = ((string)customParams[0]).Trim();
            // The additional-module and click-twice wizards are exempt from CheckProjectType, so
            // they go on even when that check would fail; every other wizard name stops here when
            // it returns false.
            if (!ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ") &&
                !ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = CLICKTWICEMODULEWIZ") &&
                !CheckProjectType(project))
            {
				return EnvDTE.wizardResult.wizardResultFailure;
			}
			// Only the last segment of the host's registry root is kept, e.g. "A\B\C" gives "C";
			// that value goes to every ProcessItemTemplate and AddVCProjectItem call below.
			string sBuildDir = application.RegistryRoot;
			sBuildDir = Path.GetFileName(sBuildDir);
			// The extension is dropped before NormalizeItemName runs, so "MyModule.cpp" enters as
			// "MyModule"; every generated file name below is built from the result.
			string sClassName = NormalizeItemName(Path.GetFileNameWithoutExtension(newItemName));
			// The namespace is computed once and passed to every template; the XLL branch also
			// uses it to build the manifest value.
			string sProjectNS = GetProjectNamespace(projectName, project);
			    
			// In each branch, the file names passed to ProcessItemTemplate must match the paths
			// later given to AddVCProjectItem, since both are built from newItemLocation and
			// sClassName.
			if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = OLPROPERTYPAGEWIZ"))
			{
				// Property pages use the Addin reference set, as most branches do; only the RTD
				// server, smart tag and click-twice branches ask for a different type.
				if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// The template text is passed by ref, so sData holds the processed text
				// afterwards; the header and the source are handled in two separate calls, each
				// with its own file name.
				string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.PropertyPage.h");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

				string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.PropertyPage.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

				// The final argument is true here and in the other module branches, and false in
				// the Outlook and Excel event-class branches and for the smart tag Impl pair.
				return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"), 
					Path.Combine(newItemLocation, sClassName + ".cpp"), 
					project.ProjectItems, 
					sBuildDir, true);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = ADDINMODULEWIZ"))
			{
				if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.AddinModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

				string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.AddinModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

				return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"), 
					Path.Combine(newItemLocation, sClassName + ".cpp"), 
					project.ProjectItems, 
					sBuildDir, true);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ"))
			{
				// This wizard name skipped CheckProjectType at the top, so CheckReferences is the
				// only project check it gets.
				if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.AddinAdditionalModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

				string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.AddinAdditionalModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

				return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"), 
					Path.Combine(newItemLocation, sClassName + ".cpp"), 
					project.ProjectItems, 
					sBuildDir, true);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = EXCELADDINMODULEWIZ"))
			{
				if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// Both out values are filled by CheckExcelSupport and used only after it returns
				// true; they are then passed to GenerateHostAccess.
				ArrayList combinedHostBindings;
				SupportedOfficeVersion supportedOfficeVersion;
				if (!CheckExcelSupport(DallaRenLang.CPP, project.ProjectItems, out supportedOfficeVersion, out combinedHostBindings))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.ExcelAddinModule.h");
				// The using section and the host access text start empty, are filled by
				// GenerateHostAccess through ref, and are then spliced into the header's
				// $UsingSection$ and $HostAccess$ markers.
				string sUsingSection = string.Empty;
				string sHostAccess = string.Empty;
				string sHost = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewProject.Common.HostAccess.cpp");
				// The shared host-access template gets its %SAFE_HOST_INTERFACE% marker set to
				// _Application before GenerateHostAccess receives it.
				sHost= sHost.Replace("%SAFE_HOST_INTERFACE%", "_Application");
				GenerateHostAccess(DallaRenLang.CPP, combinedHostBindings, supportedOfficeVersion, sHost, ref sHostAccess, ref sUsingSection);
				sData = sData.Replace("$UsingSection$", sUsingSection);
                // Every asterisk in the generated host access text becomes a caret, the C++/CLI
                // handle declarator, so "Application*" turns into "Application^"; the using
                // section is not touched.
                sHostAccess = sHostAccess.Replace("*", "^");
                sData = sData.Replace("$HostAccess$", sHostAccess);
				// Both marker replacements happen before this call, so the inserted text is part
				// of what ProcessItemTemplate receives.
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

				string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.ExcelAddinModule.cpp");
				// Only the Excel header gets host access splicing; the .cpp template goes straight
				// to ProcessItemTemplate.
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

				return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"), 
					Path.Combine(newItemLocation, sClassName + ".cpp"), 
					project.ProjectItems, 
					sBuildDir, true);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ"))
			{
				if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.OutlookItemsEventsClass.h");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

				string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.OutlookItemsEventsClass.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

				// Event-class branches pass false as the final flag, unlike the module branches
				// around them.
				return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"), 
					Path.Combine(newItemLocation, sClassName + ".cpp"), 
					project.ProjectItems, 
					sBuildDir, false);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ"))
			{
				if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.OutlookFoldersEventsClass.h");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

				string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.OutlookFoldersEventsClass.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

				return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"), 
					Path.Combine(newItemLocation, sClassName + ".cpp"), 
					project.ProjectItems, 
					sBuildDir, false);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ"))
			{
				if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.OutlookItemEventsClass.h");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

				string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.OutlookItemEventsClass.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

				return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"), 
					Path.Combine(newItemLocation, sClassName + ".cpp"), 
					project.ProjectItems, 
					sBuildDir, false);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ"))
			{
				if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// The worksheet events class follows the same pattern as the Outlook event-class
				// branches: Addin references and false as the final flag.
				string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.ExcelWorksheetEventsClass.h");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

				string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.ExcelWorksheetEventsClass.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

				return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"), 
					Path.Combine(newItemLocation, sClassName + ".cpp"), 
					project.ProjectItems, 
					sBuildDir, false);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = XLWORKSHEETMODULEWIZ"))
			{
				if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// The worksheet module uses the ExcelSheetModule templates and passes true, unlike
				// the worksheet events class above.
				string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.ExcelSheetModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

				string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.ExcelSheetModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

				return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"), 
					Path.Combine(newItemLocation, sClassName + ".cpp"), 
					project.ProjectItems, 
					sBuildDir, true);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = WDDOCUMENTMODULEWIZ"))
			{
				if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.WordDocumentModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

				string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.WordDocumentModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

				return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"), 
					Path.Combine(newItemLocation, sClassName + ".cpp"), 
					project.ProjectItems, 
					sBuildDir, true);
			}
            else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = CLICKONCEMODULEWIZ"))
            {
                if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
                {
                    return EnvDTE.wizardResult.wizardResultFailure;
                }
                // The ClickOnce module is header-only: no .cpp template is loaded, and
                // string.Empty is passed in place of the source path.
                string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.ClickOnceModule.h");
                ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

                return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"), string.Empty,
                    project.ProjectItems, 
                    sBuildDir, true);
            }
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = XLLADDITIONALMODULEWIZ"))
			{
				if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.XLLAdditionalModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

				string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.XLLAdditionalModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

				return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"), 
					Path.Combine(newItemLocation, sClassName + ".cpp"), 
					project.ProjectItems, 
					sBuildDir, true);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = RTDSERVERMODULEWIZ"))
			{
				// The RTD server module checks references for the RTDServer project type instead
				// of Addin.
				if (!CheckReferences(project, OBDELIXNewProjectType.RTDServer))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.RTDServerModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

				string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.RTDServerModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

				return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"), 
					Path.Combine(newItemLocation, sClassName + ".cpp"), 
					project.ProjectItems, 
					sBuildDir, true);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = SMARTTAGMODULEWIZ"))
			{
				// Smart tag modules require the SmartTags reference set before any template is
				// loaded.
				if (!CheckReferences(project, OBDELIXNewProjectType.SmartTags))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.SmartTagModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

				string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.SmartTagModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

				// The Impl pair is generated only when the first add succeeds; otherwise the
				// branch falls through to the final failure return.
				if (AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"),
									Path.Combine(newItemLocation, sClassName + ".cpp"),
									project.ProjectItems, 
									sBuildDir, true) == EnvDTE.wizardResult.wizardResultSuccess)
				{
					// sData and sData2 are reused for the Impl templates, whose file names add an
					// "Impl" suffix. For class "Tag1" the files are Tag1Impl.h and Tag1Impl.cpp,
					// while the class name passed to the template stays "Tag1".
					sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.SmartTagModuleImpl.h");
					ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + "Impl.h", newItemLocation, ref sData);

					sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.SmartTagModuleImpl.cpp");
					ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + "Impl.cpp", newItemLocation, ref sData2);

					// The branch returns the result of this second add, which passes false as the
					// final flag.
					return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + "Impl.h"),
						Path.Combine(newItemLocation, sClassName + "Impl.cpp"),
						project.ProjectItems, 
						sBuildDir, false);
				}
			}	
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = XLLMODULEWIZ"))
			{
				if (!CheckReferences(project, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// The project is converted before any file is generated; if the conversion fails,
				// nothing is templated or added.
				if (!ConvertToXllProject(projectItems))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}

				// The loader folder is "Loader" beside the project file, so a project at
				// C:\Work\Proj\Proj.vcproj gives C:\Work\Proj\Loader; the manifest updated below
				// lives there.
				string loaderDir = Path.Combine(Path.GetDirectoryName(projectItems.ContainingProject.FullName), "Loader");
				
				string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.XLLModule.h");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

				string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.XLLModule.cpp");
				ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

				// The result is held instead of being returned at once so that the manifest is
				// changed only on success.
				EnvDTE.wizardResult res = 
					AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"),
					Path.Combine(newItemLocation, sClassName + ".cpp"), 
					project.ProjectItems, 
					sBuildDir, true);


				if (res == EnvDTE.wizardResult.wizardResultSuccess)
				{
					// The manifest gets the namespace plus the normalized sClassName, the name of
					// the generated class. For namespace "Acme" and item "XllModule1.cpp" the
					// value is "Acme.XllModule1".
					SetXllClassNameInManifest(Path.Combine(loaderDir, "adxloader.dll.manifest"), sProjectNS + "." + sClassName);
					// A failed add skips this return and reaches the final failure return.
					return res;
				}
			}
            else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strWizardName, "WIZARD_NAME = CLICKTWICEMODULEWIZ"))
            {
                // The click-twice wizard skipped CheckProjectType at the top and checks the
                // Deployment reference set instead.
                if (!CheckReferences(project, OBDELIXNewProjectType.Deployment))
                {
                    return EnvDTE.wizardResult.wizardResultFailure;
                }
                string sData = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.ClickTwiceModule.h");
                ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".h", newItemLocation, ref sData);

                string sData2 = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s(@"ObroVik.Wizard.Templates.NewItem.Cpp.ClickTwiceModule.cpp");
                ProcessItemTemplate(DallaRenLang.CPP, sBuildDir, sClassName, sProjectNS, sClassName + ".cpp", newItemLocation, ref sData2);

                return AddVCProjectItem(Path.Combine(newItemLocation, sClassName + ".h"),
                    Path.Combine(newItemLocation, sClassName + ".cpp"),
                    project.ProjectItems, 
                    sBuildDir, true);                
            }
			// Reached when no wizard name matched, when the smart tag's first add failed, or when
			// the XLL add did not succeed.
			return EnvDTE.wizardResult.wizardResultFailure;
		}
		#endregion
	}
}
