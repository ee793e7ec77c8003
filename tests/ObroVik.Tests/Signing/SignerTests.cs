/*
 * Tests the XML signature routines of Signer on a small loader manifest and its Authenticode
 * checks on an unsigned assembly. Each signing pass writes the manifest afresh, signs it, checks
 * it against its signer and a second certificate, alters it, and then strips the signature, so one
 * file goes through every routine in turn. TestCertificates makes two PFX files in a temporary
 * folder that provide the keys.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests.Signing
{
    /// <summary>
    /// Sharing the Signing collection with the other signing test classes makes xUnit run them one
    /// after another instead of in parallel.
    /// </summary>
    [Collection("Signing")]
    public class SignerTests
    {
        /// <summary>
        /// The tampering step flips generateLogFile from true to false, which changes the signed
        /// content while the XML stays well formed.
        /// </summary>
        const string Manifest =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <assemblyIdentity name=\"MyAddin1, PublicKeyToken=null\" />\n" +
            "  <loaderSettings generateLogFile=\"true\" />\n</configuration>\n";

        // The loader manifest as the registrar signs it (both routines: RSA-SHA1 with SHA-1 digests before
        // Visual Studio 16, RSA-SHA256 with SHA-256 from 16): the signature verifies, names
        // its certificate and not another; a changed manifest fails; removing the signature unsigns it.
        [Fact]
        public void LoaderManifestSignatureVerifiesAndTamperingFails()
        {
            string dir = Repo.TempDir();
            var cert = new X509Certificate2(TestCertificates.CreatePfx(dir, "Signer A", "pw"), "pw");
            // The second certificate has its own key, so IsXMLFileSignedWith must tell the two
            // certificates apart.
            var other = new X509Certificate2(TestCertificates.CreatePfx(dir, "Signer B", "pw"), "pw");
            try
            {
                // The false pass signs with SignLoaderManifest and X509Data key info, and the true
                // pass signs with SignLoaderManifest2. Each pass first rewrites the file from
                // Manifest, so the second pass starts unsigned.
                foreach (bool second in new[] { false, true })
                {
                    string path = Path.Combine(dir, "adxloader.dll.manifest");
                    File.WriteAllText(path, Manifest);
                    if (second)
                        Signer.SignLoaderManifest2(cert, path, "0123ABCD", "MyAddin1");
                    else
                        Signer.SignLoaderManifest(cert, path, "0123ABCD", "MyAddin1", Signer.XMLKeyInfoType.X509Data);

                    Assert.True(Signer.IsXMLFileSigned(path));
                    Assert.True(Signer.VerifyXml(path));
                    Assert.True(Signer.IsXMLFileSignedWith(cert, path));
                    Assert.False(Signer.IsXMLFileSignedWith(other, path));
                    Assert.Contains("hash=\"0123ABCD\"", File.ReadAllText(path));
                    // The algorithm URIs in the text show which routine signed: rsa-sha1 with sha1
                    // digests for the first pass, rsa-sha256 with sha256 digests for the second.
                    Assert.Contains(second ? "xmldsig-more#rsa-sha256\"" : "xmldsig#rsa-sha1\"", File.ReadAllText(path));
                    Assert.Contains(second ? "xmlenc#sha256\"" : "xmldsig#sha1\"", File.ReadAllText(path));

                    // After one attribute changes, verification must fail both from the path and
                    // from a loaded XmlDocument.
                    File.WriteAllText(path, File.ReadAllText(path).Replace("generateLogFile=\"true\"", "generateLogFile=\"false\""));
                    Assert.False(Signer.VerifyXml(path));
                    var doc = new XmlDocument();
                    doc.Load(path);
                    Assert.False(Signer.VerifyXml(doc));

                    Assert.True(Signer.RemoveSignatureFromLoaderManifest(path));
                    Assert.False(Signer.IsXMLFileSigned(path));
                    // The signature is already gone, so a second removal must return false.
                    Assert.False(Signer.RemoveSignatureFromLoaderManifest(path));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // The updater's checks start here: a binary without an Authenticode signature is reported
        // unsigned and has no signer certificate.
        [Fact]
        public void UnsignedBinaryIsReportedUnsigned()
        {
            // The assembly that holds Signer serves as the unsigned binary. With true as the
            // second argument, a path that has no file is also reported unsigned.
            string assembly = typeof(Signer).Assembly.Location;
            Assert.True(Signer.IsBinaryFileUnsigned(assembly, false));
            Assert.Null(Signer.GetCertificateFromBinaryFile(assembly));
            Assert.True(Signer.IsBinaryFileUnsigned(Path.Combine(Path.GetDirectoryName(assembly), "missing.dll"), true));
        }
    }
}
