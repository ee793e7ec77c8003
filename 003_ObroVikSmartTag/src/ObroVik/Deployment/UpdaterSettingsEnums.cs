namespace ObroVik.Deployment
{
	/// <summary>
	/// Where the updater's window appears (setting WindowPosition).
	/// </summary>
	public enum WindowPositions
	{
		SystemTray,
		ScreenCenter
	}

	/// <summary>
	/// When the updater's tray icon is shown (setting TrayIconStyle).
	/// </summary>
	public enum TrayIconStyles
	{
		Default,
		AlwaysVisible
	}

	/// <summary>
	/// When the updater checks for updates (settings CheckUpdatesOnStart, CheckUpdatesOnClose,
	/// AutoUpdateInterval).
	/// </summary>
	public enum UpdateModes
	{
		OnStart,
		OnClose,
		OnInterval
	}
}
