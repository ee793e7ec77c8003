/*
 * Serializes the form's MSI publishing settings into XML and restores the last-opened MSI path
 * from a saved XML file. AddMSIPublishOptions only appends to an element the caller owns and never
 * saves or reads the document, so the caller decides where the settings land and when they are
 * written out. Its values come from the form's text boxes and check boxes, the msiPreferences
 * object, the prerequisite fields and the FTP fields. The two passwords go through the Crypto
 * class before being written, each with a different key source. LoadLastOptions reads back a
 * single root attribute and leaves every other control untouched.
 */
using System;
using System.Data;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Resources;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;

namespace ObroVik.Projects.Common
{
    public partial class WebPublicationForm : System.Windows.Forms.Form, IApplicationContext
    {
        #region methods...
        /// <summary>
        /// Builds these children under parent, in this order: signingOptions, an optional iconPath,
        /// preferences with nested updates and urls, prerequisites with one product per list entry,
        /// and ftp. Booleans are written as the lowercase literals "true" and "false", except the
        /// two FTP flags at the end. Both doc and parent must be non-null, and parent must belong
        /// to doc, because every node is created by doc and appended directly.
        /// </summary>
        private void AddMSIPublishOptions(XmlDocument doc, XmlElement parent)
        {
            XmlAttribute attr;
            XmlElement signingOptions = doc.CreateElement("signingOptions");
            // The signXml flag is taken from msiPreferences.sign, not from a check box, while the
            // hash choices below come from controls.
            attr = doc.CreateAttribute("signXml"); attr.Value = (msiPreferences.sign) ? "true" : "false"; signingOptions.Attributes.Append(attr);
            parent.AppendChild(signingOptions);
            // Trimming before the emptiness test means a box holding only spaces counts as empty,
            // so the element is left out rather than written blank. The same pattern guards the
            // password, the timestamps and the icon.
            if (!string.IsNullOrEmpty(this.msiCertFileText.Text.Trim()))
            {
                XmlElement certificatePath = doc.CreateElement("certificatePath");
                // Only the certificate path is passed through ReplaceWithStandardPath; the icon
                // path further down is stored exactly as trimmed.
                certificatePath.AppendChild(doc.CreateTextNode(this.ReplaceWithStandardPath(this.msiCertFileText.Text.Trim())));
                signingOptions.AppendChild(certificatePath);
            }
            if (!string.IsNullOrEmpty(this.msiCertPwdText.Text.Trim()))
            {
                XmlElement certificatePassword = doc.CreateElement("certificatePassword");
                // The certificate password is encrypted with the static Crypto.Encrypt and the
                // form's cryptoKey, a different route from the FTP password at the end of this
                // method.
                certificatePassword.AppendChild(doc.CreateTextNode(Crypto.Encrypt(this.msiCertPwdText.Text.Trim(), this.cryptoKey)));
                signingOptions.AppendChild(certificatePassword);
            }
            // Unlike the optional elements, sha1 and sha256 are always written, so a reader can
            // expect both children even when neither box is checked.
            XmlElement sha1 = doc.CreateElement("sha1");
            sha1.AppendChild(doc.CreateTextNode((this.msiSHA1.Checked) ? "true" : "false"));
            signingOptions.AppendChild(sha1);
            XmlElement sha256 = doc.CreateElement("sha256");
            sha256.AppendChild(doc.CreateTextNode((this.msiSHA256.Checked) ? "true" : "false"));
            signingOptions.AppendChild(sha256);
            // The two timestamp values are written as trimmed text without any format check.
            if (!string.IsNullOrEmpty(this.msiTimestampText.Text.Trim()))
            {
                XmlElement timestamp = doc.CreateElement("timestamp");
                timestamp.AppendChild(doc.CreateTextNode(this.msiTimestampText.Text.Trim()));
                signingOptions.AppendChild(timestamp);
            }
            if (!string.IsNullOrEmpty(this.msiTimestampSHA256Text.Text.Trim()))
            {
                XmlElement timestampSHA256 = doc.CreateElement("timestampSHA256");
                timestampSHA256.AppendChild(doc.CreateTextNode(this.msiTimestampSHA256Text.Text.Trim()));
                signingOptions.AppendChild(timestampSHA256);
            }
            if (!string.IsNullOrEmpty(this.msiIconFileText.Text.Trim()))
            {
                XmlElement iconPath = doc.CreateElement("iconPath");
                iconPath.AppendChild(doc.CreateTextNode(this.msiIconFileText.Text.Trim()));
                // iconPath is attached to parent as a sibling of signingOptions, not inside it.
                parent.AppendChild(iconPath);
            }
            XmlElement preferences = doc.CreateElement("preferences");
            attr = doc.CreateAttribute("showInstallUI"); attr.Value = (this.msiPreferences.showInstallUI) ? "true" : "false"; preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("showUninstallUI"); attr.Value = (this.msiPreferences.showUninstallUI) ? "true" : "false"; preferences.Attributes.Append(attr);
            // String preferences are trimmed before writing, so leading or trailing spaces in them
            // are not kept.
            attr = doc.CreateAttribute("webPage"); attr.Value = this.msiPreferences.webPage.Trim(); preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("showDownloaderWindow"); attr.Value = (this.msiPreferences.showDownloaderWindow) ? "true" : "false"; preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("showRunningApplicationsWarning"); attr.Value = (this.msiPreferences.showRunningApplicationsWarning) ? "true" : "false"; preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("showRunningApplicationsDialogButtons"); attr.Value = this.msiPreferences.showRunningApplicationsDialogButtons; preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("multiLangSetup"); attr.Value = (this.msiPreferences.multiLangSetup) ? "true" : "false"; preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("supportedEditions"); attr.Value = this.msiPreferences.supportedEditions.Trim(); preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("generateConfig"); attr.Value = (this.msiPreferences.generatePublisherConfig) ? "true" : "false"; preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("configsDir"); attr.Value = this.msiPreferences.publisherConfigsDir.Trim(); preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("separateConfigDirs"); attr.Value = (this.msiPreferences.separatePublisherConfigDirs) ? "true" : "false"; preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("enableHashChecking"); attr.Value = (this.msiPreferences.enableHashChecking) ? "true" : "false"; preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("removePreviousVersions"); attr.Value = (this.msiPreferences.removePrevVersions) ? "true" : "false"; preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("downloaderTitle"); attr.Value = this.msiPreferences.downloaderTitle.Trim(); preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("downloaderProgressText"); attr.Value = this.msiPreferences.downloaderProgressText.Trim(); preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("downloaderErrorMessage"); attr.Value = this.msiPreferences.downloaderErrorMessage.Trim(); preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("downloaderErrorUrl"); attr.Value = this.msiPreferences.downloaderErrorUrl.Trim(); preferences.Attributes.Append(attr);
            // The negated test still maps true to "true" and false to "false", matching the other
            // flags.
            attr = doc.CreateAttribute("enableVersion"); attr.Value = (!this.msiPreferences.enableVersion) ? "false" : "true"; preferences.Attributes.Append(attr);
            attr = doc.CreateAttribute("deployExtension"); attr.Value = (this.msiPreferences.deployExtension) ? "true" : "false"; preferences.Attributes.Append(attr);
            XmlElement updatesOptions = doc.CreateElement("updates");
            attr = doc.CreateAttribute("enabled"); attr.Value = (this.msiPreferences.auEnable) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("allowExit"); attr.Value = (this.msiPreferences.auAllowExit) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("showAppIcon"); attr.Value = (this.msiPreferences.auShowAppIcon) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("showInTaskBar"); attr.Value = (this.msiPreferences.auShowInTaskBar) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("showSkipVersion"); attr.Value = (this.msiPreferences.auShowSkipVersion) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("useDoubleClick4NotifyIcon"); attr.Value = (this.msiPreferences.auUseDoubleClick4NotifyIcon) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("allowNotifications"); attr.Value = (this.msiPreferences.auAllowNotifications) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("alwaysShowTrayIcon"); attr.Value = (this.msiPreferences.auAlwaysShowTrayIcon) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("checkWhenHostRun"); attr.Value = (this.msiPreferences.auCheckWhenHostRun) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("checkUnloadUpdater"); attr.Value = (this.msiPreferences.auCheckUnloadUpdater) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("checkWhenHostClose"); attr.Value = (this.msiPreferences.auCheckWhenHostClose) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("checkEvery"); attr.Value = (this.msiPreferences.auCheckEvery) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            // Counts are written with ToString. Selectors are cast to int first, so the attribute
            // holds the enum's numeric value (for example 2) instead of a member name, and a
            // reader must parse it back the same way.
            attr = doc.CreateAttribute("numCheckEvery"); attr.Value = this.msiPreferences.auNumCheckEvery.ToString(); updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("selectorCheckEvery"); attr.Value = ((int)this.msiPreferences.auSelectorCheckEvery).ToString(); updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("runOnWindowsStart"); attr.Value = (this.msiPreferences.auRunOnWindowsStart) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("numRemindMe"); attr.Value = this.msiPreferences.auNumRemindMe.ToString(); updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("selectorNumRemindMe"); attr.Value = ((int)this.msiPreferences.auSelectorNumRemindMe).ToString(); updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("numRunningHostInterval"); attr.Value = this.msiPreferences.auNumRunningHostInterval.ToString(); updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("numNewVersionInterval"); attr.Value = this.msiPreferences.auNumNewVersionInterval.ToString(); updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("selectorWindowPos"); attr.Value = ((int)this.msiPreferences.auSelectorWindowPos).ToString(); updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("generateUpdaterLog"); attr.Value = (this.msiPreferences.generateUpdaterLog) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("updaterLogDir"); attr.Value = this.msiPreferences.updaterLogDir.Trim(); updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("updaterAutoDownload"); attr.Value = (this.msiPreferences.updaterAutoDownload) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("enableSilentUpdates"); attr.Value = (this.msiPreferences.auSilentUpdateMode) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("writeToSysLog"); attr.Value = (this.msiPreferences.auWriteToSysLog) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("quietUpdateMode"); attr.Value = (this.msiPreferences.auQuietUpdateMode) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("showUpdateComplete"); attr.Value = (this.msiPreferences.auShowUpdateComplete) ? "true" : "false"; updatesOptions.Attributes.Append(attr);
            // updates is appended to preferences before urls, so inside preferences it always
            // comes first.
            preferences.AppendChild(updatesOptions);
            XmlElement urlOptions = doc.CreateElement("urls");
            attr = doc.CreateAttribute("enableDynamicURL"); attr.Value = (this.msiPreferences.enableDynamicURL) ? "true" : "false"; urlOptions.Attributes.Append(attr);
            // Unlike the trimmed string preferences above, the dynamic URL parts and the two URL
            // lists are written exactly as held.
            attr = doc.CreateAttribute("dynamicURLPrefix"); attr.Value = this.msiPreferences.dynamicURLPrefix; urlOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("dynamicURLSuffix"); attr.Value = this.msiPreferences.dynamicURLSuffix; urlOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("dynamicURLPath"); attr.Value = this.msiPreferences.dynamicURLPath; urlOptions.Attributes.Append(attr);
            attr = doc.CreateAttribute("dynamicURLPeriod"); attr.Value = this.msiPreferences.dynamicURLPeriod; urlOptions.Attributes.Append(attr);
            XmlElement elemDynamicURLAdditional = doc.CreateElement("additionalURLs");
            // Each additional URL list goes into element text rather than an attribute, as a
            // single string.
            elemDynamicURLAdditional.AppendChild(doc.CreateTextNode(this.msiPreferences.additionalURLs));
            urlOptions.AppendChild(elemDynamicURLAdditional);
            XmlElement elemDynamicURLSupported = doc.CreateElement("supportedAdditionalURLs");
            elemDynamicURLSupported.AppendChild(doc.CreateTextNode(this.msiPreferences.supportedAdditionalURLs));
            urlOptions.AppendChild(elemDynamicURLSupported);
            preferences.AppendChild(urlOptions);
            parent.AppendChild(preferences);

            XmlElement prerequisitesCollection = doc.CreateElement("prerequisites");
            // prerequisites is attached before its attributes are set. Because the element is
            // appended by reference, the attributes added afterwards still appear in the output.
            parent.AppendChild(prerequisitesCollection);

            attr = doc.CreateAttribute("createSetupProgram"); attr.Value = (this.msiCreatePrerequisites) ? "true" : "false"; prerequisitesCollection.Attributes.Append(attr);
            attr = doc.CreateAttribute("installFromVendor"); attr.Value = (msiInstallFromVendor) ? "true" : "false"; prerequisitesCollection.Attributes.Append(attr);
            attr = doc.CreateAttribute("installFromUrl"); attr.Value = (msiInstallFromCustomLocation) ? "true" : "false"; prerequisitesCollection.Attributes.Append(attr);
            attr = doc.CreateAttribute("installUrl"); attr.Value = msiPrerequisitesCustomLocation; prerequisitesCollection.Attributes.Append(attr);
            attr = doc.CreateAttribute("bootstrapperPath"); attr.Value = msiBootstrapperPath; prerequisitesCollection.Attributes.Append(attr);
            XmlElement prerequisite;
            // Entry i pairs the i-th key with the i-th value, so code and displayName stay
            // matched. With an empty list, the prerequisites element keeps its attributes and has
            // no product children.
            for (int i = 0; i < this.msiPrerequisitesList.Count; i++)
            {
                prerequisite = doc.CreateElement("product");
                prerequisitesCollection.AppendChild(prerequisite);
                attr = doc.CreateAttribute("code"); attr.Value = (string)this.msiPrerequisitesList.GetKeyList()[i]; prerequisite.Attributes.Append(attr);
                attr = doc.CreateAttribute("displayName"); attr.Value = (string)this.msiPrerequisitesList.GetValueList()[i]; prerequisite.Attributes.Append(attr);
            }
            // The Crypto instance is disposed when this block ends, after the FTP password has
            // been encrypted with it.
            using (Crypto crypto = new Crypto(SymmProvEnum.Rijndael))
            {
                XmlElement elemFtpServer = doc.CreateElement("ftp");
                parent.AppendChild(elemFtpServer);
                attr = doc.CreateAttribute("userName"); attr.Value = this.ftpUserName.Trim(); elemFtpServer.Attributes.Append(attr);
                // The password attribute is omitted when empty, so a reader must treat its absence
                // as no password. The value is not trimmed, unlike userName.
                if (!string.IsNullOrEmpty(this.ftpPassword))
                {
                    // The key for the FTP password comes from the resource string named HashedKey,
                    // not from the cryptoKey used for the certificate password.
                    attr = doc.CreateAttribute("password"); attr.Value = crypto.Encrypting(this.ftpPassword, resources.GetString("HashedKey")); elemFtpServer.Attributes.Append(attr);
                }
                // These two flags use ToString instead of the "true"/"false" literals, so their
                // text follows that method's output for the field's type.
                attr = doc.CreateAttribute("passive"); attr.Value = this.ftpPassiveMode.ToString(); elemFtpServer.Attributes.Append(attr);
                attr = doc.CreateAttribute("anonimous"); attr.Value = this.ftpAnonimous.ToString(); elemFtpServer.Attributes.Append(attr);
            }
        }

        /// <summary>
        /// Copies the SecureString into an unmanaged Unicode buffer, builds a managed string from
        /// that buffer, and then zeroes and frees the buffer.
        /// </summary>
        private string ConvertToUnsecureString(System.Security.SecureString secPassword)
        {
            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secPassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                // Runs even if building the string throws, so the unmanaged copy is cleared and
                // released on every path that allocated it. The returned managed string is an
                // ordinary string that this method does not clear.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// Restores only the last-opened MSI path from the root element of fileName. A missing
        /// file, a root without attributes or an empty lastOpenedMSI value leaves msiPathText as it
        /// was.
        /// </summary>
        private void LoadLastOptions(string fileName)
        {
            if (File.Exists(fileName))
            {
                XmlDocument doc = new XmlDocument();
                XmlTextReader readerBase = null;
                try
                {
                    readerBase = new XmlTextReader(fileName);
                    // Setting XmlResolver to null stops the reader from fetching external DTDs or
                    // entities referenced by the file while it loads.
                    readerBase.XmlResolver = null;
                    // Malformed or empty XML makes Load throw. The finally block still closes the
                    // reader, and the exception reaches the caller.
                    doc.Load(readerBase);
                }
                finally
                {
                    if (readerBase != null) readerBase.Close();
                }
                // The root element's name is not checked, so any well-formed file with a
                // lastOpenedMSI attribute on its root is accepted.
                XmlElement elemBase = doc.DocumentElement;
                if (elemBase.HasAttributes)
                {
                    XmlAttribute attr;
                    attr = elemBase.Attributes["lastOpenedMSI"];
                    if (attr != null && !string.IsNullOrEmpty(attr.Value))
                    {
                        this.msiPathText.Text = attr.Value;
                    }
                }
            }
        }
        #endregion
    }
}
