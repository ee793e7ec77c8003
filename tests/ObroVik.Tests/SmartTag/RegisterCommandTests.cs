using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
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

        static string Values(string dir, bool user, string path) =>
            File.ReadAllText(Path.Combine(Key(dir, user, path), "values.xml"));

        static string MakeProject(string dir, string kind)
        {
            Host(dir, "register");
            return Host(dir, "addin", kind, dir).Trim().Split('\n').Last();
        }

        [Theory]
        [InlineData("addin", "MyAddin", "")]
        [InlineData("rtd", "MyRtdAddin", "RTDServerModule")]
        [InlineData("smarttag", "MySmartTagAddin", "SmartTagRecognizer")]
        public void RegisterWritesTheAddinsComAndOfficeKeys_UnregisterRemovesThem(string kind, string name, string otherModule)
        {
            var dir = Repo.TempDir();
            var project = MakeProject(dir, kind);
            string smartTags = @"Software\Microsoft\Office\Common\Smart Tag\";

            Assert.Contains("window: ObroVik.Projects.Common.MessageBoxExForm", HostUntil(dir, "window:", "run", "cmdRegisterInVisualStudio", project));
            foreach (var host in new[] { "Excel", "Word" })
            {
                string values = Values(dir, true, @"Software\Microsoft\Office\" + host + @"\AddIns\" + name + ".AddinModule");
                Assert.Contains("<value name=\"FriendlyName\"\ntype=\"string\">" + name + "</value>", values);
                Assert.Contains("<value name=\"Description\"\ntype=\"string\">" + name + " (built by VsHost)</value>", values);
                Assert.Contains("<value name=\"LoadBehavior\"\ntype=\"int\">3</value>", values);
            }
            Assert.False(Directory.Exists(Key(dir, true, @"Software\Microsoft\Office\Outlook\AddIns\" + name + ".AddinModule")));
            Assert.True(Directory.Exists(Key(dir, false, name + @".AddinModule\CLSID")));
            if (otherModule.Length > 0)
                Assert.True(Directory.Exists(Key(dir, false, name + "." + otherModule + @"\CLSID")));
            if (kind == "smarttag")
            {
                Assert.Single(Directory.GetDirectories(Key(dir, true, smartTags + "Recognizers")));
                Assert.Single(Directory.GetDirectories(Key(dir, true, smartTags + "Actions")));
            }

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
            var pfx = TestCertificates.CreatePfx(dir, "Test Signer", "secret");
            Crypto.Initialize("MyAddin");
            File.WriteAllText(Path.Combine(project, "MyAddin.sign"), "<signConfiguration enabled=\"true\" sha1=\"true\" sha256=\"true\"><signingOptions><certificatePath>" +
                pfx + "</certificatePath><certificatePassword>" + Crypto.Encrypt("secret", Crypto.GetSHA1HashData("MyAddin", true)) + "</certificatePassword></signingOptions></signConfiguration>");

            string output = HostUntil(dir, "window:", "run", "cmdRegisterInVisualStudio", project);
            Assert.Contains("window: ObroVik.Projects.Common.MessageBoxExForm", output);
            Assert.Contains("Build pane: MyAddin -> Sign MyAddin.dll... Success", output);

            string bin = Path.Combine(project, "bin", "Debug"), manifest = Path.Combine(bin, "adxloader.dll.manifest");
            foreach (var file in new[] { "MyAddin.dll", "adxloader.dll", "adxloader64.dll" })
                Assert.Contains("Number of verified signatures: 2", Packages.Tool(dir, "osslsigncode", "verify", "-in", Path.Combine(bin, file), "-CAfile", Path.Combine(dir, "Test Signer.crt")));
            Assert.True(Signer.IsXMLFileSignedWith(new X509Certificate2(pfx, "secret"), manifest));
            Assert.Contains("xmldsig#rsa-sha1\"", File.ReadAllText(manifest));
            Assert.True(Directory.Exists(Key(dir, true, @"Software\Microsoft\Office\Excel\AddIns\MyAddin.AddinModule")));

            File.Move(pfx, pfx + ".away");
            output = HostUntil(dir, "window:", "run", "cmdRegisterInVisualStudio", project);
            Assert.Contains("Error List: Warning: ObroVik for Microsoft Office and .NET error: Signing failed (MyAddin).", output);
            Assert.True(Signer.IsBinaryFileUnsigned(Path.Combine(bin, "MyAddin.dll"), false));
            Assert.False(Signer.IsXMLFileSigned(manifest));
            Assert.True(Directory.Exists(Key(dir, true, @"Software\Microsoft\Office\Excel\AddIns\MyAddin.AddinModule")));
        }

        [Fact]
        public void AProjectWithoutItsBuiltAssemblyIsNotRegistered()
        {
            var dir = Repo.TempDir();
            var project = MakeProject(dir, "addin");
            File.Delete(Path.Combine(project, "bin", "Debug", "MyAddin.dll"));

            string output = HostUntil(dir, "Exec ", "run", "cmdRegisterInVisualStudio", project);

            Assert.Contains("Exec cmdRegisterInVisualStudio: 0x00000000", output);
            Assert.DoesNotContain("window:", output);
            Assert.False(Directory.Exists(Key(dir, true, @"Software\Microsoft\Office\Excel\AddIns\MyAddin.AddinModule")));
            Assert.False(Directory.Exists(Key(dir, false, "MyAddin.AddinModule")));
        }
    }
}
