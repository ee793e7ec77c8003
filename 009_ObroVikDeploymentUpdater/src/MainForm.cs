/*
 * Builds the updater's fixed-size window and tray icon in code and turns UpdaterEngine's state
 * into what the user sees. Button clicks, tray-menu items and tray clicks call back into the
 * engine. Engine events arrive as custom window messages handled in WndProc on the form's own
 * thread. SetUIState maps a UIModes value to labels, visibility and texts, then hands the controls
 * to the custom actions. Loading the form starts the engine's worker thread; closing it cancels
 * that thread and removes the tray icon.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ObroVik.Deployment.Updater
{
	/// <summary>
	/// The updater's window and tray icon, driven by UpdaterEngine: it shows the state of the
	/// update (checking, new version, downloading, installing), lets the user download, postpone or
	/// skip a version, and handles the window messages the engine posts (WM_USER+100 and up).
	/// </summary>
	internal class MainForm : Form
	{
		private readonly UpdaterEngine engine;
		private readonly Label updateText = new Label();
		private readonly Label progressText = new Label();
		private readonly ProgressBar progressBar = new ProgressBar();
		private readonly Button downloadBtn = new Button();
		private readonly Button updateLaterBtn = new Button();
		private readonly Button skipVersionBtn = new Button();
		private readonly PictureBox appPictureBox = new PictureBox();
		private readonly NotifyIcon updateNotifyIcon = new NotifyIcon();
		private readonly ContextMenuStrip ctxMenu = new ContextMenuStrip();
		private readonly Timer shutdownTimer = new Timer();
		/// <summary>
		/// Set by the custom actions in OnUpdaterUICreate; when it is not null, ShowWindow shows it
		/// instead of this form.
		/// </summary>
		private Form customUIForm;
		/// <summary>
		/// The last mode passed to SetUIState; downloadBtn_Click picks its action from it.
		/// </summary>
		private UIModes uiMode = UIModes.None;

		public MainForm(UpdaterEngine engine)
		{
			this.engine = engine;

			this.Text = engine.ProductName + " Updater";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = true;
			this.ShowInTaskbar = UpdaterEngine.ShowInTaskBar;
			this.StartPosition = FormStartPosition.Manual;
			this.ClientSize = new Size(420, 150);
			// LoadAppIcon never returns null, so Icon.ToBitmap below always has an icon to work
			// with.
			this.Icon = LoadAppIcon();

			this.appPictureBox.SetBounds(12, 12, 48, 48);
			this.appPictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
			this.appPictureBox.Image = this.Icon.ToBitmap();
			this.updateText.SetBounds(72, 12, 336, 36);
			this.progressText.SetBounds(72, 48, 336, 32);
			this.progressBar.SetBounds(72, 84, 336, 14);
			this.downloadBtn.SetBounds(72, 110, 100, 26);
			this.updateLaterBtn.SetBounds(180, 110, 110, 26);
			this.skipVersionBtn.SetBounds(298, 110, 110, 26);
			this.updateLaterBtn.Text = "Remind me later";
			this.skipVersionBtn.Text = "Skip this version";
			this.downloadBtn.Click += this.downloadBtn_Click;
			this.updateLaterBtn.Click += this.updateLaterBtn_Click;
			this.skipVersionBtn.Click += this.skipVersionBtn_Click;
			this.Controls.AddRange(new Control[] { this.appPictureBox, this.updateText, this.progressText, this.progressBar,
				this.downloadBtn, this.updateLaterBtn, this.skipVersionBtn });

			// The handler passes this form as sender together with the menu item's EventArgs.
			this.ctxMenu.Items.Add("Check for updates", null, (s, e) => this.engine.CheckUpdates(this, e));
			this.ctxMenu.Items.Add("Show", null, (s, e) => this.ShowWindow());
			ToolStripItem exit = this.ctxMenu.Items.Add("Exit", null, (s, e) => this.engine.ShutdownApp());
			// With AllowUpdaterExit false, the Exit item stays in the menu but cannot be clicked.
			exit.Enabled = UpdaterEngine.AllowUpdaterExit;
			this.updateNotifyIcon.Icon = this.Icon;
			this.updateNotifyIcon.Text = engine.ProductName;
			this.updateNotifyIcon.ContextMenuStrip = this.ctxMenu;
			// The icon is visible when ShowIcon is set or the style is AlwaysVisible.
			// OnFormClosing hides the window instead of closing it only while this icon is
			// visible, so a hidden updater always keeps a tray entry.
			this.updateNotifyIcon.Visible = UpdaterEngine.ShowIcon || UpdaterEngine.TrayIconStyle == TrayIconStyles.AlwaysVisible;
			// Both click events go to NotifyIconClick, which keeps only the kind of click that
			// AllowDoubleClickActivationForNotifyIcon selects.
			this.updateNotifyIcon.MouseClick += (s, e) => this.NotifyIconClick(false);
			this.updateNotifyIcon.MouseDoubleClick += (s, e) => this.NotifyIconClick(true);

			// On WM_APP_DELAY_SHUTDOWN the app shuts down 2000 ms later; the tick stops the timer
			// first, so the shutdown runs only once.
			this.shutdownTimer.Interval = 2000;
			this.shutdownTimer.Tick += (s, e) => { this.shutdownTimer.Stop(); this.engine.ShutdownApp(); };

			// The custom actions receive the tray icon and may create their own form here, before
			// any window has been shown.
			engine.OnUpdaterUICreate(this.updateNotifyIcon, ref this.customUIForm);
			// Application.Exit (ShutdownApp, the end of an update) closes no form: the tray icon goes
			// here, while the display is still there.
			Application.ApplicationExit += (s, e) => this.RemoveNotifyIcon();
		}

		/// <summary>
		/// Hiding before disposing removes the icon from the tray right away; this runs both on
		/// ApplicationExit and in OnFormClosed.
		/// </summary>
		private void RemoveNotifyIcon()
		{
			this.updateNotifyIcon.Visible = false;
			this.updateNotifyIcon.Dispose();
		}

		/// <summary>
		/// Falls back to a clone of the system application icon when the resource is missing or its
		/// bytes are not a valid icon, so the result is never null.
		/// </summary>
		private static Icon LoadAppIcon()
		{
			byte[] icon = Properties.Resources.AppIcon;
			if (icon != null)
			{
				try
				{
					using (MemoryStream stream = new MemoryStream(icon))
						return new Icon(stream);
				}
				catch (Exception)
				{
				}
			}
			return (Icon)SystemIcons.Application.Clone();
		}

		/// <summary>
		/// The custom actions' own window for the update, when they made one (OnUpdaterUICreate).
		/// </summary>
		public Form CustomUIForm
		{
			get { return this.customUIForm; }
		}

		public UIModes UIMode
		{
			get { return this.uiMode; }
		}

		/// <summary>
		/// Setting true goes through ShowWindow, so the custom actions can refuse it and their own
		/// form may appear instead; setting false hides only this form.
		/// </summary>
		public bool UIVisible
		{
			get { return this.Visible; }
			set
			{
				if (value)
					this.ShowWindow();
				else
					this.Visible = false;
			}
		}

		private void ShowWindow()
		{
			// OnUpdaterUIBeforeShow returning false cancels the showing, and the chosen form stays
			// as it was.
			Form form = this.customUIForm ?? this;
			if (!this.engine.OnUpdaterUIBeforeShow(form))
				return;
			form.Visible = true;
			// A minimized form is restored first; otherwise Activate would leave it as a taskbar
			// button.
			if (form.WindowState == FormWindowState.Minimized)
				form.WindowState = FormWindowState.Normal;
			form.Activate();
		}

		private void NotifyIconClick(bool doubleClick)
		{
			// Example: with AllowDoubleClickActivationForNotifyIcon true, a single click
			// (doubleClick false) returns here, and only a double click gets through.
			if (doubleClick != UpdaterEngine.AllowDoubleClickActivationForNotifyIcon)
				return;
			// The custom actions decide whether the click opens the window.
			if (this.engine.OnUpdaterNotifyIconClick(this, this.updateNotifyIcon, doubleClick))
				this.ShowWindow();
		}

		/// <summary>
		/// Near the tray (bottom right of the screen) or in the middle of the screen (setting
		/// WindowPosition).
		/// </summary>
		public void SetWindowPosition()
		{
			// WorkingArea excludes the taskbar. Example: for a 1920x1040 area at the origin, the
			// default position puts the window's top-left corner at (1920 - Width - 8, 1040 -
			// Height - 8).
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			if (UpdaterEngine.WindowPosition == WindowPositions.ScreenCenter)
				this.Location = new Point(area.Left + (area.Width - this.Width) / 2, area.Top + (area.Height - this.Height) / 2);
			else
				this.Location = new Point(area.Right - this.Width - 8, area.Bottom - this.Height - 8);
		}

		public void SetUIState(UIModes mode)
		{
			this.uiMode = mode;
			// busy covers the four modes in which work is under way; only in these is the progress
			// bar shown and the progress text kept.
			bool busy = mode == UIModes.Downloading || mode == UIModes.Installing || mode == UIModes.PreparingInstallation ||
				mode == UIModes.CheckingRunningHosts;
			// Enabled in every mode except DisabledUpdates and Installing; in the other busy modes
			// the same button acts as Cancel.
			this.downloadBtn.Enabled = mode != UIModes.DisabledUpdates && mode != UIModes.Installing;
			this.updateLaterBtn.Visible = mode == UIModes.UpdatesAvailable;
			this.skipVersionBtn.Visible = mode == UIModes.UpdatesAvailable && UpdaterEngine.ShowSkipVersion;
			this.progressBar.Visible = busy;
			switch (mode)
			{
				case UIModes.UpdatesAvailable:
					this.updateText.Text = this.engine.GetNewVersionText();
					this.updateNotifyIcon.Text = Truncate(this.engine.GetNewVersionToolTip());
					this.downloadBtn.Text = "Download";
					break;
				case UIModes.Downloading:
					this.updateText.Text = this.engine.GetDownloadingText(string.Empty);
					this.updateNotifyIcon.Text = Truncate(this.engine.GetDownloadingToolTip(string.Empty));
					this.downloadBtn.Text = "Cancel";
					break;
				case UIModes.PreparingInstallation:
					this.updateText.Text = this.engine.GetPreparingInstallationText();
					this.updateNotifyIcon.Text = Truncate(this.engine.GetPreparingInstallationToolTip());
					this.downloadBtn.Text = "Cancel";
					break;
				case UIModes.Installing:
					this.updateText.Text = this.engine.GetInstallingText();
					this.updateNotifyIcon.Text = Truncate(this.engine.GetInstallingToolTip());
					this.downloadBtn.Text = "Cancel";
					break;
				case UIModes.CheckingRunningHosts:
					this.updateText.Text = this.engine.GetWaitingForRunningHostsText();
					this.updateNotifyIcon.Text = Truncate(this.engine.GetWaitingForRunningHostsToolTip());
					this.downloadBtn.Text = "Cancel";
					break;
				case UIModes.DisabledUpdates:
					this.updateText.Text = string.Format("{0} v{1}: updates are disabled.", this.engine.ProductName, UpdaterEngine.Version);
					this.updateNotifyIcon.Text = Truncate(this.engine.ProductName);
					this.downloadBtn.Text = "Check now";
					break;
				// CheckUpdates and any mode without its own case show the product name and
				// version, with the button set to Check now.
				default:
					this.updateText.Text = string.Format("{0} v{1}", this.engine.ProductName, UpdaterEngine.Version);
					this.updateNotifyIcon.Text = Truncate(this.engine.GetCheckingUpdatesToolTip());
					this.downloadBtn.Text = "Check now";
					break;
			}
			// Leaving a busy mode clears the progress line, so an old percentage does not stay on
			// screen.
			if (!busy)
				this.progressText.Text = string.Empty;
			this.engine.WriteToLog(string.Format("UI state: {0}", mode), true);
			// Called last, after the form has set its own texts, so any change the custom actions
			// make to these controls is what remains.
			this.engine.OnUpdaterUIStateChanged(mode, this.updateText, this.progressText, this.downloadBtn, this.updateLaterBtn,
				this.skipVersionBtn, this.updateNotifyIcon, this.appPictureBox, this.ctxMenu);
		}

		// A tray icon's text holds at most 63 characters.
		private static string Truncate(string text)
		{
			return text.Length > 63 ? text.Substring(0, 63) : text;
		}

		/// <summary>
		/// The progress of the downloader: the texts, with $(Progress) as a percentage, and the bar.
		/// </summary>
		public void UpdateInstallationProgress(string text, string progress, long maxValue, long currentValue, int maxInstallStage, int currentInstallStage)
		{
			// Byte counts take priority over install stages; stage numbers are used only when
			// maxValue is 0 or less. Example: maxValue 0 and stage 3 of 4 give value 3, max 4 and
			// " 75%". With no maximum of either kind, the percent text is empty and the bar
			// becomes a marquee.
			long max = maxValue > 0 ? maxValue : maxInstallStage;
			long value = maxValue > 0 ? currentValue : currentInstallStage;
			// Math.Min caps the figure at 100 when value runs past max.
			string percent = max > 0 ? string.Format(" {0}%", Math.Min(100, value * 100 / max)) : string.Empty;
			if (!string.IsNullOrEmpty(text))
				this.updateText.Text = text;
			// progress must not be null; each $(Progress) in it becomes the percent string,
			// leading space included.
			this.progressText.Text = progress.Replace("$(Progress)", percent);
			this.UpdateTaskBarProgress(value, max, max > 0 ? TaskbarProgress.TaskbarStates.Normal : TaskbarProgress.TaskbarStates.Indeterminate);
			this.engine.WriteToLog(string.Format("Progress: {0} {1}", this.updateText.Text, this.progressText.Text.Replace("\r\n", " ")), true);
		}

		/// <summary>
		/// Drives the form's progress bar: NoProgress resets it to empty blocks, Indeterminate or a
		/// missing maximum gives a marquee, and anything else shows a 0 to 100 percentage.
		/// </summary>
		public void UpdateTaskBarProgress(long value, long maxValue, TaskbarProgress.TaskbarStates state)
		{
			if (state == TaskbarProgress.TaskbarStates.NoProgress)
			{
				this.progressBar.Style = ProgressBarStyle.Blocks;
				this.progressBar.Value = 0;
			}
			else if (state == TaskbarProgress.TaskbarStates.Indeterminate || maxValue <= 0)
				this.progressBar.Style = ProgressBarStyle.Marquee;
			else
			{
				this.progressBar.Style = ProgressBarStyle.Blocks;
				this.progressBar.Maximum = 100;
				// Example: value 512 with maxValue 2048 gives 25; the maximum is fixed at 100, so
				// any range maps onto it.
				this.progressBar.Value = (int)Math.Min(100, value * 100 / maxValue);
			}
		}

		/// <summary>
		/// Remind later: no check before RemindUpdateInHours from now (HKCU\Software\ClickTwice\
		/// &lt;ApplicationID&gt;, CheckUpdatesAt).
		/// </summary>
		public void ScheduleNextNotification()
		{
			// CreateSubKey opens the key or creates it; the due time is stored as a FILETIME in a
			// QWORD value.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(this.engine.ProductRegKey))
				key.SetValue("CheckUpdatesAt", DateTime.Now.Add(UpdaterEngine.RemindUpdateInHours).ToFileTime(), RegistryValueKind.QWord);
		}

		/// <summary>
		/// Skip this version: it is not offered again (HKCU\Software\ClickTwice\&lt;ApplicationID&gt;, SkipVersion).
		/// </summary>
		public void SkipThisVersion()
		{
			// Stores engine.NewVersion's version string, then puts the UI back into the
			// CheckUpdates state.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(this.engine.ProductRegKey))
				key.SetValue("SkipVersion", this.engine.NewVersion.Version);
			this.SetUIState(UIModes.CheckUpdates);
		}

		private void downloadBtn_Click(object sender, EventArgs e)
		{
			// One button, three actions chosen by the current mode: download when an update is
			// offered, cancel while work is under way, and otherwise check for updates,
			// re-enabling the updater first when updates are disabled.
			if (this.uiMode == UIModes.UpdatesAvailable)
				this.engine.RunUpdate(this, e);
			else if (this.uiMode == UIModes.Downloading || this.uiMode == UIModes.PreparingInstallation || this.uiMode == UIModes.CheckingRunningHosts)
				this.engine.CancelDownload(this, e);
			else
			{
				if (this.uiMode == UIModes.DisabledUpdates)
					this.engine.EnableUpdater(this, e);
				this.engine.CheckUpdates(this, e);
			}
		}

		/// <summary>
		/// The window is hidden before the reminder time is written.
		/// </summary>
		private void updateLaterBtn_Click(object sender, EventArgs e)
		{
			this.Visible = false;
			this.ScheduleNextNotification();
		}

		private void skipVersionBtn_Click(object sender, EventArgs e)
		{
			this.Visible = false;
			this.SkipThisVersion();
		}

		/// <summary>
		/// Position and the CheckUpdates state are set before the worker thread starts.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.SetWindowPosition();
			this.SetUIState(UIModes.CheckUpdates);
			this.engine.RunWorkerThread();
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			this.engine.OnMainFormShown();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Closing the window hides it; the updater goes on in the tray until it exits.
			if (e.CloseReason == CloseReason.UserClosing && !this.engine.IsInstallingUpdates && UpdaterEngine.AllowHideUpdaterWindow &&
				this.updateNotifyIcon.Visible)
			{
				// The close is cancelled only when the user closes the window, no install is
				// running, hiding is allowed and the tray icon is there to bring it back. Any
				// other close goes through.
				e.Cancel = true;
				this.Visible = false;
			}
			base.OnFormClosing(e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Order: stop the worker first, then remove the tray icon, then notify the engine.
			this.engine.CancelWorkerThread();
			this.RemoveNotifyIcon();
			this.engine.OnMainFormClosed();
			base.OnFormClosed(e);
		}

		/// <summary>
		/// LParam points to a UTF-16 string in CoTaskMem memory that this method frees, so the
		/// sender must not free it too. A WParam of 1 selects the error balloon icon; any other
		/// value selects the info icon.
		/// </summary>
		private void ShowNotification(IntPtr kind, IntPtr text)
		{
			string message = text == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUni(text);
			if (text != IntPtr.Zero)
				Marshal.FreeCoTaskMem(text);
			this.engine.WriteToLog(string.Format("Notification: {0}", message.Replace("\r\n", " ")), true);
			// The log entry is written in every case; a balloon appears only when popups are
			// allowed, the icon is visible and the message is not empty.
			if (this.engine.AllowNotificationPopup && this.updateNotifyIcon.Visible && !string.IsNullOrEmpty(message))
				this.updateNotifyIcon.ShowBalloonTip(5000, this.engine.ProductName, message, kind == (IntPtr)1 ? ToolTipIcon.Error : ToolTipIcon.Info);
		}

		protected override void WndProc(ref Message m)
		{
			switch ((uint)m.Msg)
			{
				// In silent mode the update runs at once. Otherwise the window is positioned and
				// shown when WParam is nonzero or the window is hidden, and left as it is when
				// already visible.
				case UpdaterEngine.WM_UPDATE_READY:
					this.SetUIState(UIModes.UpdatesAvailable);
					if (this.engine.SilentMode)
						this.engine.RunUpdate(this, EventArgs.Empty);
					else if (m.WParam != IntPtr.Zero || !this.Visible)
					{
						this.SetWindowPosition();
						this.ShowWindow();
					}
					// Handled messages return here without reaching base.WndProc.
					return;
				case UpdaterEngine.WM_UPDATE_WINDOW_ACTIVATE:
					this.ShowWindow();
					return;
				case UpdaterEngine.WM_SHOW_NOTIFICATION:
				case UpdaterEngine.WM_SHOW_CTMODULE_NOTIFICATION:
					this.ShowNotification(m.WParam, m.LParam);
					return;
				case UpdaterEngine.WM_APP_SHUTDOWN:
					this.engine.ShutdownApp();
					return;
				case UpdaterEngine.WM_APP_DELAY_SHUTDOWN:
					this.shutdownTimer.Start();
					return;
				case UpdaterEngine.WM_SCHEDULE_CHECKFORUPDATES:
					this.engine.ForceWorkerCheckForUpdates();
					return;
				case UpdaterEngine.WM_SHOW_RUNNING_HOSTS_WARNING:
					// The only action is a log line, written when WParam is nonzero.
					if (m.WParam != IntPtr.Zero)
						this.engine.WriteToLog("The running applications will be handled as chosen.", true);
					return;
			}
			// Messages not listed above get the standard form handling.
			base.WndProc(ref m);
		}
	}
}
