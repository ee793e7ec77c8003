using ObroVik.Installer.Prerequisites.Manifests;

namespace ObroVik.Installer.Prerequisites
{
    /// <summary>
    /// The package's custom schedules: when in the install the checks run.
    /// </summary>
    internal class UISchedules : ListEditor
    {
        public UISchedules()
            : base("CustomSchedules", "Schedule")
        {
        }

        public void Build(Element nodeToAddTo, BootstrapperProduct rootProduct)
        {
            nodeToAddTo.Schedules.AddRange(Entries);
        }
    }
}
