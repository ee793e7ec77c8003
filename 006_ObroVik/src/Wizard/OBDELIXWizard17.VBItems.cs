/*
 * Turns a wizard name, passed as the first custom parameter, into new Visual Basic items in an
 * EnvDTE project, and separately adds C++ header and source files to a project. AddItemToVBProject
 * trims the wizard name, runs a project type check for most names, and derives the names shared by
 * every branch. A chain of string comparisons then picks one branch. Each branch checks
 * references, fills an embedded template through ProcessItemTemplate, adds the file with
 * AddProjectItem and, in most branches, adds a designer file only after that first add succeeds.
 * Every path returns an EnvDTE.wizardResult, and the first failing step's result is the one
 * returned. AddVCProjectItem adds the files, can set a file type by reflection, opens the header,
 * saves the project, and turns any exception into a logged failure.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.XPath;
using EnvDTE80;

namespace ObroVik.Wizard
{
	#region OBDELIXWizard

	public partial class OBDELIXWizard17 : EnvDTE.IDTWizard, System.Windows.Forms.IWin32Window
	{
		#region Helper Methods

		/// <summary>
		/// Returns failure when the project type or reference check fails or the wizard name
		/// matches no branch. Otherwise it returns the result of the last AddProjectItem call the
		/// chosen branch reached.
		/// </summary>
		private EnvDTE.wizardResult AddItemToVBProject(string projectName, EnvDTE.ProjectItems projectItems, 
			string newItemLocation, string newItemName, string productInstallDirectory, bool runSilent, object[] customParams,
			string sdkRoot)
		{
			// The as cast gives null when the collection's parent is not an EnvDTE.Project, for
			// example a folder item. The branches add their files through proj.ProjectItems, not
			// through projectItems.
			EnvDTE.Project proj = projectItems.Parent as EnvDTE.Project;
			// An empty customParams array throws IndexOutOfRangeException here, and a null first
			// element throws NullReferenceException at Trim. Trimming keeps surrounding whitespace
			// out of every comparison below.
			String strDataItem = ((string)customParams[0]).Trim();

			// Because && short-circuits, CheckProjectType is never called for
			// ADDINADDITIONALMODULEWIZ or CLICKTWICEMODULEWIZ. Those two names reach their
			// branches whatever the project type is.
			if (!ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ") &&
				!ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = CLICKTWICEMODULEWIZ") &&
				(!CheckProjectType(proj)))
				return EnvDTE.wizardResult.wizardResultFailure;
			// Path.GetFileName keeps only the last segment of the registry root, so "A\B\C" gives
			// "C". That segment is the company name argument of every ProcessItemTemplate call.
			string companyName = application.RegistryRoot;
			companyName = Path.GetFileName(companyName);

			string xmlInstr;
			// Computed once and passed as the last argument of every designer-file AddProjectItem
			// call. A major version of 10 gives false and 11 gives true.
			bool isConnectClassRequired = this.GetMajorVSVersion() >= 11;
			// The normalized base name is used for the class-name argument, for the smart tag Impl
			// file name and for the XLL manifest class name.
			string itemName = this.NormalizeItemName(Path.GetFileNameWithoutExtension(newItemName));
			string projNamespace = this.GetProjectNamespace(projectName, proj);
			// "Module1.vb" gives "Module1.Designer.vb". The original extension is kept, so the
			// designer file has the same extension as the main file.
			string designerName = Path.GetFileNameWithoutExtension(newItemName) + ".Designer" + Path.GetExtension(newItemName);

			// Every module branch runs the same order: reference check, fill the main template,
			// add the main file and take its ProjectItem, then add the designer. A failed main add
			// is returned before any designer file is attempted.
			if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = OLPROPERTYPAGEWIZ"))
			{
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// PropertyPage
				string strCodePropertyPage = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.PropertyPage.vb");
				// The template string is edited in place through ref. AddProjectItem then gets a
				// path built from the same location and name that were passed here.
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref strCodePropertyPage);
				EnvDTE.ProjectItem projPropertyPage;
				// This overload hands back the new ProjectItem, which the designer add below needs
				// as its parent argument.
				EnvDTE.wizardResult addItemResult = this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems,
					out projPropertyPage);
				if (addItemResult == EnvDTE.wizardResult.wizardResultSuccess)
				{
					// Designer support
					string strCodeDesignerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
					// Builds the designer lines that replace $InitializeProperties$: a comment
					// header, Name, and a fixed Size of 413 by 358. The tabs indent them three
					// levels.
					xmlInstr = "'\r\n";
					xmlInstr += "\t\t\t' $ClassName$\r\n";
					xmlInstr += "\t\t\t'\r\n";
					xmlInstr += "\t\t\tMe.Name = \"$ClassName$\"\r\n";
					xmlInstr += "\t\t\tMe.Size = New System.Drawing.Size(413, 358)";

					// This Replace runs before ProcessItemTemplate, so the $ClassName$ tokens just
					// inserted are part of the text that call receives.
					strCodeDesignerSupport = strCodeDesignerSupport.Replace("$InitializeProperties$", xmlInstr);
					// The designer text is processed with designerName rather than newItemName, so
					// it is tied to the ".Designer" file.
					this.ProcessItemTemplate(DallaRenLang.CSharp, companyName, itemName, projNamespace, designerName, newItemLocation, ref strCodeDesignerSupport);
					// The first argument is the main ProjectItem from the previous add. This
					// call's result overwrites the earlier success.
					addItemResult = this.AddProjectItem(projPropertyPage,
						Path.Combine(newItemLocation, designerName),
						true, isConnectClassRequired);
				}
				// Holds the designer result when the main add succeeded, otherwise the main add's
				// failure.
				return addItemResult;
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = ADDINMODULEWIZ"))
			{
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// AddinModule
				string strCodeAddinModule = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.AddinModule.vb");
				// Same flow as the property page branch, but with the add-in module template and
				// no Size line.
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref strCodeAddinModule);
				EnvDTE.ProjectItem projAddinModule;
				EnvDTE.wizardResult addItemResult = this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems,
					out projAddinModule);
				if (addItemResult == EnvDTE.wizardResult.wizardResultSuccess)
				{
					// Designer support
					string strCodeDesignerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
					xmlInstr = "'\r\n";
					xmlInstr += "\t\t\t' $ClassName$\r\n";
					xmlInstr += "\t\t\t'\r\n";
					// The designer sets AddinName to the class name token.
					xmlInstr += "\t\t\tMe.AddinName = \"$ClassName$\"\r\n";
					strCodeDesignerSupport = strCodeDesignerSupport.Replace("$InitializeProperties$", xmlInstr);
					this.ProcessItemTemplate(DallaRenLang.CSharp, companyName, itemName, projNamespace, designerName, newItemLocation, ref strCodeDesignerSupport);
					addItemResult = this.AddProjectItem(projAddinModule,
						Path.Combine(newItemLocation, designerName),
						true, isConnectClassRequired);
				}
				return addItemResult;
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ"))
			{
				// CheckProjectType was skipped at entry for this name, so this reference check is
				// the only gate before template work.
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// AddinAdditionalModule
				string strCodeAddinAdditionalModule = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.AddinAdditionalModule.vb");
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref strCodeAddinAdditionalModule);
				EnvDTE.ProjectItem projAddinAdditionalModule;
				EnvDTE.wizardResult addItemResult = this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems,
					out projAddinAdditionalModule);
				if (addItemResult == EnvDTE.wizardResult.wizardResultSuccess)
				{
					// Designer support
					string strCodeDesignerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
					xmlInstr = "'\r\n";
					xmlInstr += "\t\t\t' $ClassName$\r\n";
					xmlInstr += "\t\t\t'\r\n";
					// Unlike the add-in module, this designer sets ModuleName rather than
					// AddinName.
					xmlInstr += "\t\t\tMe.ModuleName = \"$ClassName$\"\r\n";
					strCodeDesignerSupport = strCodeDesignerSupport.Replace("$InitializeProperties$", xmlInstr);
					this.ProcessItemTemplate(DallaRenLang.CSharp, companyName, itemName, projNamespace, designerName, newItemLocation, ref strCodeDesignerSupport);
					addItemResult = this.AddProjectItem(projAddinAdditionalModule,
						Path.Combine(newItemLocation, designerName),
						true, isConnectClassRequired);
				}
				return addItemResult;
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = EXCELADDINMODULEWIZ"))
			{
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				ArrayList requiredReferences;
				SupportedOfficeVersion supportedOffice;
				// Runs only after the reference check passes. It outputs the supported Office
				// version and a reference list that GenerateHostAccess uses below. On failure the
				// branch ends before any file is added.
				if (!this.CheckExcelSupport(DallaRenLang.VB, proj.ProjectItems, out supportedOffice, out requiredReferences))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}

				// ExcelAddinModule
				string xlAddinModule = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.ExcelAddinModule.vb");
				// Both start empty and are filled through ref by GenerateHostAccess. If that call
				// leaves them empty, the placeholders below are replaced with nothing.
				string usingNs = string.Empty;
				string hostInterface = string.Empty;
				string hostAccess = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewProject.Common.HostAccess.vb");
				// The host access template gets "_Application" for its placeholder before it is
				// handed to GenerateHostAccess.
				hostAccess = hostAccess.Replace("%SAFE_HOST_INTERFACE%", "_Application");
				this.GenerateHostAccess(DallaRenLang.VB, requiredReferences, supportedOffice, hostAccess, ref hostInterface, ref usingNs);
				// These replacements come before ProcessItemTemplate, so any tokens in the
				// inserted text are still there when that call runs.
				xlAddinModule = xlAddinModule.Replace("$UsingSection$", usingNs);
				xlAddinModule = xlAddinModule.Replace("$HostAccess$", hostInterface);
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref xlAddinModule);
				EnvDTE.ProjectItem projXlAddinModule;
				EnvDTE.wizardResult addItemResult = this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems,
					out projXlAddinModule);
				if (addItemResult == EnvDTE.wizardResult.wizardResultSuccess)
				{
					// Designer support
					string strCodeDesignerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
					// This module has no designer property lines, so the placeholder is simply
					// removed.
					strCodeDesignerSupport = strCodeDesignerSupport.Replace("$InitializeProperties$", string.Empty);
					this.ProcessItemTemplate(DallaRenLang.CSharp, companyName, itemName, projNamespace, designerName, newItemLocation, ref strCodeDesignerSupport);
					addItemResult = this.AddProjectItem(projXlAddinModule,
						Path.Combine(newItemLocation, designerName),
						true, isConnectClassRequired);
				}
				return addItemResult;
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ"))
			{
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// OutlookItemsEventsClass
				string strCodeOlItemsEventsClass = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.OutlookItemsEventsClass.vb");
				// The events-class branches add one file each, with no designer. The four-argument
				// overload gets false, false, and its result is returned directly.
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref strCodeOlItemsEventsClass);
				return this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems, false, false);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ"))
			{
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// OutlookFoldersEventsClass
				string strCodeOlItemsEventsClass = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.OutlookFoldersEventsClass.vb");
				// Same single-file flow as the items events class, using the folders events
				// template.
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref strCodeOlItemsEventsClass);
				return this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems, false, false);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ"))
			{
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// OutlookItemEventsClass
				string strCodeOlItemsEventsClass = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.OutlookItemEventsClass.vb");
				// Same single-file flow, using the item events template.
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref strCodeOlItemsEventsClass);
				return this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems, false, false);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ"))
			{
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// ExcelWorksheetEventsClass
				string strCodeXlWorkbookEventsClass = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.ExcelWorksheetEventsClass.vb");
				// Same single-file flow, using the worksheet events template.
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref strCodeXlWorkbookEventsClass);
				return this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems, false, false);
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = XLWORKSHEETMODULEWIZ"))
			{
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// ExcelSheetModule
				string strCodeXlWorkbookModule = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.ExcelSheetModule.vb");
				// Module branch with a designer; the designer sets ModuleName to the class name.
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref strCodeXlWorkbookModule);
				EnvDTE.ProjectItem projXlWorksheetModule;
				EnvDTE.wizardResult addItemResult = this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems,
					out projXlWorksheetModule);
				if (addItemResult == EnvDTE.wizardResult.wizardResultSuccess)
				{
					// Designer support
					string strCodeDesignerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
					xmlInstr = "'\r\n";
					xmlInstr += "\t\t\t' $ClassName$\r\n";
					xmlInstr += "\t\t\t'\r\n";
					xmlInstr += "\t\t\tMe.ModuleName = \"$ClassName$\"\r\n";
					strCodeDesignerSupport = strCodeDesignerSupport.Replace("$InitializeProperties$", xmlInstr);
					this.ProcessItemTemplate(DallaRenLang.CSharp, companyName, itemName, projNamespace, designerName, newItemLocation, ref strCodeDesignerSupport);
					addItemResult = this.AddProjectItem(projXlWorksheetModule,
						Path.Combine(newItemLocation, designerName),
						true, isConnectClassRequired);
				}
				return addItemResult;
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = WDDOCUMENTMODULEWIZ"))
			{
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// WordDocumentModule
				string strCodeXlWorkbookModule = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.WordDocumentModule.vb");
				// Same three-step flow as the sheet module, using the Word document module
				// template.
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref strCodeXlWorkbookModule);
				EnvDTE.ProjectItem projXlWorksheetModule;
				EnvDTE.wizardResult addItemResult = this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems,
					out projXlWorksheetModule);
				if (addItemResult == EnvDTE.wizardResult.wizardResultSuccess)
				{
					// Designer support
					string strCodeDesignerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
					xmlInstr = "'\r\n";
					xmlInstr += "\t\t\t' $ClassName$\r\n";
					xmlInstr += "\t\t\t'\r\n";
					xmlInstr += "\t\t\tMe.ModuleName = \"$ClassName$\"\r\n";
					strCodeDesignerSupport = strCodeDesignerSupport.Replace("$InitializeProperties$", xmlInstr);
					this.ProcessItemTemplate(DallaRenLang.CSharp, companyName, itemName, projNamespace, designerName, newItemLocation, ref strCodeDesignerSupport);
					addItemResult = this.AddProjectItem(projXlWorksheetModule,
						Path.Combine(newItemLocation, designerName),
						true, isConnectClassRequired);
				}
				return addItemResult;
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = CLICKONCEMODULEWIZ"))
			{
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// ClickOnceModule
				string strCodeClickOnceModule = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.ClickOnceModule.vb");
				// Same three-step flow, using the ClickOnce module template.
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref strCodeClickOnceModule);
				EnvDTE.ProjectItem projClickOnceModule;
				EnvDTE.wizardResult addItemResult = this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems,
					out projClickOnceModule);
				if (addItemResult == EnvDTE.wizardResult.wizardResultSuccess)
				{
					// Designer support
					string strCodeDesignerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
					xmlInstr = "'\r\n";
					xmlInstr += "\t\t\t' $ClassName$\r\n";
					xmlInstr += "\t\t\t'\r\n";
					xmlInstr += "\t\t\tMe.ModuleName = \"$ClassName$\"\r\n";
					strCodeDesignerSupport = strCodeDesignerSupport.Replace("$InitializeProperties$", xmlInstr);
					this.ProcessItemTemplate(DallaRenLang.CSharp, companyName, itemName, projNamespace, designerName, newItemLocation, ref strCodeDesignerSupport);
					addItemResult = this.AddProjectItem(projClickOnceModule,
						Path.Combine(newItemLocation, designerName),
						true, isConnectClassRequired);
				}
				return addItemResult;
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = XLLADDITIONALMODULEWIZ"))
			{
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// XLLAdditionalModule
				string xLLAdditionalModule = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.XLLAdditionalModule.vb");
				// Unlike XLLMODULEWIZ, this branch does not call ConvertToXllProject and does not
				// touch the manifest.
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref xLLAdditionalModule);
				EnvDTE.ProjectItem projXLLAdditionalModule;
				EnvDTE.wizardResult addItemResult = this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems,
					out projXLLAdditionalModule);
				if (addItemResult == EnvDTE.wizardResult.wizardResultSuccess)
				{
					// Designer support
					string strCodeDesignerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
					xmlInstr = "'\r\n";
					xmlInstr += "\t\t\t' $ClassName$\r\n";
					xmlInstr += "\t\t\t'\r\n";
					xmlInstr += "\t\t\tMe.ModuleName = \"$ClassName$\"\r\n";
					strCodeDesignerSupport = strCodeDesignerSupport.Replace("$InitializeProperties$", xmlInstr);
					this.ProcessItemTemplate(DallaRenLang.CSharp, companyName, itemName, projNamespace, designerName, newItemLocation, ref strCodeDesignerSupport);
					addItemResult = this.AddProjectItem(projXLLAdditionalModule,
						Path.Combine(newItemLocation, designerName),
						true, isConnectClassRequired);
				}
				return addItemResult;
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = RTDSERVERMODULEWIZ"))
			{
				// References are checked against the RTDServer project type instead of Addin.
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.RTDServer))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// RTDServerModule //
				string strCodeRTDServerModule = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.RTDServerModule.vb");
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref strCodeRTDServerModule);
				EnvDTE.ProjectItem projRTDServerModule;
				EnvDTE.wizardResult addItemResult = this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems,
					out projRTDServerModule);
				if (addItemResult == EnvDTE.wizardResult.wizardResultSuccess)
				{
					// Designer support
					string strCodeDesignerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
					// As in the Excel module branch, the designer gets no property lines.
					strCodeDesignerSupport = strCodeDesignerSupport.Replace("$InitializeProperties$", string.Empty);
					this.ProcessItemTemplate(DallaRenLang.CSharp, companyName, itemName, projNamespace, designerName, newItemLocation, ref strCodeDesignerSupport);
					addItemResult = this.AddProjectItem(projRTDServerModule,
						Path.Combine(newItemLocation, designerName),
						true, isConnectClassRequired);
				}
				return addItemResult;
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = SMARTTAGMODULEWIZ"))
			{
				// References are checked against the SmartTags project type.
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.SmartTags))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// SmartTagModule //
				string strCodeRTDServerModule = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.SmartTagModule.vb");
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref strCodeRTDServerModule);
				EnvDTE.ProjectItem projRTDServerModule;
				EnvDTE.wizardResult addItemResult = this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems,
					out projRTDServerModule);
				if (addItemResult == EnvDTE.wizardResult.wizardResultSuccess)
				{
					// Designer support
					string strCodeDesignerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
					// The designer lines set a namespace URI of $RootNamespaceLower$ followed by
					// "/smarttagmodule", plus library name and description lists with one entry
					// each at key 0. The tokens are left for ProcessItemTemplate.
					xmlInstr = "'\r\n";
					xmlInstr += "\t\t\t' $ClassName$\r\n";
					xmlInstr += "\t\t\t'\r\n";
					xmlInstr += "\t\t\tMe.NamespaceURI = \"$RootNamespaceLower$/smarttagmodule\"\r\n";
					xmlInstr += "\t\t\tMe.LibraryName = New ObroVik.SmartTag.OBDELIXLocalizedList()\r\n";
					xmlInstr += "\t\t\tMe.LibraryName.Add(0, \"$RootNamespace$\")\r\n";
					xmlInstr += "\t\t\tMe.Description = New ObroVik.SmartTag.OBDELIXLocalizedList()\r\n";
					xmlInstr += "\t\t\tMe.Description.Add(0, \"This is a description\")";

					strCodeDesignerSupport = strCodeDesignerSupport.Replace("$InitializeProperties$", xmlInstr);
					this.ProcessItemTemplate(DallaRenLang.CSharp, companyName, itemName, projNamespace, designerName, newItemLocation, ref strCodeDesignerSupport);
					addItemResult = this.AddProjectItem(projRTDServerModule,
						Path.Combine(newItemLocation, designerName),
						true, isConnectClassRequired);
					// The implementation file is added only when both the module and its designer
					// succeeded. It goes through proj.ProjectItems with no parent item.
					if (addItemResult == EnvDTE.wizardResult.wizardResultSuccess)
					{
						// implementation
						newItemName = itemName + "Impl.vb";
						strCodeRTDServerModule = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.SmartTagModuleImpl.vb");
						this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref strCodeRTDServerModule);
						addItemResult = this.AddProjectItem(
							Path.Combine(newItemLocation, newItemName),
							proj.ProjectItems, false, false);
					}
				}
				// Holds the result of the last of the three adds that was reached.
				return addItemResult;
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = XLLMODULEWIZ"))
			{
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.Addin))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				///////// XLLModule /////////
				// select xll type project (if not already)
				if (!this.ConvertToXllProject(projectItems))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// Points to a Loader folder beside the project file, so "C:\P\MyAddin.vbproj"
				// gives "C:\P\Loader".
				string xllLoaderPath = Path.Combine(Path.GetDirectoryName(projectItems.ContainingProject.FullName), "Loader");
				string xLLModule = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.XLLModule.vb");
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref xLLModule);
				EnvDTE.ProjectItem projXLLModule;
				EnvDTE.wizardResult addItemResult = this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems,
					out projXLLModule);
				if (addItemResult == EnvDTE.wizardResult.wizardResultSuccess)
				{
					// Designer support
					string strCodeDesignerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
					xmlInstr = "'\r\n";
					xmlInstr += "\t\t\t' $ClassName$\r\n";
					xmlInstr += "\t\t\t'\r\n";
					// Unlike the other designers, this one sets AddinName to the $RootNamespace$
					// token rather than to the class name.
					xmlInstr += "\t\t\tMe.AddinName = \"$RootNamespace$\"\r\n";
					strCodeDesignerSupport = strCodeDesignerSupport.Replace("$InitializeProperties$", xmlInstr);
					this.ProcessItemTemplate(DallaRenLang.CSharp, companyName, itemName, projNamespace, designerName, newItemLocation, ref strCodeDesignerSupport);
					addItemResult = this.AddProjectItem(projXLLModule,
						Path.Combine(newItemLocation, designerName),
						true, isConnectClassRequired);
					// The manifest is updated only when both module files were added. It gets the
					// namespace plus the normalized item name, e.g. "MyAddin" and
					// "XLLModule1.vb" give "MyAddin.XLLModule1".
					if (addItemResult == EnvDTE.wizardResult.wizardResultSuccess)
					{
						// The manifest file adxloader.dll.manifest is looked up in the Loader
						// folder. addItemResult is not changed by this call.
						this.SetXllClassNameInManifest(
							Path.Combine(xllLoaderPath, "adxloader.dll.manifest"),
							projNamespace + "." + itemName
						);
					}
				}
				return addItemResult;
			}
			else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(strDataItem, "WIZARD_NAME = CLICKTWICEMODULEWIZ"))
			{
				// References are checked against the Deployment project type. CheckProjectType was
				// skipped at entry for this name.
				if (!this.CheckReferences(proj, OBDELIXNewProjectType.Deployment))
				{
					return EnvDTE.wizardResult.wizardResultFailure;
				}
				// ClickTwiceModule
				string strCodeClickTwiceModule = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.ClickTwiceModule.vb");
				this.ProcessItemTemplate(DallaRenLang.VB, companyName, itemName, projNamespace, newItemName, newItemLocation, ref strCodeClickTwiceModule);
				EnvDTE.ProjectItem projClickTwiceModule;
				EnvDTE.wizardResult addItemResult = this.AddProjectItem(
					Path.Combine(newItemLocation, newItemName),
					proj.ProjectItems,
					out projClickTwiceModule);
				if (addItemResult == EnvDTE.wizardResult.wizardResultSuccess)
				{
					// Designer support with ModuleName set to the class name, added under the
					// ClickTwice module item.
					string strCodeDesignerSupport = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Templates.NewItem.VB.DesignerSupport.vb");
					xmlInstr = "'\r\n";
					xmlInstr += "\t\t\t' $ClassName$\r\n";
					xmlInstr += "\t\t\t'\r\n";
					xmlInstr += "\t\t\tMe.ModuleName = \"$ClassName$\"\r\n";
					strCodeDesignerSupport = strCodeDesignerSupport.Replace("$InitializeProperties$", xmlInstr);
					this.ProcessItemTemplate(DallaRenLang.CSharp, companyName, itemName, projNamespace, designerName, newItemLocation, ref strCodeDesignerSupport);
					addItemResult = this.AddProjectItem(projClickTwiceModule,
						Path.Combine(newItemLocation, designerName),
						true, isConnectClassRequired);
				}
				return addItemResult;
			}
			// Reached only when the trimmed name matches none of the branches above.
			return EnvDTE.wizardResult.wizardResultFailure;
		}
		#endregion

		/// <summary>
		/// Adds the files to the given collection and returns success after the project is saved.
		/// Any exception is logged and turned into failure.
		/// </summary>
		private EnvDTE.wizardResult AddVCProjectItem(string fileNameH, string fileNameCpp, EnvDTE.ProjectItems projectItems,
			string vsVersion, bool designSupport)
		{
			try
			{
				EnvDTE.ProjectItem tmpItem;
				// The source file is optional; null or empty skips it. It is added before the
				// header, and tmpItem ends up holding the header item, so every later step acts on
				// the header.
				if ((fileNameCpp != String.Empty) && (fileNameCpp != null))
				{
					tmpItem = projectItems.AddFromFile(fileNameCpp);
				}
				tmpItem = projectItems.AddFromFile(fileNameH);
				// The single & evaluates both operands, so the version is read even when
				// designSupport is false. The file type is set only for major version 7 or above
				// with designSupport true.
				if ((this.GetMajorVSVersion() >= 7) & designSupport)
				{
					object oObject2 = tmpItem.Object;
					// The lookup includes non-public instance methods. If no such method exists,
					// this step is skipped without error.
					MethodInfo setFileTypeMethod = oObject2.GetType().GetMethod("SetFileTypeAsync", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (setFileTypeMethod != null)
					{
						// The method is called with the single argument 1.
						setFileTypeMethod.Invoke(oObject2, new object[] { 1 });
					}
				}
				// Opens the header with the view kind identified by this GUID and activates the
				// resulting window.
				tmpItem.Open("{7651A701-06E5-11D1-8EBD-00A0C90F26EA}").Activate();
				//save a project
				object oObject = projectItems.ContainingProject.Object;
				// Save is called late-bound on the project's automation object. If no such method
				// exists, InvokeMember throws, and the catch below handles it.
				oObject.GetType().InvokeMember(
				"Save",
					BindingFlags.InvokeMethod,
					null,
					oObject,
					null);
				return EnvDTE.wizardResult.wizardResultSuccess;
			}
			catch (Exception ex)
			{
				// Any exception from adding, reflection, opening or saving is reported through
				// LogAndMessage, with this as the owner window. Files already added are not
				// removed here.
				ObroVik.Projects.Common.PackageLogger.LogAndMessage(this, ex);
			}
			// Reached only after an exception was caught.
			return EnvDTE.wizardResult.wizardResultFailure;
		}
	}
	#endregion
}
