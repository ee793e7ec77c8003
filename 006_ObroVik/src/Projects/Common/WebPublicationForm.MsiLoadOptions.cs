/*
 * Loads the MSI publishing settings of one application entry from an XML settings file into this
 * form's controls and fields, and handles the related user actions on the MSI page.
 * LoadPublishOptions rebuilds the version combo box from every application entry with an
 * msiLocation, picks one entry by version and language, and copies its attributes and child
 * elements into text boxes, check boxes, msiPreferences and the prerequisite and FTP fields. When
 * the user picks another version in the combo, MsiSelectedVersionChanged asks GetMsiPath for that
 * entry's MSI file and posts WM_LOAD_MSI_FILE, or else puts the combo back on the current
 * msiVersion and msiLanguage. The remaining methods read the project GUID, open or create a PFX
 * signing certificate, and exchange prerequisite settings with PrerequisitesForm.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.IO;
using EnvDTE;
using System.Resources;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Globalization;
using Microsoft.Build.Utilities;
using System.Security.Cryptography.Pkcs;
using ObroVik.Installer.Prerequisites;

namespace ObroVik.Projects.Common
{
  public partial class WebPublicationForm : System.Windows.Forms.Form, IApplicationContext
  {
    #region Msi - general
    /// <summary>
    /// Reads the settings file at fileName and applies the entry that best matches the current
    /// msiVersion and msiLanguage. Values are copied only when their attribute or element is
    /// present, so anything missing keeps what the form already held. Any exception is caught below
    /// and shown in a message box, and values assigned before the failure stay in place.
    /// </summary>
    private void LoadPublishOptions(string fileName, bool silentLoad)
    {
      // Set while loading and cleared in the finally block even on error, so code that checks this
      // flag can tell that msiSHA1 and msiSHA256 are being set by the loader rather than by the
      // user.
      lockSHASelectors = true;
      try
      {
        // A missing file is not an error: nothing changes and no message is shown.
        if (File.Exists(fileName))
        {
          XmlDocument srcDoc = new XmlDocument();
          XmlTextReader xmlRd = null;
          try
          {
            xmlRd = new XmlTextReader(fileName);
            // With no resolver, DTDs and external entities named in the file are not fetched while
            // it loads.
            xmlRd.XmlResolver = null;
            srcDoc.Load(xmlRd);
          }
          finally
          {
            // The reader is closed even when Load throws; the exception then goes to the outer
            // catch.
            if (xmlRd != null)
              xmlRd.Close();
          }

          XmlElement rootElement = srcDoc.DocumentElement;
          // A root element with no attributes makes the method ignore the whole file, so the
          // version combo is not cleared either.
          if (rootElement.HasAttributes)
          {
            XmlNode xNode = null;
            XmlNode msiFound = null;
            XmlNode neutralMsiFound = null;
            XmlNode anyMsiFound = null;
            XmlAttribute xAttr;
            XmlAttribute xAttrVersion;
            XmlAttribute xAttrLanguage;
            XmlAttribute msiPublishingLocation;
            XmlAttribute msiInstallationUrl;
            XmlAttribute msiCustomActionLocation;
            XmlAttribute msiCustomActionClassName;
            XmlAttribute msiCustomActionUseForAutomaticUpdates;
            XmlAttribute msiCustomActionUseForDownloader;
            XmlElement hNode;

            XmlNodeList htmlNodes = rootElement.ChildNodes;
            // The combo is rebuilt on every load from all application entries that have an
            // msiLocation, including entries that are not selected below.
            msiVersionCmb.Items.Clear();

            for (int i = 0; i < htmlNodes.Count; i++)
            {
              xNode = htmlNodes[i];
              if (Utilities.CompareOBDELIXStrings(xNode.Name, "application"))
              {
                xAttrVersion = xNode.Attributes["version"];
                xAttrLanguage = xNode.Attributes["language"];

                // Entries without both a version and a language are skipped for the combo and for
                // matching.
                if (xAttrVersion != null && xAttrLanguage != null)
                {
                  if (xNode.Attributes["msiLocation"] != null)
                  {
                    // Languages 0 and 3072 both display as "(Neutral)". MsiSelectedVersionChanged
                    // maps "Neutral" back to 0 first, then to 3072.
                    if (xAttrLanguage.Value == "0" || xAttrLanguage.Value == "3072")
                      msiVersionCmb.Items.Add(
                          string.Format("v{0} (Neutral)", xAttrVersion.Value));
                    else
                      msiVersionCmb.Items.Add(
                          string.Format("v{0} ({1})", xAttrVersion.Value, xAttrLanguage.Value));
                  }

                  // Once an exact match is found, later entries only add combo items. Until then
                  // each entry is sorted into one of three candidates: exact version and language,
                  // a language of 1033 while msiLanguage is 0, or the same language at any
                  // version.
                  if (msiFound == null)
                  {
                    if (Utilities.CompareOBDELIXStrings(xAttrVersion.Value, msiVersion) &&
                        Utilities.CompareOBDELIXStrings(xAttrLanguage.Value, msiLanguage.ToString()))
                    {
                      msiFound = xNode;
                    }
                    else if (xAttrLanguage.Value == "1033" && msiLanguage == 0)
                    {
                      // A later 1033 entry replaces an earlier one, so the last such entry in the
                      // file is kept.
                      neutralMsiFound = xNode;
                    }
                    else if (Utilities.CompareOBDELIXStrings(xAttrLanguage.Value, msiLanguage.ToString()))
                    {
                      // Keeps the highest version among same-language entries, compared with
                      // System.Version. Example: with msiVersion "1.2" and msiLanguage 1031,
                      // entries 1.0/1031 and 1.5/1031 give no exact match, and the 1.5 entry is
                      // kept. A version string that System.Version cannot parse throws, and
                      // loading stops in the outer catch.
                      if (anyMsiFound != null)
                      {
                        Version v = new Version(xAttrVersion.Value);
                        if (new Version(anyMsiFound.Attributes["version"].Value) < v) anyMsiFound = xNode;
                      }
                      else
                        anyMsiFound = xNode;
                    }
                  }
                }
              }
            }

            // Fallback order: exact match first, then the 1033 entry (only when msiLanguage is 0),
            // then the newest entry in the same language.
            if (msiFound == null && msiLanguage == 0 && neutralMsiFound != null) msiFound = neutralMsiFound;
            if (msiFound == null && anyMsiFound != null) msiFound = anyMsiFound;

            // With no matching entry, none of the form's fields are touched, though the combo has
            // already been rebuilt.
            if (msiFound != null)
            {
              msiPublishingLocation = msiFound.Attributes["publishingLocation"];
              if (msiPublishingLocation != null)
                msiPublishingLocationText.Text = msiPublishingLocation.Value;

              msiInstallationUrl = msiFound.Attributes["installationUrl"];
              if (msiInstallationUrl != null)
                msiUrlText.Text = msiInstallationUrl.Value;

              // Scope is applied only on a silent load; "perMachine" sets elevation to true, and
              // any other value present sets it to false.
              if (silentLoad)
              {
                XmlAttribute scopeAttr = msiFound.Attributes["scope"];
                if (scopeAttr != null)
                  this.elevation = Utilities.CompareOBDELIXStrings(scopeAttr.Value, "perMachine");
              }

              // The list is split on commas with no trimming. Each piece is added as an item,
              // followed by the two "<New...>" and "<Edit...>" items, and the first edition is
              // selected.
              XmlAttribute editionsAttr = msiFound.Attributes["editions"];
              if (editionsAttr != null && !string.IsNullOrEmpty(editionsAttr.Value))
              {
                string[] editions = editionsAttr.Value.Split(new char[] { ',' });
                if (editions.Length > 0)
                {
                  msiEditionCmb.Items.Clear();
                  foreach (string ed in editions)
                    msiEditionCmb.Items.Add(ed);

                  msiEditionCmb.Items.Add("<New...>");
                  msiEditionCmb.Items.Add("<Edit...>");
                  msiEditionCmb.SelectedIndex = 0;
                }
              }

              // Runs after the list is rebuilt, so a stored edition overrides the index 0
              // selection made above.
              XmlAttribute editionAttr = msiFound.Attributes["edition"];
              if (editionAttr != null && !string.IsNullOrEmpty(editionAttr.Value))
                msiEditionCmb.Text = editionAttr.Value;

              msiCustomActionLocation = msiFound.Attributes["customActionLocation"];
              if (msiCustomActionLocation != null)
                this.msiCAAssemblyText = msiCustomActionLocation.Value.Trim();

              msiCustomActionClassName = msiFound.Attributes["customActionClassName"];
              if (msiCustomActionClassName != null)
                msiCAClassNameDropDownText = msiCustomActionClassName.Value.Trim();

              // Unlike most flags here, these two use the == operator on the trimmed value, so
              // only the exact text "true" sets them.
              msiCustomActionUseForAutomaticUpdates = msiFound.Attributes["customActionUseForAutomaticUpdates"];
              if (msiCustomActionUseForAutomaticUpdates != null)
                msiCAUseForAutomaticUpdates = msiCustomActionUseForAutomaticUpdates.Value.Trim() == "true";

              msiCustomActionUseForDownloader = msiFound.Attributes["customActionUseForDownloader"];
              if (msiCustomActionUseForDownloader != null)
                msiCAUseForDownloader = msiCustomActionUseForDownloader.Value.Trim() == "true";

              // The XmlNode indexer returns the first child element with this name, or null when
              // there is none.
              hNode = msiFound["signingOptions"];
              if (hNode != null)
              {
                if (hNode.HasAttributes)
                {
                  xAttr = hNode.Attributes["signXml"];
                  if (xAttr != null)
                    msiPreferences.sign = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                }

                if (hNode.HasChildNodes)
                {
                  htmlNodes = hNode.ChildNodes;
                  for (int i = 0; i < htmlNodes.Count; i++)
                  {
                    xNode = htmlNodes[i];
                    // Elements with no content are skipped, so an empty element leaves the
                    // matching control unchanged.
                    if (xNode.HasChildNodes)
                    {
                      if (Utilities.CompareOBDELIXStrings(xNode.Name, "certificatePath"))
                        msiCertFileText.Text = ReplaceWithLocalPath(xNode.FirstChild.Value.Trim());
                      else if (Utilities.CompareOBDELIXStrings(xNode.Name, "certificatePassword"))
                      {
                        try
                        {
                          // When decryption fails, the password box is cleared and loading goes
                          // on, so a bad value never stops the rest of the load.
                          msiCertPwdText.Text = Crypto.Decrypt(xNode.FirstChild.Value.Trim(), cryptoKey);
                        }
                        catch (Exception)
                        {
                          msiCertPwdText.Text = string.Empty;
                        }
                      }
                      else if (Utilities.CompareOBDELIXStrings(xNode.Name, "sha1"))
                        msiSHA1.Checked = Utilities.CompareOBDELIXStrings(xNode.FirstChild.Value.Trim(), "true");
                      else if (Utilities.CompareOBDELIXStrings(xNode.Name, "sha256"))
                        msiSHA256.Checked = Utilities.CompareOBDELIXStrings(xNode.FirstChild.Value.Trim(), "true");
                      else if (Utilities.CompareOBDELIXStrings(xNode.Name, "timestamp"))
                        msiTimestampText.Text = xNode.FirstChild.Value.Trim();
                      else if (Utilities.CompareOBDELIXStrings(xNode.Name, "timestampSHA256"))
                        msiTimestampSHA256Text.Text = xNode.FirstChild.Value.Trim();
                      else if (Utilities.CompareOBDELIXStrings(xNode.Name, "iconPath"))
                        msiIconFileText.Text = xNode.FirstChild.Value.Trim();
                    }
                  }
                }
              }

              // Read after signingOptions, so an iconPath directly under the application entry
              // overrides one inside signingOptions.
              hNode = msiFound["iconPath"];
              if (hNode != null && hNode.HasChildNodes)
                this.msiIconFileText.Text = hNode.FirstChild.Value.Trim();

              hNode = msiFound["preferences"];
              // Flags read with Compare(value, "true") are true only for "true", while flags read
              // with !Compare(value, "false") are true for anything except "false". Example:
              // enableHashChecking="" gives true, but showInstallUI="" gives false. Missing
              // attributes leave msiPreferences unchanged.
              if (hNode != null && hNode.HasAttributes)
              {
                xAttr = hNode.Attributes["showInstallUI"];
                if (xAttr != null)
                  msiPreferences.showInstallUI = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                xAttr = hNode.Attributes["showUninstallUI"];
                if (xAttr != null)
                  msiPreferences.showUninstallUI = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                xAttr = hNode.Attributes["webPage"];
                if (xAttr != null)
                  msiPreferences.webPage = string.IsNullOrEmpty(xAttr.Value) ? string.Empty : xAttr.Value.Trim();
                xAttr = hNode.Attributes["showDownloaderWindow"];
                if (xAttr != null)
                  msiPreferences.showDownloaderWindow = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                xAttr = hNode.Attributes["showRunningApplicationsWarning"];
                if (xAttr != null)
                  msiPreferences.showRunningApplicationsWarning = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                xAttr = hNode.Attributes["showRunningApplicationsDialogButtons"];
                if (xAttr != null)
                  msiPreferences.showRunningApplicationsDialogButtons = xAttr.Value;
                xAttr = hNode.Attributes["multiLangSetup"];
                if (xAttr != null)
                  msiPreferences.multiLangSetup = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                xAttr = hNode.Attributes["supportedEditions"];
                // An empty attribute falls back to the edition combo text, which was set above
                // from editions and edition. A missing attribute uses that text only when it is
                // not empty, and otherwise leaves the value as it was.
                if (xAttr != null)
                  msiPreferences.supportedEditions = string.IsNullOrEmpty(xAttr.Value)
                      ? string.IsNullOrEmpty(msiEditionCmb.Text) ? string.Empty : msiEditionCmb.Text
                          : xAttr.Value.Trim();
                else if (!string.IsNullOrEmpty(msiEditionCmb.Text))
                  msiPreferences.supportedEditions = msiEditionCmb.Text;
                xAttr = hNode.Attributes["generateConfig"];
                if (xAttr != null)
                  msiPreferences.generatePublisherConfig = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                xAttr = hNode.Attributes["configsDir"];
                if (xAttr != null)
                  msiPreferences.publisherConfigsDir = xAttr.Value;
                xAttr = hNode.Attributes["separateConfigDirs"];
                if (xAttr != null)
                  msiPreferences.separatePublisherConfigDirs = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                xAttr = hNode.Attributes["enableHashChecking"];
                // Default-on flag: only the value "false" turns hash checking off.
                if (xAttr != null)
                  msiPreferences.enableHashChecking = !Utilities.CompareOBDELIXStrings(xAttr.Value, "false");
                xAttr = hNode.Attributes["removePreviousVersions"];
                if (xAttr != null)
                  msiPreferences.removePrevVersions = !Utilities.CompareOBDELIXStrings(xAttr.Value, "false");
                xAttr = hNode.Attributes["downloaderTitle"];
                if (xAttr != null)
                  msiPreferences.downloaderTitle = xAttr.Value;
                xAttr = hNode.Attributes["downloaderProgressText"];
                if (xAttr != null)
                  msiPreferences.downloaderProgressText = xAttr.Value;
                xAttr = hNode.Attributes["downloaderErrorMessage"];
                if (xAttr != null)
                  msiPreferences.downloaderErrorMessage = xAttr.Value;
                xAttr = hNode.Attributes["downloaderErrorUrl"];
                if (xAttr != null)
                  msiPreferences.downloaderErrorUrl = xAttr.Value;
                xAttr = hNode.Attributes["enableVersion"];
                if (xAttr != null)
                  msiPreferences.enableVersion = !Utilities.CompareOBDELIXStrings(xAttr.Value, "false");

                xAttr = hNode.Attributes["deployExtension"];
                if (xAttr != null)
                  msiPreferences.deployExtension = !Utilities.CompareOBDELIXStrings(xAttr.Value, "false");

                // The updates element sits inside preferences and holds the automatic update
                // settings.
                XmlElement updatesNode = hNode["updates"];
                if (updatesNode != null && updatesNode.HasAttributes)
                {
                  xAttr = updatesNode.Attributes["enabled"];
                  if (xAttr != null)
                    msiPreferences.auEnable = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = updatesNode.Attributes["allowExit"];
                  if (xAttr != null)
                    msiPreferences.auAllowExit = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = updatesNode.Attributes["showAppIcon"];
                  if (xAttr != null)
                    msiPreferences.auShowAppIcon = !Utilities.CompareOBDELIXStrings(xAttr.Value, "false");
                  xAttr = updatesNode.Attributes["showInTaskBar"];
                  if (xAttr != null)
                    msiPreferences.auShowInTaskBar = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = updatesNode.Attributes["showSkipVersion"];
                  if (xAttr != null)
                    msiPreferences.auShowSkipVersion = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = updatesNode.Attributes["useDoubleClick4NotifyIcon"];
                  if (xAttr != null)
                    msiPreferences.auUseDoubleClick4NotifyIcon = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = updatesNode.Attributes["allowNotifications"];
                  if (xAttr != null)
                    msiPreferences.auAllowNotifications = !Utilities.CompareOBDELIXStrings(xAttr.Value, "false");
                  xAttr = updatesNode.Attributes["alwaysShowTrayIcon"];
                  if (xAttr != null)
                    msiPreferences.auAlwaysShowTrayIcon = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = updatesNode.Attributes["checkWhenHostRun"];
                  if (xAttr != null)
                    msiPreferences.auCheckWhenHostRun = !Utilities.CompareOBDELIXStrings(xAttr.Value, "false");
                  xAttr = updatesNode.Attributes["checkUnloadUpdater"];
                  if (xAttr != null)
                    msiPreferences.auCheckUnloadUpdater = !Utilities.CompareOBDELIXStrings(xAttr.Value, "false");
                  xAttr = updatesNode.Attributes["checkWhenHostClose"];
                  if (xAttr != null)
                    msiPreferences.auCheckWhenHostClose = !Utilities.CompareOBDELIXStrings(xAttr.Value, "false");
                  xAttr = updatesNode.Attributes["checkEvery"];
                  if (xAttr != null)
                    msiPreferences.auCheckEvery = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = updatesNode.Attributes["numCheckEvery"];
                  // The int.Parse calls throw on non-numeric text, which sends control to the
                  // outer catch and skips every setting after this point, including prerequisites
                  // and FTP. The enum casts accept any integer without a range check.
                  if (xAttr != null)
                    msiPreferences.auNumCheckEvery = int.Parse(xAttr.Value);
                  xAttr = updatesNode.Attributes["selectorCheckEvery"];
                  if (xAttr != null)
                    msiPreferences.auSelectorCheckEvery = (CheckUpdatesIntervalUnits)int.Parse(xAttr.Value);
                  xAttr = updatesNode.Attributes["runOnWindowsStart"];
                  if (xAttr != null)
                    msiPreferences.auRunOnWindowsStart = !Utilities.CompareOBDELIXStrings(xAttr.Value, "false");
                  xAttr = updatesNode.Attributes["numRemindMe"];
                  if (xAttr != null)
                    msiPreferences.auNumRemindMe = int.Parse(xAttr.Value);
                  xAttr = updatesNode.Attributes["selectorNumRemindMe"];
                  if (xAttr != null)
                    msiPreferences.auSelectorNumRemindMe = (RemindUpdatesIntervalUnits)int.Parse(xAttr.Value);
                  xAttr = updatesNode.Attributes["numRunningHostInterval"];
                  if (xAttr != null)
                    msiPreferences.auNumRunningHostInterval = int.Parse(xAttr.Value);
                  xAttr = updatesNode.Attributes["numNewVersionInterval"];
                  if (xAttr != null)
                    msiPreferences.auNumNewVersionInterval = int.Parse(xAttr.Value);
                  xAttr = updatesNode.Attributes["selectorWindowPos"];
                  if (xAttr != null)
                    msiPreferences.auSelectorWindowPos = (UpdaterWindowPositions)int.Parse(xAttr.Value);
                  xAttr = updatesNode.Attributes["generateUpdaterLog"];
                  if (xAttr != null)
                    msiPreferences.generateUpdaterLog = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = updatesNode.Attributes["updaterLogDir"];
                  if (xAttr != null)
                    msiPreferences.updaterLogDir = xAttr.Value;
                  xAttr = updatesNode.Attributes["updaterAutoDownload"];
                  if (xAttr != null)
                    msiPreferences.updaterAutoDownload = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = updatesNode.Attributes["enableSilentUpdates"];
                  if (xAttr != null)
                    msiPreferences.auSilentUpdateMode = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = updatesNode.Attributes["writeToSysLog"];
                  if (xAttr != null)
                    msiPreferences.auWriteToSysLog = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = updatesNode.Attributes["quietUpdateMode"];
                  if (xAttr != null)
                    msiPreferences.auQuietUpdateMode = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = updatesNode.Attributes["showUpdateComplete"];
                  if (xAttr != null)
                    msiPreferences.auShowUpdateComplete = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                }

                // The attributes are read from urlsNode, but they are guarded by the preferences
                // element's HasAttributes.
                XmlElement urlsNode = hNode["urls"];
                if (urlsNode != null)
                {
                  if (hNode.HasAttributes)
                  {
                    xAttr = urlsNode.Attributes["enableDynamicURL"];
                    if (xAttr != null)
                      msiPreferences.enableDynamicURL = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                    xAttr = urlsNode.Attributes["dynamicURLPrefix"];
                    if (xAttr != null)
                      msiPreferences.dynamicURLPrefix = xAttr.Value;
                    xAttr = urlsNode.Attributes["dynamicURLSuffix"];
                    if (xAttr != null)
                      msiPreferences.dynamicURLSuffix = xAttr.Value;
                    xAttr = urlsNode.Attributes["dynamicURLPath"];
                    if (xAttr != null)
                      msiPreferences.dynamicURLPath = xAttr.Value;
                    xAttr = urlsNode.Attributes["dynamicURLPeriod"];
                    if (xAttr != null)
                      msiPreferences.dynamicURLPeriod = xAttr.Value;

                  }
                  if (urlsNode.HasChildNodes)
                  {
                    htmlNodes = urlsNode.ChildNodes;
                    for (int i = 0; i < htmlNodes.Count; i++)
                    {
                      xNode = htmlNodes[i];
                      if (xNode.HasChildNodes)
                      {
                        if (Utilities.CompareOBDELIXStrings(xNode.Name, "additionalURLs"))
                          msiPreferences.additionalURLs = xNode.FirstChild.Value.Trim();
                        else if (Utilities.CompareOBDELIXStrings(xNode.Name, "supportedAdditionalURLs"))
                          msiPreferences.supportedAdditionalURLs = xNode.FirstChild.Value.Trim();
                      }
                    }
                  }
                }
              }

              // The prerequisite flags and locations are stored in fields that
              // MsiOpenPrerequisites later passes to PrerequisitesForm and reads back.
              hNode = msiFound["prerequisites"];
              if (hNode != null)
              {
                if (hNode.HasAttributes)
                {
                  xAttr = hNode.Attributes["createSetupProgram"];
                  if (xAttr != null)
                    msiCreatePrerequisites = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = hNode.Attributes["installFromVendor"];
                  if (xAttr != null)
                    msiInstallFromVendor = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = hNode.Attributes["installFromUrl"];
                  if (xAttr != null)
                    msiInstallFromCustomLocation = Utilities.CompareOBDELIXStrings(xAttr.Value, "true");
                  xAttr = hNode.Attributes["installUrl"];
                  if (xAttr != null)
                    msiPrerequisitesCustomLocation = xAttr.Value;
                  xAttr = hNode.Attributes["bootstrapperPath"];
                  if (xAttr != null)
                    msiBootstrapperPath = xAttr.Value;
                }

                // Only product elements with both code and displayName attributes are used; other
                // child elements are ignored.
                if (hNode.HasChildNodes)
                {
                  htmlNodes = hNode.ChildNodes;
                  for (int i = 0; i < htmlNodes.Count; i++)
                  {
                    xNode = htmlNodes[i];
                    if (Utilities.CompareOBDELIXStrings(xNode.Name, "product"))
                    {
                      xAttr = xNode.Attributes["code"];
                      if (xAttr != null)
                      {
                        string productId = xAttr.Value.Trim();
                        xAttr = xNode.Attributes["displayName"];
                        if (xAttr != null)
                        {
                          string displayName = xAttr.Value.Trim();
                          // Entries are stored under their trimmed code. The list is not cleared
                          // first, so products from earlier loads stay in it.
                          if (!string.IsNullOrEmpty(productId) && !string.IsNullOrEmpty(displayName))
                            msiPrerequisitesList[productId] = displayName;
                        }
                      }
                    }
                  }
                }
              }

              // FTP credentials and modes; a missing or attribute-less ftp element leaves all four
              // FTP fields unchanged.
              hNode = msiFound["ftp"];
              if (hNode != null && hNode.HasAttributes)
              {
                xAttr = hNode.Attributes["userName"];
                if (xAttr != null)
                  ftpUserName = xAttr.Value;
                xAttr = hNode.Attributes["password"];
                if (xAttr != null && !string.IsNullOrEmpty(xAttr.Value))
                {
                  try
                  {
                    // The stored password is decrypted with the Rijndael provider and the resource
                    // string "HashedKey". If decryption throws, the exception is swallowed and
                    // ftpPassword keeps its previous value.
                    using (Crypto cr = new Crypto(SymmProvEnum.Rijndael))
                    {
                      ftpPassword = string.IsNullOrEmpty(xAttr.Value) ? null : cr.Decrypting(xAttr.Value, resources.GetString("HashedKey"));
                    }
                  }
                  catch (System.Exception)
                  {
                  }
                }
                // An empty passive or anonimous value means 0; any other value goes through
                // Convert.ToInt32, which throws on non-numeric text.
                xAttr = hNode.Attributes["passive"];
                if (xAttr != null)
                {
                  if (string.IsNullOrEmpty(xAttr.Value)) ftpPassiveMode = 0;
                  else ftpPassiveMode = Convert.ToInt32(xAttr.Value);
                }
                xAttr = hNode.Attributes["anonimous"];
                if (xAttr != null)
                {
                  if (string.IsNullOrEmpty(xAttr.Value)) ftpAnonimous = 0;
                  else ftpAnonimous = Convert.ToInt32(xAttr.Value);
                }
              }
            }
          }
        }
      }
      catch (System.Exception e)
      {
        // The exception's message and source are shown over this form; the method then returns
        // normally.
        Utilities.MessageBox(this, FormStartPosition.CenterParent, e.Message, e.Source, MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
      }
      finally
      {
        // Cleared in every case, so a failed load does not leave the flag set.
        lockSHASelectors = false;
      }
    }
    #endregion

    #region Msi - project version
    /// <summary>
    /// Returns the msiLocation of the first application entry whose version and language both
    /// match, read from the file named after the project with msiConfigExtension in the project's
    /// folder. Returns string.Empty when there is no project, no file, no match or no msiLocation,
    /// and also after a read error has been shown.
    /// </summary>
    private string GetMsiPath(string version, string language)
    {
      if (project != null)
      {
        // Example: a project "App" in C:\src\App gives C:\src\App\App plus msiConfigExtension.
        string fileName = Path.Combine(Path.GetDirectoryName(project.FileName), project.Name + WebPublicationForm.msiConfigExtension);
        try
        {
          if (File.Exists(fileName))
          {
            XmlDocument srcDoc = new XmlDocument();
            XmlTextReader xmlRd = null;
            try
            {
              xmlRd = new XmlTextReader(fileName);
              xmlRd.XmlResolver = null;
              srcDoc.Load(xmlRd);
            }
            finally
            {
              if (xmlRd != null)
                xmlRd.Close();
            }

            XmlElement rootElement = srcDoc.DocumentElement;
            if (rootElement.HasAttributes)
            {
              XmlNode xNode = null;
              XmlNode msiFound = null;
              XmlAttribute xAttrVersion;
              XmlAttribute xAttrLanguage;

              XmlNodeList htmlNodes = rootElement.ChildNodes;

              for (int i = 0; i < htmlNodes.Count; i++)
              {
                xNode = htmlNodes[i];
                if (Utilities.CompareOBDELIXStrings(xNode.Name, "application"))
                {
                  xAttrVersion = xNode.Attributes["version"];
                  xAttrLanguage = xNode.Attributes["language"];

                  if (xAttrVersion != null && xAttrLanguage != null && msiFound == null)
                  {
                    // Language is matched as text, so callers pass "0" or "3072" and not
                    // "Neutral"; MsiSelectedVersionChanged does that mapping.
                    if (Utilities.CompareOBDELIXStrings(xAttrVersion.Value, version) &&
                        Utilities.CompareOBDELIXStrings(xAttrLanguage.Value, language))
                    {
                      msiFound = xNode;
                      break;
                    }
                  }
                }
              }

              if (msiFound != null)
              {
                XmlAttribute msiPublishingLocation = msiFound.Attributes["msiLocation"];
                if (msiPublishingLocation != null)
                  return msiPublishingLocation.Value;
              }
            }
          }
        }
        catch (System.Exception ex)
        {
          Utilities.MessageBox(this, FormStartPosition.CenterParent, ex.Message, ex.Source, MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
        }
      }
      // Reached on every path except a found msiLocation.
      return string.Empty;
    }

    /// <summary>
    /// Handles a version combo selection. If the chosen version or language differs from the
    /// current one and an MSI file exists for it, current settings are saved and a load is posted.
    /// Otherwise the combo is put back on the current version. lockVersionSelector stops the method
    /// from acting on the selection change it makes itself.
    /// </summary>
    private void MsiSelectedVersionChanged()
    {
      if (!lockVersionSelector)
      {
        string selVer = (string)msiVersionCmb.SelectedItem;
        if (!string.IsNullOrEmpty(selVer))
        {
          // Parses items built by LoadPublishOptions. Example: "v1.5 (1031)" gives ver "1.5" and
          // lang "1031"; "v1.5 (Neutral)" gives lang "Neutral". Replace removes every "v" from the
          // first token, and any language text other than Neutral must parse as an integer.
          string[] arVer = selVer.Split(new char[] { ' ' });
          if (arVer.Length >= 2)
          {
            string ver = arVer[0].Replace("v", string.Empty);
            string lang = arVer[1].Replace("(",string.Empty).Replace(")",string.Empty);
            if (!string.IsNullOrEmpty(ver) && !string.IsNullOrEmpty(lang))
            {
              // Neutral maps to 0. Example: with msiLanguage 3072 and the same version, picking
              // "(Neutral)" still gives 0 != 3072, so a lookup runs.
              int currMsiLanguage = 0;
              if (lang.Equals("neutral", StringComparison.OrdinalIgnoreCase))
              {
                currMsiLanguage = 0;
                lang = "0";
              }
              else
                currMsiLanguage = int.Parse(lang);

              if (ver != msiVersion || currMsiLanguage != msiLanguage)
              {
                string path = GetMsiPath(ver, lang);
                // A neutral entry may be stored with language 0 or 3072, so 3072 is tried when 0
                // finds nothing.
                if (string.IsNullOrEmpty(path) && lang == "0")
                  path = GetMsiPath(ver, "3072");
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                  // Saves the current entry's settings before msiPathText changes to the other MSI
                  // file.
                  SaveCurrentSettings();

                  msiPathText.Text = path;
                  msiFileWasBeingOpened = false;
                  // PostMessage queues the load, so it runs after this handler returns. Returning
                  // here skips the restore below, so the new selection stays shown.
                  PostMessage(this.Handle, WM_LOAD_MSI_FILE, IntPtr.Zero, IntPtr.Zero);
                  return;
                }
              }
            }
          }
        }

        // Setting SelectedItem can raise the combo's change event again; the lock makes that
        // nested call do nothing.
        lockVersionSelector = true;
        try
        {
          string restoreVersion;
          if (msiLanguage == 0 || msiLanguage == 3072)
            restoreVersion = string.Format("v{0} (Neutral)", msiVersion);
          else
            restoreVersion = string.Format("v{0} ({1})", msiVersion, msiLanguage);

          // The text is built the same way LoadPublishOptions builds its items, so 0 and 3072 both
          // restore to the "(Neutral)" item.
          msiVersionCmb.SelectedItem = restoreVersion;
        }
        finally
        {
          lockVersionSelector = false;
        }
      }
    }
    #endregion

    /// <summary>
    /// Reads the project's GUID from its project file. Returns string.Empty on any error or when
    /// nothing is found, and null when the attribute path finds no attribute, since GetAttribute
    /// returns null for a missing attribute.
    /// </summary>
    private string LoadProjectGUID()
    {
      XmlTextReader projReader = null;
      string projGuid = string.Empty;
      try
      {
        projReader = new XmlTextReader(project.FullName);
        projReader.XmlResolver = null;
        // Moves to the root element and skips the XML declaration, whitespace and comments.
        projReader.MoveToContent();

        // For this one project kind, the GUID is an attribute of the root element; for every other
        // kind, the file is scanned for a PROJECTGUID element.
        if (Utilities.CompareOBDELIXStrings(project.Kind, "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}"))
        {
          projGuid = projReader.GetAttribute("ProjectGUID");
        }
        else
        {
          // Each pass reads one node and skips non-content nodes; the first PROJECTGUID element
          // found ends the scan with its text content.
          projReader.Read();
          while (!projReader.EOF)
          {
            projReader.Read();
            projReader.MoveToContent();
            if (projReader.NodeType == XmlNodeType.Element && Utilities.CompareOBDELIXStrings(projReader.Name, "PROJECTGUID"))
            {
              projGuid = projReader.ReadElementContentAsString();
              break;
            }
          }
        }
      }
      catch (System.Exception)
      {
      }
      finally
      {
        if (projReader != null)
          projReader.Close();
      }
      // The reader is closed in the finally block before the value is returned, including after a
      // swallowed exception.
      return projGuid;
    }

    /// <summary>
    /// Lets the user pick a PFX file, asks for a password only when loading without one fails with
    /// the checked error code, and validates the certificate. Only then does it fill the
    /// certificate path and password boxes. Any error is shown in a message box and leaves both
    /// boxes unchanged.
    /// </summary>
    private void MsiOpenPfx()
    {
      if (openPfxDialog.ShowDialog(this) == DialogResult.OK)
      {
        string path = this.openPfxDialog.FileName;
        X509Certificate2 cert = null;
        bool isCertificatePasswordProtected = false;
        try
        {
          // The first load uses no password. A CryptographicException is treated as needing a
          // password only when its HResult equals the checked value; any other one is rethrown to
          // the outer catch.
          try
          {
            cert = new X509Certificate2(path);
          }
          catch (CryptographicException ex)
          {
            // HResult is read through reflection with public and non-public binding flags rather
            // than through a direct property access.
            PropertyInfo pi = ex.GetType().GetProperty("HResult", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (pi != null && ((int)pi.GetValue(ex, null) == -2147024810))
            {
              isCertificatePasswordProtected = true;
            }
            if (!isCertificatePasswordProtected) throw;
          }

          string pwd = string.Empty;
          if (isCertificatePasswordProtected)
          {
            using (CertificatePasswordForm pf = new CertificatePasswordForm())
            {
              // Cancelling the password dialog returns with no change. A wrong password makes the
              // second load throw, and that error is shown by the outer catch.
              if (pf.ShowDialog(this) == System.Windows.Forms.DialogResult.Cancel) return;
              pwd = pf.Password;
              cert = new X509Certificate2(path, pwd);
            }
          }

          // Runs before the text boxes are set, so if ValidateCertificate throws, the message box
          // shows and the form keeps its previous certificate.
          ValidateCertificate(cert, path);

          this.msiCertFileText.Text = openPfxDialog.FileName;
          if (isCertificatePasswordProtected)
            this.msiCertPwdText.Text = pwd;
        }
        catch (System.Exception e)
        {
          Utilities.MessageBox(this, FormStartPosition.CenterParent, e.Message, e.Source, MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
        }
      }
    }

    /// <summary>
    /// Creates a self-signed PFX at the path from the save dialog. It first tries Signer, then
    /// falls back to writing the bytes returned by CreateCertificate. Either way, success puts the
    /// path in the certificate box.
    /// </summary>
    private void MsiNewPfx()
    {
      if (this.savePfxDialog.ShowDialog(this) == DialogResult.OK)
      {
        FileStream fstream = null;
        try
        {
          bool canCreateSelfSigned;
          // The subject is "CN=" plus the product author text, or the Windows user name when that
          // box is empty. On success canCreateSelfSigned is false, so the fallback below is
          // skipped.
          try
          {
            string userName = string.IsNullOrEmpty(this.msiProductAuthorText.Text) ? System.Environment.UserName : this.msiProductAuthorText.Text;
            Signer.CreateSelfSignCertificatePfx("CN=" + userName, null, this.savePfxDialog.FileName);
            this.msiCertFileText.Text = this.savePfxDialog.FileName;
            canCreateSelfSigned = false;
          }
          catch (System.Exception exc1)
          {
            canCreateSelfSigned = true;
            Utilities.ReportError("ObroVik for Microsoft Office and .NET error", exc1, false);
          }

          // The fallback runs only after Signer failed and the error was reported. Its key
          // container is named after the current Windows identity.
          if (canCreateSelfSigned)
          {
            CspParameters cspParams = new CspParameters();
            cspParams.KeyNumber = 2;
            cspParams.KeyContainerName = WindowsIdentity.GetCurrent().Name;
            cspParams.ProviderType = 1;
            byte[] certificateData = CreateCertificate(cspParams);
            // FileMode.Create replaces any existing file at the chosen path.
            fstream = new FileStream(this.savePfxDialog.FileName, FileMode.Create);
            fstream.Write(certificateData, 0, certificateData.Length);
            this.msiCertFileText.Text = this.savePfxDialog.FileName;
          }
        }
        catch (System.Exception e)
        {
          OBDELIXExceptionManager.ShowDialog(this, e, MessageBoxButtons.OK, MessageBoxIcon.Hand, OBDELIXExceptionManager.UserErrorDefaultButton.Default);
        }
        finally
        {
          // The stream is opened only on the fallback path and is closed here, even when the write
          // throws.
          if (fstream != null) fstream.Close();
        }
      }
    }

    /// <summary>
    /// Passes the prerequisite list and the five install-from settings to PrerequisitesForm and
    /// copies them back only when the user clicks OK. Cancel leaves every field as it was. The form
    /// is disposed in every case.
    /// </summary>
    private void MsiOpenPrerequisites()
    {
      PrerequisitesForm pf = null;
      try
      {
        pf = new PrerequisitesForm(serviceProvider);
        pf.SetPrerequisitesList(this.msiPrerequisitesList);
        pf.SetInstallFrom(this.msiCreatePrerequisites, this.msiInstallFromVendor,
            this.msiInstallFromCustomLocation, this.msiPrerequisitesCustomLocation, this.msiBootstrapperPath);
        pf.DTEVersion = project.DTE.Version;
        pf.ImageRuntimeVersion = imageRuntimeVersion;
        // Languages 0 and 3072 use the "en" culture; any other language is treated as a culture ID
        // and turned into its culture name.
        pf.Culture = msiLanguage == 3072 || msiLanguage == 0 ? "en" : CultureInfo.GetCultureInfo((int)msiLanguage).Name;
        // After OK, the ref arguments overwrite the install-from fields, and the dialog writes its
        // list back into msiPrerequisitesList.
        if (pf.ShowDialog(this) == DialogResult.OK)
        {
          pf.GetInstallFrom(ref this.msiCreatePrerequisites, ref this.msiInstallFromVendor,
              ref this.msiInstallFromCustomLocation, ref this.msiPrerequisitesCustomLocation, ref this.msiBootstrapperPath);
          pf.GetPrerequisitesList(this.msiPrerequisitesList);
        }
      }
      finally
      {
        if (pf != null) pf.Dispose();
      }
    }
  }
}
