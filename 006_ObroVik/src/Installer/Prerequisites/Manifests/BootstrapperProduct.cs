namespace ObroVik.Installer.Prerequisites.Manifests
{
    /// <summary>
    /// A bootstrapper package being built: its primary product.
    /// </summary>
    internal class BootstrapperProduct
    {
        public Product primaryProduct;
    }
}
