/*
 * Customizes the standard design-time collection editor for action collections: it retitles the
 * form, turns OK into a lone Close button by hiding Cancel and swapping their table cells, renames
 * the members label to Actions, and makes the window a sizable tool window.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace ObroVik.Design
{ 
    [ComVisible(false)]
    public class OBDELIXSmartTagActionCollectionEditor : CollectionEditor
    {
        public OBDELIXSmartTagActionCollectionEditor(Type type) : base(type) { this.collectionType = type; }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (this.collectionForm != null && this.collectionForm.Visible)
                return new OBDELIXSmartTagActionCollectionEditor(this.collectionType).EditValue(context, provider, value);
            return base.EditValue(context, provider, value);
        }
        protected override CollectionForm CreateCollectionForm()
        {
            CollectionForm cf = base.CreateCollectionForm();
            Form f = (Form)cf;
            f.Text = "OBDELIXSmartTagAction Collection Editor";
            // Controls are found by the names the base editor gives them inside its first
            // top-level control; any control whose name is not matched is left unchanged.
            foreach (Control c in f.Controls[0].Controls)
            {
                switch (c.Name)
                {
                    case "okCancelTableLayoutPanel":
                        Control ok, cancel;
                        TableLayoutControlCollection tlc = c.Controls as TableLayoutControlCollection;
                        // The panel's width is saved before the cells are rearranged and restored
                        // afterwards, so it keeps its size.
                        int tmpW = c.Width;
                        ok = c.Controls[0];
                        cancel = c.Controls[1];
                        ok.Text = "Close";
                        cancel.Visible = false;
                        tlc.Remove(ok);
                        tlc.Remove(cancel);
                        // OK moves to column 1 and the hidden Cancel to column 0, so Close takes
                        // the right-hand cell.
                        tlc.Add(ok, 1, 0);
                        tlc.Add(cancel, 0, 0);
                        c.Width = tmpW;
                        break;
                    case "membersLabel":
                        c.Text = "Actions";
                        break;
                }
            }
            f.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            return cf;
        }

        private CollectionForm collectionForm = null;
        private Type collectionType = null;
    }
}
