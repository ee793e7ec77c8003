/*
 * Builds and stages an installer publication for the Visual Studio project that is open in the
 * form, and then hands the final copy step to a background worker. MsiPublish locks the UI and
 * shows a progress form. It checks the location, certificate and icon fields, then builds a fresh
 * "_temp" tree holding the database, prerequisites, custom-action files, a downloader and optional
 * updater executables. It signs those files, writes and signs version_info.xml, and starts the
 * worker with a WorkerParams that names the temp tree and the target. GenerateAutoUpdateExecutable
 * rewrites the resources of an embedded updater template, and any failure before the worker starts
 * is shown to the user and removes the temp tree.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;
using System.Drawing;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.Security.Cryptography.Pkcs;
using ObroVik.Metadata;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// Summary description for WebPublicationForm.
    /// </summary>
    public partial class WebPublicationForm : Form, IApplicationContext
    {
        /// <summary>
        /// Returns a "_temp" folder beside the project file that is empty on each call. Any
        /// existing folder and its contents are deleted first and the folder is created again, so a
        /// second call wipes whatever an earlier publish staged there.
        /// </summary>
        private string GetTempDir()
        {
            string tempDir = string.Empty;

            if (string.IsNullOrEmpty(tempDir))
            {
                // Get the full path
                tempDir = Path.GetDirectoryName(project.FullName);

                tempDir = Path.Combine(tempDir, "_temp");

                // Create the subdirectory
                if (Directory.Exists(tempDir))
                {
                    // The recursive delete has to run before the existence check below, so that
                    // the folder is recreated empty instead of being reused with stale files.
                    SafelyDeleteDirectory(tempDir, true);
                }
                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }
            }

            return tempDir;
        }

        /// <summary>
        /// Moves the progress bar and the status text, and repaints the progress form at once
        /// because the caller keeps the UI thread busy between calls. It does nothing when no
        /// progress form is open, which happens before MsiPublish creates one and after the failure
        /// path clears the fields.
        /// </summary>
        private void UpdateStatusInfo(string text, int percentage)
        {
            if (progressForm != null && progressBar != null && progressLabel != null)
            {
                // ProgressBar rejects values outside 0..Maximum. MsiPublish sets Maximum to 100,
                // and the callers here pass 10 to 90.
                progressBar.Value = percentage;
                progressLabel.Text = text;
                progressForm.Update();
            }
        }

        /// <summary>
        /// Enables (true) or disables (false) every input, browse and action control of the publish
        /// tab together, and records the locked state in msiUILocked as the opposite of the
        /// argument.
        /// </summary>
        private void SetUIState(bool state)
        {
            msiUILocked = !state;

            msiPathText.Enabled = state;
            msiPublishingLocationText.Enabled = state;
            msiUrlText.Enabled = state;
            msiIconFileText.Enabled = state;
            msiCertFileText.Enabled = state;
            msiCertPwdText.Enabled = state;
            msiTimestampText.Enabled = state;
            msiTimestampSHA256Text.Enabled = state;
            msiPathButton.Enabled = state;
            msiPublishingButton.Enabled = state;
            msiInstallationUrlButton.Enabled = state;
            msiIconFileButton.Enabled = state;
            msiNewCertFileButton.Enabled = state;
            msiPublishButton.Enabled = state;
            msiInstallButton.Enabled = state;
            msiUninstallButton.Enabled = state;
            msiPrerequisitesButton.Enabled = state;
            msiPreferencesButton.Enabled = state;
            msiMyPrerequisitesButton.Enabled = state;
            msiCloseButton.Enabled = state;
            msiCertFileButton.Enabled = state;
            msiCertStoreButton.Enabled = state;
            msiCustomActionsButton.Enabled = state;
            msiEditionCmb.Enabled = state;
            msiVersionCmb.Enabled = state;
            deploymentTabs.Enabled = state;
            // The SHA-1 box always follows the lock state. The SHA-256 box is enabled again only
            // when sha256Enabled allows it, so unlocking never turns on an option that was
            // unavailable.
            if (!state)
            {
                msiSHA1.Enabled = false;
                msiSHA256.Enabled = false;
            }
            else
            {
                msiSHA1.Enabled = true;
                msiSHA256.Enabled = sha256Enabled;
            }
        }

        /// <summary>
        /// Does all staging on the UI thread, updating the progress form at each step. It then
        /// calls RunWorkerAsync and returns without waiting, so on success the UI stays locked and
        /// the progress form stays open. Only the catch block below unlocks the UI and deletes the
        /// temp tree in this method.
        /// </summary>
        private void MsiPublish()
        {
            // Settings are saved first and the temp folder is reset before the UI is locked. An
            // exception from these two calls comes before the try block and so skips its cleanup.
            SaveCurrentSettings();
            string tempDir = GetTempDir();
            SetUIState(false);
            this.Update();

            try
            {
                X509Certificate2 certificate = null;
                string installationUrl = string.Empty;
                string versionFilePath = string.Empty;

                // The worker is created before the progress form because PublishProgressForm takes
                // it in its constructor. DoWork is the later copy step that receives the
                // WorkerParams built at the end of this method.
                m_AsyncWorker = new BackgroundWorker();
                m_AsyncWorker.WorkerReportsProgress = true;
                m_AsyncWorker.WorkerSupportsCancellation = true;
                m_AsyncWorker.ProgressChanged += new ProgressChangedEventHandler(bwAsync_ProgressChanged);
                m_AsyncWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwAsync_RunWorkerCompleted);
                m_AsyncWorker.DoWork += new DoWorkEventHandler(bwAsync_DoWork);

                progressForm = new PublishProgressForm(m_AsyncWorker);
                progressForm.StartPosition = FormStartPosition.Manual;
                // Cancel stays disabled during synchronous staging, because nothing can handle a
                // cancel until the worker starts. It is enabled again just after RunWorkerAsync.
                progressForm.CancelBtn.Enabled = false;
                progressBar = progressForm.Progress;
                progressLabel = progressForm.ProgressLabel;

                progressBar.Value = 0;
                progressBar.Maximum = 100;
                progressLabel.Text = String.Empty;

                WinAPI.RECT rc;
                WinAPI.GetWindowRect(this.Handle, out rc);

                // Centers the progress form over this window using the rectangle from
                // GetWindowRect. Example: Left 100 and Right 900 with a form width of 400 give x =
                // 100 + 400 - 200 = 300, and the same is done vertically.
                progressForm.Location = new System.Drawing.Point(rc.Left + (rc.Right - rc.Left) / 2 - progressForm.Width / 2, rc.Top + (rc.Bottom - rc.Top) / 2 - progressForm.Height / 2);

                progressForm.Show(this);
                UpdateStatusInfo("Preparing files...", 10);

                string publishingLocation = msiPublishingLocationText.Text.Trim();
                installationUrl = msiUrlText.Text.Trim();
                // Only the publishing location is required here. An empty installation URL later
                // falls back to the publishing location.
                if (string.IsNullOrEmpty(publishingLocation))
                    throw new ApplicationException("Unknown publishing location.");

                string value = msiCertFileText.Text.Trim();
                if (!string.IsNullOrEmpty(value))
                {
                    // A certificate field in store format is resolved now, and the run stops if
                    // nothing matches. A plain path must point to an existing file, which is
                    // loaded further down, after the prerequisites and custom actions are staged.
                    if (IsCertificateStoreFormat(value))
                    {
                        StoreName storeName;
                        certificate = GetCertificateByDescription(value, out storeName);
                        if (certificate == null)
                            throw new CryptographicException("The certificate doesn't exist in the Windows Store.");

                        string hash = certificate.GetCertHashString();
                        string storeLocation = storeName.ToString();
                    }
                    else if (!File.Exists(value))
                        throw new FileNotFoundException("The certificate file is not found.");
                }

                value = msiIconFileText.Text.Trim();
                if (!string.IsNullOrEmpty(value) && !File.Exists(value))
                    throw new FileNotFoundException("The icon file is not found.");

                // ParseTargetLocation takes the location by ref and may rewrite it relative to the
                // project folder. A web-site target is rejected, because the version file must be
                // read from and copied to an FTP, local or server location.
                Utilities.PublishType publishType = Utilities.ParseTargetLocation(ref publishingLocation, Path.GetDirectoryName(project.FullName));
                if (publishType == Utilities.PublishType.WebSite)
                    throw new ApplicationException("The 'Publishing location' field is not correctly formed.");
                else if (publishType == Utilities.PublishType.Ftp)
                {
                    publishingLocation = PathUtil.AddTrailingSlash(publishingLocation);
                    // FTP locations are joined with URL rules and file-system locations with
                    // Path.Combine. Both get a trailing slash first so the file name is appended
                    // under the folder.
                    versionFilePath = PathUtil.CombineUrl(publishingLocation, "version_info.xml");
                }
                else if (publishType == Utilities.PublishType.Local || publishType == Utilities.PublishType.Server)
                {
                    publishingLocation = PathUtil.AddTrailingSlash(publishingLocation);
                    versionFilePath = Path.Combine(publishingLocation, "version_info.xml");
                }
                else
                    throw new ApplicationException("The 'Publishing location' field is not correctly formed.");
                // Stays Unknown when the installation URL is empty. The branch below uses this to
                // decide whether the URL's type or the publishing location's type shapes the
                // per-version paths.
                Utilities.PublishType bootstrapperPublishType = Utilities.PublishType.Unknown;

                if (string.IsNullOrEmpty(installationUrl))
                    installationUrl = publishingLocation;
                else
                {
                    // A local installation URL is resolved against the project folder, and a web
                    // or server URL is kept as parsed. An unparseable URL stops the run.
                    bootstrapperPublishType = Utilities.ParseTargetLocation(ref installationUrl, Path.GetDirectoryName(project.FullName));
                    if (bootstrapperPublishType == Utilities.PublishType.Unknown)
                        throw new ApplicationException("The 'Installation Url' field is not correctly formed.");
                    else if (bootstrapperPublishType == Utilities.PublishType.Local)
                        installationUrl = PathUtil.Resolve(installationUrl, Path.GetDirectoryName(project.FullName));
                    installationUrl = PathUtil.AddTrailingSlash(installationUrl);
                }
                bool bootstrapperIsChosen = true;

                // Both paths start at the installation URL and get "<language>\<version>" (and
                // "\prerequisites" for the version file location) appended. Example: a share
                // "\\srv\pub\" with language 1033 and version "1.0" gives "\\srv\pub\1033\1.0" and
                // "\\srv\pub\1033\1.0\prerequisites".
                string versionFileLocation = installationUrl;
                string languageAndVersionFileLocation = installationUrl;

                // An explicit installation URL decides the separator style by its own type.
                // Without one, the publishing location's type decides. FTP is refused either way,
                // so installed clients download from a share or a web site.
                if (bootstrapperPublishType != Utilities.PublishType.Unknown)
                {
                    if (bootstrapperPublishType == Utilities.PublishType.Ftp)
                        throw new ApplicationException("The 'Installation URL' field can't point to an FTP server. It can be a file share or a Web site.");
                    else if (bootstrapperPublishType == Utilities.PublishType.Local || bootstrapperPublishType == Utilities.PublishType.Server)
                    {
                        languageAndVersionFileLocation = Path.Combine(languageAndVersionFileLocation, msiLanguage.ToString() + "\\" + msiVersion);
                        versionFileLocation = Path.Combine(versionFileLocation, msiLanguage.ToString() + "\\" + msiVersion + "\\prerequisites");
                    }
                    else if (bootstrapperPublishType == Utilities.PublishType.WebSite)
                    {
                        languageAndVersionFileLocation = PathUtil.CombineUrl(languageAndVersionFileLocation, msiLanguage.ToString() + "/" + msiVersion);
                        versionFileLocation = PathUtil.CombineUrl(versionFileLocation, msiLanguage.ToString() + "/" + msiVersion + "/prerequisites");
                    }
                }
                else
                {
                    if (publishType == Utilities.PublishType.Ftp)
                        throw new ApplicationException("The 'Installation URL' field can't point to an FTP server. It can be a file share or a Web site.");
                    else if (publishType == Utilities.PublishType.Local || publishType == Utilities.PublishType.Server)
                    {
                        languageAndVersionFileLocation = Path.Combine(languageAndVersionFileLocation, msiLanguage.ToString() + "\\" + msiVersion);
                        versionFileLocation = Path.Combine(versionFileLocation, msiLanguage.ToString() + "\\" + msiVersion + "\\prerequisites");
                    }
                    else if (publishType == Utilities.PublishType.WebSite)
                    {
                        languageAndVersionFileLocation = PathUtil.CombineUrl(languageAndVersionFileLocation, msiLanguage.ToString() + "/" + msiVersion);
                        versionFileLocation = PathUtil.CombineUrl(versionFileLocation, msiLanguage.ToString() + "/" + msiVersion + "/prerequisites");
                    }
                }

                // Staging mirrors the target layout: publishPath holds version_info.xml, and
                // publishPath\<language>\<version> holds this build's files.
                string publishPath = Path.Combine(tempDir, msiPublishDirectoryName);
                if (!Directory.Exists(publishPath))
                    Directory.CreateDirectory(publishPath);
                string newVersionFilePath = Path.Combine(publishPath, "version_info.xml");
                // An existing version_info.xml is copied from the target so this publish can
                // extend it. It keeps the application ID and earlier entries, and when no file is
                // found a new one is created later.
                if (publishType == Utilities.PublishType.Local || publishType == Utilities.PublishType.Server)
                {
                    if (File.Exists(versionFilePath))
                    {
                        File.Copy(versionFilePath, newVersionFilePath);
                    }
                }
                else if (publishType == Utilities.PublishType.WebSite)
                {
                }
                else if (publishType == Utilities.PublishType.Ftp)
                {
                    try
                    {
                        // Any FTP download error is swallowed, so a missing or unreachable version
                        // file is treated like a first publication and CreateVersionInfo writes a
                        // new one.
                        Utilities.FtpDownloadFile(versionFilePath, newVersionFilePath, ftpAnonimous, ftpUserName, ftpPassword);
                    }
                    catch { }
                }
                string publishLanguagePath = Path.Combine(publishPath, msiLanguage.ToString());
                string publishVersionPath = Path.Combine(publishLanguagePath, msiVersion);
                if (!Directory.Exists(publishLanguagePath))
                    Directory.CreateDirectory(publishLanguagePath);
                // The folder for this language and version is emptied, so files from an earlier
                // staging of the same version cannot leak into the manifest lists built below.
                if (Directory.Exists(publishVersionPath))
                {
                    SafelyDeleteDirectory(publishVersionPath, true);
                }
                if (!Directory.Exists(publishVersionPath))
                {
                    Directory.CreateDirectory(publishVersionPath);
                }

                string databaseFilePath = Path.Combine(publishVersionPath, Path.GetFileName(databasePath));
                File.Copy(databasePath, databaseFilePath, true);

                // All three executable names come from the lower-cased project name. Example:
                // project "MyAddin" gives "myaddin.exe", "myaddin.updater.exe" and
                // "myaddin.service.exe".
                viAppName = project.Name.ToLowerInvariant();
                downloaderFileName = viAppName + ".exe";
                updaterFileName = viAppName + ".updater.exe";
                updaterServiceFileName = viAppName + ".service.exe";

                string publishResourcesPath = Path.Combine(publishVersionPath, "prerequisites");
                string scFilePath = Path.Combine(publishResourcesPath, "sc.exe");

                // prerequisites maps updater files to their staged paths, and prerequisitesFlat
                // maps every file under the prerequisites folder, keyed by its relative path. Both
                // go to CreateVersionInfo and UpdateVersionInfo.
                SortedList prerequisites = new SortedList();
                SortedList prerequisitesFlat = new SortedList();
                string bootstrapperFilePath;

                // Create the prerequisites in a subdirectory
                if (IsPrerequisitesNeeded() && bootstrapperIsChosen)
                {
                    UpdateStatusInfo("Creating prerequisites...", 20);

                    if (Directory.Exists(publishResourcesPath))
                    {
                        SafelyDeleteDirectory(publishResourcesPath, true);
                    }
                    Directory.CreateDirectory(publishResourcesPath);
                    // The culture argument is "en" for the two listed language values and
                    // otherwise the culture name that CultureInfo returns for msiLanguage. The
                    // language list and the multi-language flag are passed only when a
                    // multi-language setup is chosen.
                    GeneratePrerequisites(publishResourcesPath, languageAndVersionFileLocation, versionFileLocation,
                        (msiLanguage == 3072 || msiLanguage == 0) ? "en" : CultureInfo.GetCultureInfo((int)msiLanguage).Name,
                        msiMultiLangSetup ? msiLanguagesText : string.Empty,
                        msiMultiLangSetup && msiPreferences.multiLangSetup);

                    // sc.exe is extracted into the prerequisites folder before the loop below, so
                    // the loop also renames it to "sc.exe.deploy". The signing step later expects
                    // that suffix.
                    ExtractResource(msiBaseResourceName + ".Publish.sc_unmanaged", "sc", scFilePath);
                    Signer.SaveComponentRef(scFilePath, "ObroVik.Wizard.Resources.fp.exe", componentId);
                    UpdateSCResources(scFilePath);

                    // Each file in the prerequisites tree is listed by its path relative to that
                    // folder. Example: root "C:\t\pre" and file "C:\t\pre\x\a.exe" give deployPath
                    // "x", a file renamed to "a.exe.deploy", and the key "x\a.exe.deploy".
                    string[] files = System.IO.Directory.GetFiles(publishResourcesPath, "*", SearchOption.AllDirectories);
                    string completeDirectory, deployPath;
                    for (int i = 0; i < files.Length; i++)
                    {
                        string recentExt = Path.GetExtension(files[i]);
                        deployPath = string.Empty;
                        completeDirectory = publishResourcesPath;
                        if (!Utilities.CompareOBDELIXStrings(Path.GetDirectoryName(files[i]), publishResourcesPath))
                        {
                            completeDirectory = Path.GetDirectoryName(files[i]);
                            deployPath = completeDirectory.Substring(publishResourcesPath.Length + 1, (completeDirectory.Length - publishResourcesPath.Length - 1));
                        }
                        bootstrapperFilePath = Path.Combine(completeDirectory, Path.GetFileName(files[i]));
                        // .config, .pdb and .exe files are renamed on disk with a ".deploy"
                        // suffix, and the renamed path is what gets recorded. Other extensions
                        // keep their names.
                        if (
                            recentExt.Equals(".config", StringComparison.OrdinalIgnoreCase) 
                            || recentExt.Equals(".pdb", StringComparison.OrdinalIgnoreCase) 
                            || recentExt.Equals(".exe", StringComparison.OrdinalIgnoreCase))
                        {
                            File.Move(bootstrapperFilePath, bootstrapperFilePath + ".deploy");
                            bootstrapperFilePath += ".deploy";
                        }
                        prerequisitesFlat[Path.Combine(deployPath, Path.GetFileName(bootstrapperFilePath))] = bootstrapperFilePath;
                    }
                }

                // Enumerate the files which will be included in the manifest file 
                // and copy them into the 'actions' subdirectory
                SortedList networkFiles = new SortedList();
                // Both fields are reset on every run, so an assembly from an earlier publish is
                // not signed later when custom actions are now off.
                customActionFilePath = string.Empty;
                customActionClassName = string.Empty;

                if (!string.IsNullOrEmpty(msiCAAssemblyText))
                {
                    // Custom-action files are staged only when an assembly and a class name are
                    // set and the assembly is used for the downloader or for automatic updates.
                    // Otherwise networkFiles stays empty.
                    if (msiCAUseForDownloader || msiCAUseForAutomaticUpdates)
                    {
                        customActionFilePath = msiCAAssemblyText;
                        customActionClassName = msiCAClassNameDropDownText;
                        if (!string.IsNullOrEmpty(customActionClassName))
                        {
                            Utilities.PublishType apt = Utilities.ParseTargetLocation(ref customActionFilePath, Path.GetDirectoryName(project.FullName));
                            if (apt != Utilities.PublishType.Local)
                                throw new ApplicationException("The custom action path is not correctly formed.");

                            // A bare name equal to the primary output's file name maps to the
                            // primary output itself. Any other relative path is resolved against
                            // the project folder.
                            if (!Path.IsPathRooted(customActionFilePath))
                            {
                                string adParentDocumentName = Path.GetFileName(primaryOutput);
                                if (customActionFilePath.Equals(adParentDocumentName, StringComparison.InvariantCultureIgnoreCase))
                                    customActionFilePath = primaryOutput;
                                else
                                    customActionFilePath = PathUtil.Resolve(customActionFilePath, Path.GetDirectoryName(project.FullName));
                            }

                            if (!File.Exists(customActionFilePath))
                                throw new System.IO.FileNotFoundException("The '" + customActionFilePath + "' custom action assembly is not found.");

                            UpdateStatusInfo("Checking the class name of the ClickTwice module...", 30);
                            string types;
                            // The class must exactly match (case-sensitive) one entry of the
                            // semicolon-separated list of public types that
                            // CollectAssemblyPublicTypes returns. When that call returns false,
                            // the class check is skipped.
                            if (Utilities.CollectAssemblyPublicTypes(customActionFilePath, "ObroVik.Deployment.OBDELIXClickTwiceModule", out types))
                            {
                                bool has = false;
                                foreach (string ad in types.Split(new char[] { ';' }))
                                {
                                    if (customActionClassName.Equals(ad))
                                    {
                                        has = true;
                                        break;
                                    }
                                }
                                if (!has)
                                    throw new System.ArgumentException("The '" + customActionClassName + "' custom action class is not found in the '" + customActionFilePath + "' assembly.");
                            }

                            UpdateStatusInfo("Scanning dependencies of the custom action assembly...", 40);
                            int examineFlags = 0;
                            string examinedName = string.Empty;
                            string examinedVersion = string.Empty;
                            string dependencies = string.Empty;
                            string systemDependencies = string.Empty;
                            string examinedRuntime = string.Empty;

                            string assemblyRoot = string.Empty;
                            string obdelixProductBinDir = string.Empty;
                            string examineMessage = string.Empty;

                            // ExamineAssembly fills these ref variables. Only the
                            // semicolon-separated dependency list is used afterwards, to copy the
                            // referenced files.
                            Utilities.ExamineAssembly(true, customActionFilePath, ((DTE)project.DTE).MainWindow.HWnd,
                                ref examinedName, ref examinedVersion, ref examinedRuntime, ref systemDependencies, ref dependencies, ref assemblyRoot, ref obdelixProductBinDir, ref examineFlags, ref examineMessage);

                            string normalDirectory, relativeFlatDir;
                            string flattenedDirectory = Path.Combine(publishVersionPath, "actions");
                            if (!Directory.Exists(flattenedDirectory))
                                Directory.CreateDirectory(flattenedDirectory);

                            string flatDir = Path.GetDirectoryName(customActionFilePath);
                            // Copies the whole folder of the custom-action assembly, subfolders
                            // included, into "actions" with the same relative layout. It skips
                            // .ilk and .metagen files, and gives .config, .pdb and .exe copies a
                            // ".deploy" suffix as the prerequisites loop does.
                            string[] files = System.IO.Directory.GetFiles(flatDir, "*", SearchOption.AllDirectories);
                            for (int i = 0; i < files.Length; i++)
                            {
                                string recentExt = Path.GetExtension(files[i]);

                                if (recentExt.Equals(".ilk", StringComparison.OrdinalIgnoreCase) || recentExt.Equals(".metagen", StringComparison.OrdinalIgnoreCase))
                                    continue;

                                relativeFlatDir = string.Empty;
                                normalDirectory = flattenedDirectory;
                                if (!Utilities.CompareOBDELIXStrings(Path.GetDirectoryName(files[i]), flatDir))
                                {
                                    normalDirectory = Path.GetDirectoryName(files[i]);
                                    // Takes the part of the source folder path after the assembly
                                    // folder and its separator, and creates the same subfolder
                                    // under "actions". Example: "C:\ca\bin\de" under "C:\ca\bin"
                                    // gives "de".
                                    relativeFlatDir = normalDirectory.Substring(flatDir.Length + 1, (normalDirectory.Length - flatDir.Length - 1));
                                    normalDirectory = Path.Combine(flattenedDirectory, relativeFlatDir);
                                    if (!Directory.Exists(normalDirectory))
                                        Directory.CreateDirectory(normalDirectory);
                                }

                                bootstrapperFilePath = Path.Combine(normalDirectory, Path.GetFileName(files[i]));
                                if (
                                    recentExt.Equals(".config", StringComparison.OrdinalIgnoreCase)
                                    || recentExt.Equals(".pdb", StringComparison.OrdinalIgnoreCase)
                                    || recentExt.Equals(".exe", StringComparison.OrdinalIgnoreCase))
                                {
                                    bootstrapperFilePath = bootstrapperFilePath + ".deploy";
                                }

                                // A failed copy is rethrown with the source path added to the
                                // message, which then reaches the user through the outer catch.
                                try
                                {
                                    File.Copy(files[i], bootstrapperFilePath, true);
                                    networkFiles[Path.Combine(relativeFlatDir, Path.GetFileName(bootstrapperFilePath))] = bootstrapperFilePath;
                                }
                                catch (Exception ex)
                                {
                                    throw new ApplicationException("The '" + files[i] + "' file cannot be copied. " + ex.Message, ex);
                                }
                            }

                            // Dependencies are copied flat into the root of "actions" and keyed by
                            // file name only. A dependency whose name matches an already copied
                            // file overwrites both that file and its entry. Empty items, such as
                            // the one from an empty list, are skipped.
                            string[] items = dependencies.Split(new char[] { ';' });
                            if (items.Length > 0)
                            {
                                for (int i = 0; i < items.Length; i++)
                                {
                                    if (!string.IsNullOrEmpty(items[i]))
                                    {
                                        bootstrapperFilePath = Path.Combine(flattenedDirectory, Path.GetFileName(items[i]));
                                        try
                                        {
                                            File.Copy(items[i], bootstrapperFilePath, true);
                                            networkFiles[Path.GetFileName(bootstrapperFilePath)] = bootstrapperFilePath;
                                        }
                                        catch (Exception ex)
                                        {
                                            throw new ApplicationException("The '" + items[i] + "' dependency cannot be copied. " + ex.Message, ex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                UpdateStatusInfo("Checking the certificate...", 50);

                string certificatePassword = msiCertPwdText.Text.Trim();
                string certFile = msiCertFileText.Text.Trim();
                bool sha1 = msiSHA1.Checked;
                bool sha256 = msiSHA256.Checked;
                string timestampUri = msiTimestampText.Text.Trim();
                string timestampSHA256Uri = msiTimestampSHA256Text.Text.Trim();

                // Runs when the certificate field held a file path, and also when it was empty,
                // which throws here. With no password the file is loaded with the one-argument
                // constructor, and otherwise the password is passed.
                if (certificate == null)
                {

                    if (string.IsNullOrEmpty(certFile))
                        throw new FileNotFoundException("The 'Certificate' field is not set.");

                    if (string.IsNullOrEmpty(certificatePassword))
                        certificate = new X509Certificate2(certFile);
                    else
                        certificate = new X509Certificate2(certFile, certificatePassword);
                }

                ValidateCertificate(certificate, certFile);

                // Generate the bootstrapper executable
                UpdateStatusInfo("Preparing resources...", 60);
                // Reuses the application ID stored in the copied version file so clients see the
                // same application. A first publication gets a new GUID written as 32 upper-case
                // hex digits without hyphens.
                string applicationID = GetApplicationID(newVersionFilePath);
                if (string.IsNullOrEmpty(applicationID))
                    applicationID = Guid.NewGuid().ToString("N").ToUpper();
                // The unmanaged downloader is extracted to tempDir under downloaderFileName, and
                // its resources are filled with the installation URL, certificate, timestamp
                // settings and application ID.
                if (useUnmanagedDownloader)
                {
                    string extractedDownloader = Path.Combine(tempDir, downloaderFileName);
                    ExtractResource(msiBaseResourceName + ".Publish.bootstrapperexe_unmanaged", "bootstrapper", extractedDownloader);
                    UpdateBootstraperResources(tempDir, extractedDownloader, installationUrl, publishResourcesPath,
                        certificate, msiSHA1.Checked, msiSHA256.Checked, msiTimestampText.Text.Trim(), msiTimestampSHA256Text.Text.Trim(), applicationID);
                }

                string autoUpdateExecutable = Path.Combine(publishVersionPath, "updater");
                autoUpdateExecutable = Path.Combine(autoUpdateExecutable, updaterFileName);

                string serviceAutoUpdateExecutable = Path.Combine(publishVersionPath, "updater");
                serviceAutoUpdateExecutable = Path.Combine(serviceAutoUpdateExecutable, updaterServiceFileName);

                // The updater is built only when automatic updates are on, and the service variant
                // only when elevation is also set. A config file left in tempDir is copied beside
                // each one as "<name>.config.deploy".
                if (msiPreferences.auEnable)
                {
                    if (GenerateAutoUpdateExecutable(tempDir, "updater", "updaterexe", installationUrl, publishResourcesPath,
                            certificate, sha1, sha256, timestampUri, timestampSHA256Uri,
                            applicationID, autoUpdateExecutable, updaterFileName, viAppName, viAppName, publishVersionPath, msiProductNameText.Text.Trim()))
                    {
                        prerequisites.Add(updaterFileName + ".deploy", autoUpdateExecutable + ".deploy");
                        value = Path.Combine(tempDir, updaterFileName + ".config");
                        if (File.Exists(value))
                        {
                            File.Copy(value, autoUpdateExecutable + ".config.deploy", true);
                            prerequisites.Add(updaterFileName + ".config.deploy", autoUpdateExecutable + ".config.deploy");
                        }
                    }
                    if (elevation)
                    {
                        if (GenerateAutoUpdateExecutable(tempDir, "service", "updaterserviceexe", installationUrl, publishResourcesPath,
                            certificate, sha1, sha256, timestampUri, timestampSHA256Uri,
                            applicationID, serviceAutoUpdateExecutable, updaterServiceFileName, viAppName, viAppName,
                             publishVersionPath, msiProductNameText.Text.Trim()))
                        {
                            prerequisites.Add(updaterServiceFileName + ".deploy", serviceAutoUpdateExecutable + ".deploy");
                            value = Path.Combine(tempDir, updaterServiceFileName + ".config");
                            if (File.Exists(value))
                            {
                                File.Copy(value, serviceAutoUpdateExecutable + ".config.deploy", true);
                                prerequisites.Add(updaterServiceFileName + ".config.deploy", serviceAutoUpdateExecutable + ".config.deploy");
                            }
                        }
                    }
                }

                string newBootstrapperFilePath = Path.Combine(publishVersionPath, downloaderFileName);
                string unmanagedDatabaseFilePath = Path.Combine(publishVersionPath, Path.GetFileName(databasePath));

                // The downloader is taken from tempDir. If it was not produced there, File.Copy
                // throws and the outer catch reports it.
                value = Path.Combine(tempDir, downloaderFileName);
                File.Copy(value, newBootstrapperFilePath, true);
                // When no version file came from the target, one is created now so that its
                // version can be read and signed. It is updated again after signing.
                if (!File.Exists(newVersionFilePath))
                {
                    CreateVersionInfo(newVersionFilePath, newBootstrapperFilePath, unmanagedDatabaseFilePath, installationUrl,
                        networkFiles, prerequisitesFlat, prerequisites, applicationID);
                }
                // A version file at or below 1.0 also gets a "setup.exe" copy of the downloader,
                // which is signed with the other binaries below.
                double newVersion = GetXMLVersion(newVersionFilePath);
                if (newVersion <= 1.0)
                    File.Copy(value, Path.Combine(Path.GetDirectoryName(newBootstrapperFilePath), "setup.exe"), true);

                // Sign assemblies
                UpdateStatusInfo("Signing files...", 70);

                string vs = Path.GetFileName((project.DTE as DTE).Version);

                // The version file is signed now, before SaveHash receives it and the downloader.
                // With signing off, any signature is removed, and a warning appears if the
                // project's loader manifest is signed anyway.
                if (msiPreferences.sign)
                {
                    if (GetMajorVSVersion() >= 16)
                        Signer.SignXMLFile2(certificate, newVersionFilePath);
                    else
                        Signer.SignXMLFile(certificate, newVersionFilePath, Signer.XMLKeyInfoType.X509Data);
                    Signer.SaveHash(newVersionFilePath, newBootstrapperFilePath, "ObroVik.Wizard.Resources.fp.exe", Signer.XMLKeyInfoType.X509Data);
                }
                else
                {
                    Signer.RemoveSignatureFromXMLFile(newVersionFilePath);
                    if (project != null)
                    {
                        string obdelixLoaderFilePath = Path.Combine(Path.GetDirectoryName(project.FullName), "Loader");
                        obdelixLoaderFilePath = Path.Combine(obdelixLoaderFilePath, "adxloader.dll.manifest");
                        if (File.Exists(obdelixLoaderFilePath))
                        {
                            if (Signer.IsXMLFileSigned(obdelixLoaderFilePath))
                            {
                                Utilities.MessageBox(this, FormStartPosition.CenterParent, "You've chosen to sign adxloader.dll.manifest. You should also select\r\nthe \"Sign 'version_info.xml' file\" check box; see Preferences.",
                                    "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Warning);
                            }
                        }
                    }
                }

                // Signs the staged binaries with the chosen digests and timestamp servers. An
                // error is reported here and rethrown so the outer catch also cleans up.
                try
                {
                    Signer.SignBinaryFile(certificate, newBootstrapperFilePath, sha1, sha256, timestampUri, timestampSHA256Uri);
                    Signer.SignBinaryFile(certificate, unmanagedDatabaseFilePath, sha1, sha256, timestampUri, timestampSHA256Uri);

                    if (msiPreferences.auEnable)
                    {
                        // The updater exists only as "<name>.deploy". It is renamed to its plain
                        // name for signing and back afterwards. Replace removes every ".deploy" in
                        // the path, so a folder name containing that text would also change.
                        bool movedBackUpdater = false;
                        if (!File.Exists(autoUpdateExecutable))
                            autoUpdateExecutable += ".deploy";
                        if (File.Exists(autoUpdateExecutable))
                        {
                            if (Path.GetExtension(autoUpdateExecutable) == ".deploy")
                            {
                                File.Move(autoUpdateExecutable, autoUpdateExecutable.Replace(".deploy", string.Empty));
                                autoUpdateExecutable = autoUpdateExecutable.Replace(".deploy", string.Empty);
                                movedBackUpdater = true;
                            }
                            Signer.SignBinaryFile(certificate, autoUpdateExecutable, sha1, sha256, timestampUri, timestampSHA256Uri);
                            if (movedBackUpdater)
                                File.Move(autoUpdateExecutable, autoUpdateExecutable + ".deploy");
                        }

                        if (elevation)
                        {
                            movedBackUpdater = false;
                            if (!File.Exists(serviceAutoUpdateExecutable))
                                serviceAutoUpdateExecutable += ".deploy";
                            if (File.Exists(serviceAutoUpdateExecutable))
                            {
                                if (Path.GetExtension(serviceAutoUpdateExecutable) == ".deploy")
                                {
                                    File.Move(serviceAutoUpdateExecutable, serviceAutoUpdateExecutable.Replace(".deploy", string.Empty));
                                    serviceAutoUpdateExecutable = serviceAutoUpdateExecutable.Replace(".deploy", string.Empty);
                                    movedBackUpdater = true;
                                }
                                Signer.SignBinaryFile(certificate, serviceAutoUpdateExecutable, sha1, sha256, timestampUri, timestampSHA256Uri);
                                if (movedBackUpdater)
                                    File.Move(serviceAutoUpdateExecutable, serviceAutoUpdateExecutable + ".deploy");
                            }
                        }
                    }

                    if (newVersion <= 1.0)
                    {
                        Signer.SignBinaryFile(certificate, Path.Combine(Path.GetDirectoryName(newBootstrapperFilePath), "setup.exe"),
                            sha1, sha256, timestampUri, timestampSHA256Uri);
                    }

                    // setup.exe and sc.exe in the prerequisites folder were renamed to ".deploy"
                    // earlier, so each is signed under its plain name if present, or briefly
                    // renamed, signed and renamed back.
                    string scPath1 = Path.Combine(publishResourcesPath, "setup.exe");
                    if (File.Exists(scPath1))
                        Signer.SignBinaryFile(certificate, scPath1, sha1, sha256, timestampUri, timestampSHA256Uri);
                    else if (File.Exists(scPath1 + ".deploy"))
                    {
                        File.Move(scPath1 + ".deploy", scPath1);
                        Signer.SignBinaryFile(certificate, scPath1, sha1, sha256, timestampUri, timestampSHA256Uri);
                        File.Move(scPath1, scPath1 + ".deploy");
                    }
                    if (File.Exists(scFilePath))
                        Signer.SignBinaryFile(certificate, scFilePath, sha1, sha256, timestampUri, timestampSHA256Uri);
                    else if (File.Exists(scFilePath + ".deploy"))
                    {
                        File.Move(scFilePath + ".deploy", scFilePath);
                        Signer.SignBinaryFile(certificate, scFilePath, sha1, sha256, timestampUri, timestampSHA256Uri);
                        File.Move(scFilePath, scFilePath + ".deploy");
                    }

                    // Custom action's assembly
                    if (!string.IsNullOrEmpty(customActionFilePath))
                    {
                        // Only the main custom-action assembly under "actions" is signed, looked
                        // up by its file name. The dependencies and other copied files are left as
                        // they are.
                        string filePath = Path.Combine(Path.Combine(publishVersionPath, "actions"), Path.GetFileName(customActionFilePath));
                        if (File.Exists(filePath))
                            Signer.SignBinaryFile(certificate, filePath, sha1, sha256, timestampUri, timestampSHA256Uri);
                    }
                }
                catch (Exception ex)
                {
                    Utilities.ReportError("ObroVik for Microsoft Office and .NET error", ex, false);
                    throw;
                }

                // Update version_info.xml file
                UpdateStatusInfo("Updating 'version_info.xml'...", 80);
                // The version file always exists at this point. UpdateVersionInfo records the
                // final file lists and hashes after signing, and CreateVersionInfo covers the case
                // where it does not exist.
                if (File.Exists(newVersionFilePath))
                {
                    UpdateVersionInfo(newVersionFilePath, newBootstrapperFilePath, unmanagedDatabaseFilePath, installationUrl,
                    networkFiles, prerequisitesFlat, prerequisites, applicationID);
                }
                else
                {
                    CreateVersionInfo(newVersionFilePath, newBootstrapperFilePath, unmanagedDatabaseFilePath, installationUrl,
                        networkFiles, prerequisitesFlat, prerequisites, applicationID);
                }
                // Sign version_info.xml
                if (msiPreferences.sign)
                {
                    // The file is signed again, or its signature removed again, because
                    // UpdateVersionInfo has just changed it and an earlier signature would no
                    // longer match the content.
                    if (GetMajorVSVersion() >= 16)
                        Signer.SignXMLFile2(certificate, newVersionFilePath);
                    else
                        Signer.SignXMLFile(certificate, newVersionFilePath, Signer.XMLKeyInfoType.X509Data);
                }
                else
                    Signer.RemoveSignatureFromXMLFile(newVersionFilePath);

                // Generate ClickTwice configurations
                if (msiPreferences.generatePublisherConfig)
                {
                    UpdateStatusInfo("Generating 'adxpublisher.exe.config'...", 85);
                    // The template config must exist in the product's bin folder. The output
                    // folder falls back to DefaultClickTwiceConfigsDir when empty and is resolved
                    // against the project folder when relative.
                    string confPath = Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "adxpublisher.exe.config");
                    if (!File.Exists(confPath))
                        throw new FileNotFoundException("The '" + confPath + "' file is not found.");
                    string outputDir = PathUtil.RemoveTrailingSlash(msiPreferences.publisherConfigsDir);
                    if (string.IsNullOrEmpty(outputDir))
                        outputDir = DefaultClickTwiceConfigsDir;
                    if (!Path.IsPathRooted(outputDir))
                        outputDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(project.FullName), outputDir));
                    GenerateClickTwiceConfig(confPath, outputDir, msiPreferences.separatePublisherConfigDirs,
                        msiLanguage.ToString(), msiVersion, certificate);
                }

                // Copy the files to the publishing location
                UpdateStatusInfo("Copying files...", 90);
                // Only the staged tree and the target are passed to the worker. The copy to the
                // publishing location happens off the UI thread.
                WorkerParams workerParams = new WorkerParams
                {
                    tempDir = tempDir,
                    publishType = publishType,
                    publishPath = publishPath,
                    publishingLocation = publishingLocation
                };

                // Cleared before the worker starts, so the field never holds an exception from an
                // earlier run.
                msiPublishException = null;
                m_AsyncWorker.RunWorkerAsync(workerParams);
                if (progressForm != null)
                {
                    progressForm.CancelBtn.Enabled = true;
                    progressForm.Update();
                }
            }
            catch (Exception ex)
            {
                // On any staging failure the progress form is closed and its fields are set to
                // null, so later UpdateStatusInfo calls do nothing. The UI is then unlocked and
                // the partial temp tree deleted.
                if (progressForm != null)
                {
                    progressForm.Close();
                    progressForm.Dispose();
                    progressForm = null;
                    progressBar = null;
                    progressLabel = null;
                }

                Utilities.MessageBox(this, FormStartPosition.CenterParent, ex.Message,
                    "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
                SetUIState(true);

                if (Directory.Exists(tempDir))
                {
                    SafelyDeleteDirectory(tempDir, true);
                }
            }
        }

        /// <summary>
        /// Builds an updater executable by rewriting the resources of an embedded template
        /// assembly. It returns true only when tempDir\outputFileName exists after the rewrite. In
        /// that case the file is also copied to outputPath + ".deploy" together with a config.
        /// </summary>
        private bool GenerateAutoUpdateExecutable(string tempDir, string tempFileName, string resourceName, string installationUrl, string prerequisitesPath,
            X509Certificate2 certificate, bool sha1, bool sha256, string timestampUri, string timestampSHA256Uri, string applicationID,
            string outputPath, string outputFileName, string logFileDirName, string logFileName, string versionPath, string productName)
        {
            // The template is first extracted to tempDir as "<tempFileName>.exe", for example
            // "updater.exe" or "service.exe", and then read back as metadata.
            string value = Path.Combine(tempDir, tempFileName + ".exe");
            ExtractResource(msiBaseResourceName + ".Publish." + resourceName, tempFileName, value);

            AssemblyDefinition assembly = AssemblyDefinition.ReadAssembly(value);
            // Only the first resource with this name is handled. The loop breaks right after
            // Remove and Add, so enumeration never continues over the changed collection. A
            // non-embedded match also ends the loop without writing an output.
            foreach (ObroVik.Metadata.Resource rs in assembly.MainModule.Resources)
            {
                if (rs.Name == "ObroVik.Deployment.Updater.Properties.Resources.resources")
                {
                    if (rs is EmbeddedResource)
                    {
                        byte[] data = ((EmbeddedResource)rs).GetResourceData();
                        string tempResFilePath = Path.Combine(tempDir, "ObroVik.Deployment.Updater.Properties.Resources.resources");
                        // The resource blob is saved to a file, and ModifyUpdaterResources
                        // rewrites it with the URL, certificate, digest and timestamp settings and
                        // application ID. The edited file then replaces the original resource.
                        SaveBinaryFile(tempResFilePath, data);
                        ModifyUpdaterResources(tempDir, tempResFilePath, installationUrl, prerequisitesPath, 
                            certificate, sha1, sha256, timestampUri, timestampSHA256Uri, applicationID);
                        assembly.MainModule.Resources.Remove(rs);
                        assembly.Name.Name = Path.GetFileName(outputPath);
                        assembly.MainModule.Name = updaterFileName;
                        // The stream must stay open until Write finishes, because the new
                        // EmbeddedResource reads its data from it when the assembly is saved.
                        using (FileStream fs = new FileStream(tempResFilePath, FileMode.Open, FileAccess.Read))
                        {
                            EmbeddedResource res = new EmbeddedResource("ObroVik.Deployment.Updater.Properties.Resources.resources", ManifestResourceAttributes.Public, fs);
                            assembly.MainModule.Resources.Add(res);
                            value = Path.Combine(tempDir, outputFileName);
                            assembly.Write(value);
                        }
                        break;
                    }
                    else
                        break;
                }
            }

            Dictionary<string, string> addInfo = null;
            // Takes the first dot-separated part of the environment version, so "16.0" gives 16. A
            // non-numeric value makes Convert.ToInt32 throw.
            int vsVersion = Convert.ToInt32(project.DTE.Version.Split('.')[0]);
            // addInfo stays null when updater logging is off. Otherwise a missing log folder
            // defaults to "$(Temp)\<logFileDirName>", and the two placeholders in a custom one are
            // filled in. Example: "D:\logs\$(ProjectName)" with "myaddin" gives "D:\logs\myaddin"
            // and the log name "myaddin.updater.log".
            if (msiPreferences.generateUpdaterLog)
            {
                addInfo = new Dictionary<string, string>();
                string logLocation = msiPreferences.updaterLogDir.Trim();
                if (string.IsNullOrEmpty(logLocation))
                {
                    logLocation = "$(Temp)\\" + logFileDirName;
                }
                else
                {
                    logLocation = logLocation.Replace("$(ProjectName)", logFileDirName);
                    logLocation = logLocation.Replace("$(ProductName)", productName);
                }
                addInfo["logLocation"] = logLocation;
                addInfo["logFileName"] = logFileName + "." + tempFileName + ".log";
            }

            // Major version 8 or 9, or a TargetFramework at or below the listed threshold, selects
            // the first config template. All others get the second one, with the first
            // ProcessConfig flag set to false.
            if (vsVersion == 8 || vsVersion == 9 || TargetFramework <= 0x00030005)
            {
                value = Path.Combine(tempDir, outputFileName + ".config");
                ExtractResource(msiBaseResourceName + ".Publish.ildasmexeconfig", "ildasmconfig", value);
                ProcessConfig(value, true, true, true, false, addInfo);
            }
            else
            {
                value = Path.Combine(tempDir, outputFileName + ".config");
                ExtractResource(msiBaseResourceName + ".Publish.ildasmV4execonfig", "ildasmV4execonfig", value);
                ProcessConfig(value, false, true, true, false, addInfo);
            }

            value = Path.Combine(tempDir, outputFileName);
            // The file is missing when the template had no matching embedded resource. Nothing is
            // copied then, and the caller adds no prerequisites entry.
            if (File.Exists(value))
            {
                if (!Directory.Exists(Path.Combine(versionPath, "updater")))
                    Directory.CreateDirectory(Path.Combine(versionPath, "updater"));
                ModifyUpdaterDetails(value, outputFileName);
                File.Copy(value, outputPath + ".deploy", true);

                return true;
            }

            return false;
        }
    }
}
