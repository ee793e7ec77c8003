using System;
using System.Collections;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The MSI publish preferences: setup and uninstall UI, downloader texts, hash checking, publisher configs, the automatic updater's behaviour, dynamic URLs and the FTP account. A plain dialog with the controls the publish form reads and sets.
    /// </summary>
    internal class PreferencesForm : DialogForm
    {
        /// <summary>
        /// These are public fields so the publish form reads and sets the controls directly. Each
        /// is created in the constructor.
        /// </summary>
        public CheckBox ChkAllowExit;
        public CheckBox ChkAllowNotifications;
        public CheckBox ChkAlwaysShowTrayIcon;
        public CheckBox ChkDoubleClickIcon;
        public CheckBox ChkDownloaderWindow;
        public CheckBox ChkDynamicUrl;
        public CheckBox ChkEnableAU;
        public CheckBox ChkFTPAnonymous;
        public CheckBox ChkFTPPassive;
        public CheckBox ChkGeneratePublisherConfig;
        public CheckBox ChkGenerateUpdaterLog;
        public CheckBox ChkHashChecking;
        public CheckBox ChkMultiLangPrerequisites;
        public CheckBox ChkQuietUpdateMode;
        public CheckBox ChkRemovePrevVersions;
        public CheckBox ChkRunOnWindowsStart;
        public CheckBox ChkSeparatePublisherConfigDirs;
        public CheckBox ChkShowAppIcon;
        public CheckBox ChkShowAppsWarning;
        public CheckBox ChkShowInTaskBar;
        public CheckBox ChkShowSkipVersion;
        public CheckBox ChkShowUpdateCompleteDlg;
        public CheckBox ChkSign;
        public CheckBox ChkSilentInstall;
        public CheckBox ChkSilentUninstall;
        public CheckBox ChkSilentUpdates;
        public CheckBox ChkUnloadUpdater;
        public CheckBox ChkUpdaterAutoDownload;
        public CheckBox ChkVersionEnabled;
        public CheckBox ChkWriteToSystemLog;
        public ComboBox CmbCheckEvery;
        public ComboBox CmbGenerateEvery;
        public ComboBox CmbRemindMe;
        public ComboBox CmbShowRunningAppDialogButtons;
        public ComboBox CmbWindowPos;
        public TextBox DomainPrefixTbx;
        public TextBox DomainSuffixTbx;
        public TextBox DownloaderErrorUrlTbx;
        public TextBox DownloaderProgressTextTbx;
        public TextBox DownloaderTitleTbx;
        public TextBox FTPPasswordTbx;
        public TextBox FTPUserNameTbx;
        public NumericUpDown NumCheckEvery;
        public NumericUpDown NumNewVersionInterval;
        public NumericUpDown NumRemindMe;
        public NumericUpDown NumRunningHostInterval;
        public TextBox PublisherConfigsTbx;
        public RadioButton RbCheckEvery;
        public RadioButton RbCheckWhenHostClose;
        public RadioButton RbCheckWhenHostRun;
        public TextBox UpdaterLogDirTbx;
        public TextBox UrlPathTbx;
        public TextBox WebPageTbx;
        public TextBox downloaderErrorMessageTbx;

        /// <summary>
        /// Starts empty and changes only through SetEditions.
        /// </summary>
        private string supportedEditions = string.Empty;

        /// <summary>
        /// Null until the owner sets it.
        /// </summary>
        public string AdditionalURLs { get; set; }

        public string SupportedURLs { get; set; }

        public string SupportedEditions
        {
            get { return supportedEditions; }
        }

        /// <summary>
        /// The editions the version is published for (comma-separated); the current one is kept.
        /// </summary>
        public void SetEditions(string currentEdition, string supported, string allEditions)
        {
            // A null or empty supported list falls back to the current edition. For example,
            // supported "" and current "Pro" give "Pro".
            supportedEditions = string.IsNullOrEmpty(supported) ? currentEdition : supported;
        }

        public PreferencesForm(EnvDTE.Project project, WebPublicationForm owner)
        {
            Text = "Preferences";
            ChkAllowExit = Add(new CheckBox(), "Allow Exit");
            ChkAllowNotifications = Add(new CheckBox(), "Allow Notifications");
            ChkAlwaysShowTrayIcon = Add(new CheckBox(), "Always Show Tray Icon");
            ChkDoubleClickIcon = Add(new CheckBox(), "Double Click Icon");
            ChkDownloaderWindow = Add(new CheckBox(), "Downloader Window");
            ChkDynamicUrl = Add(new CheckBox(), "Dynamic Url");
            ChkEnableAU = Add(new CheckBox(), "Enable AU");
            ChkFTPAnonymous = Add(new CheckBox(), "FTPAnonymous");
            ChkFTPPassive = Add(new CheckBox(), "FTPPassive");
            ChkGeneratePublisherConfig = Add(new CheckBox(), "Generate Publisher Config");
            ChkGenerateUpdaterLog = Add(new CheckBox(), "Generate Updater Log");
            ChkHashChecking = Add(new CheckBox(), "Hash Checking");
            ChkMultiLangPrerequisites = Add(new CheckBox(), "Multi Lang Prerequisites");
            ChkQuietUpdateMode = Add(new CheckBox(), "Quiet Update Mode");
            ChkRemovePrevVersions = Add(new CheckBox(), "Remove Prev Versions");
            ChkRunOnWindowsStart = Add(new CheckBox(), "Run On Windows Start");
            ChkSeparatePublisherConfigDirs = Add(new CheckBox(), "Separate Publisher Config Dirs");
            ChkShowAppIcon = Add(new CheckBox(), "Show App Icon");
            ChkShowAppsWarning = Add(new CheckBox(), "Show Apps Warning");
            ChkShowInTaskBar = Add(new CheckBox(), "Show In Task Bar");
            ChkShowSkipVersion = Add(new CheckBox(), "Show Skip Version");
            ChkShowUpdateCompleteDlg = Add(new CheckBox(), "Show Update Complete Dlg");
            ChkSign = Add(new CheckBox(), "Sign");
            ChkSilentInstall = Add(new CheckBox(), "Silent Install");
            ChkSilentUninstall = Add(new CheckBox(), "Silent Uninstall");
            ChkSilentUpdates = Add(new CheckBox(), "Silent Updates");
            ChkUnloadUpdater = Add(new CheckBox(), "Unload Updater");
            ChkUpdaterAutoDownload = Add(new CheckBox(), "Updater Auto Download");
            ChkVersionEnabled = Add(new CheckBox(), "Version Enabled");
            ChkWriteToSystemLog = Add(new CheckBox(), "Write To System Log");
            // DropDownList allows only the listed items. SelectedIndex stays -1 until something
            // sets it.
            CmbCheckEvery = Add(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "Check Every");
            // Index 0 is Minutes, 1 Hours, 2 Days. Code that reads SelectedIndex relies on this
            // order.
            CmbCheckEvery.Items.AddRange(new object[] { "Minutes", "Hours", "Days" });
            CmbGenerateEvery = Add(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "Generate Every");
            // Index 0 is Publish, 1 Version.
            CmbGenerateEvery.Items.AddRange(new object[] { "Publish", "Version" });
            CmbRemindMe = Add(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "Remind Me");
            // Index 0 is Hours, 1 Days, 2 Weeks.
            CmbRemindMe.Items.AddRange(new object[] { "Hours", "Days", "Weeks" });
            CmbShowRunningAppDialogButtons = Add(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "Show Running App Dialog Buttons");
            // The item texts stay as they are, since saved settings may match them by text or
            // index.
            CmbShowRunningAppDialogButtons.Items.AddRange(new object[] { "YesOnCancel", "YesNo", "Ok" });
            CmbWindowPos = Add(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "Window Pos");
            // Index 0 is Screen center, 1 System tray.
            CmbWindowPos.Items.AddRange(new object[] { "Screen center", "System tray" });
            DomainPrefixTbx = Add(new TextBox(), "Domain Prefix");
            DomainSuffixTbx = Add(new TextBox(), "Domain Suffix");
            DownloaderErrorUrlTbx = Add(new TextBox(), "Downloader Error Url");
            DownloaderProgressTextTbx = Add(new TextBox(), "Downloader Progress Text");
            DownloaderTitleTbx = Add(new TextBox(), "Downloader Title");
            FTPPasswordTbx = Add(new TextBox(), "FTPPassword");
            FTPUserNameTbx = Add(new TextBox(), "FTPUser Name");
            // Minimum stays at its default of 0 with no decimals. Setting Value outside 0..10000
            // throws ArgumentOutOfRangeException.
            NumCheckEvery = Add(new NumericUpDown { Maximum = 10000 }, "Check Every");
            NumNewVersionInterval = Add(new NumericUpDown { Maximum = 10000 }, "New Version Interval");
            NumRemindMe = Add(new NumericUpDown { Maximum = 10000 }, "Remind Me");
            NumRunningHostInterval = Add(new NumericUpDown { Maximum = 10000 }, "Running Host Interval");
            PublisherConfigsTbx = Add(new TextBox(), "Publisher Configs");
            // "Check Every" is the caption of a combo box, a numeric box and this radio button, so
            // a caption does not identify one control.
            RbCheckEvery = Add(new RadioButton(), "Check Every");
            RbCheckWhenHostClose = Add(new RadioButton(), "Check When Host Close");
            // RadioButtons uncheck each other only within the same parent container.
            RbCheckWhenHostRun = Add(new RadioButton(), "Check When Host Run");
            UpdaterLogDirTbx = Add(new TextBox(), "Updater Log Dir");
            UrlPathTbx = Add(new TextBox(), "Url Path");
            WebPageTbx = Add(new TextBox(), "Web Page");
            downloaderErrorMessageTbx = Add(new TextBox(), "downloader Error Message");
        }
    }
}
