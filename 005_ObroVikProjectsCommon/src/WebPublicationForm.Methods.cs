using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The publish form's methods that its pieces call and none of them defines: loading the MSI
    /// file it posts itself, saving the MSI
    /// options, the MSI hash selectors, certificate store, prerequisites, install and uninstall,
    /// the version-info XML skeleton and its format, and the FTP upload of one file.
    /// </summary>
    public partial class WebPublicationForm
    {
        private const string VersionInfoFormat = "2.0";

        /// <summary>
        /// The MSI file that LoadData (or a version change) posts for loading once the form runs:
        /// opened silently from the path in msiPathText.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LOAD_MSI_FILE)
            {
                MsiOpenDatabase(true);
                return;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Saves the ClickOnce options and, once an MSI is loaded, the MSI options of its version.
        /// </summary>
        private void SaveCurrentSettings()
        {
            if (project == null)
                return;
            CreatePublishOptions(Path.Combine(projectLocation, project.Name + ".publish"));
            if (!string.IsNullOrEmpty(msiVersion))
                CreateMSIPublishOptions(Path.Combine(projectLocation, project.Name + msiConfigExtension));
        }

        /// <summary>
        /// Writes the options of the loaded MSI (its version and language) into the MSI options
        /// file, replacing an entry of the same version and language.
        /// </summary>
        private void CreateMSIPublishOptions(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(fileName))
            {
                using (XmlTextReader reader = new XmlTextReader(fileName))
                {
                    reader.XmlResolver = null;
                    doc.Load(reader);
                }
            }
            else
                doc.AppendChild(doc.CreateElement("settings"));

            XmlElement root = doc.DocumentElement;
            root.SetAttribute("activeTab", deploymentTabs.SelectedIndex.ToString());
            root.SetAttribute("lastOpenedMSI", msiPathText.Text.Trim());

            foreach (XmlNode node in root.SelectNodes("application"))
            {
                XmlElement old = (XmlElement)node;
                if (old.GetAttribute("version") == msiVersion && old.GetAttribute("language") == msiLanguage.ToString())
                    root.RemoveChild(old);
            }

            XmlElement application = doc.CreateElement("application");
            application.SetAttribute("version", msiVersion);
            application.SetAttribute("language", msiLanguage.ToString());
            application.SetAttribute("msiLocation", msiPathText.Text.Trim());
            application.SetAttribute("publishingLocation", msiPublishingLocationText.Text.Trim());
            application.SetAttribute("installationUrl", msiUrlText.Text.Trim());
            application.SetAttribute("scope", elevation ? "perMachine" : "perUser");
            if (msiEditionCmb.SelectedIndex >= 0 && msiEditionCmb.Text.Length > 0 && !msiEditionCmb.Text.StartsWith("<"))
                application.SetAttribute("edition", msiEditionCmb.Text);
            application.SetAttribute("customActionLocation", msiCAAssemblyText);
            application.SetAttribute("customActionClassName", msiCAClassNameDropDownText);
            application.SetAttribute("customActionUseForAutomaticUpdates", msiCAUseForAutomaticUpdates ? "true" : "false");
            application.SetAttribute("customActionUseForDownloader", msiCAUseForDownloader ? "true" : "false");
            root.AppendChild(application);
            AddMSIPublishOptions(doc, application);

            using (XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                doc.Save(writer);
            }
        }

        /// <summary>
        /// True when the loader manifest asks for administrator rights (the add-in is installed
        /// per machine).
        /// </summary>
        private bool IsAdminPrivileges(string manifestPath)
        {
            if (!File.Exists(manifestPath))
                return false;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(manifestPath);
            foreach (XmlElement element in doc.GetElementsByTagName("*"))
            {
                string privileges = element.GetAttribute("privileges");
                string level = element.GetAttribute("level");
                if (Utilities.CompareOBDELIXStrings(privileges, "administrator") || Utilities.CompareOBDELIXStrings(level, "requireAdministrator"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The MSI tab's SHA-1/SHA-256 selectors, by the same rules as the ClickOnce tab's.
        /// </summary>
        private void CheckMsiSHASelectorState(bool defaultState)
        {
            lockSHASelectors = true;
            try
            {
                if (!sha256Enabled)
                {
                    msiSHA1.Checked = true;
                    msiSHA256.Checked = false;
                }
                else if (defaultState)
                {
                    msiSHA256.Checked = true;
                    msiSHA1.Checked = appendCertEnabled;
                }
                else if (!appendCertEnabled && msiSHA256.Checked == msiSHA1.Checked)
                {
                    msiSHA1.Checked = false;
                    msiSHA256.Checked = true;
                    certDataChanged = true;
                }
                else if (!msiSHA256.Checked && !msiSHA1.Checked)
                {
                    msiSHA1.Checked = true;
                    msiSHA256.Checked = true;
                    certDataChanged = true;
                }
            }
            finally
            {
                lockSHASelectors = false;
            }
        }

        private void MsiOpenCertStore()
        {
            msiCertFileText.Text = OpenCertStore(msiCertFileText.Text);
        }

        /// <summary>
        /// The user's own prerequisite packages: the prerequisites dialog over the same list.
        /// </summary>
        private void MsiOpenMyPrerequisites()
        {
            MsiOpenPrerequisites();
        }

        private bool IsPrerequisitesNeeded()
        {
            return msiCreatePrerequisites && msiPrerequisitesList.Count > 0;
        }

        /// <summary>
        /// Writes the prerequisites list the setup bootstrapper installs first (prerequisites.xml
        /// in the prerequisites folder): where the packages come from and which ones.
        /// </summary>
        private void GeneratePrerequisites(string prerequisitesDir, string versionUrl, string prerequisitesUrl, string cultureName, string languages, bool multiLanguage)
        {
            Directory.CreateDirectory(prerequisitesDir);
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("prerequisites");
            root.SetAttribute("versionUrl", versionUrl);
            root.SetAttribute("url", prerequisitesUrl);
            root.SetAttribute("culture", cultureName);
            root.SetAttribute("installFrom", msiInstallFromVendor ? "vendor" : (msiInstallFromCustomLocation ? msiPrerequisitesCustomLocation : "application"));
            if (multiLanguage)
                root.SetAttribute("languages", languages);
            foreach (DictionaryEntry entry in msiPrerequisitesList)
            {
                XmlElement package = doc.CreateElement("package");
                package.SetAttribute("code", Convert.ToString(entry.Key));
                package.SetAttribute("name", Convert.ToString(entry.Value));
                root.AppendChild(package);
            }
            doc.AppendChild(root);
            doc.Save(Path.Combine(prerequisitesDir, "prerequisites.xml"));
        }

        /// <summary>
        /// The application id kept in the version-info XML, or a new one when there is none yet.
        /// </summary>
        private string GetApplicationID(string versionInfoPath)
        {
            try
            {
                if (File.Exists(versionInfoPath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(versionInfoPath);
                    XmlNodeList applications = doc.GetElementsByTagName("application");
                    if (applications.Count > 0)
                    {
                        string id = ((XmlElement)applications[0]).GetAttribute("id");
                        if (!string.IsNullOrEmpty(id))
                            return id;
                    }
                }
            }
            catch (XmlException)
            {
            }
            return Guid.NewGuid().ToString("B").ToUpperInvariant();
        }

        /// <summary>
        /// Starts a version-info XML (format 2.0) with its one application element, then fills it
        /// in as UpdateVersionInfo does for an existing file.
        /// </summary>
        private ArrayList CreateVersionInfo(string versionInfoPath, string downloaderPath, string msiPath, string installationUrl, SortedList customActionFiles, SortedList prerequisitesFiles, SortedList updaterFiles, string appID)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = doc.CreateElement("versionInfo");
            root.SetAttribute("format", VersionInfoFormat);
            XmlElement application = doc.CreateElement("application");
            application.SetAttribute("name", viAppName);
            application.SetAttribute("id", appID);
            root.AppendChild(application);
            doc.AppendChild(root);
            Directory.CreateDirectory(Path.GetDirectoryName(versionInfoPath));
            doc.Save(versionInfoPath);
            return UpdateVersionInfo(versionInfoPath, downloaderPath, msiPath, installationUrl, customActionFiles, prerequisitesFiles, updaterFiles, appID);
        }

        /// <summary>
        /// The format of a version-info XML; 1 for a file written before the format was recorded.
        /// </summary>
        private double GetXMLVersion(string versionInfoPath)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(versionInfoPath);
            double version;
            if (double.TryParse(doc.DocumentElement.GetAttribute("format"), NumberStyles.Float, CultureInfo.InvariantCulture, out version))
                return version;
            return 1d;
        }

        private void MsiInstall()
        {
            RunMsiexec("/i \"" + databasePath + "\"");
        }

        private void MsiUninstall()
        {
            RunMsiexec("/x " + msiProductCodeText.Text);
        }

        private void RunMsiexec(string arguments)
        {
            try
            {
                using (Process process = Process.Start("msiexec.exe", arguments))
                    process.WaitForExit();
            }
            catch (Exception ex)
            {
                Utilities.MessageBox(this, FormStartPosition.CenterParent, ex.Message, "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
            }
        }

        /// <summary>
        /// Uploads one file to the FTP server with the form's credentials; a cancelled run stops first.
        /// </summary>
        private void FtpFileUpload(string fileName, string serverUri, DoWorkEventArgs e)
        {
            if (m_AsyncWorker != null && m_AsyncWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            FtpWebRequest request = Utilities.FtpGetRequest(serverUri, FtpGetCredentials(), ftpPassiveMode);
            request.Method = WebRequestMethods.Ftp.UploadFile;
            byte[] data = File.ReadAllBytes(fileName);
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(data, 0, data.Length);
            using (request.GetResponse())
            {
            }
        }
    }
}
