/*
 * Registers and unregisters a Visual Studio wizard when this assembly is registered or
 * unregistered for COM, and holds the fields of the wizard object itself. Both entry points read
 * the VS17 flag from the product key under LocalMachine. Only when that flag equals 1 do they ask
 * CheckInstalledVSVersion2 for the installed VS2022 folders and version strings. Registration
 * writes a manifest and a pkgdef into each non-BuildTools instance's Extensions folder, then
 * RegisterWizards2 copies embedded .vsz and .vsdir templates into project and item template
 * folders, rewriting the wizard ProgID with a suffix. Unregistration deletes the extension folders
 * and the same template files.
 */
namespace ObroVik.Wizard
{
#region Using directives

using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Globalization;
using Microsoft.Win32;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using ObroVik.Projects.Common;

#endregion

#region Project classes

	/// <summary>
	///   The object for implementing an ObroVik Wizard in Visual Studio .NET
	/// </summary>
	/// <remarks>
	///   The Wizard generates code and performs other actions when the user clicks Finish in
	///   the last page of the Wizard.
	/// </remarks>
	[GuidAttribute("4CCBA64D-23A0-4DFC-A3E1-226C006C8FC3")]
	[ProgId("ADXNET.ADXNETWizard.17")]
	public partial class OBDELIXWizard17 : EnvDTE.IDTWizard, System.Windows.Forms.IWin32Window
	{
		private EnvDTE.DTE application;
		private EnvDTE.ProjectItems projectItems;
		private object[] activeContext;
		private IntPtr owner;
		private bool wizard_UI = false;
		private ResourceManager resources;
		private string runtimeVersion = string.Empty;
		private string wizard_Language = string.Empty;
		private CultureInfo wizardLocalization = CultureInfo.InvariantCulture;
		private object[] Context;
		private VSHostEdition vsHostEdition = VSHostEdition.None;
		private EnvDTE.ProjectItem autoOpenItem = null;

		/// <summary>
		/// The timer is created with the instance, but nothing here starts it; the constructor only
		/// gives it a one-second interval and a Tick handler.
		/// </summary>
		private System.Windows.Forms.Timer itemDesignerTimer = new System.Windows.Forms.Timer();
		private string outputAssemblyName = string.Empty;

		private readonly string[] obdelixOfficeAppNames = {"(None)", "Excel", "Word", "Outlook", "PowerPoint", "Access", "Microsoft Project", "FrontPage", "Microsoft MapPoint",
			"Visio", "Microsoft Publisher", "Microsoft Office InfoPath", "Microsoft Office OneNote"};
		
		/// <summary>
		/// To import the mscoree API
		/// </summary>
		[DllImport("mscoree.dll",	CharSet = CharSet.Auto)]
		public static extern bool StrongNameSignatureGeneration
			([MarshalAs(UnmanagedType.LPWStr)] string assemblyPath,
			[MarshalAs(UnmanagedType.LPWStr)] string keyContainer,
			ref IntPtr pbKeyBlob,
			int cbKeyBlob,
			ref IntPtr ppbSignatureBlob,
			ref int pcbSignatureBlob);
		/// <summary>
		/// To import the mscoree API
		/// </summary>
		[DllImport("mscoree.dll",	CharSet = CharSet.Auto)]
		public static extern bool StrongNameTokenFromPublicKey (
			IntPtr pbPublicKeyBlob,
			int cbPublicKeyBlob,
			ref IntPtr ppbStrongNameToken,
			ref int pcbStrongNameToken);

		/// <summary>
		/// To import the mscoree API
		/// </summary>
		[DllImport("mscoree.dll",	CharSet = CharSet.Auto)]
		public static extern bool StrongNameFreeBuffer (
			IntPtr pbMemory);

		///<summary>
		///Wizard class constructor
		///</summary>
		public OBDELIXWizard17()
		{
			// The interval is in milliseconds, so 1000 makes each Tick fire about once per second
			// once the timer is enabled.
			itemDesignerTimer.Interval = 1000;
			itemDesignerTimer.Tick += new EventHandler(this.itemDesignerTimer_Tick);

		}

		/// <summary>
		/// Runs during COM registration of the assembly, with t being the registered type; all the
		/// work below depends on the registry flag and the VS instances that
		/// CheckInstalledVSVersion2 finds.
		/// </summary>
		[ComRegisterFunction]
		public static void PackageRegister(Type t)
		{
			ObroVik.Projects.Common.EvaluationChecker.Initialize(15);

			// The flag stays false when the key cannot be opened, so in that case nothing is
			// written to disk and no templates are registered.
			bool vs17Installed = false;
			string assemblyPath = Path.GetDirectoryName(ObroVik.Projects.Common.Utilities.GetLocalPathFromCodeBase(t.Assembly.CodeBase));
			using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.CreateKey("SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 9 for Microsoft Office and .NET\\"))
			{
				if (key.CurrentKey != null)
				{
					// A missing VS17 value falls back to 0, which means not installed; the cast to
					// int expects the value to be stored as a DWORD.
					vs17Installed = (int)key.CurrentKey.GetValue("VS17", 0) == 1;
				}
			}
			// Only VS2022 goes into the list, so both the extension files and the template
			// registration below target that single version.
			if (vs17Installed)
			{
				List<string> installedVSVersions, vsDirs;
				List<int> vsVersions = new List<int>();

				if (vs17Installed) vsVersions.Add((int)VSVersion.VS2022);

				// vsDirs and installedVSVersions are parallel lists, so the same index is used for
				// an instance's folder and its version string.
				if (CheckInstalledVSVersion2(vsVersions, out vsDirs, out installedVSVersions))
				{
					for (int index = 0; index < vsDirs.Count; index++)
					{
						// Instances whose folder name ends in BuildTools are skipped, so only
						// folders not ending in BuildTools receive the extension files.
						if (!vsDirs[index].EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
						{
							// The nested vendor and product folders are created in one call by
							// Directory.CreateDirectory when they are missing.
							string extensionPath = Path.Combine(Path.Combine(vsDirs[index], @"Common7\IDE\Extensions"), @"ObroVik\ObroVik for .NET\Wizard");

							if (!Directory.Exists(extensionPath))
							{
								Directory.CreateDirectory(extensionPath);
							}

							// A version string such as "17.4.x.y" splits into "17" and "4". The
							// manifest and pkgdef are written only when the first two parts both
							// parse as integers; otherwise this instance gets the folder but no
							// files.
							string[] vsComps = installedVSVersions[index].Split('.');
							int vsMajor = 0, vsMinor = 0;
							if (vsComps.Length >= 2 && int.TryParse(vsComps[0], out vsMajor) && int.TryParse(vsComps[1], out vsMinor))
							{
								// The manifest takes the full four-part assembly version, so an
								// assembly version a.b.c.d turns $Version$ into "a.b.c.d".
								ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(extensionPath, @"extension.vsixmanifest"),
										Wizard.Resources.extension3.Replace("$Version$", typeof(OBDELIXWizard17).Assembly.GetName().Version.ToString(4)), Encoding.UTF8);
								
								// The pkgdef gets the product bin directory and a three-part
								// version with a "v" prefix, so a.b.c.d becomes "va.b.c". The two
								// replacements are independent, so their order does not matter.
								string pkgDef = Wizard.Resources.pkgdef3;
								pkgDef = pkgDef.Replace("$OBDELIXInstallationBinDir$", ObroVik.Projects.Common.Utilities.GetOBDELIXProductBinDirectory());
								pkgDef = pkgDef.Replace("$Version$", "v" + typeof(OBDELIXWizard17).Assembly.GetName().Version.ToString(3));
								
								ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(extensionPath, @"ObroVik.VSPackage.pkgdef"), pkgDef, Encoding.UTF8);								
							}
						}
					}

					// The satellite path is built from the first module's file name with "17"
					// removed, so a module named "ObroVik.Wizard17.dll" gives
					// "..\VS11\1033\ObroVik.WizardUI.dll". The path is resolved relative to the
					// folder this assembly was loaded from.
					string satelliteAssemblyFullPath = Path.GetFullPath(
						Path.Combine(assemblyPath, @"..\VS11\1033\" + String.Format(@"{0}UI.dll", Path.GetFileNameWithoutExtension(t.Assembly.GetModules()[0].Name.Replace("17", string.Empty)))));

					// The lambda only passes versions at or above VS2022 to RegisterWizards2. The
					// ".17" suffix makes the templates name "ADXNET.ADXNETWizard.17", which
					// matches this class's ProgId attribute.
					vsVersions.ForEach(vsVersion =>
						{
							if (vsVersion >= (int)VSVersion.VS2022)
							{
								RegisterWizards2(vsVersion, satelliteAssemblyFullPath, ".17");
							}
						});
				}
			}
		}		

		/// <summary>
		/// Undoes PackageRegister for the same registry flag and VS2022 instances. Unlike
		/// registration, it visits every folder CheckInstalledVSVersion2 returns, BuildTools
		/// folders included.
		/// </summary>
		[ComUnregisterFunction]
		public static void PackageUnregister(Type t)
		{
			bool vs17Installed = false;
			using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.CreateKey("SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 9 for Microsoft Office and .NET\\"))
			{
				if (key.CurrentKey != null)
				{
					vs17Installed = (int)key.CurrentKey.GetValue("VS17", 0) == 1;
				}
			}
			if (vs17Installed)
			{
				List<string> installedVSVersions, vsDirs;
				List<int> vsVersions = new List<int>();

				if (vs17Installed) vsVersions.Add((int)VSVersion.VS2022);

				if (CheckInstalledVSVersion2(vsVersions, out vsDirs, out installedVSVersions))
				{
					for (int index = 0; index < vsDirs.Count; index++)
					{
						// The product folder is removed recursively first. The shared vendor
						// folder is removed only when no file remains anywhere beneath it, so
						// content placed there by other products survives.
						string vsRootPath = Path.Combine(vsDirs[index], @"Common7\IDE\Extensions");
						string extensionPath = Path.Combine(vsRootPath, @"ObroVik\ObroVik for .NET");
						if (Directory.Exists(extensionPath))
						{
							Directory.Delete(extensionPath, true);
						}
						extensionPath = Path.Combine(vsRootPath, @"ObroVik");
						if (Directory.Exists(extensionPath) && Directory.GetFiles(extensionPath, "*", SearchOption.AllDirectories).Length == 0)
						{
							Directory.Delete(extensionPath, true);
						}
					}

					// Template removal runs after the extension folders are deleted, and once per
					// version in the list, which here holds only VS2022.
					vsVersions.ForEach(vsVersion =>
						{
							UnregisterWizards2(vsVersion);
						});
				}
			}					
		}

		/// <summary>
		/// Asks CheckInstalledVSVersion2 again for just this version, then writes project templates
		/// and three sets of item templates into each non-BuildTools instance. Every target folder
		/// is created first, because the template writers do nothing or fail when it is missing.
		/// </summary>
		private static void RegisterWizards2(int vsVersion, string satelliteAssemblyFullPath, string progIdSuffix)
		{
			string vsDir;
			List<string> vsDirs, installedVSVersions;

			if (CheckInstalledVSVersion2(new List<int>(new int[] { vsVersion }), out vsDirs, out installedVSVersions))
			{				
				for (int i = 0; i < vsDirs.Count; i++)
				{
					if (!vsDirs[i].EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
					{
						vsDir = vsDirs[i];

						string wizardDir = Path.Combine(vsDir, @"Common7\IDE\Extensibility Projects");
						if (!Directory.Exists(wizardDir))
						{
							Directory.CreateDirectory(wizardDir);
						}
						// The project templates go into Common7\IDE\Extensibility Projects under
						// the instance folder. The empty satellite path means adxnet.vsdir is
						// copied byte for byte.
						RegisterWizardTemplates(wizardDir, true, string.Empty, progIdSuffix);

						// Each item-template path comes from a Utilities getter for this version
						// and folder. An empty result skips that set, and each set passes its own
						// extension string ("cs", "vb" or "h") for the $ext$ placeholders.
						wizardDir = ObroVik.Projects.Common.Utilities.GetVCSharpItemsTemplatesPath2(vsVersion, vsDir);
						if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(wizardDir))
						{
							if (!Directory.Exists(wizardDir))
							{
								Directory.CreateDirectory(wizardDir);
							}
							RegisterItemTemplates(wizardDir, "cs", string.Empty, progIdSuffix);
						}

						wizardDir = ObroVik.Projects.Common.Utilities.GetVBItemsTemplatesPath2(vsVersion, vsDir);
						if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(wizardDir))
						{
							if (!Directory.Exists(wizardDir))
							{
								Directory.CreateDirectory(wizardDir);
							}
							RegisterItemTemplates(wizardDir, "vb", string.Empty, progIdSuffix);
						}

						wizardDir = ObroVik.Projects.Common.Utilities.GetVCItemsTemplatesPath2(vsVersion, vsDir);
						if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(wizardDir))
						{
							if (!Directory.Exists(wizardDir))
							{
								Directory.CreateDirectory(wizardDir);
							}
							RegisterItemTemplates(wizardDir, "h", string.Empty, progIdSuffix);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes four project .vsz files and one adxnet.vsdir into templatesDir, and writes
		/// nothing when the folder does not exist. The express flag has no effect on what is
		/// written.
		/// </summary>
		private static void RegisterWizardTemplates(string templatesDir, bool express, string satelliteAssemblyFullPath, string progIdSuffix = "")
		{
			if (Directory.Exists(templatesDir))
			{
				string commonTemplate;

				// Each embedded .vsz is read as text, and every occurrence of
				// "ADXNET.ADXNETWizard" gets the suffix appended. With ".17" that gives
				// "ADXNET.ADXNETWizard.17"; an empty suffix leaves the text unchanged.
				commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Projects.ADXCOMAddin.vsz");
				commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
				ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"ADXCOMAddin.vsz"), commonTemplate);

				commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Projects.ADXRTDServer.vsz");
				commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
				ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"ADXRTDServer.vsz"), commonTemplate);

				commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Projects.OBDELIXSmartTag.vsz");
				commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
				ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"OBDELIXSmartTag.vsz"), commonTemplate);

				commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Projects.ADXXLLAddin.vsz");
				commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
				ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"ADXXLLAddin.vsz"), commonTemplate);

				// The vsdir is loaded as raw bytes so that it can either be saved untouched or
				// decoded as UTF-8 for a replacement.
				byte[] commonBytes = ObroVik.Projects.Common.Utilities.GetEmbeddedStream("ObroVik.Wizard.Wizards.Projects.adxnet.vsdir");

				// With a non-empty satellite path, the package resource GUID in braced, upper-case
				// form is replaced by that path. The placeholder in the vsdir must be in that
				// exact form to match. With an empty path, the original bytes are saved as they
				// are.
				if (!string.IsNullOrEmpty(satelliteAssemblyFullPath))
				{
					string commonProject;
					commonProject = Encoding.UTF8.GetString(commonBytes);
					commonProject = commonProject.Replace(GuidList.guidOBDELIXPackageRes.ToString("B").ToUpper(), satelliteAssemblyFullPath);
					ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"adxnet.vsdir"), commonProject);
				}
				else
					ObroVik.Projects.Common.Utilities.SaveDataItem(Path.Combine(templatesDir, @"adxnet.vsdir"), commonBytes);
			}
		}

		/// <summary>
		/// Writes the item .vsz files and a root adxnet.vsdir into the chosen folder, then four
		/// category subfolders, each with its own vsdir. Every vsdir has $ext$ replaced by ext, and
		/// the GUID is replaced only when a satellite path is given.
		/// </summary>
		private static void RegisterItemTemplates(string templatesDir, string ext, string satelliteAssemblyFullPath, string progIdSuffix = "")
		{
			bool savedInhubDir = false;
			string inHubTemplateDir = Path.Combine(templatesDir, "ObroVikItems");
			// If a "ObroVikItems" folder already exists, it is reused only when the parent
			// directory holds files of its own. Otherwise it is deleted on a best-effort basis,
			// and any failure is ignored.
			if (Directory.Exists(inHubTemplateDir))
			{
				// This counts files in templatesDir, the parent, not in the ObroVikItems folder.
				if (Directory.GetFiles(templatesDir, "*").Length != 0)
				{
					savedInhubDir = true;
					templatesDir = inHubTemplateDir;
				}
				else
				{
					try
					{
						Directory.Delete(inHubTemplateDir, true);
					}
					catch
					{
					}
				}
			}
			// Once the reuse check has run, templatesDir points either at the reused ObroVikItems
			// folder or at "ObroVik Items", and every file below goes there.
			if (!savedInhubDir)
			{
				// This is the default location whenever the ObroVikItems folder is not reused.
				templatesDir = Path.Combine(templatesDir, "ObroVik Items");
				if (!Directory.Exists(templatesDir))
				{
					Directory.CreateDirectory(templatesDir);
				}
			}

			string commonTemplate;

			// The same read, suffix and save pattern as the project templates, applied to each
			// item wizard; an existing file of the same name is overwritten through SaveItem.
			commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.AddinAdditionalModuleWiz.vsz");
			commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"AddinAdditionalModuleWiz.vsz"), commonTemplate);

			commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.AddinModuleWiz.vsz");
			commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"AddinModuleWiz.vsz"), commonTemplate);

			commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.ExcelAddinModuleWiz.vsz");
			commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"ExcelAddinModuleWiz.vsz"), commonTemplate);

			commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.ExcelSheetModuleWiz.vsz");
			commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"ExcelSheetModuleWiz.vsz"), commonTemplate);

			commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.ExcelWorksheetEventsClassWiz.vsz");
			commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"ExcelWorksheetEventsClassWiz.vsz"), commonTemplate);

			commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.OutlookFoldersEventsClassWiz.vsz");
			commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"OutlookFoldersEventsClassWiz.vsz"), commonTemplate);

			commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.OutlookItemEventsClassWiz.vsz");
			commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"OutlookItemEventsClassWiz.vsz"), commonTemplate);

			commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.OutlookItemsEventsClassWiz.vsz");
			commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"OutlookItemsEventsClassWiz.vsz"), commonTemplate);

			commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.OutlookPropertyPageWiz.vsz");
			commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"OutlookPropertyPageWiz.vsz"), commonTemplate);

			commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.RTDServerModuleWiz.vsz");
			commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"RTDServerModuleWiz.vsz"), commonTemplate);

			commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.SmartTagModuleWiz.vsz");
			commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"SmartTagModuleWiz.vsz"), commonTemplate);

			commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.WordDocumentModuleWiz.vsz");
			commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"WordDocumentModuleWiz.vsz"), commonTemplate);

			commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.ClickOnceModuleWiz.vsz");
			commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"ClickOnceModuleWiz.vsz"), commonTemplate);

			commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.ClickTwiceModuleWiz.vsz");
			commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"ClickTwiceModuleWiz.vsz"), commonTemplate);

			// The two XLL templates are left out only when ext is exactly "pas" (a case-sensitive
			// comparison), so the "cs", "vb" and "h" callers all receive them.
			if (!ext.Equals("pas"))
			{
				commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.XLLAdditionalModuleWiz.vsz");
				commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
				ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"XLLAdditionalModuleWiz.vsz"), commonTemplate);

				commonTemplate = ObroVik.Projects.Common.Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.XLLModuleWiz.vsz");
				commonTemplate = commonTemplate.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
				ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"XLLModuleWiz.vsz"), commonTemplate);
			}

			// For ext "cs", each "$ext$" in the vsdir text becomes "cs", so the same embedded file
			// serves every language folder.
			byte[] commonBytes = ObroVik.Projects.Common.Utilities.GetEmbeddedStream("ObroVik.Wizard.Wizards.Items.adxnet.vsdir");
			string commonDir = Encoding.UTF8.GetString(commonBytes);
			commonDir = commonDir.Replace("$ext$", ext);

			if (!string.IsNullOrEmpty(satelliteAssemblyFullPath))
			{
				commonDir = commonDir.Replace(GuidList.guidOBDELIXPackageRes.ToString("B").ToUpper(), satelliteAssemblyFullPath);
			}

			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(templatesDir, @"adxnet.vsdir"), commonDir);

			// Excel
			inHubTemplateDir = Path.Combine(templatesDir, @"Excel");
			// Each category subfolder (Excel, Modules, Outlook, Word) is created when missing. It
			// then receives the vsdir of the same name with the same $ext$ and GUID substitutions
			// as the root one.
			if (!Directory.Exists(inHubTemplateDir))
			{
				Directory.CreateDirectory(inHubTemplateDir);
			}

			commonBytes = ObroVik.Projects.Common.Utilities.GetEmbeddedStream("ObroVik.Wizard.Wizards.Items.excel.vsdir");
			commonDir = Encoding.UTF8.GetString(commonBytes);
			commonDir = commonDir.Replace("$ext$", ext);

			if (!string.IsNullOrEmpty(satelliteAssemblyFullPath))
			{
				commonDir = commonDir.Replace(GuidList.guidOBDELIXPackageRes.ToString("B").ToUpper(), satelliteAssemblyFullPath);
			}

			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(inHubTemplateDir, @"excel.vsdir"), commonDir);

			// Modules
			inHubTemplateDir = Path.Combine(templatesDir, @"Modules");
			if (!Directory.Exists(inHubTemplateDir))
			{
				Directory.CreateDirectory(inHubTemplateDir);
			}

			commonBytes = ObroVik.Projects.Common.Utilities.GetEmbeddedStream("ObroVik.Wizard.Wizards.Items.modules.vsdir");
			commonDir = Encoding.UTF8.GetString(commonBytes);
			commonDir = commonDir.Replace("$ext$", ext);

			if (!string.IsNullOrEmpty(satelliteAssemblyFullPath))
			{
				commonDir = commonDir.Replace(GuidList.guidOBDELIXPackageRes.ToString("B").ToUpper(), satelliteAssemblyFullPath);
			}

			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(inHubTemplateDir, @"modules.vsdir"), commonDir);

			// Outlook
			inHubTemplateDir = Path.Combine(templatesDir, @"Outlook");
			if (!Directory.Exists(inHubTemplateDir))
			{
				Directory.CreateDirectory(inHubTemplateDir);
			}

			commonBytes = ObroVik.Projects.Common.Utilities.GetEmbeddedStream("ObroVik.Wizard.Wizards.Items.outlook.vsdir");
			commonDir = Encoding.UTF8.GetString(commonBytes);
			commonDir = commonDir.Replace("$ext$", ext);

			if (!string.IsNullOrEmpty(satelliteAssemblyFullPath))
			{
				commonDir = commonDir.Replace(GuidList.guidOBDELIXPackageRes.ToString("B").ToUpper(), satelliteAssemblyFullPath);
			}

			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(inHubTemplateDir, @"outlook.vsdir"), commonDir);

			// Word
			inHubTemplateDir = Path.Combine(templatesDir, @"Word");
			if (!Directory.Exists(inHubTemplateDir))
			{
				Directory.CreateDirectory(inHubTemplateDir);
			}

			commonBytes = ObroVik.Projects.Common.Utilities.GetEmbeddedStream("ObroVik.Wizard.Wizards.Items.word.vsdir");
			commonDir = Encoding.UTF8.GetString(commonBytes);
			commonDir = commonDir.Replace("$ext$", ext);

			if (!string.IsNullOrEmpty(satelliteAssemblyFullPath))
			{
				commonDir = commonDir.Replace(GuidList.guidOBDELIXPackageRes.ToString("B").ToUpper(), satelliteAssemblyFullPath);
			}

			ObroVik.Projects.Common.Utilities.SaveItem(Path.Combine(inHubTemplateDir, @"word.vsdir"), commonDir);
		}

		/// <summary>
		/// Removes templates for a version given as a string. It looks up the IDE folder and then a
		/// series of item and Express template folders through Utilities, and every lookup that
		/// returns an empty path is skipped.
		/// </summary>
		private static void UnregisterWizards(string rootKey, string vsVersion)
		{
			string templatesDir, vsDir = "";
			// vsDir starts empty and is filled by reference, so an empty value after the call
			// means no installation was found and the Extensibility Projects step is skipped.
			ObroVik.Projects.Common.Utilities.CheckInstalledVSVersion(vsVersion, ref vsDir);
			if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(vsDir))
			{
				templatesDir = Path.Combine(vsDir, @"Extensibility Projects");
				UnregisterWizardTemplates(templatesDir);
				// Directory.Delete without recursion throws when subfolders remain, and GetFiles
				// throws when the folder is missing. The catch ignores both, so leftover
				// subfolders or an absent folder do not stop the item-template cleanup that
				// follows.
				try
				{
					if (Directory.GetFiles(templatesDir, "*", SearchOption.AllDirectories).Length == 0)
					{
						Directory.Delete(templatesDir);
					}
				}
				catch (Exception)
				{
				}
			}

			templatesDir = ObroVik.Projects.Common.Utilities.GetVCSharpItemsTemplatesPath(vsVersion);
			if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(templatesDir))
			{
				UnregisterItemTemplates(templatesDir);
			}

			templatesDir = ObroVik.Projects.Common.Utilities.GetVBItemsTemplatesPath(vsVersion);
			if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(templatesDir))
			{
				UnregisterItemTemplates(templatesDir);
			}

			templatesDir = ObroVik.Projects.Common.Utilities.GetVCItemsTemplatesPath(vsVersion);
			if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(templatesDir))
			{
				UnregisterItemTemplates(templatesDir);
			}

			templatesDir = ObroVik.Projects.Common.Utilities.GetVJSharpItemsTemplatesPath(vsVersion);
			if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(templatesDir))
			{
				UnregisterItemTemplates(templatesDir);
			}

			templatesDir = ObroVik.Projects.Common.Utilities.GetChromeItemsTemplatesPath(vsVersion);
			if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(templatesDir))
			{
				UnregisterItemTemplates(templatesDir);
			}

			templatesDir = ObroVik.Projects.Common.Utilities.GetVCSharpExpressProjectsTemplatesPath(vsVersion);
			if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(templatesDir))
			{
				// Project template paths are normalised with GetFullPath before the .vsz and vsdir
				// files in them are deleted.
				templatesDir = Path.GetFullPath(templatesDir);
				UnregisterWizardTemplates(templatesDir);
			}

			templatesDir = ObroVik.Projects.Common.Utilities.GetVCSharpExpressItemsTemplatesPath(vsVersion);
			if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(templatesDir))
			{
				UnregisterItemTemplates(templatesDir);
			}

			templatesDir = ObroVik.Projects.Common.Utilities.GetVBExpressProjectsTemplatesPath(vsVersion);
			if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(templatesDir))
			{
				templatesDir = Path.GetFullPath(templatesDir);
				UnregisterWizardTemplates(templatesDir);
			}

			templatesDir = ObroVik.Projects.Common.Utilities.GetVBExpressItemsTemplatesPath(vsVersion);
			if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(templatesDir))
			{
				UnregisterItemTemplates(templatesDir);
			}

			// vsDir is passed by reference again, so this call works from whatever value the
			// earlier lookup left in it.
			ObroVik.Projects.Common.Utilities.CheckInstalledVSExpressVersion(vsVersion, ref vsDir);
			if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(vsDir))
			{
				// The Express paths are resolved two levels above vsDir. For example,
				// "C:\VS\Common7\IDE" combined with "..\..\VC#\CSharpProjects_WDExpress" becomes
				// "C:\VS\VC#\CSharpProjects_WDExpress".
				templatesDir = Path.GetFullPath(Path.Combine(vsDir, @"..\..\VC#\CSharpProjects_WDExpress"));
				if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(templatesDir))
				{
					UnregisterWizardTemplates(templatesDir);
				}

				templatesDir = Path.GetFullPath(Path.Combine(vsDir, @"..\..\VB\VBProjects_WDExpress"));
				if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(templatesDir))
				{
					UnregisterWizardTemplates(templatesDir);
				}

				templatesDir = Path.GetFullPath(Path.Combine(vsDir, @"..\..\VC#\CSharpProjectItems_WDExpress"));
				if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(templatesDir))
				{
					UnregisterItemTemplates(templatesDir);
				}

				templatesDir = Path.GetFullPath(Path.Combine(vsDir, @"..\..\VB\VBProjectItems_WDExpress"));
				if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(templatesDir))
				{
					UnregisterItemTemplates(templatesDir);
				}
			}
		}

		/// <summary>
		/// Mirrors RegisterWizards2 for one version. It skips BuildTools folders and removes the
		/// project templates and the three item-template sets from each remaining instance.
		/// </summary>
		private static void UnregisterWizards2(int vsVersion)
		{
			string vsDir, wizardDir;
			List<string> vsDirs, installedVSVersions;

			if (CheckInstalledVSVersion2(new List<int>(new int[] { vsVersion }), out vsDirs, out installedVSVersions))
			{				
				for (int i = 0; i < vsDirs.Count; i++)
				{
					if (!vsDirs[i].EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
					{
						vsDir = vsDirs[i];

						wizardDir = Path.Combine(vsDir, @"Common7\IDE\Extensibility Projects");
						UnregisterWizardTemplates(wizardDir);

						// The Extensibility Projects folder is deleted only when no files remain
						// anywhere beneath it. Failures, such as leftover subfolders or a missing
						// folder, are ignored so that item cleanup still runs.
						try
						{
							if (Directory.GetFiles(wizardDir, "*", SearchOption.AllDirectories).Length == 0)
							{
								Directory.Delete(wizardDir);
							}
						}
						catch (Exception)
						{
						}

						wizardDir = ObroVik.Projects.Common.Utilities.GetVCSharpItemsTemplatesPath2(vsVersion, vsDir);
						if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(wizardDir))
						{
							UnregisterItemTemplates(wizardDir);
						}

						wizardDir = ObroVik.Projects.Common.Utilities.GetVBItemsTemplatesPath2(vsVersion, vsDir);
						if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(wizardDir))
						{
							UnregisterItemTemplates(wizardDir);
						}

						wizardDir = ObroVik.Projects.Common.Utilities.GetVCItemsTemplatesPath2(vsVersion, vsDir);
						if (!ObroVik.Projects.Common.Utilities.IsNullOrEmpty(wizardDir))
						{
							UnregisterItemTemplates(wizardDir);
						}
					}
				}
			}
		}

		/// <summary>
		/// Deletes the four project .vsz files and adxnet.vsdir that RegisterWizardTemplates
		/// writes, and does nothing when the folder is absent. The folder itself is left in place
		/// for the caller to remove.
		/// </summary>
		private static void UnregisterWizardTemplates(string templatesDir)
		{
			if (Directory.Exists(templatesDir))
			{
				ObroVik.Projects.Common.Utilities.DeleteFile(Path.Combine(templatesDir, @"ADXCOMAddin.vsz"));
				ObroVik.Projects.Common.Utilities.DeleteFile(Path.Combine(templatesDir, @"ADXRTDServer.vsz"));
				ObroVik.Projects.Common.Utilities.DeleteFile(Path.Combine(templatesDir, @"OBDELIXSmartTag.vsz"));
				ObroVik.Projects.Common.Utilities.DeleteFile(Path.Combine(templatesDir, @"ADXXLLAddin.vsz"));
				ObroVik.Projects.Common.Utilities.DeleteFile(Path.Combine(templatesDir, @"adxnet.vsdir"));
			}
		}
	}

#endregion
}
