using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace ObroVik.Tests.PelteLor
{
    // The setup custom action PelteLor.exe (015): Install, Uninstall, other modes. The collection keeps
    // other tests that write HKLM\SOFTWARE\ObroVik from running alongside (Uninstall may remove it).
    [Collection("ObroVik registry")]
    public class PelteLorTests : IDisposable
    {
        const string Products = @"SOFTWARE\ObroVik\InstalledProducts";
        const string Product = Products + @"\ObroVik 9 for Microsoft Office and .NET";
        const string OtherProduct = Products + @"\ObroVik 9 for Microsoft Office and C#";
        const string NetFx = @"SOFTWARE\Microsoft\.NETFramework";
        const string NetFx4 = NetFx + @"\v4.0.30319";
        const string AssemblyFolder = NetFx4 + @"\AssemblyFoldersEx\ObroVik for Microsoft Office and .NET";
        const string UserSettings = @"SOFTWARE\ObroVik\User Settings";

        static readonly string Exe = Repo.Exe("015_PelteLor", "PelteLor.exe");
        readonly bool hadMachineKey = Exists(Registry.LocalMachine, @"SOFTWARE\ObroVik");
        readonly bool hadUserKey = Exists(Registry.CurrentUser, @"SOFTWARE\ObroVik");
        readonly bool hadNetFx = Exists(Registry.LocalMachine, NetFx);
        readonly bool hadNetFx4 = Exists(Registry.LocalMachine, NetFx4);
        readonly string dir = Repo.TempDir();

        // A product folder as setup lays it out, with a main library that is not activated.
        public PelteLorTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "Bin"));
            File.WriteAllBytes(Path.Combine(dir, "Bin", "ObroVik.MSO.2005.dll"), new byte[] { 0x13, 0x37, 0x42, 0x00 });
            Directory.CreateDirectory(Path.Combine(dir, "Demo Projects", "Excel"));
        }

        public void Dispose()
        {
            foreach (var key in new[] { Product, OtherProduct })
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            Registry.CurrentUser.DeleteSubKeyTree(UserSettings + @"\ObroVik 9 for Microsoft Office and .NET", false);
            Registry.CurrentUser.DeleteSubKeyTree(UserSettings + @"\ObroVik 9 for Microsoft Office and C#", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\ObroVik\RunTimeData", false);
            Registry.LocalMachine.DeleteSubKeyTree(AssemblyFolder, false);
            if (!hadMachineKey) Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\ObroVik", false);
            if (!hadUserKey) Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\ObroVik", false);
            if (!hadNetFx4) Registry.LocalMachine.DeleteSubKeyTree(NetFx4, false);
            if (!hadNetFx) Registry.LocalMachine.DeleteSubKeyTree(NetFx, false);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void InstallRecordsTheTrialProductAndStopsAtTheActivationCheck()
        {
            var (code, message) = RunMain("Install", dir, "1", "0", "1", "0", "1", "0");

            Assert.Equal(1, code);
            Assert.Equal("ObroVik for Microsoft Office and .NET library is not activated!", message);
            using (var key = Registry.LocalMachine.OpenSubKey(Product))
            {
                Assert.Equal(1, key.GetValue("VS2010"));
                Assert.Equal(1, key.GetValue("VS12"));
                Assert.Equal(1, key.GetValue("VS15"));
                Assert.Null(key.GetValue("VS11"));
                Assert.Matches(@"^\d+\.\d+\.\d+ \.NET$", (string)key.GetValue("Version"));
                Assert.Equal("Trial", key.GetValue("Edition"));
            }
            // Nothing after the check ran: the assembly folder is not registered.
            Assert.False(Exists(Registry.LocalMachine, AssemblyFolder));
        }

        [Fact]
        public void MissingArgumentsAreReportedWithExitCode1()
        {
            var (code, message) = RunMain();

            Assert.Equal(1, code);
            Assert.Contains("outside the bounds of the array", message);
        }

        [Fact]
        public void QuotedArgumentsAreUnquoted()
        {
            var (code, message) = RunMain("Install", "\"" + dir + "\"", "\"1\"", "0", "0", "0", "0", "0");

            // The check found the library in the unquoted folder, and "1" in quotes set its flag.
            Assert.Equal("ObroVik for Microsoft Office and .NET library is not activated!", message);
            using (var key = Registry.LocalMachine.OpenSubKey(Product))
                Assert.Equal(1, key.GetValue("VS2010"));

            Assert.Equal(0, RunMain("Uninstall", "\"" + dir + "\"", "1", "0", "1", "0", "1", "0").Code);
            Assert.False(Directory.Exists(Path.Combine(dir, "Demo Projects")));
        }

        [Fact]
        public void UninstallRemovesTheProductKeysAndDemoProjects()
        {
            RunMain("Install", dir, "1", "0", "1", "0", "1", "0");
            Registry.LocalMachine.CreateSubKey(AssemblyFolder).Close();
            Registry.CurrentUser.CreateSubKey(UserSettings + @"\ObroVik 9 for Microsoft Office and .NET").Close();

            // BeforeUninstall reports that the library in Bin cannot be loaded, and goes on.
            Assert.Equal(0, RunMain("Uninstall", dir, "1", "0", "1", "0", "1", "0").Code);

            Assert.False(Exists(Registry.LocalMachine, Product));
            Assert.False(Exists(Registry.LocalMachine, AssemblyFolder));
            Assert.False(Exists(Registry.CurrentUser, UserSettings));
            Assert.False(Directory.Exists(Path.Combine(dir, "Demo Projects")));
        }

        [Fact]
        public void UninstallKeepsTheKeysOfOtherProducts()
        {
            RunMain("Install", dir, "1", "0", "1", "0", "1", "0");
            Registry.LocalMachine.CreateSubKey(OtherProduct).Close();
            Registry.CurrentUser.CreateSubKey(UserSettings + @"\ObroVik 9 for Microsoft Office and C#").Close();
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ObroVik\RunTimeData").Close();

            Assert.Equal(0, RunMain("Uninstall", dir, "1", "0", "1", "0", "1", "0").Code);

            Assert.False(Exists(Registry.LocalMachine, Product));
            Assert.True(Exists(Registry.LocalMachine, OtherProduct));
            Assert.True(Exists(Registry.CurrentUser, UserSettings + @"\ObroVik 9 for Microsoft Office and C#"));
            Assert.True(Exists(Registry.CurrentUser, @"SOFTWARE\ObroVik\RunTimeData"));
        }

        [Fact]
        public void UnregisteringTheLastAssemblyRemovesTheProductKey()
        {
            var asm = typeof(PelteLorTests).Assembly;
            Registry.LocalMachine.CreateSubKey(Product + @"\" + asm.FullName).Close();

            new global::PelteLor.UnregistrationHelper().AssemblyUnregister(asm.Location, false);

            Assert.False(Exists(Registry.LocalMachine, Product));
        }

        [Fact]
        public void OtherModesDoNothing()
        {
            var run = Repo.Run(Exe, "Repair", dir, "1", "0", "1", "0", "1", "0");

            Assert.Equal(0, run.Code);
            Assert.False(Exists(Registry.LocalMachine, Product));
            Assert.True(Directory.Exists(Path.Combine(dir, "Demo Projects")));
        }

        [Fact]
        public void ProductKeysToDeleteArePickedBySubstringIgnoringCase()
        {
            Assert.True(global::PelteLor.Globals.IndexOfOBDELIXString("ObroVik.MSO.2005, Version=9.0.0.0, Culture=neutral", "ObroVik.MSO") >= 0);
            Assert.True(global::PelteLor.Globals.IndexOfOBDELIXString("Legacy obrovik.smarttag.2005", "ObroVik.SmartTag") >= 0);
            Assert.Equal(-1, global::PelteLor.Globals.IndexOfOBDELIXString("ObroVik.Design.2005", "ObroVik.RTD"));
        }

        static bool Exists(RegistryKey root, string path)
        {
            using (var key = root.OpenSubKey(path))
                return key != null;
        }

        // Runs PelteLor's Main in this process on a UI thread of its own. It reports errors in MessageBoxes;
        // a timer on that thread reads the message of each box shown there (Mono's MessageBoxForm keeps it
        // in msgbox_text) and closes the box, so Main goes on and returns its exit code.
        static (int Code, string Message) RunMain(params string[] args)
        {
            var main = typeof(global::PelteLor.MainClass).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            int code = -1;
            string message = null;
            var thread = new Thread(() =>
            {
                using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        foreach (Form form in Application.OpenForms)
                        {
                            var text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                            if (text != null && !form.InvokeRequired)
                            {
                                message = (message == null ? "" : message + "\n") + (string)text.GetValue(form);
                                form.Close();
                                break;
                            }
                        }
                    };
                    timer.Start();
                    code = (int)main.Invoke(null, new object[] { args });
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join(60000);
            return (code, message);
        }
    }
}
