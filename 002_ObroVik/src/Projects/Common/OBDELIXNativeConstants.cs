/*
 * Exposes the predefined root handles as UIntPtr so they can be passed as pointer-sized HKEY
 * arguments to native registry calls in both 32-bit and 64-bit processes.
 */
using System;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The predefined registry handles (winreg.h).
	/// </summary>
	internal static class OBDELIXNativeConstants
	{
		public static readonly UIntPtr HKEY_CLASSES_ROOT = new UIntPtr(0x80000000u);
		public static readonly UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
		public static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
		public static readonly UIntPtr HKEY_USERS = new UIntPtr(0x80000003u);
		public static readonly UIntPtr HKEY_CURRENT_CONFIG = new UIntPtr(0x80000005u);
	}
}
