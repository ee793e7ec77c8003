/*
 * Publishes a ClickOnce deployment on a BackgroundWorker and then writes a reusable publisher
 * configuration. The worker first scans the file table for the icon and COM libraries and rewrites
 * the launcher config. It then clears stale folders and can build and sign setup.exe, using
 * MSBuild first and the in-process GenerateBootstrapper task if that fails. Last, it creates or
 * updates the application manifest, signs it and updates the deployment manifest. Failures are not
 * thrown to the caller; the message is kept in clickoncePublishException. The helpers sign
 * binaries from a certificate file or a certificate object, set focus when the form is shown, and
 * read COM library names from a deployed appconfig.xml.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Globalization;
using System.Windows.Forms;
using System.IO.Compression;
using ObroVik.Wizard;
using System.Data.SqlClient;
using System.Xml;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using System.Configuration;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Microsoft.Build.Tasks;
using Microsoft.Build.Tasks.Deployment.Bootstrapper;
using System.Security.Cryptography.X509Certificates;
using System.Data;

namespace ObroVik.Projects.Common {
    public partial class WebPublicationForm : Form, IApplicationContext {
        #region background worker routines
		/// <summary>
		/// Runs on the worker thread and reports progress from 10 to 100 with a status text.
		/// Cancellation is checked between steps: it sets e.Cancel and returns at once, leaving any
		/// files already written in place. Any exception reaching the outer catch is wrapped in a
		/// new Exception that holds only its message.
		/// </summary>
		private void clickoncePublishWorkerDoWork(object sender, DoWorkEventArgs e) {
			BackgroundWorker bw = sender as BackgroundWorker;
			ClickOnceWorkerParams param = (ClickOnceWorkerParams)e.Argument;
			// Copied to a local so a path detected below is used for the build and passed to
			// GenerateClickOnceConfig without changing the field.
			string bootstrapperPath = prerequisitesBootstrapperPath;
			try {
				// set manifest information
				string targetDir = Path.Combine(clickoncePublishDir, ClickOnceVersion);
				string manifestPath = Path.Combine(targetDir, ApplicationManifest + ".exe.manifest");
				object[] rowValues;
				string icon = string.Empty;
				string comLib = string.Empty;
				bw.ReportProgress(10, "Processing files...");
				// Column 0 holds the file path and column 1 its kind. Only the first AppIcon row
				// is kept. All COMLibrary rows are joined with ';', so "a.dll" then "b.dll" gives
				// "a.dll;b.dll".
				for (int i = 0; i < param.dsFiles.Tables[0].Rows.Count; i++) {
					rowValues = param.dsFiles.Tables[0].Rows[i].ItemArray;
					if (Utilities.CompareOBDELIXStrings((string)rowValues[1], "AppIcon")) {
						if (icon == string.Empty) {
							icon = (string)rowValues[0];
							// A leading ".\" is stripped, so ".\app.ico" becomes "app.ico". The
							// same value goes to the manifest generator and to the config.
							if (icon.IndexOf(@".\") == 0) {
								icon = icon.Substring(2);
							}
						}
					}
					else if (Utilities.CompareOBDELIXStrings((string)rowValues[1], "COMLibrary")) {
						if (comLib != string.Empty) {
							comLib += ";";
						}
						comLib += (string)rowValues[0];
					}
					if (bw.CancellationPending) {
						e.Cancel = true;
						return;
					}
				}
				// updare OBDELIXPublisher.exe.config
				bw.ReportProgress(20, "Updating launcher configuration...");
				// Stored on param so GenerateClickOnceConfig can later write it to iconFileName.
				param.icon = icon;
				// If UpdateLauncherConfig returns false, folder cleanup, setup.exe creation and
				// the manifest steps are all skipped. Config generation further down still runs.
				if (UpdateLauncherConfig(targetDir, comLib, param.clickonceCertObject, param.clickonceCertPwdText, param.clickonceCertFileText, param.clickonceUrlText, param.clickonceMinVerText, param.processor, icon, param.timestampUri, param.supportSHA256, param.vsVersion)) {
					if (bw.CancellationPending) {
						e.Cancel = true;
						return;
					}
					// delete previous versions if any exist.
					bool sameVersion = false;
					// subDirs holds top-level folders whose names contain at least two dots, such
					// as 1.0.0.3. allDirs holds every top-level folder. Any folder in allDirs with
					// no match in subDirs is deleted recursively, so only version-like folders
					// remain.
					string[] subDirs = Directory.GetDirectories(clickoncePublishDir, "*.*.*", SearchOption.TopDirectoryOnly);
					string[] allDirs = Directory.GetDirectories(clickoncePublishDir, "*", SearchOption.TopDirectoryOnly);
					for (int i = 0; i < allDirs.Length; i++) {
						// A failed delete is ignored for that folder so the loop goes on with the
						// rest. The finally block resets the match flag before the next folder.
						try {
							for (int j = 0; j < subDirs.Length; j++) {
								if (Utilities.CompareOBDELIXStrings(subDirs[j], allDirs[i])) {
									sameVersion = true;
									break;
								}
								if (bw.CancellationPending) {
									e.Cancel = true;
									return;
								}
							}
							if (!sameVersion) {
								Directory.Delete(allDirs[i], true);
							}
						}
						catch {
						}
						finally {
							sameVersion = false;
						}
						if (bw.CancellationPending) {
							e.Cancel = true;
							return;
						}
					}
					// The old setup.exe is removed first, so the existence checks after the build
					// only see a newly produced file.
					if (System.IO.File.Exists(Path.Combine(clickoncePublishDir, "setup.exe"))) {
						try {
							System.IO.File.Delete(Path.Combine(clickoncePublishDir, "setup.exe"));
						}
						catch { }
					}
					// create setup.exe
					if (createPrerequisites) {
						bw.ReportProgress(40, "Creating prereqisites...");
						// Set when the external MSBuild path throws for any reason other than
						// signing, for example a nonzero exit code. It switches to the in-process
						// GenerateBootstrapper task below.
						bool isBuildTask = false;
						string fileName = Path.Combine(clickoncePublishDir, @"setup" + ".msbuild");
						string vsVersion = System.IO.Path.GetFileName(dteVersion);
						if (string.IsNullOrEmpty(bootstrapperPath)) {
							// With no configured path, the bootstrapper folder is detected from
							// the file-name part of dteVersion and from ImageRuntimeVersion.
							bootstrapperPath = Utilities.GetDetectedBootstrapperDirectory(vsVersion, ImageRuntimeVersion);
						}
						if (bw.CancellationPending) {
							e.Cancel = true;
							return;
						}
						Process process = null;
						string ToolsPath = string.Empty;
						try {
							string frameworkRootDir = string.Empty;
							// Reads the .NET Framework install root from HKLM. If the key is
							// absent, frameworkRootDir stays empty and ToolsPath becomes a
							// relative path.
							using (OBDELIXRegistry regObdelix_x = OBDELIXRegistry.LocalMachine.OpenKey(string.Format(@"SOFTWARE\Microsoft\.NETFramework"), false)) {
								if (regObdelix_x.CurrentKey != null) {
									frameworkRootDir = (string)regObdelix_x.CurrentKey.GetValue("InstallRoot", string.Empty);
								}
							}
							// The template's $Name$ placeholders are filled by plain string
							// Replace, which replaces every occurrence of each placeholder.
							string bootstrapper = SetupWizard.SetupProject.bootstrapper;
							bootstrapper = bootstrapper.Replace("$ApplicationFile$", DeploymentManifest + ".application");
							bootstrapper = bootstrapper.Replace("$ApplicationName$", this.ApplicationName);
							// Removing the deployment manifest file name from the install URL
							// leaves only its folder part. That folder also serves as the
							// components URL in the relative mode.
							string applicationUrl = param.clickonceUrlText.Replace(DeploymentManifest + ".application", string.Empty);
							bootstrapper = bootstrapper.Replace("$ApplicationUrl$", applicationUrl);
							bootstrapper = bootstrapper.Replace("$Path$", bootstrapperPath);
							bootstrapper = bootstrapper.Replace("$OutputPath$", clickoncePublishDir);
							// There are three component-location modes. The vendor home site
							// copies components; a custom absolute location does not copy them;
							// otherwise components are relative to the application URL and are
							// copied. The fallback task below repeats the same choice.
							if (installFromVendor) {
								bootstrapper = bootstrapper.Replace("$ComponentsUrl$", string.Empty);
								bootstrapper = bootstrapper.Replace("$ComponentsLocation$", Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.HomeSite.ToString());
								bootstrapper = bootstrapper.Replace("$CopyComponents$", "true");
							}
							else if (installFromCustomLocation) {
								bootstrapper = bootstrapper.Replace("$ComponentsUrl$", prerequisitesCustomLocation);
								bootstrapper = bootstrapper.Replace("$ComponentsLocation$", Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.Absolute.ToString());
								bootstrapper = bootstrapper.Replace("$CopyComponents$", "false");
							}
							else {
								bootstrapper = bootstrapper.Replace("$ComponentsUrl$", applicationUrl);
								bootstrapper = bootstrapper.Replace("$ComponentsLocation$", Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.Relative.ToString());
								bootstrapper = bootstrapper.Replace("$CopyComponents$", "true");
							}
							bootstrapper = bootstrapper.Replace("$SupportUrl$", supportUrl.Trim());
							if (string.IsNullOrEmpty(param.culture)) {
								bootstrapper = bootstrapper.Replace("$Culture$", "");
							}
							else {
								bootstrapper = bootstrapper.Replace("$Culture$", param.culture);
							}
							ToolsPath = string.Empty;
							// The DTE version picks both ToolsVersion and the MSBuild folder.
							// "8.0" uses v2.0.50727 with no ToolsVersion attribute, and "9.0" uses
							// v3.5 with ToolsVersion 3.5. Any other version uses the latest
							// framework folder with ToolsVersion 4.0.
							if (Utilities.CompareOBDELIXStrings(vsVersion, "8.0")) {
								bootstrapper = bootstrapper.Replace("$ToolsVersion$", string.Empty);
								ToolsPath = Path.Combine(frameworkRootDir, "v2.0.50727");
							}
							else if (Utilities.CompareOBDELIXStrings(vsVersion, "9.0")) {
								bootstrapper = bootstrapper.Replace("$ToolsVersion$", string.Format(@"ToolsVersion=""{0}""", "3.5"));
								ToolsPath = Path.Combine(frameworkRootDir, "v3.5");
							}
							else {
								bootstrapper = bootstrapper.Replace("$ToolsVersion$", string.Format(@"ToolsVersion=""{0}""", "4.0"));
								ToolsPath = Path.Combine(frameworkRootDir, Utilities.GetLatestFrameworkVersion());
							}
							ToolsPath = Path.Combine(ToolsPath, "MSBuild.exe");
							bootstrapper = bootstrapper.Replace("$XmlNS$", "xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"");
							string items = string.Empty;
							// Emits one BootstrapperFile item per prerequisite. The list key
							// becomes the Include value and the list value becomes ProductName.
							for (int i = 0; i < prerequisitesList.Count; i++) {
								string key = (string)prerequisitesList.GetKey(i);
								items += string.Format("        <BootstrapperFile Include=\"{0}\" >\r\n" +
									"            <ProductName>{1}</ProductName>\r\n" +
									"        </BootstrapperFile>\r\n", key, prerequisitesList[key]);
							}
							bootstrapper = bootstrapper.Replace("$Items$", items);
							// The generated project file is written into the publish folder. The
							// finally block below deletes it on every exit, including
							// cancellation.
							Utilities.SaveItem(fileName, bootstrapper);
							if (bw.CancellationPending) {
								e.Cancel = true;
								return;
							}
							process = new Process();
							process.StartInfo.FileName = ToolsPath;
							// The process runs hidden and its output is not captured, so the exit
							// code is the only sign of failure.
							process.StartInfo.UseShellExecute = true;
							process.StartInfo.RedirectStandardOutput = false;
							process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
							process.StartInfo.Arguments = "/nologo /noconsolelogger \"" + fileName + "\"";
							process.Start();
							process.WaitForExit();
							// A nonzero exit code becomes a Win32Exception. The catch below does
							// not report it; it only switches to the in-process fallback.
							if (process.ExitCode != 0) {
								// bootstrapper error
								throw new System.ComponentModel.Win32Exception(process.ExitCode);
							}
							if (bw.CancellationPending) {
								e.Cancel = true;
								return;
							}
							if (System.IO.File.Exists(Path.Combine(clickoncePublishDir, "setup.exe"))) {
								try {
									// A certificate object, from a store, takes priority. Without
									// one, the certificate file path and password are used.
									if (param.clickonceCertObject != null) {
										SignBinaryFile(clickoncePublishDir, "setup.exe", param.clickonceCertObject, param.clickonceCertStoreName, param.clickonceCertPwdText, param.sha1, param.sha256, param.timestampUri, param.timestampSHA256Uri);
									}
									else {
										SignBinaryFile(clickoncePublishDir, "setup.exe", param.clickonceCertPwdText, param.clickonceCertFileText, param.sha1, param.sha256, param.timestampUri, param.timestampSHA256Uri);
									}
								}
								catch (Exception ex) {
									this.clickoncePublishException = new Exception(ex.Message);
									return;
								}
								if (bw.CancellationPending) {
									e.Cancel = true;
									return;
								}
							}
						}
						catch {
							isBuildTask = true;
						}
						finally {
							if (process != null) {
								process.Dispose();
							}
							if (System.IO.File.Exists(fileName)) {
								try {
									System.IO.File.Delete(fileName);
								}
								catch {
								}
							}
						}
						// second time
						bw.ReportProgress(50, "Creating prereqisites...");
						// The fallback runs the MSBuild GenerateBootstrapper task in process with
						// the same application, location and culture settings. Its items carry
						// only the prerequisite keys, without ProductName metadata.
						if (isBuildTask) {
							try {
								TaskItem[] prerequisites = new TaskItem[prerequisitesList.Count];
								GenerateBootstrapper generateBootstrapper = new GenerateBootstrapper();
								generateBootstrapper.ApplicationName = ApplicationName;
								generateBootstrapper.ApplicationFile = DeploymentManifest + ".application";
								generateBootstrapper.ApplicationUrl = param.clickonceUrlText.Replace(DeploymentManifest + ".application", string.Empty);
								int i;
								for (i = 0; i < prerequisitesList.Count; i++) {
									// GetKeyList returns the keys in the list's own order, so
									// index i lines up with the array slot.
									prerequisites[i] = new TaskItem((string)prerequisitesList.GetKeyList()[i]);
								}
								generateBootstrapper.BootstrapperItems = prerequisites;
								generateBootstrapper.Path = bootstrapperPath;
								if (!string.IsNullOrEmpty(param.culture)) {
									generateBootstrapper.Culture = param.culture;
								}
								if (installFromVendor) {
									generateBootstrapper.ComponentsUrl = string.Empty;
									generateBootstrapper.ComponentsLocation = Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.HomeSite.ToString();
									generateBootstrapper.CopyComponents = true;
								}
								else if (installFromCustomLocation) {
									generateBootstrapper.ComponentsLocation = Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.Absolute.ToString();
									generateBootstrapper.ComponentsUrl = prerequisitesCustomLocation;
									generateBootstrapper.CopyComponents = false;
								}
								else {
									generateBootstrapper.ComponentsUrl = generateBootstrapper.ApplicationUrl;
									generateBootstrapper.ComponentsLocation = Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.Relative.ToString();
									generateBootstrapper.CopyComponents = true;
								}
								generateBootstrapper.SupportUrl = supportUrl.Trim();
								generateBootstrapper.OutputPath = clickoncePublishDir;
								// An InvalidOperationException from Execute is ignored, and
								// whether setup.exe exists then decides if signing happens. Other
								// exceptions go to the catch below, which stores the message and
								// ends the worker.
								try {
									generateBootstrapper.Execute();
								}
								catch (Exception ex) {
									if (!(ex is InvalidOperationException)) {
										throw;
									}
								}
								if (bw.CancellationPending) {
									e.Cancel = true;
									return;
								}
								if (System.IO.File.Exists(Path.Combine(clickoncePublishDir, "setup.exe"))) {
									if (param.clickonceCertObject != null) {
										SignBinaryFile(clickoncePublishDir, "setup.exe", param.clickonceCertObject, param.clickonceCertStoreName, param.clickonceCertPwdText, param.sha1, param.sha256, param.timestampUri, param.timestampSHA256Uri);
									}
									else {
										SignBinaryFile(clickoncePublishDir, "setup.exe", param.clickonceCertPwdText, param.clickonceCertFileText, param.sha1, param.sha256, param.timestampUri, param.timestampSHA256Uri);
									}
									if (bw.CancellationPending) {
										e.Cancel = true;
										return;
									}
								}
							}
							catch (Exception ex) {
								this.clickoncePublishException = new Exception(ex.Message);
								return;
							}
						}
	}
					// update manifest   
					bw.ReportProgress(60, "Updating application manifest...");
					// An existing manifest is updated in place with -Update; otherwise a new one
					// is created with -New Application and -ToFile. Both calls pass the same name,
					// processor, trust level, version and SHA-256 flag. The name falls back to
					// ApplicationManifest when ApplicationName is empty, and an empty icon is
					// passed as the "<empty>" token.
					if (System.IO.File.Exists(manifestPath)) {
						if (OBDELIXClickOnceGenerator.Run(new string[] { "-Update", manifestPath, "-FromDirectory", targetDir,
							"-Name", ApplicationName == string.Empty ? ApplicationManifest : ApplicationName, "-p", param.processor,
							"-TrustLevel", param.permissions, "-Version", ClickOnceVersion, "-SupportSHA256", param.supportSHA256 ? "true" : "false", "-IconFile", (icon == string.Empty) ? "<empty>" : icon }) == 0) {
							if (bw.CancellationPending) {
								e.Cancel = true;
								return;
							}
							// The CLR version is changed before SignManifest, because editing a
							// signed XML manifest afterwards would invalidate its signature.
							if (targetFramework > 0) {
								ChangeCLRVersion(manifestPath);
							}
							// sign
							bw.ReportProgress(70, "Signing application manifest...");
							SignManifest(manifestPath, param.clickonceCertObject, param.clickonceCertPwdText, param.clickonceCertFileText, param.clickonceCertHash, param.timestampUri, param.vsVersion);
							if (bw.CancellationPending) {
								e.Cancel = true;
								return;
							}
							// The deployment manifest is updated only after the application
							// manifest is signed. A false result is only checked for cancellation;
							// no error is recorded here.
							if (!UpdateDeploymentManifest(bw, manifestPath, param.clickonceCertObject, param.clickonceCertPwdText, param.clickonceCertFileText, param.clickonceCertHash, param.processor, param.clickonceUrlText, param.clickonceMinVerText, param.timestampUri, param.vsVersion)) {
								if (bw.CancellationPending) {
									e.Cancel = true;
									return;
								}
							}
						}
					}
					else {
						if (OBDELIXClickOnceGenerator.Run(new string[] { "-New", "Application", "-FromDirectory", targetDir, "-ToFile", manifestPath,
							"-Name", ApplicationName == string.Empty ? ApplicationManifest : ApplicationName, "-p", param.processor, "-TrustLevel", param.permissions,
							"-Version", ClickOnceVersion, "-SupportSHA256", param.supportSHA256 ? "true" : "false", "-IconFile", (icon == string.Empty) ? "<empty>" : icon }) == 0) {
							if (bw.CancellationPending) {
								e.Cancel = true;
								return;
							}
							if (targetFramework > 0) {
								ChangeCLRVersion(manifestPath);
							}
							// sign
							bw.ReportProgress(70, "Signing application manifest...");
							SignManifest(manifestPath, param.clickonceCertObject, param.clickonceCertPwdText, param.clickonceCertFileText, param.clickonceCertHash, param.timestampUri, param.vsVersion);
							if (bw.CancellationPending) {
								e.Cancel = true;
								return;
							}
							if (!UpdateDeploymentManifest(bw, manifestPath, param.clickonceCertObject, param.clickonceCertPwdText, param.clickonceCertFileText, param.clickonceCertHash, param.processor, param.clickonceUrlText, param.clickonceMinVerText, param.timestampUri, param.vsVersion)) {
								if (bw.CancellationPending) {
									e.Cancel = true;
									return;
								}
							}
						}
					}
				}
				// Runs whether or not the launcher-config and manifest steps ran.
				if (generateConfig) {
					bw.ReportProgress(90, "Generating 'adxpublisher.exe.config'...");
					// The template must exist in the product bin folder. If it is missing, the
					// FileNotFoundException is caught by the outer handler and its message stored.
					string templatePath = Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "adxpublisher.exe.config");
					if (!System.IO.File.Exists(templatePath)) {
						throw new FileNotFoundException("The '" + templatePath + "' file is not found.");
					}
					string clickOnceConfigsDir = PathUtil.RemoveTrailingSlash(configsDir);
					if (string.IsNullOrEmpty(clickOnceConfigsDir)) {
						clickOnceConfigsDir = DefaultClickOnceConfigsDir;
					}
					if (!Path.IsPathRooted(clickOnceConfigsDir)) {
						// A relative configs folder is resolved against the folder of the project
						// file.
						clickOnceConfigsDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(project.FullName), clickOnceConfigsDir));
					}
					// The culture name becomes an LCID string, so "de-DE" gives "1031". Empty or
					// "neutral" defaults to 1033. An unknown culture name throws, and the outer
					// catch records it.
					string language = param.culture;
					if (string.IsNullOrEmpty(language) || language.Equals("neutral", StringComparison.OrdinalIgnoreCase)) {
						language = "1033";
					}
					else {
						language = CultureInfo.GetCultureInfo(language).LCID.ToString(CultureInfo.InvariantCulture);
					}
					GenerateClickOnceConfig(templatePath, clickOnceConfigsDir, separateConfigDirs, language, this.ClickOnceVersion, param, bootstrapperPath, comLib, param.clickonceCertObject);
				}

				bw.ReportProgress(100, "Loading application manifest...");
			}
			catch (Exception ex) {
				this.clickoncePublishException = new Exception(ex.Message);
			}
		}

		private void GenerateClickOnceConfig(string templatePath, string configRootDir, bool separateConfigVersions, string language, string version, ClickOnceWorkerParams param, string bootstrapperPath, string comlibList, X509Certificate2 certificate) {
			bool isTempFileRequired = false;
			string configVersionHint = string.Empty;
			string configTempFile = string.Empty;

			string configDir = configRootDir;

			try {
				if (separateConfigVersions) {
					configDir = System.IO.Path.Combine(configRootDir, language + "\\" + version);
				}
				else {
					configVersionHint = "(" + language + ")" + "(" + version + ")";
				}

				string configFileName = "adxpublisher" + configVersionHint + ".exe" + ".config";
				string batchFileName = "publish" + configVersionHint + ".bat";
				string configFilePath = System.IO.Path.Combine(configDir, configFileName);
				string batchFilePath = System.IO.Path.Combine(configDir, batchFileName);
				ExeConfigurationFileMap map = new ExeConfigurationFileMap();
				// An existing config is copied to a .temp file and opened from that copy; SaveAs
				// writes back to the real path and finally deletes the copy. A new config starts
				// from the template, and its folder is created first so SaveAs can write there.
				if (System.IO.File.Exists(configFilePath)) {
					configTempFile = configFilePath + ".temp";
					System.IO.File.Copy(configFilePath, configTempFile, true);
					map.ExeConfigFilename = configTempFile;
					isTempFileRequired = true;
				}
				else {
					map.ExeConfigFilename = templatePath;
					if (!System.IO.Directory.Exists(configDir)) {
						System.IO.Directory.CreateDirectory(configDir);
					}
				}
				System.Configuration.Configuration cfg = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
				ConfigurationSectionGroup sectionGroup = cfg.GetSectionGroup("publish.Settings");
				// The save and the batch file happen only when the publish.Settings group exists
				// and has sections. Otherwise nothing is written.
				if (sectionGroup != null && sectionGroup.Sections.Count > 0) {
					// Entries in clickTwice.Settings are cleared, so the saved file holds settings
					// only for ClickOnce.
					AppSettingsSection section = sectionGroup.Sections["clickTwice.Settings"] as AppSettingsSection;
					if (section != null && section.Settings != null && section.Settings.Count > 0) {
						section.Settings.Clear();
					}
					section = sectionGroup.Sections["clickOnce.Settings"] as AppSettingsSection;
					// Each setting is written only if its key already exists in the section;
					// missing keys are never added.
					if (section != null && section.Settings != null && section.Settings.Count > 0) {
						string intputDir = Path.GetDirectoryName(project.FullName);
						KeyValueConfigurationElement keyValue;
						keyValue = section.Settings["assemblyFileName"];
						if (keyValue != null) {
							keyValue.Value = Path.GetFileName(this.primaryOutput);
						}
						// A rooted output folder is stored relative to the config file's folder
						// when PathUtil returns a relative path. Otherwise the absolute path is
						// kept.
						keyValue = section.Settings["projectOutputDirectory"];
						if (keyValue != null) {
							string s = Path.GetDirectoryName(this.primaryOutput);
							keyValue.Value = s;
							if (System.IO.Path.IsPathRooted(s)) {
								string relativeDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(configFilePath), s);
								if (relativeDir != null) {
									keyValue.Value = relativeDir;
								}
							}
						}
						keyValue = section.Settings["publishingLocation"];
						if (keyValue != null) {
							string s = this.clickoncePublishDir;
							string s1 = s;
							keyValue.Value = s;
							// Only a location that ParseTargetLocation classifies as Local,
							// possibly rewritten through s1, is made relative. Other locations are
							// stored exactly as entered.
							if (Utilities.ParseTargetLocation(ref s1, intputDir) == Utilities.PublishType.Local) {
								s = s1;
								if (System.IO.Path.IsPathRooted(s)) {
									string relativeDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(configFilePath), s);
									if (relativeDir != null) {
										keyValue.Value = relativeDir;
									}
								}
							}
						}
						keyValue = section.Settings["installationUrl"];
						if (keyValue != null) {
							string s = param.clickonceUrlText;
							string s1 = s;
							keyValue.Value = s;
							if (Utilities.ParseTargetLocation(ref s1, intputDir) == Utilities.PublishType.Local) {
								s = s1;
								if (System.IO.Path.IsPathRooted(s)) {
									string relativeDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(configFilePath), s);
									if (relativeDir != null) {
										keyValue.Value = relativeDir;
									}
								}
							}
						}
						string certificate1 = param.clickonceCertFileText;
						// A certificate given in store format yields the subject name and the
						// thumbprint of the certificate object. A certificate file path is written
						// to certificateFile, relative to the config folder when it is rooted.
						if (IsCertificateStoreFormat(certificate1)) {
							string subjectName = string.Empty;
							string storeName = string.Empty;
							if (ExtractCertificateIssuer(certificate1, out subjectName, out storeName)) {
								keyValue = section.Settings["certificateSubjectName"];
								if (keyValue != null) {
									keyValue.Value = subjectName;
								}
							}
							keyValue = section.Settings["certificateThumbprint"];
							if (keyValue != null && certificate != null) {
								keyValue.Value = certificate.Thumbprint;
							}
						}
						else {
							keyValue = section.Settings["certificateFile"];
							if (keyValue != null) {
								keyValue.Value = certificate1;
								if (System.IO.Path.IsPathRooted(certificate1)) {
									string relativeDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(configFilePath), Path.GetDirectoryName(certificate1));
									if (relativeDir != null) {
										keyValue.Value = Path.Combine(relativeDir, Path.GetFileName(certificate1));
									}
								}
							}

						}
						keyValue = section.Settings["certificatePassword"];
						if (keyValue != null) {
							keyValue.Value = param.clickonceCertPwdText;
						}
						keyValue = section.Settings["sha1Enabled"];
						if (keyValue != null) {
							keyValue.Value = param.sha1 ? "true" : "false";
						}
						keyValue = section.Settings["sha256Enabled"];
						if (keyValue != null) {
							keyValue.Value = param.sha256 ? "true" : "false";
						}
						keyValue = section.Settings["timestampUrl"];
						if (keyValue != null) {
							keyValue.Value = param.timestampUri;
						}
						keyValue = section.Settings["timestampSHA256Url"];
						if (keyValue != null) {
							keyValue.Value = param.timestampSHA256Uri;
						}
						keyValue = section.Settings["minimumRequiredVersion"];
						if (keyValue != null) {
							keyValue.Value = param.clickonceMinVerText;
						}
						keyValue = section.Settings["iconFileName"];
						if (keyValue != null) {
							string s = param.icon;
							keyValue.Value = s;
							// Unlike the other paths, the icon is made relative to the primary
							// output's folder, not the config file's folder.
							if (System.IO.Path.IsPathRooted(s)) {
								string relativeDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(this.primaryOutput), Path.GetDirectoryName(s));
								if (relativeDir != null) {
									keyValue.Value = Path.Combine(relativeDir, Path.GetFileName(s));
								}
							}
						}
						keyValue = section.Settings["showInstallErrors"];
						if (keyValue != null) {
							keyValue.Value = showErrors ? "false" : "true";
						}
						keyValue = section.Settings["showUIAfterInstalling"];
						if (keyValue != null) {
							keyValue.Value = runAfterInstalling ? "true" : "false";
						}
						keyValue = section.Settings["showRegistrationMessage"];
						if (keyValue != null) {
							keyValue.Value = showRegMsg ? "true" : "false";
						}
						keyValue = section.Settings["showRunningApplicationsWarning"];
						if (keyValue != null) {
							keyValue.Value = showRunningApplicationsWarning ? "true" : "false";
						}
						keyValue = section.Settings["showCustomUI"];
						if (keyValue != null) {
							keyValue.Value = showGUI ? "false" : "true";
						}
						keyValue = section.Settings["supportLocationUrl"];
						if (keyValue != null) {
							keyValue.Value = supportUrl;
						}
						keyValue = section.Settings["prerequisites"];
						if (keyValue != null) {
							string items = string.Empty;
							// Prerequisite keys are joined with ';' in the list's key order, with
							// no leading separator.
							foreach (string key in prerequisitesList.Keys) {
								if (!string.IsNullOrEmpty(items)) {
									items += ";";
								}
								items += key;
							}
							keyValue.Value = items;
						}
						keyValue = section.Settings["createSetupExe"];
						if (keyValue != null) {
							keyValue.Value = createPrerequisites ? "true" : "false";
						}
						keyValue = section.Settings["bootstrapperDirectory"];
						if (keyValue != null) {
							string s = bootstrapperPath;
							if (string.IsNullOrEmpty(s)) {
								// Uses the same detection as the worker when no bootstrapper path
								// was given.
								s = Utilities.GetDetectedBootstrapperDirectory(Path.GetFileName(project.DTE.Version), this.ImageRuntimeVersion);
							}
							keyValue.Value = s;
						}
						keyValue = section.Settings["downloadFromVendorWebSite"];
						if (keyValue != null) {
							keyValue.Value = installFromVendor ? "true" : "false";
						}
						keyValue = section.Settings["downloadFromCustomLocation"];
						if (keyValue != null) {
							keyValue.Value = installFromCustomLocation ? "true" : "false";
						}
						keyValue = section.Settings["prerequisitesCustomLocation"];
						if (keyValue != null) {
							keyValue.Value = prerequisitesCustomLocation;
						}
						keyValue = section.Settings["registerForComInterop"];
						if (keyValue != null) {
							keyValue.Value = comlibList;
						}
					}
					// Always saved to configFilePath, even when it was loaded from the template or
					// from the temp copy.
					cfg.SaveAs(configFilePath, ConfigurationSaveMode.Modified);
					// The batch file is written only when adxpublisher.exe sits next to the
					// template. It runs the publisher with the config folder as working directory
					// and the config file name, then pauses.
					string publisherFile = Path.Combine(Path.GetDirectoryName(templatePath), "adxpublisher.exe");
					if (System.IO.File.Exists(publisherFile)) {
						using (System.IO.FileStream fs = new System.IO.FileStream(batchFilePath, FileMode.Create)) {
							using (System.IO.StreamWriter w = new System.IO.StreamWriter(fs)) {
								w.WriteLine("\"" + publisherFile + "\" /OutputType=ClickOnce /WorkingDirectory=\"" + configDir + "\" /ConfigFile=\"" + configFileName + "\"");
								w.WriteLine("pause");
								w.Flush();
							}
						}
					}
				}
			}
			finally {
				// Removes the temp copy on success and on failure. A failed delete is ignored so
				// it cannot hide the original outcome.
				if (isTempFileRequired && System.IO.File.Exists(configTempFile)) {
					try {
						System.IO.File.Delete(configTempFile);
					}
					catch (Exception) {
					}
				}
			}
		}

		/// <summary>
		/// Loads the certificate from a file, passing the password only when one is given. It
		/// checks that the certificate can sign and holds a private key before signing. A missing
		/// target file is silently skipped, and signing errors are reported and then rethrown for
		/// the caller to record.
		/// </summary>
		private void SignBinaryFile(string targetDir, string fileName, string certPsw, string certPath, bool sha1, bool sha256, string timestampUri, string timestampSHA256Uri) {
			string fullPath = Path.Combine(targetDir, fileName);
			if (System.IO.File.Exists(fullPath)) {
				X509Certificate2 cert;
				if (string.IsNullOrEmpty(certPsw)) {
					cert = new X509Certificate2(certPath);
				}
				else {
					cert = new X509Certificate2(certPath, certPsw);
				}
				if (!Signer.CanSignWith(cert)) {
					throw new ApplicationException(string.Format("The certificate cannot be used for signing - '{0}'", certPath));
				}
				if (!Signer.HasPrivateKey(cert)) {
					throw new ApplicationException(string.Format("The certificate does not contain a private key - '{0}'", certPath));
				}
				try {
					Signer.SignBinaryFile(cert, fullPath, sha1, sha256, timestampUri, timestampSHA256Uri);
				}
				catch (Exception ex) {
					Utilities.ReportError("ObroVik for Microsoft Office and .NET error", ex, false);
					throw;
				}
			}
		}
		/// <summary>
		/// Same checks and signing as the file-based overload, but it uses the supplied certificate
		/// object as is. Its error messages do not include a path.
		/// </summary>
		private void SignBinaryFile(string targetDir, string fileName, X509Certificate2 certificate, string certificateStoreName, string certPsw, bool sha1, bool sha256, string timestampUri, string timestampSHA256Uri) {
			string fullPath = Path.Combine(targetDir, fileName);
			if (System.IO.File.Exists(fullPath)) {
				if (!Signer.CanSignWith(certificate)) {
					throw new ApplicationException("The certificate cannot be used for signing.");
				}
				if (!Signer.HasPrivateKey(certificate)) {
					throw new ApplicationException("The certificate does not contain a private key.");
				}
				try {
					Signer.SignBinaryFile(certificate, fullPath, sha1, sha256, timestampUri, timestampSHA256Uri);
				}
				catch (Exception ex) {
					Utilities.ReportError("ObroVik for Microsoft Office and .NET error", ex, false);
					throw;
				}
			}
		}
		#endregion background worker routines

		/// <summary>
		/// Gives focus to the main control of the selected tab and makes that tab's close button
		/// the Escape action. It then refreshes the publish and delete button states.
		/// </summary>
		private void DeployForm_Shown(object sender, EventArgs e) {
			if (this.deploymentTabs.SelectedTab.Equals(this.clickoncePage)) {
				this.clickoncePrepareButton.Select();
				this.CancelButton = clickonceCloseButton;
			}
			else if (this.deploymentTabs.SelectedTab.Equals(this.msiPage)) {
				this.msiPathText.Select();
				this.CancelButton = msiCloseButton;
			}
			UpdatePublishButton();
			UpdateDeleteButton();
		}

		/// <summary>
		/// Reads appconfig.xml, or appconfig.xml.deploy when the first file is absent. It collects
		/// the trimmed text of assembly and dll children under application/registerForComInterop.
		/// Any load or parse failure is swallowed and returns whatever was gathered, possibly an
		/// empty list.
		/// </summary>
		private System.Collections.ArrayList GetCOMLibraries(string fileDir) {
			System.Collections.ArrayList result = new System.Collections.ArrayList();
			string appConfigDeployedFileName = System.IO.Path.Combine(fileDir, "appconfig.xml");
			if (!System.IO.File.Exists(appConfigDeployedFileName)) {
				appConfigDeployedFileName += ".deploy";
			}
			if (System.IO.File.Exists(appConfigDeployedFileName)) {
				try {
					XmlDocument doc = new XmlDocument();
					XmlTextReader reader = null;
					try {
						reader = new XmlTextReader(appConfigDeployedFileName);
						// With no resolver, external DTDs and entities referenced by the file are
						// not fetched while loading.
						reader.XmlResolver = null;
						doc.Load(reader);
					}
					finally {
						if (reader != null) {
							reader.Close();
						}
					}
					XmlElement root = doc.DocumentElement;
					if (root != null) {
						XmlElement app = root["application"];
						if (app != null) {
							if (app.HasChildNodes) {
								XmlElement comNode = app["registerForComInterop"];
								if (comNode.HasChildNodes) {
									XmlElement node;
									for (int i = 0; i < comNode.ChildNodes.Count; i++) {
										node = (XmlElement)comNode.ChildNodes[i];
										if (Utilities.CompareOBDELIXStrings(node.Name, "assembly")) {
											result.Add(node.FirstChild.Value.Trim());
										}
										else if (Utilities.CompareOBDELIXStrings(node.Name, "dll")) {
											result.Add(node.FirstChild.Value.Trim());
										}
									}
								}
							}
						}
					}
				}
				catch {
				}
			}
			return result;
		}

	}
}
