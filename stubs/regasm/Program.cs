// Stand-in for the .NET Framework's Assembly Registration Tool (regasm.exe), which is neither in this tree nor
// served here. In an Express edition the registrar extracts it into <project>/_regasm and runs
// `regasm "<assembly>" /codebase` and `regasm /u "<assembly>" /codebase`. It does what regasm does with these
// arguments: for the assembly's public COM-visible classes with a default constructor it writes the ProgID and
// CLSID keys (InprocServer32: mscoree.dll, Class, Assembly, RuntimeVersion, CodeBase with /codebase) and calls
// their [ComRegisterFunction] methods; with /u it calls their [ComUnregisterFunction] methods and removes the keys.
// The work is the base library's COM registration (Utilities.RegisterAssembly / UnregisterAssembly, as the
// Visual Studio stand-in's build calls it: HKCR, the 32-bit view of the 32-bit regasm, with the version key),
// reached by reflection in the ObroVik.Projects.Common.dll beside the assembly, since the base library embeds
// this program; on Linux its P/Invokes (kernel32, in the smart tag's registration) need its .dll.config and the
// stubs/win32 files beside it, as VsHost's add-in output has them. Exit code 0, or 100 with the error on stderr.
using System;
using System.IO;
using System.Reflection;

namespace ObroVik.Stubs.RegAsm
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			bool unregister = false;
			bool codeBase = false;
			string path = null;
			foreach (string arg in args)
			{
				if (arg.Equals("/u", StringComparison.OrdinalIgnoreCase) || arg.Equals("/unregister", StringComparison.OrdinalIgnoreCase))
					unregister = true;
				else if (arg.Equals("/codebase", StringComparison.OrdinalIgnoreCase))
					codeBase = true;
				else
					path = arg;
			}
			try
			{
				if (path == null)
					throw new ArgumentException("No input file has been specified.");
				path = Path.GetFullPath(path);
				Assembly assembly = Assembly.LoadFrom(path);
				Assembly library = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(path), "ObroVik.Projects.Common.dll"));
				Type utilities = library.GetType("ObroVik.Projects.Common.Utilities", true);
				object instance = utilities.GetProperty("Instance").GetValue(null, null);
				object hive = Enum.Parse(library.GetType("ObroVik.Projects.Common.OBDELIXTargetRegistryHive", true), "trh32Bits");
				try
				{
					if (unregister)
						utilities.GetMethod("UnregisterAssembly").Invoke(instance, new object[] { assembly, true, hive, true, true });
					else
						utilities.GetMethod("RegisterAssembly").Invoke(instance, new object[] { assembly, codeBase, true, hive, true });
				}
				catch (TargetInvocationException ex)
				{
					throw ex.InnerException;
				}
				Console.WriteLine(unregister ? "Types un-registered successfully" : "Types registered successfully");
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("RegAsm : error RA0000 : " + ex.Message);
				return 100;
			}
		}
	}
}
