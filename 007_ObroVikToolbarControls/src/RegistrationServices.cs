using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using ObroVik.Projects.Common;

namespace ObroVik.ToolbarControls
{
	/// <summary>
	/// The registration services the installer calls (InstallerUtils, AssemblyInstaller,
	/// UnregistrationHelper), done by the base library's own COM registration
	/// (Utilities.Instance), which writes the CLSID and ProgID keys itself; the runtime's
	/// RegistrationServices does not register anything under Mono (NotImplementedException).
	/// </summary>
	internal class RegistrationServices : System.Runtime.InteropServices.RegistrationServices
	{
		/// <summary>
		/// The registry view of this process, the one the registration services write.
		/// </summary>
		private static OBDELIXTargetRegistryHive ProcessHive
		{
			get { return Environment.Is64BitProcess ? OBDELIXTargetRegistryHive.trh64Bits : OBDELIXTargetRegistryHive.trh32Bits; }
		}

		public override bool RegisterAssembly(Assembly assembly, AssemblyRegistrationFlags flags)
		{
			if (GetRegistrableTypesInAssembly(assembly).Length == 0)
				return false;
			Utilities.Instance.RegisterAssembly(assembly, (flags & AssemblyRegistrationFlags.SetCodeBase) != 0, true, ProcessHive, false);
			return true;
		}

		public override bool UnregisterAssembly(Assembly assembly)
		{
			if (GetRegistrableTypesInAssembly(assembly).Length == 0)
				return false;
			Utilities.Instance.UnregisterAssembly(assembly, true, ProcessHive, true, true);
			return true;
		}

		/// <summary>
		/// The COM-creatable classes: public, concrete, not generic and not imported, with a public
		/// default constructor, visible to COM (their own or their assembly's ComVisible, true when
		/// not given).
		/// </summary>
		public override Type[] GetRegistrableTypesInAssembly(Assembly assembly)
		{
			List<Type> types = new List<Type>();
			foreach (Type type in assembly.GetExportedTypes())
			{
				if (!type.IsClass || type.IsAbstract || type.IsGenericType || type.IsImport)
					continue;
				if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null) == null)
					continue;
				object[] attrs = type.GetCustomAttributes(typeof(ComVisibleAttribute), false);
				if (attrs.Length == 0)
					attrs = assembly.GetCustomAttributes(typeof(ComVisibleAttribute), false);
				if (attrs.Length == 0 || ((ComVisibleAttribute)attrs[0]).Value)
					types.Add(type);
			}
			return types.ToArray();
		}

		public override string GetProgIdForType(Type type)
		{
			return Marshal.GenerateProgIdForType(type);
		}
	}
}
