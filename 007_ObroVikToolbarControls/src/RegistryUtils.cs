using System;

namespace ObroVik.ToolbarControls
{
	/// <summary>
	/// The RemoveRegistryKeys mode: clears the forms manager command keys (Outlook and Excel, 2003
	/// and 2005) that InstallerUtils writes under the newest installed ObroVik .NET product, so that
	/// no stale command is left behind by a previous version (before install) or by this one (before
	/// uninstall).
	/// </summary>
	internal class RegistryUtils
	{
		internal static void CheckBeforeInstall()
		{
			RemoveCommandKeys();
		}

		internal static void CheckBeforeUninstall()
		{
			RemoveCommandKeys();
		}

		/// <summary>
		/// Each helper does nothing when its product key or command subtree is missing.
		/// </summary>
		private static void RemoveCommandKeys()
		{
			InstallerUtils.DeleteADXMSO_2003_OL_Command();
			InstallerUtils.DeleteADXMSO_2003_XL_Command();
			InstallerUtils.DeleteADXMSO_2005_OL_Command();
			InstallerUtils.DeleteADXMSO_2005_XL_Command();
		}
	}
}
