/*
 * Runs the item wizards through WizardHost on a throwaway project and checks the generated
 * sources, the project file and the host's output lines. AddinProject writes a minimal C# or VB
 * project with one given reference and, unless told not to, a Loader folder holding a manifest and
 * two files. WizardHost.Vsz writes a .vsz that names the wizard and its parameters, and
 * WizardHost.Run returns the exit code and output of a host command. Two of the tests check the
 * refusal of a project that lacks the loader files or the reference.
 */
using System.IO;
using Xunit;

namespace ObroVik.Tests.Wizard
{
    // The add-new-item wizards run from a .vsz by examples/VsHost: OBDELIXWizard17 for the module and
    // class items, 014's NewFolderFormWizard for the Outlook/Excel/Word/PowerPoint forms.
    public class NewItemTests
    {
        // An add-in project as the new-project wizard leaves it: the runtime reference and the loader manifest.
        static string AddinProject(string dir, string extension, string reference = "ObroVik.MSO.2005", bool loader = true)
        {
            // The Loader folder is created even without loader files, so the only difference when
            // loader is false is that the files are missing.
            Directory.CreateDirectory(Path.Combine(dir, "Loader"));
            if (loader)
            {
                // MyAddin1 here and in RootNamespace is the name that the generated namespace and
                // the XLL manifest entry are checked against.
                File.WriteAllText(Path.Combine(dir, "Loader", "adxloader.dll.manifest"),
                    "<configuration><assemblyIdentity name=\"MyAddin1\" /><loaderSettings minOfficeVersionSupported=\"14\" /></configuration>");
                File.WriteAllText(Path.Combine(dir, "Loader", "adxloader.dll"), "placeholder");
                File.WriteAllText(Path.Combine(dir, "Loader", "adxloader64.dll"), "placeholder");
            }
            var file = Path.Combine(dir, "MyAddin1." + extension);
            // The given reference plus System are the only references in the project file.
            File.WriteAllText(file, "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup><RootNamespace>MyAddin1</RootNamespace></PropertyGroup>" +
                "<ItemGroup><Reference Include=\"" + reference + "\" /><Reference Include=\"System\" /></ItemGroup></Project>");
            return file;
        }

        /// <summary>
        /// Each row gives the wizard, the base type the item class must derive from, and whether a
        /// Designer file is written too.
        /// </summary>
        [Theory]
        [InlineData("ADDINMODULEWIZ", "ObroVik.MSO.OBDELIXAddinModule", true)]
        [InlineData("ADDINADDITIONALMODULEWIZ", "ObroVik.MSO.OBDELIXAddinAdditionalModule", true)]
        [InlineData("EXCELADDINMODULEWIZ", "ObroVik.MSO.OBDELIXExcelAddinModule", true)]
        [InlineData("XLWORKSHEETMODULEWIZ", "ObroVik.MSO.OBDELIXExcelSheetModule", true)]
        [InlineData("WDDOCUMENTMODULEWIZ", "ObroVik.MSO.OBDELIXWordDocumentModule", true)]
        [InlineData("OLPROPERTYPAGEWIZ", "ObroVik.MSO.OBDELIXOlPropertyPage", true)]
        [InlineData("RTDSERVERMODULEWIZ", "ObroVik.RTD.ADXRTDServerModule", true)]
        [InlineData("SMARTTAGMODULEWIZ", "ObroVik.SmartTag.OBDELIXSmartTagModule", true)]
        [InlineData("XLLMODULEWIZ", "ObroVik.MSO.ADXXLLModule", true)]
        [InlineData("XLLADDITIONALMODULEWIZ", "ObroVik.MSO.ADXXLLAdditionalModule", true)]
        [InlineData("CLICKONCEMODULEWIZ", "ObroVik.Deployment.OBDELIXClickOnceModule", true)]
        [InlineData("CLICKTWICEMODULEWIZ", "ObroVik.Deployment.OBDELIXClickTwiceModule", true)]
        [InlineData("XLWORKSHEETEVENTSCLASSWIZ", "ObroVik.MSO.OBDELIXExcelWorksheetEvents", false)]
        [InlineData("OLFOLDERSEVENTSCLASSWIZ", "ObroVik.MSO.OBDELIXOutlookFoldersEvents", false)]
        [InlineData("OLITEMEVENTSCLASSWIZ", "ObroVik.MSO.OBDELIXOutlookItemEvents", false)]
        [InlineData("OLITEMSEVENTSCLASSWIZ", "ObroVik.MSO.OBDELIXOutlookItemsEvents", false)]
        public void Item_IsWrittenAndAddedToACSharpAndAVisualBasicProject(string wizard, string runtimeType, bool designer)
        {
            // Each language runs in its own temp folder, so the files of the two runs don't mix.
            foreach (var language in new[] { "cs", "vb" })
            {
                var dir = Repo.TempDir();
                var project = AddinProject(dir, language + "proj");
                var vsz = WizardHost.Vsz(dir, "ADXNET.ADXNETWizard.17", "WIZARD_NAME = " + wizard, "WIZARD_UI = FALSE");

                // The item name's extension follows the language, for example Item1.vb into
                // MyAddin1.vbproj.
                var (code, output) = WizardHost.Run(dir, "newitem", vsz, "Item1." + language, project);

                Assert.True(code == 0, output);
                Assert.Contains("  item: Item1." + language, output);
                var text = File.ReadAllText(Path.Combine(dir, "Item1." + language));
                // C# output is checked for "class Item1 : <type>" and VB output for "Inherits
                // <type>". Only C# gets the namespace check; VB is checked for its class line
                // instead.
                Assert.Contains(language == "cs" ? "class Item1 : " + runtimeType : "Inherits " + runtimeType, text);
                Assert.Contains(language == "cs" ? "namespace MyAddin1" : "Class Item1", text);
                Assert.Equal(designer, File.Exists(Path.Combine(dir, "Item1.Designer." + language)));
                // The project file has to include the new item.
                Assert.Contains("Include=\"Item1." + language + "\"", File.ReadAllText(project));
            }
        }

        // The loader finds an XLL module by the class that the manifest names, which has the normalized item name.
        [Fact]
        public void XllModule_WhoseNameIsNormalized_IsNamedInTheLoaderManifestByItsClass()
        {
            foreach (var language in new[] { "cs", "vb" })
            {
                // The item name has a hyphen, so the generated class is Xll_Module1, and the
                // manifest's xllClass has to name it with the root namespace.
                var dir = Repo.TempDir();
                var project = AddinProject(dir, language + "proj");
                var vsz = WizardHost.Vsz(dir, "ADXNET.ADXNETWizard.17", "WIZARD_NAME = XLLMODULEWIZ", "WIZARD_UI = FALSE");

                var (code, output) = WizardHost.Run(dir, "newitem", vsz, "Xll-Module1." + language, project);

                Assert.True(code == 0, output);
                Assert.Contains(language == "cs" ? "class Xll_Module1 : " : "Class Xll_Module1", File.ReadAllText(Path.Combine(dir, "Xll-Module1." + language)));
                Assert.Contains("xllClass=\"MyAddin1.Xll_Module1\"", File.ReadAllText(Path.Combine(dir, "Loader", "adxloader.dll.manifest")));
            }
        }

        // The old wizard (OBDELIXWizard, ADXNET.ADXNETWizard) from the .vsz that the package's registration writes.
        [Fact]
        public void RegisteredSmartTagModuleVsz_RunsTheOldWizard_AndAddsTheModule()
        {
            var dir = Repo.TempDir();
            // Registration writes its .vsz files under WizardHost.Ide, and the test then runs the
            // SmartTag .vsz it wrote instead of one made by Vsz.
            WizardHost.RecordInstalledFor2015(dir);
            Assert.Equal(0, WizardHost.Run(dir, "register").Code);
            var project = AddinProject(dir, "csproj");

            var (code, output) = WizardHost.Run(dir, "newitem", Path.Combine(WizardHost.Ide, "VC#", "CSharpProjectItems", "ObroVik Items", "SmartTagModuleWiz.vsz"), "SmartTagModule1.cs", project);

            Assert.True(code == 0, output);
            Assert.Contains("wizard: ObroVik.Wizard.OBDELIXWizard (ADXNET.ADXNETWizard)", output);
            Assert.Contains("class SmartTagModule1 : ObroVik.SmartTag.OBDELIXSmartTagModule", File.ReadAllText(Path.Combine(dir, "SmartTagModule1.cs")));
            // The project has to link a file to SmartTagModule1.cs through DependentUpon.
            Assert.Contains("<DependentUpon>SmartTagModule1.cs</DependentUpon>", File.ReadAllText(project));
            Assert.Contains("reference: ObroVik.SmartTag.2005", output);
        }

        [Fact]
        public void Item_ToAProjectWithoutTheLoader_GetsTheWizardsMessageAndNoFiles()
        {
            var dir = Repo.TempDir();
            // With no loader files, the wizard refuses the project.
            var project = AddinProject(dir, "csproj", loader: false);
            var vsz = WizardHost.Vsz(dir, "ADXNET.ADXNETWizard.17", "WIZARD_NAME = ADDINMODULEWIZ", "WIZARD_UI = FALSE");

            var (code, output) = WizardHost.Run(dir, "newitem", vsz, "AddinModule2.cs", project);

            // Exit code 1, the wizard's message, and no item file.
            Assert.Equal(1, code);
            Assert.Contains("It is not allowable to add this item to a non ObroVik based project.", output);
            Assert.Contains("result: wizardResultFailure", output);
            Assert.False(File.Exists(Path.Combine(dir, "AddinModule2.cs")));
        }

        /// <summary>
        /// Each row gives the form wizard, the language, the reference the wizard has to add, and
        /// text that has to appear in the generated form.
        /// </summary>
        [Theory]
        [InlineData("ADXOLFOLDERFORM", "cs", "ObroVik.OL.2005", "ObroVik.OL.OBDELIXOlForm")]
        [InlineData("ADXXXLFORM", "cs", "ObroVik.XL.2005", "ObroVik.XL")]
        [InlineData("ADXXWDFORM", "cs", "ObroVik.WD.2005", "ObroVik.WD")]
        [InlineData("ADXXPPFORM", "vb", "ObroVik.PP.2005", "ObroVik.PP")]
        public void FormItem_IsWrittenFromTheTemplateGenerator_WithTheHostsFormsReference(string wizard, string language, string reference, string runtimeName)
        {
            var dir = Repo.TempDir();
            var project = AddinProject(dir, language + "proj");
            // These .vsz files carry no WIZARD_UI line.
            var vsz = WizardHost.Vsz(dir, "ADXOL2022.NewFolderFormWizard", "WIZARD_NAME = " + wizard);

            var (code, output) = WizardHost.Run(dir, "newitem", vsz, "Form1." + language, project);

            Assert.True(code == 0, output);
            Assert.Contains("reference: " + reference, output);
            Assert.Contains("Include=\"" + reference + "\"", File.ReadAllText(project));
            Assert.Contains(runtimeName, File.ReadAllText(Path.Combine(dir, "Form1." + language)));
            Assert.True(File.Exists(Path.Combine(dir, "Form1.Designer." + language)));
            Assert.Contains("opened: Form1." + language, output);
        }

        [Fact]
        public void FormItem_ToAProjectWithoutTheRuntime_GetsTheWizardsMessageAndNoFiles()
        {
            var dir = Repo.TempDir();
            // System.Xml takes the place of the runtime reference, so the project has none.
            var project = AddinProject(dir, "csproj", reference: "System.Xml");
            var vsz = WizardHost.Vsz(dir, "ADXOL2022.NewFolderFormWizard", "WIZARD_NAME = ADXOLFOLDERFORM");

            var (code, output) = WizardHost.Run(dir, "newitem", vsz, "Form1.cs", project);

            Assert.Equal(1, code);
            Assert.Contains("This item can be added to an ObroVik for Office and .NET project only.", output);
            Assert.False(File.Exists(Path.Combine(dir, "Form1.cs")));
        }
    }
}
