/*
 * Locates ClickOnce bootstrapper folders, installed .NET Framework folders and the mage.exe tool
 * by reading registry keys and probing the file system, and also checks file paths, reads a log
 * location from a manifest and shows custom message boxes. GetDetectedBootstrapperDirectory tries
 * GetGenericBootstrapperDirectory, then GetVSSDKRootDirectory, then a version-specific chain of
 * GetSDKRootDirectory candidates, and finally GetClickOnceBootstrapperRootDirectory, stopping at
 * the first non-empty result. The short MessageBox overloads forward to one full overload. That
 * overload and the description overload each create a box under a fixed name through
 * MessageBoxExManager, add buttons by flag combination, turn inline link markup into link
 * positions, show the box, and delete it by the same name in a finally block.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace ObroVik.Projects.Common
{
	#region Utilities
	/// <summary>
	/// Summary description for Utilities.
	/// </summary>
	internal partial class Utilities: MarshalByRefObject, IDisposable
	{
		#region Bootstrapper files

		/// <summary>
		/// Returns the generic bootstrapper path when the registry has one. Otherwise it takes the
		/// VS SDK root only if BootStrapper\Engine\setup.bin exists under it, then walks the
		/// candidate SDK versions listed for vsVersion, and otherwise uses the ClickOnce folder.
		/// The result may be empty. imageRuntimeVersion must be non-null whenever a branch calls
		/// StartsWith on it.
		/// </summary>
		public static string GetDetectedBootstrapperDirectory(string vsVersion, string imageRuntimeVersion)
		{
			string result = GetGenericBootstrapperDirectory(vsVersion);
			if (String.IsNullOrEmpty(result))
			{
				string vssdkRootDirectory = GetVSSDKRootDirectory(vsVersion);
				// An SDK root without the engine file is cleared, so the fallback chain below runs
				// instead of returning a bootstrapper folder that has no engine.
				if (!File.Exists(Path.Combine(vssdkRootDirectory, @"BootStrapper\Engine\setup.bin")))
				{
					vssdkRootDirectory = string.Empty;
				}

				if (String.IsNullOrEmpty(vssdkRootDirectory))
				{
					// Each version branch tries candidates in a fixed order and moves to the next
					// one only while the result is still empty. Only the last candidate in each
					// branch passes true.
					if (Utilities.CompareOBDELIXStrings(vsVersion, "9.0"))
					{
						vssdkRootDirectory = GetSDKRootDirectory("v6.0A", false);
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v7.0A", true);
						}
					}
					else if (Utilities.CompareOBDELIXStrings(vsVersion, "10.0"))
					{
						// A "v2." runtime, such as "v2.0.50727", tries v6.0A first. A runtime like
						// "v4.0.30319" skips it and starts at v7.0A.
						if (imageRuntimeVersion.StartsWith("v2."))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v6.0A", false);
						}

						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v7.0A", true);
						}
					}
					else if (Utilities.CompareOBDELIXStrings(vsVersion, "11.0"))
					{
						// Order for 11.0: v6.0A (only for v2 images), then v8.0A, v7.1A and v7.0A.
						if (imageRuntimeVersion.StartsWith("v2."))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v6.0A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v8.0A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v7.1A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v7.0A", true);
						}
					}
					else if (Utilities.CompareOBDELIXStrings(vsVersion, "12.0"))
					{
						if (imageRuntimeVersion.StartsWith("v2."))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v6.0A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v8.1A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v8.0A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v7.1A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v7.0A", true);
						}
					}
					else if (Utilities.CompareOBDELIXStrings(vsVersion, "14.0"))
					{
						if (imageRuntimeVersion.StartsWith("v2."))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v6.0A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v10.0", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v8.1A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v8.0A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v7.1A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v7.0A", true);
						}
					}
					else if (Utilities.CompareOBDELIXStrings(vsVersion, "15.0") ||
						Utilities.CompareOBDELIXStrings(vsVersion, "16.0") ||
						Utilities.CompareOBDELIXStrings(vsVersion, "17.0"))
					{
						// The three newest VS versions share one chain, which adds v10.0A ahead of
						// v10.0.
						if (imageRuntimeVersion.StartsWith("v2."))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v6.0A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v10.0A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v10.0", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v8.1A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v8.0A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v7.1A", false);
						}
						if (String.IsNullOrEmpty(vssdkRootDirectory))
						{
							vssdkRootDirectory = GetSDKRootDirectory("v7.0A", true);
						}
					}
					else
					{
						// An unrecognized vsVersion falls back to the sdkInstallRootv2.0 value. A
						// missing key or value leaves the root empty.
						using (var sdkRegKey = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\.NETFramework", false))
						{
							if (null != sdkRegKey.CurrentKey)
							{
								vssdkRootDirectory = (string)sdkRegKey.CurrentKey.GetValue("sdkInstallRootv2.0", String.Empty);
							}
						}
					}
				}

				// An empty root selects the ClickOnce folder, which can itself be empty. A
				// non-empty root gets BootStrapper appended without a further existence check
				// here.
				if (String.IsNullOrEmpty(vssdkRootDirectory))
				{
					result = GetClickOnceBootstrapperRootDirectory();
				}
				else
				{
					result = Path.Combine(vssdkRootDirectory, @"BootStrapper");
				}
			}
			return result;
		}

		/// <summary>
		/// Maps vsVersion to a GenericBootstrapper subkey: "9.0" maps to "3.5", "10.0" to "4.0",
		/// 11.0 through 17.0 map to themselves, and any other value to "2.0". The switch matches
		/// strings exactly, unlike the CompareOBDELIXStrings checks in the caller.
		/// </summary>
		public static string GetGenericBootstrapperDirectory(string vsVersion)
		{
			string genericBootstrapperVersion = "2.0";
			string result = string.Empty;

			switch (vsVersion)
			{
				case "9.0":
					genericBootstrapperVersion = "3.5";
					break;
				case "10.0":
					genericBootstrapperVersion = "4.0";
					break;
				case "11.0":
					genericBootstrapperVersion = "11.0";
					break;
				case "12.0":
					genericBootstrapperVersion = "12.0";
					break;
				case "14.0":
					genericBootstrapperVersion = "14.0";
					break;
				case "15.0":
					genericBootstrapperVersion = "15.0";
					break;
				case "16.0":
					genericBootstrapperVersion = "16.0";
					break;
				case "17.0":
					genericBootstrapperVersion = "17.0";
					break;
			}

			using (var key = OBDELIXRegistry.LocalMachine
				.OpenKey("Software\\Microsoft\\GenericBootstrapper\\" + genericBootstrapperVersion, false))
			{
				if (null != key.CurrentKey)
				{
					result = (string)key.CurrentKey.GetValue("Path", string.Empty);
					// The Path value is dropped only when the directory exists but has no
					// subdirectories. A path that does not exist makes Directory.Exists false, so
					// it is returned unchanged.
					if (!string.IsNullOrEmpty(result) &&
						Directory.Exists(result) && Directory.GetDirectories(result).Length == 0)
						result = string.Empty;
				}
			}
			return result;
		}

		/// <summary>
		/// Prefers ShellFolder + "SDK". Without it, InstallDir goes up two levels:
		/// "C:\VS\Common7\IDE\" becomes "C:\VS\Common7\IDE\..\..\SDK", which GetFullPath turns into
		/// "C:\VS\SDK".
		/// </summary>
		public static string GetVSSDKRootDirectory(string vsVersion)
		{
			string result = string.Empty;
			using (var vsSDKRegKey = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\VisualStudio\" + vsVersion, false))
			{
				if (null != vsSDKRegKey.CurrentKey)
				{
					result = (string)vsSDKRegKey.CurrentKey.GetValue("ShellFolder", string.Empty);
					if (!String.IsNullOrEmpty(result))
					{
						result = Path.Combine(result, "SDK");
					}
					else
					{
						result = (string)vsSDKRegKey.CurrentKey.GetValue("InstallDir", string.Empty);
						if (!String.IsNullOrEmpty(result))
						{
							result = Path.GetFullPath(Path.Combine(result, @"..\..\SDK"));
						}
					}
					if (!String.IsNullOrEmpty(result))
					{
						// The root is kept only if its BootStrapper folder exists and holds at
						// least one subdirectory. Otherwise the caller sees empty and falls back.
						string bootStrapperPath = Path.Combine(result, "BootStrapper");
						if (!Directory.Exists(bootStrapperPath))
							result = string.Empty;
						else
							if (Directory.GetDirectories(bootStrapperPath).Length == 0)
								result = string.Empty;
					}
				}
			}
			return result;
		}

		public static string GetClickOnceBootstrapperRootDirectory()
		{
			string result = string.Empty;
			// Fixed location, returned only when it exists and contains at least one subdirectory.
			// Otherwise the result is empty.
			string sdkPath = @"c:\Program Files (x86)\Microsoft SDKs\ClickOnce Bootstrapper";
			if (Directory.Exists(sdkPath)
				&& Directory.GetDirectories(sdkPath).Length > 0)
				result = sdkPath;
			return result;
		}

		/// <summary>
		/// Builds a SortedList that maps each framework folder name under InstallRoot (for example
		/// "v4.0.30319") to its full path. A missing key or InstallRoot yields an empty list.
		/// </summary>
		public static SortedList GetAvailableFrameworks()
		{
			SortedList result = new SortedList();
			using (var rkFramework = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\.NETFramework", false))
			{
				if (null != rkFramework.CurrentKey)
				{
					string instRoot = (string)rkFramework.CurrentKey.GetValue("InstallRoot", String.Empty);
					if (Directory.Exists(instRoot))
					{
						string[] fwDirs = Directory.GetDirectories(instRoot, "v*.*", SearchOption.TopDirectoryOnly);
						for (int i = 0; i < fwDirs.Length; i++)
						{
							string fwD = Path.GetFileName(fwDirs[i]);
							try
							{
								// Filters folder names: after every "v" and "." is removed, the
								// rest must parse as Int32. "v4.0.30319" becomes "4030319" and is
								// kept. "v4.x" becomes "4x" and is skipped, as is a number that
								// overflows Int32.
								Convert.ToInt32(fwD.ToLowerInvariant().Replace("v", "").Replace(".", ""));
							}
							catch
							{
								continue;
							}
							// The indexer assignment overwrites an existing key instead of
							// throwing on a duplicate.
							result[fwD] = fwDirs[i];
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the last key in the SortedList's string order, for example "v4.0.30319" ahead of
		/// "v2.0.50727". Returns empty when no framework folder passed the filter.
		/// </summary>
		public static string GetLatestFrameworkVersion()
		{
			SortedList fw = Utilities.GetAvailableFrameworks();
			if (fw.Count > 0)
				return (string)fw.GetKey(fw.Keys.Count - 1);
			return string.Empty;
		}

		/// <summary>
		/// Searches NETFXSDK subkeys from the end of the name array toward the start and returns
		/// the first mage.exe that exists, or empty. When CheckSystemWow64Support returns true, the
		/// search starts in the 32-bit view if wow64 is set and in the 64-bit view otherwise. If
		/// nothing is found it swaps platform and searches exactly once more. Otherwise the default
		/// registry view is searched without the x64 subfolder.
		/// </summary>
		public static string GetLatestMageToolPath()
		{
			bool wow64 = false;
			string result = string.Empty;
			if (CheckSystemWow64Support(ref wow64))
			{
				bool alreadySwapped = false;
				OBDELIXRegistryKey obdelixKey = null;
				try
				{
					if (wow64)
						obdelixKey = OBDELIXRegistry.LocalMachine32;
					else
						obdelixKey = OBDELIXRegistry.LocalMachine64;
					do
					{
						using (var keyNETFXSDK = obdelixKey.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SDKs\NETFXSDK", false))
						{
							if (keyNETFXSDK != null)
							{
								string[] subKeys = keyNETFXSDK.GetSubKeyNames();
								for (int i = subKeys.Length - 1; i >= 0; i--)
								{
									using (var subKey = keyNETFXSDK.OpenSubKey(subKeys[i], false))
									{
										if (subKey != null)
										{
											object vol = string.Empty;
											// This GetValue reports through its bool result
											// whether the value was read, and vol receives it.
											if (subKey.GetValue("InstallationFolder", ref vol))
											{
												string path = (string)vol;
												if (!String.IsNullOrEmpty(path))
												{
													// For subkey "4.8" the first probe is
													// InstallationFolder\bin\NETFX 4.8
													// Tools\x64\mage.exe. The plain Tools folder is used
													// only if that file is missing.
													string mageToolPath = Path.Combine(path, @"bin\NETFX " + subKeys[i] + @" Tools\x64\mage.exe");
													if (!File.Exists(mageToolPath))
													{
														mageToolPath = Path.Combine(path, @"bin\NETFX " + subKeys[i] + @" Tools\mage.exe");
													}
													if (File.Exists(mageToolPath))
													{
														result = mageToolPath;
														break;
													}
												}
											}
										}
									}
								}
							}
						}
						// Loop control: the first empty pass sets alreadySwapped and loops again
						// in the other view. A second empty pass resets it to false and ends the
						// loop. A found path breaks at once.
						if (!String.IsNullOrEmpty(result))
							break;
						else
						{
							if (!alreadySwapped)
							{
								alreadySwapped = true;
								if (obdelixKey != null)
								{
									obdelixKey.SwapPlatform();
								}
							}
							else
								alreadySwapped = false;
						}
					}
					while (alreadySwapped);
				}
				finally
				{
					if (obdelixKey != null)
					{
						// The key wrapper is disposed whether or not a path was found.
						obdelixKey.Dispose();
					}
				}
			}
			else
			{
				using (var keyNETFXSDK = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SDKs\NETFXSDK", false))
				{
					if (keyNETFXSDK != null)
					{
						string[] subKeys = keyNETFXSDK.GetSubKeyNames();
						for (int i = subKeys.Length - 1; i >= 0; i--)
						{
							using (var subKey = keyNETFXSDK.OpenSubKey(subKeys[i], false))
							{
								if (subKey != null)
								{
									string path = (string)subKey.GetValue("InstallationFolder", string.Empty);
									if (!String.IsNullOrEmpty(path))
									{
										string mageToolPath = Path.Combine(path, @"bin\NETFX " + subKeys[i] + @" Tools\mage.exe");
										if (File.Exists(mageToolPath))
										{
											result = mageToolPath;
											break;
										}
									}
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true only when path has no invalid characters, resolves, and names a readable
		/// existing file with the requested extension if one is given. path must be non-null
		/// because IndexOfAny runs before the try. The ref argument is rewritten to the resolved
		/// form even when the method then returns false.
		/// </summary>
		public static bool ValidateFilePath(ref string path, string RelativePath = "", string Extension = "")
		{
			if (path.IndexOfAny(Path.GetInvalidPathChars()) == -1)
			{
				try
				{
					// A relative path is resolved against the current directory when RelativePath
					// is empty. Otherwise it is only combined with RelativePath, without
					// normalization.
					if (!Path.IsPathRooted(path))
					{
						if (String.IsNullOrEmpty(RelativePath))
							path = Path.GetFullPath(path);
						else
							path = Path.Combine(RelativePath, path);
					}

					FileInfo fInfo = new FileInfo(path);
					// Reading Length throws for a missing file or a directory. The catch blocks
					// below turn that into false.
					long length = fInfo.Length;
					bool isreadonly = fInfo.IsReadOnly;

					if (!String.IsNullOrEmpty(Extension))
					{
						// The comparison includes the dot and ignores case, so ".dll" matches
						// "Setup.DLL", but "dll" never matches. Trimming happens only on this
						// success path.
						if (Path.GetExtension(path).Equals(Extension, StringComparison.InvariantCultureIgnoreCase))
						{
							path = path.Trim();
							return true;
						}
						else
							return false;
					}
					else
						return true;
				}
				catch (ArgumentNullException) { }
				catch (System.Security.SecurityException) { }
				catch (ArgumentException) { }
				catch (UnauthorizedAccessException) { }
				catch (PathTooLongException) { }
				catch (NotSupportedException) { }
				catch (FileNotFoundException) { }
				catch (IOException) { }
				catch (Exception) { }
			}
			return false;
		}

		/// <summary>
		/// Returns the text of the first logFileLocation element found under a direct child of the
		/// root that CompareOBDELIXStrings matches to "loaderSettings". A missing file, bad XML or
		/// an empty element yields an empty string, because every exception is swallowed.
		/// </summary>
		public static string GetLoaderLogPath(string manifestFile)
		{
			string result = string.Empty;
			if (File.Exists(manifestFile))
			{
				try
				{
					XmlDocument manifestXmlDoc = new XmlDocument();
					// Both the document and the reader have their XmlResolver set to null, so no
					// external references are fetched while loading.
					manifestXmlDoc.XmlResolver = null;
					XmlTextReader xmlTxtReader = null;
					try
					{
						xmlTxtReader = new XmlTextReader(manifestFile);
						xmlTxtReader.XmlResolver = null;
						manifestXmlDoc.Load(xmlTxtReader);
					}
					finally
					{
						if (xmlTxtReader != null)
						{
							// The reader is closed in finally even when Load throws on malformed
							// XML.
							xmlTxtReader.Close();
						}
					}

					XmlElement manifestElement = manifestXmlDoc.DocumentElement;
					for (int i = 0; i < manifestElement.ChildNodes.Count; i++)
					{
						XmlNode childNode = manifestElement.ChildNodes[i];
						if (Utilities.CompareOBDELIXStrings(childNode.Name, "loaderSettings"))
						{
							XmlElement logNodeElement = childNode["logFileLocation"];
							if (logNodeElement != null)
							{
								result = logNodeElement.FirstChild.Value;
								break;
							}
						}
					}
				}
				catch { }
			}
			return result;
		}
		#endregion Bootstrapper files

		#region Message box
		/// <summary>
		/// These convenience overloads fill in CenterScreen, no app icon and Ok as the default
		/// button. The full overload treats a default of Ok as "first button" in several button
		/// groups.
		/// </summary>
		public static string MessageBox(IWin32Window parent, string text, string caption, string[] linkCommands, MessageBoxExButtons buttons, MessageBoxExIcon icon)
		{
			return MessageBox(parent, FormStartPosition.CenterScreen, null, false, text, caption, linkCommands, buttons, icon, MessageBoxExButtons.Ok);
		}

		public static string MessageBox(IWin32Window parent, string text, string caption, MessageBoxExButtons buttons, MessageBoxExIcon icon)
		{
			return MessageBox(parent, FormStartPosition.CenterScreen, null, false, text, caption, (string[])null, buttons, icon, MessageBoxExButtons.Ok);
		}

		public static string MessageBox(IWin32Window parent, FormStartPosition startPosition, string text, string caption, MessageBoxExButtons buttons, MessageBoxExIcon icon)
		{
			return MessageBox(parent, startPosition, null, false, text, caption, (string[])null, buttons, icon, MessageBoxExButtons.Ok);
		}

		public static string MessageBox(IWin32Window parent, string text, string caption, MessageBoxExButtons buttons, MessageBoxExIcon icon, MessageBoxExButtons defaultButton)
		{
			return MessageBox(parent, FormStartPosition.CenterScreen, null, false, text, caption, (string[])null, buttons, icon, defaultButton);
		}

		public static string MessageBox(IWin32Window parent, Icon appIcon, bool showAppIcon, string text, string caption, MessageBoxExButtons buttons, MessageBoxExIcon icon)
		{
			return MessageBox(parent, FormStartPosition.CenterScreen, appIcon, showAppIcon, text, caption, (string[])null, buttons, icon, MessageBoxExButtons.Ok);
		}

		/// <summary>
		/// Builds and shows one named message box and returns the string from Show. The box is
		/// deleted by the same name in finally, so a second box must not share that name while this
		/// one is open.
		/// </summary>
		public static string MessageBox(IWin32Window parent, FormStartPosition startPosition, Icon appIcon, bool showAppIcon,
			string text, string caption, string[] linkCommands, MessageBoxExButtons buttons, MessageBoxExIcon icon, MessageBoxExButtons defaultButton)
		{
			MessageBoxEx mBox = null;
			string messageResult = string.Empty;

			try
			{
				mBox = MessageBoxExManager.CreateMessageBox("ObroVik for Microsoft Office and .NET");
				mBox.Caption = caption;

				mBox.Font = System.Drawing.SystemFonts.MessageBoxFont;
				if (appIcon != null)
				{
					mBox.AppIcon = appIcon;
				}
				mBox.ShowAppIcon = showAppIcon;
				mBox.StartPosition = startPosition;
				// Combinations are checked in this order. Flags that include Abort, Retry and
				// Ignore always take this branch, and any other flags passed with them are
				// ignored. In each recognized group the last button added becomes
				// CustomCancelButton.
				if ((buttons & MessageBoxExButtons.Abort) == MessageBoxExButtons.Abort &&
					(buttons & MessageBoxExButtons.Retry) == MessageBoxExButtons.Retry &&
					(buttons & MessageBoxExButtons.Ignore) == MessageBoxExButtons.Ignore)
				{
					// A default of Ok, which this group does not contain, makes Abort the default.
					// For example, Abort|Retry|Ignore with default Ok gives Abort as the default
					// and Ignore as the cancel button.
					if (defaultButton == MessageBoxExButtons.Ok)
					{
						mBox.AddButton(MessageBoxExButtons.Abort, true);
					}
					else
					{
						mBox.AddButton(MessageBoxExButtons.Abort, defaultButton == MessageBoxExButtons.Abort);
					}
					mBox.AddButton(MessageBoxExButtons.Retry, defaultButton == MessageBoxExButtons.Retry);
					mBox.NativeForm.CustomCancelButton = mBox.AddButton(MessageBoxExButtons.Ignore, defaultButton == MessageBoxExButtons.Ignore);
				}
				else if ((buttons & MessageBoxExButtons.Ok) == MessageBoxExButtons.Ok &&
					(buttons & MessageBoxExButtons.Cancel) == MessageBoxExButtons.Cancel)
				{
					mBox.AddButton(MessageBoxExButtons.Ok, defaultButton == MessageBoxExButtons.Ok);
					mBox.NativeForm.CustomCancelButton = mBox.AddButton(MessageBoxExButtons.Cancel, defaultButton == MessageBoxExButtons.Cancel);
				}
				else if ((buttons & MessageBoxExButtons.Retry) == MessageBoxExButtons.Retry &&
					(buttons & MessageBoxExButtons.Cancel) == MessageBoxExButtons.Cancel)
				{
					if (defaultButton == MessageBoxExButtons.Ok)
					{
						mBox.AddButton(MessageBoxExButtons.Retry, true);
					}
					else
					{
						mBox.AddButton(MessageBoxExButtons.Retry, defaultButton == MessageBoxExButtons.Retry);
					}
					mBox.NativeForm.CustomCancelButton = mBox.AddButton(MessageBoxExButtons.Cancel, defaultButton == MessageBoxExButtons.Cancel);
				}
				else if ((buttons & MessageBoxExButtons.Yes) == MessageBoxExButtons.Yes &&
					(buttons & MessageBoxExButtons.No) == MessageBoxExButtons.No &&
					(buttons & MessageBoxExButtons.Cancel) != MessageBoxExButtons.Cancel)
				{
					if (defaultButton == MessageBoxExButtons.Ok)
					{
						mBox.AddButton(MessageBoxExButtons.Yes, true);
					}
					else
					{
						mBox.AddButton(MessageBoxExButtons.Yes, defaultButton == MessageBoxExButtons.Yes);
					}
					mBox.NativeForm.CustomCancelButton = mBox.AddButton(MessageBoxExButtons.No, defaultButton == MessageBoxExButtons.No);
				}
				else if ((buttons & MessageBoxExButtons.Yes) == MessageBoxExButtons.Yes &&
					(buttons & MessageBoxExButtons.No) == MessageBoxExButtons.No &&
					(buttons & MessageBoxExButtons.Cancel) == MessageBoxExButtons.Cancel)
				{
					if (defaultButton == MessageBoxExButtons.Ok)
					{
						mBox.AddButton(MessageBoxExButtons.Yes, true);
					}
					else
					{
						mBox.AddButton(MessageBoxExButtons.Yes, defaultButton == MessageBoxExButtons.Yes);
					}
					mBox.AddButton(MessageBoxExButtons.No, defaultButton == MessageBoxExButtons.No);
					mBox.NativeForm.CustomCancelButton = mBox.AddButton(MessageBoxExButtons.Cancel, defaultButton == MessageBoxExButtons.Cancel);
				}
				else
				{
					// Any other combination, for example Ok alone, adds each flagged button in
					// this fixed order and sets no CustomCancelButton.
					if ((buttons & MessageBoxExButtons.Ok) == MessageBoxExButtons.Ok)
					{
						mBox.AddButton(MessageBoxExButtons.Ok, defaultButton == MessageBoxExButtons.Ok);
					}
					if ((buttons & MessageBoxExButtons.Cancel) == MessageBoxExButtons.Cancel)
					{
						mBox.AddButton(MessageBoxExButtons.Cancel, defaultButton == MessageBoxExButtons.Cancel);
					}
					if ((buttons & MessageBoxExButtons.Abort) == MessageBoxExButtons.Abort)
					{
						mBox.AddButton(MessageBoxExButtons.Abort, defaultButton == MessageBoxExButtons.Abort);
					}
					if ((buttons & MessageBoxExButtons.Retry) == MessageBoxExButtons.Retry)
					{
						mBox.AddButton(MessageBoxExButtons.Retry, defaultButton == MessageBoxExButtons.Retry);
					}
					if ((buttons & MessageBoxExButtons.Ignore) == MessageBoxExButtons.Ignore)
					{
						mBox.AddButton(MessageBoxExButtons.Ignore, defaultButton == MessageBoxExButtons.Ignore);
					}
					if ((buttons & MessageBoxExButtons.Yes) == MessageBoxExButtons.Yes)
					{
						mBox.AddButton(MessageBoxExButtons.Yes, defaultButton == MessageBoxExButtons.Yes);
					}
					if ((buttons & MessageBoxExButtons.No) == MessageBoxExButtons.No)
					{
						mBox.AddButton(MessageBoxExButtons.No, defaultButton == MessageBoxExButtons.No);
					}
				}
				mBox.Icon = icon;

				// Strips every "<link>...</link>" span from the text and records each link's text
				// and insert position. For "See <link>help</link> now." the text becomes "See
				// now.", texts gets "help" and links gets 3 (prefix length 4 minus 1). Each
				// opening tag is paired with the first closing tag that follows.
				if (text.Contains("<link>") && text.Contains("</link>"))
				{
					List<string> texts = new List<string>();
					List<int> links = new List<int>();
					string linktext = String.Empty;
					while (text.Contains("<link>"))
					{
						linktext = string.Empty;
						int linkstart = text.IndexOf("<link>");
						linktext += text.Substring(0, linkstart);
						int linkend = text.IndexOf("</link>");
						texts.Add(text.Substring(linkstart + 6, linkend - linkstart - 6));
						links.Add(linktext.Length - 1);
						linktext += text.Substring(linkend + 7);
						text = linktext;
					}
					mBox.Text = text;
					// Commands pair with link texts by index. Extra commands are ignored, links
					// beyond the command count get none, and a repeated link text keeps the last
					// command.
					if (linkCommands != null && linkCommands.Length > 0 && texts.Count > 0)
					{
						Dictionary<string, string> cmds = new Dictionary<string, string>();
						for (int i = 0; i < texts.Count; i++)
						{
							if (i < linkCommands.Length)
								cmds[texts[i]] = linkCommands[i];
						}
						mBox.LinkCommands = cmds;
					}
					int length = 0;
					// Positions were recorded in text that already had earlier links removed. Each
					// insert is therefore shifted by the total length of link texts inserted
					// before it.
					for (int i = 0; i < links.Count; i++)
					{
						mBox.InsertLink(texts[i], length + links[i]);
						length += texts[i].Length;
					}
				}
				else
				{
					mBox.Text = text;
				}
				messageResult = mBox.Show(parent);
			}
			finally
			{
				// Deletion runs even if setup or Show throws, but only if the box was created.
				if (mBox != null)
				{
					MessageBoxExManager.DeleteMessageBox("ObroVik for Microsoft Office and .NET");
				}
			}
			return messageResult;
		}

		/// <summary>
		/// Same button rules as the overload above, plus a "Don't show" checkbox whose state is
		/// returned in dontShowAnymore. It uses [URL=target]label[/URL] markup instead of link
		/// tags. dontShowAnymore is set to false first, so it has a value if Show is never reached.
		/// </summary>
		public static string MessageBox(IWin32Window parent, FormStartPosition startPosition, Icon appIcon, bool showAppIcon,
			string text, string caption, string description, MessageBoxExButtons buttons, MessageBoxExIcon icon, MessageBoxExButtons defaultButton, out bool dontShowAnymore)
		{
			MessageBoxEx mBox = null;
			string messageResult = string.Empty;

			dontShowAnymore = false;

			try
			{
				mBox = MessageBoxExManager.CreateMessageBox("ObroVik for Microsoft Office and .NET");
				mBox.Caption = caption;

				mBox.Font = System.Drawing.SystemFonts.MessageBoxFont;
				if (appIcon != null)
				{
					mBox.AppIcon = appIcon;
				}
				mBox.ShowAppIcon = showAppIcon;
				mBox.StartPosition = startPosition;

				// The save-response settings let SaveResponse be read back after Show.
				// UseSavedResponse is turned off.
				mBox.SaveResponseText = "Don’t show this dialog";
				mBox.AllowSaveResponse = true;
				mBox.UseSavedResponse = false;

				// Button selection matches the other full overload branch for branch, including
				// which button becomes CustomCancelButton.
				if ((buttons & MessageBoxExButtons.Abort) == MessageBoxExButtons.Abort && 
					(buttons & MessageBoxExButtons.Retry)== MessageBoxExButtons.Retry &&
					(buttons & MessageBoxExButtons.Ignore) == MessageBoxExButtons.Ignore)
				{
					if (defaultButton == MessageBoxExButtons.Ok)
					{
						mBox.AddButton(MessageBoxExButtons.Abort, true);
					}
					else
					{
						mBox.AddButton(MessageBoxExButtons.Abort, defaultButton == MessageBoxExButtons.Abort);
					}
					mBox.AddButton(MessageBoxExButtons.Retry, defaultButton == MessageBoxExButtons.Retry);
					mBox.NativeForm.CustomCancelButton = mBox.AddButton(MessageBoxExButtons.Ignore, defaultButton == MessageBoxExButtons.Ignore);
				}
				else if ((buttons & MessageBoxExButtons.Ok) == MessageBoxExButtons.Ok && 
					(buttons & MessageBoxExButtons.Cancel) == MessageBoxExButtons.Cancel)
				{
					mBox.AddButton(MessageBoxExButtons.Ok, defaultButton == MessageBoxExButtons.Ok);
					mBox.NativeForm.CustomCancelButton = mBox.AddButton(MessageBoxExButtons.Cancel, defaultButton == MessageBoxExButtons.Cancel);
				}
				else if ((buttons & MessageBoxExButtons.Retry) == MessageBoxExButtons.Retry && 
					(buttons & MessageBoxExButtons.Cancel) == MessageBoxExButtons.Cancel)
				{
					if (defaultButton == MessageBoxExButtons.Ok)
					{
						mBox.AddButton(MessageBoxExButtons.Retry, true);
					}
					else
					{
						mBox.AddButton(MessageBoxExButtons.Retry, defaultButton == MessageBoxExButtons.Retry);
					}
					mBox.NativeForm.CustomCancelButton = mBox.AddButton(MessageBoxExButtons.Cancel, defaultButton == MessageBoxExButtons.Cancel);
				}
				else if ((buttons & MessageBoxExButtons.Yes) == MessageBoxExButtons.Yes && 
					(buttons & MessageBoxExButtons.No) == MessageBoxExButtons.No &&
					(buttons & MessageBoxExButtons.Cancel) != MessageBoxExButtons.Cancel)
				{
					if (defaultButton == MessageBoxExButtons.Ok)
					{
						mBox.AddButton(MessageBoxExButtons.Yes, true);
					}
					else
					{
						mBox.AddButton(MessageBoxExButtons.Yes, defaultButton == MessageBoxExButtons.Yes);
					}
					mBox.NativeForm.CustomCancelButton = mBox.AddButton(MessageBoxExButtons.No, defaultButton == MessageBoxExButtons.No);
				}
				else if ((buttons & MessageBoxExButtons.Yes) == MessageBoxExButtons.Yes && 
					(buttons & MessageBoxExButtons.No) == MessageBoxExButtons.No &&
					(buttons & MessageBoxExButtons.Cancel) == MessageBoxExButtons.Cancel)
				{
					if (defaultButton == MessageBoxExButtons.Ok)
					{
						mBox.AddButton(MessageBoxExButtons.Yes, true);
					}
					else
					{
						mBox.AddButton(MessageBoxExButtons.Yes, defaultButton == MessageBoxExButtons.Yes);
					}
					mBox.AddButton(MessageBoxExButtons.No, defaultButton == MessageBoxExButtons.No);
					mBox.NativeForm.CustomCancelButton = mBox.AddButton(MessageBoxExButtons.Cancel, defaultButton == MessageBoxExButtons.Cancel);
				}
				else
				{
					if ((buttons & MessageBoxExButtons.Ok) == MessageBoxExButtons.Ok)
					{
						mBox.AddButton(MessageBoxExButtons.Ok, defaultButton == MessageBoxExButtons.Ok);
					}
					if ((buttons & MessageBoxExButtons.Cancel) == MessageBoxExButtons.Cancel)
					{
						mBox.AddButton(MessageBoxExButtons.Cancel, defaultButton == MessageBoxExButtons.Cancel);
					}
					if ((buttons & MessageBoxExButtons.Abort) == MessageBoxExButtons.Abort)
					{
						mBox.AddButton(MessageBoxExButtons.Abort, defaultButton == MessageBoxExButtons.Abort);
					}
					if ((buttons & MessageBoxExButtons.Retry)== MessageBoxExButtons.Retry)
					{
						mBox.AddButton(MessageBoxExButtons.Retry, defaultButton == MessageBoxExButtons.Retry);
					}
					if ((buttons & MessageBoxExButtons.Ignore) == MessageBoxExButtons.Ignore)
					{
						mBox.AddButton(MessageBoxExButtons.Ignore, defaultButton == MessageBoxExButtons.Ignore);
					}
					if ((buttons & MessageBoxExButtons.Yes) == MessageBoxExButtons.Yes)
					{
						mBox.AddButton(MessageBoxExButtons.Yes, defaultButton == MessageBoxExButtons.Yes);
					}
					if ((buttons & MessageBoxExButtons.No) == MessageBoxExButtons.No)
					{
						mBox.AddButton(MessageBoxExButtons.No, defaultButton == MessageBoxExButtons.No);
					}
				}
				mBox.Icon = icon;
				if (!String.IsNullOrEmpty(description))
				{
					// The description goes on a new line. A literal backslash-r sequence and every
					// CRLF become a single "\r". For example, text "Hi" with description @"a\rb"
					// becomes "Hi", CR, "a", CR, "b".
					text += "\r" + description.Replace(@"\r", "\r").Replace("\r\n", "\r");
				}
				if (text.Contains("[URL=") && text.Contains("[/URL]"))
				{
					text += " ";
					List<string> texts = new List<string>();
					Dictionary<string, string> links = new Dictionary<string, string>();
					List<int> linksIdxs = new List<int>();
					string linktext = String.Empty;
					while (text.Contains("[URL="))
					{
						linktext = string.Empty;
						int linkstart = text.IndexOf("[URL=");
						linktext += text.Substring(0, linkstart);
						int linkend = text.IndexOf("[/URL]");
						// Splitting "[URL=cmd1]Help[/URL]" on the three delimiters gives
						// parts[0]="cmd1" (target) and parts[1]="Help" (label). links maps each
						// label to its target.
						string[] parts = text.Substring(linkstart, linkend - linkstart + 6).Split(new string[] { "[URL=", "]", "[/URL]" }, StringSplitOptions.RemoveEmptyEntries);
						
						texts.Add(parts[1]);
						links[parts[1]] = parts[0];
						// When the label is a URL, the target text is placed inline, URL detection
						// is turned on, and -1 marks the link so it is not inserted later.
						// Otherwise the label is removed and the length of the preceding text is
						// recorded as its insert position.
						if (PathUtil.IsUrl(parts[1]))
						{
							linksIdxs.Add(-1);
							linktext += parts[0] + text.Substring(linkend + 6);
							mBox.NativeForm.DetectUrls = true;
						}
						else
						{
							linksIdxs.Add(linktext.Length);
							linktext += text.Substring(linkend + 6);
						}
						text = linktext;
					}
					mBox.Text = text;
					// LinkCommands receives every label-to-target pair, including those whose
					// label was a URL.
					mBox.LinkCommands = links;
					int length = 0;
					// Only links with a non-negative index are inserted, and only their lengths
					// shift later positions. Text already placed inline for URL labels is part of
					// the recorded indexes.
					for (int i = 0; i < linksIdxs.Count; i++)
					{
						if (linksIdxs[i] >= 0)
						{
							mBox.InsertLink(texts[i], length + linksIdxs[i]);
							length += texts[i].Length;
						}
					}
				}
				else
				{
					mBox.Text = text;
				}
				messageResult = mBox.Show(parent);
				// Read after the dialog closes, so it reflects the checkbox state at the moment
				// the user answered.
				dontShowAnymore = mBox.SaveResponse;
			}
			finally
			{
				if (mBox != null)
				{
					MessageBoxExManager.DeleteMessageBox("ObroVik for Microsoft Office and .NET");
				}
			}
			return messageResult;
		}
		#endregion Message box
	}

	#endregion Utilities
}
