using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The 32-bit and 64-bit views of the hives (OBDELIXRegistryKey), and the key helpers that
	/// work on them. The path-of-keys wrapper itself is in OBDELIXRegistry.cs.
	/// </summary>
	internal partial class OBDELIXRegistry
	{
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegLoadAppKeyW")]
		private static extern int RegLoadAppKey(string lpFile, out IntPtr phkResult, int samDesired, int dwOptions, int reserved);

		private const int KEY_ALL_ACCESS = 0xF003F;

		public static OBDELIXRegistryKey LocalMachine32
		{
			get { return OBDELIXRegistryKey.OpenRoot(OBDELIXRegistryRootKeys.rrkLocalMachine, OBDELIXTargetRegistryHive.trh32Bits); }
		}

		public static OBDELIXRegistryKey LocalMachine64
		{
			get { return OBDELIXRegistryKey.OpenRoot(OBDELIXRegistryRootKeys.rrkLocalMachine, OBDELIXTargetRegistryHive.trh64Bits); }
		}

		public static OBDELIXRegistryKey CurrentUser32
		{
			get { return OBDELIXRegistryKey.OpenRoot(OBDELIXRegistryRootKeys.rrkCurrentUser, OBDELIXTargetRegistryHive.trh32Bits); }
		}

		public static OBDELIXRegistryKey CurrentUser64
		{
			get { return OBDELIXRegistryKey.OpenRoot(OBDELIXRegistryRootKeys.rrkCurrentUser, OBDELIXTargetRegistryHive.trh64Bits); }
		}

		public static OBDELIXRegistryKey ClassesRoot32
		{
			get { return OBDELIXRegistryKey.OpenRoot(OBDELIXRegistryRootKeys.rrkClassesRoot, OBDELIXTargetRegistryHive.trh32Bits); }
		}

		public static OBDELIXRegistryKey ClassesRoot64
		{
			get { return OBDELIXRegistryKey.OpenRoot(OBDELIXRegistryRootKeys.rrkClassesRoot, OBDELIXTargetRegistryHive.trh64Bits); }
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// Opens name under parent in parent's view; null when it does not exist.
		/// </summary>
		public static OBDELIXRegistryKey OpenKey(OBDELIXRegistryKey parent, string name, bool writable)
		{
			if (parent == null)
				return null;
			return parent.OpenSubKey(name, writable);
		}

		/// <summary>
		/// Creates (or opens writable) name under parent in parent's view.
		/// </summary>
		public static OBDELIXRegistryKey CreateKey(OBDELIXRegistryKey parent, string name)
		{
			if (parent == null)
				return null;
			return parent.CreateSubKey(name);
		}

		/// <summary>
		/// Loads a private registry hive file (RegLoadAppKey; Visual Studio 2017 and later keep
		/// their registry in privateregistry.bin) and returns its root key, or null when it cannot
		/// be loaded. Stand-in where the system has no RegLoadAppKey (Mono off Windows): the hive
		/// is the key HKCU\Software\PrivateRegistry\&lt;file path with its separators as '_'&gt;
		/// of the registry there, made when the hive file exists.
		/// </summary>
		public static OBDELIXRegistryKey AppPrivateKey(string hiveFilePath)
		{
			try
			{
				IntPtr hKey;
				if (RegLoadAppKey(hiveFilePath, out hKey, KEY_ALL_ACCESS, 0, 0) != 0)
					return null;
				RegistryKey key = RegistryKey.FromHandle(new SafeRegistryHandle(hKey, true));
				return new OBDELIXRegistryKey(key, OBDELIXRegistryRootKeys.rrkLocalMachine, OBDELIXTargetRegistryHive.trh32Bits);
			}
			catch (Exception e)
			{
				if (!(e is DllNotFoundException || e is EntryPointNotFoundException) || !System.IO.File.Exists(hiveFilePath))
					return null;
			}
			string name = System.IO.Path.GetFullPath(hiveFilePath).Replace('\\', '_').Replace('/', '_').Replace(':', '_');
			return new OBDELIXRegistryKey(OBDELIXRegistryRootKeys.rrkCurrentUser, "Software\\PrivateRegistry\\" + name, true, true, OBDELIXTargetRegistryHive.trh64Bits);
		}
	}
}
