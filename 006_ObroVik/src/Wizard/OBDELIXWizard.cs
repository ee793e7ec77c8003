/*
 * Implements a Visual Studio wizard entry point that either creates a new project or adds an item
 * to an existing one, chosen by the context GUID given to Execute. Execute stores the DTE object,
 * context array and owner handle in fields, reads an assemblies folder and an SDK root from the
 * registry, and parses the custom parameter strings. It then raises the IDE's SuppressUI flag and
 * hands off to NewProject or one of the AddItemTo... methods. The other helpers check project
 * references, read and rewrite loader manifest XML, patch setup project files, turn names into
 * identifiers and expand template placeholders. The class also serves as an IWin32Window, so its
 * message boxes have an owner window.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using System.IO;
using System.Resources;
using Microsoft.Win32;
using ObroVik.Projects.Common;

namespace ObroVik.Wizard
{
	/// <summary>
	///   ObroVik wizard class
	/// </summary>
	[Guid("3041F2C8-958B-47cb-A4CD-4D40DA494F92"), ProgId("ADXNET.ADXNETWizard")]
	public partial class OBDELIXWizard : IDTWizard, IWin32Window
	{
		/// <summary>
		/// Assigned only on the path for major version 9 or later, from the eighth context
		/// parameter when the array has at least eight entries; otherwise it stays empty.
		/// </summary>
		private string runtimeVersion = string.Empty;
		/// <summary>
		/// Set from the optional fourth custom parameter; stays empty when that entry is absent or
		/// matches none of the recognized WIZARD_LANGUAGE strings.
		/// </summary>
		private string wizard_Language = string.Empty;
		private CultureInfo wizardLocalization = CultureInfo.InvariantCulture;
		/// <summary>
		/// Assigned at the start of Execute; Handle and the version helpers read it, so they must
		/// not run before Execute.
		/// </summary>
		private EnvDTE.DTE application;
		private EnvDTE.ProjectItems projectItems;
		private object[] activeContext;
		private IntPtr owner;
		private bool wizard_UI;
		private ResourceManager resources;
		/// <summary>
		/// Holds the same array reference as activeContext; both are set from contextParams in
		/// Execute.
		/// </summary>
		private object[] Context;
		/// <summary>
		/// Assigned only for the three Express edition strings; for any other edition it keeps the
		/// enum's default value.
		/// </summary>
		private VSHostEdition vsHostEdition;

		/// <summary>
		/// Its interval and tick handler are wired in the constructor, which does not start it.
		/// </summary>
		private System.Windows.Forms.Timer itemDesignerTimer = new System.Windows.Forms.Timer();

		private string outputAssemblyName = string.Empty;
		/// <summary>
		/// Thirteen host names, with "(None)" at index 0.
		/// </summary>
		private readonly string[] obdelixOfficeAppNames =
			{"(None)", "Excel", "Word", "Outlook", "PowerPoint", "Access", "Microsoft Project", "FrontPage", "Microsoft MapPoint",
			 "Visio", "Microsoft Publisher", "Microsoft Office InfoPath", "Microsoft Office OneNote"};
		/// <summary>
		/// Sets the timer to tick once every 1000 milliseconds and subscribes
		/// itemDesignerTimer_Tick.
		/// </summary>
		public OBDELIXWizard()
		{
			itemDesignerTimer.Interval = 1000;
		    itemDesignerTimer.Tick += new EventHandler(this.itemDesignerTimer_Tick);
		}

		/// <summary>
		/// P/Invoke into mscoree that signs the assembly at assemblyPath using a key container. Any
		/// blobs it returns through the ref IntPtr parameters are allocated by the runtime and are
		/// released with StrongNameFreeBuffer.
		/// </summary>
		[DllImport("mscoree.dll", CharSet=CharSet.Auto)]
		public static extern bool StrongNameSignatureGeneration(
			[MarshalAs(UnmanagedType.LPWStr)] string assemblyPath,
			[MarshalAs(UnmanagedType.LPWStr)] string keyContainer,
			ref IntPtr pbKeyBlob,
			int cbKeyBlob,
			ref IntPtr ppbSignatureBlob,
			ref int pcbSignatureBlob
			);

		/// <summary>
		/// Derives the public key token from a public key blob; the token buffer it returns is
		/// released with StrongNameFreeBuffer.
		/// </summary>
		[DllImport("mscoree.dll", CharSet=CharSet.Auto)]
		public static extern bool StrongNameTokenFromPublicKey(
			IntPtr pbPublicKeyBlob,
			int cbPublicKeyBlob,
			ref IntPtr ppbStrongNameToken,
			ref int pcbStrongNameToken
			);

		[DllImport("mscoree.dll", CharSet=CharSet.Auto)]
		public static extern bool StrongNameFreeBuffer(
			IntPtr pbMemory
			);

		#region IWin32Window Members
		/// <summary>
		/// Uses the current foreground window when its class name begins with "HwndWrapper[", the
		/// prefix of WPF-hosted windows, so dialogs attach to the active IDE surface. When there is
		/// no foreground window, or it has any other class, the DTE main window is used instead.
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				IntPtr hwnd = Utilities.GetForegroundWindow();
				if (hwnd != IntPtr.Zero)
				{
					string className = Utilities.GetClassName(hwnd);
					if (!string.IsNullOrEmpty(className) && className.StartsWith("HwndWrapper["))
					{
						return hwnd;
					}
				}
				// DTE exposes HWnd as an IntPtr (EnvDTE 17), the owner window itself.
				return this.application.MainWindow.HWnd;
			}
		}

		#endregion

		#region IDTWizard Members
		/// <summary>
		/// Keeps only the last segment of the IDE's registry root; for example, a root ending in
		/// "\9.0" yields "9.0".
		/// </summary>
		private string GetVSVersion()
		{
			// Get the VS version
			return Path.GetFileName(this.application.RegistryRoot);
		}
		/// <summary>
		/// Splits the version on '.' and converts the first part, so "9.0" gives 9. Split always
		/// returns at least one element, so a failed conversion is the only way to reach the
		/// fallback of 8.
		/// </summary>
		private int GetMajorVSVersion()
		{
			try
			{
				string[] sVerInfo = GetVSVersion().Split(new char[] { '.' });
				if (sVerInfo.Length != 0)
				{
					return Convert.ToInt32(sVerInfo[0]);
				}
			}
			catch (Exception)
			{
			}
			return 8;
		}
		/// <summary>
		/// Same parsing as GetMajorVSVersion, but on a supplied string and with a fallback of 15
		/// when the first segment is not a number.
		/// </summary>
		private int ExtractMajorVSVersion(string vsVersion)
		{
			try
			{
				string[] sVerInfo = vsVersion.Split(new char[] { '.' });
				if (sVerInfo.Length != 0)
				{
					return Convert.ToInt32(sVerInfo[0]);
				}
			}
			catch (Exception)
			{
			}
			return 15;
		}

		/// <summary>
		/// contextParams[0] holds the GUID string that picks the branch, and later entries are read
		/// by position, so their layout and types must match what the IDE passes for that wizard
		/// kind. retval is assigned only inside the branches, and an unrecognized GUID throws.
		/// </summary>
		public void Execute(object Application, IntPtr hwndOwner,
			ref object[] contextParams, ref object[] customParams, ref wizardResult retval)
		{

			this.application = (EnvDTE.DTE)Application;
			this.activeContext = contextParams;
			this.owner = hwndOwner;

			string szContextGUID = (string)contextParams[0];

			// Creates a new ResourceManager keyed on this type on every call.
			this.resources = new ResourceManager(this.GetType());

			string szOBDELIXFolder = "";
			string szSdkInstallRoot = "";
			this.Context = contextParams;

			PackageLogger.Initialize();

            // Detect the edition
            if (this.application.Edition == "C# Express")
            {
                vsHostEdition = VSHostEdition.VCSharpExpress;
            }
            else
                if (this.application.Edition == "VB Express")
                {
                    vsHostEdition = VSHostEdition.VBExpress;
                }
                else
                    if (this.application.Edition == "Desktop Express")
                    {
                        vsHostEdition = VSHostEdition.DesktopExpress;
                    }

			// Registry queries
			try
			{
				// Reads the default value of the PublicAssemblies key under the IDE's own registry
				// root. Any failure is swallowed and leaves the folder as an empty string, which
				// is still passed on.
				using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey(this.application.RegistryRoot + @"\AssemblyFolders\PublicAssemblies", false))
				{
					if (key.CurrentKey != null)
					{
						szOBDELIXFolder = (string)key.CurrentKey.GetValue("", string.Empty);
					}
				}
			}
			catch {}

			// Picks the SDK root by major version: 9 or later reads the Windows SDK
			// CurrentInstallFolder; 7 reads sdkInstallRootv1.1 and falls back to sdkInstallRoot; 8
			// reads sdkInstallRootv2.0. Any other version below 9 leaves it empty, and all
			// exceptions are swallowed.
			try
			{
				string vsVersion = Path.GetFileName(this.application.RegistryRoot);
				if (GetMajorVSVersion() >= 9)
				{
					if (contextParams.Length >= 8)
					{
						this.runtimeVersion = (string)contextParams[7];
					}
					using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\Microsoft SDKs\Windows", false))
					{
						if (key.CurrentKey != null)
						{
							szSdkInstallRoot = (string)key.CurrentKey.GetValue("CurrentInstallFolder", string.Empty);
						}
					}
				}
				else
				{
					using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\.NETFramework", false))
					{
						if (key.CurrentKey != null)
						{
							if (GetMajorVSVersion() == 7)
							{
								szSdkInstallRoot = (string)key.CurrentKey.GetValue("sdkInstallRootv1.1", string.Empty);
								if (szSdkInstallRoot == string.Empty)
								{
									szSdkInstallRoot = (string)key.CurrentKey.GetValue("sdkInstallRoot", string.Empty);
								}
							}
							else if (GetMajorVSVersion() == 8)
							{
								szSdkInstallRoot = (string)key.CurrentKey.GetValue("sdkInstallRootv2.0", string.Empty);
							}
						}
					}
				}
			}
			catch {}

			// Create a new project
			if (string.Compare(szContextGUID, "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}", true) == 0)
			{
				// New-project context layout: 1 project name, 2 solution name, 3 destination, 4
				// primary-set flag, 5 symbol, 6 silent flag; a cast throws if the IDE passes other
				// types.
				string szProjectName = (string)contextParams[1];
				if (CheckName(szProjectName))
				{
					string szSolutionName = (string)contextParams[2];
					string szDestination = (string)contextParams[3];
					bool bPrimarySet = (bool)contextParams[4];
					string szSymbol = (string)contextParams[5];
					bool bSilent = (bool)contextParams[6];

					// customParams[0] names the wizard and [2] carries the UI flag; [1] is not
					// read here but goes to NewProject with the rest of the array.
					if (customParams.Length < 3)
					{
						throw(new Exception("Wrong length of custom parameters."));
					}

					if (Utilities.CompareOBDELIXStrings(((string)customParams[2]).Trim(), "WIZARD_UI = TRUE"))
					{
						this.wizard_UI = true;
					}

					// The language is read only when there are exactly four entries; with five or
					// more, wizard_Language stays empty.
					if (customParams.Length == 4)
					{
						string str = ((string)customParams[3]).Trim();
						if (Utilities.CompareOBDELIXStrings(str, "WIZARD_LANGUAGE = VB"))
						{
							this.wizard_Language = "VB";
						}
						else
						{
							if (Utilities.CompareOBDELIXStrings(str, "WIZARD_LANGUAGE = VC"))
							{
								this.wizard_Language = "VC";
							}
							else
							{
								if (Utilities.CompareOBDELIXStrings(str, "WIZARD_LANGUAGE = VC#"))
								{
									this.wizard_Language = "VC#";
								}
								else
								{
									if (Utilities.CompareOBDELIXStrings(str, "WIZARD_LANGUAGE = VJ#"))
									{
										this.wizard_Language = "VJ#";
									}
									else
									{
										if (Utilities.CompareOBDELIXStrings(str, "WIZARD_LANGUAGE = Chrome"))
										{
											this.wizard_Language = "Chrome";
										}
									}
								}
							}
						}
					}

					// Saves the IDE's SuppressUI value so it can be written back at the end of
					// this branch, then raises it while the project is generated.
					bool bSuppressUI = this.application.SuppressUI;
					this.application.SuppressUI = true;
					// When none of the four wizard names matches, no builder runs and retval keeps
					// the value the caller passed in.
					string projectType = ((string)customParams[0]).Trim();
					if (Utilities.CompareOBDELIXStrings(projectType, "WIZARD_NAME = ADXWIZ"))
					{
						retval = this.NewProject(OBDELIXNewProjectType.Addin, szProjectName, szSolutionName, szDestination,
							bPrimarySet, szSymbol, bSilent, customParams, szOBDELIXFolder, szSdkInstallRoot);
					}
					else if (Utilities.CompareOBDELIXStrings(projectType, "WIZARD_NAME = ADXRTDWIZ"))
					{
						retval = this.NewProject(OBDELIXNewProjectType.RTDServer, szProjectName, szSolutionName, szDestination,
							bPrimarySet, szSymbol, bSilent, customParams, szOBDELIXFolder, szSdkInstallRoot);
					}
					else if (Utilities.CompareOBDELIXStrings(projectType, "WIZARD_NAME = ADXSTWIZ"))
					{
						retval = this.NewProject(OBDELIXNewProjectType.SmartTags, szProjectName, szSolutionName, szDestination,
							bPrimarySet, szSymbol, bSilent, customParams, szOBDELIXFolder, szSdkInstallRoot);
					}
					else if (Utilities.CompareOBDELIXStrings(projectType, "WIZARD_NAME = ADXXLLWIZ"))
					{
						retval = this.NewProject(OBDELIXNewProjectType.XLLAddin, szProjectName, szSolutionName, szDestination,
							bPrimarySet, szSymbol, bSilent, customParams, szOBDELIXFolder, szSdkInstallRoot);
					}

					// The solution is saved only after a successful build; back-out or failure
					// results leave it unsaved.
					if (retval == wizardResult.wizardResultSuccess)
					{
						this.SaveSolution();
					}
					this.application.SuppressUI = bSuppressUI;
				}
				else
				{
					// Passing this as the owner makes the box use the window chosen by Handle.
					MessageBox.Show(this, "The project name '" + szProjectName + "' is not valid. You can use letters and digits only.",
						"ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
					retval = wizardResult.wizardResultBackOut;
				}
			}

			// Add a new item
			else if (string.Compare(szContextGUID, "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}", true) == 0)
			{
				// Add-item context layout: 1 project name, 2 target ProjectItems, 3 target path, 4
				// item name, 5 symbol; the silent flag at index 6 is optional and defaults to
				// false.
				string szItemName = (string)contextParams[4];

				if (CheckName(szItemName))
				{
					string szProjectName = (string)contextParams[1];
					this.projectItems = (EnvDTE.ProjectItems)contextParams[2];
					string szTargetPath = (string)contextParams[3];
					string szSymbol = (string)contextParams[5];
					bool bSilent = false;
					if (contextParams.Length > 6)
					{
						bSilent = (bool)contextParams[6];
					}
					// customParams[1] carries the UI flag, so at least two entries are required.
					if (customParams.Length < 2)
					{
						throw(new Exception("Wrong length of custom parameters."));
					}

					if (Utilities.CompareOBDELIXStrings(((string)customParams[1]).Trim(), "WIZARD_UI = TRUE"))
					{
						this.wizard_UI = true;
					}

					string sProjectKind = "";
					Project project = null;
					// DTE collections are 1-based. A project with an empty FileName is a solution
					// folder and is searched recursively; the loop stops at the first folder that
					// contains the named project or at the first top-level name match. If the
					// IDE-supplied collection already belongs to that project, it is kept (it may
					// be a subfolder); otherwise the project's root items are used. If nothing
					// matches, sProjectKind stays empty.
					for (int i = 1; i <= this.application.Solution.Projects.Count; i++)
					{
						project = this.application.Solution.Projects.Item(i);
						if (string.IsNullOrEmpty(project.FileName))
						{
							// skip folders
							// check folder projects as well
							if (!this.ScanSolutionFolder(project.ProjectItems, szProjectName, ref project)) continue;
							sProjectKind = project.Kind;
							if (this.projectItems.Parent == project) break;
							this.projectItems = project.ProjectItems;
							break;
						}
						if (project.Name == szProjectName)
						{
							sProjectKind = project.Kind;
							if (this.projectItems.Parent == project) break;
							this.projectItems = project.ProjectItems;
							break;
						}
					}

					bool bSuppressUI = this.application.SuppressUI;
					this.application.SuppressUI = true;
					// The project kind GUID is upper-cased before comparison. The C++ adder is the
					// only one that takes no silent flag, and an empty or unlisted kind throws.
					switch (Utilities.ToUpperOBDELIXString(sProjectKind))
					{
						// CSharpProjectItem = {FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}
						case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}":
							retval = this.AddItemToCSharpProject(szProjectName, this.projectItems, szTargetPath, szItemName, szSymbol, bSilent, customParams, szSdkInstallRoot);
							break;
						// VBProjectItem = {F184B08F-C81C-45F6-A57F-5ABD9991F28F}
						case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}":
							retval = this.AddItemToVBProject(szProjectName, this.projectItems, szTargetPath, szItemName, szSymbol, bSilent, customParams, szSdkInstallRoot);
							break;
						// CPPProjectItem = {8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}
						case "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}":
							retval = this.AddItemToCppProject(szProjectName, this.projectItems, szTargetPath, szItemName, szSymbol, customParams, szSdkInstallRoot);
							break;
						// JSharpProjectItem = {E6FDF86B-F3D1-11D4-8576-0002A516ECE8}
						case "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}":
							retval = this.AddItemToJSharpProject(szProjectName, this.projectItems, szTargetPath, szItemName, szSymbol, bSilent, customParams, szSdkInstallRoot);
							break;
						// Chrome Project item {656346D9-4656-40DA-A068-22D5425D4639}
						case "{656346D9-4656-40DA-A068-22D5425D4639}":
							retval = this.AddItemToChromeProject(szProjectName, this.projectItems, szTargetPath, szItemName, szSymbol, bSilent, customParams, szSdkInstallRoot);
							break;
						default:
							throw(new Exception("Unsupported project type."));
					}
					this.application.SuppressUI = bSuppressUI;
				}
				else
				{
					MessageBox.Show(this, "The item name '" + szItemName + "' is not valid. You can use letters and digits only.",
						"ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
					retval = wizardResult.wizardResultBackOut;
				}
			}
			else
			{
				throw(new Exception("Unsupported wizard type."));
			}
		}

		/// <summary>
		/// Standard user32 SendMessage import; 0x000F is the Win32 WM_PAINT message ID.
		/// </summary>
		[DllImport("User32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern void SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

		private const int WM_PAINT = 0x000F;

		private ProjectItem autoOpenItem = null;

		/// <summary>
		/// Reads OptionStrict from the current user's VBProjects key for this IDE version; a
		/// missing key or value gives 0.
		/// </summary>
		private int GetStrictState()
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(string.Format(@"Software\Microsoft\VisualStudio\{0}\VBProjects", GetVSVersion()), false))
			{
				if (key != null)
				{
					return (Int32)key.GetValue("OptionStrict", 0);
				}
			}
			return 0;
		}

		// check folder projects as well
		private bool ScanSolutionFolder(EnvDTE.ProjectItems items, string projectName, ref EnvDTE.Project projObj)
		{
			for (int i = 1; i <= items.Count; i++)
			{
				EnvDTE.ProjectItem itm = items.Item(i);
				if (itm.Object as EnvDTE.Project != null)
				{
					if (string.IsNullOrEmpty((itm.Object as EnvDTE.Project).FileName))
					{
						// this is a folder
						// scan it first
						if (itm.ProjectItems == null)
						{
							// the folder could be created from a project
							if (((itm.SubProject != null) && (itm.SubProject.ProjectItems != null)))
							{
								if (this.ScanSolutionFolder(itm.SubProject.ProjectItems, projectName, ref projObj)) return true; 
							}
						}
						else
						{
							if (this.ScanSolutionFolder(itm.ProjectItems, projectName, ref projObj)) return true;
						}
					}
					else if (Utilities.CompareOBDELIXStrings(itm.Name, projectName))
					{
						projObj = (itm.Object as EnvDTE.Project);
						return true;
					}
				}
			}
			return false;
		}

		private bool CheckName(string itemName)
		{
			return true;
		}

		#endregion

		/// <summary>
		/// References are walked 1-based, and an exception from a single reference is swallowed so
		/// the rest are still checked. Returns true at the first of the four listed reference
		/// names.
		/// </summary>
		private bool IsDallaRen(EnvDTE.Project project)
		{
			bool bFound = false;

			VSLangProj.References refs = (project.Object as VSLangProj.VSProject).References;
			int cnt = refs.Count;
			if (cnt > 0)
			{
				for (int i = 1; i <= cnt; i++)
				{
					try
					{
						VSLangProj.Reference reference = refs.Item(i);
						if (reference != null)
						{
							string refName = reference.Name;
							if (Utilities.CompareOBDELIXStrings(refName, "OBROVIK.MSO.2005") ||
								Utilities.CompareOBDELIXStrings(refName, "OBROVIK.RTD.2005") ||
								Utilities.CompareOBDELIXStrings(refName, "OBROVIK.IE") ||
								Utilities.CompareOBDELIXStrings(refName, "OBROVIK.SMARTTAG.2005")
								)
							{
								bFound = true;
								break;
							}
						}
					}
					catch {}
				}
			}

			return bFound;
		}

		/// <summary>
		/// Matches when either name is found at index 0 of a reference name. If no reference
		/// matches, it warns the user before returning false; IsRTDProject and IsSTProject follow
		/// the same pattern with their own names.
		/// </summary>
		private bool IsMSOProject(EnvDTE.Project project)
		{
			bool bFound = false;

			ArrayList al = Utilities.GetReferenceList(project);
			if (al.Count > 0)
			{
				for (int i = 0; i < al.Count; i++)
				{
					string refName = (string)al[i];
					if ((Utilities.IndexOfOBDELIXString(refName, "ObroVik.MSO.2005") == 0) || (Utilities.IndexOfOBDELIXString(refName, "OBDELIXLib") == 0))
					{
						bFound = true;
						break;
					}
				}
			}
			if (!bFound)
			{
				MessageBox.Show(this, "The item type is defined in an assembly that is not referenced. You must add a reference to assembly 'ObroVik.MSO.2005'.",
					"ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			return bFound;
		}

		private bool IsRTDProject(EnvDTE.Project project)
		{
			bool bFound = false;

			ArrayList al = Utilities.GetReferenceList(project);
			if (al.Count > 0)
			{
				for (int i = 0; i < al.Count; i++)
				{
					string refName = (string)al[i];
					if ((Utilities.IndexOfOBDELIXString(refName, "ObroVik.RTD.2005") == 0) || (Utilities.IndexOfOBDELIXString(refName, "ADXRTDLib") == 0))
					{
						bFound = true;
						break;
					}
				}
			}
			if (!bFound)
			{
				MessageBox.Show(this, "The item type is defined in an assembly that is not referenced. You must add a reference to assembly 'ObroVik.RTD.2005'.",
					"ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			return bFound;
		}

		private bool IsSTProject(EnvDTE.Project project)
		{
			bool bFound = false;

			ArrayList al = Utilities.GetReferenceList(project);
			if (al.Count > 0)
			{
				for (int i = 0; i < al.Count; i++)
				{
					string refName = (string)al[i];
					if ((Utilities.IndexOfOBDELIXString(refName, "ObroVik.SmartTag.2005") == 0) || (Utilities.IndexOfOBDELIXString(refName, "OBDELIXSmartTagLib") == 0))
					{
						bFound = true;
						break;
					}
				}
			}
			if (!bFound)
			{
				MessageBox.Show(this, "The item type is defined in an assembly that is not referenced. You must add a reference to assembly 'ObroVik.SmartTag.2005'.",
					"ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			return bFound;
		}

		/// <summary>
		/// XmlResolver is set to null so no external resources are fetched while loading. The
		/// method returns the name attribute of the root's assemblyIdentity child, cut at the first
		/// comma and trimmed, so "MyAddin, Version=1.0" gives "MyAddin". Any missing node or load
		/// error gives an empty string.
		/// </summary>
		private string GetAssemblyNameFromManifest(string loaderManifest)
		{
			string sRes = string.Empty;
			System.Xml.XmlTextReader tr = null;
			System.Xml.XmlDocument xmld = new System.Xml.XmlDocument();
			try
			{
				try
				{
					tr = new System.Xml.XmlTextReader(loaderManifest);
					tr.XmlResolver = null;
					xmld.Load(tr);
				}
				finally
				{
					if (tr != null) 
					{
						tr.Close();
					}
				}

				System.Xml.XmlElement docElem = xmld.DocumentElement;
				if (docElem != null)
				{
					System.Xml.XmlElement assemblyIdentity = docElem["assemblyIdentity"];
					if (assemblyIdentity != null)
					{
						System.Xml.XmlAttribute assemblyName = assemblyIdentity.Attributes["name"];
						if (assemblyName != null)
						{
							return assemblyName.Value.Split(new char[] {','})[0].Trim();
						}
					}
				}
			}
			catch {}
			return sRes;
		}

		/// <summary>
		/// Returns Unknown when loading fails or there is no root element. A root without
		/// loaderSettings, without minOfficeVersionSupported, or with an unlisted value such as
		/// "13" gives VersionNeutral.
		/// </summary>
		private SupportedOfficeVersion GetPIAsVersionFromManifest(string loaderManifest)
		{
			System.Xml.XmlTextReader tr = null;
			System.Xml.XmlDocument xmld = new System.Xml.XmlDocument();
			SupportedOfficeVersion officeVersion = SupportedOfficeVersion.Unknown;
			try
			{
				try
				{
					tr = new System.Xml.XmlTextReader(loaderManifest);
					tr.XmlResolver = null;
					xmld.Load(tr);
				}
				finally
				{
					if (tr != null) tr.Close();
				}

				System.Xml.XmlElement docElem = xmld.DocumentElement;
				if (docElem != null)
				{
					officeVersion = SupportedOfficeVersion.VersionNeutral;
					System.Xml.XmlElement loaderSettings = docElem["loaderSettings"];
					if (loaderSettings != null)
					{
						System.Xml.XmlAttribute pias = loaderSettings.Attributes["minOfficeVersionSupported"];
						if (pias != null)
						{
							switch (pias.Value)
							{
								case "10":
									officeVersion = SupportedOfficeVersion.OfficeXP;
									break;
								case "11":
									officeVersion = SupportedOfficeVersion.Office2003;
									break;
								case "12":
									officeVersion = SupportedOfficeVersion.Office2007;
									break;
								case "14":
									officeVersion = SupportedOfficeVersion.Office2010;
									break;
								case "15":
									officeVersion = SupportedOfficeVersion.Office2013;
									break;
								case "16":
									officeVersion = SupportedOfficeVersion.Office2016_2021;
									break;
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return officeVersion;
		}

		/// <summary>
		/// The reader is closed before the writer reopens the same path. The whole document is
		/// rewritten as indented UTF-8 even when assemblyIdentity is absent, and every error is
		/// swallowed.
		/// </summary>
		private void SetXllClassNameInManifest(string loaderManifest, string className)
		{
			System.Xml.XmlTextReader tr = null;
			System.Xml.XmlDocument xmld = new System.Xml.XmlDocument();
			try
			{
				try
				{
					tr = new System.Xml.XmlTextReader(loaderManifest);
					tr.XmlResolver = null;
					xmld.Load(tr);
				}
				finally
				{
					if (tr != null)
					{
						tr.Close();
					}
				}

				System.Xml.XmlElement docElem = xmld.DocumentElement;
				if (docElem != null)
				{
					System.Xml.XmlElement assemblyIdentity = docElem["assemblyIdentity"];
					if (assemblyIdentity != null)
					{
						System.Xml.XmlAttribute xllClassName = assemblyIdentity.Attributes["xllClass"];
						if (xllClassName != null)
						{
							// An existing xllClass value is overwritten; otherwise a new attribute
							// is appended.
							xllClassName.Value = className;
						}
						else
						{
							xllClassName = xmld.CreateAttribute("xllClass");
							xllClassName.Value = className;
							assemblyIdentity.Attributes.Append(xllClassName);
						}
					}
				}

				System.Xml.XmlTextWriter tw = null;
				try
				{
					tw = new System.Xml.XmlTextWriter(loaderManifest, System.Text.Encoding.UTF8);
					tw.Formatting = System.Xml.Formatting.Indented;
					xmld.WriteTo(tw);
					tw.Flush();
				}
				finally
				{
					if (tw != null)
					{
						tw.Close();
					}
				}
			}
			catch {}
		}

		/// <summary>
		/// Acts only on the first project that has a different name, the fixed kind GUID, and a
		/// name containing both projectName and "SETUP". That project is removed from the solution
		/// while its file is rewritten on disk.
		/// </summary>
		private void ModifySetupProjects(string projectName, Project project, string newLoaderName)
		{
			Project proj = null;
			// find corresponding setup projects
			Solution solu = this.application.Solution;
			for (int i = 1; i <= solu.Projects.Count; i++)
			{
				proj = solu.Projects.Item(i);
				if (!Utilities.CompareOBDELIXStrings(proj.Name, projectName) &&
					(Utilities.ToUpperOBDELIXString(proj.Kind) == Utilities.ToUpperOBDELIXString("{54435603-DBB4-11D2-8724-00A0C9A8B90C}")) &&
					(Utilities.IndexOfOBDELIXString(proj.Name, projectName) >= 0) &&
					(Utilities.IndexOfOBDELIXString(proj.Name, "SETUP") >= 0))
				{
					object projObject = proj.Object;
					string fileName = proj.FullName;
					solu.Remove(proj);
					// FullName may lack an extension; ".vdproj" is appended in that case.
					if (Path.GetExtension(fileName) == string.Empty) fileName += ".vdproj";
					try
					{
						System.Text.StringBuilder strBuilder = null;
						using (FileStream fStream = new FileStream(fileName, FileMode.Open, 
							FileAccess.ReadWrite, FileShare.ReadWrite))
						{
							if (fStream != null)
							{
								StringWriter strWriter = new StringWriter();
								using (StreamReader sReader = new StreamReader(fStream, System.Text.Encoding.Default))
								{
									sReader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
									// Copies the file line by line; WriteLine turns every line
									// ending into Environment.NewLine.
									while (sReader.Peek() > -1)
									{
										strWriter.WriteLine(sReader.ReadLine());
									}
									strBuilder = strWriter.GetStringBuilder();
									sReader.Close();
									strWriter.Close();
								}
							}
						}

						if (strBuilder.Length > 0)
						{
							// Protects the manifest name with a placeholder so the second Replace
							// renames only the DLL references, then restores it. For example, with
							// newLoaderName "adxloader.MyAddin.dll", "adxloader.dll" changes but
							// "adxloader.dll.manifest" stays.
							strBuilder.Replace("adxloader.dll.manifest", "temp.manifest");
							strBuilder.Replace("adxloader.dll", newLoaderName);
							strBuilder.Replace("temp.manifest", "adxloader.dll.manifest");
							using (FileStream fStream = new FileStream(fileName, FileMode.Create, 
								   FileAccess.ReadWrite, FileShare.ReadWrite))
							{
								StreamWriter sWriter = new StreamWriter(fStream, System.Text.Encoding.Default);
								sWriter.Write(strBuilder.ToString());
								sWriter.Close();
							}
						}
					}
					finally
					{
                        // Runs in finally so the project is added back to the solution even when
                        // reading or rewriting the file throws.
                        solu.AddFromFile(fileName, false);
					}
					break;
				}
			}
		}


		/// <summary>
		/// Uses the DefaultNamespace property when present and falls back to the project name;
		/// either way the result goes through NormalizeItemName.
		/// </summary>
		private string GetProjectNamespace(string projectName, Project project)
		{
			string sRes = projectName;
			for (int i = 1; i <= project.Properties.Count; i++)
			{
				if (project.Properties.Item(i).Name == "DefaultNamespace")
				{
					sRes = (string)project.Properties.Item(i).Value;
					break;
				}
			}
			return NormalizeItemName(sRes);
		}

		/// <summary>
		/// Replaces any character other than a letter, digit, '_' or space with '_'. If spaces
		/// remain, each part is capitalized and the parts are joined: "my add-in" becomes "my
		/// add_in" and then "MyAdd_in". A name without spaces keeps its first letter's case, and an
		/// empty name returns empty.
		/// </summary>
		private string NormalizeItemName(string name)
		{
			string sNewName = string.Empty;
			string sProcessedName = name;
			int L = sProcessedName.Length;
			for (int i = 0; i < L; i++)
			{
				char ch = sProcessedName[i];
				if (ch == '_' || ch == ' ' || char.IsLetterOrDigit(ch))
				{
					sNewName += ch;
				}
				else
				{
					sNewName += "_";
				}
			}
			if (!sNewName.Equals(name))
			{
				name = sNewName;
			}
			string[] arrParts = name.Split(new char[] {' '});
			if (arrParts.Length > 1)
			{
				name = string.Empty;
				foreach (string s in arrParts)
				{
					string sp = s.Trim();
					if (!string.IsNullOrEmpty(sp))
					{
						name += Char.ToUpperInvariant(sp[0]);
						name += sp.Substring(1);
					}
				}
			}
			return name;
		}

		/// <summary>
		/// Only the C++ path under version "7.1" changes syntax, turning C++/CLI constructs into
		/// managed-extension ones. Those rewrites run before the general placeholder step because
		/// they match the literal $RootNamespace$::$ClassName$ text. Any language not listed
		/// returns without saving a file.
		/// </summary>
		private void ProcessItemTemplate(DallaRenLang prjLang, string vsVersion, string className, string _namespace,
			string newItemName, string newItemLocation, ref string templateData)
		{
			switch (prjLang)
			{
				case DallaRenLang.CS:
				case DallaRenLang.VB:
				case DallaRenLang.JSharp:
				case DallaRenLang.Chrome:
					break;
				case DallaRenLang.CPP:
					if (Utilities.CompareOBDELIXStrings(vsVersion, "7.1"))
					{
						templateData = templateData.Replace(" ref ", " __gc ");
						templateData = templateData.Replace("gcnew", "new");
						templateData = templateData.Replace("^", "*");
						templateData = templateData.Replace("nullptr", "0");
						templateData = templateData.Replace(" override", "");
						templateData = templateData.Replace("delete components", "components->Dispose()");
						templateData = templateData.Replace("$RootNamespace$::$ClassName$::typeid", "__typeof($RootNamespace$::$ClassName$)");
						templateData = templateData.Replace("$RootNamespace$::$ClassName$RecognizerImpl::typeid", "__typeof($RootNamespace$::$ClassName$RecognizerImpl)");
						templateData = templateData.Replace("$RootNamespace$::$ClassName$ActionImpl::typeid", "__typeof($RootNamespace$::$ClassName$ActionImpl)");
					}
					break;
				default:
					return;
			}
			// Each GUID placeholder gets its own new upper-case GUID, shared by all its
			// occurrences. The ProgId is namespace plus "." plus class name. The result is saved
			// as UTF-8 under newItemLocation.
			templateData = templateData.Replace("$RootNamespaceLower$", _namespace.ToLower(CultureInfo.InvariantCulture));
			templateData = templateData.Replace("$RootNamespace$", _namespace);
			templateData = templateData.Replace("$ClassGuid1$", Guid.NewGuid().ToString("D").ToUpper(CultureInfo.InvariantCulture));
			templateData = templateData.Replace("$ClassGuid2$", Guid.NewGuid().ToString("D").ToUpper(CultureInfo.InvariantCulture));
			templateData = templateData.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpper(CultureInfo.InvariantCulture));
			templateData = templateData.Replace("$ClassName$", className);
			templateData = templateData.Replace("$ClassProgId$", _namespace + "." + className);
			Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), templateData, System.Text.Encoding.UTF8);
		}

		/// <summary>
		/// Runs only when loaderName.dll exists in loaderDir, and renames it with the assembly name
		/// inserted: "adxloader" and "MyAddin" give "adxloader.MyAddin.dll". Only the first
		/// top-level "Loader" item is checked for the old DLL entry, which is removed before the
		/// move. If the target already exists, File.Move throws and the catch leaves the original
		/// file in place.
		/// </summary>
		private void RenameLoader(string loaderName, string loaderDir, string assemblyName, EnvDTE.ProjectItems projectItems)
		{
			if (File.Exists(Path.Combine(loaderDir, (loaderName + ".dll"))))
			{
				try
				{
					string newLoaderName = Path.Combine(loaderDir, (loaderName + "." + assemblyName + ".dll"));
					ProjectItem projectItem = null;
					for (int i = 1; i <= projectItems.Count; i++)
					{
						if (Utilities.CompareOBDELIXStrings(projectItems.Item(i).Name, "Loader"))
						{
							projectItem = projectItems.Item(i);
							if (projectItem.ProjectItems.Count <= 0) break;
							for (int j = 1; j <= projectItem.ProjectItems.Count; j++)
							{
								if (Utilities.CompareOBDELIXStrings(projectItem.ProjectItems.Item(j).Name, loaderName + ".dll"))
								{
									projectItem.ProjectItems.Item(j).Remove();
									break;
								}
							}
							break;
						}
					}
					File.Move(Path.Combine(loaderDir, (loaderName + ".dll")), newLoaderName);
				}
                catch {}
			}
		}
	}
}
