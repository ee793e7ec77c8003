/*
 * Drives the installer-related dialogs of the publication form and loads an installer package into
 * that form. The preferences and custom-action dialogs copy form state into a modal dialog and
 * copy it back only when the user confirms with OK. Every dialog is disposed in a finally block.
 * MsiOpenDatabase resets the shared msiPreferences, FTP and package fields to defaults, then opens
 * the package read-only through MsiInterop. It reads summary information and the Property,
 * Control, File and Component tables into those fields, loads saved publish options, and selects
 * or adds a matching version entry. Any MSI failure becomes a Win32Exception that is shown in a
 * dialog, and the state checks and handle cleanup run afterwards in every case.
 */
namespace ObroVik.Projects.Common {
	#region using directives

	using System;
	using System.IO;
	using System.Text;
	using EnvDTE;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using Microsoft.VisualStudio.Shell.Interop;
	using System.Globalization;
	using System.ComponentModel;
	using System.Security.Cryptography;
	using ObroVik.Projects;

	#endregion

	public partial class WebPublicationForm : Form, IApplicationContext {
		/// <summary>
		/// Copies msiPreferences and the FTP fields into a PreferencesForm, shows it modally and,
		/// only on OK, writes every control back. Cancelling leaves all fields untouched. Some
		/// values are mapped rather than copied: show-UI flags are inverted into "silent"
		/// checkboxes, FTP flags are stored as 1/0 integers, and the URL period string maps to a
		/// combo index.
		/// </summary>
		private void MsiOpenPreferences() {
			PreferencesForm preferencesForm = null;

			try {
				preferencesForm = new PreferencesForm(project, this);

				// The form asks "silent?" while the preferences store "show UI?", so the value is
				// negated here and negated again on save; a stored showInstallUI of true appears
				// unchecked.
				preferencesForm.ChkSilentInstall.Checked = !msiPreferences.showInstallUI;
				preferencesForm.ChkSilentUninstall.Checked = !msiPreferences.showUninstallUI;
				preferencesForm.WebPageTbx.Text = msiPreferences.webPage.Trim();
				preferencesForm.ChkDownloaderWindow.Checked = msiPreferences.showDownloaderWindow;
				preferencesForm.ChkShowAppsWarning.Checked = msiPreferences.showRunningApplicationsWarning;
				preferencesForm.CmbShowRunningAppDialogButtons.SelectedItem = msiPreferences.showRunningApplicationsDialogButtons;
				preferencesForm.ChkSign.Checked = msiPreferences.sign;
				preferencesForm.ChkGeneratePublisherConfig.Checked = msiPreferences.generatePublisherConfig;
				preferencesForm.ChkSeparatePublisherConfigDirs.Checked = msiPreferences.separatePublisherConfigDirs;
				preferencesForm.ChkHashChecking.Checked = msiPreferences.enableHashChecking;
                preferencesForm.ChkRemovePrevVersions.Checked = msiPreferences.removePrevVersions;
                preferencesForm.DownloaderTitleTbx.Text = msiPreferences.downloaderTitle.Trim();
				preferencesForm.DownloaderProgressTextTbx.Text = msiPreferences.downloaderProgressText.Trim();
				preferencesForm.downloaderErrorMessageTbx.Text = msiPreferences.downloaderErrorMessage.Trim();
				preferencesForm.DownloaderErrorUrlTbx.Text = msiPreferences.downloaderErrorUrl.Trim();
				preferencesForm.ChkVersionEnabled.Checked = msiPreferences.enableVersion;

				preferencesForm.ChkEnableAU.Checked = msiPreferences.auEnable;
				preferencesForm.ChkAllowExit.Checked = msiPreferences.auAllowExit;
				preferencesForm.ChkShowAppIcon.Checked = msiPreferences.auShowAppIcon;
				preferencesForm.ChkShowInTaskBar.Checked = msiPreferences.auShowInTaskBar;
				preferencesForm.ChkShowSkipVersion.Checked = msiPreferences.auShowSkipVersion;
				preferencesForm.ChkDoubleClickIcon.Checked = msiPreferences.auUseDoubleClick4NotifyIcon;
				preferencesForm.ChkAllowNotifications.Checked = msiPreferences.auAllowNotifications;
				preferencesForm.ChkAlwaysShowTrayIcon.Checked = msiPreferences.auAlwaysShowTrayIcon;
				preferencesForm.RbCheckWhenHostRun.Checked = msiPreferences.auCheckWhenHostRun;
				preferencesForm.ChkUnloadUpdater.Checked = msiPreferences.auCheckUnloadUpdater;
				preferencesForm.RbCheckWhenHostClose.Checked = msiPreferences.auCheckWhenHostClose;
				preferencesForm.RbCheckEvery.Checked = msiPreferences.auCheckEvery;
				// Enum values are cast straight to combo indexes here and back again on save, so
				// the round trip only holds while each combo's item order matches its enum's
				// numeric order.
				preferencesForm.CmbCheckEvery.SelectedIndex = (int)msiPreferences.auSelectorCheckEvery;
				preferencesForm.NumCheckEvery.Value = msiPreferences.auNumCheckEvery;
				preferencesForm.ChkRunOnWindowsStart.Checked = msiPreferences.auRunOnWindowsStart;
				preferencesForm.CmbRemindMe.SelectedIndex = (int)msiPreferences.auSelectorNumRemindMe;
				preferencesForm.NumRemindMe.Value = msiPreferences.auNumRemindMe;
				preferencesForm.NumRunningHostInterval.Value = msiPreferences.auNumRunningHostInterval;
				preferencesForm.NumNewVersionInterval.Value = msiPreferences.auNumNewVersionInterval;
				preferencesForm.CmbWindowPos.SelectedIndex = (int)msiPreferences.auSelectorWindowPos;
				preferencesForm.ChkGenerateUpdaterLog.Checked = msiPreferences.generateUpdaterLog;
				preferencesForm.ChkUpdaterAutoDownload.Checked = msiPreferences.updaterAutoDownload;
				preferencesForm.ChkSilentUpdates.Checked = msiPreferences.auSilentUpdateMode;
				preferencesForm.ChkWriteToSystemLog.Checked = msiPreferences.auWriteToSysLog;
				preferencesForm.ChkQuietUpdateMode.Checked = msiPreferences.auQuietUpdateMode;
				preferencesForm.ChkShowUpdateCompleteDlg.Checked = msiPreferences.auShowUpdateComplete;

				// Unlike most text fields, the log directory is loaded untrimmed, but it is
				// trimmed when saved.
				preferencesForm.UpdaterLogDirTbx.Text = msiPreferences.updaterLogDir;
				// An empty configs directory leaves whatever text the form already holds. On OK
				// that text is saved back, so an empty stored value can come back non-empty.
				if (!String.IsNullOrEmpty(msiPreferences.publisherConfigsDir)) {
					preferencesForm.PublisherConfigsTbx.Text = msiPreferences.publisherConfigsDir;
				}
				// The multi-language option is only meaningful when the opened package lists
				// several languages. It is shown checked only if both the preference and
				// msiMultiLangSetup are true, and it is disabled otherwise.
				preferencesForm.ChkMultiLangPrerequisites.Checked = msiPreferences.multiLangSetup && msiMultiLangSetup;
				preferencesForm.ChkMultiLangPrerequisites.Enabled = msiMultiLangSetup;

				// The FTP flags are integers where 1 means on; any other value shows as unchecked.
				preferencesForm.ChkFTPAnonymous.Checked = ftpAnonimous == 1;
				preferencesForm.ChkFTPPassive.Checked = ftpPassiveMode == 1;
				preferencesForm.FTPUserNameTbx.Text = ftpUserName;
				// The password box is filled only when a password exists; on save, an empty or
				// whitespace entry is stored as null, not as an empty string.
				if (!String.IsNullOrEmpty(ftpPassword)) {
					preferencesForm.FTPPasswordTbx.Text = ftpPassword;
				}

				// Builds a comma-separated list of the edition combo's real entries, skipping
				// items that start with "<". For example, items "<x>", "Std" and "Pro" give
				// "Std,Pro".
				string editions = String.Empty;
				foreach (string item in msiEditionCmb.Items) {
					if (!item.StartsWith("<")) {
						if (!String.IsNullOrEmpty(editions)) {
							editions += ",";
						}
						editions += item;
					}
				}
				preferencesForm.SetEditions(msiEditionCmb.Text, msiPreferences.supportedEditions, editions);

				preferencesForm.AdditionalURLs = msiPreferences.additionalURLs;
				preferencesForm.SupportedURLs = msiPreferences.supportedAdditionalURLs;
				preferencesForm.ChkDynamicUrl.Checked = msiPreferences.enableDynamicURL;
				preferencesForm.DomainPrefixTbx.Text = msiPreferences.dynamicURLPrefix;
				preferencesForm.DomainSuffixTbx.Text = msiPreferences.dynamicURLSuffix;
				preferencesForm.UrlPathTbx.Text = msiPreferences.dynamicURLPath;
				// Only "year" selects index 1; any other stored period, such as "week", selects
				// index 0 and is saved back as "month" if the user presses OK.
				if (msiPreferences.dynamicURLPeriod == "year") {
					preferencesForm.CmbGenerateEvery.SelectedIndex = 1;
				} else {
					preferencesForm.CmbGenerateEvery.SelectedIndex = 0;
				}

				// Everything below runs only on OK, so a cancelled dialog changes no shared state.
				if (preferencesForm.ShowDialog(this) == DialogResult.OK) {
					msiPreferences.showInstallUI = !preferencesForm.ChkSilentInstall.Checked;
					msiPreferences.showUninstallUI = !preferencesForm.ChkSilentUninstall.Checked;
					msiPreferences.webPage = preferencesForm.WebPageTbx.Text.Trim();
					msiPreferences.showDownloaderWindow = preferencesForm.ChkDownloaderWindow.Checked;
					msiPreferences.showRunningApplicationsWarning = preferencesForm.ChkShowAppsWarning.Checked;
					msiPreferences.showRunningApplicationsDialogButtons = (string)preferencesForm.CmbShowRunningAppDialogButtons.SelectedItem;
					msiPreferences.sign = preferencesForm.ChkSign.Checked;
					msiPreferences.generatePublisherConfig = preferencesForm.ChkGeneratePublisherConfig.Checked;
					msiPreferences.publisherConfigsDir = preferencesForm.PublisherConfigsTbx.Text.Trim();
					msiPreferences.separatePublisherConfigDirs = preferencesForm.ChkSeparatePublisherConfigDirs.Checked;
					msiPreferences.multiLangSetup = preferencesForm.ChkMultiLangPrerequisites.Checked;
					// SupportedEditions is read from the form's own property, which SetEditions
					// seeded above, rather than from a single control.
					msiPreferences.supportedEditions = preferencesForm.SupportedEditions;
					msiPreferences.enableHashChecking = preferencesForm.ChkHashChecking.Checked;
					msiPreferences.removePrevVersions = preferencesForm.ChkRemovePrevVersions.Checked;
					msiPreferences.downloaderTitle = preferencesForm.DownloaderTitleTbx.Text.Trim();
					msiPreferences.downloaderProgressText = preferencesForm.DownloaderProgressTextTbx.Text.Trim();
					msiPreferences.downloaderErrorMessage = preferencesForm.downloaderErrorMessageTbx.Text.Trim();
					msiPreferences.downloaderErrorUrl = preferencesForm.DownloaderErrorUrlTbx.Text.Trim();
					msiPreferences.enableVersion = preferencesForm.ChkVersionEnabled.Checked;

					msiPreferences.additionalURLs = preferencesForm.AdditionalURLs;
					msiPreferences.supportedAdditionalURLs = preferencesForm.SupportedURLs;
					msiPreferences.enableDynamicURL = preferencesForm.ChkDynamicUrl.Checked;
					msiPreferences.dynamicURLPrefix = preferencesForm.DomainPrefixTbx.Text.Trim();
					msiPreferences.dynamicURLSuffix = preferencesForm.DomainSuffixTbx.Text.Trim();
					msiPreferences.dynamicURLPath = preferencesForm.UrlPathTbx.Text.Trim();
					if (preferencesForm.CmbGenerateEvery.SelectedIndex == 1) {
						msiPreferences.dynamicURLPeriod =  "year";
					} else {
						msiPreferences.dynamicURLPeriod = "month";
					}

					msiPreferences.auEnable = preferencesForm.ChkEnableAU.Checked;
					msiPreferences.auAllowExit = preferencesForm.ChkAllowExit.Checked;
					msiPreferences.auShowAppIcon = preferencesForm.ChkShowAppIcon.Checked;
					msiPreferences.auShowInTaskBar = preferencesForm.ChkShowInTaskBar.Checked;
					msiPreferences.auShowSkipVersion = preferencesForm.ChkShowSkipVersion.Checked;
					msiPreferences.auUseDoubleClick4NotifyIcon = preferencesForm.ChkDoubleClickIcon.Checked;
					msiPreferences.auAllowNotifications = preferencesForm.ChkAllowNotifications.Checked;
					msiPreferences.auAlwaysShowTrayIcon = preferencesForm.ChkAlwaysShowTrayIcon.Checked;
					msiPreferences.auCheckWhenHostRun = preferencesForm.RbCheckWhenHostRun.Checked;
					msiPreferences.auCheckUnloadUpdater = preferencesForm.ChkUnloadUpdater.Checked;
					msiPreferences.auCheckWhenHostClose = preferencesForm.RbCheckWhenHostClose.Checked;
					msiPreferences.auCheckEvery = preferencesForm.RbCheckEvery.Checked;
					msiPreferences.auSelectorCheckEvery = (CheckUpdatesIntervalUnits)preferencesForm.CmbCheckEvery.SelectedIndex;
					msiPreferences.auNumCheckEvery = (int)preferencesForm.NumCheckEvery.Value;
					msiPreferences.auRunOnWindowsStart = preferencesForm.ChkRunOnWindowsStart.Checked;
					msiPreferences.auSelectorNumRemindMe = (RemindUpdatesIntervalUnits)preferencesForm.CmbRemindMe.SelectedIndex;
					msiPreferences.auNumRemindMe = (int)preferencesForm.NumRemindMe.Value;
					msiPreferences.auNumRunningHostInterval = (int)preferencesForm.NumRunningHostInterval.Value;
					msiPreferences.auNumNewVersionInterval = (int)preferencesForm.NumNewVersionInterval.Value;
					msiPreferences.auSelectorWindowPos = (UpdaterWindowPositions)preferencesForm.CmbWindowPos.SelectedIndex;
					msiPreferences.generateUpdaterLog = preferencesForm.ChkGenerateUpdaterLog.Checked;
					msiPreferences.updaterLogDir = preferencesForm.UpdaterLogDirTbx.Text.Trim();
					msiPreferences.updaterAutoDownload = preferencesForm.ChkUpdaterAutoDownload.Checked;
					msiPreferences.auSilentUpdateMode = preferencesForm.ChkSilentUpdates.Checked;
					msiPreferences.auWriteToSysLog = preferencesForm.ChkWriteToSystemLog.Checked;
					msiPreferences.auQuietUpdateMode = preferencesForm.ChkQuietUpdateMode.Checked;
					msiPreferences.auShowUpdateComplete = preferencesForm.ChkShowUpdateCompleteDlg.Checked;

					ftpAnonimous = preferencesForm.ChkFTPAnonymous.Checked ? 1 : 0;
					ftpPassiveMode = preferencesForm.ChkFTPPassive.Checked ? 1 : 0;
					ftpUserName = preferencesForm.FTPUserNameTbx.Text.Trim();
					// The trimmed text is tested, so a password made only of spaces is stored as
					// null.
					ftpPassword = String.IsNullOrEmpty(preferencesForm.FTPPasswordTbx.Text.Trim()) ? null : preferencesForm.FTPPasswordTbx.Text.Trim();

				}
			} finally {
				// The null check covers a constructor that throws, in which case the variable was
				// never assigned.
				if (preferencesForm != null) {
					preferencesForm.Dispose();
				}
			}
		}

		/// <summary>
		/// Shows the custom-action dialog preloaded with the stored assembly, class name and usage
		/// flags, and stores the trimmed values back only when the user confirms with OK.
		/// </summary>
		private void MsiOpenCustomAction() {
			CustomActionsForm customActionsForm = null;

			try {
				customActionsForm = new CustomActionsForm(this);

				customActionsForm.CAAssemblyText.Text = msiCAAssemblyText;
				customActionsForm.CAUseForAU.Checked = msiCAUseForAutomaticUpdates;
				customActionsForm.CAUseForDownloader.Checked = msiCAUseForDownloader;
				// The class-name drop-down is cleared and refilled with just the saved name, if
				// any, so it starts with at most one selectable entry.
				customActionsForm.CAClassNameDropDown.Items.Clear();
				if (!String.IsNullOrEmpty(msiCAClassNameDropDownText)) {
					customActionsForm.CAClassNameDropDown.Items.Add(msiCAClassNameDropDownText);
					customActionsForm.CAClassNameDropDown.SelectedIndex = 0;
				}

				if (customActionsForm.ShowDialog(this) == DialogResult.OK) {
					msiCAAssemblyText = customActionsForm.CAAssemblyText.Text.Trim();
					// Text is read rather than SelectedItem, so a name typed into the drop-down is
					// kept as well as one picked from its list.
					msiCAClassNameDropDownText = customActionsForm.CAClassNameDropDown.Text.Trim();
					msiCAUseForAutomaticUpdates = customActionsForm.CAUseForAU.Checked;
					msiCAUseForDownloader = customActionsForm.CAUseForDownloader.Checked;
				}
			} finally {
				if (customActionsForm != null) {
					customActionsForm.Dispose();
				}
			}
		}

		/// <summary>
		/// Shows the installation-files dialog modally. Its result is ignored, so any changes are
		/// expected to be applied by the dialog itself through the context passed to it.
		/// </summary>
		private void MsiInstallationFiles() {
			InstallationFilesForm installationFilesForm = null;

			try {
				installationFilesForm = new InstallationFilesForm(this);
				installationFilesForm.ShowDialog(this);
			} finally {
				if (installationFilesForm != null) {
					installationFilesForm.Dispose();
				}
			}
		}

		private string GetCurrentIP() {
			return "127.0.0.1";
		}

		/// <summary>
		/// The icon path text changes only when the user picks a file with OK.
		/// </summary>
		private void MsiOpenIcon() {
			if (openIconDialog.ShowDialog(this) == DialogResult.OK) {
				msiIconFileText.Text = openIconDialog.FileName;
			}
		}

		/// <summary>
		/// Loads an installer package into the form. With silent true, no file dialog is shown, the
		/// current settings are not saved and the existing path text is used. Otherwise the user
		/// picks a file, and the current settings are saved before anything is reset.
		/// </summary>
		private void MsiOpenDatabase(bool silent) {
			if (silent || openFileDialog.ShowDialog(this) == DialogResult.OK) {
				if (!silent) {
					SaveCurrentSettings();
				}
				
				// Reset current properties
				msiUrlText.Text = String.Empty;
				// Every field below is reset before the package is read. If the read fails partway
				// through, the form keeps these defaults plus whatever values were read before the
				// failure.
				msiLanguagesText = String.Empty;
				msiProductNameText.Text = String.Empty;
				msiCertFileText.Text = String.Empty;
				msiCertPwdText.Text = String.Empty;
				msiTimestampText.Text = String.Empty;
				msiTimestampSHA256Text.Text = String.Empty;
				msiVersion = String.Empty;
				msiPreferences.showInstallUI = true;
				msiPreferences.showUninstallUI = false;
				msiPreferences.webPage = String.Empty;
				msiPreferences.showDownloaderWindow = true;
				msiPreferences.showRunningApplicationsWarning = true;
				msiPreferences.showRunningApplicationsDialogButtons = SRAButton_YesOnCancel;
				msiPreferences.sign = false;
				msiPreferences.multiLangSetup = false;
				msiPreferences.supportedEditions = String.Empty;
				msiPreferences.generatePublisherConfig = false;
				msiPreferences.separatePublisherConfigDirs = true;
				// Directory defaults come from class constants, not from the package.
				msiPreferences.publisherConfigsDir = DefaultClickTwiceConfigsDir;
				msiPreferences.enableHashChecking = true;
				msiPreferences.removePrevVersions = true;
				msiPreferences.downloaderTitle = String.Empty;
				msiPreferences.downloaderProgressText = "Downloading...";
				msiPreferences.downloaderErrorMessage = String.Empty;
				msiPreferences.downloaderErrorUrl = String.Empty;
				msiPreferences.enableVersion = true;
				msiPreferences.deployExtension = true;
				msiPreferences.additionalURLs = String.Empty;
				msiPreferences.supportedAdditionalURLs = String.Empty;
				msiPreferences.enableDynamicURL = false;
				msiPreferences.dynamicURLPrefix = String.Empty;
				msiPreferences.dynamicURLSuffix = String.Empty;
				msiPreferences.dynamicURLPath = String.Empty;
				msiPreferences.dynamicURLPeriod = "month";

				msiPreferences.auEnable = false;
				msiPreferences.auAllowExit = false;
				msiPreferences.auShowAppIcon = true;
				msiPreferences.auShowInTaskBar = false;
				msiPreferences.auShowSkipVersion = true;
				msiPreferences.auAllowNotifications = true;
				msiPreferences.auAlwaysShowTrayIcon = false;
				msiPreferences.auCheckWhenHostRun = true;
				msiPreferences.auCheckUnloadUpdater = false;
				msiPreferences.auCheckEvery = false;
				msiPreferences.auNumCheckEvery = 1;
				msiPreferences.auSelectorCheckEvery = CheckUpdatesIntervalUnits.Hours;
				msiPreferences.auNumRemindMe = 1;
				msiPreferences.auSelectorNumRemindMe = RemindUpdatesIntervalUnits.Days;
				msiPreferences.auNumRunningHostInterval = 5;
				msiPreferences.auNumNewVersionInterval = 10;
				msiPreferences.auSelectorWindowPos = UpdaterWindowPositions.SystemTray;
				msiPreferences.generateUpdaterLog = true;
				msiPreferences.updaterLogDir = DefaultClickTwiceUpdaterLogDir;
				msiPreferences.updaterAutoDownload = true;
				msiPreferences.auSilentUpdateMode = false;
				msiPreferences.auWriteToSysLog = true;
				msiPreferences.auQuietUpdateMode = false;
				msiPreferences.auShowUpdateComplete = false;

				msiProductCodeText.Text = String.Empty;
				msiProductLanguages.Text = String.Empty;
				msiIconFileText.Text = String.Empty;
				msiPublishingLocationText.Text = String.Empty;
				msiMultiLangSetup = false;

				ftpUserName = String.Empty;
				ftpPassword = null;
				ftpPassiveMode = 0;
				ftpAnonimous = 0;

				// The path box is updated only for an interactive open; a silent open relies on
				// the path already shown.
				if (!silent) {
					msiPathText.Text = openFileDialog.FileName.Trim();
				}

				if (File.Exists(msiPathText.Text)) {
					MsiError msiError;
					UInt32 dwValueBuf;
					IntPtr hFileView = IntPtr.Zero;
					IntPtr hPropView = IntPtr.Zero;
					IntPtr hDBHandle = IntPtr.Zero;
					IntPtr hSummaryInfo = IntPtr.Zero;
					IntPtr hComponentView = IntPtr.Zero;
					IntPtr hControlView = IntPtr.Zero;

					// msiFileWasBeingOpened is set here and is not cleared by this method.
					// lockVersionSelector stays true until the finally block, covering the version
					// combo updates further down.
					msiFileWasBeingOpened = true;
					lockVersionSelector = true;
					try {
						Int32 dwPropType = 0;
						Int32 dwValueSize = 0;
						// One 256-character buffer is reused for every string read. Before each
						// call its length is cleared and its capacity is passed as the size.
						StringBuilder sbValueBuf = new StringBuilder(256);
						IntPtr hRecord = IntPtr.Zero;
						System.Runtime.InteropServices.ComTypes.FILETIME ftDummy = new System.Runtime.InteropServices.ComTypes.FILETIME();
						VariantType vType = VariantType.Empty;

						// Open the msi
						msiError = MsiInterop.MsiOpenDatabase(msiPathText.Text, MsiDbPersistMode.ReadOnly, out hDBHandle);
						if (msiError != MsiError.ERROR_SUCCESS) {
							throw new System.ComponentModel.Win32Exception((int)msiError);
						}

						databasePath = msiPathText.Text;

						msiError = MsiInterop.MsiGetSummaryInformation(hDBHandle, null, 0, out hSummaryInfo);
						if (msiError != MsiError.ERROR_SUCCESS) {
							throw new System.ComponentModel.Win32Exception((int)msiError);
						}

						dwPropType = 0;
						vType = VariantType.LPStr;
						sbValueBuf.Length = 0;
						dwValueSize = sbValueBuf.Capacity;
						// The result of this read is overwritten before it is used; only the error
						// check has an effect.
						msiError = MsiInterop.MsiSummaryInfoGetProperty(hSummaryInfo, 9, out vType, out dwPropType, out ftDummy, sbValueBuf, ref dwValueSize);
						if (msiError != MsiError.ERROR_SUCCESS) {
							throw new System.ComponentModel.Win32Exception((int)msiError);
						}

						sbValueBuf.Length = 0;
						dwValueSize = sbValueBuf.Capacity;
						// The summary properties are read by number, and each result is stored in
						// a different field: 4 goes to the author text box and 6 to
						// msiDescription.
						msiError = MsiInterop.MsiSummaryInfoGetProperty(hSummaryInfo, 4, out vType, out dwPropType, out ftDummy, sbValueBuf, ref dwValueSize);
						if (msiError != MsiError.ERROR_SUCCESS) {
							throw new System.ComponentModel.Win32Exception((int)msiError);
						}
						msiProductAuthorText.Text = sbValueBuf.ToString();

						sbValueBuf.Length = 0;
						dwValueSize = sbValueBuf.Capacity;
						msiError = MsiInterop.MsiSummaryInfoGetProperty(hSummaryInfo, 6, out vType, out dwPropType, out ftDummy, sbValueBuf, ref dwValueSize);
						if (msiError != MsiError.ERROR_SUCCESS) {
							throw new System.ComponentModel.Win32Exception((int)msiError);
						}
						msiDescription = sbValueBuf.ToString();

						sbValueBuf.Length = 0;
						dwValueSize = sbValueBuf.Capacity;
						// Summary property 7 supplies the language list parsed below.
						msiError = MsiInterop.MsiSummaryInfoGetProperty(hSummaryInfo, 7, out vType, out dwPropType, out ftDummy, sbValueBuf, ref dwValueSize);
						if (msiError != MsiError.ERROR_SUCCESS) {
							throw new System.ComponentModel.Win32Exception((int)msiError);
						}
						msiLanguagesText = String.Empty;
						string availibleLanguages = sbValueBuf.ToString();
						// A comma marks a multi-language package. For "x;1033,1031", the text
						// after the semicolon is "1033,1031". It is split, and "0" and "3072" are
						// dropped. msiLanguagesText becomes "1033,1031" and the display becomes
						// "1033, 1031". A value without a comma leaves both empty for the
						// ProductLanguage row to fill.
						if (availibleLanguages.Contains(",")) {
							msiMultiLangSetup = true;
							int index = availibleLanguages.IndexOf(";");
							if (index >= 0) {
								availibleLanguages = availibleLanguages.Substring(index + 1);
							}
							string[] languages = availibleLanguages.Split(new char[] {','});
							availibleLanguages = String.Empty;
							foreach (string s in languages) {
								if (s != "0" && s != "3072") { // Exclude System and Neutral
									if (!String.IsNullOrEmpty(availibleLanguages)) {
										availibleLanguages += ", ";
									}
									availibleLanguages += s;
								}
							}
							msiLanguagesText = availibleLanguages.Replace(" ", "");
							msiProductLanguages.Text = availibleLanguages;
						}

						// Elevation is derived from the loader manifest in the project's Loader
						// folder, not from the package itself.
						string manifestPath = Path.Combine(Path.GetDirectoryName(project.FullName), "Loader");
						manifestPath = Path.Combine(manifestPath, "adxloader.dll.manifest");
						elevation = IsAdminPrivileges(manifestPath);

						dwPropType = 0;
						vType = VariantType.I2;
						// For this property the value comes back through the integer output
						// dwPropType, so no string buffer is passed; it is then narrowed to ushort
						// as the codepage.
						msiError = MsiInterop.MsiSummaryInfoGetProperty(hSummaryInfo, 1, out vType, out dwPropType, out ftDummy, null, ref dwValueSize);
						if (msiError != MsiError.ERROR_SUCCESS) {
							throw new System.ComponentModel.Win32Exception((int)msiError);
						}
						msiCodepage = (ushort)dwPropType;

						// Retrieve msi properties
						msiError = MsiInterop.MsiDatabaseOpenView(hDBHandle, "SELECT * FROM Property", out hPropView);
						if (msiError != MsiError.ERROR_SUCCESS) {
							throw new System.ComponentModel.Win32Exception((int)msiError);
						}

						msiError = MsiInterop.MsiViewExecute(hPropView, IntPtr.Zero);
						if (msiError != MsiError.ERROR_SUCCESS) {
							throw new System.ComponentModel.Win32Exception((int)msiError);
						}

						try {
							// Scans every Property row and matches column 1 against four names;
							// the matching row's column 2 supplies the value. Rows with other
							// names are ignored, and the loop ends when the fetch stops
							// succeeding.
							while (MsiInterop.MsiViewFetch(hPropView, ref hRecord) == MsiError.ERROR_SUCCESS) {
								sbValueBuf.Length = 0;
								dwValueBuf = (UInt32)sbValueBuf.Capacity;
								msiError = MsiInterop.MsiRecordGetString(hRecord, 1, sbValueBuf, ref dwValueBuf);
								if (msiError != MsiError.ERROR_SUCCESS) {
									throw new System.ComponentModel.Win32Exception((int)msiError);
								}
								if (Utilities.CompareOBDELIXStrings(sbValueBuf.ToString(), "ProductName")) {
									sbValueBuf.Length = 0;
									dwValueBuf = (UInt32)sbValueBuf.Capacity;
									msiError = MsiInterop.MsiRecordGetString(hRecord, 2, sbValueBuf, ref dwValueBuf);
									if (msiError != MsiError.ERROR_SUCCESS) {
										throw new System.ComponentModel.Win32Exception((int)msiError);
									}
									msiProductNameText.Text = sbValueBuf.ToString();
								} else if (Utilities.CompareOBDELIXStrings(sbValueBuf.ToString(), "ProductCode")) {
									sbValueBuf.Length = 0;
									dwValueBuf = (UInt32)sbValueBuf.Capacity;
									msiError = MsiInterop.MsiRecordGetString(hRecord, 2, sbValueBuf, ref dwValueBuf);
									if (msiError != MsiError.ERROR_SUCCESS) {
										throw new System.ComponentModel.Win32Exception((int)msiError);
									}
									msiProductCodeText.Text = sbValueBuf.ToString();
								} else if (Utilities.CompareOBDELIXStrings(sbValueBuf.ToString(), "ProductVersion")) {
									sbValueBuf.Length = 0;
									dwValueBuf = (UInt32)sbValueBuf.Capacity;
									msiError = MsiInterop.MsiRecordGetString(hRecord, 2, sbValueBuf, ref dwValueBuf);
									if (msiError != MsiError.ERROR_SUCCESS) {
										throw new System.ComponentModel.Win32Exception((int)msiError);
									}
									msiVersion = sbValueBuf.ToString();
								} else if (Utilities.CompareOBDELIXStrings(sbValueBuf.ToString(), "ProductLanguage")) {
									// For a multi-language package the display text is already
									// set, so only an empty one is filled. 3072 displays as
									// "Neutral", and 0 or below also displays as "Neutral" with
									// msiLanguage forced to 0. msiLanguagesText takes this single
									// code only when the summary parse left it empty.
									msiLanguage = (ushort)MsiInterop.MsiRecordGetInteger(hRecord, 2);
									if (msiLanguage > 0) {
										if (String.IsNullOrEmpty(msiProductLanguages.Text)) {
											if (msiLanguage == 3072) { // Neutral
												msiProductLanguages.Text = "Neutral";
											} else {
												msiProductLanguages.Text = msiLanguage.ToString();
											}
										}
									} else {
										msiLanguage = 0;
										msiProductLanguages.Text = "Neutral";
									}
									if (String.IsNullOrEmpty(msiLanguagesText)) {
										msiLanguagesText = msiLanguage.ToString();
									}
								}
							}
						} finally {
							// Only the record handle still held when the loop ends is closed here.
							if (hRecord != IntPtr.Zero) {
								MsiInterop.MsiCloseHandle(hRecord);
							}
						}

						// Retrieves "Cancel" button caption
						msiError = MsiInterop.MsiDatabaseOpenView(hDBHandle, "SELECT * FROM Control WHERE Type='PushButton'", out hControlView);
						if (msiError == MsiError.ERROR_SUCCESS) {
							msiError = MsiInterop.MsiViewExecute(hControlView, IntPtr.Zero);
							if (msiError != MsiError.ERROR_SUCCESS) {
								throw new System.ComponentModel.Win32Exception((int)msiError);
							}
							try {
								while (MsiInterop.MsiViewFetch(hControlView, ref hRecord) == MsiError.ERROR_SUCCESS) {
									sbValueBuf.Length = 0;
									dwValueBuf = (UInt32)sbValueBuf.Capacity;
									msiError = MsiInterop.MsiRecordGetString(hRecord, 2, sbValueBuf, ref dwValueBuf);
									if (msiError != MsiError.ERROR_SUCCESS) {
										throw new System.ComponentModel.Win32Exception((int)msiError);
									}
									// Only push buttons whose column 2 starts with "Cancel" are
									// examined, and their caption comes from column 10.
									if (Utilities.IndexOfOBDELIXString(sbValueBuf.ToString(), "Cancel") == 0) {
										sbValueBuf.Length = 0;
										dwValueBuf = (UInt32)sbValueBuf.Capacity;
										msiError = MsiInterop.MsiRecordGetString(hRecord, 10, sbValueBuf, ref dwValueBuf);
										if (msiError != MsiError.ERROR_SUCCESS) {
											throw new System.ComponentModel.Win32Exception((int)msiError);
										}
										var cancelCaption = sbValueBuf.ToString();
										if (!String.IsNullOrEmpty(cancelCaption)) {
											// Accelerator ampersands are removed, then any leading
											// brace prefix is cut up to the last closing brace.
											// For example, "{x}&Cancel" becomes "{x}Cancel" and
											// then "Cancel". The loop stops at the first non-empty
											// caption.
											cancelCaption = cancelCaption.Replace("&", String.Empty);
											if (cancelCaption.StartsWith("{", true, CultureInfo.InvariantCulture)) { // Override cancel button remark
												int index = cancelCaption.LastIndexOf('}');
												cancelCaption = cancelCaption.Remove(0, index + 1);
											}
											cancelText = cancelCaption;
											break;
										}
									}
								}
							} finally {
								if (hRecord != IntPtr.Zero) {
									MsiInterop.MsiCloseHandle(hRecord);
								}
							}
						}

						string strFileKeyValue = String.Empty;

						// Get the File table to find the connection to the Component table
						msiError = MsiInterop.MsiDatabaseOpenView(hDBHandle, "SELECT * FROM File", out hFileView);
						if (msiError != MsiError.ERROR_SUCCESS) {
							throw new System.ComponentModel.Win32Exception((int)msiError);
						}

						msiError = MsiInterop.MsiViewExecute(hFileView, IntPtr.Zero);
						if (msiError != MsiError.ERROR_SUCCESS) {
							throw new System.ComponentModel.Win32Exception((int)msiError);
						}

						try {
							// Matches File rows whose column 3 ends with the primary output's file
							// name, ignoring case. The loop does not break, so when several rows
							// match, the last one's column 2 wins.
							string lookingFor = Path.GetFileName(primaryOutput);
							while (MsiInterop.MsiViewFetch(hFileView, ref hRecord) == MsiError.ERROR_SUCCESS) {
								sbValueBuf.Length = 0;
								dwValueBuf = (UInt32)sbValueBuf.Capacity;
								msiError = MsiInterop.MsiRecordGetString(hRecord, 3, sbValueBuf, ref dwValueBuf);
								if (msiError != MsiError.ERROR_SUCCESS) {
									throw new System.ComponentModel.Win32Exception((int)msiError);
								}

								if (sbValueBuf.ToString().EndsWith(lookingFor, true, CultureInfo.InstalledUICulture)) {
									sbValueBuf.Length = 0;
									dwValueBuf = (UInt32)sbValueBuf.Capacity;
									msiError = MsiInterop.MsiRecordGetString(hRecord, 2, sbValueBuf, ref dwValueBuf);
									if (msiError != MsiError.ERROR_SUCCESS) {
										throw new System.ComponentModel.Win32Exception((int)msiError);
									}
									strFileKeyValue = sbValueBuf.ToString();
								}
							}
						} finally {
							if (hRecord != IntPtr.Zero) {
								MsiInterop.MsiCloseHandle(hRecord);
							}
						}

						// Fetch the Component ComponentId value before opening the Registry view
						msiError = MsiInterop.MsiDatabaseOpenView(hDBHandle, "SELECT * FROM Component WHERE Component='" + strFileKeyValue.Replace("'", String.Empty) + "'", out hComponentView);
						if (msiError != MsiError.ERROR_SUCCESS) {
							throw new System.ComponentModel.Win32Exception((int)msiError);
						}

						msiError = MsiInterop.MsiViewExecute(hComponentView, IntPtr.Zero);
						if (msiError != MsiError.ERROR_SUCCESS) {
							throw new System.ComponentModel.Win32Exception((int)msiError);
						}

						try {
							while (MsiInterop.MsiViewFetch(hComponentView, ref hRecord) == MsiError.ERROR_SUCCESS) {
								sbValueBuf.Length = 0;
								dwValueBuf = (UInt32)sbValueBuf.Capacity;
								msiError = MsiInterop.MsiRecordGetString(hRecord, 1, sbValueBuf, ref dwValueBuf);
								if (msiError != MsiError.ERROR_SUCCESS) {
									throw new System.ComponentModel.Win32Exception((int)msiError);
								}
								// componentId is assigned only when a row's column 1 equals the
								// key; otherwise it keeps the value it held before this call.
								if (Utilities.CompareOBDELIXStrings(sbValueBuf.ToString(), strFileKeyValue)) {
									sbValueBuf.Length = 0;
									dwValueBuf = (UInt32)sbValueBuf.Capacity;
									msiError = MsiInterop.MsiRecordGetString(hRecord, 2, sbValueBuf, ref dwValueBuf);
									if (msiError != MsiError.ERROR_SUCCESS) {
										throw new System.ComponentModel.Win32Exception((int)msiError);
									}
									componentId = sbValueBuf.ToString();
								}
							}
						} finally {
							if (hRecord != IntPtr.Zero) {
								MsiInterop.MsiCloseHandle(hRecord);
							}
						}

						// This default relative folder is used only if the publish options loaded
						// next leave the location empty.
						string publishDir = @".\" + msiPublishDirectoryName + @"\";
						string projectFolder = Path.GetDirectoryName(project.FileName);

						// Saved options are loaded after the package values are read, from
						// "<project name><msiConfigExtension>" in the project folder.
						LoadPublishOptions(Path.Combine(projectFolder, project.Name + msiConfigExtension), silent);

						// The version entry pairs the version with the language. For example,
						// 1.2.0 with 1033 gives "v1.2.0 (1033)", while language 0 or 3072 gives
						// "v1.2.0 (Neutral)". An existing identical entry is selected rather than
						// added again.
						if ((msiLanguage == 0) || (msiLanguage == 3072)) { // Neutral
							newPackageDropDownText = String.Format("v{0} ({1})", msiVersion, "Neutral");
						} else {
							newPackageDropDownText = String.Format("v{0} ({1})", msiVersion, msiLanguage);
						}

						if (msiVersionCmb.Items.Contains(newPackageDropDownText)) {
							msiVersionCmb.SelectedItem = newPackageDropDownText;
						} else {
							msiVersionCmb.SelectedIndex = msiVersionCmb.Items.Add(newPackageDropDownText);
						}

						if (String.IsNullOrEmpty(msiPublishingLocationText.Text)) {
							msiPublishingLocationText.Text = publishDir;
						}

						// A URL identical to the publishing location is treated as not set and
						// cleared. The comparison throws for values that are not comparable paths,
						// and that exception is swallowed so the URL is kept.
						string locationText = msiPublishingLocationText.Text;
						string uriText = msiUrlText.Text;
						try {
							if (PathUtil.IsEqualPath(locationText, uriText)) {
								msiUrlText.Text = String.Empty;
							}
						} catch {// To check "http://anything" & "%SystemDrive%\ObroVikProjects")
						}
					}
					catch (Exception ex) {
						// Every MSI failure above arrives here as a Win32Exception carrying the
						// MSI error code, and is shown to the user instead of propagating.
						OBDELIXExceptionManager.ShowDialog(this, ex, MessageBoxButtons.OK, MessageBoxIcon.Hand, OBDELIXExceptionManager.UserErrorDefaultButton.Default);
					} finally {
						// These calls run whether loading succeeded or failed, so the form's
						// enabled state reflects whatever was loaded. The version selector lock is
						// released here.
						MsiCheckState();
						CheckMsiSHASelectorState(false);
						lockVersionSelector = false;

						// Views are closed before their handles are released, and the summary and
						// database handles are released last, after every view that depends on
						// them.
						if (hComponentView != IntPtr.Zero) {
							MsiInterop.MsiViewClose(hComponentView);
							MsiInterop.MsiCloseHandle(hComponentView);
						}

						if (hFileView != IntPtr.Zero) {
							MsiInterop.MsiViewClose(hFileView);
							MsiInterop.MsiCloseHandle(hFileView);
						}

						if (hControlView != IntPtr.Zero) {
							MsiInterop.MsiViewClose(hControlView);
							MsiInterop.MsiCloseHandle(hControlView);
						}

						if (hPropView != IntPtr.Zero) {
							MsiInterop.MsiViewClose(hPropView);
							MsiInterop.MsiCloseHandle(hPropView);
						}

						if (hSummaryInfo != IntPtr.Zero) {
							MsiInterop.MsiCloseHandle(hSummaryInfo);
						}

						if (hDBHandle != IntPtr.Zero) {
							MsiInterop.MsiCloseHandle(hDBHandle);
						}
					}
				} else {
					Utilities.MessageBox(
						this,
						"The installer file '" + msiPathText.Text + "' doesn't exist.",
						"ObroVik for Microsoft Office and .NET",
						MessageBoxExButtons.Ok,
						MessageBoxExIcon.Error
						);
				}
			}
		}
	}
}
