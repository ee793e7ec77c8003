/*
 * Declares the delegate types, one per signature, that carry update checks, download and MSI
 * progress, launch results, shutdown blocking and host data to their handlers. Each type only
 * fixes a signature. Which method is bound to it is decided wherever an instance is created.
 */
using System;
using System.Collections.Generic;
using CTVersionInfo = ObroVik.Projects.Common.Utilities.CTVersionInfo;

namespace ObroVik.Deployment.Updater
{
	// The calls UpdaterEngine's worker threads and pipe handlers run on the form's thread (Invoke).

	internal delegate void CheckForNewInstalledVersionFlagFn();

	/// <summary>
	/// This delegate, DoBeforeCheckForUpdatesFn and HandleLaunchDirectUpdateFn return a bool, so
	/// the invoking code gets the handler's answer back. GetMainWindowHandleFn is the only other
	/// delegate here that returns a value.
	/// </summary>
	internal delegate bool DoAfterCheckForUpdatesFn(AfterCheckForUpdatesEventArgs e);

	internal delegate bool DoBeforeCheckForUpdatesFn(BeforeCheckForUpdatesEventArgs e);

	internal delegate void DoNotifyNoNewVersionFn();

	internal delegate void DoOnCheckUpdatesEndFn(bool success, bool newVersionAvailable);

	internal delegate void DoOnCheckUpdatesStartFn();

	internal delegate void DoOnLaunchUpdateFailedFn(object sender, string errorMessage);

	internal delegate void DoOnLaunchUpdateSuccessFn(object sender, int processId);

	internal delegate void DoUpdaterReceiveDataFromHostFn(Dictionary<string, object> bundleContext);

	internal delegate IntPtr GetMainWindowHandleFn();

	internal delegate void HandleDisableUpdaterFn(object sender, EventArgs e);

	internal delegate void HandleEnableUpdaterFn(object sender, EventArgs e);

	internal delegate void HandleDownloaderErrorFn(string errorText, uint errorCode, bool resetUI);

	/// <summary>
	/// maxValue and currentValue are long, so byte counts beyond int range fit. The install stage
	/// pair is a separate int counter.
	/// </summary>
	internal delegate void HandleDownloaderProgressFn(DownloaderStates state, string sourcePath, long maxValue, long currentValue,
		int maxInstallStage, int currentInstallStage, bool installPrerequisites);

	internal delegate void HandleDownloaderUserCancelFn();

	internal delegate bool HandleLaunchDirectUpdateFn(LaunchDirectUpdateEventArgs e);

	/// <summary>
	/// recordString carries the message text alongside three int counters: total, current position
	/// and step.
	/// </summary>
	internal delegate void HandleMSIProgressFn(bool installMode, MSIProgressModes installProgressModes, string recordString,
		int progressTotal, int currentProgressPosition, int progressStep);

	internal delegate void HandleUpdateCompleteFn();

	internal delegate void ResetShutdownFn();

	internal delegate void StopShutdownFn(string message);

	internal delegate void UpdatesReadyFn(string updateUrl, CTVersionInfo newVersion);
}
