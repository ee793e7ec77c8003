using System;
using System.Collections;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The name of a new edition of the product. A plain dialog with the controls the publish form reads and sets.
    /// </summary>
    internal class AddNewEditionForm : DialogForm
    {

        private TextBox EditionNameTbx;

        public string EditionName
        {
            get { return EditionNameTbx.Text.Trim(); }
        }

        public AddNewEditionForm()
        {
            Text = "Add New Edition";
            EditionNameTbx = Add(new TextBox(), "Edition name");
        }
    }
}
