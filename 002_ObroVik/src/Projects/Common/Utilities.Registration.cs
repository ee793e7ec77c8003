using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// COM registration of managed assemblies and types, as regasm does it, written into the chosen
	/// registry view: the machine classes (admin) or the user's Software\Classes. The keys are
	/// written here (RegisterManagedType) rather than by RegistrationServices, so the same code
	/// works in both views and where the runtime has no registration services.
	/// </summary>
	internal partial class Utilities : MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// Registers every COM-creatable type of assembly and calls the types'
		/// [ComRegisterFunction] methods. setCodeBase writes the assembly's CodeBase;
		/// createVersionKey adds the InprocServer32\&lt;version&gt; subkey.
		/// </summary>
		public void RegisterAssembly(Assembly assembly, bool setCodeBase, bool admin, OBDELIXTargetRegistryHive targetHive, bool createVersionKey)
		{
			Type[] types = assembly.GetTypes();
			using (OBDELIXRegistryKey rootKey = OpenClassesRoot(admin, targetHive))
			{
				for (int i = 0; i < types.Length; i++)
				{
					if (TypeRequiresRegistration(types[i]))
						RegisterManagedType(rootKey, types[i], assembly.FullName, assembly.GetName().Version.ToString(),
							setCodeBase ? assembly.CodeBase : null, assembly.ImageRuntimeVersion, targetHive, createVersionKey, null);
				}
			}
			for (int i = 0; i < types.Length; i++)
			{
				if (TypeRequiresRegistration(types[i]))
					CallUserDefinedRegistrationMethod(types[i], true);
			}
		}

		/// <summary>
		/// Calls the types' [ComUnregisterFunction] methods, then removes the CLSID keys (and the
		/// ProgID keys when removeProgID is set) of every COM-creatable type of assembly.
		/// allTypes is kept for the callers; every type the assembly registers is removed.
		/// </summary>
		public void UnregisterAssembly(Assembly assembly, bool admin, OBDELIXTargetRegistryHive targetHive, bool allTypes, bool removeProgID)
		{
			Type[] types = assembly.GetTypes();
			for (int i = 0; i < types.Length; i++)
			{
				if (TypeRequiresRegistration(types[i]))
					CallUserDefinedRegistrationMethod(types[i], false);
			}
			using (OBDELIXRegistryKey rootKey = OpenClassesRoot(admin, targetHive))
			{
				for (int i = 0; i < types.Length; i++)
				{
					if (TypeRequiresRegistration(types[i]))
						UnregisterManagedType(rootKey, types[i], assembly.GetName().Version.ToString(), targetHive, removeProgID, null);
				}
			}
		}

		/// <summary>
		/// Registers one type (its keys only). customGuid replaces the type's CLSID when given.
		/// </summary>
		public void RegisterType(Type type, bool setCodeBase, bool admin, OBDELIXTargetRegistryHive targetHive, bool createVersionKey, string customGuid)
		{
			Assembly assembly = type.Assembly;
			using (OBDELIXRegistryKey rootKey = OpenClassesRoot(admin, targetHive))
			{
				RegisterManagedType(rootKey, type, assembly.FullName, assembly.GetName().Version.ToString(),
					setCodeBase ? assembly.CodeBase : null, assembly.ImageRuntimeVersion, targetHive, createVersionKey, customGuid);
			}
		}

		/// <summary>
		/// Removes one type's CLSID key (and its ProgID key when removeProgID is set).
		/// allTypes is kept for the callers.
		/// </summary>
		public void UnregisterType(Type type, bool admin, OBDELIXTargetRegistryHive targetHive, bool allTypes, bool removeProgID, string customGuid)
		{
			using (OBDELIXRegistryKey rootKey = OpenClassesRoot(admin, targetHive))
			{
				UnregisterManagedType(rootKey, type, type.Assembly.GetName().Version.ToString(), targetHive, removeProgID, customGuid);
			}
		}

		/// <summary>
		/// Reads back a key written under rootKey: gives the key's full name and the value named
		/// valueName (null when missing), or an empty string (and null) when the key is missing.
		/// </summary>
		public static string IsRegistryKeyWritten(OBDELIXRegistryKey rootKey, string subKey, string valueName, out object value)
		{
			value = null;
			using (OBDELIXRegistryKey key = rootKey.OpenSubKey(subKey, false))
			{
				if (key == null)
					return string.Empty;
				value = key.GetValue(valueName);
				return key.Name;
			}
		}

		/// <summary>
		/// The classes key of the view: HKCR for an administrator, else HKCU\Software\Classes.
		/// </summary>
		private static OBDELIXRegistryKey OpenClassesRoot(bool admin, OBDELIXTargetRegistryHive targetHive)
		{
			if (admin)
				return (targetHive == OBDELIXTargetRegistryHive.trh64Bits) ? OBDELIXRegistry.ClassesRoot64 : OBDELIXRegistry.ClassesRoot32;
			using (OBDELIXRegistryKey user = (targetHive == OBDELIXTargetRegistryHive.trh64Bits) ? OBDELIXRegistry.CurrentUser64 : OBDELIXRegistry.CurrentUser32)
			{
				return user.CreateSubKey("Software\\Classes");
			}
		}

		/// <summary>
		/// Writes the managed category under Component Categories once.
		/// </summary>
		private static void EnsureManagedCategoryExists(OBDELIXRegistryKey rootKey)
		{
			using (OBDELIXRegistryKey key = rootKey.CreateSubKey("Component Categories\\" + strManagedCategoryGuid))
			{
				if (key != null && key.GetValue("0") == null)
					key.SetValue("0", strManagedCategoryDescription);
			}
		}

		/// <summary>
		/// A COM-creatable class: public, concrete, not generic, with a public default constructor
		/// and visible to COM (its own or its assembly's ComVisible, true when not given).
		/// </summary>
		internal static bool TypeRequiresRegistration(Type type)
		{
			if (!type.IsClass || type.IsAbstract || type.IsGenericType || type.IsImport)
				return false;
			if (!(type.IsPublic || type.IsNestedPublic))
				return false;
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null) == null)
				return false;
			for (Type t = type; t != null; t = t.DeclaringType)
			{
				if (t.IsNested && !t.IsNestedPublic)
					return false;
			}
			object[] attrs = type.GetCustomAttributes(typeof(ComVisibleAttribute), false);
			if (attrs.Length > 0)
				return ((ComVisibleAttribute)attrs[0]).Value;
			attrs = type.Assembly.GetCustomAttributes(typeof(ComVisibleAttribute), false);
			if (attrs.Length > 0)
				return ((ComVisibleAttribute)attrs[0]).Value;
			return true;
		}

		/// <summary>
		/// Calls the first static [ComRegisterFunction] ([ComUnregisterFunction]) method found on
		/// the type or its base types, with the type or with the CLSID key name.
		/// </summary>
		private static void CallUserDefinedRegistrationMethod(Type type, bool register)
		{
			Type attrType = register ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
			for (Type current = type; current != null; current = current.BaseType)
			{
				MethodInfo[] methods = current.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
				for (int i = 0; i < methods.Length; i++)
				{
					if (methods[i].GetCustomAttributes(attrType, true).Length == 0)
						continue;
					ParameterInfo[] parameters = methods[i].GetParameters();
					object arg = type;
					if (parameters.Length == 1 && parameters[0].ParameterType == typeof(string))
						arg = "HKEY_CLASSES_ROOT\\CLSID\\{" + Marshal.GenerateGuidForType(type).ToString().ToUpperInvariant() + "}";
					try
					{
						methods[i].Invoke(null, new object[] { arg });
					}
					catch (TargetInvocationException e)
					{
						throw e.InnerException;
					}
					return;
				}
			}
		}
	}
}
