/*
 * Saves and restores the form's publish settings as XML. CreatePublishOptions writes the current
 * control and field values to a publish configuration file. If the file exists, it updates the
 * root's activeTab and lastOpenedMSI attributes and the application element for ClickOnceVersion;
 * otherwise it writes a new document with root version 1.2. CreateLauncherOptions deletes any
 * existing launcher file and writes a smaller one. LoadPublishOptions reads the settings back,
 * converting a 1.1 layout through TransformPublishFormat first; a root with no attributes is read
 * by tag name and the file is then deleted. lockSHASelectors is set to true around the code that
 * changes the SHA-1 and SHA-256 checkboxes, and cleared afterwards.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Text;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using EnvDTE;
using VSLangProj;
using VSLangProj80;
using VSLangProj140;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using ObroVik.Wizard;
using System.Collections.Generic;


namespace ObroVik.Projects.Common {
    public partial class WebPublicationForm : System.Windows.Forms.Form, IApplicationContext {

        /// <summary>
        /// Has two paths. If the file exists, it is loaded, the root attributes are refreshed, and
        /// AddPublishOptions fills the application element whose version matches ClickOnceVersion
        /// (it is emptied first, or created if absent); the whole document is then rewritten. If
        /// there is no file, the document is written element by element below. Entries for other
        /// ClickOnce versions are kept on the first path, so one file holds settings for many
        /// versions.
        /// </summary>
        private void CreatePublishOptions(string fileName) {
            // Declared outside the try so the outer finally can close it on either path, including
            // when an exception is thrown partway through writing.
            XmlTextWriter textWriter = null;
            try {
                /* if exists, load */
                if (File.Exists(fileName)) {
                    XmlDocument doc = new XmlDocument();
                    XmlTextReader textReader = null;

                    try {
                        textReader = new XmlTextReader(fileName);
                        // With no resolver, the reader does not fetch external resources, such as
                        // a DTD that the file might reference.
                        textReader.XmlResolver = null;
                        doc.Load(textReader);
                    }
                    finally {
                        if (textReader != null) {
                            // Closing the reader here releases the file before the same path is
                            // reopened for writing further down.
                            textReader.Close();
                        }
                    }

                    XmlElement docElem = doc.DocumentElement;
                    XmlAttribute attr;
                    // The attribute is created when missing and overwritten when present. It
                    // stores the selected tab index as text, so the second tab gives "1".
                    // LoadPublishOptions maps only "1" back to tab 1 and any other value to tab 0.
                    XmlAttribute attrActiveTab = docElem.Attributes["activeTab"];
                    if (attrActiveTab == null) {
                        attrActiveTab = doc.CreateAttribute("activeTab");
                        attrActiveTab.Value = deploymentTabs.SelectedIndex.ToString();
                        docElem.Attributes.Append(attrActiveTab);
                    }
                    else {
                        attrActiveTab.Value = deploymentTabs.SelectedIndex.ToString();
                    }

                    // Stores the trimmed MSI path. LoadPublishOptions restores it only when the
                    // value is non-empty, so an empty box here leaves the box unchanged on the
                    // next load.
                    XmlAttribute attrMSI = docElem.Attributes["lastOpenedMSI"];
                    if (attrMSI == null) {
                        attrMSI = doc.CreateAttribute("lastOpenedMSI");
                        attrMSI.Value = msiPathText.Text.Trim();
                        docElem.Attributes.Append(attrMSI);
                    }
                    else {
                        attrMSI.Value = msiPathText.Text.Trim();
                    }
                    
                    // A root with no child nodes cannot hold a matching application element, so
                    // the else branch appends a new one directly.
                    if (docElem.HasChildNodes) {
                        XmlNode elem = null;
                        XmlNode curNode = null;
                        XmlNodeList nodes = docElem.ChildNodes;

                        // Linear search that stops at the first application element whose version
                        // attribute matches ClickOnceVersion under CompareOBDELIXStrings. Child
                        // nodes with other names, and application elements with no version
                        // attribute, are skipped.
                        for (int n = 0; n < nodes.Count; n++) {
                            elem = nodes[n];
                            if (Utilities.CompareOBDELIXStrings(elem.Name, "application")) {
                                attr = elem.Attributes["version"];
                                if (attr != null && Utilities.CompareOBDELIXStrings(attr.Value, this.ClickOnceVersion)) {
                                    curNode = elem;
                                    break;
                                }
                            }
                        }
                        if (curNode != null) {
                            // RemoveAll clears attributes as well as children, so the version
                            // attribute has to be added back before AddPublishOptions fills the
                            // element again. A matching element that has no children is passed on
                            // as it is.
                            if(curNode.HasChildNodes) {
                                curNode.RemoveAll();
                                attr = doc.CreateAttribute("version");
                                attr.Value = this.ClickOnceVersion;
                                curNode.Attributes.Append(attr);
                            }
                            AddPublishOptions(doc, (XmlElement)curNode);
                        }
                        else {
                            // No element matches this version. A new one is appended after the
                            // existing ones, so settings saved for other versions stay in the
                            // file.
                            XmlElement newApplication = doc.CreateElement("application");
                            attr = doc.CreateAttribute("version");
                            attr.Value = this.ClickOnceVersion;
                            newApplication.Attributes.Append(attr);
                            docElem.AppendChild(newApplication);
                            AddPublishOptions(doc, newApplication);
                        }
                    }
                    else {
                        // Same construction as the no-match case above, used when the root has no
                        // children at all.
                        XmlElement newApplication = doc.CreateElement("application");
                        attr = doc.CreateAttribute("version");
                        attr.Value = this.ClickOnceVersion;
                        newApplication.Attributes.Append(attr);
                        docElem.AppendChild(newApplication);
                        AddPublishOptions(doc, newApplication);
                    }

                    try {
                        // Creating the writer with a file name creates or truncates the file, so
                        // the in-memory document replaces the old content completely, as indented
                        // UTF-8.
                        textWriter = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
                        textWriter.Formatting = Formatting.Indented;
                        doc.WriteTo(textWriter);
                        textWriter.Flush();
                    }
                    finally {
                        if (textWriter != null) {
                            textWriter.Close();
                        }
                    }
                    // Returning here prevents the fresh-document code below from overwriting the
                    // file that was just saved.
                    return;
                }

                // Fresh-file path. The root is stamped version 1.2, and LoadPublishOptions treats
                // that version as current. Only a file marked "1.1" is sent through
                // TransformPublishFormat.
                textWriter = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
                textWriter.Formatting = Formatting.Indented;
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement("publishConfiguration");
                textWriter.WriteAttributeString("version", "1.2");
                textWriter.WriteAttributeString("activeTab", deploymentTabs.SelectedIndex.ToString());
                textWriter.WriteAttributeString("lastOpenedMSI", msiPathText.Text.Trim());

                textWriter.WriteStartElement("application");
                textWriter.WriteAttributeString("version", this.ClickOnceVersion);

                textWriter.WriteStartElement("signingOptions");
                // An optional element is written only when its trimmed text is non-empty. The path
                // goes through ReplaceWithStandardPath, and LoadPublishOptions passes the stored
                // value through ReplaceWithLocalPath when reading it back.
                if (!String.IsNullOrEmpty(clickonceCertFileText.Text.Trim())) {
                    textWriter.WriteStartElement("certificatePath");
                    textWriter.WriteValue(ReplaceWithStandardPath(clickonceCertFileText.Text));
                    textWriter.WriteEndElement();
                }
                // The password is stored as the output of Crypto.Encrypt with cryptoKey. On load,
                // Crypto.Decrypt with the same key reverses it, and any exception there leaves the
                // password box empty.
                if (!String.IsNullOrEmpty(clickonceCertPwdText.Text.Trim())) {
                    textWriter.WriteStartElement("certificatePassword");
                    Crypto crypter = new Crypto(SymmProvEnum.Rijndael);
                    textWriter.WriteValue(Crypto.Encrypt(clickonceCertPwdText.Text.Trim(), cryptoKey));
                    textWriter.WriteEndElement();
                }
                // Both hash flags are always written as "true" or "false". The loader compares the
                // trimmed text with "true" using ==, so any other text, "True" included, reads
                // back as unchecked.
                textWriter.WriteStartElement("sha1");
                textWriter.WriteValue(clickonceSHA1.Checked ? "true" : "false");
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("sha256");
                textWriter.WriteValue(clickonceSHA256.Checked ? "true" : "false");
                textWriter.WriteEndElement();
                // The emptiness test uses the trimmed text, but the untrimmed text is written; the
                // loader trims it when reading.
                if (!String.IsNullOrEmpty(timestampText.Text.Trim())) {
                    textWriter.WriteStartElement("timestamp");
                    textWriter.WriteValue(timestampText.Text);
                    textWriter.WriteEndElement();
                }
                if (!String.IsNullOrEmpty(timestampSHA256Text.Text.Trim())) {
                    textWriter.WriteStartElement("timestampSHA256");
                    textWriter.WriteValue(timestampSHA256Text.Text);
                    textWriter.WriteEndElement();
                }
                textWriter.WriteEndElement();

                // The provider URL and minimum version are trimmed before writing, and
                // runAfterInstalling is always written as "true" or "false".
                textWriter.WriteStartElement("deploymentOptions");
                if (!String.IsNullOrEmpty(clickonceUrlText.Text.Trim())) {
                    textWriter.WriteStartElement("providerURL");
                    textWriter.WriteValue(clickonceUrlText.Text.Trim());
                    textWriter.WriteEndElement();
                }
                if (!String.IsNullOrEmpty(clickonceMinVerText.Text.Trim())) {
                    textWriter.WriteStartElement("minimumVersion");
                    textWriter.WriteValue(clickonceMinVerText.Text.Trim());
                    textWriter.WriteEndElement();
                }
                textWriter.WriteStartElement("runAfterInstalling");
                textWriter.WriteValue(runAfterInstalling ? "true" : "false");
                textWriter.WriteEndElement();
                // Written only when the trimmed field is non-empty; the value itself is written
                // untrimmed.
                if (!String.IsNullOrEmpty(supportUrl.Trim())) {
                    textWriter.WriteStartElement("supportUrl");
                    textWriter.WriteValue(supportUrl);
                    textWriter.WriteEndElement();
                }
                textWriter.WriteEndElement();

                // The eight preference values come from form fields, not controls. configsDir is
                // written even when it is empty, while the other seven are boolean flags.
                textWriter.WriteStartElement("preferences");
                textWriter.WriteStartElement("showErrors");
                textWriter.WriteValue(showErrors ? "true" : "false");
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("showGUI");
                textWriter.WriteValue(showGUI ? "true" : "false");
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("generateLogFile");
                textWriter.WriteValue(generateLogFile ? "true" : "false");
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("showRegMsg");
                textWriter.WriteValue(showRegMsg ? "true" : "false");
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("showRunningApplicationsWarning");
                textWriter.WriteValue(showRunningApplicationsWarning ? "true" : "false");
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("generateConfig");
                textWriter.WriteValue(generateConfig ? "true" : "false");
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("separateConfigDirs");
                textWriter.WriteValue(separateConfigDirs ? "true" : "false");
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("configsDir");
                textWriter.WriteValue(configsDir);
                textWriter.WriteEndElement();
                textWriter.WriteEndElement();

                // Field-to-attribute mapping: installFromCustomLocation is stored as
                // installFromUrl, and prerequisitesCustomLocation as installUrl.
                // LoadPublishOptions reads the same attribute names back into the same fields.
                textWriter.WriteStartElement("prerequisites");
                textWriter.WriteAttributeString("createSetupProgram", this.createPrerequisites ? "true" : "false");
                textWriter.WriteAttributeString("installFromVendor", this.installFromVendor ? "true" : "false");
                textWriter.WriteAttributeString("installFromUrl", this.installFromCustomLocation ? "true" : "false");
                textWriter.WriteAttributeString("installUrl", this.prerequisitesCustomLocation);
                textWriter.WriteAttributeString("bootstrapperPath", this.prerequisitesBootstrapperPath);
                // GetKeyList and GetValueList are index-aligned, so the nth code is paired with
                // the nth display name. Products are written in the list's key order, and an empty
                // list leaves prerequisites with attributes only.
                for (int n = 0; n < this.prerequisitesList.Count; n++) {
                    textWriter.WriteStartElement("product");
                    textWriter.WriteAttributeString("code", (string)this.prerequisitesList.GetKeyList()[n]);
                    textWriter.WriteAttributeString("displayName", (string)this.prerequisitesList.GetValueList()[n]);
                    textWriter.WriteEndElement();
                }
                textWriter.WriteEndElement();

                // Closes application and then the publishConfiguration root.
                textWriter.WriteEndElement();
                textWriter.WriteEndElement();
                textWriter.Flush();
            }
            finally {
                if (textWriter != null) {
                    textWriter.Close();
                }
            }
        }

        /// <summary>
        /// Deletes any existing file and writes a configuration root. It holds one application
        /// element (name, publisher, version) and five of the preference flags; generateConfig,
        /// separateConfigDirs and configsDir are not included, unlike the publish file.
        /// </summary>
        private void CreateLauncherOptions(string fileName) {
            XmlTextWriter textWriter = null;
            try{
                if(File.Exists(fileName)) {
                    File.Delete(fileName);
                }

                textWriter = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
                textWriter.Formatting = Formatting.Indented;
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement("configuration");
                textWriter.WriteStartElement("application");
                // Only an ApplicationName that equals string.Empty exactly falls back to
                // ApplicationManifest; any other value, whitespace included, is written as it is.
                textWriter.WriteAttributeString("name", (this.ApplicationName == string.Empty) ? this.ApplicationManifest : this.ApplicationName);
                textWriter.WriteAttributeString("publisher", this.Publisher);
                textWriter.WriteAttributeString("version", this.ClickOnceVersion);
                textWriter.WriteEndElement();

                textWriter.WriteStartElement("preferences");
                textWriter.WriteStartElement("showErrors");
                textWriter.WriteValue(showErrors ? "true" : "false");
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("showGUI");
                textWriter.WriteValue(showGUI ? "true" : "false");
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("generateLogFile");
                textWriter.WriteValue(generateLogFile ? "true" : "false");
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("showRegMsg");
                textWriter.WriteValue(showRegMsg ? "true" : "false");
                textWriter.WriteEndElement();
                textWriter.WriteStartElement("showRunningApplicationsWarning");
                textWriter.WriteValue(showRunningApplicationsWarning ? "true" : "false");
                textWriter.WriteEndElement();
                textWriter.WriteEndElement();
                textWriter.Flush();
            } 
            finally {
                if (textWriter != null) {
                    textWriter.Close();
                }
            }
        }

        /// <summary>
        /// Converts a 1.1 document, where each child element's name carries the version, into
        /// application elements with a version attribute. The name is lower-cased and every "v" is
        /// removed, so an element named "V2.1" becomes version "2.1". Deep copies of each child's
        /// content are moved across, the root is marked 1.2, and the file is rewritten at once.
        /// </summary>
        private void TransformPublishFormat(string fileName, XmlDocument doc, XmlElement rootElem) {
            XmlNode elem;
            XmlElement newElem;
            XmlAttribute attr;
            // New elements are collected first because RemoveAll on the root, below, empties the
            // child list that the loop walks.
            List<XmlElement> newNodes = new List<XmlElement>();
            XmlNodeList nodes = rootElem.ChildNodes;

            for(int n = 0; n < nodes.Count; n++) {
                elem = nodes[n];
                newElem = doc.CreateElement("application");
                attr = doc.CreateAttribute("version");
                // Every "v" anywhere in the name is removed, not only a leading one.
                attr.Value = (elem.Name.ToLower()).Replace("v", String.Empty);
                newElem.Attributes.Append(attr);

                if (elem.HasChildNodes) {
                    foreach(XmlNode innerElem in elem.ChildNodes){
                        // Deep clones are used because the originals are detached by RemoveAll
                        // below.
                        newElem.AppendChild(innerElem.CloneNode(true));
                    }
                }
                newNodes.Add(newElem);
            }
            // Removes all of the root's children and attributes. The loader has already read
            // activeTab and lastOpenedMSI before calling this method, and after conversion the
            // root keeps only its new version attribute.
            rootElem.RemoveAll();

            // Marking the root 1.2 means later loads skip the conversion.
            attr = doc.CreateAttribute("version");
            attr.Value = "1.2";
            rootElem.Attributes.Append(attr);
            if (newNodes.Count > 0) {
                foreach (XmlElement innerElem in newNodes) {
                    rootElem.AppendChild(innerElem);
                }
            }

            // The converted document is written back to the same file straight away, so the
            // conversion happens once per file.
            XmlTextWriter textWriter = null;
            try {
                textWriter = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
                textWriter.Formatting = Formatting.Indented;
                doc.WriteTo(textWriter);
                textWriter.Flush();
            }
            finally {
                if (textWriter != null) {
                    textWriter.Close();
                }
            }
        }

        /// <summary>
        /// ver selects which application element to read; it is also stored in ClickOnceVersion on
        /// the attribute path. Unless reload is true, the version attributes of the other
        /// application elements are added to clickonceVersionList, so a reload does not add
        /// duplicate entries. The finally block always releases the SHA lock and tries to select
        /// ClickOnceVersion in the list.
        /// </summary>
        private void LoadPublishOptions(string fileName, string ver, bool reload) {
            // Held for the whole load and cleared in the finally block, so the lock is released
            // even if parsing throws.
            lockSHASelectors = true;
            try {
                if(File.Exists(fileName)) {
                    XmlDocument doc = new XmlDocument();
                    XmlTextReader textReader = null;

                    try {
                        textReader = new XmlTextReader(fileName);
                        textReader.XmlResolver = null;
                        doc.Load(textReader);
                    }
                    finally {
                        if(textReader != null) {
                            textReader.Close();
                        }
                    }

                    XmlElement docElem = doc.DocumentElement;
                    XmlAttribute attrActiveTab = docElem.Attributes["activeTab"];
                    if (attrActiveTab != null) {
                        // Only "1" selects the second tab; any other value, such as "2", falls
                        // back to the first tab.
                        deploymentTabs.SelectedIndex = attrActiveTab.Value == "1" ? 1 : 0;
                    }
                    XmlAttribute attrMSI = docElem.Attributes["lastOpenedMSI"];
                    if (attrMSI != null && !String.IsNullOrEmpty(attrMSI.Value)) {
                        msiPathText.Text = attrMSI.Value;
                    }
                    
                    // A root with attributes is read as the per-version layout. A root without
                    // attributes takes the older path below, which reads the first sections found
                    // by tag name and then deletes the file.
                    if (docElem.HasAttributes) {
                        XmlNode elem = null;
                        XmlNode curNode = null;
                        XmlNode lastNode = null;
                        // Set before the search so that the list selection in the finally block
                        // and a later CreatePublishOptions use the requested version.
                        ClickOnceVersion = ver;
                        XmlAttribute attr = docElem.Attributes["version"];
                        // A 1.1 file is converted and saved before reading; docElem is fetched
                        // again so the loop walks the converted tree.
                        if (attr != null && Utilities.CompareOBDELIXStrings(attr.Value, "1.1")) {
                            TransformPublishFormat(fileName, doc, docElem);
                            docElem = doc.DocumentElement;
                        }
                        
                        XmlNodeList nodes = docElem.ChildNodes;
                        // The loop does not break, so lastNode ends as the last versioned
                        // application element and curNode as the last one matching ver. For
                        // example, with versions 1.0, 1.1 and 1.2 and ver "1.1", the 1.1 element
                        // is read and 1.0 and 1.2 are added to the list.
                        for(int n = 0; n < nodes.Count; n++) {
                            elem = nodes[n];
                            if(Utilities.CompareOBDELIXStrings(elem.Name, "application")) {
                                attr = elem.Attributes["version"];
                                if(attr != null) {
                                    lastNode = elem;
                                    if(Utilities.CompareOBDELIXStrings(attr.Value, ver)) {
                                        curNode = elem;
                                    }
                                    else if (!reload) {
                                        clickonceVersionList.Items.Add(attr.Value);
                                    }
                                }
                            }
                        }
                        // If the requested version has no entry, the last stored version's
                        // settings are loaded instead. A new version number therefore starts from
                        // the most recently listed settings.
                        if (curNode == null) {
                            curNode = lastNode;
                        }
                        if(curNode != null) {
                            // The indexer returns the first child element with that name. Only
                            // entries that have child nodes are read, and FirstChild is taken as
                            // their text, so an empty element such as <timestamp/> leaves its
                            // control unchanged.
                            XmlElement certElem = curNode["signingOptions"];
                            if(certElem != null) {
                                if(certElem.HasChildNodes) {
                                    nodes = certElem.ChildNodes;
                                    for(int n = 0; n < nodes.Count; n++) {
                                        elem = nodes[n];
                                        if(elem.HasChildNodes) {
                                            if(Utilities.CompareOBDELIXStrings(elem.Name, "certificatePath")) {
                                                clickonceCertFileText.Text = ReplaceWithLocalPath(elem.FirstChild.Value.Trim());
                                            }
                                            else if(Utilities.CompareOBDELIXStrings(elem.Name, "certificatePassword")) {
                                                // A value that fails to decrypt clears the password
                                                // instead of aborting the whole load.
                                                try {
                                                    clickonceCertPwdText.Text = Crypto.Decrypt(elem.FirstChild.Value.Trim(), cryptoKey);
                                                }
                                                catch(Exception) {
                                                    clickonceCertPwdText.Text = String.Empty;
                                                }
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(elem.Name, "sha1")) {
                                                // Exact, case-sensitive comparison of the trimmed
                                                // text: "true" checks the box, anything else clears
                                                // it. The SHA lock is held at this point.
                                                clickonceSHA1.Checked = (elem.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(elem.Name, "sha256")) {
                                                clickonceSHA256.Checked = (elem.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if(Utilities.CompareOBDELIXStrings(elem.Name, "timestamp")) {
                                                timestampText.Text = elem.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(elem.Name, "timestampSHA256")) {
                                                timestampSHA256Text.Text = elem.FirstChild.Value.Trim();
                                            }
                                        }
                                    }
                                }
                            }

                            // Deployment entries are matched by name under CompareOBDELIXStrings.
                            // Unknown names are ignored, and names not present leave their fields
                            // as they were.
                            certElem = curNode["deploymentOptions"];
                            if(certElem != null) {
                                if(certElem.HasChildNodes) {
                                    nodes = certElem.ChildNodes;
                                    for(int n = 0; n < nodes.Count; n++) {
                                        elem = nodes[n];
                                        if(elem.HasChildNodes) {
                                            if (Utilities.CompareOBDELIXStrings(elem.Name, "providerURL")) {
                                                clickonceUrlText.Text = elem.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(elem.Name, "minimumVersion")) {
                                                clickonceMinVerText.Text = elem.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(elem.Name, "supportURL")) {
                                                supportUrl = elem.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(elem.Name, "runAfterInstalling")) {
                                                runAfterInstalling = (elem.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                        }
                                    }
                                }
                            }

                            // Restores the preference fields read from the file; any flag not
                            // present keeps its current value.
                            certElem = curNode["preferences"];
                            if(certElem != null) {
                                if(certElem.HasChildNodes) {
                                    nodes = certElem.ChildNodes;
                                    for(int n = 0; n < nodes.Count; n++) {
                                        elem = nodes[n];
                                        if(elem.HasChildNodes) {
                                            if(Utilities.CompareOBDELIXStrings(elem.Name, "showErrors")) {
                                                showErrors = (elem.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if(Utilities.CompareOBDELIXStrings(elem.Name, "showGUI")) {
                                                showGUI = (elem.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(elem.Name, "generateLogFile")) {
                                                generateLogFile = (elem.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(elem.Name, "showRegMsg")) {
                                                showRegMsg = (elem.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(elem.Name, "showRunningApplicationsWarning")) {
                                                showRunningApplicationsWarning = (elem.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(elem.Name, "generateConfig")) {
                                                generateConfig = (elem.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(elem.Name, "separateConfigDirs")) {
                                                separateConfigDirs = (elem.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(elem.Name, "configsDir")) {
                                                configsDir = elem.FirstChild.Value.Trim();
                                            }
                                        }
                                    }
                                }
                            }
                            
                            // Each prerequisites attribute is applied only if present. Flags
                            // become true only when the value matches "true" under
                            // CompareOBDELIXStrings, and the two paths are taken as they stand.
                            certElem = curNode["prerequisites"];
                            if(certElem != null) {
                                if(certElem.HasAttributes) {
                                    XmlAttribute prereqAttr = certElem.Attributes["createSetupProgram"];
                                    if(prereqAttr != null) {
                                        this.createPrerequisites = (Utilities.CompareOBDELIXStrings(prereqAttr.Value, "true") ? true : false);
                                    }
                                    prereqAttr = certElem.Attributes["installFromVendor"];
                                    if (prereqAttr != null) {
                                        this.installFromVendor = (Utilities.CompareOBDELIXStrings(prereqAttr.Value, "true") ? true : false);                                    
                                    }
                                    prereqAttr = certElem.Attributes["installFromUrl"];
                                    if (prereqAttr != null) {
                                        this.installFromCustomLocation = (Utilities.CompareOBDELIXStrings(prereqAttr.Value, "true") ? true : false);
                                    }
                                    prereqAttr = certElem.Attributes["installUrl"];
                                    if (prereqAttr != null) {
                                        this.prerequisitesCustomLocation = prereqAttr.Value;
                                    }
                                    prereqAttr = certElem.Attributes["bootstrapperPath"];
                                    if (prereqAttr != null) {
                                        this.prerequisitesBootstrapperPath = prereqAttr.Value;
                                    }
                                }
                                // Products are merged into prerequisitesList through the indexer.
                                // An existing code gets the stored display name, a new code is
                                // added, and codes not in the file stay. Entries with an empty
                                // trimmed code or display name are skipped.
                                if(certElem.HasChildNodes) {
                                    nodes = certElem.ChildNodes;
                                    for(int n = 0; n < nodes.Count; n++) {
                                        elem = nodes[n];
                                        if (Utilities.CompareOBDELIXStrings(elem.Name, "product")) {
                                            attr = elem.Attributes["code"];
                                            if (attr != null) {
                                                string prereqCode = attr.Value.Trim();
                                                attr = elem.Attributes["displayName"];
                                                if (attr != null) {
                                                    string prereqDisplayName = attr.Value.Trim();
                                                    if (!String.IsNullOrEmpty(prereqCode) && !String.IsNullOrEmpty(prereqDisplayName)) {
                                                        this.prerequisitesList[prereqCode] = prereqDisplayName;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else {
                            // No versioned application element exists, so nothing is read into the
                            // controls; both sections are only flagged as changed.
                            this.preferencesChanged = true;
                            this.prerequisitesChanged = true;
                        }
                    }
                    else {
                        // Older layout. GetElementsByTagName searches the whole document and only
                        // the first match of each section is read. The finally block deletes the
                        // file whether or not the reading succeeds.
                        try {
                            this.preferencesChanged = true;
                            // Flagged before reading; prerequisitesChanged is not set on this
                            // path.
                            XmlNodeList docsReview = doc.GetElementsByTagName("signingOptions");
                            if (docsReview.Count > 0) {
                                XmlNode row = docsReview[0];
                                if (row.HasChildNodes) {
                                    XmlNode cell;
                                    XmlNodeList items = row.ChildNodes;
                                    for(int n = 0; n < items.Count; n++) {
                                        cell = items[n];
                                        if (cell.HasChildNodes) {
                                            if(Utilities.CompareOBDELIXStrings(cell.Name, "certificatePath")) {
                                                clickonceCertFileText.Text = ReplaceWithLocalPath(cell.FirstChild.Value.Trim());
                                            }
                                            else if(Utilities.CompareOBDELIXStrings(cell.Name, "certificatePassword")) {
                                                try {
                                                    clickonceCertPwdText.Text = Crypto.Decrypt(cell.FirstChild.Value.Trim(), cryptoKey);
                                                }
                                                catch(Exception) {
                                                    clickonceCertPwdText.Text = String.Empty;
                                                }
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(cell.Name, "sha1")) {
                                                clickonceSHA1.Checked = (cell.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(cell.Name, "sha256")) {
                                                clickonceSHA256.Checked = (cell.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(cell.Name, "timestamp")) {
                                                timestampText.Text = cell.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(cell.Name, "timestampSHA256")) {
                                                timestampSHA256Text.Text = cell.FirstChild.Value.Trim();
                                            }
                                        }
                                    }
                                }
                            }

                            // Reads the same deployment entries as the versioned path, from the
                            // first deploymentOptions element anywhere in the document.
                            docsReview = doc.GetElementsByTagName("deploymentOptions");
                            if(docsReview.Count > 0) {
                                XmlNode row = docsReview[0];
                                if(row.HasChildNodes) {
                                    XmlNode cell;
                                    XmlNodeList items = row.ChildNodes;
                                    for(int n = 0; n < items.Count; n++) {
                                        cell = items[n];
                                        if(cell.HasChildNodes) {
                                            if(Utilities.CompareOBDELIXStrings(cell.Name, "providerURL")) {
                                                clickonceUrlText.Text = cell.FirstChild.Value.Trim();
                                            }
                                            else if(Utilities.CompareOBDELIXStrings(cell.Name, "minimumVersion")) {
                                                clickonceMinVerText.Text = cell.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(cell.Name, "supportURL")) {
                                                supportUrl = cell.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(cell.Name, "runAfterInstalling")) {
                                                runAfterInstalling = (cell.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                        }
                                    }
                                }
                            }

                            // Reads the same eight preference entries as the versioned path, from
                            // the first preferences element in the document.
                            docsReview = doc.GetElementsByTagName("preferences");
                            if(docsReview.Count > 0) {
                                XmlNode row = docsReview[0];
                                if (row.HasChildNodes) {
                                    XmlNode cell;
                                    XmlNodeList items = row.ChildNodes;
                                    for(int n = 0; n < items.Count; n++) {
                                        cell = items[n];
                                        if(cell.HasChildNodes) {
                                            if(Utilities.CompareOBDELIXStrings(cell.Name, "showErrors")) {
                                                showErrors = (cell.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if(Utilities.CompareOBDELIXStrings(cell.Name, "showGUI")) {
                                                showGUI = (cell.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(cell.Name, "generateLogFile")) {
                                                generateLogFile = (cell.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(cell.Name, "showRegMsg")) {
                                                showRegMsg = (cell.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(cell.Name, "showRunningApplicationsWarning")) {
                                                showRunningApplicationsWarning = (cell.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(cell.Name, "generateConfig")) {
                                                generateConfig = (cell.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(cell.Name, "separateConfigDirs")) {
                                                separateConfigDirs = (cell.FirstChild.Value.Trim() == "true" ? true : false);
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(cell.Name, "configsDir")) {
                                                configsDir = cell.FirstChild.Value.Trim();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally {
                            // Runs even when parsing above throws, so the file is removed in both
                            // cases; any exception still propagates after the delete.
                            File.Delete(fileName);
                        }
                    }
                }
            }
            finally {
                lockSHASelectors = false;
                // IndexOf returns -1 when ClickOnceVersion is not among the items, which leaves
                // the list with no selection. On the versioned path the requested version itself
                // is not added above, so it is selected only if the list already holds it.
                clickonceVersionList.SelectedIndex = clickonceVersionList.Items.IndexOf(this.ClickOnceVersion);
            }
        }

        /// <summary>
        /// When defaultState is true, the checkboxes are set to the default for the current flags:
        /// SHA-256 checked and SHA-1 following appendCertEnabled when sha256Enabled is set,
        /// otherwise SHA-1 only. When it is false, an invalid combination is corrected and
        /// certDataChanged is set. The lock is held while the boxes change and released at the end.
        /// </summary>
        private void CheckClickOnceSHASelectorState(bool defaultState) {
            lockSHASelectors = true;
            if (defaultState) {
                if (sha256Enabled) {
                    if (!clickonceSHA256.Checked) { clickonceSHA256.Checked = true; }
                    // With appendCertEnabled false, this leaves SHA-256 alone; with it true, both
                    // are checked.
                    if (clickonceSHA1.Checked != appendCertEnabled) { clickonceSHA1.Checked = appendCertEnabled; }
                }
                else {
                    if (!clickonceSHA1.Checked) { clickonceSHA1.Checked = true; }
                    if(clickonceSHA256.Checked) {clickonceSHA256.Checked = false; }
                }
            }
            else {
                if (sha256Enabled) {
                    if (!appendCertEnabled) {
                        // Without appending, exactly one hash must be chosen. Both checked, or
                        // neither, resolves to SHA-256 only; a single box already checked is left
                        // as the user chose it.
                        if (clickonceSHA256.Checked && clickonceSHA1.Checked || (!clickonceSHA256.Checked && !clickonceSHA1.Checked)) {
                            clickonceSHA1.Checked = false;
                            clickonceSHA256.Checked = true;
                            certDataChanged = true;
                        }
                    }
                    else {
                        // With appending allowed, any non-empty selection is kept; only an empty
                        // selection is replaced by both hashes.
                        if (!clickonceSHA256.Checked && !clickonceSHA1.Checked) {
                            clickonceSHA1.Checked = true;
                            clickonceSHA256.Checked = true;
                            certDataChanged = true;
                        }
                    }
                }
                else {
                    // When SHA-256 is not enabled, the only valid state is SHA-1 alone. Each
                    // corrected box marks certDataChanged.
                    if (!clickonceSHA1.Checked) {
                        clickonceSHA1.Checked = true;
                        certDataChanged = true;
                    }
                    if(clickonceSHA256.Checked) {
                        clickonceSHA256.Checked = false;
                        certDataChanged = true;
                    }
                }
            }
            lockSHASelectors = false;
        }
        
        /// <summary>
        /// Creates a certificate file at the path chosen in the save dialog and puts that path in
        /// the certificate box. Signer.CreateSelfSignCertificatePfx is tried first. If it throws,
        /// the error is reported and the file is written instead from the bytes returned by
        /// CreateCertificate. An error in that fallback is shown in a message box.
        /// </summary>
        private void btnNewPfx_Click(object sender, System.EventArgs e) {
            MainWindow dummyWindow;
            // The dialog's owner is built from the package handle when there is a package, and
            // from this form's own handle otherwise.
            if (package == null) {
                dummyWindow = new MainWindow(this.Handle);
            }
            else {
                dummyWindow = new MainWindow(package.Handle);
            }
            if (savePfxDialog.ShowDialog(dummyWindow) == DialogResult.OK) {
                FileStream output = null;
                try{
                    bool bError = false;
                    try {
                        // The subject is "CN=" followed by the publisher text, or by the current
                        // Windows user name when the publisher box is empty.
                        string publisherCommonName = String.IsNullOrEmpty(this.clickoncePublisherText.Text) ? Environment.UserName : this.clickoncePublisherText.Text;
                        Signer.CreateSelfSignCertificatePfx("CN=" + publisherCommonName, null, this.savePfxDialog.FileName);
                        this.clickonceCertFileText.Text = this.savePfxDialog.FileName;
                    }
                    catch(Exception ex) {
                        bError = true;
                        Utilities.ReportError("ObroVik for Microsoft Office and .NET error", ex, false);
                    }
                    // Fallback path, taken only when the first attempt threw.
                    if(bError) {
                        CspParameters cspParams = new CspParameters();
                        cspParams.KeyNumber = (int)KeyNumber.Signature;
                        cspParams.KeyContainerName = WindowsIdentity.GetCurrent().Name;
                        cspParams.ProviderType = 1; // PROV_RSA_FULL

                        byte[] certBytes = CreateCertificate(cspParams);
                        // FileMode.Create overwrites a file that already exists at the chosen
                        // path.
                        output = new FileStream(savePfxDialog.FileName, FileMode.Create);
                        output.Write(certBytes, 0, certBytes.Length);
                        this.clickonceCertFileText.Text = savePfxDialog.FileName;
                    }
                }
                catch(Exception onSave) {
                    // Exceptions from the fallback, such as failing to create or write the file,
                    // are shown to the user and not rethrown.
                    Utilities.MessageBox(this, FormStartPosition.CenterParent, onSave.Message, 
                        onSave.Source, MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
                }
                finally {
                    // The stream exists only on the fallback path; closing it here also covers a
                    // failed write.
                    if(output != null) {
                        output.Close();
                    }
                }
            }
        }
    }
}
