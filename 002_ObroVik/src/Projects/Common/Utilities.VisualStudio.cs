/*
 * Static helpers that prepare and inspect the machine for generating projects. They copy interop
 * assemblies into a new project folder, turn a strong-name key file into a public key token, and
 * read or write registry keys for installed Visual Studio versions, product settings and template
 * folders. Other helpers read a project file's assembly references and load files and embedded
 * resources. Registry access goes through OBDELIXRegistry wrappers in using blocks, and work goes
 * ahead only when CurrentKey is not null. Most lookups swallow exceptions and return an empty
 * string, false or a partial list, so callers test the result instead of catching.
 */
namespace ObroVik.Projects.Common
{
	using System;
	using System.Reflection;
	using System.IO;
	using System.Collections;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Windows.Forms;
	using System.Xml;
	using System.Globalization;

	internal partial class Utilities : MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// Copies interop assemblies into an "Interops" folder under the new project and returns
		/// the full paths of the files actually copied. Files that cannot be found are skipped
		/// without error, so the returned list can be shorter than the input. interopList holds
		/// target file names and is indexed in step with interopNames, so it must be at least as
		/// long as interopNames.
		/// </summary>
		public static ArrayList CopyInterops(string newProjectLocation, string obdelixBinDir, int officeIndex, string[] interopNames, string[] interopList)
		{
			ArrayList result = new ArrayList();
			// Existing files in this folder are overwritten by every File.Copy below, because the
			// overwrite flag is true.
			string dstDir = System.IO.Path.Combine(newProjectLocation, "Interops");
			if (!Directory.Exists(dstDir))
			{
				Directory.CreateDirectory(dstDir);
			}
			// An officeIndex of -1 takes every file in interopList from the version-neutral
			// redistributables folder, and interopNames is not used.
			if (officeIndex == -1)
			{
				string vnFileName;
				// The folder is resolved from obdelixBinDir, so with a bin directory of C:\P\Bin
				// this becomes C:\P\Redistributables\Interop Assemblies\VersionNeutral.
				string vnDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(obdelixBinDir, @"..\Redistributables\Interop Assemblies\VersionNeutral"));
				for (int I = 0; I < interopList.Length; I++)
				{
					vnFileName = System.IO.Path.Combine(vnDir, interopList[I]);
					if (File.Exists(vnFileName))
					{
						File.Copy(vnFileName, System.IO.Path.Combine(dstDir, interopList[I]), true);
						result.Add(System.IO.Path.Combine(dstDir, interopList[I]));
					}
				}
			}
			else
			{
				string vrFileName;
				string vrDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(obdelixBinDir, @"..\Redistributables\Interop Assemblies"));
				// Indexes 0 to 5 choose one versioned subfolder; any other index leaves vrDir at
				// the base "Interop Assemblies" folder.
				switch (officeIndex)
				{
					case 0:
						vrDir = System.IO.Path.Combine(vrDir, @"Office XP");
						break;
					case 1:
						vrDir = System.IO.Path.Combine(vrDir, @"Office 2003");
						break;
					case 2:
						vrDir = System.IO.Path.Combine(vrDir, @"Office 2007");
						break;
					case 3:
						vrDir = System.IO.Path.Combine(vrDir, @"Office 2010");
						break;
					case 4:
						vrDir = System.IO.Path.Combine(vrDir, @"Office 2013");
						break;
					case 5:
						vrDir = System.IO.Path.Combine(vrDir, @"Office 2016");
						break;
				}
				for (int I = 0; I < interopNames.Length; I++)
				{
					// An empty entry in interopNames skips that position, so the file at the same
					// index in interopList is not copied.
					if (!IsNullOrEmpty(interopNames[I]))
					{
						Assembly assembly = null;
						try
						{
							// The assembly is first looked up by its display name and loaded for
							// reflection only. When it resolves, its on-disk Location is copied; a
							// failed lookup is swallowed and leaves assembly null.
							assembly = Assembly.ReflectionOnlyLoad(interopNames[I]);
						}
						catch
						{}
						if (assembly != null)
						{
							File.Copy(assembly.Location, System.IO.Path.Combine(dstDir, interopList[I]), true);
							result.Add(System.IO.Path.Combine(dstDir, interopList[I]));
						}
						else
						{
							// When the name does not resolve, the file is taken from the versioned
							// redistributables folder instead, and only if it exists there.
							vrFileName = System.IO.Path.Combine(vrDir, interopList[I]);
							if (File.Exists(vrFileName))
							{
								File.Copy(vrFileName, System.IO.Path.Combine(dstDir, interopList[I]), true);
								result.Add(System.IO.Path.Combine(dstDir, interopList[I]));
							}
						}
					}
				}
			}
			return result;
		}
		#region Extract public key token
		/// <summary>
		/// Returns the public key token of a strong-name key file as lowercase hex, or an empty
		/// string when the file does not exist. It throws ApplicationException with the last Win32
		/// error when the native token call fails.
		/// </summary>
		public static string ExtractPublicKeyToken(string fileName)
		{
			byte[] token = {};
			
			string publicKeyToken = string.Empty; 
			if (File.Exists(fileName))
			{
				FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				if (fs != null)
				{
					IntPtr pbPublicKeyBlob = IntPtr.Zero;
					IntPtr publicKeyTokenPtr = IntPtr.Zero; 
					Int32  counter = 0; 
					try
					{
						// The key pair is built from the open stream. Its public key is copied
						// into unmanaged memory because the native token function takes a raw
						// pointer and a length.
						StrongNameKeyPair skp = new StrongNameKeyPair(fs);
						pbPublicKeyBlob = Marshal.AllocHGlobal(skp.PublicKey.Length);
						Marshal.Copy(skp.PublicKey, 0, pbPublicKeyBlob, skp.PublicKey.Length);
						// Call the StrongNameTokenFromPublicKey function
						if (!StrongNameTokenFromPublicKey(pbPublicKeyBlob, skp.PublicKey.Length, ref publicKeyTokenPtr, ref counter))
						{
							throw new ApplicationException("Public key token extracting error (ErrorCode: " + Marshal.GetLastWin32Error().ToString() + ").");
						}
						// counter now holds the token length in bytes that the native call
						// reported, and publicKeyTokenPtr points to a buffer it allocated.
						token = new byte[counter]; 
						Marshal.Copy(publicKeyTokenPtr, token, 0, counter);
						// Each byte becomes exactly two hex digits. 0xb7 gives "b7", and 0x0a is
						// padded to "0a", so an 8-byte token yields 16 characters.
						for (int idx = 0; idx < token.Length; idx++)
						{
							if (token[idx] > 0xf)
							{
								publicKeyToken += token[idx].ToString ("x");
							}
							else
							{
								publicKeyToken += "0" + token[idx].ToString ("x");
							}
						}
					}
					finally
					{
						// Both unmanaged buffers are released here whether or not an exception was
						// thrown. The native buffer goes back through StrongNameFreeBuffer rather
						// than FreeHGlobal, because the native call allocated it.
						if (pbPublicKeyBlob != IntPtr.Zero)
						{
							Marshal.FreeHGlobal(pbPublicKeyBlob);
						}
						if (publicKeyTokenPtr != IntPtr.Zero)
						{
							StrongNameFreeBuffer(publicKeyTokenPtr);
						}
						if (fs != null)
						{
							fs.Close();
						}
					}
				}
			}
			return publicKeyToken;
		}	
		#endregion

		#region Product target hosts (VS2010 and VS11)
		/// <summary>
		/// Reports which of six target hosts are flagged in the product's registry key. A flag is
		/// true only when its value equals exactly 1.
		/// </summary>
		public static void GetProductTargetHost(bool createKey, ref bool vs2010, ref bool vs11, ref bool vs12, ref bool vs14, ref bool vs15, ref bool vs16)
		{
			// Every flag is cleared first, so a missing key or missing values leave all six false.
			vs2010 = vs11 = vs12 = vs14 = vs15 = vs16 = false;
			if (createKey)
			{
				// With createKey true the key is created if it is absent, and a new key then has
				// no values. Otherwise it is opened read-only.
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.CreateKey ("SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 9 for Microsoft Office and .NET\\"))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						// Missing values default to 0. Each value is unboxed as an int, so it has
						// to be stored as an integer.
						vs2010 = ((int) obdelixRegistry.CurrentKey.GetValue("VS2010", 0) == 1);
						vs11 = ((int) obdelixRegistry.CurrentKey.GetValue("VS11", 0) == 1);
						vs12 = ((int) obdelixRegistry.CurrentKey.GetValue("VS12", 0) == 1);
						vs14 = ((int) obdelixRegistry.CurrentKey.GetValue("VS14", 0) == 1);
						vs15 = ((int) obdelixRegistry.CurrentKey.GetValue("VS15", 0) == 1);
						vs16 = ((int) obdelixRegistry.CurrentKey.GetValue("VS16", 0) == 1);
					}
				}
			}
			else
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey ("SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 9 for Microsoft Office and .NET\\", false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						vs2010 = ((int) obdelixRegistry.CurrentKey.GetValue("VS2010", 0) == 1);
						vs11 = ((int) obdelixRegistry.CurrentKey.GetValue("VS11", 0) == 1);
						vs12 = ((int) obdelixRegistry.CurrentKey.GetValue("VS12", 0) == 1);
						vs14 = ((int) obdelixRegistry.CurrentKey.GetValue("VS14", 0) == 1);
						vs15 = ((int) obdelixRegistry.CurrentKey.GetValue("VS15", 0) == 1);
						vs16 = ((int) obdelixRegistry.CurrentKey.GetValue("VS16", 0) == 1);
					}
				}
			}
		}
		#endregion

		#region Register ObroVik Items (templates)
		/// <summary>
		/// Adds an "ObroVik Items" group to the Add New Item dialog for one project type
		/// under the given VS root key. The template folder is found relative to the assembly that
		/// holds t.
		/// </summary>
		internal static void RegisterItemsTemplates(Type t, string rootKey, string projectType)
		{
			using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey((rootKey + "\\Projects\\" + projectType), true))
			{
				if (obdelixRegistry.CurrentKey != null)
				{
					using (OBDELIXRegistry obdelixGUIDRegistry = OBDELIXRegistry.CreateSubKey(obdelixRegistry, @"AddItemTemplates\TemplateDirs\{f030ce9b-52ab-4546-a980-356d27ce522f}\/1"))
					{
						if (obdelixGUIDRegistry.CurrentKey != null)
						{
							// The default value sets the group's display text. SortPriority and
							// TemplatesDir go on the same "/1" subkey under the GUID that
							// UnregisterItemsTemplates deletes.
							obdelixGUIDRegistry.CurrentKey.SetValue(string.Empty, "ObroVik Items");
							obdelixGUIDRegistry.CurrentKey.SetValue("SortPriority", 700);

							// CodeBase is a URI, so it is parsed and LocalPath gives a file-system
							// path.
							Uri codeBaseUri = new Uri(t.Assembly.CodeBase);
							// The template folder lies two levels above the assembly's folder. For
							// an assembly at C:\P\Bin\X\a.dll this resolves to
							// C:\P\Templates\Items.
							string itemsTemplatesDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(codeBaseUri.LocalPath), @"..\..\Templates\Items"));
							obdelixGUIDRegistry.CurrentKey.SetValue("TemplatesDir", itemsTemplatesDir);
						}
					}
				}
			}
		}
		/// <summary>
		/// Removes the item-template group that RegisterItemsTemplates adds under the same root key
		/// and project type.
		/// </summary>
		internal static void UnregisterItemsTemplates(string rootKey, string projectType)
		{
			using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey((rootKey + "\\Projects\\" + projectType), true))
			{
				if (obdelixRegistry.CurrentKey != null)
				{
					using (OBDELIXRegistry obdelixGUIDRegistry = OBDELIXRegistry.OpenSubKey(obdelixRegistry, @"AddItemTemplates\TemplateDirs", true))
					{
						if (obdelixGUIDRegistry.CurrentKey != null)
						{
							try
							{
								// The whole GUID subtree, including its "/1" subkey, is deleted.
								// An error such as a missing subtree is swallowed, so calling this
								// twice is harmless.
								obdelixGUIDRegistry.CurrentKey.DeleteSubKeyTree("{f030ce9b-52ab-4546-a980-356d27ce522f}");
							}
							catch
							{}
						}
					}
				}
			}
		}
		#endregion

		#region Installed VS versions
		/// <summary>
		/// Returns a semicolon-separated list, in ascending order, of the versions among 7.1 to
		/// 14.0 whose registry key has a non-empty InstallDir, for example "9.0;10.0". It returns
		/// an empty string when none is found.
		/// </summary>
		internal static string GetInstalledVSVersions()
		{
			string result = string.Empty;
			try
			{
				// Each version is probed in its own try block, so a registry error on one version
				// does not stop the checks that follow.
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\7.1",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						string installDir = (string) obdelixRegistry.CurrentKey.GetValue("InstallDir", "");
						if (installDir != string.Empty)
						{
							if (result != string.Empty)
							{
								result = result + ";";
							}
							result = result + "7.1";
						}
					}
				}
			}
			catch
			{}
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\8.0",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						string installDir = (string) obdelixRegistry.CurrentKey.GetValue("InstallDir", "");
						if (installDir != string.Empty)
						{
							if (result != string.Empty)
							{
								result = result + ";";
							}
							result = result + "8.0";
						}
					}
				}
			}
			catch
			{}
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\9.0",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						string installDir = (string) obdelixRegistry.CurrentKey.GetValue("InstallDir", "");
						if (installDir != string.Empty)
						{
							if (result != string.Empty)
							{
								result = result + ";";
							}
							result = result + "9.0";
						}
					}
				}
			}
			catch
			{}
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\10.0",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						string installDir = (string) obdelixRegistry.CurrentKey.GetValue("InstallDir", "");
						if (installDir != string.Empty)
						{
							if (result != string.Empty)
							{
								result = result + ";";
							}
							result = result + "10.0";
						}
					}
				}
			}
			catch
			{}
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\11.0",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						string installDir = (string) obdelixRegistry.CurrentKey.GetValue("InstallDir", "");
						if (installDir != string.Empty)
						{
							if (result != string.Empty)
							{
								result = result + ";";
							}
							result = result + "11.0";
						}
					}
				}
			}
			catch
			{}
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\12.0",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						string installDir = (string) obdelixRegistry.CurrentKey.GetValue("InstallDir", "");
						if (installDir != string.Empty)
						{
							if (result != string.Empty)
							{
								result = result + ";";
							}
							result = result + "12.0";
						}
					}
				}
			}
			catch
			{}
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\14.0",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						string installDir = (string) obdelixRegistry.CurrentKey.GetValue("InstallDir", "");
						if (installDir != string.Empty)
						{
							if (result != string.Empty)
							{
								result = result + ";";
							}
							result = result + "14.0";
						}
					}
				}
			}
			catch
			{}
			return result;
		}
		#endregion

		#region Items templates
		/// <summary>
		/// Returns the item-templates folder for one project type in the given version, or an empty
		/// string when the key is missing or an error occurs.
		/// </summary>
		internal static string GetVCSharpItemsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + "\\Projects\\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						string itemTemplatesDir = (string) obdelixRegistry.CurrentKey.GetValue("ItemTemplatesDir", "");
						// When ItemTemplatesDir is empty, the path is derived from the value read
						// by GetVBItemsTemplatesPath for the same version.
						if (IsNullOrEmpty(itemTemplatesDir))
						{
							itemTemplatesDir = GetVBItemsTemplatesPath(vsVersion);
							if (!IsNullOrEmpty(itemTemplatesDir))
							{
								// The order of the two replacements matters.
								// "...\VB\VBProjectItems" first becomes
								// "...\VB\CSharpProjectItems", then "...\VC#\CSharpProjectItems".
								// Swapping them would give "VC#ProjectItems" and the first
								// replacement would no longer match. Replace is case-sensitive and
								// changes every "VB" in the path.
								itemTemplatesDir = itemTemplatesDir.Replace ("VBProjectItems", "CSharpProjectItems");
								itemTemplatesDir = itemTemplatesDir.Replace ("VB", "VC#");
							}
						}
						return itemTemplatesDir;
					}
				}
			}
			catch
			{}
			return string.Empty;
		}
		/// <summary>
		/// From version 15 on, the folder is built from the install directory instead of the
		/// registry. Lower versions get an empty string here and use the registry-based method.
		/// </summary>
		internal static string GetVCSharpItemsTemplatesPath2(int vsVersion, string vsInstallDir)
		{
			if (vsVersion >= 15)
			{
				return System.IO.Path.Combine(vsInstallDir, "VC#\\CSharpProjectItems");
			}
			return string.Empty;
		}
		/// <summary>
		/// Reads ItemTemplatesDir under a second project-type key. GetVCSharpItemsTemplatesPath
		/// also falls back to this value.
		/// </summary>
		internal static string GetVBItemsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + "\\Projects\\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						return (string) obdelixRegistry.CurrentKey.GetValue("ItemTemplatesDir", "");
					}
				}
			}
			catch
			{}
			return string.Empty;
		}
		/// <summary>
		/// Same version rule as GetVCSharpItemsTemplatesPath2: an empty string below 15, otherwise
		/// a path under vsInstallDir.
		/// </summary>
		internal static string GetVBItemsTemplatesPath2(int vsVersion, string vsInstallDir)
		{
			if (vsVersion >= 15)
			{
				return System.IO.Path.Combine(vsInstallDir, "VB\\VBProjectItems");
			}
			return string.Empty;
		}
		internal static string GetVCItemsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + "\\Projects\\{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						return (string) obdelixRegistry.CurrentKey.GetValue("ItemTemplatesDir", "");
					}
				}
			}
			catch
			{}
			return string.Empty;
		}
		/// <summary>
		/// Same version rule as the other *2 helpers: an empty string below 15.
		/// </summary>
		internal static string GetVCItemsTemplatesPath2(int vsVersion, string vsInstallDir)
		{
			if (vsVersion >= 15)
			{
				return System.IO.Path.Combine(vsInstallDir, "Common7\\IDE\\VC\\vcprojectitems");
			}
			return string.Empty;
		}
		/// <summary>
		/// Reads ItemTemplatesDir under another project-type key and returns an empty string when
		/// the key is absent or reading fails.
		/// </summary>
		internal static string GetVJSharpItemsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + "\\Projects\\{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						return (string) obdelixRegistry.CurrentKey.GetValue("ItemTemplatesDir", "");
					}
				}
			}
			catch
			{}
			return string.Empty;
		}
		/// <summary>
		/// Same lookup as the previous method, under a different project-type key.
		/// </summary>
		internal static string GetChromeItemsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + "\\Projects\\{656346D9-4656-40DA-A068-22D5425D4639}",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						return (string) obdelixRegistry.CurrentKey.GetValue("ItemTemplatesDir", "");
					}
				}
			}
			catch
			{}
			return string.Empty;
		}
		#endregion

		#region Projects templates
		/// <summary>
		/// Works like GetVCSharpItemsTemplatesPath, but reads ProjectTemplatesDir. Its fallback
		/// rewrites "VBProjects" to "CSharpProjects" before "VB" to "VC#", and the order matters
		/// for the same reason.
		/// </summary>
		internal static string GetVCSharpProjectsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + "\\Projects\\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						string itemTemplatesDir = (string) obdelixRegistry.CurrentKey.GetValue("ProjectTemplatesDir", "");
						if (IsNullOrEmpty(itemTemplatesDir))
						{
							itemTemplatesDir = GetVBProjectsTemplatesPath(vsVersion);
							if (!IsNullOrEmpty(itemTemplatesDir))
							{
								itemTemplatesDir = itemTemplatesDir.Replace ("VBProjects", "CSharpProjects");
								itemTemplatesDir = itemTemplatesDir.Replace ("VB", "VC#");
							}
						}
						return itemTemplatesDir;
					}
				}
			}
			catch
			{}
			return string.Empty;
		}
		/// <summary>
		/// Reads ProjectTemplatesDir under the same key as GetVBItemsTemplatesPath, and returns an
		/// empty string when the key is missing or an error occurs.
		/// </summary>
		internal static string GetVBProjectsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + "\\Projects\\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						return (string) obdelixRegistry.CurrentKey.GetValue("ProjectTemplatesDir", "");
					}
				}
			}
			catch
			{}
			return string.Empty;
		}
		#endregion

		#region WPS
		/// <summary>
		/// Detection means that the ProgID's CLSID key exists in HKEY_CLASSES_ROOT and has a
		/// non-empty default value. Unlike most helpers here it has no try block, so registry
		/// errors reach the caller.
		/// </summary>
		internal static bool IsWPExcelInstalled()
		{
			using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.ClassesRoot.OpenKey(@"KET.Application\CLSID",false))
			{
				if (obdelixRegistry.CurrentKey != null)
				{
					return !IsNullOrEmpty((string) obdelixRegistry.CurrentKey.GetValue(string.Empty, string.Empty));
				}
			}
			return false;
		}
		/// <summary>
		/// Same CLSID check as IsWPExcelInstalled, for another ProgID.
		/// </summary>
		internal static bool IsWPWordInstalled()
		{
			using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.ClassesRoot.OpenKey(@"KWPS.Application\CLSID",false))
			{
				if (obdelixRegistry.CurrentKey != null)
				{
					return !IsNullOrEmpty((string) obdelixRegistry.CurrentKey.GetValue(string.Empty, string.Empty));
				}
			}
			return false;
		}
		/// <summary>
		/// Same CLSID check, for a third ProgID.
		/// </summary>
		internal static bool IsWPPowerPointInstalled()
		{
			using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.ClassesRoot.OpenKey(@"KWPP.Application\CLSID",false))
			{
				if (obdelixRegistry.CurrentKey != null)
				{
					return !IsNullOrEmpty((string) obdelixRegistry.CurrentKey.GetValue(string.Empty, string.Empty));
				}
			}
			return false;
		}
		#endregion

		#region VS checks
		/// <summary>
		/// Returns true only when the version key has a non-empty InstallDir, which is then
		/// returned through installDir.
		/// </summary>
		internal static bool CheckInstalledVSVersion(string version, ref string installDir)
		{
			try
			{
				// installDir is reset before the lookup, so the caller sees an empty string
				// whenever the method returns false.
				installDir = string.Empty;
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + version,false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						installDir = (string) obdelixRegistry.CurrentKey.GetValue("InstallDir", "");
						if (installDir != string.Empty)
							return true;
					}
				}
			}
			catch
			{}
			return false;
		}
		/// <summary>
		/// Same check as CheckInstalledVSVersion, under the VCSExpress key.
		/// </summary>
		internal static bool CheckInstalledVCSExpressVersion(string version, ref string installDir)
		{
			try
			{
				installDir = string.Empty;
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VCSExpress\" + version,false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						installDir = (string) obdelixRegistry.CurrentKey.GetValue("InstallDir", "");
						if (installDir != string.Empty)
							return true;
					}
				}
			}
			catch
			{}
			return false;
		}
		/// <summary>
		/// Same check as CheckInstalledVSVersion, under the WDExpress key.
		/// </summary>
		internal static bool CheckInstalledVSExpressVersion(string version, ref string installDir)
		{
			try
			{
				installDir = string.Empty;
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\WDExpress\" + version,false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						installDir = (string) obdelixRegistry.CurrentKey.GetValue("InstallDir", "");
						if (installDir != string.Empty)
							return true;
					}
				}
			}
			catch
			{}
			return false;
		}
		/// <summary>
		/// Same check as CheckInstalledVSVersion, under the VBExpress key.
		/// </summary>
		internal static bool CheckInstalledVBExpressVersion(string version, ref string installDir)
		{
			try
			{
				installDir = string.Empty;
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VBExpress\" + version,false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						installDir = (string) obdelixRegistry.CurrentKey.GetValue("InstallDir", "");
						if (installDir != string.Empty)
							return true;
					}
				}
			}
			catch
			{}
			return false;
		}
		#endregion

		#region Express projects templates
		/// <summary>
		/// Builds the folder from the Setup ProductDir value. A ProductDir of D:\E\VC# gives
		/// D:\E\VC#\CSharpProjects. It returns an empty string when the value is missing or reading
		/// fails.
		/// </summary>
		internal static string GetVCSharpExpressProjectsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VCSExpress\" + vsVersion + @"\Setup\VC#",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						string installDir = (string) obdelixRegistry.CurrentKey.GetValue("ProductDir", "");
						if (!IsNullOrEmpty(installDir))
						{
							installDir = System.IO.Path.Combine(installDir, "CSharpProjects");
							return installDir;
						}
					}
				}
			}
			catch
			{}
			return string.Empty;
		}
		/// <summary>
		/// Same as the previous method for the VB setup key, appending "VBProjects".
		/// </summary>
		internal static string GetVBExpressProjectsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VBExpress\" + vsVersion + @"\Setup\VB",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						string installDir = (string) obdelixRegistry.CurrentKey.GetValue("ProductDir", "");
						if (!IsNullOrEmpty(installDir))
						{
							installDir = System.IO.Path.Combine(installDir, "VBProjects");
							return installDir;
						}
					}
				}
			}
			catch
			{}
			return string.Empty;
		}
		/// <summary>
		/// Reads the same ProductDir as GetVCSharpExpressProjectsTemplatesPath, but appends
		/// "CSharpProjectItems".
		/// </summary>
		internal static string GetVCSharpExpressItemsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VCSExpress\" + vsVersion + @"\Setup\VC#",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						string installDir = (string) obdelixRegistry.CurrentKey.GetValue("ProductDir", "");
						if (!IsNullOrEmpty(installDir))
						{
							installDir = System.IO.Path.Combine(installDir, "CSharpProjectItems");
							return installDir;
						}
					}
				}
			}
			catch
			{}
			return string.Empty;
		}
		/// <summary>
		/// Reads the same ProductDir as GetVBExpressProjectsTemplatesPath, but appends
		/// "VBProjectItems".
		/// </summary>
		internal static string GetVBExpressItemsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VBExpress\" + vsVersion + @"\Setup\VB",false))
				{
					if (obdelixRegistry.CurrentKey != null)
					{
						string installDir = (string) obdelixRegistry.CurrentKey.GetValue("ProductDir", "");
						if (!IsNullOrEmpty(installDir))
						{
							installDir = System.IO.Path.Combine(installDir, "VBProjectItems");
							return installDir;
						}
					}
				}
			}
			catch
			{}
			return string.Empty;
		}
		#endregion

		#region Helper methods
		/// <summary>
		/// Deletes the file only if it exists, and ignores any error from the delete, so the call
		/// never throws.
		/// </summary>
		internal static void DeleteFile(string fileName)
		{
			if (File.Exists(fileName))
			{
				try
				{
					File.Delete(fileName);
				}
				catch {}
			}
		}
		/// <summary>
		/// Reads the whole file into memory with one Read call. FileShare.ReadWrite lets the file
		/// be read while another process has it open for writing. The cast to int limits the file
		/// size to int range.
		/// </summary>
		internal static byte[] LoadFile(string filename) 
		{
			FileStream fs = null;
			byte[] buffer = null;
			try
			{
				fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite); 
				buffer = new byte[(int) fs.Length];
				fs.Read(buffer, 0, buffer.Length);
			}
			finally
			{
				if (fs != null) fs.Close();
			}
			return buffer;
		}
		/// <summary>
		/// The assembly is loaded from bytes rather than from its path, so the runtime holds no
		/// handle on the file on disk.
		/// </summary>
		internal static Assembly LoadFrom(string assemblyfile) 
		{ 
			return Assembly.Load(LoadFile(assemblyfile));
		}
		/// <summary>
		/// Same byte-based load as LoadFrom, but into the reflection-only context, so the
		/// assembly's code cannot run.
		/// </summary>
		internal static Assembly ReflectionOnlyLoadFrom(string assemblyfile) 
		{ 
			return Assembly.ReflectionOnlyLoad(LoadFile(assemblyfile));
		}
		/// <summary>
		/// Reads the default value of the product's AssemblyFolders key through LocalMachine32, and
		/// returns an empty string when the key or value is absent.
		/// </summary>
		internal static string GetOBDELIXProductBinDirectory()
		{
			using (OBDELIXRegistryKey frameworkKey = OBDELIXRegistry.LocalMachine32.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders\ObroVik for Microsoft Office and .NET",false))
			{
				if (frameworkKey != null)
				{
					object binDir = null;
					if (frameworkKey.GetValue(string.Empty, ref binDir))
					{
						return (string) binDir;
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// The log goes in a temp subfolder named after the target file's ProductName, with
		/// embedded NUL characters removed. A ProductName of "MyAddin" gives
		/// %TEMP%\MyAddin\adxregistrator.log. If the version resource cannot be read, the log goes
		/// directly in %TEMP%.
		/// </summary>
		internal static string GetDefaultRegistratorLogLocation(string targetFile)
		{
			string result;
			string fileVersion = string.Empty;
			try
			{
				VersionResource fileVersionRes = new VersionResource();
				fileVersionRes.Language = ResourceUtil.NEUTRALLANGID;
				fileVersionRes.LoadFrom(targetFile);
				fileVersion = ((StringFileInfo) fileVersionRes["StringFileInfo"])["ProductName"];
				fileVersion = fileVersion.Replace("\0", string.Empty);
			}
			catch (System.Exception)
			{
			}
			if (string.IsNullOrEmpty(fileVersion))
				result = Path.Combine(Path.GetTempPath(), "adxregistrator.log");
			else
				result = Path.Combine(Path.GetTempPath(), string.Format("{0}\\adxregistrator.log", fileVersion));
			return result;
		}
		/// <summary>
		/// Uses the same ProductName lookup as GetDefaultRegistratorLogLocation. It returns an
		/// empty string instead of a bare temp path when no product name can be read.
		/// </summary>
		internal static string GetDefaultLoaderLogLocation(string targetFile)
		{
			string result = string.Empty;
			string fileVersion = string.Empty;
			try
			{
				VersionResource fileVersionRes = new VersionResource();
				fileVersionRes.Language = ResourceUtil.NEUTRALLANGID;
				fileVersionRes.LoadFrom(targetFile);
				fileVersion = ((StringFileInfo) fileVersionRes["StringFileInfo"])["ProductName"];
				fileVersion = fileVersion.Replace("\0", string.Empty);
			}
			catch (System.Exception)
			{
			}
			if (!string.IsNullOrEmpty(fileVersion))
				result = Path.Combine(Path.GetTempPath(), string.Format("{0}\\adxloader.log", fileVersion));
			return result;
		}
		/// <summary>
		/// Returns the Edition value from the product's registry key, or an empty string when the
		/// key or value is missing.
		/// </summary>
		internal static string GetOBDELIXProductEdition()
		{
			using (OBDELIXRegistry obdelixRegistry = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 9 for Microsoft Office and .NET\\", false))
			{
				if (obdelixRegistry.CurrentKey != null)
				{
					return (string) obdelixRegistry.CurrentKey.GetValue("Edition", string.Empty);
				}
			}
			return string.Empty;
		}
 
		/// <summary>
		/// Returns the DLL file names referenced by a project. The project object is accessed
		/// late-bound, and its FileName property gives the project file path, which is parsed as
		/// XML. Any error stops parsing and returns whatever names were collected so far.
		/// </summary>
		internal static ArrayList GetReferenceList(object project)
		{
			ArrayList result = new ArrayList();
			XmlDocument m_doc = null;
			try
			{
				m_doc = new XmlDocument();
				// With no resolver, loading the document fetches no external DTDs or entities.
				m_doc.XmlResolver = null;
				m_doc.Load((string) project.GetType().InvokeMember("FileName", BindingFlags.GetProperty, null, project, null));
				XmlNodeList xNodeList = m_doc.GetElementsByTagName("Reference");
				if ((xNodeList != null) && (xNodeList.Count > 0))
				{
					XmlAttribute xAttr = null;
					for (int I = 0; I < xNodeList.Count; I++)
					{
						xAttr = xNodeList[I].Attributes["Include"];
						if (xAttr != null)
						{
							// An Include that ends in ".dll" (in any case) is cut to its file
							// name, so "..\lib\Foo.DLL" gives "Foo.DLL". Otherwise ".dll" is
							// appended, so "System.Xml" gives "System.Xml.dll".
							if (xAttr.Value.ToLower(CultureInfo.InstalledUICulture).EndsWith(".dll"))
							{
								result.Add(Path.GetFileName(xAttr.Value));
							}
							else
							{
								result.Add(xAttr.Value + ".dll");
							}
						}
					}
					// ComReference entries are read only when at least one Reference element was
					// found.
					xNodeList = m_doc.GetElementsByTagName("ComReference");
					if ((xNodeList != null) && (xNodeList.Count > 0))
					{
						for (int I = 0; I < xNodeList.Count; I++)
						{
							xAttr = xNodeList[I].Attributes["Include"];
							if (xAttr != null)
							{
								if (xAttr.Value.ToLower(CultureInfo.InstalledUICulture).EndsWith(".dll"))
								{
									result.Add(Path.GetFileName(xAttr.Value));
								}
								else
								{
									result.Add(xAttr.Value + ".dll");
								}
							}
						}
					}
				}
				else
				{
					// Without Reference elements, the file is read as a project format that lists
					// AssemblyReference entries, taking the file name from RelativePath.
					xNodeList = m_doc.GetElementsByTagName("AssemblyReference");
					if ((xNodeList != null) && (xNodeList.Count > 0))
					{
						XmlAttribute xAttr = null;
						for (int I = 0; I < xNodeList.Count; I++)
						{
							xAttr = xNodeList[I].Attributes["RelativePath"];
							if (xAttr != null)
							{
								result.Add(Path.GetFileName(xAttr.Value));
							}
						}
					}
				}
			}
			catch
			{}
			finally
			{
				m_doc = null;
			}
			return result;
		}
		/// <summary>
		/// Reads a manifest resource of this assembly into a byte array with one Read call. The
		/// stream comes back null when the name is unknown.
		/// </summary>
		public static byte[] GetEmbeddedStream(string resourceName)
		{
			Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
			byte[] b = new byte[str.Length];
			str.Read(b, 0, (int) str.Length);
			return b;
		}
		/// <summary>
		/// Same read as GetEmbeddedStream, with the bytes decoded as UTF-8.
		/// </summary>
		public static string GetEmbeddedStream_s(string resourceName)
		{
			Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
			byte[] b = new byte[str.Length];
			str.Read(b, 0, (int) str.Length);
			return Encoding.UTF8.GetString(b);
		}
		/// <summary>
		/// The bitmap is built straight from the manifest resource stream of the executing
		/// assembly.
		/// </summary>
		public static Bitmap GetEmbeddedBitmap(string resourceName)
		{
			return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName));
		}
		/// <summary>
		/// Delegates to string.IsNullOrEmpty, so null and "" both count as empty.
		/// </summary>
		public static bool IsNullOrEmpty(string text)
		{
			return string.IsNullOrEmpty(text);
		}
		#endregion
	}
}
