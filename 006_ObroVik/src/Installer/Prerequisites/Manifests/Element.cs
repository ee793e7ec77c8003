using System.Collections.Generic;

namespace ObroVik.Installer.Prerequisites.Manifests
{
    /// <summary>
    /// A node of a bootstrapper package manifest (product.xml / package.xml): a product or a
    /// package, with its install checks, related products ("kind:product code") and schedules.
    /// </summary>
    internal abstract class Element
    {
        public List<string> InstallChecks { get; } = new List<string>();

        public List<string> RelatedProducts { get; } = new List<string>();

        public List<string> Schedules { get; } = new List<string>();
    }
}
