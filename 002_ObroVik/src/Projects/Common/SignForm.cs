/*
 * Edits and saves per-project code-signing settings in a dialog: whether to sign, which
 * certificate (picked from a user store by thumbprint, loaded from a PFX file with its password,
 * or generated as a test certificate), the SHA-1/SHA-256 choice and two timestamp server URLs.
 * LoadData reads an XML options file beside the project into fields and controls, and a one-shot
 * timer then calls RefreshState, which reloads the certificate, fills the details list and enables
 * controls. Button and checkbox handlers update the shared certificate fields and the
 * settingsChanged flag, and RefreshState uses them to decide whether OK is enabled. OK writes the
 * fields back through CreateSignOptions, with the password encrypted under a key derived from the
 * project name.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;

using System.Text;

using ObroVik.Security.CAPI;
using ObroVik.Security.CAPIUnsafe;
using ObroVik.Security.CAPI.SafeHandles;
using Security.Cryptography.X509Certificates;

#endregion

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// LoadData must be called once after construction and before the form is shown, because it
    /// adds the details-list columns and rows and a second call would add them again. The
    /// certificate choice lives in fields rather than in controls, and the details list only
    /// mirrors those fields.
    /// </summary>
    internal class SignForm : Form
    {
        #region Fields (22) 

        private Button btnCancel;
        private Button btnCreateCert;
        private Button btnDetails;
        private Button btnFromFile;
        private Button btnFromStore;
        private Button btnOk;
        private CheckBox chkSHA1;
        private CheckBox chkSHA256;
        private CheckBox chkSign;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Key for Crypto.Encrypt and Crypto.Decrypt of the stored password. LoadData derives it
        /// from the project name through Crypto.GetSHA1HashData, so the stored password is tied to
        /// that name.
        /// </summary>
        private string cryptoKey = string.Empty;
        /// <summary>
        /// Backing field for Culture; the setter never stores an empty value.
        /// </summary>
        private string culture = string.Empty;
        private EnvDTE.Project project;
        /// <summary>
        /// True while LoadData fills the form. RefreshState does nothing while it is set, so
        /// control events raised during loading cannot reload certificates or toggle buttons.
        /// </summary>
        private bool updating;
        private ListView detailsView;
        /// <summary>
        /// Rows of detailsView created in LoadData; RefreshState writes into SubItems[1], the Value
        /// column, of each row.
        /// </summary>
        private ListViewItem issuedByItem;
        private ListViewItem issuedToItem;
        private ListViewItem intendedPurposeItem;
        private ListViewItem expirationDateItem;
        private ListViewItem signatureAlgorithmItem;
        /// <summary>
        /// Stays true until the first RefreshState after loading has finished, or until LoadData
        /// ends when no options were read. While it is true, chkSign and timestamp text events are
        /// ignored and RefreshState clears settingsChanged, so values taken from the options file
        /// do not count as user edits.
        /// </summary>
        private bool firstStart = true;
        private Label label1;
        private Label label2;
        private Label label3;
        private OpenFileDialog openPfxDialog;
        private Panel panel1;
        private string projectLocation = string.Empty;
        /// <summary>
        /// The project's folder plus the project name with a .sign extension; for example, a
        /// project named MyApp gives &lt;folder&gt;\MyApp.sign.
        /// </summary>
        private string optionsFilePath = string.Empty;
        /// <summary>
        /// Set by user edits and by each successful certificate load. RefreshState re-evaluates
        /// btnOk only while this or passwordChanged is set, and this flag is not cleared again
        /// after the first refresh.
        /// </summary>
        private bool settingsChanged;
        /// <summary>
        /// Set when LoadCertificateFromFile had to prompt for a PFX password. It forces
        /// RefreshState to re-evaluate btnOk once and is cleared there.
        /// </summary>
        private bool passwordChanged;
        /// <summary>
        /// After a successful load only one of certificateHash and certificatePath is set: the
        /// store loader clears the path and password, and the file loader clears the hash.
        /// LoadCertificateData tries the hash first.
        /// </summary>
        private string certificateHash = string.Empty;
        private string certificatePath = string.Empty;
        /// <summary>
        /// Held in memory as plain text and encrypted only when CreateSignOptions writes it.
        /// </summary>
        private string certificatePassword = string.Empty;
        /// <summary>
        /// Value of chkSign right after the initial refresh. RefreshState keeps OK disabled when
        /// signing is off now and was also off then, since there is nothing to save.
        /// </summary>
        private bool initiallyEnabled;
        /// <summary>
        /// Last certificate loaded successfully. btnDetails is enabled only when this is set, and
        /// RefreshState keeps OK disabled while signing is on and this is null.
        /// </summary>
        private X509Certificate2 certificate = null;
        /// <summary>
        /// Cleared when the OS major version is below 6 or the version is exactly 6.0; chkSHA256
        /// then stays disabled and only SHA-1 can be selected.
        /// </summary>
        private bool sha256Enabled = true;
        /// <summary>
        /// Cleared when the OS version is below 6 or at most 6.1. While SHA-256 is available and
        /// this is false, SHA-1 and SHA-256 are mutually exclusive; while it is true, both may be
        /// checked but never neither.
        /// </summary>
        private bool appendCertEnabled = true;
        /// <summary>
        /// One-shot timer with a 300 ms interval, set in InitializeComponent. LoadData starts it
        /// when the options file supplied any value, and its tick runs the first RefreshState after
        /// LoadData has returned.
        /// </summary>
        private Timer refreshTimer;
        private SaveFileDialog savePfxDialog;
        /// <summary>
        /// Display strings for the current certificate. RefreshState shows (none) for empty ones,
        /// and CreateSignOptions writes them to the options file.
        /// </summary>
        private string issuedTo = string.Empty;
        private string issuedBy = string.Empty;
        private string intendedPurpose = string.Empty;
        private string expirationDate = string.Empty;
        private string signatureAlgorithm = string.Empty;
        private TextBox tbTimestamp;
        private TextBox tbTimestampSHA256;
        /// <summary>
        /// Set while code changes chkSHA1 or chkSHA256 itself, so their CheckedChanged handlers
        /// skip their own rules and do not recurse into each other.
        /// </summary>
        private bool lockSHASelectors;

        #endregion Fields 

        #region Constructors (1) 

        public SignForm()
        {
            InitializeComponent();
        }

        #endregion Constructors 

        #region Properties (1) 

        /// <summary>
        /// Setting null or an empty string stores "en" instead, so after any set the getter never
        /// returns an empty string.
        /// </summary>
        public string Culture
        {
            get
            {
                return culture;
            }
            set
            {
                culture = value;
                if (string.IsNullOrEmpty(culture))
                    culture = "en";
            }
        }

        #endregion Properties 

        #region Methods (36) 

        /// <summary>
        /// Sets updating for the whole load so that control events fired while fields are filled do
        /// nothing, and clears it in finally even if reading the options file throws. SHA defaults
        /// are applied before LoadSignOptions so that values in the file override them. If the file
        /// supplied nothing, did not exist or failed to load, firstStart is cleared at once and no
        /// initial refresh runs; controls then keep their designer state until chkSign is toggled.
        /// </summary>
        public void LoadData(EnvDTE.Project project)
        {
            bool startTimer = false;
            updating = true;
            this.project = project;
            try
            {
                Crypto.Initialize(project.Name);
                cryptoKey = Crypto.GetSHA1HashData(project.Name, true);
                projectLocation = Path.GetDirectoryName(project.FileName); ;
                optionsFilePath = Path.Combine(projectLocation, project.Name + ".sign");

                // A width of -2 sizes each column to its header text; the header itself is hidden
                // on the next line.
                detailsView.Columns.Add("PropName", -2, HorizontalAlignment.Left);
                detailsView.Columns.Add("Value", -2, HorizontalAlignment.Left);
                detailsView.HeaderStyle = ColumnHeaderStyle.None;

                issuedToItem = new ListViewItem(new string[] { "Issued To", "(none)" });
                detailsView.Items.Add(issuedToItem); 

                issuedByItem = new ListViewItem(new string[] { "Issued By", "(none)" });
                detailsView.Items.Add(issuedByItem);

                intendedPurposeItem = new ListViewItem(new string[] { "Intended Purpose", "(none)" });
                detailsView.Items.Add(intendedPurposeItem);

                expirationDateItem = new ListViewItem(new string[] { "Expiration Date", "(none)" });
                detailsView.Items.Add(expirationDateItem);

                signatureAlgorithmItem = new ListViewItem(new string[] { "Signature Algorithm", "(none)" });
                detailsView.Items.Add(signatureAlgorithmItem);

                // Example: version 6.0 clears sha256Enabled while 6.1 keeps it. The next test also
                // clears appendCertEnabled for 6.1, so 6.1 ends with SHA-256 available but
                // exclusive with SHA-1, and 6.2 or later allows both.
                if ((Environment.OSVersion.Version.Major < 6) ||
                    ((Environment.OSVersion.Version.Major == 6) &&
                     (Environment.OSVersion.Version.Minor == 0)))
                    sha256Enabled = false;

                if ((Environment.OSVersion.Version.Major < 6) ||
                    ((Environment.OSVersion.Version.Major == 6) &&
                     (Environment.OSVersion.Version.Minor <= 1)))
                    appendCertEnabled = false;

                // Applies the defaults with the selector handlers locked; the file values read
                // next can replace them.
                CheckSHASelectorState(true);
            
                // True only when the file existed and at least one recognised attribute or element
                // carried a value.
                startTimer = LoadSignOptions(optionsFilePath);
            }
            finally
            {
                updating = false;
                if (startTimer)
                {
                    // The tick runs RefreshState after this method has returned, with firstStart
                    // still true.
                    refreshTimer.Start();
                }
                else
                    firstStart = false;
            }
        }

        /// <summary>
        /// Stopped first so the refresh happens exactly once. The finally block ends the startup
        /// phase even if RefreshState throws, and it records whether signing was enabled as loaded;
        /// RefreshState later uses that to decide whether turning signing off is a change worth
        /// saving.
        /// </summary>
        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            refreshTimer.Stop();
            try
            {
                RefreshState();
            }
            finally
            {
                firstStart = false;
                initiallyEnabled = chkSign.Checked;
            }
        }

        /// <summary>
        /// Called after startup, after each certificate load from a button and on chkSign changes.
        /// When signing is on it reloads the certificate from the stored hash or path, which can
        /// show error messages or a password prompt. It then copies the display fields into the
        /// details list and enables controls from chkSign, and from sha256Enabled as well for
        /// chkSHA256.
        /// </summary>
        private void RefreshState()
        {
            if (!updating)
            {
                if (chkSign.Checked)
                    LoadCertificateData();
                issuedToItem.SubItems[1].Text = string.IsNullOrEmpty(issuedTo) ? "(none)" : issuedTo;
                issuedByItem.SubItems[1].Text = string.IsNullOrEmpty(issuedBy) ? "(none)" : issuedBy;
                intendedPurposeItem.SubItems[1].Text = string.IsNullOrEmpty(intendedPurpose) ? "(none)" : intendedPurpose;
                expirationDateItem.SubItems[1].Text = string.IsNullOrEmpty(expirationDate) ? "(none)" : expirationDate;
                signatureAlgorithmItem.SubItems[1].Text = string.IsNullOrEmpty(signatureAlgorithm) ? "(none)" : signatureAlgorithm;

                detailsView.Enabled = chkSign.Checked;
                btnFromStore.Enabled = chkSign.Checked;
                btnFromFile.Enabled = chkSign.Checked;
                btnCreateCert.Enabled = chkSign.Checked;
                // Details needs a loaded certificate as well as signing turned on.
                btnDetails.Enabled = ((certificate != null) && chkSign.Checked);
                tbTimestamp.Enabled = chkSign.Checked;
                tbTimestampSHA256.Enabled = chkSign.Checked;
                chkSHA1.Enabled = chkSign.Checked;
                chkSHA256.Enabled = chkSign.Checked && sha256Enabled;

                // During the initial refresh the certificate reload above sets settingsChanged.
                // Clearing it here keeps OK disabled for settings that merely came from the file.
                if (firstStart)
                    settingsChanged = false;

                // Runs after the clear above. A SHA combination from the file that breaks the
                // current OS rules is therefore corrected and still marks the settings as changed.
                CheckSHASelectorState(false);

                // OK is disabled when signing is off and was off when loaded, or when signing is
                // on with no certificate; otherwise it is enabled. Example: loaded with signing
                // on, the user unchecks it, so OK is enabled to save the disabled state.
                if (settingsChanged || passwordChanged)
                {
                    if ((!chkSign.Checked && !initiallyEnabled) || ((certificate == null) && chkSign.Checked))
                        btnOk.Enabled = false;
                    else
                        btnOk.Enabled = true;
                    // Cleared so that one password prompt affects only one re-evaluation.
                    passwordChanged = false;
                }
            }
        }

        /// <summary>
        /// With defaultState true it picks defaults: SHA-256, plus SHA-1 only if appendCertEnabled,
        /// or SHA-1 alone when SHA-256 is unavailable; this path does not touch settingsChanged.
        /// With false it only repairs invalid combinations, and it sets settingsChanged when it
        /// does. Checkbox writes happen under lockSHASelectors so the CheckedChanged handlers do
        /// not apply their own rules meanwhile.
        /// </summary>
        private void CheckSHASelectorState(bool defaultState)
        {
            lockSHASelectors = true;
            if (defaultState)
            {
                if (sha256Enabled)
                {
                    if (!chkSHA256.Checked)
                        chkSHA256.Checked = true;
                    if (chkSHA1.Checked != appendCertEnabled)
                        chkSHA1.Checked = appendCertEnabled;
                }
                else
                {
                    if (!chkSHA1.Checked)
                        chkSHA1.Checked = true;
                    if (chkSHA256.Checked)
                        chkSHA256.Checked = false;
                }
            }
            else
            {
                if (sha256Enabled)
                {
                    if (!appendCertEnabled)
                    {
                        // Exclusive mode: both checked or neither checked is invalid and becomes
                        // SHA-256 alone. Example: the file says sha1=true and sha256=true on
                        // version 6.1, and the result is SHA-1 off, SHA-256 on.
                        if ((chkSHA256.Checked && chkSHA1.Checked) ||
                            (!chkSHA256.Checked && !chkSHA1.Checked))
                        {
                            chkSHA1.Checked = false;
                            chkSHA256.Checked = true;
                            settingsChanged = true;
                        }
                    }
                    else if (!chkSHA256.Checked && !chkSHA1.Checked)
                    {
                        chkSHA1.Checked = true;
                        chkSHA256.Checked = true;
                        settingsChanged = true;
                    }
                }
                else
                {
                    // Without SHA-256 support the only valid state is SHA-1 on and SHA-256 off.
                    if(!chkSHA1.Checked)
                    {
                        chkSHA1.Checked = true;
                        settingsChanged = true;
                    }
                    if(chkSHA256.Checked)
                    {
                        chkSHA256.Checked = false;
                        settingsChanged = true;
                    }
                }
            }
            lockSHASelectors = false;
        }

        /// <summary>
        /// Writes the file that LoadSignOptions reads back, so element and attribute names must
        /// match in both methods. An existing file is deleted first, so an exception while writing
        /// leaves no previous file behind; the exception propagates to btnOk_Click. Booleans are
        /// written as the lowercase strings true and false, which is the exact form LoadSignOptions
        /// tests for.
        /// </summary>
        private void CreateSignOptions(string fileName)
        {
            XmlTextWriter writer = null;
            try
            {
                if (File.Exists(fileName))
                    File.Delete(fileName);

                writer = new XmlTextWriter(fileName, Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();

                writer.WriteStartElement("signConfiguration");
                writer.WriteAttributeString("version", "1.0");
                writer.WriteAttributeString("enabled", chkSign.Checked ? "true" : "false");
                writer.WriteAttributeString("sha1", chkSHA1.Checked ? "true" : "false");
                writer.WriteAttributeString("sha256", chkSHA256.Checked ? "true" : "false");

                writer.WriteStartElement("signingOptions");

                writer.WriteStartElement("issuedTo");
                // The (none) placeholder belongs to the details list and is written as an empty
                // value.
                writer.WriteValue(issuedTo != "(none)" ? issuedTo : string.Empty);
                writer.WriteEndElement();

                writer.WriteStartElement("issuedBy");
                writer.WriteValue(issuedBy != "(none)" ? issuedBy : string.Empty);
                writer.WriteEndElement();

                writer.WriteStartElement("intendedPurpose");
                writer.WriteValue(intendedPurpose != "(none)" ? intendedPurpose : string.Empty);
                writer.WriteEndElement();

                writer.WriteStartElement("expirationDate");
                writer.WriteValue(expirationDate != "(none)" ? expirationDate : string.Empty);
                writer.WriteEndElement();

                writer.WriteStartElement("signatureAlgorithm");
                writer.WriteValue(signatureAlgorithm != "(none)" ? signatureAlgorithm : string.Empty);
                writer.WriteEndElement();

                writer.WriteStartElement("certificateHash");
                writer.WriteValue(certificateHash);
                writer.WriteEndElement();

                writer.WriteStartElement("certificatePath");
                // A special-folder prefix is stored as a [Name] token, and ReplaceWithLocalPath
                // turns it back into that folder's path when the file is loaded.
                writer.WriteValue(ReplaceWithStandardPath(certificatePath));
                writer.WriteEndElement();

                writer.WriteStartElement("certificatePassword");
                // Encrypted with cryptoKey. LoadSignOptions decrypts it with the same key and
                // falls back to an empty password if decryption throws.
                writer.WriteValue(Crypto.Encrypt(certificatePassword, cryptoKey));
                writer.WriteEndElement();

                writer.WriteStartElement("timestamp");
                // Trimmed, so leading and trailing blanks in the URL boxes are not saved.
                writer.WriteValue(tbTimestamp.Text.Trim());
                writer.WriteEndElement();

                writer.WriteStartElement("timestampSHA256");
                writer.WriteValue(tbTimestampSHA256.Text.Trim());
                writer.WriteEndElement();

                // Closes signingOptions first and then signConfiguration.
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

        private string ReplaceWithStandardPath(string filePath)
        {
            if (Utilities.ValidateFilePath(ref filePath, "",""))
            {
                int max = 0;
                Environment.SpecialFolder folder = Environment.SpecialFolder.Desktop;
                string key = null;
                foreach (Environment.SpecialFolder sf in Enum.GetValues(typeof (Environment.SpecialFolder)))
                {
                    string folderName = Environment.GetFolderPath(sf);
                    if (folderName.Length > max && filePath.StartsWith(folderName, StringComparison.OrdinalIgnoreCase))
                    {
                        key = folderName;
                        folder = sf;
                        max = folderName.Length;
                    }
                }
                if (key != null)
                    filePath = "[" + folder + "]" + filePath.Substring(key.Length);
            }
            return filePath;
        }

        /// <summary>
        /// Inverse of ReplaceWithStandardPath. Splitting on both brackets puts the token name in
        /// parts[1]: [Desktop]\a.pfx gives "", Desktop and \a.pfx. The name is matched
        /// case-insensitively against SpecialFolder names, the token is replaced by that folder's
        /// current path, and Path.GetFullPath normalises the result. Paths without a leading
        /// bracket, or with an unknown name, are returned unchanged.
        /// </summary>
        private string ReplaceWithLocalPath(string filePath)
        {
            if (!string.IsNullOrEmpty(filePath) && filePath.Trim().StartsWith("["))
            {
                string[] parts = filePath.Trim().Split(new char[] { '[', ']' });
                if (parts.Length > 1 && !string.IsNullOrEmpty(parts[1]))
                {
                    foreach (Environment.SpecialFolder sf in Enum.GetValues(typeof (Environment.SpecialFolder)))
                    {
                        if (string.Compare(parts[1], sf.ToString(), true) == 0)
                        {
                            filePath = Path.GetFullPath(filePath.Replace("[" + parts[1] + "]",
                                                                         Environment.GetFolderPath(sf)));
                            break;
                        }
                    }
                }
            }
            return filePath;
        }

        /// <summary>
        /// Returns whether anything was read, so LoadData knows to schedule the first refresh. A
        /// missing file returns false, and malformed XML throws out of here into LoadData.
        /// Attributes count as read whether they say true or false. Child elements count only when
        /// they have a child node, so an empty element leaves its field at its current value.
        /// Element order does not matter, and unknown elements are ignored.
        /// </summary>
        private bool LoadSignOptions(string fileName)
        {
            bool startTimer = false;

            if (File.Exists(fileName))
            {
                XmlDocument doc = new XmlDocument();
                XmlTextReader reader = null;
                try
                {
                    reader = new XmlTextReader(fileName);
                    // With no resolver, external entities or DTDs referenced by the file are not
                    // fetched.
                    reader.XmlResolver = null;
                    doc.Load(reader);
                }
                finally
                {
                    if(reader != null)
                        reader.Close();
                }

                XmlElement root = doc.DocumentElement;
                if (root.HasAttributes)
                {
                    XmlAttribute attrEnabled = root.Attributes["enabled"];
                    if(attrEnabled != null)
                    {
                        // Any value other than the exact string true unchecks the box. Setting
                        // Checked raises chkSign_CheckedChanged, which does nothing while
                        // firstStart is true.
                        chkSign.Checked = attrEnabled.Value == "true";
                        startTimer = true;
                    }

                    // Locked so the SHA handlers do not enforce their exclusivity rules while the
                    // stored pair is applied. The first RefreshState later repairs an invalid pair
                    // through CheckSHASelectorState(false).
                    lockSHASelectors = true;
                    XmlAttribute attrSHA1 = root.Attributes["sha1"];
                    if (attrSHA1 != null)
                    {
                        chkSHA1.Checked = attrSHA1.Value == "true";
                        startTimer = true;
                    }

                    XmlAttribute attrSHA256 = root.Attributes["sha256"];
                    if (attrSHA256 != null)
                    {
                        chkSHA256.Checked = attrSHA256.Value == "true";
                        startTimer = true;
                    }
                    lockSHASelectors = false;
                }

                if (root.HasChildNodes)
                {
                    XmlNode node;

                    XmlElement signingOptions = root["signingOptions"];
                    if (signingOptions != null && signingOptions.HasChildNodes)
                    {
                        XmlNodeList children = signingOptions.ChildNodes;
                        for(int i = 0; i < children.Count; ++i)
                        {
                            node = children[i];

                            if (Utilities.CompareOBDELIXStrings(node.Name, "issuedTo"))
                            {
                                if (node.FirstChild != null)
                                {
                                    issuedTo = node.FirstChild.Value;
                                    startTimer = true;
                                }
                            }
                            else
                                if (Utilities.CompareOBDELIXStrings(node.Name, "issuedBy"))
                                {
                                    if (node.FirstChild != null)
                                    {
                                        issuedBy = node.FirstChild.Value;
                                        startTimer = true;
                                    }

                                }
                                else
                                    if (Utilities.CompareOBDELIXStrings(node.Name, "intendedPurpose"))
                                    {
                                        if (node.FirstChild != null)
                                        {
                                            intendedPurpose = node.FirstChild.Value;
                                            startTimer = true;
                                        }
                                    }
                                    else
                                        if (Utilities.CompareOBDELIXStrings(node.Name, "expirationDate"))
                                        {
                                            if (node.FirstChild != null)
                                            {
                                                expirationDate = node.FirstChild.Value;
                                                startTimer = true;
                                            }
                                        }
                                        else
                                            if (Utilities.CompareOBDELIXStrings(node.Name, "signatureAlgorithm"))
                                            {
                                                if (node.FirstChild != null) 
                                                {
                                                    signatureAlgorithm = node.FirstChild.Value;
                                                    startTimer = true;
                                                }
                                            }
                                            else
                                                if (Utilities.CompareOBDELIXStrings(node.Name, "certificatePath"))
                                                {
                                                    if (node.FirstChild != null)
                                                    {
                                                        // Turns a [Folder] token back into a path on this
                                                        // machine.
                                                        certificatePath = ReplaceWithLocalPath(node.FirstChild.Value);
                                                        startTimer = true;
                                                    }
                                                }
                                                else
                                                    if (Utilities.CompareOBDELIXStrings(node.Name, "certificateHash"))
                                                    {
                                                        if (node.FirstChild != null)
                                                        {
                                                            certificateHash = node.FirstChild.Value;
                                                            startTimer = true;
                                                        }
                                                    }
                                                    else
                                                        if (Utilities.CompareOBDELIXStrings(node.Name, "certificatePassword"))
                                                        {
                                                            if (node.FirstChild != null)
                                                            {
                                                                // A value that cannot be decrypted with this
                                                                // project's key yields an empty password instead of
                                                                // failing the load; LoadCertificateFromFile can then
                                                                // prompt when the PFX needs a password.
                                                                try
                                                                {
                                                                    certificatePassword = Crypto.Decrypt(node.FirstChild.Value,
                                                                                                         cryptoKey);
                                                                }
                                                                catch (Exception)
                                                                {
                                                                    certificatePassword = string.Empty;
                                                                }
                                                                startTimer = true;
                                                            }
                                                        }
                                                        else
                                                            if (Utilities.CompareOBDELIXStrings(node.Name, "timestamp"))
                                                            {
                                                                if (node.FirstChild != null)
                                                                {
                                                                    // Setting Text raises the TextChanged handlers,
                                                                    // which ignore it while firstStart is true.
                                                                    tbTimestamp.Text = node.FirstChild.Value;
                                                                    startTimer = true;
                                                                }
                                                            }
                                                            else
                                                                if (Utilities.CompareOBDELIXStrings(node.Name, "timestampSHA256"))
                                                                {
                                                                    if (node.FirstChild != null)
                                                                    {
                                                                        tbTimestampSHA256.Text = node.FirstChild.Value;
                                                                        startTimer = true;
                                                                    }
                                                                }
                        }
                    }
                }
            }
            return startTimer;
        }

        /// <summary>
        /// Ignored during startup, when LoadSignOptions sets the box from the file. Afterwards a
        /// toggle counts as a change, and RefreshState updates the controls and, when signing is
        /// turned on, reloads the certificate.
        /// </summary>
        private void chkSign_CheckedChanged(object sender, EventArgs e)
        {
            if (!firstStart)
            {
                settingsChanged = true;
                RefreshState();
            }
        }

        /// <summary>
        /// btnOk carries DialogResult.OK from InitializeComponent, so clicking it sets the form's
        /// result to OK whether or not the write succeeds; a failure is only logged and shown here.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                CreateSignOptions(optionsFilePath);
            }
            catch (Exception ex)
            {
                PackageLogger.LogAndMessage(this, ex);
            }
        }

        /// <summary>
        /// A stored thumbprint wins over a stored file path. With neither set, nothing is loaded
        /// and the display fields keep their values.
        /// </summary>
        private void LoadCertificateData()
        {
            if (!string.IsNullOrEmpty(certificateHash))
                LoadCertificateFromStore(certificateHash);
            else
                if (!string.IsNullOrEmpty(certificatePath))
                {
                    LoadCertificateFromFile(certificatePath, certificatePassword);
                }
        }

        /// <summary>
        /// Looks the thumbprint up through Signer and validates the certificate and its usage. Only
        /// then does it commit the display fields, certificate and hash together and clear the path
        /// and password. Any exception on the way, such as not found, not signable, no private key,
        /// a CNG key or the wrong usage, is caught, logged and shown, and the method returns false
        /// with the fields unchanged.
        /// </summary>
        private bool LoadCertificateFromStore(string hash)
        {
            if (!string.IsNullOrEmpty(hash))
            {
                try
                {
                    StoreName storeName;
                    X509Certificate2 cert = null;

                    cert = Signer.GetCertificateByHash(hash, out storeName);

                    // A null result becomes an exception so it is reported through the same catch
                    // as validation failures.
                    if (cert == null)
                        throw new ApplicationException("Can't find the certificate in the store.");

                    // ValidateCertificate returns true or throws, so a rejected certificate ends
                    // in the catch block.
                    if(ValidateCertificate(cert, hash))
                    {
                        bool supported;
                        string issuedTo = string.Empty;
                        string issuedBy = string.Empty;
                        string intendedPurpose = string.Empty;
                        string expirationDate = string.Empty;
                        string signatureAlgorithm = string.Empty;

                        intendedPurpose = GetIntendedPurpose(cert, out supported);

                        if (!supported)
                            throw new ApplicationException("This certificate cannot be used for code signing.");

                        issuedTo = GetIssuedTo(cert);
                        issuedBy = GetIssuedBy(cert);
                        // "G" formats with the current culture's short date and long time pattern.
                        expirationDate = cert.NotAfter.ToString("G");
                        signatureAlgorithm = cert.SignatureAlgorithm.FriendlyName;

                        this.issuedTo = issuedTo;
                        this.issuedBy = issuedBy;
                        this.intendedPurpose = intendedPurpose;
                        this.expirationDate = expirationDate;
                        this.signatureAlgorithm = signatureAlgorithm;
                        this.certificate = cert;
                        this.certificateHash = hash;
                        this.certificatePath = string.Empty;
                        this.certificatePassword = string.Empty;

                        settingsChanged = true;

                        return true;
                    }

                }
                catch (Exception ex)
                {
                    PackageLogger.LogAndMessage(this, ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Tries the given password first, or no password when it is empty. A
        /// CryptographicException that is recognised as a password case leads to a prompt; any
        /// other load error goes to the outer catch, which logs and shows it and returns false. A
        /// cancelled prompt returns false with nothing changed. On success the path and the
        /// password actually used are committed and the hash is cleared. Because RefreshState calls
        /// this too, a protected file whose stored password is empty can prompt during a refresh.
        /// </summary>
        private bool LoadCertificateFromFile(string filePath, string pwd)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    X509Certificate2 cert = null;
                    bool passwordRequired = false;
                    string newPwd = pwd;
                    try
                    {
                        if (string.IsNullOrEmpty(newPwd))
                            cert = new X509Certificate2(filePath);
                        else
                            cert = new X509Certificate2(filePath, newPwd);
                    }
                    catch (CryptographicException ex)
                    {
                        // HResult is read through reflection with both public and non-public
                        // binding flags. The value compared below, or any PFX content under Mono,
                        // is treated as the need for a password.
                        PropertyInfo propInfo = ex.GetType().GetProperty("HResult",
                                                                         BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

                        // Mono gives a PFX opened without its password the general cryptography
                        // HResult instead of ERROR_INVALID_PASSWORD.
                        if ((propInfo != null) && (((int)propInfo.GetValue(ex, null) == -2147024810) ||
                            (Type.GetType("Mono.Runtime") != null && X509Certificate2.GetCertContentType(filePath) == X509ContentType.Pfx)))
                        {
                            passwordRequired = true;
                            newPwd = string.Empty;
                        }

                        if (!passwordRequired)
                            throw;
                    }

                    // The prompted attempt is not retried: a second failure throws into the outer
                    // catch. passwordChanged makes the next RefreshState re-evaluate OK.
                    if (passwordRequired)
                        using (CertificatePasswordForm pwdForm = new CertificatePasswordForm())
                        {
                            if (pwdForm.ShowDialog(this) == DialogResult.Cancel)
                                return false;
                            newPwd = pwdForm.Password;
                            cert = new X509Certificate2(filePath, newPwd);
                            passwordChanged = true;
                        }

                    if (ValidateCertificate(cert, filePath))
                    {
                        bool supported;
                        string issuedTo = string.Empty;
                        string issuedBy = string.Empty;
                        string intendedPurpose = string.Empty;
                        string expirationDate = string.Empty;
                        string signatureAlgorithm = string.Empty;

                        intendedPurpose = GetIntendedPurpose(cert, out supported);

                        if (!supported)
                            throw new ApplicationException(string.Format("This certificate cannot be used for code signing - '{0}'", filePath));

                        issuedTo = GetIssuedTo(cert);
                        issuedBy = GetIssuedBy(cert);
                        expirationDate = cert.NotAfter.ToString("G");
                        signatureAlgorithm = cert.SignatureAlgorithm.FriendlyName;

                        this.issuedTo = issuedTo;
                        this.issuedBy = issuedBy;
                        this.intendedPurpose = intendedPurpose;
                        this.expirationDate = expirationDate;
                        this.signatureAlgorithm = signatureAlgorithm;
                        this.certificate = cert;
                        this.certificatePath = filePath;
                        // newPwd is the prompted password, or the one passed in when the first
                        // attempt succeeded; CreateSignOptions encrypts it into the options file
                        // on OK.
                        this.certificatePassword = newPwd;
                        this.certificateHash = string.Empty;

                        settingsChanged = true;

                        return true;
                    }

                }
                catch (Exception ex)
                {
                    PackageLogger.LogAndMessage(this, ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Uses FriendlyName, else SubjectName.Name, else Subject, and then keeps the value of the
        /// first CN= part if one exists. When quotes are present, SmartSplit is used so commas
        /// inside quoted values survive, and the quotes are stripped at the end. Example:
        /// CN="Build, Test", O=Example gives Build, Test. A FriendlyName without a CN= part is
        /// returned unchanged.
        /// </summary>
        private string GetIssuedTo(X509Certificate2 cert)
        {
            string issuedTo = cert.FriendlyName;
            if (string.IsNullOrEmpty(issuedTo) && (cert.SubjectName != null))
                issuedTo = cert.SubjectName.Name;
            if (string.IsNullOrEmpty(issuedTo))
                issuedTo = cert.Subject;

            bool addInverted = false;
            if (!string.IsNullOrEmpty(issuedTo))
            {
                // addInverted records whether quotes were present, both to choose the splitter and
                // to remove the quotes afterwards.
                addInverted = issuedTo.IndexOf("\"") >= 0;
                string[] values;
                if (addInverted)
                    values = SmartSplit(issuedTo, ',');
                else
                    values = issuedTo.Split(',');

                if (values.Length > 0)
                {
                    string part;
                    for(int i = 0; i < values.Length; ++i)
                    {
                        part = values[i];
                        part = part.Trim();
                        // The match is case-sensitive; when no part starts with CN=, the whole
                        // string is kept.
                        if (part.StartsWith("CN="))
                        {
                            issuedTo = part.Replace("CN=", string.Empty).Trim();
                            break;
                        }
                    }
                }
            }

            if (addInverted)
                issuedTo = issuedTo.Replace("\"", string.Empty);

            return issuedTo;
        }

        /// <summary>
        /// Applies the same CN= extraction as GetIssuedTo to the issuer name only, with no
        /// friendly-name fallback. For a self-signed certificate the issuer and subject names are
        /// equal, so the result matches GetIssuedTo unless a friendly name is set.
        /// </summary>
        private string GetIssuedBy(X509Certificate2 cert)
        {
            bool addInverted = false;
            string issuedBy = cert.Issuer;
            if (!string.IsNullOrEmpty(issuedBy))
            {
                addInverted = issuedBy.IndexOf("\"") >= 0;
                string[] values;
                if (addInverted)
                    values = SmartSplit(issuedBy, ',');
                else
                    values = issuedBy.Split(',');

                if (values.Length > 0)
                {
                    string part;
                    for (int i = 0; i < values.Length; ++i)
                    {
                        part = values[i];
                        part = part.Trim();
                        if (part.StartsWith("CN="))
                        {
                            issuedBy = part.Replace("CN=", string.Empty).Trim();
                            break;
                        }
                    }
                }
            }

            if (addInverted)
                issuedBy = issuedBy.Replace("\"", string.Empty);
            
            return issuedBy;
        }

        /// <summary>
        /// Joins key-usage flag names and enhanced-key-usage friendly names with commas. supported
        /// becomes true once any extension allows signing: a key usage with DigitalSignature, an
        /// enhanced usage with the code-signing OID or name, or an Authority Key Identifier
        /// extension. A certificate without extensions is supported, with empty text. Example: a
        /// KeyEncipherment key usage plus a Server Authentication usage gives supported false, and
        /// both loaders then reject the certificate.
        /// </summary>
        private string GetIntendedPurpose(X509Certificate2 cert, out bool supported)
        {
            string intendedPurpose = string.Empty;
            supported = false;
            if (cert.Extensions.Count > 0)
            {
                X509KeyUsageExtension keyUsage;
                X509Extension ext;
                X509ExtensionEnumerator enumerator = cert.Extensions.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ext = enumerator.Current;
                    if (ext is X509KeyUsageExtension)
                    {
                        keyUsage = ext as X509KeyUsageExtension;
                        if ((keyUsage.KeyUsages & X509KeyUsageFlags.DigitalSignature) > 0)
                            supported = true;
                        
                        if (!string.IsNullOrEmpty(intendedPurpose))
                            intendedPurpose += ", ";
                        // KeyUsages is a flags enum, so ToString lists every set flag, for example
                        // DigitalSignature, KeyEncipherment.
                        intendedPurpose += keyUsage.KeyUsages.ToString();
                    }
                    else
                        if (ext is X509EnhancedKeyUsageExtension)
                        {
                            OidEnumerator oidEnum = (ext as X509EnhancedKeyUsageExtension).EnhancedKeyUsages.GetEnumerator();
                            while (oidEnum.MoveNext())
                            {
                                Oid oid = oidEnum.Current;
                                if (oid.FriendlyName == "Code Signing" || oid.Value =="1.3.6.1.5.5.7.3.3")   // Code Signing
                                    supported = true;
                                if (!string.IsNullOrEmpty(intendedPurpose))
                                    intendedPurpose += ", ";
                                intendedPurpose += oid.FriendlyName;
                            }
                        }
                        else
                            if (ext.Oid.FriendlyName == "Authority Key Identifier")
                            {
                                supported = true;
                            }
                }
            }
            else
                supported = true;
            return intendedPurpose;
        }

        /// <summary>
        /// Splits on separator except inside double quotes, and keeps the quotes in the parts.
        /// Example: a,"b,c",d gives a, "b,c" and d. A trailing empty part is dropped, but leading
        /// or doubled separators yield empty strings. An unbalanced quote keeps the rest of the
        /// text in one part.
        /// </summary>
        private string[] SmartSplit(string text, char separator)
        {
            bool opened = false;
            string part = string.Empty;
            List<string> rslt = new List<string>();
            foreach (char c in text)
            {
                if (c != separator)
                {
                    if (c == '\"')
                        opened = !opened;
                    part += c;
                }
                else
                {
                    if (opened)
                        part += c;
                    else
                    {
                        rslt.Add(part);
                        part = string.Empty;
                    }
                }
            }
            if (!string.IsNullOrEmpty(part))
                rslt.Add(part);
            return rslt.ToArray();
        }

        /// <summary>
        /// Starts with an empty password so an unprotected file loads without a prompt. On success
        /// RefreshState reloads the same file from certificatePath with the password that was kept.
        /// </summary>
        private void btnFromFile_Click(object sender, EventArgs e)
        {
            if (openPfxDialog.ShowDialog(this) == DialogResult.OK)
                if (LoadCertificateFromFile(openPfxDialog.FileName, string.Empty))
                {
                    settingsChanged = true;
                    RefreshState();
                }
        }

        /// <summary>
        /// Returns true or throws. It throws ApplicationException when Signer rejects the
        /// certificate for signing or finds no private key, and CryptographicException when
        /// HasCngKey from the Security.Cryptography extensions reports a CNG key. hashOrPath only
        /// labels the messages.
        /// </summary>
        private bool ValidateCertificate(X509Certificate2 cert, string hashOrPath)
        {
            if (!Signer.CanSignWith(cert))
                throw new ApplicationException(string.Format("This certificate cannot be used for code signing - '{0}'", hashOrPath));
            
            if(!Signer.HasPrivateKey(cert))
                throw new ApplicationException(string.Format("This certificate does not contain a private key - '{0}'", hashOrPath));

            if (cert.HasCngKey())
                throw new CryptographicException("Only certificates using CSP Storage Provider are supported. ");

            return true;
        }

        /// <summary>
        /// Creates a new key container named by parameters.KeyContainerName and generates an
        /// exportable key in it. It then self-signs a certificate for cn=&lt;container name&gt;
        /// with a code-signing enhanced key usage and a fixed end time, exports it as PFX bytes
        /// without a password, and deletes the container again. It throws CryptographicException
        /// when provider acquisition, key generation or certificate creation fails.
        /// </summary>
        private byte[] CreateCertificate(CspParameters parameters)
        {
            SafeCertContextHandle ctx = SafeCertContextHandle.InvalidHandle;
            SafeCryptProvHandle cryptProv = SafeCryptProvHandle.InvalidHandle;
            uint defaultFlags = 0;
            uint defaultErr = 0;

            // With machine-store parameters, every key-set call below uses the machine key set.
            if ((parameters.Flags & CspProviderFlags.UseMachineKeyStore) != 0)
                defaultFlags |= CAPIBase.CRYPT_MACHINE_KEYSET;

            defaultErr = 0;

            // This call passes a null buffer only to learn the length of the default provider
            // name, which arrives in defaultErr. The second call fills a buffer of that capacity
            // for parameters.ProviderType, and btnCreateCert passes type 1, which its comment
            // labels PROV_RSA_FULL.
            bool gotDefProv = CAPISafe.CryptGetDefaultProvider((uint)CAPIBase.PROV_RSA_FULL,
                                                                IntPtr.Zero,
                                                          (uint)CAPIBase.CRYPT_MACHINE_DEFAULT,
                                                                null,
                                                          ref defaultErr);

            if (gotDefProv)
            {
                StringBuilder defaultProvName = new StringBuilder();
                defaultProvName.Capacity = (int)defaultErr + 1;

                gotDefProv = CAPISafe.CryptGetDefaultProvider((uint)parameters.ProviderType,
                                                               IntPtr.Zero,
                                                         (uint)CAPIBase.CRYPT_MACHINE_DEFAULT,
                                                               defaultProvName,
                                                         ref defaultErr);

                parameters.ProviderName = defaultProvName.ToString();
            }

            int dwErrCode = 0;

            // CRYPT_NEWKEYSET creates the container; acquisition fails if a container with this
            // name already exists.
            if (gotDefProv)
                gotDefProv = CAPI.CryptAcquireContext(ref cryptProv,
                                                      parameters.KeyContainerName,
                                                      parameters.ProviderName,
                                                      (uint)parameters.ProviderType,
                                                      defaultFlags | CAPIBase.CRYPT_NEWKEYSET,
                                                      out dwErrCode);


            // Runs when the provider lookup or the first acquire failed. After a failed lookup,
            // ProviderName is left as the caller set it.
            if (!gotDefProv)
                gotDefProv = CAPI.CryptAcquireContext(ref cryptProv,
                                                      parameters.KeyContainerName,
                                                      parameters.ProviderName,
                                                      (uint)parameters.ProviderType,
                                                      defaultFlags | CAPIBase.CRYPT_NEWKEYSET,
                                                      out dwErrCode);

            if (!gotDefProv || dwErrCode != 0)
                throw new CryptographicException(dwErrCode);

            SafeCryptProvHandle key = SafeCryptProvHandle.InvalidHandle;

            // CRYPT_EXPORTABLE is what lets the PFX export below include the private key. The key
            // handle is destroyed right away, but the key stays in the container until the
            // container is deleted at the end.
            if (!CAPISafe.CryptGenKey(cryptProv,
                                      (uint)parameters.KeyNumber,
                                      CAPIBase.CRYPT_EXPORTABLE,
                                      ref key))
                throw new CryptographicException(Marshal.GetLastWin32Error());

            CAPISafe.CryptDestroyKey(key);

            // Key provider info ties the new certificate to this container and key, so the
            // exported PFX carries the private key.
            CAPIBase.CRYPT_KEY_PROV_INFO keyProvInfo = new CAPIBase.CRYPT_KEY_PROV_INFO();
            keyProvInfo.pwszProvName = parameters.ProviderName;
            keyProvInfo.pwszContainerName = parameters.KeyContainerName;
            keyProvInfo.dwProvType = (uint)parameters.ProviderType;
            keyProvInfo.dwKeySpec = (uint)parameters.KeyNumber;
            keyProvInfo.dwFlags = (((parameters.Flags & CspProviderFlags.UseMachineKeyStore) == CspProviderFlags.UseMachineKeyStore) ? CAPIBase.CRYPT_MACHINE_KEYSET : 0);

            // LPTR memory is zero-initialised. The struct is marshalled into it and later released
            // with DestroyStructure before the handle is disposed, so the marshalled strings are
            // freed as well.
            SafeLocalAllocHandle pKeyProvInfo = CAPI.LocalAlloc(CAPIBase.LPTR,
                (uint)Marshal.SizeOf(typeof(CAPIBase.CRYPT_KEY_PROV_INFO)));

            Marshal.StructureToPtr(keyProvInfo, pKeyProvInfo.DangerousGetHandle(), false);

            CAPIBase.CRYPT_ALGORITHM_IDENTIFIER algId = new CAPIBase.CRYPT_ALGORITHM_IDENTIFIER();
            // Signature algorithm identifier passed to CertCreateSelfSignCertificate.
            algId.pszObjId = "1.2.840.113549.1.1.11";

            SafeLocalAllocHandle pAlgId = CAPI.LocalAlloc(CAPIBase.LPTR,
                                                          (uint)Marshal.SizeOf(typeof(CAPIBase.CRYPT_ALGORITHM_IDENTIFIER)));

            Marshal.StructureToPtr(algId, pAlgId.DangerousGetHandle(), false);

            Oid oid = new Oid("1.3.6.1.5.5.7.3.3");

            // .NET encodes the enhanced key usage, and its RawData is copied into unmanaged memory
            // and wrapped in a CERT_EXTENSIONS list that holds exactly this one extension.
            X509EnhancedKeyUsageExtension extKeyUsage = new X509EnhancedKeyUsageExtension(
                new OidCollection { oid }, false);

            CAPIBase.CERT_EXTENSION extObj = new CAPIBase.CERT_EXTENSION();
            extObj.fCritical = extKeyUsage.Critical;
            extObj.pszObjId = CAPIBase.szOID_ENHANCED_KEY_USAGE;
            extObj.Value.cbData = (uint)extKeyUsage.RawData.Length;

            extObj.Value.pbData = Marshal.AllocHGlobal(extKeyUsage.RawData.Length);
            Marshal.Copy(extKeyUsage.RawData, 0, extObj.Value.pbData, extKeyUsage.RawData.Length);

            CAPIBase.CERT_EXTENSIONS exts = new CAPIBase.CERT_EXTENSIONS();
            exts.cExtensions = 1;

            IntPtr pExtObj = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.CERT_EXTENSION)));
            Marshal.StructureToPtr(extObj, pExtObj, false);

            exts.rgExtension = pExtObj;

            IntPtr pExts = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.CERT_EXTENSIONS)));
            Marshal.StructureToPtr(exts, pExts, false);

            // Only year, month and day are set, so the other SYSTEMTIME fields stay zero. The
            // start time is passed as IntPtr.Zero and left to the API.
            CAPIBase.SYSTEMTIME endTime = new CAPIBase.SYSTEMTIME();
            endTime.wYear = 2039;
            endTime.wMonth = 1;
            endTime.wDay = 2;

            IntPtr pEndTime = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.SYSTEMTIME)));
            Marshal.StructureToPtr(endTime, pEndTime, false);

            // Subject name encoded by X500DistinguishedName. Its RawData is pinned with fixed so
            // the blob pointer stays valid during the call.
            X500DistinguishedName name = new X500DistinguishedName("cn=" + parameters.KeyContainerName);
            unsafe
            {
                fixed (byte* pName = name.RawData)
                {
                    CAPIBase.CRYPTOAPI_BLOB certBlob = new CAPIBase.CRYPTOAPI_BLOB();
                    certBlob.cbData = (uint)name.RawData.Length;
                    certBlob.pbData = new IntPtr(pName);

                    ctx = CAPIUnsafe.CertCreateSelfSignCertificate(cryptProv,
                                                                   new IntPtr(&certBlob),
                                                                   0,
                                                                   pKeyProvInfo.DangerousGetHandle(),
                                                                   pAlgId.DangerousGetHandle(),
                                                                   IntPtr.Zero,
                                                                   pEndTime,
                                                                   pExts);
                }
            }

            // The unmanaged buffers are freed before the result is checked, so they are released
            // when creation failed as well.
            Marshal.FreeHGlobal(pEndTime);
            Marshal.FreeHGlobal(pExts);
            Marshal.FreeHGlobal(pExtObj);
            Marshal.FreeHGlobal(extObj.Value.pbData);

            Marshal.DestroyStructure(pKeyProvInfo.DangerousGetHandle(), typeof(CAPIBase.CRYPT_KEY_PROV_INFO));
            pKeyProvInfo.Dispose();

            Marshal.DestroyStructure(pAlgId.DangerousGetHandle(), typeof(CAPIBase.CRYPT_ALGORITHM_IDENTIFIER));
            pAlgId.Dispose();

            if (ctx == null || ctx.IsInvalid)
                throw new CryptographicException(Marshal.GetLastWin32Error());

            X509Certificate2 x509 = new X509Certificate2(ctx.DangerousGetHandle());

            X509Certificate2Collection tempCollection = new X509Certificate2Collection();
            tempCollection.Add(x509);

            // The export reads the private key through the provider info, so it must happen before
            // the key container is deleted below.
            byte[] rawData = tempCollection.Export(X509ContentType.Pfx);

            ctx.Dispose();

            // Removes the container created above; the PFX bytes already hold the key.
            if (!CAPI.CryptAcquireContext(ref cryptProv,
                                          parameters.KeyContainerName,
                                          parameters.ProviderName,
                                          (uint)parameters.ProviderType,
                                          defaultFlags | CAPIBase.CRYPT_DELETEKEYSET,
                                          out dwErrCode))
                throw new CryptographicException(dwErrCode);

            return rawData;
        }

        /// <summary>
        /// After startup any edit marks the settings as changed and enables OK directly, without
        /// RefreshState's certificate checks. RefreshState keeps the box disabled while signing is
        /// off.
        /// </summary>
        private void tbTimestamp_TextChanged(object sender, EventArgs e)
        {
            if (!firstStart)
            {
                settingsChanged = true;
                btnOk.Enabled = true;
            }
        }

        /// <summary>
        /// Follows the same rule as tbTimestamp_TextChanged, for the SHA-256 timestamp URL.
        /// </summary>
        private void tbTimestampSHA256_TextChanged(object sender, EventArgs e)
        {
            if (!firstStart)
            {
                settingsChanged = true;
                btnOk.Enabled = true;
            }
        }

        /// <summary>
        /// Opens the system certificate dialog with this form as its owner; errors are logged and
        /// shown rather than thrown.
        /// </summary>
        private void btnDetails_Click(object sender, EventArgs e)
        {
            if (certificate != null)
            {
                try
                {
                    X509Certificate2UI.DisplayCertificate(certificate, this.Handle);
                }
                catch (Exception ex)
                {
                    PackageLogger.LogAndMessage(this, ex);
                }
            }
        }

        /// <summary>
        /// Tries Signer.CreateSelfSignCertificatePfx first, with subject CN=&lt;user name&gt;. Any
        /// exception from it switches to CreateCertificate with a signature key in a container
        /// named after the user, and its PFX bytes overwrite the chosen file. Either way the file
        /// is then loaded with an empty password and, on success, becomes the selected certificate.
        /// Errors from the fallback are logged and shown.
        /// </summary>
        private void btnCreateCert_Click(object sender, EventArgs e)
        {
            if (savePfxDialog.ShowDialog(this) == DialogResult.OK)
                try
                {
                    bool failed = false;
                    try
                    {
                        string CN = Environment.UserName;
                        Signer.CreateSelfSignCertificatePfx("CN="+CN, null, savePfxDialog.FileName);
                    }
                    catch (Exception)
                    {
                        failed = true;
                    }

                    if (failed)
                    {
                        CspParameters cp = new CspParameters();
                        cp.KeyNumber = 2; // Signature
                        cp.KeyContainerName = Environment.UserName;
                        cp.ProviderType = 1; // PROV_RSA_FULL
                        byte[] pfxBytes = (byte[]) CreateCertificate(cp);

                        using (FileStream s = new FileStream(savePfxDialog.FileName, FileMode.Create))
                        {
                            s.Write(pfxBytes, 0, pfxBytes.Length);
                        }
                    }

                    if (LoadCertificateFromFile(savePfxDialog.FileName, string.Empty))
                    {
                        settingsChanged = true;
                        RefreshState();
                    }

                }
                catch (Exception ex)
                {
                    PackageLogger.LogAndMessage(this, ex);
                }
        }

        /// <summary>
        /// Opens the current user's store that holds the selected thumbprint: My by default, Root
        /// when Signer cannot find it, and My again if the lookup throws. It lists certificates
        /// that pass the usage rules of GetIntendedPurpose and lets the user pick one. The pick is
        /// loaded by thumbprint through LoadCertificateFromStore, which also applies the
        /// private-key and CNG checks that this list does not.
        /// </summary>
        private void btnFromStore_Click(object sender, EventArgs e)
        {
            X509Certificate2 cert;
            X509Certificate2Collection coll = new X509Certificate2Collection();
            StoreName store = StoreName.My;
            if (!string.IsNullOrEmpty(certificateHash))
            {
                try
                {
                    StoreName tmp;
                    if (Signer.GetCertificateByHash(certificateHash, out tmp) != null)
                        store = tmp;
                    else
                        store = StoreName.Root;
                }
                catch (Exception) { }
            }

            X509Store x509Store = null;
            try
            {
                x509Store = new X509Store(store, StoreLocation.CurrentUser);
                // OpenExistingOnly makes Open throw if the store does not exist; the catch below
                // logs and shows that.
                x509Store.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Enumerator enumerator = x509Store.Certificates.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    X509Certificate2 cer = enumerator.Current;

                    bool add = true;
                    // Certificates without extensions are listed. Otherwise one qualifying
                    // extension is enough, and the scan stops there.
                    if (cer.Extensions.Count > 0)
                    {
                        add = false;
                        X509Extension ext;
                        X509ExtensionEnumerator extEnumerator = cer.Extensions.GetEnumerator();
                        while (extEnumerator.MoveNext())
                        {
                            ext = extEnumerator.Current;
                            if (ext is X509KeyUsageExtension)
                            {
                                if ((((X509KeyUsageExtension)ext).KeyUsages & X509KeyUsageFlags.DigitalSignature) > 0)
                                    add = true;
                            }
                            else
                                if (ext is X509EnhancedKeyUsageExtension)
                                {
                                    OidEnumerator oidEnum = (ext as X509EnhancedKeyUsageExtension).EnhancedKeyUsages.GetEnumerator();
                                    while (oidEnum.MoveNext())
                                    {
                                        Oid oid = oidEnum.Current;
                                        if (oid.FriendlyName == "Code Signing" || oid.Value =="1.3.6.1.5.5.7.3.3")   // Code Signing
                                            add = true;
                                    }
                                }
                                else
                                    if (ext.Oid.FriendlyName == "Authority Key Identifier")
                                    {
                                        add = true;
                                    }
                            if (add)
                                break;
                        }
                    }

                    if (add)
                        coll.Add(cer);
                }

                if (coll.Count > 0)
                {
                    X509Certificate2Collection scoll = X509Certificate2UI.SelectFromCollection(
                                                            coll,
                                                            "Windows Security",
                                                            "Select a certificate to sign your ClickOnce manifests",
                                                            X509SelectionFlag.SingleSelection,
                                                            this.Handle);
                    // SingleSelection returns at most one certificate; an empty result leaves the
                    // current selection unchanged.
                    if (scoll.Count > 0)
                    {
                        X509Certificate2Enumerator scollEnum = scoll.GetEnumerator();
                        // MoveNext is called once to position on the single selected certificate.
                        scollEnum.MoveNext();
                        cert = scollEnum.Current;
                        if (LoadCertificateFromStore(cert.GetCertHashString()))
                        {
                            settingsChanged = true;
                            RefreshState();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PackageLogger.LogAndMessage(this, ex);
            }
            finally
            {
                // Closing in finally releases the store whether or not listing, selection or
                // loading failed.
                if (x509Store != null)
                    x509Store.Close();
            }
        }

        /// <summary>
        /// Applies the OS rules to user toggles of SHA-1, and the lock stops nested CheckedChanged
        /// events from the corrections. Checking SHA-1 in exclusive mode unchecks SHA-256. An
        /// uncheck is undone, and counts as no change, unless both hashes are allowed and SHA-256
        /// is still checked; without SHA-256 support, SHA-1 can never be unchecked. Example: both
        /// allowed and both checked, the user unchecks SHA-1, which is accepted and enables OK.
        /// </summary>
        private void chkSHA1_CheckedChanged(object sender, EventArgs e)
        {
            if (!lockSHASelectors)
            {
                bool changed = true;
                lockSHASelectors = true;
                if (chkSHA1.Checked)
                {
                    if (sha256Enabled && !appendCertEnabled && chkSHA256.Checked)
                        chkSHA256.Checked = false;
                }
                else if (sha256Enabled)
                {
                    if (!appendCertEnabled || !chkSHA256.Checked)
                    {
                        chkSHA1.Checked = true;
                        changed = false;
                    }
                }
                else
                {
                    chkSHA1.Checked = true;
                    changed = false;
                }

                if (changed)
                {
                    settingsChanged = true;
                    btnOk.Enabled = true;
                }
                lockSHASelectors = false;
            }
        }

        /// <summary>
        /// Mirrors chkSHA1_CheckedChanged for SHA-256. Checking it in exclusive mode unchecks
        /// SHA-1, and an uncheck is undone unless both hashes are allowed and SHA-1 is still
        /// checked. When SHA-256 is unavailable, RefreshState keeps this box disabled.
        /// </summary>
        private void chkSHA256_CheckedChanged(object sender, EventArgs e)
        {
            if (!lockSHASelectors)
            {
                bool changed = true;
                lockSHASelectors = true;
                if (chkSHA256.Checked)
                {
                    if (!appendCertEnabled && chkSHA1.Checked)
                        chkSHA1.Checked = false;
                }
                else if (sha256Enabled)
                {
                    if (!appendCertEnabled || !chkSHA1.Checked)
                    {
                        chkSHA256.Checked = true;
                        changed = false;
                    }
                }

                if (changed)
                {
                    settingsChanged = true;
                    btnOk.Enabled = true;
                }
                lockSHASelectors = false;
            }
        }

        #endregion Methods 

        #region Cleanup (1)

        /// <summary>
        /// Disposing components also disposes refreshTimer, which InitializeComponent created
        /// inside that container, before the base form is cleaned up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Cleanup 

        #region Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.chkSign = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.detailsView = new System.Windows.Forms.ListView();
            this.btnFromStore = new System.Windows.Forms.Button();
            this.btnFromFile = new System.Windows.Forms.Button();
            this.btnCreateCert = new System.Windows.Forms.Button();
            this.btnDetails = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.tbTimestamp = new System.Windows.Forms.TextBox();
            this.openPfxDialog = new System.Windows.Forms.OpenFileDialog();
            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            this.savePfxDialog = new System.Windows.Forms.SaveFileDialog();
            this.label3 = new System.Windows.Forms.Label();
            this.tbTimestampSHA256 = new System.Windows.Forms.TextBox();
            this.chkSHA1 = new System.Windows.Forms.CheckBox();
            this.chkSHA256 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Enabled = false;
            this.btnOk.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnOk.Location = new System.Drawing.Point(362, 334);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(101, 29);
            this.btnOk.TabIndex = 9;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.Location = new System.Drawing.Point(471, 334);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(101, 29);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // chkSign
            // 
            this.chkSign.AutoSize = true;
            this.chkSign.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkSign.Location = new System.Drawing.Point(16, 15);
            this.chkSign.Name = "chkSign";
            this.chkSign.Size = new System.Drawing.Size(239, 19);
            this.chkSign.TabIndex = 0;
            this.chkSign.Text = "Sign project output, loader and manifest";
            this.chkSign.UseVisualStyleBackColor = true;
            this.chkSign.CheckedChanged += new System.EventHandler(this.chkSign_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(16, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 15);
            this.label1.TabIndex = 3;
            this.label1.Text = "Certificate:";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.panel1.Location = new System.Drawing.Point(260, 23);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(311, 1);
            this.panel1.TabIndex = 8;
            // 
            // detailsView
            // 
            this.detailsView.AutoArrange = false;
            this.detailsView.Enabled = false;
            this.detailsView.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.detailsView.HideSelection = false;
            this.detailsView.LabelWrap = false;
            this.detailsView.Location = new System.Drawing.Point(19, 67);
            this.detailsView.MultiSelect = false;
            this.detailsView.Name = "detailsView";
            this.detailsView.Scrollable = false;
            this.detailsView.ShowGroups = false;
            this.detailsView.Size = new System.Drawing.Size(387, 109);
            this.detailsView.TabIndex = 10;
            this.detailsView.TabStop = false;
            this.detailsView.UseCompatibleStateImageBehavior = false;
            this.detailsView.View = System.Windows.Forms.View.Details;
            // 
            // btnFromStore
            // 
            this.btnFromStore.Enabled = false;
            this.btnFromStore.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnFromStore.Location = new System.Drawing.Point(412, 67);
            this.btnFromStore.Name = "btnFromStore";
            this.btnFromStore.Size = new System.Drawing.Size(160, 29);
            this.btnFromStore.TabIndex = 1;
            this.btnFromStore.Text = "Select from Store...";
            this.btnFromStore.UseVisualStyleBackColor = true;
            this.btnFromStore.Click += new System.EventHandler(this.btnFromStore_Click);
            // 
            // btnFromFile
            // 
            this.btnFromFile.Enabled = false;
            this.btnFromFile.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnFromFile.Location = new System.Drawing.Point(412, 102);
            this.btnFromFile.Name = "btnFromFile";
            this.btnFromFile.Size = new System.Drawing.Size(160, 29);
            this.btnFromFile.TabIndex = 2;
            this.btnFromFile.Text = "Select from File...";
            this.btnFromFile.UseVisualStyleBackColor = true;
            this.btnFromFile.Click += new System.EventHandler(this.btnFromFile_Click);
            // 
            // btnCreateCert
            // 
            this.btnCreateCert.Enabled = false;
            this.btnCreateCert.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCreateCert.Location = new System.Drawing.Point(412, 137);
            this.btnCreateCert.Name = "btnCreateCert";
            this.btnCreateCert.Size = new System.Drawing.Size(160, 29);
            this.btnCreateCert.TabIndex = 3;
            this.btnCreateCert.Text = "Create Test Certificate...";
            this.btnCreateCert.UseVisualStyleBackColor = true;
            this.btnCreateCert.Click += new System.EventHandler(this.btnCreateCert_Click);
            // 
            // btnDetails
            // 
            this.btnDetails.Enabled = false;
            this.btnDetails.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDetails.Location = new System.Drawing.Point(300, 182);
            this.btnDetails.Name = "btnDetails";
            this.btnDetails.Size = new System.Drawing.Size(106, 29);
            this.btnDetails.TabIndex = 6;
            this.btnDetails.Text = "More Details...";
            this.btnDetails.UseVisualStyleBackColor = true;
            this.btnDetails.Click += new System.EventHandler(this.btnDetails_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(16, 218);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(173, 15);
            this.label2.TabIndex = 15;
            this.label2.Text = "Timestamp server URL (SHA-1):";
            // 
            // tbTimestamp
            // 
            this.tbTimestamp.Enabled = false;
            this.tbTimestamp.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbTimestamp.Location = new System.Drawing.Point(19, 236);
            this.tbTimestamp.Name = "tbTimestamp";
            this.tbTimestamp.Size = new System.Drawing.Size(387, 23);
            this.tbTimestamp.TabIndex = 7;
            this.tbTimestamp.TextChanged += new System.EventHandler(this.tbTimestamp_TextChanged);
            // 
            // openPfxDialog
            // 
            this.openPfxDialog.Filter = "Cert Files (*.pfx,*.p12)|*.pfx;*.p12";
            this.openPfxDialog.Title = "Open";
            // 
            // refreshTimer
            // 
            this.refreshTimer.Interval = 300;
            this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
            // 
            // savePfxDialog
            // 
            this.savePfxDialog.Filter = "Key File (*.pfx)|*.pfx";
            this.savePfxDialog.RestoreDirectory = true;
            this.savePfxDialog.Title = "Save As";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(16, 270);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(185, 15);
            this.label3.TabIndex = 16;
            this.label3.Text = "Timestamp server URL (SHA-256):";
            // 
            // tbTimestampSHA256
            // 
            this.tbTimestampSHA256.Enabled = false;
            this.tbTimestampSHA256.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbTimestampSHA256.Location = new System.Drawing.Point(19, 288);
            this.tbTimestampSHA256.Name = "tbTimestampSHA256";
            this.tbTimestampSHA256.Size = new System.Drawing.Size(387, 23);
            this.tbTimestampSHA256.TabIndex = 8;
            this.tbTimestampSHA256.TextChanged += new System.EventHandler(this.tbTimestampSHA256_TextChanged);
            // 
            // chkSHA1
            // 
            this.chkSHA1.AutoSize = true;
            this.chkSHA1.Enabled = false;
            this.chkSHA1.Location = new System.Drawing.Point(19, 182);
            this.chkSHA1.Name = "chkSHA1";
            this.chkSHA1.Size = new System.Drawing.Size(60, 19);
            this.chkSHA1.TabIndex = 4;
            this.chkSHA1.Text = "SHA-1";
            this.chkSHA1.UseVisualStyleBackColor = true;
            this.chkSHA1.CheckedChanged += new System.EventHandler(this.chkSHA1_CheckedChanged);
            // 
            // chkSHA256
            // 
            this.chkSHA256.AutoSize = true;
            this.chkSHA256.Enabled = false;
            this.chkSHA256.Location = new System.Drawing.Point(85, 182);
            this.chkSHA256.Name = "chkSHA256";
            this.chkSHA256.Size = new System.Drawing.Size(72, 19);
            this.chkSHA256.TabIndex = 5;
            this.chkSHA256.Text = "SHA-256";
            this.chkSHA256.UseVisualStyleBackColor = true;
            this.chkSHA256.CheckedChanged += new System.EventHandler(this.chkSHA256_CheckedChanged);
            // 
            // SignForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(584, 375);
            this.Controls.Add(this.chkSHA256);
            this.Controls.Add(this.chkSHA1);
            this.Controls.Add(this.tbTimestampSHA256);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tbTimestamp);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnDetails);
            this.Controls.Add(this.btnCreateCert);
            this.Controls.Add(this.btnFromFile);
            this.Controls.Add(this.btnFromStore);
            this.Controls.Add(this.detailsView);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkSign);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SignForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Signing Options";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
