// VsHost's part for the product's wizards: the languages of the stand-in IDE with their template
// folders (as Visual Studio setup registers them), and running a wizard as Visual Studio does from
// a .vsz file.
using System;
using System.IO;
using Microsoft.Win32;

namespace VsHost
{
    internal static partial class Program
    {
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
    }
}
