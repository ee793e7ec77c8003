// PLACEHOLDER until the publish-dialog issue builds the real WebPublicationForm (005 files): only the
// members OBDELIXPackage's "Create Web Setup" command sets, so that the package compiles. It opens
// no dialog: LoadData reports that the publish dialog is not in this build.
namespace ObroVik.Projects.Common
{
    using System;
    using System.Windows.Forms;

    public partial class WebPublicationForm : Form
    {
        internal WebPublicationForm(IntPtr owner, IApplicationContext context)
        {
        }

        internal ObroVik.Wizard.OBDELIXPackage Package { get; set; }
        public uint TargetFramework { get; set; }
        public string ImageRuntimeVersion { get; set; }
        public string Processor { get; set; }
        public string Culture { get; set; }
        public string PublicToken { get; set; }
        public string ClickOnceVersion { get; set; }
        public int SupportedApps { get; set; }
        public string ApplicationManifest { get; set; }
        public string DeploymentManifest { get; set; }
        public string Dependencies { get; set; }
        public string ApplicationName { get; set; }
        public string Publisher { get; set; }
        public string DTEVersion { get; set; }

        public void LoadData(EnvDTE.Project project, string primaryOutput)
        {
            throw new NotSupportedException("The publish dialog (WebPublicationForm) is not in this build.");
        }
    }
}
