/*
 * Handles the certificate-store, hash-algorithm and edition controls of the publishing form, and
 * declares the nested data and interop types the form uses. OpenCertStore lists the current user's
 * certificates that pass an extension check, lets the user pick one, and turns the choice into an
 * "Issued To: ...; Expiration Date: ..." text. The SHA checkbox handlers share the
 * lockSHASelectors guard so that their own programmatic Checked changes do not re-enter them. The
 * updating and lockEditionUpdate flags keep load-time and programmatic changes from marking data
 * as changed or overwriting the remembered edition index. FileChecker tests files inside a
 * separate AppDomain through an AddinDomainAdapter proxy, so Initialize must come before Run and
 * Unload must come after.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.Build.Utilities;
using Microsoft.Win32;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;
using EnvDTE;
using EnvDTE80;

namespace ObroVik.Projects.Common
{
    public partial class WebPublicationForm : Form, IApplicationContext, IWin32Window
    {
        /// <summary>
        /// Shows a certificate picker and returns the new description, or the description passed in
        /// when the store has no matching certificate or the user cancels. The store is chosen from
        /// the current description: My by default, the store reported by
        /// GetCertificateByDescription when that lookup returns non-null, and Root when the text
        /// names a certificate that the lookup does not find.
        /// </summary>
        private string OpenCertStore(string currentCertDescription)
        {
            string retDescr = currentCertDescription;
            X509Certificate2 certificate;
            var collection = new X509Certificate2Collection();
            StoreName storeName = StoreName.My;

            // Only a description containing "Issued To:" or "Issued By:" (in any letter case) can
            // move the search away from the My store; any other text, including empty text, keeps
            // My.
            if (!string.IsNullOrEmpty(retDescr))
            {
                int pos = retDescr.IndexOf("Issued To:", StringComparison.OrdinalIgnoreCase);
                if (pos == -1)
                {
                    pos = retDescr.IndexOf("Issued By:", StringComparison.OrdinalIgnoreCase);
                }
                if (pos != -1)
                {
                    StoreName sn;
                    if (GetCertificateByDescription(retDescr, out sn) != null)
                    {
                        storeName = sn;
                    }
                    else
                    {
                        storeName = StoreName.Root;
                    }
                }
            }

            // The store starts as null so that the finally block can tell whether the constructor
            // got far enough to need Close.
            X509Store store = null;
            try
            {
                store = new X509Store(storeName, StoreLocation.CurrentUser);
                // OpenExistingOnly means a missing store makes Open throw; the exception leaves
                // this method after the finally block has run.
                store.Open(OpenFlags.OpenExistingOnly);
                foreach (X509Certificate2 cert in store.Certificates)
                {
                    // A certificate with no extensions at all stays accepted, because the flag is
                    // cleared only when there are extensions to inspect.
                    var validForCodeSigning = true;
                    if ((cert.Extensions != null) && (cert.Extensions.Count > 0))
                    {   // Check certificate validity for code signing and time stamp procedures
                        validForCodeSigning = false;
                        // Extensions are checked in order, and the first one that accepts the
                        // certificate ends the loop. A key-usage extension without
                        // DigitalSignature leaves the flag false and moves on, so a later
                        // extension can still accept the certificate.
                        foreach (X509Extension ext in cert.Extensions)
                        {
                            if (ext is X509KeyUsageExtension)
                            {
                                if (((X509KeyUsageExtension)(ext)).KeyUsages.HasFlag(X509KeyUsageFlags.DigitalSignature))
                                {
                                    validForCodeSigning = true;
                                }
                            }
                            else if (ext is X509EnhancedKeyUsageExtension)
                            {
                                foreach (System.Security.Cryptography.Oid oid in ((X509EnhancedKeyUsageExtension)(ext)).EnhancedKeyUsages)
                                {
                                    // Matches either by the friendly name or by the dotted OID
                                    // value, so the check still works when no friendly name is
                                    // resolved for the OID.
                                    if ((oid.FriendlyName == "Code Signing") || (oid.Value == "1.3.6.1.5.5.7.3.3"))
                                    {
                                        validForCodeSigning = true;
                                    }
                                }
                            }
                            else if (ext.Oid.FriendlyName == "Authority Key Identifier")
                            {   // Check for Microsoft Authenticode(tm) Root Authority certificate (valid for TimeStamp)
                                validForCodeSigning = true;
                            }

                            if (validForCodeSigning)
                            {
                                break;
                            }
                        }
                    }

                    if (validForCodeSigning)
                    {
                        collection.Add(cert);
                    }
                }

                if (collection.Count > 0)
                {
                    // SingleSelection limits the dialog to one certificate, and this form's handle
                    // makes it the dialog's owner. A cancelled dialog returns an empty collection,
                    // which skips the block below and keeps the old description.
                    X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(collection, "Windows Security", "Select a certificate to sign your ClickOnce manifests", X509SelectionFlag.SingleSelection, this.Handle);
                    if (scollection.Count > 0)
                    {
                        // The collection holds exactly one item here, so a single MoveNext is
                        // enough to reach the chosen certificate.
                        X509Certificate2Enumerator enumerator = scollection.GetEnumerator();
                        enumerator.MoveNext();
                        certificate = enumerator.Current;

                        bool smartSplit = false;
                        // The display name falls back in order: the friendly name, then the
                        // distinguished name from SubjectName, then the Subject string. Only a
                        // value that is still empty after all three skips the CN parsing below.
                        string issueToCN = certificate.FriendlyName;
                        if (string.IsNullOrEmpty(issueToCN) && (certificate.SubjectName != null))
                        {
                            issueToCN = certificate.SubjectName.Name;
                        }
                        if (string.IsNullOrEmpty(issueToCN))
                        {
                            issueToCN = certificate.Subject;
                        }
                        if (!string.IsNullOrEmpty(issueToCN))
                        {
                            // Quotes suggest that a component may hold commas inside a quoted
                            // value, so SmartSplit is used instead of a plain comma split.
                            smartSplit = (issueToCN.IndexOf("\"") >= 0);

                            string[] words;
                            if (smartSplit)
                            {
                                words = SmartSplit(issueToCN, ',');
                            }
                            else
                            {
                                words = issueToCN.Split(',');
                            }
                            if (words.Length > 0)
                            {
                                string testString;

                                // Takes the first component that starts with "CN=" after trimming.
                                // For example, "CN=Build Signer, O=Team" gives "Build Signer".
                                // When no component has a CN, the whole unsplit name is kept.
                                foreach (string one in words)
                                {
                                    testString = one.Trim();
                                    if (testString.StartsWith("CN="))
                                    {
                                        // Replace removes every occurrence of "CN=" in the
                                        // component, not only the leading one.
                                        issueToCN = testString.Replace("CN=", string.Empty).Trim();
                                        break;
                                    }
                                }
                            }
                        }
                        // Quotes are stripped only when SmartSplit was used, which means a quote
                        // was found earlier.
                        if (smartSplit)
                        {
                            issueToCN = issueToCN.Replace("\"", string.Empty);
                        }
                        // The expiration text comes from GetExpirationDateString, which is
                        // formatted for the current culture.
                        retDescr = string.Format("Issued To: {0}; Expiration Date: {1}", issueToCN, certificate.GetExpirationDateString());
                    }
                }
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }

            return retDescr;
        }

        /// <summary>
        /// Sends the current text box value in and writes the result back, so a cancelled picker
        /// leaves the text as it was.
        /// </summary>
        private void clickonceOpenCertStoreButton_Click(object sender, EventArgs e)
        {
            clickonceCertFileText.Text = OpenCertStore(clickonceCertFileText.Text);
        }

        private void msiCertStoreButton_Click(object sender, EventArgs e)
        {
            MsiOpenCertStore();
        }

        private void msiCustomActionButton_Click(object sender, EventArgs e)
        {
            MsiOpenCustomAction();
        }

        /// <summary>
        /// Edits made while the form is being filled (updating is true) do not count as user
        /// changes to the certificate data.
        /// </summary>
        private void timestampText_TextChanged(object sender, EventArgs e)
        {
            if (!updating)
            {
                certDataChanged = true;
            }
        }

        /// <summary>
        /// Keeps at least one ClickOnce digest checkbox ticked. When append mode is off, SHA1 and
        /// SHA256 exclude each other. When SHA256 is not enabled, SHA1 cannot be cleared. The lock
        /// stops the programmatic Checked assignments here from running this handler or the SHA256
        /// handler again.
        /// </summary>
        private void clickonceSHA1_CheckedChanged(object sender, EventArgs e)
        {
            if (!lockSHASelectors)
            {
                var haveToSave = true;
                lockSHASelectors = true;
                // For example, with SHA256 enabled, append mode off and SHA256 ticked, ticking
                // SHA1 clears SHA256 and marks the data as changed.
                if (clickonceSHA1.Checked)
                {
                    if (sha256Enabled && !appendCertEnabled)
                    {
                        if (clickonceSHA256.Checked)
                            clickonceSHA256.Checked = false;
                    }
                }
                else if (sha256Enabled)
                {
                    // Clearing SHA1 is undone unless append mode is on and SHA256 is still ticked.
                    // An undone click sets nothing as changed, because the state ends up as it
                    // was.
                    if (!appendCertEnabled || !clickonceSHA256.Checked)
                    {
                        clickonceSHA1.Checked = true;
                        haveToSave = false;
                    }
                }
                else
                {
                    clickonceSHA1.Checked = true;
                    haveToSave = false;
                }
                if (haveToSave)
                {
                    certDataChanged = true;
                }
                lockSHASelectors = false;
            }
        }

        /// <summary>
        /// Mirrors the SHA1 handler for SHA256. Ticking it clears SHA1 when append mode is off, and
        /// this check does not look at sha256Enabled.
        /// </summary>
        private void clickonceSHA256_CheckedChanged(object sender, EventArgs e)
        {
            if (!lockSHASelectors)
            {
                var haveToSave = true;
                lockSHASelectors = true;
                if (clickonceSHA256.Checked)
                {
                    if (!appendCertEnabled)
                    {
                        if (clickonceSHA1.Checked)
                            clickonceSHA1.Checked = false;
                    }
                }
                else if (sha256Enabled)
                {
                    if (!appendCertEnabled || !clickonceSHA1.Checked)
                    {
                        clickonceSHA256.Checked = true;
                        haveToSave = false;
                    }
                }
                if (haveToSave)
                {
                    certDataChanged = true;
                }
                lockSHASelectors = false;
            }
        }

        /// <summary>
        /// Applies the same mutual-exclusion and at-least-one rules as the ClickOnce SHA1 handler
        /// to the MSI checkboxes, but never sets certDataChanged.
        /// </summary>
        private void msiSHA1_CheckedChanged(object sender, EventArgs e)
        {
            if (!lockSHASelectors)
            {
                lockSHASelectors = true;
                if (msiSHA1.Checked)
                {
                    if (sha256Enabled && !appendCertEnabled)
                    {
                        if (msiSHA256.Checked)
                            msiSHA256.Checked = false;
                    }
                }
                else if (sha256Enabled)
                {
                    if (!appendCertEnabled || !msiSHA256.Checked)
                    {
                        msiSHA1.Checked = true;
                    }
                }
                else
                {
                    msiSHA1.Checked = true;
                }
                lockSHASelectors = false;
            }
        }

        /// <summary>
        /// Applies the same rules as the ClickOnce SHA256 handler to the MSI checkboxes, without
        /// tracking changes.
        /// </summary>
        private void msiSHA256_CheckedChanged(object sender, EventArgs e)
        {
            if (!lockSHASelectors)
            {
                lockSHASelectors = true;
                if (msiSHA256.Checked)
                {
                    if (!appendCertEnabled)
                    {
                        if (msiSHA1.Checked)
                            msiSHA1.Checked = false;
                    }
                }
                else if (sha256Enabled)
                {
                    if (!appendCertEnabled || !msiSHA1.Checked)
                    {
                        msiSHA256.Checked = true;
                    }
                }
                lockSHASelectors = false;
            }
        }

        private void msiMyPrerequisitesButton_Click(object sender, EventArgs e)
        {
            MsiOpenMyPrerequisites();
        }

        /// <summary>
        /// Remembers the index of the last real selection. While SelectionChangeCommitted holds
        /// lockEditionUpdate, programmatic index changes are not recorded, so editionSelectedIndex
        /// can still hold the index to restore.
        /// </summary>
        private void msiEditionCmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!lockEditionUpdate)
            {
                if (editionSelectedIndex != msiEditionCmb.SelectedIndex)
                {
                    editionSelectedIndex = msiEditionCmb.SelectedIndex;
                }
            }
        }

        /// <summary>
        /// The combo holds the real edition names followed by two pseudo-items, "&lt;New...&gt;"
        /// and "&lt;Edit...&gt;". This handler keeps that layout, and it keeps
        /// msiPreferences.supportedEditions, a comma-separated list, limited to names that are
        /// still in the combo.
        /// </summary>
        private void msiEditionCmb_SelectionChangeCommitted(object sender, EventArgs e)
        {
            lockEditionUpdate = true;

            // A pseudo-item was picked. The previous real selection is put back first, so the
            // pseudo-item never stays selected. The dialogs open only when the list is dropped
            // down.
            if (msiEditionCmb.Text.StartsWith("<"))
            {   // <New...> item
                var tag = (string)msiEditionCmb.SelectedItem;
                msiEditionCmb.SelectedIndex = editionSelectedIndex;
                if (msiEditionCmb.DroppedDown)
                {
                    switch (tag)
                    {
                        case "<New...>":
                            {
                                using (AddNewEditionForm dlg = new AddNewEditionForm())
                                {
                                    var addResult = dlg.ShowDialog(this);
                                    if (addResult == DialogResult.OK)
                                    {
                                        // A new name is inserted just before the two pseudo-items.
                                        // It is skipped when FindStringExact already finds a
                                        // matching item, or when the two trailing items are
                                        // missing.
                                        if ((msiEditionCmb.FindStringExact(dlg.EditionName) == -1) && (msiEditionCmb.Items.Count >= 2))
                                        {
                                            msiEditionCmb.Items.Insert(msiEditionCmb.Items.Count - 2, dlg.EditionName);
                                        }
                                    }
                                    // If restoring the old index left nothing selected but real
                                    // editions exist, the first edition is selected.
                                    if ((msiEditionCmb.SelectedIndex == -1) && (msiEditionCmb.Items.Count > 2))
                                    {
                                        msiEditionCmb.SelectedIndex = 0;
                                    }
                                }
                            }
                            break;

                        case "<Edit...>":
                            using (EditEditionsForm dlg = new EditEditionsForm())
                            {
                                // Only real editions are copied into the editor; the pseudo-items
                                // are left out because they start with "<".
                                foreach (string item in msiEditionCmb.Items)
                                {
                                    if (!item.StartsWith("<"))
                                    {
                                        dlg.View.Items.Add(item);
                                    }
                                }
                                var cei = msiEditionCmb.Text;
                                dlg.SetCurrentEditionName(cei);
                                dlg.ShowDialog(this);
                                // When the editor reports changes, the combo is rebuilt from the
                                // edited list with the two pseudo-items added at the end. Without
                                // a change, the combo is left as it is.
                                if (dlg.IsDirty)
                                {
                                    msiEditionCmb.Items.Clear();
                                    if (dlg.View.Items.Count > 0)
                                    {
                                        foreach (ListViewItem li in dlg.View.Items)
                                        {
                                            msiEditionCmb.Items.Add(li.Text);
                                        }
                                    }

                                    msiEditionCmb.Items.Add("<New...>");
                                    msiEditionCmb.Items.Add("<Edit...>");

                                    // Selection order: the editor's current name, then the first
                                    // real edition, then no selection when only the pseudo-items
                                    // remain.
                                    if (!string.IsNullOrEmpty(dlg.CurrentEditionName))
                                    {
                                        msiEditionCmb.SelectedItem = dlg.CurrentEditionName;
                                    }
                                    else if (msiEditionCmb.Items.Count > 2)
                                    {
                                        msiEditionCmb.SelectedIndex = 0;
                                    }
                                    else
                                    {
                                        msiEditionCmb.SelectedIndex = -1;
                                    }
                                    // Recorded explicitly here because the lock stopped
                                    // SelectedIndexChanged from recording the programmatic
                                    // selection.
                                    editionSelectedIndex = msiEditionCmb.SelectedIndex;

                                    if (!string.IsNullOrEmpty(msiPreferences.supportedEditions))
                                    {
                                        if (msiEditionCmb.SelectedIndex == -1)
                                        {
                                            msiPreferences.supportedEditions = string.Empty;
                                        }
                                        else
                                        {
                                            var needUpdateSupportedEditions = false;
                                            var itemsToDel = new List<int>();
                                            // Names no longer in the combo are dropped from the
                                            // supported list. For example, "A,B,C" with B deleted
                                            // gives the indices [1] and then "A,C". The current
                                            // edition is then added if it is missing.
                                            var lSupEditions = new List<string>(msiPreferences.supportedEditions.Split(','));
                                            for (var i = 0; i < lSupEditions.Count; i++)
                                            {
                                                if (msiEditionCmb.FindStringExact(lSupEditions[i]) == -1)
                                                {
                                                    itemsToDel.Add(i);
                                                }
                                            }
                                            if (itemsToDel.Count > 0)
                                            {
                                                needUpdateSupportedEditions = true;
                                                // Indices are removed from highest to lowest, so
                                                // that each removal does not shift the positions of
                                                // the indices still to be removed.
                                                itemsToDel.Reverse();
                                                foreach (int item in itemsToDel)
                                                {
                                                    lSupEditions.RemoveAt(item);
                                                }
                                                if (!lSupEditions.Contains(msiEditionCmb.Text)) lSupEditions.Add(msiEditionCmb.Text);
                                            }
                                            // Rejoins the list with commas and no spaces, in the
                                            // list's current order.
                                            if (needUpdateSupportedEditions)
                                            {
                                                msiPreferences.supportedEditions = string.Empty;
                                                foreach (string item in lSupEditions)
                                                {
                                                    if (!string.IsNullOrEmpty(msiPreferences.supportedEditions)) msiPreferences.supportedEditions += ",";
                                                    msiPreferences.supportedEditions += item;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // A real edition was picked. The item at editionSelectedIndex is treated as the
                // edition being replaced, and the supported list is updated only when both that
                // name and the list are non-empty.
                var oldsel = string.Empty;
                if (editionSelectedIndex >= 0) oldsel = (string)msiEditionCmb.Items[editionSelectedIndex];
                if (!string.IsNullOrEmpty(msiPreferences.supportedEditions) && !string.IsNullOrEmpty(oldsel))
                {
                    var newsel = msiEditionCmb.Text;
                    if (msiEditionCmb.SelectedIndex == -1)
                    {
                        msiPreferences.supportedEditions = string.Empty;
                    }
                    else
                    {
                        var needUpdateSupportedEditions = false;
                        var lSupEditions = new List<string>(msiPreferences.supportedEditions.Split(','));
                        // For example, with "A,B", old A and new C, A is removed and C added,
                        // giving "B,C". With old A and new B, B is already listed, so A stays and
                        // the list is unchanged.
                        var si = lSupEditions.IndexOf(oldsel);
                        if ((si >= 0) && (!lSupEditions.Contains(newsel)))
                        {
                            lSupEditions.RemoveAt(si);
                            needUpdateSupportedEditions = true;
                        }
                        if (!lSupEditions.Contains(newsel))
                        {
                            lSupEditions.Add(newsel);
                            needUpdateSupportedEditions = true;
                        }
                        if (needUpdateSupportedEditions)
                        {
                            msiPreferences.supportedEditions = string.Empty;
                            foreach (string item in lSupEditions)
                            {
                                if (!string.IsNullOrEmpty(msiPreferences.supportedEditions)) msiPreferences.supportedEditions += ",";
                                msiPreferences.supportedEditions += item;
                            }
                        }
                    }
                }
            }

            // Released after every path, so that later user selections are recorded by
            // SelectedIndexChanged again.
            lockEditionUpdate = false;
        }

        /// <summary>
        /// Cell edits made while the table is being filled (updating is true) do not mark the
        /// preferences as changed.
        /// </summary>
        private void clickonceFilesTable_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (!updating)
            {
                preferencesChanged = true;
            }
        }

        /// <summary>
        /// Clearing updating here means that only changes made after the form has loaded count as
        /// user edits.
        /// </summary>
        private void WebPublicationForm_Load(object sender, EventArgs e)
        {
            updating = false;
        }

        private void msiInstallationFiles_Click(object sender, EventArgs e)
        {
            MsiInstallationFiles();
        }

        private void msiVersionCmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            MsiSelectedVersionChanged();
        }

        /// <summary>
        /// Hexadecimal flag values; All is zero and sets no bit.
        /// </summary>
        internal enum BrowseFlags
        {
            All = 0x0000,
            NoFtp = 0x0008,
            WebOnly = 0x000A,
            UncOnly = 0x001C,
        }

        /// <summary>
        /// Holds the form's deployment and auto-update preferences. The constructor fills in
        /// defaults, and any field it does not assign, such as enableDeployExtension, starts at the
        /// C# default of false.
        /// </summary>
        class PreferencesData
        {
            public bool showInstallUI;
            public bool showUninstallUI;
            public string webPage;
            public bool showDownloaderWindow;
            public bool showRunningApplicationsWarning;
            public string showRunningApplicationsDialogButtons;
            public bool sign;
            public bool multiLangSetup;
            public string supportedEditions;
            public bool generatePublisherConfig;
            public string publisherConfigsDir;
            public bool separatePublisherConfigDirs;
            public bool enableHashChecking;
            public bool enableDeployExtension;
            public string downloaderTitle;
            public string downloaderProgressText;
            public string downloaderErrorMessage;
            public string downloaderErrorUrl;
            public string additionalURLs;
            public string supportedAdditionalURLs;
            public bool enableDynamicURL;
            public string dynamicURLPrefix;
            public string dynamicURLSuffix;
            public string dynamicURLPath;
            public string dynamicURLPeriod;
            public bool enableVersion;
            public bool removePrevVersions;
            public bool deployExtension;
            
            // AU Settings Public

            public bool auEnable;
            public bool auAllowExit;
            public bool auShowAppIcon;
            public bool auShowInTaskBar;
            public bool auShowSkipVersion;
            public bool auUseDoubleClick4NotifyIcon;
            public bool auAllowNotifications;
            public bool auAlwaysShowTrayIcon;
            public bool auCheckWhenHostRun;
            public bool auCheckUnloadUpdater;
            public bool auCheckWhenHostClose;
            public bool auCheckEvery;
            public int auNumCheckEvery;
            public CheckUpdatesIntervalUnits auSelectorCheckEvery;
            public bool auRunOnWindowsStart;
            public int auNumRemindMe;
            public RemindUpdatesIntervalUnits auSelectorNumRemindMe;
            public int auNumRunningHostInterval;
            public int auNumNewVersionInterval;
            public UpdaterWindowPositions auSelectorWindowPos;
            public bool generateUpdaterLog;
            public string updaterLogDir;
            public bool updaterAutoDownload;
            public bool auSilentUpdateMode;
            public bool auWriteToSysLog;
            public bool auQuietUpdateMode;
            public bool auShowUpdateComplete;

            public PreferencesData()
            {
                showInstallUI = false;
                showUninstallUI = false;
                webPage = string.Empty;
                showDownloaderWindow = false;
                showRunningApplicationsWarning = true;
                showRunningApplicationsDialogButtons = SRAButton_YesOnCancel;
                sign = false;
                multiLangSetup = false;
                supportedEditions = string.Empty;
                generatePublisherConfig = false;
                publisherConfigsDir = string.Empty;
                separatePublisherConfigDirs = true;
                enableHashChecking = true;
                downloaderTitle = string.Empty;
                downloaderProgressText = string.Empty;
                downloaderErrorMessage = string.Empty;
                downloaderErrorUrl = string.Empty;
                additionalURLs = string.Empty;
                supportedAdditionalURLs = string.Empty;
                enableDynamicURL = false;
                dynamicURLPrefix = string.Empty;
                dynamicURLSuffix = string.Empty;
                dynamicURLPath = string.Empty;
                // The dynamic URL period is stored as text, with "month" as the default.
                dynamicURLPeriod = "month";
                enableVersion = true;
                removePrevVersions = true;
                deployExtension = true;

                // AU Settings default values

                auEnable = false;
                auAllowExit = false;
                auShowAppIcon = true;
                auShowInTaskBar = false;
                auShowSkipVersion = true;
                auUseDoubleClick4NotifyIcon = false;
                auAllowNotifications = true;
                auAlwaysShowTrayIcon = false;
                auCheckWhenHostRun = true;
                auCheckUnloadUpdater = false;
                auCheckWhenHostClose = false;
                auRunOnWindowsStart = true;
                auCheckEvery = false;
                // Together with auSelectorCheckEvery below, the periodic check defaults to once
                // per hour, but it is off because auCheckEvery is false.
                auNumCheckEvery = 1;
                auSelectorCheckEvery = CheckUpdatesIntervalUnits.Hours;
                // The reminder interval defaults to one day, given as a count plus a
                // RemindUpdatesIntervalUnits unit.
                auNumRemindMe = 1;
                auSelectorNumRemindMe = RemindUpdatesIntervalUnits.Days;
                auNumRunningHostInterval = 5;
                auNumNewVersionInterval = 10;
                auSelectorWindowPos = UpdaterWindowPositions.SystemTray;
                generateUpdaterLog = true;
                updaterLogDir = string.Empty;
                updaterAutoDownload = true;
                auSilentUpdateMode = false;
                auWriteToSysLog = true;
                auQuietUpdateMode = false;
                auShowUpdateComplete = false;
            }
        };

        /// <summary>
        /// A COM interface bound by its interface ID and derived from IUnknown. Its method returns
        /// the user name and password as BSTRs and two 32-bit integer flags.
        /// </summary>
        [ComImport, Guid("97BC5939-9B70-4fc3-B1A5-0C5992333032"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IFTPConnectionInfo
        {
            void GetFtpConnectionInfo([MarshalAs(UnmanagedType.BStr)] out string pbstrUsername, [MarshalAs(UnmanagedType.BStr)] out string pbstrPassword, [MarshalAs(UnmanagedType.I4)] out int pfUseAnonymous, [MarshalAs(UnmanagedType.I4)] out int pfPassive);
        }

        /// <summary>
        /// A COM interface for a web connection dialog. It returns the URL as a BSTR, integer flags
        /// including a cancel flag, and a connection-info object typed only as IUnknown.
        /// </summary>
        [ComImport, Guid("E4A1263A-11CF-4c5f-B3D5-E41AFA0ADE59"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IVsWebConnectionDlgSvc
        {
            void WebConnectionDlg([In, MarshalAs(UnmanagedType.U4)] uint dwFlags, [MarshalAs(UnmanagedType.BStr)] out string pbstrUrl, [MarshalAs(UnmanagedType.I4)] out int pfUseFrontpageForLocalUrl, [MarshalAs(UnmanagedType.IUnknown)] out object ppunkConnectionInfo, [MarshalAs(UnmanagedType.I4)] out int pfCanceled);
        }

        /// <summary>
        /// Wraps a raw window handle as an IWin32Window, so that a native window can be passed as
        /// the owner of a dialog.
        /// </summary>
        class MainWindow : IWin32Window
        {
            private IntPtr handle = IntPtr.Zero;
            public MainWindow(IntPtr handle)
            {
                this.handle = handle;
            }

            public IntPtr Handle
            {
                get
                {
                    return handle;
                }
            }
        }

        /// <summary>
        /// The members take implicit values from zero in declaration order, so reordering them
        /// changes any numeric value derived from them. The same applies to the two enums below.
        /// </summary>
        private enum CheckUpdatesIntervalUnits
        {
            Minutes,
            Hours,
            Days
        }

        private enum RemindUpdatesIntervalUnits
        {
            Hours,
            Days,
            Weeks
        }

        private enum UpdaterWindowPositions
        {
            ScreenCenter,
            SystemTray
        }

        /// <summary>
        /// A value type, so assigning it copies its fields. DataSet and X509Certificate2 are
        /// reference types, though, so both copies share the same data set and certificate objects.
        /// </summary>
        struct ClickOnceWorkerParams
        {
            public DataSet dsFiles;
            public string clickonceUrlText;
            public string clickonceCertPwdText;
            public string clickonceCertFileText;
            public string clickonceCertHash;
            public X509Certificate2 clickonceCertObject;
            public string clickonceCertStoreName;
            public bool sha1;
            public bool sha256;
            public string timestampUri;
            public string timestampSHA256Uri;
            public string processor;
            public string permissions;
            public string clickonceMinVerText;
            public string culture;
            public string icon;
            public bool supportSHA256;
            public string vsVersion;
        }

        /// <summary>
        /// A value-type bundle for publishing: the publish type, two path strings and a temporary
        /// directory.
        /// </summary>
        struct WorkerParams
        {
            public Utilities.PublishType publishType;
            public string publishPath;
            public string publishingLocation;
            public string tempDir;
        }

        /// <summary>
        /// Derives from MarshalByRefObject, so an instance created in another AppDomain is reached
        /// through a proxy, and its methods run inside that domain.
        /// </summary>
        internal class AddinDomainAdapter : MarshalByRefObject
        {
            /// <summary>
            /// P/Invoke declarations into Kernel32, with the file name marshaled as a wide string.
            /// </summary>
            [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
            static extern IntPtr LoadLibraryEx([MarshalAs(UnmanagedType.LPWStr)] string strFileName, IntPtr hFile, int ulFlags);

            [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
            public static extern bool FreeLibrary(IntPtr hModule);

            public AddinDomainAdapter()
            {
            }

            /// <summary>
            /// Returns 1 when the file loads as an assembly in the reflection-only context and 0
            /// otherwise. Any exception, such as for a native or missing file, is swallowed and
            /// gives 0.
            /// </summary>
            public int GetFileType(string filePath)
            {
                var result = 0;
                try
                {
                    if (Assembly.ReflectionOnlyLoadFrom(filePath) != null)
                    {
                        result = 1;
                    }
                }
                catch
                {
                }

                return result;
            }
        }

        /// <summary>
        /// Runs the file check inside a throwaway AppDomain, so that assemblies loaded for
        /// inspection can be released by unloading that domain. The call order is Initialize, then
        /// Run as often as needed, then Unload.
        /// </summary>
        internal class FileChecker
        {
            private AppDomain newDomain;
            private AddinDomainAdapter po;
            private AppDomain currentDomain;

            public void Initialize(string dirPath)
            {
                // A new GUID in the name makes each created domain's name unique.
                string domainName = "OBDELIXLauncher: " + Guid.NewGuid().ToString();

                var setup = new AppDomainSetup();
                setup.ShadowCopyFiles = "false";
                // The new domain looks for assemblies under the given directory, and shadow
                // copying is turned off.
                setup.ApplicationBase = dirPath;

                currentDomain = AppDomain.CurrentDomain;
                // Needed because unwrapping the proxy requires this domain to resolve the
                // adapter's assembly. The handler answers every request with its own assembly.
                currentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);

                newDomain = AppDomain.CreateDomain(domainName, null, setup);
                if (newDomain == null)
                {
                    throw new ApplicationException("Unable to create an instance of the AppDomain class.");
                }

                // Creates the adapter inside the new domain from the assembly file of the running
                // code, and gets back a proxy. The cast gives null if the returned object is not
                // an AddinDomainAdapter.
                po = newDomain.CreateInstanceFromAndUnwrap(Assembly.GetAssembly(typeof(AddinDomainAdapter)).Location, typeof(AddinDomainAdapter).FullName) as AddinDomainAdapter;
                if (po == null)
                {
                    throw new ApplicationException("Unable to create proxy for the OBDELIXPrimaryOutput class.");
                }
            }

            public void Unload()
            {
                if (currentDomain != null)
                {
                    // Removing a new delegate instance works because delegates to the same static
                    // method compare as equal.
                    currentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
                }
                if (newDomain != null)
                {
                    // Unloading the domain releases everything loaded into it. The po field still
                    // refers to the proxy, so Run must not be called after Unload.
                    AppDomain.Unload(newDomain);
                }
            }

            /// <summary>
            /// Forwards to the adapter in the isolated domain, and returns 0 when Initialize has
            /// not created the proxy.
            /// </summary>
            public Int32 Run(string filePath)
            {
                if (po != null)
                {
                    return po.GetFileType(filePath);
                }

                return 0;
            }

            public static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
            {
                // If we're being asked to resolve the custom class library, we have it
                return typeof(FileChecker).Assembly;
            }
        }

    }

}
