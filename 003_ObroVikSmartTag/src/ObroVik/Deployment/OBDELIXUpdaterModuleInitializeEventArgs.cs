using System;

namespace ObroVik.Deployment
{
	/// <summary>
	/// OBDELIXUpdaterModule.OnInitialize: the add-in's install folder and the arguments for the
	/// downloader; the handler sets ExitApplication when the updater is to end afterwards.
	/// </summary>
	public class OBDELIXUpdaterModuleInitializeEventArgs : EventArgs
	{
		private readonly string installDir;
		private readonly string downloaderCommandLine;

		public OBDELIXUpdaterModuleInitializeEventArgs(string installDir, string downloaderCommandLine)
		{
			this.installDir = installDir;
			this.downloaderCommandLine = downloaderCommandLine;
		}

		public string InstallDir
		{
			get { return this.installDir; }
		}

		public string DownloaderCommandLine
		{
			get { return this.downloaderCommandLine; }
		}

		public bool ExitApplication { get; set; }
	}
}
