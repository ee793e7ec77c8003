// VsHost: does Visual Studio's part for the ObroVik package. It opens a stand-in solution with one C#
// add-in project, creates the package and sites it (IVsPackage.SetSite with the stand-in service
// provider), and runs menu commands through the package's IOleCommandTarget (QueryStatus, then Exec),
// as Visual Studio does when the user picks the menu item. It also does regasm's part: it calls the
// package assembly's [ComRegisterFunction]/[ComUnregisterFunction] methods.
//
//   VsHost.exe status [<project folder>]          QueryStatus of every package command
//   VsHost.exe run <command> [<project folder>]   QueryStatus and Exec of one command (e.g. cmdSignAssemblies)
//   VsHost.exe about                              the About-box details (IVsInstalledProduct)
//   VsHost.exe register | unregister              regasm /codebase of the package assembly
//   VsHost.exe hive                               what Visual Studio 8.0 ... 14.0 find of the package in their registry
//   VsHost.exe designer <module> [verbs|verb "<verb>"|edit <component> <property>]   a module in its designer (Designers.cs)
//   VsHost.exe newproject <file.vsz> <name> [<folder>]           run a new-project wizard (see Wizards.cs)
//   VsHost.exe newitem <file.vsz> <item name> <project file>     run an add-new-item wizard (see Wizards.cs)
//   VsHost.exe addin addin|rtd|smarttag [<parent folder>]       make a built add-in project (see Addins.cs)
//   VsHost.exe loader register|unregister <project folder> [<identity>]   the native loader's registration (Loader.cs)
//   VsHost.exe publish clickonce|msi|show <project folder> ...    Create Web Setup, then publish (see Publish.cs)
//   VsHost.exe xforms [<class to pick>]                         011's X-Forms class editor on a stand-in project (XForms.cs)
//
// Without a project folder VsHost makes one as `addin` does: <temp>/VsHost/MyAddin1 (MyAddin1.csproj referencing
// ObroVik.MSO.2005, bin/Debug/MyAddin1.dll, Loader folder with the loaders and manifest).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using ObroVik.Wizard;
using VisualStudio.Stubs;

namespace VsHost
{
    internal static partial class Program
    {
        // The stand-in is Visual Studio 2015: its registry root is Software\Microsoft\VisualStudio\14.0.
        private const string VsVersion = "14.0";

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: VsHost.exe status|run <command>|about|register|unregister|hive [<project folder>]");
                return 2;
            }
            try
            {
                InstallVisualStudio();
                InstallProduct();
                switch (args[0])
                {
                    case "status":
                        return Status(args.Length > 1 ? args[1] : null);
                    case "run":
                        return Run(args[1], args.Length > 2 ? args[2] : null);
                    case "about":
                        return About();
                    case "register":
                    case "unregister":
                        return Register(args[0] == "register");
                    case "designer":
                        return Designer(args);
                    case "newproject":
                        return NewProject(args[1], args[2], args.Length > 3 ? args[3] : null);
                    case "newitem":
                        return NewItem(args[1], args[2], args[3]);
                    case "addin":
                        return MakeAddin(args[1], args.Length > 2 ? args[2] : null);
                    case "loader":
                        return Loader(args[1], args[2], args.Length > 3 ? args[3] : null);
                    case "publish":
                        return Publish(args);
                    case "xforms":
                        return XForms(args);
                    case "hive":
                        PrintRegistration(typeof(OBDELIXPackage).GUID);
                        return 0;
                    default:
                        Console.WriteLine("unknown verb: " + args[0]);
                        return 2;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex);
                return 1;
            }
        }

        private static int Status(string folder)
        {
            var package = OpenAndSite(folder, out _);
            foreach (var command in Commands())
                Console.WriteLine(QueryStatus(package, command.Key, command.Value));
            return 0;
        }

        private static int Run(string commandName, string folder)
        {
            var package = OpenAndSite(folder, out _);
            var commands = Commands();
            if (!commands.TryGetValue(commandName, out var id))
            {
                Console.WriteLine("unknown command: " + commandName);
                return 2;
            }
            Console.WriteLine(QueryStatus(package, commandName, id));

            // Visual Studio's main window notices the windows the package opens; VsHost names them.
            var seen = new HashSet<Form>();
            var watch = new Timer { Interval = 300 };
            watch.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                    if (seen.Add(form))
                        Console.WriteLine("window: " + Describe(form));
            };
            watch.Start();

            var group = GuidList.guidOBDELIXPackageCmdSet;
            int hr = ((IOleCommandTarget)package).Exec(ref group, id, 0, IntPtr.Zero, IntPtr.Zero);
            watch.Stop();
            Console.WriteLine("Exec " + commandName + ": 0x" + hr.ToString("X8"));
            ((IVsPackage)package).Close();
            return hr == 0 ? 0 : 1;
        }

        // A window as the user sees it: its class, its title and, for a message box (Mono's or the
        // product's MessageBoxExForm), its text.
        private static string Describe(Form form)
        {
            var label = form.Controls.Find("messageLabel", true).FirstOrDefault();
            return (form.GetType().FullName + " \"" + form.Text + "\"" + (label != null ? ": " + label.Text : MessageText(form))).Replace(Environment.NewLine, " ");
        }

        private static int About()
        {
            var package = OpenAndSite(null, out _);
            var product = (ObroVik.Projects.Common.IVsInstalledProduct)package;
            Console.WriteLine("OfficialName: 0x{0:X8} \"{1}\"", product.OfficialName(out var name), name);
            Console.WriteLine("ProductID: 0x{0:X8} \"{1}\"", product.ProductID(out var pid), pid);
            Console.WriteLine("ProductDetails: 0x{0:X8} \"{1}\"", product.ProductDetails(out var details), details);
            Console.WriteLine("IdBmpSplash: 0x{0:X8} {1}", product.IdBmpSplash(out var bmp), bmp);
            Console.WriteLine("IdIcoLogoForAboutbox: 0x{0:X8} {1}", product.IdIcoLogoForAboutbox(out var ico), ico);
            return 0;
        }

        // regasm's part: the assembly's COM (un)register functions, called with each type regasm registers
        // (public, not abstract, with a public default constructor, visible to COM).
        private static int Register(bool register)
        {
            var attribute = register ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
            var assembly = typeof(OBDELIXPackage).Assembly;
            int result = 0;
            foreach (var type in assembly.GetExportedTypes().Where(ObroVik.Projects.Common.Utilities.TypeRequiresRegistration))
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Where(m => m.IsDefined(attribute, false)))
                {
                    try
                    {
                        method.Invoke(null, new object[] { type });
                        Console.WriteLine(method.DeclaringType.FullName + "." + method.Name + ": done");
                    }
                    catch (TargetInvocationException ex)
                    {
                        Console.WriteLine(method.DeclaringType.FullName + "." + method.Name + ": " + ex.InnerException);
                        result = 1;
                    }
                }
            return result;
        }

        // What Visual Studio 8.0 ... 14.0 find of the package in their registry hives.
        private static void PrintRegistration(Guid package)
        {
            string pkg = package.ToString("B");
            foreach (var version in new[] { "8.0", "9.0", "10.0", "11.0", "12.0", "14.0" })
            {
                using (var root = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\VisualStudio\" + version))
                {
                    if (root == null)
                        continue;
                    Console.WriteLine("hive " + version + ":");
                    using (var key = root.OpenSubKey(@"Packages\" + pkg))
                        if (key != null)
                            foreach (var name in key.GetValueNames())
                                Console.WriteLine("  Packages\\" + pkg + " " + (name.Length == 0 ? "@" : name) + " = " + key.GetValue(name));
                    using (var key = root.OpenSubKey("Menus"))
                        if (key?.GetValue(pkg) != null)
                            Console.WriteLine("  Menus " + pkg + " = " + key.GetValue(pkg));
                    using (var key = root.OpenSubKey("AutoLoadPackages"))
                        if (key != null)
                            foreach (var context in key.GetSubKeyNames())
                                using (var sub = key.OpenSubKey(context))
                                    if (sub?.GetValue(pkg) != null)
                                        Console.WriteLine("  AutoLoadPackages\\" + context + " " + pkg + " = " + sub.GetValue(pkg));
                    using (var key = root.OpenSubKey("InstalledProducts"))
                        if (key != null)
                            foreach (var product in key.GetSubKeyNames())
                                using (var sub = key.OpenSubKey(product))
                                    if (string.Equals(sub?.GetValue("Package") as string, pkg, StringComparison.OrdinalIgnoreCase))
                                        Console.WriteLine("  InstalledProducts\\" + product + " Package = " + pkg);
                }
            }
        }

        // The stand-in IDE's installation record, as Visual Studio 2015 setup leaves it:
        // HKLM\Software\Microsoft\VisualStudio\14.0 InstallDir = <VsHost folder>/Common7/IDE/.
        // Every verb passes here (Main), as every run is on a machine with Windows and Visual Studio installed.
        private static void InstallVisualStudio()
        {
            // Windows has HKEY_CLASSES_ROOT\CLSID and HKEY_LOCAL_MACHINE\Software\Classes\CLSID, where the
            // registrar checks that it may register; Mono's file registry starts without them.
            Registry.ClassesRoot.CreateSubKey("CLSID").Close();
            Registry.LocalMachine.CreateSubKey(@"Software\Classes\CLSID").Close();
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\VisualStudio\" + VsVersion))
            {
                if (key.GetValue("InstallDir") == null)
                {
                    var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Common7", "IDE") + Path.DirectorySeparatorChar;
                    Directory.CreateDirectory(dir);
                    key.SetValue("InstallDir", dir);
                }
                InstallLanguages(key);
            }
        }

        // Opens the solution with the add-in project, selects the project in Solution Explorer,
        // creates the package and sites it.
        private static OBDELIXPackage OpenAndSite(string folder, out Dte dte)
        {
            folder = folder ?? MakeAddinProject();
            dte = new Dte(VsVersion, IntPtr.Zero);
            dte.Solution.Create(folder, Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar)));
            var project = dte.Solution.AddFromFile(Directory.GetFiles(folder, "*.csproj").Single(), false);
            dte.Select(project);
            Console.WriteLine("solution: " + dte.Solution.FullName + ", project " + project.Name);

            var package = new OBDELIXPackage();
            int hr = ((IVsPackage)package).SetSite(new VisualStudio.Stubs.ServiceProvider(dte));
            Console.WriteLine("SetSite: 0x" + hr.ToString("X8"));
            return package;
        }

        // The package's commands by name, as its command table lists them.
        private static Dictionary<string, uint> Commands()
        {
            return typeof(PkgCmdIDList).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => !f.Name.StartsWith("cmd_adxnet_wizard"))
                .ToDictionary(f => f.Name, f => (uint)f.GetValue(null));
        }

        private static string QueryStatus(OBDELIXPackage package, string name, uint id)
        {
            var group = GuidList.guidOBDELIXPackageCmdSet;
            var cmds = new[] { new OLECMD { cmdID = id } };
            int hr = ((IOleCommandTarget)package).QueryStatus(ref group, 1, cmds, IntPtr.Zero);
            var flags = (OLECMDF)cmds[0].cmdf;
            return string.Format("QueryStatus {0}: 0x{1:X8} {2}", name, hr, flags);
        }

        // A C# add-in project as the product's new-project wizard leaves it, built (Addins.cs), its module
        // MyAddin1.AddinModule deriving from the given runtime module class (the add-in module by default).
        private static string MakeAddinProject(Type moduleType = null)
        {
            moduleType = moduleType ?? typeof(ObroVik.MSO.OBDELIXAddinModule);
            var folder = Path.Combine(Path.GetTempPath(), "VsHost", "MyAddin1");
            string references = "ObroVik.MSO.2005;System.Windows.Forms";
            if (moduleType == typeof(ObroVik.RTD.ADXRTDServerModule))
                references += ";ObroVik.RTD.2005";
            if (moduleType == typeof(ObroVik.SmartTag.OBDELIXSmartTagModule))
                references += ";ObroVik.SmartTag.2005";
            MakeProject(folder, "MyAddin1", references, moduleType,
@"namespace MyAddin1
{
    public partial class AddinModule : " + moduleType.FullName + @"
    {
    }
}
", (module, addinModule) =>
            {
                if (moduleType == typeof(ObroVik.SmartTag.OBDELIXSmartTagModule))
                    DefineSmartTagClasses(module, "MyAddin1", addinModule);
            });
            return folder;
        }
    }
}
