namespace ObroVik.Installer.Prerequisites.Manifests
{
    /// <summary>
    /// A language package of a bootstrapper manifest: the files it installs.
    /// </summary>
    internal class Package : Element
    {
        public PackageFilesNode PackageFiles { get; } = new PackageFilesNode();
    }
}
