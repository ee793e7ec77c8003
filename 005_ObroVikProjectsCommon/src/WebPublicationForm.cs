/*
 * Builds and edits the XML and binary artifacts used when publishing an MSI package from this
 * form, and manages the state of the MSI tab's controls. UpdateVersionInfo merges the current MSI
 * build into a per-application version document: it finds or adds a product entry for the current
 * language and replaces the matching version entry. It returns the short names of the files it
 * listed. ProcessConfig and UpdateVersionInfo follow the same pattern: load the file with external
 * resolution turned off, edit the DOM in memory, then overwrite the same path as indented UTF-8.
 * CreateCertificate makes a self-signed code-signing certificate in a temporary key container,
 * returns it as PFX bytes and then deletes the container. ProcessFile runs a tool hidden and turns
 * a nonzero exit code into an exception.
 */
using System;

using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Diagnostics;
using System.Resources;
using System.Reflection;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Security;
using System.Runtime.InteropServices;
using Security.Cryptography.X509Certificates;
using ObroVik.Security.CAPI;
using ObroVik.Security.CAPIUnsafe;
using ObroVik.Security.CAPI.SafeHandles;
using System.Globalization;
using System.Collections.Generic;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The form allows to use the web pulication wizard (for both MSI and ClickOnce) in the standalone mode.
    /// </summary>
    public partial class WebPublicationForm: Form, IApplicationContext
    {
        #region .msi engine project properties
        #region UpdateVersionInfo
        /// <summary>
        /// Updates the version XML at versionInfoPath for the MSI at msiPath and rewrites the file
        /// in place, but only when the document has exactly one "application" element. It reads
        /// much of its data from form state rather than from parameters: msiLanguage, msiVersion,
        /// msiPreferences, elevation, componentId and several controls. The returned list holds
        /// short file names in write order: the MSI first, then the custom action, prerequisite and
        /// updater files. If the document has zero or several application elements, the file is
        /// left untouched and the list comes back empty.
        /// </summary>
        private ArrayList UpdateVersionInfo(string versionInfoPath, string downloaderPath, string msiPath, string installationUrl, SortedList customActionFiles, SortedList prerequisitesFiles, SortedList updaterFiles, string appID)
        {
            XmlTextReader xr = null;
            XmlTextWriter xtw = null;
            // Filled in the same order as the file elements are appended below, so index 0 is
            // always the MSI's file name when the document is rewritten.
            ArrayList result = new ArrayList();
            try
            {
                XmlDocument xd = new XmlDocument();
                try
                {
                    xr = new XmlTextReader(versionInfoPath);
                    // With no resolver, DTDs and external entities referenced by the file are not
                    // fetched while loading.
                    xr.XmlResolver = null;
                    xd.Load(xr);
                }
                catch (Exception)
                {
                    if (xr != null)
                    {
                        xr.Close();
                        xr = null;
                    }
                    
                    // Any load failure, such as a missing file or malformed XML, hands the whole
                    // job to CreateVersionInfo with the same arguments and returns its list. None
                    // of the merge logic below runs in that case.
                    return CreateVersionInfo(versionInfoPath, downloaderPath, msiPath, installationUrl, customActionFiles, prerequisitesFiles, updaterFiles, appID);
                }
                finally
                {
                    if (xr != null)
                    {
                        xr.Close();
                    }
                }
                
                // GetElementsByTagName searches the whole document, not only the root, so a nested
                // "application" element also counts toward the single-match requirement.
                XmlNodeList applicationNodeList = xd.GetElementsByTagName("application");
                if ((applicationNodeList != null) && (applicationNodeList.Count == 1))
                {
                    string languageCode;
                    XmlAttribute xa;
                    XmlNode child = null;
                    XmlNode versionNode = null;
                    XmlNode productNode = null;
                    XmlNode applicationNode = applicationNodeList[0];
                    //
                    //application name
                    //
                    xa = applicationNode.Attributes["name"];
                    // The name is refreshed only when the attribute already exists; a missing name
                    // attribute is never added.
                    if (xa != null)
                    {
                        xa.Value = this.viAppName;
                    }
                    //
                    //application id
                    //
                    xa = applicationNode.Attributes["id"];
                    if (xa != null)
                    {
                        // An id that is already present and non-empty is kept, so the appID
                        // argument only fills a blank or missing id.
                        if (String.IsNullOrEmpty(xa.Value))
                        {
                            xa.Value = appID;
                        }
                    }
                    else
                    {
                        //this is the case of a former generated version.xml
                        xa = xd.CreateAttribute("id");
                        xa.Value = appID;
                        applicationNode.Attributes.Append(xa);
                    }
                    //
                    //selecting or adding the language node
                    //
                    if (applicationNode.HasChildNodes)
                    {
                        // Scans only the direct children of the application node for a product
                        // whose language attribute equals msiLanguage. The try/finally advances to
                        // the next sibling on every path, including the break.
                        child = applicationNode.FirstChild;
                        while (child != null)
                        {
                            try
                            {
                                xa = child.Attributes["language"];
                                if (xa != null)
                                {
                                    languageCode = xa.Value;
                                    // The attribute is parsed as a decimal integer: for example,
                                    // "1033" matches when msiLanguage is 1033. A non-numeric value
                                    // makes Convert.ToInt32 throw a FormatException, and nothing
                                    // in this method catches it. The exception therefore leaves
                                    // the method before anything is saved.
                                    if (!String.IsNullOrEmpty(languageCode) && (Convert.ToInt32(languageCode) == msiLanguage))
                                    {
                                        productNode = child;
                                        break;
                                    }
                                }
                            }
                            finally { child = child.NextSibling; }
                        }
                    }
                    
                    if (productNode != null)
                    {
                        //selecting or deleting the version node
                        if (productNode.HasChildNodes)
                        {
                            child = productNode.FirstChild;
                            while (child != null)
                            {
                                try
                                {
                                    xa = child.Attributes["name"];
                                    if (xa != null)
                                    {
                                        // Takes the first child whose name attribute matches
                                        // msiVersion according to Utilities.CompareOBDELIXStrings.
                                        // Any later children with the same name are not visited.
                                        if (Utilities.CompareOBDELIXStrings(xa.Value, msiVersion))
                                        {
                                            versionNode = child;
                                            break;
                                        }
                                    }
                                }
                                finally { child = child.NextSibling; }
                            }
                            
                            if (versionNode != null)
                            {
                                // The matched version entry is deleted and rebuilt below.
                                // Publishing the same version again therefore replaces its entry
                                // instead of adding a second one.
                                productNode.RemoveChild(versionNode);
                                versionNode = null;
                            }
                        }
                    }
                    else
                    {
                        //creating the language node
                        productNode = xd.CreateElement("product");
                        xa = xd.CreateAttribute("language");
                        // Stored as the decimal string of msiLanguage, which is the same form the
                        // Convert.ToInt32 lookup above parses on the next run.
                        xa.Value = msiLanguage.ToString();
                        productNode.Attributes.Append(xa);
                        applicationNode.AppendChild(productNode);
                    }
                    
                    // This is always true at this point, because productNode is either found above
                    // or created in the else branch.
                    if (productNode != null)
                    {
                        //recreating the version node
                        versionNode = xd.CreateElement("version");
                        xa = xd.CreateAttribute("name");
                        xa.Value = msiVersion;
                        versionNode.Attributes.Append(xa);
                        xa = xd.CreateAttribute("enabled");
                        xa.Value = (msiPreferences.enableVersion) ? "true" : "false";
                        versionNode.Attributes.Append(xa);
                        xa = xd.CreateAttribute("installationUrl");
                        xa.Value = installationUrl;
                        versionNode.Attributes.Append(xa);
                        xa = xd.CreateAttribute("productCode");
                        // Taken directly from the product code text box, trimmed; an empty box
                        // yields an empty attribute.
                        xa.Value = msiProductCodeText.Text.Trim();
                        versionNode.Attributes.Append(xa);
                        xa = xd.CreateAttribute("component");
                        xa.Value = componentId;
                        versionNode.Attributes.Append(xa);
                        xa = xd.CreateAttribute("languages");
                        // Only spaces are removed: for example, "1033, 1049" becomes "1033,1049".
                        xa.Value = msiLanguagesText.Replace(" ", string.Empty);
                        versionNode.Attributes.Append(xa);
                        xa = xd.CreateAttribute("updateType");
                        // The first rule that applies wins. A non-empty web page preference gives
                        // webPage; otherwise, needing prerequisites gives bootstrapper; otherwise
                        // the value is directLink.
                        if (!String.IsNullOrEmpty(msiPreferences.webPage))
                        {
                            xa.Value = "webPage";
                        }
                        else if (IsPrerequisitesNeeded())
                        {
                            xa.Value = "bootstrapper";
                        }
                        else
                        {
                            xa.Value = "directLink";
                        }
                        versionNode.Attributes.Append(xa);
                        xa = xd.CreateAttribute("edition");
                        xa.Value = msiEditionCmb.Text.Trim();
                        versionNode.Attributes.Append(xa);
                        xa = xd.CreateAttribute("scope");
                        // The elevation flag chooses between a per-machine and a per-user install
                        // scope.
                        xa.Value = (elevation) ? "perMachine" : "perUser";
                        versionNode.Attributes.Append(xa);
                        
                        productNode.AppendChild(versionNode);
                        //
                        XmlElement element;
                        XmlElement filesNode = xd.CreateElement("files");
                        //input exe file info
                        string md5 = Crypto.GetMD5FileHash(downloaderPath);
                        xa = xd.CreateAttribute("msi");
                        // Stores the MSI's base name without folder or extension: "C:\out\App.msi"
                        // gives "App".
                        xa.Value = Path.GetFileNameWithoutExtension(msiPath);
                        filesNode.Attributes.Append(xa);
                        if (!String.IsNullOrEmpty(this.customActionFilePath))
                        {
                            xa = xd.CreateAttribute("customActionAssembly");
                            xa.Value = Path.GetFileNameWithoutExtension(this.customActionFilePath);
                            filesNode.Attributes.Append(xa);
                        }
                        if (!String.IsNullOrEmpty(this.customActionClassName))
                        {
                            xa = xd.CreateAttribute("customActionClass");
                            xa.Value = this.customActionClassName;
                            filesNode.Attributes.Append(xa);
                        }

                        // Hash attributes on the files element and on each file element are
                        // written only when hash checking is enabled. The size attribute is always
                        // written.
                        if (msiPreferences.enableHashChecking)
                        {
                            xa = xd.CreateAttribute("hash");
                            xa.Value = md5;
                            filesNode.Attributes.Append(xa);
                        }
                        versionNode.AppendChild(filesNode);
                        
                        
                        // The MSI entry stores just the file name, while the other groups below
                        // store a path prefixed with their folder name.
                        string msiFileRelativePathShort = Path.GetFileName(msiPath);
                        
                        md5 = Crypto.GetMD5FileHash(msiPath);
                        element = xd.CreateElement("file");
                        if (msiPreferences.enableHashChecking)
                        {
                            xa = xd.CreateAttribute("hash");
                            xa.Value = md5;
                            element.Attributes.Append(xa);
                        }
                        xa = xd.CreateAttribute("size");
                        // Size is the file length in bytes. FileInfo.Length throws if the file
                        // does not exist, which also applies to every item path below.
                        xa.Value = new FileInfo(msiPath).Length.ToString();
                        element.Attributes.Append(xa);
                        element.AppendChild(xd.CreateTextNode(msiFileRelativePathShort));
                        filesNode.AppendChild(element);
                        result.Add(msiFileRelativePathShort);
                        
                        if (customActionFiles.Count > 0)
                        {
                            // SortedList enumerates keys in sorted order, so within each group the
                            // file elements appear sorted by key.
                            foreach (string key in customActionFiles.Keys)
                            {
                                string itemFilePath = (string)customActionFiles[key];
                                md5 = Crypto.GetMD5FileHash(itemFilePath);
                                element = xd.CreateElement("file");
                                xa = xd.CreateAttribute("action");
                                xa.Value = "true";
                                element.Attributes.Append(xa);
                                if (msiPreferences.enableHashChecking)
                                {
                                    xa = xd.CreateAttribute("hash");
                                    xa.Value = md5;
                                    element.Attributes.Append(xa);
                                }
                                xa = xd.CreateAttribute("size");
                                xa.Value = new FileInfo(itemFilePath).Length.ToString();
                                element.Attributes.Append(xa);
                                // The key is combined under "actions": key "sub\a.dll" is written
                                // as "actions\sub\a.dll", while the result list receives only
                                // "a.dll".
                                element.AppendChild(xd.CreateTextNode(Path.Combine("actions", key)));
                                filesNode.AppendChild(element);
                                result.Add(Path.GetFileName(key));
                            }
                        }
                        
                        
                        if (prerequisitesFiles.Count > 0)
                        {
                            foreach (string key in prerequisitesFiles.Keys)
                            {
                                string itemFilePath = (string)prerequisitesFiles[key];
                                md5 = Crypto.GetMD5FileHash(itemFilePath);
                                element = xd.CreateElement("file");
                                xa = xd.CreateAttribute("prerequisite");
                                xa.Value = "true";
                                element.Attributes.Append(xa);
                                if (msiPreferences.enableHashChecking)
                                {
                                    xa = xd.CreateAttribute("hash");
                                    xa.Value = md5;
                                    element.Attributes.Append(xa);
                                }
                                xa = xd.CreateAttribute("size");
                                xa.Value = new FileInfo(itemFilePath).Length.ToString();
                                element.Attributes.Append(xa);
                                // For a key such as "en-US\setup.exe", the first
                                // backslash-separated segment is treated as a culture name. A key
                                // with no backslash gets no language attribute.
                                string[] keys = key.Split('\\');
                                if (keys.Length > 1)
                                {
                                    CultureInfo ci = null;
                                    try
                                    {
                                        // A segment that is not a known culture makes the lookup
                                        // throw. The catch leaves ci null, so no language
                                        // attribute is added. For example, "en-US" yields LCID
                                        // 1033 and "common" yields nothing.
                                        ci = CultureInfo.GetCultureInfo(keys[0]);
                                    }
                                    catch (Exception) { }
                                    if (ci != null)
                                    {
                                        xa = xd.CreateAttribute("language");
                                        xa.Value = ci.LCID.ToString();
                                        element.Attributes.Append(xa);
                                    }
                                    
                                }
                                // Prerequisite entries keep their full key under "prerequisites",
                                // which includes the culture folder when there is one.
                                element.AppendChild(xd.CreateTextNode(Path.Combine("prerequisites", key)));
                                filesNode.AppendChild(element);
                                result.Add(Path.GetFileName(key));
                            }
                        }
                        
                        if (updaterFiles.Count > 0)
                        {
                            foreach (string key in updaterFiles.Keys)
                            {
                                string itemFilePath = (string)updaterFiles[key];
                                md5 = Crypto.GetMD5FileHash(itemFilePath);
                                element = xd.CreateElement("file");
                                xa = xd.CreateAttribute("updater");
                                xa.Value = "true";
                                element.Attributes.Append(xa);
                                if (msiPreferences.enableHashChecking)
                                {
                                    xa = xd.CreateAttribute("hash");
                                    xa.Value = md5;
                                    element.Attributes.Append(xa);
                                }
                                xa = xd.CreateAttribute("size");
                                xa.Value = new FileInfo(itemFilePath).Length.ToString();
                                element.Attributes.Append(xa);
                                // Updater files go under the "updater" folder. As with the other
                                // groups, only the last path segment is added to the result list.
                                element.AppendChild(xd.CreateTextNode(Path.Combine("updater", key)));
                                
                                filesNode.AppendChild(element);
                                result.Add(Path.GetFileName(key));
                            }
                        }
                        
                        //preferences
                        XmlElement preferencesNode = xd.CreateElement("preferences");
                        // The preferences element is appended after the files element, so it
                        // follows the files list inside the version node.
                        versionNode.AppendChild(preferencesNode);
                        element = xd.CreateElement("showInstallUI");
                        element.AppendChild(xd.CreateTextNode((msiPreferences.showInstallUI) ? "true" : "false"));
                        preferencesNode.AppendChild(element);
                        
                        element = xd.CreateElement("showUninstallUI");
                        element.AppendChild(xd.CreateTextNode((msiPreferences.showUninstallUI) ? "true" : "false"));
                        preferencesNode.AppendChild(element);
                        
                        
                        element = xd.CreateElement("webPage");
                        // The web page value is trimmed here; the same untrimmed value decided the
                        // updateType above.
                        element.AppendChild(xd.CreateTextNode(msiPreferences.webPage.Trim()));
                        preferencesNode.AppendChild(element);
                        
                        element = xd.CreateElement("showDownloaderWindow");
                        element.AppendChild(xd.CreateTextNode((msiPreferences.showDownloaderWindow) ? "true" : "false"));
                        preferencesNode.AppendChild(element);
                        

                        
                        element = xd.CreateElement("showRunningApplicationsWarning");
                        element.AppendChild(xd.CreateTextNode((msiPreferences.showRunningApplicationsWarning) ? "true" : "false"));
                        preferencesNode.AppendChild(element);

                        
                        element = xd.CreateElement("supportedEditions");
                        element.AppendChild(xd.CreateTextNode(msiPreferences.supportedEditions.Trim()));
                        preferencesNode.AppendChild(element);
                        // The two custom-action loading flags are written only when there are
                        // custom action files, so a version without them has no such elements.
                        if (customActionFiles.Count > 0)
                        {
                            element = xd.CreateElement("loadCAInDownloader");
                            element.AppendChild(xd.CreateTextNode((msiCAUseForDownloader) ? "true" : "false"));
                            preferencesNode.AppendChild(element);
                            element = xd.CreateElement("loadCAInUpdater");
                            element.AppendChild(xd.CreateTextNode((msiCAUseForAutomaticUpdates) ? "true" : "false"));
                            preferencesNode.AppendChild(element);
                        }

                        element = xd.CreateElement("enableAutomaticUpdates");
                        element.AppendChild(xd.CreateTextNode((msiPreferences.auEnable) ? "true" : "false"));
                        preferencesNode.AppendChild(element);
                    }
                    
                    //save document
                    try
                    {
                        // Overwrites versionInfoPath as indented UTF-8 only after the whole DOM
                        // has been edited. An exception thrown earlier leaves the original file
                        // unchanged.
                        xtw = new XmlTextWriter(versionInfoPath, Encoding.UTF8);
                        xtw.Formatting = System.Xml.Formatting.Indented;
                        xd.WriteTo(xtw);
                        xtw.Flush();
                        
                    }
                    finally
                    {
                        if (xtw != null)
                        {
                            xtw.Close();
                        }
                    }
                    
                    
                }
                
                
            }
            finally
            {
                if (xr != null)
                {
                    xr.Close();
                }
            }
            
            // The list is empty when the single-application condition failed, because no file
            // entries were added.
            return result;
        }
        #endregion
        #endregion
        #region Utilities
        /// <summary>
        /// Compares two strings ordinally, ignoring case, and treats null and empty as equal. For
        /// example, (null, "") and ("abc", "ABC") return true, while ("abc", "") and ("ab", "abc")
        /// return false.
        /// </summary>
        bool EqualsIgnoreCase(string s1, string s2)
        {
            if (String.IsNullOrEmpty(s1) && String.IsNullOrEmpty(s2))
            {
                return true;
            }
            if (String.IsNullOrEmpty(s1) || String.IsNullOrEmpty(s2))
            {
                return false;
            }
            // Once the lengths are known to match, comparing s2.Length characters covers both
            // strings completely. The ordinal comparison ignores culture-specific casing rules.
            if (s2.Length != s1.Length)
            {
                return false;
            }
            return (String.Compare(s1, 0, s2, 0, s2.Length, StringComparison.OrdinalIgnoreCase) == 0);
        }
        
        #endregion
        #region msi state
        /// <summary>
        /// Recomputes the Enabled state of the MSI tab's publish, preferences, prerequisites,
        /// custom actions, install and uninstall buttons and its edition and version combo boxes.
        /// It works only from the current text values, so it can be rerun after any input changes.
        /// The blocks run in order, and a later block can override an earlier one.
        /// </summary>
        private void MsiCheckState()
        {
            //general state
            if (!String.IsNullOrEmpty(this.msiPathText.Text) &&
                !String.IsNullOrEmpty(this.msiPublishingLocationText.Text) &&
                !String.IsNullOrEmpty(this.msiLanguagesText) &&
                !String.IsNullOrEmpty(this.msiProductNameText.Text) &&
                !String.IsNullOrEmpty(this.msiCertFileText.Text)
            )
            {
                this.msiPublishButton.Enabled = true;
                this.msiPreferencesButton.Enabled = true;
                this.msiPrerequisitesButton.Enabled = true;
                this.msiCustomActionsButton.Enabled = true;
                this.msiEditionCmb.Enabled = true;
                this.msiVersionCmb.Enabled = true;
            }
            else
            {
                this.msiPublishButton.Enabled = false;
                this.msiPreferencesButton.Enabled = false;
                this.msiPrerequisitesButton.Enabled = false;
                this.msiCustomActionsButton.Enabled = false;
                this.msiEditionCmb.Enabled = false;
                this.msiVersionCmb.Enabled = false;
            }
            //unpublish state
            if (!String.IsNullOrEmpty(this.msiVersionCmb.Text))
            {
                this.msiPreferencesButton.Enabled = true;
                this.msiPrerequisitesButton.Enabled = true;
                this.msiCustomActionsButton.Enabled = true;
                this.msiEditionCmb.Enabled = true;
                this.msiVersionCmb.Enabled = true;
            }
            //install state
            if ((!String.IsNullOrEmpty(this.msiPublishingLocationText.Text) || !String.IsNullOrEmpty(this.msiUrlText.Text)) &&
                (!String.IsNullOrEmpty(this.msiVersionCmb.Text))
            )
            {
                this.msiInstallButton.Enabled = true;
            }
            else
            {
                this.msiInstallButton.Enabled = false;
            }
            
            // Uninstall depends only on the product code text, independently of every other field.
            if (!String.IsNullOrEmpty(this.msiProductCodeText.Text))
            {
                msiUninstallButton.Enabled = true;
            }
            else
            {
                msiUninstallButton.Enabled = false;
            }
        }
        #endregion
        #region Resource Helpers
        /// <summary>
        /// Reads the named object from the resource set called resource in this form's assembly,
        /// casts it to a byte array and writes it to fileName.
        /// </summary>
        private void ExtractResource(string resource, string name, string fileName)
        {
            ResourceManager rm = new ResourceManager(resource, typeof(WebPublicationForm).Assembly);
            byte[] resourceData = (byte[])rm.GetObject(name);
            FileStream dest = null;
            try
            {
                // FileMode.Create creates the file or truncates an existing one, so the bytes
                // replace any previous content.
                dest = new FileStream(fileName, FileMode.Create);
                dest.Write(resourceData, 0, resourceData.Length);
            }
            finally
            {
                if (dest != null)
                {
                    dest.Close();
                }
            }
        }
        #endregion
        #region External Process Helpers
        /// <summary>
        /// Runs exeFile with commandLine in a hidden window with no shell, using the executable's
        /// folder as the working directory, and blocks until the process exits. It returns normally
        /// only for exit code 0.
        /// </summary>
        private void ProcessFile(string exeFile, string commandLine)
        {
            Process process = null;
            try
            {
                process = new Process();
                process.StartInfo.FileName = exeFile;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(exeFile);
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.Arguments = commandLine;
                process.StartInfo.CreateNoWindow = true;
                // Only standard error is redirected; standard output is not captured.
                process.StartInfo.RedirectStandardError = true;
                process.Start();
                string stdErr = String.Empty;
                try
                {
                    // Standard error is read to the end before WaitForExit. If the child filled
                    // the pipe buffer while the parent waited, both processes would block. A
                    // failed read is ignored and leaves stdErr empty.
                    stdErr = process.StandardError.ReadToEnd();
                }
                catch (Exception) { }
                
                process.WaitForExit();
                
                // On a nonzero exit code, text written to standard error becomes the exception
                // message. Only when stderr is blank does the method fall back to a Win32Exception
                // built from the exit code, whose message is the system text for that code.
                if (process.ExitCode != 0)
                {
                    var errCode = process.ExitCode;
                    string error = String.Empty;
                    try
                    {
                        error = stdErr;
                    }
                    catch (Exception) { }
                    error = error.Trim();
                    if (!String.IsNullOrEmpty(error))
                    {
                        throw new InvalidOperationException(error);
                    }
                    throw new Win32Exception(errCode);
                }
            }
            finally
            {
                if (process != null)
                {
                    // Close releases the resources tied to the process and Dispose then releases
                    // the component. Both run even when an exception was thrown above.
                    process.Close();
                    process.Dispose();
                }
            }
        }
        #endregion
        #region Config settings Helpers

        /// <summary>
        /// Edits a .NET config file in place: it adjusts the startup element's runtime settings and
        /// appends appSettings entries. The file is rewritten only when something was flagged as
        /// changed. Missing or unreadable files are skipped silently.
        /// </summary>
        private void ProcessConfig(string filePath, bool supportV2, bool supportV4, bool useLegacyV2 = false, bool useRequiredRuntime = true, Dictionary<string, string> appSettings = null)
        {
            XmlTextReader xr = null;
            XmlTextWriter xtw = null;
            try
            {
                XmlDocument xd = new XmlDocument();
                try
                {
                    xr = new XmlTextReader(filePath);
                    xr.XmlResolver = null;
                    // External references are not resolved. A load failure is swallowed, which
                    // leaves xd empty, so the configuration lookup below returns null and nothing
                    // is written.
                    xd.Load(xr);
                }
                catch (Exception)
                {
                    if (xr != null)
                    {
                        xr.Close();
                        xr = null;
                    }
                }
                finally
                {
                    if (xr != null)
                    {
                        xr.Close();
                    }
                }

                bool atLeastOneChange = false;

                // The indexer looks only at the document's top-level child named "configuration",
                // not at deeper elements.
                var configuration = xd["configuration"];
                if (configuration != null)
                {
                    XmlElement startup = configuration["startup"];
                    if (startup != null)
                    {
                        // The legacy activation policy attribute is removed when useLegacyV2 is
                        // false. Passing true keeps an existing attribute but never adds one.
                        if (!useLegacyV2)
                        {
                            XmlAttribute useLegacyV2RuntimeActivationPolicy = startup.Attributes["useLegacyV2RuntimeActivationPolicy"];
                            if (useLegacyV2RuntimeActivationPolicy != null)
                            {
                                startup.Attributes.Remove(useLegacyV2RuntimeActivationPolicy);
                            }
                        }

                        if (useRequiredRuntime)
                        {
                            // When required runtime is kept, only its imageVersion attribute is
                            // stripped; otherwise the whole requiredRuntime element is removed.
                            XmlElement requiredRuntime = startup["requiredRuntime"];
                            if (requiredRuntime != null)
                            {
                                XmlAttribute imageVersionAttr = requiredRuntime.Attributes["imageVersion"];
                                if (imageVersionAttr != null)
                                {
                                    requiredRuntime.Attributes.Remove(imageVersionAttr);
                                }
                            }
                        }
                        else
                        {
                            XmlElement requiredRuntime = startup["requiredRuntime"];
                            if (requiredRuntime != null)
                            {
                                startup.RemoveChild(requiredRuntime);
                            }
                        }

                        if (supportV4)
                        {
                            // New supportedRuntime elements are appended after the existing
                            // children, and existing supportedRuntime elements are not removed.
                            // Calling again with the same flags adds another copy. When both flags
                            // are true, the v4.0 entry comes before the v2.0.50727 entry.
                            XmlElement xe = xd.CreateElement("supportedRuntime");
                            var xa = xd.CreateAttribute("version");
                            xa.Value = "v4.0";
                            xe.Attributes.Append(xa);
                            startup.AppendChild(xe);
                        }


                        if (supportV2)
                        {
                            XmlElement xe = xd.CreateElement("supportedRuntime");
                            var xa = xd.CreateAttribute("version");
                            xa.Value = "v2.0.50727";
                            xe.Attributes.Append(xa);
                            startup.AppendChild(xe);
                        }

                        // Set whenever a startup element exists, even if no flag changed it, so
                        // such a file is always rewritten.
                        atLeastOneChange = true;
                    }


                    // A missing appSettings element is created under configuration. A file without
                    // a configuration root never gets one.
                    if (appSettings != null && appSettings.Count > 0)
                    {
                        var AppSettingsNode = configuration["appSettings"];
                        if (AppSettingsNode == null)
                        {
                            AppSettingsNode = xd.CreateElement("appSettings");
                            configuration.AppendChild(AppSettingsNode);
                        }

                        // Each pair is appended as a new add element without checking existing
                        // keys. A key already present in the file ends up listed twice.
                        foreach (var item in appSettings)
                        {
                            XmlElement EntryNode = xd.CreateElement("add");
                            XmlAttribute keyAttr = xd.CreateAttribute("key");
                            keyAttr.Value = item.Key;
                            EntryNode.Attributes.Append(keyAttr);
                            keyAttr = xd.CreateAttribute("value");
                            keyAttr.Value = item.Value;
                            EntryNode.Attributes.Append(keyAttr);

                            AppSettingsNode.AppendChild(EntryNode);
                        }

                        atLeastOneChange = true;
                    }
                }

                //save document
                if (atLeastOneChange)
                {
                    // Writes the edited DOM back over filePath as indented UTF-8.
                    try
                    {
                        xtw = new XmlTextWriter(filePath, Encoding.UTF8);
                        xtw.Formatting = System.Xml.Formatting.Indented;
                        xd.WriteTo(xtw);
                        xtw.Flush();
                    }
                    finally
                    {
                        if (xtw != null)
                        {
                            xtw.Close();
                        }
                    }
                }
            }
            finally
            {
                if (xr != null)
                {
                    xr.Close();
                }
            }
        }
        #endregion
        #region Security Helpers
        /// <summary>
        /// Checks the specifed certificate.
        /// It is impossible to use this certificate if the function returns false.
        /// Throw an appropriate exception if the certificate is not available for signing.
        /// </summary>
        /// <param name="cert">x509 certificate</param>
        /// <param name="hashOrPath">searching criteria</param>
        /// <returns>true if the certificate is available for signing</returns>
        private bool ValidateCertificate(X509Certificate2 cert, string hashOrPath)
        {
            if (!Signer.CanSignWith(cert))
            {
                throw new ApplicationException(String.Format("This certificate cannot be used for signing - '{0}'", hashOrPath));
            }
            if (!Signer.HasPrivateKey(cert))
            {
                throw new ApplicationException(String.Format("This certificate does not contain a private key - '{0}'", hashOrPath));
            }
            // Certificates whose key lives in a CNG provider are rejected; only CSP-based keys
            // pass. The method therefore either throws one of three exceptions or returns true,
            // and it never returns false.
            if (cert.HasCngKey())
            {
                throw new CryptographicException("Only certificates using CSP Storage Provider are supported. ");
            }

            return true;
        }

        /// <summary>
        /// Creates a new RSA key in the key container named by parameters and self-signs a
        /// code-signing certificate with it. It returns the certificate exported as PFX bytes, then
        /// deletes the container. The caller's CspParameters object is modified: its ProviderName
        /// is replaced with the machine's default RSA full provider when that lookup succeeds.
        /// </summary>
        private unsafe byte[] CreateCertificate(CspParameters parameters)
        {
            bool success;
            SafeCertContextHandle pCertContext = SafeCertContextHandle.InvalidHandle;
            SafeCryptProvHandle phProv = SafeCryptProvHandle.InvalidHandle;
            uint acquireCFlags = 0;
            // The machine key set flag is added only when the CSP flags ask for the machine store;
            // it is reused for every acquire call below.
            if ((parameters.Flags & CspProviderFlags.UseMachineKeyStore) != 0)
                acquireCFlags |= CAPISafe.CRYPT_MACHINE_KEYSET;
            UInt32 pcbNameLen = 0;
            // The first call passes a null buffer to get the required name length in pcbNameLen.
            // The second call fills a buffer one character larger.
            success = CAPISafe.CryptGetDefaultProvider(CAPI.PROV_RSA_FULL, IntPtr.Zero, CAPI.CRYPT_MACHINE_DEFAULT, null, ref pcbNameLen);
            if (success)
            {
                StringBuilder sb = new StringBuilder();
                sb.Capacity = (int)pcbNameLen + 1;
                success = CAPISafe.CryptGetDefaultProvider(CAPI.PROV_RSA_FULL, IntPtr.Zero, CAPI.CRYPT_MACHINE_DEFAULT, sb, ref pcbNameLen);
                // The default provider name overwrites whatever provider the caller set in
                // parameters.
                parameters.ProviderName = sb.ToString();
            }
            if (success)
            {
                // First tries to open an existing container. If that fails, or the
                // default-provider lookup failed, the next call tries to create a new key set with
                // the same names.
                success = CAPI.CryptAcquireContext(ref phProv, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, acquireCFlags);
            }
            if (!success)
            {
                success = CAPI.CryptAcquireContext(ref phProv, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, acquireCFlags | CAPISafe.CRYPT_NEWKEYSET);
            }
            if (!success)
            {
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }

            SafeCryptProvHandle hKey = SafeCryptProvHandle.InvalidHandle;
            // The key pair is generated as exportable so the PFX export below can include the
            // private key. The key type comes from parameters.KeyNumber.
            success = CAPISafe.CryptGenKey(phProv, (uint)parameters.KeyNumber, CAPI.CRYPT_EXPORTABLE, ref hKey);
            if (!success)
            {
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }
            // Only the key handle is released here; the key itself stays in the container and is
            // used for self-signing.
            CAPISafe.CryptDestroyKey(hKey);

            // Key provider info links the new certificate to the container and provider, so the
            // certificate carries a reference to its private key. It is copied into LocalAlloc
            // memory because the native call takes a pointer.
            CAPIBase.CRYPT_KEY_PROV_INFO cryptKeyProvInfo = new CAPIBase.CRYPT_KEY_PROV_INFO();
            cryptKeyProvInfo.pwszProvName = parameters.ProviderName;
            cryptKeyProvInfo.pwszContainerName = parameters.KeyContainerName;
            cryptKeyProvInfo.dwProvType = (uint)parameters.ProviderType;
            cryptKeyProvInfo.dwKeySpec = (uint)parameters.KeyNumber;
            cryptKeyProvInfo.dwFlags = ((parameters.Flags & CspProviderFlags.UseMachineKeyStore) == CspProviderFlags.UseMachineKeyStore) ? CAPI.CRYPT_MACHINE_KEYSET : 0;
            SafeLocalAllocHandle pCryptKeyProvInfo = CAPI.LocalAlloc(CAPI.LMEM_FIXED | CAPI.LMEM_ZEROINIT, (uint)Marshal.SizeOf(typeof(CAPIBase.CRYPT_KEY_PROV_INFO)));
            Marshal.StructureToPtr(cryptKeyProvInfo, pCryptKeyProvInfo.DangerousGetHandle(), false);

            CAPIBase.CRYPT_ALGORITHM_IDENTIFIER cryptAlgorithm = new CAPIBase.CRYPT_ALGORITHM_IDENTIFIER();
            // The self-signature uses the SHA-256 with RSA algorithm identifier.
            cryptAlgorithm.pszObjId = CAPI.szOID_RSA_SHA256RSA;
            SafeLocalAllocHandle pSignatureAlgorithm = CAPI.LocalAlloc(CAPI.LMEM_FIXED | CAPI.LMEM_ZEROINIT, (uint)Marshal.SizeOf(typeof(CAPIBase.CRYPT_ALGORITHM_IDENTIFIER)));
            Marshal.StructureToPtr(cryptAlgorithm, pSignatureAlgorithm.DangerousGetHandle(), false);

            Oid oidCodeSigning = new Oid("1.3.6.1.5.5.7.3.3");
            // A single enhanced key usage extension with the code-signing purpose, marked
            // non-critical.
            X509EnhancedKeyUsageExtension ekUsages = new X509EnhancedKeyUsageExtension(new OidCollection() { oidCodeSigning }, false);

            CAPIBase.CERT_EXTENSION extension = new CAPIBase.CERT_EXTENSION();
            extension.fCritical = ekUsages.Critical;
            extension.pszObjId = CAPI.szOID_ENHANCED_KEY_USAGE;
            extension.Value.cbData = (uint)ekUsages.RawData.Length;
            // The extension's DER bytes, the extension struct and the extensions list each get
            // their own unmanaged block. The list points to the struct and the struct points to
            // the bytes, so all three must stay allocated until the native call returns.
            extension.Value.pbData = Marshal.AllocHGlobal(ekUsages.RawData.Length);
            Marshal.Copy(ekUsages.RawData, 0, extension.Value.pbData, ekUsages.RawData.Length);
            CAPIBase.CERT_EXTENSIONS exts = new CAPIBase.CERT_EXTENSIONS();
            exts.cExtensions = 1;
            IntPtr extBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.CERT_EXTENSION)));
            Marshal.StructureToPtr(extension, extBuffer, false);
            exts.rgExtension = extBuffer;
            IntPtr extensions = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.CERT_EXTENSIONS)));
            Marshal.StructureToPtr(exts, extensions, false);

            // Only year, month and day are set, giving a fixed expiry. The time-of-day fields stay
            // zero. The start time is passed as IntPtr.Zero below, so the API uses the current
            // system time.
            CAPIBase.SYSTEMTIME systime = new CAPIBase.SYSTEMTIME();
            systime.wYear = 2039;
            systime.wMonth = 1;
            systime.wDay = 2;

            IntPtr endTime = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.SYSTEMTIME)));
            Marshal.StructureToPtr(systime, endTime, false);

            // The subject is built from the container name: container "abc" gives a subject of
            // CN=abc.
            X500DistinguishedName cnname = new X500DistinguishedName("cn=" + parameters.KeyContainerName);

            // Pin X500DistinguishedName rawdata and use as native pointer.
            fixed (byte* pbCnname = cnname.RawData)
            {
                // The name bytes are pinned only inside this fixed block, so the blob pointing at
                // them is valid only for the native call made here.
                CAPIBase.CRYPTOAPI_BLOB nameblob = new CAPIBase.CRYPTOAPI_BLOB();
                nameblob.cbData = (uint)cnname.RawData.Length;
                nameblob.pbData = new IntPtr(pbCnname);
                // sign the certificate with its own key
                pCertContext = CAPIUnsafe.CertCreateSelfSignCertificate(phProv, new IntPtr(&nameblob), 0, pCryptKeyProvInfo.DangerousGetHandle(), pSignatureAlgorithm.DangerousGetHandle(), IntPtr.Zero, endTime, extensions);
            }

            // The unmanaged blocks are released once the certificate context exists; the context
            // holds its own encoded copy.
            Marshal.FreeHGlobal(endTime);
            Marshal.FreeHGlobal(extensions);
            Marshal.FreeHGlobal(extBuffer);
            Marshal.FreeHGlobal(extension.Value.pbData);
            Marshal.DestroyStructure(pCryptKeyProvInfo.DangerousGetHandle(), typeof(CAPIBase.CRYPT_KEY_PROV_INFO));
            pCryptKeyProvInfo.Dispose();
            Marshal.DestroyStructure(pSignatureAlgorithm.DangerousGetHandle(), typeof(CAPIBase.CRYPT_ALGORITHM_IDENTIFIER));
            pSignatureAlgorithm.Dispose();

            // A null or invalid context means the self-signing call failed, and the last Win32
            // error is turned into the exception.
            if (pCertContext == null || pCertContext.IsInvalid)
            {
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }

            X509Certificate2 certificate = new X509Certificate2(pCertContext.DangerousGetHandle());
            // The certificate is exported as PFX with no password, and the private key is taken
            // from the still-existing container. This must happen before the container is deleted
            // below.
            byte[] assert = new X509Certificate2Collection(certificate).Export(X509ContentType.Pfx);
            pCertContext.Dispose();

            // Deletes the key container. After this the private key exists only inside the
            // returned PFX bytes.
            if (!CAPI.CryptAcquireContext(ref phProv, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, acquireCFlags | CAPISafe.CRYPT_DELETEKEYSET))
            {
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }
            return assert;
        }

        #endregion

        /// <summary>
        /// Writes data to filePath, creating the file or truncating an existing one, and flushes
        /// before the stream is closed.
        /// </summary>
        private static void SaveBinaryFile(string filePath, byte[] data)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                fs.Write(data, 0, data.Length);
                fs.Flush();
            }
        }
        #region UI Helpers
        /// <summary>
        /// Turns the supportedApps bit flags into a semicolon-separated list of application names
        /// in a fixed order. For example, the Excel and Outlook bits give "Excel;Outlook", and no
        /// bits set gives an empty string.
        /// </summary>
        private string ComposeSupportedApplicationString()
        {
            string result = string.Empty;
            //Check for each application
            if ((this.supportedApps & (int)VisualInspectorApplicationConst.Excel) == (int)VisualInspectorApplicationConst.Excel)
            {
                result += "Excel";
            }
            if ((this.supportedApps & (int)VisualInspectorApplicationConst.Word) == (int)VisualInspectorApplicationConst.Word)
            {
                if (!String.IsNullOrEmpty(result))
                {
                    result += ";";
                }
                result += "Word";
            }
            if ((this.supportedApps & (int)VisualInspectorApplicationConst.Outlook) == (int)VisualInspectorApplicationConst.Outlook)
            {
                if (!String.IsNullOrEmpty(result))
                {
                    result += ";";
                }
                result += "Outlook";
            }
            if ((this.supportedApps & (int)VisualInspectorApplicationConst.PowerPoint) == (int)VisualInspectorApplicationConst.PowerPoint)
            {
                if (!String.IsNullOrEmpty(result))
                {
                    result += ";";
                }
                result += "PowerPoint";
            }
            if ((this.supportedApps & (int)VisualInspectorApplicationConst.Access) == (int)VisualInspectorApplicationConst.Access)
            {
                if (!String.IsNullOrEmpty(result))
                {
                    result += ";";
                }
                result += "Access";
            }
            if ((this.supportedApps & (int)VisualInspectorApplicationConst.Project) == (int)VisualInspectorApplicationConst.Project)
            {
                if (!String.IsNullOrEmpty(result))
                {
                    result += ";";
                }
                result += "Project";
            }
            if ((this.supportedApps & (int)VisualInspectorApplicationConst.FrontPage) == (int)VisualInspectorApplicationConst.FrontPage)
            {
                if (!String.IsNullOrEmpty(result))
                {
                    result += ";";
                }
                result += "FrontPage";
            }
            if ((this.supportedApps & (int)VisualInspectorApplicationConst.MapPoint) == (int)VisualInspectorApplicationConst.MapPoint)
            {
                if (!String.IsNullOrEmpty(result))
                {
                    result += ";";
                }
                result += "MapPoint";
            }
            if ((this.supportedApps & (int)VisualInspectorApplicationConst.Visio) == (int)VisualInspectorApplicationConst.Visio)
            {
                if (!String.IsNullOrEmpty(result))
                {
                    result += ";";
                }
                result += "Visio";
            }
            if ((this.supportedApps & (int)VisualInspectorApplicationConst.Publisher) == (int)VisualInspectorApplicationConst.Publisher)
            {
                if (!String.IsNullOrEmpty(result))
                {
                    result += ";";
                }
                result += "Publisher";
            }
            if ((this.supportedApps & (int)VisualInspectorApplicationConst.InfoPath) == (int)VisualInspectorApplicationConst.InfoPath)
            {
                if (!String.IsNullOrEmpty(result))
                {
                    result += ";";
                }
                result += "InfoPath";
            }
            if ((this.supportedApps & (int)VisualInspectorApplicationConst.InternetExplorer) == (int)VisualInspectorApplicationConst.InternetExplorer)
            {
                if (!String.IsNullOrEmpty(result))
                {
                    result += ";";
                }
                // This is the only entry whose display name contains a space.
                result += "Internet Explorer";
            }
            return result;
        }
        #endregion
    }

}
