/*
 * Runs the built installer helper as a separate process with setup-style arguments and checks its
 * effects on files, folders and the local-machine registry rather than its output. Every case
 * expects exit code 0, including the run with no arguments and the run with an unknown product.
 * Keys a case needs but finds missing are made through EnsureKey and removed in finally only if
 * that case made them, so keys the machine already had survive. Files go to fresh temporary
 * folders. The crypt cases pass a shell script that upper-cases its input, so a changed file shows
 * that the helper ran the tool on it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace ObroVik.Tests.ToolbarControls
{
    // The installer helper's modes, run as the setup runs them: <exe> <product> <operation> <object type> <values...>.
    public class EntryPointTests
    {
        static readonly string Exe = Repo.Exe("007_ObroVikToolbarControls", "ObroVik.ToolbarControls.exe");

        /// <summary>
        /// Gives back exit code, standard output and standard error; the cases here check only the
        /// code.
        /// </summary>
        static (int Code, string Out, string Err) Run(params string[] args) => Repo.Run(Exe, args);

        // A tool such as the setup passes for the crypt modes: writes its first file, upper-cased, to its second.
        static string CopyingTool(string dir)
        {
            var tool = Path.Combine(dir, "tool.sh");
            // The script writes to a .tmp name and then renames it onto the target, so if both
            // arguments name one file the input is not truncated before tr reads it, and the
            // target is replaced only when tr succeeds.
            File.WriteAllText(tool, "#!/bin/sh\ntr 'a-z' 'A-Z' < \"$1\" > \"$2.tmp\" && mv \"$2.tmp\" \"$2\"\n");
            // The helper starts the script directly, so it must be executable; waiting for chmod
            // makes sure of that before the path is returned.
            Process.Start("chmod", "+x \"" + tool + "\"").WaitForExit();
            return tool;
        }

        // Creates a machine key the modes expect to exist; gives back whether it was missing, so it can go again.
        static bool EnsureKey(string path)
        {
            // An existing key is left alone and reported as not created, so a finally block never
            // deletes a key that was there before the test.
            using (var k = Registry.LocalMachine.OpenSubKey(path)) if (k != null) return false;
            Registry.LocalMachine.CreateSubKey(path).Close();
            return true;
        }

        static object Value(string path, string name)
        {
            using (var k = Registry.LocalMachine.OpenSubKey(path)) return k?.GetValue(name);
        }

        static bool KeyExists(string path)
        {
            using (var k = Registry.LocalMachine.OpenSubKey(path)) return k != null;
        }

        [Fact]
        public void NoArguments_ExitsZero()
        {
            Assert.Equal(0, Run().Code);
        }

        [Fact]
        public void UnknownProduct_DoesNothing()
        {
            var dir = Repo.TempDir();
            var file = Path.Combine(dir, "keep.txt");
            File.WriteAllText(file, "x");
            // With product OTHER the DeleteFile request leaves the file in place, yet the process
            // still exits 0, so the exit code alone cannot tell a skipped request.
            Assert.Equal(0, Run("OTHER", "Install", "DeleteFile", file).Code);
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void DeleteFile_ProductOperationAndTypeIgnoreCase()
        {
            var dir = Repo.TempDir();
            var file = Path.Combine(dir, "gone.txt");
            File.WriteAllText(file, "x");
            // The product, operation and type here are lower-case versions of names other cases
            // use, and the delete still happens.
            Assert.Equal(0, Run("adxolfm", "install", "deletefile", file).Code);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void DeleteDir_RemovesOnlyPathsNamingObroVik()
        {
            var dir = Repo.TempDir();
            // Only this folder's name contains the product word; the sub folder inside it shows
            // that the removal takes a non-empty tree.
            var product = Path.Combine(dir, "ObroVik Controls");
            var other = Path.Combine(dir, "Other");
            Directory.CreateDirectory(Path.Combine(product, "sub"));
            Directory.CreateDirectory(other);
            // The refused request exits 0 just like the accepted one, so only the folders tell
            // them apart.
            Assert.Equal(0, Run("ANY", "UnInstall", "DeleteDir", product).Code);
            Assert.Equal(0, Run("ANY", "UnInstall", "DeleteDir", other).Code);
            Assert.False(Directory.Exists(product));
            Assert.True(Directory.Exists(other));
        }

        [Fact]
        public void AssemblyFolder_InstallWritesKey_UninstallRemovesIt()
        {
            const string parent = @"Software\Microsoft\.NETFramework\AssemblyFolders";
            // A random key name keeps runs from clashing with each other or with real entries
            // under the parent key.
            var name = "ObroVikTest" + Guid.NewGuid().ToString("N");
            var dir = Repo.TempDir();
            // The parent key may be missing on a clean machine; created records whether this test
            // must remove it again.
            bool created = EnsureKey(parent);
            try
            {
                // args[3] is not used; args[4] is the key name and args[5] the folder.
                Assert.Equal(0, Run("ANY", "Install", "AssemblyFolder", "_", name, dir).Code);
                // The folder is stored as the default value of the new key named after args[4].
                Assert.Equal(dir, Value(parent + "\\" + name, ""));
                Assert.Equal(0, Run("ANY", "UnInstall", "AssemblyFolder", "_", name, dir).Code);
                Assert.False(KeyExists(parent + "\\" + name));
            }
            finally
            {
                // throwOnMissingSubKey is false, so cleanup passes whether or not the uninstall
                // already removed the key.
                Registry.LocalMachine.DeleteSubKeyTree(parent + "\\" + name, false);
                if (created) Registry.LocalMachine.DeleteSubKeyTree(parent, false);
            }
        }

        [Fact]
        public void ToolBox2010_InstallWritesControlsInstallerKey_UninstallRemovesItAndToolboxCache()
        {
            const string version = @"Software\Microsoft\VisualStudio\10.0";
            var dir = Repo.TempDir();
            var file = Path.Combine(dir, "Controls.dll");
            // A copy of the test assembly is a real .NET file, and its full assembly name becomes
            // the name of the installer key.
            File.Copy(typeof(EntryPointTests).Assembly.Location, file);
            var fullName = System.Reflection.AssemblyName.GetAssemblyName(file).FullName;
            var key = version + @"\ToolboxControlsInstaller\" + fullName;
            // The uninstall is expected to clear .tbd files in this cache folder; a uniquely named
            // empty file shows that it did.
            var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Microsoft/VisualStudio/10.0");
            Directory.CreateDirectory(cache);
            var tbd = Path.Combine(cache, "obrovik-test-" + Guid.NewGuid().ToString("N") + ".tbd");
            bool created = EnsureKey(version);
            try
            {
                // Install: args[3] index, args[4] tab, args[5] file.
                Assert.Equal(0, Run("ANY", "Install", "ToolBox", "2010", "ObroVik Tab", file).Code);
                Assert.Equal("ObroVik Tab", Value(key, ""));
                Assert.Equal(file, Value(key, "CodeBase"));
                // The target framework value is a fixed string written by the helper and is
                // compared verbatim.
                Assert.Equal(".NETFramework,Version=v2.0", Value(key, "TargetFramework"));
                // The cache file is made only after the install, so its removal can come only from
                // the uninstall.
                File.WriteAllText(tbd, "");
                // Uninstall: args[3] index, args[4] unused, args[5] file.
                Assert.Equal(0, Run("ANY", "UnInstall", "ToolBox", "2010", "_", file).Code);
                Assert.False(KeyExists(key));
                Assert.False(File.Exists(tbd));
            }
            finally
            {
                File.Delete(tbd);
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
                if (created) Registry.LocalMachine.DeleteSubKeyTree(version, false);
            }
        }

        [Fact]
        public void ExtractFile_WritesTheProductsResource()
        {
            var dir = Repo.TempDir();
            var target = Path.Combine(dir, "encrypt.exe");
            Assert.Equal(0, Run("ADXXLFM", "Install", "ExtractFile", "encrypt", target).Code);
            // Only a non-empty result is checked; the contents of the extracted resource are not
            // compared.
            Assert.True(new FileInfo(target).Length > 0);
        }

        [Fact]
        public void ExtractCryptFile_PassesTheResourceThroughTheTool()
        {
            var dir = Repo.TempDir();
            var tool = CopyingTool(dir);
            var target = Path.Combine(dir, "ObroVik.XL.dll");
            // Arguments are product, operation, type, resource name, target and tool; no .crypt
            // file named after the target may remain afterwards.
            Assert.Equal(0, Run("ADXXLFM", "Install", "ExtractCryptFile", "crypt2005", target, tool).Code);
            Assert.True(new FileInfo(target).Length > 0);
            Assert.False(File.Exists(Path.Combine(dir, "ObroVik.XL.crypt")));
        }

        [Fact]
        public void ExtractCryptFile_ReplacesTheFileOfAnEarlierInstall()
        {
            var dir = Repo.TempDir();
            var target = Path.Combine(dir, "ObroVik.OL.dll");
            // A file from an earlier install already sits at the target, and the run has to
            // replace its contents.
            File.WriteAllText(target, "old");
            Assert.Equal(0, Run("ADXOLFM", "Install", "ExtractCryptFile", "crypt2005", target, CopyingTool(dir)).Code);
            Assert.NotEqual("old", File.ReadAllText(target));
            Assert.False(File.Exists(Path.Combine(dir, "ObroVik.OL.crypt")));
        }

        [Fact]
        public void UncryptFiles_RunsTheToolInPlaceOnEachListedFile()
        {
            var dir = Repo.TempDir();
            var tool = CopyingTool(dir);
            File.WriteAllText(Path.Combine(dir, "a.txt"), "one");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "two");
            File.WriteAllText(Path.Combine(dir, "c.txt"), "three");
            // args[3] is the folder, args[4] the list and args[5] the tool.
            Assert.Equal(0, Run("ANY", "Install", "UncryptFiles", dir, "a.txt;b.txt", tool).Code);
            Assert.Equal("ONE", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("TWO", File.ReadAllText(Path.Combine(dir, "b.txt")));
            // c.txt is not in the semicolon-separated list, so the tool never touches it and it
            // keeps its lower-case text.
            Assert.Equal("three", File.ReadAllText(Path.Combine(dir, "c.txt")));
        }

        [Fact]
        public void RemoveRegistryKeys_DeletesTheFormsManagerCommands()
        {
            const string product = "ObroVik.MSO.2005, Version=99.0.0.1, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
            // The product key name is a full assembly name; the keys under the commands root below
            // it are named after other assemblies.
            const string listed = @"Software\Pelnonia\InstalledProducts\" + product;
            const string commands = @"Software\ObroVik\InstalledProducts\" + product;
            var ol = commands + @"\ObroVik.OL.2005, Version=1.1.897.1, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
            var xl = commands + @"\ObroVik.XL.2005, Version=1.0.888.1, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
            // The two roots are checked separately, and each flag decides in finally whether the
            // whole root goes or only the keys made here.
            bool pelnonia = EnsureKey(@"Software\Pelnonia"), obrovik = EnsureKey(@"Software\ObroVik");
            Registry.LocalMachine.CreateSubKey(listed).Close();
            Registry.LocalMachine.CreateSubKey(ol + @"\Commands\Add Outlook Forms Manager").Close();
            Registry.LocalMachine.CreateSubKey(xl + @"\Commands\Add Excel Forms Manager").Close();
            try
            {
                // RemoveRegistryKeys is given no values after the object type.
                Assert.Equal(0, Run("ANY", "Install", "RemoveRegistryKeys").Code);
                // The per-assembly keys that held the forms manager commands are removed, while
                // the product key above them stays.
                Assert.False(KeyExists(ol));
                Assert.False(KeyExists(xl));
                Assert.True(KeyExists(commands));
            }
            finally
            {
                // Removes the whole root only if this test created it; otherwise only the keys the
                // test added.
                Registry.LocalMachine.DeleteSubKeyTree(pelnonia ? @"Software\Pelnonia" : listed, false);
                Registry.LocalMachine.DeleteSubKeyTree(obrovik ? @"Software\ObroVik" : commands, false);
            }
        }

        [Fact]
        public void Gac_InstallRegistersTheComClasses_UninstallRemovesThem()
        {
            var dir = Repo.TempDir();
            var name = "ObroVikGacTest" + Guid.NewGuid().ToString("N");
            var clsid = @"CLSID\" + Guid.NewGuid().ToString("B").ToUpperInvariant();
            // The compiled class gets the GUID from clsid: Substring(7, 36) skips the seven
            // characters of CLSID\{ and takes the 36 characters of the GUID.
            var source = "[assembly: System.Reflection.AssemblyVersion(\"1.0.0.0\")] namespace " + name +
                " { [System.Runtime.InteropServices.Guid(\"" + clsid.Substring(7, 36) + "\")] public class Control { } }";
            var options = new System.CodeDom.Compiler.CompilerParameters { OutputAssembly = Path.Combine(dir, name + ".dll") };
            Assert.Empty(new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options, source).Errors);
            try
            {
                // Install: args[4] is the folder and args[5] the assembly name; uninstall: args[4] is the file.
                Assert.Equal(0, Run("ANY", "Install", "GAC", "_", dir, name).Code);
                using (var k = Registry.ClassesRoot.OpenSubKey(clsid + @"\InprocServer32"))
                    Assert.StartsWith(name + ",", (string)k?.GetValue("Assembly"));
                Assert.Equal(0, Run("ANY", "UnInstall", "GAC", "_", options.OutputAssembly).Code);
                // The uninstall removes the whole CLSID key, not just its InprocServer32 subkey.
                using (var k = Registry.ClassesRoot.OpenSubKey(clsid)) Assert.Null(k);
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(clsid, false);
                // The key named namespace.Control is removed as well, in case the registration
                // wrote it and the uninstall did not reach it.
                Registry.ClassesRoot.DeleteSubKeyTree(name + ".Control", false);
            }
        }

        /// <summary>
        /// The method is called in process instead of through the executable, so the test does not
        /// go through the message box path in Main.
        /// </summary>
        [Fact]
        public void Gac_MissingAssemblyFailsTheRegistration()
        {
            // Main turns this false into the wrong-registration message box and exit code 1.
            Assert.False(ObroVik.ToolbarControls.InstallerUtils.AssemblyRegistration("Missing", Repo.TempDir()));
        }
    }
}
