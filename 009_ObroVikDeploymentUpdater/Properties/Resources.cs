/*
 * Exposes the updater's settings and its icon as static properties. Each property looks up its own
 * key in one embedded resource set, through a single ResourceManager that is created on first use.
 * Every setting comes back as the raw stored string, or null when the key is missing, so parsing
 * it into a number, flag, interval or enum is left to the caller. When Culture is set, it is
 * passed to every lookup; when it is left null, the manager uses the current UI culture.
 */
using System.Globalization;
using System.Resources;

namespace ObroVik.Deployment.Updater.Properties
{
	/// <summary>
	/// The updater's settings, read from the resource set
	/// "ObroVik.Deployment.Updater.Properties.Resources" that the publish form rewrites.
	/// </summary>
	internal class Resources
	{
		/// <summary>
		/// Created on the first read of ResourceManager and kept for the life of the process; every
		/// property below reads through it.
		/// </summary>
		private static ResourceManager resourceMan;

		/// <summary>
		/// Null until Culture is set; a null culture makes each lookup use the calling thread's
		/// current UI culture.
		/// </summary>
		private static CultureInfo resourceCulture;

		internal static ResourceManager ResourceManager
		{
			get
			{
				// The base name must match the full name of the embedded resource set, or lookups
				// fail with MissingManifestResourceException instead of returning null.
				if (resourceMan == null)
					resourceMan = new ResourceManager("ObroVik.Deployment.Updater.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		/// <summary>
		/// Only affects lookups made after it is set, because each property passes resourceCulture
		/// at the moment it is read.
		/// </summary>
		internal static CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		/// <summary>
		/// The icon's raw bytes, or null when the key is absent; the cast throws if the stored
		/// object is not a byte array. MainForm.LoadAppIcon turns these bytes into an Icon and
		/// falls back to a system icon on null.
		/// </summary>
		internal static byte[] AppIcon
		{
			get { return (byte[])ResourceManager.GetObject("AppIcon", resourceCulture); }
		}

		/// <summary>
		/// One string for all extra URLs; how several of them are separated inside it is decided by
		/// the code that reads it.
		/// </summary>
		internal static string AdditionalInstallationURLs
		{
			get { return ResourceManager.GetString("AdditionalInstallationURLs", resourceCulture); }
		}

		internal static string ProjectName
		{
			get { return ResourceManager.GetString("ProjectName", resourceCulture); }
		}

		internal static string ProductName
		{
			get { return ResourceManager.GetString("ProductName", resourceCulture); }
		}

		internal static string ProductCode
		{
			get { return ResourceManager.GetString("ProductCode", resourceCulture); }
		}

		internal static string Privileges
		{
			get { return ResourceManager.GetString("Privileges", resourceCulture); }
		}

		internal static string Version
		{
			get { return ResourceManager.GetString("Version", resourceCulture); }
		}

		internal static string ApplicationID
		{
			get { return ResourceManager.GetString("ApplicationID", resourceCulture); }
		}

		internal static string SupportedApplications
		{
			get { return ResourceManager.GetString("SupportedApplications", resourceCulture); }
		}

		internal static string ShowRunningAppWarning
		{
			get { return ResourceManager.GetString("ShowRunningAppWarning", resourceCulture); }
		}

		internal static string AllowUpdaterExit
		{
			get { return ResourceManager.GetString("AllowUpdaterExit", resourceCulture); }
		}

		internal static string AllowHideUpdaterWindow
		{
			get { return ResourceManager.GetString("AllowHideUpdaterWindow", resourceCulture); }
		}

		/// <summary>
		/// Text like every other setting here, so its unit and format are fixed only where it is
		/// parsed.
		/// </summary>
		internal static string AutoUpdateInterval
		{
			get { return ResourceManager.GetString("AutoUpdateInterval", resourceCulture); }
		}

		/// <summary>
		/// caAssemblyPath and caAssemblyClassName together name the custom-action object that
		/// CAWrapper later calls late-bound.
		/// </summary>
		internal static string caAssemblyPath
		{
			get { return ResourceManager.GetString("caAssemblyPath", resourceCulture); }
		}

		internal static string caAssemblyClassName
		{
			get { return ResourceManager.GetString("caAssemblyClassName", resourceCulture); }
		}

		internal static string NotifyIfBusy
		{
			get { return ResourceManager.GetString("NotifyIfBusy", resourceCulture); }
		}

		/// <summary>
		/// A string; the TimeSpan that MainForm adds to the clock comes from
		/// UpdaterEngine.RemindUpdateInHours, not from this property directly.
		/// </summary>
		internal static string RemindUpdateInHours
		{
			get { return ResourceManager.GetString("RemindUpdateInHours", resourceCulture); }
		}

		internal static string ShowIcon
		{
			get { return ResourceManager.GetString("ShowIcon", resourceCulture); }
		}

		internal static string ShowInTaskBar
		{
			get { return ResourceManager.GetString("ShowInTaskBar", resourceCulture); }
		}

		internal static string ShowSkipVersion
		{
			get { return ResourceManager.GetString("ShowSkipVersion", resourceCulture); }
		}

		internal static string AllowDoubleClickActivationForNotifyIcon
		{
			get { return ResourceManager.GetString("AllowDoubleClickActivationForNotifyIcon", resourceCulture); }
		}

		internal static string ShowNotificationPopup
		{
			get { return ResourceManager.GetString("ShowNotificationPopup", resourceCulture); }
		}

		internal static string ShowRunningAppWarningInterval
		{
			get { return ResourceManager.GetString("ShowRunningAppWarningInterval", resourceCulture); }
		}

		internal static string NewVersionWarningInterval
		{
			get { return ResourceManager.GetString("NewVersionWarningInterval", resourceCulture); }
		}

		internal static string TrayIconStyle
		{
			get { return ResourceManager.GetString("TrayIconStyle", resourceCulture); }
		}

		internal static string WindowPosition
		{
			get { return ResourceManager.GetString("WindowPosition", resourceCulture); }
		}

		internal static string CheckUpdatesOnStart
		{
			get { return ResourceManager.GetString("CheckUpdatesOnStart", resourceCulture); }
		}

		internal static string UnloadAfterCheckForUpdates
		{
			get { return ResourceManager.GetString("UnloadAfterCheckForUpdates", resourceCulture); }
		}

		internal static string CheckUpdatesOnClose
		{
			get { return ResourceManager.GetString("CheckUpdatesOnClose", resourceCulture); }
		}

		internal static string RunOnWindowsStart
		{
			get { return ResourceManager.GetString("RunOnWindowsStart", resourceCulture); }
		}

		internal static string EnableDynamicUrl
		{
			get { return ResourceManager.GetString("EnableDynamicUrl", resourceCulture); }
		}

		internal static string DynamicUrlPrefix
		{
			get { return ResourceManager.GetString("DynamicUrlPrefix", resourceCulture); }
		}

		internal static string DynamicUrlSuffix
		{
			get { return ResourceManager.GetString("DynamicUrlSuffix", resourceCulture); }
		}

		internal static string DynamicUrlPath
		{
			get { return ResourceManager.GetString("DynamicUrlPath", resourceCulture); }
		}

		internal static string DynamicUrlPeriod
		{
			get { return ResourceManager.GetString("DynamicUrlPeriod", resourceCulture); }
		}

		internal static string SilentMode
		{
			get { return ResourceManager.GetString("SilentMode", resourceCulture); }
		}

		internal static string WriteToSysLog
		{
			get { return ResourceManager.GetString("WriteToSysLog", resourceCulture); }
		}

		/// <summary>
		/// Like every other flag here, it is returned as text exactly as stored, and a missing key
		/// yields null rather than any default.
		/// </summary>
		internal static string ShowUpdateCompleteDialog
		{
			get { return ResourceManager.GetString("ShowUpdateCompleteDialog", resourceCulture); }
		}
	}
}
