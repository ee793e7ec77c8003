/*
 * Provides the MSI side of the web publication form: editing its settings in modal dialogs and
 * loading an installer package into the form. The preferences and custom-action dialogs are filled
 * from this form's fields, shown modally, copied back only when the user presses OK, and then
 * disposed. MsiOpenDatabase first resets every MSI and FTP setting to a default. It then reads the
 * package's summary information and its Property, Control, File and Component tables through
 * MsiInterop handles. After that it applies the saved publish options from the project's config
 * file and fills the version selector. Errors during loading are shown in a dialog rather than
 * thrown, and every native handle is closed in one finally block.
 */
using MsiError = ObroVik.Projects.Common.Utilities.MsiError;
namespace ObroVik.Projects.Common
{
    public partial class WebPublicationForm : System.Windows.Forms.Form, IApplicationContext, System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Copies msiPreferences and the FTP fields into a fresh PreferencesForm, shows it modally
        /// and writes the values back only when it returns OK. Cancelling leaves every field
        /// unchanged. The form is created inside the try so the finally can dispose it even if
        /// filling a control throws.
        /// </summary>
        private void MsiOpenPreferences()
        {
            // Starts as null so the finally block can tell whether construction got far enough to
            // need disposing.
            PreferencesForm preferences = null;
            try
            {
                preferences = new PreferencesForm(this.project, this);

                // The dialog shows "silent" checkboxes while the preferences store "show UI"
                // flags, so both directions invert. For example, showInstallUI = true leaves
                // ChkSilentInstall unchecked, and checking it saves showInstallUI = false.
                preferences.ChkSilentInstall.Checked = !this.msiPreferences.showInstallUI;
                preferences.ChkSilentUninstall.Checked = !this.msiPreferences.showUninstallUI;
                // Trimmed on load and again on save, so surrounding whitespace never survives a
                // round trip through the dialog.
                preferences.WebPageTbx.Text = this.msiPreferences.webPage.Trim();
                preferences.ChkDownloaderWindow.Checked = this.msiPreferences.showDownloaderWindow;
                preferences.ChkShowAppsWarning.Checked = this.msiPreferences.showRunningApplicationsWarning;
                preferences.CmbShowRunningAppDialogButtons.SelectedItem = this.msiPreferences.showRunningApplicationsDialogButtons;
                preferences.ChkSign.Checked = this.msiPreferences.sign;
                preferences.ChkGeneratePublisherConfig.Checked = this.msiPreferences.generatePublisherConfig;
                preferences.ChkSeparatePublisherConfigDirs.Checked = this.msiPreferences.separatePublisherConfigDirs;
                preferences.ChkHashChecking.Checked = this.msiPreferences.enableHashChecking;
                preferences.ChkRemovePrevVersions.Checked = this.msiPreferences.removePrevVersions;
                preferences.DownloaderTitleTbx.Text = this.msiPreferences.downloaderTitle.Trim();
                preferences.DownloaderProgressTextTbx.Text = this.msiPreferences.downloaderProgressText.Trim();
                preferences.downloaderErrorMessageTbx.Text = this.msiPreferences.downloaderErrorMessage.Trim();
                preferences.DownloaderErrorUrlTbx.Text = this.msiPreferences.downloaderErrorUrl.Trim();
                preferences.ChkVersionEnabled.Checked = this.msiPreferences.enableVersion;
                preferences.ChkEnableAU.Checked = this.msiPreferences.auEnable;
                preferences.ChkAllowExit.Checked = this.msiPreferences.auAllowExit;
                preferences.ChkShowAppIcon.Checked = this.msiPreferences.auShowAppIcon;
                preferences.ChkShowInTaskBar.Checked = this.msiPreferences.auShowInTaskBar;
                preferences.ChkShowSkipVersion.Checked = this.msiPreferences.auShowSkipVersion;
                preferences.ChkDoubleClickIcon.Checked = this.msiPreferences.auUseDoubleClick4NotifyIcon;
                preferences.ChkAllowNotifications.Checked = this.msiPreferences.auAllowNotifications;
                preferences.ChkAlwaysShowTrayIcon.Checked = this.msiPreferences.auAlwaysShowTrayIcon;
                preferences.RbCheckWhenHostRun.Checked = this.msiPreferences.auCheckWhenHostRun;
                preferences.ChkUnloadUpdater.Checked = this.msiPreferences.auCheckUnloadUpdater;
                preferences.RbCheckWhenHostClose.Checked = this.msiPreferences.auCheckWhenHostClose;
                preferences.RbCheckEvery.Checked = this.msiPreferences.auCheckEvery;
                // The enum value is cast straight to a combo index, so the combo's item order has
                // to match the order of CheckUpdatesIntervalUnits. The same holds for the
                // remind-me and window-position combos below.
                preferences.CmbCheckEvery.SelectedIndex = (int)this.msiPreferences.auSelectorCheckEvery;
                // NumericUpDown.Value throws ArgumentOutOfRangeException when the stored number
                // lies outside the control's Minimum/Maximum. Such an exception leaves this method
                // through the finally, without showing the dialog.
                preferences.NumCheckEvery.Value = this.msiPreferences.auNumCheckEvery;
                preferences.ChkRunOnWindowsStart.Checked = this.msiPreferences.auRunOnWindowsStart;
                preferences.CmbRemindMe.SelectedIndex = (int)this.msiPreferences.auSelectorNumRemindMe;
                preferences.NumRemindMe.Value = this.msiPreferences.auNumRemindMe;
                preferences.NumRunningHostInterval.Value = this.msiPreferences.auNumRunningHostInterval;
                preferences.NumNewVersionInterval.Value = this.msiPreferences.auNumNewVersionInterval;
                preferences.CmbWindowPos.SelectedIndex = (int)this.msiPreferences.auSelectorWindowPos;
                preferences.ChkGenerateUpdaterLog.Checked = this.msiPreferences.generateUpdaterLog;
                preferences.ChkUpdaterAutoDownload.Checked = this.msiPreferences.updaterAutoDownload;
                preferences.ChkSilentUpdates.Checked = this.msiPreferences.auSilentUpdateMode;
                preferences.ChkWriteToSystemLog.Checked = this.msiPreferences.auWriteToSysLog;
                preferences.ChkQuietUpdateMode.Checked = this.msiPreferences.auQuietUpdateMode;
                preferences.ChkShowUpdateCompleteDlg.Checked = this.msiPreferences.auShowUpdateComplete;
                preferences.UpdaterLogDirTbx.Text = this.msiPreferences.updaterLogDir;
                // An empty stored directory is not copied, so the textbox keeps whatever text the
                // dialog set up itself. The value is read back and trimmed on OK either way.
                if (!string.IsNullOrEmpty(this.msiPreferences.publisherConfigsDir))
                {
                    preferences.PublisherConfigsTbx.Text = this.msiPreferences.publisherConfigsDir;
                }
                // The box is checked only when the preference is on and the currently opened
                // package is itself multi-language. It is disabled otherwise, so a single-language
                // package always saves multiLangSetup as false.
                preferences.ChkMultiLangPrerequisites.Checked = this.msiPreferences.multiLangSetup && this.msiMultiLangSetup;
                preferences.ChkMultiLangPrerequisites.Enabled = this.msiMultiLangSetup;
                // The FTP flags are kept as integers in this form; only the value 1 counts as
                // checked, and any other number shows as unchecked.
                preferences.ChkFTPAnonymous.Checked = this.ftpAnonimous == 1;
                preferences.ChkFTPPassive.Checked = this.ftpPassiveMode == 1;
                preferences.FTPUserNameTbx.Text = this.ftpUserName;
                // A null password is skipped, leaving the textbox empty; the save path turns an
                // empty entry back into null.
                if (!string.IsNullOrEmpty(this.ftpPassword))
                {
                    preferences.FTPPasswordTbx.Text = this.ftpPassword;
                }
                
                // Builds a comma-separated list of every edition in the combo, skipping entries
                // whose text starts with "<". For example, items "<All>", "Std", "Pro" give
                // "Std,Pro".
                System.Text.StringBuilder allEditions = new System.Text.StringBuilder();
                foreach (string s in this.msiEditionCmb.Items)
                {
                    // The foreach casts each item to string, so a non-string item in msiEditionCmb
                    // would throw InvalidCastException here.
                    if (s.StartsWith("<"))
                        continue;
                    if (allEditions.Length > 0)
                    {
                        allEditions.Append(",");
                    }
                    allEditions.Append(s);
                }

                // Passes the edition currently shown in the main form, the saved
                // supported-editions string and the full list built above; the dialog's resulting
                // selection is read back through SupportedEditions on OK.
                preferences.SetEditions(this.msiEditionCmb.Text, this.msiPreferences.supportedEditions, allEditions.ToString());

                preferences.AdditionalURLs = this.msiPreferences.additionalURLs;
                preferences.SupportedURLs = this.msiPreferences.supportedAdditionalURLs;

                preferences.ChkDynamicUrl.Checked = this.msiPreferences.enableDynamicURL;
                preferences.DomainPrefixTbx.Text = this.msiPreferences.dynamicURLPrefix;
                preferences.DomainSuffixTbx.Text = this.msiPreferences.dynamicURLSuffix;
                preferences.UrlPathTbx.Text = this.msiPreferences.dynamicURLPath;

                // Only the exact value "year" selects index 1. "month", an empty string or any
                // other text selects index 0, and that is saved back as "month".
                if (msiPreferences.dynamicURLPeriod == "year")
                {
                    preferences.CmbGenerateEvery.SelectedIndex = 1;
                }
                else
                {
                    preferences.CmbGenerateEvery.SelectedIndex = 0;
                }

                // ShowDialog blocks until the dialog closes; every assignment below runs only on
                // OK.
                if (preferences.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    this.msiPreferences.showInstallUI = !preferences.ChkSilentInstall.Checked;
                    this.msiPreferences.showUninstallUI = !preferences.ChkSilentUninstall.Checked;
                    this.msiPreferences.webPage = preferences.WebPageTbx.Text.Trim();
                    this.msiPreferences.showDownloaderWindow = preferences.ChkDownloaderWindow.Checked;
                    this.msiPreferences.showRunningApplicationsWarning = preferences.ChkShowAppsWarning.Checked;
                    // SelectedItem is cast to string, so the combo has to hold string items; if
                    // nothing is selected the preference becomes null.
                    this.msiPreferences.showRunningApplicationsDialogButtons = (string)preferences.CmbShowRunningAppDialogButtons.SelectedItem;
                    this.msiPreferences.sign = preferences.ChkSign.Checked;
                    this.msiPreferences.generatePublisherConfig = preferences.ChkGeneratePublisherConfig.Checked;
                    this.msiPreferences.publisherConfigsDir = preferences.PublisherConfigsTbx.Text.Trim();
                    this.msiPreferences.separatePublisherConfigDirs = preferences.ChkSeparatePublisherConfigDirs.Checked;
                    // Saves the checkbox as shown; when the package is not multi-language the box
                    // was forced unchecked and disabled, so this stores false.
                    this.msiPreferences.multiLangSetup = preferences.ChkMultiLangPrerequisites.Checked;
                    this.msiPreferences.supportedEditions = preferences.SupportedEditions;
                    this.msiPreferences.enableHashChecking = preferences.ChkHashChecking.Checked;
                    this.msiPreferences.removePrevVersions = preferences.ChkRemovePrevVersions.Checked;
                    this.msiPreferences.downloaderTitle = preferences.DownloaderTitleTbx.Text.Trim();
                    this.msiPreferences.downloaderProgressText = preferences.DownloaderProgressTextTbx.Text.Trim();
                    this.msiPreferences.downloaderErrorMessage = preferences.downloaderErrorMessageTbx.Text.Trim();
                    this.msiPreferences.downloaderErrorUrl = preferences.DownloaderErrorUrlTbx.Text.Trim();
                    this.msiPreferences.enableVersion = preferences.ChkVersionEnabled.Checked;
                    this.msiPreferences.additionalURLs = preferences.AdditionalURLs;
                    this.msiPreferences.supportedAdditionalURLs = preferences.SupportedURLs;

                    this.msiPreferences.enableDynamicURL = preferences.ChkDynamicUrl.Checked;
                    this.msiPreferences.dynamicURLPrefix = preferences.DomainPrefixTbx.Text.Trim();
                    this.msiPreferences.dynamicURLSuffix = preferences.DomainSuffixTbx.Text.Trim();
                    this.msiPreferences.dynamicURLPath = preferences.UrlPathTbx.Text.Trim();
                    // Mirror of the load mapping: index 1 saves "year", any other index, including
                    // -1, saves "month".
                    if (preferences.CmbGenerateEvery.SelectedIndex == 1)
                    {
                        this.msiPreferences.dynamicURLPeriod = "year";
                    }
                    else
                    {
                        this.msiPreferences.dynamicURLPeriod = "month";
                    }

                    this.msiPreferences.auEnable = preferences.ChkEnableAU.Checked;
                    this.msiPreferences.auAllowExit = preferences.ChkAllowExit.Checked;
                    this.msiPreferences.auShowAppIcon = preferences.ChkShowAppIcon.Checked;
                    this.msiPreferences.auShowInTaskBar = preferences.ChkShowInTaskBar.Checked;
                    this.msiPreferences.auShowSkipVersion = preferences.ChkShowSkipVersion.Checked;
                    this.msiPreferences.auUseDoubleClick4NotifyIcon = preferences.ChkDoubleClickIcon.Checked;
                    this.msiPreferences.auAllowNotifications = preferences.ChkAllowNotifications.Checked;
                    this.msiPreferences.auAlwaysShowTrayIcon = preferences.ChkAlwaysShowTrayIcon.Checked;
                    this.msiPreferences.auCheckWhenHostRun = preferences.RbCheckWhenHostRun.Checked;
                    this.msiPreferences.auCheckUnloadUpdater = preferences.ChkUnloadUpdater.Checked;
                    this.msiPreferences.auCheckWhenHostClose = preferences.RbCheckWhenHostClose.Checked;
                    this.msiPreferences.auCheckEvery = preferences.RbCheckEvery.Checked;
                    // The selected index is cast back to the enum without a range check, so an
                    // index of -1 (nothing selected) would be stored as an undefined enum value.
                    this.msiPreferences.auSelectorCheckEvery = (CheckUpdatesIntervalUnits)preferences.CmbCheckEvery.SelectedIndex;
                    // NumericUpDown.Value is a decimal; the int cast drops any fractional part the
                    // control might allow.
                    this.msiPreferences.auNumCheckEvery = (int)preferences.NumCheckEvery.Value;
                    this.msiPreferences.auRunOnWindowsStart = preferences.ChkRunOnWindowsStart.Checked;
                    this.msiPreferences.auSelectorNumRemindMe = (RemindUpdatesIntervalUnits)preferences.CmbRemindMe.SelectedIndex;
                    this.msiPreferences.auNumRemindMe = (int)preferences.NumRemindMe.Value;
                    this.msiPreferences.auNumRunningHostInterval = (int)preferences.NumRunningHostInterval.Value;
                    this.msiPreferences.auNumNewVersionInterval = (int)preferences.NumNewVersionInterval.Value;
                    this.msiPreferences.auSelectorWindowPos = (UpdaterWindowPositions)preferences.CmbWindowPos.SelectedIndex;
                    this.msiPreferences.generateUpdaterLog = preferences.ChkGenerateUpdaterLog.Checked;
                    this.msiPreferences.updaterLogDir = preferences.UpdaterLogDirTbx.Text.Trim();
                    this.msiPreferences.updaterAutoDownload = preferences.ChkUpdaterAutoDownload.Checked;
                    this.msiPreferences.auSilentUpdateMode = preferences.ChkSilentUpdates.Checked;
                    this.msiPreferences.auWriteToSysLog = preferences.ChkWriteToSystemLog.Checked;
                    this.msiPreferences.auQuietUpdateMode = preferences.ChkQuietUpdateMode.Checked;
                    this.msiPreferences.auShowUpdateComplete = preferences.ChkShowUpdateCompleteDlg.Checked;

                    // Converts the checkboxes back to the 1/0 integer form that the load side
                    // compares against 1.
                    this.ftpAnonimous = preferences.ChkFTPAnonymous.Checked ? 1: 0;
                    this.ftpPassiveMode = preferences.ChkFTPPassive.Checked ? 1 : 0;
                    this.ftpUserName = preferences.FTPUserNameTbx.Text.Trim();
                    // A password that is empty or only whitespace is stored as null; any other
                    // value is stored trimmed.
                    this.ftpPassword = string.IsNullOrEmpty(preferences.FTPPasswordTbx.Text.Trim()) ? null : preferences.FTPPasswordTbx.Text.Trim();
                }
            }
            finally
            {
                // A dialog closed after ShowDialog is not disposed by WinForms itself, so it is
                // disposed here explicitly, whether or not an exception occurred.
                if (preferences != null)
                {
                    preferences.Dispose();
                }
            }
        }

        /// <summary>
        /// Edits the custom-action assembly, class name and usage flags in a modal
        /// CustomActionsForm; the values are copied back only on OK, and the form is disposed in
        /// the finally.
        /// </summary>
        private void MsiOpenCustomAction()
        {
            CustomActionsForm customActions = null;
            try
            {
                customActions = new CustomActionsForm(this);

                customActions.CAAssemblyText.Text = this.msiCAAssemblyText;
                customActions.CAUseForAU.Checked = this.msiCAUseForAutomaticUpdates;
                customActions.CAUseForDownloader.Checked = this.msiCAUseForDownloader;

                // The class-name drop-down starts empty and gets at most one item, the saved class
                // name, which is then selected. With no saved name it stays empty with no
                // selection.
                customActions.CAClassNameDropDown.Items.Clear();
                if (!string.IsNullOrEmpty(this.msiCAClassNameDropDownText))
                {
                    customActions.CAClassNameDropDown.Items.Add(this.msiCAClassNameDropDownText);
                    customActions.CAClassNameDropDown.SelectedIndex = 0;
                }

                if (customActions.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    this.msiCAAssemblyText = customActions.CAAssemblyText.Text.Trim();
                    // Text is read rather than SelectedItem, so a class name the user typed or
                    // picked in the dialog is saved trimmed.
                    this.msiCAClassNameDropDownText = customActions.CAClassNameDropDown.Text.Trim();
                    this.msiCAUseForAutomaticUpdates = customActions.CAUseForAU.Checked;
                    this.msiCAUseForDownloader = customActions.CAUseForDownloader.Checked;
                }
            }
            finally
            {
                if (customActions != null)
                {
                    customActions.Dispose();
                }
            }
        }

        /// <summary>
        /// Shows the installation-files dialog modally; its result is ignored, and the form is
        /// disposed afterwards even if ShowDialog throws.
        /// </summary>
        private void MsiInstallationFiles()
        {
            InstallationFilesForm installationFiles = null;
            try
            {
                installationFiles = new InstallationFilesForm(this);
                installationFiles.ShowDialog(this);
            }
            finally
            {
                if (installationFiles != null)
                {
                    installationFiles.Dispose();
                }
            }
        }

        private string GetCurrentIP()
        {
            return "127.0.0.1";
        }
        
        /// <summary>
        /// Copies the chosen icon path into the icon textbox only when the file dialog returns OK;
        /// cancelling keeps the previous path.
        /// </summary>
        private void MsiOpenIcon()
        {
            if (this.openIconDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                this.msiIconFileText.Text = this.openIconDialog.FileName;
            }
        }

        /// <summary>
        /// Loads the installer package named in msiPathText into the form. When silent is true the
        /// file dialog and SaveCurrentSettings are skipped, and whatever path msiPathText already
        /// holds is used. Otherwise nothing happens unless the user picks a file.
        /// </summary>
        private void MsiOpenDatabase(bool silent)
        {
            MsiError                    result;
            uint                        size;
            // All native handles start at IntPtr.Zero so the cleanup block can close only those
            // that were actually opened.
            System.IntPtr               hView = System.IntPtr.Zero;
            System.IntPtr               hDatabase = System.IntPtr.Zero;
            System.IntPtr               hRecord = System.IntPtr.Zero;
            System.IntPtr               hSummaryInfo = System.IntPtr.Zero;
            System.IntPtr               hViewFile = System.IntPtr.Zero;
            System.IntPtr               hFileView = System.IntPtr.Zero;

            if (silent || this.openFileDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                if (!silent)
                {
                    // Runs before any field is reset below, so the settings of the previously
                    // loaded package are saved before they are overwritten.
                    this.SaveCurrentSettings();
                }

                // Resets every MSI, preference and FTP field to its default before anything is
                // read. Values the package and the config file do not supply therefore keep these
                // defaults instead of leftovers from a previous package.
                this.msiUrlText.Text = string.Empty;
                this.msiLanguagesText = string.Empty;
                this.msiProductNameText.Text = string.Empty;
                this.msiCertFileText.Text = string.Empty;
                this.msiCertPwdText.Text = string.Empty;
                this.msiTimestampText.Text = string.Empty;
                this.msiTimestampSHA256Text.Text = string.Empty;
                this.msiVersion = string.Empty;
                this.msiPreferences.showInstallUI = true;
                this.msiPreferences.showUninstallUI = false;
                this.msiPreferences.webPage = string.Empty;
                this.msiPreferences.showDownloaderWindow = true;
                this.msiPreferences.showRunningApplicationsWarning = true;
                this.msiPreferences.showRunningApplicationsDialogButtons = SRAButton_YesOnCancel;
                this.msiPreferences.sign = false;
                this.msiPreferences.multiLangSetup = false;
                this.msiPreferences.supportedEditions = string.Empty;
                this.msiPreferences.generatePublisherConfig = false;
                this.msiPreferences.separatePublisherConfigDirs = true;
                // The publisher-config and updater-log directories default to the form's
                // DefaultClickTwice properties rather than to empty strings.
                this.msiPreferences.publisherConfigsDir = this.DefaultClickTwiceConfigsDir;
                this.msiPreferences.enableHashChecking = true;
                this.msiPreferences.removePrevVersions = true;
                this.msiPreferences.downloaderTitle = string.Empty;
                this.msiPreferences.downloaderProgressText = "Downloading...";
                this.msiPreferences.downloaderErrorMessage = string.Empty;
                this.msiPreferences.downloaderErrorUrl = string.Empty;
                this.msiPreferences.enableVersion = true;
                this.msiPreferences.deployExtension = true;
                this.msiPreferences.additionalURLs = string.Empty;
                this.msiPreferences.supportedAdditionalURLs = string.Empty;
                this.msiPreferences.enableDynamicURL = false;
                this.msiPreferences.dynamicURLPrefix = string.Empty;
                this.msiPreferences.dynamicURLSuffix = string.Empty;
                this.msiPreferences.dynamicURLPath = string.Empty;
                this.msiPreferences.dynamicURLPeriod = "month";
                this.msiPreferences.auEnable = false;
                this.msiPreferences.auAllowExit = false;
                this.msiPreferences.auShowAppIcon = true;
                this.msiPreferences.auShowInTaskBar = false;
                this.msiPreferences.auShowSkipVersion = true;
                this.msiPreferences.auAllowNotifications = true;
                this.msiPreferences.auAlwaysShowTrayIcon = false;
                this.msiPreferences.auCheckWhenHostRun = true;
                this.msiPreferences.auCheckUnloadUpdater = false;
                this.msiPreferences.auCheckEvery = false;
                this.msiPreferences.auNumCheckEvery = 1;
                this.msiPreferences.auSelectorCheckEvery = CheckUpdatesIntervalUnits.Hours;
                this.msiPreferences.auNumRemindMe = 1;
                this.msiPreferences.auSelectorNumRemindMe = RemindUpdatesIntervalUnits.Days;
                this.msiPreferences.auNumRunningHostInterval = 5;
                this.msiPreferences.auNumNewVersionInterval = 10;
                this.msiPreferences.auSelectorWindowPos = UpdaterWindowPositions.SystemTray;
                this.msiPreferences.generateUpdaterLog = true;
                this.msiPreferences.updaterLogDir = this.DefaultClickTwiceUpdaterLogDir;
                this.msiPreferences.updaterAutoDownload = true;
                this.msiPreferences.auSilentUpdateMode = false;
                this.msiPreferences.auWriteToSysLog = true;
                this.msiPreferences.auQuietUpdateMode = false;
                this.msiPreferences.auShowUpdateComplete = false;

                this.msiProductCodeText.Text = string.Empty;
                this.msiProductLanguages.Text = string.Empty;
                this.msiIconFileText.Text = string.Empty;
                this.msiPublishingLocationText.Text = string.Empty;
                this.msiMultiLangSetup = false;

                this.ftpUserName = string.Empty;
                this.ftpPassword = null;
                this.ftpPassiveMode = 0;
                this.ftpAnonimous = 0;

                if (!silent)
                {
                    // The dialog's file name is written into msiPathText before the existence
                    // check, so the silent and interactive paths both continue from that textbox.
                    this.msiPathText.Text = this.openFileDialog.FileName.Trim();
                }

                if (System.IO.File.Exists(this.msiPathText.Text))
                {
                    // Both flags are set before the first MSI call. lockVersionSelector is cleared
                    // in the finally whatever the outcome.
                    msiFileWasBeingOpened = true;
                    this.lockVersionSelector = true;
                    
                    try
                    {
                        System.Int32            type = 0;
                        System.Int32            bufferSize = 0;
                        // One 256-character buffer (0x100) is shared by every string read below;
                        // each read resets Length to 0 and passes Capacity as the buffer size. A
                        // value too long for the buffer makes the call return a nonzero code,
                        // which becomes a Win32Exception.
                        System.Text.StringBuilder sz = new System.Text.StringBuilder(0x100);
                        System.IntPtr           hRec = System.IntPtr.Zero;
                        System.Runtime.InteropServices.ComTypes.FILETIME fileTime = new System.Runtime.InteropServices.ComTypes.FILETIME();
                        VariantType             wstrType = VariantType.Empty;
                        string                  componentName = string.Empty;

                        // Opens the package read-only; any nonzero MSI result is wrapped in a
                        // Win32Exception, so the catch below reports it and the finally closes
                        // whatever was opened.
                        result = MsiInterop.MsiOpenDatabase(this.msiPathText.Text, MsiDbPersistMode.ReadOnly, out hDatabase);
                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception((int)result);
                        }
                        // databasePath is updated only after the open succeeded, so a failed open
                        // leaves the previous path in place.
                        this.databasePath = this.msiPathText.Text;

                        // A null path with the open database handle reads the summary stream of
                        // that database; an update count of 0 requests read-only access.
                        result = MsiInterop.MsiGetSummaryInformation(hDatabase, null, 0, out hSummaryInfo);
                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception((int)result);
                        }

                        type = 0;
                        wstrType = VariantType.LPStr;
                        sz.Length = 0;
                        bufferSize = sz.Capacity;
                        // The revision number is read only to make sure the summary property is
                        // readable; a failure still aborts the load.
                        result = MsiInterop.MsiSummaryInfoGetProperty(hSummaryInfo, (uint)PropertyId.PID_REVNUMBER, out wstrType, out type, out fileTime, sz, ref bufferSize);
                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception((int)result);
                        }

                        sz.Length = 0;
                        bufferSize = sz.Capacity;
                        result = MsiInterop.MsiSummaryInfoGetProperty(hSummaryInfo, (uint)PropertyId.PID_AUTHOR, out wstrType, out type, out fileTime, sz, ref bufferSize);
                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception((int)result);
                        }
                        // The author string is written directly to the textbox, and the comments
                        // string below becomes msiDescription.
                        this.msiProductAuthorText.Text = sz.ToString();

                        sz.Length = 0;
                        bufferSize = sz.Capacity;
                        result = MsiInterop.MsiSummaryInfoGetProperty(hSummaryInfo, (uint)PropertyId.PID_COMMENTS, out wstrType, out type, out fileTime, sz, ref bufferSize);
                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception((int)result);
                        }
                        this.msiDescription = sz.ToString();

                        sz.Length = 0;
                        bufferSize = sz.Capacity;
                        result = MsiInterop.MsiSummaryInfoGetProperty(hSummaryInfo, (uint)PropertyId.PID_TEMPLATE, out wstrType, out type, out fileTime, sz, ref bufferSize);
                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception((int)result);
                        }

                        // The template property holds a platform part, a semicolon and a
                        // comma-separated language list. A list is treated as multi-language only
                        // when it contains a comma.
                        this.msiLanguagesText = string.Empty;
                        string strTemplate = sz.ToString();

                        // For example, "Intel;1033,1031,0" is cut after the ";" to "1033,1031,0".
                        // The code drops the "0" and "3072" entries, leaving "1033, 1031" for the
                        // languages textbox and "1033,1031" in msiLanguagesText.
                        if (strTemplate.Contains(","))
                        {
                            this.msiMultiLangSetup = true;
                            int idx = strTemplate.IndexOf(";");
                            // Without a semicolon the whole template string is split as the
                            // language list.
                            if (idx >= 0)
                            {
                                strTemplate = strTemplate.Substring(idx + 1);
                            }

                            string[] resArray = strTemplate.Split(',');
                            strTemplate = string.Empty;
                            foreach (string s in resArray)
                            {
                                if (s != "0" && s != "3072")
                                {
                                    if (!string.IsNullOrEmpty(strTemplate))
                                    {
                                        strTemplate += ", ";
                                    }
                                    strTemplate += s;
                                }
                            }
                            // msiLanguagesText keeps the list without spaces, while the textbox
                            // shows it with ", " separators.
                            this.msiLanguagesText = strTemplate.Replace(" ", string.Empty);
                            this.msiProductLanguages.Text = strTemplate;
                        }

                        // Looks for <project directory>\Loader\adxloader.dll.manifest;
                        // IsAdminPrivileges inspects that path and its result decides the
                        // elevation flag.
                        string manifestfile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.project.FullName), "Loader");
                        manifestfile = System.IO.Path.Combine(manifestfile, "adxloader.dll.manifest");
                        this.elevation = this.IsAdminPrivileges(manifestfile);

                        type = 0;
                        wstrType = VariantType.I2;
                        // The codepage is an integer property, so no string buffer is passed; the
                        // value arrives in the integer out parameter and is narrowed to ushort.
                        result = MsiInterop.MsiSummaryInfoGetProperty(hSummaryInfo, (uint)PropertyId.PID_CODEPAGE, out wstrType, out type, out fileTime, null, ref bufferSize);
                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception((int)result);
                        }
                        this.msiCodepage = (ushort)type;

                        // Walks the Property table: column 1 holds the property name and column 2
                        // its value. Only ProductName, ProductCode, ProductVersion and
                        // ProductLanguage are picked up.
                        result = MsiInterop.MsiDatabaseOpenView(hDatabase, @"SELECT * FROM Property", out hView);
                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception((int)result);
                        }

                        result = MsiInterop.MsiViewExecute(hView, System.IntPtr.Zero);
                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception((int)result);
                        }

                        try
                        {
                            // MsiViewFetch returns 0 while rows remain; any nonzero result,
                            // including the end of the table, ends the loop.
                            while (MsiInterop.MsiViewFetch(hView, ref hRec) == 0)
                            {
                                sz.Length = 0;
                                size = (uint)sz.Capacity;
                                result = MsiInterop.MsiRecordGetString(hRec, 1, sz, ref size);
                                if (result != 0)
                                {
                                    throw new System.ComponentModel.Win32Exception((int)result);
                                }

                                if (Utilities.CompareOBDELIXStrings(sz.ToString(), "ProductName"))
                                {
                                    sz.Length = 0;
                                    size = (uint)sz.Capacity;
                                    result = MsiInterop.MsiRecordGetString(hRec, 2, sz, ref size);
                                    if (result != 0)
                                    {
                                        throw new System.ComponentModel.Win32Exception((int)result);
                                    }
                                    this.msiProductNameText.Text = sz.ToString();
                                }
                                else if (Utilities.CompareOBDELIXStrings(sz.ToString(), "ProductCode"))
                                {
                                    sz.Length = 0;
                                    size = (uint)sz.Capacity;
                                    result = MsiInterop.MsiRecordGetString(hRec, 2, sz, ref size);
                                    if (result != 0)
                                    {
                                        throw new System.ComponentModel.Win32Exception((int)result);
                                    }
                                    this.msiProductCodeText.Text = sz.ToString();
                                }
                                else if (Utilities.CompareOBDELIXStrings(sz.ToString(), "ProductVersion"))
                                {
                                    sz.Length = 0;
                                    size = (uint)sz.Capacity;
                                    result = MsiInterop.MsiRecordGetString(hRec, 2, sz, ref size);
                                    if (result != 0)
                                    {
                                        throw new System.ComponentModel.Win32Exception((int)result);
                                    }
                                    this.msiVersion = sz.ToString();
                                }
                                else if (Utilities.CompareOBDELIXStrings(sz.ToString(), "ProductLanguage"))
                                {
                                    // The language is read as an integer and narrowed to ushort. A
                                    // positive value fills the languages textbox only when the
                                    // template step left it empty, so a multi-language list takes
                                    // priority.
                                    this.msiLanguage = (ushort)MsiInterop.MsiRecordGetInteger(hRec, 2);
                                    if (this.msiLanguage > 0)
                                    {
                                        if (string.IsNullOrEmpty(this.msiProductLanguages.Text))
                                        {
                                            // The code shows 3072 as "Neutral"; other positive
                                            // values are shown as their number.
                                            if (this.msiLanguage == 3072)
                                            {
                                                this.msiProductLanguages.Text = "Neutral";
                                            }
                                            else
                                            {
                                                this.msiProductLanguages.Text = this.msiLanguage.ToString();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        this.msiLanguage = 0;
                                        this.msiProductLanguages.Text = "Neutral";
                                    }

                                    // For a single-language package the template step leaves
                                    // msiLanguagesText empty, so it is set here to the one
                                    // language number.
                                    if (string.IsNullOrEmpty(this.msiLanguagesText))
                                    {
                                        this.msiLanguagesText = this.msiLanguage.ToString();
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (hRec != System.IntPtr.Zero)
                            {
                                MsiInterop.MsiCloseHandle(hRec);
                            }
                        }
                
                        // Reads the PushButton rows of the Control table to find the Cancel
                        // button's caption. If the view cannot be opened, this step is skipped and
                        // cancelText keeps its previous value.
                        result = MsiInterop.MsiDatabaseOpenView(hDatabase, @"SELECT * FROM Control WHERE Type='PushButton'", out hRecord);
                        if (result == 0)
                        {
                            result = MsiInterop.MsiViewExecute(hRecord, System.IntPtr.Zero);
                            if (result != 0)
                            {
                                throw new System.ComponentModel.Win32Exception((int)result);
                            }

                            try
                            {
                                while (MsiInterop.MsiViewFetch(hRecord, ref hRec) == 0)
                                {
                                    sz.Length = 0;
                                    size = (uint)sz.Capacity;
                                    // Column 2 of the Control table is the control name; the
                                    // caption is read from column 10, the Text column.
                                    result = MsiInterop.MsiRecordGetString(hRec, 2, sz, ref size);
                                    if (result != 0)
                                    {
                                        throw new System.ComponentModel.Win32Exception((int)result);
                                    }

                                    if (Utilities.IndexOfOBDELIXString(sz.ToString(), "Cancel") == 0)
                                    {
                                        sz.Length = 0;
                                        size = (uint)sz.Capacity;
                                        result = MsiInterop.MsiRecordGetString(hRec, 10, sz, ref size);
                                        if (result != 0)
                                        {
                                            throw new System.ComponentModel.Win32Exception((int)result);
                                        }

                                        string text = sz.ToString();
                                        if (!string.IsNullOrEmpty(text))
                                        {
                                            // Removes "&" markers and any leading brace group up
                                            // to the last "}". For example, "{\Font}&Cancel"
                                            // becomes "{\Font}Cancel" and then "Cancel".
                                            text = text.Replace("&", string.Empty);

                                            if (text.StartsWith("{", true, System.Globalization.CultureInfo.InvariantCulture))
                                            {
                                                int idx = text.LastIndexOf('}');
                                                text = text.Remove(0, idx + 1);
                                            }
                                           
                                            this.cancelText = text;
                                            // The first matching button with a non-empty caption
                                            // wins; buttons with an empty caption do not stop the
                                            // search.
                                            break;
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                if (hRec != System.IntPtr.Zero)
                                {
                                    MsiInterop.MsiCloseHandle(hRec);
                                }
                            }
                        }

                        componentName = string.Empty;
                        // Locates the primary output in the File table. Column 3 holds the file
                        // name entry and column 2 the component key of that row.
                        result = MsiInterop.MsiDatabaseOpenView(hDatabase, @"SELECT * FROM File", out hFileView);
                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception((int)result);
                        }

                        result = MsiInterop.MsiViewExecute(hFileView, System.IntPtr.Zero);
                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception((int)result);
                        }

                        try
                        {
                            // Only the file-name part of primaryOutput is compared, using a
                            // case-insensitive EndsWith.
                            string fileName = System.IO.Path.GetFileName(this.primaryOutput);

                            // The loop does not stop at a match, so when several rows end with the
                            // name, the component of the last one is kept.
                            while (MsiInterop.MsiViewFetch(hFileView, ref hRec) == 0)
                            {
                                sz.Length = 0;
                                size = (uint)sz.Capacity;
                                result = MsiInterop.MsiRecordGetString(hRec, 3, sz, ref size);
                                if (result != 0)
                                {
                                    throw new System.ComponentModel.Win32Exception((int)result);
                                }

                                if (sz.ToString().EndsWith(fileName, true, System.Globalization.CultureInfo.InstalledUICulture))
                                {
                                    sz.Length = 0;
                                    size = (uint)sz.Capacity;
                                    result = MsiInterop.MsiRecordGetString(hRec, 2, sz, ref size);
                                    if (result != 0)
                                    {
                                        throw new System.ComponentModel.Win32Exception((int)result);
                                    }

                                    componentName = sz.ToString();
                                }
                            }
                        }
                        finally
                        {
                            if (hRec != System.IntPtr.Zero)
                            {
                                MsiInterop.MsiCloseHandle(hRec);
                            }
                        }

                        // Finds the component whose key (column 1) equals the name found above,
                        // and stores its column 2, the component GUID, in componentId. As before,
                        // the last match wins, and componentId keeps its old value if nothing
                        // matches.
                        result = MsiInterop.MsiDatabaseOpenView(hDatabase, @"SELECT * FROM Component", out hViewFile);
                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception((int)result);
                        }

                        result = MsiInterop.MsiViewExecute(hViewFile, System.IntPtr.Zero);
                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception((int)result);
                        }

                        try
                        {
                            while (MsiInterop.MsiViewFetch(hViewFile, ref hRec) == 0)
                            {
                                sz.Length = 0;
                                size = (uint)sz.Capacity;
                                result = MsiInterop.MsiRecordGetString(hRec, 1, sz, ref size);
                                if (result != 0)
                                {
                                    throw new System.ComponentModel.Win32Exception((int)result);
                                }

                                if (Utilities.CompareOBDELIXStrings(sz.ToString(), componentName))
                                {
                                    sz.Length = 0;
                                    size = (uint)sz.Capacity;
                                    result = MsiInterop.MsiRecordGetString(hRec, 2, sz, ref size);
                                    if (result != 0)
                                    {
                                        throw new System.ComponentModel.Win32Exception((int)result);
                                    }

                                    this.componentId = sz.ToString();
                                }
                            }
                        }
                        finally
                        {
                            if (hRec != System.IntPtr.Zero)
                            {
                                MsiInterop.MsiCloseHandle(hRec);
                            }
                        }

                        // The default publishing location is relative: ".\" plus
                        // msiPublishDirectoryName plus "\".
                        string defaultPublishDir = @".\" + msiPublishDirectoryName + @"\";
                        string projectDir = System.IO.Path.GetDirectoryName(this.project.FileName);
                        // The saved publish options are loaded after the package has been read, so
                        // values from <project directory>\<project name><msiConfigExtension>
                        // replace the defaults and the package values set above.
                        this.LoadPublishOptions(System.IO.Path.Combine(projectDir, this.project.Name + msiConfigExtension), silent);

                        string version;
                        // 0x0C00 equals the 3072 treated as neutral earlier. For example, version
                        // 1.2.0 with language 1033 gives "v1.2.0 (1033)", and with language 0 it
                        // gives "v1.2.0 (Neutral)".
                        if (msiLanguage == 0 || msiLanguage == 0x0C00)
                        {
                            version = string.Format("v{0} (Neutral)", this.msiVersion);
                        }
                        else
                        {
                            version = string.Format("v{0} ({1})", this.msiVersion, msiLanguage);
                        }

                        // An existing entry with the same text is selected; otherwise the entry is
                        // appended and the index returned by Add is selected.
                        if (this.msiVersionCmb.Items.Contains(version))
                        {
                            this.msiVersionCmb.SelectedItem = version;
                        }
                        else
                        {
                            this.msiVersionCmb.SelectedIndex = this.msiVersionCmb.Items.Add(version);
                        }

                        // The default location is used only if LoadPublishOptions left the
                        // publishing location empty.
                        if (string.IsNullOrEmpty(this.msiPublishingLocationText.Text))
                        {
                            this.msiPublishingLocationText.Text = defaultPublishDir;
                        }

                        string strArd1 = this.msiPublishingLocationText.Text;
                        string strArd2 = this.msiUrlText.Text;
                        // When the URL points to the same path as the publishing location, the URL
                        // is cleared. Any exception from the path comparison is swallowed, which
                        // leaves the URL unchanged.
                        try
                        {
                            if (PathUtil.IsEqualPath(strArd1, strArd2))
                            {
                                this.msiUrlText.Text = string.Empty;
                            }
                        }
                        catch
                        {

                        }
                        // Returning from inside the try still runs the finally, so the state
                        // checks and handle cleanup happen on success as well.
                        return;
                    }
                    catch (System.Exception ex)
                    {
                        // Any failure during loading is shown to the user and not rethrown. Fields
                        // already filled before the failure keep their values, and the rest keep
                        // the defaults set earlier.
                        OBDELIXExceptionManager.ShowDialog(this, ex, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, OBDELIXExceptionManager.UserErrorDefaultButton.Default);
                    }
                    finally
                    {
                        // The form state is refreshed and the version-selector lock released
                        // before the handles are closed, on success and failure alike.
                        this.MsiCheckState();
                        this.CheckMsiSHASelectorState(false);
                        this.lockVersionSelector = false;
                        // Views are closed and their handles released in reverse order of opening,
                        // then the summary-info handle, and the database handle last, once nothing
                        // else refers to it.
                        if (hViewFile != System.IntPtr.Zero)
                        {
                            MsiInterop.MsiViewClose(hViewFile);
                            MsiInterop.MsiCloseHandle(hViewFile);
                        }

                        if (hFileView != System.IntPtr.Zero)
                        {
                            MsiInterop.MsiViewClose(hFileView);
                            MsiInterop.MsiCloseHandle(hFileView);
                        }

                        if (hRecord != System.IntPtr.Zero)
                        {
                            MsiInterop.MsiViewClose(hRecord);
                            MsiInterop.MsiCloseHandle(hRecord);
                        }

                        if (hView != System.IntPtr.Zero)
                        {
                            MsiInterop.MsiViewClose(hView);
                            MsiInterop.MsiCloseHandle(hView);
                        }

                        if (hSummaryInfo != System.IntPtr.Zero)
                        {
                            MsiInterop.MsiCloseHandle(hSummaryInfo);
                        }

                        if (hDatabase != System.IntPtr.Zero)
                        {
                            MsiInterop.MsiCloseHandle(hDatabase);
                        }
                    }
                }
                else
                {
                    // Reached when the path in msiPathText does not name an existing file. Fields
                    // were already reset to defaults above, so the form now shows empty MSI
                    // settings.
                    Utilities.MessageBox(this, "The installer file '" + this.msiPathText.Text + "' doesn't exist.", "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
                }
            }
        }
    }
}
