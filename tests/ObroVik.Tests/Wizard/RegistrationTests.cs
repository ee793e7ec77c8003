using System.IO;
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

            Assert.Equal(0, WizardHost.Run(dir, "unregister").Code);
            Assert.False(File.Exists(Path.Combine(projects, "ADXCOMAddin.vsz")));
            Assert.False(Directory.Exists(csItems));
        }
    }
}
