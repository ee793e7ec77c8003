namespace ObroVik.Deployment
{
	/// <summary>
	/// The kind of a Windows Installer progress record the downloader forwards (message 12,
	/// Param2): field 1 of an INSTALLMESSAGE_PROGRESS record.
	/// </summary>
	public enum MSIProgressModes
	{
		ResetProgress = 0,
		ActionInfo = 1,
		ReportProgress = 2,
		ProgressAddition = 3
	}
}
