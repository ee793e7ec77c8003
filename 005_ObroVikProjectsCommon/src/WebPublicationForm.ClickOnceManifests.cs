/*
 * Publishes the add-in as ClickOnce and keeps the files grid in step with the published
 * application manifest. btnPublish_Click checks the project and form inputs, copies them into a
 * ClickOnceWorkerParams value, starts a BackgroundWorker, and waits on a modal progress dialog
 * that the worker's completion handler closes. UpdateDeploymentManifest reports progress at 80 and
 * 90 while it creates or updates the .application file through the in-process generator, rewrites
 * its compatibleFrameworks list and signs it. SignManifest falls back to the newest external mage
 * tool when the generator throws. After a successful run, ReloadApplicationManifest fills dsFiles
 * from the version folder's manifest. The certificate fields, targetFramework, imageRuntimeVersion
 * and clickoncePublishException are shared between these steps.
 */
#region Using Directives
using System;
using System.IO;
using System.Data;
using System.Xml;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using VST = Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
#endregion

namespace ObroVik.Projects.Common {
	public partial class WebPublicationForm : Form, IApplicationContext {
		/// <summary>
		/// Progress dialog, bar and label. They are set in btnPublish_Click only while a publish
		/// runs and set back to null in its finally block, which clickoncePublishProgressChanged
		/// checks before touching them.
		/// </summary>
		private PublishProgressForm progressForm;
		private ProgressBar progressBar;
		private Label progressLabel;
		private ComboBox cmbPermissions;
		/// <summary>
		/// Data source for the files grid: ReloadApplicationManifest fills table 0 with rows of
		/// relative file name, kind (EntryPoint, AppIcon, File or COMLibrary) and lower-cased full
		/// path.
		/// </summary>
		private DataSet dsFiles;
		/// <summary>
		/// SignManifest parses this with the file name minus its extension, so a value like "11.0"
		/// gives major version 11.
		/// </summary>
		private string dteVersion;
		/// <summary>
		/// Zero makes UpdateDeploymentManifest skip AddCompatibleFrameworks. Any other value is
		/// compared with a fixed threshold there to choose which framework list is written.
		/// </summary>
		private uint targetFramework;
		/// <summary>
		/// Cleared before each publish. The worker completion handler stores an error here, and
		/// btnPublish_Click rethrows it when the dialog does not return OK.
		/// </summary>
		private Exception clickoncePublishException;
		private TextBox timestampText;
		private Label clickonceCultureText;
		private Label clickoncePublicKeyText;
		private TextBox timestampSHA256Text;
		private CheckBox clickonceSHA256;
		private CheckBox clickonceSHA1;
		/// <summary>
		/// Recreated on every publish, with its ProgressChanged, RunWorkerCompleted and DoWork
		/// handlers wired in btnPublish_Click.
		/// </summary>
		private BackgroundWorker clickoncePublishWorker;
		private string clickonceProcessor;
		/// <summary>
		/// Name of the store the certificate was found in, copied into the worker parameters along
		/// with the certificate object.
		/// </summary>
		private string clickonceCertStoreName;

		/// <summary>
		/// Rows are cleared first, so a missing or unreadable manifest leaves the grid empty rather
		/// than stale. Only an application manifest adds rows; any other manifest type read from
		/// the path leaves the table empty.
		/// </summary>
		private void ReloadApplicationManifest(string path) {
			this.dsFiles.Tables[0].Rows.Clear();
			if (!System.IO.File.Exists(path))
				return;
			Microsoft.Build.Tasks.Deployment.ManifestUtilities.Manifest manifest = Microsoft.Build.Tasks.Deployment.ManifestUtilities.ManifestReader.ReadManifest(path, true);
			if (manifest == null)
				return;
			if (manifest is Microsoft.Build.Tasks.Deployment.ManifestUtilities.ApplicationManifest) {
				Microsoft.Build.Tasks.Deployment.ManifestUtilities.FileReference fileReference;
				Microsoft.Build.Tasks.Deployment.ManifestUtilities.AssemblyReference assemblyReference;
				// Keyed by lower-cased full path, so a file listed both as a file and as an
				// assembly reference, or in a different case, appears once and sorts
				// case-insensitively. The value keeps the original casing for display.
				SortedList sortedList = new SortedList();
				this.clickoncePublicKeyText.Text = manifest.AssemblyIdentity.PublicKeyToken;
				string str;
				string s;
				string s2;
				// Entries are resolved under the publish folder's version subfolder, not under the
				// directory of the manifest that was read.
				string path1 = System.IO.Path.Combine(this.clickoncePublishDir, this.ClickOnceVersion);
				string iconFile = (manifest as Microsoft.Build.Tasks.Deployment.ManifestUtilities.ApplicationManifest).IconFile;
				for (int index = 0; index < manifest.FileReferences.Count; ++index) {
					fileReference = manifest.FileReferences[index];
					if (!string.IsNullOrEmpty(fileReference.TargetPath)) {
						str = System.IO.Path.Combine(path1, fileReference.TargetPath);
						sortedList[str.ToLower()] = str;
					}
				}
				for (int index = 0; index < manifest.AssemblyReferences.Count; ++index) {
					assemblyReference = manifest.AssemblyReferences[index];
					if (!string.IsNullOrEmpty(assemblyReference.TargetPath)) {
						s2 = System.IO.Path.Combine(path1, assemblyReference.TargetPath);
						sortedList[s2.ToLower()] = s2;
					}
				}
				if (sortedList.Count > 0) {
					DataRow row;
					object[] value = new object[3];
					string lower;
					ArrayList COMLibraries;
					for (int index = 0; index < sortedList.Count; ++index) {
						// Column 2 takes the lower-cased key; columns 0 and 1 are derived below
						// from the original-case value.
						value[2] = (string)sortedList.GetKeyList()[index];
						s = System.IO.Path.GetDirectoryName((string)sortedList[value[2]]);
						if (!Utilities.CompareOBDELIXStrings(s, path1)) {
							s = s.Substring(path1.Length + 1, s.Length - path1.Length - 1);
							value[0] = ".\\" + System.IO.Path.Combine(s, System.IO.Path.GetFileName((string)sortedList.GetValueList()[index]));
						} else
							value[0] = System.IO.Path.GetFileName((string)sortedList.GetValueList()[index]);
						// The launcher is inserted at row 0 and tagged EntryPoint, so it heads the
						// grid whatever the sort order. The test is on column 0, so a launcher in
						// a subfolder, named ".\sub\adxlauncher.exe", is treated as an ordinary
						// file.
						if (Utilities.CompareOBDELIXStrings((string)value[0], "adxlauncher.exe")) {
							value[1] = "EntryPoint";
							row = this.dsFiles.Tables[0].NewRow();
							row.ItemArray = value;
							this.dsFiles.Tables[0].Rows.InsertAt(row, 0);
						} else {
							// The icon test searches column 0 for the manifest's IconFile as a
							// substring. An empty IconFile marks nothing as the icon.
							if (iconFile != string.Empty && Utilities.IndexOfOBDELIXString((string)value[0], iconFile) != -1)
								value[1] = "AppIcon";
							else
								value[1] = "File";
							this.dsFiles.Tables[0].Rows.Add(value);
						}
					}
					// COM libraries are looked up in the manifest's own folder. They override the
					// kind of any row whose column 0 matches one of them, the EntryPoint row
					// included.
					COMLibraries = GetCOMLibraries(System.IO.Path.GetDirectoryName(path));
					if (COMLibraries.Count > 0) {
						for (int index = 0; index < this.dsFiles.Tables[0].Rows.Count; ++index) {
							lower = (string)this.dsFiles.Tables[0].Rows[index][0];
							for (int index1 = 0; index1 < COMLibraries.Count; ++index1) {
								if (Utilities.CompareOBDELIXStrings(lower, (string)COMLibraries[index1]))
									this.dsFiles.Tables[0].Rows[index][1] = "COMLibrary";
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Wraps a value in double quotes for a Windows command line, following the usual backslash
		/// rules. Backslashes before a quote are doubled and the quote is escaped, backslashes
		/// elsewhere are kept, and trailing backslashes are doubled so they do not escape the
		/// closing quote. So a"b becomes "a\"b" and C:\dir\ becomes "C:\dir\\". Null is treated as
		/// empty and gives "".
		/// </summary>
		private static string QuoteArgument(string value) {
			StringBuilder builder = new StringBuilder("\"");
			// Counts a pending run of backslashes. They are written only once the next character,
			// or the end of the string, shows how they must be escaped.
			int backslashes = 0;
			foreach (char c in value ?? string.Empty) {
				if (c == '\\') {
					backslashes++;
					continue;
				}
				if (c == '"')
					builder.Append('\\', backslashes * 2 + 1);
				else
					builder.Append('\\', backslashes);
				backslashes = 0;
				builder.Append(c);
			}
			builder.Append('\\', backslashes * 2);
			builder.Append('"');
			return builder.ToString();
		}

		/// <summary>
		/// Signs an existing manifest, first with the in-process generator. If that throws, it runs
		/// the newest mage tool found, but only when the Visual Studio major version is 11 or
		/// later. A missing manifest is skipped silently. The certificate source is chosen in
		/// order: store object by hash, then file without password, then file with password. A
		/// timestamp URI is passed only when it is non-empty.
		/// </summary>
		private void SignManifest(string manifestPath, X509Certificate2 clickonceCertObject, string clickonceCertPwd, string clickonceCertFile, string clickonceCertHash, string timestampUri, string vsVersion) {
			if (System.IO.File.Exists(manifestPath)) {
				try {
					if (clickonceCertObject != null) {
						if (string.IsNullOrEmpty(timestampUri))
							ObroVik.Wizard.OBDELIXClickOnceGenerator.Run(new string[]{
                                "-Sign",
                                manifestPath,
                                "-CertHash",
                                clickonceCertHash
                            });
						else
							ObroVik.Wizard.OBDELIXClickOnceGenerator.Run(new string[]{
                                "-Sign",
                                manifestPath,
                                "-CertHash",
                                clickonceCertHash,
                                "-TimeStampUri",
                                timestampUri
                            });
					} else if (string.IsNullOrEmpty(clickonceCertPwd)) {
						if (string.IsNullOrEmpty(timestampUri))
							ObroVik.Wizard.OBDELIXClickOnceGenerator.Run(new string[]{
                                "-Sign",
                                manifestPath,
                                "-CertFile",
                                clickonceCertFile
                            });
						else
							ObroVik.Wizard.OBDELIXClickOnceGenerator.Run(new string[]{
                                "-Sign",
                                manifestPath,
                                "-CertFile",
                                clickonceCertFile,
                                "-TimeStampUri",
                                timestampUri
                            });
					} else if (string.IsNullOrEmpty(timestampUri))
						ObroVik.Wizard.OBDELIXClickOnceGenerator.Run(new string[]{
                            "-Sign",
                            manifestPath,
                            "-CertFile",
                            clickonceCertFile,
                            "-Password",
                            clickonceCertPwd
                        });
					else
						ObroVik.Wizard.OBDELIXClickOnceGenerator.Run(new string[]{
                            "-Sign",
                            manifestPath,
                            "-CertFile",
                            clickonceCertFile,
                            "-Password",
                            clickonceCertPwd,
                            "-TimeStampUri",
                            timestampUri
                        });
					// Success ends here; reaching the code below means the generator threw.
					return;
				} catch (Exception exc) {
					// The inner exception's message is preferred when there is one. The error is
					// shown but not rethrown, so control falls through to the external tool.
					Exception innerException = exc.InnerException != null ? exc.InnerException : exc;
					Utilities.MessageBox(this, FormStartPosition.CenterParent, innerException.Message, "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Exclamation);
				}
				// For example, "11.0" parses to 11. A vsVersion whose name part is not an integer
				// makes int.Parse throw out of this method.
				if (int.Parse(System.IO.Path.GetFileNameWithoutExtension(vsVersion)) >= 11) {
					string latestMageToolPath = Utilities.GetLatestMageToolPath();
					if (!string.IsNullOrEmpty(latestMageToolPath))
						if (!string.IsNullOrEmpty(clickonceCertHash)) {
							if (!string.IsNullOrEmpty(timestampUri))
								ProcessFile(latestMageToolPath, "-Sign " + QuoteArgument(manifestPath) + " -CertHash " + clickonceCertHash + " -TimeStampUri " + QuoteArgument(timestampUri));
							else
								ProcessFile(latestMageToolPath, "-Sign " + QuoteArgument(manifestPath) + " -CertHash " + clickonceCertHash);
						} else if (!string.IsNullOrEmpty(clickonceCertPwd)) {
							if (!string.IsNullOrEmpty(timestampUri))
								ProcessFile(latestMageToolPath, "-Sign " + QuoteArgument(manifestPath) + " -CertFile " + QuoteArgument(clickonceCertFile) + " -Password " + QuoteArgument(clickonceCertPwd) + " -TimeStampUri " + QuoteArgument(timestampUri));
							else
								ProcessFile(latestMageToolPath, "-Sign " + QuoteArgument(manifestPath) + " -CertFile " + QuoteArgument(clickonceCertFile) + " -Password " + QuoteArgument(clickonceCertPwd));
						} else {
							if (!string.IsNullOrEmpty(timestampUri))
								ProcessFile(latestMageToolPath, "-Sign " + QuoteArgument(manifestPath) + " -CertFile " + QuoteArgument(clickonceCertFile) + " -TimeStampUri " + QuoteArgument(timestampUri));
							else
								ProcessFile(latestMageToolPath, "-Sign " + QuoteArgument(manifestPath) + " -CertFile " + QuoteArgument(clickonceCertFile));
						}
				}
			}
		}

		/// <summary>
		/// Rewrites the compatibleFrameworks element of a deployment manifest so it lists the
		/// runtimes it accepts. It then writes the whole document back to the same path as indented
		/// UTF-8.
		/// </summary>
		private void AddCompatibleFrameworks(string deploymentManifestPath) {
			if (System.IO.File.Exists(deploymentManifestPath)) {
				XmlDocument doc = new XmlDocument();
				XmlTextReader reader = null;
				try {
					reader = new XmlTextReader(deploymentManifestPath);
					// Clearing the resolver stops the reader from fetching external DTDs or
					// entities while loading.
					reader.XmlResolver = null;
					doc.Load(reader);
				} finally {
					if (reader != null)
						reader.Close();
				}
				XmlElement deploymentNode = doc.DocumentElement["deployment"];
				// Without a deployment element nothing is changed, but the document is still
				// written back below.
				if (deploymentNode != null) {
					XmlElement compatibleFrameworksNode = doc.DocumentElement["compatibleFrameworks"];
					if (compatibleFrameworksNode != null) {
						// Any existing list is dropped first, so running this again after an
						// update leaves one element, not duplicates.
						doc.DocumentElement.RemoveChild(compatibleFrameworksNode);
						compatibleFrameworksNode = null;
					}
					compatibleFrameworksNode = doc.CreateElement("compatibleFrameworks");
					XmlAttribute attribute = doc.CreateAttribute("xmlns");
					attribute.Value = "urn:schemas-microsoft-com:clickonce.v2";
					compatibleFrameworksNode.Attributes.Append(attribute);

					XmlElement frameworkNode;
					// At or below the threshold, three entries are written: 2.0 with the
					// assembly's runtime version, plus 4.0 Full and 4.0 Client pinned to
					// 4.0.30319. Above it, only 4.0 Full and Client are written, both with the
					// assembly's runtime version. The leading "v" is stripped, so v4.0.30319
					// becomes 4.0.30319.
					if (this.targetFramework <= 196613u) {
						frameworkNode = doc.CreateElement("framework");
						attribute = doc.CreateAttribute("targetVersion");
						attribute.Value = "2.0";
						frameworkNode.Attributes.Append(attribute);
						attribute = doc.CreateAttribute("supportedRuntime");
						attribute.Value = imageRuntimeVersion.Replace("v", string.Empty);
						frameworkNode.Attributes.Append(attribute);
						compatibleFrameworksNode.AppendChild(frameworkNode);

						frameworkNode = doc.CreateElement("framework");
						attribute = doc.CreateAttribute("targetVersion");
						attribute.Value = "4.0";
						frameworkNode.Attributes.Append(attribute);
						attribute = doc.CreateAttribute("profile");
						attribute.Value = "Full";
						frameworkNode.Attributes.Append(attribute);
						attribute = doc.CreateAttribute("supportedRuntime");
						attribute.Value = "4.0.30319";
						frameworkNode.Attributes.Append(attribute);
						compatibleFrameworksNode.AppendChild(frameworkNode);

						frameworkNode = doc.CreateElement("framework");
						attribute = doc.CreateAttribute("targetVersion");
						attribute.Value = "4.0";
						frameworkNode.Attributes.Append(attribute);
						attribute = doc.CreateAttribute("profile");
						attribute.Value = "Client";
						frameworkNode.Attributes.Append(attribute);
						attribute = doc.CreateAttribute("supportedRuntime");
						attribute.Value = "4.0.30319";
						frameworkNode.Attributes.Append(attribute);
						compatibleFrameworksNode.AppendChild(frameworkNode);
					} else {
						frameworkNode = doc.CreateElement("framework");
						attribute = doc.CreateAttribute("targetVersion");
						attribute.Value = "4.0";
						frameworkNode.Attributes.Append(attribute);
						attribute = doc.CreateAttribute("profile");
						attribute.Value = "Full";
						frameworkNode.Attributes.Append(attribute);
						attribute = doc.CreateAttribute("supportedRuntime");
						attribute.Value = imageRuntimeVersion.Replace("v", string.Empty);
						frameworkNode.Attributes.Append(attribute);
						compatibleFrameworksNode.AppendChild(frameworkNode);

						frameworkNode = doc.CreateElement("framework");
						attribute = doc.CreateAttribute("targetVersion");
						attribute.Value = "4.0";
						frameworkNode.Attributes.Append(attribute);
						attribute = doc.CreateAttribute("profile");
						attribute.Value = "Client";
						frameworkNode.Attributes.Append(attribute);
						attribute = doc.CreateAttribute("supportedRuntime");
						attribute.Value = imageRuntimeVersion.Replace("v", string.Empty);
						frameworkNode.Attributes.Append(attribute);
						compatibleFrameworksNode.AppendChild(frameworkNode);
					}

					// The new list goes directly after the deployment element.
					doc.DocumentElement.InsertAfter(compatibleFrameworksNode, deploymentNode);
				}

				XmlTextWriter writter = null;
				try {
					writter = new XmlTextWriter(deploymentManifestPath, Encoding.UTF8);
					writter.Formatting = System.Xml.Formatting.Indented;
					doc.WriteTo(writter);
					writter.Flush();
				} finally {
					if (writter != null)
						writter.Close();
				}
			}
		}

		/// <summary>
		/// Sets the version of the first prerequisite dependency's assemblyIdentity to the
		/// assembly's runtime version plus ".0", so v4.0.30319 becomes 4.0.30319.0. The file is
		/// rewritten only when that value actually changed.
		/// </summary>
		private void ChangeCLRVersion(string applicationManifestPath) {
			if (System.IO.File.Exists(applicationManifestPath)) {
				XmlDocument doc = new XmlDocument();
				XmlTextReader reader = null;
				try {
					reader = new XmlTextReader(applicationManifestPath);
					reader.XmlResolver = null;
					doc.Load(reader);
				} finally {
					if (reader != null)
						reader.Close();
				}
				bool Modified = false;
				XmlNodeList dependencyNodes = doc.GetElementsByTagName("dependency");
				// A manifest with no dependency elements is left untouched.
				if (dependencyNodes == null || dependencyNodes.Count <= 0)
					return;
				for (int index = 0; index < dependencyNodes.Count; ++index) {
					if (dependencyNodes[index].HasChildNodes) {
						XmlElement dependentAssembleNode = dependencyNodes[index]["dependentAssembly"];
						if (dependentAssembleNode != null && dependentAssembleNode.HasAttributes) {
							XmlAttribute attribute = dependentAssembleNode.Attributes["dependencyType"];
							// Every branch below breaks, so only the first prerequisite dependency
							// is examined, even when its assemblyIdentity or version is missing.
							if (attribute != null && Utilities.CompareOBDELIXStrings(attribute.Value, "preRequisite")) {
								if (!dependentAssembleNode.HasChildNodes)
									break;
								dependentAssembleNode = dependentAssembleNode["assemblyIdentity"];
								if (dependentAssembleNode == null || !dependentAssembleNode.HasAttributes)
									break;
								attribute = dependentAssembleNode.Attributes["version"];
								if (attribute == null)
									break;
								attribute.Value = imageRuntimeVersion.Replace("v", string.Empty) + ".0";
								Modified = true;
								break;
							}
						}
					}
				}
				if (Modified) {
					XmlTextWriter writter = null;
					try {
						writter = new XmlTextWriter(applicationManifestPath, Encoding.UTF8);
						writter.Formatting = System.Xml.Formatting.Indented;
						doc.WriteTo(writter);
						writter.Flush();
					} finally {
						if (writter != null)
							writter.Close();
					}
				}
			}
		}

		/// <summary>
		/// Creates the .application deployment manifest in the publish folder, or updates it if it
		/// already exists, through the generator, then adds compatible frameworks and signs it.
		/// Returns false when the generator gives a non-zero code or cancellation is pending after
		/// it ran. Returns true once signing has been attempted, because SignManifest reports
		/// generator errors itself instead of rethrowing them.
		/// </summary>
		private bool UpdateDeploymentManifest(BackgroundWorker bwAsync, string appManifest, X509Certificate2 clickonceCertObject, string clickonceCertPwd, string clickonceCertFile, string clickonceCertHash, string processor, string clickonceUrl, string clickonceMinVer, string timestampUri, string vsVersion) {
			bwAsync.ReportProgress(80, "Updating deployment manifest...");
			bool supportSHA256 = IsSHA256Supported(clickonceCertObject, clickonceCertPwd, clickonceCertFile, timestampUri);
			string path = System.IO.Path.Combine(this.clickoncePublishDir, this.DeploymentManifest + ".application");
			if (System.IO.File.Exists(path)) {
				// Placeholders fill empty inputs: Name falls back to DeploymentManifest,
				// MinVersion to "none" and SupportUrl to "<empty>". A return value of zero means
				// success.
				if (ObroVik.Wizard.OBDELIXClickOnceGenerator.Run(new string[]{
						"-Update",
						path,
						"-AppManifest",
						appManifest,
						"-AppCodeBase",
						this.ClickOnceVersion + "\\" + this.ApplicationManifest + ".exe.manifest",
						"-ProviderUrl",
						clickonceUrl,
						"-Name",
						this.ApplicationName == string.Empty ? this.DeploymentManifest : this.ApplicationName,
						"-p",
						processor,
						"-Install",
						"true",
						"-Version",
						this.ClickOnceVersion,
						"-MinVersion",
						clickonceMinVer == string.Empty ? "none" : clickonceMinVer,
						"-Publisher",
						this.Publisher,
						"-SupportUrl",
						supportUrl == string.Empty ? "<empty>" : supportUrl,
						"-SupportSHA256",
						supportSHA256 ? "true" : "false",
						"-RunAfterInstalling",
						"yes"
				}) == 0) {
					// Cancellation is honoured only between the generator run and the
					// post-processing; once signing starts it runs to the end.
					if (bwAsync.CancellationPending)
						return false;
					// Frameworks are rewritten before signing because editing the signed XML
					// afterwards would invalidate the signature.
					if (this.targetFramework > 0) {
						AddCompatibleFrameworks(path);
					}
					bwAsync.ReportProgress(90, "Signing deployment manifest...");
					SignManifest(path, clickonceCertObject, clickonceCertPwd, clickonceCertFile, clickonceCertHash, timestampUri, vsVersion);
					return true;
				}
			} else if (ObroVik.Wizard.OBDELIXClickOnceGenerator.Run(new string[]{
						"-New",
						"Deployment",
						"-AppManifest",
						appManifest,
						"-AppCodeBase",
						this.ClickOnceVersion + "\\" + this.ApplicationManifest + ".exe.manifest",
						"-ProviderUrl",
						clickonceUrl,
						"-ToFile",
						path,
						"-Name",
						this.ApplicationName == string.Empty ? this.DeploymentManifest : this.ApplicationName,
						"-p",
						this.clickonceProcessor,
						"-Install",
						"true",
						"-Version",
						this.ClickOnceVersion,
						"-MinVersion",
						clickonceMinVer == string.Empty ? "none" : clickonceMinVer,
						"-Publisher",
						this.Publisher,
						"-SupportUrl",
						supportUrl == string.Empty ? "<empty>" : supportUrl,
						"-SupportSHA256",
						supportSHA256 ? "true" : "false",
						"-RunAfterInstalling",
						"yes"
			}) == 0) {
				// Same sequence as the update branch: cancellation check, then frameworks, then
				// signing.
				if (bwAsync.CancellationPending) 
					return false;
				if (this.targetFramework > 0) {
					AddCompatibleFrameworks(path);
				}
				bwAsync.ReportProgress(90, "Signing deployment manifest...");
				SignManifest(path, clickonceCertObject, clickonceCertPwd, clickonceCertFile, clickonceCertHash, timestampUri, vsVersion);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Validates the project and form inputs, copies them for a background publish, and blocks
		/// on a modal progress dialog until the worker completes. Each failed check shows a message
		/// and returns before any worker is created. Errors from this method, and worker errors
		/// rethrown here, end in the outer catch.
		/// </summary>
		private void btnPublish_Click(object sender, EventArgs e) {
			try {
				if (this.Publisher == string.Empty) {
					Utilities.MessageBox(this, FormStartPosition.CenterParent, "Please set the 'AssemblyCompany' attribute in the AssemblyInfo file of the project.", "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Warning);
					return;
				}
				if (this.ApplicationName == string.Empty) {
					Utilities.MessageBox(this, FormStartPosition.CenterParent, "Please set the 'AssemblyProduct' attribute in the AssemblyInfo file of the project.", "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Warning);
					return;
				}
				// An empty certificate field leaves the stored certificate object and hash as they
				// were from an earlier run.
				string certTrimText = this.clickonceCertFileText.Text.Trim();
				if (!string.IsNullOrEmpty(certTrimText)) {
					// A store description is resolved to a certificate, its store name and its
					// hash. A file path clears the object and hash so later code signs from the
					// file.
					if (IsCertificateStoreFormat(certTrimText)) {
						StoreName storeName;
						X509Certificate2 object2 = GetCertificateByDescription(certTrimText, out storeName);
						if (object2 == null) {
							Utilities.MessageBox(this, FormStartPosition.CenterParent, "The certificate doesn't exist in the Windows Store.", "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
							return;
						}
						this.clickonceCertObject = object2;
						this.clickonceCertStoreName = storeName.ToString();
						this.clickonceCertHash = this.clickonceCertObject.GetCertHashString();
					} else {
						if (!System.IO.File.Exists(certTrimText)) {
							Utilities.MessageBox(this, FormStartPosition.CenterParent, "The certificate file is not found.", "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
							return;
						}
						this.clickonceCertObject = null;
						this.clickonceCertHash = string.Empty;
					}
				}

				// A loader manifest that requires admin privileges means per-machine registration,
				// which the ClickOnce installer cannot do, so publishing stops here.
				string mPath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.project.FullName), "Loader"), "adxloader.dll.manifest");
				if (System.IO.File.Exists(mPath) && IsAdminPrivileges(mPath)) {
					Utilities.MessageBox(this, FormStartPosition.CenterParent, "ClickOnce installer doesn't support per-machine installation. Please\nset the RegisterForAllUsers property to false and rebuild the add-in.", "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Exclamation);
					return;
				}

				string dsTrimText = this.clickonceUrlText.Text.Trim();
				// Only a parse check: the Uri object is discarded and the trimmed text is what
				// gets passed on.
				try {
					new Uri(dsTrimText);
				} catch (Exception exc) {
					Utilities.MessageBox(this, FormStartPosition.CenterParent, exc.Message, "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Exclamation);
					return;
				}

				this.clickoncePublishWorker = new BackgroundWorker();
				this.clickoncePublishWorker.WorkerReportsProgress = true;
				this.clickoncePublishWorker.WorkerSupportsCancellation = true;
				this.clickoncePublishWorker.ProgressChanged += new ProgressChangedEventHandler(this.clickoncePublishProgressChanged);
				this.clickoncePublishWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.clickoncePublishWorkerCompleted);
				this.clickoncePublishWorker.DoWork += new DoWorkEventHandler(this.clickoncePublishWorkerDoWork);

				// Control values and a copy of the file table are taken here on the UI thread, so
				// the worker receives plain values instead of reaching into controls from its own
				// thread.
				ClickOnceWorkerParams cowp = default(ClickOnceWorkerParams);
				cowp.dsFiles = this.dsFiles.Copy();
				cowp.clickonceUrlText = this.clickonceUrlText.Text.Trim();
				cowp.clickonceCertPwdText = this.clickonceCertPwdText.Text.Trim();
				cowp.clickonceCertFileText = this.clickonceCertFileText.Text.Trim();
				cowp.clickonceCertHash = this.clickonceCertHash;
				cowp.sha1 = this.clickonceSHA1.Checked;
				cowp.sha256 = this.clickonceSHA256.Checked;
				cowp.timestampUri = this.timestampText.Text.Trim();
				cowp.timestampSHA256Uri = this.timestampSHA256Text.Text.Trim();
				cowp.processor = this.clickonceProcessor;
				cowp.permissions = this.cmbPermissions.Text;
				cowp.clickonceMinVerText = this.clickonceMinVerText.Text.Trim();
				cowp.culture = this.clickonceCultureText.Text.Trim();
				cowp.clickonceCertObject = this.clickonceCertObject;
				cowp.clickonceCertStoreName = this.clickonceCertStoreName;
				// SHA-256 support is judged using the normal timestamp URI, or the SHA-256 one
				// when the normal one is empty. With no certificate object this loads the
				// certificate file, so an unreadable file throws into the outer catch.
				cowp.supportSHA256 = IsSHA256Supported(cowp.clickonceCertObject, cowp.clickonceCertPwdText, cowp.clickonceCertFileText, string.IsNullOrEmpty(cowp.timestampUri) ? cowp.timestampSHA256Uri : cowp.timestampUri);
				cowp.vsVersion = this.dteVersion;

				// Cleared before starting so a stale error from an earlier run is not rethrown.
				this.clickoncePublishException = null;
				this.progressForm = new PublishProgressForm(this.clickoncePublishWorker);
				this.progressBar = this.progressForm.Progress;
				this.progressLabel = this.progressForm.ProgressLabel;
				this.progressBar.Value = 0;
				this.progressBar.Maximum = 100;
				this.progressLabel.Text = "";

				// The worker starts before ShowDialog. The completion handler sets DialogResult
				// and closes the dialog, which ends the modal wait.
				this.clickoncePublishWorker.RunWorkerAsync(cowp);

				// A cancelled run with no stored error ends silently. A stored worker error is
				// rethrown into the catch below and shown there.
				if (this.progressForm.ShowDialog(this) == DialogResult.OK) {
					// The updating flag stays set while the grid is reloaded from the newly
					// published manifest, and is cleared in finally even if reloading throws.
					this.updating = true;
					try {
						string fPath = System.IO.Path.Combine(System.IO.Path.Combine(this.clickoncePublishDir, this.ClickOnceVersion), this.ApplicationManifest + ".exe.manifest");
						ReloadApplicationManifest(fPath);
						Utilities.MessageBox(this, FormStartPosition.CenterParent, "The '" + ApplicationName + "' project has been published successfully.", "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Information);
					} finally {
						this.updating = false;
					}
				} else
					if (this.clickoncePublishException != null)
						throw this.clickoncePublishException;
			} catch (Exception e1) {
				Utilities.MessageBox(this, FormStartPosition.CenterParent, e1.Message, e1.Source, MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
			} finally {
				// Disposing the dialog and nulling the progress references turns any late progress
				// event into a no-op. The publish button state is refreshed whatever the outcome.
				if (this.progressForm != null) {
					this.progressForm.Dispose();
					this.progressForm = null;
					this.progressBar = null;
					this.progressLabel = null;
				}
				UpdatePublishButton();
			}
		}

		/// <summary>
		/// BackgroundWorker raises this on the UI thread. The null checks skip reports that arrive
		/// after the dialog has been torn down, and Update repaints the form at once.
		/// </summary>
		private void clickoncePublishProgressChanged(object sender, ProgressChangedEventArgs e) {
			if (this.progressForm != null && this.progressBar != null && this.progressLabel != null) {
				this.progressBar.Value = e.ProgressPercentage;
				if (e.UserState is string)
					this.progressLabel.Text = (string)e.UserState;
				this.progressForm.Update();
			}
		}

		/// <summary>
		/// Reports whether the signing certificate's signature algorithm is one of four fixed RSA
		/// signature-algorithm OIDs; the timestampUri argument plays no part. With no certificate
		/// object, the file is loaded, with the password when one is given.
		/// </summary>
		private bool IsSHA256Supported(X509Certificate2 clickonceCertObject, string clickonceCertPwd, string clickonceCertFile, string timestampUri) {
			bool flag = false;
			X509Certificate2 x509Certificate2 = clickonceCertObject;
			if (x509Certificate2 == null) {
				if (string.IsNullOrEmpty(clickonceCertPwd))
					x509Certificate2 = new X509Certificate2(clickonceCertFile);
				else
					x509Certificate2 = new X509Certificate2(clickonceCertFile, clickonceCertPwd);
			}
			string certFormat = "";
			try {
				// Reading the algorithm is guarded. If it throws or gives an empty value, the
				// result of GetFormat is tested instead.
				certFormat = x509Certificate2.SignatureAlgorithm.Value;
			} catch { }
			if (string.IsNullOrEmpty(certFormat))
				certFormat = x509Certificate2.GetFormat();
			if (!string.IsNullOrEmpty(certFormat)) {
				if (certFormat.Equals("1.2.840.113549.1.1.11", StringComparison.Ordinal) ||
					certFormat.Equals("1.2.840.113549.1.1.12", StringComparison.Ordinal) ||
					certFormat.Equals("1.2.840.113549.1.1.13", StringComparison.Ordinal) ||
					certFormat.Equals("1.2.840.113549.1.1.14", StringComparison.Ordinal))
					flag = true;
			}
			return flag;
		}

		/// <summary>
		/// Runs on the UI thread after the worker ends. A worker error becomes the stored
		/// exception, keeping only its message, unless an exception was already stored. OK is
		/// chosen only for an uncancelled run with no error; every other case gives Cancel.
		/// </summary>
		private void clickoncePublishWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			try {
				if (e.Error != null && this.clickoncePublishException == null)
					this.clickoncePublishException = new Exception(e.Error.Message);
				if (!e.Cancelled && this.clickoncePublishException == null) {
					if (this.progressForm != null)
						this.progressForm.DialogResult = DialogResult.OK;
				} else {
					if (this.progressForm != null)
						this.progressForm.DialogResult = DialogResult.Cancel;
				}
			} finally {
				// Placed in finally so the modal dialog in btnPublish_Click closes and ShowDialog
				// returns even if setting the result throws.
				if (this.progressForm != null) {
					this.progressForm.CanClose = true;
					this.progressForm.Close();
				}
			}
		}
	}
}
