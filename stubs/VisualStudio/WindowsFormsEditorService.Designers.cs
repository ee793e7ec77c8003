// Stand-in for the editor service of Visual Studio's Properties window
// (System.Windows.Forms.Design.IWindowsFormsEditorService): it shows a property editor's dialog
// modally, or its drop-down control under a borderless window until the editor closes it.
// Shown lets the caller (VsHost, a test) act on the dialog or drop-down once it is up.
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace VisualStudio.Stubs
{
    public class WindowsFormsEditorService : IWindowsFormsEditorService
    {
        private readonly IWin32Window owner;
        private Form dropDownForm;

        public WindowsFormsEditorService(IWin32Window owner = null)
        {
            this.owner = owner;
        }

        // Called with the dialog (a Form) or the drop-down control once it shows.
        public event Action<Control> Shown;

        public DialogResult ShowDialog(Form dialog)
        {
            // An editor may show the same dialog again on its next edit, so the dialog is watched
            // for becoming visible (Form.Shown comes only the first time).
            EventHandler onShown = null;
            onShown = (s, e) =>
            {
                if (!dialog.Visible)
                    return;
                dialog.VisibleChanged -= onShown;
                dialog.BeginInvoke((Action)(() => Shown?.Invoke(dialog)));
            };
            dialog.VisibleChanged += onShown;
            return owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
        }

        public void DropDownControl(Control control)
        {
            using (var form = new Form())
            {
                form.FormBorderStyle = FormBorderStyle.None;
                form.ShowInTaskbar = false;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.ClientSize = new Size(Math.Max(control.Width, 120), Math.Max(control.Height, 20));
                control.Dock = DockStyle.Fill;
                form.Controls.Add(control);
                // The caller acts once the drop-down's modal loop runs.
                form.Shown += (s, e) => form.BeginInvoke((Action)(() => Shown?.Invoke(control)));
                form.Deactivate += (s, e) => CloseDropDown();
                dropDownForm = form;
                try
                {
                    form.ShowDialog();
                }
                finally
                {
                    form.Controls.Remove(control);
                    dropDownForm = null;
                }
            }
        }

        public void CloseDropDown()
        {
            if (dropDownForm != null)
                dropDownForm.DialogResult = DialogResult.OK;
        }
    }
}
