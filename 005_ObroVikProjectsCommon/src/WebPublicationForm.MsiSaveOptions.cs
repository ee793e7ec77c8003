/*
 * Serializes the form's MSI publishing settings into XML and restores the last opened MSI path
 * from a saved options file. AddMSIPublishOptions writes under an element the caller supplies,
 * reading partly from text boxes and check boxes and partly from the msiPreferences object and the
 * msi* and ftp* fields; it only appends to that element and never reads or clears it.
 * LoadLastOptions reads an options file back, but takes only the lastOpenedMSI root attribute and
 * puts it into msiPathText. ConvertToUnsecureString turns a SecureString into an ordinary managed
 * string and zeroes the unmanaged copy it passes through.
 */
using System;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Security;
using System.Resources;
using System.Runtime.InteropServices;

namespace ObroVik.Projects.Common
{
    public partial class WebPublicationForm : Form, IApplicationContext
    {
        /// <summary>
        /// Appends five sibling children to parent, in this order: signingOptions, an optional
        /// iconPath, preferences (which holds updates and urls), prerequisites and ftp. Element and
        /// attribute names are the file format, so anything that reads the file back must use these
        /// exact names. Most of them differ from the field names they come from.
        /// </summary>
        private void AddMSIPublishOptions(XmlDocument doc, XmlElement parent)
        {
            // One variable is reused for every attribute. This works because each CreateAttribute
            // call returns a new node; appending the same node a second time would move it rather
            // than copy it.
            XmlAttribute attr;

            // signingOptions is attached to parent before its children are added. AppendChild
            // keeps a reference, so the children added later still appear inside it. signXml comes
            // from msiPreferences.sign, not from any check box here.
            XmlElement signTag = doc.CreateElement("signingOptions");
            attr = doc.CreateAttribute("signXml");
            attr.Value = this.msiPreferences.sign ? "true" : "false";
            signTag.Attributes.Append(attr);
            parent.AppendChild(signTag);

            // The value is trimmed before the emptiness test, so a box holding only spaces, e.g. "
            // ", trims to "" and no certificatePath element is written at all.
            if (!string.IsNullOrEmpty(msiCertFileText.Text.Trim()))
            {
                XmlElement certPathTag = doc.CreateElement("certificatePath");
                // The path is passed through ReplaceWithStandardPath before it is stored. The icon
                // path further down is stored as trimmed text without that step.
                certPathTag.AppendChild(doc.CreateTextNode(ReplaceWithStandardPath(msiCertFileText.Text.Trim())));
                signTag.AppendChild(certPathTag);
            }
            if (!string.IsNullOrEmpty(msiCertPwdText.Text.Trim()))
            {
                XmlElement certPwdTag = doc.CreateElement("certificatePassword");
                // The element holds the output of Crypto.Encrypt with cryptoKey, not the typed
                // password. A reader has to reverse it with the same Crypto class and key.
                certPwdTag.AppendChild(doc.CreateTextNode(Crypto.Encrypt(msiCertPwdText.Text.Trim(), cryptoKey)));
                signTag.AppendChild(certPwdTag);
            }
            // sha1 and sha256 are always written, whether or not their boxes are checked. They are
            // stored as element text ("true"/"false"), whereas the flags under preferences are
            // attributes.
            XmlElement sha1Tag = doc.CreateElement("sha1");
            sha1Tag.AppendChild(doc.CreateTextNode(msiSHA1.Checked ? "true" : "false"));
            signTag.AppendChild(sha1Tag);

            XmlElement sha256Tag = doc.CreateElement("sha256");
            sha256Tag.AppendChild(doc.CreateTextNode(msiSHA256.Checked ? "true" : "false"));
            signTag.AppendChild(sha256Tag);
            // Both timestamp elements are optional and are omitted when their trimmed text is
            // empty. Both are written under signingOptions.
            if (!string.IsNullOrEmpty(msiTimestampText.Text.Trim()))
            {
                XmlElement timestampTag = doc.CreateElement("timestamp");
                timestampTag.AppendChild(doc.CreateTextNode(msiTimestampText.Text.Trim()));
                signTag.AppendChild(timestampTag);
            }
            if (!string.IsNullOrEmpty(msiTimestampSHA256Text.Text.Trim()))
            {
                XmlElement timestampTag = doc.CreateElement("timestampSHA256");
                timestampTag.AppendChild(doc.CreateTextNode(msiTimestampSHA256Text.Text.Trim()));
                signTag.AppendChild(timestampTag);
            }
            // iconPath is attached to parent, not to signingOptions, so it sits between
            // signingOptions and preferences in the output.
            if (!string.IsNullOrEmpty(msiIconFileText.Text.Trim()))
            {
                XmlElement iconPath = doc.CreateElement("iconPath");
                iconPath.AppendChild(doc.CreateTextNode(msiIconFileText.Text.Trim()));
                parent.AppendChild(iconPath);
            }

            // Boolean preferences are written as the lowercase literals "true"/"false". Some
            // string preferences are trimmed (webPage, supportedEditions, configsDir, the
            // downloader texts) and others are written as they stand.
            XmlElement preferencesTag = doc.CreateElement("preferences");
            attr = doc.CreateAttribute("showInstallUI");
            attr.Value = this.msiPreferences.showInstallUI ? "true" : "false";
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("showUninstallUI");
            attr.Value = this.msiPreferences.showUninstallUI ? "true" : "false";
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("webPage");
            attr.Value = this.msiPreferences.webPage.Trim();
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("showDownloaderWindow");
            attr.Value = this.msiPreferences.showDownloaderWindow ? "true" : "false";
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("showRunningApplicationsWarning");
            attr.Value = this.msiPreferences.showRunningApplicationsWarning ? "true" : "false";
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("showRunningApplicationsDialogButtons");
            // This value is copied untrimmed and is not a flag. Whatever string msiPreferences
            // holds is stored verbatim.
            attr.Value = this.msiPreferences.showRunningApplicationsDialogButtons;
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("multiLangSetup");
            attr.Value = this.msiPreferences.multiLangSetup ? "true" : "false";
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("supportedEditions");
            attr.Value = this.msiPreferences.supportedEditions.Trim();
            preferencesTag.Attributes.Append(attr);

            // From here on, several attribute names differ from their fields: generateConfig comes
            // from generatePublisherConfig, configsDir from publisherConfigsDir,
            // separateConfigDirs from separatePublisherConfigDirs, and removePreviousVersions from
            // removePrevVersions.
            attr = doc.CreateAttribute("generateConfig");
            attr.Value = this.msiPreferences.generatePublisherConfig ? "true" : "false";
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("configsDir");
            attr.Value = this.msiPreferences.publisherConfigsDir.Trim();
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("separateConfigDirs");
            attr.Value = this.msiPreferences.separatePublisherConfigDirs ? "true" : "false";
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("enableHashChecking");
            attr.Value = this.msiPreferences.enableHashChecking ? "true" : "false";
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("removePreviousVersions");
            attr.Value = this.msiPreferences.removePrevVersions ? "true" : "false";
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("downloaderTitle");
            attr.Value = this.msiPreferences.downloaderTitle.Trim();
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("downloaderProgressText");
            attr.Value = this.msiPreferences.downloaderProgressText.Trim();
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("downloaderErrorMessage");
            attr.Value = this.msiPreferences.downloaderErrorMessage.Trim();
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("downloaderErrorUrl");
            attr.Value = this.msiPreferences.downloaderErrorUrl.Trim();
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("enableVersion");
            attr.Value = this.msiPreferences.enableVersion ? "true" : "false";
            preferencesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("deployExtension");
            attr.Value = this.msiPreferences.deployExtension ? "true" : "false";
            preferencesTag.Attributes.Append(attr);

            // updates is built completely and is only attached to preferences at the end of this
            // block. It becomes a child element of preferences, not an attribute.
            XmlElement updatesTag = doc.CreateElement("updates");

            attr = doc.CreateAttribute("enabled");
            attr.Value = this.msiPreferences.auEnable ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("allowExit");
            attr.Value = this.msiPreferences.auAllowExit ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("showAppIcon");
            attr.Value = this.msiPreferences.auShowAppIcon ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("showInTaskBar");
            attr.Value = this.msiPreferences.auShowInTaskBar ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("showSkipVersion");
            attr.Value = this.msiPreferences.auShowSkipVersion ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("useDoubleClick4NotifyIcon");
            attr.Value = this.msiPreferences.auUseDoubleClick4NotifyIcon ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("allowNotifications");
            attr.Value = this.msiPreferences.auAllowNotifications ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("alwaysShowTrayIcon");
            attr.Value = this.msiPreferences.auAlwaysShowTrayIcon ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("checkWhenHostRun");
            attr.Value = this.msiPreferences.auCheckWhenHostRun ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("checkUnloadUpdater");
            attr.Value = this.msiPreferences.auCheckUnloadUpdater ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("checkWhenHostClose");
            attr.Value = this.msiPreferences.auCheckWhenHostClose ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("checkEvery");
            attr.Value = this.msiPreferences.auCheckEvery ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            // Counts are written with ToString, so the file holds a decimal number such as "7".
            // The paired selector attributes hold their units separately.
            attr = doc.CreateAttribute("numCheckEvery");
            attr.Value = this.msiPreferences.auNumCheckEvery.ToString();
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("selectorCheckEvery");
            // The enum is cast to int, so the file stores its underlying number rather than its
            // member name. A saved value keeps its meaning only while the enum members keep their
            // numeric values.
            attr.Value = ((int)this.msiPreferences.auSelectorCheckEvery).ToString();
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("runOnWindowsStart");
            attr.Value = this.msiPreferences.auRunOnWindowsStart ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("numRemindMe");
            attr.Value = this.msiPreferences.auNumRemindMe.ToString();
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("selectorNumRemindMe");
            attr.Value = ((int)this.msiPreferences.auSelectorNumRemindMe).ToString();
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("numRunningHostInterval");
            attr.Value = this.msiPreferences.auNumRunningHostInterval.ToString();
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("numNewVersionInterval");
            attr.Value = this.msiPreferences.auNumNewVersionInterval.ToString();
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("selectorWindowPos");
            attr.Value = ((int)this.msiPreferences.auSelectorWindowPos).ToString();
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("generateUpdaterLog");
            attr.Value = this.msiPreferences.generateUpdaterLog ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("updaterLogDir");
            attr.Value = this.msiPreferences.updaterLogDir.Trim();
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("updaterAutoDownload");
            attr.Value = this.msiPreferences.updaterAutoDownload ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            // The attribute name enableSilentUpdates comes from the field auSilentUpdateMode. It
            // is separate from quietUpdateMode, which is written just below.
            attr = doc.CreateAttribute("enableSilentUpdates");
            attr.Value = this.msiPreferences.auSilentUpdateMode ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("writeToSysLog");
            attr.Value = this.msiPreferences.auWriteToSysLog ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("quietUpdateMode");
            attr.Value = this.msiPreferences.auQuietUpdateMode ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("showUpdateComplete");
            attr.Value = this.msiPreferences.auShowUpdateComplete ? "true" : "false";
            updatesTag.Attributes.Append(attr);

            preferencesTag.AppendChild(updatesTag);

            // The dynamic URL parts are copied without trimming, unlike most of the other string
            // preferences.
            XmlElement urlsTag = doc.CreateElement("urls");

            attr = doc.CreateAttribute("enableDynamicURL");
            attr.Value = this.msiPreferences.enableDynamicURL ? "true" : "false";
            urlsTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("dynamicURLPrefix");
            attr.Value = this.msiPreferences.dynamicURLPrefix;
            urlsTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("dynamicURLSuffix");
            attr.Value = this.msiPreferences.dynamicURLSuffix;
            urlsTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("dynamicURLPath");
            attr.Value = this.msiPreferences.dynamicURLPath;
            urlsTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("dynamicURLPeriod");
            attr.Value = this.msiPreferences.dynamicURLPeriod;
            urlsTag.Attributes.Append(attr);

            // The URL lists are stored as element text rather than attributes. XmlDocument escapes
            // any markup characters in them when the document is saved.
            XmlElement additionalURLsTag = doc.CreateElement("additionalURLs");
            additionalURLsTag.AppendChild(doc.CreateTextNode(this.msiPreferences.additionalURLs));
            urlsTag.AppendChild(additionalURLsTag);

            XmlElement supportedURLsTag = doc.CreateElement("supportedAdditionalURLs");
            supportedURLsTag.AppendChild(doc.CreateTextNode(this.msiPreferences.supportedAdditionalURLs));
            urlsTag.AppendChild(supportedURLsTag);

            preferencesTag.AppendChild(urlsTag);
            parent.AppendChild(preferencesTag);

            // prerequisites is attached to parent before its attributes are set. The attributes
            // still appear because the node is held by reference.
            XmlElement prerequisitesTag = doc.CreateElement("prerequisites");
            parent.AppendChild(prerequisitesTag);

            attr = doc.CreateAttribute("createSetupProgram");
            attr.Value = this.msiCreatePrerequisites ? "true" : "false";
            prerequisitesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("installFromVendor");
            attr.Value = this.msiInstallFromVendor ? "true" : "false";
            prerequisitesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("installFromUrl");
            attr.Value = this.msiInstallFromCustomLocation ? "true" : "false";
            prerequisitesTag.Attributes.Append(attr);

            // installUrl and bootstrapperPath are copied from their fields without trimming or
            // emptiness checks. An empty value gives an attribute with an empty string.
            attr = doc.CreateAttribute("installUrl");
            attr.Value = this.msiPrerequisitesCustomLocation;
            prerequisitesTag.Attributes.Append(attr);

            attr = doc.CreateAttribute("bootstrapperPath");
            attr.Value = this.msiBootstrapperPath;
            prerequisitesTag.Attributes.Append(attr);

            // Keys and values are read at the same index i, so each product pairs key i with value
            // i. The products are written in the order the list returns its keys.
            for (int i = 0; i < msiPrerequisitesList.Count; i++)
            {
                XmlElement productTag = doc.CreateElement("product");
                prerequisitesTag.AppendChild(productTag);

                attr = doc.CreateAttribute("code");
                // The cast to string means a key or value of any other type throws
                // InvalidCastException partway through, after earlier products have already been
                // appended.
                attr.Value = (string)msiPrerequisitesList.GetKeyList()[i];
                productTag.Attributes.Append(attr);

                attr = doc.CreateAttribute("displayName");
                attr.Value = (string)msiPrerequisitesList.GetValueList()[i];
                productTag.Attributes.Append(attr);
            }

            // The FTP password goes through a second encryption path. A Crypto instance built for
            // Rijndael calls Encrypting with the resource string HashedKey, and the using block
            // disposes that instance once the ftp element is written.
            using (Crypto crypto = new Crypto(SymmProvEnum.Rijndael))
            {
                XmlElement ftpTag = doc.CreateElement("ftp");
                parent.AppendChild(ftpTag);

                attr = doc.CreateAttribute("userName");
                // userName is always written, trimmed, even when it is empty.
                attr.Value = ftpUserName.Trim();
                ftpTag.Attributes.Append(attr);

                // The password attribute is left out entirely when ftpPassword is null or empty. A
                // reader therefore has to treat a missing password attribute as having no
                // password.
                if (!string.IsNullOrEmpty(ftpPassword))
                {
                    attr = doc.CreateAttribute("password");
                    attr.Value = crypto.Encrypting(ftpPassword, resources.GetString("HashedKey"));
                    ftpTag.Attributes.Append(attr);
                }

                attr = doc.CreateAttribute("passive");
                // These two values use ToString instead of the lowercase literals used elsewhere.
                // For a bool field that gives "True"/"False", capitalized, unlike the other flags
                // in this file.
                attr.Value = ftpPassiveMode.ToString();
                ftpTag.Attributes.Append(attr);

                attr = doc.CreateAttribute("anonimous");
                attr.Value = ftpAnonimous.ToString();
                ftpTag.Attributes.Append(attr);
            }
        }

        /// <summary>
        /// Copies the secret into unmanaged memory, reads it back as a managed string and then
        /// wipes the unmanaged copy. The returned string holds the plaintext and is not cleared.
        /// </summary>
        private string ConvertToUnsecureString(SecureString secPassword)
        {
            // Starting at IntPtr.Zero lets the finally block run even when the copy below throws
            // before any buffer is allocated.
            IntPtr bstr = IntPtr.Zero;

            try
            {
                // SecureStringToGlobalAllocUnicode throws ArgumentNullException for a null
                // argument. PtrToStringUni then reads UTF-16 characters up to the terminating
                // null.
                bstr = Marshal.SecureStringToGlobalAllocUnicode(secPassword);
                return Marshal.PtrToStringUni(bstr);
            }
            finally
            {
                // The finally block zeroes the buffer before freeing it, so the plaintext does not
                // stay in released unmanaged memory, including when PtrToStringUni throws.
                Marshal.ZeroFreeGlobalAllocUnicode(bstr);
            }
        }

        /// <summary>
        /// Restores only the last opened MSI path. All other saved options in the file are ignored
        /// by this method.
        /// </summary>
        private void LoadLastOptions(string fileName)
        {
            // A missing file is not an error. The method returns and msiPathText keeps its current
            // text.
            if (File.Exists(fileName))
            {
                XmlDocument doc = new XmlDocument();

                XmlTextReader textReader = null;
                try
                {
                    textReader = new XmlTextReader(fileName);
                    // With no resolver and DTD processing set to Ignore, the reader fetches no
                    // external resources and skips any DTD rather than processing it.
                    textReader.XmlResolver = null;
                    textReader.DtdProcessing = DtdProcessing.Ignore;
                    doc.Load(textReader);
                }
                finally
                {
                    // The reader is closed in finally, so the file handle is released even when
                    // Load throws on malformed XML. That exception still reaches the caller.
                    if (textReader != null)
                        textReader.Close();
                }
                
                XmlElement root = doc.DocumentElement;

                // The attribute indexer returns null when lastOpenedMSI is absent, and the check
                // below handles that case.
                if (root.HasAttributes)
                {
                    XmlAttribute attribute = root.Attributes["lastOpenedMSI"];

                    // Both a missing attribute and an empty value leave msiPathText unchanged.
                    // Only a non-empty value replaces the text.
                    if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                        msiPathText.Text = attribute.Value;
                }
            }
        }
    }
}
