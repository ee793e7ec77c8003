/*
 * Writes product settings from this form into three shipped programs: the downloader, the "sc.exe"
 * bootstrapper and the updater. Native executables are edited in place. VersionResource,
 * ManifestResource, IconDirectoryResource and StringResource each load from or save to
 * binFilePath, so every SaveTo is another write to the same file. Managed builds instead rewrite a
 * .resources file extracted under tempDir. Every entry is streamed through a ResourceReader into
 * "temp.resources", which then replaces the original. Values come from the form's text boxes,
 * fields such as msiVersion and elevation, and the shared msiPreferences object. Both rewriting
 * methods use the same temp file name, so one must finish its swap before the other runs on the
 * same tempDir.
 */
using ObroVik.MSI;
using ObroVik.MSI.Bootstrapper;
using ObroVik.Wizard.Publish;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using File = System.IO.File;

namespace ObroVik.Projects.Common {
	public partial class WebPublicationForm : Form, IApplicationContext
	{
		/// <summary>
		/// Writes the product details into the downloader. With the unmanaged downloader it edits
		/// the Win32 resources of binFilePath in place. Otherwise it rewrites the extracted
		/// "ObroVik.Bootstrapper.Resources.resources" file under tempDir. The prerequisites path,
		/// certificate, hash flags and timestamp URIs are taken but not read here.
		/// </summary>
		private void UpdateBootstraperResources(string tempDir, string binFilePath, string installationUrl, string prerequisitesPath, X509Certificate2 certificate, bool sha1, bool sha256, string timestampUri, string timestampUriSHA256, string appID) {
			// Composed once and used by whichever branch runs, as string slot IDS_SUPPORTED_APPS
			// or as the "SupportedApplications" entry.
			string supportedApplications = this.ComposeSupportedApplicationString();
			// The flag picks the storage form: Win32 resources inside binFilePath, or a managed
			// resources file under tempDir.
			if (this.useUnmanagedDownloader) {
				VersionResource versionResource = new VersionResource();
				versionResource.Language = ResourceUtil.NEUTRALLANGID;
				// Loads the file's existing language-neutral version resource, so the edits below
				// apply to it and are written back at the SaveTo further down.
				versionResource.LoadFrom(binFilePath);
				// The binary version field gets msiVersion unchanged; only the string-table copy
				// below is padded to four parts.
				versionResource.ProductVersion = this.msiVersion;
				StringFileInfo stringFileInfo1 = (StringFileInfo)versionResource["StringFileInfo"];
				stringFileInfo1["CompanyName"] = this.msiProductAuthorText.Text;
				stringFileInfo1["FileDescription"] = this.msiProductNameText.Text + " Downloader Application";
				stringFileInfo1["ProductName"] = this.msiProductNameText.Text;
				stringFileInfo1["LegalCopyright"] = "© " + this.msiProductAuthorText.Text + ". All rights reserved.";
				stringFileInfo1["OriginalFilename"] = this.downloaderFileName;
				stringFileInfo1["InternalName"] = this.downloaderFileName;
				string str = this.msiVersion;
				if (str.Contains("."))
				{
					int num = str.Split('.').Length;
					for (int index = 4 - num; index-- > 0;)
						str += ".0";
				}
				stringFileInfo1["ProductVersion"] = str;
				// Saved before the loop, so a failure in the manifest step below still leaves the
				// new version info in the file.
				versionResource.SaveTo(binFilePath);
				
				// Array order is processing order. The manifest entry comes before both icon
				// entries, so a manifest failure stops the method before any icon is written.
				// String ids are only collected in the loop and are written after it.
				InstallerResourceIDs[] idArray = new InstallerResourceIDs[]
				{
				InstallerResourceIDs.IDS_COMPONENT_ID,
				InstallerResourceIDs.IDS_INSTALLATION_URL,
				InstallerResourceIDs.IDR_SETUP_COMPLETE,
				InstallerResourceIDs.IDS_LANGUAGE,
				InstallerResourceIDs.IDS_PRIVILEGES,
				InstallerResourceIDs.IDS_PRODUCT,
				InstallerResourceIDs.IDS_PRODUCT_CODE,
				InstallerResourceIDs.IDR_MANIFEST_ID,
				InstallerResourceIDs.IDS_PROGRESS_LABEL,
				InstallerResourceIDs.IDS_PROJECT_NAME,
				InstallerResourceIDs.IDS_SUPPORTED_APPS,
				InstallerResourceIDs.IDS_TITLE,
				InstallerResourceIDs.IDS_VERSION,
				InstallerResourceIDs.IDS_VISIBLE,
				InstallerResourceIDs.IDI_APP_ICON,
				InstallerResourceIDs.IDI_SMALL_ICON,
				InstallerResourceIDs.IDS_CANCEL_TEXT,
				InstallerResourceIDs.IDS_REGISTER_UPDATER,
				InstallerResourceIDs.IDS_APP_ID,
				InstallerResourceIDs.IDS_UPDATER_AUTO_DOWNLOAD,
				InstallerResourceIDs.IDS_ADDITIONAL_URLS,
				InstallerResourceIDs.IDS_DYNAMIC_URL,
				InstallerResourceIDs.IDS_DYNAMIC_URL_PREFIX,
				InstallerResourceIDs.IDS_DYNAMIC_URL_PATH,
				InstallerResourceIDs.IDS_DYNAMIC_URL_PERIOD,
				InstallerResourceIDs.IDS_DYNAMIC_URL_SUFFIX,
				InstallerResourceIDs.IDS_WRITE_TO_SYSLOG,
				InstallerResourceIDs.IDS_SILENT_UPDATES,
				InstallerResourceIDs.IDS_REMOVE_PREV_VERSIONS,
				InstallerResourceIDs.IDS_QUIET_UPDATE_MODE,
				InstallerResourceIDs.IDS_SHOW_RUNNING_APP_DIALOG_BUTTONS,
				InstallerResourceIDs.IDS_SHOW_CUSTOM_ERROR_MESSAGE,
				InstallerResourceIDs.IDS_CUSTOM_ERROR_MESSAGE,
				InstallerResourceIDs.IDS_CUSTOM_ERROR_URL
				};
				// Win32 string tables are stored in blocks of 16 strings. Ids that share a block
				// are gathered into one StringResource, keyed by block id, so each block is saved
				// once after the loop.
				Dictionary<ushort, StringResource> dictionary = new Dictionary<ushort, StringResource>();
				foreach (InstallerResourceIDs installerResourceIds in idArray)
				{
					// Both icon ids read the same icon file, so the same image is saved under two
					// resource names.
					if (installerResourceIds == InstallerResourceIDs.IDI_APP_ICON || installerResourceIds == InstallerResourceIDs.IDI_SMALL_ICON)
					{
						string fileName = this.msiIconFileText.Text.Trim();
						// A blank icon path skips both icon ids, and the file keeps whatever icons
						// it already had.
						if (!string.IsNullOrEmpty(fileName))
						{
							IconDirectoryResource directoryResource = new IconDirectoryResource(new IconFile(fileName));
							directoryResource.Language = ResourceUtil.NEUTRALLANGID;
							directoryResource.Name = new ResourceId((uint)installerResourceIds);
							directoryResource.SaveTo(binFilePath);
						}
					}
					else if (installerResourceIds == InstallerResourceIDs.IDR_MANIFEST_ID)
					{
						// Reloads the manifest from binFilePath, which by now holds the version
						// info saved above.
						ManifestResource manifestResource = new ManifestResource();
						manifestResource.LoadFrom(binFilePath);
						XmlDocument manifest = manifestResource.Manifest;
						XmlNamespaceManager nsmgr = new XmlNamespaceManager(manifest.NameTable);
						nsmgr.AddNamespace("v1", "urn:schemas-microsoft-com:asm.v1");
						nsmgr.AddNamespace("v3", "urn:schemas-microsoft-com:asm.v3");
						// The path requires assembly (asm.v1 namespace) > trustInfo > security >
						// requestedPrivileges > requestedExecutionLevel (asm.v3 namespace). A
						// manifest that declares these elements under other namespaces will not
						// match.
						XmlNode xmlNode = manifest.SelectSingleNode("//v1:assembly/v3:trustInfo/v3:security/v3:requestedPrivileges/v3:requestedExecutionLevel", nsmgr);
						// With no such element the method throws. The version resource is already
						// saved, but the icons and string blocks are not.
						if (xmlNode == null)
							throw new XmlException("Can't find the 'requestedExecutionLevel' element the the downloader manifest.");
						XmlAttribute attribute = xmlNode.Attributes["level"];
						// A missing "level" attribute is created, so the value is always set.
						if (attribute == null)
						{
							attribute = manifest.CreateAttribute("level");
							xmlNode.Attributes.Append(attribute);
						}
						// Same elevation flag as IDS_PRIVILEGES below, so the manifest level and
						// the privileges string stay in step: requireAdministrator goes with
						// "administrator", asInvoker with "user".
						attribute.Value = this.elevation ? "requireAdministrator" : "asInvoker";
						manifestResource.SaveTo(binFilePath);
					}
					else
					{
						// GetBlockId maps a string id to its 16-string block. Several installer
						// ids fall in the same block and share one entry.
						ushort blockId = StringResource.GetBlockId((int)installerResourceIds);
						StringResource stringResource;
						if (dictionary.ContainsKey(blockId))
							stringResource = dictionary[blockId];
						else
							stringResource = (StringResource)null;
						if (stringResource == null)
						{
							// A block is created empty and is not loaded from the file. Only the
							// slots written in this loop end up in the saved block.
							stringResource = new StringResource();
							stringResource.Language = ResourceUtil.NEUTRALLANGID;
							stringResource.Name = new ResourceId((uint)blockId);
							dictionary.Add(blockId, stringResource);
						}
						// Each case writes one slot at a fixed numeric string id and moves on to
						// the next installer id. Flags are stored as the text "true" or "false".
						switch (installerResourceIds)
						{
							case InstallerResourceIDs.IDS_COMPONENT_ID:
								stringResource[(ushort)132] = this.componentId;
								continue;
							case InstallerResourceIDs.IDS_INSTALLATION_URL:
								stringResource[(ushort)133] = installationUrl;
								continue;
							case InstallerResourceIDs.IDS_ADDITIONAL_URLS:
								stringResource[(ushort)149] = this.msiPreferences.supportedAdditionalURLs;
								continue;
							case InstallerResourceIDs.IDS_LANGUAGE:
								stringResource[(ushort)134] = this.msiLanguage.ToString();
								continue;
							case InstallerResourceIDs.IDS_PRIVILEGES:
								stringResource[(ushort)135] = this.elevation ? "administrator" : "user";
								continue;
							case InstallerResourceIDs.IDS_PRODUCT:
								stringResource[(ushort)136] = this.msiProductNameText.Text;
								continue;
							case InstallerResourceIDs.IDS_PRODUCT_CODE:
								stringResource[(ushort)137] = this.msiProductCodeText.Text;
								continue;
							case InstallerResourceIDs.IDS_PROGRESS_LABEL:
								// An empty progress text is stored as the literal "<Empty>", not
								// as an empty string. The custom error message, error URL and
								// cancel text below follow the same rule.
								if (string.IsNullOrEmpty(this.msiPreferences.downloaderProgressText))
								{
									stringResource[(ushort)138] = "<Empty>";
									continue;
								}
								stringResource[(ushort)138] = this.msiPreferences.downloaderProgressText;
								continue;
							case InstallerResourceIDs.IDS_SHOW_CUSTOM_ERROR_MESSAGE:
								// The flag follows from whether a message exists. A message "x"
								// gives "true" here and the text "x" in slot 162; no message gives
								// "false" here and "<Empty>" in 162.
								stringResource[(ushort)161] = string.IsNullOrEmpty(this.msiPreferences.downloaderErrorMessage) ? "false" : "true";
								continue;
							case InstallerResourceIDs.IDS_CUSTOM_ERROR_MESSAGE:
								if (string.IsNullOrEmpty(this.msiPreferences.downloaderErrorMessage))
								{
									stringResource[(ushort)162] = "<Empty>";
									continue;
								}
								stringResource[(ushort)162] = this.msiPreferences.downloaderErrorMessage;
								continue;
							case InstallerResourceIDs.IDS_CUSTOM_ERROR_URL:
								if (string.IsNullOrEmpty(this.msiPreferences.downloaderErrorUrl))
								{
									stringResource[(ushort)163] = "<Empty>";
									continue;
								}
								stringResource[(ushort)163] = this.msiPreferences.downloaderErrorUrl;
								continue;
							case InstallerResourceIDs.IDS_PROJECT_NAME:
								stringResource[(ushort)139] = this.project.Name;
								continue;
							case InstallerResourceIDs.IDS_SUPPORTED_APPS:
								stringResource[(ushort)140] = supportedApplications;
								continue;
							case InstallerResourceIDs.IDS_TITLE:
								// With no downloader title set, the title falls back to the
								// product name.
								if (string.IsNullOrEmpty(this.msiPreferences.downloaderTitle))
								{
									stringResource[(ushort)141] = this.msiProductNameText.Text;
									continue;
								}
								stringResource[(ushort)141] = this.msiPreferences.downloaderTitle;
								continue;
							case InstallerResourceIDs.IDS_VERSION:
								stringResource[(ushort)142] = this.msiVersion;
								continue;
							case InstallerResourceIDs.IDS_VISIBLE:
								stringResource[(ushort)143] = this.msiPreferences.showDownloaderWindow ? "true" : "false";
								continue;
							case InstallerResourceIDs.IDS_CANCEL_TEXT:
								if (!string.IsNullOrEmpty(this.cancelText))
								{
									stringResource[(ushort)144] = this.cancelText;
									continue;
								}
								stringResource[(ushort)144] = "<Empty>";
								continue;
							case InstallerResourceIDs.IDS_REGISTER_UPDATER:
								// All three of auEnable, auCheckEvery and auRunOnWindowsStart must
								// be set for "true". With elevation, silent update mode must also
								// be off. For example, all three on with silent mode on gives
								// "false" when elevated and "true" when not.
								if (this.elevation)
								{
									stringResource[(ushort)146] = this.msiPreferences.auEnable && this.msiPreferences.auCheckEvery && this.msiPreferences.auRunOnWindowsStart && !this.msiPreferences.auSilentUpdateMode ? "true" : "false";
									continue;
								}
								stringResource[(ushort)146] = this.msiPreferences.auEnable && this.msiPreferences.auCheckEvery && this.msiPreferences.auRunOnWindowsStart ? "true" : "false";
								continue;
							case InstallerResourceIDs.IDS_APP_ID:
								stringResource[(ushort)147] = appID;
								continue;
							case InstallerResourceIDs.IDS_UPDATER_AUTO_DOWNLOAD:
								stringResource[(ushort)148] = this.msiPreferences.updaterAutoDownload ? "true" : "false";
								continue;
							case InstallerResourceIDs.IDS_DYNAMIC_URL:
								stringResource[(ushort)151] = this.msiPreferences.enableDynamicURL ? "true" : "false";
								continue;
							case InstallerResourceIDs.IDS_DYNAMIC_URL_PREFIX:
								stringResource[(ushort)152] = this.msiPreferences.dynamicURLPrefix;
								continue;
							case InstallerResourceIDs.IDS_DYNAMIC_URL_SUFFIX:
								stringResource[(ushort)155] = this.msiPreferences.dynamicURLSuffix;
								continue;
							case InstallerResourceIDs.IDS_DYNAMIC_URL_PATH:
								stringResource[(ushort)153] = this.msiPreferences.dynamicURLPath;
								continue;
							case InstallerResourceIDs.IDS_DYNAMIC_URL_PERIOD:
								stringResource[(ushort)154] = this.msiPreferences.dynamicURLPeriod;
								continue;
							case InstallerResourceIDs.IDS_WRITE_TO_SYSLOG:
								// Logging to syslog is "true" only when silent update mode is also
								// on. The updater's "WriteToSysLog" entry uses the same rule.
								stringResource[(ushort)156] = this.msiPreferences.auWriteToSysLog && this.msiPreferences.auSilentUpdateMode ? "true" : "false";
								continue;
							case InstallerResourceIDs.IDS_SILENT_UPDATES:
								stringResource[(ushort)157] = this.msiPreferences.auSilentUpdateMode ? "true" : "false";
								continue;
							case InstallerResourceIDs.IDS_REMOVE_PREV_VERSIONS:
								stringResource[(ushort)158] = this.msiPreferences.removePrevVersions ? "true" : "false";
								continue;
							case InstallerResourceIDs.IDS_QUIET_UPDATE_MODE:
								stringResource[(ushort)159] = this.msiPreferences.auQuietUpdateMode ? "true" : "false";
								continue;
							case InstallerResourceIDs.IDS_SHOW_RUNNING_APP_DIALOG_BUTTONS:
								// An empty button setting falls back to SRAButton_YesOnCancel.
								if (!string.IsNullOrEmpty(this.msiPreferences.showRunningApplicationsDialogButtons))
									stringResource[(ushort)160] = this.msiPreferences.showRunningApplicationsDialogButtons;
								else
									stringResource[(ushort)160] = SRAButton_YesOnCancel;
								continue;
							// IDR_SETUP_COMPLETE has no case and lands here. Its only effect is
							// that its block exists in the dictionary.
							default:
								continue;
						}
					}
				}
				// Writes each collected block into binFilePath, one SaveTo per block.
				foreach (KeyValuePair<ushort, StringResource> keyValuePair in dictionary)
					keyValuePair.Value.SaveTo(binFilePath);
			}
			else {
				IResourceReader resourceReader = (IResourceReader)null;
				IResourceWriter resourceWriter = (IResourceWriter)null;
				// The extracted managed resources file to be replaced, plus the scratch file that
				// is written first.
				string path = Path.Combine(tempDir, "ObroVik.Bootstrapper.Resources.resources");
				string str = Path.Combine(tempDir, "temp.resources");
				// The finally closes the reader and writer before the swap below. The
				// ResourceWriter writes its output when closed, and the original file must not
				// stay open while it is deleted.
				try {
					resourceReader = (IResourceReader)new ResourceReader(path);
					IDictionaryEnumerator enumerator = resourceReader.GetEnumerator();
					resourceWriter = (IResourceWriter)new ResourceWriter(str);
					enumerator.Reset();
					// Every existing entry is visited, but only keys matched below are written to
					// the new file. Any other key is left out and is gone after the swap.
					while (enumerator.MoveNext()) {
						// Keys are matched with Utilities.CompareOBDELIXStrings, in this order,
						// and only the first match is used.
						if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "Title"))
						{
							resourceWriter.AddResource((string)enumerator.Key, (object)this.msiProductNameText.Text);
						}
						else
						{
							if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "ProgressLabel")) {
								// The progress label is always written empty, whatever the
								// preferences hold.
								resourceWriter.AddResource((string)enumerator.Key, (object)string.Empty);
								continue;
							}
							
							if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "CancelButton"))
							{
								// An empty cancel text writes nothing, so the "CancelButton" entry
								// is dropped from the new file.
								if (!string.IsNullOrEmpty(this.cancelText))
									resourceWriter.AddResource((string)enumerator.Key, (object)this.cancelText);
							}
							else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "InstallationUrl"))
							{
								resourceWriter.AddResource((string)enumerator.Key, (object)installationUrl);
							}
							else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "ProjectName"))
							{
								resourceWriter.AddResource((string)enumerator.Key, (object)this.project.Name);
							}
							else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "Product"))
							{
								resourceWriter.AddResource((string)enumerator.Key, (object)this.msiProductNameText.Text);
							}
							else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "ProductCode"))
							{
								resourceWriter.AddResource((string)enumerator.Key, (object)this.msiProductCodeText.Text);
							}
							else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "Privileges"))
							{
								resourceWriter.AddResource((string)enumerator.Key, (object)(this.elevation ? "administrator" : "user"));
							}
							else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "Language"))
							{
								resourceWriter.AddResource((string)enumerator.Key, (object)this.msiLanguage.ToString());
							}
							else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "Version"))
							{
								resourceWriter.AddResource((string)enumerator.Key, (object)this.msiVersion);
							}
							else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "ComponentId"))
							{
								resourceWriter.AddResource((string)enumerator.Key, (object)this.componentId);
							}
							else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "AppIcon"))
							{
								// The icon path is used untrimmed. A blank path writes nothing,
								// which drops "AppIcon" from the new file.
								string iconFile = this.msiIconFileText.Text;
								if (!string.IsNullOrEmpty(iconFile))
								{
									FileStream fileStream = (FileStream)null;
									try
									{
										fileStream = new FileStream(iconFile, FileMode.Open, FileAccess.Read);
										// The whole icon file is read into one buffer and stored
										// as a byte-array resource.
										byte[] buffer = new byte[fileStream.Length];
										fileStream.Read(buffer, 0, (int)fileStream.Length);
										resourceWriter.AddResource((string)enumerator.Key, (object)buffer);
									}
									finally
									{
										// The stream is closed even if the read or AddResource
										// throws.
										if (fileStream != null)
										{
											fileStream.Close();
											fileStream.Dispose();
										}
									}
								}
							}
							else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "SupportedApplications"))
							{
								resourceWriter.AddResource((string)enumerator.Key, (object)supportedApplications);
							}
							else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "Visible"))
							{
								resourceWriter.AddResource((string)enumerator.Key, (object)(this.msiPreferences.showDownloaderWindow ? "true" : "false"));
							}
							else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "ShowRunningApplicationsWarning"))
							{
								resourceWriter.AddResource((string)enumerator.Key, (object)(this.msiPreferences.showRunningApplicationsWarning ? "true" : "false"));
							}
						}
					}
				}
				finally
				{
					if (resourceReader != null)
						resourceReader.Close();
					if (resourceWriter != null)
						resourceWriter.Close();
				}
				// The original file is replaced only if the scratch file exists. If the delete
				// leaves the original in place, the move is skipped and "temp.resources" stays in
				// tempDir.
				if (File.Exists(str)) {
					File.Delete(path);
					if (!File.Exists(path))
						File.Move(str, path);
				}
			}
		}

		/// <summary>
		/// Stamps the "sc.exe" bootstrapper's version info and manifest, and only for the unmanaged
		/// downloader; otherwise it does nothing. It repeats the downloader's version steps with
		/// fixed names, and it never touches icons or strings.
		/// </summary>
		private void UpdateSCResources(string binFilePath) {
			if (this.useUnmanagedDownloader) {
				VersionResource versionResource = new VersionResource();
				versionResource.Language = ResourceUtil.NEUTRALLANGID;
				versionResource.LoadFrom(binFilePath);
				versionResource.ProductVersion = this.msiVersion;
				StringFileInfo stringFileInfo1 = (StringFileInfo)versionResource["StringFileInfo"];
				stringFileInfo1["CompanyName"] = this.msiProductAuthorText.Text;
				stringFileInfo1["FileDescription"] = "Bootstrapper Application";
				stringFileInfo1["ProductName"] = this.msiProductNameText.Text;
				stringFileInfo1["LegalCopyright"] = "© " + this.msiProductAuthorText.Text + ". All rights reserved.";
				stringFileInfo1["OriginalFilename"] = "sc.exe";
				stringFileInfo1["InternalName"] = "sc.exe";
				string str = this.msiVersion;
				if (str.Contains("."))
				{
					int num = str.Split('.').Length;
					for (int index = 4 - num; index-- > 0;)
						str += ".0";
				}
				stringFileInfo1["ProductVersion"] = str;
				versionResource.SaveTo(binFilePath);
				// The manifest is loaded after the version save, so it reads the file as already
				// updated.
				ManifestResource manifestResource = new ManifestResource();
				manifestResource.LoadFrom(binFilePath);
				XmlDocument manifest = manifestResource.Manifest;
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(manifest.NameTable);
				nsmgr.AddNamespace("v1", "urn:schemas-microsoft-com:asm.v1");
				nsmgr.AddNamespace("v3", "urn:schemas-microsoft-com:asm.v3");
				XmlNode xmlNode = manifest.SelectSingleNode("//v1:assembly/v3:trustInfo/v3:security/v3:requestedPrivileges/v3:requestedExecutionLevel", nsmgr);
				if (xmlNode == null)
					throw new XmlException("Can't find the 'requestedExecutionLevel' element the the downloader manifest.");
				XmlAttribute attribute = xmlNode.Attributes["level"];
				if (attribute == null) {
					attribute = manifest.CreateAttribute("level");
					xmlNode.Attributes.Append(attribute);
				}
				// Unlike the downloader, the level is always asInvoker, whatever the elevation
				// setting.
				attribute.Value = "asInvoker";
				manifestResource.SaveTo(binFilePath);
			}
		}


		/// <summary>
		/// Rewrites the updater's extracted
		/// "ObroVik.Deployment.Updater.Properties.Resources.resources" in tempDir with the same
		/// read, write and swap steps as the managed downloader. Keys the chain below does not
		/// match are not carried over. Several entries are derived from preference values rather
		/// than copied.
		/// </summary>
		private void ModifyUpdaterResources(string tempDir, string binFilePath, string installationUrl, string prerequisitesPath, X509Certificate2 certificate, bool sha1, bool sha256, string timestampUri, string timestampUriSHA256, string appID) {
			string supportedApplications = this.ComposeSupportedApplicationString();
			
			IResourceReader resourceReader = (IResourceReader)null;
			IResourceWriter resourceWriter = (IResourceWriter)null;
			string path = Path.Combine(tempDir, "ObroVik.Deployment.Updater.Properties.Resources.resources");
			string str = Path.Combine(tempDir, "temp.resources");
			try {
				resourceReader = (IResourceReader)new ResourceReader(path);
				IDictionaryEnumerator enumerator = resourceReader.GetEnumerator();
				resourceWriter = (IResourceWriter)new ResourceWriter(str);
				enumerator.Reset();
				while (enumerator.MoveNext()) {
					// The key is cast once and reused; the "AsAdministratorIcon" branch recasts it
					// from the enumerator, which gives the same string.
					string key = (string)enumerator.Key;
					if (Utilities.CompareOBDELIXStrings(key, "Title")) {
						resourceWriter.AddResource(key, (object)this.msiProductNameText.Text);
					} else if (Utilities.CompareOBDELIXStrings(key, "InstallationUrl")) {
						resourceWriter.AddResource(key, (object)installationUrl);
					} else if (Utilities.CompareOBDELIXStrings(key, "AdditionalInstallationURLs")) {
						resourceWriter.AddResource(key, (object)this.msiPreferences.supportedAdditionalURLs);
					} else if (Utilities.CompareOBDELIXStrings(key, "ProjectName")) {
						resourceWriter.AddResource(key, (object)this.project.Name);
					} else if (Utilities.CompareOBDELIXStrings(key, "Product")) {
						resourceWriter.AddResource(key, (object)this.msiProductNameText.Text);
					} else if (Utilities.CompareOBDELIXStrings(key, "ProductCode")) {
						resourceWriter.AddResource(key, (object)this.msiProductCodeText.Text);
					} else if (Utilities.CompareOBDELIXStrings(key, "Privileges")) {
						resourceWriter.AddResource(key, (object)(this.elevation ? "administrator" : "user"));
					} else if (Utilities.CompareOBDELIXStrings(key, "Language")) {
						resourceWriter.AddResource(key, (object)this.msiLanguage.ToString());
					} else if (Utilities.CompareOBDELIXStrings(key, "Version")) {
						resourceWriter.AddResource(key, (object)this.msiVersion);
					} else if (Utilities.CompareOBDELIXStrings(key, "AppIcon")) {
						string iconFile = this.msiIconFileText.Text;
						// With an icon path, the file's bytes are stored. Without one, the
						// embedded updaterDefaultIcon is used. If that is also null or empty, the
						// key is dropped.
						if (!string.IsNullOrEmpty(iconFile)) {
							FileStream fileStream = (FileStream)null;
							try {
								fileStream = new FileStream(iconFile, FileMode.Open, FileAccess.Read);
								byte[] buffer = new byte[fileStream.Length];
								fileStream.Read(buffer, 0, (int)fileStream.Length);
								resourceWriter.AddResource(key, (object)buffer);
								// The continue still runs the finally below, which closes the
								// stream.
								continue;
							} finally {
								if (fileStream != null) {
									fileStream.Close();
									fileStream.Dispose();
								}
							}
						} else {
							byte[] updaterDefaultIcon = ObroVik.Wizard.Publish.Resources.updaterDefaultIcon;
							if (updaterDefaultIcon != null && updaterDefaultIcon.Length != 0)
								resourceWriter.AddResource(key, (object)updaterDefaultIcon);
						}
					} else if (Utilities.CompareOBDELIXStrings(key, "AppLogo")) {
						// The logo uses the same icon file, or the same default, as "AppIcon", so
						// both entries hold identical bytes.
						string iconFile = this.msiIconFileText.Text;
						if (!string.IsNullOrEmpty(iconFile)) {
							FileStream fileStream = (FileStream)null;
							try {
								fileStream = new FileStream(iconFile, FileMode.Open, FileAccess.Read);
								byte[] buffer = new byte[fileStream.Length];
								fileStream.Read(buffer, 0, (int)fileStream.Length);
								resourceWriter.AddResource(key, (object)buffer);
								continue;
							} finally {
								if (fileStream != null) {
									fileStream.Close();
									fileStream.Dispose();
								}
							}
						} else {
							byte[] updaterDefaultIcon = ObroVik.Wizard.Publish.Resources.updaterDefaultIcon;
							if (updaterDefaultIcon != null && updaterDefaultIcon.Length != 0)
								resourceWriter.AddResource(key, (object)updaterDefaultIcon);
						}
					} else  if (Utilities.CompareOBDELIXStrings(key, "AsAdministratorIcon")) {
						// Always the embedded admin icon, and only if it is present and non-empty.
						byte[] adminIcon = ObroVik.Wizard.Publish.Resources.adminIcon;
						if (adminIcon != null && adminIcon.Length != 0)
							resourceWriter.AddResource((string)enumerator.Key, (object)adminIcon);
					} else if (Utilities.CompareOBDELIXStrings(key, "SupportedApplications")) {
						resourceWriter.AddResource(key, (object)supportedApplications);
					} else if (Utilities.CompareOBDELIXStrings(key, "ShowRunningAppWarning")) {
						resourceWriter.AddResource(key, this.msiPreferences.showRunningApplicationsWarning ? "true" : "false");
					} else if (Utilities.CompareOBDELIXStrings(key, "ShowRunningAppDialogButtons")) {
						// Written as is, with none of the SRAButton_YesOnCancel fallback that the
						// unmanaged downloader uses.
						resourceWriter.AddResource(key, (object)this.msiPreferences.showRunningApplicationsDialogButtons);
					} else if (Utilities.CompareOBDELIXStrings(key, "AllowUpdaterExit")) {
						resourceWriter.AddResource(key, (object)(this.msiPreferences.auAllowExit ? "true" : "false"));
					} else if (Utilities.CompareOBDELIXStrings(key, "AutoUpdateInterval")) {
						// The stored interval is in minutes. An Hours selector multiplies by 60,
						// and Days by 24 * 60, so 2 days gives 2880. Any other selector keeps the
						// number as entered.
						int num = this.msiPreferences.auNumCheckEvery;
						if (this.msiPreferences.auCheckEvery) {
							switch (this.msiPreferences.auSelectorCheckEvery) {
								case WebPublicationForm.CheckUpdatesIntervalUnits.Hours:
									num *= 60;
									break;
								case WebPublicationForm.CheckUpdatesIntervalUnits.Days:
									num = num * 24 * 60;
									break;
							}
						} else
							num = int.MaxValue;
						resourceWriter.AddResource(key, (object)num.ToString());
					} else if (Utilities.CompareOBDELIXStrings(key, "caAssemblyPath")) {
						// Only the file name is kept, under "actions". For example,
						// "C:\build\Custom.dll" becomes "actions\Custom.dll". When the custom
						// action is not used for updates, an empty string is written so the key
						// remains.
						if (this.msiCAUseForAutomaticUpdates)
							resourceWriter.AddResource(key, (object)Path.Combine("actions", Path.GetFileName(this.msiCAAssemblyText)));
						else
							resourceWriter.AddResource(key, (object)string.Empty);
					} else if (Utilities.CompareOBDELIXStrings(key, "caAssemblyClassName")) {
						if (this.msiCAUseForAutomaticUpdates)
							resourceWriter.AddResource(key, (object)this.msiCAClassNameDropDownText);
						else
							resourceWriter.AddResource(key, (object)string.Empty);

					} else if (Utilities.CompareOBDELIXStrings(key, "Manufacturer")) {
						resourceWriter.AddResource(key, (object)this.msiProductAuthorText.Text);
					} else if (Utilities.CompareOBDELIXStrings(key, "NotifyIfBusy")) {
						// Always "true"; no preference controls it.
						resourceWriter.AddResource(key, (object)"true");
					} else if (Utilities.CompareOBDELIXStrings(key, "ProductName")) {
						resourceWriter.AddResource(key, (object)this.msiProductNameText.Text);
					} else if (Utilities.CompareOBDELIXStrings(key, "RemindUpdateInHours")) {
						// The reminder is stored in hours. Days multiplies by 24 and Weeks by 24 *
						// 7, so 2 weeks gives 336. Any other selector keeps the number.
						int num = this.msiPreferences.auNumRemindMe;
						switch (this.msiPreferences.auSelectorNumRemindMe) {
							case WebPublicationForm.RemindUpdatesIntervalUnits.Days:
								num *= 24;
								break;
							case WebPublicationForm.RemindUpdatesIntervalUnits.Weeks:
								num = num * 24 * 7;
								break;
						}
						resourceWriter.AddResource(key, (object)num.ToString());
					} else if (Utilities.CompareOBDELIXStrings(key, "ShowIcon")) {
						resourceWriter.AddResource(key, (object)(this.msiPreferences.auShowAppIcon ? "true" : "false"));
					} else if (Utilities.CompareOBDELIXStrings(key, "ShowInTaskBar")) {
						resourceWriter.AddResource(key, (object)(this.msiPreferences.auShowInTaskBar ? "true" : "false"));
					} else if (Utilities.CompareOBDELIXStrings(key, "ShowSkipVersion")) {
						resourceWriter.AddResource(key, (object)(this.msiPreferences.auShowSkipVersion ? "true" : "false"));
					} else if (Utilities.CompareOBDELIXStrings(key, "AllowDoubleClickActivationForNotifyIcon")) {
						resourceWriter.AddResource(key, (object)(this.msiPreferences.auUseDoubleClick4NotifyIcon ? "true" : "false"));
					} else if (Utilities.CompareOBDELIXStrings(key, "ShowNotificationPopup")) {
						resourceWriter.AddResource(key, (object)(this.msiPreferences.auAllowNotifications ? "true" : "false"));
					} else if (Utilities.CompareOBDELIXStrings(key, "ShowRunningAppWarningInterval")) {
						resourceWriter.AddResource(key, (object)this.msiPreferences.auNumRunningHostInterval.ToString());
					} else if (Utilities.CompareOBDELIXStrings(key, "NewVersionWarningInterval")) {
						resourceWriter.AddResource(key, (object)this.msiPreferences.auNumNewVersionInterval.ToString());
					} else if (Utilities.CompareOBDELIXStrings(key, "TrayIconStyle")) {
						// Only the always-show setting changes the style from "Default".
						string str2 = "Default";
						if (this.msiPreferences.auAlwaysShowTrayIcon)
							str2 = "AlwaysVisible";
						resourceWriter.AddResource(key, (object)str2);
					} else if (Utilities.CompareOBDELIXStrings(key, "WindowPosition")) {
						// Only the ScreenCenter position maps to its own value; every other
						// position is stored as "SystemTray".
						string str2 = "SystemTray";
						if (this.msiPreferences.auSelectorWindowPos == UpdaterWindowPositions.ScreenCenter)
							str2 = "ScreenCenter";
						resourceWriter.AddResource(key, (object)str2);
					} else if (Utilities.CompareOBDELIXStrings(key, "CheckUpdatesOnStart")) {
						resourceWriter.AddResource(key, (object)(this.msiPreferences.auCheckWhenHostRun ? "true" : "false"));
					} else if (Utilities.CompareOBDELIXStrings(key, "UnloadAfterCheckForUpdates")) {
						resourceWriter.AddResource(key, (object)(this.msiPreferences.auCheckUnloadUpdater ? "true" : "false"));
					} else if (Utilities.CompareOBDELIXStrings(key, "CheckUpdatesOnClose")) {
						resourceWriter.AddResource(key, (object)(this.msiPreferences.auCheckWhenHostClose ? "true" : "false"));
					} else if (Utilities.CompareOBDELIXStrings(key, "RunOnWindowsStart")) {
						// Start with Windows is "true" only when periodic checks are also on.
						resourceWriter.AddResource(key, (object)(this.msiPreferences.auRunOnWindowsStart && this.msiPreferences.auCheckEvery ? "true" : "false"));
					} else if (Utilities.CompareOBDELIXStrings(key, "ApplicationID")) {
						resourceWriter.AddResource(key, (object)appID);
					} else if (Utilities.CompareOBDELIXStrings(key, "EnableDynamicUrl")) {
						resourceWriter.AddResource(key, (object)(this.msiPreferences.enableDynamicURL ? "true" : "false"));
					} else if (Utilities.CompareOBDELIXStrings(key, "DynamicUrlPrefix")) {
						resourceWriter.AddResource(key, (object)this.msiPreferences.dynamicURLPrefix);
					} else if (Utilities.CompareOBDELIXStrings(key, "DynamicUrlSuffix")) {
						resourceWriter.AddResource(key, (object)this.msiPreferences.dynamicURLSuffix);
					} else if (Utilities.CompareOBDELIXStrings(key, "DynamicUrlPath")) {
						resourceWriter.AddResource(key, (object)this.msiPreferences.dynamicURLPath);
					} else if (Utilities.CompareOBDELIXStrings(key, "DynamicUrlPeriod")) {
						resourceWriter.AddResource(key, (object)this.msiPreferences.dynamicURLPeriod);
					} else if (Utilities.CompareOBDELIXStrings(key, "SilentMode")) {
						resourceWriter.AddResource(key, (object)(this.msiPreferences.auSilentUpdateMode ? "true" : "false"));
					} else if (Utilities.CompareOBDELIXStrings(key, "WriteToSysLog")) {
						resourceWriter.AddResource(key, (object)(this.msiPreferences.auWriteToSysLog && this.msiPreferences.auSilentUpdateMode ? "true" : "false"));
					} else if (Utilities.CompareOBDELIXStrings(key, "QuietUpdateMode")) {
						resourceWriter.AddResource(key, (object)(this.msiPreferences.auQuietUpdateMode ? "true" : "false"));
					} else if (Utilities.CompareOBDELIXStrings(key, "ShowUpdateCompleteDialog")) {
						resourceWriter.AddResource(key, (object)(this.msiPreferences.auShowUpdateComplete ? "true" : "false"));
					}
				}
			}
			finally {
				if (resourceReader != null)
					resourceReader.Close();
				if (resourceWriter != null)
					resourceWriter.Close();
			}
			// Same swap as the downloader: the original is replaced only when the scratch file
			// exists and the delete succeeded.
			if (File.Exists(str)) {
				File.Delete(path);
				if (!File.Exists(path))
					File.Move(str, path);
			}
		}

		/// <summary>
		/// Stamps version info into the updater executable at binFilePath and, when an icon path is
		/// set, replaces its icon. The file name passed in becomes OriginalFilename.
		/// </summary>
		private void ModifyUpdaterDetails(string binFilePath, string originalFileName) {
			VersionResource versionResource = new VersionResource();
			versionResource.Language = ResourceUtil.NEUTRALLANGID;
			versionResource.LoadFrom(binFilePath);
			versionResource.ProductVersion = this.msiVersion;
			StringFileInfo stringFileInfo1 = (StringFileInfo)versionResource["StringFileInfo"];
			stringFileInfo1["CompanyName"] = this.msiProductAuthorText.Text;
			stringFileInfo1["FileDescription"] = this.msiProductNameText.Text + " Updater Application";
			stringFileInfo1["ProductName"] = this.msiProductNameText.Text;
			stringFileInfo1["LegalCopyright"] = "© " + this.msiProductAuthorText.Text + ". All rights reserved.";
			// Only OriginalFilename is set here; InternalName keeps the value already in the file.
			stringFileInfo1["OriginalFilename"] = originalFileName;
			string str = this.msiVersion;
			if (str.Contains("."))
			{
				int num = str.Split('.').Length;
				for (int index = 4 - num; index-- > 0;)
					str += ".0";
			}
			stringFileInfo1["ProductVersion"] = str;
			// Saved before the icon step, so a blank icon path still leaves the new version info
			// in the file.
			versionResource.SaveTo(binFilePath);
			// The path is trimmed, so whitespace alone counts as empty and the method returns with
			// only the version info changed.
			string fileName = this.msiIconFileText.Text.Trim();
			if (string.IsNullOrEmpty(fileName))
				return;
			IconDirectoryResource directoryResource = new IconDirectoryResource(new IconFile(fileName));
			directoryResource.Language = ResourceUtil.NEUTRALLANGID;
			// The icon is saved under the fixed resource id 32512 with the neutral language.
			directoryResource.Name = new ResourceId(32512U);
			directoryResource.SaveTo(binFilePath);
		}
	}
}
