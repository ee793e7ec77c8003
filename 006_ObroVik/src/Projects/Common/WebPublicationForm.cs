/*
 * Publishes an MSI to a web location by maintaining its XML version catalog and related files.
 * UpdateVersionInfo loads the existing catalog and, for the current product language and version,
 * replaces or adds a version entry. That entry is built from form state such as msiPreferences and
 * msiVersion and lists each published file with its size and an optional hash. If the catalog
 * cannot be loaded, UpdateVersionInfo passes the work to CreateVersionInfo. ProcessConfig rewrites
 * a .config file's startup runtimes and appSettings, and ProcessFile runs an external tool and
 * turns a nonzero exit code into an exception. CreateCertificate builds a self-signed certificate
 * through CryptoAPI and returns it as PFX bytes, while MsiCheckState enables or disables controls
 * from the current field values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Security.Cryptography.X509Certificates;

namespace ObroVik.Projects.Common
{
    public partial class WebPublicationForm : Form, IApplicationContext, IWin32Window
    {
        // Update the version info XML file
        private ArrayList UpdateVersionInfo(string versionInfoPath, string downloaderPath, string msiPath, string installationUrl, SortedList customActionFiles, SortedList prerequisitesFiles, SortedList updaterFiles, string appID)
        {
            // xr is declared outside the outer try so the outer finally can still reach it if
            // anything fails between loading and writing; the inner catch nulls it after closing
            // so later blocks skip it.
            XmlTextReader xr = null;
            XmlTextWriter xw = null;
            // Collects the file names written into the new version entry and is returned to the
            // caller; it stays empty when the catalog lacks exactly one application element.
            ArrayList keepedFiles = new ArrayList();
            try
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    xr = new XmlTextReader(versionInfoPath);
                    // With XmlResolver set to null, the reader does not resolve external DTDs or
                    // entities while loading the catalog.
                    xr.XmlResolver = null;
                    doc.Load(xr);
                }
                catch (Exception)
                {
                    // The current VersionInfo.xml file is corrupt maybe, so it should be recreated.
                    if (xr != null)
                    {
                        xr.Close();
                        xr = null;
                    }
                    // Any load failure, such as a missing or malformed file, ends this method
                    // here, and the caller gets the kept-file list produced by CreateVersionInfo
                    // instead.
                    return CreateVersionInfo(versionInfoPath, downloaderPath, msiPath, installationUrl, customActionFiles, prerequisitesFiles, updaterFiles, appID);
                }
                finally
                {
                    if (xr != null)
                        xr.Close();
                }

                // The catalog is changed only when it holds exactly one application element; with
                // zero or several, nothing is written and an empty list is returned.
                XmlNodeList appNodes = doc.GetElementsByTagName("application");
                if (appNodes != null && appNodes.Count == 1)
                {
                    string s;
                    XmlAttribute attrib;
                    XmlNode child = null;
                    XmlNode versionChild = null;
                    XmlNode msiLanguageChild = null;
                    XmlNode parent = appNodes[0];
                    if (parent.Attributes != null)
                    {
                        // The name attribute is overwritten with viAppName only if it already
                        // exists; a missing name attribute is not added.
                        attrib = parent.Attributes["name"];
                        if (attrib != null)
                            attrib.Value = viAppName;
                        // An existing non-empty id is kept, so a catalog is not re-keyed to appID;
                        // an empty id is filled in and a missing one is created.
                        attrib = parent.Attributes["id"];
                        if (attrib != null)
                        {
                            if (string.IsNullOrEmpty(attrib.Value))
                                attrib.Value = appID;
                        }
                        else
                        {
                            attrib = doc.CreateAttribute("id");
                            attrib.Value = appID;
                            parent.Attributes.Append(attrib);
                        }
                    }

                    if (parent.HasChildNodes)
                    {
                        child = parent.FirstChild;
                        while (child != null)
                        {
                            try
                            {
                                // Direct children are matched on their language attribute parsed
                                // as an integer against msiLanguage. For example, with msiLanguage
                                // 1033, the first child with language="1033" is chosen and later
                                // siblings are not examined.
                                attrib = child.Attributes["language"];
                                if (attrib != null)
                                {
                                    s = attrib.Value;
                                    // An empty language value is skipped before Convert.ToInt32 is
                                    // called.
                                    if (!string.IsNullOrEmpty(s) && Convert.ToInt32(s) == this.msiLanguage)
                                    {
                                        msiLanguageChild = child;
                                        break;
                                    }
                                }
                            }
                            finally
                            {
                                // Advancing in finally moves the loop on even when a child has no
                                // language attribute; on break, the match is already stored before
                                // child moves.
                                child = child.NextSibling;
                            }
                        }
                    }

                    if (msiLanguageChild != null)
                    {
                        // The msiLanguageChild has been found, so see versions inside
                        if (msiLanguageChild.HasChildNodes)
                        {
                            // Search for msiVersionChild
                            child = msiLanguageChild.FirstChild;
                            while (child != null)
                            {
                                try
                                {
                                    attrib = child.Attributes["name"];
                                    // Versions are matched by name through
                                    // Utilities.CompareOBDELIXStrings against msiVersion. The
                                    // first match is removed so that republishing the same version
                                    // replaces its entry instead of adding a second one.
                                    if (attrib != null && Utilities.CompareOBDELIXStrings(attrib.Value, msiVersion))
                                    {
                                        versionChild = child;
                                        break;
                                    }
                                }
                                finally
                                {
                                    child = child.NextSibling;
                                }
                            }
                            if (versionChild != null)
                            {
                                // The msiVersionChild has been found
                                msiLanguageChild.RemoveChild(versionChild);
                                versionChild = null;
                            }
                        }
                    }
                    else
                    {
                        // The version for the specified msiLanguage has not been found, so create a new one
                        msiLanguageChild = doc.CreateElement("product");
                        attrib = doc.CreateAttribute("language");
                        attrib.Value = msiLanguage.ToString();
                        msiLanguageChild.Attributes.Append(attrib);
                        parent.AppendChild(msiLanguageChild);
                    }

                    // msiLanguageChild is set on both branches above, found or created, so a fresh
                    // version element is built every time this point is reached.
                    if (msiLanguageChild != null)
                    {
                        // Adding new version information
                        versionChild = doc.CreateElement("version");
                        // name
                        attrib = doc.CreateAttribute("name");
                        attrib.Value = msiVersion;
                        versionChild.Attributes.Append(attrib);
                        // enabled
                        attrib = doc.CreateAttribute("enabled");
                        // The enabled attribute mirrors msiPreferences.enableVersion as lowercase
                        // text.
                        attrib.Value = msiPreferences.enableVersion ? "true" : "false";
                        versionChild.Attributes.Append(attrib);
                        // installationUrl
                        attrib = doc.CreateAttribute("installationUrl");
                        attrib.Value = installationUrl;
                        versionChild.Attributes.Append(attrib);
                        // productCode
                        attrib = doc.CreateAttribute("productCode");
                        // productCode is taken directly from the form text box, trimmed, with no
                        // checking of its format here.
                        attrib.Value = msiProductCodeText.Text.Trim();
                        versionChild.Attributes.Append(attrib);
                        // component
                        attrib = doc.CreateAttribute("component");
                        attrib.Value = componentId;
                        versionChild.Attributes.Append(attrib);
                        // languages
                        attrib = doc.CreateAttribute("languages");
                        // All spaces are removed from the language list, so "1033, 1031" is stored
                        // as "1033,1031".
                        attrib.Value = msiLanguagesText.Replace(" ", string.Empty);
                        versionChild.Attributes.Append(attrib);
                        // updateType
                        attrib = doc.CreateAttribute("updateType");
                        // The update type is chosen in priority order: a non-empty webPage
                        // preference wins, then bootstrapper when IsPrerequisitesNeeded returns
                        // true, and otherwise directLink. For example, with an empty webPage and
                        // prerequisites needed, the value is bootstrapper.
                        if (!string.IsNullOrEmpty(msiPreferences.webPage))
                            attrib.Value = "webPage";
                        else if (IsPrerequisitesNeeded())
                            attrib.Value = "bootstrapper";
                        else
                            attrib.Value = "directLink";
                        versionChild.Attributes.Append(attrib);
                        // edition
                        attrib = doc.CreateAttribute("edition");
                        attrib.Value = msiEditionCmb.Text.Trim();
                        versionChild.Attributes.Append(attrib);
                        //scope
                        attrib = doc.CreateAttribute("scope");
                        // The scope attribute is perMachine when elevation is set and perUser
                        // otherwise.
                        attrib.Value = elevation ? "perMachine" : "perUser";
                        versionChild.Attributes.Append(attrib);
                        // The new version element goes after any versions already present, so a
                        // replaced version moves to the end of its product element.
                        msiLanguageChild.AppendChild(versionChild);

                        // files
                        XmlElement fileListChild;
                        XmlElement filesChild = doc.CreateElement("files");
                        // The hash on the files element comes from the downloader file, while each
                        // file element gets the hash of its own file. Hashes are computed in all
                        // cases but written only when enableHashChecking is on.
                        string hash = Crypto.GetMD5FileHash(downloaderPath);
                        attrib = doc.CreateAttribute("msi");
                        // The msi attribute keeps only the base name without extension, while the
                        // file entry below stores the full file name.
                        attrib.Value = Path.GetFileNameWithoutExtension(msiPath);
                        filesChild.Attributes.Append(attrib);
                        if (!string.IsNullOrEmpty(customActionFilePath))
                        {
                            attrib = doc.CreateAttribute("customActionAssembly");
                            attrib.Value = Path.GetFileNameWithoutExtension(customActionFilePath);
                            filesChild.Attributes.Append(attrib);
                        }
                        if (!string.IsNullOrEmpty(customActionClassName))
                        {
                            attrib = doc.CreateAttribute("customActionClass");
                            attrib.Value = customActionClassName;
                            filesChild.Attributes.Append(attrib);
                        }
                        if (msiPreferences.enableHashChecking)
                        {
                            attrib = doc.CreateAttribute("hash");
                            attrib.Value = hash;
                            filesChild.Attributes.Append(attrib);
                        }
                        // The files element is attached before its file entries are filled in;
                        // preferences is appended after it, so each version lists files, then
                        // preferences.
                        versionChild.AppendChild(filesChild);
                        // file (MSI)
                        string fileName = Path.GetFileName(msiPath);
                        hash = Crypto.GetMD5FileHash(msiPath);
                        fileListChild = doc.CreateElement("file");
                        if (msiPreferences.enableHashChecking)
                        {
                            attrib = doc.CreateAttribute("hash");
                            attrib.Value = hash;
                            fileListChild.Attributes.Append(attrib);
                        }
                        attrib = doc.CreateAttribute("size");
                        // Each size attribute is the byte length reported by FileInfo, written as
                        // decimal text.
                        attrib.Value = new FileInfo(msiPath).Length.ToString();
                        fileListChild.Attributes.Append(attrib);
                        fileListChild.AppendChild(doc.CreateTextNode(fileName));
                        filesChild.AppendChild(fileListChild);
                        // Kept names are bare file names, so custom action, prerequisite and
                        // updater entries are recorded without their subfolder paths.
                        keepedFiles.Add(fileName);
                        // files (Custom Actions)
                        if (customActionFiles.Count > 0)
                        {
                            // Keys are the names written into the catalog, and values are the
                            // local paths whose hash and size are measured. SortedList enumerates
                            // keys in sorted order, so entries appear sorted within each group.
                            foreach (string oldFileName in customActionFiles.Keys)
                            {
                                string file = (string)customActionFiles[oldFileName];
                                hash = Crypto.GetMD5FileHash(file);
                                fileListChild = doc.CreateElement("file");
                                attrib = doc.CreateAttribute("action");
                                attrib.Value = "true";
                                fileListChild.Attributes.Append(attrib);
                                if (msiPreferences.enableHashChecking)
                                {
                                    attrib = doc.CreateAttribute("hash");
                                    attrib.Value = hash;
                                    fileListChild.Attributes.Append(attrib);
                                }
                                attrib = doc.CreateAttribute("size");
                                attrib.Value = new FileInfo(file).Length.ToString();
                                fileListChild.Attributes.Append(attrib);
                                // Path.Combine joins with the platform separator, so on Windows a
                                // key "a.dll" is listed as actions\a.dll.
                                fileListChild.AppendChild(doc.CreateTextNode(Path.Combine("actions", oldFileName)));
                                filesChild.AppendChild(fileListChild);
                                keepedFiles.Add(Path.GetFileName(oldFileName));
                            }
                        }
                        // files (Prerequisites)
                        if (prerequisitesFiles.Count > 0)
                        {
                            foreach (string oldFileName in prerequisitesFiles.Keys)
                            {
                                string file = (string)prerequisitesFiles[oldFileName];
                                hash = Crypto.GetMD5FileHash(file);
                                fileListChild = doc.CreateElement("file");
                                attrib = doc.CreateAttribute("prerequisite");
                                attrib.Value = "true";
                                fileListChild.Attributes.Append(attrib);
                                if (msiPreferences.enableHashChecking)
                                {
                                    attrib = doc.CreateAttribute("hash");
                                    attrib.Value = hash;
                                    fileListChild.Attributes.Append(attrib);
                                }
                                attrib = doc.CreateAttribute("size");
                                attrib.Value = new FileInfo(file).Length.ToString();
                                fileListChild.Attributes.Append(attrib);
                                // A key such as "de-DE\setup.exe" is split on backslashes, and its
                                // first segment is tried as a culture name. When that succeeds,
                                // the entry gets a language attribute holding the culture's LCID;
                                // a key without a backslash gets none.
                                string[] lcidList = oldFileName.Split('\\');
                                if (lcidList.Length > 1)
                                {
                                    CultureInfo cInfo = null;
                                    try
                                    {
                                        cInfo = CultureInfo.GetCultureInfo(lcidList[0]);
                                    }
                                    catch (Exception) { }
                                    if (cInfo != null)
                                    {
                                        attrib = doc.CreateAttribute("language");
                                        attrib.Value = cInfo.LCID.ToString();
                                        fileListChild.Attributes.Append(attrib);
                                    }
                                }
                                fileListChild.AppendChild(doc.CreateTextNode(Path.Combine("prerequisites", oldFileName)));
                                filesChild.AppendChild(fileListChild);
                                // Only the last path segment is kept, so prerequisites with the
                                // same file name in different culture folders add that name more
                                // than once.
                                keepedFiles.Add(Path.GetFileName(oldFileName));
                            }
                        }
                        // files (Updater)
                        if (updaterFiles.Count > 0)
                        {
                            // Updater files follow the same pattern as the other groups, marked
                            // updater="true" and listed under the updater folder.
                            foreach (string oldFileName in updaterFiles.Keys)
                            {
                                string file = (string)updaterFiles[oldFileName];
                                hash = Crypto.GetMD5FileHash(file);
                                fileListChild = doc.CreateElement("file");
                                attrib = doc.CreateAttribute("updater");
                                attrib.Value = "true";
                                fileListChild.Attributes.Append(attrib);
                                if (msiPreferences.enableHashChecking)
                                {
                                    attrib = doc.CreateAttribute("hash");
                                    attrib.Value = hash;
                                    fileListChild.Attributes.Append(attrib);
                                }
                                attrib = doc.CreateAttribute("size");
                                attrib.Value = new FileInfo(file).Length.ToString();
                                fileListChild.Attributes.Append(attrib);
                                fileListChild.AppendChild(doc.CreateTextNode(Path.Combine("updater", oldFileName)));
                                filesChild.AppendChild(fileListChild);
                                keepedFiles.Add(Path.GetFileName(oldFileName));
                            }
                        }

                        // preferences
                        XmlElement preferencesChild = doc.CreateElement("preferences");
                        versionChild.AppendChild(preferencesChild);
                        // showInstallUI
                        XmlElement preferenceChild = doc.CreateElement("showInstallUI");
                        // Preference values are written as child elements holding lowercase "true"
                        // or "false" text rather than as attributes.
                        preferenceChild.AppendChild(doc.CreateTextNode(msiPreferences.showInstallUI ? "true" : "false"));
                        preferencesChild.AppendChild(preferenceChild);
                        // showUninstallUI
                        preferenceChild = doc.CreateElement("showUninstallUI");
                        preferenceChild.AppendChild(doc.CreateTextNode(msiPreferences.showUninstallUI ? "true" : "false"));
                        preferencesChild.AppendChild(preferenceChild);
                        // webPage
                        preferenceChild = doc.CreateElement("webPage");
                        // Trim is called directly on webPage and supportedEditions, so both
                        // preferences must be non-null when this runs.
                        preferenceChild.AppendChild(doc.CreateTextNode(msiPreferences.webPage.Trim()));
                        preferencesChild.AppendChild(preferenceChild);
                        // showDownloaderWindow
                        preferenceChild = doc.CreateElement("showDownloaderWindow");
                        preferenceChild.AppendChild(doc.CreateTextNode(msiPreferences.showDownloaderWindow ? "true" : "false"));
                        preferencesChild.AppendChild(preferenceChild);
                        // showRunningApplicationsWarning
                        preferenceChild = doc.CreateElement("showRunningApplicationsWarning");
                        preferenceChild.AppendChild(doc.CreateTextNode(msiPreferences.showRunningApplicationsWarning ? "true" : "false"));
                        preferencesChild.AppendChild(preferenceChild);
                        // supportedEditions
                        preferenceChild = doc.CreateElement("supportedEditions");
                        preferenceChild.AppendChild(doc.CreateTextNode(msiPreferences.supportedEditions.Trim()));
                        preferencesChild.AppendChild(preferenceChild);
                        // The two custom-action loading flags are written only when at least one
                        // custom action file is being published.
                        if (customActionFiles.Count > 0)
                        {
                            // loadCAInDownloader
                            preferenceChild = doc.CreateElement("loadCAInDownloader");
                            preferenceChild.AppendChild(doc.CreateTextNode(msiCAUseForDownloader ? "true" : "false"));
                            preferencesChild.AppendChild(preferenceChild);
                            // loadCAInUpdater
                            preferenceChild = doc.CreateElement("loadCAInUpdater");
                            preferenceChild.AppendChild(doc.CreateTextNode(msiCAUseForAutomaticUpdates ? "true" : "false"));
                            preferencesChild.AppendChild(preferenceChild);
                        }
                        // enableAutomaticUpdates
                        preferenceChild = doc.CreateElement("enableAutomaticUpdates");
                        preferenceChild.AppendChild(doc.CreateTextNode(msiPreferences.auEnable ? "true" : "false"));
                        preferencesChild.AppendChild(preferenceChild);
                    }
                    try
                    {
                        // The whole catalog is rewritten in place as indented UTF-8, replacing the
                        // previous file; this happens only in the single-application branch.
                        xw = new XmlTextWriter(versionInfoPath, System.Text.Encoding.UTF8);
                        xw.Formatting = Formatting.Indented;
                        doc.WriteTo(xw);
                        xw.Flush();
                    }
                    finally
                    {
                        if (xw != null)
                            xw.Close();
                    }
                }
            }
            finally
            {
                if (xr != null)
                    xr.Close();
            }
            return keepedFiles;
        }

        // Compare strings and ignore case
        private bool EqualsIgnoreCase(string s1, string s2)
        {
            // Null and empty count as equal, so (null, "") returns true, while exactly one null or
            // empty side returns false.
            if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2))
                return true;
            if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2))
                return false;
            // Once the lengths match, comparing s2.Length characters covers both full strings
            // under ordinal case-insensitive rules, so "ABC" equals "abc".
            if (s2.Length != s1.Length)
                return false;
            return string.Compare(s1, 0, s2, 0, s2.Length, StringComparison.OrdinalIgnoreCase) == 0;
        }
        // The buttons update called by many events
        private void MsiCheckState()
        {
            // Publish and the related controls are enabled only when the MSI path, publishing
            // location, language list, product name and certificate file are all filled in.
            if (!string.IsNullOrEmpty(msiPathText.Text) &&
                !string.IsNullOrEmpty(msiPublishingLocationText.Text) &&
                !string.IsNullOrEmpty(msiLanguagesText) &&
                !string.IsNullOrEmpty(msiProductNameText.Text) &&
                !string.IsNullOrEmpty(msiCertFileText.Text))
            {
                msiPublishButton.Enabled = true;
                msiPreferencesButton.Enabled = true;
                msiPrerequisitesButton.Enabled = true;
                msiCustomActionsButton.Enabled = true;
                msiEditionCmb.Enabled = true;
                msiVersionCmb.Enabled = true;
            }
            else
            {
                msiPublishButton.Enabled = false;
                msiPreferencesButton.Enabled = false;
                msiPrerequisitesButton.Enabled = false;
                msiCustomActionsButton.Enabled = false;
                msiEditionCmb.Enabled = false;
                msiVersionCmb.Enabled = false;
            }

            // A non-empty version selection re-enables every control from the first block except
            // Publish, so those controls stay usable even when a required field is blank.
            if (!string.IsNullOrEmpty(msiVersionCmb.Text))
            {
                msiPreferencesButton.Enabled = true;
                msiPrerequisitesButton.Enabled = true;
                msiCustomActionsButton.Enabled = true;
                msiEditionCmb.Enabled = true;
                msiVersionCmb.Enabled = true;
            }

            // Install needs a selected version plus either a publishing location or a URL.
            if ((!string.IsNullOrEmpty(msiPublishingLocationText.Text) || !string.IsNullOrEmpty(msiUrlText.Text)) && !string.IsNullOrEmpty(msiVersionCmb.Text))
                msiInstallButton.Enabled = true;
            else
                msiInstallButton.Enabled = false;

            // Uninstall depends only on a product code being present.
            if (!string.IsNullOrEmpty(msiProductCodeText.Text))
                msiUninstallButton.Enabled = true;
            else
                msiUninstallButton.Enabled = false;
        }

        // Extract the resource object to disk
        private void ExtractResource(string resource, string name, string fileName)
        {
            FileStream fs = null;
            // The object named name is read from the resource set called resource in this
            // assembly; the cast requires it to be a byte array.
            ResourceManager rm = new ResourceManager(resource, typeof(WebPublicationForm).Assembly);
            byte[] data = (byte[])rm.GetObject(name);
            try
            {
                // FileMode.Create truncates an existing file or creates a new one, so the file
                // ends up holding exactly the resource bytes.
                fs = new FileStream(fileName, FileMode.Create);
                fs.Write(data, 0, data.Length);
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }
        // Process external files
        private void ProcessFile(string exeFile, string commandLine)
        {
            Process proc = null;
            try
            {
                proc = new Process();
                proc.StartInfo.FileName = exeFile;
                // Redirecting stderr requires UseShellExecute to be false; the hidden window style
                // and CreateNoWindow keep a console window from appearing.
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(exeFile);
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.StartInfo.Arguments = commandLine;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.Start();
                // stderr is read while the process runs, and used only when the exit code is not zero.
                string errorOutput = string.Empty;
                try
                {
                    // Stderr is read to the end before WaitForExit so that the child can finish
                    // even when it writes a lot of error output, which would otherwise fill the
                    // pipe and block it.
                    errorOutput = proc.StandardError.ReadToEnd();
                }
                catch (Exception) { }
                proc.WaitForExit();
                if (proc.ExitCode != 0)
                {
                    int exitCode = proc.ExitCode;
                    string result = string.Empty;
                    try
                    {
                        result = errorOutput;
                    }
                    catch (Exception) { }

                    // On a nonzero exit, trimmed stderr text becomes an InvalidOperationException
                    // message. When stderr is empty, a Win32Exception is built from the exit code
                    // instead.
                    result = result.Trim();
                    if (!string.IsNullOrEmpty(result))
                        throw new InvalidOperationException(result);
                    else
                        throw new Win32Exception(exitCode);
                }
            }
            finally
            {
                if (proc != null)
                {
                    proc.Close();
                    proc.Dispose();
                }
            }
        }
        // Process .config files
        private void ProcessConfig(string filePath, bool supportV2, bool supportV4, bool useLegacyV2 = false, bool useRequiredRuntime = true, Dictionary<string, string> appSettings = null)
        {
            // An unreadable or malformed config file is left as it is, and the method returns
            // without raising an error.
            XmlTextReader xr = null;
            XmlTextWriter xw = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    xr = new XmlTextReader(filePath);
                    xr.XmlResolver = null;
                    doc.Load(xr);
                }
                catch (Exception)
                {
                    if (xr != null)
                    {
                        xr.Close();
                        xr = null;
                    }
                    return;
                }
                finally
                {
                    if (xr != null)
                        xr.Close();
                }

                bool needToSave = false;
                // Changes are made only under a root configuration element; without one,
                // needToSave stays false and the file is not rewritten.
                XmlElement configChild = doc["configuration"];
                if (configChild != null)
                {
                    XmlElement startupChild = configChild["startup"];
                    if (startupChild != null)
                    {
                        // Unless useLegacyV2 is requested, the useLegacyV2RuntimeActivationPolicy
                        // attribute is removed from startup; when it is requested, an existing
                        // attribute is kept but none is added.
                        if (!useLegacyV2)
                        {
                            XmlAttribute av2 = startupChild.Attributes["useLegacyV2RuntimeActivationPolicy"];
                            if (av2 != null)
                                startupChild.Attributes.Remove(av2);
                        }

                        // With useRequiredRuntime, the requiredRuntime element stays but loses its
                        // imageVersion attribute; otherwise the whole element is removed.
                        if (useRequiredRuntime)
                        {
                            XmlElement requiredRuntimeChild = startupChild["requiredRuntime"];
                            if (requiredRuntimeChild != null)
                            {
                                XmlAttribute attrib = requiredRuntimeChild.Attributes["imageVersion"];
                                if (attrib != null)
                                    requiredRuntimeChild.Attributes.Remove(attrib);
                            }
                        }
                        else
                        {
                            XmlElement requiredRuntimeChild = startupChild["requiredRuntime"];
                            if (requiredRuntimeChild != null)
                                startupChild.RemoveChild(requiredRuntimeChild);
                        }

                        // New supportedRuntime elements are appended after any existing ones, v4.0
                        // before v2.0.50727, and existing supportedRuntime elements are left in
                        // place.
                        if (supportV4)
                        {
                            XmlElement supportedRuntimeChild = doc.CreateElement("supportedRuntime");
                            XmlAttribute attrib = doc.CreateAttribute("version");
                            attrib.Value = "v4.0";
                            supportedRuntimeChild.Attributes.Append(attrib);
                            startupChild.AppendChild(supportedRuntimeChild);
                        }
                        if (supportV2)
                        {
                            XmlElement supportedRuntimeChild = doc.CreateElement("supportedRuntime");
                            XmlAttribute attrib = doc.CreateAttribute("version");
                            attrib.Value = "v2.0.50727";
                            supportedRuntimeChild.Attributes.Append(attrib);
                            startupChild.AppendChild(supportedRuntimeChild);
                        }
                        // Having a startup element is enough to trigger a save, even when both
                        // support flags are false.
                        needToSave = true;
                    }

                    if (appSettings != null && appSettings.Count > 0)
                    {
                        // An existing appSettings element is reused, or one is created. Each pair
                        // is appended as an add element, and existing entries are left alongside
                        // the new ones.
                        XmlElement appSettingsChild = configChild["appSettings"];
                        if (appSettingsChild == null)
                        {
                            appSettingsChild = doc.CreateElement("appSettings");
                            configChild.AppendChild(appSettingsChild);
                        }
                        foreach (KeyValuePair<string, string> pair in appSettings)
                        {
                            XmlElement addChild = doc.CreateElement("add");
                            XmlAttribute keyChild = doc.CreateAttribute("key");
                            keyChild.Value = pair.Key;
                            addChild.Attributes.Append(keyChild);
                            XmlAttribute valueChild = doc.CreateAttribute("value");
                            valueChild.Value = pair.Value;
                            addChild.Attributes.Append(valueChild);
                            appSettingsChild.AppendChild(addChild);
                        }
                        
                        needToSave = true;
                    }
                }

                if (needToSave)
                {
                    try
                    {
                        // The file is rewritten in place as indented UTF-8 only when needToSave
                        // was set.
                        xw = new XmlTextWriter(filePath, System.Text.Encoding.UTF8);
                        xw.Formatting = Formatting.Indented;
                        doc.WriteTo(xw);
                        xw.Flush();
                    }
                    finally
                    {
                        if (xw != null)
                            xw.Close();
                    }
                }
            }
            finally
            {
                if (xr != null)
                    xr.Close();
            }
        }

        // Validate the self-signed certificate
        private bool ValidateCertificate(X509Certificate2 cert, string hashOrPath)
        {
            // The checks run in order, and each failure throws instead of returning false. The
            // method returns true only when the certificate can sign, has a private key and is not
            // backed by a CNG key; hashOrPath only labels the messages.
            if (!Signer.CanSignWith(cert))
                throw new ApplicationException(string.Format("This certificate cannot be used for signing - '{0}'", hashOrPath));
            if (!Signer.HasPrivateKey(cert))
                throw new ApplicationException(string.Format("This certificate does not contain a private key - '{0}'", hashOrPath));
            if (cert.HasCngKey())
                throw new CryptographicException("Only certificates using CSP Storage Provider are supported. ");
            return true;
        }
        // Creation of a self-signed certificate
        private byte[] CreateCertificate(CspParameters parameters)
        {
            // pdwReserved first receives the size needed for the default provider name; the second
            // call passes a buffer of that size plus one.
            uint pdwReserved = 0;
            SafeCertContextHandle handle2 = SafeCertContextHandle.InvalidHandle;
            SafeCryptProvHandle invalidHandle = SafeCryptProvHandle.InvalidHandle;
            uint dwFlags = 0;
            // dwFlags gets 32 only when the parameters ask for the machine key store, and it is
            // reused in every CryptAcquireContext call below.
            if ((parameters.Flags & CspProviderFlags.UseMachineKeyStore) != CspProviderFlags.NoFlags)
                dwFlags |= 32;

            // The first call passes a null buffer only to learn the size. If it fails, the code
            // goes straight to the create-container attempt with whatever ProviderName the
            // parameters already hold.
            bool success = CAPISafe.CryptGetDefaultProvider(1, IntPtr.Zero, 1, null, ref pdwReserved);
            if (success)
            {
                StringBuilder sb = new StringBuilder();
                sb.Capacity = (int)(pdwReserved + 1);
                success = CAPISafe.CryptGetDefaultProvider(1, IntPtr.Zero, 1, sb, ref pdwReserved);
                parameters.ProviderName = sb.ToString();
            }

            // acquire correct context and type
            if (success)
                success = CAPI.CryptAcquireContext(ref invalidHandle, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, dwFlags);
            // if key container does not exist, create it
            if (!success)
                success = CAPI.CryptAcquireContext(ref invalidHandle, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, dwFlags | 8);
            // An existing container is tried first, then the same call is retried with flag 8 to
            // create it; only when both fail is the last Win32 error thrown.
            if (!success)
                throw new CryptographicException(Marshal.GetLastWin32Error());
            // generate key
            SafeCryptProvHandle zero = SafeCryptProvHandle.InvalidHandle;
            // A key of type parameters.KeyNumber is generated in the acquired container. Its
            // handle is destroyed right away because the certificate refers to the key through the
            // provider info below, not through this handle.
            if (!CAPISafe.CryptGenKey(invalidHandle, (uint)parameters.KeyNumber, 1, ref zero))
                throw new CryptographicException(Marshal.GetLastWin32Error());
            CAPISafe.CryptDestroyKey(zero);
            // fill in the CRYPT_KEY_PROV_INFO structure
            CAPIBase.CRYPT_KEY_PROV_INFO key_prov_info = new CAPIBase.CRYPT_KEY_PROV_INFO();
            key_prov_info.pwszProvName = parameters.ProviderName;
            key_prov_info.pwszContainerName = parameters.KeyContainerName;
            key_prov_info.dwProvType = (uint)parameters.ProviderType;
            key_prov_info.dwKeySpec = (uint)parameters.KeyNumber;
            key_prov_info.dwFlags = ((parameters.Flags & CspProviderFlags.UseMachineKeyStore) == CspProviderFlags.UseMachineKeyStore) ? 32u : 0u;
            // The provider info is copied into unmanaged memory so that
            // CertCreateSelfSignCertificate can tie the new certificate to the container and key
            // just created.
            SafeLocalAllocHandle handle3 = CAPI.LocalAlloc(0x40, (uint)Marshal.SizeOf(typeof(CAPIBase.CRYPT_KEY_PROV_INFO)));
            Marshal.StructureToPtr(key_prov_info, handle3.DangerousGetHandle(), false);
            // fill in the CRYPT_ALGORITHM_IDENTIFIER structure
            CAPIBase.CRYPT_ALGORITHM_IDENTIFIER id = new CAPIBase.CRYPT_ALGORITHM_IDENTIFIER();
            // The signature algorithm is passed to the native call as an OID string inside
            // CRYPT_ALGORITHM_IDENTIFIER.
            id.pszObjId = "1.2.840.113549.1.1.11";
            SafeLocalAllocHandle handle4 = CAPI.LocalAlloc(0x40, (uint)Marshal.SizeOf(typeof(CAPIBase.CRYPT_ALGORITHM_IDENTIFIER)));
            Marshal.StructureToPtr(id, handle4.DangerousGetHandle(), false);
            // fill into the CERT_EXTENSIONS structure
            Oid oid = new Oid("1.3.6.1.5.5.7.3.3");
            OidCollection oids = new OidCollection();
            oids.Add(oid);
            X509EnhancedKeyUsageExtension extension = new X509EnhancedKeyUsageExtension(oids, false);
            CAPIBase.CERT_EXTENSION cert_extension = new CAPIBase.CERT_EXTENSION();
            cert_extension.fCritical = extension.Critical;
            cert_extension.pszObjId = "2.5.29.37";
            cert_extension.Value.cbData = (uint)extension.RawData.Length;
            cert_extension.Value.pbData = Marshal.AllocHGlobal(extension.RawData.Length);
            Marshal.Copy(extension.RawData, 0, cert_extension.Value.pbData, extension.RawData.Length);
            CAPIBase.CERT_EXTENSIONS cert_extensions = new CAPIBase.CERT_EXTENSIONS();
            cert_extensions.cExtensions = 1;
            IntPtr destination = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.CERT_EXTENSION)));
            Marshal.StructureToPtr(cert_extension, destination, false);
            cert_extensions.rgExtension = destination;
            IntPtr ptr2 = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.CERT_EXTENSIONS)));
            Marshal.StructureToPtr(cert_extensions, ptr2, false);
            // fill into the SYSTEMTIME structure
            CAPIBase.SYSTEMTIME systime = new CAPIBase.SYSTEMTIME();
            systime.wYear = 0x7f7;
            systime.wMonth = 1;
            systime.wDay = 2;
            IntPtr ptr3 = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.SYSTEMTIME)));
            Marshal.StructureToPtr(systime, ptr3, false);
            // create a certificate
            X500DistinguishedName name = new X500DistinguishedName("cn=" + parameters.KeyContainerName);
            unsafe
            {
                // name.RawData is pinned with fixed so the blob's pointer stays valid while the
                // native call runs.
                fixed (byte* numRef = name.RawData)
                {
                    CAPIBase.CRYPTOAPI_BLOB pSubjectIssuerBlob = new CAPIBase.CRYPTOAPI_BLOB();
                    pSubjectIssuerBlob.cbData = (uint)name.RawData.Length;
                    pSubjectIssuerBlob.pbData = new IntPtr((void*)numRef);
                    handle2 = CAPIUnsafe.CertCreateSelfSignCertificate(invalidHandle, new IntPtr((void*)(&pSubjectIssuerBlob)), 0, handle3.DangerousGetHandle(), handle4.DangerousGetHandle(), IntPtr.Zero, ptr3, ptr2);
                }
            }
            // The unmanaged buffers are freed after the native call returns and before the handle
            // check, so they are released whether or not certificate creation succeeded.
            Marshal.FreeHGlobal(ptr3);
            Marshal.FreeHGlobal(ptr2);
            Marshal.FreeHGlobal(destination);
            Marshal.FreeHGlobal(cert_extension.Value.pbData);
            Marshal.DestroyStructure(handle3.DangerousGetHandle(), typeof(CAPIBase.CRYPT_KEY_PROV_INFO));
            handle3.Dispose();
            Marshal.DestroyStructure(handle4.DangerousGetHandle(), typeof(CAPIBase.CRYPT_ALGORITHM_IDENTIFIER));
            handle4.Dispose();
            if ((handle2 == null) || handle2.IsInvalid)
                throw new CryptographicException(Marshal.GetLastWin32Error());
 
            // The native certificate context is wrapped, exported in PFX format, and then the
            // native handle is disposed.
            X509Certificate2 certificate = new X509Certificate2(handle2.DangerousGetHandle());
            X509Certificate2Collection certs = new X509Certificate2Collection();
            certs.Add(certificate);
            byte[] result = certs.Export(X509ContentType.Pfx);
            handle2.Dispose();
            // After export, the container is acquired once more with flag 0x10, and this call must
            // succeed or an exception replaces the result.
            if (!CAPI.CryptAcquireContext(ref invalidHandle, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, dwFlags | 0x10))
                throw new CryptographicException(Marshal.GetLastWin32Error());
            return result;
        }

        // Save byte array to a file
        private static void SaveBinaryFile(string filePath, byte[] data)
        {
            // FileMode.Create truncates an existing file, so the file ends up holding exactly
            // data.
            using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                // Writes the binary array to file
                fileStream.Write(data, 0, data.Length);
                fileStream.Flush();
            }
        }
        // Compose a string from selected applications
        private string ComposeSupportedApplicationString()
        {
            // Each set bit of supportedApps appends a name in fixed bit order, joined by
            // semicolons with none leading or trailing. For example, 5 (bits 1 and 4) gives
            // "Excel;Outlook", and 0 gives an empty string.
            string result = string.Empty;
            if ((supportedApps & 1) == 1)
                result += "Excel";
            if ((supportedApps & 2) == 2)
            {
                if (!string.IsNullOrEmpty(result))
                    result += ";";
                result += "Word";
            }
            if ((supportedApps & 4) == 4)
            {
                if (!string.IsNullOrEmpty(result))
                    result += ";";
                result += "Outlook";
            }
            if ((supportedApps & 8) == 8)
            {
                if (!string.IsNullOrEmpty(result))
                    result += ";";
                result += "PowerPoint";
            }
            if ((supportedApps & 16) == 16)
            {
                if (!string.IsNullOrEmpty(result))
                    result += ";";
                result += "Access";
            }
            if ((supportedApps & 32) == 32)
            {
                if (!string.IsNullOrEmpty(result))
                    result += ";";
                result += "Project";
            }
            if ((supportedApps & 64) == 64)
            {
                if (!string.IsNullOrEmpty(result))
                    result += ";";
                result += "FrontPage";
            }
            if ((supportedApps & 128) == 128)
            {
                if (!string.IsNullOrEmpty(result))
                    result += ";";
                result += "MapPoint";
            }
            if ((supportedApps & 256) == 256)
            {
                if (!string.IsNullOrEmpty(result))
                    result += ";";
                result += "Visio";
            }
            if ((supportedApps & 512) == 512)
            {
                if (!string.IsNullOrEmpty(result))
                    result += ";";
                result += "Publisher";
            }
            if ((supportedApps & 1024) == 1024)
            {
                if (!string.IsNullOrEmpty(result))
                    result += ";";
                result += "InfoPath";
            }
            // Bit value 1073741824 maps to Internet Explorer; set bits from 2048 up to just below
            // it add nothing to the result.
            if ((supportedApps & 1073741824) == 1073741824)
            {
                if (!string.IsNullOrEmpty(result))
                    result += ";";
                result += "Internet Explorer";
            }
            return result;
        }        
    }

}
