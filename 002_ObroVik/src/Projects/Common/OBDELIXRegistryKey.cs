using System;
using System.IO;
using Microsoft.Win32;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// A registry key opened in a chosen view (32-bit or 64-bit) of its hive. The key keeps its
	/// path from the hive root, so SwapPlatform can reopen the same path in the other view, and
	/// every subkey is opened from the hive root of its view.
	/// Where the operating system does not redirect the 32-bit view itself (Mono's registry off
	/// Windows), the 32-bit view of a 64-bit system is mapped here as Windows maps it: the
	/// SOFTWARE key of HKLM and the COM class keys go under WOW6432Node.
	/// </summary>
	internal class OBDELIXRegistryKey : IDisposable
	{
		private static readonly string[] redirectedClassKeys = new string[] { "CLSID", "AppID", "Interface", "TypeLib" };

		private RegistryKey key;
		private OBDELIXRegistryRootKeys rootKey;
		private string subKey;
		private bool writable;
		private bool create;
		private OBDELIXTargetRegistryHive targetHive;

		/// <summary>
		/// Opens (create false) or creates (create true) subKey under the hive that parentKey and
		/// rootKey name, in the 64-bit view when target64Bits is set, else in the 32-bit view. A
		/// root key (isRoot) is the hive itself. isVolatile and keyClass are the RegCreateKeyEx
		/// options; keys here are always kept, and keys carry no class.
		/// </summary>
		public OBDELIXRegistryKey(UIntPtr parentKey, OBDELIXRegistryRootKeys rootKey, string subKey, bool create, bool isRoot, bool target64Bits, bool isVolatile, string keyClass)
			: this(rootKey, isRoot ? string.Empty : subKey, create || isRoot, create,
				target64Bits ? OBDELIXTargetRegistryHive.trh64Bits : OBDELIXTargetRegistryHive.trh32Bits)
		{
		}

		internal OBDELIXRegistryKey(OBDELIXRegistryRootKeys rootKey, string subKey, bool writable, bool create, OBDELIXTargetRegistryHive targetHive)
		{
			this.rootKey = rootKey;
			this.subKey = (subKey ?? string.Empty).Trim('\\');
			this.writable = writable;
			this.create = create;
			this.targetHive = targetHive;
			this.key = Open(this.subKey, writable, create);
		}

		/// <summary>
		/// Opens a key of the hive root in the given view: the hive itself, writable.
		/// </summary>
		internal static OBDELIXRegistryKey OpenRoot(OBDELIXRegistryRootKeys rootKey, OBDELIXTargetRegistryHive targetHive)
		{
			return new OBDELIXRegistryKey(rootKey, string.Empty, true, false, targetHive);
		}

		/// <summary>
		/// Wraps a key that was opened elsewhere (for example a private hive); it has no path.
		/// </summary>
		internal OBDELIXRegistryKey(RegistryKey key, OBDELIXRegistryRootKeys rootKey, OBDELIXTargetRegistryHive targetHive)
		{
			this.key = key;
			this.rootKey = rootKey;
			this.subKey = null;
			this.writable = true;
			this.targetHive = targetHive;
		}

		public OBDELIXTargetRegistryHive TargetRegistryHive
		{
			get { return targetHive; }
		}

		public OBDELIXRegistryRootKeys RootKey
		{
			get { return rootKey; }
		}

		/// <summary>
		/// The hive name, for example HKEY_CLASSES_ROOT.
		/// </summary>
		public string BaseKeyName
		{
			get
			{
				switch (rootKey)
				{
					case OBDELIXRegistryRootKeys.rrkClassesRoot: return "HKEY_CLASSES_ROOT";
					case OBDELIXRegistryRootKeys.rrkCurrentUser: return "HKEY_CURRENT_USER";
					case OBDELIXRegistryRootKeys.rrkUsers: return "HKEY_USERS";
					case OBDELIXRegistryRootKeys.rrkCurrentConfig: return "HKEY_CURRENT_CONFIG";
					default: return "HKEY_LOCAL_MACHINE";
				}
			}
		}

		/// <summary>
		/// The full name of the key as its view sees it.
		/// </summary>
		public string Name
		{
			get { return string.IsNullOrEmpty(subKey) ? BaseKeyName : BaseKeyName + "\\" + subKey; }
		}

		/// <summary>
		/// The opened key; null when the key does not exist.
		/// </summary>
		public RegistryKey Key
		{
			get { return key; }
		}

		public int SubKeyCount
		{
			get { return key.SubKeyCount; }
		}

		public int ValueCount
		{
			get { return key.ValueCount; }
		}

		#region Values

		public object GetValue(string name)
		{
			return key.GetValue(name);
		}

		public object GetValue(string name, object defaultValue)
		{
			return key.GetValue(name, defaultValue);
		}

		/// <summary>
		/// Reads a value into value and returns true when the value exists; value is left as it is
		/// otherwise.
		/// </summary>
		public bool GetValue(string name, ref object value)
		{
			object result = key.GetValue(name);
			if (result == null)
				return false;
			value = result;
			return true;
		}

		public RegistryValueKind GetValueKind(string name)
		{
			return key.GetValueKind(name);
		}

		public void SetValue(string name, object value)
		{
			key.SetValue(name, value);
		}

		public void SetValue(string name, object value, RegistryValueKind valueKind)
		{
			key.SetValue(name, value, valueKind);
		}

		public void DeleteValue(string name)
		{
			key.DeleteValue(name);
		}

		public void DeleteValue(string name, bool throwOnMissingValue)
		{
			key.DeleteValue(name, throwOnMissingValue);
		}

		public string[] GetValueNames()
		{
			return key.GetValueNames();
		}

		#endregion

		#region Subkeys

		public string[] GetSubKeyNames()
		{
			return key.GetSubKeyNames();
		}

		public OBDELIXRegistryKey OpenSubKey(string name)
		{
			return OpenSubKey(name, false);
		}

		/// <summary>
		/// Returns null when the subkey does not exist.
		/// </summary>
		public OBDELIXRegistryKey OpenSubKey(string name, bool writable)
		{
			if (subKey == null)
				return Wrap(key.OpenSubKey(name, writable));
			OBDELIXRegistryKey result = new OBDELIXRegistryKey(rootKey, Combine(subKey, name), writable, false, targetHive);
			if (result.key == null)
				return null;
			return result;
		}

		/// <summary>
		/// Creates the subkey, or opens it writable when it exists.
		/// </summary>
		public OBDELIXRegistryKey CreateSubKey(string name)
		{
			if (subKey == null)
				return Wrap(key.CreateSubKey(name));
			OBDELIXRegistryKey result = new OBDELIXRegistryKey(rootKey, Combine(subKey, name), true, true, targetHive);
			if (result.key == null)
				return null;
			return result;
		}

		public void DeleteSubKey(string name)
		{
			DeleteSubKey(name, true);
		}

		/// <summary>
		/// Deletes the subkey with all its subkeys (the callers remove a CLSID or ProgID key as a
		/// whole).
		/// </summary>
		public void DeleteSubKey(string name, bool throwOnMissingSubKey)
		{
			DeleteSubKeyTree(name, throwOnMissingSubKey);
		}

		public void DeleteSubKeyTree(string name)
		{
			DeleteSubKeyTree(name, true);
		}

		public void DeleteSubKeyTree(string name, bool throwOnMissingSubKey)
		{
			string parent;
			string last;
			using (RegistryKey parentKey = OpenParent(name, out parent, out last))
			{
				RegistryKey existing = (parentKey != null) ? parentKey.OpenSubKey(last) : null;
				if (existing != null)
				{
					existing.Close();
					parentKey.DeleteSubKeyTree(last);
				}
				else if (throwOnMissingSubKey)
					throw new ArgumentException("The subkey '" + name + "' does not exist.");
			}
		}

		#endregion

		/// <summary>
		/// Reopens the same path in the other view (32-bit after 64-bit and back).
		/// </summary>
		public void SwapPlatform()
		{
			if (subKey == null)
				return;
			CloseKey();
			targetHive = (targetHive == OBDELIXTargetRegistryHive.trh64Bits) ? OBDELIXTargetRegistryHive.trh32Bits : OBDELIXTargetRegistryHive.trh64Bits;
			key = Open(subKey, writable, create);
		}

		public void Flush()
		{
			if (key != null)
				key.Flush();
		}

		public void Close()
		{
			CloseKey();
		}

		public void Dispose()
		{
			CloseKey();
		}

		public override string ToString()
		{
			return Name;
		}

		#region Implementation

		private OBDELIXRegistryKey Wrap(RegistryKey k)
		{
			if (k == null)
				return null;
			return new OBDELIXRegistryKey(k, rootKey, targetHive);
		}

		private void CloseKey()
		{
			// A hive root is shared by the runtime; only subkeys are closed.
			if (key != null && !string.IsNullOrEmpty(subKey))
				key.Close();
			if (!string.IsNullOrEmpty(subKey) || subKey == null)
				key = null;
		}

		private static string Combine(string path, string name)
		{
			name = (name ?? string.Empty).Trim('\\');
			if (string.IsNullOrEmpty(path))
				return name;
			if (string.IsNullOrEmpty(name))
				return path;
			return path + "\\" + name;
		}

		private RegistryHive Hive
		{
			get
			{
				switch (rootKey)
				{
					case OBDELIXRegistryRootKeys.rrkClassesRoot: return RegistryHive.ClassesRoot;
					case OBDELIXRegistryRootKeys.rrkCurrentUser: return RegistryHive.CurrentUser;
					case OBDELIXRegistryRootKeys.rrkUsers: return RegistryHive.Users;
					case OBDELIXRegistryRootKeys.rrkCurrentConfig: return RegistryHive.CurrentConfig;
					default: return RegistryHive.LocalMachine;
				}
			}
		}

		private RegistryKey BaseKey()
		{
			RegistryView view = (targetHive == OBDELIXTargetRegistryHive.trh64Bits) ? RegistryView.Registry64 : RegistryView.Registry32;
			return RegistryKey.OpenBaseKey(Hive, view);
		}

		private RegistryKey Open(string path, bool writable, bool create)
		{
			RegistryKey baseKey = BaseKey();
			string physical = PhysicalPath(path);
			if (string.IsNullOrEmpty(physical))
				return baseKey;
			return create ? baseKey.CreateSubKey(physical) : baseKey.OpenSubKey(physical, writable);
		}

		private RegistryKey OpenParent(string name, out string parent, out string last)
		{
			string full = PhysicalPath(subKey == null ? name : Combine(subKey, name));
			int i = full.LastIndexOf('\\');
			parent = (i < 0) ? string.Empty : full.Substring(0, i);
			last = full.Substring(i + 1);
			if (subKey == null)
			{
				i = name.Trim('\\').LastIndexOf('\\');
				return (i < 0) ? key.OpenSubKey(string.Empty, true) : key.OpenSubKey(name.Trim('\\').Substring(0, i), true);
			}
			RegistryKey baseKey = BaseKey();
			return string.IsNullOrEmpty(parent) ? baseKey.OpenSubKey(string.Empty, true) : baseKey.OpenSubKey(parent, true);
		}

		/// <summary>
		/// The path the view reads. Only off Windows, on a 64-bit system, in the 32-bit view:
		/// HKLM\SOFTWARE\x is HKLM\SOFTWARE\WOW6432Node\x, except SOFTWARE\Classes, where (as in
		/// HKCR and HKCU\Software\Classes) the CLSID, AppID, Interface and TypeLib keys are under
		/// WOW6432Node.
		/// </summary>
		private string PhysicalPath(string path)
		{
			if (targetHive != OBDELIXTargetRegistryHive.trh32Bits || !Environment.Is64BitOperatingSystem ||
				Environment.OSVersion.Platform == PlatformID.Win32NT || string.IsNullOrEmpty(path))
				return path;
			string[] parts = path.Split('\\');
			int classes = -1;
			switch (rootKey)
			{
				case OBDELIXRegistryRootKeys.rrkClassesRoot:
					classes = 0;
					break;
				case OBDELIXRegistryRootKeys.rrkLocalMachine:
				case OBDELIXRegistryRootKeys.rrkCurrentUser:
					if (parts.Length >= 2 && Same(parts[0], "SOFTWARE") && Same(parts[1], "Classes"))
						classes = 2;
					else if (rootKey == OBDELIXRegistryRootKeys.rrkLocalMachine && Same(parts[0], "SOFTWARE") && !(parts.Length >= 2 && Same(parts[1], "WOW6432Node")))
						return Insert(parts, 1);
					break;
			}
			if (classes >= 0 && parts.Length > classes)
			{
				foreach (string name in redirectedClassKeys)
				{
					if (Same(parts[classes], name))
						return Insert(parts, classes);
				}
			}
			return path;
		}

		private static bool Same(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		private static string Insert(string[] parts, int index)
		{
			string[] result = new string[parts.Length + 1];
			Array.Copy(parts, 0, result, 0, index);
			result[index] = "WOW6432Node";
			Array.Copy(parts, index, result, index + 1, parts.Length - index);
			return string.Join("\\", result);
		}

		#endregion
	}
}
