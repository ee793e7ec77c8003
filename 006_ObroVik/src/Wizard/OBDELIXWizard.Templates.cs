/*
 * Generates the contents of a new add-in project from template text. ProcessTemplate fills
 * `$Name$` placeholders in a template string it receives by reference, choosing MSBuild imports,
 * tools versions, key-file entries, framework targets and reference blocks by language and Visual
 * Studio version string. It calls GetInteropSection and GenerateHostAccess for the interop
 * references and host-access code. CreateLoaderManifest writes a separate XML manifest for the
 * loader, taking the assembly identity from the project's .snk file. SaveLastOptions and
 * GetLastLanguage keep the chosen language and PIA version in the current user's registry between
 * wizard runs.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using dpplg80;
using EnvDTE;
using EnvDTE80;
using System.Globalization;
using ObroVik.Projects.Common;

namespace ObroVik.Wizard
{
    public partial class OBDELIXWizard : IDTWizard, IWin32Window
    {
        /// <summary>
        /// Writes adxloader.dll.manifest into loaderDir as a `configuration` root holding an
        /// `assemblyIdentity` element and a `loaderSettings` element. Failures are caught here and
        /// never reach the caller.
        /// </summary>
        private void CreateLoaderManifest(string loaderDir, string assemblyName, OBDELIXNewProjectType projectType, SupportedOfficeVersion officeVersion)
        {
            XmlTextWriter writer = null;
            try
            {
                // Keeps the bare assembly name, because assemblyName itself may get a public key
                // token appended below.
                string assName = assemblyName;
                // The project directory is taken as the parent of loaderDir; the key file
                // `<assemblyName>.snk` is looked for there.
                string projName = Path.Combine(loaderDir, @"..\");
                string manifestPath = Path.Combine(loaderDir, "adxloader.dll.manifest");
                // Any earlier manifest is removed so the file is written from scratch.
                if (File.Exists(manifestPath))
                {
                    File.Delete(manifestPath);
                }
                writer = new XmlTextWriter(manifestPath, System.Text.Encoding.UTF8);
                writer.Formatting = Formatting.Indented;

                writer.WriteStartDocument();

                writer.WriteStartElement("configuration");

                writer.WriteStartElement("assemblyIdentity");
                // If a token comes back, the name written becomes, for example, "MyAddin,
                // PublicKeyToken=" followed by the token. An empty result leaves the plain name.
                string apKey = ExtractPublicKeyToken(Path.Combine(projName, assemblyName + ".snk"));
                if (apKey != string.Empty)
                {
                    assemblyName += ", PublicKeyToken=" + apKey;
                }
                writer.WriteAttributeString("name", assemblyName);
                if (projectType == OBDELIXNewProjectType.XLLAddin)
                {
                    // Uses the name saved before the token was appended, so for "MyAddin" the
                    // attribute is "MyAddin.XLLModule" even when the key file exists.
                    writer.WriteAttributeString("xllClass", assName + ".XLLModule");
                }
                writer.WriteEndElement();

                writer.WriteStartElement("loaderSettings");
                writer.WriteAttributeString("generateLogFile", "true");
                writer.WriteAttributeString("shadowCopyEnabled", "false");
                writer.WriteAttributeString("privileges", "user");
                // Maps the enum to the major version string written as minOfficeVersionSupported.
                // None, or any value not listed in the switch, leaves the string empty, so no
                // attribute is written.
                if (officeVersion != SupportedOfficeVersion.None)
                {
                    string loaderOfficeSupport = string.Empty;
                    switch (officeVersion)
                    {
                        case SupportedOfficeVersion.OfficeXP:
                            loaderOfficeSupport = "10";
                            break;
                        case SupportedOfficeVersion.Office2003:
                            loaderOfficeSupport = "11";
                            break;
                        case SupportedOfficeVersion.Office2007:
                            loaderOfficeSupport = "12";
                            break;
                        case SupportedOfficeVersion.Office2010:
                            loaderOfficeSupport = "14";
                            break;
                        case SupportedOfficeVersion.Office2013:
                            loaderOfficeSupport = "15";
                            break;
                        case SupportedOfficeVersion.Office2016_2021:
                            loaderOfficeSupport = "16";
                            break;
                    }
                    if (!string.IsNullOrEmpty(loaderOfficeSupport))
                    {
                        writer.WriteAttributeString("minOfficeVersionSupported", loaderOfficeSupport);
                    }
                }
                // Closes loaderSettings. The next WriteEndElement closes the configuration root.
                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.Flush();
            }
            catch (System.Exception e)
            {
                // Any exception is handed to PackageLogger.LogAndMessage and not rethrown, so the
                // caller goes on even if the manifest is partial or absent.
                PackageLogger.LogAndMessage(this, e);
            }
            finally
            {
                // writer is still null if the failure came before it was constructed, for example
                // in File.Delete.
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Returns only the file-name part of the first entry for which
        /// Utilities.IndexOfOBDELIXString reports a position other than -1. It returns an empty
        /// string when the list is empty or nothing matches. Every entry must be a string or the
        /// cast throws.
        /// </summary>
        private string FindInteropFileName(ArrayList interops, string searchPath)
        {
            for (int i = 0; i < interops.Count; i++)
            {
                string path = Path.GetFileName((string)interops[i]);
                if (Utilities.IndexOfOBDELIXString(path, searchPath) != -1)
                {
                    return path;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds one text block holding a reference entry for each interop file, in list order,
        /// for the `$Interops$` placeholder. The separator is added only between entries, so a
        /// single file gives no leading newline. Languages not handled by the switch, or an empty
        /// list, give an empty string.
        /// </summary>
        private string GetInteropSection(DallaRenLang prjLang, string vsVersion, ArrayList interopFiles)
        {
            string interop;
            string interopPath = string.Empty;
            for (int i = 0; i < interopFiles.Count; i++)
            {
                interop = Path.GetFileName((string)interopFiles[i]);
                switch (prjLang)
                {
                    case DallaRenLang.CSharp:
                    case DallaRenLang.VB:
                    case DallaRenLang.JSharp:
						// VS 7.1 projects use the older attribute-style Reference element. All
						// later versions get an MSBuild Include item whose Private=True copies the
						// interop to the output.
						if (Utilities.CompareOBDELIXStrings(vsVersion, "7.1"))
                        {
                            if (!Utilities.IsNullOrEmpty(interopPath))
                            {
                                interopPath += "\r\n\t";
                            }
                            interopPath += "<Reference\r\n";
                            interopPath += "\t\t    Name = \"" + Path.GetFileNameWithoutExtension(interop) + "\"\r\n";
                            interopPath += "\t\t    AssemblyName = \"" + Path.GetFileNameWithoutExtension(interop) + "\"\r\n";
                            interopPath += "\t\t    HintPath = \"Interops\\" + interop + "\"\r\n";
                            interopPath += "\t\t/>";
                        }
                        else
                        {
                            if (!Utilities.IsNullOrEmpty(interopPath))
                            {
                                interopPath += "\r\n\t";
                            }
                            interopPath += "<Reference Include=\"" + interop + "\" >\r\n";
                            interopPath += "      <HintPath>Interops\\" + interop + "</HintPath>\r\n";
                            interopPath += "      <Private>True</Private>\r\n";
                            interopPath += "    </Reference>";
                        }
                        break;
                    // The Include and Name values drop the extension, while AssemblyName keeps the
                    // full file name, e.g. "Foo.dll".
                    case DallaRenLang.Chrome:
                        if (!Utilities.IsNullOrEmpty(interopPath))
                        {
                            interopPath += "\r\n\t";
                        }
                        interopPath += "<Reference Include=\"" + Path.GetFileNameWithoutExtension(interop) + "\" >\r\n";
                        interopPath += "      <Name>" + Path.GetFileNameWithoutExtension(interop) + "</Name>\r\n";
                        interopPath += "      <AssemblyName>" + interop + "</AssemblyName>\r\n";
                        interopPath += "      <Private>True</Private>\r\n";
                        interopPath += "      <HintPath>Interops\\" + interop + "</HintPath>\r\n";
                        interopPath += "    </Reference>";
                        break;
                    case DallaRenLang.CPP:
						// C++ references come in three shapes: AssemblyReference with RelativePath
						// only for 7.1, with an added AssemblyName for 8.0 and 9.0, and an MSBuild
						// Reference item for every other version.
						if (Utilities.CompareOBDELIXStrings(vsVersion, "7.1"))
                        {
                            if (!Utilities.IsNullOrEmpty(interopPath))
                            {
                                interopPath += "\r\n\t\t";
                            }
                            interopPath += "<AssemblyReference\r\n";
                            interopPath += "\t\t\tRelativePath=\".\\Interops\\" + interop + "\"/>";
                        }
						else if (Utilities.CompareOBDELIXStrings(vsVersion, "8.0") || Utilities.CompareOBDELIXStrings(vsVersion, "9.0")) 
						{
							if (!Utilities.IsNullOrEmpty(interopPath))
							{
								interopPath += "\r\n\t\t";
							}
							interopPath += "<AssemblyReference\r\n";
							interopPath += "\t\t\tRelativePath=\".\\Interops\\" + interop + "\"\r\n";
							interopPath += "\t\t\tAssemblyName=\"" + Path.GetFileNameWithoutExtension(interop) + "\"\r\n";
							interopPath += "\t\t/>";
						}
						else
                        {
                            if (!Utilities.IsNullOrEmpty(interopPath))
                            {
                                // This form separates entries with a bare newline, with no tab
                                // indentation.
                                interopPath += "\r\n";
                            }
                            interopPath += "<Reference Include=\"" + Path.GetFileNameWithoutExtension(interop) + "\">\r\n";
                            interopPath += "<HintPath>Interops\\" + interop + "</HintPath>\r\n";
                            interopPath += "<CopyLocalSatelliteAssemblies>true</CopyLocalSatelliteAssemblies>\r\n";
                            interopPath += "<ReferenceOutputAssembly>true</ReferenceOutputAssembly>\r\n";
                            interopPath += "</Reference>";
                        }
                        break;
                }
            }
            return interopPath;
        }

        /// <summary>
        /// Rewrites templateData in place, one placeholder at a time, with values chosen by
        /// language, VS version, runtime version, key file and target applications. Languages other
        /// than the five listed leave the text unchanged. Placeholders that no branch covers for a
        /// given combination stay in the text as they are.
        /// </summary>
        private void ProcessTemplate(DallaRenLang prjLang, string runtimeVersion, string vsVersion, TargetApplications targetApps, string className, 
            string snkFileName, ArrayList interops, string obdelixCoreName, string hostAccessTemplate, SupportedOfficeVersion officeSupport, 
            ref string templateData)
        {
            if (prjLang == DallaRenLang.CSharp || prjLang == DallaRenLang.VB ||
                prjLang == DallaRenLang.CPP || prjLang == DallaRenLang.JSharp || 
                prjLang == DallaRenLang.Chrome)
            {
                // Versions below 16 get the older ToolsVersion values and MSBuildBinPath imports.
                // Version 16 and above get ToolsVersion 15.0, a conditional Microsoft.Common.props
                // import and MSBuildToolsPath imports.
                if (ExtractMajorVSVersion(vsVersion) < 16)
                {
                    // Only 9.0 gets ToolsVersion 3.5. Every other version below 16, including 7.1
                    // and 8.0, gets 4.0.
                    if (Utilities.CompareOBDELIXStrings(vsVersion, "9.0"))
                    {
                        templateData = templateData.Replace("$ToolsVersion$", "ToolsVersion=\"3.5\"");
                    }
                    else
                    {
                        templateData = templateData.Replace("$ToolsVersion$", "ToolsVersion=\"4.0\"");
                    }
					// `$Version$` is filled only for 7.1, 8.0 and 9.0. Other versions leave it
					// untouched.
					if (Utilities.CompareOBDELIXStrings(vsVersion, "8.0")) 
					{
						templateData = templateData.Replace("$Version$", "8.00");
					}
					else if (Utilities.CompareOBDELIXStrings(vsVersion, "9.0")) 
					{
						templateData = templateData.Replace("$Version$", "9.00");
					}
					else if (Utilities.CompareOBDELIXStrings(vsVersion, "7.1")) 
					{
						templateData = templateData.Replace("$Version$", "7.10");
					}
					// Older project formats take no Common.props import, so the placeholder is
					// cleared.
					templateData = templateData.Replace("$MicrosoftCommonProps$", "");
                    if (prjLang == DallaRenLang.CSharp)
                    {
                        templateData = templateData.Replace("$MicrosoftCSharpTargets$", "<Import Project=\"$(MSBuildBinPath)\\Microsoft.CSharp.targets\" />");
                    }
                    else if (prjLang == DallaRenLang.VB)
                    {
                        templateData = templateData.Replace("$MicrosoftVisualBasicTargets$", "<Import Project=\"$(MSBuildBinPath)\\Microsoft.VisualBasic.targets\" />");
                    }
				} 
				else 
				{
                    templateData = templateData.Replace("$ToolsVersion$", "ToolsVersion=\"15.0\"");
                    templateData = templateData.Replace("$MicrosoftCommonProps$", "<Import Project=\"$(MSBuildExtensionsPath)\\$(MSBuildToolsVersion)\\Microsoft.Common.props\" Condition=\"Exists('$(MSBuildExtensionsPath)\\$(MSBuildToolsVersion)\\Microsoft.Common.props')\" />");
                    if (prjLang == DallaRenLang.CSharp) {
                        templateData = templateData.Replace("$MicrosoftCSharpTargets$", "<Import Project=\"$(MSBuildToolsPath)\\Microsoft.CSharp.targets\" />");
                    }
                    else if (prjLang == DallaRenLang.VB)
                    {
                        templateData = templateData.Replace("$MicrosoftVisualBasicTargets$", "<Import Project=\"$(MSBuildToolsPath)\\Microsoft.VisualBasic.targets\" />");
                    }
                }

                // The second Context entry is used raw for `$AssemblyName$` and, after
                // NormalizeItemName, for the root namespace and ProgId.
                string namespaceUpd = NormalizeItemName((string)Context[1]);
    
                // Each placeholder gets its own new GUID, upper-cased. The project GUID uses the
                // "B" format with braces; the class GUIDs use "D" without braces.
                templateData = templateData.Replace("$ProjectGuid$", System.Guid.NewGuid().ToString("B").ToUpper());
                templateData = templateData.Replace("$ClassGuid$", System.Guid.NewGuid().ToString("D").ToUpper());
                templateData = templateData.Replace("$ClassGuid1$", System.Guid.NewGuid().ToString("D").ToUpper());
                templateData = templateData.Replace("$ClassGuid2$", System.Guid.NewGuid().ToString("D").ToUpper());
                templateData = templateData.Replace("$RootNamespace$", namespaceUpd);
                templateData = templateData.Replace("$AssemblyName$", (string)Context[1]);
                // The ProgId is the normalized namespace plus the class name, e.g. namespace N and
                // class AddinModule give "N.AddinModule".
                templateData = templateData.Replace("$ProgId$", namespaceUpd + "." + className);
                
                string strAssemblyKeyFile = string.Empty;
                // For 7.1 the project-file placeholder is cleared. If the key file exists, the
                // commented-out AssemblyKeyFile attribute in the source template is swapped for an
                // active one. The path form differs by language: C# points two directories up by
                // file name, VB uses the full snkFileName, and C++ and J# use the file name alone.
                if (Utilities.CompareOBDELIXStrings(vsVersion, "7.1"))
                {
                    templateData = templateData.Replace("$AssemblyKeyFile$", strAssemblyKeyFile);
                    if (File.Exists(snkFileName))
                    {
                        if (prjLang == DallaRenLang.CSharp)
                        {
                            templateData = templateData.Replace(@"//[assembly: AssemblyKeyFile("""")]", @"[assembly: AssemblyKeyFile(""..\\..\\" +
                                Path.GetFileName(snkFileName) + @""")]");
                        }
                        else if (prjLang == DallaRenLang.VB)
                        {
                            templateData = templateData.Replace(@"'<Assembly: AssemblyKeyFile("""")>", @"<Assembly: AssemblyKeyFile(""" + snkFileName + @""")>");
                        }
                        else if (prjLang == DallaRenLang.CPP)
                        {
                            templateData = templateData.Replace("//[assembly:AssemblyKeyFileAttribute(\"\")]", "[assembly:AssemblyKeyFileAttribute(\"" + Path.GetFileName(snkFileName) + "\")]");
                        }
                        else if (prjLang == DallaRenLang.JSharp)
                        {
                            templateData = templateData.Replace("// /** @assembly AssemblyKeyFile(\"\") */", "/** @assembly AssemblyKeyFile(\".\\\\" +
                                Path.GetFileName(snkFileName) + "\") */");
                        }
                    }
                }
                else if (prjLang == DallaRenLang.Chrome)
                {
                    if (File.Exists(snkFileName))
                    {
                        templateData = templateData.Replace("$AssemblyKeyFile$", "<AssemblyOriginatorKeyFile>" + Path.GetFileName(snkFileName) +
                            "</AssemblyOriginatorKeyFile>\r\n    <AssemblyKeyFile>" + snkFileName + "</AssemblyKeyFile>");
                    }
                    else
                    {
                        templateData = templateData.Replace("$AssemblyKeyFile$", string.Empty);
                    }
                }
                else
                {
                    // Other languages on VS versions after 7.1 get only AssemblyOriginatorKeyFile
                    // with the file name. A missing key file clears the placeholder.
                    if (File.Exists(snkFileName))
                    {
                        templateData = templateData.Replace("$AssemblyKeyFile$", "<AssemblyOriginatorKeyFile>" +
                            Path.GetFileName(snkFileName) + "</AssemblyOriginatorKeyFile>");
                    }
                    else
                    {
                        templateData = templateData.Replace("$AssemblyKeyFile$", string.Empty);
                    }
                }

                // With no target applications the supported-apps block is left empty instead of
                // calling GenerateSupportedApps.
                if (targetApps != TargetApplications.None)
                {
                    templateData = templateData.Replace("$SupportedApps$", GenerateSupportedApps(prjLang, targetApps));
                }
                else
                {
                    templateData = templateData.Replace("$SupportedApps$", string.Empty);
                }

                // Lower-casing uses the invariant culture so the result does not change with the
                // machine's culture settings.
                templateData = templateData.Replace("$RootNamespaceLower$", namespaceUpd.ToLower(CultureInfo.InvariantCulture));

                // An empty or null runtimeVersion clears `$TargetFrameworkVersion$` for every
                // language.
                if (!Utilities.IsNullOrEmpty(runtimeVersion))
                {
                    if (prjLang == DallaRenLang.CPP) {
						// C++ on 8.0 and 9.0 uses a numeric attribute, and only the runtimes 2.0,
						// 3.0 and 3.5 are mapped. Any other runtime value leaves the placeholder
						// as it is.
						if (Utilities.CompareOBDELIXStrings(vsVersion, "8.0") || Utilities.CompareOBDELIXStrings(vsVersion, "9.0"))
						{
							if (Utilities.CompareOBDELIXStrings(runtimeVersion, "2.0"))
							{
								templateData = templateData.Replace("$TargetFrameworkVersion$", "TargetFrameworkVersion=\"131072\"");
							} 
							else if (Utilities.CompareOBDELIXStrings(runtimeVersion, "3.0"))
							{
								templateData = templateData.Replace("$TargetFrameworkVersion$", "TargetFrameworkVersion=\"196608\"");
							} 
							else if (Utilities.CompareOBDELIXStrings(runtimeVersion, "3.5"))
							{
								templateData = templateData.Replace("$TargetFrameworkVersion$", "TargetFrameworkVersion=\"196613\"");
							}
						}
						else
						{
							if (!Utilities.IsNullOrEmpty(runtimeVersion))
							{
								templateData = templateData.Replace("$TargetFrameworkVersion$", "<TargetFrameworkVersion>v" + runtimeVersion + "</TargetFrameworkVersion>");
							}
							else
							{
								templateData = templateData.Replace("$TargetFrameworkVersion$", string.Empty);
							}

                            // The platform toolset follows the VS version: 10.0 gives v100 and so
                            // on, up to 16.0, which gives v142. Only 15.0 and 16.0 add a
                            // WindowsTargetPlatformVersion element. Versions not listed leave both
                            // placeholders untouched.
                            if (Utilities.CompareOBDELIXStrings(vsVersion, "10.0"))
                            {
                                templateData = templateData.Replace("$PlatformToolset$", "v100");
                                templateData = templateData.Replace("$WindowsTargetPlatformVersion$", string.Empty);
                            }
                            else if (Utilities.CompareOBDELIXStrings(vsVersion, "11.0"))
                            {
                                templateData = templateData.Replace("$PlatformToolset$", "v110");
                                templateData = templateData.Replace("$WindowsTargetPlatformVersion$", string.Empty);
                            }
                            else if (Utilities.CompareOBDELIXStrings(vsVersion, "12.0"))
                            {
                                templateData = templateData.Replace("$PlatformToolset$", "v120");
                                templateData = templateData.Replace("$WindowsTargetPlatformVersion$", string.Empty);
                            }
                            else if (Utilities.CompareOBDELIXStrings(vsVersion, "14.0"))
                            {
                                templateData = templateData.Replace("$PlatformToolset$", "v140");
                                templateData = templateData.Replace("$WindowsTargetPlatformVersion$", string.Empty);
                            }
                            else if (Utilities.CompareOBDELIXStrings(vsVersion, "15.0"))
                            {
                                templateData = templateData.Replace("$PlatformToolset$", "v141");
                                templateData = templateData.Replace("$WindowsTargetPlatformVersion$", "<WindowsTargetPlatformVersion>10.0.10240.0</WindowsTargetPlatformVersion>");
                            }
                            else if (Utilities.CompareOBDELIXStrings(vsVersion, "16.0"))
                            {
                                templateData = templateData.Replace("$PlatformToolset$", "v142");
                                templateData = templateData.Replace("$WindowsTargetPlatformVersion$", "<WindowsTargetPlatformVersion>10.0</WindowsTargetPlatformVersion>");
                            }
                        }
					}
					else
                    {
                        // Non-C++ projects write the runtime with a "v" prefix, e.g. "4.0" becomes
                        // `<TargetFrameworkVersion>v4.0</TargetFrameworkVersion>`.
                        templateData = templateData.Replace("$TargetFrameworkVersion$", "<TargetFrameworkVersion>v" + runtimeVersion + "</TargetFrameworkVersion>");
                    }
                }
                else
                {
                    templateData = templateData.Replace("$TargetFrameworkVersion$", string.Empty);
                }
                // Builds the reference to the core library named by obdelixCoreName. Chrome and
                // C++ entries carry no HintPath. C#, VB and J# entries point a HintPath at the
                // product bin directory, and the MSBuild form sets Private=False, so the library
                // is not copied into the output.
                string obdelixLibrary;
                if (prjLang == DallaRenLang.Chrome)
                {
                    obdelixLibrary = "<Reference Include=\"" + obdelixCoreName + "\" >\r\n";
                    obdelixLibrary += "      <Name>" + obdelixCoreName + "</Name>\r\n";
                    obdelixLibrary += "      <AssemblyName>" + obdelixCoreName + ".dll</AssemblyName>\r\n";
                    obdelixLibrary += "    </Reference>";
                }
                else if (prjLang == DallaRenLang.CPP)
                {
                    if (Utilities.CompareOBDELIXStrings(vsVersion, "7.1"))
                    {
                        obdelixLibrary = "\t<AssemblyReference\r\n";
                        obdelixLibrary += "\t\t\tRelativePath=\"" + obdelixCoreName + ".dll\"/>";
                    }
					else if (Utilities.CompareOBDELIXStrings(vsVersion, "8.0") || Utilities.CompareOBDELIXStrings(vsVersion, "9.0")) 
					{
						obdelixLibrary = "<AssemblyReference\r\n";
						obdelixLibrary += "\t\t\tRelativePath=\"" + obdelixCoreName + ".dll\"\r\n";
						obdelixLibrary += "\t\t\tAssemblyName=\"" + obdelixCoreName + "\"\r\n";
						obdelixLibrary += "\t\t/>";
					} else 
					{
						obdelixLibrary = "<Reference Include=\"" + obdelixCoreName + "\">\r\n";
						obdelixLibrary += "  <CopyLocalSatelliteAssemblies>true</CopyLocalSatelliteAssemblies>\r\n";
						obdelixLibrary += "  <ReferenceOutputAssembly>true</ReferenceOutputAssembly>\r\n";
						obdelixLibrary += "</Reference>";
					}
                }
                else if (Utilities.CompareOBDELIXStrings(vsVersion, "7.1"))
                {
                    obdelixLibrary = "<Reference\r\n";
                    obdelixLibrary += "\t\t    Name = \"" + obdelixCoreName + "\"\r\n";
                    obdelixLibrary += "\t\t    AssemblyName = \"" + obdelixCoreName + "\"\r\n";
                    obdelixLibrary += "\t\t    HintPath = \"" + Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), obdelixCoreName + ".dll") + "\"\r\n";
                    obdelixLibrary += "\t\t/>";
                }
                else
                {
                    obdelixLibrary = "<Reference Include=\"" + obdelixCoreName + "\" >\r\n";
                    obdelixLibrary += "      <HintPath>" + Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), obdelixCoreName + ".dll") + "</HintPath>\r\n";
                    obdelixLibrary += "      <Private>False</Private>\r\n";
                    obdelixLibrary += "    </Reference>";
                }
                // `$Interops$` is filled by GetInteropSection, using the same language and version
                // rules as the core reference above.
                templateData = templateData.Replace("$OBDELIXLibrary$", obdelixLibrary);
                templateData = templateData.Replace("$Interops$", GetInteropSection(prjLang, vsVersion, interops));
                // `$SNKName$` gets the key file's name without its directory, or is cleared if the
                // file does not exist.
                if (File.Exists(snkFileName))
                {
                    templateData = templateData.Replace("$SNKName$", Path.GetFileName(snkFileName));
                }
                else
                {
                    templateData = templateData.Replace("$SNKName$", string.Empty);
                }

                string usingSection = string.Empty;
                string hostAccess = string.Empty;
                // GenerateHostAccess fills both hostAccess and usingSection through ref
                // parameters, so both start empty here.
                GenerateHostAccess(prjLang, interops, officeSupport, hostAccessTemplate, ref hostAccess, ref usingSection);
                templateData = templateData.Replace("$UsingSection$", usingSection);
                if (prjLang == DallaRenLang.CPP && !Utilities.CompareOBDELIXStrings(vsVersion, "7.1"))
                {
                    // For C++ after 7.1, every asterisk in the host-access text becomes "^", the
                    // C++/CLI handle symbol. This applies to every "*" in the text, not only those
                    // in declarations.
                    hostAccess = hostAccess.Replace("*", "^");
                }
                templateData = templateData.Replace("$HostAccess$", hostAccess);
            }
        }

        /// <summary>
        /// Stores the language and PIA version as integers under a per-user key, creating the key
        /// if needed. Nothing is written when CurrentKey is null.
        /// </summary>
        private void SaveLastOptions(DallaRenLang language, SupportedOfficeVersion piasVersion)
        {
            using (OBDELIXRegistry key = OBDELIXRegistry.CurrentUser.CreateKey("SOFTWARE\\ObroVik\\User Settings\\ObroVik 9 for Microsoft Office and .NET\\"))
            {
                if (key.CurrentKey != null)
                {
                    key.CurrentKey.SetValue("LastLanguage", (int)language);
                    key.CurrentKey.SetValue("LastPIAsVersion", (int)piasVersion);
                }
            }
        }

        /// <summary>
        /// Reads back the language saved by SaveLastOptions. A missing value yields 0 cast to the
        /// enum, and a missing key yields CSharp.
        /// </summary>
        private DallaRenLang GetLastLanguage()
        {
            using (OBDELIXRegistry key = OBDELIXRegistry.CurrentUser.OpenKey("SOFTWARE\\ObroVik\\User Settings\\ObroVik 9 for Microsoft Office and .NET\\", false))
            {
                if (key.CurrentKey != null)
                {
                    return (DallaRenLang)(int)key.CurrentKey.GetValue("LastLanguage", 0);
                }
            }
            return DallaRenLang.CSharp;
        }
    }
}
