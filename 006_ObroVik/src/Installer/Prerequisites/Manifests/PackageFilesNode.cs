using System.Collections.Generic;

namespace ObroVik.Installer.Prerequisites.Manifests
{
    /// <summary>
    /// The PackageFiles element: the files and whether the bootstrapper copies them all.
    /// </summary>
    internal class PackageFilesNode
    {
        internal enum CopyAllFilesValues
        {
            True,
            False,
            IfNotHomesite
        }

        public List<PackageFile> Files { get; } = new List<PackageFile>();

        public CopyAllFilesValues CopyAllPackageFiles { get; set; } = CopyAllFilesValues.True;
    }
}
