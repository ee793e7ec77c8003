using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Security.Principal;
using System.ServiceProcess;
using ObroVik.Deployment.Pipes;
using static ObroVik.Projects.Common.IPC;
using ObroVik.Projects.Common;
using CTVersionInfo = ObroVik.Projects.Common.Utilities.CTVersionInfo;

namespace ObroVik.Deployment.Updater
{
	#region UpdaterEngine

	/// <summary>
	/// Engine built on the module base class; the constructor wires the base's initialize,
	/// data-received, finalize and pipe-closed events, and the rest of the class uses the base's
	/// logging, connection tracking, client notification and CheckForUpdates helpers.
	/// </summary>
	public class UpdaterEngine : OBDELIXUpdaterModule
	{
		#region Events

		/// <summary>
		/// Raised on the UI thread by DoOnCheckUpdatesStart, just before the worker starts querying
		/// the update URLs.
		/// </summary>
		public event EventHandler OnCheckUpdatesStart;

		/// <summary>
		/// Raised only when a check finished without an exception; a failed check resets the UI
		/// mode instead.
		/// </summary>
		public event EventHandler OnCheckUpdatesEnd;

		#endregion Events

		#region Window messages

		/// <summary>
		/// Queues a message to a window without waiting. Notifications built with
		/// Marshal.StringToCoTaskMemUni hand the allocated text over in lParam; this class never
		/// frees that memory itself.
		/// </summary>
		[DllImport("User32.dll")]
		static extern Int32 PostMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Used only by downloaderPipeTimer_Tick, which must block until the form has handled the
		/// schedule-check message before it resets the install flag.
		/// </summary>
		[DllImport("User32.dll")]
		static extern Int32 SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Brings the main form, or the running-applications dialog, to the foreground, because the
        /// window may belong to a process that is not in front.
        /// </summary>
        [DllImport("user32")]
        static extern int SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32")]
        public static extern int IsWindowVisible(IntPtr hWnd);

		/// <summary>
		/// Private window messages, each WM_USER plus an offset from 100 to 110 so they cannot
		/// clash with system messages. WM_UPDATE_READY is posted by UpdatesReady with wParam 1 when
		/// the user forced the check that found the update.
		/// </summary>
		internal const uint WM_UPDATE_READY = Win32.WM_USER + 100;

		internal const uint WM_UPDATE_WINDOW_ACTIVATE = Win32.WM_USER + 101;

		internal const uint WM_OPTIONS_SAVED = Win32.WM_USER + 102;

		/// <summary>
		/// Carries a popup text in lParam as a CoTaskMem Unicode string; wParam is a kind code, and
		/// this class sends 0, 1, 10 and 11.
		/// </summary>
		internal const uint WM_SHOW_NOTIFICATION = Win32.WM_USER + 103;

		internal const uint WM_SHOW_CTMODULE_NOTIFICATION = Win32.WM_USER + 104;

		/// <summary>
		/// Posted from Application_Idle once the process has stayed idle past its timeout, after
		/// the worker has been told to stop.
		/// </summary>
		internal const uint WM_APP_SHUTDOWN = Win32.WM_USER + 105;

		internal const uint WM_UPDATER_MESSAGE = Win32.WM_USER + 106;

		/// <summary>
		/// Posted when the downloader detaches its pipe, and sent synchronously when the downloader
		/// never attached within the pipe timer's minute.
		/// </summary>
		internal const uint WM_SCHEDULE_CHECKFORUPDATES = Win32.WM_USER + 107;

		internal const uint WM_DOWNLOADER_PROGRESS = Win32.WM_USER + 108;

		/// <summary>
		/// wParam 1 means the user answered the running-hosts question, 0 means the hosts closed;
		/// lParam 1 means a running-apps dialog is still visible.
		/// </summary>
		internal const uint WM_SHOW_RUNNING_HOSTS_WARNING = Win32.WM_USER + 109;

		/// <summary>
		/// Posted when a client allows the updater to unload or disconnect, and when the process
		/// unloads after a start-up check that found nothing.
		/// </summary>
		internal const uint WM_APP_DELAY_SHUTDOWN = Win32.WM_USER + 110;

        #endregion Window messages

        #region UpdaterEngine members

        internal const bool DebugModeDefaultValue = false;

        /// <summary>
        /// Static flags below hold 0 or 1 and are touched only through Interlocked, because the UI
        /// thread, the polling thread and pipe callbacks all read them. This one asks WaitFor to
        /// end its sleep at once; WaitFor sets it back to 0 when it consumes it.
        /// </summary>
        private static long forceCheckUpdates = 0;

		/// <summary>
		/// Armed by a manual check when popups are on; the worker then posts a no-new-version popup
		/// after the check. UpdatesReady clears it, so the popup appears only when no update was
		/// delivered.
		/// </summary>
		private static long notifyNoNewVersion = 0;

		/// <summary>
		/// Once set to 1 the polling loop and its waits stop; nothing in this class sets it back to
		/// 0, so the worker cannot be restarted by clearing it.
		/// </summary>
		private static long cancelUpdateWorkerThread = 0;

		/// <summary>
		/// Checked once at the start of launchUpdateWorker_DoWork; OnFinalize sets it before
		/// joining that thread.
		/// </summary>
		private static long cancelLaunchUpdateWorkerThread = 0;

		/// <summary>
		/// 1 from the moment RunUpdate or LaunchDirectUpdate begins until completion, a failure
		/// path or the pipe timeout. While set, the worker skips checks, CanExit is false, and the
		/// cancel and restart handlers act.
		/// </summary>
		private static long installingUpdate = 0;

		/// <summary>
		/// Set when the launched downloader registers on this updater's pipe; it keeps CanExit
		/// false and tells downloaderPipeTimer_Tick not to report a failed start.
		/// </summary>
		private static long downloaderPipeConnected = 0;

        /// <summary>
        /// Returned inverted in every progress reply, so the downloader learns to stop on its next
        /// progress message. CancelDownload only shows its notice and starts the kill timer while
        /// this is still 0.
        /// </summary>
        private static long cancelDownloadUpdate = 0;

        /// <summary>
        /// The user's choice to restart closed host applications after installation; sent back in
        /// each progress reply and passed to the custom action.
        /// </summary>
        private static long restartRunningHosts = 0;

        /// <summary>
        /// 1 while the worker is inside a check; IsBusy reports it so Application_Idle does not
        /// shut down mid-check.
        /// </summary>
        private static long workerBusy = 0;

        /// <summary>
        /// Set once any check has run or been forced, so the close-time logic forces only one check
        /// before allowing shutdown.
        /// </summary>
        private static long updatesCheckedOnce = 0;

        /// <summary>
        /// Set on the first install-complete progress for the main package. A repeated completion
        /// then only hides the UI, and FINISHING clears the pending update.
        /// </summary>
        private static long successfullyUpdated = 0;

        /// <summary>
        /// Remembers that the running-applications dialog was shown during this install, so a later
        /// uninstall start can show a popup; FINISHING resets it.
        /// </summary>
        private static long waitingHostWarningWasShown = 0;

        /// <summary>
        /// Set by HideUI when it hid a visible window with saveState true; hiding the running-apps
        /// warning then shows the UI again and clears it.
        /// </summary>
        private static long showUIAfterWaitingForRunningHosts = 0;

        /// <summary>
        /// Set by a client's disable request; UpdatesReady discards results while it is 1, and the
        /// worker skips checks.
        /// </summary>
        private static long updatesBlocked = 0;

        /// <summary>
        /// The worker waits for this before doing anything, so its first Invoke calls reach a form
        /// that already exists on screen.
        /// </summary>
        private static long mainFormShown = 0;

		/// <summary>
		/// Hidden main form created during initialization and run as the message loop's form;
		/// OnMainFormClosed sets it to null.
		/// </summary>
		private MainForm			appForm = null;

        /// <summary>
        /// Downloader URL of the pending update; empty means none. Set by UpdatesReady or
        /// LaunchDirectUpdate, cleared after success or when updates are blocked.
        /// </summary>
        private string              updateUrl = string.Empty;

        /// <summary>
        /// Scope of the pending update; the values "perMachine" and "perUser" decide elevation,
        /// dialog buttons and the downloader's admin flag.
        /// </summary>
        private string              updateScope = string.Empty;
		
		private CTVersionInfo       newVersion = CTVersionInfo.Empty;

        /// <summary>
        /// Once true, rootUpdateUrl is queried instead of the configured InstallationUrl; the
        /// custom action can set it at init or before any check, and it stays set.
        /// </summary>
        private bool                useCustomInstallationUrl = false;

		/// <summary>
		/// Read and written under lock(this) through AllowNotificationPopup, since the timer and
		/// other threads may touch it.
		/// </summary>
		private bool				allowNotificationPopup = true;

		/// <summary>
		/// Relative registry path ending in the resource ApplicationID, opened under HKCU for skip,
		/// remind, schedule and installed-version values.
		/// </summary>
		private string				productRegKey = string.Empty;

		/// <summary>
		/// Read from the MachineGuid value under HKLM Cryptography during initialization; stays
		/// empty if that key cannot be opened.
		/// </summary>
		private string				machineID = string.Empty;

		/// <summary>
		/// Ticks every 2 seconds from initialization until OnFinalize disposes it.
		/// </summary>
		private System.Windows.Forms.Timer errorTimer;

		/// <summary>
		/// Polling thread started by RunWorkerThread; OnFinalize cancels, joins and if needed
		/// aborts it.
		/// </summary>
		private Thread				updateWorker;

        /// <summary>
        /// Short-lived thread that spawns the downloader so the UI thread does not wait on process
        /// start or elevation.
        /// </summary>
        private Thread              launchUpdateWorker;

		private string				productInstallDir = string.Empty;

		/// <summary>
		/// Base of the idle shutdown countdown; reset whenever a client is connected or work is in
		/// progress.
		/// </summary>
		private DateTime			startTime = DateTime.MinValue;

        /// <summary>
        /// The running-applications dialog's form, either the one a custom action supplied or the
        /// built-in message box's native form; null when no such dialog is open.
        /// </summary>
        private Form                runningAppMsgBoxForm;

        private Form                updateCompleteMsgBoxForm;

		/// <summary>
		/// Cleared at the start of each RunUpdate.
		/// </summary>
		private Dictionary<string, int> previousLoadBehaviors = new Dictionary<string, int>();

        /// <summary>
        /// Idle seconds with no client connection before the process shuts down in check-on-start
        /// mode.
        /// </summary>
        private int                 waitTimeForAutoCloseOnStartInSec = 60;

        /// <summary>
        /// Idle seconds with no client connection before close-time handling acts in check-on-close
        /// mode; the first expiry forces a check, a later one shuts down.
        /// </summary>
        private int                 waitTimeForAutoCloseOnCloseInSec = 15;

        /// <summary>
        /// A custom action can set this through the running-apps bundle; while true, running-host
        /// notifications are posted even when popups are off.
        /// </summary>
        private bool                forceRunningHostsNotification = false;

        /// <summary>
        /// True while a shutdown block is in place; StopShutdown and ResetShutdown use it so
        /// neither call is repeated.
        /// </summary>
        private bool                shutdownBlocked = false;

        /// <summary>
        /// Set when the first client connects; in start and close modes the process exits on
        /// disconnect only after some client had connected.
        /// </summary>
        private bool                remoteConnectionsOccured = false;

        /// <summary>
        /// Lowercase three-letter month names indexed by Month minus 1, used to build dynamic URLs.
        /// </summary>
        private string[]            monthShortNames = new string[] { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" };

        /// <summary>
        /// Named pipe to the Windows service, opened on first use and then reused; every use is
        /// under LockServerObject.
        /// </summary>
        private NamedPipeClientStream servicePipe;

        /// <summary>
        /// Downloader process id; 0 means none was started in this attempt, and the cancel timer
        /// then has nothing to kill.
        /// </summary>
        private int                 downloaderProcessID;

        /// <summary>
        /// Deadline WaitFor compares against. MinValue makes the next wait end after one 500 ms
        /// step; MaxValue waits only for a forced check or cancellation.
        /// </summary>
        private DateTime            nextUpdateTime;

        private bool                debugModeOn;

        /// <summary>
        /// Set by a manual CheckUpdates so the next UpdatesReady posts WM_UPDATE_READY with wParam
        /// 1; UpdatesReady clears it.
        /// </summary>
        private bool                forceUpdateNotification;

        /// <summary>
        /// False until the first Application.Idle call, which starts the idle countdown.
        /// </summary>
        private bool                started;

        /// <summary>
        /// Non-null only when a custom-action assembly was loaded; every custom hook is skipped
        /// while it is null.
        /// </summary>
        private CAWrapper           caWrapper;

        private CultureInfo         culture;

        /// <summary>
        /// Proxy a custom action returned at init; null means the proxy-less CheckForUpdates and
        /// LaunchUpdates overloads are used.
        /// </summary>
        private IWebProxy           proxy;

        /// <summary>
        /// One-shot 60-second timer started after the downloader process launches; if it fires
        /// before the downloader attaches, the install is treated as failed.
        /// </summary>
        private System.Windows.Forms.Timer downloaderPipeTimer;

        /// <summary>
        /// The built-in running-applications message box while it exists; a second dialog is never
        /// opened while this is non-null.
        /// </summary>
        private MessageBoxEx        runningHostsMsgBox;

        private MessageBoxEx        updateCompleteMsgBox;

        /// <summary>
        /// One-shot 30-second timer started by CancelDownload; if no progress or pipe close stops
        /// it first, it kills the downloader process.
        /// </summary>
        private System.Windows.Forms.Timer cancelTimer;

        private IContainer          components;

        /// <summary>
        /// Source path from the last start-operation progress message, used when a later message
        /// arrives without a path.
        /// </summary>
        private string              prevDownloaderSourcePath;

        // bg thread
        private bool                workerThreadEnabled = true;

        #endregion UpdaterEngine members

        #region REG and Config data members

        /// <summary>
        /// Installation URL chosen by a custom action; used only while useCustomInstallationUrl is
        /// true.
        /// </summary>
        private string              rootUpdateUrl = string.Empty;

        /// <summary>
        /// Temporary folder from the custom action; empty selects the LaunchUpdates overloads that
        /// take no folder.
        /// </summary>
        private string              tempDir = string.Empty;

        /// <summary>
        /// Downloader arguments from the init event, with any custom-action CommandLine appended
        /// after a space.
        /// </summary>
        private string              downloaderCommandLineArgs = string.Empty;

		/// <summary>
		/// Text templates: the Get* methods replace $(ProductName), $(NewVersion) and $(Progress).
		/// Templates passed to the custom action at init are replaced by any non-empty value it
		/// returns.
		/// </summary>
		private string				NewVersionText					= "$(ProductName) v$(NewVersion) is now available.";

		private string				NewInstalledVersionText			= "$(ProductName) v$(NewVersion) has been installed.";

		private string				NoNewVersionText				= "No new version is available for $(ProductName).";

        private string				CheckingUpdatesText				= "$(ProductName) is checking updates...";

		private string				DownloadingText					= "$(ProductName) v$(NewVersion) is being downloaded...$(Progress).";

		private string				InstallingText					= "$(ProductName) v$(NewVersion) is being installed...";

		private string				CancellingText					= "The installation of $(ProductName) was cancelled.";

		private string				WaitingForRunningHostsText		= "$(ProductName) is waiting for closing of target applications...";

        /// <summary>
        /// Reason text handed to the shutdown-block API while the downloader is attached.
        /// </summary>
        private string              BlockShutdownText               = "$(ProductName) v$(NewVersion) is being installed...";

        /// <summary>
        /// Used only by GetUpdateCompleteText for the modal completion box; not offered to the
        /// custom action.
        /// </summary>
        private string              UpdateCompleteText              = "$(ProductName) v$(NewVersion) is updated successfully.";

        private string              PreparingInstallationText       = "$(ProductName) is preparing installation...";

		private string				NewVersionToolTip				= "A new version is available.\r\nPlease click for details.";
		
		private string				CheckingUpdatesToolTip			= "$(ProductName) is checking updates...";

		private string				DownloadingToolTip				= "v$(NewVersion) is being downloaded...";
		
		private string				InstallingToolTip				= "v$(NewVersion) is being installed...";

		private string				WaitingForRunningHostsToolTip	= "$(ProductName) is waiting...";

		private string				PreparingInstallationToolTip	= "$(ProductName) is preparing installation...";

		/// <summary>
		/// Format string: {0} is the list of running applications joined with a line break and "-
		/// ", {1} is "s" for several applications and empty for one. Used with Yes/No/Cancel
		/// buttons when restarted hosts would not run elevated.
		/// </summary>
		private string				RunningApplicationsWarningText_Default = "You have the following application{1} running on your machine:\r\n- {0}\r\n\r\nPlease close the above application{1} for the update process to complete.\r\nDo you want the application{1} to start automatically after the update is installed?";

		/// <summary>
		/// Used for every other button set and whenever restarted hosts would run elevated; the
		/// same {0} and {1} rules apply.
		/// </summary>
		private string				RunningApplicationsWarningText_Case1 = "The upgrading has found the following program{1} running on your\r\nmachine:\r\n\r\n- {0}\r\n\r\nPlease close application{1} above to continue with the upgrading.";

        /// <summary>
        /// Save-response check box text; {0} is the plural "s" or empty.
        /// </summary>
        private string				RunningApplicationsWarningCheckBoxText = "Check if you want to run this application{0} automatically after the\r\nupgrade is installed";

        #endregion REG and Config data members

        #region Construction & Initializing

        /// <summary>
        /// All real setup happens later in UpdaterModule_OnInitialize; construction only wires the
        /// base events.
        /// </summary>
        public UpdaterEngine()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Names the module and subscribes the four lifecycle and data handlers before the base
		/// raises any of them.
		/// </summary>
		void InitializeComponent()
		{
			this.ModuleName = "ClickTwiceUpdaterModule";
			this.OnInitialize += new OBDELIXUpdaterModuleInitialize_EventHandler(UpdaterModule_OnInitialize);
			this.OnDataReceived += new OBDELIXUpdaterModuleDataReceived_EventHandler(UpdaterModule_OnDataReceived);
			this.OnFinalize += new EventHandler(UpdaterModule_OnFinalize);
            this.OnPipeClosed += new OBDELIXUpdaterModulePipeClosed_EventHandler(UpdaterEngine_OnPipeClosed);
        }

		/// <summary>
		/// Creates the components container lazily on first request and returns the same instance
		/// afterwards.
		/// </summary>
		public override IContainer GetContainer()
		{
			if (this.components == null)
				this.components = new System.ComponentModel.Container();
			return this.components;
		}

		/// <summary>
		/// Null before the form exists and after it closes, so dialogs then have no owner.
		/// </summary>
		public override IWin32Window ParentWindowHandle
		{
			get { return (this.appForm == null) ? null : this.appForm; }
		}

		/// <summary>
		/// Sets up timers, registry paths, culture, the main form and custom actions, then runs the
		/// message loop on the calling thread. The form must exist before LoadCustomActions,
		/// because that passes the form's Handle to the custom-action constructor. When
		/// Application.Run returns, the handler asks the caller to end the application.
		/// </summary>
		void UpdaterModule_OnInitialize(object sender, OBDELIXUpdaterModuleInitializeEventArgs e)
		{
			if (this.SysLogEnabled)
				this.WriteToSysLog("Updater application started.", EventLogEntryType.Information);

			// 60000 ms is one minute for the downloader to connect back after launch.
			this.downloaderPipeTimer = new System.Windows.Forms.Timer();
			this.downloaderPipeTimer.Interval = 60000;
			this.downloaderPipeTimer.Tick += new System.EventHandler(this.downloaderPipeTimer_Tick);

			// 30000 ms is 30 seconds for the downloader to react to a cancel before it is killed.
			this.cancelTimer = new System.Windows.Forms.Timer();
			this.cancelTimer.Interval = 30000;
			this.cancelTimer.Tick += new System.EventHandler(this.cancelTimer_Tick);

            this.productInstallDir = e.InstallDir;

			// CheckForNewInstalledVersionFlag later cuts this path at the length of the literal
			// prefix to reach the parent key, so the prefix and the ApplicationID suffix must stay
			// in this form.
			this.productRegKey = @"Software\ClickTwice\" + Properties.Resources.ApplicationID;
                this.WriteToLog(
                    string.Format("Product registry key: {0}", this.productRegKey),
                    true);

                // Get machine ID
                using (var baseKey = Registry.LocalMachine.OpenSubKey(
                        @"SOFTWARE\Microsoft\Cryptography",
                        false)) // readonly key request
                {
                    if (baseKey != null)
                        this.machineID = (string)baseKey.GetValue("MachineGuid", string.Empty);
                }
            // The idle handler drives auto-shutdown; the 2-second error timer keeps messages
            // flowing, so Idle keeps firing without user input.
            Application.Idle += Application_Idle;

            // An empty Language uses the current UI culture; otherwise the value is parsed as an
            // LCID with int.Parse, which throws on a non-numeric string.
            int currentLCID = CultureInfo.CurrentUICulture.LCID;

            if (string.IsNullOrEmpty(this.Language))
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentUICulture;
            else
            {
                currentLCID = int.Parse(this.Language);
                // 3072 keeps the current UI culture, and 0 is replaced by 1033 before the culture
                // is looked up.
                if (currentLCID == 3072)
                    Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentUICulture;
                else
                {
                    if (currentLCID == 0)
                        currentLCID = 1033;

                    this.culture = CultureInfo.GetCultureInfo(currentLCID);
                    Thread.CurrentThread.CurrentUICulture = this.culture;
                }
            }

			this.errorTimer = new System.Windows.Forms.Timer();
			this.errorTimer.Interval = 2000; // 2 seconds
			this.errorTimer.Tick += new EventHandler(errorTimer_Tick);
			this.errorTimer.Start();

            // Creating the form here, before custom actions load, gives LoadCustomActions a handle
            // to pass on.
            appForm = new MainForm(this);
			appForm.Visible = false;

			if (ShowInTaskBar)
                this.WriteToLog("'Show in TaskBar' is enabled.'", true);

            if (ShowIcon)
            {
                this.WriteToLog("'Show Icon' is enabled.'", true);
                appForm.ShowIcon = true;
            }

            this.downloaderCommandLineArgs = e.DownloaderCommandLine;

            // Returns true both when no custom-action assembly is configured and when it loaded,
            // and false only when loading or signature checks failed. In the failure case the
            // worker stays enabled.
            bool loadCustomActions = this.LoadCustomActions();
            if (loadCustomActions)
            {
                bool cancelUpdate = false;
                // True only when an assembly was actually loaded; a configured-but-absent assembly
                // never gets here.
                if (this.IsCASupported)
                {
                    // Initializing custom action object
                    Dictionary<string, object> bundleContext = new Dictionary<string, object>();
                    bundleContext["ProductInstallDirectory"] = this.productInstallDir;
                    bundleContext["ProductName"] = this.ProductName;
                    bundleContext["ProductCode"] = this.ProductCode;
                    bundleContext["InstallationUrl"] = this.InstallationUrl;
                    bundleContext["Version"] = Version;
                    
                    // Carries the LCID after the Language override, so the custom action sees the
                    // culture actually chosen.
                    bundleContext["LCID"] = currentLCID;
                    
                    bundleContext["Privileges"] = this.Privileges;
                    // TempDirectory, Proxy and CommandLine start empty or null and are read back
                    // only when the custom action does not cancel.
                    bundleContext["TempDirectory"] = string.Empty;
                    bundleContext["Proxy"] = null;
                    bundleContext["CommandLine"] = string.Empty;
                    // Delegates let custom UI trigger engine actions such as a check, an install,
                    // remind-later, skip, cancel or enable and disable.
                    bundleContext["CheckForUpdatesFn"] = new System.EventHandler(this.CheckUpdates);
                    bundleContext["LaunchUpdatesFn"] = new System.EventHandler(this.RunUpdate);
                    bundleContext["RemindLaterFn"] = new System.EventHandler(this.RemindLater);
                    bundleContext["SkipVersionFn"] = new System.EventHandler(this.SkipVersion);
                    bundleContext["CancelDownloadFn"] = new System.EventHandler(this.CancelDownload);
                    bundleContext["RestartRunningHostsFn"] = new System.EventHandler(this.RestartRunningHosts);
                    bundleContext["DontRestartRunningHostsFn"] = new System.EventHandler(this.DontRestartRunningHosts);
                    bundleContext["DisableUpdaterFn"] = new System.EventHandler(this.DisableUpdater);
                    bundleContext["EnableUpdaterFn"] = new System.EventHandler(this.EnableUpdater);
                    bundleContext["NewVersionText"] = this.NewVersionText;
                    bundleContext["NewInstalledVersionText"] = this.NewInstalledVersionText;
                    bundleContext["NoNewVersionText"] = this.NoNewVersionText;
                    bundleContext["CheckingUpdatesText"] = this.CheckingUpdatesText;
                    bundleContext["DownloadingText"] = this.DownloadingText;
                    bundleContext["InstallingText"] = this.InstallingText;
                    bundleContext["CancellingText"] = this.CancellingText;
                    bundleContext["WaitingForRunningHostsText"] = this.WaitingForRunningHostsText;
                    bundleContext["BlockShutdownText"] = this.BlockShutdownText;
                    bundleContext["NewVersionToolTip"] = this.NewVersionToolTip;
                    bundleContext["CheckingUpdatesToolTip"] = this.CheckingUpdatesToolTip;
                    bundleContext["DownloadingToolTip"] = this.DownloadingToolTip;
                    bundleContext["InstallingToolTip"] = this.InstallingToolTip;
                    bundleContext["WaitingForRunningHostsToolTip"] = this.WaitingForRunningHostsToolTip;
                    bundleContext["SilentMode"] = this.SilentMode;

                    // The resource icon is loaded from its bytes and cloned, so the custom action
                    // gets its own copy after the stream and the temporary icon are disposed.
                    byte[] icon = Properties.Resources.AppIcon;
                    if (icon != null)
                    {
                        using (var memoryStream = new MemoryStream(icon))
                        {
                            using (Icon clonedIcon = new Icon(memoryStream))
                            {
                                bundleContext["AppIcon"] = clonedIcon.Clone();
                            }
                        }
                    }
                    else
                    {
                        bundleContext["AppIcon"] = null;
                    }

                    // The custom action sets Cancel to true to turn the updater off for this
                    // session.
                    bundleContext["Cancel"] = cancelUpdate;

                    // A crash in the custom action is logged, and the bundle is still read back,
                    // so values it set before failing take effect.
                    try
                    {
                        // Call custom OnInitialize Event;
                        this.caWrapper.DoInitialize(bundleContext);
                    }
                    catch (Exception exc)
                    {
                        // Third-party code crashed
                        this.HandleException(OBDELIXUpdaterAppExternalException.Wrap(exc), true);
                    }

                    // Only non-empty strings replace a template; a key set to null or empty keeps
                    // the built-in text.
                    if (!string.IsNullOrEmpty((string)bundleContext["NewVersionText"]))
                        this.NewVersionText = (string)bundleContext["NewVersionText"];
                    if (!string.IsNullOrEmpty((string)bundleContext["NewInstalledVersionText"]))
                        this.NewInstalledVersionText = (string)bundleContext["NewInstalledVersionText"];
                    if (!string.IsNullOrEmpty((string)bundleContext["NoNewVersionText"]))
                        this.NoNewVersionText = (string)bundleContext["NoNewVersionText"];
                    if (!string.IsNullOrEmpty((string)bundleContext["CheckingUpdatesText"]))
                        this.CheckingUpdatesText = (string)bundleContext["CheckingUpdatesText"];
                    if (!string.IsNullOrEmpty((string)bundleContext["DownloadingText"]))
                        this.DownloadingText = (string)bundleContext["DownloadingText"];
                    if (!string.IsNullOrEmpty((string)bundleContext["InstallingText"]))
                        this.InstallingText = (string)bundleContext["InstallingText"];
                    if (!string.IsNullOrEmpty((string)bundleContext["CancellingText"]))
                        this.CancellingText = (string)bundleContext["CancellingText"];
                    if (!string.IsNullOrEmpty((string)bundleContext["WaitingForRunningHostsText"]))
                        this.WaitingForRunningHostsText = (string)bundleContext["WaitingForRunningHostsText"];
                    if (!string.IsNullOrEmpty((string)bundleContext["BlockShutdownText"]))
                        this.BlockShutdownText = (string)bundleContext["BlockShutdownText"];
                    if (!string.IsNullOrEmpty((string)bundleContext["NewVersionToolTip"]))
                        this.NewVersionToolTip = (string)bundleContext["NewVersionToolTip"];
                    if (!string.IsNullOrEmpty((string)bundleContext["CheckingUpdatesToolTip"]))
                        this.CheckingUpdatesToolTip = (string)bundleContext["CheckingUpdatesToolTip"];
                    if (!string.IsNullOrEmpty((string)bundleContext["DownloadingToolTip"]))
                        this.DownloadingToolTip = (string)bundleContext["DownloadingToolTip"];
                    if (!string.IsNullOrEmpty((string)bundleContext["InstallingToolTip"]))
                        this.InstallingToolTip = (string)bundleContext["InstallingToolTip"];
                    if (!string.IsNullOrEmpty((string)bundleContext["WaitingForRunningHostsToolTip"]))
                        this.WaitingForRunningHostsToolTip = (string)bundleContext["WaitingForRunningHostsToolTip"];

                    // Cancel true disables the worker and shows the disabled-updates state; none
                    // of the URL, proxy or folder outputs are used then.
                    cancelUpdate = (bool)bundleContext["Cancel"];
                    if (!cancelUpdate)
                    {
                        string newInstallationUrl = (string)bundleContext["InstallationUrl"];
                        // A returned URL counts as custom only when non-empty and different from
                        // the configured one; it then replaces the configured URL for every later
                        // check.
                        if (!string.IsNullOrEmpty(newInstallationUrl) && newInstallationUrl != this.InstallationUrl)
                        {
                            this.rootUpdateUrl = newInstallationUrl;
                            this.useCustomInstallationUrl = true;
                        }
                        this.proxy = (IWebProxy)bundleContext["Proxy"];
                        this.tempDir = (string)bundleContext["TempDirectory"];
                        // Custom arguments are appended after one space to the arguments from the
                        // init event.
                        if (!string.IsNullOrEmpty((string)bundleContext["CommandLine"]))
                            this.downloaderCommandLineArgs = this.downloaderCommandLineArgs + " "
                                + (string)bundleContext["CommandLine"];
                    }
                    else
                        this.SetUIState(UIModes.DisabledUpdates);
                }

                // Only set when custom actions loaded without error; with a load failure the
                // worker remains enabled.
                this.workerThreadEnabled = !cancelUpdate;
            }

            this.WriteToLog("Running the updater application...", true);

            // Marks initialization complete atomically before the blocking message loop starts.
            Interlocked.Exchange(ref initializedCompletely, 1);

			// Returns only after the main form closes or Application.Exit is called.
			Application.Run(appForm); // This call will block until the UI is closed

            e.ExitApplication = true;
		}

        /// <summary>
        /// One-shot: stops itself first. Only when a downloader process id is known does it kill
        /// that process; the UI returns to the available or check-updates state whether or not the
        /// kill succeeded.
        /// </summary>
        private void cancelTimer_Tick(object sender, EventArgs e)
        {
            this.cancelTimer.Stop();

            if (this.downloaderProcessID != 0)
            {
                try
                {
                    // GetProcessById throws when the process has already exited; that exception is
                    // logged, and the finally block still resets the UI.
                    using (Process downloaderProcess = Process.GetProcessById(this.downloaderProcessID))
                    {
                        if (downloaderProcess != null)
                        {
                            downloaderProcess.Kill();

                            this.WriteToLog("The downloader process was killed by the updater.", true);
                        }
                    }
                }
                catch (Exception exc)
                {
                    this.HandleException(exc, true);
                }
                finally
                {
                    this.SetUIState(this.IsUpdateReady ? UIModes.UpdatesAvailable : UIModes.CheckUpdates);
                }
            }
        }

		void errorTimer_Tick(object sender, EventArgs e)
		{
			if (this.AllowNotificationPopup)
			{
			}
		}

		/// <summary>
		/// Called each time the message queue empties. The first call starts the countdown. Later
		/// calls restart it while any client is connected. In check-on-start mode, 60 idle seconds
		/// with no connection stop the worker and post shutdown. In check-on-close mode, the first
		/// 15-second expiry forces one check and restarts the countdown; a later expiry shuts down
		/// unless IsBusy.
		/// </summary>
		void Application_Idle(object sender, EventArgs e)
		{
			if (!started)
			{
				started = true;
				startTime = DateTime.Now;
			}
			else
			{
				if (UpdateMode == UpdateModes.OnStart)
				{
					if (ConnectionsCount > 0)
						startTime = DateTime.Now;
					else if ((startTime.AddSeconds(waitTimeForAutoCloseOnStartInSec)) <= DateTime.Now)
					{
                        // The worker is told to stop before shutdown is posted, so it does not
                        // start a check while the form is closing.
                        Interlocked.Exchange(ref cancelUpdateWorkerThread, 1);
						PostMessage(appForm.Handle, WM_APP_SHUTDOWN, IntPtr.Zero, IntPtr.Zero);
					}
				}
				else if (UpdateMode == UpdateModes.OnClose)
				{
					if (ConnectionsCount > 0)
						startTime = DateTime.Now;
					else if ((startTime.AddSeconds(waitTimeForAutoCloseOnCloseInSec)) <= DateTime.Now)
					{
						if (Interlocked.Read(ref updatesCheckedOnce) == 0)
						{
							Interlocked.Exchange(ref updatesCheckedOnce, 1);
                            Interlocked.Exchange(ref forceCheckUpdates, 1);
                            startTime = DateTime.Now;
							// Blocks the UI thread for one second; WaitFor polls every 500 ms, so
							// the worker will normally have taken the flag and set workerBusy
							// before the next idle pass checks IsBusy.
							Thread.Sleep(1000);
						}
						else
						{
							// A running check, download or busy UI mode restarts the 15-second
							// countdown instead of shutting down.
							if (this.IsBusy)
                                startTime = DateTime.Now;
                            else
                            {
                                Interlocked.Exchange(ref cancelUpdateWorkerThread, 1);
                                PostMessage(appForm.Handle, WM_APP_SHUTDOWN, IntPtr.Zero, IntPtr.Zero);
                            }
						}
					}
				}
			}
		}

        /// <summary>
        /// Records that a client has connected at least once, which the disconnect handler requires
        /// before exiting in start and close modes.
        /// </summary>
        protected override void DoClientInstanceCreated(ConnectionData data)
        {
            this.remoteConnectionsOccured = true;
            base.DoClientInstanceCreated(data);
        }

        /// <summary>
        /// Acts only when exactly one connection remains after the base removes the closed one. In
        /// start or close mode it either forces a single check-on-close or exits once clients have
        /// been seen and nothing is installing. In interval mode it exits only after a successful
        /// update.
        /// </summary>
        protected override void DoClientInstanceClosed(ConnectionData data)
		{
			base.DoClientInstanceClosed(data);

			if (this.ConnectionsCount == 1)
			{
				if ((UpdateMode == UpdateModes.OnStart) || (UpdateMode == UpdateModes.OnClose))
				{
					if (CheckUpdatesOnClose)
					{
						if (Interlocked.Read(ref updatesCheckedOnce) == 0)
						{
							Interlocked.Exchange(ref updatesCheckedOnce, 1);
                            Interlocked.Exchange(ref forceCheckUpdates, 1);
                            // Same one-second pause as in Application_Idle, giving the worker time
                            // to pick up the forced check.
                            Thread.Sleep(1000);
						}
					}
					else
					{
                        if (this.remoteConnectionsOccured && !this.IsInstallingUpdates)
							Application.Exit();
					}
				}
                else
                    if (Interlocked.Read(ref successfullyUpdated) == 1)
                        Application.Exit();
            }
        }

        /// <summary>
        /// A closed pipe means there is nothing left to kill, so any pending cancel kill is
        /// stopped.
        /// </summary>
        private void UpdaterEngine_OnPipeClosed(object sender, OBDELIXUpdaterModulePipeClosedEventArgs e)
        {
            if (this.cancelTimer != null)
                this.cancelTimer.Stop();
        }

        /// <summary>
        /// Tears down in order: the error timer, custom actions, the pipe timer, then both threads.
        /// Each thread is signalled through its cancel flag, given 5 seconds to end, and aborted if
        /// still alive; the field is cleared either way.
        /// </summary>
        void UpdaterModule_OnFinalize(object sender, EventArgs e)
		{
			if (this.errorTimer != null)
			{
				this.errorTimer.Stop();
				this.errorTimer.Dispose();
				this.errorTimer = null;
			}

            if (this.caWrapper != null)
            {
                this.caWrapper.Dispose();
                this.caWrapper = null;
            }

            if (this.downloaderPipeTimer != null)
            {
                this.downloaderPipeTimer.Stop();
                this.downloaderPipeTimer.Dispose();
                this.downloaderPipeTimer = null;
            }

            if (this.launchUpdateWorker != null)
            {
                try
                {
                    if (this.launchUpdateWorker.IsAlive)
                    {
                        Interlocked.Exchange(ref cancelLaunchUpdateWorkerThread, 1);
                        // Join(5000) waits at most 5 seconds before falling back to Abort.
                        this.launchUpdateWorker.Join(5000);
                        if (this.launchUpdateWorker.IsAlive)
                            this.launchUpdateWorker.Abort();
                    }
                }
                finally
                {
                    this.launchUpdateWorker = null;
                }
            }

			if (this.updateWorker != null)
			{
				try
				{
					if (this.updateWorker.IsAlive)
					{
                        Interlocked.Exchange(ref cancelUpdateWorkerThread, 1);
						this.updateWorker.Join(5000);
						if (this.updateWorker.IsAlive)
							this.updateWorker.Abort();
					}
				}
				finally
				{
					this.updateWorker = null;
				}
			}

			if (this.SysLogEnabled)
				this.WriteToSysLog("Updater application closed.", EventLogEntryType.Information);
        }

        #endregion Construction & Initializing

        #region UpdaterEngine public property members

        public override Form AppForm
        {
            get { return this.appForm; }
        }

        public bool Started
        {
            get { return this.started; }
        }

        public bool IsShutdownBlocked
        {
            get { return this.shutdownBlocked; }
            set { this.shutdownBlocked = value; }
        }

        /// <summary>
        /// Reading Handle creates the window if needed and may throw, for example on a disposed
        /// form; any failure, or a null form, yields IntPtr.Zero so PostMessage calls simply go
        /// nowhere.
        /// </summary>
        public IntPtr MainWindowHandle
        {
            get
            {
                try
                {
                    if (this.appForm != null)
                        return this.appForm.Handle;
                }
                catch (Exception)
                {
                }
                return IntPtr.Zero;
            }
        }

        public bool IsCASupported
        {
            get { return (this.caWrapper != null); }
        }

        /// <summary>
        /// Builds a new list on every read. First come the semicolon-separated resource URLs,
        /// trimmed, with empty entries dropped. Then, when dynamic URLs are enabled and a prefix
        /// exists, an http and an https URL of the form prefix, day, month, year, optional suffix
        /// and optional path. For prefix "upd", period "month", suffix "com" and path "files" in
        /// March this gives upd01mar plus the four-digit year, then ".com/files", behind each
        /// scheme.
        /// </summary>
        public List<string> AdditionalInstallationUrls
        {
            get
            {
                List<string> urls = new List<string>();

                if (!string.IsNullOrEmpty(Properties.Resources.AdditionalInstallationURLs))
                {
                    string[] urlsArray =
                        Properties.Resources.AdditionalInstallationURLs.Split(new[] { ';' });
                    foreach (string additionalInstallationUrl in urlsArray)
                    {
                        string url = additionalInstallationUrl.Trim();
                        if (!string.IsNullOrEmpty(url))
                            urls.Add(url);
                    }
                }

                if (this.EnableDynamicUrl)
                {
                    if (!string.IsNullOrEmpty(this.DynamicUrlPrefix))
                    {
                        string http = "http://";
                        string https = "https://";
                        string prefix = this.DynamicUrlPrefix;
                        DateTime currentTime = DateTime.Now;

                        // "month" snaps the date to the first of the current month; any other
                        // value, including empty, snaps to 1 January of the current year.
                        switch (this.DynamicUrlPeriod)
                        {
                            case "month":
                                if (currentTime.Day > 1)
                                    currentTime = new DateTime(currentTime.Year, currentTime.Month, 1);
                                break;
                            default:
                                if (currentTime.Month > 1 || currentTime.Day > 1)
                                    currentTime = new DateTime(currentTime.Year, 1, 1);
                                break;
                        }

                        // Padded to two digits; after the snapping above the day is always 1, so
                        // this always yields "01".
                        string day = currentTime.Day.ToString();
                        if (day.Length == 1)
                            day = "0" + day;

                        string month = this.monthShortNames[currentTime.Month - 1];
                        string year = currentTime.Year.ToString();

                        prefix += day;
                        prefix += month;
                        prefix += year;

                        // A suffix without a leading dot gets one, so "com" and ".com" produce the
                        // same host.
                        if (!string.IsNullOrEmpty(this.DynamicUrlSuffix))
                        {
                            if (this.DynamicUrlSuffix.StartsWith("."))
                                prefix += this.DynamicUrlSuffix;
                            else
                                prefix += "." + this.DynamicUrlSuffix;
                        }

                        http += prefix;
                        https += prefix;
                        if (!string.IsNullOrEmpty(this.DynamicUrlPath))
                        {
                            http += "/" + this.DynamicUrlPath;
                            https += "/" + this.DynamicUrlPath;
                        }

                        // http is added before https, so the fallback loop in the worker tries the
                        // http form first.
                        urls.Add(http);
                        urls.Add(https);
                    }
                }

                return urls;
            }
        }

        /// <summary>
        /// Convert.ToBoolean accepts "True" or "False" in any letter case, and a null resource
        /// reads as false.
        /// </summary>
        public bool EnableDynamicUrl
        {
            get { return Convert.ToBoolean(Properties.Resources.EnableDynamicUrl); }
        }

        public string DynamicUrlPrefix
        {
            get
            {
                string prefix = Properties.Resources.DynamicUrlPrefix;
                if (!string.IsNullOrEmpty(prefix))
                    return prefix.Trim();
                return string.Empty;
            }
        }

        public string DynamicUrlSuffix
        {
            get
            {
                string suffix = Properties.Resources.DynamicUrlSuffix;
                if (!string.IsNullOrEmpty(suffix))
                    return suffix.Trim();
                return string.Empty;
            }
        }

        /// <summary>
        /// Strips every trailing, then every leading, slash or backslash, so "/files/v2/" becomes
        /// "files/v2". After the trailing pass the last character is not a separator, so the
        /// leading pass cannot empty a non-empty string.
        /// </summary>
        public string DynamicUrlPath
        {
            get
            {
                string path = Properties.Resources.DynamicUrlPath;
                if (!string.IsNullOrEmpty(path))
                {
                    while (path.Length > 0 && (path[path.Length - 1] == '/' || path[path.Length - 1] == '\\'))
                        path = path.Substring(0, path.Length - 1);
                    if (path.Length > 0)
                        while (path[0] == '/' || path[0] == '\\')
                            path = path.Substring(1, path.Length - 1);
                }
                return path;
            }
        }

        public string DynamicUrlPeriod
        {
            get
            {
                string period = Properties.Resources.DynamicUrlPeriod;
                if (!string.IsNullOrEmpty(period))
                    return period.Trim();
                return string.Empty;
            }
        }

        /// <summary>
        /// True when either the running-applications dialog or the update-complete box is on
        /// screen.
        /// </summary>
        public bool IsRunningAppMsgBoxVisible
        {
            get
            {
                return (this.runningAppMsgBoxForm != null && this.runningAppMsgBoxForm.Visible) ||
                       (this.updateCompleteMsgBoxForm != null && this.updateCompleteMsgBoxForm.Visible);
            }
        }
        #endregion UpdaterEngine public property members

        #region UpdaterEngine's properties from Resources (AdditionalInstallationUrls, Dynamic Url Behaviour, Popup Options, Tray Options, Running App Options, Auto-Update Options)

        /// <summary>
        /// Resource-backed switches below are parsed on every read, so each property reflects the
        /// resource string at the moment of use.
        /// </summary>
        internal static bool ShowNotificationPopup
        {
            get { return Convert.ToBoolean(Properties.Resources.ShowNotificationPopup); }
        }

        internal static bool ShowInTaskBar
        {
            get { return Convert.ToBoolean(Properties.Resources.ShowInTaskBar); }
        }

        internal static bool ShowRunningApplicationWarning
        {
            get { return Convert.ToBoolean(Properties.Resources.ShowRunningAppWarning); }
        }

        internal static bool ShowUpdateCompleteMessageBox
        {
            get { return Convert.ToBoolean(Properties.Resources.ShowUpdateCompleteDialog); }
        }

        internal static int ShowRunningApplicationWarningInterval
        {
            get { return Convert.ToInt32(Properties.Resources.ShowRunningAppWarningInterval); }
        }

        internal static bool ShowIcon
        {
            get { return Convert.ToBoolean(Properties.Resources.ShowIcon); }
        }

        internal static bool ShowSkipVersion
        {
            get { return Convert.ToBoolean(Properties.Resources.ShowSkipVersion); }
        }

        /// <summary>
        /// True unless the configured privileges are "user", and also true for a "user" product
        /// when the pending update's scope is perMachine. A "user" product with a perUser update
        /// needs no elevation.
        /// </summary>
        internal bool RequiresElevation
        {
            get
            {
                return !(Properties.Resources.Privileges.Equals("user", StringComparison.OrdinalIgnoreCase)) ||
                    this.updateScope.Equals("perMachine", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// True when the product runs with more than user privileges but the update is perUser. The
        /// running-apps dialog then drops the restart option: it uses the second text, replaces
        /// Yes/No/Cancel with OK/Cancel and hides the save-response check box.
        /// </summary>
        internal bool HostsWillRestartElevated
        {
            get
            {
                return !(Properties.Resources.Privileges.Equals("user", StringComparison.OrdinalIgnoreCase)) &&
                    this.updateScope.Equals("perUser", StringComparison.OrdinalIgnoreCase);
            }
        }

		internal static bool AllowUpdaterExit
		{
			get { return Convert.ToBoolean(Properties.Resources.AllowUpdaterExit); }
		}

		internal static bool AllowHideUpdaterWindow
		{
			get { return Convert.ToBoolean(Properties.Resources.AllowHideUpdaterWindow); }
		}

		internal static bool AllowDoubleClickActivationForNotifyIcon
		{
			get { return Convert.ToBoolean(Properties.Resources.AllowDoubleClickActivationForNotifyIcon); }
		}

		internal static bool UnloadAfterCheckForUpdates
		{
			get { return Convert.ToBoolean(Properties.Resources.UnloadAfterCheckForUpdates); }
		}

		/// <summary>
		/// Only the exact string "ScreenCenter" selects centering; every other value means the
		/// system tray position.
		/// </summary>
		internal static WindowPositions WindowPosition
		{
			get
			{
                if (Properties.Resources.WindowPosition == @"ScreenCenter")
					return WindowPositions.ScreenCenter;
				return WindowPositions.SystemTray;
			}
		}

        internal static TrayIconStyles TrayIconStyle
        {
            get
            {
                if (Properties.Resources.TrayIconStyle == @"AlwaysVisible")
                    return TrayIconStyles.AlwaysVisible;
                return TrayIconStyles.Default;
            }
        }

		/// <summary>
		/// Parsed with the current culture, so the decimal separator must match it; "0.5" gives 30
		/// minutes where a dot is the separator. An unparsable value falls back to one hour.
		/// </summary>
		internal static TimeSpan RemindUpdateInHours
		{
			get
			{
				double result;
				if (double.TryParse(Properties.Resources.RemindUpdateInHours, out result))
					return TimeSpan.FromHours(result);
				return TimeSpan.FromHours(1);
			}
		}

        internal static bool NotifyIfBusy
        {
            get { return Convert.ToBoolean(Properties.Resources.NotifyIfBusy); }
        }

		internal static bool CheckUpdatesOnStart
		{
			get { return Convert.ToBoolean(Properties.Resources.CheckUpdatesOnStart); }
		}

		internal static bool CheckUpdatesOnClose
		{
			get { return Convert.ToBoolean(Properties.Resources.CheckUpdatesOnClose); }
		}

		internal static bool RunOnWindowsStart
		{
			get { return Convert.ToBoolean(Properties.Resources.RunOnWindowsStart); }
		}

        /// <summary>
        /// Check-on-start wins when both flags are set; with neither set the updater polls on an
        /// interval.
        /// </summary>
        internal UpdateModes UpdateMode
        {
            get
            {
                if (CheckUpdatesOnStart)
                    return UpdateModes.OnStart;
                else
                    if (CheckUpdatesOnClose)
                        return UpdateModes.OnClose;
                    return UpdateModes.OnInterval;
            }
        }

        /// <summary>
        /// Minutes between checks; 0 in start and close modes. In interval mode int.Parse reads the
        /// resource and throws on a non-numeric value.
        /// </summary>
        internal int AutoUpdateInterval
		{
			get
			{
                if (CheckUpdatesOnStart || CheckUpdatesOnClose)
                    return 0;
				return int.Parse(Properties.Resources.AutoUpdateInterval);
            }
		}

        internal static int NewVersionWarningInterval
        {
            get { return int.Parse(Properties.Resources.NewVersionWarningInterval); }
        }

        #endregion UpdaterEngine's properties from Resources (AdditionalInstallationUrls, Dynamic Url Behaviour, Popup Options, Tray Options, Running App Options, Auto-Update Options)

        #region UpdaterEngine public internal

        /// <summary>
        /// True while installing, while the worker is checking, or while the form is in any UI mode
        /// other than None, DisabledUpdates, CheckUpdates or UpdatesAvailable; such modes cover
        /// download, install and dialog phases.
        /// </summary>
        internal bool IsBusy
		{
			get
			{
                return (Interlocked.Read(ref installingUpdate) == 1) ||
                    (Interlocked.Read(ref workerBusy) == 1) ||
				    ((appForm == null) ? false :
						((appForm.UIMode != UIModes.None) &&
						 (appForm.UIMode != UIModes.DisabledUpdates) &&
						 (appForm.UIMode != UIModes.CheckUpdates) &&
						 (appForm.UIMode != UIModes.UpdatesAvailable)));
			}
		}

		/// <summary>
		/// Unload is allowed only when no install is in progress and no downloader is attached to
		/// the pipe.
		/// </summary>
		internal bool CanExit
		{
			get { return (Interlocked.Read(ref installingUpdate) == 0) && (Interlocked.Read(ref downloaderPipeConnected) == 0); }
		}

		internal static string Version
		{
			get { return Properties.Resources.Version; }
		}

		internal static string SupportedApplications
		{
			get { return Properties.Resources.SupportedApplications; }
		}

        #region Update

        internal string UpdateUrl
        {
            get
            {
                lock (this)
                {
                    return this.updateUrl;
                }
            }
        }

        internal CTVersionInfo NewVersion
        {
            get
            {
                lock (this)
                {
                    return this.newVersion;
                }
            }
            private set
            {
                lock (this)
                {
                    this.newVersion = value;
                }
            }
        }

        internal string ProductRegKey
        {
            get { return this.productRegKey; }
        }

        internal bool AllowNotificationPopup
        {
            get
            {
                lock (this)
                {
                    return this.allowNotificationPopup;
                }
            }
            set
            {
                lock (this)
                {
                    this.allowNotificationPopup = value;
                }
            }
        }

        internal bool IsInstallingUpdates
		{
			get { return Interlocked.Read(ref installingUpdate) == 1; }
		}

        /// <summary>
        /// Both the URL and the version string must be non-empty for an update to count as ready.
        /// </summary>
        internal bool IsUpdateReady
        {
            get
            {
                return (!string.IsNullOrEmpty(this.updateUrl) &&
                    !string.IsNullOrEmpty(this.newVersion.Version));
            }
        }

        #endregion Update

        #endregion UpdaterEngine public internal

        #region UpdaterEngine Texts & ToolTips

        internal string GetNewVersionText()
        {
            // Placeholders are replaced literally in sequence; a template without a placeholder is
            // returned unchanged. The no-new-version, checking and preparing tooltips only
            // substitute the product name.
            return this.NewVersionText.Replace(@"$(ProductName)", this.ProductName).Replace(@"$(NewVersion)", this.NewVersion.Version);
        }

        internal string GetNewInstalledVersionText(string version)
        {
            return this.NewInstalledVersionText.Replace(@"$(ProductName)", this.ProductName).Replace(@"$(NewVersion)", version);
        }

        internal string GetNewVersionToolTip()
        {
            return this.NewVersionToolTip.Replace(@"$(ProductName)", this.ProductName).Replace(@"$(NewVersion)", this.NewVersion.Version);
        }

        internal string GetNoNewVersionText()
        {
            return this.NoNewVersionText.Replace(@"$(ProductName)", this.ProductName);
        }

        internal string GetCheckingUpdatesText()
        {
            return this.CheckingUpdatesText.Replace(@"$(ProductName)", this.ProductName);
        }

        internal string GetCheckingUpdatesToolTip()
        {
            return this.CheckingUpdatesToolTip.Replace(@"$(ProductName)", this.ProductName);
        }

        internal string GetDownloadingText(string progressText)
        {
            // The caller supplies the $(Progress) part; RunUpdate passes an empty string, so the
            // default template then ends in "downloaded....".
            return this.DownloadingText.Replace(@"$(ProductName)", this.ProductName).Replace(@"$(NewVersion)", this.NewVersion.Version).Replace(@"$(Progress)", progressText);
        }

        internal string GetBlockShutdownMessage()
        {
            return this.BlockShutdownText.Replace(@"$(ProductName)", this.ProductName).Replace(@"$(NewVersion)", this.NewVersion.Version);
        }

        internal string GetDownloadingToolTip(string progressText)
        {
            return this.DownloadingToolTip.Replace(@"$(ProductName)", this.ProductName).Replace(@"$(NewVersion)", this.NewVersion.Version).Replace(@"$(Progress)", progressText);
        }

        internal string GetInstallingText()
        {
            return this.InstallingText.Replace(@"$(ProductName)", this.ProductName).Replace(@"$(NewVersion)", this.NewVersion.Version);
        }

        internal string GetInstallingToolTip()
        {
            return this.InstallingToolTip.Replace(@"$(ProductName)", this.ProductName).Replace(@"$(NewVersion)", this.NewVersion.Version);
        }

        internal string GetWaitingForRunningHostsText()
        {
            return this.WaitingForRunningHostsText.Replace(@"$(ProductName)", this.ProductName).Replace(@"$(NewVersion)", this.NewVersion.Version);
        }

        internal string GetPreparingInstallationText()
        {
            return this.PreparingInstallationText.Replace(@"$(ProductName)", this.ProductName).Replace(@"$(NewVersion)", this.NewVersion.Version);
        }

        internal string GetWaitingForRunningHostsToolTip()
        {
            return this.WaitingForRunningHostsToolTip.Replace(@"$(ProductName)", this.ProductName);
        }

        internal string GetPreparingInstallationToolTip()
        {
            return this.PreparingInstallationToolTip.Replace(@"$(ProductName)", this.ProductName);
        }

        internal string GetCancellingText()
        {
            return this.CancellingText.Replace(@"$(ProductName)", this.ProductName).Replace(@"$(NewVersion)", this.NewVersion.Version);
        }
        #endregion UpdaterEngine Texts & ToolTips

        #region UpdaterEngine Event managemant

        /// <summary>
        /// Called when the form closes; later calls that guard against a null form then become
        /// no-ops.
        /// </summary>
        internal void OnMainFormClosed()
		{
            this.appForm = null;
        }

        /// <summary>
        /// Releases the worker, which polls this flag every 200 ms before doing anything else.
        /// </summary>
        internal void OnMainFormShown()
        {
            Interlocked.Exchange(ref mainFormShown, 1);
        }

        /// <summary>
        /// Runs on the UI thread through Invoke from the worker, or from a direct launch. When
        /// updates are not blocked it stores the URL, scope and version, cancels the pending
        /// no-new-version popup and posts WM_UPDATE_READY. While blocked, it erases any pending
        /// update instead.
        /// </summary>
        internal void UpdatesReady(string updateUrl, CTVersionInfo newVersion)
		{
            if (Interlocked.Read(ref updatesBlocked) == 0)
            {
                Interlocked.Exchange(ref notifyNoNewVersion, 0);
                this.updateUrl = updateUrl;
                this.updateScope = newVersion.Scope;
                this.newVersion = newVersion;

                this.WriteToLog(
                    string.Format("New update is ready. Url: {0} Version: {1}", this.updateUrl, this.newVersion.Version),
                    true);

                if (this.appForm != null)
                    PostMessage(this.MainWindowHandle, WM_UPDATE_READY, forceUpdateNotification ? (IntPtr)1 : IntPtr.Zero, IntPtr.Zero);
                this.forceUpdateNotification = false;
            }
            else
            {
                this.NewVersion = CTVersionInfo.Empty;
                this.updateUrl = string.Empty;
                this.updateScope = string.Empty;
            }
        }

        /// <summary>
        /// Starts the polling thread with this engine as its argument. The thread is created as a
        /// foreground thread, which is why OnFinalize cancels and joins it.
        /// </summary>
        internal void RunWorkerThread()
        {
            if (this.workerThreadEnabled)
            {
                this.updateWorker = new Thread(new ParameterizedThreadStart(updateWorker_DoWork));
                this.updateWorker.Start(this);
            }
        }

        internal void CancelWorkerThread()
        {
            if (this.workerThreadEnabled)
            {
                Interlocked.Exchange(ref cancelUpdateWorkerThread, 1);
            }
        }

        /// <summary>
        /// Starts an install of the pending update. For a non-user product it first checks the
        /// service. It then passes a snapshot of the update data to a new thread that launches the
        /// downloader, and the outcome returns to the UI thread through DoOnLaunchUpdateSuccess or
        /// DoOnLaunchUpdateFailed. Every synchronous failure resets installingUpdate and tells
        /// clients the update was cancelled.
        /// </summary>
        internal void RunUpdate(object sender, EventArgs e)
        {
            // Check if the launchUpdateWorker is still running
            if (this.launchUpdateWorker != null && this.launchUpdateWorker.IsAlive)
                return;

            try
            {
                // Detect if we shoud close the form manually
                bool closeForm = true;
                // A Hashtable sender with a "CloseForm" entry comes from LaunchDirectUpdate; any
                // other sender uses the AllowHideUpdaterWindow setting.
                if (sender is Hashtable)
                    closeForm = (bool)((Hashtable)sender)["CloseForm"];
                else
                    closeForm = AllowHideUpdaterWindow;

                // Hide the UI
                if (closeForm)
                {
                    // Minimizes rather than hides, so the window stays in the task bar during the
                    // download.
                    this.HideUI(true, false);
                    if (ShowNotificationPopup)
                        PostMessage(this.MainWindowHandle,
                            WM_SHOW_NOTIFICATION,
                            (IntPtr)0,
                            Marshal.StringToCoTaskMemUni(
                                this.GetDownloadingText(string.Empty)));
                }

                // Resetting Status
                this.downloaderProcessID = 0;
                // Per-attempt flags are reset here, and installingUpdate is raised before any
                // check that can fail, so each failure path below must set it back to 0.
                Interlocked.Exchange(ref successfullyUpdated, 0);
                Interlocked.Exchange(ref installingUpdate, 1);
                Interlocked.Exchange(ref cancelDownloadUpdate, 0);
                Interlocked.Exchange(ref restartRunningHosts, 0);
                Interlocked.Exchange(ref waitingHostWarningWasShown, 0);

                // Service part
                if (!this.Privileges.Equals("user", StringComparison.OrdinalIgnoreCase))
                {
                    this.WriteToLog("Connecting to the service...", true);

                    // Checking the existence of the service
                    ServiceController updaterProcess = new ServiceController(this.ServiceName);
                    if (updaterProcess.Status != ServiceControllerStatus.Running)
                        throw new ApplicationException(
                            "The updater service is stopped.");

                    // A count above 1 means another updater instance is running besides this one,
                    // and the attempt stops with a notice.
                    if (this.GetRunningUpdaterCount() > 1)
                    {
                        // cancelDownloadUpdate is raised before CancelDownload so that method
                        // hides the UI but neither shows its cancelling popup nor starts the kill
                        // timer; no downloader exists yet.
                        Interlocked.Exchange(ref cancelDownloadUpdate, 1);
                        this.CancelDownload(sender, e);
                        this.SetUIState(this.IsUpdateReady ? UIModes.UpdatesAvailable : UIModes.CheckUpdates);

                        PostMessage(this.MainWindowHandle,
                            WM_SHOW_NOTIFICATION,
                            (IntPtr)0,
                            Marshal.StringToCoTaskMemUni(
                                    "The updater application is running under another user.\r\nPlease try again later."));
                        Interlocked.Exchange(ref installingUpdate, 0);
                        return;
                    }

                    // Any open connection on the service means it is serving another request, so
                    // the attempt stops the same way.
                    if (this.GetServiceConnectionCount() > 0)
                    {
                        Interlocked.Exchange(ref cancelDownloadUpdate, 1);
                        this.CancelDownload(sender, e);
                        this.SetUIState(this.IsUpdateReady ? UIModes.UpdatesAvailable : UIModes.CheckUpdates);

                        PostMessage(this.MainWindowHandle,
                            WM_SHOW_NOTIFICATION,
                            (IntPtr)0,
                            Marshal.StringToCoTaskMemUni(
                                    "The updater service is busy.\r\nPlease try again later."));
                        Interlocked.Exchange(ref installingUpdate, 0);
                        return;
                    }

                    // Registers this updater's pipe name with the service, together with the
                    // current Windows user, so the service can route the downloader back here.
                    if (!this.SetServiceUpdaterPipeName(this.UpdaterPipeName))
                        throw new ApplicationException(
                            "The updater service cannot be initialized.");

                    this.WriteToLog("Success.", true);
                }

                // Update is ready to download by UpdateUrl
                this.previousLoadBehaviors.Clear();
                this.WriteToLog("Launching the downloader...", true);

                // Post the downloader update thread (new thread)
                Hashtable data = new Hashtable();
                data["This"] = this;
                data["Proxy"] = this.proxy;
                data["UpdateUrl"] = this.updateUrl;
                data["UpdateScope"] = this.updateScope;
                data["TempDir"] = this.tempDir;
                data["DownloaderCommandLineArgs"] = this.downloaderCommandLineArgs;
                data["Sender"] = sender;

                this.launchUpdateWorker = new Thread(new ParameterizedThreadStart(this.launchUpdateWorker_DoWork));
                this.launchUpdateWorker.Start(data);
            }
            catch (Exception exc)
            {
                // Synchronous failures are logged as critical. In silent mode no UI is touched,
                // but the install flag and client notification are still reset.
                this.HandleException(OBDELIXUpdaterAppCriticalException.Wrap(exc), true);
                if (!this.SilentMode)
                {
                    Interlocked.Exchange(ref cancelDownloadUpdate, 1);
                    this.CancelDownload(sender, e);
                    this.SetUIState(this.IsUpdateReady ? UIModes.UpdatesAvailable : UIModes.CheckUpdates);
                    if (ShowNotificationPopup)
                        PostMessage(this.MainWindowHandle,
                            WM_SHOW_NOTIFICATION,
                            (IntPtr)1,
                            Marshal.StringToCoTaskMemUni(exc.Message));
                }
                Interlocked.Exchange(ref installingUpdate, 0);
                // Failure paths pass wParam 1 to the cancel notification, while a user cancel in
                // HandleDownloaderUserCancel passes 0.
                this.SendRequestUpdaterCancelMessage((IntPtr)1, IntPtr.Zero);

                if (this.SysLogEnabled)
                    this.WriteToSysLog(exc.Message, EventLogEntryType.Error);
            }
        }

        #region RunUpdate threaded members

        /// <summary>
        /// Runs on the UI thread. A non-zero process id switches to Downloading and starts the
        /// one-minute pipe timer. An id of 0 is treated as a failed start, and the attempt is
        /// unwound.
        /// </summary>
        private void DoOnLaunchUpdateSuccess(object sender, int processId)
        {
            if (processId != 0)
            {
                this.WriteToLog("The downloader process was started successfully.", true);

                this.SetUIState(UIModes.Downloading);
                this.downloaderProcessID = processId;
                this.downloaderPipeTimer.Start();
            }
            else
            {
                this.WriteToLog("The downloader process failed to start. Unexpected error.", true);

                // cancelDownloadUpdate is still 0 here, so CancelDownload posts the cancelling
                // popup and starts the kill timer; with downloaderProcessID still 0, that timer
                // only stops itself and resets the UI.
                this.CancelDownload(sender, EventArgs.Empty);
                this.SetUIState(this.IsUpdateReady ? UIModes.UpdatesAvailable : UIModes.CheckUpdates);
                Interlocked.Exchange(ref installingUpdate, 0);
                this.SendRequestUpdaterCancelMessage((IntPtr)1, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Runs on the UI thread inside the launch thread's Invoke; every exception is swallowed so
        /// the launch thread's error handling cannot be broken by UI failures.
        /// </summary>
        private void DoOnLaunchUpdateFailed(object sender, string errorMessage)
        {
            try
            {
                if (!this.SilentMode)
                {
                    Interlocked.Exchange(ref cancelDownloadUpdate, 1);
                    this.CancelDownload(sender, EventArgs.Empty);
                    this.SetUIState(this.IsUpdateReady ? UIModes.UpdatesAvailable : UIModes.CheckUpdates);
                    if (ShowNotificationPopup)
                        PostMessage(this.MainWindowHandle,
                            WM_SHOW_NOTIFICATION,
                            (IntPtr)1,
                            Marshal.StringToCoTaskMemUni(errorMessage));
                }
                Interlocked.Exchange(ref installingUpdate, 0);
                this.SendRequestUpdaterCancelMessage((IntPtr)1, IntPtr.Zero);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Launch thread body. It unpacks the snapshot, decides elevation, picks the LaunchUpdates
        /// overload for the proxy and temp-folder combination, and reports the result with a
        /// blocking Invoke. It does nothing when the engine or its form is gone or a cancel was
        /// signalled.
        /// </summary>
        private void launchUpdateWorker_DoWork(object sender)
        {
            Hashtable data = (Hashtable)sender;

            UpdaterEngine This = data["This"] as UpdaterEngine;
            if (This != null && This.AppForm != null)
            {
                if (Interlocked.Read(ref cancelLaunchUpdateWorkerThread) == 1)
                    return; // The job is to be cancelled

                Process downloaderProcess = null;
                object senderObject = data["Sender"];

                try
                {
                    // Unpack data
                    IWebProxy proxy = (IWebProxy)data["Proxy"];
                    string updateUrl = (string)data["UpdateUrl"];
                    string updateScope = (string)data["UpdateScope"];
                    string tempDir = (string)data["TempDir"];
                    string downloaderCommandLineArgs = (string)data["DownloaderCommandLineArgs"];

                    // Elevated launch happens only for non-perMachine updates of a product that
                    // needs elevation. With privileges other than "user": a perUser update
                    // launches as admin, a perMachine update does not. A "user" product never
                    // launches as admin.
                    bool asAdmin = !updateScope.Equals("perMachine", StringComparison.OrdinalIgnoreCase) &&
                        this.RequiresElevation;

                    // Launch the downloader
                    if (proxy != null)
                    {
                        if (string.IsNullOrEmpty(tempDir))
                            downloaderProcess = this.LaunchUpdates(updateUrl, proxy, downloaderCommandLineArgs, asAdmin);
                        else
                            downloaderProcess = this.LaunchUpdates(updateUrl, tempDir, proxy, downloaderCommandLineArgs, asAdmin);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(tempDir))
                            downloaderProcess = this.LaunchUpdates(updateUrl, downloaderCommandLineArgs, asAdmin);
                        else
                            downloaderProcess = this.LaunchUpdates(updateUrl, tempDir, downloaderCommandLineArgs, asAdmin);
                    }

                    if (downloaderProcess != null)
                        This.AppForm.Invoke(new DoOnLaunchUpdateSuccessFn(DoOnLaunchUpdateSuccess), new object[] { senderObject, downloaderProcess.Id });
                    else
                        This.AppForm.Invoke(new DoOnLaunchUpdateSuccessFn(DoOnLaunchUpdateSuccess), new object[] { senderObject, 0 });
                }
                catch (ThreadAbortException)
                {
                    // Ignore the Abort
                }
                catch (Exception exc)
                {
                    this.HandleException(OBDELIXUpdaterAppCriticalException.Wrap(exc), true);

                    // The error message travels to the UI thread, where the attempt is unwound and
                    // the popup shown.
                    This.AppForm.Invoke(new DoOnLaunchUpdateFailedFn(DoOnLaunchUpdateFailed), new object[] { senderObject, exc.Message });

                    if (this.SysLogEnabled)
                        this.WriteToSysLog(exc.Message, EventLogEntryType.Error);
                }
            }
        }
        #endregion RunUpdate threaded members

        /// <summary>
        /// Manual check from the UI or a custom action. It optionally hides the window and deletes
        /// the skipped version and remind-later time, so a skipped or postponed version is reported
        /// again. It then arms the no-new-version popup, forces the worker to check and marks the
        /// next find as user-requested.
        /// </summary>
        internal void CheckUpdates(object sender, EventArgs e)
        {
            try
            {
                // Detect if we shoud close the form manually
                bool closeForm = true;
                if (sender is Hashtable)
                    closeForm = (bool)((Hashtable)sender)["CloseForm"];
                else
                    closeForm = AllowHideUpdaterWindow;

                if (closeForm)
                    this.HideUI(false, false);

                // CreateSubKey opens the key or creates it, and DeleteValue with false does not
                // throw when a value is missing.
                using (RegistryKey baseKey = Registry.CurrentUser.CreateSubKey(this.productRegKey))
                {
                    if (baseKey != null)
                    {
                        baseKey.DeleteValue("SkipVersion", false);
                        baseKey.DeleteValue("CheckUpdatesAt", false);
                    }
                }
            }
            catch (Exception exc)
            {
                this.HandleException(OBDELIXUpdaterAppCriticalException.Wrap(exc), true);
            }

            // The no-new-version popup is armed only when popups are enabled.
            if (ShowNotificationPopup)
                Interlocked.Exchange(ref notifyNoNewVersion, 1);

            Interlocked.Exchange(ref forceCheckUpdates, 1);
            this.forceUpdateNotification = true;
        }

        /// <summary>
        /// Forces a check and clears the skipped version but keeps CheckUpdatesAt, so a pending
        /// remind-later time still makes the worker skip the check.
        /// </summary>
        internal void ForceWorkerCheckForUpdates()
        {
            try
            {
                using (RegistryKey baseKey = Registry.CurrentUser.CreateSubKey(this.productRegKey))
                {
                    if (baseKey != null)
                        baseKey.DeleteValue("SkipVersion", false);
                }
            }
            catch (Exception exc)
            {
                this.HandleException(exc, true);
            }
            Interlocked.Exchange(ref forceCheckUpdates, 1);
        }

		/// <summary>
		/// Acts only during an install. It hides the window, the running-apps dialog and the
		/// taskbar progress. The first call also posts the cancelling popup, starts the 30-second
		/// kill timer and raises cancelDownloadUpdate, which the next progress reply passes to the
		/// downloader. Later calls change nothing more.
		/// </summary>
		internal void CancelDownload(object sender, EventArgs e)
		{
			try
			{
                if (Interlocked.Read(ref installingUpdate) == 1)
                {
                    this.HideUI(false, false);
                    this.HideRunningApplicationsWarning(false);
                    appForm.UpdateTaskBarProgress(0, 0, TaskbarProgress.TaskbarStates.NoProgress);

                    if (Interlocked.Read(ref cancelDownloadUpdate) == 0)
                    {
                        if (ShowNotificationPopup)
                            PostMessage(this.MainWindowHandle,
                                WM_SHOW_NOTIFICATION,
                                (IntPtr)0,
                                Marshal.StringToCoTaskMemUni(this.GetCancellingText()));

                        if (this.cancelTimer != null)
                            this.cancelTimer.Start();
                        Interlocked.Exchange(ref cancelDownloadUpdate, 1);
                    }
                }
			}
			catch (Exception exc)
			{
				this.HandleException(exc, true);
			}
		}

        /// <summary>
        /// Records the user's wish to restart closed hosts; the choice is returned to the
        /// downloader in each following progress reply. The posted message tells the form whether a
        /// dialog is still visible.
        /// </summary>
        internal void RestartRunningHosts(object sender, EventArgs e)
        {
            try
            {
                if (Interlocked.Read(ref installingUpdate) == 1)
                {
                    if (ShowNotificationPopup || this.forceRunningHostsNotification)
                        PostMessage(this.MainWindowHandle,
                            WM_SHOW_RUNNING_HOSTS_WARNING,
                            (IntPtr)1,
                            (this.IsRunningAppMsgBoxVisible ? (IntPtr)1 : IntPtr.Zero));
                    Interlocked.Exchange(ref restartRunningHosts, 1);
                }
            }
            catch (Exception exc)
            {
                this.HandleException(exc, true);
            }
        }

        /// <summary>
        /// Counterpart of RestartRunningHosts: clears the restart choice and posts the same notice.
        /// </summary>
        internal void DontRestartRunningHosts(object sender, EventArgs e)
        {
            try
            {
                if (Interlocked.Read(ref installingUpdate) == 1)
                {
                    if (ShowNotificationPopup || this.forceRunningHostsNotification)
                        PostMessage(this.MainWindowHandle,
                            WM_SHOW_RUNNING_HOSTS_WARNING,
                            (IntPtr)1,
                            (this.IsRunningAppMsgBoxVisible ? (IntPtr)1 : IntPtr.Zero));
                    Interlocked.Exchange(ref restartRunningHosts, 0);
                }
            }
            catch (Exception exc)
            {
                this.HandleException(exc, true);
            }
        }

        /// <summary>
        /// Blocks updates at once; the UI switches to the disabled state only when no install is
        /// running, so an install in progress keeps its UI, and UpdatesReady discards later
        /// results.
        /// </summary>
        internal void DisableUpdater(object sender, EventArgs e)
        {
            Interlocked.Exchange(ref updatesBlocked, 1);

            if (Interlocked.Read(ref installingUpdate) == 0)
            {
                UIModes currentMode = appForm.UIMode;
                if (currentMode != UIModes.DisabledUpdates)
                {
                    this.HideUI(false, false);
                    this.SetUIState(UIModes.DisabledUpdates);
                }
            }
        }

        /// <summary>
        /// Unblocks updates; if the UI was in the disabled state, it returns to the check state and
        /// a check is forced so the pending state is rebuilt.
        /// </summary>
        internal void EnableUpdater(object sender, EventArgs e)
        {
            Interlocked.Exchange(ref updatesBlocked, 0);

            if (appForm.UIMode == UIModes.DisabledUpdates)
            {
                this.SetUIState(UIModes.CheckUpdates);
                Interlocked.Exchange(ref forceCheckUpdates, 1);
            }
        }

        /// <summary>
        /// Client-requested install of a given version, handled on the UI thread. It runs only when
        /// no install is in progress, lifts a block for the attempt and calls RunUpdate without
        /// closing the form. It returns true when an install is under way afterwards. If a block
        /// was lifted and nothing started, the block and disabled UI come back.
        /// </summary>
        internal bool LaunchDirectUpdate(LaunchDirectUpdateEventArgs e)
        {
            if (Interlocked.Read(ref installingUpdate) == 0)
            {
                bool wasBlocked = false;
                // Set before RunUpdate, which sets it again; every synchronous failure inside
                // RunUpdate resets it, so IsInstallingUpdates afterwards shows whether the launch
                // thread was started.
                Interlocked.Exchange(ref installingUpdate, 1);
                if (Interlocked.Read(ref updatesBlocked) == 1)
                {
                    Interlocked.Exchange(ref updatesBlocked, 0);
                    wasBlocked = true;
                }

                try
                {
                    this.updateUrl = e.DownloaderURL;
                    this.updateScope = e.NewVersion.Scope;
                    this.newVersion = e.NewVersion;

                    Hashtable runArgs = new Hashtable();
                    runArgs["CloseForm"] = false;

                    this.SetUIState(UIModes.CheckUpdates);
                    this.RunUpdate(runArgs, EventArgs.Empty);

                    // The launch itself continues on its own thread, so success here means only
                    // that no synchronous check failed.
                    if (this.IsInstallingUpdates)
                    {
                        if (this.GetUIState() == UIModes.CheckUpdates)
                            this.SetUIState(UIModes.Downloading);
                        this.ShowUI(true, true);
                        e.Success = true;
                        return true;
                    }
                }
                catch (Exception exc)
                {
                    this.HandleException(OBDELIXUpdaterAppCriticalException.Wrap(exc), true);
                    this.SetUIState(UIModes.CheckUpdates);
                    Interlocked.Exchange(ref installingUpdate, 0);

                    if (this.SysLogEnabled)
                        this.WriteToSysLog(exc.Message, EventLogEntryType.Error);
                }
                finally
                {
                    if (!this.IsInstallingUpdates && wasBlocked)
                    {
                        Interlocked.Exchange(ref updatesBlocked, 1);
                        this.HideUI(false, false);
                        this.SetUIState(UIModes.DisabledUpdates);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Cancels any install, marks updates as checked so close-time logic will not force another
        /// check, then ends the message loop.
        /// </summary>
        internal void ShutdownApp()
        {
            this.CancelDownload(this, EventArgs.Empty);
            Interlocked.Exchange(ref updatesCheckedOnce, 1);
            Application.Exit();
        }

        /// <summary>
        /// Passes the current UI mode and the form's controls to the custom action after a mode
        /// change; nothing is read back, so any effect comes from the action changing the controls
        /// directly.
        /// </summary>
        internal void OnUpdaterUIStateChanged(UIModes mode, Label updateText, Label progressText,
                                              Button downloadBtn, Button updateLaterBtn, Button skipVersionBtn,
                                              NotifyIcon updateNotifyIcon, PictureBox appPictureBox, ContextMenuStrip ctxMenu)
        {
            if (this.IsCASupported)
            {
                Dictionary<string, object> bundleContext = new Dictionary<string, object>();
                bundleContext["State"] = (int)mode;
                bundleContext["Form"] = this.appForm;
                bundleContext["TextLabel"] = updateText;
                bundleContext["ProgressLabel"] = progressText;
                bundleContext["DownloadButton"] = downloadBtn;
                bundleContext["UpdateLaterButton"] = updateLaterBtn;
                bundleContext["SkipButton"] = skipVersionBtn;
                bundleContext["NotifyIcon"] = updateNotifyIcon;
                bundleContext["PictureBox"] = appPictureBox;
                bundleContext["ContextMenu"] = ctxMenu;
                bundleContext["NewVersion"] = this.NewVersion.Version;

                try
                {
                    this.caWrapper.DoUpdaterUIStateChanged(bundleContext);
                }
                catch (Exception exc)
                {
                    // Third-party code crashed
                    this.HandleException(OBDELIXUpdaterAppExternalException.Wrap(exc), true);
                }
            }
        }

        /// <summary>
        /// Lets the custom action supply its own updater form through the "Form" key; a null or
        /// non-Form value gives a null customForm. Without custom actions customForm is left as the
        /// caller passed it.
        /// </summary>
        internal void OnUpdaterUICreate(NotifyIcon trayIcon, ref Form customForm)
        {
            if (this.IsCASupported)
            {
                Dictionary<string, object> bundleContext = new Dictionary<string, object>();
                bundleContext["Form"] = null;
                bundleContext["NotifyIcon"] = trayIcon;

                try
                {
                    this.caWrapper.DoUpdaterUICreate(bundleContext);
                }
                catch (Exception exc)
                {
                    // Third-party code crashed
                    this.HandleException(OBDELIXUpdaterAppExternalException.Wrap(exc), true);
                }

                customForm = bundleContext["Form"] as Form;
            }
        }

        /// <summary>
        /// Returns false when the custom action set Cancel, telling the caller not to show the
        /// form; without custom actions it returns true.
        /// </summary>
        internal bool OnUpdaterUIBeforeShow(Form form)
        {
            bool cancel = false;

            if (this.IsCASupported)
            {
                Dictionary<string, object> bundleContext = new Dictionary<string, object>();
                bundleContext["Form"] = form;
                bundleContext["Cancel"] = false;

                try
                {
                    this.caWrapper.DoUpdaterUIBeforeShow(bundleContext);
                }
                catch (Exception exc)
                {
                    // Third-party code crashed
                    this.HandleException(OBDELIXUpdaterAppExternalException.Wrap(exc), true);
                }

                cancel = (bool)bundleContext["Cancel"];
            }

            return !cancel;
        }

        /// <summary>
        /// Same cancel contract as OnUpdaterUIBeforeShow, for clicks and double-clicks on the tray
        /// icon.
        /// </summary>
        internal bool OnUpdaterNotifyIconClick(Form form, NotifyIcon notifyIcon, bool doubleClick)
        {
            bool cancel = false;

            if (this.IsCASupported)
            {
                Dictionary<string, object> bundleContext = new Dictionary<string, object>();
                bundleContext["Form"] = form;
                bundleContext["NotifyIcon"] = notifyIcon;
                bundleContext["DoubleClick"] = doubleClick;
                bundleContext["Cancel"] = false;

                try
                {
                    this.caWrapper.DoUpdaterNotifyIconClick(bundleContext);
                }
                catch (Exception exc)
                {
                    // Third-party code crashed
                    this.HandleException(OBDELIXUpdaterAppExternalException.Wrap(exc), true);
                }

                cancel = (bool)bundleContext["Cancel"];
            }

            return !cancel;
        }
        #endregion

        #region UpdaterEngine functioning

        /// <summary>
        /// Sleeps in 500 ms steps until nextUpdateTime has passed, a forced check is requested (the
        /// flag is consumed), or cancellation is signalled. It returns true in every case, so the
        /// caller checks the cancel flag itself after each wait. With nextUpdateTime at MinValue it
        /// returns after one step.
        /// </summary>
        private bool WaitFor()
        {
            do
            {
                // wait a bit
                Thread.Sleep(500);

                if (DateTime.Now > this.nextUpdateTime)
                    break;

                // check cancel flag
                if (Interlocked.Read(ref forceCheckUpdates) == 1)
                {
                    Interlocked.Exchange(ref forceCheckUpdates, 0);
                    break;
                }
            }
            while (Interlocked.Read(ref cancelUpdateWorkerThread) != 1);

            return true;
        }

        /// <summary>
        /// Initial delay of up to 10 seconds in 500 ms steps, 20 steps in all. A forced check or a
        /// cancel ends it early; the force flag is left set, so WaitFor consumes it on its first
        /// step and checks at once.
        /// </summary>
        private void DelayCheckForUpdatesThread()
        {
            int delay = 10 * 1000; // 10 seconds
            while (delay > 0)
            {
                // wait a bit
                Thread.Sleep(500);

                delay -= 500;

                // check cancel flag
                if (Interlocked.Read(ref forceCheckUpdates) == 1 || Interlocked.Read(ref cancelUpdateWorkerThread) == 1)
                    break;
            }
        }

		/// <summary>
		/// Runs on the UI thread once per worker start. A NewInstalledVersion value, which
		/// FINISHING writes after an update, means this is the first run since that update: the
		/// value is removed, a popup is shown when it matches this build's Version, and the
		/// product's whole registry key is deleted. Skip, schedule and debug settings are therefore
		/// reset after each update.
		/// </summary>
		private void CheckForNewInstalledVersionFlag()
		{
			try
			{
                bool removeAll = false;

                // This is the first start of the application after an update.
                using (RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(this.ProductRegKey, true))
                {
                    if (baseKey != null)
                    {
                        // "<Empty>" serves as the marker for a missing value, since GetValue
                        // returns the default given when the name does not exist.
                        string newInstalledVersion = (string)baseKey.GetValue("NewInstalledVersion", "<Empty>");
                        if (newInstalledVersion != "<Empty>")
                        {
                            removeAll = true;
                            baseKey.DeleteValue("NewInstalledVersion", false);
                            if (newInstalledVersion == Version && ShowNotificationPopup)
                                PostMessage(this.MainWindowHandle,
                                    WM_SHOW_NOTIFICATION,
                                    (IntPtr)0,
                                    Marshal.StringToCoTaskMemUni(
                                        this.GetNewInstalledVersionText(
                                            newInstalledVersion)));
                        }
                    }
                }

                if (removeAll)
                {
                    // All values are removed and only the main key must be back (if it is not used).
                    bool needToDeleteDirTree = false;
                    // The parent key path is cut from productRegKey by the length of the literal
                    // prefix, which works because initialization builds productRegKey from that
                    // same prefix plus a backslash and the ApplicationID.
                    using (RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(this.ProductRegKey.Substring(0, @"Software\ClickTwice".Length), true))
                    {
                        if (baseKey != null)
                        {
                            try
                            {
                                baseKey.DeleteSubKeyTree(Properties.Resources.ApplicationID);
                            }
                            catch (Exception)
                            { }
                            // The parent is deleted only when no other product keys remain under
                            // it; failures of either deletion are ignored.
                            needToDeleteDirTree = (baseKey.SubKeyCount == 0);
                        }
                    }
                    if (needToDeleteDirTree)
                    {
                        using (RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(
                                @"Software", true))
                        {
                            if (baseKey != null)
                            {
                                try
                                {
                                    baseKey.DeleteSubKey(@"ClickTwice");
                                }
                                catch (Exception)
                                { }
                            }
                        }
                    }
                }
            }
			catch (Exception exc)
			{
				this.HandleException(exc, true);
			}
		}

        /// <summary>
        /// Runs on the UI thread before each check. The custom action can cancel the check or
        /// replace the main URL; a replaced URL is reported back through InstallUrlChanged, and the
        /// worker then keeps it for all later checks.
        /// </summary>
        private bool DoBeforeCheckForUpdates(BeforeCheckForUpdatesEventArgs e)
        {
            bool cancel = false;

            if (this.IsCASupported)
            {
                Dictionary<string, object> bundleContext = new Dictionary<string, object>();
                bundleContext["InstallationUrl"] = e.Url;
                bundleContext["AdditionalURLs"] = e.AdditionalURLs;
                bundleContext["Cancel"] = false;

                try
                {
                    this.caWrapper.DoUpdaterBeforeCheckForUpdates(bundleContext);
                }
                catch (Exception exc)
                {
                    // Third-party code crashed
                    this.HandleException(OBDELIXUpdaterAppExternalException.Wrap(exc), true);
                }

                // Data can be modified in client code.
                cancel = (bool)bundleContext["Cancel"];
                if (cancel == false)
                {
                    string newInstallationUrl = (string)bundleContext["InstallationUrl"];
                    if (!string.IsNullOrEmpty(newInstallationUrl) &&
                        newInstallationUrl != e.Url)
                    {
                        e.Url = newInstallationUrl;
                        e.InstallUrlChanged = true;
                    }
                }
            }

            return !cancel;
        }

        /// <summary>
        /// Runs on the UI thread after each successful query. It logs the result, then lets the
        /// custom action cancel, which empties the update URL so nothing is offered, or substitute
        /// a different non-empty download URL.
        /// </summary>
        private bool DoAfterCheckForUpdates(AfterCheckForUpdatesEventArgs e)
        {
            bool cancel = false;

            if (this.SysLogEnabled)
            {
                if (!string.IsNullOrEmpty(e.NewVersionUpdateUrl))
                    this.WriteToSysLog(
                        string.Format("{0} v{1} is available for download.", this.ProductName, e.NewVersion),
                        EventLogEntryType.Information);
                else
                    this.WriteToSysLog("No new version is available.", EventLogEntryType.Information);
            }

            if (this.IsCASupported)
            {
                Dictionary<string, object> bundleContext = new Dictionary<string, object>();
                bundleContext["UpdateUrl"] = e.NewVersionUpdateUrl;
                bundleContext["NewVersion"] = e.NewVersion;
                bundleContext["Cancel"] = false;

                try
                {
                    this.caWrapper.DoUpdaterAfterCheckForUpdates(bundleContext);
                }
                catch (Exception exc)
                {
                    // Third-party code crashed
                    this.HandleException(OBDELIXUpdaterAppExternalException.Wrap(exc), true);
                }

                // If the update process must be cancelled,
                cancel = (bool)bundleContext["Cancel"];

                // check if there is some new data passed
                if (cancel == false)
                {
                    string newInstallationUrl = (string)bundleContext["UpdateUrl"];
                    if (!string.IsNullOrEmpty(newInstallationUrl) &&
                        newInstallationUrl != e.NewVersionUpdateUrl)
                        e.NewVersionUpdateUrl = newInstallationUrl;
                }
            }

            return !cancel;
        }

        /// <summary>
        /// Reads the remind-later time from CheckUpdatesAt, stored as a 64-bit FILETIME. A future
        /// time is copied into nextUpdateTime and true is returned, so the worker skips this round.
        /// A past, zero or missing time deletes the value and returns false. A value of another
        /// registry type fails the cast and is reported, giving false.
        /// </summary>
        private bool CheckUpdatesScheduled(ref DateTime nextUpdateTime)
		{
			bool result = false;

            lock (this)
			{
				try
				{
					using (RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(this.ProductRegKey, true))
					{
						if (baseKey != null)
						{
							long time = (long)baseKey.GetValue("CheckUpdatesAt", 0L);
							if (time != 0)
							{
								DateTime nextTime = DateTime.FromFileTime(time);
								result = (DateTime.Now < nextTime);
								if (result)
									nextUpdateTime = nextTime;
							}

							if (result == false)
								baseKey.DeleteValue("CheckUpdatesAt", false);
						}
					}
				}
				catch (Exception exc)
				{
                    this.DoErrorAsync(exc, true);
				}
			}

			return result;
		}

		/// <summary>
		/// Stores the next interval check as a QWORD under CheckUpdatesTime; ToFileTime converts
		/// local time to UTC and FromFileTime converts back, so the stored instant survives a
		/// restart.
		/// </summary>
		private void SetNextCheckUpdatesTime(DateTime time)
		{
            lock (this)
			{
				try
				{
					using (RegistryKey baseKey = Registry.CurrentUser.CreateSubKey(this.ProductRegKey))
					{
						if (baseKey != null)
						{
							baseKey.SetValue("CheckUpdatesTime", time.ToFileTime(), RegistryValueKind.QWord);
						}
					}
				}
				catch (Exception exc)
				{
					this.DoErrorAsync(exc, true);
				}
			}
		}

		/// <summary>
		/// Reads CheckUpdatesTime back; a missing or zero value gives MinValue, which makes the
		/// worker check right away.
		/// </summary>
		private DateTime GetNextCheckUpdatesTime()
		{
            DateTime checkTime = DateTime.MinValue;

            try
            {
                using (RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(this.ProductRegKey, true))
                {
                    if (baseKey != null)
                    {
                        long time = (long)baseKey.GetValue("CheckUpdatesTime", 0L);
                        if (time != 0)
                            checkTime = DateTime.FromFileTime(time);
                    }
                }
			}
			catch (Exception exc)
			{
				this.HandleException(exc, true);
			}

            return checkTime;
        }
        
        // Invoked from threaded code
        private void DoOnCheckUpdatesStart()
        {
            // Logs to the system log before raising the start event; event handler exceptions are
            // logged and do not stop the check.
            if (this.SysLogEnabled)
                this.WriteToSysLog("Checking for updates...", EventLogEntryType.Information);

            try
            {
                if (this.OnCheckUpdatesStart != null)
                    this.OnCheckUpdatesStart.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exc)
            {
                this.HandleException(exc, true);
            }
        }

		// Invoked from threaded code
		private void DoOnCheckUpdatesEnd(bool success, bool newVersionAvailable)
		{
			if (success)
			{
				try
				{
					if (OnCheckUpdatesEnd != null)
						OnCheckUpdatesEnd(this, EventArgs.Empty);
				}
				catch (Exception exc)
				{
					this.HandleException(exc, true);
				}
			}
			else
				this.SetUIState(UIModes.CheckUpdates);

			if (UnloadAfterCheckForUpdates && CheckUpdatesOnStart && (!newVersionAvailable))
			{
				this.HideUI(false, false);
                this.SendRequestUpdaterDisconnectedMessage(IntPtr.Zero, IntPtr.Zero);
                PostMessage(MainWindowHandle, WM_APP_DELAY_SHUTDOWN, IntPtr.Zero, IntPtr.Zero);
            }
		}

        /// <summary>
        /// Clears the flag first so the popup is shown once per manual check; wParam 10 marks this
        /// kind of popup.
        /// </summary>
        private void NotifyNoNewVersion()
        {
            Interlocked.Exchange(ref notifyNoNewVersion, 0);

            PostMessage(this.MainWindowHandle,
                WM_SHOW_NOTIFICATION,
                (IntPtr)10,
                Marshal.StringToCoTaskMemUni(this.GetNoNewVersionText()));
        }

        /// <summary>
        /// Polling thread body. It waits for the form, shows the installed-version notice,
        /// optionally delays, then loops: wait, check if allowed, reschedule. Each check runs the
        /// custom before-hook, tries the URLs in order, runs the after-hook, filters skipped
        /// versions and hands results to the UI through Invoke. Any error other than an abort stops
        /// the loop for good.
        /// </summary>
        private void updateWorker_DoWork(object sender)
		{
			UpdaterEngine This = sender as UpdaterEngine;
            if (This != null && This.AppForm != null)
			{
                // Polls every 200 ms until the form has been shown, leaving early if cancellation
                // is signalled.
                while (Interlocked.Read(ref mainFormShown) == 0)
                {
                    if (Interlocked.Read(ref cancelUpdateWorkerThread) == 1)
                        return; // The job is to be cancelled

                    Thread.Sleep(200);
                }

                 //  Notify installed version
                this.AppForm.Invoke(new CheckForNewInstalledVersionFlagFn(CheckForNewInstalledVersionFlag));

                // Close-time mode skips the 10-second start delay, since checks there only happen
                // when forced.
                if (!CheckUpdatesOnClose)
                    this.DelayCheckForUpdatesThread();

				this.WriteToLog(
                    string.Format("The background thread started. The update mode: {0}", UpdateMode.ToString()),
                    true);

                if (Interlocked.Read(ref cancelUpdateWorkerThread) == 1)
                    return; // The job is to be cancelled

				if (This.IsUpdatable())
				{
					this.WriteToLog("Thread check point 1: IsUpdatable = true", true);

					int interval = AutoUpdateInterval;
					
					// Check-on-close waits with MaxValue until forced; other modes start with
					// MinValue, so the first wait ends after 500 ms unless an interval and a
					// stored schedule give a later time.
					if (CheckUpdatesOnClose)
						this.nextUpdateTime = DateTime.MaxValue;
					else
                        this.nextUpdateTime = DateTime.MinValue;

                    // With an interval, the time persisted by the last run is used. For example,
                    // with 60 minutes and a stored time 20 minutes ahead, the first check happens
                    // in 20 minutes; with no stored time it happens at once.
                    if ((interval > 0) && (interval < int.MaxValue))
						this.nextUpdateTime = this.GetNextCheckUpdatesTime();

					this.WriteToLog(
                        string.Format("Thread check point 2: NextUpdateTime = {0}", this.nextUpdateTime),
                        true);

                    while (this.WaitFor())
					{
                        if (Interlocked.Read(ref cancelUpdateWorkerThread) == 1)
							break; // The job is to be cancelled

                        // Marked on every pass, even when the check is then skipped, so close-time
                        // logic does not force another one.
                        Interlocked.Exchange(ref updatesCheckedOnce, 1);

						bool autoUpdateEnabled = This.IsAutoUpdateEnabled();
                        // No check runs while an install is in progress or updates are blocked;
                        // the pass still reschedules below.
                        bool canCheckUpdates = (Interlocked.Read(ref installingUpdate) == 0) &&
                                                    (Interlocked.Read(ref updatesBlocked) == 0);

						this.WriteToLog(
							string.Format(
							    "Thread check point 3: AutoUpdateEnabled = {0}, IsInstallingUpdate = {1}, ConnectionsCount = {2}",
							    autoUpdateEnabled,
							    installingUpdate,
                                ConnectionsCount),
							true);

						if (autoUpdateEnabled && canCheckUpdates)
						{
							// In check-on-start mode a check runs only while a client is
							// connected; other modes check regardless of connections.
							if ((ConnectionsCount > 0) || (UpdateMode != UpdateModes.OnStart))
							{
								// A future remind-later time skips this pass and jumps straight to
								// the next wait, leaving nextUpdateTime at the remind-later time
								// instead of rescheduling.
								if (this.CheckUpdatesScheduled(ref nextUpdateTime))
									continue;

								this.WriteToLog(
                                    string.Format("Thread check point 4: NextUpdateTime = {0}", this.nextUpdateTime),
                                    true);

                                Interlocked.Exchange(ref workerBusy, 1);
								try
								{
                                    // Custom OnBeforeCheckForUpdates handling
                                    bool installUrlChanged = false;
                                    string tempUrl = this.useCustomInstallationUrl ? this.rootUpdateUrl : this.InstallationUrl;
                                    // A fresh list each round; the fallback loop consumes it from
                                    // the front.
                                    List<string> tempAdditionalInstallationUrls = this.AdditionalInstallationUrls;

                                    BeforeCheckForUpdatesEventArgs e = new BeforeCheckForUpdatesEventArgs(tempUrl, tempAdditionalInstallationUrls, installUrlChanged);
                                    // The before-hook runs on the UI thread and returns a boxed
                                    // bool; false skips the whole check, but the no-new-version
                                    // popup below can still fire.
                                    if ((bool)this.appForm.Invoke(new DoBeforeCheckForUpdatesFn(DoBeforeCheckForUpdates), new object[] { e }))
                                    {
                                        tempUrl = e.Url;
                                        installUrlChanged = e.InstallUrlChanged;
                                        if (installUrlChanged)
                                        {
                                            // Do not allow future overriding through settings
                                            this.useCustomInstallationUrl = true;
                                            this.rootUpdateUrl = tempUrl;
                                        }

                                        // Invoke the DoOnCheckUpdatesStart in main thread
                                        this.appForm.Invoke(new DoOnCheckUpdatesStartFn(this.DoOnCheckUpdatesStart));
                                        this.WriteToLog(string.Format("Thread check point 5: RootUpdateUrl = {0}", tempUrl), true);

                                        bool checkSucceeded = false;
                                        string additionalURL = string.Empty;
                                        string updateUrl = string.Empty;
                                        CTVersionInfo updateVersion;
                                        // The first pass queries the main URL; on failure the
                                        // first additional URL is picked, and the next pass
                                        // removes it from the list and queries it. With the main
                                        // URL and A and B failing: A is tried with B left, then B
                                        // with nothing left, and B's failure reports the end and
                                        // rethrows. Success at any point ends the loop.
                                        do
                                        {
                                            checkSucceeded = false;
                                            updateVersion = CTVersionInfo.Empty;


                                            try
                                            {
                                                if (string.IsNullOrEmpty(additionalURL))
                                                {
                                                    // Read versions URL using the main URL
                                                    if (this.useCustomInstallationUrl)
                                                    {
                                                        updateUrl = this.proxy != null
                                                            ? This.CheckForUpdates(this.rootUpdateUrl, this.proxy, out updateVersion)
                                                            : This.CheckForUpdates(this.rootUpdateUrl, out updateVersion);
                                                    }
                                                    else
                                                    {
                                                        updateUrl = this.proxy != null
                                                            ? This.CheckForUpdates(this.proxy, out updateVersion)
                                                            : This.CheckForUpdates(out updateVersion);
                                                    }
                                                }
                                                else
                                                {
                                                    tempAdditionalInstallationUrls.RemoveAt(0);
                                                    // Read versions URL using additional URL
                                                    updateUrl = this.proxy != null
                                                        ? This.CheckForUpdates(additionalURL, this.proxy, out updateVersion)
                                                        : This.CheckForUpdates(additionalURL, out updateVersion);
                                                }
                                                checkSucceeded = true;
                                            }
                                            catch (Exception)
                                            {
                                                if (tempAdditionalInstallationUrls.Count > 0)
                                                {
                                                    additionalURL = tempAdditionalInstallationUrls[0];
                                                    // ignore then use additional ones
                                                }
                                                else
                                                {
                                                    // With no fallback left, the failure is reported to
                                                    // the UI before the exception goes to the outer
                                                    // handler, which stops the worker.
                                                    this.appForm.Invoke(new DoOnCheckUpdatesEndFn(DoOnCheckUpdatesEnd), new object[] { false, false });
                                                    throw;
                                                }
                                            }
                                        }
                                        while ((!checkSucceeded) && tempAdditionalInstallationUrls.Count > 0);

                                        // When an additional URL answered, the returned download
                                        // URL is rebuilt on that mirror: its last three path
                                        // segments are appended to the additional URL after
                                        // trailing separators are stripped. Returned segments
                                        // ending in app, 1.2 and setup.exe, with a mirror URL
                                        // ending in a slash, give the mirror URL plus
                                        // "/app/1.2/setup.exe". An additional URL that is not http
                                        // or https is joined with backslashes.
                                        if (!string.IsNullOrEmpty(additionalURL) && !string.IsNullOrEmpty(updateUrl) && checkSucceeded)
                                        {
                                            string[] parsedUrl = updateUrl.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                                            if (parsedUrl.Length > 3)
                                            {
                                                updateUrl = additionalURL;
                                                while (updateUrl.Length > 0 && updateUrl[updateUrl.Length - 1] == '\\')
                                                    updateUrl = updateUrl.Substring(0, updateUrl.Length - 1);
                                                while (updateUrl.Length > 0 && updateUrl[updateUrl.Length - 1] == '/')
                                                    updateUrl = updateUrl.Substring(0, updateUrl.Length - 1);

                                                bool isUrl = updateUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                                                             updateUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase);

                                                for (int i = 3; i >= 1; i--)
                                                {
                                                    updateUrl += isUrl ? "/" : "\\";
                                                    updateUrl += parsedUrl[parsedUrl.Length - i];
                                                }
                                            }
                                        }

                                        this.WriteToLog(
                                            string.Format("Thread check point 6: NewVersionUpdateUrl = {0}, NewVersion = {1}", updateUrl, updateVersion.Version),
                                            true);

                                        AfterCheckForUpdatesEventArgs e2 = new AfterCheckForUpdatesEventArgs(updateVersion.Version, updateUrl);

                                        // A cancel from the after-hook empties the URL, so no
                                        // update is offered for this round.
                                        if ((bool)this.appForm.Invoke(new DoAfterCheckForUpdatesFn(DoAfterCheckForUpdates), new object[] { e2 }))
                                            updateUrl = e2.NewVersionUpdateUrl;
                                        else
                                            updateUrl = string.Empty;

                                        if (!string.IsNullOrEmpty(updateUrl))
                                        {
                                            this.WriteToLog(
                                                string.Format("Thread check point 7: NewVersionUpdateUrl = {0}", updateUrl),
                                                true);

                                            // A version equal to the stored SkipVersion clears
                                            // NewVersion instead of announcing the update.
                                            if (!this.IsSkippedVersion(updateVersion.Version))
                                            {
                                                this.WriteToLog(
                                                    string.Format("Thread check point 8: NewVersionUpdateUrl = {0}, NewVersion = {1}", updateUrl, updateVersion.Version),
                                                    true);

                                                this.AppForm.Invoke(new UpdatesReadyFn(UpdatesReady), new object[] { updateUrl, updateVersion });
                                            }
                                            else
                                                this.NewVersion = CTVersionInfo.Empty;

                                        }

                                        // newVersionAvailable is true whenever a URL survived the
                                        // after-hook, even when the version was skipped.
                                        this.AppForm.Invoke(new DoOnCheckUpdatesEndFn(DoOnCheckUpdatesEnd), new object[] { true, !string.IsNullOrEmpty(updateUrl) });
                                    }

                                    // Still 1 only when UpdatesReady did not run, so the popup
                                    // follows a manual check that found nothing, found a skipped
                                    // version, or was cancelled by the before-hook.
                                    if (Interlocked.Read(ref notifyNoNewVersion) == 1)
                                        This.AppForm.Invoke(new DoNotifyNoNewVersionFn(NotifyNoNewVersion));

                                    this.WriteToLog("Thread check point 9: The end of checking thread.", true);
                                }
                                catch (ThreadAbortException)
                                {
                                    break;
                                }
								catch (Exception exc)
								{
                                    // Any failure, including all URLs failing, is reported and
                                    // also stops polling for the rest of the session by raising
                                    // the cancel flag.
                                    this.DoErrorAsync(exc, false);
                                    Interlocked.Exchange(ref cancelUpdateWorkerThread, 1);
                                    if (this.SysLogEnabled)
                                        this.WriteToSysLog(exc.Message, EventLogEntryType.Error);
                                }
								finally
								{
                                    // Cleared in every outcome so IsBusy does not stay true after
                                    // a failed check.
                                    Interlocked.Exchange(ref workerBusy, 0);
                                }
							}
						}

						// An interval reschedules the next check that many minutes ahead and
						// persists it, so 120 gives a check two hours later even across restarts.
						// Without an interval the worker waits until a check is forced.
						if ((interval > 0) && (interval < int.MaxValue))
						{
							this.nextUpdateTime = DateTime.Now.AddMinutes(interval);
							this.SetNextCheckUpdatesTime(this.nextUpdateTime);
						}
						else
							this.nextUpdateTime = DateTime.MaxValue;

						this.WriteToLog(
                            string.Format("Thread check point 10: NextUpdateTime = {0}", this.nextUpdateTime),
                            true);
					}
				}
			}
		}

		/// <summary>
		/// Reads DebugModeOn as a DWORD; any value above 0 turns debug mode on, and a missing key
		/// leaves the field unchanged.
		/// </summary>
		private void LoadOptions()
		{
			using (RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(this.productRegKey, false)) // readonly key request
			{
				if (baseKey != null)
				{
					debugModeOn = (((int)baseKey.GetValue("DebugModeOn", 0)) > 0);
				}
			}
		}

		/// <summary>
		/// Writes the debug flag back as 1 or 0, creating the key if needed.
		/// </summary>
		private void SaveOptions()
		{
			using (RegistryKey baseKey = Registry.CurrentUser.CreateSubKey(this.productRegKey))
			{
				if (baseKey != null)
				{
					baseKey.SetValue("DebugModeOn", (this.debugModeOn ? 1 : 0));
				}
			}
		}

		/// <summary>
		/// Hides the window and leaves the timing of the next notice to the form.
		/// </summary>
		private void RemindLater(object sender, EventArgs e)
		{
			try
			{
                this.HideUI(false, false);
				this.appForm.ScheduleNextNotification();
			}
			catch (Exception exc)
			{
				this.HandleException(exc, true);
			}
		}

		/// <summary>
		/// Hides the window and lets the form record the current version as skipped.
		/// </summary>
		private void SkipVersion(object sender, EventArgs e)
		{
			try
			{
				this.HideUI(false, false);
                this.appForm.SkipThisVersion();
			}
			catch (Exception exc)
			{
				this.HandleException(exc, true);
			}
		}

		/// <summary>
		/// Exact, case-sensitive comparison with the stored SkipVersion; an empty or missing stored
		/// value never matches.
		/// </summary>
		private bool IsSkippedVersion(string version)
		{
            lock (this)
            {
                // Skip version feature
                using (RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(this.productRegKey, false)) // readonly key request
                {
                    if (baseKey != null)
                    {
                        string skippedVersion = (string)baseKey.GetValue("SkipVersion", string.Empty);
                        if (!string.IsNullOrEmpty(skippedVersion))
                        {
                            if (skippedVersion == version)
                                return true;
                        }
                    }
                }
            }
            return false;
		}

		/// <summary>
		/// Runs on the UI thread for each downloader progress message. The start and complete bits
		/// are split off, the remaining state picks the UI mode and the running-apps dialog action,
		/// and display texts are built. The custom action may then rewrite texts and values before
		/// the form's progress display is updated. Preparing exits early, and so does a repeated
		/// install completion.
		/// </summary>
		private void HandleDownloaderProgress(DownloaderStates state, string sourcePath,
                                              long maxValue, long currentValue,
                                              int maxInstallStage, int currentInstallStage,
                                              bool installPrerequisites)
		{
			// Cancel timer stopping
			if (this.cancelTimer != null)
				this.cancelTimer.Stop();

            try
            {
                bool isStartOperation = (state & DownloaderStates.STATE_START_OPERATION) > 0;
                bool isCompleteOperation = (state & DownloaderStates.STATE_COMPLETE_OPERATION) > 0;

                // After removing the two operation bits, state holds only the phase value compared
                // below.
                state &= ~DownloaderStates.STATE_START_OPERATION;
                state &= ~DownloaderStates.STATE_COMPLETE_OPERATION;

                // Waiting state processing
                if (state == DownloaderStates.STATE_WAITING_HOST)
                {
                    // show dialog
                    if (isStartOperation)
                    {
                        Interlocked.Exchange(ref waitingHostWarningWasShown, 1);
                        this.SetUIState(UIModes.CheckingRunningHosts);
                        this.ShowRunningApplicationsWarning(sourcePath);
                    }
                    // hide dialog
                    else
                        if (isCompleteOperation)
                        {
                            this.HideRunningApplicationsWarning(true);
                            if (ShowNotificationPopup || this.forceRunningHostsNotification)
                                PostMessage(this.MainWindowHandle,
                                    WM_SHOW_RUNNING_HOSTS_WARNING,
                                    IntPtr.Zero,
                                    IntPtr.Zero);
                        }
                        else
                            this.UpdateRunningApplicationsWarning(sourcePath);
                }
                else
                    if ((state == 0) || (state == DownloaderStates.STATE_COPYING))
                    {
                        if (isStartOperation && appForm.UIMode != UIModes.Downloading)
                            this.SetUIState(UIModes.Downloading);
                    }
                    else
                        if (state == DownloaderStates.STATE_INSTALLING || state == DownloaderStates.STATE_UNINSTALLING)
                        {
                            if (isStartOperation)
                            {
                                if (this.appForm.UIMode != UIModes.Installing)
                                    this.SetUIState(UIModes.Installing);
                                // Uninstall starting after the running-apps dialog was shown posts
                                // an installing popup with wParam 11.
                                if (state == DownloaderStates.STATE_UNINSTALLING &&
                                    Interlocked.Read(ref waitingHostWarningWasShown) == 1 && ShowNotificationPopup)
                                    PostMessage(this.MainWindowHandle,
                                        WM_SHOW_NOTIFICATION,
                                        (IntPtr)11,
                                        Marshal.StringToCoTaskMemUni(this.GetInstallingText()));
                            }
                        }
                        else
                            if (state == DownloaderStates.STATE_PREPARING)
                            {
                                // Preparing only changes the UI mode; no text, custom hook or
                                // progress update follows.
                                this.SetUIState(UIModes.PreparingInstallation);
                                return; // exit
                            }

                // prepate texts
                string updateText = string.Empty;
                string progressText = string.Empty;

                // Messages without a path reuse the path remembered from the last start operation.
                if (string.IsNullOrEmpty(sourcePath))
                    sourcePath = this.prevDownloaderSourcePath;

                switch (state)
                {
                    case DownloaderStates.STATE_COPYING:
                        // "$(Progress)" stays in the text as given; it is passed unchanged to the
                        // custom action and to UpdateInstallationProgress.
                        progressText = string.Format("Copying...$(Progress)\r\n{0}", Path.GetFileName(sourcePath));
                        break;
                    case DownloaderStates.STATE_DOWNLOADING:
                        progressText = string.Format("Downloading...$(Progress)\r\n{0}", Path.GetFileName(sourcePath));
                        break;
                    case DownloaderStates.STATE_READING:
                        progressText = string.Format("Reading...\r\n{0}", Path.GetFileName(sourcePath));
                        break;
                    case DownloaderStates.STATE_UNINSTALLING:
                        progressText = string.Format("Uninstalling...\r\n{0}", sourcePath);
                        break;
                    case DownloaderStates.STATE_INSTALLING:
                        progressText = string.Format("Installing...\r\n{0}", Path.GetFileName(sourcePath));
                        // Completion of the main package, not of a prerequisite. The first time it
                        // logs success, raises successfullyUpdated and may show the modal complete
                        // box; a repeated completion only hides the UI and returns before any text
                        // is shown.
                        if (isCompleteOperation && !installPrerequisites)
                        {
                            // The installation is complete (the exit this function).
                            if (Interlocked.Read(ref successfullyUpdated) == 1)
                            {
                                this.HideUI(false, false);
                                return;
                            }

                            if (this.SysLogEnabled)
                                this.WriteToSysLog("Update successfully completed.", EventLogEntryType.Information);
                            Interlocked.Exchange(ref successfullyUpdated, 1);

                            if (ShowUpdateCompleteMessageBox)
                            {
                                this.HideUI(false, false);
                                this.ShowUpdateCompleteMessage();
                            }
                        }
                        break;
                    case DownloaderStates.STATE_RUNING_HOST:
                            progressText = string.Format("Running...\r\n{0}", Path.GetFileName(sourcePath));
                        break;
                    case DownloaderStates.STATE_FINISHING:
                        // Clears the taskbar progress and the waiting-dialog flag. After a success
                        // the pending update is erased, and unless the complete box was shown, the
                        // message's sourcePath is stored as NewInstalledVersion;
                        // CheckForNewInstalledVersionFlag later compares it with Version.
                        progressText = "\r\nFinishing installation...";

                        appForm.UpdateTaskBarProgress(0, 0, TaskbarProgress.TaskbarStates.NoProgress);

                        // reset flag
                        Interlocked.Exchange(ref waitingHostWarningWasShown, 0);

                        if (Interlocked.Read(ref successfullyUpdated) == 1)
                        {
                            this.NewVersion = CTVersionInfo.Empty;
                            this.updateUrl = string.Empty;
                            this.updateScope = string.Empty;

                            if (!ShowUpdateCompleteMessageBox)
                            {
                                try
                                {
                                    using (RegistryKey baseKey = Registry.CurrentUser.CreateSubKey(this.ProductRegKey))
                                    {
                                        baseKey.SetValue("NewInstalledVersion", sourcePath);
                                    }
                                }
                                catch (Exception)
                                {
                                    // ignore
                                }
                            }
                        }
                        break;
                    case DownloaderStates.STATE_WAITING_HOST:
                        // Joins the semicolon-separated names as "A, B and C applications", or "A
                        // application" for one, into the please-close text.
                        string appList = string.Empty;
                        string[] appNames = sourcePath.Split(new[] { ';' });

                        for (int i = 0; i < appNames.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(appList))
                            {
                                if (i == appNames.Length - 1)
                                    appList += " and ";
                                else
                                    appList += ", ";
                            }
                            appList += appNames[i];
                        }

                        if (appNames.Length > 1)
                            appList += " applications";
                        else
                            appList += " application";

                        updateText = string.Format("Please close {0}.", appList);
                        progressText = "\r\nWaiting...";
                        break;
                }

                // Custom strings handling
                if (this.IsCASupported)
                {
                    Dictionary<string, object> bundleContext = new Dictionary<string, object>();
                    // Progress State
                    bundleContext["ProgressState"] = (int)state;

                    // Current UI State
                    bundleContext["UIState"] = (int)this.appForm.UIMode;

                    // Status text
                    bundleContext["Text"] = updateText;

                    // Progress text
                    bundleContext["ProgressText"] = progressText;

                    // Source path
                    bundleContext["Source"] = sourcePath;

                    // New version
                    bundleContext["NewVersion"] = this.NewVersion.Version;

                    // MaxValue
                    bundleContext["MaxValue"] = (maxValue > 0) ? maxValue : maxInstallStage;

                    // CurrentValue
                    bundleContext["Value"] = (maxValue > 0) ? currentValue : currentInstallStage;

                    // Prerequisites mode
                    bundleContext["IsPrerequisites"] = installPrerequisites;

                    // Progress period
                    bundleContext["IsStartOperation"] = isStartOperation;
                    bundleContext["IsCompleteOperation"] = isCompleteOperation;

                    // Restart running hosts
                    bundleContext["IsRestartRunningHosts"] = (Interlocked.Read(ref restartRunningHosts) > 0);

                    try
                    {
                        this.caWrapper.DoDownloaderProgress(bundleContext);
                    }
                    catch (Exception exc)
                    {
                        // Third-party code crashed
                        this.HandleException(OBDELIXUpdaterAppExternalException.Wrap(exc), true);
                    }

                    // Status text
                    if (!string.IsNullOrEmpty((string)bundleContext["Text"]))
                        updateText = (string)bundleContext["Text"];

                    // Progress text
                    if (!string.IsNullOrEmpty((string)bundleContext["ProgressText"]))
                        progressText = (string)bundleContext["ProgressText"];

                    // MaxValue
                    maxValue = (long)bundleContext["MaxValue"];

                    // CurrentValue
                    currentValue = (long)bundleContext["Value"];
                }

                // Filling progress data
                this.appForm.UpdateInstallationProgress(updateText,
                                                        progressText,
                                                        maxValue, currentValue,
                                                        maxInstallStage, currentInstallStage);

                // A start remembers the path, and a complete clears it, so the fallback above only
                // fills messages in the middle of an operation.
                if (isStartOperation)
                    this.prevDownloaderSourcePath = sourcePath;
                else
                    if (isCompleteOperation)
                        this.prevDownloaderSourcePath = string.Empty;
            }
            catch (Exception exc)
            {
                this.HandleException(OBDELIXUpdaterAppCriticalException.Wrap(exc), true);
            }
        }

		/// <summary>
		/// Progress from Windows Installer is forwarded only to the custom action; without one it
		/// is ignored.
		/// </summary>
		private void HandleMSIProgress(bool installMode, MSIProgressModes installProgressModes, string recordString, int progressTotal, int currentProgressPosition, int progressStep)
		{
			try
			{
				if (this.IsCASupported)
				{
					Dictionary<string, object> bundleContext = new Dictionary<string, object>();

					// installMode
					bundleContext["InstallMode"] = installMode;

					// Install progress mode
					bundleContext["InstallProgressModes"] = (int)installProgressModes;

					// Progress record string
					bundleContext["RecordString"] = recordString;

					// Progress total
					bundleContext["ProgressTotal"] = progressTotal;

					// Current progress position
					bundleContext["CurrentProgressPosition"] = currentProgressPosition;

					// Progress step
					bundleContext["ProgressStep"] = progressStep;

                    try
                    {
                        this.caWrapper.DoMSIProgress(bundleContext);
                    }
                    catch (Exception exc)
                    {
                        // Third-party code crashed
                        this.HandleException(OBDELIXUpdaterAppExternalException.Wrap(exc), true);
                    }
				}
			}
			catch (Exception exc)
			{
				this.HandleException(OBDELIXUpdaterAppCriticalException.Wrap(exc), true);
			}
		}

		/// <summary>
		/// The downloader reported a user cancel. It stops the kill timer, logs, tells clients with
		/// wParam 0 and notifies the custom action. The UI mode is left for HandleUpdateComplete to
		/// reset when the downloader disconnects.
		/// </summary>
		private void HandleDownloaderUserCancel()
		{
			if (this.cancelTimer != null)
				this.cancelTimer.Stop();

            if (this.SysLogEnabled)
                this.WriteToSysLog("Update cancelled.", EventLogEntryType.Information);

            this.SendRequestUpdaterCancelMessage(IntPtr.Zero, IntPtr.Zero);

            if (this.IsCASupported)
            {
                try
                {
                    this.caWrapper.DoUpdaterInstallationCancelled();
                }
                catch (Exception exc)
                {
                    // Third-party code crashed
                    this.HandleException(OBDELIXUpdaterAppExternalException.Wrap(exc), true);
                }
            }
		}

        /// <summary>
        /// Logs the failure with or without the log folder, switches the UI to available while an
        /// install flag is set and to check-updates otherwise, and posts an error popup. A non-zero
        /// code wins over the text, so code 5 shows "Installation failed. Error 5". Text is cut to
        /// 64 characters, and an empty text falls back to a generic message.
        /// </summary>
        private void HandleDownloaderError(string errorText, uint errorCode, bool resetUI)
		{
            if (this.cancelTimer != null)
                this.cancelTimer.Stop();

			if (this.SysLogEnabled)
			{
				if (!string.IsNullOrEmpty(errorText))
				{
					// A trailing period is added so the text reads as a sentence before "See log
					// files".
					if (!errorText.EndsWith(@"."))
                        errorText += @".";

                    if (this.LogEnabled)
                        this.WriteToSysLog(
                            string.Format("Update failed. {0} See log files for more details: {1}", errorText, Path.GetDirectoryName(this.LogFilePath)),
                            EventLogEntryType.Error);
                    else
                        this.WriteToSysLog(
                            string.Format("Update failed. {0}", errorCode),
                            EventLogEntryType.Error);
				}
				else
					if (this.LogEnabled)
						this.WriteToSysLog(
							string.Format("Update failed. MSI Error {0}. See log files for more details: {1}", errorCode, Path.GetDirectoryName(this.LogFilePath)),
							EventLogEntryType.Error);
					else
						this.WriteToSysLog(
							string.Format("Update failed. MSI Error {0}", errorCode),
							EventLogEntryType.Error);
			}

            if (Interlocked.Read(ref installingUpdate) == 1)
                this.SetUIState(UIModes.UpdatesAvailable);
            else
                this.SetUIState(UIModes.CheckUpdates);

            if (ShowNotificationPopup)
            {
                string msg = string.Empty;
                if (errorCode != 0)
                    msg = string.Format("Installation failed. Error {0}", errorCode);
                else
                    msg = errorText;

                if (msg.Length > 64)
                    msg = msg.Substring(0, 64);

                if (string.IsNullOrEmpty(msg))
                    msg = "Installation failed. Unknown error.";

                PostMessage(this.MainWindowHandle,
                    WM_SHOW_NOTIFICATION,
                    (IntPtr)1,
                    Marshal.StringToCoTaskMemUni(msg));
            }

            this.SendRequestUpdaterCancelMessage((IntPtr)1, IntPtr.Zero);
        }

        /// <summary>
        /// Makes the form visible, optionally repositions it, and optionally forces it to the
        /// foreground; nothing happens when the form is gone.
        /// </summary>
        private void ShowUI(bool updatePosition, bool bringToFront)
        {
            if (this.appForm != null)
            {
                appForm.UIVisible = true;

                if (updatePosition)
                    appForm.SetWindowPosition();

                if (bringToFront)
                    // for some reason TopMost property does not work
                    // so we have to set current window in foreground explicitly
                    SetForegroundWindow(appForm.Handle);
            }
        }

		/// <summary>
		/// Hides or minimizes the main form and any custom UI form, but only those currently
		/// visible. With saveState true it records that something was hidden, so closing the
		/// running-apps warning shows the UI again.
		/// </summary>
		private void HideUI(bool minimize, bool saveState)
		{
			if (appForm.Visible)
			{
				if (minimize)
                    appForm.WindowState = FormWindowState.Minimized;
				else
				{
                    SetForegroundWindow(this.appForm.Handle);
                    appForm.Visible = false;
				}
				if (saveState)
					Interlocked.Exchange(ref showUIAfterWaitingForRunningHosts, 1);
            }

            if (appForm.CustomUIForm != null && appForm.CustomUIForm.Visible)
            {
                if (minimize)
                    appForm.CustomUIForm.WindowState = FormWindowState.Minimized;
                else
                {
                    appForm.CustomUIForm.Visible = false;
                }
                if (saveState)
                    Interlocked.Exchange(ref showUIAfterWaitingForRunningHosts, 1);
            }
        }

        /// <summary>
        /// Forwards to the form when it exists; after the form closes, state changes are dropped.
        /// </summary>
        private void SetUIState(UIModes state)
        {
            if (this.appForm != null)
                this.appForm.SetUIState(state);
        }

        /// <summary>
        /// Returns Unknown once the form is gone, so callers comparing against CheckUpdates then
        /// see no match.
        /// </summary>
        private UIModes GetUIState()
        {
            if (this.appForm != null)
                return this.appForm.UIMode;
            return UIModes.Unknown;
        }

        /// <summary>
        /// Picks the Yes/No/Cancel text only when hosts would not restart elevated, then fills in
        /// the list and plural suffix. "A;B" gives "A", a line break with "- ", then "B", and the
        /// suffix "s".
        /// </summary>
        private string GetRunningApplicationsWarning(string runningApps, MessageBoxButtons dialogButtons)
        {
            string tempText;
            string s = "s";
            string list = string.Empty;

            if (dialogButtons == MessageBoxButtons.YesNoCancel &&
                !(HostsWillRestartElevated))
                tempText = this.RunningApplicationsWarningText_Default;
            else
                tempText = this.RunningApplicationsWarningText_Case1;

            string[] appNames = runningApps.Split(new[] { ';' });
            if (appNames.Length == 1)
                s = string.Empty;

            for (int i = 0; i < appNames.Length; i++)
            {
                if (!string.IsNullOrEmpty(list))
                    list += "\r\n- ";

                list += appNames[i];
            }
            return string.Format(tempText, list, s);
        }

        /// <summary>
        /// Only the plural suffix changes; one name gives an empty suffix.
        /// </summary>
        private string GetRunningApplicationsCheckBoxText(string runningApps)
        {
            string s = "s";

            string text = this.RunningApplicationsWarningCheckBoxText;

            string[] appNames = runningApps.Split(new[] { ';' });
            if (appNames.Length == 1)
                s = string.Empty;

            return string.Format(text, s);
        }

        private string GetUpdateCompleteText()
        {
            return this.UpdateCompleteText.Replace(@"$(ProductName)", this.ProductName).Replace(@"$(NewVersion)", this.NewVersion.Version);
        }

        /// <summary>
        /// Maps WinForms icons to the message box's own set. Because Error, Warning and Information
        /// share values with Hand, Exclamation and Asterisk, those also map. Anything else, such as
        /// None, gives no icon.
        /// </summary>
        private MessageBoxExIcon ToMessageBoxExIcon(MessageBoxIcon msgBoxIcon)
        {
            switch (msgBoxIcon)
            {
                case MessageBoxIcon.Hand:
                    return MessageBoxExIcon.Error;

                case MessageBoxIcon.Exclamation:
                    return MessageBoxExIcon.Exclamation;

                case MessageBoxIcon.Asterisk:
                    return MessageBoxExIcon.Information;

                case MessageBoxIcon.Question:
                    return MessageBoxExIcon.Question;

                default:
                    break;
            }
            return MessageBoxExIcon.None;
        }

        /// <summary>
        /// Silent mode answers "don't restart" with no dialog. Otherwise defaults are built, the
        /// custom action may change them, supply its own form or mark the warning handled, and the
        /// built-in non-modal box is shown only when nothing handled it, warnings are enabled and
        /// no box is open. Whichever dialog exists is then brought to the front.
        /// </summary>
        internal void ShowRunningApplicationsWarning(string runningApps)
        {
            // Custom running applications warning
            if (this.SilentMode)
                this.DontRestartRunningHosts(this, EventArgs.Empty);
            else
                {
                    bool handled = false;
                    bool usesDefaultIcon = true;
                    string captionValue = this.ProductName;
                    // A clone, so the custom action or the message box can own and dispose the
                    // icon without touching the form's icon.
                    Icon appIcon = (Icon)appForm.Icon.Clone();
                    string msgBoxText = this.GetRunningApplicationsWarning(runningApps, ShowRunningAppDialogButtons);
                    string checkBoxText = GetRunningApplicationsCheckBoxText(runningApps);

                    FormStartPosition startPosition = FormStartPosition.CenterScreen;
                    MessageBoxIcon msgBoxIcon = MessageBoxIcon.Exclamation;
                    Font msgBoxFont = SystemFonts.MessageBoxFont;
                    MessageBoxButtons msgBoxButtons = ShowRunningAppDialogButtons;
                    string okButtonText = "OK";
                    string cancelButtonText = "Cancel";
                    string yesButtonText = "Yes";
                    string noButtonText = "No";
                    string abortButtonText = "Abort";
                    string retryButtonText = "Retry";
                    string ignoreButtonText = "Ignore";
                    IntPtr msgBoxHandle = IntPtr.Zero;

                    // Cleared before hiding so only this dialog's HideUI call decides whether the
                    // UI comes back afterwards.
                    Interlocked.Exchange(ref showUIAfterWaitingForRunningHosts, 0);

                    // With elevated restarts, Yes/No/Cancel becomes OK/Cancel, since the restart
                    // question cannot be offered.
                    if (msgBoxButtons == MessageBoxButtons.YesNoCancel &&
                        (HostsWillRestartElevated))
                        msgBoxButtons = MessageBoxButtons.OKCancel;

                    if (this.IsCASupported)
                    {
                        Dictionary<string, object> bundleContext = new Dictionary<string, object>();

                        // Running applications names
                        bundleContext["RunningApplications"] = runningApps;
                        bundleContext["ShowMsgBoxIcon"] = usesDefaultIcon;
                        bundleContext["Caption"] = captionValue;
                        bundleContext["AppIcon"] = appIcon;
                        bundleContext["MsgBoxText"] = msgBoxText;
                        bundleContext["StartPosition"] = startPosition;
                        bundleContext["MsgBoxIcon"] = msgBoxIcon;
                        bundleContext["MsgBoxFont"] = msgBoxFont;
                        bundleContext["MsgBoxForm"] = this.runningAppMsgBoxForm;
                        bundleContext["ParentWindowHandle"] = this.ParentWindowHandle;
                        bundleContext["MsgBoxButtons"] = msgBoxButtons;
                        bundleContext["OkButtonText"] = okButtonText;
                        bundleContext["CancelButtonText"] = cancelButtonText;
                        bundleContext["YesButtonText"] = yesButtonText;
                        bundleContext["NoButtonText"] = noButtonText;
                        bundleContext["AbortButtonText"] = abortButtonText;
                        bundleContext["RetryButtonText"] = retryButtonText;
                        bundleContext["IgnoreButtonText"] = ignoreButtonText;
                        bundleContext["AllowRunningHostsNotification"] = this.forceRunningHostsNotification;
                        bundleContext["CheckBoxText"] = checkBoxText;
                        bundleContext["Handled"] = handled;

                        try
                        {
                            this.caWrapper.DoShowRunningApplicationsWarning(bundleContext);
                        }
                        catch (Exception exc)
                        {
                            // Third-party code crashed
                            this.HandleException(OBDELIXUpdaterAppExternalException.Wrap(exc), true);
                        }

                        // Using calculated values
                        usesDefaultIcon = (bool)bundleContext["ShowMsgBoxIcon"];
                        captionValue = (string)bundleContext["Caption"];
                        appIcon = bundleContext["AppIcon"] as Icon;
                        startPosition = (FormStartPosition)bundleContext["StartPosition"];
                        msgBoxIcon = (MessageBoxIcon)bundleContext["MsgBoxIcon"];
                        msgBoxFont = bundleContext["MsgBoxFont"] as Font;
                        this.runningAppMsgBoxForm = (Form)bundleContext["MsgBoxForm"];
                        msgBoxButtons = (MessageBoxButtons)bundleContext["MsgBoxButtons"];
                        okButtonText = (string)bundleContext["OkButtonText"];
                        cancelButtonText = (string)bundleContext["CancelButtonText"];
                        yesButtonText = (string)bundleContext["YesButtonText"];
                        noButtonText = (string)bundleContext["NoButtonText"];
                        abortButtonText = (string)bundleContext["AbortButtonText"];
                        retryButtonText = (string)bundleContext["RetryButtonText"];
                        ignoreButtonText = (string)bundleContext["IgnoreButtonText"];
                        this.forceRunningHostsNotification = (bool)bundleContext["AllowRunningHostsNotification"];

                        // Applied again because the custom action may have switched the buttons
                        // back to Yes/No/Cancel.
                        if (msgBoxButtons == MessageBoxButtons.YesNoCancel &&
                            (HostsWillRestartElevated))
                            msgBoxButtons = MessageBoxButtons.OKCancel;

                        // Keep custom text if it was changed
                        if (msgBoxText != (string)bundleContext["MsgBoxText"])
                        {
                            msgBoxText = (string)bundleContext["MsgBoxText"];
                            if (!string.IsNullOrEmpty(msgBoxText))
                            {
                                if (msgBoxButtons == MessageBoxButtons.YesNoCancel)
                                    this.RunningApplicationsWarningText_Default = msgBoxText;
                                else
                                    this.RunningApplicationsWarningText_Case1 = msgBoxText;
                            }
                        }

                        // Keep custom check box text if it was changed
                        if (checkBoxText != (string)bundleContext["CheckBoxText"])
                        {
                            checkBoxText = (string)bundleContext["CheckBoxText"];
                            if (!string.IsNullOrEmpty(checkBoxText))
                                this.RunningApplicationsWarningCheckBoxText = checkBoxText;
                        }

                        handled = (bool)bundleContext["Handled"];
                        // A custom dialog form is brought forward below, and its FormClosed
                        // handler clears the stored reference.
                        if (this.runningAppMsgBoxForm != null)
                        {
                            msgBoxHandle = this.runningAppMsgBoxForm.Handle;
                            this.runningAppMsgBoxForm.FormClosed += runningAppMsgBoxForm_FormClosed;
                        }
                    }

                    // HideUI saves state so closing the warning later restores the window.
                    if (!handled && ShowRunningApplicationWarning && this.runningHostsMsgBox == null)
                    {
                        // Execute the MessageBox
                        this.HideUI(false, true);

                        // Named by product code so HideRunningApplicationsWarning can delete the
                        // same box by name.
                        this.runningHostsMsgBox = MessageBoxExManager.CreateMessageBox("RunningHostsMessageBox:" + this.ProductCode);
                        this.runningHostsMsgBox.VisualStudioStyle = false;
                        this.runningHostsMsgBox.Caption = captionValue;
                        this.runningHostsMsgBox.AppIcon = (appIcon == null) ? (Icon)appForm.Icon.Clone() : appIcon;
                        this.runningHostsMsgBox.Text = string.IsNullOrEmpty(msgBoxText) ? this.GetRunningApplicationsWarning(runningApps, ShowRunningAppDialogButtons) : msgBoxText;
                        this.runningHostsMsgBox.StartPosition = startPosition;
                        this.runningHostsMsgBox.MainWindowHandle = this.MainWindowHandle;
                        // The default exclamation icon is replaced by a custom dialog icon when
                        // one is configured.
                        if (msgBoxIcon == MessageBoxIcon.Exclamation &&
                            RunningAppsDialogIcon != null)
                            this.runningHostsMsgBox.CustomIcon = RunningAppsDialogIcon;
                        else
                            this.runningHostsMsgBox.Icon = this.ToMessageBoxExIcon(msgBoxIcon);
                        this.runningHostsMsgBox.Font = (msgBoxFont == null) ? SystemFonts.MessageBoxFont : msgBoxFont;
                        this.runningHostsMsgBox.ShowAppIcon = usesDefaultIcon;

                        this.runningHostsMsgBox.OnClosed += new MessageBoxClosedEventHandler(runningHostsMsgBox_OnClosed);

                        // OK, AbortRetryIgnore and RetryCancel all become a single OK button with
                        // a save-response check box; ticking it means restart the hosts. OKCancel
                        // adds Cancel. YesNo gives two buttons, and every other value gives Yes,
                        // No and Cancel.
                        switch (msgBoxButtons)
                        {
                            case MessageBoxButtons.OK:
                            case MessageBoxButtons.AbortRetryIgnore:
                            case MessageBoxButtons.RetryCancel:
                                var button1 = new MessageBoxExButton();
                                button1.Text = okButtonText;
                                button1.Value = "OK";
                                button1.IsDefaultButton = true;

                                this.runningHostsMsgBox.AddButton(button1);

                                runningHostsMsgBox.AllowSaveResponse = !this.HostsWillRestartElevated;
                                runningHostsMsgBox.UseSavedResponse = false;
                                runningHostsMsgBox.SaveResponseText = string.IsNullOrEmpty(checkBoxText) ? this.GetRunningApplicationsCheckBoxText(runningApps) : checkBoxText;

                                break;
                            case MessageBoxButtons.OKCancel:
                                var okButton = new MessageBoxExButton();
                                okButton.Text = okButtonText;
                                okButton.Value = "OK";
                                okButton.IsDefaultButton = true;

                                var cancelButton = new MessageBoxExButton();
                                cancelButton.Text = cancelButtonText;
                                cancelButton.Value = "Cancel";
                                cancelButton.IsCancelButton = false;

                                this.runningHostsMsgBox.AddButton(okButton);
                                this.runningHostsMsgBox.AddButton(cancelButton);

                                runningHostsMsgBox.AllowSaveResponse = !this.HostsWillRestartElevated;
                                runningHostsMsgBox.UseSavedResponse = false;
                                runningHostsMsgBox.SaveResponseText = string.IsNullOrEmpty(checkBoxText) ? this.GetRunningApplicationsCheckBoxText(runningApps) : checkBoxText;

                                break;
                            case MessageBoxButtons.YesNo:
                                var yesButton1 = new MessageBoxExButton();
                                yesButton1.Text = yesButtonText;
                                yesButton1.Value = "Yes";
                                yesButton1.IsDefaultButton = true;

                                var noButton1 = new MessageBoxExButton();
                                noButton1.Text = noButtonText;
                                noButton1.Value = "No";

                                this.runningHostsMsgBox.AddButton(yesButton1);
                                this.runningHostsMsgBox.AddButton(noButton1);

                                break;
                            default:
                                var yesButton2 = new MessageBoxExButton();
                                yesButton2.Text = yesButtonText;
                                yesButton2.Value = "Yes";
                                yesButton2.IsDefaultButton = true;

                                var noButton2 = new MessageBoxExButton();
                                noButton2.Text = noButtonText;
                                noButton2.Value = "No";

                                var cancelButton2 = new MessageBoxExButton();
                                cancelButton2.Text = cancelButtonText;
                                cancelButton2.Value = "Cancel";
                                cancelButton2.IsCancelButton = false;

                                this.runningHostsMsgBox.AddButton(yesButton2);
                                this.runningHostsMsgBox.AddButton(noButton2);
                                this.runningHostsMsgBox.AddButton(cancelButton2);

                                break;
                        }

                        // Shown non-modally, and the native form is recorded so
                        // IsRunningAppMsgBoxVisible sees it.
                        this.runningHostsMsgBox.Show(this.ParentWindowHandle, false);
                        this.runningAppMsgBoxForm = this.runningHostsMsgBox.NativeForm;
                        if (msgBoxHandle == IntPtr.Zero)
                            msgBoxHandle = this.runningHostsMsgBox.NativeForm.Handle;
                    }

                    if (msgBoxHandle != IntPtr.Zero)
                    {
                        SetForegroundWindow(msgBoxHandle);
                    }
                }
        }

        /// <summary>
        /// Shows the modal update-complete box unless in silent mode or the setting is off. The
        /// finally block deletes the named box and clears both references even if showing failed.
        /// </summary>
        private void ShowUpdateCompleteMessage()
        {
            if (this.SilentMode)
                return;

            int resultCode = 0;
            bool usesDefaultIcon = true;
            string captionValue = this.ProductName;
            Icon appIcon = (Icon)appForm.Icon.Clone();

            FormStartPosition startPosition = FormStartPosition.CenterScreen;
            MessageBoxIcon msgBoxIcon = MessageBoxIcon.Asterisk;
            Font msgBoxFont = SystemFonts.MessageBoxFont;
            string okButtonText = "OK";

            if (resultCode == 0 && ShowUpdateCompleteMessageBox)
            {
                try
                {
                    this.updateCompleteMsgBox = MessageBoxExManager.CreateMessageBox("UpdateCompleteMessageBox:" + this.ProductCode);
                    this.updateCompleteMsgBox.VisualStudioStyle = false;
                    this.updateCompleteMsgBox.Caption = captionValue;
                    this.updateCompleteMsgBox.AppIcon = (appIcon == null) ? (Icon)appForm.Icon.Clone() : appIcon;
                    this.updateCompleteMsgBox.Text = this.GetUpdateCompleteText();
                    this.updateCompleteMsgBox.StartPosition = startPosition;
                    this.updateCompleteMsgBox.MainWindowHandle = this.MainWindowHandle;
                    if (msgBoxIcon == MessageBoxIcon.Asterisk &&
                        UpdateCompleteDialogIcon != null)
                        this.updateCompleteMsgBox.CustomIcon = UpdateCompleteDialogIcon;
                    else
                        this.updateCompleteMsgBox.Icon = this.ToMessageBoxExIcon(msgBoxIcon);
                    this.updateCompleteMsgBox.Font = (msgBoxFont == null) ? SystemFonts.MessageBoxFont : msgBoxFont;
                    this.updateCompleteMsgBox.ShowAppIcon = usesDefaultIcon;

                    var yesButton = new MessageBoxExButton();
                    yesButton.Text = okButtonText;
                    yesButton.Value = "OK";
                    yesButton.IsDefaultButton = true;

                    this.updateCompleteMsgBox.AddButton(yesButton);

                    // Recorded before the blocking Show, so IsRunningAppMsgBoxVisible reports the
                    // box while it is open.
                    this.updateCompleteMsgBoxForm = this.updateCompleteMsgBox.NativeForm;
                    this.updateCompleteMsgBox.Show(this.ParentWindowHandle, true);
                }
                finally
                {
                    if (this.updateCompleteMsgBox != null)
                    {
                        this.updateCompleteMsgBoxForm = null;
                        try
                        {
                            MessageBoxExManager.DeleteMessageBox("UpdateCompleteMessageBox:" + this.ProductCode);
                        }
                        catch (Exception)
                        { }
                        this.updateCompleteMsgBox = null;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the reference when a custom dialog form closes, so visibility checks no longer
        /// see it.
        /// </summary>
        private void runningAppMsgBoxForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.runningAppMsgBoxForm = null;
        }

        /// <summary>
        /// Only a user-initiated close counts as an answer; closes done by code, such as the
        /// deletion in HideRunningApplicationsWarning, change nothing. Yes restarts hosts, No does
        /// not, OK follows the save-response check box, and Cancel cancels the install.
        /// </summary>
        private void runningHostsMsgBox_OnClosed(object sender, string result, CloseReason reason)
        {
            if (reason == CloseReason.UserClosing)
            {
                if (result == "Yes")
                {
                    this.runningAppMsgBoxForm = null;
                    this.RestartRunningHosts(this, EventArgs.Empty);
                }
                else
                {
                    if (result == "No")
                    {
                        this.runningAppMsgBoxForm = null;
                        this.DontRestartRunningHosts(this, EventArgs.Empty);
                    }
                    else
                    {

                        if (result == "OK")
                        {
                            this.runningAppMsgBoxForm = null;
                            var runningHostsMsgBox = sender as MessageBoxEx;
                            // The check box counts only when save-response was allowed, which is
                            // false when hosts would restart elevated.
                            if (runningHostsMsgBox != null && runningHostsMsgBox.AllowSaveResponse && runningHostsMsgBox.SaveResponse)
                                this.RestartRunningHosts(this, EventArgs.Empty);
                            else
                                this.DontRestartRunningHosts(this, EventArgs.Empty);
                        }
                        else
                        {
                            if (result == "Cancel")
                            {
                                this.runningAppMsgBoxForm = null;
                                this.CancelDownload(this, EventArgs.Empty);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes the running-apps warning and shows the UI again when HideUI saved state. With
        /// hostExit true, which means the hosts closed on their own, a ticked check box on an OK or
        /// OK/Cancel dialog is taken as the restart choice during an install. Nothing happens while
        /// ShowRunningApplicationWarning is off, so a custom dialog form is then left open.
        /// </summary>
        private void HideRunningApplicationsWarning(bool hostExit)
        {
            if (ShowRunningApplicationWarning)
            {
                if (this.runningHostsMsgBox != null)
                {
                    if (hostExit)
                    {
                        if (ShowRunningAppDialogButtons == MessageBoxButtons.OKCancel ||
                            ShowRunningAppDialogButtons == MessageBoxButtons.OK)
                        {
                            if (this.runningHostsMsgBox.AllowSaveResponse && this.runningHostsMsgBox.SaveResponse && Interlocked.Read(ref installingUpdate) == 1)
                                Interlocked.Exchange(ref restartRunningHosts, 1);
                        }
                    }

                    try
                    {
                        MessageBoxExManager.DeleteMessageBox("RunningHostsMessageBox:" + this.ProductCode);
                    }
                    catch (Exception)
                    { }

                    if (Interlocked.Read(ref showUIAfterWaitingForRunningHosts) == 1)
                    {
                        Interlocked.Exchange(ref showUIAfterWaitingForRunningHosts, 0);
                        this.ShowUI(false, true);
                    }
                    this.runningHostsMsgBox = null;
                }
                else
                    if (this.runningAppMsgBoxForm != null)
                    {
                        this.runningAppMsgBoxForm.Close();

                        if (Interlocked.Read(ref showUIAfterWaitingForRunningHosts) == 1)
                        {
                            Interlocked.Exchange(ref showUIAfterWaitingForRunningHosts, 0);
                            this.ShowUI(false, true);
                        }
                    }
                this.runningAppMsgBoxForm = null;
            }
        }
        
        /// <summary>
        /// Replaces the dialog text only when the list of running applications changed, updates the
        /// check box text for OK-style dialogs, and repaints the native form.
        /// </summary>
        private void UpdateRunningApplicationsWarning(string runningApps)
        {
            if (ShowRunningApplicationWarning && this.runningHostsMsgBox != null)
            {
                string tempText = this.GetRunningApplicationsWarning(runningApps, ShowRunningAppDialogButtons);
                if (this.runningHostsMsgBox.Text != tempText)
                {
                    this.runningHostsMsgBox.Text = tempText;

                    if (ShowRunningAppDialogButtons == MessageBoxButtons.OKCancel || 
                        ShowRunningAppDialogButtons == MessageBoxButtons.OK)
                    {
                        if (this.runningHostsMsgBox.AllowSaveResponse)
                        {
                            string checkBoxText = GetRunningApplicationsCheckBoxText(runningApps);
                            this.runningHostsMsgBox.SaveResponseText = checkBoxText;
                        }
                    }
                }

                this.runningHostsMsgBox.NativeForm.Update();
            }
        }

        /// <summary>
        /// Registers a shutdown-block reason on Windows major version 6 and later. Text over 255
        /// characters is cut to 252 plus "...", exactly 255. An API failure is swallowed and leaves
        /// shutdownBlocked false; older systems set the flag without any call.
        /// </summary>
        private void StopShutdown(string message)
        {
            if (!this.shutdownBlocked)
            {
                try
                {
                    if (!string.IsNullOrEmpty(message) && Environment.OSVersion.Version.Major >= 6)
                    {
                        if (message.Length > 255)
                            message = message.Substring(0, 252) + "...";
                        if (!(Win32.ShutdownBlockReasonCreate(this.MainWindowHandle, message)))
                            throw new Win32Exception(Win32.GetLastError(), "ShutdownBlockReasonCreate failed.");
                    }
                    this.shutdownBlocked = true;
                }
                catch (Exception)
                { 
                    // pass
                }
            }
        }

        /// <summary>
        /// Removes the block reason on version 6 and later and clears the flag even when removal
        /// fails, so a later StopShutdown can register again.
        /// </summary>
        private void ResetShutdown()
        {
            if (this.shutdownBlocked)
            {
                try
                {
                    if (Environment.OSVersion.Version.Major >= 6 &&
                        !(Win32.ShutdownBlockReasonDestroy(this.MainWindowHandle)))
                        throw new Win32Exception(Win32.GetLastError(), "ShutdownBlockReasonDestroy failed.");
                }
                catch (Exception)
                {
                    // pass
                }
                finally
                {
                    this.shutdownBlocked = false;
                }
            }
        }

        /// <summary>
        /// Runs when the downloader detaches. It clears the install flag, then shows the disabled
        /// state after a success; otherwise it closes the warning and returns to available when an
        /// update is still pending, or to check-updates.
        /// </summary>
        private void HandleUpdateComplete()
        {
            if (this.cancelTimer != null)
                this.cancelTimer.Stop();

            Interlocked.Exchange(ref installingUpdate, 0);

            if (Interlocked.Read(ref successfullyUpdated) == 1)
                this.SetUIState(UIModes.DisabledUpdates);
            else
            {
                this.HideRunningApplicationsWarning(false);

                if (!string.IsNullOrEmpty(this.NewVersion.Version) && !string.IsNullOrEmpty(this.updateUrl))
                    this.SetUIState(UIModes.UpdatesAvailable);
                else
                    this.SetUIState(UIModes.CheckUpdates);
            }
        }

        /// <summary>
        /// Runs on the pipe thread, so every UI action goes through AppForm.Invoke. A Hashtable
        /// with an integer "Message" is dispatched by code; unknown codes and tables without
        /// "Message" go to the custom action. Raw byte arrays are wrapped for the custom action,
        /// and any other payload gets an empty Hashtable.
        /// </summary>
        private void UpdaterModule_OnDataReceived(object sender, OBDELIXUpdaterModuleDataReceivedEventArgs e)
        {
            if (e.RequestData is Hashtable)
            {
                Hashtable cmdData = (Hashtable)e.RequestData;
                if (cmdData.ContainsKey("Message")) // some .NET core message
                {
                    int message = (int)cmdData["Message"];
                    bool handled = true;
                    // Code 3, downloader connect: the connection is always registered. Only a
                    // connection naming this updater's pipe counts as our downloader: it gets the
                    // shutdown-block text, the pipe timer stops, the attached flag is set and
                    // shutdown is blocked. Any other connection gets false.
                    if (message == 3) // downloader connect
                    {
                        // Downloader process
                        string receivedGUID = (string)cmdData["Param1"];
                        long connectionGUID = (long)cmdData["Param2"];
                        int processId = (int)cmdData["Param3"];

                        this.RegisterConnection(connectionGUID, e.Pipe, processId);

                        if (receivedGUID == this.FullUpdaterPipeName)
                        {
                            // Downloader process attached the updater pipe.
                            if (this.SysLogEnabled)
                                this.WriteToSysLog("Update started.", EventLogEntryType.Information);

                            // Stop the pipe timer.
                            // Setup the flag.
                            string message2 = this.GetBlockShutdownMessage();
                            e.ResponseData = new object[] { true, message2 };

                            // The timer object is locked, the same object downloaderPipeTimer_Tick
                            // locks, so a tick and this stop do not interleave.
                            System.Windows.Forms.Timer timerStopper = downloaderPipeTimer;
                            lock (timerStopper)
                            {
                                if (this.downloaderPipeTimer != null)
                                    this.downloaderPipeTimer.Stop();
                            }

                            Interlocked.Exchange(ref downloaderPipeConnected, 1);

                            AppForm.Invoke(new StopShutdownFn(StopShutdown), new object[] { message2 });
                        }
                        else
                            e.ResponseData = false;
                    }
                    else
                        if (message == 4) // downloader disconnect
                        {
                            // Downloader process
                            string receivedGUID = (string)cmdData["Param1"];
                            long connectionGUID = (long)cmdData["Param2"];

                            try
                            {
                                if (receivedGUID == this.FullUpdaterPipeName)
                                {
                                    // Downloader process detached the updater pipe.
                                    PostMessage((IntPtr)AppForm.Invoke(new GetMainWindowHandleFn(GetMainWindowHandle)),
                                                WM_SCHEDULE_CHECKFORUPDATES, IntPtr.Zero, IntPtr.Zero);

                                    AppForm.Invoke(new HandleUpdateCompleteFn(HandleUpdateComplete));
                                    AppForm.Invoke(new ResetShutdownFn(ResetShutdown));

                                    e.ResponseData = true;
                                }
                                else
                                    e.ResponseData = false;
                            }
                            finally
                            {
                                this.UnregisterConnection(connectionGUID);
                            }
                        }
                        else
                            if (message == 5) // downloader progress
                            {
                                // Downloader process
                                DownloaderStates state = (DownloaderStates)((int)cmdData["Param1"]);
                                string sourcePath = (string)cmdData["Param2"];
                                long maxValue = (long)cmdData["Param3"];
                                long currentValue = (long)cmdData["Param4"];
                                int maxInstallStage = (int)cmdData["Param5"];
                                int currentInstallStage = (int)cmdData["Param6"];
                                bool isPrerequisites = (bool)cmdData["Param7"];

                                this.AppForm.Invoke(new HandleDownloaderProgressFn(HandleDownloaderProgress),
                                                    new object[] {
                                                        state,
                                                        sourcePath,
                                                        maxValue,
                                                        currentValue,
                                                        maxInstallStage,
                                                        currentInstallStage,
                                                        isPrerequisites});

                                e.ResponseData = new object[] {
                                                    (Interlocked.Read(ref cancelDownloadUpdate) == 0),
                                                    (Interlocked.Read(ref restartRunningHosts) > 0) };
                            }
                            else
                                if (message == 12) // MSI progress
                                {
                                    // Downloader process
                                    bool installMode = (bool)cmdData["Param1"];
                                    MSIProgressModes installProgressModes = (MSIProgressModes)((int)cmdData["Param2"]);
                                    string recordString = (string)cmdData["Param3"];
                                    int progressTotal = (int)cmdData["Param4"];
                                    int currentProgressPosition = (int)cmdData["Param5"];
                                    int progressStep = (int)cmdData["Param6"];

                                    this.AppForm.Invoke(new HandleMSIProgressFn(HandleMSIProgress),
                                                        new object[] {
                                                            installMode,
                                                            installProgressModes,
                                                            recordString,
                                                            progressTotal,
                                                            currentProgressPosition,
                                                            progressStep});
                                    e.ResponseData = true;
                                }
                                else
                                    if (message == 6) // business exception
                                    {
                                        // Downloader process
                                        uint errorCode = (uint)((int)cmdData["Param2"]);
                                        if (errorCode == 1602)
                                            this.AppForm.Invoke(new HandleDownloaderUserCancelFn(HandleDownloaderUserCancel));
                                        else
                                        {
                                            string errorMessage = (string)cmdData["Param1"];
                                            if (!string.IsNullOrEmpty(errorMessage))
                                            {
                                                try
                                                {
                                                    this.AppForm.Invoke(new HandleDownloaderErrorFn(HandleDownloaderError), new object[] { errorMessage, errorCode, true });
                                                }
                                                catch (Exception)
                                                { }
                                                this.DoErrorAsync(OBDELIXUpdaterAppException.Wrap(new ApplicationException(errorMessage)), true);
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    this.AppForm.Invoke(new HandleDownloaderErrorFn(HandleDownloaderError), new object[] { errorMessage, errorCode, true });
                                                }
                                                catch (Exception)
                                                { }
                                                this.DoErrorAsync(OBDELIXUpdaterAppException.Wrap(new Win32Exception((int)errorCode)), true);
                                            }
                                        }

                                        e.ResponseData = true;
                                    }
                                    else
                                        if (message == 9) // get last business exception
                                        {
                                            // Downloader process
                                            byte[] lastError = this.LastErrorData;
                                            if (lastError != null)
                                                e.ResponseData = lastError;
                                            else
                                                e.ResponseData = false;
                                        }
                                        else
                                            if (message == 11) // get connections
                                            {
                                                // Updater\downloader service
                                                ConnectionData connection;
                                                ConnectionData[] connections = this.ActiveConnections;
                                                Hashtable dataTable = new Hashtable();
                                                for (int i = 0; i < connections.Length; i++)
                                                {
                                                    connection = connections[i];

                                                    dataTable[i] = connection.NativeWindowHandle.ToInt64();
                                                }
                                                e.ResponseData = dataTable;
                                            }
                                            else
                                                if (message == 7) // updater disconnect
                                                {
                                                    // Downloader process
                                                }
                                                else
                                                    if (message == 8) // allow updater unload
                                                    {
                                                        // Client
                                                        if (this.CanExit)
                                                        {
                                                            e.ResponseData = Win32.GetCurrentProcessId();
                                                            PostMessage((IntPtr)AppForm.Invoke(new GetMainWindowHandleFn(GetMainWindowHandle)),
                                                                        WM_APP_DELAY_SHUTDOWN, IntPtr.Zero, IntPtr.Zero);
                                                        }
                                                        else
                                                            e.ResponseData = 0;
                                                    }
                                                    else
                                                        if (message == 10) // allow updater disconnect
                                                        {
                                                            // Client
                                                            if (this.CanExit)
                                                            {
                                                                e.ResponseData = true;
                                                                this.SendRequestUpdaterDisconnectedMessage(IntPtr.Zero, IntPtr.Zero);
                                                                PostMessage((IntPtr)AppForm.Invoke(new GetMainWindowHandleFn(GetMainWindowHandle)),
                                                                            WM_APP_DELAY_SHUTDOWN, IntPtr.Zero, IntPtr.Zero);
                                                            }
                                                            else
                                                                e.ResponseData = false;
                                                        }
                                                        else
                                                            if (message == 16) // disable updates
                                                            {
                                                                // Client
                                                                this.AppForm.Invoke(new HandleDisableUpdaterFn(DisableUpdater), new object[] { null, EventArgs.Empty });
                                                                e.ResponseData = true;
                                                            }
                                                            else
                                                                if (message == 17) // enable updates
                                                                {
                                                                    // Client
                                                                    this.AppForm.Invoke(new HandleEnableUpdaterFn(EnableUpdater), new object[] { null, EventArgs.Empty });
                                                                    e.ResponseData = true;
                                                                }
                                                                else
                                                                    if (message == 18) // launch direct update
                                                                    {
                                                                        CTVersionInfo updaterUpdateVersion = CTVersionInfo.Empty;
                                                                        string updaterUpdateUrl = (string)cmdData["URL"];
                                                                        updaterUpdateVersion.Content = (string)cmdData["Content"];
                                                                        updaterUpdateVersion.Edition = (string)cmdData["Edition"];
                                                                        updaterUpdateVersion.InstallationUrl = (string)cmdData["InstallationUrl"];
                                                                        updaterUpdateVersion.Language = (string)cmdData["Language"];
                                                                        updaterUpdateVersion.MSIComponent = (string)cmdData["MSIComponent"];
                                                                        updaterUpdateVersion.ProductCode = (string)cmdData["ProductCode"];
                                                                        updaterUpdateVersion.SupportedLanguages = (string)cmdData["SupportedLanguages"];
                                                                        updaterUpdateVersion.UpdateType = (string)cmdData["UpdateType"];
                                                                        updaterUpdateVersion.Version = (string)cmdData["Version"];

                                                                        LaunchDirectUpdateEventArgs e2
                                                                            = new LaunchDirectUpdateEventArgs(updaterUpdateUrl, updaterUpdateVersion);
                                                                        this.AppForm.Invoke(new HandleLaunchDirectUpdateFn(LaunchDirectUpdate), new object[] { e2 });
                                                                        e.ResponseData = e2.Success;
                                                                    }
                                                                    else
                                                                        if (message == 19) // form schema request
                                                                        {
                                                                            e.ResponseData = true;
                                                                        }
                                                                        else
                                                                            handled = false;
                    if (handled)
                        return;
                }

                // Custom user message handling
                if (this.IsCASupported)
                {
                    Hashtable responseTable = new Hashtable();

                    Dictionary<string, object> bundleContext = new Dictionary<string, object>();

                    bundleContext["Request"] = cmdData;
                    bundleContext["Response"] = responseTable;
                    try
                    {
                        this.AppForm.Invoke(new DoUpdaterReceiveDataFromHostFn(caWrapper.DoUpdaterReceiveDataFromHost),
                                            new object[] { bundleContext });
                        responseTable["Result"] = true;
                    }
                    catch (Exception exc)
                    {
                        // Third-party code crashed
                        this.DoErrorAsync(OBDELIXUpdaterAppExternalException.Wrap(exc), true);
                        responseTable["Result"] = false;
                    }

                    e.ResponseData = responseTable;
                }
                else
                    e.ResponseData = new Hashtable();
            }
            else
                if (e.RequestData is byte[])
                {
                    if (this.IsCASupported)
                    {
                        Hashtable responseTable = new Hashtable();

                        Hashtable data = new Hashtable();
                        data["Data"] = e.RequestData;
                        Dictionary<string, object> bundleContext = new Dictionary<string, object>();

                        bundleContext["Request"] = data;
                        bundleContext["Response"] = responseTable;

                        try
                        {
                            this.AppForm.Invoke(new DoUpdaterReceiveDataFromHostFn(caWrapper.DoUpdaterReceiveDataFromHost),
                                                new object[] { bundleContext });
                            responseTable["Result"] = true;
                        }
                        catch (Exception exc)
                        {
                            // Third-party code crashed
                            this.DoErrorAsync(OBDELIXUpdaterAppExternalException.Wrap(exc), true);
                            responseTable["Result"] = false;
                        }

                        e.ResponseData = responseTable;
                    }
                    else
                        e.ResponseData = new Hashtable();
                }
                else
                    e.ResponseData = new Hashtable();
        }
        #endregion UpdaterEngine functioning

        #region Custom Actions (CA)
        /// <summary>
        /// Loads the configured custom-action assembly. It returns true when none is configured or
        /// loading succeeded, and false after logging any error. A relative path is resolved
        /// against the executable's folder. When the product's loader manifest is signed, the
        /// manifest signature, the assembly's signature and certificate, and a matching signer are
        /// all verified first. The configured class is then constructed with the main form's
        /// handle.
        /// </summary>
        private bool LoadCustomActions()
        {
            string packageName = string.Empty;
            string clasName = string.Empty;

            try
            {
                packageName = Properties.Resources.caAssemblyPath;
                clasName = Properties.Resources.caAssemblyClassName;
                if (!string.IsNullOrEmpty(packageName) && !string.IsNullOrEmpty(clasName))
                {
                    // Adds an "actions" subfolder to the assembly probing path.
                    AppDomain.CurrentDomain.AppendPrivatePath("actions");

                    // Checking absolute path
                    if (!Path.IsPathRooted(packageName))
                        packageName = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), packageName));

                    this.WriteToLog(
                        string.Format("Loading custom actions: {0}", packageName),
                        true);

                    string manifestPath = Path.Combine(this.productInstallDir, "adxloader.dll.manifest");

                    // Check if the CA is signed
                    if (Utilities.IsManifestSigned(this.productInstallDir))
                    {
                        // Verify the certificate
                        if (!Signer.VerifyXml(manifestPath))
                            throw new CryptographicException("Verification failed: The signature of the 'adxloader.dll.manifest' file is not valid.");

                        if (Signer.IsBinaryFileUnsigned(packageName, false))
                            throw new CryptographicException("Verification failed: The custom action assembly is not signed or has a signature that is not valid.");

                        X509Certificate signerCertificate = Signer.GetCertificateFromBinaryFile(packageName);

                        if (signerCertificate == null)
                            throw new CryptographicException("Verification failed: Can't loaded the certificate from the custom action assembly.");

                        if (!Signer.VerifyBinaryFile(packageName))
                            throw new CryptographicException("Verification failed: The signature is not valid in the custom action assembly.");

                        // The custom action assembly must be signed with the manifest's certificate.
                        var cert2 = new X509Certificate2(signerCertificate.GetRawCertData());
                        if (!Signer.IsXMLFileSignedWith(cert2, manifestPath))
                            throw new CryptographicException("Verification failed: The custom action assembly is signed with different digital signature.");
                    }

                	// GetType with true throws when the class is missing; a class without a
                	// constructor taking one IntPtr yields a null constructor, and the call fails
                	// into the general catch. Reading Handle here requires the form created
                	// earlier in initialization.
                	object bundleHost = Assembly.LoadFrom(packageName).GetType(clasName, true).GetConstructor(new Type[] {typeof(IntPtr)}).Invoke(new object[] {this.appForm.Handle});
                    this.caWrapper = new CAWrapper(bundleHost);

                    this.WriteToLog("Success.", true);
                }
                return true;
            }
            catch (CryptographicException exc)
            {
                // Exceptions are rebuilt from their messages, the general case with a prefix,
                // before being reported.
                this.HandleException(new CryptographicException(exc.Message), true);
            }
            catch (FileNotFoundException exc)
            {
                this.HandleException(new FileNotFoundException(exc.Message), true);
            }
            catch (Exception exc)
            {
                this.HandleException(new Exception("Failed to load the custom actions assembly.\r\n" + exc.Message, exc), true);
            }
            return false;
        }
        #endregion Custom Actions (CA)

        #region Delayed events
        /// <summary>
        /// Fires once, a minute after the downloader launched. If it never attached to the pipe, a
        /// check is scheduled synchronously, the install flag is cleared and an error popup is
        /// posted.
        /// </summary>
        private void downloaderPipeTimer_Tick(object sender, EventArgs e)
		{
            lock (this.downloaderPipeTimer)
                this.downloaderPipeTimer.Stop();

            if (Interlocked.Read(ref downloaderPipeConnected) == 0)
            {
                // Force check updates
                SendMessage(this.MainWindowHandle, WM_SCHEDULE_CHECKFORUPDATES, IntPtr.Zero, IntPtr.Zero);
                Interlocked.Exchange(ref installingUpdate, 0);

                PostMessage(this.MainWindowHandle,
                    WM_SHOW_NOTIFICATION,
                    (IntPtr)1,
                    Marshal.StringToCoTaskMemUni(
                        string.Format("{0} failed to connect to the downloader process.", this.ProductName)));
            }
		}

        /// <summary>
        /// Supplies the form handle to the base class, for example through the Invoke calls in the
        /// data handler.
        /// </summary>
        protected override IntPtr GetMainWindowHandle()
        {
            return MainWindowHandle;
        }
        #endregion Delayed events

        #region Service utilities

        /// <summary>
        /// Request code 13; a reply that is not an int, including no reply, counts as zero
        /// connections.
        /// </summary>
        private int GetServiceConnectionCount()
        {
            var requestTable = new Hashtable();
            requestTable["Message"] = 13;

            object retValue = this.SendDataToService(requestTable);
            if (retValue is int)
                return Convert.ToInt32(retValue);
            return 0;
        }

        /// <summary>
        /// Request code 15 names this executable's file and folder so the service can count running
        /// instances; a non-int reply gives 0.
        /// </summary>
        private int GetRunningUpdaterCount()
        {
            var requestTable = new Hashtable();
            requestTable["Message"] = 15;
            requestTable["FileName"] = Path.GetFileName(Application.ExecutablePath);
            requestTable["FileDir"] = Application.StartupPath;

            object retValue = this.SendDataToService(requestTable);
            if (retValue is int)
                return Convert.ToInt32(retValue);
            return 0;
        }

        /// <summary>
        /// Request code 14 registers the pipe name with the current Windows account name; only a
        /// positive int reply counts as success.
        /// </summary>
        private bool SetServiceUpdaterPipeName(string pipeName)
        {
            var requestTable = new Hashtable();
            requestTable["Message"] = 14;
            requestTable["PipeName"] = pipeName;
            requestTable["UserName"] = WindowsIdentity.GetCurrent().Name;

            object retValue = this.SendDataToService(requestTable);
            if (retValue is int)
                return Convert.ToInt32(retValue) > 0;

            return false;
        }

        /// <summary>
        /// Static, so all service traffic in the process is serialized; CallService takes the same
        /// lock again, which is allowed because Monitor locks are reentrant on one thread.
        /// </summary>
        private static object LockServerObject = new object();

        /// <summary>
        /// Wraps a byte array or Hashtable in an IPC request, calls the service and returns a clone
        /// of the table or bytes, or the plain value, depending on the reply's type. Data is cloned
        /// because the response is disposed when its using block ends. Other inputs or empty
        /// replies give null.
        /// </summary>
        private object SendDataToService(object data)
        {
            lock (LockServerObject)
            {
                if (data is byte[])
                {
                    byte[] dataBuffer = (byte[])data;
                    using (IPCRequest request = new IPCRequest(dataBuffer, dataBuffer.Length, MessageDataType.Bytes))
                    {
                        using (IPCResponse response = new IPCResponse(0))
                        {
                            this.CallService(request, response);
                            if (response.DataType == MessageDataType.Hashtable)
                            {
                                if (response.DataTable != null)
                                    return (Hashtable)response.DataTable.Clone();
                            }
                            else
                            {
                                if (response.DataType == MessageDataType.Bytes)
                                {
                                    if (response.DataBuffer != null)
                                        return (Byte[])response.DataBuffer.Clone();
                                }
                                else
                                    return response.Value;
                            }
                        }
                    }
                }
                else
                    if (data is Hashtable)
                    {
                        using (IPCRequest request = new IPCRequest((Hashtable)data))
                        {
                            using (IPCResponse response = new IPCResponse(0))
                            {
                                this.CallService(request, response);
                                if (response.DataType == MessageDataType.Hashtable)
                                {
                                    if (response.DataTable != null)
                                        return (Hashtable)response.DataTable.Clone();
                                }
                                else
                                {
                                    if (response.DataType == MessageDataType.Bytes)
                                    {
                                        if (response.DataBuffer != null)
                                            return (Byte[])response.DataBuffer.Clone();
                                    }
                                    else
                                        return response.Value;
                                }
                            }
                        }
                    }
            }
            return null;
        }

        /// <summary>
        /// Opens the service pipe on first use and keeps it. It writes the whole request, then
        /// reads in chunks of the input buffer size until the message is complete, so a reply
        /// larger than one buffer is reassembled before being handed to the response.
        /// </summary>
        private void CallService(IPCRequest request, IPCResponse response)
        {
            lock (LockServerObject)
            {
                if (this.servicePipe == null)
                    this.servicePipe = this.OpenServicePipe();

                if (this.servicePipe == null)
                    return;

                byte[] requestData = request.GetRequestData();

                this.servicePipe.Write(requestData, 0, requestData.Length);

                byte[] buffer = new byte[this.servicePipe.InBufferSize];

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    do
                    {
                        int read = this.servicePipe.Read(buffer, 0, this.servicePipe.InBufferSize);
                        if (read > 0)
                            memoryStream.Write(buffer, 0, read);
                    } while (!this.servicePipe.IsMessageComplete);

                    response.SetResponseData(memoryStream.ToArray());
                }
            }
        }

        /// <summary>
        /// Tries once with a 200 ms connect. After that it retries with a 200 ms sleep plus a 200
        /// ms connect until 5000 ms of sleeping has passed, which is 25 retries and up to about 10
        /// seconds, then throws. Message read mode is set after connecting so each Read returns
        /// parts of one message.
        /// </summary>
        private NamedPipeClientStream OpenServicePipe()
        {
            try
            {
                NamedPipeClientStream pipe = new NamedPipeClientStream(
                    ".",
                    this.ServicePipeName,
                    PipeDirection.InOut,
                    PipeOptions.None);
                pipe.Connect(200);
                pipe.ReadMode = PipeTransmissionMode.Message;
                return pipe;
            }
            catch (Exception)
            {
                int delay = 200;
                int wait = 5000;

                while (wait > 0)
                {
                    Thread.Sleep(delay);
                    try
                    {
                        NamedPipeClientStream pipe = new NamedPipeClientStream(
                            ".",
                            this.ServicePipeName,
                            PipeDirection.InOut,
                            PipeOptions.None);
                        pipe.Connect(200);
                        pipe.ReadMode = PipeTransmissionMode.Message;
                        return pipe;
                    }
                    catch (Exception)
                    { }

                    wait -= delay;
                }
                throw new ApplicationException(
                    "Unable to open service pipe.");
            }
        }
        #endregion Service
    }
	#endregion UpdaterEngine
}
