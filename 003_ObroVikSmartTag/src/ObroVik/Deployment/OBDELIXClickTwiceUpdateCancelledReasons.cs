namespace ObroVik.SmartTag
{
	/// <summary>
	/// Why the installation of an update ended without installing it
	/// (OBDELIXUpdateInstallationCancelledEventArgs.Reason).
	/// </summary>
	public enum OBDELIXClickTwiceUpdateCancelledReasons
	{
		ucrCancelledByUser,
		ucrInstallationFailed
	}
}
