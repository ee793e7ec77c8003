using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using ObroVik.Projects.Common;
using ObroVik.Tests.Signing;
using Xunit;

namespace ObroVik.Tests.Publish
{
    // The publish dialog's ClickOnce tab, opened by the package's Create Web Setup through VsHost.
    public class ClickOncePublishTests
    {
        /// <summary>
        /// The asserts look for the deployment manifest as myaddin1.application, the file name at
        /// the end of this URL.
        /// </summary>
        const string Url = "http://localhost/myaddin1/myaddin1.application";

        [Fact]
        public void Publish_WritesSignedManifests_AndANewVersionUpdatesThem()
        {
            var dir = Repo.TempDir();
            var project = PublishHost.MakeProject(dir, "1.0.0.0");
            var pfx = TestCertificates.CreatePfx(dir, "Test Publisher", "secret");
            // Registration runs once in dir. Every publish run below uses it.
            PublishHost.Run(dir, "register");

            var output = PublishHost.Run(dir, "publish", "clickonce", project, Url, pfx, "secret");

            Assert.Contains("message: The 'My Addin' project has been published successfully.", output);
            var publish = Path.Combine(project, "Publish");
            var application = Load(Path.Combine(publish, "1.0.0.0", "MyAddin1.exe.manifest"));
            Assert.Equal("1.0.0.0", Identity(application).GetAttribute("version"));
            // The assembly's entry: its identity, and its size and hash as mage writes them.
            var addin = (XmlElement)application.SelectSingleNode("//*[@codebase='MyAddin1.dll']");
            var dll = File.ReadAllBytes(Path.Combine(publish, "1.0.0.0", "MyAddin1.dll"));
            Assert.Equal("MyAddin1 1.0.0.0 neutral msil", string.Join(" ", new[] { "name", "version", "language", "processorArchitecture" }.Select(addin["assemblyIdentity"].GetAttribute)));
            Assert.Equal(dll.Length.ToString(), addin.GetAttribute("size"));
            // The digest is base64 of the SHA-1 hash of the published copy of the dll.
            Assert.Equal(Convert.ToBase64String(SHA1.Create().ComputeHash(dll)), addin.GetElementsByTagName("dsig:DigestValue")[0].InnerText);
            var deployment = Load(Path.Combine(publish, "myaddin1.application"));
            Assert.Equal("1.0.0.0", Identity(deployment).GetAttribute("version"));
            Assert.Contains(Url, deployment.OuterXml);
            Assert.True(Signer.VerifyXml(application));
            Assert.True(Signer.VerifyXml(deployment));

            PublishHost.BuildAddin(Path.Combine(project, "bin", "Debug"), "1.0.0.1");
            output = PublishHost.Run(dir, "publish", "clickonce", project, Url, pfx, "secret");

            Assert.Contains("message: The 'My Addin' project has been published successfully.", output);
            Assert.True(File.Exists(Path.Combine(publish, "1.0.0.1", "MyAddin1.exe.manifest")));
            deployment = Load(Path.Combine(publish, "myaddin1.application"));
            Assert.Equal("1.0.0.1", Identity(deployment).GetAttribute("version"));
            // The dependency path to the application manifest uses a backslash.
            Assert.Contains(@"1.0.0.1\MyAddin1.exe.manifest", deployment.OuterXml);
            Assert.True(Signer.VerifyXml(deployment));
        }

        [Fact]
        public void SavedOptions_AreShownWhenTheFormOpensAgain_AndWithoutAUrlNothingIsPublished()
        {
            var dir = Repo.TempDir();
            var project = PublishHost.MakeProject(dir, "1.0.0.0");
            var pfx = TestCertificates.CreatePfx(dir, "Test Publisher", "secret");
            PublishHost.Run(dir, "register");
            PublishHost.Run(dir, "publish", "clickonce", project, Url, pfx, "secret");

            var shown = PublishHost.Run(dir, "publish", "show", project);

            Assert.Contains("field clickonceUrlText = \"" + Url + "\"", shown);
            Assert.Contains("field clickonceCertFileText = \"" + pfx + "\"", shown);
            var saved = File.ReadAllText(Path.Combine(project, "MyAddin1.publish"));
            // The password is given on the command line but must never be written to the saved
            // options file.
            Assert.DoesNotContain("secret", saved);

            var other = PublishHost.MakeProject(Path.Combine(dir, "other"), "1.0.0.0");
            // An empty URL is used with a separate project, so files from the first publish can't
            // satisfy these asserts.
            var output = PublishHost.Run(dir, "publish", "clickonce", other, "", pfx, "secret");
            Assert.DoesNotContain("published successfully", output);
            Assert.False(File.Exists(Path.Combine(other, "Publish", "myaddin1.application")));
        }

        static XmlDocument Load(string path)
        {
            // PreserveWhitespace keeps the signed text exactly as written, so VerifyXml checks the
            // same content that was signed.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(path);
            return doc;
        }

        // The manifest's own identity (asm.v1; its dependencies' identities are asm.v2).
        static XmlElement Identity(XmlDocument manifest)
        {
            return (XmlElement)manifest.GetElementsByTagName("assemblyIdentity", "urn:schemas-microsoft-com:asm.v1")[0];
        }
    }
}
