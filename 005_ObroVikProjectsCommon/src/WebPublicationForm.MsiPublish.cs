/*
 * Builds a signed, versioned publish tree for an installer database and starts uploading it to a
 * local folder, a server share or an FTP site. MsiPublish reads and checks the form fields, then
 * stages files under a "_temp" folder next to the project. The staging covers prerequisites,
 * custom action files, updater executables and the downloader, plus a version_info.xml listing
 * them. It signs the binaries and XML, then passes the staged tree to a BackgroundWorker.
 * Everything before RunWorkerAsync runs on the UI thread, so progress is pushed through
 * UpdateStatusInfo. Any failure before the handoff closes the progress window, unlocks the form
 * and deletes the temp folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.IO;
using System.Xml.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;
using Microsoft.Build.Utilities;
using Microsoft.Build.Tasks.Deployment.ManifestUtilities;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Mono.Cecil;
using ManifestResourceAttributes = Mono.Cecil.ManifestResourceAttributes;

namespace ObroVik.Projects.Common
{
    public partial class WebPublicationForm : Form, IApplicationContext
    {
        /// <summary>
        /// Returns an empty staging folder named "_temp" beside the project file, wiping any
        /// earlier contents first. For example, C:\Work\Addin\Addin.csproj gives
        /// C:\Work\Addin\_temp. Every MsiPublish run therefore starts from an empty tree.
        /// </summary>
        private string GetTempDir()
        {
            // The folder is derived from project.FullName, so project must be set before the first
            // call.
            string tempDir = Path.GetDirectoryName(project.FullName);
            tempDir = Path.Combine(tempDir, "_temp");
            // Leftovers from a previous publish are removed so stale files cannot be picked up by
            // the enumerations later in MsiPublish.
            if (Directory.Exists(tempDir))
            {
                SafelyDeleteDirectory(tempDir, true);
            }
            // Existence is checked again after the delete, so CreateDirectory runs only when the
            // folder is now absent.
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            return tempDir;
        }

        /// <summary>
        /// Pushes a step caption and a percentage to the progress window while MsiPublish works on
        /// the UI thread.
        /// </summary>
        private void UpdateStatusInfo(string text, int percentage)
        {
            // It does nothing once the progress fields are null. That happens before MsiPublish
            // builds the window and after its catch block tears it down.
            if (progressForm == null || progressBar == null || progressLabel == null)
            {
                return;
            }
            // The value is assigned directly, so it must stay within the bar's range of 0 to 100
            // set in MsiPublish. A standard ProgressBar throws ArgumentOutOfRangeException outside
            // its Minimum and Maximum.
            progressBar.Value = percentage;
            progressLabel.Text = text;
            // Forces an immediate repaint, because the UI thread is busy with the publish steps
            // and would not otherwise process paint messages.
            progressForm.Update();
        }

        /// <summary>
        /// Locks (false) or unlocks (true) every input and button of the publish tab while a
        /// publish is in progress.
        /// </summary>
        private void SetUIState(bool state)
        {
            // msiUILocked is kept as the inverse of state, so it is true while the controls are
            // disabled.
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
            msiSHA1.Enabled = state;
            // The SHA256 option is enabled only when both the form is unlocked and sha256Enabled
            // is true, so unlocking never re-enables it when SHA256 is unavailable.
            msiSHA256.Enabled = state && sha256Enabled;
        }

        /// <summary>
        /// Decides which files get a ".deploy" suffix in the publish tree. The check is a
        /// case-insensitive comparison against the dotted extension that Path.GetExtension returns,
        /// so "Setup.EXE" matches and becomes "Setup.EXE.deploy".
        /// </summary>
        private static bool IsDeployRenamedExtension(string extension)
        {
            return extension.Equals(".config", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".pdb", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".exe", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs the whole publish in a fixed order: validate fields and resolve locations, stage
        /// files in the temp tree, check the certificate, build the downloader and updaters, and
        /// sign binaries. It then writes and signs version_info.xml, optionally writes the
        /// publisher config, and starts the background upload. On success this method neither
        /// re-enables the form nor deletes tempDir; the upload is still running when it returns.
        /// </summary>
        private void MsiPublish()
        {
            // Settings are saved before anything else, so the values in use are persisted even if
            // the publish fails later.
            SaveCurrentSettings();
            string tempDir = GetTempDir();
            SetUIState(false);
            // Repaints the form so the disabled state is visible before the long synchronous work
            // begins.
            this.Update();
            try
            {
                X509Certificate2 certificate = null;

                // A new worker is created for every publish and its three handlers are attached
                // here. DoWork receives the WorkerParams built at the end of this method.
                m_AsyncWorker = new BackgroundWorker();
                m_AsyncWorker.WorkerReportsProgress = true;
                m_AsyncWorker.WorkerSupportsCancellation = true;
                m_AsyncWorker.ProgressChanged += new ProgressChangedEventHandler(bwAsync_ProgressChanged);
                m_AsyncWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwAsync_RunWorkerCompleted);
                m_AsyncWorker.DoWork += new DoWorkEventHandler(bwAsync_DoWork);

                // The progress window is given the worker, and its Cancel button stays disabled
                // until the upload actually starts at the end of this method.
                progressForm = new PublishProgressForm(m_AsyncWorker);
                progressForm.StartPosition = FormStartPosition.Manual;
                progressForm.CancelBtn.Enabled = false;
                progressBar = progressForm.Progress;
                progressLabel = progressForm.ProgressLabel;
                progressBar.Value = 0;
                progressBar.Maximum = 100;
                progressLabel.Text = "";

                // Centres the progress window on this form using the window rectangle from the
                // native call. For example, Left 100 and Right 900 give centerX 500, and a
                // 400-pixel-wide window is placed at X 300.
                WinAPI.RECT ownerRect;
                WinAPI.GetWindowRect(this.Handle, out ownerRect);
                int centerX = ownerRect.Left + (ownerRect.Right - ownerRect.Left) / 2;
                int centerY = ownerRect.Top + (ownerRect.Bottom - ownerRect.Top) / 2;
                progressForm.Location = new Point(centerX - progressForm.Width / 2, centerY - progressForm.Height / 2);
                progressForm.Show(this);

                // From here on, every validation failure throws and is handled by the outer catch,
                // which shows the message and restores the form.
                UpdateStatusInfo("Preparing files...", 10);

                string projectDir = Path.GetDirectoryName(project.FullName);
                string remoteVersionInfo = string.Empty;
                string publishingLocation = msiPublishingLocationText.Text.Trim();
                string installationUrl = msiUrlText.Text.Trim();
                // An empty publishing location is rejected before any files are staged.
                if (string.IsNullOrEmpty(publishingLocation))
                {
                    throw new ApplicationException("Unknown publishing location.");
                }

                // The certificate field may hold either a Windows certificate store description or
                // a file path. A store entry is loaded now; a file is only checked for existence
                // here and loaded later, once the password is read.
                string checkedFile = msiCertFileText.Text.Trim();
                if (!string.IsNullOrEmpty(checkedFile))
                {
                    // For store entries, certificate is set here and the file-loading branch
                    // further down is skipped because certificate is no longer null.
                    if (IsCertificateStoreFormat(checkedFile))
                    {
                        StoreName storeName;
                        certificate = GetCertificateByDescription(checkedFile, out storeName);
                        if (certificate == null)
                        {
                            throw new CryptographicException("The certificate doesn't exist in the Windows Store.");
                        }
                    }
                    else if (!File.Exists(checkedFile))
                    {
                        // A missing certificate file stops the publish before anything is copied.
                        throw new FileNotFoundException("The certificate file is not found.");
                    }
                }

                // The icon field is optional: an empty value passes, but a non-empty path must
                // exist.
                checkedFile = msiIconFileText.Text.Trim();
                if (!string.IsNullOrEmpty(checkedFile) && !File.Exists(checkedFile))
                {
                    throw new FileNotFoundException("The icon file is not found.");
                }

                // ParseTargetLocation normalises publishingLocation in place and classifies it.
                // Only FTP, local folders and server shares are accepted as upload targets.
                Utilities.PublishType publishType = Utilities.ParseTargetLocation(ref publishingLocation, projectDir);
                switch (publishType)
                {
                    case Utilities.PublishType.Ftp:
                        publishingLocation = PathUtil.AddTrailingSlash(publishingLocation);
                        remoteVersionInfo = PathUtil.CombineUrl(publishingLocation, "version_info.xml");
                        break;
                    // Local and server locations use Path.Combine, so the remote version info
                    // becomes, for example, \\server\share\app\version_info.xml.
                    case Utilities.PublishType.Local:
                    case Utilities.PublishType.Server:
                        publishingLocation = PathUtil.AddTrailingSlash(publishingLocation);
                        remoteVersionInfo = Path.Combine(publishingLocation, "version_info.xml");
                        break;
                    // Any other classification, including a web site, is refused as a publishing
                    // location.
                    default:
                        throw new ApplicationException("The 'Publishing location' field is not correctly formed.");
                }

                // The type stays Unknown when the installation URL field is empty. The publishing
                // location's type is then used instead when urlType is chosen below.
                Utilities.PublishType installationUrlType = Utilities.PublishType.Unknown;
                // An empty Installation URL falls back to the publishing location, which already
                // ends with a slash.
                if (string.IsNullOrEmpty(installationUrl))
                {
                    installationUrl = publishingLocation;
                }
                else
                {
                    installationUrlType = Utilities.ParseTargetLocation(ref installationUrl, projectDir);
                    if (installationUrlType == Utilities.PublishType.Unknown)
                    {
                        throw new ApplicationException("The 'Installation Url' field is not correctly formed.");
                    }
                    // Relative local installation paths are resolved against the project folder
                    // before use.
                    if (installationUrlType == Utilities.PublishType.Local)
                    {
                        installationUrl = PathUtil.Resolve(installationUrl, projectDir);
                    }
                    installationUrl = PathUtil.AddTrailingSlash(installationUrl);
                }

                // Both URLs start from the installation base and get the language and version
                // segments appended below.
                string prerequisitesUrl = installationUrl;
                string versionUrl = installationUrl;
                // The effective URL type comes from the installation URL when it was given,
                // otherwise from the publishing location. An FTP publishing location with an empty
                // installation URL is therefore rejected by the next check.
                Utilities.PublishType urlType = installationUrlType != Utilities.PublishType.Unknown ? installationUrlType : publishType;
                if (urlType == Utilities.PublishType.Ftp)
                {
                    throw new ApplicationException("The 'Installation URL' field can't point to an FTP server. It can be a file share or a Web site.");
                }
                string languageName = msiLanguage.ToString();
                // Shares and local folders are joined with backslashes, web sites with forward
                // slashes. For example, base \\srv\pub\, language 1033 and version 1.0 give
                // versionUrl \\srv\pub\1033\1.0 and prerequisitesUrl
                // \\srv\pub\1033\1.0\prerequisites.
                if (urlType == Utilities.PublishType.Local || urlType == Utilities.PublishType.Server)
                {
                    versionUrl = Path.Combine(versionUrl, languageName + "\\" + msiVersion);
                    prerequisitesUrl = Path.Combine(prerequisitesUrl, languageName + "\\" + msiVersion + "\\prerequisites");
                }
                else if (urlType == Utilities.PublishType.WebSite)
                {
                    versionUrl = PathUtil.CombineUrl(versionUrl, languageName + "/" + msiVersion);
                    prerequisitesUrl = PathUtil.CombineUrl(prerequisitesUrl, languageName + "/" + msiVersion + "/prerequisites");
                }

                // The staged tree mirrors the remote layout: publishPath\version_info.xml at the
                // root, with files under publishPath\language\version.
                string publishPath = Path.Combine(tempDir, msiPublishDirectoryName);
                if (!Directory.Exists(publishPath))
                {
                    Directory.CreateDirectory(publishPath);
                }

                // The existing remote version_info.xml is brought into the staging tree first. Its
                // presence later decides between updating and creating the file, and it supplies
                // the application ID.
                string versionInfoPath = Path.Combine(publishPath, "version_info.xml");
                // For local and server targets the copy happens only when the remote file exists;
                // a first publish simply has none.
                if (publishType == Utilities.PublishType.Local || publishType == Utilities.PublishType.Server)
                {
                    if (File.Exists(remoteVersionInfo))
                    {
                        File.Copy(remoteVersionInfo, versionInfoPath);
                    }
                }
                else if (publishType == Utilities.PublishType.Ftp)
                {
                    // Any FTP download failure is swallowed, so the publish continues as if no
                    // remote version info existed.
                    try
                    {
                        Utilities.FtpDownloadFile(remoteVersionInfo, versionInfoPath, ftpAnonimous, ftpUserName, ftpPassword);
                    }
                    catch
                    {
                    }
                }

                // Only the current language/version folder is rebuilt; the language folder itself
                // is kept if present.
                string languageDir = Path.Combine(publishPath, languageName);
                string versionDir = Path.Combine(languageDir, msiVersion);
                if (!Directory.Exists(languageDir))
                {
                    Directory.CreateDirectory(languageDir);
                }
                // The version folder is wiped so files from an earlier publish of the same version
                // cannot remain.
                if (Directory.Exists(versionDir))
                {
                    SafelyDeleteDirectory(versionDir, true);
                }
                if (!Directory.Exists(versionDir))
                {
                    Directory.CreateDirectory(versionDir);
                }

                // The database file is copied into the version folder under its own file name;
                // databaseTargetPath below names the same file.
                string targetFile = Path.Combine(versionDir, Path.GetFileName(databasePath));
                File.Copy(databasePath, targetFile, true);

                // File names are derived from the lower-cased project name. For example, project
                // "MyAddin" gives myaddin.exe, myaddin.updater.exe and myaddin.service.exe.
                viAppName = project.Name.ToLowerInvariant();
                downloaderFileName = viAppName + ".exe";
                updaterFileName = viAppName + ".updater.exe";
                updaterServiceFileName = viAppName + ".service.exe";

                // These paths are computed even when no prerequisites are generated. The later
                // signing steps check for the files' existence before using them.
                string prerequisitesDir = Path.Combine(versionDir, "prerequisites");
                string scPath = Path.Combine(prerequisitesDir, "sc.exe");
                // Each SortedList maps a path relative to its folder to the full staged path, and
                // all three are passed to CreateVersionInfo or UpdateVersionInfo.
                SortedList updaterFiles = new SortedList();
                SortedList prerequisiteFiles = new SortedList();

                // The prerequisites folder is rebuilt from scratch only when prerequisites are
                // needed.
                if (IsPrerequisitesNeeded())
                {
                    UpdateStatusInfo("Creating prerequisites...", 20);
                    if (Directory.Exists(prerequisitesDir))
                    {
                        SafelyDeleteDirectory(prerequisitesDir, true);
                    }
                    Directory.CreateDirectory(prerequisitesDir);

                    // A language of 3072 or 0 maps to "en"; any other value is treated as a
                    // culture identifier, so 1031 gives "de-DE". An identifier that CultureInfo
                    // does not know throws, and the publish stops in the outer catch.
                    string cultureName = (msiLanguage == 3072 || msiLanguage == 0)
                        ? "en"
                        : CultureInfo.GetCultureInfo((int)msiLanguage).Name;
                    // The language list and multi-language flag are passed only when
                    // multi-language setup is on, otherwise empty text and false.
                    GeneratePrerequisites(prerequisitesDir, versionUrl, prerequisitesUrl, cultureName,
                        msiMultiLangSetup ? msiLanguagesText : string.Empty,
                        msiMultiLangSetup && msiPreferences.multiLangSetup);
                    // The sc.exe helper is extracted into the prerequisites folder, stamped with
                    // the component reference and has its resources updated. This happens before
                    // the enumeration below, so it is included in the prerequisite list.
                    ExtractResource(msiBaseResourceName + ".Publish.sc_unmanaged", "sc", scPath);
                    Signer.SaveComponentRef(scPath, "ObroVik.Wizard.Resources.fp.exe", componentId);
                    UpdateSCResources(scPath);

                    // Every file under the prerequisites folder, including subfolders, is listed
                    // and may be renamed in place. That is why sc.exe and setup.exe can later be
                    // found only with a ".deploy" suffix.
                    foreach (string file in Directory.GetFiles(prerequisitesDir, "*", SearchOption.AllDirectories))
                    {
                        string extension = Path.GetExtension(file);
                        string relativeDir = string.Empty;
                        string fileDir = prerequisitesDir;
                        // Files directly in the folder get an empty relative directory; deeper
                        // files get the part after the root. For example, root C:\t\prerequisites
                        // and file folder C:\t\prerequisites\en give relativeDir "en".
                        if (!Utilities.CompareOBDELIXStrings(Path.GetDirectoryName(file), prerequisitesDir))
                        {
                            fileDir = Path.GetDirectoryName(file);
                            relativeDir = fileDir.Substring(prerequisitesDir.Length + 1, fileDir.Length - prerequisitesDir.Length - 1);
                        }
                        targetFile = Path.Combine(fileDir, Path.GetFileName(file));
                        // .exe, .config and .pdb files are renamed on disk, and the list records
                        // the renamed path. For example, en\setup.exe is keyed as
                        // en\setup.exe.deploy.
                        if (IsDeployRenamedExtension(extension))
                        {
                            File.Move(targetFile, targetFile + ".deploy");
                            targetFile += ".deploy";
                        }
                        // The indexer overwrites rather than throws, so a repeated relative key
                        // keeps only the last path.
                        prerequisiteFiles[Path.Combine(relativeDir, Path.GetFileName(targetFile))] = targetFile;
                    }
                }

                // The action list stays empty unless a custom action assembly is configured for
                // the downloader or for automatic updates.
                SortedList actionFiles = new SortedList();
                customActionFilePath = string.Empty;
                customActionClassName = string.Empty;
                if (!string.IsNullOrEmpty(msiCAAssemblyText) && (msiCAUseForDownloader || msiCAUseForAutomaticUpdates))
                {
                    customActionFilePath = msiCAAssemblyText;
                    customActionClassName = msiCAClassNameDropDownText;
                    // Files are collected only when a class name is also set; otherwise
                    // customActionFilePath keeps the raw field text and nothing is copied.
                    if (!string.IsNullOrEmpty(customActionClassName))
                    {
                        // The assembly path must classify as a local path; URLs or FTP addresses
                        // are refused.
                        if (Utilities.ParseTargetLocation(ref customActionFilePath, projectDir) != Utilities.PublishType.Local)
                        {
                            throw new ApplicationException("The custom action path is not correctly formed.");
                        }
                        // A bare file name equal to the project's primary output name is mapped to
                        // primaryOutput itself; any other relative path is resolved against the
                        // project folder.
                        if (!Path.IsPathRooted(customActionFilePath))
                        {
                            string primaryOutputName = Path.GetFileName(primaryOutput);
                            if (customActionFilePath.Equals(primaryOutputName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                customActionFilePath = primaryOutput;
                            }
                            else
                            {
                                customActionFilePath = PathUtil.Resolve(customActionFilePath, projectDir);
                            }
                        }
                        if (!File.Exists(customActionFilePath))
                        {
                            throw new FileNotFoundException("The '" + customActionFilePath + "' custom action assembly is not found.");
                        }

                        UpdateStatusInfo("Checking the class name of the ClickTwice module...", 30);
                        string publicTypes;
                        // When CollectAssemblyPublicTypes returns true, the chosen class must
                        // appear in its semicolon-separated list. The match is an exact,
                        // case-sensitive comparison. When it returns false, the class check is
                        // skipped and the publish continues.
                        if (Utilities.CollectAssemblyPublicTypes(customActionFilePath, "ObroVik.Deployment.OBDELIXClickTwiceModule", out publicTypes))
                        {
                            bool classFound = false;
                            foreach (string typeName in publicTypes.Split(new char[] { ';' }))
                            {
                                if (customActionClassName.Equals(typeName))
                                {
                                    classFound = true;
                                    break;
                                }
                            }
                            if (!classFound)
                            {
                                throw new ArgumentException("The '" + customActionClassName + "' custom action class is not found in the '" + customActionFilePath + "' assembly.");
                            }
                        }

                        // ExamineAssembly fills the ref strings. Only dependencies is used below,
                        // as a semicolon-separated list of file paths to copy next to the
                        // assembly.
                        UpdateStatusInfo("Scanning dependencies of the custom action assembly...", 40);
                        int assemblyFlags = 0;
                        string assemblyName = string.Empty;
                        string assemblyVersion = string.Empty;
                        string runtimeVersion = string.Empty;
                        string errorText = string.Empty;
                        string publicKeyToken = string.Empty;
                        string culture = string.Empty;
                        string dependencies = string.Empty;
                        string platform = string.Empty;
                        Utilities.ExamineAssembly(true, customActionFilePath, project.DTE.MainWindow.HWnd,
                            ref assemblyName, ref assemblyVersion, ref publicKeyToken, ref culture, ref dependencies,
                            ref runtimeVersion, ref platform, ref assemblyFlags, ref errorText);

                        // Custom action files go to an "actions" folder inside the version folder.
                        string actionsDir = Path.Combine(versionDir, "actions");
                        if (!Directory.Exists(actionsDir))
                        {
                            Directory.CreateDirectory(actionsDir);
                        }

                        // Relative subfolders under the assembly's folder are recreated under
                        // actionsDir, and the keys keep that relative path.
                        string sourceDir = Path.GetDirectoryName(customActionFilePath);
                        // The whole folder of the assembly is copied recursively, without .ilk and
                        // .metagen files.
                        foreach (string file in Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories))
                        {
                            string extension = Path.GetExtension(file);
                            if (extension.Equals(".ilk", StringComparison.OrdinalIgnoreCase) || extension.Equals(".metagen", StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            string relativeDir = string.Empty;
                            string targetDir = actionsDir;
                            if (!Utilities.CompareOBDELIXStrings(Path.GetDirectoryName(file), sourceDir))
                            {
                                string fileDir = Path.GetDirectoryName(file);
                                // The relative part is cut after the source root and its
                                // separator. For example, source C:\bin and file folder C:\bin\de
                                // give "de", and the file is copied to actions\de.
                                relativeDir = fileDir.Substring(sourceDir.Length + 1, fileDir.Length - sourceDir.Length - 1);
                                targetDir = Path.Combine(actionsDir, relativeDir);
                                if (!Directory.Exists(targetDir))
                                {
                                    Directory.CreateDirectory(targetDir);
                                }
                            }
                            targetFile = Path.Combine(targetDir, Path.GetFileName(file));
                            // Unlike the prerequisites, the source files are not renamed; only the
                            // copy in actionsDir gets the ".deploy" suffix.
                            if (IsDeployRenamedExtension(extension))
                            {
                                targetFile += ".deploy";
                            }
                            // A copy failure is rethrown with the file name and the inner message,
                            // which the outer catch shows to the user.
                            try
                            {
                                File.Copy(file, targetFile, true);
                                actionFiles[Path.Combine(relativeDir, Path.GetFileName(targetFile))] = targetFile;
                            }
                            catch (Exception ex)
                            {
                                throw new ApplicationException("The '" + file + "' file cannot be copied. " + ex.Message, ex);
                            }
                        }

                        // Dependencies are copied flat into the actions root and keyed by file
                        // name alone. A dependency with the same name as a file from the folder
                        // copy overwrites both the file and its list entry.
                        string[] dependencyFiles = dependencies.Split(new char[] { ';' });
                        foreach (string dependency in dependencyFiles)
                        {
                            // Empty entries, such as one after a trailing ';', are skipped.
                            if (string.IsNullOrEmpty(dependency))
                            {
                                continue;
                            }
                            targetFile = Path.Combine(actionsDir, Path.GetFileName(dependency));
                            try
                            {
                                File.Copy(dependency, targetFile, true);
                                actionFiles[Path.GetFileName(targetFile)] = targetFile;
                            }
                            catch (Exception ex)
                            {
                                throw new ApplicationException("The '" + dependency + "' dependency cannot be copied. " + ex.Message, ex);
                            }
                        }
                    }
                }

                UpdateStatusInfo("Checking the certificate...", 50);
                string certPassword = msiCertPwdText.Text.Trim();
                string certFile = msiCertFileText.Text.Trim();
                bool sha1 = msiSHA1.Checked;
                bool sha256 = msiSHA256.Checked;
                string timestampUri = msiTimestampText.Text.Trim();
                string timestampSHA256Uri = msiTimestampSHA256Text.Text.Trim();
                // A certificate not already taken from the store must come from the file field.
                // The password is used only when it is non-empty.
                if (certificate == null)
                {
                    if (string.IsNullOrEmpty(certFile))
                    {
                        throw new FileNotFoundException("The 'Certificate' field is not set.");
                    }
                    certificate = string.IsNullOrEmpty(certPassword)
                        ? new X509Certificate2(certFile)
                        : new X509Certificate2(certFile, certPassword);
                }
                // ValidateCertificate receives the field text even for store certificates, where
                // certFile holds the store description rather than a path.
                ValidateCertificate(certificate, certFile);

                UpdateStatusInfo("Preparing resources...", 60);
                // The application ID is reused from the existing version_info.xml when one is
                // present, so republishing keeps the same ID. Otherwise a new GUID is formatted as
                // 32 upper-case hex digits with no hyphens.
                string applicationID = GetApplicationID(versionInfoPath);
                if (string.IsNullOrEmpty(applicationID))
                {
                    applicationID = Guid.NewGuid().ToString("N").ToUpper();
                }

                // With the unmanaged downloader, the bootstrapper is extracted into tempDir under
                // the downloader file name and its resources are filled with the URL, certificate,
                // hash and timestamp settings.
                if (useUnmanagedDownloader)
                {
                    string bootstrapperPath = Path.Combine(tempDir, downloaderFileName);
                    ExtractResource(msiBaseResourceName + ".Publish.bootstrapperexe_unmanaged", "bootstrapper", bootstrapperPath);
                    UpdateBootstraperResources(tempDir, bootstrapperPath, installationUrl, prerequisitesDir, certificate, sha1, sha256, timestampUri, timestampSHA256Uri, applicationID);
                }

                // The updater and service executables live in an "updater" subfolder of the
                // version folder. GenerateAutoUpdateExecutable writes them with a ".deploy"
                // suffix, which the signing step accounts for.
                string updaterPath = Path.Combine(Path.Combine(versionDir, "updater"), updaterFileName);
                string servicePath = Path.Combine(Path.Combine(versionDir, "updater"), updaterServiceFileName);
                string sourceFile;

                // Auto-update executables are built only when auto-update is enabled; the service
                // variant also requires elevation.
                if (msiPreferences.auEnable)
                {
                    string productName = msiProductNameText.Text.Trim();
                    if (GenerateAutoUpdateExecutable(tempDir, "updater", "updaterexe", installationUrl, prerequisitesDir, certificate, sha1, sha256, timestampUri, timestampSHA256Uri, applicationID, updaterPath, updaterFileName, viAppName, viAppName, versionDir, productName))
                    {
                        // List.Add is used here, so adding the same key twice would throw. The
                        // keys differ because the updater and service names differ.
                        updaterFiles.Add(updaterFileName + ".deploy", updaterPath + ".deploy");
                        sourceFile = Path.Combine(tempDir, updaterFileName + ".config");
                        if (File.Exists(sourceFile))
                        {
                            File.Copy(sourceFile, updaterPath + ".config.deploy", true);
                            updaterFiles.Add(updaterFileName + ".config.deploy", updaterPath + ".config.deploy");
                        }
                    }
                    // The service executable is generated only when elevation is set; the call is
                    // skipped entirely otherwise.
                    if (elevation && GenerateAutoUpdateExecutable(tempDir, "service", "updaterserviceexe", installationUrl, prerequisitesDir, certificate, sha1, sha256, timestampUri, timestampSHA256Uri, applicationID, servicePath, updaterServiceFileName, viAppName, viAppName, versionDir, productName))
                    {
                        updaterFiles.Add(updaterServiceFileName + ".deploy", servicePath + ".deploy");
                        sourceFile = Path.Combine(tempDir, updaterServiceFileName + ".config");
                        if (File.Exists(sourceFile))
                        {
                            File.Copy(sourceFile, servicePath + ".config.deploy", true);
                            updaterFiles.Add(updaterServiceFileName + ".config.deploy", servicePath + ".config.deploy");
                        }
                    }
                }

                string downloaderPath = Path.Combine(versionDir, downloaderFileName);
                string databaseTargetPath = Path.Combine(versionDir, Path.GetFileName(databasePath));
                // The downloader must already exist in tempDir; here it is produced only by the
                // unmanaged branch above. If it is missing, File.Copy throws and the outer catch
                // reports it.
                sourceFile = Path.Combine(tempDir, downloaderFileName);
                File.Copy(sourceFile, downloaderPath, true);
                // When no version_info.xml was fetched, a first version is created now so its
                // format version can be read and it can be signed before the binaries.
                if (!File.Exists(versionInfoPath))
                {
                    CreateVersionInfo(versionInfoPath, downloaderPath, databaseTargetPath, installationUrl, actionFiles, prerequisiteFiles, updaterFiles, applicationID);
                }

                double xmlVersion = GetXMLVersion(versionInfoPath);
                string legacySetupPath = Path.Combine(Path.GetDirectoryName(downloaderPath), "setup.exe");
                // Format version 1 or below also needs a copy of the downloader named setup.exe in
                // the version folder.
                if (xmlVersion <= 1d)
                {
                    File.Copy(sourceFile, legacySetupPath, true);
                }

                // version_info.xml is signed here, before the binaries, and again after it is
                // updated below. SaveHash is then given the signed XML and the downloader path.
                UpdateStatusInfo("Signing files...", 70);
                if (msiPreferences.sign)
                {
                    // A major version of 16 or more selects SignXMLFile2; older versions use
                    // SignXMLFile with X509Data key info.
                    if (GetMajorVSVersion() >= 16)
                    {
                        Signer.SignXMLFile2(certificate, versionInfoPath);
                    }
                    else
                    {
                        Signer.SignXMLFile(certificate, versionInfoPath, Signer.XMLKeyInfoType.X509Data);
                    }
                    Signer.SaveHash(versionInfoPath, downloaderPath, "ObroVik.Wizard.Resources.fp.exe", Signer.XMLKeyInfoType.X509Data);
                }
                else
                {
                    // With signing off, any existing signature is stripped. The user is warned if
                    // the loader manifest in the project's Loader folder is signed, because that
                    // combination needs the version info signed as well.
                    Signer.RemoveSignatureFromXMLFile(versionInfoPath);
                    if (project != null)
                    {
                        string loaderManifest = Path.Combine(Path.Combine(projectDir, "Loader"), "adxloader.dll.manifest");
                        if (File.Exists(loaderManifest) && Signer.IsXMLFileSigned(loaderManifest))
                        {
                            Utilities.MessageBox(this, FormStartPosition.CenterParent,
                                "You've chosen to sign adxloader.dll.manifest. You should also select\r\nthe \"Sign 'version_info.xml' file\" check box; see Preferences.",
                                "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Warning);
                        }
                    }
                }

                // Binaries are signed before version_info.xml is updated, so the update sees the
                // files in their signed form.
                try
                {
                    Signer.SignBinaryFile(certificate, downloaderPath, sha1, sha256, timestampUri, timestampSHA256Uri);
                    Signer.SignBinaryFile(certificate, databaseTargetPath, sha1, sha256, timestampUri, timestampSHA256Uri);

                    if (msiPreferences.auEnable)
                    {
                        bool renamed = false;
                        // The generated updater exists only as a ".deploy" file. It is renamed to
                        // its plain name for signing and renamed back afterwards.
                        if (!File.Exists(updaterPath))
                        {
                            updaterPath += ".deploy";
                        }
                        if (File.Exists(updaterPath))
                        {
                            // Replace removes every ".deploy" occurrence in the path, not just the
                            // suffix.
                            if (Path.GetExtension(updaterPath) == ".deploy")
                            {
                                File.Move(updaterPath, updaterPath.Replace(".deploy", string.Empty));
                                updaterPath = updaterPath.Replace(".deploy", string.Empty);
                                renamed = true;
                            }
                            Signer.SignBinaryFile(certificate, updaterPath, sha1, sha256, timestampUri, timestampSHA256Uri);
                            if (renamed)
                            {
                                File.Move(updaterPath, updaterPath + ".deploy");
                            }
                        }

                        // The service executable goes through the same rename, sign and
                        // rename-back sequence as the updater.
                        if (elevation)
                        {
                            renamed = false;
                            if (!File.Exists(servicePath))
                            {
                                servicePath += ".deploy";
                            }
                            if (File.Exists(servicePath))
                            {
                                if (Path.GetExtension(servicePath) == ".deploy")
                                {
                                    File.Move(servicePath, servicePath.Replace(".deploy", string.Empty));
                                    servicePath = servicePath.Replace(".deploy", string.Empty);
                                    renamed = true;
                                }
                                Signer.SignBinaryFile(certificate, servicePath, sha1, sha256, timestampUri, timestampSHA256Uri);
                                if (renamed)
                                {
                                    File.Move(servicePath, servicePath + ".deploy");
                                }
                            }
                        }
                    }

                    // The legacy setup.exe copy exists only for format version 1 or below and is
                    // signed under the same condition.
                    if (xmlVersion <= 1d)
                    {
                        Signer.SignBinaryFile(certificate, legacySetupPath, sha1, sha256, timestampUri, timestampSHA256Uri);
                    }

                    // setup.exe in the prerequisites may already carry the ".deploy" suffix from
                    // the renaming loop. In that case it is renamed to .exe for signing and then
                    // restored.
                    string prerequisitesSetup = Path.Combine(prerequisitesDir, "setup.exe");
                    if (File.Exists(prerequisitesSetup))
                    {
                        Signer.SignBinaryFile(certificate, prerequisitesSetup, sha1, sha256, timestampUri, timestampSHA256Uri);
                    }
                    else if (File.Exists(prerequisitesSetup + ".deploy"))
                    {
                        File.Move(prerequisitesSetup + ".deploy", prerequisitesSetup);
                        Signer.SignBinaryFile(certificate, prerequisitesSetup, sha1, sha256, timestampUri, timestampSHA256Uri);
                        File.Move(prerequisitesSetup, prerequisitesSetup + ".deploy");
                    }

                    // sc.exe takes the same path, since the prerequisites loop renamed it to
                    // sc.exe.deploy.
                    if (File.Exists(scPath))
                    {
                        Signer.SignBinaryFile(certificate, scPath, sha1, sha256, timestampUri, timestampSHA256Uri);
                    }
                    else if (File.Exists(scPath + ".deploy"))
                    {
                        File.Move(scPath + ".deploy", scPath);
                        Signer.SignBinaryFile(certificate, scPath, sha1, sha256, timestampUri, timestampSHA256Uri);
                        File.Move(scPath, scPath + ".deploy");
                    }

                    // Only the main action assembly is signed, and only when its copy exists.
                    // Nothing is signed when no class name was set and nothing was copied.
                    if (!string.IsNullOrEmpty(customActionFilePath))
                    {
                        string actionAssembly = Path.Combine(Path.Combine(versionDir, "actions"), Path.GetFileName(customActionFilePath));
                        if (File.Exists(actionAssembly))
                        {
                            Signer.SignBinaryFile(certificate, actionAssembly, sha1, sha256, timestampUri, timestampSHA256Uri);
                        }
                    }
                }
                catch (Exception signingError)
                {
                    // The signing error is reported here and then rethrown, so the outer catch
                    // also shows its message and restores the form.
                    Utilities.ReportError("ObroVik for Microsoft Office and .NET error", signingError, false);
                    throw;
                }

                // The final version_info.xml lists the action, prerequisite and updater files
                // under the application ID, then is signed again or stripped of its signature.
                UpdateStatusInfo("Updating 'version_info.xml'...", 80);
                if (File.Exists(versionInfoPath))
                {
                    UpdateVersionInfo(versionInfoPath, downloaderPath, databaseTargetPath, installationUrl, actionFiles, prerequisiteFiles, updaterFiles, applicationID);
                }
                else
                {
                    CreateVersionInfo(versionInfoPath, downloaderPath, databaseTargetPath, installationUrl, actionFiles, prerequisiteFiles, updaterFiles, applicationID);
                }

                if (msiPreferences.sign)
                {
                    if (GetMajorVSVersion() >= 16)
                    {
                        Signer.SignXMLFile2(certificate, versionInfoPath);
                    }
                    else
                    {
                        Signer.SignXMLFile(certificate, versionInfoPath, Signer.XMLKeyInfoType.X509Data);
                    }
                }
                else
                {
                    Signer.RemoveSignatureFromXMLFile(versionInfoPath);
                }

                if (msiPreferences.generatePublisherConfig)
                {
                    UpdateStatusInfo("Generating 'adxpublisher.exe.config'...", 85);
                    // The template config must exist in the product's bin folder, otherwise the
                    // publish stops before uploading.
                    string publisherConfig = Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "adxpublisher.exe.config");
                    if (!File.Exists(publisherConfig))
                    {
                        throw new FileNotFoundException("The '" + publisherConfig + "' file is not found.");
                    }
                    // An empty configs folder falls back to DefaultClickTwiceConfigsDir. A
                    // relative one is resolved against the project folder, so "Configs" becomes
                    // C:\Work\Addin\Configs.
                    string configsDir = PathUtil.RemoveTrailingSlash(msiPreferences.publisherConfigsDir);
                    if (string.IsNullOrEmpty(configsDir))
                    {
                        configsDir = DefaultClickTwiceConfigsDir;
                    }
                    if (!Path.IsPathRooted(configsDir))
                    {
                        configsDir = Path.GetFullPath(Path.Combine(projectDir, configsDir));
                    }
                    GenerateClickTwiceConfig(publisherConfig, configsDir, msiPreferences.separatePublisherConfigDirs, languageName, msiVersion, certificate);
                }

                // Upload runs on the background worker, which receives the temp folder, target
                // type, staged tree root and normalised publishing location.
                UpdateStatusInfo("Copying files...", 90);
                WorkerParams workerParams = default(WorkerParams);
                workerParams.tempDir = tempDir;
                workerParams.publishType = publishType;
                workerParams.publishPath = publishPath;
                workerParams.publishingLocation = publishingLocation;
                // msiPublishException is cleared before the worker starts so an error from an
                // earlier run is not mistaken for one from this run.
                msiPublishException = null;
                m_AsyncWorker.RunWorkerAsync(workerParams);
                // Cancel is enabled only now that there is an asynchronous operation to cancel.
                if (progressForm != null)
                {
                    progressForm.CancelBtn.Enabled = true;
                    progressForm.Update();
                }
            }
            catch (Exception error)
            {
                // The progress fields are nulled so UpdateStatusInfo becomes a no-op after the
                // window is gone.
                if (progressForm != null)
                {
                    progressForm.Close();
                    progressForm.Dispose();
                    progressForm = null;
                    progressBar = null;
                    progressLabel = null;
                }
                Utilities.MessageBox(this, FormStartPosition.CenterParent, error.Message,
                    "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
                // The form is unlocked and the partly built temp tree is removed, so the next
                // attempt starts clean.
                SetUIState(true);
                if (Directory.Exists(tempDir))
                {
                    SafelyDeleteDirectory(tempDir, true);
                }
            }
        }

        /// <summary>
        /// Builds one updater-style executable from an embedded template. It rewrites the
        /// template's settings resource, writes a .config beside it and copies the result to
        /// outputPath + ".deploy". It returns false when no rewritten executable exists in tempDir,
        /// and in that case nothing is copied.
        /// </summary>
        private bool GenerateAutoUpdateExecutable(string tempDir, string tempFileName, string resourceName, string installationUrl, string prerequisitesPath, X509Certificate2 certificate, bool sha1, bool sha256, string timestampUri, string timestampSHA256Uri, string applicationID, string outputPath, string outputFileName, string logFileDirName, string logFileName, string versionPath, string productName)
        {
            // The template is extracted to tempDir under tempFileName + ".exe"; the rewritten
            // assembly is written under outputFileName instead.
            string filePath = Path.Combine(tempDir, tempFileName + ".exe");
            ExtractResource(msiBaseResourceName + ".Publish." + resourceName, tempFileName, filePath);

            // Mono.Cecil loads the template so its resource can be replaced and its assembly and
            // module names changed without recompiling.
            AssemblyDefinition assembly = AssemblyDefinition.ReadAssembly(filePath);
            foreach (Resource resource in assembly.MainModule.Resources)
            {
                // Only the settings resource with this exact name is processed, and the loop ends
                // after the first match.
                if (resource.Name != "ObroVik.Deployment.Updater.Properties.Resources.resources")
                {
                    continue;
                }
                EmbeddedResource embedded = resource as EmbeddedResource;
                // If the match is not an embedded resource, the loop ends without writing an
                // assembly. The output file is then missing and the method returns false below.
                if (embedded == null)
                {
                    break;
                }
                // The resource bytes are saved to a file so ModifyUpdaterResources can edit them
                // with the URL, certificate, hash options, timestamp URLs and application ID.
                byte[] resourceData = embedded.GetResourceData();
                string resourcesFile = Path.Combine(tempDir, "ObroVik.Deployment.Updater.Properties.Resources.resources");
                SaveBinaryFile(resourcesFile, resourceData);
                ModifyUpdaterResources(tempDir, resourcesFile, installationUrl, prerequisitesPath, certificate, sha1, sha256, timestampUri, timestampSHA256Uri, applicationID);

                // The old resource is removed before a replacement with the same name is added, so
                // the module does not end up with both.
                assembly.MainModule.Resources.Remove(resource);
                assembly.Name.Name = Path.GetFileName(outputPath);
                assembly.MainModule.Name = outputFileName;
                // The stream stays open until Write, because the new embedded resource is read
                // from it when the assembly is written.
                using (FileStream stream = new FileStream(resourcesFile, FileMode.Open, FileAccess.Read))
                {
                    EmbeddedResource modified = new EmbeddedResource("ObroVik.Deployment.Updater.Properties.Resources.resources", ManifestResourceAttributes.Public, stream);
                    assembly.MainModule.Resources.Add(modified);
                    filePath = Path.Combine(tempDir, outputFileName);
                    assembly.Write(filePath);
                }
                break;
            }

            // logSettings stays null when updater logging is off, and that null is what
            // ProcessConfig receives.
            Dictionary<string, string> logSettings = null;
            // Only the part before the first dot of the version string is used, so "16.0" gives
            // 16.
            int vsMajorVersion = Convert.ToInt32(project.DTE.Version.Split(new char[] { '.' })[0]);
            if (msiPreferences.generateUpdaterLog)
            {
                logSettings = new Dictionary<string, string>();
                string logLocation = msiPreferences.updaterLogDir.Trim();
                if (string.IsNullOrEmpty(logLocation))
                {
                    // An empty log folder defaults to "$(Temp)\" plus logFileDirName, for example
                    // "$(Temp)\myaddin".
                    logLocation = "$(Temp)\\" + logFileDirName;
                }
                else
                {
                    // The $(ProjectName) and $(ProductName) tokens in a user-set folder are
                    // replaced. For example, "$(ProductName)\logs" with product "My App" gives "My
                    // App\logs".
                    logLocation = logLocation.Replace("$(ProjectName)", logFileDirName);
                    logLocation = logLocation.Replace("$(ProductName)", productName);
                }
                logSettings["logLocation"] = logLocation;
                // The log file name joins the base name and the executable kind. For example,
                // "myaddin" and "updater" give "myaddin.updater.log".
                logSettings["logFileName"] = logFileName + "." + tempFileName + ".log";
            }

            filePath = Path.Combine(tempDir, outputFileName + ".config");
            // Major versions 8 and 9, or a TargetFramework at or below 0x30005u, take the first
            // config template and the first ProcessConfig flag set to true. Anything else takes
            // the V4 template with that flag false.
            if (vsMajorVersion == 8 || vsMajorVersion == 9 || TargetFramework <= 0x30005u)
            {
                ExtractResource(msiBaseResourceName + ".Publish.ildasmexeconfig", "ildasmconfig", filePath);
                ProcessConfig(filePath, true, true, true, false, logSettings);
            }
            else
            {
                ExtractResource(msiBaseResourceName + ".Publish.ildasmV4execonfig", "ildasmV4execonfig", filePath);
                ProcessConfig(filePath, false, true, true, false, logSettings);
            }

            // The executable is looked for under outputFileName, where the resource rewrite writes
            // it. A failed or skipped rewrite therefore returns false here.
            filePath = Path.Combine(tempDir, outputFileName);
            if (!File.Exists(filePath))
            {
                return false;
            }
            // The updater folder under the version folder is created here, because MsiPublish does
            // not create it.
            string updaterDir = Path.Combine(versionPath, "updater");
            if (!Directory.Exists(updaterDir))
            {
                Directory.CreateDirectory(updaterDir);
            }
            ModifyUpdaterDetails(filePath, outputFileName);
            // The copy overwrites any earlier file. The ".deploy" suffix is why MsiPublish renames
            // the file before signing it.
            File.Copy(filePath, outputPath + ".deploy", true);
            return true;
        }
    }
}
