namespace ObroVik.Design
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;

	/// <summary>
	/// The collection editor of a ribbon control's items (drop-down, combo box and gallery items).
	/// While its dialog is open it is ActiveInstance, and VisualDesigner leaves the bottom pane
	/// alone.
	/// </summary>
	public class OBDELIXRibbonItemCollectionEditor : CollectionEditor
	{
		/// <summary>The editor whose dialog is open, or null.</summary>
		public static OBDELIXRibbonItemCollectionEditor ActiveInstance;

		public OBDELIXRibbonItemCollectionEditor(Type type)
			: base(type)
		{
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			OBDELIXRibbonItemCollectionEditor lastInstance = ActiveInstance;
			ActiveInstance = this;
			try
			{
				return base.EditValue(context, provider, value);
			}
			finally
			{
				ActiveInstance = lastInstance;
			}
		}
	}
}
