using System.IO;
using ObroVik.Projects.Common;
using ObroVik.Tests.Programs;
using ObroVik.Tests.Signing;
using Xunit;

namespace ObroVik.Tests.Publish
{
    // The publish dialog's MSI ("ClickTwice") tab: the package is read through the msi stand-in.
    public class MsiPublishTests
    {
        /// <summary>
        /// Must match the ProductCode written to Property.idt in Msi. The tab reads it back from
        /// the package.
        /// </summary>
        const string ProductCode = "{11111111-2222-3333-4444-555555555555}";

        [Fact]
        public void MsiTab_ReadsTheProduct_RefusesAnEmptyLocation_AndShowsTheSavedOptionsAgain()
        {
            var dir = Repo.TempDir();
            var project = PublishHost.MakeProject(dir, "1.0.0.0");
            var pfx = TestCertificates.CreatePfx(dir, "Test Publisher", "secret");
            var msi = Msi(dir);
            PublishHost.Run(dir, "register");

            // A whitespace-only location is refused before anything is published. The options
            // entered so far are still saved and shown again below.
            var output = PublishHost.Run(dir, "publish", "msi", project, msi, "  ", "http://localhost/myaddin", pfx, "secret");

            // Name, code, ProductVersion and ProductLanguage, exactly as stored in Property.idt.
            Assert.Contains("product: My Addin " + ProductCode + " v1.0.1 (1033)", output);
            Assert.Contains("message: Unknown publishing location.", output);
            var shown = PublishHost.Run(dir, "publish", "show", project);
            Assert.Contains("field msiPathText = \"" + msi + "\"", shown);
            Assert.Contains("field msiProductCodeText = \"" + ProductCode + "\"", shown);
            Assert.Contains("field msiProductAuthorText = \"Contoso\"", shown);
            Assert.Contains("field msiUrlText = \"http://localhost/myaddin\"", shown);
        }

        // Publish signs the downloader and the package (through osslsigncode); with "Sign 'version_info.xml'"
        // the version list is XML-signed too. A wrong certificate password publishes nothing.
        [Fact]
        public void Publish_SignsTheDownloaderAndThePackage_AndAWrongPasswordPublishesNothing()
        {
            var dir = Repo.TempDir();
            var project = PublishHost.MakeProject(dir, "1.0.0.0");
            var pfx = TestCertificates.CreatePfx(dir, "Test Publisher", "secret");
            var msi = Msi(dir);
            var location = Path.Combine(dir, "out");
            PublishHost.Run(dir, "register");

            // With a wrong password, publishing stops when the certificate is decoded, and the
            // location folder is never created.
            var output = PublishHost.Run(dir, "publish", "msi", project, msi, location, "http://localhost/myaddin", pfx, "wrong");
            Assert.Contains("message: Unable to decode certificate.", output);
            Assert.False(Directory.Exists(location));

            // The Preferences dialog's "Sign 'version_info.xml'" check box, as the form saves it.
            var options = Path.Combine(project, "MyAddin1.msipublish");
            // The flag is switched directly in the saved options file, and the next run reads it
            // from there.
            File.WriteAllText(options, File.ReadAllText(options).Replace("signXml=\"false\"", "signXml=\"true\""));
            output = PublishHost.Run(dir, "publish", "msi", project, msi, location, "http://localhost/myaddin", pfx, "secret");

            // The expected text keeps the form's own spelling "successfuly".
            Assert.Contains("message: The project has just been published successfuly.", output);
            foreach (var file in new[] { "myaddin1.exe", "MyAddin.msi" })
                Assert.Contains("Number of verified signatures: 2", Packages.Tool(dir, "osslsigncode", "verify", "-in", Path.Combine(location, "1033", "1.0.1", file), "-CAfile", Path.Combine(dir, "Test Publisher.crt")));
            Assert.True(Signer.VerifyXml(Path.Combine(location, "version_info.xml")));
        }

        [Fact]
        public void OptionDialogs_OpenFromTheirButtons_AndTheFormKeepsWhatTheyGiveBack()
        {
            var dir = Repo.TempDir();
            var project = PublishHost.MakeProject(dir, "1.0.0.0");
            var pfx = TestCertificates.CreatePfx(dir, "Test Publisher", "secret");
            PublishHost.Run(dir, "register");

            // One run opens each option dialog from its button and closes it with OK.
            var output = PublishHost.Run(dir, "publish", "dialogs", project, Msi(dir), Path.Combine(dir, "out"), pfx);

            foreach (var dialog in new[] { "ClickOncePreferences", "PrerequisitesForm", "PreferencesForm", "CustomActionsForm", "AddNewEditionForm", "EditEditionsForm" })
                Assert.Contains("closed: " + dialog + " OK", output);
            // The editions list ends with the <New...> and <Edit...> entries after the edition
            // names.
            Assert.Contains("of \"Public, Test, Premium, <New...>, <Edit...>\"", output);
            Assert.Contains("<supportUrl>http://localhost/support</supportUrl>", File.ReadAllText(Path.Combine(project, "MyAddin1.publish")));
            var msiOptions = File.ReadAllText(Path.Combine(project, "MyAddin1.msipublish"));
            Assert.Contains("webPage=\"http://localhost/web\"", msiOptions);
            Assert.Contains("customActionLocation=\"actions.dll\"", msiOptions);
            Assert.Contains("customActionClassName=\"Actions.Setup\"", msiOptions);
        }

        // MyAddin.msi: product "My Addin" 1.0.1 (1033) by Contoso, its component holding MyAddin1.dll.
        static string Msi(string dir)
        {
            // These are IDT text tables. The first row holds the column names. The second holds
            // the column types: s string, l localizable, i integer, the number is the width, and a
            // capital letter allows null. The third holds the table name and its key columns.
            File.WriteAllText(Path.Combine(dir, "Property.idt"), "Property\tValue\ns72\tl0\nProperty\tProperty\nProductName\tMy Addin\n" +
                "ProductCode\t" + ProductCode + "\nProductVersion\t1.0.1\nProductLanguage\t1033\nManufacturer\tContoso\n");
            File.WriteAllText(Path.Combine(dir, "File.idt"), "File\tComponent_\tFileName\tFileSize\tVersion\tLanguage\tAttributes\tSequence\n" +
                "s72\ts72\tl255\ti4\tS72\tS20\tI2\ti2\nFile\tFile\nMyAddin1.dll\tC1\tMyAddin1.dll\t100\t\t\t\t1\n");
            File.WriteAllText(Path.Combine(dir, "Component.idt"), "Component\tComponentId\tDirectory_\tAttributes\tCondition\tKeyPath\n" +
                "s72\tS38\ts72\ti2\tS255\tS72\nComponent\tComponent\nC1\t{AAAAAAAA-BBBB-CCCC-DDDD-EEEEEEEEEEEE}\tINSTALLDIR\t0\t\tMyAddin1.dll\n");
            var msi = Path.Combine(dir, "MyAddin.msi");
            // The database and its summary information are created first. The tables are imported
            // into it afterwards.
            Packages.Tool(dir, "msibuild", msi, "-s", "My Addin", "Contoso", "Intel;1033", "{12345678-1234-1234-1234-123456789012}");
            Packages.Tool(dir, "msibuild", msi, "-i", "Property.idt", "-i", "File.idt", "-i", "Component.idt");
            return msi;
        }
    }
}
