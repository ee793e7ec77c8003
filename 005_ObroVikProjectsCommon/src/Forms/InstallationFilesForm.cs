using System;
using System.Collections;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The MSI tab's installation files dialog: shows the form's publish options as they are. A plain dialog with the controls the publish form reads and sets.
    /// </summary>
    internal class InstallationFilesForm : DialogForm
    {

        public InstallationFilesForm(WebPublicationForm owner)
        {
            Text = "Installation Files";
        }
    }
}
