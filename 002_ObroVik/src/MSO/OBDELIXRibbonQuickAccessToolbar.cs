using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The quick access toolbar (one per module).</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXRibbonQuickAccessToolbar : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonQuickAccessToolbar()
		{
			this.Controls = this.NewCollection();
		}

		public OBDELIXRibbonQuickAccessToolbar(IContainer container) : this()
		{
			container.Add(this);
		}

		/// <summary>The controls under this component, edited as a tree.</summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("ObroVik.Design.OBDELIXCustomTreeViewCollectionEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public override OBDELIXRibbonControlCollection Controls
		{
			get { return base.Controls; }
			set { base.Controls = value; }
		}

		public override string XmlType
		{
			get { return "qat"; }
		}

		protected override Type[] GetAllowedTypes(string collectionName)
		{
			switch (collectionName)
			{
				case "Controls":
					return new Type[] { typeof(OBDELIXRibbonButton), typeof(OBDELIXRibbonSeparator) };
				default:
					return null;
			}
		}
	}
}
