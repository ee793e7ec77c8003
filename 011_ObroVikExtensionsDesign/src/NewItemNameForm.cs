/*
 * Builds a small fixed-size dialog in code that asks for a new item's file name. The box is
 * prefilled from the default name with the project's extension, and the name is returned with that
 * extension enforced. The extension is chosen once in the constructor from the project kind. It is
 * used both to prefill the box and to complete whatever the user types.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using EnvDTE;

namespace ObroVik.Extensions.Design
{
    /// <summary>
    /// Asks the file name of a new form item for the project. NewItemName is the name with the
    /// project language's extension (.cs for C#, .vb for VB).
    /// </summary>
    internal class NewItemNameForm : Form
    {
        private Project project;
        private string extension;
        private TextBox nameBox;

        public NewItemNameForm(Project project, string projectKind, string defaultName)
        {
            this.project = project;
            // Any project kind other than the VB kind gets .cs, and so does null.
            extension = string.Equals(projectKind, LangKinds.VBProjectKind, StringComparison.OrdinalIgnoreCase) ? ".vb" : ".cs";

            Text = "Add New Item - " + project.Name;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 90);

            Label label = new Label();
            label.Text = "Name:";
            label.SetBounds(10, 14, 50, 20);
            nameBox = new TextBox();
            nameBox.SetBounds(60, 10, 290, 20);
            // The default name's own extension is dropped first: "Form1.txt" becomes "Form1.cs" in
            // a C# project.
            nameBox.Text = Path.GetFileNameWithoutExtension(defaultName) + extension;
            Button ok = new Button();
            ok.Text = "Add";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(194, 55, 75, 25);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(275, 55, 75, 25);
            Controls.AddRange(new Control[] { label, nameBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string NewItemName
        {
            get
            {
                string name = nameBox.Text.Trim();
                // Case is ignored in the comparison: "Main.CS" is kept as typed, "Main" becomes
                // "Main.cs", "Main.txt" becomes "Main.txt.cs", and an empty box gives ".cs".
                return string.Equals(Path.GetExtension(name), extension, StringComparison.OrdinalIgnoreCase) ? name : name + extension;
            }
        }
    }
}
