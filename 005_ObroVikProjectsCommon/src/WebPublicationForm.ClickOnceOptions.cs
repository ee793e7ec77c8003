/*
 * Saves and restores the form's ClickOnce publishing settings in an XML file, writes a separate
 * launcher configuration file, keeps the SHA-1 and SHA-256 signing checkboxes consistent, and
 * creates a self-signed PFX certificate on request. CreatePublishOptions and LoadPublishOptions
 * work as a pair. The settings file's root element holds application children, and each child has
 * a version attribute. The form's ClickOnceVersion selects which child is written, and the ver
 * argument selects which one is read. LoadPublishOptions upgrades a format 1.1 file through
 * TransformPublishFormat before reading it. It also reads and then deletes a file whose root has
 * no attributes. LoadPublishOptions and CheckClickOnceSHASelectorState hold lockSHASelectors true
 * while they change the hash checkboxes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using ObroVik.Wizard;

namespace ObroVik.Projects.Common
{
    #region WebPublicationForm

    public partial class WebPublicationForm : Form, IApplicationContext
    {
        /// <summary>
        /// Writes the current form state into the settings file. An existing file is loaded and
        /// patched in place, so application elements for other versions survive. A missing file is
        /// written from scratch with a single application element for ClickOnceVersion. In the
        /// patch path the per-version content comes from AddPublishOptions. In the new-file path
        /// the same sections are written inline below.
        /// </summary>
        private void CreatePublishOptions(string fileName)
        {
            XmlTextWriter writer = null;

            try
            {
                // The two branches produce the same element layout, but only the new-file branch
                // writes the root name publishConfiguration and the format version attribute 1.2.
                // An existing root keeps whatever name and version it already has.
                if (File.Exists(fileName))
                {
                    XmlDocument doc = new XmlDocument();
                    
                    XmlTextReader reader = null;

                    try
                    {
                        reader = new XmlTextReader(fileName);
                        // With no resolver, any DTD or external entity the file refers to is not
                        // fetched while the document loads.
                        reader.XmlResolver = null;
                        doc.Load(reader);
                    }
                    finally
                    {
                        if (reader != null)
                            reader.Close();
                    }

                    XmlElement settingsRoot = doc.DocumentElement;

                    // Each root attribute is updated when present and created otherwise, so a file
                    // written before the attribute existed gains it on the next save.
                    XmlAttribute attr = settingsRoot.Attributes["activeTab"];
                    if (attr != null)
                    {
                        // The tab index is stored as text, for example tab 1 becomes "1".
                        // LoadPublishOptions maps only "1" back to tab 1, and any other value
                        // selects tab 0.
                        attr.Value = deploymentTabs.SelectedIndex.ToString();
                    }
                    else
                    {
                        attr = doc.CreateAttribute("activeTab");
                        attr.Value = deploymentTabs.SelectedIndex.ToString();
                        settingsRoot.Attributes.Append(attr);
                    }

                    attr = settingsRoot.Attributes["lastOpenedMSI"];
                    if (attr != null)
                    {
                        // The MSI path is trimmed here. LoadPublishOptions restores it only when
                        // the stored value is not empty.
                        attr.Value = msiPathText.Text.Trim();
                    }
                    else
                    {
                        attr = doc.CreateAttribute("lastOpenedMSI");
                        attr.Value = msiPathText.Text.Trim();
                        settingsRoot.Attributes.Append(attr);
                    }
                    
                    // A root with no children has no application element at all, so one is created
                    // for the current version (see the else branch below).
                    if (settingsRoot.HasChildNodes)
                    {
                        XmlNode onode = null;

                        XmlNode onode2 = null;

                        XmlNodeList nl = settingsRoot.ChildNodes;
                        for (int i = 0; i < nl.Count; i++)
                        {
                            onode = nl[i];
                            // The first application element whose version attribute matches
                            // ClickOnceVersion is chosen, and the loop stops there. Application
                            // elements without a version attribute are passed over.
                            if (Utilities.CompareOBDELIXStrings(onode.Name, "application"))
                            {
                                attr = onode.Attributes["version"];
                                if (attr != null)
                                {
                                    if (Utilities.CompareOBDELIXStrings(attr.Value, ClickOnceVersion))
                                    {
                                        onode2 = onode;
                                        break;
                                    }
                                }
                            }
                        }

                        if (onode2 != null)
                        {
                            if (onode2.HasChildNodes)
                            {
                                // RemoveAll drops the attributes as well as the children, so the
                                // version attribute has to be added back before the element is
                                // refilled.
                                onode2.RemoveAll();

                                attr = doc.CreateAttribute("version");
                                attr.Value = ClickOnceVersion;
                                onode2.Attributes.Append(attr);
                            }

                            // A matching element with no children keeps its original version
                            // attribute and is filled directly.
                            AddPublishOptions(doc, (XmlElement)onode2);
                        }
                        else
                        {
                            // No element exists for this version yet, so a new one is appended
                            // after the existing ones, leaving the other versions' settings
                            // untouched.
                            XmlElement applicationElement = doc.CreateElement("application");

                            attr = doc.CreateAttribute("version");
                            attr.Value = ClickOnceVersion;
                            applicationElement.Attributes.Append(attr);

                            settingsRoot.AppendChild(applicationElement);

                            AddPublishOptions(doc, applicationElement);
                        }
                    }
                    else
                    {
                        XmlElement applicationElement = doc.CreateElement("application");

                        attr = doc.CreateAttribute("version");
                        attr.Value = ClickOnceVersion;
                        applicationElement.Attributes.Append(attr);

                        settingsRoot.AppendChild(applicationElement);

                        AddPublishOptions(doc, applicationElement);
                    }

                    try
                    {
                        // The whole patched document replaces the file's contents, written as
                        // indented UTF-8.
                        writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
                        writer.Formatting = Formatting.Indented;

                        doc.WriteTo(writer);
                        writer.Flush();

                    }
                    finally
                    {
                        if (writer != null)
                            writer.Close();
                    }
                }
                else
                {
                    // From here the file is built element by element. Every WriteStartElement must
                    // be balanced by a WriteEndElement in the same nesting order, or later
                    // sections end up inside the wrong parent.
                    writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
                    writer.Formatting = Formatting.Indented;

                    writer.WriteStartDocument();

                    writer.WriteStartElement("publishConfiguration");

                    // Version 1.2 is the layout LoadPublishOptions reads directly. A file marked
                    // 1.1 is converted first by TransformPublishFormat.
                    writer.WriteAttributeString("version", "1.2");

                    writer.WriteAttributeString("activeTab", deploymentTabs.SelectedIndex.ToString());

                    writer.WriteAttributeString("lastOpenedMSI", msiPathText.Text.Trim());
                    
                    writer.WriteStartElement("application");

                    // The version attribute is how both CreatePublishOptions and
                    // LoadPublishOptions locate this element among the application children.
                    writer.WriteAttributeString("version", ClickOnceVersion);

                    writer.WriteStartElement("signingOptions");

                    //write out cert path
                    if (!String.IsNullOrEmpty(clickonceCertFileText.Text.Trim()))
                    {
                        // The path is only written when the trimmed text is not empty. It is
                        // stored through ReplaceWithStandardPath and read back through
                        // ReplaceWithLocalPath in LoadPublishOptions.
                        writer.WriteStartElement("certificatePath");
                        writer.WriteValue(ReplaceWithStandardPath(clickonceCertFileText.Text));
                        writer.WriteEndElement();
                    }

                    //write out cert password
                    if (!String.IsNullOrEmpty(clickonceCertPwdText.Text.Trim()))
                    {
                        writer.WriteStartElement("certificatePassword");
                        Crypto crypto = new Crypto(SymmProvEnum.Rijndael);
                        // The password is stored encrypted with cryptoKey. LoadPublishOptions
                        // decrypts it with the same key and empties the field if decryption
                        // throws.
                        writer.WriteValue(Crypto.Encrypt(clickonceCertPwdText.Text.Trim(), cryptoKey));
                        writer.WriteEndElement();
                    }

                    //write out sha1
                    writer.WriteStartElement("sha1");
                    // The flag is written as the literal "true" or "false". On load, only the
                    // exact trimmed text "true" checks the box.
                    writer.WriteValue(clickonceSHA1.Checked ? "true" : "false");
                    writer.WriteEndElement();

                    //write out sha256
                    writer.WriteStartElement("sha256");
                    writer.WriteValue(clickonceSHA256.Checked ? "true" : "false");
                    writer.WriteEndElement();

                    //write out timestamp
                    if (!String.IsNullOrEmpty(timestampText.Text.Trim()))
                    {
                        writer.WriteStartElement("timestamp");
                        // Presence is tested on the trimmed text, but the value is written as
                        // typed. The loader trims it when reading it back.
                        writer.WriteValue(timestampText.Text);
                        writer.WriteEndElement();
                    }

                    //write out SHA256 timestamp
                    if (!String.IsNullOrEmpty(timestampSHA256Text.Text.Trim()))
                    {
                        writer.WriteStartElement("timestampSHA256");
                        writer.WriteValue(timestampSHA256Text.Text);
                        writer.WriteEndElement();
                    }

                    // Closes signingOptions, so the following deploymentOptions element becomes a
                    // sibling inside application.
                    writer.WriteEndElement();

                    writer.WriteStartElement("deploymentOptions");

                    //write out url
                    if (!String.IsNullOrEmpty(clickonceUrlText.Text.Trim()))
                    {
                        // The provider URL and the minimum version are both trimmed before
                        // writing. An empty field produces no element, so the loader leaves the
                        // matching control unchanged.
                        writer.WriteStartElement("providerURL");
                        writer.WriteValue(clickonceUrlText.Text.Trim());
                        writer.WriteEndElement();
                    }

                    //write out min ver
                    if (!String.IsNullOrEmpty(clickonceMinVerText.Text.Trim()))
                    {
                        writer.WriteStartElement("minimumVersion");
                        writer.WriteValue(clickonceMinVerText.Text.Trim());
                        writer.WriteEndElement();
                    }

                    //write out local installation
                    writer.WriteStartElement("runAfterInstalling");
                    // runAfterInstalling is a form field rather than a control, and is written
                    // every time regardless of its value.
                    writer.WriteValue(runAfterInstalling ? "true" : "false");
                    writer.WriteEndElement();

                    //write out Support URL
                    if (!String.IsNullOrEmpty(supportUrl.Trim()))
                    {
                        // The support URL is written only when it is not blank after trimming.
                        writer.WriteStartElement("supportUrl");
                        writer.WriteValue(supportUrl);
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();

                    // The preferences section holds eight entries. CreateLauncherOptions writes
                    // only the first five of them, into the launcher file.
                    writer.WriteStartElement("preferences");

                    writer.WriteStartElement("showErrors");
                    writer.WriteValue(showErrors ? "true" : "false");
                    writer.WriteEndElement();

                    writer.WriteStartElement("showGUI");
                    writer.WriteValue(showGUI ? "true" : "false");
                    writer.WriteEndElement();

                    writer.WriteStartElement("generateLogFile");
                    writer.WriteValue(generateLogFile ? "true" : "false");
                    writer.WriteEndElement();

                    writer.WriteStartElement("showRegMsg");
                    writer.WriteValue(showRegMsg ? "true" : "false");
                    writer.WriteEndElement();

                    writer.WriteStartElement("showRunningApplicationsWarning");
                    writer.WriteValue(showRunningApplicationsWarning ? "true" : "false");
                    writer.WriteEndElement();

                    writer.WriteStartElement("generateConfig");
                    writer.WriteValue(generateConfig ? "true" : "false");
                    writer.WriteEndElement();

                    writer.WriteStartElement("separateConfigDirs");
                    writer.WriteValue(separateConfigDirs ? "true" : "false");
                    writer.WriteEndElement();

                    writer.WriteStartElement("configsDir");
                    // configsDir is written without an emptiness check, unlike the optional
                    // signing and deployment values above.
                    writer.WriteValue(configsDir);
                    writer.WriteEndElement();
                    
                    writer.WriteEndElement();

                    writer.WriteStartElement("prerequisites");

                    // Prerequisite switches are stored as attributes, not child elements.
                    // LoadPublishOptions reads them back from the same attribute names.
                    writer.WriteAttributeString("createSetupProgram", createPrerequisites ? "true" : "false");

                    writer.WriteAttributeString("installFromVendor", installFromVendor ? "true" : "false");

                    writer.WriteAttributeString("installFromUrl", installFromCustomLocation ? "true" : "false");

                    writer.WriteAttributeString("installUrl", prerequisitesCustomLocation);

                    writer.WriteAttributeString("bootstrapperPath", prerequisitesBootstrapperPath);

                    // One product element is written per entry, pairing key and value at the same
                    // index. For example, two entries give two product elements with code and
                    // displayName taken from entry 0 and then entry 1.
                    for (int i = 0; i < prerequisitesList.Count; i++)
                    {
                        writer.WriteStartElement("product");
                        writer.WriteAttributeString("code", (string)prerequisitesList.GetKeyList()[i]);
                        writer.WriteAttributeString("displayName", (string)prerequisitesList.GetValueList()[i]);
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    
                    // Closes application, and the next call closes the root, leaving a well-formed
                    // document before the flush.
                    writer.WriteEndElement();

                    writer.WriteEndElement();

                    writer.Flush();
                }
            }
            finally
            {
                // The writer from either branch is closed here, so the file handle is released
                // even if writing throws.
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// Writes the launcher configuration file from scratch on every call. The file holds the
        /// application identity and the five launcher-facing preference flags, and nothing in it is
        /// merged with earlier content.
        /// </summary>
        private void CreateLauncherOptions(string fileName)
        {
            XmlTextWriter writer = null;

            try
            {
                if (File.Exists(fileName))
                {
                    // Any existing file is removed before the writer opens, so none of its earlier
                    // content carries over.
                    File.Delete(fileName);
                }

                writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
                writer.Formatting = Formatting.Indented;

                writer.WriteStartDocument();

                writer.WriteStartElement("configuration");

                writer.WriteStartElement("application");

                // An empty ApplicationName falls back to ApplicationManifest. For example, with
                // ApplicationName "" and ApplicationManifest "App.application", the name attribute
                // becomes "App.application".
                writer.WriteAttributeString("name", ApplicationName == string.Empty ? ApplicationManifest : ApplicationName);

                writer.WriteAttributeString("publisher", this.Publisher);

                writer.WriteAttributeString("version", ClickOnceVersion);

                writer.WriteEndElement();

                // These five flags use the same element names and "true"/"false" text as the
                // preferences section of the publish settings file.
                writer.WriteStartElement("preferences");

                writer.WriteStartElement("showErrors");
                writer.WriteValue(showErrors ? "true" : "false");
                writer.WriteEndElement();

                writer.WriteStartElement("showGUI");
                writer.WriteValue(showGUI ? "true" : "false");
                writer.WriteEndElement();

                writer.WriteStartElement("generateLogFile");
                writer.WriteValue(generateLogFile ? "true" : "false");
                writer.WriteEndElement();

                writer.WriteStartElement("showRegMsg");
                writer.WriteValue(showRegMsg ? "true" : "false");
                writer.WriteEndElement();

                writer.WriteStartElement("showRunningApplicationsWarning");
                writer.WriteValue(showRunningApplicationsWarning ? "true" : "false");
                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.Flush();

            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// Converts a format 1.1 settings file, where each root child is named after a version,
        /// into format 1.2, where each child is an application element carrying a version
        /// attribute. The converted document is written back over fileName. The caller must re-read
        /// the document element afterwards.
        /// </summary>
        private void TransformPublishFormat(string fileName, XmlDocument doc, XmlElement rootElem)
        {
            XmlNode onode;

            XmlElement oelem;

            XmlAttribute attr;

            List<XmlElement> versions = new List<XmlElement>();

            XmlNodeList nl = rootElem.ChildNodes;
            // The list is collected first and the root is rebuilt afterwards, because changing
            // rootElem's children while walking its live ChildNodes would shift the indexes.
            for (int i = 0; i < nl.Count; i++)
            {
                onode = nl[i];

                oelem = doc.CreateElement("application");

                attr = doc.CreateAttribute("version");
                // The version comes from the old element name, lower-cased with every "v" removed.
                // For example, "V2.0.1" becomes "v2.0.1" and then "2.0.1".
                attr.Value = onode.Name.ToLower().Replace("v", string.Empty);
                oelem.Attributes.Append(attr);

                if (onode.HasChildNodes)
                {
                    foreach (XmlNode subNode in onode.ChildNodes)
                    {
                        // Deep clones are used so the old children stay in place under onode.
                        // Moving them with AppendChild would alter the list being iterated.
                        oelem.AppendChild(subNode.CloneNode(true));
                    }
                }

                versions.Add(oelem);
            }

            // RemoveAll also strips root attributes such as activeTab and lastOpenedMSI.
            // LoadPublishOptions has already read them into the form before calling this method.
            rootElem.RemoveAll();

            attr = doc.CreateAttribute("version");
            attr.Value = "1.2";
            rootElem.Attributes.Append(attr);

            if (versions.Count > 0)
            {
                // The new application elements are added back in the original child order.
                foreach (XmlElement element in versions)
                {
                    rootElem.AppendChild(element);
                }
            }

            XmlTextWriter writer = null;

            try
            {
                // The upgraded document overwrites the settings file, so later loads see version
                // 1.2 and skip this conversion.
                writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
                writer.Formatting = Formatting.Indented;

                doc.WriteTo(writer);
                writer.Flush();
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// Loads settings for version ver into the form. If no application element matches ver, the
        /// last versioned one in the file is used instead. With reload false, every other stored
        /// version is added to clickonceVersionList. A missing file changes nothing except the
        /// final list selection. A file whose root has no attributes is read in a flat form and
        /// then deleted.
        /// </summary>
        private void LoadPublishOptions(string fileName, string ver, bool reload)
        {
            // The flag stays true until the outer finally block, so every checkbox change made
            // while loading happens with it set.
            lockSHASelectors = true;

            try
            {
                if (File.Exists(fileName))
                {
                    XmlDocument doc = new XmlDocument();

                    XmlTextReader reader = null;

                    try
                    {
                        reader = new XmlTextReader(fileName);
                        reader.XmlResolver = null;
                        doc.Load(reader);
                    }
                    finally
                    {
                        if (reader != null)
                            reader.Close();
                    }
                    
                    XmlElement settingsRoot = doc.DocumentElement;

                    XmlAttribute attr = settingsRoot.Attributes["activeTab"];
                    if (attr != null)
                    {
                        // Only "1" selects the second tab. Any other stored value, including an
                        // unparsable one, selects the first tab.
                        deploymentTabs.SelectedIndex = attr.Value == "1" ? 1 : 0;
                    }

                    attr = settingsRoot.Attributes["lastOpenedMSI"];
                    // An empty stored path leaves whatever is already in the MSI text box.
                    if (attr != null && !string.IsNullOrEmpty(attr.Value))
                    {
                        msiPathText.Text = attr.Value;
                    }
                    
                    // Files written by CreatePublishOptions carry root attributes. A root without
                    // any attributes is treated as the flat form handled in the else branch.
                    if (settingsRoot.HasAttributes)
                    {     
                        XmlNode onode = null;

                        XmlNode onode2 = null;

                        XmlNode onode3 = null;

                        // ClickOnceVersion is set to the requested version even when the file has
                        // no element for it. The list selection at the end is based on this value.
                        ClickOnceVersion = ver;

                        attr = settingsRoot.Attributes["version"];
                        if (attr != null)
                        {
                            if (Utilities.CompareOBDELIXStrings(attr.Value, "1.1"))
                            {
                                // A 1.1 file is rewritten on disk before reading, so the lookup
                                // below runs against the 1.2 layout.
                                TransformPublishFormat(fileName, doc, settingsRoot);

                                settingsRoot = (XmlElement)doc.DocumentElement;
                            }
                        }

                        XmlNodeList nl = settingsRoot.ChildNodes;
                        for (int i = 0; i < nl.Count; i++)
                        {
                            onode = nl[i];
                            if (Utilities.CompareOBDELIXStrings(onode.Name, "application"))
                            {
                                attr = onode.Attributes["version"];
                                if (attr != null)
                                {
                                    // onode3 ends up as the last application element with a
                                    // version attribute, in document order. It is the fallback
                                    // when ver is not found.
                                    onode3 = onode;

                                    if (Utilities.CompareOBDELIXStrings(attr.Value, ver))
                                    {
                                        onode2 = onode;
                                    }
                                    else
                                    {
                                        // Only versions other than ver are added to the list here.
                                        // With reload true the list is not touched at all.
                                        if (!reload)
                                        {
                                            clickonceVersionList.Items.Add(attr.Value);
                                        }
                                    }
                                }
                            }
                        }

                        if (onode2 == null)
                        {
                            // Example: a file holding versions 1.0 and 2.0, loaded with ver 3.0,
                            // fills the form from 2.0, while ClickOnceVersion stays 3.0.
                            onode2 = onode3;
                        }

                        if (onode2 != null)
                        {
                            // The indexer returns the first child element with that name, or null
                            // when the section is absent.
                            XmlElement oelem = onode2["signingOptions"];
                            if (oelem != null)
                            {
                                if (oelem.HasChildNodes)
                                {
                                    nl = oelem.ChildNodes;
                                    for (int i = 0; i < nl.Count; i++)
                                    {
                                        onode = nl[i];
                                        // Elements with no text, such as an empty timestamp
                                        // element, are skipped, so the matching control keeps its
                                        // current value. FirstChild is read as the text node.
                                        if (onode.HasChildNodes)
                                        {
                                            if (Utilities.CompareOBDELIXStrings(onode.Name, "certificatePath"))
                                            {
                                                clickonceCertFileText.Text = ReplaceWithLocalPath(onode.FirstChild.Value.Trim());
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "certificatePassword"))
                                            {
                                                try
                                                {
                                                    // Any decryption failure, such as data saved with a
                                                    // different key, clears the password box instead of
                                                    // aborting the load.
                                                    clickonceCertPwdText.Text = Crypto.Decrypt(onode.FirstChild.Value.Trim(), cryptoKey);
                                                }
                                                catch (Exception)
                                                {
                                                    clickonceCertPwdText.Text = String.Empty;
                                                }
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "sha1"))
                                            {
                                                // The comparison is exact after trimming, so "true"
                                                // checks the box while "True" or "1" clears it.
                                                clickonceSHA1.Checked = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "sha256"))
                                            {
                                                clickonceSHA256.Checked = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "timestamp"))
                                            {
                                                timestampText.Text = onode.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "timestampSHA256"))
                                            {
                                                timestampSHA256Text.Text = onode.FirstChild.Value.Trim();
                                            }
                                        }
                                    }
                                }
                            }

                            oelem = onode2["deploymentOptions"];
                            if (oelem != null)
                            {
                                if (oelem.HasChildNodes)
                                {
                                    nl = oelem.ChildNodes;
                                    for (int i = 0; i < nl.Count; i++)
                                    {
                                        onode = nl[i];
                                        if (onode.HasChildNodes)
                                        {
                                            if (Utilities.CompareOBDELIXStrings(onode.Name, "providerURL"))
                                            {
                                                // Deployment values are trimmed on read, so the
                                                // untrimmed text written by CreatePublishOptions
                                                // comes back without surrounding spaces.
                                                clickonceUrlText.Text = onode.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "minimumVersion"))
                                            {
                                                clickonceMinVerText.Text = onode.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "supportURL"))
                                            {
                                                supportUrl = onode.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "runAfterInstalling"))
                                            {
                                                // runAfterInstalling goes to a field, not a control,
                                                // and follows the same exact "true" rule as the
                                                // checkboxes.
                                                runAfterInstalling = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                        }
                                    }
                                }
                            }

                            oelem = onode2["preferences"];
                            if (oelem != null)
                            {
                                if (oelem.HasChildNodes)
                                {
                                    nl = oelem.ChildNodes;
                                    for (int i = 0; i < nl.Count; i++)
                                    {
                                        onode = nl[i];
                                        if (onode.HasChildNodes)
                                        {
                                            if (Utilities.CompareOBDELIXStrings(onode.Name, "showErrors"))
                                            {
                                                // Each preference flag is stored in a field and uses
                                                // the exact trimmed "true" test. Missing elements
                                                // leave the field at its current value.
                                                showErrors = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "showGUI"))
                                            {
                                                showGUI = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "generateLogFile"))
                                            {
                                                generateLogFile = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "showRegMsg"))
                                            {
                                                showRegMsg = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "showRunningApplicationsWarning"))
                                            {
                                                showRunningApplicationsWarning = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "generateConfig"))
                                            {
                                                generateConfig = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "separateConfigDirs"))
                                            {
                                                separateConfigDirs = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "configsDir"))
                                            {
                                                // configsDir is trimmed on read, while
                                                // CreatePublishOptions writes it as it is.
                                                configsDir = onode.FirstChild.Value.Trim();
                                            }
                                        }
                                    }
                                }
                            }

                            oelem = onode2["prerequisites"];
                            if (oelem != null)
                            {
                                // Attribute flags are compared with
                                // Utilities.CompareOBDELIXStrings, not with the exact == used for
                                // child element text.
                                if (oelem.HasAttributes)
                                {
                                    XmlAttribute oattr = oelem.Attributes["createSetupProgram"];
                                    if (oattr != null)
                                    {
                                        createPrerequisites = Utilities.CompareOBDELIXStrings(oattr.Value, "true") ? true : false;
                                    }

                                    oattr = oelem.Attributes["installFromVendor"];
                                    if (oattr != null)
                                    {
                                        installFromVendor = Utilities.CompareOBDELIXStrings(oattr.Value, "true") ? true : false;
                                    }
                                    oattr = oelem.Attributes["installFromUrl"];
                                    if (oattr != null)
                                    {
                                        installFromCustomLocation = Utilities.CompareOBDELIXStrings(oattr.Value, "true") ? true : false;
                                    }
                                    oattr = oelem.Attributes["installUrl"];
                                    if (oattr != null)
                                    {
                                        // The install URL and bootstrapper path are taken as
                                        // stored, without trimming.
                                        prerequisitesCustomLocation = oattr.Value;
                                    }
                                    oattr = oelem.Attributes["bootstrapperPath"];
                                    if (oattr != null)
                                    {
                                        prerequisitesBootstrapperPath = oattr.Value;
                                    }
                                }

                                if (oelem.HasChildNodes)
                                {
                                    nl = oelem.ChildNodes;
                                    for (int i = 0; i < nl.Count; i++)
                                    {
                                        onode = nl[i];
                                        // A product is kept only when both code and displayName
                                        // are present and not blank after trimming. An incomplete
                                        // entry is silently skipped.
                                        if (Utilities.CompareOBDELIXStrings(onode.Name, "product"))
                                        {
                                            attr = onode.Attributes["code"];
                                            if (attr != null)
                                            {
                                                string code = attr.Value.Trim();

                                                attr = onode.Attributes["displayName"];
                                                if (attr != null)
                                                {
                                                    string displayName = attr.Value.Trim();

                                                    if (!String.IsNullOrEmpty(code) && !String.IsNullOrEmpty(displayName))
                                                    {
                                                        // Assigning through the indexer adds a new code or
                                                        // replaces the display name of one already in the
                                                        // list. A repeated code therefore keeps its last
                                                        // displayName.
                                                        prerequisitesList[code] = displayName;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The file has no usable application element, so both change flags are
                            // raised.
                            preferencesChanged = true;

                            prerequisitesChanged = true;
                        }
                    }
                    else
                    {
                        // Flat form. Each section is taken from the first element of that name
                        // anywhere in the document, with no version matching. The entries are
                        // parsed with the same rules as the versioned sections above.
                        try
                        {
                            // preferencesChanged is raised before any parsing, so it stays set
                            // even if reading throws.
                            preferencesChanged = true;

                            // GetElementsByTagName searches the whole tree, so a section nested at
                            // any depth is found. Only the first match is used.
                            XmlNodeList lnl = doc.GetElementsByTagName("signingOptions");
                            if (lnl.Count > 0)
                            {
                                XmlNode oparent = lnl[0];

                                if (oparent.HasChildNodes)
                                {
                                    XmlNode onode;

                                    XmlNodeList nl = oparent.ChildNodes;
                                    for (int i = 0; i < nl.Count; i++)
                                    {
                                        onode = nl[i];
                                        if (onode.HasChildNodes)
                                        {
                                            if (Utilities.CompareOBDELIXStrings(onode.Name, "certificatePath"))
                                            {
                                                clickonceCertFileText.Text = ReplaceWithLocalPath(onode.FirstChild.Value.Trim());
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "certificatePassword"))
                                            {
                                                try
                                                {
                                                    clickonceCertPwdText.Text = Crypto.Decrypt(onode.FirstChild.Value.Trim(), cryptoKey);
                                                }
                                                catch (Exception)
                                                {
                                                    clickonceCertPwdText.Text = String.Empty;
                                                }
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "sha1"))
                                            {
                                                clickonceSHA1.Checked = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "sha256"))
                                            {
                                                clickonceSHA256.Checked = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "timestamp"))
                                            {
                                                timestampText.Text = onode.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "timestampSHA256"))
                                            {
                                                timestampSHA256Text.Text = onode.FirstChild.Value.Trim();
                                            }
                                        }
                                    }
                                }
                            }

                            lnl = doc.GetElementsByTagName("deploymentOptions");
                            if (lnl.Count > 0)
                            {
                                XmlNode oparent = lnl[0];

                                if (oparent.HasChildNodes)
                                {
                                    XmlNode onode;

                                    XmlNodeList nl = oparent.ChildNodes;
                                    for (int i = 0; i < nl.Count; i++)
                                    {
                                        onode = nl[i];
                                        if (onode.HasChildNodes)
                                        {
                                            if (Utilities.CompareOBDELIXStrings(onode.Name, "providerURL"))
                                            {
                                                clickonceUrlText.Text = onode.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "minimumVersion"))
                                            {
                                                clickonceMinVerText.Text = onode.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "supportURL"))
                                            {
                                                supportUrl = onode.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "runAfterInstalling"))
                                            {
                                                runAfterInstalling = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                        }
                                    }
                                }
                            }

                            lnl = doc.GetElementsByTagName("preferences");
                            if (lnl.Count > 0)
                            {
                                XmlNode oparent = lnl[0];

                                if (oparent.HasChildNodes)
                                {
                                    XmlNode onode;

                                    XmlNodeList nl = oparent.ChildNodes;
                                    for (int i = 0; i < nl.Count; i++)
                                    {
                                        onode = nl[i];
                                        if (onode.HasChildNodes)
                                        {
                                            if (Utilities.CompareOBDELIXStrings(onode.Name, "showErrors"))
                                            {
                                                showErrors = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "showGUI"))
                                            {
                                                showGUI = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "generateLogFile"))
                                            {
                                                generateLogFile = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "showRegMsg"))
                                            {
                                                showRegMsg = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "showRunningApplicationsWarning"))
                                            {
                                                showRunningApplicationsWarning = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "generateConfig"))
                                            {
                                                generateConfig = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "separateConfigDirs"))
                                            {
                                                separateConfigDirs = onode.FirstChild.Value.Trim() == "true" ? true : false;
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(onode.Name, "configsDir"))
                                            {
                                                configsDir = onode.FirstChild.Value.Trim();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // The flat-form file is deleted in a finally block, so it is removed
                            // even when parsing throws, and the exception still propagates.
                            File.Delete(fileName);
                        }
                    }
                }
            }
            finally
            {
                // Runs whether or not the file existed or parsing failed, releasing the lock and
                // syncing the version list.
                lockSHASelectors = false;

                // IndexOf gives -1 when ClickOnceVersion is not in the list, which leaves no item
                // selected.
                clickonceVersionList.SelectedIndex = clickonceVersionList.Items.IndexOf(ClickOnceVersion);
            }
        }

        /// <summary>
        /// Forces the SHA-1 and SHA-256 checkboxes into an allowed combination based on
        /// sha256Enabled and appendCertEnabled. With defaultState true the boxes are reset to the
        /// default for those flags. With defaultState false only combinations that are not allowed
        /// are corrected, and each correction sets certDataChanged.
        /// </summary>
        private void CheckClickOnceSHASelectorState(bool defaultState)
        {
            lockSHASelectors = true;

            if (defaultState)
            {
                // Default with SHA-256 available gives SHA-256 on, and SHA-1 on only when
                // appendCertEnabled is true. Without SHA-256, the default is SHA-1 only.
                if (sha256Enabled)
                {
                    if (!clickonceSHA256.Checked)
                    {
                        clickonceSHA256.Checked = true;
                    }

                    // Each box is assigned only when its value differs from the target, so a box
                    // already in the right state is not touched.
                    if (clickonceSHA1.Checked != appendCertEnabled)
                    {
                        clickonceSHA1.Checked = appendCertEnabled;
                    }
                }
                else
                {
                    if (!clickonceSHA1.Checked)
                    {
                        clickonceSHA1.Checked = true;
                    }

                    if (clickonceSHA256.Checked)
                    {
                        clickonceSHA256.Checked = false;
                    }
                }
            }
            else
            {
                if (sha256Enabled)
                {
                    // With SHA-256 available and appending off, exactly one box may be checked.
                    // Both checked or neither checked collapses to SHA-256 only, while SHA-1 alone
                    // or SHA-256 alone is kept.
                    if (!appendCertEnabled)
                    {
                        if ((clickonceSHA256.Checked && clickonceSHA1.Checked) || (!clickonceSHA256.Checked && !clickonceSHA1.Checked))
                        {
                            clickonceSHA1.Checked = false;

                            clickonceSHA256.Checked = true;

                            certDataChanged = true;
                        }
                    }
                    else
                    {
                        // With appending on, any combination except none is kept. None becomes
                        // both checked.
                        if (!clickonceSHA256.Checked && !clickonceSHA1.Checked)
                        {
                            clickonceSHA1.Checked = true;

                            clickonceSHA256.Checked = true;

                            certDataChanged = true;
                        }
                    }
                }
                else
                {
                    // Without SHA-256 support, the only allowed state is SHA-1 on and SHA-256 off.
                    // Each box that has to change raises certDataChanged.
                    if (!clickonceSHA1.Checked)
                    {
                        clickonceSHA1.Checked = true;

                        certDataChanged = true;
                    }

                    if (clickonceSHA256.Checked)
                    {
                        clickonceSHA256.Checked = false;

                        certDataChanged = true;
                    }
                }
            }

            // The lock is released only on normal return. Nothing in this method catches
            // exceptions.
            lockSHASelectors = false;
        }

        /// <summary>
        /// Creates a self-signed PFX at a path the user chooses and puts that path into the
        /// certificate box. If Signer fails, the error is reported and a second route builds the
        /// certificate from a CSP key container. Any failure in that second route is shown in a
        /// message box.
        /// </summary>
        private void btnNewPfx_Click(object sender, EventArgs e)
        {
            MainWindow window;

            // The save dialog's owner is built from the package's handle when a package is set,
            // and from this form's handle otherwise.
            if (this.package == null)
            {
                window = new MainWindow(this.Handle);
            }
            else
            {
                window = new MainWindow(this.package.Handle);
            }

            if (savePfxDialog.ShowDialog(window) == DialogResult.OK)
            {
                FileStream certFile = null;

                try
                {
                    bool useNewMethod = false;

                    try
                    {
                        // The subject falls back to the Windows user name when the publisher box
                        // is empty. For example, an empty box and user "User1" give the subject
                        // "CN=User1".
                        string certSubject = string.IsNullOrEmpty(clickoncePublisherText.Text) ? Environment.UserName : clickoncePublisherText.Text;

                        Signer.CreateSelfSignCertificatePfx("CN="+ certSubject, null, savePfxDialog.FileName);

                        clickonceCertFileText.Text = savePfxDialog.FileName;
                    }
                    catch (Exception err)
                    {
                        // A failure here only switches to the second route. The report is shown,
                        // and the second route is attempted in the same click.
                        useNewMethod = true;

                        Utilities.ReportError("Contoso Extensibility for Microsoft Office and .NET error", err, false);
                    }

                    if (useNewMethod)
                    {
                        // The key is requested as an exchange key, in a container named after the
                        // current Windows identity.
                        CspParameters csProvider = new CspParameters();
				        csProvider.KeyNumber = (int)KeyNumber.Exchange;
				        csProvider.KeyContainerName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
				        csProvider.ProviderType = 1;
				        // CreateCertificate returns the encoded certificate bytes, which are
				        // written unchanged to the chosen path.
				        byte[] rawCert = CreateCertificate(csProvider);
				
				        // FileMode.Create truncates an existing file, so a partial file from the
				        // failed first route is overwritten.
				        certFile = new FileStream(savePfxDialog.FileName, FileMode.Create);
				        certFile.Write(rawCert, 0, rawCert.Length);

                        clickonceCertFileText.Text = savePfxDialog.FileName;
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the second route, or from opening and writing the file, are
                    // shown to the user. Nothing is rethrown.
                    Utilities.MessageBox(this, FormStartPosition.CenterParent, ex.Message, ex.Source, MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
                }
                finally
                {
                    // The stream is only opened in the second route, so this check covers the case
                    // where the first route succeeded.
                    if (certFile != null)
                        certFile.Close();
                }
            }
        }
    }

    #endregion
}
