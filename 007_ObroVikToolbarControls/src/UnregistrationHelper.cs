using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ObroVik.ToolbarControls
{
	/// <summary>
	/// Created by InstallerUtils.AssemblyUninstall inside a temporary AppDomain, so the assembly it
	/// loads goes away with that domain. Removes the assembly's COM registration; the assembly stays
	/// in the global cache.
	/// </summary>
	internal class UnregistrationHelper : MarshalByRefObject
	{
		public void AssemblyUnregister(string fileName)
		{
			Assembly asm = Assembly.LoadFrom(fileName);
			RegistrationServices regServices = new RegistrationServices();
			regServices.UnregisterAssembly(asm);
		}
	}
}
