/*
 * Adapts the designer collection editor for add-in additional modules. It sets its own caption, a
 * resizable tool-window border and a "Modules" label, and leaves a single Close button in place of
 * OK and Cancel. Controls are matched by the base form's internal names, so any control whose name
 * differs keeps its stock setup.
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
	public class OBDELIXAddinAdditionalModuleCollectionEditor : CollectionEditor
	{
		CollectionEditor.CollectionForm collectionForm = null;
		private Type collectionType = null;

		public OBDELIXAddinAdditionalModuleCollectionEditor(Type type) : base(type)
		{
			collectionType = type;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// When the form held in collectionForm is visible, the call is handed to a new editor
			// for the same collection type.
			if (collectionForm != null && collectionForm.Visible)
				return (new OBDELIXAddinAdditionalModuleCollectionEditor(collectionType)).EditValue(context, provider, value);
		
			return base.EditValue(context, provider, value);
		}

		protected override CollectionEditor.CollectionForm CreateCollectionForm()
		{
			CollectionEditor.CollectionForm result = base.CreateCollectionForm();
			Form frm = result as Form;
			frm.Text = "OBDELIXAddinAdditionalModule Collection Editor";
			#region Enumerate controls in the collection editor form
			foreach (Control ctrl in frm.Controls[0].Controls)
				switch (ctrl.Name)
				{
					case "okCancelTableLayoutPanel":
						// Close (the former OK) lands in column 1 and the invisible Cancel in
						// column 0 of row 0; the width read beforehand is put back after the
						// controls are re-added.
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
