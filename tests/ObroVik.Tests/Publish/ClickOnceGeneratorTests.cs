using System;
using System.IO;
using ObroVik.Wizard;
using Xunit;

namespace ObroVik.Tests.Publish
{
    // The ClickOnce generator as the publish form calls it (mage-style arguments).
    public class ClickOnceGeneratorTests
    {
        [Fact]
        public void NewApplication_WritesTheManifestOfTheFolder()
        {
            var dir = Repo.TempDir();
            var app = Path.Combine(dir, "1.0.0.0");
            Directory.CreateDirectory(app);
            // Any real assembly serves. Copied as MyAddin1.dll, it is listed with a codebase.
            // readme.txt shows that a file that is not an assembly is listed by name.
            File.Copy(typeof(ClickOnceGeneratorTests).Assembly.Location, Path.Combine(app, "MyAddin1.dll"));
            File.WriteAllText(Path.Combine(app, "readme.txt"), "text");
            var manifest = Path.Combine(app, "MyAddin1.exe.manifest");

            int code = OBDELIXClickOnceGenerator.Run(new[] { "-New", "Application", "-FromDirectory", app, "-ToFile", manifest,
                "-Name", "My Addin", "-p", "x86", "-TrustLevel", "FullTrust", "-Version", "1.2.3.4" });

            Assert.Equal(0, code);
            var text = File.ReadAllText(manifest);
            Assert.Contains("name=\"My Addin\" version=\"1.2.3.4\"", text);
            Assert.Contains("processorArchitecture=\"x86\"", text);
            Assert.Contains("codebase=\"MyAddin1.dll\"", text);
            Assert.Contains("name=\"readme.txt\"", text);
        }

        /// <summary>
        /// Messages are compared exactly, including the double spaces and the trailing space after
        /// "ia64". Any change of wording in the generator breaks these cases.
        /// </summary>
        [Theory]
        [InlineData(new[] { "-New", "Application", "-Name", "x" }, "No output file was specified.  Please use -ToFile <filename>.")]
        [InlineData(new[] { "-New", "Library", "-ToFile", "x.manifest" }, "Invalid file type, must be 'Application', or 'Deployment'")]
        [InlineData(new[] { "-New", "Application", "-ToFile" }, "Missing value following the '-ToFile' option")]
        [InlineData(new[] { "-New", "Application", "-ToFile", "x.manifest", "-Version", "1.0" }, "Version must be of format X.X.X.X (ex 1.0.0.0) - '1.0'")]
        [InlineData(new[] { "-New", "Application", "-ToFile", "x.manifest", "-p", "arm" }, "Unknown processor type 'arm'.  Supported processor types are:msil x86 amd64 ia64 ")]
        [InlineData(new[] { "-Sign", "missing.manifest", "-CertFile", "a.pfx" }, "File not found - 'missing.manifest'")]
        [InlineData(new[] { "-Publish", "x" }, "The first argument must be one of the following: -New, -Update, -Sign.")]
        public void BadArguments_AreRefusedWithTheGeneratorsMessage(string[] args, string message)
        {
            // Argument errors come out as an ApplicationException, never as a non-zero return
            // code.
            var error = Assert.Throws<ApplicationException>(() => OBDELIXClickOnceGenerator.Run(args));

            Assert.Equal(message, error.Message);
        }
    }
}
