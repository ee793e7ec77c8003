// VsHost: the native add-in loader's part (adxloader.dll, not in this tree) when an add-in is registered
// (DllRegisterServer) or unregistered (DllUnregisterServer). The loader runs the add-in in an application
// domain whose base is the add-in's folder, creates ObroVik.SmartTag.OBDELIXLoaderSupport there and calls
// RegistrationService(register, <add-in assembly identity>, <log>). The loader makes its log
// <Documents>/ObroVik/adxloader.log (no adxloader.dll.manifest names another folder); the managed part
// appends to it.
//
//   VsHost.exe loader register|unregister <project folder> [<assembly identity>]
//
// The project folder is one that `VsHost.exe addin` makes; the identity defaults to its bin/Debug/<name>.dll's.
using System;
using System.IO;
using System.Reflection;
using ObroVik.SmartTag;

namespace VsHost
{
    internal static partial class Program
    {
        private static int Loader(string verb, string folder, string identity)
        {
            string bin = Path.Combine(folder, "bin", "Debug");
            identity = identity ?? AssemblyName.GetAssemblyName(Path.Combine(bin, Path.GetFileName(folder.TrimEnd('/')) + ".dll")).FullName;
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ObroVik", "adxloader.log");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            File.AppendAllText(log, string.Empty);
            long start = new FileInfo(log).Length;

            var domain = AppDomain.CreateDomain("adxloader", null, new AppDomainSetup { ApplicationBase = bin });
            var support = (OBDELIXLoaderSupport)domain.CreateInstanceFromAndUnwrap(typeof(OBDELIXLoaderSupport).Assembly.Location, typeof(OBDELIXLoaderSupport).FullName);
            int result = support.RegistrationService(verb == "register", identity, true);
            AppDomain.Unload(domain);

            Console.WriteLine("RegistrationService(" + (verb == "register") + ", \"" + identity + "\", True) = " + result);
            Console.WriteLine("log " + log + ":");
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                reader.BaseStream.Seek(start, SeekOrigin.Begin);
                Console.Write(reader.ReadToEnd());
            }
            return result;
        }
    }
}
