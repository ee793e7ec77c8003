/*
 * Drives the wizard end to end: each test writes or registers a .vsz, runs VsHost's newproject
 * command on it with a project name and a target folder, then checks the host's output lines and
 * the files created under that folder. The .vsz's Wizard line picks the wizard class: the ".17"
 * ProgId for the new one, the plain ProgId for the old. Its Param lines pick the module kind, the
 * language and whether a dialog is shown. Output is stdout and stderr joined, so it serves both
 * for the expected lines and as the failure message of each exit-code assertion.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ObroVik.Tests.Wizard
{
    // The new-project wizard (OBDELIXWizard17) run from a .vsz by examples/VsHost, which answers the
    // wizard dialog with its defaults.
    public class NewProjectTests
    {
        [Fact]
        public void CSharpAddin_WritesTheProjectItsModuleLoaderManifestAndKey_UnderTheNormalizedName()
        {
            // This is the folder WizardHost.Run points the file registry (dir/reg), HOME
            // (dir/home) and TMPDIR at, and also the location the new project is created in.
            var dir = Repo.TempDir();
            var vsz = WizardHost.Vsz(dir, "ADXNET.ADXNETWizard.17", "WIZARD_NAME = ADXWIZ", "WIZARD_TYPE = PROJECT", "WIZARD_UI = TRUE");

            // The arguments are the command, the .vsz, the project name and the folder the project
            // goes into; the space in "My Addin" is what the following asserts track through to
            // the generated files.
            var (code, output) = WizardHost.Run(dir, "newproject", vsz, "My Addin", dir);

            // Passing output as the message shows the host's log when the wizard fails.
            Assert.True(code == 0, output);
            Assert.Contains("window: ObroVik.Wizard.OBDELIXWizUI \"New Microsoft Office COM Add-in\" page Finish", output);
            var project = Path.Combine(dir, "My Addin");
            Assert.Contains("reference: ObroVik.MSO.2005", output);
            var csproj = File.ReadAllText(Path.Combine(project, "My Addin.csproj"));
            // The root namespace drops the space ("My Addin" becomes MyAddin), as do the ProgId
            // and AddinName below, while file names such as the .csproj, .snk and .sln keep it.
            Assert.Contains("<RootNamespace>MyAddin</RootNamespace>", csproj);
            Assert.Contains("<AssemblyOriginatorKeyFile>My Addin.snk</AssemblyOriginatorKeyFile>", csproj);
            Assert.True(File.Exists(Path.Combine(project, "My Addin.snk")));
            Assert.True(File.Exists(Path.Combine(project, "Properties", "AssemblyInfo.cs")));
            Assert.True(File.Exists(Path.Combine(project, "Loader", "adxloader64.dll")));
            var module = File.ReadAllText(Path.Combine(project, "AddinModule.cs"));
            Assert.Contains("ProgId(\"MyAddin.AddinModule\")", module);
            Assert.Contains("class AddinModule : ObroVik.MSO.OBDELIXAddinModule", module);
            Assert.Contains("this.AddinName = \"MyAddin\";", File.ReadAllText(Path.Combine(project, "AddinModule.Designer.cs")));
            // No template marker ($Name$) is left in what the wizard wrote.
            Assert.DoesNotContain(Directory.GetFiles(project, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".snk") && !f.EndsWith(".dll")), f => Regex.IsMatch(File.ReadAllText(f), @"\$[A-Za-z0-9]+\$"));
            // The loader manifest names the assembly with the public key token of the project's key.
            var manifest = File.ReadAllText(Path.Combine(project, "Loader", "adxloader.dll.manifest"));
            // The token is checked only by shape, 16 lowercase hex digits, because it comes from
            // the key generated for this project and differs from run to run.
            Assert.Matches("<assemblyIdentity name=\"My Addin, PublicKeyToken=[0-9a-f]{16}\" />", manifest);
            Assert.Contains("solution: " + Path.Combine(project, "My Addin.sln"), output);
        }

        // The old wizard (OBDELIXWizard, ADXNET.ADXNETWizard) from the .vsz that the package's registration writes.
        [Fact]
        public void RegisteredRtdServerVsz_RunsTheOldWizard_WhoseModuleSetsNoSupportedApps()
        {
            var dir = Repo.TempDir();
            WizardHost.RecordInstalledFor2015(dir);
            Assert.Equal(0, WizardHost.Run(dir, "register").Code);

            var (code, output) = WizardHost.Run(dir, "newproject", Path.Combine(WizardHost.Ide, "Extensibility Projects", "ADXRTDServer.vsz"), "MyRtd", dir);

            Assert.True(code == 0, output);
            Assert.Contains("wizard: ObroVik.Wizard.OBDELIXWizard (ADXNET.ADXNETWizard)", output);
            var project = Path.Combine(dir, "MyRtd");
            Assert.Contains("reference: ObroVik.RTD.2005", output);
            Assert.Contains("class RTDServerModule : ObroVik.RTD.ADXRTDServerModule", File.ReadAllText(Path.Combine(project, "RTDServerModule.cs")));
            Assert.DoesNotContain("SupportedApps", File.ReadAllText(Path.Combine(project, "RTDServerModule.Designer.cs")));
            Assert.Matches("<assemblyIdentity name=\"MyRtd, PublicKeyToken=[0-9a-f]{16}\" />", File.ReadAllText(Path.Combine(project, "Loader", "adxloader.dll.manifest")));
            Assert.Contains("solution: " + Path.Combine(project, "MyRtd.sln"), output);
        }

        /// <summary>
        /// Each row gives a module kind named by WIZARD_NAME, the module file it yields, the base
        /// class that file's VB code must inherit and the runtime reference the host must report;
        /// WIZARD_UI = FALSE runs the wizard without its dialog.
        /// </summary>
        [Theory]
        [InlineData("ADXWIZ", "AddinModule", "Inherits ObroVik.MSO.OBDELIXAddinModule", "ObroVik.MSO.2005")]
        [InlineData("ADXRTDWIZ", "RTDServerModule", "Inherits ObroVik.RTD.ADXRTDServerModule", "ObroVik.RTD.2005")]
        [InlineData("ADXSTWIZ", "SmartTagModule", "Inherits ObroVik.SmartTag.OBDELIXSmartTagModule", "ObroVik.SmartTag.2005")]
        [InlineData("ADXXLLWIZ", "XLLModule", "Inherits ObroVik.MSO.ADXXLLModule", "ObroVik.MSO.2005")]
        public void VisualBasicProject_OfTheKindAndLanguageTheCustomParametersName(string wizard, string module, string inherits, string runtime)
        {
            var dir = Repo.TempDir();
            var vsz = WizardHost.Vsz(dir, "ADXNET.ADXNETWizard.17", "WIZARD_NAME = " + wizard, "WIZARD_TYPE = PROJECT", "WIZARD_UI = FALSE", "WIZARD_LANGUAGE = VB");

            var (code, output) = WizardHost.Run(dir, "newproject", vsz, "Project1", dir);

            Assert.True(code == 0, output);
            var project = Path.Combine(dir, "Project1");
            Assert.Contains("project: " + Path.Combine(project, "Project1.vbproj"), output);
            Assert.Contains("reference: " + runtime, output);
            Assert.Contains(inherits, File.ReadAllText(Path.Combine(project, module + ".vb")));
            Assert.True(File.Exists(Path.Combine(project, module + ".Designer.vb")));
            Assert.True(File.Exists(Path.Combine(project, "My Project", "AssemblyInfo.vb")));
            // Only the XLL kind is checked for a loader manifest naming the module class as
            // Project1.XLLModule.
            if (wizard == "ADXXLLWIZ")
                Assert.Contains("xllClass=\"Project1.XLLModule\"", File.ReadAllText(Path.Combine(project, "Loader", "adxloader.dll.manifest")));
        }
    }
}
