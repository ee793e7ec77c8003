/*
 * Customizes the standard collection editor for task pane collections. The form is retitled, its
 * member label reads Panes, the OK button becomes Close with Cancel hidden, and the window becomes
 * a sizable tool window. EditValue opens a fresh editor instance when this instance's form is
 * already visible, so the nested edit gets its own form.
 */
namespace ObroVik.Design 
{
    #region OBDELIXTaskPaneCollectionEditor
    [System.Runtime.InteropServices.ComVisible(false)]
	public class OBDELIXTaskPaneCollectionEditor : System.ComponentModel.Design.CollectionEditor
    {
		System.ComponentModel.Design.CollectionEditor.CollectionForm collectionForm;
		System.Type collectionType;

		public OBDELIXTaskPaneCollectionEditor(System.Type type) : base(type)
		{
			this.collectionType = type;
		}

		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			// When this instance's form is already showing, a separate instance with the same
			// collection type handles the call instead of reusing that form.
			if(this.collectionForm != null && this.collectionForm.Visible)
			{
				return new ObroVik.Design.OBDELIXTaskPaneCollectionEditor(this.collectionType).EditValue(context, provider, value);
			}
			return base.EditValue(context, provider, value);
		}

		protected override System.ComponentModel.Design.CollectionEditor.CollectionForm CreateCollectionForm()
		{
			System.ComponentModel.Design.CollectionEditor.CollectionForm form = base.CreateCollectionForm();
			System.Windows.Forms.Form f = form;
			f.Text = "OBDELIXTaskPane Collection Editor";
			// Matches the children of the form's first control by name; controls with any other
			// name are left unchanged.
			foreach(System.Windows.Forms.Control c in f.Controls[0].Controls)
			{
				switch(c.Name)
				{
					case "okCancelTableLayoutPanel":
						System.Windows.Forms.Control b1;
						System.Windows.Forms.Control b2;
						System.Windows.Forms.TableLayoutControlCollection cln0 = c.Controls as System.Windows.Forms.TableLayoutControlCollection;
						// The panel's width is saved before the buttons are moved and restored
						// afterwards, so the panel keeps its width after its cells are rearranged.
						int w = c.Width;
						b1 = c.Controls[0];
						b2 = c.Controls[1];
						// The first button is relabeled Close and the second hidden; the two then
						// swap cells, putting Close in column 1 and the hidden button in column 0.
						b1.Text = "Close";
						b2.Visible = false;
						cln0.Remove(b1);
						cln0.Remove(b2);
						cln0.Add(b1, 1, 0);
						cln0.Add(b2, 0, 0);
						c.Width = w;
						break;
					case "membersLabel":
						c.Text = "Panes";
						break;
				}
			}
			f.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			return form;
		}
	}
    #endregion
}
