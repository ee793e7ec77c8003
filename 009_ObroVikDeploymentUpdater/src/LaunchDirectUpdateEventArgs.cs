using System;
using CTVersionInfo = ObroVik.Projects.Common.Utilities.CTVersionInfo;

namespace ObroVik.Deployment.Updater
{
	/// <summary>
	/// A client's request to install a given version at once (message 18); Success tells that the
	/// downloader was started.
	/// </summary>
	internal class LaunchDirectUpdateEventArgs : EventArgs
	{
		private readonly string downloaderUrl;
		private readonly CTVersionInfo newVersion;

		public LaunchDirectUpdateEventArgs(string downloaderUrl, CTVersionInfo newVersion)
		{
			this.downloaderUrl = downloaderUrl;
			this.newVersion = newVersion;
		}

		public string DownloaderURL
		{
			get { return this.downloaderUrl; }
		}

		public CTVersionInfo NewVersion
		{
			get { return this.newVersion; }
		}

		public bool Success { get; set; }
	}
}
