/*
 * Handles the events of a two-tab publishing form, with ClickOnce on one tab and MSI on the other,
 * and holds helpers for the launcher config and for signing certificates. The ClickOnce tab keeps
 * its per-version settings in fields that dialogs edit and that dirty flags track. When the
 * selected version changes, those settings are saved to the project's .publish file if any flag is
 * set, reset to defaults and then reloaded for the new version. UpdateLauncherConfig rewrites a
 * launcher's appconfig.xml with the application identity, a public key token read from a
 * temporarily signed manifest, the COM interop libraries and the preference flags. Certificate
 * helpers parse a semicolon-separated description and search the current user's personal and root
 * stores for a matching signing certificate.
 */
namespace ObroVik.Projects.Common
{
  using System;
  using System.Collections;
  using System.IO;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Xml;
  using System.Xml.Serialization;
  using System.Xml.XPath;
  using System.Windows.Forms;
  using System.ComponentModel.Design;
  using System.Data;
  using EnvDTE;
  using EnvDTE80;
  using Microsoft.VisualStudio;
  using Microsoft.VisualStudio.Shell.Interop;
  using Microsoft.VisualStudio.Shell;
  using Microsoft.VisualStudio.OLE.Interop;
  using Microsoft.Win32;
  using ObroVik.Wizard;
  using ObroVik.Installer.Prerequisites;
  using System.Text;
  using System.Security.Cryptography;
  using System.Security.Cryptography.X509Certificates;
  using Microsoft.Build.Tasks.Deployment.ManifestUtilities;
  using Microsoft.Build.Tasks.Deployment.Bootstrapper;
  using System.Deployment.Application;
  using System.Web;
  using Microsoft.Build.Utilities;
  using Microsoft.Build.Framework;
  using System.Reflection.Emit;

  public partial class WebPublicationForm : System.Windows.Forms.Form, IApplicationContext
  {
    /// <summary>
    /// Win32 PostMessage, used to queue WM_LOAD_MSI_FILE on the form's own window so that its
    /// handler runs after the current event handler returns; the returned bool is ignored.
    /// </summary>
    [DllImport("User32", CharSet = CharSet.Auto)]
    private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);


    /// <summary>
    /// FTP credentials, filled only when the publishing-location dialog returns FTP connection
    /// info; otherwise they keep their previous values.
    /// </summary>
    private string ftpUserName;
    private string ftpPassword;
    /// <summary>
    /// Stored as ints because GetFtpConnectionInfo returns them through int out parameters.
    /// </summary>
    private int ftpPassiveMode;
    private int ftpAnonimous;

    private string projectLocation;
    private string clickoncePublishDir;

    /// <summary>
    /// Dirty flags for the selected ClickOnce version; any of them being set makes a version switch
    /// save the options first, and the switch clears all three afterwards.
    /// </summary>
    private bool certDataChanged;
    private bool preferencesChanged; 
    private bool prerequisitesChanged; 
    /// <summary>
    /// While set, the version-combo and minimum-version handlers do nothing, so changes made during
    /// that time neither mark the settings dirty nor trigger a save and reload.
    /// </summary>
    private bool updating;

    private bool activeTabChanged;
    private bool msiFilePathChanged;


    private string clickonceCertHash;
    private System.Security.Cryptography.X509Certificates.X509Certificate2 clickonceCertObject;

    private bool showGUI, showErrors, showRegMsg, showRunningApplicationsWarning;
    private bool generateLogFile, runAfterInstalling, generateConfig, separateConfigDirs;
    private const string DefaultClickOnceConfigsDir = @"Configs\ClickOnce";
    private string configsDir, supportUrl, initialVersion;
    private bool createPrerequisites, installFromVendor, installFromCustomLocation;
    private string prerequisitesCustomLocation, prerequisitesBootstrapperPath;
    /// <summary>
    /// Prerequisite entries for the current version; the same instance is handed to the
    /// prerequisites dialog and cleared on each version switch before the options are reloaded.
    /// </summary>
    private SortedList prerequisitesList;
    private int supportedApps;

    private string imageRuntimeVersion;

    /// <summary>
    /// When one tab's UI is locked, TabChanged disables the other tab's page on selection.
    /// </summary>
    private bool msiUILocked;
    private bool clickonceUILocked;

    /// <summary>
    /// Application-defined window message that TabChanged posts to the form's own handle to request
    /// loading the MSI file.
    /// </summary>
    const int WM_LOAD_MSI_FILE = 0x8B07;



    /// <summary>
    /// Fills the appconfig.xml file of the launcher with the application data,
    /// the COM Interop libraries and the preferences.
    /// </summary>
    /// <returns>Operation result</returns>
    private bool UpdateLauncherConfig(string appDir, 
      string comlibList,
      System.Security.Cryptography.X509Certificates.X509Certificate2 clickonceCertObject, string clickonceCertPwd,
      string clickonceCertFile, string clickonceUrl, string clickonceMinVer, string processor, 
      string appIconFileName, string timestampUri, bool supportSHA256, string vsVersion)
    {
      // Uses appconfig.xml if present, otherwise appconfig.xml.deploy; if neither exists nothing
      // is written, and the method still returns true, because the only return is true and
      // failures surface as exceptions.
      string path = Path.Combine(appDir, "appconfig.xml");

      if (!File.Exists(path))
        path = path + ".deploy";
      if (File.Exists(path))
      {
        XmlDocument doc = new XmlDocument();
        XmlTextReader reader = null;
        try
        {
          reader = new XmlTextReader(path);
          // With the resolver cleared, the reader does not fetch external DTDs or entities while
          // loading the file.
          reader.XmlResolver = null;

          doc.Load(reader);
        }
        finally
        {
          if (reader != null)
            reader.Close();
        }
        
        XmlElement element = null;
        // Reuses the first <application> element, or appends a new one under the root; with no
        // root element the whole application section is skipped.
        XmlNodeList nodes = doc.GetElementsByTagName("application");
        if (nodes.Count > 0)
        {
          element = nodes[0] as XmlElement;
        }
        else
        {
          XmlElement rootElement = doc.DocumentElement;
          if (rootElement != null)
          {
            element = doc.CreateElement("application");
            rootElement.AppendChild(element);
          }
        }

        if (element != null)
        {
          // RemoveAll drops both attributes and child elements, so the element is rebuilt from
          // scratch on each call and nothing stale survives.
          element.RemoveAll();
          // Falls back to the application manifest name when ApplicationName is empty.
          XmlAttribute attr = doc.CreateAttribute("name"); attr.Value = (ApplicationName == string.Empty) ? ApplicationManifest : ApplicationName; element.Attributes.Append(attr);
          attr = doc.CreateAttribute("publisher"); attr.Value = Publisher; element.Attributes.Append(attr);
          attr = doc.CreateAttribute("version"); attr.Value = ClickOnceVersion; element.Attributes.Append(attr);

          attr = doc.CreateAttribute("providerUrl"); attr.Value = clickonceUrl; element.Attributes.Append(attr);
          attr = doc.CreateAttribute("minimumVersion"); attr.Value = clickonceMinVer; element.Attributes.Append(attr);

          attr = doc.CreateAttribute("culture"); attr.Value = "neutral"; element.Attributes.Append(attr);
          attr = doc.CreateAttribute("icon");
          // Only the icon's file name is stored, e.g. a path ending in "\icons\app.ico" gives
          // "app.ico".
          if (!string.IsNullOrEmpty(appIconFileName))
            attr.Value = Path.GetFileName(appIconFileName);
          else
            attr.Value = string.Empty;
          element.Attributes.Append(attr);

          // The temporary manifest is written only to be signed and read back, so the
          // certificate's public key token can be copied into the config; the finally block
          // deletes it and swallows any delete failure.
          string tempManifest = Path.Combine(appDir, "temp.exe.manifest");
          try
          {
            // create a temporary application manifest
            ApplicationManifest manifest = new ApplicationManifest();
            manifest.AssemblyIdentity = new AssemblyIdentity("Temp");
            manifest.EntryPoint = new AssemblyReference(Path.Combine(appDir, "adxlauncher.exe"));
            // If IsSHA256Supported is true for this certificate, the file info is updated and the
            // manifest is written with the v4.5 target; otherwise it is written with v4.0. The
            // supportSHA256 argument plays no part in this choice.
            if (IsSHA256Supported(clickonceCertObject, clickonceCertPwd,
              clickonceCertFile, timestampUri))
            {
              manifest.UpdateFileInfo("v4.5");
              ManifestWriter.WriteManifest(manifest, tempManifest, "v4.5");
            }
            else
            {
              ManifestWriter.WriteManifest(manifest, tempManifest, "v4.0");
            }
            // Signs with the clickonceCertHash field rather than with a parameter, so that field
            // must already hold the value that applies to the current certificate.
            SignManifest(tempManifest, clickonceCertObject, clickonceCertPwd,
              clickonceCertFile, clickonceCertHash, timestampUri, vsVersion);
            // After signing, the manifest's assembly identity carries the public key token that is
            // copied into the config.
            Manifest result = ManifestReader.ReadManifest(tempManifest, true);
            attr = doc.CreateAttribute("publicKeyToken");
            attr.Value = result.AssemblyIdentity.PublicKeyToken;
            element.Attributes.Append(attr);
          }
          finally
          {
            if (File.Exists(tempManifest))
            {
              try
              {
                File.Delete(tempManifest);
              }
              catch
              { }
            }
          }

          attr = doc.CreateAttribute("processorArchitecture"); attr.Value = processor; element.Attributes.Append(attr);

          XmlElement supportedAppsElement = doc.CreateElement("supportedApps");
          // Writes the SupportedApps property as text, not the supportedApps field.
          supportedAppsElement.AppendChild(doc.CreateTextNode(SupportedApps.ToString()));
          element.AppendChild(supportedAppsElement);

          // fill in the COM Interop Addins section
          FileChecker checker = null;
          int addinType = 0;
          try
          {
            XmlElement comElement = doc.CreateElement("registerForComInterop");
            // FileChecker is initialized on appDir before any file is checked and unloaded in the
            // finally block, even when a check throws.
            checker = new FileChecker();
            // create the checker
            checker.Initialize(appDir);
            element.AppendChild(comElement);
              
            // comlibList must not be null, because Split is called on it directly. Entries are
            // separated by ';' and blank ones are skipped, e.g. "A.dll; ;B.dll" yields checks for
            // A.dll and B.dll only.
            string[] comlibArray = comlibList.Split(';');

            for (int i = 0; i < comlibArray.Length; i++)
            {
              if (!string.IsNullOrEmpty(comlibArray[i].Trim()))
              {
                // Each entry is resolved under appDir, and ".deploy" is appended when the plain
                // file is missing, matching how the config path itself was found.
                string targetFileName = Path.GetFullPath(Path.Combine(appDir, comlibArray[i].Trim()));
                if (!File.Exists(targetFileName))
                  targetFileName += ".deploy";
                addinType = checker.Run(targetFileName);

                // A check result of 1 adds an <assembly> entry and 2 adds a <dll> entry; any other
                // result leaves the library out. The text written is the trimmed entry as given,
                // not the resolved full path.
                if (addinType == 1)
                {
                  // The supportedAppsElement variable is reused for each entry; the
                  // <supportedApps> element already appended is not affected.
                  supportedAppsElement = doc.CreateElement("assembly");
                  supportedAppsElement.AppendChild(doc.CreateTextNode(comlibArray[i].Trim()));
                  comElement.AppendChild(supportedAppsElement);
                }
                else if (addinType == 2)
                {
                  supportedAppsElement = doc.CreateElement("dll");
                  supportedAppsElement.AppendChild(doc.CreateTextNode(comlibArray[i].Trim()));
                  comElement.AppendChild(supportedAppsElement);
                }
              }
            }
          }
          finally
          {
            if (checker != null)
              checker.Unload();
          }
        }

        // set the preferences
        nodes = doc.GetElementsByTagName("preferences");
        // Same find-or-create pattern as for <application>: the first <preferences> element is
        // reused, or a new one is appended under the root.
        if (nodes.Count > 0)
        {
          element = nodes[0] as XmlElement;
        }
        else
        {
          XmlElement rootElement = doc.DocumentElement;
          if (rootElement != null)
          {
            element = doc.CreateElement("preferences");
            rootElement.AppendChild(element);
          }
        }

        if (element != null)
        {
          // After clearing, exactly six child elements are written, each holding "true" or
          // "false".
          element.RemoveAll();
          XmlElement elem = doc.CreateElement("showErrors");
          elem.AppendChild(doc.CreateTextNode(showErrors ? "true" : "false"));
          element.AppendChild(elem);

          elem = doc.CreateElement("showGUI");
          elem.AppendChild(doc.CreateTextNode(showGUI ? "true" : "false"));
          element.AppendChild(elem);

          elem = doc.CreateElement("runAfterInstalling");
          elem.AppendChild(doc.CreateTextNode(runAfterInstalling ? "true" : "false"));
          element.AppendChild(elem);

          elem = doc.CreateElement("generateLogFile");
          elem.AppendChild(doc.CreateTextNode(generateLogFile ? "true" : "false"));
          element.AppendChild(elem);

          elem = doc.CreateElement("showRegMsg");
          elem.AppendChild(doc.CreateTextNode(showRegMsg ? "true" : "false"));
          element.AppendChild(elem);

          elem = doc.CreateElement("showRunningApplicationsWarning");
          elem.AppendChild(doc.CreateTextNode(showRunningApplicationsWarning ? "true" : "false"));
          element.AppendChild(elem);
        }

        XmlTextWriter writer = null;
        try
        {
          // Writes back to whichever file was loaded, which may be the .deploy variant, as
          // indented UTF-8.
          writer = new XmlTextWriter(path, System.Text.Encoding.UTF8);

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

      return true;
    }


    private System.Windows.Forms.Button clickonceCloseButton;
    private System.Windows.Forms.Button clickoncePrepareButton;
    private System.Windows.Forms.TextBox clickonceCertFileText;
    private System.Windows.Forms.TextBox clickonceUrlText;
    private EnvDTE.Project project;
    private System.IServiceProvider serviceProvider;
    private Microsoft.VisualStudio.OLE.Interop.IServiceProvider vsoleServises;
    private System.Windows.Forms.ComboBox clickonceVersionList;
    private System.Windows.Forms.MaskedTextBox clickonceCertPwdText;
    private System.Windows.Forms.TextBox clickonceMinVerText;
    private System.Windows.Forms.TabControl deploymentTabs;
    private System.Windows.Forms.TabPage clickoncePage;
    private System.Windows.Forms.TabPage msiPage;
    private System.Windows.Forms.Button msiCloseButton;
    private System.Windows.Forms.TextBox msiPathText;
    private System.Windows.Forms.TextBox msiUrlText;
    private System.Windows.Forms.TextBox msiPublishingLocationText;

    private void DeployForm_FormClosed(object sender, FormClosedEventArgs e)
    {
    }

    private void btnPreferences_Click(object sender, System.EventArgs e)
    {
      // The dialog is given the project's directory, and its controls are pre-filled from the
      // fields. On OK the fields are read back, with text values trimmed, and preferencesChanged
      // is set; on any other result the fields stay as they were.
      using (ObroVik.Wizard.ClickOncePreferences dlg = 
        new ObroVik.Wizard.ClickOncePreferences(Path.GetDirectoryName(project.FileName)))
      {
        if (showGUI)
          dlg.RBtnDefaultUI.Checked = true;
        else
          dlg.RBtnCustomUI.Checked = true;
        dlg.ChkErrors.Checked = showErrors;
        dlg.SupportURL.Text = supportUrl;
        dlg.ChkRunAfterInstalling.Checked = runAfterInstalling;
        dlg.ChkLogFile.Checked = generateLogFile;
        dlg.ChkShowRegMsg.Checked = showRegMsg;
        dlg.ChkShowAppsWarning.Checked = showRunningApplicationsWarning;
        dlg.ChkGenerateConfig.Checked = generateConfig;
        dlg.ChkSeparateConfigDirs.Checked = separateConfigDirs;
        // An empty configsDir leaves the dialog's own text in place, but on OK whatever the box
        // holds (trimmed, possibly empty) replaces configsDir.
        if (!string.IsNullOrEmpty(configsDir))
          dlg.ConfigsTbx.Text = configsDir;
        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
          preferencesChanged = true;
          showGUI = dlg.RBtnDefaultUI.Checked;
          showErrors = dlg.ChkErrors.Checked;
          supportUrl = dlg.SupportURL.Text.Trim();
          runAfterInstalling = dlg.ChkRunAfterInstalling.Checked;
          generateLogFile = dlg.ChkLogFile.Checked;
          showRegMsg = dlg.ChkShowRegMsg.Checked;
          showRunningApplicationsWarning = dlg.ChkShowAppsWarning.Checked;
          generateConfig = dlg.ChkGenerateConfig.Checked;
          configsDir = dlg.ConfigsTbx.Text.Trim();
          separateConfigDirs = dlg.ChkSeparateConfigDirs.Checked;
        }
      }
    }

    private void CmbVersions_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      if (!updating)
      {
        try
        {
          // save the changes before switching to a different version
          if (certDataChanged || preferencesChanged || prerequisitesChanged)
          {
            // Saves into "<projectLocation>\<project name>.publish", e.g. a project named Addin1
            // uses Addin1.publish, before the fields are overwritten for the newly selected
            // version.
            CreatePublishOptions(Path.Combine(projectLocation, project.Name + ".publish"));
          }

          // Fields and text boxes are reset to defaults before loading, so that settings from the
          // previously selected version are not left in them.
          clickonceCertFileText.Text = string.Empty;
          clickonceCertPwdText.Text = string.Empty;
          clickonceUrlText.Text = string.Empty;
          clickonceMinVerText.Text = string.Empty;

          supportUrl = string.Empty;
          runAfterInstalling = false;
          showErrors = true;
          showGUI = true;
          generateLogFile = false;
          showRegMsg = true;
          showRunningApplicationsWarning = true;
          generateConfig = false;
          separateConfigDirs = true;
          configsDir = DefaultClickOnceConfigsDir;
          createPrerequisites = true;

          installFromVendor = false;

          prerequisitesList.Clear();

          // Loads the options stored for the version text now shown in the combo.
          LoadPublishOptions(Path.Combine(projectLocation, project.Name + ".publish"), clickonceVersionList.Text, true);
          CheckClickOnceSHASelectorState(false);

          // The application manifest path is built as
          // "<clickoncePublishDir>\<ClickOnceVersion>\<ApplicationManifest>.exe.manifest".
          string appManifest = Path.Combine(Path.Combine(clickoncePublishDir, ClickOnceVersion),
            ApplicationManifest + ".exe.manifest");

          ReloadApplicationManifest(appManifest);

          // The Prepare button is enabled only when Utilities.CompareOBDELIXStrings returns true
          // for the current and initial versions.
          clickoncePrepareButton.Enabled = (Utilities.CompareOBDELIXStrings(ClickOnceVersion, initialVersion));
          UpdatePublishButton();
          UpdateDeleteButton();
        }
        catch (Exception ex)
        {
          // Any failure during save, reset or reload is shown in a message box instead of
          // propagating.
          Utilities.MessageBox(this, FormStartPosition.CenterParent, 
            ex.Message, ex.Source, MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
        }
        finally
        {
          // The dirty flags are cleared even when saving failed, so the unsaved changes from
          // before the switch are no longer tracked.
          certDataChanged = false;
          preferencesChanged = false;
          prerequisitesChanged = false;
        }
      }
    }

    private void btnPrerequisites_Click(object sender, System.EventArgs e)
    {
      using (PrerequisitesForm dlg = new PrerequisitesForm(serviceProvider))
      {
        // The dialog gets the shared prerequisitesList instance and the install-from options. On
        // OK the options come back through ref parameters, the list is refilled by
        // GetPrerequisitesList and prerequisitesChanged is set.
        dlg.SetPrerequisitesList(prerequisitesList);
        dlg.SetInstallFrom(createPrerequisites, 
          installFromVendor, installFromCustomLocation, 
          prerequisitesCustomLocation, prerequisitesBootstrapperPath);
        dlg.DTEVersion = project.DTE.Version;
        dlg.ImageRuntimeVersion = imageRuntimeVersion;
        dlg.Culture = Culture;
        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
          dlg.GetInstallFrom(ref createPrerequisites,
            ref installFromVendor, ref installFromCustomLocation,
            ref prerequisitesCustomLocation, ref prerequisitesBootstrapperPath);
          dlg.GetPrerequisitesList(prerequisitesList);
          prerequisitesChanged = true;
        }
      }
    }

    private void tbMinVersion_TextChanged(object sender, System.EventArgs e)
    {
      if (!updating)
      {
        preferencesChanged = true;
      }
    }

    private void UpdateStatusText()
    {
    }

    private void TabChanged(object sender, EventArgs e)
    {
      // Records that the tab changed, then sets the Esc/Cancel button to the close button of the
      // selected page and enables that page only if the other page's UI is not locked.
      activeTabChanged = true;

      if (deploymentTabs.SelectedTab.Equals(clickoncePage))
      {
        this.CancelButton = clickonceCloseButton;
        deploymentTabs.SelectedTab.Enabled = !msiUILocked;

        clickoncePrepareButton.Select();
      }
      else if (deploymentTabs.SelectedTab.Equals(msiPage))
      {
        this.CancelButton = msiCloseButton;
        deploymentTabs.SelectedTab.Enabled = !clickonceUILocked;

        msiPathText.Select();
        if (!string.IsNullOrEmpty(msiPathText.Text))
        {
          // Loading is posted rather than called here, so it runs after the tab switch has been
          // processed, and only when a path is already entered.
          PostMessage(this.Handle, WM_LOAD_MSI_FILE, IntPtr.Zero, IntPtr.Zero);
        }
      }

      if (!msiUILocked && !clickonceUILocked)
        UpdateStatusText();
    }

    private void msiPathButton_Click(object sender, System.EventArgs e)
    {
      MsiOpenDatabase(false);
    }

    private void msiPathText_TextChanged(object sender, System.EventArgs e)
    {
      // The path change is flagged before MsiCheckState runs, so that method sees the updated
      // flag.
      msiFilePathChanged = true;
      MsiCheckState();
    }

    private void msiUrlText_TextChanged(object sender, System.EventArgs e)
    {
      MsiCheckState();
    }

    private void msiIconFileButton_Click(object sender, System.EventArgs e)
    {
      MsiOpenIcon();
    }

    private void msiCertFileText_TextChanged(object sender, System.EventArgs e)
    {
      MsiCheckState();
    }

    private void msiCertFileButton_Click(object sender, System.EventArgs e)
    {
      MsiOpenPfx();
    }

    private void msiNewCertFileButton_Click(object sender, System.EventArgs e)
    {
      MsiNewPfx();
    }

    private void msiPreferencesButton_Click(object sender, System.EventArgs e)
    {
      MsiOpenPrerequisites();
    }

    private void msiPrerequisitesButton_Click(object sender, System.EventArgs e)
    {
      MsiOpenPreferences();
    }

    private void msiPublishButton_Click(object sender, System.EventArgs e)
    {
      MsiPublish();
    }

    private void msiPublishingButton_Click(object sender, System.EventArgs e)
    {
      Microsoft.VisualStudio.OLE.Interop.IServiceProvider sp = null;

      // Uses the Package's OLE service provider when a Package exists, and the stored
      // vsoleServises otherwise; if neither yields a provider, the click does nothing.
      if (Package == null)
        sp = vsoleServises;
      else
        sp = Package.GetService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider)) as Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
      
      if (sp != null)
      {
        using (ObroVik.Wizard.ServiceProvider sptemp = new ObroVik.Wizard.ServiceProvider(sp))
        {
          // The service is looked up by this GUID and used only if it casts to
          // IVsWebConnectionDlgSvc.
          Guid servConnectionGuid = new Guid("{E4A1263A-11CF-4c5f-B3D5-E41AFA0ADE59}");
          IVsWebConnectionDlgSvc wcSvc = sptemp.GetService(servConnectionGuid) as IVsWebConnectionDlgSvc;
          if (wcSvc != null)
          {
            int cancelled;
            object webConnectionInfo;
            uint options = (uint)0;
            int size;
            string webDestinationDir;

            // Opened with options 0; the URL buttons pass 8 instead.
            wcSvc.WebConnectionDlg(options, out webDestinationDir, out size, out webConnectionInfo, out cancelled);
            // Nothing changes when the dialog reports cancellation. Otherwise FTP credentials are
            // captured only if the connection info is IFTPConnectionInfo, and the chosen
            // destination is shown in the location box.
            if (cancelled == 0)
            {
              if (webConnectionInfo != null)
              {
                IFTPConnectionInfo ftp = webConnectionInfo as IFTPConnectionInfo;
                if (ftp != null)
                {
                  ftp.GetFtpConnectionInfo(out ftpUserName,
                    out ftpPassword, out ftpAnonimous, out ftpPassiveMode);
                }
              }
              // fill in the text box
              msiPublishingLocationText.Text = webDestinationDir;
            }
          }
        }
      }

    }

    private void msiInstallationUrlButton_Click(object sender, System.EventArgs e)
    {
      Microsoft.VisualStudio.OLE.Interop.IServiceProvider sp = null;

      if (Package == null)
        sp = vsoleServises;
      else
        sp = Package.GetService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider)) as Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

      if (sp != null)
      {
        using (ObroVik.Wizard.ServiceProvider sptemp = new ObroVik.Wizard.ServiceProvider(sp))
        {
          Guid servConnectionGuid = new Guid("{E4A1263A-11CF-4c5f-B3D5-E41AFA0ADE59}");
          IVsWebConnectionDlgSvc wcSvc = sptemp.GetService(servConnectionGuid) as IVsWebConnectionDlgSvc;
          if (wcSvc != null)
          {
            int cancelled;
            object webConnectionInfo;
            uint options = (uint)8;
            int size;
            string webDestinationDir;
            wcSvc.WebConnectionDlg(options, out webDestinationDir, out size, out webConnectionInfo, out cancelled);
            if (cancelled == 0)
            {
              int pos = Utilities.IndexOfOBDELIXString(webDestinationDir, @"//localhost");
              if (pos >= 0)
              {
                webDestinationDir = webDestinationDir.Substring(0, pos) + @"//" + GetCurrentIP() + webDestinationDir.Substring(pos + 11);
              }
              msiUrlText.Text = webDestinationDir;
            }
          }
        }
      }
    }

    private void button1_Click_1(object sender, EventArgs e)
    {

    }

    private void clickonceproviderUrlButton_Click(object sender, System.EventArgs e)
    {
      Microsoft.VisualStudio.OLE.Interop.IServiceProvider sp = null;

      if (Package == null)
        sp = vsoleServises;
      else
        sp = Package.GetService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider)) as Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

      if (sp != null)
      {
        using (ObroVik.Wizard.ServiceProvider sptemp = new ObroVik.Wizard.ServiceProvider(sp))
        {
          Guid servConnectionGuid = new Guid("{E4A1263A-11CF-4c5f-B3D5-E41AFA0ADE59}");
          IVsWebConnectionDlgSvc wcSvc = sptemp.GetService(servConnectionGuid) as IVsWebConnectionDlgSvc;
          if (wcSvc != null)
          {
            int cancelled;
            object webConnectionInfo;
            uint options = (uint)8;
            int size;
            string webDestinationDir;
            wcSvc.WebConnectionDlg(options, out webDestinationDir, out size, out webConnectionInfo, out cancelled);
            if (cancelled == 0)
            {
              int pos = Utilities.IndexOfOBDELIXString(webDestinationDir, @"//localhost");
              if (pos >= 0)
              {
                webDestinationDir = webDestinationDir.Substring(0, pos) + @"//" + GetCurrentIP() + webDestinationDir.Substring(pos + 11);
              }
              // ParseTargetLocation may rewrite the destination through its ref parameter, with
              // the project directory as base, and returns the kind of target it recognized.
              Utilities.PublishType type = Utilities.ParseTargetLocation(ref webDestinationDir, Path.GetDirectoryName(project.FullName));
              // Web and FTP targets get "<DeploymentManifest>.application" joined as a URL, local
              // and server targets get it joined as a file path, and any other type leaves the URL
              // box unchanged.
              if (type == Utilities.PublishType.WebSite || type == Utilities.PublishType.Ftp)
              {
                clickonceUrlText.Text = PathUtil.CombineUrl(webDestinationDir, DeploymentManifest + ".application");
              }
              else if (type == Utilities.PublishType.Local || type == Utilities.PublishType.Server)
              {
                clickonceUrlText.Text = Path.Combine(webDestinationDir, DeploymentManifest + ".application");
              }
            }
          }
        }
      }
    }

    private void msiUninstallButton_Click(object sender, System.EventArgs e)
    {
      MsiUninstall();
    }

    private void msiInstallButton_Click(object sender, System.EventArgs e)
    {
      MsiInstall();
    }

    private void msiPublishingLocationText_TextChanged(object sender, System.EventArgs e)
    {
      MsiCheckState();
    }

    private void msiCertPwdText_TextChanged(object sender, System.EventArgs e)
    {
    }

    private void deploymentTabs_Selecting(object sender, TabControlCancelEventArgs e)
    {
      if (e.Action == TabControlAction.Selecting)
      {
        if (e.TabPage.Equals(clickoncePage))
        {
        }
        else if (e.TabPage.Equals(msiPage))
        {
        }
      }
    }

  
    // fills in the issuer and expirationDate with current cert data; returns true if successful
    private bool ExtractCertificateIssuer(string certDescription, out string issuer, out string expirationDate)
    {
      // Each line is checked against its prefixes: "Issued By:" and "Issued To:" are both 10
      // characters and feed issuer, "Expiration Date:" is 16 characters and feeds expirationDate.
      // When a prefix appears more than once, the last one wins.
      issuer = string.Empty;
      expirationDate = string.Empty;
      // The description is semicolon-separated, e.g. "Issued To: Dev Team; Expiration Date:
      // <text>" gives issuer "Dev Team". Only a non-empty issuer makes the method return true.
      string[] lines = certDescription.Split(';');
      string trimmedLine;
      for (int i = 0; i < lines.Length; ++i)
      {
        trimmedLine = lines[i].Trim();
        if (trimmedLine.StartsWith("Issued By:", StringComparison.OrdinalIgnoreCase)
          || trimmedLine.StartsWith("Issued To:", StringComparison.OrdinalIgnoreCase))
        {
          issuer = trimmedLine.Substring(10).Trim();
        }
        else if (trimmedLine.StartsWith("Expiration Date:", StringComparison.OrdinalIgnoreCase))
        {
          expirationDate = trimmedLine.Substring(16).Trim();
        }
      }

      return !string.IsNullOrEmpty(issuer);
    }

    private bool IsCertificateStoreFormat(string certDescription)
    {
      // Parses the same way as ExtractCertificateIssuer but requires both an issuer and an
      // expiration date to be present.
      string[] lines = certDescription.Split(';');
      string trimmedLine;
      string issuer = string.Empty;
      string expirationDate = string.Empty;
      for (int i = 0; i < lines.Length; ++i)
      {
        trimmedLine = lines[i].Trim();
        if (trimmedLine.StartsWith("Issued By:", StringComparison.OrdinalIgnoreCase)
          || trimmedLine.StartsWith("Issued To:", StringComparison.OrdinalIgnoreCase))
        {
          issuer = trimmedLine.Substring(10).Trim();
        }
        else if (trimmedLine.StartsWith("Expiration Date:", StringComparison.OrdinalIgnoreCase))
        {
          expirationDate = trimmedLine.Substring(16).Trim();
        }
      }

      return !string.IsNullOrEmpty(issuer) && !string.IsNullOrEmpty(expirationDate);
    }

    // will return something only if found
    private X509Certificate2 GetCertificateByDescription(string certDescription, out StoreName storeName)
    {
      // The search starts in the current user's personal (My) store and, if nothing matches there,
      // repeats once in the Root store. storeName reports the store last searched, which is where
      // the match was found when one was.
      storeName = StoreName.My;
      X509Certificate2 result = null;

      string issuer, expirationDate;
      X509Certificate2Collection resultCollection = new X509Certificate2Collection();
      // A description without an issuer returns null without opening any store.
      if (!ExtractCertificateIssuer(certDescription, out issuer, out expirationDate))
        return null;

      X509Store personalStore = null;
      do
      {
        try
        {
          personalStore = new X509Store(storeName, StoreLocation.CurrentUser);
          // OpenExistingOnly makes Open throw if the store does not exist; that exception is not
          // caught here.
          personalStore.Open(OpenFlags.OpenExistingOnly);

          X509Certificate2Enumerator cEnum = personalStore.Certificates.GetEnumerator();
          while (cEnum.MoveNext())
          {
            X509Certificate2 scannedCert = cEnum.Current;

            // A certificate with no extensions is treated as usable for signing. Otherwise it
            // qualifies if any extension grants the digital-signature key usage, lists code
            // signing as an enhanced key usage, or is an Authority Key Identifier, and the scan
            // stops at the first such extension.
            bool hasKeyUsageForSigning = true;
            if (scannedCert.Extensions.Count > 0)
            {
              hasKeyUsageForSigning = false;
              // loop through all certificate extensions to find extensions of interest
              X509ExtensionEnumerator extEnum = scannedCert.Extensions.GetEnumerator();
              while (extEnum.MoveNext())
              {
                X509Extension extension = extEnum.Current;
                if (extension is X509KeyUsageExtension)
                {
                  // if the type is key usage, check if it has digitial signature key usage
                  if ((((X509KeyUsageExtension)extension).KeyUsages & X509KeyUsageFlags.DigitalSignature) > 0)
                  {
                    hasKeyUsageForSigning = true;
                  }
                }
                else if (extension is X509EnhancedKeyUsageExtension)
                {
                  // if the type is enhanced key usage, check if it has code signing usage
                  OidEnumerator oidEnum = ((X509EnhancedKeyUsageExtension)extension).EnhancedKeyUsages.GetEnumerator();
                  while (oidEnum.MoveNext())
                  {
                    Oid oid = oidEnum.Current;
                    // OID (1.3.6.1.5.5.7.3.3) is for Code Signing
                    if (oid.FriendlyName == @"Code Signing" || oid.Value == @"1.3.6.1.5.5.7.3.3")
                    {
                      hasKeyUsageForSigning = true;
                    }
                  }
                }
                else if (extension.Oid.FriendlyName == @"Authority Key Identifier")
                {
                  hasKeyUsageForSigning = true;
                }

                if (hasKeyUsageForSigning)
                {
                  // found what we want
                  break;
                }
              }
            }

            if (hasKeyUsageForSigning)
              resultCollection.Add(scannedCert);
          }

          // Among the signing-capable certificates, each is matched by name: FriendlyName is used
          // first, then the subject name, then Subject. If that name has comma-separated parts,
          // the first "CN=" part is taken.
          if (resultCollection.Count > 0)
          {
            cEnum = resultCollection.GetEnumerator();
            while (cEnum.MoveNext())
            {
              X509Certificate2 scannedCert = cEnum.Current;

              string name = scannedCert.FriendlyName;
              if (string.IsNullOrEmpty(name) && scannedCert.SubjectName != null)
                name = scannedCert.SubjectName.Name;
              if (string.IsNullOrEmpty(name))
                name = scannedCert.Subject;

              if (!string.IsNullOrEmpty(name))
              {
                // Quoted names are split with SmartSplit so commas inside quotes stay in the item.
                // E.g. CN="Dev, Team", O=Lab gives the item CN="Dev, Team", which ends up as Dev,
                // Team once the quotes are removed.
                bool smartSplit = (name.IndexOf("\"") >= 0);

                string[] list;
                if (smartSplit)
                {
                  list = SmartSplit(name, ',');
                }
                else
                {
                  list = name.Split(',');
                }
                if (list.Length > 0)
                {
                  string trimmedItem;
                  for (int i = 0; i < list.Length; ++i)
                  {
                    trimmedItem = list[i].Trim();
                    if (trimmedItem.StartsWith("CN="))
                    {
                      // Replace removes every "CN=" in the item, not just the leading one.
                      name = trimmedItem.Replace("CN=", string.Empty).Trim();
                      break;
                    }
                  }
                }

                if (!string.IsNullOrEmpty(name))
                {
                  if (smartSplit)
                  {
                    name = name.Replace("\"", string.Empty);
                  }

                  // comparing also by expiration date to make sure we get a certificate that really matches the original one
                  if (name.Equals(issuer, StringComparison.OrdinalIgnoreCase)
                    && scannedCert.GetExpirationDateString().Equals(expirationDate, StringComparison.OrdinalIgnoreCase))
                  {
                    // A new X509Certificate2 is built from the match before the store is closed in
                    // the finally block.
                    result = new X509Certificate2(scannedCert);
                    break;
                  }
                }
              }
            }
          }
        }
        finally
        {
          if (personalStore != null)
            personalStore.Close();
        }

        // check the Trusted Root certificates

        if (storeName == StoreName.Root)
          break;
        else if (result == null)
          storeName = StoreName.Root;

      } while (result == null);

      return result;
    }

    /// <summary>
    /// Splits text on separator except where the separator falls between double quotes. Quote
    /// characters stay in the items, empty items between separators are kept and a trailing empty
    /// item is dropped. E.g. a,"b,c" gives [a] and ["b,c"].
    /// </summary>
    private string[] SmartSplit(string text, char separator)
    {
      bool skip = false;
      string item = string.Empty;
      List<string> itemList = new List<string>();
      foreach (char ch in text)
      {
        if (ch == separator)
        {
          if (skip)
            item = item + ch.ToString();
          else
          {
            itemList.Add(item);
            item = string.Empty;
          }
        }
        else
        {
          // Each quote toggles the inside-quotes state, so an unmatched quote keeps every later
          // separator in the same item.
          if (ch == '\"')
            skip = !skip;
          item = item + ch.ToString();
        }
      }
      if (!string.IsNullOrEmpty(item))
        itemList.Add(item);

      return itemList.ToArray();
    }
  }
}
