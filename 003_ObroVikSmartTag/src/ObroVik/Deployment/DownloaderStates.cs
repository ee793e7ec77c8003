using System;

namespace ObroVik.Deployment
{
	/// <summary>
	/// The progress states the downloader reports (message 5, Param1): a state, with the flag
	/// STATE_START_OPERATION or STATE_COMPLETE_OPERATION on the first and last report of a step.
	/// </summary>
	[Flags]
	public enum DownloaderStates
	{
		STATE_DOWNLOADING = 1,
		STATE_COPYING = 2,
		STATE_INSTALLING = 3,
		STATE_UNINSTALLING = 4,
		STATE_READING = 5,
		STATE_RUNING_HOST = 6,
		STATE_WAITING_HOST = 7,
		STATE_PREPARING = 8,
		STATE_FINISHING = 9,
		STATE_START_OPERATION = 0x1000,
		STATE_COMPLETE_OPERATION = 0x2000
	}
}
