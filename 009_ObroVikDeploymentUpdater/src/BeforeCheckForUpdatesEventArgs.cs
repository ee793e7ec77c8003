using System;
using System.Collections.Generic;

namespace ObroVik.Deployment.Updater
{
	/// <summary>
	/// The URLs an update check is about to read; the custom actions may change Url
	/// (InstallUrlChanged).
	/// </summary>
	internal class BeforeCheckForUpdatesEventArgs : EventArgs
	{
		private readonly List<string> additionalUrls;

		public BeforeCheckForUpdatesEventArgs(string url, List<string> additionalUrls, bool installUrlChanged)
		{
			this.Url = url;
			this.additionalUrls = additionalUrls;
			this.InstallUrlChanged = installUrlChanged;
		}

		public string Url { get; set; }

		public List<string> AdditionalURLs
		{
			get { return this.additionalUrls; }
		}

		public bool InstallUrlChanged { get; set; }
	}
}
