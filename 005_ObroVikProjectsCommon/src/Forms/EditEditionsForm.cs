using System;
using System.Collections;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The editions of the product (the View list) and the current one. A plain dialog with the controls the publish form reads and sets.
    /// </summary>
    internal class EditEditionsForm : DialogForm
    {
        public ListView View;

        private string currentEditionName;

        public string CurrentEditionName
        {
            get { return currentEditionName; }
        }

        public bool IsDirty { get; private set; }

        public void SetCurrentEditionName(string name)
        {
            currentEditionName = name;
        }

        public EditEditionsForm()
        {
            Text = "Edit Editions";
            View = Add(new ListView { View = System.Windows.Forms.View.Details, Height = 200 }, "View");
            View.Columns.Add("Edition", 200);
        }
    }
}
