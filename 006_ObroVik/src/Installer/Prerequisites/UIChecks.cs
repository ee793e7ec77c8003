using ObroVik.Installer.Prerequisites.Manifests;

namespace ObroVik.Installer.Prerequisites
{
    /// <summary>
    /// The package's system checks ("Property=check"), which its install conditions read.
    /// </summary>
    internal class UIChecks : ListEditor
    {
        public UIChecks()
            : base("UIChecks", "Check")
        {
        }

        public void Build(Element nodeToAddTo, BootstrapperProduct rootProduct)
        {
            nodeToAddTo.InstallChecks.AddRange(Entries);
        }
    }
}
