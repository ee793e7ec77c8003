/*
 * Runs VsHost's cmdCreateMSI command on the add-in solution under dir/VsHost/MyAddin1 and checks
 * the WiX setup project it adds. The checks cover the solution entry, the project reference back
 * to the add-in, and the source, registry and per-user install settings in the generated .wxs and
 * .wxi.
 */
using System.IO;
using Xunit;

namespace ObroVik.Tests.Wizard
{
    // The package's "Create Setup project" command through examples/VsHost (its add-in project).
    public class SetupProjectTests
    {
        [Fact]
        public void CreateMSI_AddsAWixSetupProjectForTheAddinToTheSolution()
        {
            var dir = Repo.TempDir();
            WizardHost.Run(dir, "register");

            var (code, output) = WizardHost.Run(dir, "run", "cmdCreateMSI");

            Assert.True(code == 0, output);
            var solution = Path.Combine(dir, "VsHost", "MyAddin1");
            Assert.Contains("\"MyAddin1Setup\", \"MyAddin1Setup\\MyAddin1Setup.wixproj\"", File.ReadAllText(Path.Combine(solution, "MyAddin1.sln")));
            var setup = Path.Combine(solution, "MyAddin1Setup");
            Assert.Contains("<ProjectReference Include=\"..\\MyAddin1.csproj\">", File.ReadAllText(Path.Combine(setup, "MyAddin1Setup.wixproj")));
            var product = File.ReadAllText(Path.Combine(setup, "Product.wxs"));
            // The payload comes from the WiX variable that the project reference to MyAddin1
            // provides, not from a fixed path.
            Assert.Contains("Source=\"$(var.MyAddin1.TargetPath)\"", product);
            Assert.Contains("<RegistryValue Type=\"string\" Name=\"LoadBehavior\" Value=\"3\"", product);
            Assert.DoesNotContain("<#", product);
            Assert.Contains("<Property Id=\"MSIINSTALLPERUSER\" Value=\"1\" />", File.ReadAllText(Path.Combine(setup, "Product.wxi")));
        }
    }
}
