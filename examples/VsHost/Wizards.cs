// VsHost's part for the product's wizards. Visual Studio runs a wizard from its .vsz file: it creates
// the COM class the file names (Wizard=<ProgId>) and calls IDTWizard.Execute with the context of the
// dialog the user came from (new project or add new item) and the file's Param lines as custom
// parameters. VsHost does the same with the classes of the design library, then does the user's part
// in the dialogs the wizard opens (it presses Next/Finish, and the first button of a message box) and
// prints the outcome. It also lays out what the product's and Visual Studio's setups leave behind:
// the languages of the IDE with their template folders, and the product's folder with its loader.
//
//   VsHost.exe newproject <file.vsz> <project name> [<folder>]   new-project context; the solution is <folder>
//   VsHost.exe newitem <file.vsz> <item file name> <project file> add-new-item context for the project
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using ObroVik.Wizard;
using VisualStudio.Stubs;

namespace VsHost
{
    internal static partial class Program
    {
        private const string NewProjectContext = "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}";
        private const string AddItemContext = "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}";

        // Visual Studio's C# and VB project types under <root>\Projects\{kind}, each with the
        // folders of its project and item templates under the IDE folder.
        private static void InstallLanguages(RegistryKey root)
        {
            var ide = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Common7", "IDE");
            foreach (var language in new[]
            {
                new { Kind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", Folder = "CSharp", Items = @"VC#\CSharpProjectItems" },
                new { Kind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", Folder = "VisualBasic", Items = @"VB\VBProjectItems" },
            })
                using (var key = root.CreateSubKey(@"Projects\" + language.Kind))
                {
                    var projects = Path.Combine(ide, "ProjectTemplates", language.Folder);
                    var items = Path.Combine(ide, language.Items.Replace('\\', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(projects);
                    Directory.CreateDirectory(items);
                    key.SetValue("ProjectTemplatesDir", projects);
                    key.SetValue("ItemTemplatesDir", items);
                }
        }

        // The product's folder as its setup leaves it (every verb passes here, Main): Bin (the runtime
        // assemblies, which are not built here) named as the product's assembly folder, and
        // Redistributables with the native loaders, the stand-ins of stubs/loader (the product's
        // binaries are not in this tree), where the wizards copy them from and the registrar reads them.
        private static void InstallProduct()
        {
            var product = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Product");
            var bin = Path.Combine(product, "Bin");
            var redist = Path.Combine(product, "Redistributables");
            Directory.CreateDirectory(bin);
            Directory.CreateDirectory(redist);
            foreach (var loader in new[] { "adxloader.dll", "adxloader64.dll" })
            {
                string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, loader), target = Path.Combine(redist, loader);
                if (!File.Exists(target) || !File.ReadAllBytes(target).SequenceEqual(File.ReadAllBytes(source)))
                    File.Copy(source, target, true);
            }
            foreach (var folders in new[] { @"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders", @"SOFTWARE\WOW6432Node\Microsoft\.NETFramework\AssemblyFolders" })
                using (var key = Registry.LocalMachine.CreateSubKey(folders + @"\ObroVik for Microsoft Office and .NET"))
                    key.SetValue(string.Empty, bin + Path.DirectorySeparatorChar);
        }

        private static int NewProject(string vsz, string name, string folder)
        {
            folder = Path.GetFullPath(folder ?? Path.Combine(Path.GetTempPath(), "VsHost", "Projects"));
            var dte = new Dte(VsVersion, MainWindow());
            object[] context = { NewProjectContext, name, Path.Combine(folder, name), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Common7", "IDE"), true, string.Empty, false, "4.8" };
            var result = RunWizard(dte, vsz, context);
            foreach (EnvDTE.Project project in dte.Solution.Projects)
                PrintProject(project);
            if (dte.Solution.FullName.Length > 0)
                Console.WriteLine("solution: " + dte.Solution.FullName);
            return result == EnvDTE.wizardResult.wizardResultSuccess ? 0 : 1;
        }

        private static int NewItem(string vsz, string itemName, string projectFile)
        {
            var dte = new Dte(VsVersion, MainWindow());
            var folder = Path.GetDirectoryName(Path.GetFullPath(projectFile));
            dte.Solution.Create(folder, Path.GetFileNameWithoutExtension(projectFile));
            var project = dte.Solution.AddFromFile(Path.GetFullPath(projectFile), false);
            dte.Select(project);
            object[] context = { AddItemContext, project.Name, project.ProjectItems, folder, itemName, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Common7", "IDE"), false };
            var result = RunWizard(dte, vsz, context);
            PrintProject(project);
            foreach (var file in dte.Opened)
                Console.WriteLine("opened: " + Path.GetFileName(file));
            return result == EnvDTE.wizardResult.wizardResultSuccess ? 0 : 1;
        }

        // The IDE's main window, the owner of the wizard's dialogs and message boxes (not shown).
        private static IntPtr MainWindow() => new Form { Text = "VsHost", ShowInTaskbar = false }.Handle;

        // Creates the class the .vsz names by its ProgId and calls its Execute with the file's parameters.
        private static EnvDTE.wizardResult RunWizard(Dte dte, string vsz, object[] context)
        {
            var lines = File.ReadAllLines(vsz).Select(l => l.Trim()).ToList();
            var progId = lines.First(l => l.StartsWith("Wizard=")).Substring("Wizard=".Length);
            object[] custom = lines.Where(l => l.StartsWith("Param=")).Select(l => (object)l.Substring("Param=".Length).Trim('"')).ToArray();
            var type = typeof(OBDELIXPackage).Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == progId);
            if (type == null)
                throw new InvalidOperationException("no class is registered as " + progId);
            Console.WriteLine("wizard: " + type.FullName + " (" + progId + ")");

            var wizard = (EnvDTE.IDTWizard)Activator.CreateInstance(type);
            var result = EnvDTE.wizardResult.wizardResultFailure;
            var answer = new Timer { Interval = 400 };
            answer.Tick += (s, e) => AnswerDialogs();
            answer.Start();
            wizard.Execute(dte, IntPtr.Zero, ref context, ref custom, ref result);
            answer.Stop();
            Console.WriteLine("result: " + result);
            return result;
        }

        // The user's part: the wizard dialog is taken through its pages with Next/Finish; any other
        // window (a message box, the error dialog) is named with its text and closed with its first button.
        private static void AnswerDialogs()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Visible)
                    continue;
                var next = form.Controls.Find("btnNext", true).FirstOrDefault() as Button;
                if (next != null)
                {
                    Console.WriteLine("window: " + form.GetType().FullName + " \"" + form.Text + "\" page " + next.Text.Replace("&", string.Empty));
                    // On the page of the supported applications (COM add-ins), the user ticks Excel.
                    var excel = form.Controls.Find("ExcelApp", true).FirstOrDefault() as CheckBox;
                    if (excel != null && excel.Visible && excel.Enabled)
                    {
                        excel.Checked = true;
                        Console.WriteLine("  applications: " + string.Join(", ", excel.Parent.Controls.OfType<CheckBox>().Where(c => c.Checked).Select(c => c.Text)));
                    }
                    next.PerformClick();
                    continue;
                }
                Console.WriteLine("window: " + Describe(form));
                var button = AllControls(form).OfType<Button>().FirstOrDefault();
                if (button != null)
                    button.PerformClick();
                else
                    form.Close();
            }
        }

        private static IEnumerable<Control> AllControls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));

        private static void PrintProject(EnvDTE.Project project)
        {
            Console.WriteLine("project: " + project.FullName);
            foreach (EnvDTE.ProjectItem item in project.ProjectItems)
            {
                Console.WriteLine("  item: " + item.Name);
                foreach (EnvDTE.ProjectItem nested in item.ProjectItems)
                    Console.WriteLine("    item: " + nested.Name);
            }
            foreach (Reference reference in ((VSProject)project.Object).References)
                Console.WriteLine("  reference: " + reference.Name + (reference.Path != reference.Name ? " (" + reference.Path + ")" : string.Empty));
        }
    }
}
