using System.Globalization;
using System.IO;

namespace ObroVik.Installer.Prerequisites
{
    /// <summary>
    /// The prerequisites project: its folder, the bootstrapper packages folder the packages are
    /// built into, and the default language.
    /// </summary>
    internal class ProjectProperties
    {
        public ProjectProperties(string projectDir, string bootstrapperDir)
        {
            ProjectDir = projectDir;
            BootstrapperRootDirectory = new DirectoryInfo(bootstrapperDir);
            BootstrapperBuildDirectory = new DirectoryInfo(Path.Combine(bootstrapperDir, "Packages"));
        }

        public string ProjectDir { get; }

        public DirectoryInfo BootstrapperRootDirectory { get; }

        public DirectoryInfo BootstrapperBuildDirectory { get; }

        public CultureInfo DefaultLangauge { get; set; } = CultureInfo.GetCultureInfo(1033);
    }
}
