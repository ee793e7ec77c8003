/*
 * Adapts the designer collection editor for additional modules. The form gets its own caption and
 * a resizable tool-window border, the members label reads "Modules", and the OK/Cancel pair
 * becomes one Close button. Controls are found by the internal names the base form gives them, so
 * a control whose name differs is left as built.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.InteropServices;

namespace ObroVik.Design
{
	[ComVisible(false)]
	public class ADXXLLAdditionalModuleCollectionEditor : CollectionEditor
	{
		CollectionEditor.CollectionForm collectionForm = null;
		private Type collectionType = null;

		public ADXXLLAdditionalModuleCollectionEditor(Type type) : base(type)
		{
			collectionType = type;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// While the form held in collectionForm is showing, a nested edit goes to a separate
			// editor of the same collection type.
			if (collectionForm != null && collectionForm.Visible)
				return (new ADXXLLAdditionalModuleCollectionEditor(collectionType)).EditValue(context, provider, value);
		
			return base.EditValue(context, provider, value);
		}

		protected override CollectionEditor.CollectionForm CreateCollectionForm()
		{
			CollectionEditor.CollectionForm result = base.CreateCollectionForm();
			Form frm = result as Form;
			frm.Text = "ADXXLLAdditionalModule Collection Editor";
			#region Enumerate controls in the collection editor form
			foreach (Control ctrl in frm.Controls[0].Controls)
				switch (ctrl.Name)
				{
					case "okCancelTableLayoutPanel":
						// OK is renamed Close and moved to column 1, row 0, while the hidden
						// Cancel takes column 0; the panel width is saved first and restored after
						// the moves.
						TableLayoutControlCollection ctrls = ctrl.Controls as TableLayoutControlCollection;
						int wt = ctrl.Width;
						Control b_ok = ctrl.Controls[0];
						Control b_cancel = ctrl.Controls[1];
						b_ok.Text = "Close";
						b_cancel.Visible = false;
						ctrls.Remove(b_ok);
						ctrls.Remove(b_cancel);
						ctrls.Add(b_ok, 1, 0);
						ctrls.Add(b_cancel, 0, 0);
						ctrl.Width = wt;
						break;
					case "membersLabel":
						ctrl.Text = "Modules";
						break;
				}
			#endregion
			frm.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			return result;
		}
	}
}
