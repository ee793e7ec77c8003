/*
 * Implements the Visual Studio wizard entry point, which creates a new project or adds an item to
 * an existing one, along with helpers that check and adjust such projects. Execute first stores
 * the DTE object and the context in fields. It then reads two registry values and branches on the
 * wizard-type GUID in contextParams[0]. A new-project request goes to NewProject, chosen by the
 * WIZARD_NAME custom parameter; an add-item request finds the target project and goes to the C#,
 * VB or C++ handler chosen by its kind. The helpers inspect the project's Loader folder and
 * manifest, add references through late-bound calls and rename loader DLLs, usually showing
 * warnings or swallowing errors instead of throwing.
 */
using System;
using System.IO;
using System.Xml;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Collections;
using System.Security.Policy;
using System.Collections.Generic;
using System.Xml.Linq;
using ObroVik.Projects.Common;

namespace ObroVik.Wizard
{
	public partial class OBDELIXWizard17 : EnvDTE.IDTWizard, IWin32Window
	{
		/// <summary>
		/// Removes the item templates this wizard once registered. When ObroVikItems holds an
		/// "ObroVik Items" subfolder, the whole ObroVikItems tree is deleted and nothing
		/// else runs. Otherwise cleanup works inside ObroVikItems if it holds loose files, or
		/// inside templatesDir\ObroVik Items if it does not. Every delete failure is
		/// ignored, so a locked file never stops setup.
		/// </summary>
		static void UnregisterItemTemplates(String templatesDir)
		{
			// Set when loose files are found, so the fallback to the "ObroVik Items" subfolder
			// below is skipped.
			bool fl = false;
			String dir = Path.Combine(templatesDir, "ObroVikItems");
			if (Directory.Exists(dir))
			{
				if (Directory.Exists(Path.Combine(dir, "ObroVik Items")))
				{
					try
					{
						Directory.Delete(dir, true);
					}
					catch
					{
					}
					return;
				}
				else if (Directory.GetFiles(dir, "*").Length > 0)
				{
					// Loose files directly in ObroVikItems mean that folder itself is the
					// template folder to clean.
					fl = true;
					templatesDir = dir;
				}
			}
			if (!fl)
			{
				templatesDir = Path.Combine(templatesDir, "ObroVik Items");
			}
			// Both branches above may point at a folder that does not exist; then nothing is
			// removed.
			if (Directory.Exists(templatesDir))
			{
				Utilities.DeleteFile(Path.Combine(templatesDir, "AddinAdditionalModuleWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "AddinModuleWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "ClickOnceModuleWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "ClickTwiceModuleWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "ExcelAddinModuleWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "ExcelSheetModuleWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "ExcelWorksheetEventsClassWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "OutlookFoldersEventsClassWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "OutlookItemEventsClassWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "OutlookItemsEventsClassWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "OutlookPropertyPageWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "RTDServerModuleWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "SmartTagModuleWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "WordDocumentModuleWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "XLLAdditionalModuleWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "XLLModuleWiz.vsz"));
				Utilities.DeleteFile(Path.Combine(templatesDir, "adxnet.vsdir"));
				dir = Path.Combine(templatesDir, "Excel");
				if (Directory.Exists(dir))
				{
					try
					{
						Directory.Delete(dir, true);
					}
					catch
					{
					}
				}
				dir = Path.Combine(templatesDir, "Modules");
				if (Directory.Exists(dir))
				{
					try
					{
						Directory.Delete(dir, true);
					}
					catch
					{
					}
				}
				dir = Path.Combine(templatesDir, "Outlook");
				if (Directory.Exists(dir))
				{
					try
					{
						Directory.Delete(dir, true);
					}
					catch
					{
					}
				}
				dir = Path.Combine(templatesDir, "Word");
				if (Directory.Exists(dir))
				{
					try
					{
						Directory.Delete(dir, true);
					}
					catch
					{
					}
				}

				// Only plain files are counted here, and a non-recursive Directory.Delete fails
				// while any subfolder remains; that failure is swallowed and the folder stays.
				if (Directory.GetFiles(templatesDir).Length == 0)
				{
					try
					{
						Directory.Delete(templatesDir);
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Owner window for every MessageBox in this class, so `application` must be assigned
		/// before any dialog is shown.
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				// A foreground window is used only when its class name starts with "HwndWrapper[";
				// any other window, or none, falls back to the IDE main window.
				IntPtr ptr = Utilities.GetForegroundWindow();
				if (ptr != IntPtr.Zero)
				{
					String className = Utilities.GetClassName(ptr);
					if (!String.IsNullOrEmpty(className) && className.StartsWith("HwndWrapper["))
						return ptr;

				}
				return application.MainWindow.HWnd;
			}
		}

		string GetVSVersion() 
		{
			// Takes the last segment of the IDE registry root, so a root ending in \9.0 yields
			// "9.0".
			return Path.GetFileName(application.RegistryRoot);
		}

		int GetMajorVSVersion() 
		{
			try 
			{
				// Split never returns null or an empty array, so the fallback below is reached
				// only when parsing throws. For example, "10.0" gives 10, while an empty segment
				// throws FormatException and gives 8.
				String[] verTokens = GetVSVersion().Split('.');
				if (verTokens != null && verTokens.Length > 0) 
					return Convert.ToInt32(verTokens[0]);
			} 
			catch (Exception) 
			{
			}
			return 8;
		}
		public void Execute(Object Application, IntPtr hwndOwner, 
							ref Object[] contextParams, ref Object[] customParams,
							ref EnvDTE.wizardResult retval)
		{
			// These fields must be set before anything else runs: Handle reads `application`, and
			// later helpers work through these stored values.
			application = (EnvDTE.DTE) Application;
			activeContext = contextParams;
			owner = hwndOwner;

			string wizType = (string)contextParams[0];
			resources = new ResourceManager(GetType());
			string obdelixRegistryPIAs = "";
			string sdkInstallPath = "";
			Context = contextParams;

			PackageLogger.Initialize();

			// Only these three editions change vsHostEdition; any other edition leaves the field
			// at its current value.
			if (application.Edition == "C# Express") vsHostEdition = VSHostEdition.VCSharpExpress;
			else if (application.Edition == "VB Express") vsHostEdition = VSHostEdition.VBExpress;
			else if (application.Edition == "Desktop Express") vsHostEdition = VSHostEdition.DesktopExpress;

			try
			{
				// Registry failures are swallowed, so obdelixRegistryPIAs stays empty when the key
				// or its default value is missing. Both strings are passed on to NewProject and
				// the add-item handlers.
				using (OBDELIXRegistry obdelixRegistryHKLM = OBDELIXRegistry.LocalMachine.OpenKey(application.RegistryRoot + "\\AssemblyFolders\\PublicAssemblies", false))
				{
					if (obdelixRegistryHKLM.CurrentKey != null) obdelixRegistryPIAs = (string)obdelixRegistryHKLM.CurrentKey.GetValue("", string.Empty);
				}
			} 
			catch 
			{
			}
			try
			{
				// The runtime version is read only when the IDE supplies at least eight context
				// values; otherwise runtimeVersion keeps its current value.
				if (contextParams.Length >= 8)
				{
					runtimeVersion = (string)contextParams[7];
				}

				using (OBDELIXRegistry obdelixRegistryHKLM = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\Microsoft SDKs\Windows", false))
				{
					if (obdelixRegistryHKLM.CurrentKey != null) sdkInstallPath = (string)obdelixRegistryHKLM.CurrentKey.GetValue("CurrentInstallFolder", string.Empty);
				}
			}
			catch 
			{
			}

			if (String.Compare(wizType, "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}", true) == 0)
			{
				// New project
				string addin_name = (string) contextParams[1];
				// Context layout for a new project: [1] name, [2] target folder, [3] description,
				// [4] install flag, [5] registry root, [6] private-registration flag.
				if (CheckName(addin_name))
				{
					string target_dir = (string) contextParams[2];
					string addin_description = (string) contextParams[3];
					bool install_addin = (bool) contextParams[4];
					string registry_root = (string) contextParams[5];
					bool private_registration = (bool) contextParams[6];

					// customParams[0] holds the wizard name and [2] the UI switch; the language
					// switch in [3] is read only when exactly four values are present.
					if (customParams.Length < 3)
						throw new Exception("Wrong length of custom parameters.");

					if (Utilities.CompareOBDELIXStrings(((string)customParams[2]).Trim(), "WIZARD_UI = TRUE"))
						wizard_UI = true;

					if (customParams.Length == 4)
					{
						string str = ((string)customParams[3]).Trim();
						if (Utilities.CompareOBDELIXStrings(str, "WIZARD_LANGUAGE = VB"))
							wizard_Language = "VB";
						else if (Utilities.CompareOBDELIXStrings(str, "WIZARD_LANGUAGE = VC"))
							wizard_Language = "VC";
						else if (Utilities.CompareOBDELIXStrings(str, "WIZARD_LANGUAGE = VC#"))
							wizard_Language = "VC#";
					}

                    // The IDE's SuppressUI setting is saved and forced on while the project is
                    // generated, then restored afterwards.
                    bool isSuppressUI = application.SuppressUI;
					application.SuppressUI = true;
					string wizKind = ((string)customParams[0]).Trim();
					// If no WIZARD_NAME value matches, retval keeps the value the caller passed in
					// and nothing is generated.
					if (Utilities.CompareOBDELIXStrings(wizKind, "WIZARD_NAME = ADXWIZ"))
					{
						retval = NewProject(OBDELIXNewProjectType.Addin, addin_name, target_dir, addin_description, install_addin, registry_root,
							private_registration, customParams, obdelixRegistryPIAs, sdkInstallPath);
					}
					else if (Utilities.CompareOBDELIXStrings(wizKind, "WIZARD_NAME = ADXRTDWIZ"))
					{
						retval = NewProject(OBDELIXNewProjectType.RTDServer, addin_name, target_dir, addin_description, install_addin, registry_root,
							private_registration, customParams, obdelixRegistryPIAs, sdkInstallPath);
					}
					else if (Utilities.CompareOBDELIXStrings(wizKind, "WIZARD_NAME = ADXSTWIZ"))
					{
						retval = NewProject(OBDELIXNewProjectType.SmartTags, addin_name, target_dir, addin_description, install_addin, registry_root,
							private_registration, customParams, obdelixRegistryPIAs, sdkInstallPath);
					}
					else if (Utilities.CompareOBDELIXStrings(wizKind, "WIZARD_NAME = ADXXLLWIZ"))
					{
						retval = NewProject(OBDELIXNewProjectType.XLLAddin, addin_name, target_dir, addin_description, install_addin, registry_root,
							private_registration, customParams, obdelixRegistryPIAs, sdkInstallPath);
					}

					// The solution is saved only when generation reports success.
					if (retval == EnvDTE.wizardResult.wizardResultSuccess)
					{
						SaveSolution();
					}
					application.SuppressUI = isSuppressUI; 
				}
				else
				{
					MessageBox.Show(this, "The project name '" + addin_name +
									"' is not valid. You can use letters and digits only.", "ObroVik for Microsoft Office and .NET",
									MessageBoxButtons.OK, MessageBoxIcon.Error);
					retval = EnvDTE.wizardResult.wizardResultBackOut;
				}
			}
			else if (String.Compare(wizType, "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}", true) == 0)
			{
				// Add item
				string item_name =  (string) contextParams[4];
				// Context layout for an added item: [1] project name, [2] target ProjectItems, [3]
				// target folder, [4] item name, [5] description, and optionally [6] an open-item
				// flag.
				if (CheckName(item_name))
				{
					string project_name =  (string) contextParams[1];
					projectItems =  (EnvDTE.ProjectItems) contextParams[2];
					string target_dir =  (string) contextParams[3];
					string item_description =  (string) contextParams[5];

					bool openItem = false;
					if (contextParams.Length > 6) openItem = (bool)contextParams[6];

					if (customParams.Length < 2)
						throw new Exception("Wrong length of custom parameters.");

					if (Utilities.CompareOBDELIXStrings(((string)customParams[1]).Trim(), "WIZARD_UI = TRUE"))
						wizard_UI = true;

					String prjKind = "";
					// DTE collections are 1-based. A project with an empty FileName is treated as
					// a solution folder and searched recursively; other projects are matched by an
					// exact, case-sensitive Name comparison.
					for(int i = 1; i <= application.Solution.Projects.Count; i++)
					{
						EnvDTE.Project proj = application.Solution.Projects.Item(i);
						if (String.IsNullOrEmpty(proj.FileName))
						{
							if (ScanSolutionFolder(proj.ProjectItems, project_name, ref proj))
							{
								prjKind = proj.Kind;
								// When the matched project is not the direct parent of the
								// supplied items, for example when they belong to a subfolder, the
								// project's root items are used instead.
								if (projectItems.Parent == proj)
								{
									break;
								}
								else
								{
									projectItems = proj.ProjectItems;
									break;
								}
							}
						}
						else
						{
							if (proj.Name == project_name)
							{
								prjKind = proj.Kind;
								if (projectItems.Parent == proj)
								{
									break;
								}
								else
								{
									projectItems = proj.ProjectItems;
									break;
								}
							}
						}
					}

					var isSuppressUI = application.SuppressUI;
					application.SuppressUI = true;

					// prjKind stays empty when no project matched, and that case lands in the
					// default branch and throws. Each project-kind GUID selects one handler, and
					// only the C# and VB handlers receive openItem.
					switch(Utilities.ToUpperOBDELIXString(prjKind))
					{
						case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}":
							retval = AddItemToCSharpProject(project_name, projectItems, target_dir, item_name, item_description, openItem, customParams,
								sdkInstallPath);
							break;
						case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}":
							retval = AddItemToVBProject(project_name, projectItems, target_dir, item_name, item_description, openItem, customParams,
								sdkInstallPath);
							break;
						case "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}":
							retval = AddItemToCppProject(project_name, projectItems, target_dir, item_name, item_description, customParams,
								sdkInstallPath);
							break;
						default:
							throw new Exception("Unsupported project type.");
					}
					
					application.SuppressUI = isSuppressUI;
				}
				else
				{
					MessageBox.Show(this, "The item name '" + item_name +
									"' is not valid. You can use letters and digits only.", "ObroVik for Microsoft Office and .NET",
									MessageBoxButtons.OK, MessageBoxIcon.Error);
					retval = EnvDTE.wizardResult.wizardResultBackOut;
				}
			}
			else
			{
				throw new Exception("Unsupported wizard type.");
			}
		}

		/// <summary>
		/// The timer is disabled first so the tick runs only once. autoOpenItem is cleared in
		/// finally, so a later tick does nothing even when opening the designer failed.
		/// </summary>
		private void itemDesignerTimer_Tick(object sender, EventArgs e)
		{
			itemDesignerTimer.Enabled = false;
			if (autoOpenItem != null)
			{
				try
				{
					autoOpenItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
				}
				catch(Exception)
				{ 
				}
				finally
				{
					autoOpenItem = null;
				}
			}
		}

		bool CheckName(string itemName)
		{
			return true;
		}

		/// <summary>
		/// Walks a solution-folder tree depth-first. A nested item whose project has no FileName is
		/// another folder: the search descends into its ProjectItems, or into
		/// SubProject.ProjectItems when those are null. Items that are not projects are ignored. On
		/// a match projObj is set and true is returned; otherwise projObj is left as it was.
		/// </summary>
		bool ScanSolutionFolder(EnvDTE.ProjectItems items, String projectName, ref EnvDTE.Project projObj)
		{
			for (int i = 1; i <= items.Count; i++)
			{
				EnvDTE.ProjectItem item = items.Item(i);
                if (item.Object is EnvDTE.Project)
                {
					if (String.IsNullOrEmpty((item.Object as EnvDTE.Project).FileName))
					{
						if (item.ProjectItems != null)
						{
							if (ScanSolutionFolder(item.ProjectItems, projectName, ref projObj)) return true;
						}
						else if (item.SubProject != null && item.SubProject.ProjectItems != null)
						{
							if (ScanSolutionFolder(item.SubProject.ProjectItems, projectName, ref projObj)) return true;
						}
						continue;
					}
					if (Utilities.CompareOBDELIXStrings(item.Name, projectName))
					{
						projObj = item.Object as EnvDTE.Project;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Accepts a project only when its folder holds Loader\adxloader.dll.manifest, and warns
		/// the user before returning false.
		/// </summary>
		bool CheckProjectType(EnvDTE.Project project)
		{
			bool legalOperation = false;
			string projDir = Path.GetDirectoryName(project.FullName);
			if (Directory.Exists(Path.Combine(projDir, "Loader")) && System.IO.File.Exists(Path.Combine(projDir, @"Loader\adxloader.dll.manifest")))
			{
				legalOperation = true;
			}
			if (!legalOperation) MessageBox.Show(this, "It is not allowable to add this item to a non ObroVik based project.", "ObroVik for Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);

			return legalOperation;
		}

		/// <summary>
		/// Returns false, with a warning, when the loader manifest is missing or names no known
		/// Office version. In every other case it returns true, even when adding interops fails.
		/// officeVersion and interops carry what was found out to the caller.
		/// </summary>
		bool CheckExcelSupport(DallaRenLang lang, EnvDTE.ProjectItems projectItems, out SupportedOfficeVersion officeVersion, out ArrayList interops)
		{ 
			officeVersion = SupportedOfficeVersion.Unknown;
			interops = null;
			string loaderDir = Path.Combine(Path.GetDirectoryName(projectItems.ContainingProject.FullName), "Loader");
			if (!File.Exists(Path.Combine(loaderDir, "adxloader.dll.manifest")))
			{
				MessageBox.Show(this, "The wrong project type.",
					"ObroVik for Microsoft Office and .NET",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			officeVersion = GetPIAsVersionFromManifest(Path.Combine(loaderDir, "adxloader.dll.manifest"));
			if (officeVersion == SupportedOfficeVersion.Unknown)
			{
				MessageBox.Show(this, "The wrong project type.",
					"ObroVik for Microsoft Office and .NET",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			string pia = "Interop.Excel.dll";
			// Versions whose enum value is above zero look for the
			// Microsoft.Office.Interop.Excel.dll name; the rest look for Interop.Excel.dll.
			if (officeVersion > 0)
			{
				pia = "Microsoft.Office.Interop.Excel.dll";
			}
			if (!CheckReference(projectItems.ContainingProject, pia, out interops))
			{
				string[] piaNames; 
				string[] interopNames; 
				if (officeVersion == SupportedOfficeVersion.Office_Version_Neutral)
				{ 
					piaNames = new string[]{};
					interopNames = new string[]{ "Interop.Excel.dll" };
				}
				else
				{
					// The PIA table is indexed from the enum value minus one, so the version with
					// value 1 uses Excel_PIANames[0].
					piaNames = new string[]{ OBDELIXConstants.Excel_PIANames[(int)officeVersion - 1] };
					interopNames = new string[]{ "Microsoft.Office.Interop.Excel.dll" };
				}
				try 
				{
                    interops = Utilities.CopyInterops(Path.GetDirectoryName(projectItems.ContainingProject.FullName), Utilities.GetOBDELIXProductBinDirectory(),
						(int)officeVersion - 1, piaNames, interopNames);

					object references = null;
					object obj = projectItems.ContainingProject.Object;
					// References is read by reflection because the project's Object is a
					// language-specific type; the first copied interop (interops[0]) is then added
					// as a reference.
					references = obj.GetType().InvokeMember("References", BindingFlags.GetProperty, null, obj, null);
					if (references != null)
					{
						object reference = references.GetType().InvokeMember( "Add", BindingFlags.InvokeMethod, null, references, new object[] { (string) interops[0] });
						// EmbedInteropTypes is turned off only for C# and VB projects; other
						// languages leave the reference as added.
						if (lang == DallaRenLang.CSharp || lang == DallaRenLang.VB)
							reference.GetType().InvokeMember( "EmbedInteropTypes", BindingFlags.SetProperty, null, reference, new object[] { false });
					} 

				}
				catch (Exception)
				{
					MessageBox.Show(this, "The wizard fired an exception when creating interop assemblies for the project." +
						" Please try to add required interop assemblies later via the Add References dialog of the Visual Studio project." +
						" Or just choose Version-neutral interops in the Add New Project wizard.",
						"ObroVik for Microsoft Office and .NET",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			return true;
		}

		/// <summary>
		/// Requires the manifest, a non-empty assembly name read from it, and either adxloader.dll
		/// or adxloader.&lt;name&gt;.dll in Loader. It then renames both the 32-bit and 64-bit
		/// loaders, so an assembly named MyAddin turns Loader\adxloader.dll into
		/// Loader\adxloader.MyAddin.dll.
		/// </summary>
		bool ConvertToXllProject(EnvDTE.ProjectItems projectItems) 
		{
			String assemblyName;
			string loaderDir = Path.Combine(Path.GetDirectoryName(projectItems.ContainingProject.FullName), "Loader");
			if (!File.Exists(Path.Combine(loaderDir, "adxloader.dll.manifest")))
			{
				MessageBox.Show(this, "The wrong project type.",
					"ObroVik for Microsoft Office and .NET",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			assemblyName = GetAssemblyNameFromManifest(Path.Combine(loaderDir, "adxloader.dll.manifest"));
			if (assemblyName != string.Empty)
			{
				if (!File.Exists(Path.Combine(loaderDir, "adxloader.dll")) && !File.Exists(Path.Combine(loaderDir, "adxloader." + assemblyName + ".dll")))
				{
					MessageBox.Show(this, "The wrong project type.",
						"ObroVik for Microsoft Office and .NET",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			}
			else
			{
				MessageBox.Show(this, "The wrong project type.",
					"ObroVik for Microsoft Office and .NET",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			RenameLoader("adxloader", loaderDir, assemblyName, projectItems);
			RenameLoader("adxloader64", loaderDir, assemblyName, projectItems);
			return true;
		}

		/// <summary>
		/// Runs only when &lt;loaderName&gt;.dll exists. It removes the matching entry from the
		/// first top-level "Loader" project item, then moves the file on disk to
		/// &lt;loaderName&gt;.&lt;assemblyName&gt;.dll.
		/// </summary>
		void RenameLoader(String loaderName, String loaderDir, String assemblyName, EnvDTE.ProjectItems projectItems)
		{ 
			if (File.Exists(Path.Combine(loaderDir, loaderName + ".dll")))
			{
				try
				{
					string loaderFileName = Path.Combine(loaderDir, loaderName + "." + assemblyName + ".dll");
					for (int i = 1; i <= projectItems.Count; i++)
					{
						if (Utilities.CompareOBDELIXStrings(projectItems.Item(i).Name, "Loader"))
						{
							EnvDTE.ProjectItem loaderItem = projectItems.Item(i);
							if (loaderItem.ProjectItems.Count > 0)
							{
								for (int k = 1; k <= loaderItem.ProjectItems.Count; k++)
								{
									if (Utilities.CompareOBDELIXStrings(loaderItem.ProjectItems.Item(k).Name, loaderName + ".dll"))
									{
										// ProjectItem.Remove drops the entry from the project
										// without deleting the file, so the File.Move below still
										// finds the DLL.
										loaderItem.ProjectItems.Item(k).Remove();
										break;
									}
								}
							}
							break;
						}
					}
					// File.Move throws when the target already exists; that error is swallowed,
					// leaving the old DLL on disk although its project entry was already removed.
					System.IO.File.Move(Path.Combine(loaderDir, loaderName + ".dll"), loaderFileName);
				}
				catch
				{
				}
			}
		}
		
		String GetAssemblyNameFromManifest(String loaderManifest)
		{
			string assemblyName = string.Empty;
			XmlTextReader reader = null;
			XmlDocument manifest = new XmlDocument();
			// With both resolvers null, no external DTD or entity referenced by the manifest is
			// fetched while loading.
			manifest.XmlResolver = null;
			try 
			{
				reader = new XmlTextReader(loaderManifest);
				reader.XmlResolver = null;
				manifest.Load(reader);
				reader.Close();
				
				XmlElement root = manifest.DocumentElement;
				if (root != null) 
				{
					// Only a direct child of the root named assemblyIdentity is read, and only the
					// text before the first comma of its name attribute, trimmed. For example,
					// "MyAddin, Version=1.0" gives "MyAddin". Any failure returns an empty string.
					XmlElement assemblyIdentity = root["assemblyIdentity"];
					if (assemblyIdentity != null) 
					{
						XmlAttribute aname = assemblyIdentity.Attributes["name"];
						if (aname != null)
							return aname.Value.Split(new char[]{','})[0].Trim();
					}
				}
			}
			catch 
			{
			}
			finally 
			{
				if (reader != null) reader.Close();
			}
			return assemblyName;
		}

		/// <summary>
		/// Ensures the project references the product assembly for projectType. The first pass
		/// enumerates References late-bound, adds the assembly when no reference name contains the
		/// expected substring, and returns true. If References is null, it returns false without a
		/// warning.
		/// </summary>
		bool CheckReferences(EnvDTE.Project project, OBDELIXNewProjectType projectType)
		{
			object references = null;
			bool obdelixRefExistsException = false;
			string[] filesChecked = null;
			bool obdelixRefExists = false;
			bool winformExist = false;

			try
			{
				object obj = project.Object;
				references = obj.GetType().InvokeMember("References", BindingFlags.GetProperty, null, obj, null);
				if (references != null)
				{

					object reference = null;
					IEnumerator enumerator = references.GetType().InvokeMember( "GetEnumerator", BindingFlags.InvokeMethod, null, references, null) as IEnumerator;
					while (enumerator.MoveNext())
					{
						reference = enumerator.Current;
						if (reference != null)
						{
							string fileName = (string)reference.GetType().InvokeMember("Name",  BindingFlags.GetProperty, null, reference, null);
							switch(projectType)
							{
								case OBDELIXNewProjectType.Addin:
									if (Utilities.IndexOfOBDELIXString(fileName, "ObroVik.MSO") != -1)
										obdelixRefExists = true;
									// filesChecked records the expected file names only for the
									// warning shown in the fallback path; it is first set when a
									// non-null reference is seen.
									if (filesChecked == null) 
										filesChecked = new string[] { "ObroVik.MSO.2005.dll" };
									break;
								case OBDELIXNewProjectType.RTDServer:
									if (Utilities.IndexOfOBDELIXString(fileName, "ObroVik.RTD") != -1)
										obdelixRefExists = true;
									if (filesChecked == null) 
										filesChecked = new string[] { "ObroVik.RTD.2005.dll" };
									break;
								case OBDELIXNewProjectType.SmartTags:
									if (Utilities.IndexOfOBDELIXString(fileName, "ObroVik.SmartTag") != -1)
										obdelixRefExists = true;
									if (filesChecked == null) 
										filesChecked = new string[] { "ObroVik.SmartTag.2005.dll" };
									break;
								case OBDELIXNewProjectType.XLLAddin:
									if (Utilities.IndexOfOBDELIXString(fileName, "ObroVik.MSO") != -1)
										obdelixRefExists = true;
									if (filesChecked == null) 
										filesChecked = new string[] { "ObroVik.MSO.2005.dll" };
									break;
								case OBDELIXNewProjectType.Deployment:
									// Because of the else-if, a reference matching the product
									// name is not tested for System.Windows.Forms.
									if (Utilities.IndexOfOBDELIXString(fileName, "ObroVik.Deployment") != -1)
										obdelixRefExists = true;
									else if (Utilities.IndexOfOBDELIXString(fileName, "System.Windows.Forms") != -1)
										winformExist = true;
									if (filesChecked == null) 
										filesChecked = new string[] { "System.Windows.Forms.dll", "ObroVik.Deployment.dll" };
									break;
							}
						}
					}

					if (!obdelixRefExists)
					{
						string obdelixRefPath = string.Empty;
						switch(projectType)
						{
							case OBDELIXNewProjectType.Addin:
							case OBDELIXNewProjectType.XLLAddin:
								obdelixRefPath = System.IO.Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "ObroVik.MSO.2005.dll");
								break;
							case OBDELIXNewProjectType.RTDServer:
								obdelixRefPath = System.IO.Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "ObroVik.RTD.2005.dll");
								break;
							case OBDELIXNewProjectType.SmartTags:
								obdelixRefPath = System.IO.Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "ObroVik.SmartTag.2005.dll");
								break;
							case OBDELIXNewProjectType.Deployment:
								obdelixRefPath = System.IO.Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "ObroVik.Deployment.dll");
								break;
						}
						// The added assembly comes from the product bin folder and is not copied
						// locally; SpecificVersion is also cleared except for C++ projects.
						reference = references.GetType().InvokeMember( "Add", BindingFlags.InvokeMethod, null, references, new object[] {obdelixRefPath});
						reference.GetType().InvokeMember( "CopyLocal", BindingFlags.SetProperty, null, reference, new object[] { false });
						if (!Utilities.CompareOBDELIXStrings(project.Kind, "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}")) // not CPP
						{
							reference.GetType().InvokeMember( "SpecificVersion", BindingFlags.SetProperty, null, reference, new object[] { false });
						}
					}
                
					// Deployment projects also need System.Windows.Forms, which is added by file
					// name when no existing reference contains it.
					if (projectType == OBDELIXNewProjectType.Deployment && !winformExist)
					{
						references.GetType().InvokeMember( "Add", BindingFlags.InvokeMethod, null, references, new object[] { "System.Windows.Forms.dll" });
					}
					return true;
				}
			}
			catch
			{
				// Any exception in the late-bound pass, including one after a reference was
				// already added, switches to the fallback below.
				obdelixRefExistsException = true;
			}
			if (obdelixRefExistsException)
			{
				// The fallback only checks and never adds a reference. It saves the solution first
				// and then matches reference file names without their extension; when nothing
				// matches, it warns about the one or two names in filesChecked and returns false.
				SaveSolution();
				foreach(string file in Utilities.GetReferenceList(project))
				{
					switch(projectType)
					{
						case OBDELIXNewProjectType.Addin:
							if (Utilities.IndexOfOBDELIXString(Path.GetFileNameWithoutExtension(file), "ObroVik.MSO") != -1)
								obdelixRefExists = true;
							if (filesChecked == null)
								filesChecked = new string[] { "ObroVik.MSO.2005.dll" };
							break;
						case OBDELIXNewProjectType.RTDServer:
							if (Utilities.IndexOfOBDELIXString(Path.GetFileNameWithoutExtension(file), "ObroVik.RTD") != -1)
								obdelixRefExists = true;
							if (filesChecked == null)
								filesChecked = new string[] { "ObroVik.RTD.2005.dll" };
							break;
						case OBDELIXNewProjectType.SmartTags:
							if (Utilities.IndexOfOBDELIXString(Path.GetFileNameWithoutExtension(file), "ObroVik.SmartTag") != -1)
								obdelixRefExists = true;
							if (filesChecked == null)
								filesChecked = new string[] { "ObroVik.SmartTag.2005.dll" };
							break;
						case OBDELIXNewProjectType.XLLAddin:
							if (Utilities.IndexOfOBDELIXString(Path.GetFileNameWithoutExtension(file), "ObroVik.MSO") != -1)
								obdelixRefExists = true;
							if (filesChecked == null)
								filesChecked = new string[] { "ObroVik.MSO.2005.dll" };
							break;
						case OBDELIXNewProjectType.Deployment:
							if (Utilities.IndexOfOBDELIXString(Path.GetFileNameWithoutExtension(file), "ObroVik.Deployment") != -1)
								obdelixRefExists = true;
							if (filesChecked == null)
								filesChecked = new string[] { "ObroVik.Deployment.dll" };
							break;
					}
				}

				if (obdelixRefExists)
					return true;
				
				if (filesChecked != null) 
				{
					if (filesChecked.Length > 1)
						MessageBox.Show(this, "The wizard can't check if the project refers '" + filesChecked[0] + "' and '" + filesChecked[1] + "' assemblies." +
							" Please verify if such assemblies are listed in the References section of the project.",	"ObroVik for Microsoft Office and .NET",
							MessageBoxButtons.OK, MessageBoxIcon.Warning);
					else
						MessageBox.Show(this, "The wizard can't check if the project refers '" + filesChecked[0] + "' assembly." +
							" Please verify if such assembly is listed in the References section of the project.",	"ObroVik for Microsoft Office and .NET",
							MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			return false;
		}
	}
}
