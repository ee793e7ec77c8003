/*
 * Runs the package's Register and Unregister commands through VsHost on add-in projects that
 * VsHost creates, and reads the results from the Mono file registry that VsHost keeps in each
 * test's temporary folder. MakeProject registers the package with VsHost and then makes the
 * project. Each test runs a command, waits for an output marker and checks which registry folders
 * exist and what their values.xml files hold. The signing tests first write a .sign file with an
 * encrypted password and then check the Authenticode and manifest signatures. The XLL test instead
 * calls private Registrator steps by reflection against the process's own Registry.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using ObroVik.Projects.Common;
using ObroVik.Tests.Programs;
using ObroVik.Tests.Signing;
using Xunit;
using static ObroVik.Tests.Package.PackageTests;

namespace ObroVik.Tests.SmartTag
{
    // The package's Register / Unregister commands (the registrar) on built add-in projects that
    // examples/VsHost makes (VsHost.exe addin <kind>), each VsHost run with a registry of its own.
    public class RegisterCommandTests
    {
        // A key of VsHost's Mono file registry: a folder (names in lower case), its values in values.xml.
        static string Key(string dir, bool user, string path) =>
            Path.Combine(dir, user ? "home/.mono/registry/CurrentUser" : "reg/ClassesRoot", path.Replace('\\', '/').ToLowerInvariant());

        /// <summary>
        /// Tests match the raw values.xml text exactly, including the newline the file puts between
        /// a value's name and type attributes, as in the FriendlyName check below.
        /// </summary>
        static string Values(string dir, bool user, string path) =>
            File.ReadAllText(Path.Combine(Key(dir, user, path), "values.xml"));

        /// <summary>
        /// VsHost "register" installs the package before "addin &lt;kind&gt;" prints its lines. The
        /// last line is the new project's folder; Trim drops the final newline so that Last picks
        /// that path and not an empty string.
        /// </summary>
        static string MakeProject(string dir, string kind)
        {
            Host(dir, "register");
            return Host(dir, "addin", kind, dir).Trim().Split('\n').Last();
        }

        /// <summary>
        /// Each row gives a project kind, the add-in's name, and a second module whose ProgID must
        /// get a CLSID key besides AddinModule. An empty third value means there is no second
        /// module to check.
        /// </summary>
        [Theory]
        [InlineData("addin", "MyAddin", "")]
        [InlineData("rtd", "MyRtdAddin", "RTDServerModule")]
        [InlineData("smarttag", "MySmartTagAddin", "SmartTagRecognizer")]
        public void RegisterWritesTheAddinsComAndOfficeKeys_UnregisterRemovesThem(string kind, string name, string otherModule)
        {
            var dir = Repo.TempDir();
            var project = MakeProject(dir, kind);
            // The trailing backslash lets Recognizers and Actions be appended directly to this
            // Smart Tag root.
            string smartTags = @"Software\Microsoft\Office\Common\Smart Tag\";

            // HostUntil gets "window:" as its marker, and the output must name the message box
            // form that the command opens when registration ends.
            Assert.Contains("window: ObroVik.Projects.Common.MessageBoxExForm", HostUntil(dir, "window:", "run", "cmdRegisterInVisualStudio", project));
            foreach (var host in new[] { "Excel", "Word" })
            {
                // Excel and Word each get the add-in key with the same three values, while
                // Outlook's key must not exist.
                string values = Values(dir, true, @"Software\Microsoft\Office\" + host + @"\AddIns\" + name + ".AddinModule");
                Assert.Contains("<value name=\"FriendlyName\"\ntype=\"string\">" + name + "</value>", values);
                Assert.Contains("<value name=\"Description\"\ntype=\"string\">" + name + " (built by VsHost)</value>", values);
                Assert.Contains("<value name=\"LoadBehavior\"\ntype=\"int\">3</value>", values);
            }
            Assert.False(Directory.Exists(Key(dir, true, @"Software\Microsoft\Office\Outlook\AddIns\" + name + ".AddinModule")));
            // ProgID keys are under reg/ClassesRoot, not the home folder, which is why Key's user
            // flag is false here.
            Assert.True(Directory.Exists(Key(dir, false, name + @".AddinModule\CLSID")));
            if (otherModule.Length > 0)
                Assert.True(Directory.Exists(Key(dir, false, name + "." + otherModule + @"\CLSID")));
            // A smart tag add-in adds exactly one recognizer folder and one action folder under
            // the user's Smart Tag key.
            if (kind == "smarttag")
            {
                Assert.Single(Directory.GetDirectories(Key(dir, true, smartTags + "Recognizers")));
                Assert.Single(Directory.GetDirectories(Key(dir, true, smartTags + "Actions")));
            }

            // Unregister removes both host keys and the ProgIDs. The Recognizers and Actions
            // folders must still exist, because GetDirectories would throw on a missing folder,
            // but they must be empty.
            Assert.Contains("window: ObroVik.Projects.Common.MessageBoxExForm", HostUntil(dir, "window:", "run", "cmdUnregisterFromVisualStudio", project));
            Assert.False(Directory.Exists(Key(dir, true, @"Software\Microsoft\Office\Excel\AddIns\" + name + ".AddinModule")));
            Assert.False(Directory.Exists(Key(dir, true, @"Software\Microsoft\Office\Word\AddIns\" + name + ".AddinModule")));
            Assert.False(Directory.Exists(Key(dir, false, name + ".AddinModule")));
            if (otherModule.Length > 0)
                Assert.False(Directory.Exists(Key(dir, false, name + "." + otherModule)));
            if (kind == "smarttag")
            {
                Assert.Empty(Directory.GetDirectories(Key(dir, true, smartTags + "Recognizers")));
                Assert.Empty(Directory.GetDirectories(Key(dir, true, smartTags + "Actions")));
            }
        }

        // With the Sign Assemblies options on (a PFX, saved as the sign dialog saves them), the build signs the
        // add-in and its loaders (through osslsigncode) and the loader manifest, and the registration goes on; the
        // Build pane's lines reach VsHost's output. With the PFX gone, signing fails: the Error List's warning
        // reaches the output, the signatures are taken off and the registration stays.
        [Fact]
        public void TheBuildSignsTheAddinAndItsLoaderManifest_WhenSigningIsOn_AFailureTakesTheSignaturesOff()
        {
            var dir = Repo.TempDir();
            var project = MakeProject(dir, "addin");
            // SignOn writes the .sign file before Register runs, so the build that Register starts
            // signs the output.
            var pfx = SignOn(dir, project, "MyAddin");

            string output = HostUntil(dir, "window:", "run", "cmdRegisterInVisualStudio", project);
            Assert.Contains("window: ObroVik.Projects.Common.MessageBoxExForm", output);
            // This Build pane line shows that the signing step ran for the add-in DLL and
            // succeeded.
            Assert.Contains("Build pane: MyAddin -> Sign MyAddin.dll... Success", output);

            string bin = Path.Combine(project, "bin", "Debug"), manifest = Path.Combine(bin, "adxloader.dll.manifest");
            AssertSigned(dir, pfx, bin, "MyAddin");
            // The manifest carries the rsa-sha1 method, which SignerTests shows SignLoaderManifest
            // writes and SignLoaderManifest2 does not.
            Assert.Contains("xmldsig#rsa-sha1\"", File.ReadAllText(manifest));
            Assert.True(Directory.Exists(Key(dir, true, @"Software\Microsoft\Office\Excel\AddIns\MyAddin.AddinModule")));

            // Moving the PFX away leaves the .sign file pointing at a missing file, so the next
            // build's signing fails. The test then expects the warning, no signature on any of the
            // three files, and the Excel key still present.
            File.Move(pfx, pfx + ".away");
            output = HostUntil(dir, "window:", "run", "cmdRegisterInVisualStudio", project);
            Assert.Contains("Error List: Warning: ObroVik for Microsoft Office and .NET error: Signing failed (MyAddin).", output);
            Assert.True(Signer.IsBinaryFileUnsigned(Path.Combine(bin, "MyAddin.dll"), false));
            Assert.True(Signer.IsBinaryFileUnsigned(Path.Combine(bin, "adxloader.dll"), false));
            Assert.False(Signer.IsXMLFileSigned(manifest));
            Assert.True(Directory.Exists(Key(dir, true, @"Software\Microsoft\Office\Excel\AddIns\MyAddin.AddinModule")));
        }

        // The user's whole path: the wizard of the registered .vsz (Excel ticked), a build with mcs, signing on,
        // Register (the product's loaders are the stand-ins, copied from its Redistributables), then Unregister.
        [Fact]
        public void AProjectTheWizardMade_IsRegisteredForExcelAndSigned()
        {
            var dir = Repo.TempDir();
            // An installed IDE is recorded under dir so that VsHost's newproject can run the .vsz
            // wizard. The wizard's output must list Excel as the chosen application.
            Wizard.WizardHost.RecordInstalledFor2015(dir);
            Host(dir, "register");
            Assert.Contains("  applications: Microsoft Excel", Host(dir, "newproject", Path.Combine(Wizard.WizardHost.Ide, "Extensibility Projects", "ADXCOMAddin.vsz"), "Heron", dir));
            string project = Path.Combine(dir, "Heron"), bin = Path.Combine(project, "bin", "Debug"), runtime = typeof(Signer).Assembly.Location;
            Directory.CreateDirectory(bin);
            // The library that holds Signer is copied into bin/Debug beside the output, and mcs
            // compiles the wizard's three source files against it.
            File.Copy(runtime, Path.Combine(bin, Path.GetFileName(runtime)));
            Packages.Tool(project, "mcs", "-target:library", "-out:bin/Debug/Heron.dll", "-r:" + runtime, "-r:System.Windows.Forms", "-r:System.Drawing", "AddinModule.cs", "AddinModule.Designer.cs", "Properties/AssemblyInfo.cs");
            var pfx = SignOn(dir, project, "Heron");

            // This is the message box text after a successful registration. The Excel key and the
            // signatures below confirm the result.
            Assert.Contains("\"ObroVik for Microsoft Office and .NET\": The ObroVik project registration succeeded.", HostUntil(dir, "window:", "run", "cmdRegisterInVisualStudio", project));
            Assert.True(Directory.Exists(Key(dir, true, @"Software\Microsoft\Office\Excel\AddIns\Heron.AddinModule")));
            AssertSigned(dir, pfx, bin, "Heron");

            // Only the Excel key is checked after Unregister, because the wizard's project was
            // made for Excel alone.
            HostUntil(dir, "window:", "run", "cmdUnregisterFromVisualStudio", project);
            Assert.False(Directory.Exists(Key(dir, true, @"Software\Microsoft\Office\Excel\AddIns\Heron.AddinModule")));
        }

        // The Sign Assemblies options on (SHA-1 and SHA-256, a new PFX), saved as the sign dialog saves them.
        static string SignOn(string dir, string project, string name)
        {
            // The .sign file follows the shape that SignDialogTests reads back: certificatePath
            // and certificatePassword under signingOptions, with both digest flags on. The
            // password is encrypted the way the dialog does it, with Crypto seeded with the
            // project name and keyed with the SHA-1 of that name. A key made from another name
            // does not give the password back.
            var pfx = TestCertificates.CreatePfx(dir, "Test Signer", "secret");
            Crypto.Initialize(name);
            File.WriteAllText(Path.Combine(project, name + ".sign"), "<signConfiguration enabled=\"true\" sha1=\"true\" sha256=\"true\"><signingOptions><certificatePath>" +
                pfx + "</certificatePath><certificatePassword>" + Crypto.Encrypt("secret", Crypto.GetSHA1HashData(name, true)) + "</certificatePassword></signingOptions></signConfiguration>");
            return pfx;
        }

        static void AssertSigned(string dir, string pfx, string bin, string name)
        {
            // For each of the add-in DLL and both loaders, osslsigncode verify must count two
            // signatures, matching the two digests turned on in the .sign file. The .crt that
            // CreatePfx leaves in dir serves as the CA file.
            foreach (var file in new[] { name + ".dll", "adxloader.dll", "adxloader64.dll" })
                Assert.Contains("Number of verified signatures: 2", Packages.Tool(dir, "osslsigncode", "verify", "-in", Path.Combine(bin, file), "-CAfile", Path.Combine(dir, "Test Signer.crt")));
            // The loader manifest must be signed with the same certificate, loaded from the PFX
            // with its password.
            Assert.True(Signer.IsXMLFileSignedWith(new X509Certificate2(pfx, "secret"), Path.Combine(bin, "adxloader.dll.manifest")));
        }

        [Fact]
        public void AProjectWithoutItsBuiltAssemblyIsNotRegistered()
        {
            var dir = Repo.TempDir();
            var project = MakeProject(dir, "addin");
            // The built DLL is deleted before Register runs.
            File.Delete(Path.Combine(project, "bin", "Debug", "MyAddin.dll"));

            // No message box opens in this case, so HostUntil waits for the "Exec " line instead.
            // The command still returns 0x00000000, and no window and no registry key appear.
            string output = HostUntil(dir, "Exec ", "run", "cmdRegisterInVisualStudio", project);

            Assert.Contains("Exec cmdRegisterInVisualStudio: 0x00000000", output);
            Assert.DoesNotContain("window:", output);
            Assert.False(Directory.Exists(Key(dir, true, @"Software\Microsoft\Office\Excel\AddIns\MyAddin.AddinModule")));
            Assert.False(Directory.Exists(Key(dir, false, "MyAddin.AddinModule")));
        }

        // The registrar's XLL auto-open entries (VsHost builds no XLL project, so its steps are called as
        // RegisterXLLModule calls them), with two Excels laid out as installed: the type library is EXCEL.EXE, a PE32+
        // image for one version and a PE32 one for the other (the loader stand-ins). Each takes the loader of its own
        // bitness, the new entry the OPEN after the highest; the other add-ins keep their entries throughout.
        [Fact]
        public void XllAutoOpenEntriesTakeEachExcelsLoaderAndTheNextOpenNumber_TheOthersKeepTheirs()
        {
            // Two Excel versions are registered under this type library. Each version key's
            // 0\win32 default value points at an EXCEL.EXE copied from stubs/loader: the PE32+
            // adxloader64.dll for 41 and the PE32 adxloader.dll for 42. The registrar picks each
            // version's loader from that image's bitness.
            const string typeLib = @"TypeLib\{00020813-0000-0000-C000-000000000046}";
            string x64 = @"Software\Microsoft\Office\41.0\Excel\Options", x86 = @"Software\Microsoft\Office\42.0\Excel\Options";
            string dir = Repo.TempDir(), output = Path.Combine(dir, "MyXll.dll");
            var registrar = new Registrator();
            // Registrator's steps are private instance methods, so Call looks each one up by name
            // and invokes it on one shared instance. An exception the step throws arrives wrapped
            // in TargetInvocationException.
            void Call(string step, params object[] args) => typeof(Registrator).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(registrar, args);
            void AssertOthers()
            {
                // The first value name is plain OPEN and the rest are OPEN1 to OPEN10, so eleven
                // entries in all must keep their other<i>.xll data.
                for (int i = 0; i <= 10; i++)
                    Assert.Equal("other" + i + ".xll", Registry.CurrentUser.OpenSubKey(x64).GetValue("OPEN" + (i == 0 ? "" : i.ToString())));
            }
            try
            {
                foreach (var (version, loader) in new[] { ("41", "adxloader64.dll"), ("42", "adxloader.dll") })
                {
                    string excel = Path.Combine(dir, version, "EXCEL.EXE");
                    Directory.CreateDirectory(Path.GetDirectoryName(excel));
                    File.Copy(Path.Combine(Repo.Root, "stubs", "loader", loader), excel);
                    using (var key = Registry.ClassesRoot.CreateSubKey(typeLib + @"\1." + version))
                    using (var path = key.CreateSubKey(@"0\win32"))
                    {
                        key.SetValue("", "Microsoft Excel " + version + ".0 Object Library");
                        path.SetValue("", excel);
                    }
                }
                // The 41.0 Options key is filled with OPEN through OPEN10, so its highest number
                // is 10. The 42.0 key is created empty.
                using (var key = Registry.CurrentUser.CreateSubKey(x64))
                    for (int i = 0; i <= 10; i++)
                        key.SetValue("OPEN" + (i == 0 ? "" : i.ToString()), "other" + i + ".xll");
                Registry.CurrentUser.CreateSubKey(x86).Close();

                Call("UnregisterXLL", output, "");
                Call("RegisterXLL", output, true);
                // Each new value is /R and a quoted path in the output's folder. The 64-bit Excel,
                // whose highest entry is OPEN10, gets OPEN11 with adxloader64.MyXll.dll. The
                // 32-bit Excel has no entries and gets plain OPEN with adxloader.MyXll.dll.
                Assert.Equal("/R \"" + Path.Combine(dir, "adxloader64.MyXll.dll") + "\"", Registry.CurrentUser.OpenSubKey(x64).GetValue("OPEN11"));
                Assert.Equal("/R \"" + Path.Combine(dir, "adxloader.MyXll.dll") + "\"", Registry.CurrentUser.OpenSubKey(x86).GetValue("OPEN"));
                AssertOthers();

                Call("UnregisterXLL", output, "");
                // Unregistering removes only the added entries: eleven values stay under 41.0 and
                // none remain under 42.0.
                Assert.Equal(11, Registry.CurrentUser.OpenSubKey(x64).ValueCount);
                Assert.Equal(0, Registry.CurrentUser.OpenSubKey(x86).ValueCount);
                AssertOthers();
            }
            finally
            {
                // These keys are in the real registry, so the finally block deletes them. With
                // throwOnMissingSubKey set to false, a key that was never created raises no error.
                Registry.ClassesRoot.DeleteSubKeyTree(typeLib, false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\41.0", false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\42.0", false);
            }
        }
    }
}
