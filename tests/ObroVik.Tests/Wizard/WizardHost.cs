using System;
using System.IO;

namespace ObroVik.Tests.Wizard
{
    // Runs examples/VsHost with a registry and home of the test's own (Mono's file registry:
    // MONO_REGISTRY_PATH for HKLM, HOME for HKCU).
    static class WizardHost
    {
        public static readonly string Exe = Repo.Exe("examples/VsHost", "VsHost.exe");
        public static readonly string Ide = Path.Combine(Path.GetDirectoryName(Exe), "Common7", "IDE");

        public static (int Code, string Out) Run(string dir, params string[] args)
        {
            var names = new[] { "MONO_REGISTRY_PATH", "HOME", "TMPDIR" };
            var saved = Array.ConvertAll(names, Environment.GetEnvironmentVariable);
            var values = new[] { Path.Combine(dir, "reg"), Path.Combine(dir, "home"), dir };
            try
            {
                for (int i = 0; i < names.Length; i++)
                    Environment.SetEnvironmentVariable(names[i], values[i]);
                var (code, output, err) = Repo.Run(Exe, args);
                return (code, output + err);
            }
            finally
            {
                for (int i = 0; i < names.Length; i++)
                    Environment.SetEnvironmentVariable(names[i], saved[i]);
            }
        }

        // A .vsz file naming the wizard's ProgId and its parameters, as the product's registration writes one.
        public static string Vsz(string dir, string progId, params string[] parameters)
        {
            var file = Path.Combine(dir, "wizard.vsz");
            File.WriteAllText(file, "VSWIZARD 7.0\r\nWizard=" + progId + "\r\n" + string.Concat(Array.ConvertAll(parameters, p => "Param=\"" + p + "\"\r\n")));
            return file;
        }

        // The Visual Studio versions the product's installer recorded (here 2015, VsHost's version).
        public static void RecordInstalledFor2015(string dir)
        {
            var folder = Path.Combine(dir, "reg", "LocalMachine", "software", "obrovik", "installedproducts", "obrovik 9 for microsoft office and .net");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "values.xml"), "<values>\n<value name=\"VS14\"\ntype=\"int\">1</value>\n</values>");
        }
    }
}
