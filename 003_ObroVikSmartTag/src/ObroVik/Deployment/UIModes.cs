namespace ObroVik.Deployment
{
	/// <summary>
	/// The states of the updater's user interface (the tray form and its icon).
	/// </summary>
	public enum UIModes
	{
		Unknown = -1,
		None = 0,
		DisabledUpdates,
		CheckUpdates,
		UpdatesAvailable,
		Downloading,
		PreparingInstallation,
		Installing,
		CheckingRunningHosts
	}
}
