using System;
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
		/// The COM-creatable classes, by the base library's rule (Utilities.TypeRequiresRegistration).
		/// </summary>
		public override Type[] GetRegistrableTypesInAssembly(Assembly assembly)
		{
			return Array.FindAll(assembly.GetExportedTypes(), Utilities.TypeRequiresRegistration);
		}

		public override string GetProgIdForType(Type type)
		{
			return Marshal.GenerateProgIdForType(type);
		}
	}
}
