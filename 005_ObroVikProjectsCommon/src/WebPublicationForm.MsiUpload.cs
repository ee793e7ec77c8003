/*
 * Builds the publisher configuration and batch file for one language and version, and moves a
 * prepared publish folder to its target on a BackgroundWorker. GenerateClickTwiceConfig starts
 * from an existing config or a template, fills the "clickTwice.Settings" keys from the form's
 * controls and msiPreferences, saves the config, and writes a .bat file that runs adxpublisher.exe
 * with it. bwAsync_DoWork runs on the worker thread. It copies version_info.xml and the
 * language\version subtree either through the file system or over FTP, and reports progress
 * through bwAsync_ProgressChanged. It checks IsCancelled between steps. DoWork does not rethrow
 * errors: it stores them in msiPublishException, and bwAsync_RunWorkerCompleted, on the UI thread,
 * reads that field to choose which message to show.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ObroVik.Projects.Common
{
  public partial class WebPublicationForm : Form, IApplicationContext
  {
    #region Internal Members

    /// <summary>
    /// Takes the part of the DTE version string before the first dot, so "15.0" gives 15; a
    /// non-numeric first part makes Convert.ToInt32 throw.
    /// </summary>
    private int GetMajorVSVersion()
    {
      return Convert.ToInt32(project.DTE.Version.Split('.')[0]);
    }

    /// <summary>
    /// With separateConfigVersions the files go to configRootDir\language\version under plain
    /// names. Otherwise they stay in configRootDir and carry the pair in their names: language "en"
    /// and version "1.0.0" give "adxpublisher(en)(1.0.0).exe.config" and "publish(en)(1.0.0).bat".
    /// </summary>
    private void GenerateClickTwiceConfig(string templatePath, string configRootDir, bool separateConfigVersions, string language, string version, X509Certificate2 certificate)
    {
      // Set only when a temporary copy of an existing config was made, so the finally block knows
      // to delete it.
      bool hasBak = false;
      string attrString = string.Empty;
      string tempExeConfigFilePath = string.Empty;

      string configDir = configRootDir;

      try
      {
        //setup config path
        if (separateConfigVersions)
          configDir = Path.Combine(configRootDir, language + @"\" + version);
        else
          attrString = "(" + language + ")" + "(" + version + ")";

        //setup exe config file name
        string exeConfigFileName = "adxpublisher" + attrString + ".exe.config";
        string batFileName = "publish" + attrString + ".bat";

        //setup exe config file path 
        string exeConfigFilePath = Path.Combine(configDir, exeConfigFileName);
        string batFilePath = Path.Combine(configDir, batFileName);

        ExeConfigurationFileMap map = new ExeConfigurationFileMap();

        // An existing config is opened from a ".temp" copy, so the keys this method does not touch
        // keep their earlier values; SaveAs below then writes the result over the real path.
        if (File.Exists(exeConfigFilePath))
        {
          tempExeConfigFilePath = exeConfigFilePath + ".temp";
          File.Copy(exeConfigFilePath, tempExeConfigFilePath, true);
          map.ExeConfigFilename = tempExeConfigFilePath;
          hasBak = true;
        }
        else
        {
          //use config template file
          map.ExeConfigFilename = templatePath;

          // Only the template branch creates the directory, because SaveAs needs the target folder
          // to exist; an existing config already implies the folder exists.
          if (!Directory.Exists(configDir))
            Directory.CreateDirectory(configDir);
        }

        // ConfigurationUserLevel.None opens just the exe-level file named in the map, with no
        // user-level overlays.
        Configuration cfg = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

        // When the group is missing or empty, nothing below runs: no config is saved and no batch
        // file is written.
        ConfigurationSectionGroup group = cfg.GetSectionGroup("publish.Settings");
        if (group != null && group.Sections.Count > 0)
        {
          AppSettingsSection appSection;

          // Empties the clickOnce section so that the saved file carries values only in the
          // clickTwice section.
          appSection = (group.Sections["clickOnce.Settings"]) as AppSettingsSection;
          if (appSection != null && appSection.Settings.Count > 0)
            appSection.Settings.Clear();

          // Each key below is updated only if it already exists in the section, so keys missing
          // from the template are never added; all values are strings, and flags are written as
          // "true" or "false".
          appSection = (group.Sections["clickTwice.Settings"]) as AppSettingsSection;
          if (appSection != null && appSection.Settings.Count > 0)
          {
            KeyValueConfigurationElement el;

            // The project folder serves as the base against which ParseTargetLocation resolves
            // local locations.
            string basePath = Path.GetDirectoryName(project.FullName);

            //requires elevation

            el = appSection.Settings["requiresElevation"];
            if (el != null)
              el.Value = elevation ? "true" : "false";

            el = appSection.Settings["installerFile"];
            if (el != null)
            {
              // A rooted installer path is replaced by PathUtil.GetRelativeDirectory's result,
              // taken from the config folder to the installer's folder, joined with the file name;
              // when that call returns null, the absolute path is kept.
              el.Value = msiPathText.Text.Trim();

              if (Path.IsPathRooted(el.Value))
              {
                  string relativePublishDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(exeConfigFilePath), Path.GetDirectoryName(el.Value));

                  if (relativePublishDir != null)
                      el.Value = Path.Combine(relativePublishDir, Path.GetFileName(el.Value));
              }
            }

            el = appSection.Settings["publishingLocation"];
            if (el != null)
            {
              // The typed text is stored first. Only when ParseTargetLocation classifies it as
              // Local is the normalized value, returned through ref, used, and only a rooted one
              // is rewritten relative to the config folder; remote targets keep the text exactly
              // as typed.
              string targetLocation = msiPublishingLocationText.Text.Trim();
              string targetLocationTmp = targetLocation;
              el.Value = targetLocation;

              // Determine if it's local or remote target location
              // Local publishing location will be modified according to current environment
              if (Utilities.ParseTargetLocation(ref targetLocationTmp, basePath) == Utilities.PublishType.Local)
              {
                  //check if path is absolute, then convert it to relative 
                  targetLocation = targetLocationTmp;
                  if (Path.IsPathRooted(targetLocation))
                  {
                      string relativePublishDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(exeConfigFilePath), targetLocation);

                      if (relativePublishDir != null)
                          el.Value = relativePublishDir;
                  }
              }
            }

            el = appSection.Settings["installationUrl"];
            if (el != null)
            {
              // Follows the same rule as publishingLocation: the typed URL is stored, and only a
              // local, rooted result is rewritten as a directory relative to the config folder.
              string installationUrl = msiUrlText.Text.Trim();
              string installationUrlTmp = installationUrl;
              el.Value = installationUrl;

              // Determine if it's local or remote target location
              // Local publishing location will be modified according to current environment
              if (Utilities.ParseTargetLocation(ref installationUrlTmp, basePath) == Utilities.PublishType.Local)
              {
                  //check if path is absolute, then convert it to relative 
                  installationUrl = installationUrlTmp;
                  if (Path.IsPathRooted(installationUrl))
                  {
                      string relativePublishDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(exeConfigFilePath), installationUrl);

                      if (relativePublishDir != null)
                          el.Value = relativePublishDir;
                  }
              }
            }

            el = appSection.Settings["additionalInstallationURLs"];
            if (el != null)
              el.Value = msiPreferences.supportedAdditionalURLs;

            //Certificate StorageOrFile
            string certFile = msiCertFileText.Text.Trim();
            // In store format the certificate is written as a subject name plus a thumbprint;
            // otherwise certFile is treated as a file path and made relative in the same way as
            // the installer.
            if (IsCertificateStoreFormat(certFile))
            {
                string subjectName = string.Empty;
                string issuer = string.Empty;
                // The subject name is written only when extraction succeeds; the extracted issuer
                // is not used here.
                if (ExtractCertificateIssuer(certFile, out subjectName, out issuer))
                {
                    el = appSection.Settings["certificateSubjectName"];
                    if (el != null)
                        el.Value = subjectName;
                }

                el = appSection.Settings["certificateThumbprint"];
                // The thumbprint comes from the certificate argument rather than from the text
                // box, and the key is left unchanged when that argument is null.
                if (el != null && certificate != null)
                    el.Value = certificate.Thumbprint;
            }
            else
            {
                el = appSection.Settings["certificateFile"];
                if (el != null)
                {
                    el.Value = certFile;
                    if (Path.IsPathRooted(el.Value))
                    {
                        string relativePublishDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(exeConfigFilePath), Path.GetDirectoryName(el.Value));

                        if (relativePublishDir != null)
                            el.Value = Path.Combine(relativePublishDir, Path.GetFileName(el.Value));
                    }
                }
            }

            el = appSection.Settings["certificatePassword"];
            if (el != null)
              el.Value = msiCertPwdText.Text.Trim();

            el = appSection.Settings["sha1Enabled"];
            if (el != null)
              el.Value = msiSHA1.Checked ? "true" : "false";

            el = appSection.Settings["sha256Enabled"];
            if (el != null)
              el.Value = msiSHA256.Checked ? "true" : "false";

            el = appSection.Settings["timestampUrl"];
            if (el != null)
              el.Value = msiTimestampText.Text.Trim();

            el = appSection.Settings["timestampSHA256Url"];
            if (el != null)
              el.Value = msiTimestampSHA256Text.Text.Trim();

            el = appSection.Settings["edition"];
            if (el != null)
              el.Value = msiEditionCmb.Text.Trim();

            el = appSection.Settings["supportedEditions"];
            // Only the ends are trimmed before commas become semicolons, so "Std, Pro" becomes
            // "Std; Pro".
            if (el != null)
              el.Value = msiPreferences.supportedEditions.Trim().Replace(",", ";");

            el = appSection.Settings["downloaderFileName"];
            if (el != null)
              el.Value = downloaderFileName;

            el = appSection.Settings["customActionAssembly"];

            if (el != null)
            {
                // The custom action assembly path gets the same relative-path rewrite as the
                // installer and certificate files.
                el.Value = customActionFilePath;
                if (Path.IsPathRooted(el.Value))
                {
                    string relativePublishDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(exeConfigFilePath), Path.GetDirectoryName(el.Value));

                    if (relativePublishDir != null)
                        el.Value = Path.Combine(relativePublishDir, Path.GetFileName(el.Value));
                }
            }

            el = appSection.Settings["customActionClass"];
            if (el != null)
              el.Value = customActionClassName;

            el = appSection.Settings["enableCAForDownloader"];
            if (el != null)
              el.Value = msiCAUseForDownloader ? "true" : "false";

            el = appSection.Settings["enableCAForUpdater"];
            if (el != null)
              el.Value = msiCAUseForAutomaticUpdates ? "true" : "false";

            el = appSection.Settings["iconFileName"];
            if (el != null)
            {
              // The icon path gets the same relative-path rewrite; a relative path is stored as
              // typed.
              el.Value = msiIconFileText.Text.Trim();
              if (Path.IsPathRooted(el.Value))
              {
                string relativePublishDir = PathUtil.GetRelativeDirectory(Path.GetDirectoryName(exeConfigFilePath), Path.GetDirectoryName(el.Value));

                if (relativePublishDir != null)
                  el.Value = Path.Combine(relativePublishDir, Path.GetFileName(el.Value));
              }
            }

            el = appSection.Settings["targetApplicationNames"];
            if (el != null)
              el.Value = ComposeSupportedApplicationString();

            el = appSection.Settings["quietModeDuringInstall"];
            // Quiet mode is the inverse of showing the UI: showInstallUI true writes "false".
            if (el != null)
              el.Value = msiPreferences.showInstallUI ? "false" : "true";

            el = appSection.Settings["quietModeDuringUninstall"];
            if (el != null)
                el.Value = msiPreferences.showUninstallUI ? "false" : "true";

            el = appSection.Settings["showDownloaderWindow"];
            if (el != null)
                el.Value = msiPreferences.showDownloaderWindow ? "true" : "false";

            el = appSection.Settings["showRunningApplicationsWarning"];
            if (el != null)
                el.Value = msiPreferences.showRunningApplicationsWarning ? "true" : "false";

            el = appSection.Settings["showRunningApplicationsDialogButtons"];
            if (el != null)
                el.Value = msiPreferences.showRunningApplicationsDialogButtons;

            el = appSection.Settings["signVersionInfo"];
            if (el != null)
              el.Value = msiPreferences.sign ? "true" : "false";

            el = appSection.Settings["checkForUpdateReturnString"];
            if (el != null)
              el.Value = msiPreferences.webPage.Trim();

            el = appSection.Settings["enableHashChecking"];
            if (el != null)
              el.Value = msiPreferences.enableHashChecking ? "true" : "false";

            el = appSection.Settings["removePreviousVersions"];
            if (el != null)
              el.Value = msiPreferences.removePrevVersions ? "true" : "false";

            el = appSection.Settings["downloaderWindowTitle"];
            if (el != null)
              el.Value = msiPreferences.downloaderTitle;

            el = appSection.Settings["downloaderProgressText"];
            if (el != null)
              el.Value = msiPreferences.downloaderProgressText;

            el = appSection.Settings["downloaderErrorMessage"];
            if (el != null)
              el.Value = msiPreferences.downloaderErrorMessage;

            el = appSection.Settings["downloaderErrorUrl"];
            if (el != null)
              el.Value = msiPreferences.downloaderErrorUrl;

            el = appSection.Settings["enableDynamicUrl"];
            if (el != null)
              el.Value = msiPreferences.enableDynamicURL? "true" : "false";

            el = appSection.Settings["dynamicUrlDomainPrefix"];
            if (el != null)
              el.Value = msiPreferences.dynamicURLPrefix;
            
            el = appSection.Settings["dynamicUrlDomainSuffix"];
            if (el != null)
                el.Value = msiPreferences.dynamicURLSuffix;

            el = appSection.Settings["dynamicUrlPath"];
            if (el != null)
              el.Value = msiPreferences.dynamicURLPath;
            
            el = appSection.Settings["dynamicUrlPeriod"];
            if (el != null)
              el.Value = msiPreferences.dynamicURLPeriod;

            el = appSection.Settings["auEnabled"];
            if (el != null)
              el.Value = msiPreferences.auEnable ? "true" : "false";

            el = appSection.Settings["auAllowUserExit"];
            if (el != null)
              el.Value = msiPreferences.auAllowExit ? "true" : "false";

            el = appSection.Settings["auShowAppIcon"];
            if (el != null)
              el.Value = msiPreferences.auShowAppIcon ? "true" : "false";

            el = appSection.Settings["auShowInTaskBar"];
            if (el != null)
              el.Value = msiPreferences.auShowInTaskBar ? "true" : "false";

            el = appSection.Settings["auShowSkipButton"];
            if (el != null)
              el.Value = msiPreferences.auShowSkipVersion ? "true" : "false";

            el = appSection.Settings["auUseDoubleClickForNotifyIcon"];
            if (el != null)
              el.Value = msiPreferences.auUseDoubleClick4NotifyIcon ? "true" : "false";

            el = appSection.Settings["auAllowTrayNotifications"];
            if (el != null)
              el.Value = msiPreferences.auAllowNotifications ? "true" : "false";

            el = appSection.Settings["auAlwaysShowTrayIcon"];
            if (el != null)
                el.Value = msiPreferences.auAlwaysShowTrayIcon ? "true" : "false";

            el = appSection.Settings["auCheckForUpdatesOn"];
            if (el != null)
            {
              // The checks are ordered, so a check on host close takes precedence over periodic
              // checks; with neither set, updates are checked at start.
              if (msiPreferences.auCheckWhenHostClose)
                el.Value = "close";
              else if (msiPreferences.auCheckEvery)
                el.Value = "background";
              else
                el.Value = "start";
            }

            el = appSection.Settings["auCheckForUpdatesInterval"];
            // A zero or negative count falls back to 1 here; the remind, running-app and
            // new-version intervals below fall back to 1, 5 and 10.
            if (el != null)
              el.Value = msiPreferences.auNumCheckEvery > 0 ? msiPreferences.auNumCheckEvery.ToString() : "1";

            el = appSection.Settings["auCheckForUpdatesTimeUnit"];
            if (el != null)
            {
              // Any unit other than Minutes or Days, Hours included, is written as "hours".
              switch (msiPreferences.auSelectorCheckEvery)
              {
                case CheckUpdatesIntervalUnits.Minutes:
                  el.Value = "minutes";
                  break;
                case CheckUpdatesIntervalUnits.Days:
                  el.Value = "days";
                  break;
                default:
                  el.Value = "hours";
                  break;
              }
            }

            el = appSection.Settings["auRunAtWindowsStartup"];
            if (el != null)
              el.Value = msiPreferences.auRunOnWindowsStart ? "true" : "false";

            el = appSection.Settings["auUnloadUpdaterAfterCheckForUpdates"];
            if (el != null)
              el.Value = msiPreferences.auCheckUnloadUpdater ? "true" : "false";

            el = appSection.Settings["auRemindInterval"];
            if (el != null)
              el.Value = msiPreferences.auNumRemindMe > 0 ? msiPreferences.auNumRemindMe.ToString() : "1";

            el = appSection.Settings["auRemindTimeUnit"];
            if (el != null)
            {
              // Any unit other than Hours or Weeks is written as "days".
              switch (msiPreferences.auSelectorNumRemindMe)
              {
                case RemindUpdatesIntervalUnits.Hours:
                  el.Value = "hours";
                  break;
                case RemindUpdatesIntervalUnits.Weeks:
                  el.Value = "weeks";
                  break;
                default:
                  el.Value = "days";
                  break;
              }
            }

            el = appSection.Settings["auRunningAppWarningInterval"];
            if (el != null)
              el.Value = msiPreferences.auNumRunningHostInterval > 0 ? msiPreferences.auNumRunningHostInterval.ToString() : "5";

            el = appSection.Settings["auNewVersionWarningInterval"];
            if (el != null)
              el.Value = msiPreferences.auNumNewVersionInterval > 0 ? msiPreferences.auNumNewVersionInterval.ToString() : "10";

            el = appSection.Settings["auUpdaterWindowPosition"];
            if (el != null)
            {
              // Any position other than ScreenCenter is written as "systemTray".
              if (msiPreferences.auSelectorWindowPos == UpdaterWindowPositions.ScreenCenter)
                el.Value = "screenCenter";
              else
                el.Value = "systemTray";
            }

            el = appSection.Settings["auGenerateUpdaterLog"];
            if (el != null)
              el.Value = msiPreferences.generateUpdaterLog ? "true" : "false";

            el = appSection.Settings["auUpdaterLogLocation"];
            if (el != null)
              el.Value = msiPreferences.updaterLogDir;

            el = appSection.Settings["auUpdaterAutoDownload"];
            if (el != null)
                el.Value = msiPreferences.updaterAutoDownload ? "true" : "false";

            el = appSection.Settings["auSilentUpdateMode"];
            if (el != null)
                el.Value = msiPreferences.auSilentUpdateMode ? "true" : "false";

            el = appSection.Settings["auWriteToSystemLog"];
            if (el != null)
              el.Value = msiPreferences.auWriteToSysLog ? "true" : "false";

            el = appSection.Settings["auQuietUpdateMode"];
            if (el != null)
              el.Value = msiPreferences.auQuietUpdateMode ? "true" : "false";

            el = appSection.Settings["auShowUpdateCompleteDialog"];
            if (el != null)
              el.Value = msiPreferences.auShowUpdateComplete ? "true" : "false";


            el = appSection.Settings["prerequisites"];
            if (el != null)
            {
              // Joins the prerequisite keys with ';' in the order the dictionary enumerates them,
              // so keys A, B, C give "A;B;C"; an empty list writes "".
              StringBuilder buff = new StringBuilder();
              foreach (string s in msiPrerequisitesList.Keys)
              {
                if (buff.Length > 0)
                  buff.Append(';');
                buff.Append(s);
              }

              el.Value = buff.ToString();
            }

            el = appSection.Settings["createSetupExe"];
            if (el != null)
              el.Value = IsPrerequisitesNeeded() ? "true" : "false";

            el = appSection.Settings["bootstrapperDirectory"];
            if (el != null)
            {
              // An empty configured path falls back to a detected bootstrapper directory, found
              // from the file-name part of the DTE version string and the image runtime version.
              string bootstrapperPath = msiBootstrapperPath;
              if (string.IsNullOrEmpty(bootstrapperPath))
              {
                bootstrapperPath = Utilities.GetDetectedBootstrapperDirectory(Path.GetFileName(project.DTE.Version), ImageRuntimeVersion);
              }
              el.Value = bootstrapperPath;
            }

            el = appSection.Settings["downloadFromVendorWebSite"];
            if (el != null)
              el.Value = msiInstallFromVendor ? "true" : "false"; 

            el = appSection.Settings["downloadFromCustomLocation"];
            if (el != null)
              el.Value = msiInstallFromCustomLocation ? "true" : "false"; 

            el = appSection.Settings["prerequisitesCustomLocation"];
            if (el != null)
              el.Value = msiPrerequisitesCustomLocation;

            el = appSection.Settings["generateMultiLanguagePrerequisites"];
            if (el != null)
              el.Value = msiPreferences.multiLangSetup ? "true" : "false"; 

            el = appSection.Settings["ftpAnonymous"];
            // ftpAnonimous and ftpPassiveMode are ints in which only 1 means enabled; any other
            // value writes "false".
            if (el != null)
              el.Value = (ftpAnonimous == 1) ? "true" : "false"; 

            el = appSection.Settings["ftpPassiveMode"];
            if (el != null)
              el.Value = (ftpPassiveMode == 1) ? "true" : "false"; 

            el = appSection.Settings["ftpUserName"];
            if (el != null)
              el.Value = ftpUserName;

            el = appSection.Settings["ftpPassword"];
            // A null password is stored as an empty string.
            if (el != null)
              el.Value = string.IsNullOrEmpty(ftpPassword) ? string.Empty : ftpPassword;
          }

          // The map may point at the template or at the temp copy, but the result is always saved
          // to exeConfigFilePath; Modified writes only the properties that changed.
          cfg.SaveAs(exeConfigFilePath, ConfigurationSaveMode.Modified);

          // The batch file is written only when adxpublisher.exe sits beside the template. It runs
          // the publisher with the config folder as working directory and the bare config name,
          // then pauses so the console stays open.
          string obdelixPublishPath = Path.Combine(Path.GetDirectoryName(templatePath), "adxpublisher.exe");
          if (File.Exists(obdelixPublishPath))
          {
            // FileMode.Create overwrites an earlier batch file; disposing the StreamWriter also
            // closes the FileStream.
            FileStream fileStream = new FileStream(batFilePath, FileMode.Create);
            using (StreamWriter writer = new StreamWriter(fileStream))
            {
              writer.WriteLine("\"" + obdelixPublishPath + "\"" + " /OutputType=ClickTwice /WorkingDirectory=\"" + configDir + "\"" + " /ConfigFile=\"" + exeConfigFileName + "\"");
              writer.WriteLine("pause");
              writer.Flush();
            }
          }
        }
      }
      finally
      {
        // Runs even when an exception escapes, and a failed delete is swallowed so it cannot
        // replace the original exception.
        if (hasBak)
        {
          if (File.Exists(tempExeConfigFilePath))
          {
            try { File.Delete(tempExeConfigFilePath); } catch (Exception) { }
          }
        }
      }
    }

    private void bwAsync_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      // The worker passes an empty string to get the generic text and a relative file name to name
      // the file being copied.
      if (!string.IsNullOrEmpty(e.UserState.ToString()))
        UpdateStatusInfo("Uploading file: " + e.UserState.ToString(), e.ProgressPercentage);
      else
        UpdateStatusInfo("Uploading files...", e.ProgressPercentage);
    }

    /// <summary>
    /// Runs on the UI thread once DoWork ends, and removes the progress form and re-enables the UI
    /// before any message appears.
    /// </summary>
    private void bwAsync_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      try
      {
        if (progressForm != null)
        {
          progressForm.Close();
          progressForm.Dispose();
          progressForm = null;
          progressBar = null;
          progressLabel = null;
        }

        SetUIState(true);

        // msiPublishException, set by DoWork, takes precedence over e.Error; either one is thrown
        // into the local catch so the user sees its message. A cancelled run shows no message at
        // all.
        if (msiPublishException != null)
          throw msiPublishException;

        else if (e.Error != null)
          throw e.Error;

        else if (!e.Cancelled)
          Utilities.MessageBox(this, FormStartPosition.CenterParent, "The project has just been published successfuly.", "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Information);
      }
      catch (Exception ex)
      {
        Utilities.MessageBox(this, FormStartPosition.CenterParent, ex.Message, "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
      }
    }
    
    /// <summary>
    /// Setting e.Cancel makes RunWorkerCompleted report Cancelled; the true result tells callers to
    /// return at once.
    /// </summary>
    private bool IsCancelled(DoWorkEventArgs e)
    {
      if (m_AsyncWorker.CancellationPending)
      {
        e.Cancel = true;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Local and Server publishing both copy through the file system, and Ftp goes through the
    /// Utilities FTP helpers; any other type only cleans up.
    /// </summary>
    private void bwAsync_DoWork(object sender, DoWorkEventArgs e)
    {
      WorkerParams wparams = (WorkerParams)e.Argument;

      try
      {
        // Shows the generic upload text at 100% and then waits two seconds before work starts.
        m_AsyncWorker.ReportProgress(100, "");
        System.Threading.Thread.Sleep(2000);
        switch (wparams.publishType)
        {
          case Utilities.PublishType.Local:
          case Utilities.PublishType.Server:
            // After the create attempt the folder is checked again; if it still does not exist,
            // nothing is copied and no error is raised.
            if (!Directory.Exists(wparams.publishingLocation))
              Directory.CreateDirectory(wparams.publishingLocation);

            if (Directory.Exists(wparams.publishingLocation))
            {
              // version_info.xml is copied first and overwrites any existing copy at the target.
              m_AsyncWorker.ReportProgress(90, "version_info.xml");
              File.Copy(Path.Combine(wparams.publishPath, "version_info.xml"), Path.Combine(wparams.publishingLocation, "version_info.xml"), true);

              // The target mirrors the local layout: location\language\version, matching
              // publishPath\language\version.
              string languageDirectoryPath = Path.Combine(wparams.publishingLocation, msiLanguage.ToString());
              string versionDirectoryPath = Path.Combine(languageDirectoryPath, msiVersion);
              if (IsCancelled(e))
                return;
              System.Threading.Thread.Sleep(300);

              // Both branches copy the same tree; the only difference is that an existing version
              // folder is deleted first, so files from an earlier publish of that version do not
              // remain.
              if (Directory.Exists(languageDirectoryPath))
              {
                if (Directory.Exists(versionDirectoryPath))
                  SafelyDeleteDirectory(versionDirectoryPath, true);

                CopyAll(Path.Combine(wparams.publishPath, msiLanguage.ToString() + "\\" + msiVersion), versionDirectoryPath, e);
              }
              else
                CopyAll(Path.Combine(wparams.publishPath, msiLanguage.ToString() + "\\" + msiVersion), versionDirectoryPath, e);
            }
            break;
          case Utilities.PublishType.Ftp:
            // version_info.xml is replaced with a fallback: the current file is renamed to
            // version_info_old.xml after any stale backup is deleted, and if the rename fails the
            // current file is deleted instead.
            Utilities.FtpCreateDirectory(wparams.publishingLocation, FtpGetCredentials(), ftpPassiveMode);
            if (IsCancelled(e))
              return;

            string infoUrl = PathUtil.CombineUrl(wparams.publishingLocation, "version_info.xml");
            string oldInfo = PathUtil.CombineUrl(wparams.publishingLocation, "version_info_old.xml");

            if (Utilities.FtpFileExists(infoUrl, FtpGetCredentials(), ftpPassiveMode))
            {
                if (Utilities.FtpFileExists(oldInfo, FtpGetCredentials(), ftpPassiveMode))
                    Utilities.FtpDeleteFile(oldInfo, FtpGetCredentials(), ftpPassiveMode);

                if (!Utilities.FtpFileRename(infoUrl, "version_info_old.xml", FtpGetCredentials(), ftpPassiveMode))
                    Utilities.FtpDeleteFile(infoUrl, FtpGetCredentials(), ftpPassiveMode);
            }
            // If the upload fails and a backup exists, the partial file is deleted and the backup
            // renamed back before the error goes to the outer catch.
            try
            {
                FtpFileUpload(Path.Combine(wparams.publishPath, "version_info.xml"), PathUtil.CombineUrl(wparams.publishingLocation, "version_info.xml"), e);
            }
            catch (Exception ex)
            {
                if (Utilities.FtpFileExists(oldInfo, FtpGetCredentials(), ftpPassiveMode))
                {
                    Utilities.FtpDeleteFile(infoUrl, FtpGetCredentials(), ftpPassiveMode);
                    Utilities.FtpFileRename(oldInfo, "version_info.xml", FtpGetCredentials(), ftpPassiveMode);
                }
                throw ex;
            }

            m_AsyncWorker.ReportProgress(100, "");

            // Once the upload succeeds the backup is no longer needed and is removed.
            if (Utilities.FtpFileExists(oldInfo, FtpGetCredentials(), ftpPassiveMode))
              Utilities.FtpDeleteFile(oldInfo, FtpGetCredentials(), ftpPassiveMode);

            // Both directory URLs end in '/', and the version URL is built beneath the language
            // URL.
            string ftpLanguageDir = PathUtil.AddTrailingSlash(PathUtil.CombineUrl(wparams.publishingLocation, msiLanguage.ToString()));
            string ftpVersionDir = PathUtil.AddTrailingSlash(PathUtil.CombineUrl(ftpLanguageDir, msiVersion));
            if (IsCancelled(e))
              return;

            // An existing version folder is removed recursively before the upload; a missing
            // language folder is created first. In both cases FtpUploadAll creates the version
            // folder itself.
            if (Utilities.FtpDirectoryExists(ftpLanguageDir, FtpGetCredentials(), ftpPassiveMode))
            {
              if (IsCancelled(e))
                return;

              if (Utilities.FtpDirectoryExists(ftpVersionDir, FtpGetCredentials(), ftpPassiveMode))
              {
                FtpDeleteDirectory(ftpVersionDir, true, e);
              }

              if (IsCancelled(e))
                return;

              FtpUploadAll(Path.Combine(wparams.publishPath, msiLanguage.ToString() + "\\" + msiVersion), ftpVersionDir, e);
            }
            else
            {
              Utilities.FtpCreateDirectory(ftpLanguageDir, FtpGetCredentials(), ftpPassiveMode);

              if (IsCancelled(e))
                return;

              FtpUploadAll(Path.Combine(wparams.publishPath, msiLanguage.ToString() + "\\" + msiVersion), ftpVersionDir, e);
            }
            break;
          default:
            break;
        }
      }
      catch (Exception ex)
      {
        // Only the message is kept, wrapped in a new Exception that RunWorkerCompleted throws and
        // displays.
        this.msiPublishException = new Exception(ex.Message);
      }
      finally
      {
        // The temporary folder is removed whatever the outcome, and failures here are ignored.
        if (Directory.Exists(wparams.tempDir))
        {
          try { SafelyDeleteDirectory(wparams.tempDir, true); }
          catch
          {}
        }
      }
    }

    /// <summary>
    /// Deletes every file first; file deletions are not wrapped, so a locked file throws to the
    /// caller. Subdirectories are then deleted one by one, walking the list from its end, before
    /// the final Delete.
    /// </summary>
    private void SafelyDeleteDirectory(string dirPath, bool recursive = true)
    {
        DirectoryInfo info = new DirectoryInfo(dirPath);
        if (info.Exists)
        {
            FileInfo[] files;
            DirectoryInfo[] dirs = null;

            if (recursive)
            {
                // With recursive set, the files and folders of every level are listed; otherwise
                // only top-level files are, and Delete(false) then fails quietly if subfolders
                // remain.
                files = info.GetFiles("*", SearchOption.AllDirectories);
                dirs = info.GetDirectories("*", SearchOption.AllDirectories);
            }
            else
                files = info.GetFiles("*");

            foreach (FileInfo subFile in files)
                subFile.Delete();

            if (dirs != null)
            {
                // Each failed subdirectory delete is ignored; the final Delete(recursive) below
                // removes whatever is left.
                for (int i = dirs.Length - 1; i >= 0; i--)
                {
                    try { dirs[i].Delete(); }
                    catch (Exception) { }
                }
            }

            try { info.Delete(recursive); }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Copies the source tree into target recursively and overwrites existing files; progress
    /// restarts at 0 for every folder level.
    /// </summary>
    private void CopyAll(string source, string target, DoWorkEventArgs e)
    {
      if (IsCancelled(e))
        return;

      if (!Directory.Exists(target))
        Directory.CreateDirectory(target);

      string[] files = Directory.GetFiles(source);
      m_AsyncWorker.ReportProgress(0, "");
      if (files.Length > 0)
      {
        int actFile = 0;
        // The step is 100 divided by the file count, with a minimum of 1: 3 files report 33, 66
        // and 99, and 250 files give a step of 1, so the count keeps rising past 100.
        int step = 100 / files.Length;
        if (step == 0) step = 1;
        foreach (string s in files)
        {
          if (IsCancelled(e))
            return;

          actFile += step;
          // The label joins the folder name and the file name, so a file a.dll under ...\1.0.0
          // shows as ".\1.0.0\a.dll".
          m_AsyncWorker.ReportProgress(actFile, ".\\" + Path.Combine(Path.GetFileName(source), Path.GetFileName(s)));
          string target2 = Path.Combine(target, Path.GetFileName(s));
          if (!Directory.Exists(Path.GetDirectoryName(target2)))
            Directory.CreateDirectory(Path.GetDirectoryName(target2));

          File.Copy(s, target2, true);
          System.Threading.Thread.Sleep(300);
        }
      }
      // Subfolders are copied after the files of the current level, each into a folder of the same
      // name under target.
      foreach (string diretory in Directory.GetDirectories(source))
        CopyAll(diretory, Path.Combine(target, Path.GetFileName(diretory)), e);
    }

    /// <summary>
    /// Mirrors a local folder to an FTP URL, creating the remote folder when it is missing and
    /// uploading files before recursing into subfolders.
    /// </summary>
    private void FtpUploadAll(string source, string serverUri, DoWorkEventArgs e)
    {
      if (IsCancelled(e))
        return;

      //Create remote directory if doesn't exists
      if (!Utilities.FtpDirectoryExists(serverUri, FtpGetCredentials(), ftpPassiveMode))
        Utilities.FtpCreateDirectory(serverUri, FtpGetCredentials(), ftpPassiveMode);

      foreach (string fileName in Directory.GetFiles(source))
      {
        if (IsCancelled(e))
          return;

        m_AsyncWorker.ReportProgress(0, "");
        FtpFileUpload(fileName, PathUtil.CombineUrl(serverUri, Path.GetFileName(fileName)), e);
      }
      // Each subfolder URL gets a trailing '/' before recursion, matching the directory URLs built
      // in DoWork.
      foreach (string folder in Directory.GetDirectories(source))
        FtpUploadAll(folder, PathUtil.AddTrailingSlash(PathUtil.CombineUrl(serverUri, Path.GetFileName(folder))), e);
    }

    private ICredentials FtpGetCredentials()
    {
      // A new credential is built on each call; anonymous mode sends the user name "anonymous"
      // together with the stored password.
      return new NetworkCredential((ftpAnonimous == 1) ? "anonymous" : ftpUserName, ftpPassword);
    }

    /// <summary>
    /// With recurcive set, the tree is walked breadth-first: the list starts with serverUri, and
    /// the loop appends to the list while iterating over it. Entries that cannot be deleted as
    /// files are taken to be folders and queued. Without recurcive, a single RMD is sent and any
    /// error is ignored.
    /// </summary>
    private void FtpDeleteDirectory(string serverUri, bool recurcive, DoWorkEventArgs e)
    {
      if (recurcive)
      {
        string url;
        ArrayList list = new ArrayList();
        // A directory that does not exist leaves the list empty, so nothing is deleted.
        if (Utilities.FtpDirectoryExists(serverUri, FtpGetCredentials(), ftpPassiveMode))
        {
          if (serverUri[serverUri.Length - 1] != '/')
            serverUri += "/";
          list.Add(serverUri);
        }

        for (int i = 0; i < list.Count; i++)
        {
          string path = list[i].ToString();
          if (!string.IsNullOrEmpty(path) && path[path.Length - 1] != '/')
            path += "/";

          // When the listing returns null, the path is removed directly with RMD instead of being
          // scanned.
          string[] listing = Utilities.FtpGetDirectoryList(path, FtpGetCredentials(), ftpPassiveMode);
          if (listing != null)
          {
            for (int n = 0; n < listing.Length; n++)
            {
              string s = listing[n];
              // An empty entry ends the processing of the rest of this listing.
              if (s.Length < 1)
                break;

              s = s.Replace("\r", "");
              // Carriage returns are stripped, and entries made only of dots, such as "." and
              // "..", are skipped. An entry whose file delete fails is queued once as a folder
              // URL.
              if (!string.IsNullOrEmpty(s.Replace(".", "")) && !Utilities.FtpDeleteFile(PathUtil.CombineUrl(path, s), FtpGetCredentials(), ftpPassiveMode))
              {
                url = PathUtil.CombineUrl(path, s);
                if (!list.Contains(url))
                  list.Add(url);
              }

              if (IsCancelled(e))
                return;
            }
          }
          else
            FtpDeleteDirectory(path, false, e);

          if (IsCancelled(e))
            return;
        }

        // Walks the list backwards, so folders queued later, which are deeper, are removed before
        // the folders that contain them.
        for (int i = list.Count; i > 0; i--)
            FtpDeleteDirectory(list[i - 1].ToString(), false, e);
      }
      else
      {
        FtpWebRequest request = Utilities.FtpGetRequest(serverUri, FtpGetCredentials(), ftpPassiveMode);
        request.Credentials = FtpGetCredentials();
        request.Method = "RMD";
        try
        {
          // Reading the response carries out the RMD; failures, such as a folder that is not
          // empty, are swallowed.
          Utilities.FtpGetStringResponse(request);
        }
        catch (Exception)
        { }
      }
    }

    /// <summary>
    /// Returns true when every part converts to Int32, so {"1","0","12"} gives true and {"1","0b"}
    /// gives false; an empty array gives true.
    /// </summary>
    private bool IsAllPartsDigital(string[] parts)
    {
      for (int i = 0; i < parts.Length; i++)
        try
        {
          Convert.ToInt32(parts[i]);
        }
        catch
        {
          return false;
        }

      return true;
    }

    #endregion
  }
}
