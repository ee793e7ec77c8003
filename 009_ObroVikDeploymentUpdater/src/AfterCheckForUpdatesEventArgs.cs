using System;

namespace ObroVik.Deployment.Updater
{
	/// <summary>
	/// The result of an update check: the new version and the URL of its downloader, which the
	/// custom actions may change.
	/// </summary>
	internal class AfterCheckForUpdatesEventArgs : EventArgs
	{
		private readonly string newVersion;

		public AfterCheckForUpdatesEventArgs(string newVersion, string newVersionUpdateUrl)
		{
			this.newVersion = newVersion;
			this.NewVersionUpdateUrl = newVersionUpdateUrl;
		}

		public string NewVersion
		{
			get { return this.newVersion; }
		}

		public string NewVersionUpdateUrl { get; set; }
	}
}
