/*
 * Builds and signs the ClickOnce manifests for a project and drives the publish button of the web
 * deployment form. The publish click checks the form's inputs and copies them into a
 * ClickOnceWorkerParams object. It then runs a BackgroundWorker while a modal progress form is
 * shown, and the worker's progress and completion handlers update and then close that form.
 * UpdateDeploymentManifest creates or updates the .application file with
 * Wizard.OBDELIXClickOnceGenerator, may rewrite its compatibleFrameworks section, and signs it
 * through SignManifest, which can fall back to the mage tool. After a successful publish,
 * ReloadApplicationManifest reads the version folder's application manifest back into the first
 * table of dsFiles for display.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Build.Tasks.Deployment.ManifestUtilities;

namespace ObroVik.Projects.Common
{
	#region Web deployment form
	public partial class WebPublicationForm : Form, IApplicationContext, IWin32Window
	{
		/// <summary>
		/// Fills dsFiles.Tables[0] with one row per file named by the application manifest at path.
		/// Column 0 is the name relative to the version folder, column 1 its kind (EntryPoint,
		/// AppIcon, File or COMLibrary) and column 2 the lowercased full path. A missing file, a
		/// null read result or a manifest that is not an ApplicationManifest leaves the table
		/// empty.
		/// </summary>
		private void ReloadApplicationManifest(string path)
		{
			// Cleared first so every early return below still leaves no rows from an earlier
			// publish.
			dsFiles.Tables[0].Rows.Clear();
			if (!File.Exists(path))
				return;

			// The second argument asks ManifestReader to preserve the manifest's stream; a null
			// result is handled like a missing file.
			Manifest manifest = ManifestReader.ReadManifest(path, true);
			if (manifest == null)
				return;

			if (manifest is ApplicationManifest)
			{
				FileReference file;
				AssemblyReference assemblyRef;
				// Keyed by the lowercased full path, so file and assembly references differing
				// only in case collapse into one entry with the later spelling kept as the value;
				// the sorted keys also set the row order.
				System.Collections.SortedList files = new System.Collections.SortedList();
				clickoncePublicKeyText.Text = manifest.AssemblyIdentity.PublicKeyToken;

				string path2, dir, file2;
				// Target paths are resolved against the ClickOnceVersion subfolder of the publish
				// folder, the same folder btnPublish_Click passes the manifest from.
				string appDir = Path.Combine(clickoncePublishDir, ClickOnceVersion);
				string iconFile = ((ApplicationManifest)manifest).IconFile;
				for (int i = 0; i < manifest.FileReferences.Count; i++)
				{
					file = manifest.FileReferences[i];
					// References without a TargetPath are skipped because they give no file
					// location to list.
					if (!string.IsNullOrEmpty(file.TargetPath))
					{
						path2 = Path.Combine(appDir, file.TargetPath);
						files[path2.ToLower()] = path2;
					}
				}

				for (int i = 0; i < manifest.AssemblyReferences.Count; i++)
				{
					assemblyRef = manifest.AssemblyReferences[i];
					if (!string.IsNullOrEmpty(assemblyRef.TargetPath))
					{
						file2 = Path.Combine(appDir, assemblyRef.TargetPath);
						files[file2.ToLower()] = file2;
					}
				}

				if (files.Count > 0)
				{
					DataRow row;
					object[] values = new object[3];
					string file3;
					for (int i = 0; i < files.Count; i++)
					{
						// Column 2 gets the lowercased key; columns 0 and 1 are filled below, and
						// one values array is reused for every row.
						values[2] = (string)files.GetKeyList()[i];
						dir = Path.GetDirectoryName((string)files[values[2]]);
						// Files in a subfolder get a relative name: with appDir C:\pub\v1 and dir
						// C:\pub\v1\bin, the Substring drops appDir plus its separator, giving
						// .\bin\name.dll; files directly in appDir keep only their file name.
						if (!Utilities.CompareOBDELIXStrings(dir, appDir))
						{
							dir = dir.Substring(appDir.Length + 1, dir.Length - appDir.Length - 1);
							values[0] = @".\" + Path.Combine(dir, Path.GetFileName((string)files.GetValueList()[i]));
						}
						else
							values[0] = Path.GetFileName((string)files.GetValueList()[i]);
						// The launcher row is inserted at index 0 instead of appended, so it heads
						// the table ahead of the sorted files.
						if (Utilities.CompareOBDELIXStrings((string)values[0], "adxlauncher.exe"))
						{
							values[1] = "EntryPoint";
							row = dsFiles.Tables[0].NewRow();
							row.ItemArray = values;
							dsFiles.Tables[0].Rows.InsertAt(row, 0);
						}
						else if (iconFile != String.Empty && Utilities.IndexOfOBDELIXString((string)values[0], iconFile) != -1)
						{
							values[1] = "AppIcon";
							dsFiles.Tables[0].Rows.Add(values);
						}
						else
						{
							values[1] = "File";
							dsFiles.Tables[0].Rows.Add(values);
						}
					}
					// COM-libraries
					System.Collections.ArrayList comFiles = GetCOMLibraries(Path.GetDirectoryName(path));
					// COM libraries are looked up in the manifest's own folder and matched against
					// column 0, so a match replaces whatever kind the row got above, including
					// EntryPoint.
					if (comFiles.Count > 0)
					{
						for (int i = 0; i < dsFiles.Tables[0].Rows.Count; i++)
						{
							file3 = (string)dsFiles.Tables[0].Rows[i][0];
							for (int j = 0; j < comFiles.Count; j++)
								if (Utilities.CompareOBDELIXStrings(file3, (string)comFiles[j]))
									dsFiles.Tables[0].Rows[i][1] = "COMLibrary";
						}
					}
				}
			}
		}

		/// <summary>
		/// Wraps value in double quotes so a Windows command line reads it as one argument.
		/// Backslashes are literal unless they precede a quote, so n backslashes before an embedded
		/// quote become 2n+1 and n at the end become 2n. For example C:\dir\ becomes "C:\dir\\" and
		/// a"b becomes "a\"b"; null gives "".
		/// </summary>
		private static string QuoteArgument(string value)
		{
			if (value == null)
				value = string.Empty;
			System.Text.StringBuilder sb = new System.Text.StringBuilder("\"");
			// Backslashes are held back in this counter until the next character shows whether
			// they need doubling.
			int backslashes = 0;
			foreach (char c in value)
			{
				if (c == '\\')
				{
					backslashes++;
					continue;
				}
				if (c == '"')
				{
					// For n pending backslashes before a quote, 2n yield n literal backslashes and
					// one more escapes the quote itself.
					sb.Append('\\', backslashes * 2 + 1);
					sb.Append('"');
				}
				else
				{
					sb.Append('\\', backslashes);
					sb.Append(c);
				}
				backslashes = 0;
			}
			// Trailing backslashes are doubled so the closing quote is not read as escaped.
			sb.Append('\\', backslashes * 2);
			sb.Append('"');
			return sb.ToString();
		}

		/// <summary>
		/// Signs manifestPath through Wizard.OBDELIXClickOnceGenerator, picking the certificate
		/// source in this order: a certificate object by its hash, a file without password, a file
		/// with password. Each form adds -TimeStampUri only when a timestamp URI is given. Success
		/// returns at once; an exception is shown in a message box and the mage fallback below
		/// follows. A missing manifest is skipped.
		/// </summary>
		private void SignManifest(string manifestPath, X509Certificate2 clickonceCertObject, string clickonceCertPwd, string clickonceCertFile, string clickonceCertHash, string timestampUri, string vsVersion)
		{
			if (File.Exists(manifestPath))
			{
				try
				{
					if (clickonceCertObject != null)
					{
						if (string.IsNullOrEmpty(timestampUri))
							Wizard.OBDELIXClickOnceGenerator.Run(new string[] { "-Sign", manifestPath, "-CertHash", clickonceCertHash });
						else
							Wizard.OBDELIXClickOnceGenerator.Run(new string[] { "-Sign", manifestPath, "-CertHash", clickonceCertHash, "-TimeStampUri", timestampUri });
					}
					else if (string.IsNullOrEmpty(clickonceCertPwd))
					{
						if (string.IsNullOrEmpty(timestampUri))
							Wizard.OBDELIXClickOnceGenerator.Run(new string[] { "-Sign", manifestPath, "-CertFile", clickonceCertFile });
						else
							Wizard.OBDELIXClickOnceGenerator.Run(new string[] { "-Sign", manifestPath, "-CertFile", clickonceCertFile, "-TimeStampUri", timestampUri });
					}
					else
					{
						if (string.IsNullOrEmpty(timestampUri))
							Wizard.OBDELIXClickOnceGenerator.Run(new string[] { "-Sign", manifestPath, "-CertFile", clickonceCertFile, "-Password", clickonceCertPwd });
						else
							Wizard.OBDELIXClickOnceGenerator.Run(new string[] { "-Sign", manifestPath, "-CertFile", clickonceCertFile, "-Password", clickonceCertPwd, "-TimeStampUri", timestampUri });
					}
					return;
				}
				catch (Exception ex)
				{
					// The inner exception's message is shown when there is one, otherwise the
					// exception's own.
					Exception ex1 = ex.InnerException != null ? ex.InnerException : ex;
					Utilities.MessageBox(
						this,
						FormStartPosition.CenterParent,
						ex1.Message,
						"ObroVik for Microsoft Office and .NET",
						MessageBoxExButtons.Ok,
						MessageBoxExIcon.Exclamation);
				}
				// mage
				if (int.Parse(Path.GetFileNameWithoutExtension(vsVersion)) >= 11)
				{
					// Reached only after the generator threw and the vsVersion check passed.
					// Path.GetFileNameWithoutExtension cuts the text after the last dot, so 11.0
					// parses as 11 and 10.0 as 10, which skips mage; a remainder that is not an
					// integer makes int.Parse throw out of this method. An empty mage path ends
					// the fallback.
					string mage = Utilities.GetLatestMageToolPath();
					if (!string.IsNullOrEmpty(mage))
					{
						// Here the certificate source is chosen by whether clickonceCertHash is
						// set, not by the certificate object; the hash goes in unquoted while
						// paths, password and URI pass through QuoteArgument.
						if (!string.IsNullOrEmpty(clickonceCertHash))
						{
							if (!string.IsNullOrEmpty(timestampUri))
								ProcessFile(mage, "-Sign " + QuoteArgument(manifestPath) + " -CertHash " + clickonceCertHash + " -TimeStampUri " + QuoteArgument(timestampUri));
							else
								ProcessFile(mage, "-Sign " + QuoteArgument(manifestPath) + " -CertHash " + clickonceCertHash);
						}
						else if (!string.IsNullOrEmpty(clickonceCertPwd))
						{
							if (!string.IsNullOrEmpty(timestampUri))
								ProcessFile(mage, "-Sign " + QuoteArgument(manifestPath) + " -CertFile " + QuoteArgument(clickonceCertFile) + " -Password " + QuoteArgument(clickonceCertPwd) + " -TimeStampUri " + QuoteArgument(timestampUri));
							else
								ProcessFile(mage, "-Sign " + QuoteArgument(manifestPath) + " -CertFile " + QuoteArgument(clickonceCertFile) + " -Password " + QuoteArgument(clickonceCertPwd));
						}
						else
						{
							if (!string.IsNullOrEmpty(timestampUri))
								ProcessFile(mage, "-Sign " + QuoteArgument(manifestPath) + " -CertFile " + QuoteArgument(clickonceCertFile) + " -TimeStampUri " + QuoteArgument(timestampUri));
							else
								ProcessFile(mage, "-Sign " + QuoteArgument(manifestPath) + " -CertFile " + QuoteArgument(clickonceCertFile));
						}
					}
				}
			}
		}

		/// <summary>
		/// Rewrites the deployment manifest so a compatibleFrameworks element sits right after the
		/// root's deployment child, replacing any existing one so repeated publishes don't stack
		/// copies. The file is loaded with XmlResolver set to null, so no external resources are
		/// fetched while parsing. It is always written back as indented UTF-8, even when no
		/// deployment child exists and nothing changed.
		/// </summary>
		private void AddCompatibleFrameworks(string deploymentManifestPath)
		{
			if (File.Exists(deploymentManifestPath))
			{
				// Deployment manifest
				XmlDocument xmlDoc = new XmlDocument();
				XmlTextReader xmlReader = null;
				try
				{
					xmlReader = new XmlTextReader(deploymentManifestPath);
					xmlReader.XmlResolver = null;
					xmlDoc.Load(xmlReader);
				}
				finally
				{
					if (xmlReader != null)
						xmlReader.Close();
				}

				// The indexer returns the root's first child element with that name; without a
				// deployment child nothing is inserted.
				XmlElement rootElement = xmlDoc.DocumentElement["deployment"];
				if (rootElement != null)
				{
					// remove previous element
					XmlElement element = xmlDoc.DocumentElement["compatibleFrameworks"];
					if (element != null)
					{
						xmlDoc.DocumentElement.RemoveChild(element);
						element = null;
					}

					// Create the 'compatibleFrameworks' element
					element = xmlDoc.CreateElement("compatibleFrameworks");
					// The element is created without a namespace, so the ClickOnce v2 namespace is
					// added as a plain xmlns attribute.
					XmlAttribute attribute = xmlDoc.CreateAttribute("xmlns");
					attribute.Value = "urn:schemas-microsoft-com:clickonce.v2";
					element.Attributes.Append(attribute);

					// Add sub-elements
					XmlElement childElement;
					// targetFramework values up to 0x30005 get three entries: 2.0 with the image
					// runtime version, then 4.0 Full and 4.0 Client pinned to 4.0.30319. Larger
					// values get only the two 4.0 entries, both with the image runtime version.
					if (this.targetFramework <= 0x30005u)
					{
						// NET 2.0
						childElement = xmlDoc.CreateElement("framework");

						attribute = xmlDoc.CreateAttribute("targetVersion");
						attribute.Value = "2.0";
						childElement.Attributes.Append(attribute);

						attribute = xmlDoc.CreateAttribute("supportedRuntime");
						// Every v is removed from imageRuntimeVersion, so v2.0.50727 is written as
						// 2.0.50727.
						attribute.Value = this.imageRuntimeVersion.Replace("v", string.Empty);
						childElement.Attributes.Append(attribute);
						element.AppendChild(childElement);

						// NET 4
						childElement = xmlDoc.CreateElement("framework");

						attribute = xmlDoc.CreateAttribute("targetVersion");
						attribute.Value = "4.0";
						childElement.Attributes.Append(attribute);

						attribute = xmlDoc.CreateAttribute("profile");
						attribute.Value = "Full";
						childElement.Attributes.Append(attribute);

						attribute = xmlDoc.CreateAttribute("supportedRuntime");
						attribute.Value = "4.0.30319";
						childElement.Attributes.Append(attribute);
						element.AppendChild(childElement);

						// NET 4 Client Profile
						childElement = xmlDoc.CreateElement("framework");

						attribute = xmlDoc.CreateAttribute("targetVersion");
						attribute.Value = "4.0";
						childElement.Attributes.Append(attribute);

						attribute = xmlDoc.CreateAttribute("profile");
						attribute.Value = "Client";
						childElement.Attributes.Append(attribute);

						attribute = xmlDoc.CreateAttribute("supportedRuntime");
						attribute.Value = "4.0.30319";
						childElement.Attributes.Append(attribute);
						element.AppendChild(childElement);
					}
					else
					{
						// NET 4 Full Profile
						childElement = xmlDoc.CreateElement("framework");

						attribute = xmlDoc.CreateAttribute("targetVersion");
						attribute.Value = "4.0";
						childElement.Attributes.Append(attribute);

						attribute = xmlDoc.CreateAttribute("profile");
						attribute.Value = "Full";
						childElement.Attributes.Append(attribute);

						attribute = xmlDoc.CreateAttribute("supportedRuntime");
						attribute.Value = this.imageRuntimeVersion.Replace("v", string.Empty);
						childElement.Attributes.Append(attribute);
						element.AppendChild(childElement);

						// NET 4 Client Profile
						childElement = xmlDoc.CreateElement("framework");

						attribute = xmlDoc.CreateAttribute("targetVersion");
						attribute.Value = "4.0";
						childElement.Attributes.Append(attribute);

						attribute = xmlDoc.CreateAttribute("profile");
						attribute.Value = "Client";
						childElement.Attributes.Append(attribute);

						attribute = xmlDoc.CreateAttribute("supportedRuntime");
						attribute.Value = this.imageRuntimeVersion.Replace("v", string.Empty);
						childElement.Attributes.Append(attribute);
						element.AppendChild(childElement);
					}

					// Insert the element into the XML document
					xmlDoc.DocumentElement.InsertAfter(element, rootElement);
				}
				// The writer overwrites the file the document was read from; the reader was closed
				// above, before the file is reopened here.
				XmlTextWriter xmlWriter = null;
				try
				{
					// Save the document to a file.
					xmlWriter = new XmlTextWriter(deploymentManifestPath, System.Text.Encoding.UTF8);
					xmlWriter.Formatting = Formatting.Indented;
					xmlDoc.WriteTo(xmlWriter);
					xmlWriter.Flush();
				}
				finally
				{
					if (xmlWriter != null)
						xmlWriter.Close();
				}
			}

		}

		/// <summary>
		/// Sets the version of the first preRequisite dependency in the application manifest from
		/// the image runtime version, so v4.0.30319 becomes 4.0.30319.0. The search stops at the
		/// first dependentAssembly whose dependencyType matches preRequisite, even if it has no
		/// version to set. The file is rewritten only when a version was actually changed.
		/// </summary>
		private void ChangeCLRVersion(string applicationManifestPath)
		{
			if (File.Exists(applicationManifestPath))
			{
				// Application manifest
				XmlDocument xmlDoc = new XmlDocument();
				XmlTextReader xmlReader = null;
				try
				{
					xmlReader = new XmlTextReader(applicationManifestPath);
					xmlReader.XmlResolver = null;
					xmlDoc.Load(xmlReader);
				}
				finally
				{
					if (xmlReader != null)
						xmlReader.Close();
				}
				bool bChanged = false;
				// GetElementsByTagName searches the whole document, so dependency elements at any
				// depth are considered.
				XmlNodeList ls = xmlDoc.GetElementsByTagName("dependency");
				if (ls != null && ls.Count > 0)
				{
					for (int i = 0; i < ls.Count; i++)
					{
						if (ls[i].HasChildNodes)
						{
							XmlElement dependentAssembly = ls[i]["dependentAssembly"];
							if (dependentAssembly != null && dependentAssembly.HasAttributes)
							{
								XmlAttribute dependencyType = dependentAssembly.Attributes["dependencyType"];
								if (dependencyType != null && Utilities.CompareOBDELIXStrings(dependencyType.Value, "preRequisite"))
								{
									if (dependentAssembly.HasChildNodes)
									{
										XmlElement assemblyIdentity = dependentAssembly["assemblyIdentity"];
										if (assemblyIdentity != null && assemblyIdentity.HasAttributes)
										{
											XmlAttribute version = assemblyIdentity.Attributes["version"];
											if (version != null)
											{
												version.Value = string.Concat(this.imageRuntimeVersion.Replace("v", string.Empty), ".0");
												bChanged = true;
											}
										}
									}
									break;
								}
							}
						}
					}
					if (bChanged)
					{
						XmlTextWriter xmlWriter = null;
						try
						{
							// Save the document to a file.
							xmlWriter = new XmlTextWriter(applicationManifestPath, System.Text.Encoding.UTF8);
							xmlWriter.Formatting = Formatting.Indented;
							xmlDoc.WriteTo(xmlWriter);
							xmlWriter.Flush();
						}
						finally
						{
							if (xmlWriter != null)
								xmlWriter.Close();
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates the .application deployment manifest in clickoncePublishDir, or updates it when
		/// it already exists, pointing it at the version folder's application manifest. It returns
		/// true only when the generator returns 0, the worker is not cancelled and signing was
		/// attempted. A nonzero result or a cancellation returns false without signing. Progress
		/// moves to 80 here and to 90 before signing.
		/// </summary>
		private bool UpdateDeploymentManifest(BackgroundWorker bwAsync,
			string appManifest,
			X509Certificate2 clickonceCertObject,
			string clickonceCertPwd,
			string clickonceCertFile,
			string clickonceCertHash,
			string processor,
			string clickonceUrl,
			string clickonceMinVer,
			string timestampUri,
			string vsVersion)
		{
			bwAsync.ReportProgress(80, "Updating deployment manifest...");
			// Computed once and passed as -SupportSHA256, so that setting follows the
			// certificate's signature algorithm.
			bool supportSHA256 = this.IsSHA256Supported(clickonceCertObject, clickonceCertPwd, clickonceCertFile, timestampUri);

			string dep = Path.Combine(this.clickoncePublishDir, DeploymentManifest + ".application");
			if (File.Exists(dep))
			{
				// -AppCodeBase is relative to the deployment manifest: version folder, backslash,
				// application manifest file name. Empty values are replaced before they reach the
				// generator: an empty ApplicationName falls back to DeploymentManifest, an empty
				// minimum version becomes none and an empty support URL becomes <empty>.
				if (0 == Wizard.OBDELIXClickOnceGenerator.Run(new string[]{"-Update", dep,
                                            "-AppManifest", appManifest,
                                            "-AppCodeBase", this.ClickOnceVersion + @"\" + this.ApplicationManifest + ".exe.manifest",
                                            "-ProviderUrl", clickonceUrl,
                                            "-Name", this.ApplicationName == string.Empty ? this.DeploymentManifest : this.ApplicationName,
                                            "-p", processor,
                                            "-Install", "true",
                                            "-Version", this.ClickOnceVersion,
											"-MinVersion", clickonceMinVer == string.Empty ? "none" : clickonceMinVer,
											"-Publisher", this.Publisher,
											"-SupportUrl", this.supportUrl == string.Empty ? "<empty>" : this.supportUrl,
											"-SupportSHA256", supportSHA256 ? "true" : "false",
											"-RunAfterInstalling", "yes"}))
				{
					// Cancellation is checked only after the generator finishes, so a cancel
					// leaves the just-written unsigned manifest in place.
					if (bwAsync.CancellationPending)
						return false;

					// compatibleFrameworks is added before signing, since editing the XML after
					// the signature would leave the signature out of date.
					if (this.targetFramework > 0)
						this.AddCompatibleFrameworks(dep);

					bwAsync.ReportProgress(90, "Signing deployment manifest...");
					// Sign the manifest(s)
					SignManifest(dep, clickonceCertObject, clickonceCertPwd, clickonceCertFile, clickonceCertHash, timestampUri, vsVersion);
					return true;
				}
			}
			else
			{
				// -New Deployment with -ToFile writes a fresh manifest at dep, with the same
				// settings as the update branch.
				if (0 == Wizard.OBDELIXClickOnceGenerator.Run(new string[]{"-New", "Deployment",
                                                "-AppManifest", appManifest,
                                                "-AppCodeBase", this.ClickOnceVersion + @"\" + this.ApplicationManifest + ".exe.manifest",
                                                "-ProviderUrl", clickonceUrl,
                                                "-ToFile", dep,
                                                "-Name", this.ApplicationName == string.Empty ? this.DeploymentManifest : this.ApplicationName,
                                                "-p", clickonceProcessor,
                                                "-Install", "true",
                                                "-Version", this.ClickOnceVersion,
												"-MinVersion", clickonceMinVer == string.Empty ? "none" : clickonceMinVer,
												"-Publisher", this.Publisher,
												"-SupportUrl", this.supportUrl == string.Empty ? "<empty>" : this.supportUrl,
												"-SupportSHA256", supportSHA256 ? "true" : "false",
												"-RunAfterInstalling", "yes"}))
				{
					if (bwAsync.CancellationPending)
						return false;

					if (this.targetFramework > 0)
						this.AddCompatibleFrameworks(dep);

					bwAsync.ReportProgress(90, "Signing deployment manifest...");
					// Sign the manifest(s)
					SignManifest(dep, clickonceCertObject, clickonceCertPwd, clickonceCertFile, clickonceCertHash, timestampUri, vsVersion);
					return true;
				}
			}
			return false;
		}

		#region UI events
		/// <summary>
		/// Checks the inputs, resolves the signing certificate, then runs the publish on
		/// clickoncePublishWorker while a modal progress form blocks this handler. The DialogResult
		/// set by clickoncePublishWorkerCompleted decides whether the file list is reloaded or a
		/// stored exception is rethrown. Every failure, including that rethrow, ends in the outer
		/// catch's message box. The finally block tears down the progress form and refreshes the
		/// publish button.
		/// </summary>
		private void btnPublish_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (Publisher == string.Empty)
				{
					Utilities.MessageBox(this,
						FormStartPosition.CenterParent,
						"Please set the 'AssemblyCompany' attribute in the AssemblyInfo file of the project.",
						"ObroVik for Microsoft Office and .NET",
						MessageBoxExButtons.Ok,
						MessageBoxExIcon.Warning);
					return;
				}
				if (this.ApplicationName == string.Empty)
				{
					Utilities.MessageBox(this,
						FormStartPosition.CenterParent,
						"Please set the 'AssemblyProduct' attribute in the AssemblyInfo file of the project.",
						"ObroVik for Microsoft Office and .NET",
						MessageBoxExButtons.Ok,
						MessageBoxExIcon.Warning);
					return;
				}

				// An empty certificate box skips this block and leaves clickonceCertObject and
				// clickonceCertHash as they were.
				string clickonceCertFile = this.clickonceCertFileText.Text.Trim();
				if (!string.IsNullOrEmpty(clickonceCertFile))
				{
					// Text in certificate-store format is looked up in the Windows store; the
					// found certificate, store name and hash are kept for signing by hash.
					if (this.IsCertificateStoreFormat(clickonceCertFile))
					{
						StoreName name;
						X509Certificate2 cert = this.GetCertificateByDescription(clickonceCertFile, out name);
						if (cert == null)
						{
							Utilities.MessageBox(this,
								FormStartPosition.CenterParent,
								"The certificate doesn't exist in the Windows Store.",
								"ObroVik for Microsoft Office and .NET",
								MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
							return;
						}
						else
						{
							this.clickonceCertObject = cert;
							this.clickonceCertStoreName = name.ToString();
							this.clickonceCertHash = this.clickonceCertObject.GetCertHashString();
						}
					}
					else
					{
						if (!File.Exists(clickonceCertFile))
						{
							Utilities.MessageBox(this,
								FormStartPosition.CenterParent,
								"The certificate file is not found.",
								"ObroVik for Microsoft Office and .NET",
								MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
							return;
						}
						else
						{
							// A certificate file clears the stored object and hash, so
							// SignManifest takes its file branches and IsSHA256Supported loads the
							// file.
							this.clickonceCertObject = null;
							this.clickonceCertHash = string.Empty;
						}
					}
				}

				// The loader manifest sits in the project's Loader folder; if it exists and
				// IsAdminPrivileges reports true for it, publishing stops with the per-machine
				// message.
				string dll = Path.Combine(Path.GetDirectoryName(project.FullName), "Loader");
				dll = Path.Combine(dll, "adxloader.dll.manifest");
				if (File.Exists(dll)
					&& this.IsAdminPrivileges(dll))
				{
					Utilities.MessageBox(this,
						FormStartPosition.CenterParent,
						"ClickOnce installer doesn't support per-machine installation. Please\n"
						+ "set the RegisterForAllUsers property to false and rebuild the add-in.",
						"ObroVik for Microsoft Office and .NET",
						MessageBoxExButtons.Ok,
						MessageBoxExIcon.Exclamation);
					return;
				}

				string clickonceUrl = this.clickonceUrlText.Text.Trim();
				try
				{
					// The Uri is built only to validate the text: a relative or malformed URL
					// throws, and its message is shown instead of publishing.
					new Uri(clickonceUrl);
				}
				catch (System.Exception ex)
				{
					Utilities.MessageBox(this,
						FormStartPosition.CenterParent,
						ex.Message,
						"ObroVik for Microsoft Office and .NET",
						MessageBoxExButtons.Ok,
						MessageBoxExIcon.Exclamation);
					return;
				}

				this.clickoncePublishWorker = new BackgroundWorker();
				this.clickoncePublishWorker.WorkerReportsProgress = true;
				this.clickoncePublishWorker.WorkerSupportsCancellation = true;
				this.clickoncePublishWorker.ProgressChanged += new ProgressChangedEventHandler(this.clickoncePublishProgressChanged);
				this.clickoncePublishWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.clickoncePublishWorkerCompleted);
				this.clickoncePublishWorker.DoWork += new DoWorkEventHandler(this.clickoncePublishWorkerDoWork);
				// Each value the worker needs is copied here on the UI thread, including a copy of
				// dsFiles, so the background code reads this snapshot instead of the form's
				// controls and table.
				ClickOnceWorkerParams param = new ClickOnceWorkerParams();
				param.dsFiles = this.dsFiles.Copy();
				param.clickonceUrlText = this.clickonceUrlText.Text.Trim();
				param.clickonceCertPwdText = this.clickonceCertPwdText.Text.Trim();
				param.clickonceCertFileText = this.clickonceCertFileText.Text.Trim();
				param.clickonceCertHash = this.clickonceCertHash;
				param.sha1 = this.clickonceSHA1.Checked;
				param.sha256 = this.clickonceSHA256.Checked;
				param.timestampUri = this.timestampText.Text.Trim();
				param.timestampSHA256Uri = this.timestampSHA256Text.Text.Trim();
				param.processor = this.clickonceProcessor;
				param.permissions = this.cmbPermissions.Text;
				param.clickonceMinVerText = this.clickonceMinVerText.Text.Trim();
				param.culture = this.clickonceCultureText.Text.Trim();
				param.clickonceCertObject = this.clickonceCertObject;
				param.clickonceCertStoreName = this.clickonceCertStoreName;
				// When no general timestamp URI is set, the SHA-256 one is passed instead.
				// IsSHA256Supported may load the certificate file here, and a load failure ends in
				// the outer catch before the worker starts.
				param.supportSHA256 = this.IsSHA256Supported(this.clickonceCertObject, param.clickonceCertPwdText, param.clickonceCertFileText,
					string.IsNullOrEmpty(param.timestampUri) ? param.timestampSHA256Uri : param.timestampUri);
				param.vsVersion = this.dteVersion;
				// Reset so an exception from a previous run is not rethrown after this one.
				this.clickoncePublishException = null;
				this.progressForm = new PublishProgressForm(this.clickoncePublishWorker);
				this.progressBar = this.progressForm.Progress;
				this.progressLabel = this.progressForm.ProgressLabel;
				this.progressBar.Value = 0;
				this.progressBar.Maximum = 100;
				this.progressLabel.Text = "";
				// The worker starts before ShowDialog; progress events are handled on the UI
				// thread once the modal loop runs. ShowDialog returns after
				// clickoncePublishWorkerCompleted sets DialogResult and closes the form.
				this.clickoncePublishWorker.RunWorkerAsync(param);
				DialogResult dlgRes = this.progressForm.ShowDialog(this);
				if (dlgRes == DialogResult.OK)
				{
					// updating is true only while the file list is reloaded and the success
					// message is shown, and is reset in finally even if either throws.
					this.updating = true;
					try
					{
						string appManifest = Path.Combine(this.clickoncePublishDir, this.ClickOnceVersion);
						appManifest = Path.Combine(appManifest, this.ApplicationManifest + ".exe.manifest");

						this.ReloadApplicationManifest(appManifest);
						Utilities.MessageBox(this,
							FormStartPosition.CenterParent,
							"The '" + this.ApplicationName + "' project has been published successfully.",
							"ObroVik for Microsoft Office and .NET",
							MessageBoxExButtons.Ok,
							MessageBoxExIcon.Information);
					}
					finally
					{
						this.updating = false;
					}
				}
				else if (this.clickoncePublishException != null)
					throw this.clickoncePublishException;

			}
			catch (Exception ex)
			{
				Utilities.MessageBox(this,
					FormStartPosition.CenterParent,
					ex.Message,
					ex.Source,
					MessageBoxExButtons.Ok,
					MessageBoxExIcon.Error);
			}
			finally
			{
				// The references are nulled after Dispose so clickoncePublishProgressChanged and
				// clickoncePublishWorkerCompleted ignore the form if they run late.
				if (this.progressForm != null)
				{
					this.progressForm.Dispose();
					this.progressForm = null;
					this.progressBar = null;
					this.progressLabel = null;
				}
				this.UpdatePublishButton();
			}

		}
		/// <summary>
		/// Runs on the UI thread, where the worker was created; events arriving after the progress
		/// form is torn down are dropped. Update repaints the form at once.
		/// </summary>
		private void clickoncePublishProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (this.progressForm == null || progressBar == null || progressLabel == null)
				return;
			this.progressBar.Value = e.ProgressPercentage;
			if (e.UserState is string)
				this.progressLabel.Text = (string)e.UserState;
			this.progressForm.Update();
		}
		/// <summary>
		/// Returns true only when the certificate's signature algorithm OID equals one of the four
		/// listed strings. Without a certificate object, the certificate is loaded from
		/// clickonceCertFile, with the password when one is given, and a load failure throws to the
		/// caller. If reading SignatureAlgorithm throws or yields an empty value, the result of
		/// GetFormat is compared instead.
		/// </summary>
		private bool IsSHA256Supported(X509Certificate2 clickonceCertObject, string clickonceCertPwd, string clickonceCertFile, string timestampUri)
		{
			bool ret = false;

			X509Certificate2 cert = clickonceCertObject;
			if (cert == null)
			{
				if (string.IsNullOrEmpty(clickonceCertPwd))
					cert = new X509Certificate2(clickonceCertFile);
				else
					cert = new X509Certificate2(clickonceCertFile, clickonceCertPwd);
			}

			string oid = "";
			try
			{
				oid = cert.SignatureAlgorithm.Value;
			}
			catch
			{
			}

			if (string.IsNullOrEmpty(oid))
				oid = cert.GetFormat();

			if (!string.IsNullOrEmpty(oid))
			{
				if (oid.Equals("1.2.840.113549.1.1.11", StringComparison.Ordinal)
					|| oid.Equals("1.2.840.113549.1.1.12", StringComparison.Ordinal)
					|| oid.Equals("1.2.840.113549.1.1.13", StringComparison.Ordinal)
					|| oid.Equals("1.2.840.113549.1.1.14", StringComparison.Ordinal))
					ret = true;
			}

			return ret;
		}
		/// <summary>
		/// Maps the worker's outcome to the progress form's DialogResult, which ShowDialog in
		/// btnPublish_Click returns. The result is OK only when the run was not cancelled and no
		/// exception is stored, otherwise Cancel. A worker error is wrapped in a new Exception
		/// carrying only its message, unless an exception was already stored, which is kept.
		/// </summary>
		private void clickoncePublishWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				if (e.Error != null && this.clickoncePublishException == null)
					this.clickoncePublishException = new Exception(e.Error.Message);
				if (!e.Cancelled && this.clickoncePublishException == null)
				{
					if (this.progressForm != null)
						this.progressForm.DialogResult = DialogResult.OK;
				}
				else
				{
					if (this.progressForm != null)
						this.progressForm.DialogResult = DialogResult.Cancel;
				}
			}
			finally
			{
				if (this.progressForm != null)
				{
					// CanClose is set and Close called in finally, so the modal dialog ends even
					// if setting DialogResult throws.
					this.progressForm.CanClose = true;
					this.progressForm.Close();
				}
			}
		}

		#endregion
	}
	#endregion
}
