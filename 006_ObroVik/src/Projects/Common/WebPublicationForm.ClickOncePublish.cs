/*
 * Runs the ClickOnce publish job for the publication form on a BackgroundWorker thread. It reads
 * the project file table to find the application icon and the COM libraries, and it updates the
 * launcher configuration. It then clears the publish root of folders that are not version-style
 * and can build and sign a setup.exe bootstrapper. Finally it creates or updates the application
 * manifest under the version folder, signs it, and updates the deployment manifest. The worker
 * reports progress from 10 to 100 and checks for cancellation between stages, setting e.Cancel and
 * returning. Failures are stored in clickoncePublishException instead of being rethrown, and
 * GenerateClickOnceConfig can also write a publisher config and a batch file that replay the same
 * settings.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using EnvDTE;
using EnvDTE80;
using System.Data.OleDb;
using Microsoft.Win32;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using ObroVik.SetupWizard;
using ObroVik.Wizard;
using System.Configuration;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// Provides a form which is used from the Setup Project when the user selects any publication-related command.
    /// </summary>
    public partial class WebPublicationForm : Form, IApplicationContext
    {
        #region BackgroundWorker - Delegate (clickoncePublishWorker)
        /// <summary>
        /// DoWork handler for the ClickOnce worker. e.Argument must be a ClickOnceWorkerParams,
        /// because the cast sits outside the try. Stages run in a fixed order: scan files, update
        /// the launcher config, prune folders, build setup.exe, then build, sign and link the
        /// manifests, then generate the config. Each cancellation check stops the job at that point
        /// and leaves any files already written in place. Any other exception ends in the outer
        /// catch, which stores only its message.
        /// </summary>
        private void clickoncePublishWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            ClickOnceWorkerParams param = (ClickOnceWorkerParams)e.Argument;
            // Local copy of the bootstrapper folder. An empty value can then be replaced by the
            // detected folder for this run without changing the field, and the resolved path is
            // passed on to GenerateClickOnceConfig.
            String localBootstrapperPath = prerequisitesBootstrapperPath;

            try
            {
                string publishDir = Path.Combine(clickoncePublishDir, ClickOnceVersion);
                string manifestPath = Path.Combine(publishDir, ApplicationManifest + ".exe.manifest");

                object[] itemArray;
                string icon = string.Empty;
                string comlibList = string.Empty;

                worker.ReportProgress(10, "Processing files...");

                #region Calculating parameters
                // Column 0 of each row holds the file path and column 1 holds its kind, matched by
                // Utilities.CompareOBDELIXStrings. AppIcon rows supply the icon and COMLibrary
                // rows are joined into a semicolon list. For example, rows "a.dll" and "b.dll"
                // give "a.dll;b.dll". Rows of any other kind are ignored here.
                for (int i = 0; i < param.dsFiles.Tables[0].Rows.Count; i++)
                {
                    itemArray = param.dsFiles.Tables[0].Rows[i].ItemArray;

                    if (Utilities.CompareOBDELIXStrings((string)itemArray[1], "AppIcon"))
                    {
                        // Only the first AppIcon row counts, because icon is no longer empty after
                        // it. A leading ".\" is removed, so ".\res\app.ico" becomes "res\app.ico",
                        // a path relative to the publish folder.
                        if (icon == String.Empty)
                        {
                            icon = (string)itemArray[0];
                            if (icon.IndexOf(@".\") == 0)
                                icon = icon.Substring(2);
                        }
                    }
                    else if (Utilities.CompareOBDELIXStrings((string)itemArray[1], "COMLibrary"))
                    {
                        // The separator goes in only before the second and later names, so the
                        // list never starts with a semicolon.
                        if (comlibList != String.Empty)
                            comlibList += ";";
                        comlibList += (string)itemArray[0];
                    }

                    // Deal with Cancel - ASYNC feature
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                #endregion

                worker.ReportProgress(20, "Updating launcher configuration...");

                // The icon is kept on param so that GenerateClickOnceConfig can later write it as
                // iconFileName.
                param.icon = icon;
                // When UpdateLauncherConfig returns false, pruning, setup.exe and both manifests
                // are skipped. The config generation further down still runs.
                if (UpdateLauncherConfig(publishDir, comlibList, param.clickonceCertObject, param.clickonceCertPwdText, param.clickonceCertFileText, param.clickonceUrlText, param.clickonceMinVerText, param.processor, icon, param.timestampUri, param.supportSHA256, param.vsVersion))
                {
                    // Deal with Cancel - ASYNC feature
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // Set when the current folder is in the version-style list; the finally below
                    // resets it for each folder.
                    bool found = false;

                    String[] connectDirList = Directory.GetDirectories(
                        clickoncePublishDir, "*.*.*", SearchOption.TopDirectoryOnly);

                    String[] fullDirList = Directory.GetDirectories(
                        clickoncePublishDir, "*", SearchOption.TopDirectoryOnly);

                    for (int i = 0; i < fullDirList.Length; i++)
                    {
                        // Errors for a single folder, such as one that is locked, are swallowed so
                        // the rest of the publish goes on. The finally still clears found before
                        // the next folder is checked.
                        try
                        {
                            for (int j = 0; j < connectDirList.Length; j++)
                            {
                                if (Utilities.CompareOBDELIXStrings(connectDirList[j], fullDirList[i]))
                                {
                                    found = true;
                                    break;
                                }

                                // Deal with Cancel - ASYNC feature
                                if (worker.CancellationPending)
                                {
                                    e.Cancel = true;
                                    return;
                                }
                            }
                            if (!found)
                                Directory.Delete(fullDirList[i], true);
                        }
                        catch { }
                        finally
                        {
                            found = false;
                        }

                        // Deal with Cancel - ASYNC feature
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }

                    // The old setup.exe is removed first, so the later File.Exists checks that
                    // trigger signing look for one built by this run. A failed delete is ignored.
                    if (File.Exists(Path.Combine(clickoncePublishDir, @"setup.exe")))
                    {
                        try
                        {
                            File.Delete(Path.Combine(clickoncePublishDir, @"setup.exe"));
                        }
                        catch { }
                    }

                    #region Creating prereqisites

                    // Builds setup.exe in two ways. It first writes a setup.msbuild project from
                    // the SetupProject.bootstrapper template and runs MSBuild.exe on it. Any
                    // exception in that path sets createEmpty, and then the GenerateBootstrapper
                    // task is run in process with the same settings.
                    if (createPrerequisites)
                    {
                        // Progress 40 marks the start of bootstrapper creation; 50 is reported
                        // once the MSBuild attempt has finished or failed.
                        worker.ReportProgress(40, "Creating prereqisites...");

                        bool createEmpty = false;
                        string tempCsProj =
                            Path.Combine(clickoncePublishDir, "setup.msbuild");

                        //calculating IDE version
                        String ideVersion = Path.GetFileName(dteVersion);

                        // No bootstrapper folder is configured, so one is detected from the IDE
                        // version and ImageRuntimeVersion. This resolved value is the one later
                        // written to the config.
                        if (String.IsNullOrEmpty(localBootstrapperPath))
                            localBootstrapperPath = Utilities.GetDetectedBootstrapperDirectory(
                                ideVersion, ImageRuntimeVersion);

                        // Deal with Cancel - ASYNC feature
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        System.Diagnostics.Process p = null;
                        try
                        {
                            String regValue = String.Empty;

                            // Reads the .NET Framework InstallRoot from HKLM. If the key is
                            // missing, regValue stays empty and the MSBuild path below becomes
                            // relative, such as "v3.5\MSBuild.exe".
                            using (OBDELIXRegistry obdelixRegKey = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\.NETFramework", false))
                            {
                                if (obdelixRegKey.CurrentKey != null)
                                    regValue = (String)obdelixRegKey.CurrentKey.GetValue("InstallRoot", String.Empty);
                            }

                            //create setup.msbuild file content
                            String content = SetupProject.bootstrapper;

                            // Fills the $...$ placeholders of the template in turn. Each Replace
                            // call works on the result of the one before, so every placeholder
                            // must be unique text in the template.
                            content = content.Replace("$ApplicationFile$", DeploymentManifest + ".application");
                            content = content.Replace("$ApplicationName$", ApplicationName);

                            // The install URL with the deployment manifest file name removed
                            // leaves its folder part. For example, a URL ending in
                            // "/MyApp.application" with DeploymentManifest "MyApp" becomes the
                            // same URL ending in "/".
                            string installStr = param.clickonceUrlText.Replace(DeploymentManifest + ".application", string.Empty);
                            content = content.Replace("$ApplicationUrl$", installStr);
                            content = content.Replace("$Path$", localBootstrapperPath);
                            content = content.Replace("$OutputPath$", clickoncePublishDir);

                            // Sets where prerequisites are fetched from. The vendor setting gives
                            // HomeSite with no URL and copying. The custom setting gives Absolute
                            // with prerequisitesCustomLocation and no copying. Otherwise Relative
                            // is used, with the install URL and copying. installFromVendor is
                            // checked first, so it wins if both flags are set.
                            if (installFromVendor)
                            {
                                content = content.Replace("$ComponentsUrl$", String.Empty);
                                content = content.Replace("$ComponentsLocation$",
                                    Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.HomeSite.ToString());
                                content = content.Replace("$CopyComponents$", "true");
                            }
                            else if (installFromCustomLocation)
                            {
                                content = content.Replace("$ComponentsUrl$", prerequisitesCustomLocation);
                                content = content.Replace("$ComponentsLocation$",
                                    Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.Absolute.ToString());
                                content = content.Replace("$CopyComponents$", "false");
                            }
                            else
                            {
                                content = content.Replace("$ComponentsUrl$", installStr);
                                content = content.Replace("$ComponentsLocation$",
                                    Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.Relative.ToString());
                                content = content.Replace("$CopyComponents$", "true");
                            }

                            content = content.Replace("$SupportUrl$", supportUrl.Trim());

                            // With no culture the placeholder is removed, so the template gets no
                            // culture value.
                            if (String.IsNullOrEmpty(param.culture))
                                content = content.Replace("$Culture$", "");
                            else
                                content = content.Replace("$Culture$", param.culture);

                            // IDE version "8.0" gives no ToolsVersion attribute and the v2.0.50727
                            // folder. "9.0" gives ToolsVersion 3.5 and v3.5. Any other version
                            // gives ToolsVersion 4.0 and the folder named by
                            // Utilities.GetLatestFrameworkVersion.
                            String framework = String.Empty;
                            if (Utilities.CompareOBDELIXStrings(ideVersion, "8.0"))
                            {
                                content = content.Replace("$ToolsVersion$", String.Empty);
                                framework = Path.Combine(regValue, @"v2.0.50727");
                            }
                            else if (Utilities.CompareOBDELIXStrings(ideVersion, "9.0"))
                            {
                                content = content.Replace("$ToolsVersion$", @"ToolsVersion=""3.5""");
                                framework = Path.Combine(regValue, @"v3.5");
                            }
                            else
                            {
                                content = content.Replace("$ToolsVersion$", @"ToolsVersion=""4.0""");
                                framework = Path.Combine(regValue, Utilities.GetLatestFrameworkVersion());
                            }

                            // The full path to the MSBuild executable, for example InstallRoot +
                            // "v3.5\MSBuild.exe". It is started below.
                            framework = Path.Combine(framework, @"MSBuild.exe");
                            content = content.Replace("$XmlNS$", @"xmlns=""http://schemas.microsoft.com/developer/msbuild/2003""");

                            // Each prerequisitesList entry becomes one BootstrapperFile item, with
                            // the key as Include and the value as ProductName. An empty list
                            // leaves the item group empty.
                            String itemsGroup = String.Empty;
                            for (int i = 0; i < prerequisitesList.Count; i++)
                            {
                                String key = (String)prerequisitesList.GetKey(i);
                                itemsGroup +=
                                    "        <BootstrapperFile Include=\"" + key + "\" >\r\n" +
                                    "            <ProductName>" + (String)prerequisitesList[key] + "</ProductName>\r\n" +
                                    "        </BootstrapperFile>\r\n";
                            }

                            content = content.Replace("$Items$", itemsGroup);
                            // The project must be on disk before MSBuild runs. The finally block
                            // deletes it whether the build succeeds or not.
                            Utilities.SaveItem(tempCsProj, content);

                            // Deal with Cancel - ASYNC feature
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }

                            // MSBuild runs hidden and without the console logger, and WaitForExit
                            // blocks the worker thread until it ends. UseShellExecute is true, so
                            // output is not redirected. A nonzero exit code becomes a
                            // Win32Exception, which the catch below turns into the fallback path.
                            p = new System.Diagnostics.Process();
                            p.StartInfo.FileName = framework;
                            p.StartInfo.UseShellExecute = true;
                            p.StartInfo.RedirectStandardOutput = false;
                            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            p.StartInfo.Arguments = @"/nologo /noconsolelogger """ + tempCsProj + @"""";

                            p.Start();
                            p.WaitForExit();

                            if (p.ExitCode != 0)
                                throw new Win32Exception(p.ExitCode);

                            // Deal with Cancel - ASYNC feature
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }

                            // sign the Setup.exe
                            if (File.Exists(Path.Combine(clickoncePublishDir, @"setup.exe")))
                            {
                                try
                                {
                                    // A certificate object is used when one was loaded. Otherwise
                                    // the certificate file and password are used, with the same
                                    // hash and timestamp settings either way.
                                    if (param.clickonceCertObject != null)
                                    {
                                        SignBinaryFile(clickoncePublishDir, @"setup.exe",
                                            param.clickonceCertObject,
                                            param.clickonceCertStoreName,
                                            param.clickonceCertPwdText,
                                            param.sha1, param.sha256, param.timestampUri, param.timestampSHA256Uri);
                                    }
                                    else
                                    {
                                        SignBinaryFile(clickoncePublishDir, @"setup.exe",
                                            param.clickonceCertPwdText,
                                            param.clickonceCertFileText,
                                            param.sha1, param.sha256, param.timestampUri, param.timestampSHA256Uri);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A signing failure ends the whole job: the message is stored
                                    // and the method returns. The finally below still runs,
                                    // disposing the process and deleting setup.msbuild.
                                    // createEmpty stays false, so the fallback is not tried.
                                    clickoncePublishException = new Exception(ex.Message);
                                    return;
                                }

                                // Deal with Cancel - ASYNC feature
                                if (worker.CancellationPending)
                                {
                                    e.Cancel = true;
                                    return;
                                }
                            }
                        }
                        catch
                        {
                            // Any failure in the MSBuild path, such as a missing MSBuild.exe, a
                            // bad template or a nonzero exit, switches to the in-process task. The
                            // exception itself is discarded.
                            createEmpty = true;
                        }
                        finally
                        {
                            // Runs on every exit from the try, including the returns for
                            // cancellation and signing errors.
                            if (p != null)
                                p.Dispose();

                            if (File.Exists(tempCsProj))
                                try
                                {
                                    File.Delete(tempCsProj);
                                }
                                catch { }
                        }

                        worker.ReportProgress(50, "Creating prereqisites...");

                        // Fallback path: the GenerateBootstrapper task builds setup.exe directly
                        // from the same application name, file, URL, culture and component
                        // settings.
                        if (createEmpty)
                        {
                            try
                            {
                                // One task item for each prerequisite key. Only the keys are
                                // passed here, not the product names.
                                Microsoft.Build.Utilities.TaskItem[] taskItems =
                                    new Microsoft.Build.Utilities.TaskItem[prerequisitesList.Count];

                                Microsoft.Build.Tasks.GenerateBootstrapper task =
                                    new Microsoft.Build.Tasks.GenerateBootstrapper();

                                task.ApplicationName = ApplicationName;
                                task.ApplicationFile = DeploymentManifest + ".application";
                                // The same trimming as installStr above: the manifest file name is
                                // removed from the install URL.
                                task.ApplicationUrl = param.clickonceUrlText.Replace(DeploymentManifest + ".application", String.Empty);

                                for (int i = 0; i < prerequisitesList.Count; i++)
                                    taskItems[i] = new Microsoft.Build.Utilities.TaskItem((String)prerequisitesList.GetKeyList()[i]);

                                task.BootstrapperItems = taskItems;
                                task.Path = localBootstrapperPath;

                                // Culture is set only when given, so the task keeps its own
                                // default otherwise.
                                if (!String.IsNullOrEmpty(param.culture))
                                    task.Culture = param.culture;

                                if (installFromVendor)
                                {
                                    task.ComponentsUrl = String.Empty;
                                    task.ComponentsLocation =
                                        Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.HomeSite.ToString();
                                    task.CopyComponents = true;
                                }
                                else if (installFromCustomLocation)
                                {
                                    task.ComponentsLocation =
                                        Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.Absolute.ToString();
                                    task.ComponentsUrl = prerequisitesCustomLocation;
                                    task.CopyComponents = false;
                                }
                                else
                                {
                                    // In relative mode, components are fetched from the same
                                    // folder URL as the application.
                                    task.ComponentsUrl = task.ApplicationUrl;
                                    task.ComponentsLocation =
                                        Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.Relative.ToString();
                                    task.CopyComponents = true;
                                }

                                task.SupportUrl = supportUrl.Trim();
                                task.OutputPath = clickoncePublishDir;

                                // An InvalidOperationException from Execute is ignored, and
                                // whether setup.exe then exists decides if signing happens. Any
                                // other exception goes to the catch below, which stores its
                                // message and ends the job.
                                try
                                {
                                    task.Execute();
                                }
                                catch (Exception ex)
                                {
                                    if (!(ex is System.InvalidOperationException))
                                        throw;
                                }

                                // Deal with Cancel - ASYNC feature
                                if (worker.CancellationPending)
                                {
                                    e.Cancel = true;
                                    return;
                                }

                                // sign the Setup.exe
                                if (File.Exists(Path.Combine(clickoncePublishDir, @"setup.exe")))
                                {
                                    // Signing here is inside the outer try, so an error stores its
                                    // message and ends the job, as in the MSBuild path.
                                    if (param.clickonceCertObject != null)
                                    {
                                        SignBinaryFile(clickoncePublishDir, @"setup.exe",
                                            param.clickonceCertObject,
                                            param.clickonceCertStoreName,
                                            param.clickonceCertPwdText,
                                            param.sha1, param.sha256, param.timestampUri, param.timestampSHA256Uri);
                                    }
                                    else
                                    {
                                        SignBinaryFile(clickoncePublishDir, @"setup.exe",
                                            param.clickonceCertPwdText,
                                            param.clickonceCertFileText,
                                            param.sha1, param.sha256, param.timestampUri, param.timestampSHA256Uri);
                                    }

                                    // Deal with Cancel - ASYNC feature
                                    if (worker.CancellationPending)
                                    {
                                        e.Cancel = true;
                                        return;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                clickoncePublishException = new Exception(ex.Message);
                                return;
                            }
                        } // if (createEmpty)
                    } // if (createPrerequisites)
                    #endregion

                    // If the application manifest already exists, the generator updates it in
                    // place; otherwise it creates a new one. Both calls pass the same name,
                    // processor, trust level, version, SHA256 flag and icon. The name falls back
                    // to ApplicationManifest when ApplicationName is empty, and the literal
                    // "<empty>" stands for no icon. Only a return value of 0 continues to signing.
                    worker.ReportProgress(60, "Updating application manifest...");

                    if (File.Exists(manifestPath))
                    {
                        if (OBDELIXClickOnceGenerator.Run(new string[]{"-Update", manifestPath,
                            "-FromDirectory", publishDir,
                            "-Name", ((ApplicationName == String.Empty) ? ApplicationManifest : ApplicationName),
                            "-p", param.processor,
                            "-TrustLevel", param.permissions,
                            "-Version", ClickOnceVersion,
                            "-SupportSHA256", param.supportSHA256 ? "true" : "false",
                            "-IconFile", ((icon == String.Empty) ? "<empty>" : icon) }) == 0)
                        {
                            // Deal with Cancel - ASYNC feature
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }

                            // A positive targetFramework rewrites the CLR version in the manifest.
                            // This happens before SignManifest, because any change after signing
                            // would not be covered by the signature.
                            if (targetFramework > 0)
                                ChangeCLRVersion(manifestPath);

                            // The manifest is signed after the generator has written all its
                            // files, so the signed hashes match the published files.
                            worker.ReportProgress(70, "Signing application manifest...");
                            SignManifest(manifestPath, param.clickonceCertObject,
                                param.clickonceCertPwdText,
                                param.clickonceCertFileText,
                                param.clickonceCertHash,
                                param.timestampUri,
                                param.vsVersion);

                            // Deal with Cancel - ASYNC feature
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }

                            // The deployment manifest is built from the signed application
                            // manifest. A false result only leads to a cancellation check; the job
                            // then goes on to config generation.
                            if (!UpdateDeploymentManifest(worker, manifestPath,
                                    param.clickonceCertObject,
                                    param.clickonceCertPwdText,
                                    param.clickonceCertFileText,
                                    param.clickonceCertHash,
                                    param.processor,
                                    param.clickonceUrlText,
                                    param.clickonceMinVerText,
                                    param.timestampUri, param.vsVersion))
                                if (worker.CancellationPending)
                                {
                                    e.Cancel = true;
                                    return;
                                }
                        }
                    }
                    else
                    {
                        // Create branch: "-New Application" with "-ToFile" makes a fresh manifest
                        // from the publish folder. The rest mirrors the update branch.
                        if (OBDELIXClickOnceGenerator.Run(new string[]{"-New", "Application",
                            "-FromDirectory", publishDir,
                            "-ToFile", manifestPath,
                            "-Name", ((ApplicationName == String.Empty) ? ApplicationManifest : ApplicationName),
                            "-p", param.processor,
                            "-TrustLevel", param.permissions,
                            "-Version", ClickOnceVersion,
                            "-SupportSHA256", param.supportSHA256 ? "true" : "false",
                            "-IconFile", ((icon == String.Empty) ? "<empty>" : icon) }) == 0)
                        {
                            // Deal with Cancel - ASYNC feature
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }

                            if (targetFramework > 0)
                                ChangeCLRVersion(manifestPath);

                            worker.ReportProgress(70, "Signing application manifest...");
                            SignManifest(manifestPath, param.clickonceCertObject,
                                param.clickonceCertPwdText,
                                param.clickonceCertFileText,
                                param.clickonceCertHash,
                                param.timestampUri,
                                param.vsVersion);

                            // Deal with Cancel - ASYNC feature
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }

                            if (!UpdateDeploymentManifest(worker, manifestPath,
                                    param.clickonceCertObject,
                                    param.clickonceCertPwdText,
                                    param.clickonceCertFileText,
                                    param.clickonceCertHash,
                                    param.processor,
                                    param.clickonceUrlText,
                                    param.clickonceMinVerText,
                                    param.timestampUri, param.vsVersion))
                                if (worker.CancellationPending)
                                {
                                    e.Cancel = true;
                                    return;
                                }
                        }
                    }
                }

                // Runs whatever the manifest stages returned, as long as none of them ended the
                // method.
                if (generateConfig)
                {
                    worker.ReportProgress(90, "Generating 'adxpublisher.exe.config'...");
                    //generating 'adxpublisher.exe.config'
                    string fileDir = Utilities.GetOBDELIXProductBinDirectory();
                    // The template config must sit in the product bin folder; without it the job
                    // stops with a FileNotFoundException, caught below.
                    string templatePath = Path.Combine(fileDir, "adxpublisher.exe.config");

                    if (!File.Exists(templatePath))
                        throw new System.IO.FileNotFoundException("The '" + templatePath + "' file is not found.");

                    // The config root is configsDir without a trailing slash, or
                    // DefaultClickOnceConfigsDir when that is empty. A relative root is resolved
                    // against the project folder. For example, "Configs" with the project file at
                    // "C:\Proj\A.csproj" becomes "C:\Proj\Configs".
                    string configRootDir = PathUtil.RemoveTrailingSlash(configsDir);
                    if (String.IsNullOrEmpty(configRootDir))
                    {
                        configRootDir = DefaultClickOnceConfigsDir;
                    }

                    if (!Path.IsPathRooted(configRootDir))
                        configRootDir = Path.GetFullPath(
                            Path.Combine(Path.GetDirectoryName(project.FullName), configRootDir));

                    // The culture is turned into an LCID string, for example "de-DE" gives "1031".
                    // An empty or "neutral" culture uses the fixed "1033". An unknown culture name
                    // throws, and the outer catch stores the error.
                    string language = param.culture;
                    if (String.IsNullOrEmpty(language) || language.Equals("neutral", StringComparison.OrdinalIgnoreCase))
                        language = "1033";
                    else
                        language = CultureInfo.GetCultureInfo(language).LCID.ToString();

                    GenerateClickOnceConfig(templatePath, configRootDir, separateConfigDirs,
                      language, ClickOnceVersion, param, localBootstrapperPath, comlibList, param.clickonceCertObject);
                }

                // Reported on every path that reaches this point, including those where
                // UpdateLauncherConfig or the manifest generator returned failure.
                worker.ReportProgress(100, "Loading application manifest...");
            }
            catch (Exception ex)
            {
                // Only a new Exception carrying the message is stored; the original type and stack
                // are not kept in the field.
                clickoncePublishException = new Exception(ex.Message);
            }
        }

        private void GenerateClickOnceConfig(string templatePath,
            string configRootDir, bool separateConfigVersions,
            string language, string version, ClickOnceWorkerParams param,
            string bootstrapperPath, string comlibList, X509Certificate2 certificate)
        {
            bool tempConfigCreated = false;
            string suffix = string.Empty;
            string tempFile = string.Empty;
            string outputDir = configRootDir;

            try
            {
                if (separateConfigVersions)
                {
                    outputDir = Path.Combine(configRootDir, language + @"\" + version);
                }
                else
                {
                    suffix = "(" + language + ")(" + version + ")";
                }

                string configFileName = "adxpublisher" + suffix + ".exe.config";
                string batFileName = "publish" + suffix + ".bat";

                string configFile = Path.Combine(outputDir, configFileName);
                string batFile = Path.Combine(outputDir, batFileName);

                ExeConfigurationFileMap map = new ExeConfigurationFileMap();

                // Update existing configuration
                if (File.Exists(configFile))
                {
                    // The config is opened from a ".temp" copy and saved back over the original
                    // with SaveAs. The finally block deletes the copy.
                    tempFile = configFile + ".temp";
                    File.Copy(configFile, tempFile, true);
                    map.ExeConfigFilename = tempFile;
                    tempConfigCreated = true;
                }
                else
                {
                    // Create new configuration file
                    map.ExeConfigFilename = templatePath;

                    // Only the new-file branch creates the output folder; an existing config means
                    // the folder already exists.
                    if (!Directory.Exists(outputDir))
                        Directory.CreateDirectory(outputDir);
                }

                System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                ConfigurationSectionGroup existingConfigurationGroup = config.GetSectionGroup("publish.Settings");

                // Nothing is saved and no batch file is written unless the "publish.Settings"
                // group exists and has at least one section.
                if (existingConfigurationGroup != null && existingConfigurationGroup.Sections.Count > 0)
                {
                    // Clear "clickTwice.Settings" section
                    AppSettingsSection settings = existingConfigurationGroup.Sections["clickTwice.Settings"]
                        as AppSettingsSection;

                    // The clickTwice section is emptied so the saved config holds only the
                    // ClickOnce settings.
                    if (settings != null && settings.Settings.Count > 0)
                        settings.Settings.Clear();

                    // Rewrite "clickOnce.Settings" section
                    settings = existingConfigurationGroup.Sections["clickOnce.Settings"]
                        as AppSettingsSection;

                    // Each key below is written only if the section already has it; keys missing
                    // from the template or the existing config are not added. Rooted paths are
                    // usually rewritten relative to the config's folder whenever
                    // PathUtil.GetRelativeDirectory returns a value. Otherwise the absolute path
                    // stays.
                    if (settings != null && settings.Settings.Count > 0)
                    {
                        KeyValueConfigurationElement element;
                        string projDir = Path.GetDirectoryName(project.FullName);

                        element = settings.Settings["assemblyFileName"];
                        if (element != null)
                            element.Value = Path.GetFileName(primaryOutput);

                        element = settings.Settings["projectOutputDirectory"];
                        if (element != null)
                        {
                            // The folder of the primary output, made relative to the config folder
                            // when it is rooted.
                            string path = Path.GetDirectoryName(primaryOutput);
                            element.Value = path;
                            if (Path.IsPathRooted(path))
                            {
                                string newPath = PathUtil.GetRelativeDirectory(
                                    Path.GetDirectoryName(configFile), path);

                                if (newPath != null)
                                    element.Value = newPath;
                            }
                        }

                        element = settings.Settings["publishingLocation"];
                        if (element != null)
                        {
                            // The raw publish location is written first. Only when
                            // ParseTargetLocation reports a Local target is its rewritten path
                            // used and made relative to the config folder; other targets keep the
                            // raw value.
                            string path = this.clickoncePublishDir;
                            string tempPath = path;
                            element.Value = path;
                            if (Utilities.ParseTargetLocation(ref tempPath, projDir) == Utilities.PublishType.Local)
                            {
                                path = tempPath;
                                if (Path.IsPathRooted(path))
                                {
                                    string newPath = PathUtil.GetRelativeDirectory(
                                        Path.GetDirectoryName(configFile), path);

                                    if (newPath != null)
                                        element.Value = newPath;
                                }
                            }
                        }

                        element = settings.Settings["installationUrl"];
                        if (element != null)
                        {
                            // The install URL follows the same rule as the publishing location, so
                            // only local targets become relative paths.
                            string path = param.clickonceUrlText;
                            string tempPath = path;
                            element.Value = path;
                            if (Utilities.ParseTargetLocation(ref tempPath, projDir) == Utilities.PublishType.Local)
                            {
                                path = tempPath;
                                if (Path.IsPathRooted(path))
                                {
                                    string newPath = PathUtil.GetRelativeDirectory(
                                        Path.GetDirectoryName(configFile), path);
                                    if (newPath != null)
                                        element.Value = newPath;
                                }
                            }
                        }

                        // Certificate
                        string certificate_ = param.clickonceCertFileText;
                        // Certificates given in store format are written as the value from
                        // ExtractCertificateIssuer plus the thumbprint of the passed certificate,
                        // when there is one. Certificates given as files are written as a path,
                        // relative to the config folder when rooted, keeping the file name.
                        if (IsCertificateStoreFormat(certificate_))
                        {
                            String certIssuer = String.Empty;
                            String certStore = String.Empty;

                            if (ExtractCertificateIssuer(certificate_, out certIssuer, out certStore))
                            {
                                element = settings.Settings["certificateSubjectName"];
                                if (element != null)
                                    element.Value = certIssuer;
                            }

                            element = settings.Settings["certificateThumbprint"];
                            if (element != null && certificate != null)
                                element.Value = certificate.Thumbprint;
                        }
                        else
                        {
                            element = settings.Settings["certificateFile"];
                            if (element != null)
                            {
                                element.Value = certificate_;

                                if (Path.IsPathRooted(certificate_))
                                {
                                    string newPath = PathUtil.GetRelativeDirectory(
                                        Path.GetDirectoryName(configFile), Path.GetDirectoryName(certificate_));

                                    if (newPath != null)
                                        element.Value = Path.Combine(newPath, Path.GetFileName(certificate_));
                                }
                            }
                        }
                        element = settings.Settings["certificatePassword"];
                        if (element != null)
                            element.Value = param.clickonceCertPwdText;

                        element = settings.Settings["sha1Enabled"];
                        if (element != null)
                            element.Value = param.sha1 ? "true" : "false";

                        element = settings.Settings["sha256Enabled"];
                        if (element != null)
                            element.Value = param.sha256 ? "true" : "false";

                        element = settings.Settings["timestampUrl"];
                        if (element != null)
                            element.Value = param.timestampUri;

                        element = settings.Settings["timestampSHA256Url"];
                        if (element != null)
                            element.Value = param.timestampSHA256Uri;

                        element = settings.Settings["minimumRequiredVersion"];
                        if (element != null)
                            element.Value = param.clickonceMinVerText;

                        element = settings.Settings["iconFileName"];
                        if (element != null)
                        {
                            // The icon path is made relative to the primary output's folder, not
                            // to the config folder as the other paths are.
                            string path = param.icon;
                            element.Value = path;
                            if (Path.IsPathRooted(path))
                            {
                                string newPath = PathUtil.GetRelativeDirectory(
                                    Path.GetDirectoryName(primaryOutput), Path.GetDirectoryName(path));
                                if (newPath != null)
                                    element.Value = Path.Combine(newPath, Path.GetFileName(path));
                            }
                        }

                        element = settings.Settings["showInstallErrors"];
                        // These two keys store the opposite of their fields: showErrors true
                        // writes "false", and showGUI true writes "false" to showCustomUI.
                        if (element != null)
                            element.Value = showErrors ? "false" : "true";

                        element = settings.Settings["showUIAfterInstalling"];
                        if (element != null)
                            element.Value = runAfterInstalling ? "true" : "false";

                        element = settings.Settings["showRegistrationMessage"];
                        if (element != null)
                            element.Value = showRegMsg ? "true" : "false";

                        element = settings.Settings["showRunningApplicationsWarning"];
                        if (element != null)
                            element.Value = showRunningApplicationsWarning ? "true" : "false";

                        element = settings.Settings["showCustomUI"];
                        if (element != null)
                            element.Value = showGUI ? "false" : "true";

                        element = settings.Settings["supportLocationUrl"];
                        if (element != null)
                            element.Value = supportUrl;

                        element = settings.Settings["prerequisites"];
                        if (element != null)
                        {
                            // All prerequisite keys joined with ";", for example "A;B". An empty
                            // list writes an empty string.
                            String prerequisites = String.Empty;
                            foreach (String href in prerequisitesList.Keys)
                            {
                                if (!String.IsNullOrEmpty(prerequisites))
                                    prerequisites += ";";
                                prerequisites += href;
                            }

                            element.Value = prerequisites;
                        }

                        element = settings.Settings["createSetupExe"];
                        if (element != null)
                            element.Value = createPrerequisites ? "true" : "false";

                        element = settings.Settings["bootstrapperDirectory"];
                        if (element != null)
                        {
                            // If the worker did not resolve a bootstrapper folder, which happens
                            // when setup.exe creation was off, it is detected here from the
                            // project's DTE version.
                            String localBootstrapperPath = bootstrapperPath;

                            //calculating IDE version
                            String ideVersion = Path.GetFileName(((DTE)project.DTE).Version);

                            if (String.IsNullOrEmpty(localBootstrapperPath))
                                localBootstrapperPath = Utilities.GetDetectedBootstrapperDirectory(
                                    ideVersion, ImageRuntimeVersion);

                            element.Value = localBootstrapperPath;
                        }

                        element = settings.Settings["downloadFromVendorWebSite"];
                        if (element != null)
                            element.Value = installFromVendor ? "true" : "false";

                        element = settings.Settings["downloadFromCustomLocation"];
                        if (element != null)
                            element.Value = installFromCustomLocation ? "true" : "false";

                        element = settings.Settings["prerequisitesCustomLocation"];
                        if (element != null)
                            element.Value = prerequisitesCustomLocation;

                        element = settings.Settings["registerForComInterop"];
                        if (element != null)
                            element.Value = comlibList;
                    }

                    // Only the changed settings are saved. The file is written to configFile,
                    // which replaces the original when the values were read from the temporary
                    // copy.
                    config.SaveAs(configFile, ConfigurationSaveMode.Modified);

                    // Create batch file that could be used to regenerate deployment package.
                    string cmdFile = Path.Combine(Path.GetDirectoryName(templatePath), "adxpublisher.exe");
                    if (File.Exists(cmdFile))
                    {
                        using (FileStream fs = new FileStream(batFile, FileMode.Create))
                        {
                            using (StreamWriter writer = new StreamWriter(fs))
                            {
                                writer.WriteLine("\"" + cmdFile + "\"" + " /OutputType=ClickOnce" + " /WorkingDirectory=\"" + outputDir + "\"" + " /ConfigFile=\"" + configFileName + "\"");
                                writer.WriteLine("pause");
                                writer.Flush();
                            }
                        }
                    }
                }
            }
            finally
            {
                // Removes the temporary copy even when reading or saving failed; delete errors are
                // ignored so they cannot hide the first exception.
                if (tempConfigCreated && File.Exists(tempFile))
                {
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Signs a file in targetDir with a certificate loaded from certPath, using the password
        /// only when it is not empty. A missing file returns without doing anything. A certificate
        /// that cannot sign or has no private key throws an ApplicationException naming the path.
        /// Signing errors are reported through Utilities.ReportError and rethrown, so the worker's
        /// catch blocks still see them.
        /// </summary>
        private void SignBinaryFile(String targetDir, String fileName,
            String certPsw, String certPath, Boolean sha1, Boolean sha256, String timestampUri, String timestampSHA256Uri)
        {
            String changedFile = Path.Combine(targetDir, fileName);
            if (!File.Exists(changedFile))
                return;

            X509Certificate2 certificate;
            if (string.IsNullOrEmpty(certPsw))
            {
                certificate = new X509Certificate2(certPath);
            }
            else
            {
                certificate = new X509Certificate2(certPath, certPsw);
            }

            if (!Signer.CanSignWith(certificate))
            {
                throw new ApplicationException(string.Format("The certificate cannot be used for signing - '{0}'", certPath));
            }

            if (!Signer.HasPrivateKey(certificate))
            {
                throw new ApplicationException(string.Format("The certificate does not contain a private key - '{0}'", certPath));
            }

            try
            {
                Signer.SignBinaryFile(certificate, changedFile, sha1, sha256, timestampUri, timestampSHA256Uri);
            }
            catch (Exception ex)
            {
                Utilities.ReportError("Plugin Studio for Microsoft Office and .NET error", ex, false);
                throw;
            }
        }

        /// <summary>
        /// Signs with a certificate already loaded, such as one from a store, and applies the same
        /// checks and error handling as the file-based overload. The error messages here do not
        /// name a path.
        /// </summary>
        private void SignBinaryFile(String targetDir, String fileName,
            X509Certificate2 certificate, String certificateStoreName,
            String certPsw, Boolean sha1, Boolean sha256, String timestampUri, String timestampSHA256Uri)
        {
            String changedFile = Path.Combine(targetDir, fileName);
            if (!File.Exists(changedFile))
                return;

            if (!Signer.CanSignWith(certificate))
            {
                throw new ApplicationException("The certificate cannot be used for signing.");
            }

            if (!Signer.HasPrivateKey(certificate))
            {
                throw new ApplicationException("The certificate does not contain a private key.");
            }

            try
            {
                Signer.SignBinaryFile(certificate, changedFile, sha1, sha256, timestampUri, timestampSHA256Uri);
            }
            catch (Exception ex)
            {
                Utilities.ReportError("Plugin Studio for Microsoft Office and .NET error", ex, false);
                throw;
            }
        }
        #endregion

        #region Dialog form - events, initializing, and destroying

        /// <summary>
        /// When the dialog is first shown, focus and the Esc cancel button follow the selected tab:
        /// the prepare button on the ClickOnce page, the path box on the MSI page. Any other tab
        /// leaves them unchanged. The publish and delete buttons are then refreshed for the current
        /// state.
        /// </summary>
        private void DeployForm_Shown(object sender, EventArgs e)
        {
            if (deploymentTabs.SelectedTab.Equals(clickoncePage))
            {
                clickoncePrepareButton.Select();
                this.CancelButton = this.clickonceCloseButton;
            }
            else if (deploymentTabs.SelectedTab.Equals(msiPage))
            {
                msiPathText.Select();
                this.CancelButton = this.msiCloseButton;
            }

            this.UpdatePublishButton();
            this.UpdateDeleteButton();
        }
        #endregion

        #region Private properties, methods, constructor, created elements, fields and destructor

        /// <summary>
        /// Reads COM library names from appconfig.xml in fileDir, or from appconfig.xml.deploy when
        /// the plain file is missing. It takes the trimmed text of each "assembly" or "dll" child
        /// of application/registerForComInterop. A missing file gives an empty list. Any error is
        /// caught, and names added before it are still returned.
        /// </summary>
        private ArrayList GetCOMLibraries(String fileDir)
        {
            ArrayList comLibraries = new ArrayList();
            string path = Path.Combine(fileDir, "appconfig.xml");
            if (!File.Exists(path))
                path += ".deploy";

            if (File.Exists(path))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    XmlTextReader xmlReader = null;
                    try
                    {
                        xmlReader = new XmlTextReader(path);
                        xmlDoc.Load(xmlReader);
                    }
                    finally
                    {
                        // The reader is closed in the finally, so the file is not left open when
                        // Load throws.
                        if (xmlReader != null)
                            xmlReader.Close();
                    }

                    XmlElement root = xmlDoc.DocumentElement;
                    if (root != null)
                    {
                        XmlElement applicationNode = root["application"];
                        if (applicationNode != null && applicationNode.HasChildNodes)
                        {
                            XmlElement comLibsNode = applicationNode["registerForComInterop"];
                            // When there is no registerForComInterop element this throws, and the
                            // catch below ends the scan with the list still empty.
                            if (comLibsNode.HasChildNodes)
                            {
                                XmlElement node;
                                for (int i = 0; i < comLibsNode.ChildNodes.Count; i++)
                                {
                                    // A child that is not an element makes this cast throw, which
                                    // ends the scan through the catch and keeps the names read so
                                    // far.
                                    node = (XmlElement)comLibsNode.ChildNodes[i];

                                    if (Utilities.CompareOBDELIXStrings(node.Name, "assembly"))
                                        comLibraries.Add((node.FirstChild.Value).Trim());
                                    else if (Utilities.CompareOBDELIXStrings(node.Name, "dll"))
                                        comLibraries.Add((node.FirstChild.Value).Trim());
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            return comLibraries;
        }
        #endregion
    }

}
