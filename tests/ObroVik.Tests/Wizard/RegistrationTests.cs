/*
 * Checks the wizard files that registration writes into Visual Studio's template folders in two
 * ways. First through VsHost's register and unregister commands, whose folders sit under
 * WizardHost.Ide next to VsHost.exe rather than in the test's folder. Second by calling the new
 * wizard's private static RegisterItemTemplates directly through reflection.
 */
using System.IO;
using System.Reflection;
using ObroVik.Wizard;
using Xunit;

namespace ObroVik.Tests.Wizard
{
    // The package's wizard registration (regasm's part), through examples/VsHost.
    public class RegistrationTests
    {
        [Fact]
        public void Register_WritesTheWizardFilesIntoTheTemplateFolders_UnregisterRemovesThem()
        {
            var dir = Repo.TempDir();
            // Puts the VS14 install record into this test's file registry before register runs.
            WizardHost.RecordInstalledFor2015(dir);

            var (code, output) = WizardHost.Run(dir, "register");

            Assert.True(code == 0, output);
            var projects = Path.Combine(WizardHost.Ide, "Extensibility Projects");
            Assert.Contains("Wizard=ADXNET.ADXNETWizard", File.ReadAllText(Path.Combine(projects, "ADXCOMAddin.vsz")));
            Assert.Contains("|#210|", File.ReadAllText(Path.Combine(projects, "adxnet.vsdir")));
            var csItems = Path.Combine(WizardHost.Ide, "VC#", "CSharpProjectItems", "ObroVik Items");
            Assert.Contains("\"WIZARD_NAME = ADDINMODULEWIZ\"", File.ReadAllText(Path.Combine(csItems, "AddinModuleWiz.vsz")));
            Assert.Contains("|AddinModule.cs", File.ReadAllText(Path.Combine(csItems, "Modules", "modules.vsdir")));
            Assert.Contains("|OutlookItemEventsClass.vb", File.ReadAllText(Path.Combine(WizardHost.Ide, "VB", "VBProjectItems", "ObroVik Items", "Outlook", "outlook.vsdir")));

            // Unregister deletes the project .vsz and the whole ObroVik Items folder of C# item
            // templates, not just the files in it.
            Assert.Equal(0, WizardHost.Run(dir, "unregister").Code);
            Assert.False(File.Exists(Path.Combine(projects, "ADXCOMAddin.vsz")));
            Assert.False(Directory.Exists(csItems));
        }

        // OBDELIXWizard17's own registration (for Visual Studio 2022, which Mono cannot discover
        // through its setup COM server) writes the same files with its ProgId, ".17".
        [Fact]
        public void Wizard17Registration_NamesItsOwnProgIdInTheVszFiles()
        {
            var dir = Repo.TempDir();
            // The method is found by name as a non-public static; if it were renamed, GetMethod
            // would return null and Invoke would throw.
            var register = typeof(OBDELIXWizard17).GetMethod("RegisterItemTemplates", BindingFlags.NonPublic | BindingFlags.Static);

            // Writes into dir, with "vb" as the language and ".17" as the suffix put after the
            // ProgId.
            register.Invoke(null, new object[] { dir, "vb", string.Empty, ".17" });

            var items = Path.Combine(dir, "ObroVik Items");
            // The trailing \r\n pins the ProgId as ending exactly at .17.
            Assert.Contains("Wizard=ADXNET.ADXNETWizard.17\r\n", File.ReadAllText(Path.Combine(items, "XLLModuleWiz.vsz")));
            Assert.Contains("|XLLModule.vb", File.ReadAllText(Path.Combine(items, "adxnet.vsdir")));
        }
    }
}
