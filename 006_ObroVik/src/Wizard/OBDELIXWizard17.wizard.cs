/*
 * Fills the placeholders of a new project's template text and writes the supporting files and
 * settings that the wizard needs. ProcessTemplate is the hub: it swaps each $Name$ token for
 * generated text and calls NormalizeItemName, GenerateSupportedApps, GetInteropSection and
 * GenerateHostAccess, which in turn calls GetAppVersion to probe installed hosts through the
 * registry. Other helpers read and write per-user registry settings (GetLastLanguage and
 * SaveLastOptions share one key), write the loader manifest XML, and drive Visual Studio through
 * the DTE `application` object to save the solution or set debug start options.
 */
namespace ObroVik.Wizard {
	using System;
	using System.IO;
	using System.Xml;
	using System.Text;
	using System.Globalization;
	using System.Windows.Forms;
	using System.Collections;
	using System.Runtime.InteropServices;
	
	using EnvDTE;
	using EnvDTE80;

	using Microsoft.Win32;

	using ObroVik.Projects.Common;

	#region OBDELIXWizard17
	public partial class OBDELIXWizard17 : IDTWizard, IWin32Window {

		/// <summary>
		/// Rewrites templateData in place by chained string.Replace calls, each of which replaces
		/// every occurrence of one $...$ token. No two tokens overlap (for example,
		/// "$RootNamespace$" cannot match inside "$RootNamespaceLower$"), so the order of the
		/// replacements does not change the result. The project name comes from the second Context
		/// entry.
		/// </summary>
		private void ProcessTemplate(DallaRenLang prjLang, 
			string runtimeVersion, 
			string vsVersion, 
			TargetApplications targetApps, 
			string className, 
			string snkFileName,
			ArrayList interops, 
			string obdelixCoreName, 
			string hostAccessTemplate, 
			SupportedOfficeVersion officeSupport,
			ref string templateData) {

			// Only these three languages are processed; for any other value templateData is
			// returned unchanged.
			if (prjLang == DallaRenLang.CSharp || prjLang == DallaRenLang.VB || prjLang == DallaRenLang.CPP) {
				templateData = templateData.Replace("$ToolsVersion$", @"ToolsVersion=""15.0""");
				templateData = templateData.Replace("$MicrosoftCommonProps$", @"<Import Project=""$(MSBuildExtensionsPath)\$(MSBuildToolsVersion)\Microsoft.Common.props"" Condition=""Exists('$(MSBuildExtensionsPath)\$(MSBuildToolsVersion)\Microsoft.Common.props')"" />");
				if (prjLang == DallaRenLang.CSharp) {
					templateData = templateData.Replace("$MicrosoftCSharpTargets$", @"<Import Project=""$(MSBuildToolsPath)\Microsoft.CSharp.targets"" />");
				} else if (prjLang == DallaRenLang.VB) {
					templateData = templateData.Replace("$MicrosoftVisualBasicTargets$", @"<Import Project=""$(MSBuildToolsPath)\Microsoft.VisualBasic.targets"" />");
				}
				string siXML;
				string projectName = NormalizeItemName((string)Context[1]);
				// Each token gets its own fresh GUID, shared by all of that token's occurrences:
				// "B" yields a braced form and "D" a plain hyphenated form, both upper-cased.
				templateData = templateData.Replace("$ProjectGuid$", Guid.NewGuid().ToString("B").ToUpper());
				templateData = templateData.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpper());
				templateData = templateData.Replace("$ClassGuid1$", Guid.NewGuid().ToString("D").ToUpper());
				templateData = templateData.Replace("$ClassGuid2$", Guid.NewGuid().ToString("D").ToUpper());
				// The namespace and ProgId use the normalized name, while $AssemblyName$ keeps the
				// raw project name. For example, "my add-in" gives the namespace "MyAdd_in" and
				// the ProgId "MyAdd_in.<className>", but the assembly name stays "my add-in".
				templateData = templateData.Replace("$RootNamespace$", projectName);
				templateData = templateData.Replace("$AssemblyName$", (string)Context[1]);
				templateData = templateData.Replace("$ProgId$", projectName + "." + className);
				// The key-file element is emitted only when the .snk file exists on disk, and only
				// its file name is written. Otherwise the token is cleared so that no empty
				// element is left behind.
				if (File.Exists(snkFileName)) {
					templateData = templateData.Replace("$AssemblyKeyFile$", "<AssemblyOriginatorKeyFile>" + Path.GetFileName(snkFileName) + "</AssemblyOriginatorKeyFile>");
				} else {
					templateData = templateData.Replace("$AssemblyKeyFile$", string.Empty);
				}
				// GenerateSupportedApps is called only when at least one target is set; with
				// ohaNone the token is simply removed.
				if (targetApps != TargetApplications.ohaNone) {
					templateData = templateData.Replace("$SupportedApps$", GenerateSupportedApps(prjLang, targetApps));
				} else {
					templateData = templateData.Replace("$SupportedApps$", string.Empty);
				}
				templateData = templateData.Replace("$RootNamespaceLower$", projectName.ToLower(CultureInfo.InvariantCulture));
				// With runtimeVersion "4.7.2", this yields
				// "<TargetFrameworkVersion>v4.7.2</TargetFrameworkVersion>". An empty or null
				// version clears the token.
				if (!Utilities.IsNullOrEmpty(runtimeVersion)) {
					if (prjLang == DallaRenLang.CPP) {
						if (!Utilities.IsNullOrEmpty(runtimeVersion)) {
							templateData = templateData.Replace("$TargetFrameworkVersion$", "<TargetFrameworkVersion>v" + runtimeVersion + "</TargetFrameworkVersion>");
						} else {
							templateData = templateData.Replace("$TargetFrameworkVersion$", string.Empty);
						}
						// The C++ toolset and Windows SDK tokens are filled only here, so they are
						// replaced only when runtimeVersion is non-empty.
						templateData = templateData.Replace("$PlatformToolset$", "v143");
						templateData = templateData.Replace("$WindowsTargetPlatformVersion$", "<WindowsTargetPlatformVersion>10.0</WindowsTargetPlatformVersion>");
					} else {
						templateData = templateData.Replace("$TargetFrameworkVersion$", "<TargetFrameworkVersion>v" + runtimeVersion + "</TargetFrameworkVersion>");
					}
				} else {
					templateData = templateData.Replace("$TargetFrameworkVersion$", string.Empty);
				}
				if (prjLang == DallaRenLang.Chrome) {
					siXML = "<Reference Include=\"" + obdelixCoreName + "\" >\r\n";
					siXML +=  "      <Name>" + obdelixCoreName + "</Name>\r\n";
					siXML +=  "      <AssemblyName>" + obdelixCoreName + ".dll</AssemblyName>\r\n";
					siXML +=  "    </Reference>";
				} else if (prjLang == DallaRenLang.CPP) {
					siXML = "<Reference Include=\"" + obdelixCoreName + "\">\r\n";
					siXML += "  <CopyLocalSatelliteAssemblies>true</CopyLocalSatelliteAssemblies>\r\n";
					siXML += "  <ReferenceOutputAssembly>true</ReferenceOutputAssembly>\r\n";
					siXML += "</Reference>";
				} else {
					// The core library is referenced through a HintPath into the product's bin
					// directory and marked Private False, so it is not copied into the build
					// output. The C++ form above has no HintPath.
					siXML = "<Reference Include=\"" + obdelixCoreName + "\" >\r\n";
					siXML +=  "      <HintPath>" + Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), obdelixCoreName + ".dll") + "</HintPath>\r\n";
					siXML +=  "      <Private>False</Private>\r\n";
					siXML +=  "    </Reference>";
				}
				templateData = templateData.Replace("$OBDELIXLibrary$", siXML);
				// Interop references are assembled from file names only; each HintPath points to a
				// relative Interops folder.
				templateData = templateData.Replace("$Interops$", GetInteropSection(prjLang, vsVersion, interops));
				if (File.Exists(snkFileName)) {
					templateData = templateData.Replace("$SNKName$", Path.GetFileName(snkFileName));
				} else {
					templateData = templateData.Replace("$SNKName$", string.Empty);
				}
				string usingTemplate = string.Empty;
				string usingProp = string.Empty;
				// GenerateHostAccess appends to both ref strings, so they must start empty here to
				// avoid carrying over text. The using section is substituted before the C++
				// conversion below, which therefore touches only the host-access text.
				GenerateHostAccess(prjLang, interops, officeSupport, hostAccessTemplate, ref usingProp, ref usingTemplate);
				templateData = templateData.Replace("$UsingSection$", usingTemplate);
				// Converts every '*' in the generated host-access code to the C++/CLI handle
				// marker '^'.
				if (prjLang == DallaRenLang.CPP) {
					usingProp = usingProp.Replace("*", "^");
				}
				templateData = templateData.Replace("$HostAccess$", usingProp);
			}
		}

		/// <summary>
		/// Concatenates one &lt;Reference&gt; block per interop file. For C# and VB the Include
		/// keeps the extension and the reference is copied locally (Private True). For C++ the
		/// Include drops the extension and a hint path plus reference flags are added. Entries are
		/// separated by a line break, and the C#/VB form also adds a tab. Any other language, or an
		/// empty list, yields an empty string.
		/// </summary>
		private string GetInteropSection(DallaRenLang prjLang, string vsVersion, ArrayList interopFiles) {
			string name;
			string res = string.Empty;
			for (int i = 0; i < interopFiles.Count; i++) {
				name = Path.GetFileName((string)interopFiles[i]);
				if (prjLang == DallaRenLang.CSharp || prjLang == DallaRenLang.VB) {
					if (!Utilities.IsNullOrEmpty(res)) {
						res += "\r\n\t";
					}
					res += "<Reference Include=\"" + name + "\" >\r\n";
					res +=  "      <HintPath>Interops\\" + name + "</HintPath>\r\n";
					res +=  "      <Private>True</Private>\r\n";
					res +=  "    </Reference>";
				} else if (prjLang == DallaRenLang.CPP) {
					if (!Utilities.IsNullOrEmpty(res)) {
						res += "\r\n";
					}
					res += "<Reference Include=\"" + Path.GetFileNameWithoutExtension(name) + "\">\r\n";
					res += "<HintPath>Interops\\" + name + "</HintPath>\r\n";
					res +=  "<CopyLocalSatelliteAssemblies>true</CopyLocalSatelliteAssemblies>\r\n";
					res +=  "<ReferenceOutputAssembly>true</ReferenceOutputAssembly>\r\n";
					res +=  "</Reference>";
				}
			}
			return res;
		}

		/// <summary>
		/// For each assembly whose name contains "INTEROP.", builds two outputs. The first is a
		/// host-access code block made from template, appended to piasTemplate. The second, for C#
		/// and VB only, is an alias line naming the host namespace, appended to namespaceTemplate.
		/// Both strings are appended to and never reset. Names that do not match, and hosts outside
		/// the recognized list, add nothing.
		/// </summary>
		private void GenerateHostAccess(DallaRenLang lang, ArrayList piaList, SupportedOfficeVersion officeSupport, string template, ref string piasTemplate, ref string namespaceTemplate) {
			int pos;
			string curTemplate;
			string nsName, shortName;
			bool addNS;
			for (int i = 0; i < piaList.Count; i++) {
				shortName = Path.GetFileNameWithoutExtension((string)piaList[i]);
				pos = Utilities.IndexOfOBDELIXString(shortName, "INTEROP.");
				// 8 is the length of "INTEROP.", so nsName is whatever follows the match. For
				// "Interop.Excel.dll" matched at 0, shortName is "Interop.Excel" and nsName is
				// "Excel".
				if (pos >= 0) {
					addNS = false;
					nsName = shortName.Remove(0, pos + 8);
					// In PIA-free mode the namespace is just the host name and addNS is set, which
					// later suppresses the alias line for C# and VB.
					if (officeSupport == SupportedOfficeVersion.PIAFree) {
						addNS = true;
						shortName = shortName.Remove(0, pos + 8);
					} else if (Utilities.CompareOBDELIXStrings(nsName, "EXCEL")) {
						// GetAppVersion returns -1 when the host is not registered, so shortName
						// keeps the interop file name. It becomes the full
						// Microsoft.Office.Interop namespace only when the registered major
						// version is 12 or higher.
						if (GetAppVersion("Excel.Application") >= 12) {
							shortName = "Microsoft.Office.Interop." + nsName;
						}
					} else if (Utilities.CompareOBDELIXStrings(nsName, "WORD")) {
						if (GetAppVersion("Word.Application") >= 12) {
							shortName = "Microsoft.Office.Interop." + nsName;
						}
					} else if (Utilities.CompareOBDELIXStrings(nsName, "OUTLOOK")) {
						if (GetAppVersion("Outlook.Application") >= 12) {
							shortName = "Microsoft.Office.Interop." + nsName;
						}
					} else if (Utilities.CompareOBDELIXStrings(nsName, "POWERPOINT")) {
						if (GetAppVersion("PowerPoint.Application") >= 12) {
							shortName = "Microsoft.Office.Interop." + nsName;
						}
					} else if (Utilities.CompareOBDELIXStrings(nsName, "ACCESS")) {
						if (GetAppVersion("Access.Application") >= 12) {
							shortName = "Microsoft.Office.Interop." + nsName;
						}
					} else if (Utilities.CompareOBDELIXStrings(nsName, "MSPROJECT")) {
						if (GetAppVersion("MSProject.Application") >= 12) {
							shortName = "Microsoft.Office.Interop." + nsName;
						}
						// With the OfficeXP setting, addNS is also set for this host, so no alias
						// line is written for it.
						if (officeSupport == SupportedOfficeVersion.OfficeXP) addNS = true;
					} else if (Utilities.CompareOBDELIXStrings(nsName, "MAPPOINT")) {
						if (GetAppVersion("MapPoint.Application") >= 12) {
							shortName = "Microsoft.Office.Interop." + nsName;
						}
					} else if (Utilities.CompareOBDELIXStrings(nsName, "VISIO")) {
						if (GetAppVersion("Visio.Application") >= 12) {
							shortName = "Microsoft.Office.Interop." + nsName;
						}
					} else if (Utilities.CompareOBDELIXStrings(nsName, "PUBLISHER")) {
						if (GetAppVersion("Publisher.Application") >= 12) {
							shortName = "Microsoft.Office.Interop." + nsName;
						}
					} else if (Utilities.CompareOBDELIXStrings(nsName, "INFOPATH")) {
						// These two hosts get the full namespace whatever version is installed.
						shortName = "Microsoft.Office.Interop." + nsName;
					} else if (Utilities.CompareOBDELIXStrings(nsName, "ONENOTE")) {
						shortName = "Microsoft.Office.Interop." + nsName;
					}
					// FRONTPAGE appears in this list but not in the chain above, so its shortName
					// stays the interop file name.
					if (Utilities.CompareOBDELIXStrings(nsName, "EXCEL") ||
							Utilities.CompareOBDELIXStrings(nsName, "WORD") ||
							Utilities.CompareOBDELIXStrings(nsName, "OUTLOOK") ||
							Utilities.CompareOBDELIXStrings(nsName, "POWERPOINT") ||
							Utilities.CompareOBDELIXStrings(nsName, "ACCESS") ||
							Utilities.CompareOBDELIXStrings(nsName, "MSPROJECT") ||
							Utilities.CompareOBDELIXStrings(nsName, "FRONTPAGE") ||
							Utilities.CompareOBDELIXStrings(nsName, "MAPPOINT") ||
							Utilities.CompareOBDELIXStrings(nsName, "VISIO") ||
							Utilities.CompareOBDELIXStrings(nsName, "PUBLISHER") ||
							Utilities.CompareOBDELIXStrings(nsName, "INFOPATH") ||
							Utilities.CompareOBDELIXStrings(nsName, "ONENOTE")) {

						// Fills the host name and the host interface name into the caller's
						// template. Each host has a specific interface, and "_Application" is the
						// fallback for all the rest.
						curTemplate = template.Replace("%SAFE_HOST_NAME%", nsName);
						if (Utilities.CompareOBDELIXStrings(nsName, "MSPROJECT")) {
							curTemplate = curTemplate.Replace("%SAFE_HOST_INTERFACE%", "_MSProject");
						} else if (Utilities.CompareOBDELIXStrings(nsName, "VISIO")) {
							curTemplate = curTemplate.Replace("%SAFE_HOST_INTERFACE%", "IVApplication");
						} else if (Utilities.CompareOBDELIXStrings(nsName, "INFOPATH")) {
							curTemplate = curTemplate.Replace("%SAFE_HOST_INTERFACE%", "_Application3");
							// For these two hosts in PIA-free mode, the namespace is prefixed here
							// and addNS is cleared, so their alias line is still emitted.
							if (addNS) {
								addNS = false;
								shortName = "Microsoft.Office.Interop." + shortName;
							}
						} else if (Utilities.CompareOBDELIXStrings(nsName, "ONENOTE")) {
							curTemplate = curTemplate.Replace("%SAFE_HOST_INTERFACE%", "Application");
							if (addNS) {
								addNS = false;
								shortName = "Microsoft.Office.Interop." + shortName;
							}
						} else {
							curTemplate = curTemplate.Replace("%SAFE_HOST_INTERFACE%", "_Application");
						}
						switch (lang) {
							case DallaRenLang.CSharp:
								piasTemplate += "\r\n" + curTemplate + "\r\n";
								// Because this continue is inside the for loop, it skips the alias
								// line and moves to the next assembly; the code block has already
								// been appended.
								if (addNS) {
									continue;
								}
								// Example: with Excel version 16 registered, this produces "using
								// Excel = Microsoft.Office.Interop.Excel;".
								namespaceTemplate += "using " + nsName + " = " + shortName + ";\r\n";
								break;
							case DallaRenLang.VB:
								piasTemplate += "\r\n" + curTemplate + "\r\n";
								if (addNS) {
									continue;
								}
								namespaceTemplate += "Imports " + nsName + " = " + shortName + "\r\n";
								break;
							case DallaRenLang.CPP:
								// C++ writes no alias lines; instead the namespace is inlined with
								// "::" separators, such as Microsoft::Office::Interop::Excel.
								curTemplate = curTemplate.Replace("%SAFE_HOST_NAMESPACE%", shortName.Replace(".", "::"));
								piasTemplate += "\r\n" + curTemplate + "\r\n";
								break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Reads the CurVer default value under the ProgID in the classes root and returns the
		/// number after its last dot. For example, "Excel.Application.16" yields 16. A missing key,
		/// an empty value, or a value with no usable dot yields -1. A non-numeric suffix yields 0.
		/// </summary>
		private int GetAppVersion(string progID) {
			string app = string.Empty;
			using (OBDELIXRegistry reg = OBDELIXRegistry.ClassesRoot.OpenKey(progID, false)) {
				if (reg.CurrentKey != null) {
					using (OBDELIXRegistry reg1 = OBDELIXRegistry.OpenSubKey(reg, "CurVer", false)) {
						if (reg1.CurrentKey != null) {
							app = (string)reg1.CurrentKey.GetValue(string.Empty, string.Empty);
						}
					}
				}
			}
			if (app != string.Empty) {
				int posDot = app.LastIndexOf('.');
				// posDot > 0 rejects a leading dot, and the length test rejects a trailing dot, so
				// Substring always gets at least one character.
				if (posDot > 0 && app.Length > posDot + 1) {
					app = app.Substring(posDot + 1, app.Length - (posDot + 1));
					int ver = 0;
					try {
						ver = Convert.ToInt32(app);
					} catch {}
					return ver;
				}
			}
			return -1;
		}

		/// <summary>
		/// Treats the language as installed if its project key under this Visual Studio version
		/// points to an existing project or item template directory, or has any subkeys.
		/// Directory.Exists on the empty-string default returns false.
		/// </summary>
		private bool IsLanguageInstalled(string vsVersion, string language) {
			// Project Type exists
			using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + @"\Projects\" + language, false)) {
				if (reg.CurrentKey != null) {
					if (Directory.Exists((string)reg.CurrentKey.GetValue("ProjectTemplatesDir", string.Empty))) {
						return true;
					}
					if (Directory.Exists((string)reg.CurrentKey.GetValue("ItemTemplatesDir", string.Empty))) {
						return true;
					}
					// For the one GUID named here, having subkeys alone does not count as
					// installed.
					if (reg.CurrentKey.SubKeyCount > 0 && language != "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}") {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the language saved by SaveLastOptions. C# is returned only when the key itself is
		/// missing.
		/// </summary>
		private DallaRenLang GetLastLanguage() {
			// Last language
			using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.OpenKey("SOFTWARE\\ObroVik\\User Settings\\ObroVik 9 for Microsoft Office and .NET\\", false)) {
				if (reg.CurrentKey != null) {
					// If the key exists but has no LastLanguage value, the default 0 is cast to
					// the enum.
					return (DallaRenLang)(int)reg.CurrentKey.GetValue("LastLanguage", 0);
				}
			}
			return DallaRenLang.CSharp;
		}

		/// <summary>
		/// Writes both choices as integers under the same per-user key that GetLastLanguage reads.
		/// The key is created if absent.
		/// </summary>
		private void SaveLastOptions(DallaRenLang language, SupportedOfficeVersion piasVersion) {
			using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.CreateKey("SOFTWARE\\ObroVik\\User Settings\\ObroVik 9 for Microsoft Office and .NET\\")) {
				if (reg.CurrentKey != null) {
					reg.CurrentKey.SetValue("LastLanguage", (int)language);
					reg.CurrentKey.SetValue("LastPIAsVersion", (int)piasVersion);
				}
			}
		}

		/// <summary>
		/// Runs Save All only when the command exists and is currently available.
		/// </summary>
		private void SaveSolution() {
			EnvDTE.Command command = null;
			try {
				command = application.Commands.Item("File.SaveAll", -1);
			} catch {}
			if (command != null && command.IsAvailable) {
				application.ExecuteCommand("File.SaveAll","");
			}
		}

		private void SaveSolutionSafely(_Solution solution, string fileName) {
			try {
				// The answer to the whole solution.SaveAs(), application.ExecuteCommand("File.SaveAll","") story
				// is really complicated so there's a try/catch here 
				//to prevent losing narrow white hair of hardly alive OBDELIX support guys
				solution.SaveAs(fileName);
			}
			catch (System.Exception){
			}
		}

		/// <summary>
		/// Writes adxloader.dll.manifest into loaderDir. The root is a configuration element
		/// containing an assemblyIdentity element (name and optional xllClass) and a loaderSettings
		/// element (log, shadow copy, privileges and optional minimum host version). Any exception
		/// is passed to PackageLogger, and the writer is closed in all cases.
		/// </summary>
		private void CreateLoaderManifest(string loaderDir, string assemblyName, OBDELIXNewProjectType projectType, SupportedOfficeVersion officeVersion) {
			XmlTextWriter writer = null;
			try {
				// The bare name is captured before assemblyName may gain a token suffix, so
				// xllClass is always "<name>.XLLModule".
				string xllClass = assemblyName;
				// The .snk file is looked up in loaderDir's parent folder, named after the
				// assembly.
				string curDir = Path.Combine(loaderDir, $@"..\");
				string fileName = Path.Combine(loaderDir, "adxloader.dll.manifest");
				// Deletes any previous manifest so it is replaced rather than reused.
				if (File.Exists(fileName)) {
					File.Delete(fileName);
				}
				writer = new XmlTextWriter(fileName, Encoding.UTF8);
				writer.Formatting = Formatting.Indented;
				// XML declaration
				writer.WriteStartDocument();
				// Configuration element
				writer.WriteStartElement("configuration");
				// AssemblyIdentity element
				writer.WriteStartElement("assemblyIdentity");

				// KeyToken
				string strKeyToken = ExtractPublicKeyToken(Path.Combine(curDir, $"{assemblyName}.snk"));
				// With a token, the name becomes "MyAddin, PublicKeyToken=<token>". An empty
				// result leaves the bare name.
				if (strKeyToken != string.Empty) {
					assemblyName = $"{assemblyName}, PublicKeyToken={strKeyToken}";
				}
				writer.WriteAttributeString("name", assemblyName);
				if (projectType == OBDELIXNewProjectType.XLLAddin) {
					writer.WriteAttributeString("xllClass", $"{xllClass}.XLLModule");
				}
				writer.WriteEndElement();

				// LoaderSettings element
				writer.WriteStartElement("loaderSettings");
				writer.WriteAttributeString("generateLogFile", "true");
				writer.WriteAttributeString("shadowCopyEnabled", "false");
				writer.WriteAttributeString("privileges", "user");
				// Each supported setting maps to a major version number. PIA-free and any unmapped
				// value omit the attribute.
				if (officeVersion != SupportedOfficeVersion.PIAFree) {
					string ver = string.Empty;
					switch (officeVersion) {
						case SupportedOfficeVersion.OfficeXP:
							ver = "10";
							break;
						case SupportedOfficeVersion.Office2003:
							ver = "11";
							break;
						case SupportedOfficeVersion.Office2007:
							ver = "12";
							break;
						case SupportedOfficeVersion.Office2010:
							ver = "14";
							break;
						case SupportedOfficeVersion.Office2013:
							ver = "15";
							break;
						case SupportedOfficeVersion.Office2016_2021:
							ver = "16";
							break;
					}
					if (!string.IsNullOrEmpty(ver)) {
						writer.WriteAttributeString("minOfficeVersionSupported", ver);
					}
				}
				writer.WriteEndElement();

				writer.WriteEndElement();

				writer.Flush();
			} catch (Exception ex) {
				PackageLogger.LogAndMessage(this, ex);
			} finally {
				if (writer != null) {
					writer.Close();
				}
			}
		}

		
		/// <summary>
		/// Returns the per-user OptionStrict value stored for VB projects under the current Visual
		/// Studio version, or 0 when the key or value is absent.
		/// </summary>
		private int GetStrictState() {
			using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(string.Format(@"Software\Microsoft\VisualStudio\{0}\VBProjects", GetVSVersion()), false)) {
				if (key != null) {
					return (int)key.GetValue("OptionStrict", 0);
				}
			}
			return 0;
		}

		/// <summary>
		/// Sets the start options only on the active configuration: StartAction gets 1 and
		/// StartProgram gets pathToHostApp. Other configurations keep their values.
		/// </summary>
		private void SetStartExternalProgram(Project project, string pathToHostApp) {
			ConfigurationManager projMgr = project.ConfigurationManager;
			if (projMgr != null) {
				EnvDTE.Properties projProps = projMgr.ActiveConfiguration.Properties;
				if (projProps != null) {
					Property prop;
					// The DTE property collection is indexed from 1 through Count.
					for (int row = 1; row <= projProps.Count; row++) {
						prop = projProps.Item(row);
						if (Utilities.CompareOBDELIXStrings(prop.Name, "StartAction")) {
							prop.Value = 1;
						}
						if (Utilities.CompareOBDELIXStrings(prop.Name, "StartProgram")) {
							prop.Value = pathToHostApp;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the number before the first dot, so "17.0" gives 17. A null, empty or
		/// non-numeric version throws inside the try and falls back to 15.
		/// </summary>
		private int ExtractMajorVSVersion(string vsVersion) {
			try {
				string[] arrVSVers = vsVersion.Split(new char[] { '.' });
				if (arrVSVers.Length > 0) {
					return Convert.ToInt32(arrVSVers[0]);
				}
			}
			catch (System.Exception) {
			}
			return 15;
		}

		/// <summary>
		/// Replaces every character other than a letter, digit, underscore or space with '_'. If
		/// spaces remain, the name is joined into one word, with each part's first character
		/// upper-cased. Example: "my add-in 2" becomes "my add_in 2", then "MyAdd_in2". A name
		/// without spaces keeps its casing, so "my-addin" becomes "my_addin".
		/// </summary>
		private string NormalizeItemName(string name) {
			string normalizedName = string.Empty;
			foreach (char chName in name) {
				if (chName == '_' || chName == ' ' || Char.IsLetterOrDigit(chName)) {
					normalizedName += chName.ToString();
				}
				else {
					normalizedName += "_";
				}
			}

			if (normalizedName.Equals(name) == false) {
				name = normalizedName;
			}

			string[] nameWithBlanks = name.Split(new char[] { ' ' });
			// Split on spaces yields empty parts for repeated spaces; these are skipped, so "a  b"
			// gives "AB".
			if (nameWithBlanks.Length > 1) {
				// Remove all spaces
				name = string.Empty;
				string part;
				foreach (string namePart in nameWithBlanks) {
					part = namePart.Trim();
					if (!string.IsNullOrEmpty(part)) {
						name += Char.ToUpperInvariant(part[0]).ToString();
						name += part.Substring(1);
					}
				}
			}
			return name;
		}

		/// <summary>
		/// Emits one source statement that assigns SupportedApps as an OR of the selected host
		/// flags, with the syntax matching C#, VB or C++. Each set flag adds one line ending in the
		/// language's separator, and the trailing separator is then stripped. Other languages
		/// return an empty string.
		/// </summary>
		private string GenerateSupportedApps(DallaRenLang lang, TargetApplications targetApps) {
			string targetAppsString = string.Empty;
			switch (lang) {
				case DallaRenLang.CSharp:
					targetAppsString = "this.SupportedApps = ((ObroVik.MSO.OBDELIXOfficeHostApp)(";
					if ((targetApps & TargetApplications.ohaExcel) == TargetApplications.ohaExcel) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaExcel |";
					}
					if ((targetApps & TargetApplications.ohaWord) == TargetApplications.ohaWord) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaWord |";
					}
					if ((targetApps & TargetApplications.ohaOutlook) == TargetApplications.ohaOutlook) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaOutlook |";
					}
					if ((targetApps & TargetApplications.ohaPowerPoint) == TargetApplications.ohaPowerPoint) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaPowerPoint |";
					}
					if ((targetApps & TargetApplications.ohaAccess) == TargetApplications.ohaAccess) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaAccess |";
					}
					if ((targetApps & TargetApplications.ohaProject) == TargetApplications.ohaProject) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaProject |";
					}
					if ((targetApps & TargetApplications.ohaFrontPage) == TargetApplications.ohaFrontPage) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaFrontPage |";
					}
					if ((targetApps & TargetApplications.ohaMapPoint) == TargetApplications.ohaMapPoint) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaMapPoint |";
					}
					if ((targetApps & TargetApplications.ohaVisio) == TargetApplications.ohaVisio) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaVisio |";
					}
					if ((targetApps & TargetApplications.ohaPublisher) == TargetApplications.ohaPublisher) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaPublisher |";
					}
					if ((targetApps & TargetApplications.ohaInfoPath) == TargetApplications.ohaInfoPath) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaInfoPath |";
					}
					if ((targetApps & TargetApplications.ohaOneNote) == TargetApplications.ohaOneNote) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaOneNote |";
					}
					// Removes the dangling '|' after the last flag. If no flag matched, the string
					// ends in '(' and nothing is removed.
					if (targetAppsString[targetAppsString.Length - 1] == '|') {
						targetAppsString = targetAppsString.Remove(targetAppsString.Length - 1, 1);
					}
					targetAppsString += "\r\n\t\t\t\t));";
					break;
				case DallaRenLang.VB:
					targetAppsString = "Me.SupportedApps = CType(( _";
					if ((targetApps & TargetApplications.ohaExcel) == TargetApplications.ohaExcel) {
						targetAppsString +=  "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaExcel Or _";
					}
					if ((targetApps & TargetApplications.ohaWord) == TargetApplications.ohaWord) {
						targetAppsString +=  "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaWord Or _";
					}
					if ((targetApps & TargetApplications.ohaOutlook) == TargetApplications.ohaOutlook) {
						targetAppsString +=  "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaOutlook Or _";
					}
					if ((targetApps & TargetApplications.ohaPowerPoint) == TargetApplications.ohaPowerPoint) {
						targetAppsString +=  "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaPowerPoint Or _";
					}
					if ((targetApps & TargetApplications.ohaAccess) == TargetApplications.ohaAccess) {
						targetAppsString +=  "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaAccess Or _";
					}
					if ((targetApps & TargetApplications.ohaProject) == TargetApplications.ohaProject) {
						targetAppsString +=  "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaProject Or _";
					}
					if ((targetApps & TargetApplications.ohaFrontPage) == TargetApplications.ohaFrontPage) {
						targetAppsString +=  "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaFrontPage Or _";
					}
					if ((targetApps & TargetApplications.ohaMapPoint) == TargetApplications.ohaMapPoint) {
						targetAppsString +=  "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaMapPoint Or _";
					}
					if ((targetApps & TargetApplications.ohaVisio) == TargetApplications.ohaVisio) {
						targetAppsString +=  "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaVisio Or _";
					}
					if ((targetApps & TargetApplications.ohaPublisher) == TargetApplications.ohaPublisher) {
						targetAppsString +=  "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaPublisher Or _";
					}
					if ((targetApps & TargetApplications.ohaInfoPath) == TargetApplications.ohaInfoPath) {
						targetAppsString +=  "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaInfoPath Or _";
					}
					if ((targetApps & TargetApplications.ohaOneNote) == TargetApplications.ohaOneNote) {
						targetAppsString +=  "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaOneNote Or _";
					}
					// Strips the final "Or _" (4 characters) from the last flag line.
					if (targetAppsString.EndsWith("Or _")) {
						targetAppsString = targetAppsString.Remove(targetAppsString.Length - 4, 4);
					}
					// The closing line needs its own " _" continuation, because in VB the closing
					// parenthesis sits on the next line.
					targetAppsString += " _\r\n\t\t\t), ObroVik.MSO.OBDELIXOfficeHostApp)";
					break;
				case DallaRenLang.CPP:
					targetAppsString = "this->SupportedApps = ((ObroVik::MSO::OBDELIXOfficeHostApp)(";
					if ((targetApps & TargetApplications.ohaExcel) == TargetApplications.ohaExcel) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaExcel |";
					}
					if ((targetApps & TargetApplications.ohaWord) == TargetApplications.ohaWord) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaWord |";
					}
					if ((targetApps & TargetApplications.ohaOutlook) == TargetApplications.ohaOutlook) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaOutlook |";
					}
					if ((targetApps & TargetApplications.ohaPowerPoint) == TargetApplications.ohaPowerPoint) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaPowerPoint |";
					}
					if ((targetApps & TargetApplications.ohaAccess) == TargetApplications.ohaAccess) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaAccess |";
					}
					if ((targetApps & TargetApplications.ohaProject) == TargetApplications.ohaProject) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaProject |";
					}
					if ((targetApps & TargetApplications.ohaFrontPage) == TargetApplications.ohaFrontPage) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaFrontPage |";
					}
					if ((targetApps & TargetApplications.ohaMapPoint) == TargetApplications.ohaMapPoint) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaMapPoint |";
					}
					if ((targetApps & TargetApplications.ohaVisio) == TargetApplications.ohaVisio) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaVisio |";
					}
					if ((targetApps & TargetApplications.ohaPublisher) == TargetApplications.ohaPublisher) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaPublisher |";
					}
					if ((targetApps & TargetApplications.ohaInfoPath) == TargetApplications.ohaInfoPath) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaInfoPath |";
					}
					if ((targetApps & TargetApplications.ohaOneNote) == TargetApplications.ohaOneNote) {
						targetAppsString +=  "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaOneNote |";
					}
					// Trims the trailing '|' exactly as the C# branch does.
					if (targetAppsString[targetAppsString.Length - 1] == '|') {
						targetAppsString = targetAppsString.Remove(targetAppsString.Length - 1, 1);
					}
					targetAppsString += "\r\n\t\t\t\t));";
					break;
			}
			return targetAppsString;
		}
	}
	#endregion
}
