/*
 * Turns the publishing choices held by the form into an appSettings-based configuration and a
 * batch command for an external publisher, and copies a prepared installation folder to a local
 * folder, network path or FTP server on a background worker. The configuration writer loads an
 * earlier generated config or a template, overwrites only the keys it finds in the
 * clickTwice.Settings section, and saves the result under a language- and version-specific name or
 * folder. The upload runs in bwAsync_DoWork, which reports file names to bwAsync_ProgressChanged
 * and leaves any failure in msiPublishException for bwAsync_RunWorkerCompleted to show. The copy,
 * upload and delete helpers share IsCancelled and check it between steps, so a cancel stops the
 * work at the next check.
 */
using Microsoft.Build.Utilities;
using EnvDTE;
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

namespace ObroVik.Projects.Common
{
    public partial class WebPublicationForm : System.Windows.Forms.Form, IApplicationContext
    {

        #region Fields and properties
        /// <summary>
        /// Takes the text before the first dot of the DTE automation object's Version string and
        /// converts it to an integer, so a version of the form "N.M" yields N. A string with no dot
        /// is converted whole, and non-numeric text makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        private int GetMajorVSVersion()
        {
            return Convert.ToInt32(((EnvDTE.DTE)this.project.DTE).Version.Split('.')[0]);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds the publisher configuration for one language and version. It loads either the
        /// previously generated config or the template at templatePath, overwrites individual
        /// entries of the clickTwice.Settings section in the publish.Settings group with values
        /// from the form and msiPreferences, then saves the result to exeConfigPath. Only keys
        /// already present in that section are written; a key absent from the loaded file is
        /// skipped, and any key not set here keeps the value it had in the loaded file. Nothing is
        /// saved, and no batch file is written, when the publish.Settings group is missing or has
        /// no sections.
        /// </summary>
        private void GenerateClickTwiceConfig(string templatePath, string configRootDir,
            bool separateConfigVersions, string language, string version, X509Certificate2 certificate)
        {
            // Set only when an existing config was copied to a .temp file; the finally block
            // relies on it to decide whether that copy must be deleted.
            bool useTempConfig = false;
            string configSuffix = string.Empty;
            string tempConfigFilePath = string.Empty;

            // Defaults to the root; in the combined layout every language and version shares this
            // one directory and is told apart by the file name suffix instead.
            string configDir = configRootDir;
            
            try
            {
                // Two layouts: with separateConfigVersions, language "en" and version "1.0" give
                // configRootDir\en\1.0\adxpublisher.exe.config and publish.bat beside it; without
                // it, they give configRootDir\adxpublisher(en)(1.0).exe.config and
                // configRootDir\publish(en)(1.0).bat.
                if (separateConfigVersions)
                {
                    configDir = Path.Combine(configRootDir, language + "\\" + version);
                }
                else
                {
                    configSuffix = "(" + language + ")(" + version + ")";
                }
                string exeConfigFilename = "adxpublisher" + configSuffix + ".exe.config";
                string batchFilename = "publish" + configSuffix + ".bat";
                // Both paths hang off configDir, and exeConfigPath is also the base for every
                // relative path computed below.
                string exeConfigPath = Path.Combine(configDir, exeConfigFilename);
                string batchPath = Path.Combine(configDir, batchFilename);

                // The mapped file is only the source that OpenMappedExeConfiguration reads; the
                // result is always written to exeConfigPath by SaveAs, so source and destination
                // differ in both branches.
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                // An existing config is opened from a copy rather than in place, so values of keys
                // this method does not set carry over into the regenerated file; a .temp file left
                // from an earlier run is overwritten by the copy.
                if (System.IO.File.Exists(exeConfigPath))
                {
                    tempConfigFilePath = exeConfigPath + ".temp";
                    System.IO.File.Copy(exeConfigPath, tempConfigFilePath, true);
                    map.ExeConfigFilename = tempConfigFilePath;
                    useTempConfig = true;
                }
                else
                {
                    // First generation for this language and version: the template is the source,
                    // and the target directory is created here because both SaveAs and the batch
                    // file write into it.
                    map.ExeConfigFilename = templatePath;
                    if (!Directory.Exists(configDir))
                    {
                        Directory.CreateDirectory(configDir);
                    }
                }

                // ConfigurationUserLevel.None opens only the mapped file itself, with no per-user
                // configuration files layered over it.
                System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(
                    map, ConfigurationUserLevel.None);

                ConfigurationSectionGroup sectionGroup = config.GetSectionGroup("publish.Settings");

                // The whole rewrite, the save and the batch step all depend on this group existing
                // with at least one section.
                if (sectionGroup != null && sectionGroup.Sections.Count > 0)
                {
                    AppSettingsSection section = sectionGroup.Sections["clickOnce.Settings"] as AppSettingsSection;
                    // Clearing the collection marks the section as changed, so the emptied
                    // ClickOnce settings are what SaveAs writes out.
                    if (section != null && section.Settings.Count > 0)
                    {
                        // Clear ClickOnce settings to prevent problems with old ClickOnce settings while downloading the application
                        section.Settings.Clear();
                    }

                    section = sectionGroup.Sections["clickTwice.Settings"] as AppSettingsSection;
                    // A missing or empty clickTwice.Settings section skips every assignment below,
                    // but the file is still saved afterwards with the cleared ClickOnce section.
                    if (section != null && section.Settings.Count > 0)
                    {
                        // Reused for every lookup; the KeyValueConfigurationCollection indexer
                        // returns null for a key the section does not contain, which is why each
                        // write is guarded.
                        KeyValueConfigurationElement setting;
                        // MSI SETTINGS SECTION

                        string projectDir = Path.GetDirectoryName(this.project.FullName);

                        // requiresElevation - whether the installed application requires to be installed for Administrators-only
                        setting = section.Settings["requiresElevation"];
                        // Boolean settings are stored as the lowercase strings "true" and "false",
                        // the form used by every flag in this section.
                        if (setting != null)
                        {
                                setting.Value = this.elevation ? "true" : "false";
                        }

                        #region installerFile
                        setting = section.Settings["installerFile"];
                        if (setting != null)
                        {
                            // The value is first stored as typed, so an unrooted path is kept
                            // verbatim; only a rooted path is rewritten below.
                            string installerFile = this.msiPathText.Text.Trim();
                            setting.Value = installerFile;

                            if (Path.IsPathRooted(installerFile))
                            { // Only if file is in the same drive
                                // The relative directory is computed from the folder holding the
                                // generated config, which is also the working directory the batch
                                // file passes to the publisher. A null result leaves the absolute
                                // path in place. For C:\out\setup.msi and a returned directory R,
                                // the stored value becomes R\setup.msi.
                                string relativeDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(exeConfigPath), Path.GetDirectoryName(installerFile));
                                if (relativeDir != null)
                                {
                                    setting.Value = Path.Combine(relativeDir, Path.GetFileName(installerFile));
                                }
                            }
                        }
                        #endregion
                        #region publishingLocation
                        setting = section.Settings["publishingLocation"];
                        if (setting != null)
                        {
                            // The raw text is stored first; ParseTargetLocation may rewrite
                            // normalizedPath through its ref parameter, and only a Local result
                            // replaces the stored value with the normalized form.
                            string publishingLocation = this.msiPublishingLocationText.Text.Trim();
                            string normalizedPath = publishingLocation;
                            setting.Value = publishingLocation;

                            // Do not convert FTP addresses and relative paths with subdirectory navigation (../)
                            if (Utilities.ParseTargetLocation(ref normalizedPath, projectDir) == Utilities.PublishType.Local)
                            {
                                publishingLocation = normalizedPath;
                                if (Path.IsPathRooted(publishingLocation))
                                { // Only if file is in the same drive
                                    // Unlike the installer and certificate entries, this value is
                                    // a directory, so it is passed whole and the relative
                                    // directory itself becomes the setting, with no file name
                                    // appended.
                                    string relativeDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(exeConfigPath), publishingLocation);
                                    if (relativeDir != null)
                                    {
                                        setting.Value = relativeDir;
                                    }
                                }
                            }
                        }
                        #endregion
                        #region installationUrl
                        setting = section.Settings["installationUrl"];
                        if (setting != null)
                        {
                            // Handled the same way as publishingLocation: any result other than
                            // Local keeps the text as typed, while a local folder that resolves to
                            // a rooted path is stored relative to the config's folder.
                            string installationUrl = this.msiUrlText.Text.Trim();
                            string normalizedPath = installationUrl;
                            setting.Value = installationUrl;

                            // Do not convert FTP addresses and relative paths with subdirectory navigation (../)
                            if (Utilities.ParseTargetLocation(ref normalizedPath, projectDir) == Utilities.PublishType.Local)
                            {
                                installationUrl = normalizedPath;
                                if (Path.IsPathRooted(installationUrl))
                                { // Only if file is in the same drive
                                    string relativeDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(exeConfigPath), installationUrl);
                                    if (relativeDir != null)
                                    {
                                        setting.Value = relativeDir;
                                    }
                                }
                            }
                        }
                        #endregion

                        setting = section.Settings["additionalInstallationURLs"];
                        if (setting != null)
                        {
                            // The additional URLs are copied unchanged from msiPreferences, with
                            // no trimming or path conversion.
                            setting.Value = this.msiPreferences.supportedAdditionalURLs;
                        }

                        #region certificateFile
                        // The certificate text decides which keys are written: a store reference
                        // fills certificateSubjectName and certificateThumbprint and leaves
                        // certificateFile as loaded, while a file path fills only certificateFile
                        // and leaves the other two as loaded.
                        string certificateFile = this.msiCertFileText.Text.Trim();
                        if (IsCertificateStoreFormat(certificateFile))
                        { // "CurrentUser;My;95e32e75d152449d4b95d065cc7c985f81b81a98;YourSubjectNameHere"
                            string storeLocation = string.Empty;
                            string subjectName = string.Empty;
                            // The extracted value is written only when ExtractCertificateIssuer
                            // reports success; otherwise certificateSubjectName keeps its loaded
                            // value.
                            if (ExtractCertificateIssuer(certificateFile, out storeLocation, out subjectName))
                            {
                                setting = section.Settings["certificateSubjectName"];
                                if (setting != null)
                                {
                                    setting.Value = storeLocation;
                                }
                            }
                            setting = section.Settings["certificateThumbprint"];
                            // The thumbprint is taken from the certificate argument, not parsed
                            // from the text, and is left as loaded when no certificate was passed.
                            if (setting != null && certificate != null)
                            {
                                setting.Value = certificate.Thumbprint;
                            }
                        }
                        else
                        {
                            setting = section.Settings["certificateFile"];
                            if (setting != null)
                            {
                                setting.Value = certificateFile;
                                // Same relative-path rule as the installer file: the folder part
                                // is made relative to the config's folder and the file name is
                                // appended again.
                                if (Path.IsPathRooted(certificateFile))
                                { // Only if file is in the same drive
                                    string relativeDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(exeConfigPath), Path.GetDirectoryName(certificateFile));
                                    if (relativeDir != null)
                                    {
                                        setting.Value = Path.Combine(relativeDir, Path.GetFileName(certificateFile));
                                    }
                                }
                            }
                        }
                        #endregion
                        setting = section.Settings["certificatePassword"];
                        if (setting != null)
                        {
                            // Trimmed like the other text boxes, so leading or trailing spaces
                            // typed in the password are not kept.
                            setting.Value = this.msiCertPwdText.Text.Trim();
                        }
                        setting = section.Settings["sha1Enabled"];
                        if (setting != null)
                        {
                            // The SHA-1 and SHA-256 flags are written independently, so both may
                            // be "true" at once.
                            setting.Value = this.msiSHA1.Checked ? "true" : "false";
                        }
                        setting = section.Settings["sha256Enabled"];
                        if (setting != null)
                        {
                            setting.Value = this.msiSHA256.Checked ? "true" : "false";
                        }
                        setting = section.Settings["timestampUrl"];
                        if (setting != null)
                        {
                            setting.Value = this.msiTimestampText.Text.Trim();
                        }
                        setting = section.Settings["timestampSHA256Url"];
                        if (setting != null)
                        {
                            setting.Value = this.msiTimestampSHA256Text.Text.Trim();
                        }
                        // MSI SETTINGS SECTION END

                        // WEB & OTHER SETTINGS SECTION
                        setting = section.Settings["edition"];
                        if (setting != null)
                        {
                            // Uses the combo box's displayed text, trimmed, rather than a selected
                            // index.
                            setting.Value = this.msiEditionCmb.Text.Trim();
                        }
                        setting = section.Settings["supportedEditions"];
                        if (setting != null)
                        {
                            // Edition lists are held comma-separated in msiPreferences but written
                            // semicolon-separated: "Std, Pro" becomes "Std; Pro", because only
                            // commas are replaced and only the ends are trimmed.
                            setting.Value = this.msiPreferences.supportedEditions.Trim().Replace(",", ";");
                        }

                        // FileName of the Downloader (small application that checks for updates and downloads MSI file)
                        setting = section.Settings["downloaderFileName"];
                        if (setting != null)
                        {
                            // Stored as a bare value with no path conversion, unlike the assembly
                            // and icon entries.
                            setting.Value = this.downloaderFileName;
                        }

                        // CustomActionAssembly (.NET assembly file name that contains custom msi action to execute while using MSIEXEC, DTF)
                        setting = section.Settings["customActionAssembly"];
                        if (setting != null)
                        {
                            // Same relative-path rule as the installer file, applied to
                            // customActionFilePath instead of a text box.
                            setting.Value = this.customActionFilePath;
                            if (Path.IsPathRooted(this.customActionFilePath))
                            { // Only if file is in the same drive
                                string relativeDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(exeConfigPath), Path.GetDirectoryName(this.customActionFilePath));
                                if (relativeDir != null)
                                {
                                    setting.Value = Path.Combine(relativeDir, Path.GetFileName(this.customActionFilePath));
                                }
                            }
                        }
                        setting = section.Settings["customActionClass"];
                        if (setting != null)
                        {
                            setting.Value = this.customActionClassName;
                        }
                        
                        setting = section.Settings["enableCAForDownloader"];
                        if (setting != null)
                        {
                            // The custom-action flags for the downloader and for automatic updates
                            // are independent of each other.
                            setting.Value = this.msiCAUseForDownloader ? "true" : "false";
                        }
                        setting = section.Settings["enableCAForUpdater"];
                        if (setting != null)
                        {
                            setting.Value = this.msiCAUseForAutomaticUpdates ? "true" : "false";
                        }

                        // IconFile - small .ico file that is used to display icon in the upper-left corner of the Downloader application window
                        setting = section.Settings["iconFileName"];
                        if (setting != null)
                        {
                            // Icon path follows the installer-file rule: stored as typed, then
                            // rewritten relative to the config's folder when rooted and relatable.
                            string iconFile = this.msiIconFileText.Text.Trim();
                            setting.Value = iconFile;

                            if (Path.IsPathRooted(iconFile))
                            { // Only if file is in the same drive
                                string relativeDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(exeConfigPath), Path.GetDirectoryName(iconFile));
                                if (relativeDir != null)
                                {
                                    setting.Value = Path.Combine(relativeDir, Path.GetFileName(iconFile));
                                }
                            }
                        }

                        // Target Outlook Processes section
                        setting = section.Settings["targetApplicationNames"];
                        if (setting != null)
                        {
                            // Only the result of ComposeSupportedApplicationString is stored; how
                            // the application list is built is left to that method.
                            setting.Value = ComposeSupportedApplicationString();
                        }
                        setting = section.Settings["quietModeDuringInstall"];
                        if (setting != null)
                        {
                            // The quiet-mode keys are the inverse of the show-UI preferences:
                            // showInstallUI true writes "false", and the uninstall key follows the
                            // same rule.
                            setting.Value = this.msiPreferences.showInstallUI ? "false" : "true";
                        }
                        setting = section.Settings["quietModeDuringUninstall"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.showUninstallUI ? "false" : "true";
                        }
                        setting = section.Settings["showDownloaderWindow"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.showDownloaderWindow ? "true" : "false";
                        }
                        setting = section.Settings["showRunningApplicationsWarning"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.showRunningApplicationsWarning ? "true" : "false";
                        }
                        setting = section.Settings["showRunningApplicationsDialogButtons"];
                        if (setting != null)
                        {
                            // This preference is already a string and is copied unchanged, unlike
                            // the boolean flags around it.
                            setting.Value = this.msiPreferences.showRunningApplicationsDialogButtons;
                        }

                        // Other Preferences section

                        setting = section.Settings["signVersionInfo"];
                        if (setting != null)
                        {
                            setting.Value = msiPreferences.sign ? "true" : "false";
                        }
                        setting = section.Settings["checkForUpdateReturnString"];
                        if (setting != null)
                        {
                            // The web page preference is trimmed and stored under
                            // checkForUpdateReturnString.
                            setting.Value = this.msiPreferences.webPage.Trim();
                        }
                        setting = section.Settings["enableHashChecking"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.enableHashChecking ? "true" : "false";
                        }
                        setting = section.Settings["removePreviousVersions"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.removePrevVersions ? "true" : "false";
                        }
                        setting = section.Settings["downloaderWindowTitle"];
                        if (setting != null)
                        {
                            // The downloader window texts and error URL are copied verbatim,
                            // without trimming.
                            setting.Value = this.msiPreferences.downloaderTitle;
                        }
                        setting = section.Settings["downloaderProgressText"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.downloaderProgressText;
                        }
                        setting = section.Settings["downloaderErrorMessage"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.downloaderErrorMessage;
                        }
                        setting = section.Settings["downloaderErrorUrl"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.downloaderErrorUrl;
                        }

                        // Dynamic URL Section
                        setting = section.Settings["enableDynamicUrl"];
                        if (setting != null)
                        {
                            // Only the enable flag is converted; prefix, suffix, path and period
                            // are copied as the strings held in msiPreferences.
                            setting.Value = this.msiPreferences.enableDynamicURL ? "true" : "false";
                        }
                        setting = section.Settings["dynamicUrlDomainPrefix"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.dynamicURLPrefix;
                        }
                        setting = section.Settings["dynamicUrlDomainSuffix"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.dynamicURLSuffix;
                        }
                        setting = section.Settings["dynamicUrlPath"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.dynamicURLPath;
                        }
                        setting = section.Settings["dynamicUrlPeriod"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.dynamicURLPeriod;
                        }

                        // User Experience Section
                        setting = section.Settings["auEnabled"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.auEnable ? "true" : "false";
                        }
                        setting = section.Settings["auAllowUserExit"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.auAllowExit ? "true" : "false";
                        }
                        setting = section.Settings["auShowAppIcon"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.auShowAppIcon ? "true" : "false";
                        }

                        setting = section.Settings["auShowInTaskBar"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.auShowInTaskBar ? "true" : "false";
                        }
                        setting = section.Settings["auShowSkipButton"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.auShowSkipVersion ? "true" : "false";
                        }
                        setting = section.Settings["auUseDoubleClickForNotifyIcon"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.auUseDoubleClick4NotifyIcon ? "true" : "false";
                        }
                        setting = section.Settings["auAllowTrayNotifications"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.auAllowNotifications ? "true" : "false";
                        }
                        setting = section.Settings["auAlwaysShowTrayIcon"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.auAlwaysShowTrayIcon ? "true" : "false";
                        }
                        setting = section.Settings["auCheckForUpdatesOn"];
                        if (setting != null)
                        {
                            // Only one trigger is stored, chosen by priority: checking on host
                            // close wins over periodic checking, and with neither set the updater
                            // checks at start.
                            if (this.msiPreferences.auCheckWhenHostClose)
                            {
                                setting.Value = "close";
                            }
                            else if (this.msiPreferences.auCheckEvery)
                            {
                                setting.Value = "background";
                            }
                            else
                            {
                                setting.Value = "start";
                            }
                        }
                        setting = section.Settings["auCheckForUpdatesInterval"];
                        if (setting != null)
                        {
                            // Non-positive counts fall back to 1: auNumCheckEvery 0 writes "1", 6
                            // writes "6".
                            setting.Value = (this.msiPreferences.auNumCheckEvery > 0) ? this.msiPreferences.auNumCheckEvery.ToString() : "1";
                        }
                        setting = section.Settings["auCheckForUpdatesTimeUnit"];
                        if (setting != null)
                        {
                            // Minutes and Days map explicitly; every other value, including any
                            // outside the enum, is written as "hours".
                            switch (this.msiPreferences.auSelectorCheckEvery)
                            {
                                case CheckUpdatesIntervalUnits.Minutes:
                                    setting.Value = "minutes";
                                    break;
                                case CheckUpdatesIntervalUnits.Days:
                                    setting.Value = "days";
                                    break;
                                default:
                                    setting.Value = "hours";
                                    break;
                            }
                        }
                        setting = section.Settings["auRunAtWindowsStartup"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.auRunOnWindowsStart ? "true" : "false";
                        }
                        setting = section.Settings["auUnloadUpdaterAfterCheckForUpdates"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.auCheckUnloadUpdater ? "true" : "false";
                        }
                        setting = section.Settings["auRemindInterval"];
                        if (setting != null)
                        {
                            // Same fallback as the check interval: a remind count of zero or less
                            // writes "1".
                            setting.Value = (this.msiPreferences.auNumRemindMe > 0) ? this.msiPreferences.auNumRemindMe.ToString() : "1";
                        }
                        setting = section.Settings["auRemindTimeUnit"];
                        if (setting != null)
                        {
                            // Hours and Weeks map explicitly; every other value becomes "days".
                            switch (this.msiPreferences.auSelectorNumRemindMe)
                            {
                                case RemindUpdatesIntervalUnits.Hours:
                                    setting.Value = "hours";
                                    break;
                                case RemindUpdatesIntervalUnits.Weeks:
                                    setting.Value = "weeks";
                                    break;
                                default:
                                    setting.Value = "days";
                                    break;
                            }
                        }
                        setting = section.Settings["auRunningAppWarningInterval"];
                        if (setting != null)
                        {
                            // The running-application warning interval defaults to 5, and the
                            // new-version warning interval below to 10, when the preference is
                            // zero or negative; positive values are written as their decimal text.
                            setting.Value = (this.msiPreferences.auNumRunningHostInterval > 0) ? this.msiPreferences.auNumRunningHostInterval.ToString() : "5";
                        }
                        setting = section.Settings["auNewVersionWarningInterval"];
                        if (setting != null)
                        {
                            setting.Value = (this.msiPreferences.auNumNewVersionInterval > 0) ? this.msiPreferences.auNumNewVersionInterval.ToString() : "10";
                        }
                        setting = section.Settings["auUpdaterWindowPosition"];
                        if (setting != null)
                        {
                            // Only Center gives "screenCenter"; every other position becomes
                            // "systemTray".
                            switch (this.msiPreferences.auSelectorWindowPos)
                            {
                                case UpdaterWindowPosition.Center:
                                    setting.Value = "screenCenter";
                                    break;
                                default:
                                    setting.Value = "systemTray";
                                    break;
                            }
                        }
                        setting = section.Settings["auGenerateUpdaterLog"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.generateUpdaterLog ? "true" : "false";
                        }
                        setting = section.Settings["auUpdaterLogLocation"];
                        if (setting != null)
                        {
                            // The log directory is stored as held in msiPreferences, with no
                            // relative-path conversion.
                            setting.Value = this.msiPreferences.updaterLogDir;
                        }
                        setting = section.Settings["auUpdaterAutoDownload"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.updaterAutoDownload ? "true" : "false";
                        }
                        setting = section.Settings["auSilentUpdateMode"];
                        if (setting != null)
                        { // unsupported feature, but could be used in Release mode
                            setting.Value = this.msiPreferences.auSilentUpdateMode ? "true" : "false";
                        }
                        setting = section.Settings["auWriteToSystemLog"];
                        if (setting != null)
                        { // unsupported feature, but could be used in Release mode
                            setting.Value = this.msiPreferences.auWriteToSysLog ? "true" : "false";
                        }
                        setting = section.Settings["auQuietUpdateMode"];
                        if (setting != null)
                        { // unsupported feature, but could be used in Release mode
                            setting.Value = this.msiPreferences.auQuietUpdateMode ? "true" : "false";
                        }
                        setting = section.Settings["auShowUpdateCompleteDialog"];
                        if (setting != null)
                        { // unsupported feature, but could be used in Release mode
                            setting.Value = this.msiPreferences.auShowUpdateComplete ? "true" : "false";
                        }

                        //  Prerequisites section
                        setting = section.Settings["prerequisites"];
                        if (setting != null)
                        {
                            string prereqString = string.Empty;
                            // Prerequisite names are the keys of msiPrerequisitesList joined with
                            // semicolons in the order Keys yields them: keys A and B give "A;B",
                            // and no keys give an empty string.
                            foreach (string prereq in this.msiPrerequisitesList.Keys)
                            {
                                if (!string.IsNullOrEmpty(prereqString))
                                {
                                    prereqString += ";";
                                }
                                prereqString += prereq;
                            }
                            setting.Value = prereqString;
                        }
                        setting = section.Settings["createSetupExe"];
                        if (setting != null)
                        {
                            // Whether a setup.exe is requested is decided by IsPrerequisitesNeeded
                            // rather than by the list above being non-empty.
                            setting.Value = this.IsPrerequisitesNeeded() ? "true" : "false";
                        }
                        setting = section.Settings["bootstrapperDirectory"];
                        if (setting != null)
                        {
                            string bootstrapperDir = this.msiBootstrapperPath;
                            // An empty configured path falls back to the detected bootstrapper
                            // directory for the environment version and ImageRuntimeVersion;
                            // Path.GetFileName of a version string without separators returns it
                            // unchanged.
                            if (string.IsNullOrEmpty(bootstrapperDir))
                            {
                                bootstrapperDir = Utilities.GetDetectedBootstrapperDirectory(Path.GetFileName(((EnvDTE.DTE)this.project.DTE).Version), this.ImageRuntimeVersion);
                            }
                            setting.Value = bootstrapperDir;
                        }
                        setting = section.Settings["downloadFromVendorWebSite"];
                        if (setting != null)
                        {
                            setting.Value = this.msiInstallFromVendor ? "true" : "false";
                        }
                        setting = section.Settings["downloadFromCustomLocation"];
                        if (setting != null)
                        {
                            setting.Value = this.msiInstallFromCustomLocation ? "true" : "false";
                        }
                        setting = section.Settings["prerequisitesCustomLocation"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPrerequisitesCustomLocation;
                        }
                        setting = section.Settings["generateMultiLanguagePrerequisites"];
                        if (setting != null)
                        {
                            setting.Value = this.msiPreferences.multiLangSetup ? "true" : "false";
                        }
                        // Prerequisites section END

                        // FTP Logon Settings
                        setting = section.Settings["ftpAnonymous"];
                        if (setting != null)
                        {
                            // The FTP flags are integers on the form; only the value 1 counts as
                            // on, so 0 or any other number writes "false".
                            setting.Value = ftpAnonimous == 1 ? "true" : "false";
                        }
                        setting = section.Settings["ftpPassiveMode"];
                        if (setting != null)
                        {
                            setting.Value = ftpPassiveMode == 1 ? "true" : "false";
                        }
                        setting = section.Settings["ftpUserName"];
                        if (setting != null)
                        {
                            setting.Value = ftpUserName;
                        }
                        setting = section.Settings["ftpPassword"]; // Not safe but should be enough
                        if (setting != null)
                        {
                            // A null password becomes an empty string, so the key is never given a
                            // null value.
                            setting.Value = string.IsNullOrEmpty(ftpPassword) ? string.Empty : ftpPassword;
                        }
                    }
                    // Saving sits inside the group check, so it runs whether or not the clickTwice
                    // section had settings to fill.
                    config.SaveAs(exeConfigPath, ConfigurationSaveMode.Modified);

                    // It's one file for all languages and OS versions.
                    // So if it's exists the other one was created sometime before
                    string obdelixPublisherPath = Path.Combine(Path.GetDirectoryName(templatePath), "adxpublisher.exe");
                    // The batch file is produced only when the publisher executable sits next to
                    // the template; without it the config is still saved but no .bat file is
                    // created.
                    if (System.IO.File.Exists(obdelixPublisherPath))
                    {
                        // FileMode.Create truncates any earlier batch file of the same name, so
                        // regenerating replaces it.
                        using (FileStream fs = new FileStream(batchPath, FileMode.Create))
                        {
                            using (StreamWriter sw = new StreamWriter(fs))
                            {
                                // The executable path and working directory are quoted so paths
                                // with spaces work, and the config is passed by file name only
                                // because the working directory is configDir. The trailing pause
                                // keeps the console window open after the publisher exits.
                                sw.WriteLine("\"" + obdelixPublisherPath + "\" /OutputType=ClickTwice" +
                                    " /WorkingDirectory=\"" + configDir + "\"" +
                                    " /ConfigFile=\"" + exeConfigFilename + "\"");
                                sw.WriteLine("pause");
                                sw.Flush();
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs even when reading or saving throws, so the .temp copy is removed unless its
                // deletion itself fails; that failure is swallowed so it cannot replace an
                // exception already in flight.
                if (useTempConfig && System.IO.File.Exists(tempConfigFilePath))
                {
                    try
                    {
                        System.IO.File.Delete(tempConfigFilePath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Turns worker progress reports into status text: a non-empty UserState names the file
        /// being handled, an empty one gives a generic uploading message. Every ReportProgress call
        /// in this file passes a string, empty for the generic case, and the percentage is passed
        /// through unchanged.
        /// </summary>
        private void bwAsync_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.UserState.ToString()))
            {
                this.UpdateStatusInfo("Uploading file: " + e.UserState.ToString(), e.ProgressPercentage);
            }
            else
            {
                this.UpdateStatusInfo("Uploading files...", e.ProgressPercentage);
            }
        }

        /// <summary>
        /// Tears down the progress window and re-enables the form before reporting, so the message
        /// box appears over a usable form. A failure recorded by DoWork in msiPublishException is
        /// reported first, then any exception that escaped DoWork through e.Error; both are
        /// rethrown into the local catch and shown as an error box. The success message appears
        /// only when neither exists and the run was not cancelled, so a cancelled run ends without
        /// a message.
        /// </summary>
        private void bwAsync_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (this.progressForm != null)
                {
                    this.progressForm.Close();
                    this.progressForm.Dispose();
                    this.progressForm = null;
                    // The progress bar and label belong to the disposed window, so their
                    // references are cleared together with it.
                    this.progressBar = null;
                    this.progressLabel = null;
                }
                this.SetUIState(true);
                if (this.msiPublishException != null)
                {
                    // DoWork catches its own exceptions and stores them here, so e.Error alone
                    // would not see them.
                    throw this.msiPublishException;
                }

                // e.Error receives exceptions raised outside DoWork's try block, such as a failed
                // cast of e.Argument.
                if (e.Error != null)
                {
                    throw e.Error;
                }
                else if (!e.Cancelled)
                {
                    Utilities.MessageBox(this, FormStartPosition.CenterParent, "The project has just been published successfuly.", "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Utilities.MessageBox(this, FormStartPosition.CenterParent, ex.Message, "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
            }
        }

        /// <summary>
        /// Polls the worker's cancellation flag; when it is set, also marks e.Cancel so
        /// RunWorkerCompleted sees Cancelled and skips the success message. Callers return as soon
        /// as it reports true, because nothing else stops the work.
        /// </summary>
        private bool IsCancelled(System.ComponentModel.DoWorkEventArgs e)
        {
            if (this.m_AsyncWorker.CancellationPending)
            {
                e.Cancel = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs on the worker thread with a WorkerParams argument and publishes from
        /// prm.publishPath to prm.publishingLocation: by file copying for Local and Server targets,
        /// by FTP calls for Ftp targets. In both cases version_info.xml at the root is written
        /// first, then the language\version folder is replaced. Exceptions become
        /// msiPublishException, holding the message only, instead of reaching e.Error, and
        /// prm.tempDir is removed afterwards whatever happens. Any other publishType does nothing
        /// besides that cleanup.
        /// </summary>
        private void bwAsync_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            WorkerParams prm = (WorkerParams)e.Argument;
            try
            {
                // Shows a full bar with the generic message and pauses two seconds before any work
                // starts.
                this.m_AsyncWorker.ReportProgress(100, "");
                System.Threading.Thread.Sleep(2000);

                switch (prm.publishType)
                {
                    case Utilities.PublishType.Local:
                    case Utilities.PublishType.Server:

                        // Server targets go through the same file-system calls as local folders,
                        // so a network share path is handled as a directory.
                        if (!Directory.Exists(prm.publishingLocation))
                        {
                            Directory.CreateDirectory(prm.publishingLocation);
                        }
                        // check whether directory exisits
                        if (Directory.Exists(prm.publishingLocation))
                        {
                            // copy version_info.xml to publish dir
                            this.m_AsyncWorker.ReportProgress(90, "version_info.xml");
                            // The root version_info.xml is overwritten before any versioned files
                            // are copied; a cancel after this step leaves the new file in place.
                            File.Copy(Path.Combine(prm.publishPath, "version_info.xml"), Path.Combine(prm.publishingLocation, "version_info.xml"), true);

                            // The target layout is publishingLocation\<language>\<version>, where
                            // the language folder name is the ToString text of msiLanguage.
                            string localInstallationLanguageFolder = Path.Combine(prm.publishingLocation, this.msiLanguage.ToString());
                            string localInstallationVersionFolder = Path.Combine(localInstallationLanguageFolder, this.msiVersion);

                            if (this.IsCancelled(e))
                            {
                                return;
                            }
                            System.Threading.Thread.Sleep(300);

                            // Only an existing version folder is cleared first, so files from an
                            // earlier build of the same version do not linger; both branches then
                            // copy the same source tree, and CopyAll creates any missing target
                            // folders.
                            if (Directory.Exists(localInstallationLanguageFolder))
                            {
                                if (Directory.Exists(localInstallationVersionFolder))
                                {
                                    this.SafelyDeleteDirectory(localInstallationVersionFolder);
                                }
                                this.CopyAll(Path.Combine(prm.publishPath, this.msiLanguage.ToString() + "\\" + this.msiVersion), localInstallationVersionFolder, e);
                            }
                            else
                            {
                                // copying MSI and setup.exe files
                                this.CopyAll(Path.Combine(prm.publishPath, this.msiLanguage.ToString() + "\\" + this.msiVersion), localInstallationVersionFolder, e);
                            }
                        }
                        break;
                    case Utilities.PublishType.Ftp:

                        // Unlike the local branch, the root folder is created with no existence
                        // check first.
                        Utilities.FtpCreateDirectory(prm.publishingLocation, this.FtpGetCredentials(), this.ftpPassiveMode);
                        if (this.IsCancelled(e))
                        {
                            return;
                        }

                        // Do not rename version_info.xml if do not need to update automatically
                        string versionInfoCurrent = PathUtil.CombineUrl(prm.publishingLocation, "version_info.xml");
                        // version_info.xml is rotated before the upload: any earlier
                        // version_info_old.xml is deleted, the current file is renamed to it, and
                        // if the rename fails the current file is deleted so the upload writes a
                        // fresh one.
                        string versionInfoOld = PathUtil.CombineUrl(prm.publishingLocation, "version_info_old.xml");

                        if (Utilities.FtpFileExists(versionInfoCurrent, this.FtpGetCredentials(), ftpPassiveMode))
                        {
                            if (Utilities.FtpFileExists(versionInfoOld, this.FtpGetCredentials(), ftpPassiveMode))
                            {
                                Utilities.FtpDeleteFile(versionInfoOld, this.FtpGetCredentials(), ftpPassiveMode);
                            }
                            if (!Utilities.FtpFileRename(versionInfoCurrent, "version_info_old.xml", this.FtpGetCredentials(), ftpPassiveMode))
                            {
                                Utilities.FtpDeleteFile(versionInfoCurrent, this.FtpGetCredentials(), ftpPassiveMode);
                            }
                        }

                        // If the upload fails and a saved old copy exists, the partial file is
                        // deleted and the old copy renamed back, restoring the server's previous
                        // version_info.xml before the error is rethrown to the outer catch.
                        try
                        {
                            this.FtpFileUpload(Path.Combine(prm.publishPath, "version_info.xml"), PathUtil.CombineUrl(prm.publishingLocation, "version_info.xml"), e);
                        }
                        catch (Exception ex)
                        {
                            if (Utilities.FtpFileExists(versionInfoOld, this.FtpGetCredentials(), this.ftpPassiveMode))
                            {
                                Utilities.FtpDeleteFile(versionInfoCurrent, this.FtpGetCredentials(), this.ftpPassiveMode);
                                Utilities.FtpFileRename(versionInfoOld, "version_info.xml", this.FtpGetCredentials(), this.ftpPassiveMode);
                            }
                            throw ex;
                        }

                        // After a successful upload the saved old copy is no longer needed and is
                        // removed.
                        this.m_AsyncWorker.ReportProgress(100, "");

                        if (Utilities.FtpFileExists(versionInfoOld, this.FtpGetCredentials(), this.ftpPassiveMode))
                        {
                            Utilities.FtpDeleteFile(versionInfoOld, this.FtpGetCredentials(), this.ftpPassiveMode);
                        }

                        // Both folder URLs end in a slash, the form FtpDeleteDirectory and
                        // FtpUploadAll are given below.
                        string ftpCurrentLangFolder = PathUtil.AddTrailingSlash(PathUtil.CombineUrl(prm.publishingLocation,
                            this.msiLanguage.ToString()));
                        string ftpCurrentVersionFolder = PathUtil.AddTrailingSlash(PathUtil.CombineUrl(ftpCurrentLangFolder, this.msiVersion));

                        if (this.IsCancelled(e))
                        {
                            return;
                        }
                        // Mirrors the local branch: an existing version folder is deleted
                        // recursively before uploading; when the language folder is missing it is
                        // created here, and FtpUploadAll creates the version folder itself.
                        if (Utilities.FtpDirectoryExists(ftpCurrentLangFolder, this.FtpGetCredentials(), ftpPassiveMode))
                        {
                            if (this.IsCancelled(e))
                            {
                                return;
                            }

                            if (Utilities.FtpDirectoryExists(ftpCurrentVersionFolder, this.FtpGetCredentials(), ftpPassiveMode))
                            {
                                this.FtpDeleteDirectory(ftpCurrentVersionFolder, true, e);
                            }

                            if (this.IsCancelled(e))
                            {
                                return;
                            }

                            this.FtpUploadAll(Path.Combine(prm.publishPath, this.msiLanguage.ToString() + "\\" + msiVersion), ftpCurrentVersionFolder, e);
                        }
                        else
                        {
                            Utilities.FtpCreateDirectory(ftpCurrentLangFolder, this.FtpGetCredentials(), ftpPassiveMode);
                            if (this.IsCancelled(e))
                            {
                                return;
                            }
                            this.FtpUploadAll(Path.Combine(prm.publishPath, this.msiLanguage.ToString() + "\\" + msiVersion), ftpCurrentVersionFolder, e);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception type and stack trace are not
                // carried over to RunWorkerCompleted.
                this.msiPublishException = new Exception(ex.Message);
            }
            finally
            {
                // tempDir is removed on success, failure and cancel alike; errors during this
                // cleanup are swallowed so they cannot replace the stored result.
                if (Directory.Exists(prm.tempDir))
                {
                    try
                    {
                        this.SafelyDeleteDirectory(prm.tempDir);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a directory by removing its files, then its subdirectories, then itself; a
        /// missing directory is a no-op. A file that cannot be deleted throws to the caller, while
        /// directory deletion failures are swallowed. With recursive false only top-level files are
        /// deleted, and the final non-recursive Delete fails silently when subdirectories remain.
        /// </summary>
        private void SafelyDeleteDirectory(string dirPath, bool recursive = true)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
            if (dirInfo.Exists)
            {
                FileInfo[] files;
                DirectoryInfo[] dirs = null;
                if (recursive)
                {
                    // Both lists cover the whole tree, so every file at any depth is deleted
                    // before any directory is touched.
                    files = dirInfo.GetFiles("*", SearchOption.AllDirectories);
                    dirs = dirInfo.GetDirectories("*", SearchOption.AllDirectories);
                }
                else
                {
                    files = dirInfo.GetFiles("*");
                }

                foreach (FileInfo file in files)
                {
                    file.Delete();
                }

                if (dirs != null)
                {
                    // Walking the list from the end removes entries listed after their parents
                    // first, so a parent is usually empty by its turn; any directory that still
                    // fails is left to the recursive Delete at the end.
                    for (int i = dirs.Length - 1; i >= 0; i--)
                    {
                        try
                        {
                            dirs[i].Delete();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                try
                {
                    dirInfo.Delete(recursive);
                }
                catch (Exception)
                {
                }
            }
        }

        private void CopyAll(string source, string target, System.ComponentModel.DoWorkEventArgs e)
        {
            if (this.IsCancelled(e))
            {
                return;
            }
            if (!Directory.Exists(target))
            {
                Directory.CreateDirectory(target);
            }
            // getting all the file names in the selected directory
            string[] files = Directory.GetFiles(source);

            this.m_AsyncWorker.ReportProgress(0, "");
            if (files.Length > 0)
            {
                string targetFile;

                int percentageProgress = 0;
                // Integer division gives the step per file: 4 files give 25 and reports of 25, 50,
                // 75, 100; 3 files give 33 and reports ending at 99; more than 100 files give 0,
                // raised to 1 so the value still grows with each file.
                int percentageStep = 100 / files.Length;
                if (percentageStep == 0)
                {
                    percentageStep = 1;
                }
                foreach (string _file in files)
                {
                    if (this.IsCancelled(e))
                    {
                        return;
                    }
                    percentageProgress += percentageStep;
                    this.m_AsyncWorker.ReportProgress(percentageProgress, ".\\" + Path.Combine(Path.GetFileName(source), Path.GetFileName(_file)));
                    targetFile = Path.Combine(target, Path.GetFileName(_file));

                    if (!Directory.Exists(Path.GetDirectoryName(targetFile)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                    }

                    // An existing file of the same name in the target is overwritten.
                    File.Copy(_file, targetFile, true);
                    System.Threading.Thread.Sleep(300);
                }
            }

            foreach (string _directory in Directory.GetDirectories(source))
            {
                // Each subfolder keeps its name under target, so the relative layout of source is
                // reproduced.
                this.CopyAll(_directory, Path.Combine(target, Path.GetFileName(_directory)), e);
            }
        }

        /// <summary>
        /// Remote counterpart of CopyAll: makes sure the server folder exists, uploads each local
        /// file of this level to serverUri plus its file name, then recurses into subfolders with a
        /// slash-terminated URL. Progress is reset to 0 with the generic message before each file,
        /// and FtpFileUpload receives e for its own reporting. Cancellation is checked on entry and
        /// before each file.
        /// </summary>
        private void FtpUploadAll(string source, string serverUri, System.ComponentModel.DoWorkEventArgs e)
        {
            if (this.IsCancelled(e))
            {
                return;
            }
            if (!Utilities.FtpDirectoryExists(serverUri, this.FtpGetCredentials(), ftpPassiveMode))
            {
                Utilities.FtpCreateDirectory(serverUri, this.FtpGetCredentials(), ftpPassiveMode);
            }
            // getting all the file names in the selected directory
            string[] files = Directory.GetFiles(source);
            foreach (string _file in files)
            {
                if (this.IsCancelled(e))
                {
                    return;
                }
                this.m_AsyncWorker.ReportProgress(0, "");
                this.FtpFileUpload(_file, PathUtil.CombineUrl(serverUri, Path.GetFileName(_file)), e);
            }

            // getting all the directories in the selected directory
            foreach (string _directory in Directory.GetDirectories(source))
            {
                this.FtpUploadAll(_directory, PathUtil.AddTrailingSlash(PathUtil.CombineUrl(serverUri, Path.GetFileName(_directory))), e);
            }
        }

        /// <summary>
        /// A new NetworkCredential is built on every call. When ftpAnonimous is 1 the user name is
        /// "anonymous" while ftpPassword is still passed as the password; any other value uses the
        /// configured user name.
        /// </summary>
        private ICredentials FtpGetCredentials()
        {
            return new NetworkCredential(this.ftpAnonimous == 1 ? "anonymous" : this.ftpUserName,
                                        this.ftpPassword);
        }

        /// <summary>
        /// With recurcive false, sends a single RMD for serverUri and ignores any failure. With
        /// recurcive true, walks the tree breadth first from serverUri, deleting each listed entry
        /// as a file and queuing an entry whose deletion fails as a folder to visit, then removes
        /// the queued folders in reverse order with non-recursive calls. If serverUri does not
        /// exist, nothing is queued and the method returns without sending any request.
        /// </summary>
        private void FtpDeleteDirectory(string serverUri, bool recurcive, System.ComponentModel.DoWorkEventArgs e)
        {
            if (recurcive)
            {
                string fileUri;
                string currentDirUri;
                // Serves both as the queue of folders still to scan and as the list of folders
                // removed at the end.
                ArrayList remoteDirs = new ArrayList();
                if (Utilities.FtpDirectoryExists(serverUri, this.FtpGetCredentials(), ftpPassiveMode))
                {
                    if (serverUri[serverUri.Length - 1] != '/')
                    {
                        serverUri += "/";
                    }
                    remoteDirs.Add(serverUri);
                }

                // remoteDirs grows while it is iterated, which is what makes the walk reach nested
                // folders: each folder found is appended and later visited by this same loop.
                for (int i = 0; i < remoteDirs.Count; i++)
                {
                    currentDirUri = remoteDirs[i].ToString();
                    if (!string.IsNullOrEmpty(currentDirUri) && currentDirUri[currentDirUri.Length - 1] != '/')
                    {
                        currentDirUri += "/";
                    }
                    string[] files = Utilities.FtpGetDirectoryList(currentDirUri, this.FtpGetCredentials(), this.ftpPassiveMode);
                    // When the listing is null, the folder is not scanned and an RMD is tried on
                    // it straight away; it stays queued for the final removal pass as well.
                    if (files != null)
                    {
                        for (int j = 0; j < files.Length; j++)
                        {
                            string fileName = files[j];
                            // An empty entry ends the scan of this listing, so entries after it
                            // are not processed.
                            if (fileName.Length < 1)
                            {
                                break;
                            }
                            // Any carriage return left in a listing line is removed before the
                            // name is used.
                            fileName = fileName.Replace("\r", "");
                            // Names made only of dots, such as "." and "..", are skipped so the
                            // walk does not climb to the parent or revisit the current folder.
                            if (!string.IsNullOrEmpty(fileName.Replace(".", "")))
                            {
                                // Every entry is first tried as a file; a failed delete is taken
                                // to mean it is a folder, and its URL is queued unless already
                                // present.
                                if (!Utilities.FtpDeleteFile(PathUtil.CombineUrl(currentDirUri, fileName), this.FtpGetCredentials(), this.ftpPassiveMode))
                                {
                                    fileUri = PathUtil.CombineUrl(currentDirUri, fileName);
                                    if (!remoteDirs.Contains(fileUri))
                                    {
                                        remoteDirs.Add(fileUri);
                                    }
                                }
                            }
                            if (this.IsCancelled(e))
                            {
                                return;
                            }
                        }
                    }
                    else
                    {
                        FtpDeleteDirectory(currentDirUri, false, e);
                    }
                    if (this.IsCancelled(e))
                    {
                        return;
                    }
                }

                // Folders are queued parents before children, so removing them from last to first
                // deletes each child before the folder that contains it; RMD failures are ignored.
                for (int i = remoteDirs.Count; i > 0; i--)
                {
                    FtpDeleteDirectory(remoteDirs[i - 1].ToString(), false, e);
                }
                return;
            }

            FtpWebRequest request = Utilities.FtpGetRequest(serverUri, this.FtpGetCredentials(), this.ftpPassiveMode);
            // The credentials are set again after FtpGetRequest, so this request carries the
            // current FTP login whatever FtpGetRequest assigned.
            request.Credentials = this.FtpGetCredentials();
            // RMD asks the server to remove the directory; any error reply is swallowed, so this
            // call never reports whether the folder was removed.
            request.Method = "RMD";

            try
            {
                Utilities.FtpGetStringResponse(request);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Returns true when every element converts with Convert.ToInt32 and false at the first
        /// that throws: {"1","0","15"} gives true, {"1","a"} gives false, and an empty array gives
        /// true. A null element converts to 0 and counts as digital, "-1" and " 7" pass because a
        /// sign and surrounding spaces are accepted, and "99999999999" fails with an overflow.
        /// </summary>
        private bool IsAllPartsDigital(string[] parts)
        {
            for (int j = 0; j < parts.Length; j++)
            {
                try
                {
                    Convert.ToInt32(parts[j]);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
    }
}
