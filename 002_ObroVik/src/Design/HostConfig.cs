/*
 * Reads and rewrites the runtime version chosen for each of ten host applications, in the
 * configuration file that sits next to each host's executable. RunHostConfig builds a two-column
 * list in a dialog and fills each row through GetConfiguration. The row shows the version named by
 * a supportedRuntime or requiredRuntime element, or the text Default or Not Installed. The dialog
 * is shown modally. Only when it returns OK are the same rows, ids and file names passed to
 * SetConfiguration, which reads the possibly edited second column and edits, recreates or deletes
 * the file in every installed directory. The list item's second column is the only state shared
 * between the two passes.
 */
using System.Collections;
using System.ComponentModel.Design; 
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Text;
using ObroVik.Projects.Common;

namespace ObroVik.Design
{
	/// <summary>
	/// Holds only static members, so nothing survives between calls except what is written to disk
	/// and into the list items.
	/// </summary>
	internal class HostConfig
	{
        // Get Host configuration
        private static OBDELIXListViewItem GetConfiguration(OBDELIXListViewItem item, string id, string configName)
        {       
            // Filled by the helper through ref with the path of the host's executable; only its
            // directory is used below, to locate the file named by configName.
            string exePath = string.Empty;
            if (Utilities.IsValidHostInstalled(id, ref exePath))
            {
                // Column 1 is the Host Config column; Default stays shown when the file is
                // missing, cannot be parsed or names no version.
                item.SubItems[1].Text = "Default";
                string strFile = Path.Combine(Path.GetDirectoryName(exePath), configName);
                if (File.Exists(strFile))
                {
                    //File with configuration is found
                    //Parse if for SUPPORTEDRUNTIME or REQUIREDRUNTIME, update the current version
                    string version;
                    XmlTextReader xmlReader = null;
                    try
                    {           
                        xmlReader = new XmlTextReader(strFile);
                        // With no resolver, external resources referenced from the file are not
                        // fetched while it is read.
                        xmlReader.XmlResolver = null;
                        // MoveToContent skips the declaration and comments to reach the root
                        // element, and the following Read steps past it, so the root's own name is
                        // never compared.
                        xmlReader.MoveToContent();
                        xmlReader.Read();
                        // Each pass reads one node and skips whitespace and comments; only element
                        // nodes are compared, at any depth, so a matching element anywhere below
                        // the root counts.
                        while (!(xmlReader.EOF))
                        {
                            xmlReader.Read();
                            xmlReader.MoveToContent();
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                //Look for supportedRuntime or requiredRuntime
                                if ((Utilities.CompareOBDELIXStrings(xmlReader.Name, "SUPPORTEDRUNTIME")) ||
                                    (Utilities.CompareOBDELIXStrings(xmlReader.Name, "REQUIREDRUNTIME")))
                                {
                                    //Found!
                                    version = xmlReader["version"];
                                    // An element with a missing or empty version attribute is
                                    // passed over and the scan goes on; the first one with a value
                                    // wins, e.g. supportedRuntime version="X" appearing before
                                    // requiredRuntime sets the column to X.
                                    if (version != null && version != string.Empty)
                                    {
                                        item.SubItems[1].Text = version;
                                        break; //No need to look for other elements...
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Any parse error lands in the empty catch and leaves the column as it
                        // stood at that moment; the reader is closed either way so the file is not
                        // held open.
                        if (xmlReader != null)
                            xmlReader.Close();
                    }                            
                }             
            }
            else
            { 
                // Set only when the helper reports the host absent; no config file is looked at in
                // that case.
                item.SubItems[1].Text = "Not Installed";
            }
            // The same item is handed back so the caller can keep it for the save pass.
            return item;
		}

        // Set Host Configuration
        private static void SetConfiguration(OBDELIXListViewItem item, string id, string configName)
        {       
            // The result is used as a list of directory strings, and the same version is applied
            // to the config file in each one; an empty list means nothing is written.
            ArrayList paths = Utilities.GetInstalledHostDirectories(id);      
            for (int j = 0; j < paths.Count; j++)
            {
                // Taken from the item's second column as left by the dialog; the text DEFAULT,
                // compared through the helper, means no explicit runtime should remain in the
                // file.
                string version = item.SubItems[1].Text;
                string strFile = Path.Combine((string)paths[j], configName);
                if (File.Exists(strFile))
                {
                    //File with configuration is found
                    //Parse if for SUPPORTEDRUNTIME or REQUIREDRUNTIME, update the current version
                    try
                    {           
                        XmlDocument doc = new XmlDocument();
                        XmlTextReader xtr = null;
                        try
                        {
                            xtr = new XmlTextReader(strFile);
                            xtr.XmlResolver = null;
                            doc.Load((XmlReader)xtr);
                        }
                        finally
                        {
                            // Closing here, before any write below, releases the file so
                            // UpdateConfig can reopen the same path for writing.
                            if (xtr != null)
                                xtr.Close();
                        }
                        // Only the first configuration element is used; a document without one is
                        // handled by the else branch further down.
                        XmlNodeList list = doc.GetElementsByTagName("configuration");
                        if (list.Count > 0)
                        {
                            XmlNode node = list[0];
                            XmlElement xmlelement = (XmlElement)node["startup"];
                            if (xmlelement != null)
                            {
                                node = xmlelement;
                                xmlelement = (XmlElement)node["requiredRuntime"];
                                // Any requiredRuntime is always removed first; requiredRemoved
                                // records whether that removal alone changed the document, which
                                // decides the save when nothing else is edited.
                                bool requiredRemoved = xmlelement != null;
                                if (xmlelement != null)
                                    node.RemoveChild(xmlelement);
                                xmlelement = (XmlElement)node["supportedRuntime"];
                                if (xmlelement != null)
                                {
                                    // A non-default version is written into the existing
                                    // supportedRuntime, adding the version attribute if it lacks
                                    // one; DEFAULT removes the element instead.
                                    if (!Utilities.CompareOBDELIXStrings(version, "DEFAULT"))
                                    {
                                        XmlNode attr = xmlelement.Attributes.GetNamedItem("version");
                                        if (attr == null)
                                        {
                                            attr = doc.CreateAttribute("version");
                                            attr.Value = version;
                                            xmlelement.Attributes.Append(attr as XmlAttribute);
                                        }
                                        else
                                            attr.Value = version;
                                    }
                                    else
                                        node.RemoveChild(xmlelement); //Remove the runtime
                                    // Saved in both cases, since either an attribute or the child
                                    // list changed.
                                    UpdateConfig(strFile, doc);
                                }
                                else
                                {
                                    // With no supportedRuntime present, a non-default version gets
                                    // a new one appended under startup.
                                    if (!Utilities.CompareOBDELIXStrings(version, "DEFAULT"))
                                    {
                                        XmlNode child = node.AppendChild(doc.CreateElement("supportedRuntime"));
                                        XmlAttribute newAttribute = doc.CreateAttribute("version");
                                        newAttribute.Value = version;
                                        child.Attributes.Append(newAttribute);
                                        UpdateConfig(strFile, doc);
                                    }
                                    // "DEFAULT" with only requiredRuntime: its removal is saved.
                                    else if (requiredRemoved)
                                        UpdateConfig(strFile, doc);
                                }
                            }
                            else
                            {
                                // With no startup element, a non-default version adds startup with
                                // supportedRuntime inside it; for DEFAULT there is nothing to
                                // remove, so the file is left as it is.
                                if (!Utilities.CompareOBDELIXStrings(version, "DEFAULT"))
                                {
                                    XmlNode child = node.AppendChild(doc.CreateElement("startup"));
                                    child = child.AppendChild(doc.CreateElement("supportedRuntime"));
                                    XmlAttribute attr = doc.CreateAttribute("version");
                                    attr.Value = version;
                                    child.Attributes.Append(attr);
                                    UpdateConfig(strFile, doc);
                                }
                            }
                        }
                        else
                        {
                            // A well-formed document without a configuration element is replaced
                            // outright by a fresh file holding only the chosen version; for
                            // DEFAULT it is left untouched.
                            if (!Utilities.CompareOBDELIXStrings(version, "DEFAULT"))
                                CreateNewConfig(strFile, version);
                        }
                    }
                    catch
                    {
                        // Reached mainly when loading throws, e.g. the file is not well-formed
                        // XML, since both writers swallow their own errors: DEFAULT deletes the
                        // file, any other version overwrites it with a new minimal one.
                        if (Utilities.CompareOBDELIXStrings(version, "DEFAULT"))
                        {
                            //If version is default, remove the file if it is filled with garbage
                            try
                            {
                                // A failed delete is swallowed as well, so the file may remain.
                                File.Delete(strFile);
                            }
                            catch
                            {
                            }
                        }
                        else
                            CreateNewConfig(strFile, version);
                    }                                  
                }
                else
                {
                    //File not found!
                    //Add version info if it is not default
                    if (!Utilities.CompareOBDELIXStrings(version, "DEFAULT"))
                        CreateNewConfig(strFile, version);
                }
            }
        }

        /// <summary>
        /// Produces a document holding only configuration, startup and a supportedRuntime element
        /// carrying the given version, replacing any existing file at cfgFile.
        /// </summary>
        private static void CreateNewConfig(string cfgFile, string version)
        {
            XmlTextWriter xmlWriter = null;
            try
            {
                xmlWriter = new XmlTextWriter(cfgFile, Encoding.UTF8);
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("configuration");
                    xmlWriter.WriteStartElement("startup");
                        xmlWriter.WriteStartElement("supportedRuntime");
                            xmlWriter.WriteAttributeString("version", version);
                        // Each WriteEndElement closes the innermost open element, in reverse order
                        // of the starts above.
                        xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.Flush();
            }
            catch
            {
            }
            finally
            {                    
                // Errors while creating or writing are swallowed, so callers cannot tell whether
                // the file was written; the writer is closed in every case.
                if (xmlWriter != null)
                    xmlWriter.Close();
            }
        }

        /// <summary>
        /// Serialises the whole in-memory document back over cfgFile as indented UTF-8, so every
        /// element the caller left in place is kept; failures are swallowed the same way as in
        /// CreateNewConfig.
        /// </summary>
        private static void UpdateConfig(string cfgFile, XmlDocument doc)
        {
            XmlTextWriter xmlWriter = null;
            try
            {
                xmlWriter = new XmlTextWriter(cfgFile, Encoding.UTF8);
                xmlWriter.Formatting = Formatting.Indented;
                doc.WriteTo((XmlWriter)xmlWriter);
                xmlWriter.Flush();
            }
            catch
            {
            }
            finally
            {                    
                if (xmlWriter != null)
                    xmlWriter.Close();
            }
        }
        
        /// <summary>
		/// Runs Host configuration wizard.
		/// </summary>
        public static void RunHostConfig(IDesignerHost host, IWin32Window parent)
        {
            // A null host ends the call before any dialog is built.
            if (host == null)
                return;

            OBDELIXHostConfigForm cfgDlg = null;
            try
            {
                cfgDlg = new OBDELIXHostConfigForm();
                OBDELIXListViewColumn col = new OBDELIXListViewColumn("HostName");
                // The first column is plain text; the second hosts a combo box editor, through
                // which the user changes the text that SetConfiguration later reads from
                // SubItems[1].
                col.ActivatedEmbeddedType = OBDELIXListViewActivatedEmbeddedTypes.None;
                col.Text = "Host Name";
                col.Width = 135;
                cfgDlg.HostList.Columns.Add(col);

                col = new OBDELIXListViewColumn("HostConfig");
                col.ActivatedEmbeddedType = OBDELIXListViewActivatedEmbeddedTypes.ComboBox;
                col.Text = "Host Config";
                col.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
                col.Width = 135;
                cfgDlg.HostList.Columns.Add(col);
                                       
                // Items.Add returns the new row, which GetConfiguration fills and returns; each
                // row is kept in a local so the save pass can pair it again with the same id and
                // file name.
                OBDELIXListViewItem excelItem = GetConfiguration(cfgDlg.HostList.Items.Add(" Microsoft Excel"), "{00020813-0000-0000-C000-000000000046}", "excel.exe.config");

                OBDELIXListViewItem wordItem = GetConfiguration(cfgDlg.HostList.Items.Add(" Microsoft Word"), "{00020905-0000-0000-C000-000000000046}", "winword.exe.config");
            
                OBDELIXListViewItem outlookItem = GetConfiguration(cfgDlg.HostList.Items.Add(" Microsoft Outlook"), "{00062FFF-0000-0000-C000-000000000046}", "outlook.exe.config");
            
                OBDELIXListViewItem powerPointItem = GetConfiguration(cfgDlg.HostList.Items.Add(" Microsoft PowerPoint"), "{91493440-5A91-11CF-8700-00AA0060263B}", "powerpnt.exe.config");

                OBDELIXListViewItem accessItem = GetConfiguration(cfgDlg.HostList.Items.Add(" Microsoft Access"), "{4AFFC9A0-5F99-101B-AF4E-00AA003F0F07}", "msaccess.exe.config");

                OBDELIXListViewItem projectItem = GetConfiguration(cfgDlg.HostList.Items.Add(" Microsoft Project"), "{A7107640-94DF-1068-855E-00DD01075445}", "winproj.exe.config");

                OBDELIXListViewItem frontPageItem = GetConfiguration(cfgDlg.HostList.Items.Add(" Microsoft FrontPage"), "{3824BCD5-7042-11CE-8E17-0020AF9F9648}", "frontpage.exe.config");

                OBDELIXListViewItem mapPointItem = GetConfiguration(cfgDlg.HostList.Items.Add(" Microsoft MapPoint"), "{15A40120-24D2-4FDB-8155-5F65FCE7017F}", "mappoint.exe.config");

                OBDELIXListViewItem visioItem = GetConfiguration(cfgDlg.HostList.Items.Add(" Microsoft Visio"), "{00021A98-0000-0000-C000-000000000046}", "visio.exe.config");

                OBDELIXListViewItem publisherItem = GetConfiguration(cfgDlg.HostList.Items.Add(" Microsoft Publisher"),  "{0002123C-0000-0000-C000-000000000046}", "mspub.exe.config");

                // Files are touched only after OK; any other result discards the choices made in
                // the list.
                if (cfgDlg.ShowDialog(parent) == DialogResult.OK)
                {
                    // Each call must repeat the id and file name of the matching GetConfiguration
                    // call above, otherwise a row's version would be written into another host's
                    // file.
                    SetConfiguration(excelItem, "{00020813-0000-0000-C000-000000000046}", "excel.exe.config");
                    SetConfiguration(wordItem, "{00020905-0000-0000-C000-000000000046}", "winword.exe.config");
                    SetConfiguration(outlookItem, "{00062FFF-0000-0000-C000-000000000046}", "outlook.exe.config");
                    SetConfiguration(powerPointItem, "{91493440-5A91-11CF-8700-00AA0060263B}", "powerpnt.exe.config");
                    SetConfiguration(accessItem, "{4AFFC9A0-5F99-101B-AF4E-00AA003F0F07}", "msaccess.exe.config");
                    SetConfiguration(projectItem, "{A7107640-94DF-1068-855E-00DD01075445}", "winproj.exe.config");
                    SetConfiguration(frontPageItem, "{3824BCD5-7042-11CE-8E17-0020AF9F9648}", "frontpage.exe.config");
                    SetConfiguration(mapPointItem, "{15A40120-24D2-4FDB-8155-5F65FCE7017F}", "mappoint.exe.config");
                    SetConfiguration(visioItem, "{00021A98-0000-0000-C000-000000000046}", "visio.exe.config");
                    SetConfiguration(publisherItem, "{0002123C-0000-0000-C000-000000000046}", "mspub.exe.config");           
                }
            }
            finally
            {
                // The dialog is disposed even when loading or saving throws.
                if (cfgDlg != null)
                {
                    cfgDlg.Dispose();
                }
            }
        }
        
    }
}
