using System.IO;
using ObroVik.Tests.Programs;
using ObroVik.Tests.Signing;
using Xunit;

namespace ObroVik.Tests.Publish
{
    // The publish dialog's MSI ("ClickTwice") tab: the package is read through the msi stand-in.
    public class MsiPublishTests
    {
        const string ProductCode = "{11111111-2222-3333-4444-555555555555}";

        [Fact]
        public void MsiTab_ReadsTheProduct_RefusesAnEmptyLocation_AndShowsTheSavedOptionsAgain()
        {
            var dir = Repo.TempDir();
            var project = PublishHost.MakeProject(dir, "1.0.0.0");
            var pfx = TestCertificates.CreatePfx(dir, "Test Publisher", "secret");
            var msi = Msi(dir);
            PublishHost.Run(dir, "register");

            var output = PublishHost.Run(dir, "publish", "msi", project, msi, "  ", "http://localhost/myaddin", pfx, "secret");

            Assert.Contains("product: My Addin " + ProductCode + " v1.0.1 (1033)", output);
            Assert.Contains("message: Unknown publishing location.", output);
            var shown = PublishHost.Run(dir, "publish", "show", project);
            Assert.Contains("field msiPathText = \"" + msi + "\"", shown);
            Assert.Contains("field msiProductCodeText = \"" + ProductCode + "\"", shown);
            Assert.Contains("field msiProductAuthorText = \"Contoso\"", shown);
            Assert.Contains("field msiUrlText = \"http://localhost/myaddin\"", shown);
        }

        [Fact]
        public void OptionDialogs_OpenFromTheirButtons_AndTheFormKeepsWhatTheyGiveBack()
        {
            var dir = Repo.TempDir();
            var project = PublishHost.MakeProject(dir, "1.0.0.0");
            var pfx = TestCertificates.CreatePfx(dir, "Test Publisher", "secret");
            PublishHost.Run(dir, "register");

            var output = PublishHost.Run(dir, "publish", "dialogs", project, Msi(dir), Path.Combine(dir, "out"), pfx);

            foreach (var dialog in new[] { "ClickOncePreferences", "PrerequisitesForm", "PreferencesForm", "CustomActionsForm", "AddNewEditionForm", "EditEditionsForm" })
                Assert.Contains("closed: " + dialog + " OK", output);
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
            File.WriteAllText(Path.Combine(dir, "Property.idt"), "Property\tValue\ns72\tl0\nProperty\tProperty\nProductName\tMy Addin\n" +
                "ProductCode\t" + ProductCode + "\nProductVersion\t1.0.1\nProductLanguage\t1033\nManufacturer\tContoso\n");
            File.WriteAllText(Path.Combine(dir, "File.idt"), "File\tComponent_\tFileName\tFileSize\tVersion\tLanguage\tAttributes\tSequence\n" +
                "s72\ts72\tl255\ti4\tS72\tS20\tI2\ti2\nFile\tFile\nMyAddin1.dll\tC1\tMyAddin1.dll\t100\t\t\t\t1\n");
            File.WriteAllText(Path.Combine(dir, "Component.idt"), "Component\tComponentId\tDirectory_\tAttributes\tCondition\tKeyPath\n" +
                "s72\tS38\ts72\ti2\tS255\tS72\nComponent\tComponent\nC1\t{AAAAAAAA-BBBB-CCCC-DDDD-EEEEEEEEEEEE}\tINSTALLDIR\t0\t\tMyAddin1.dll\n");
            var msi = Path.Combine(dir, "MyAddin.msi");
            Packages.Tool(dir, "msibuild", msi, "-s", "My Addin", "Contoso", "Intel;1033", "{12345678-1234-1234-1234-123456789012}");
            Packages.Tool(dir, "msibuild", msi, "-i", "Property.idt", "-i", "File.idt", "-i", "Component.idt");
            return msi;
        }
    }
}
