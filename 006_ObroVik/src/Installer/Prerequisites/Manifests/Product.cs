namespace ObroVik.Installer.Prerequisites.Manifests
{
    /// <summary>
    /// The product element of a bootstrapper manifest: its code and the files it installs.
    /// </summary>
    internal class Product : Element
    {
        public Product(string productCode)
        {
            ProductCode = productCode;
        }

        public string ProductCode { get; }

        public PackageFilesNode PackageFiles { get; } = new PackageFilesNode();
    }
}
