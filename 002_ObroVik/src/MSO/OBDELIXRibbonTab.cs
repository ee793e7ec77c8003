using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A ribbon tab; its Controls are groups.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXRibbonTab : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonTab()
		{
			this.Controls = this.NewCollection();
		}

		public OBDELIXRibbonTab(IContainer container) : this()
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
			get { return "tab"; }
		}

		protected override Type[] GetAllowedTypes(string collectionName)
		{
			switch (collectionName)
			{
				case "Controls":
					return new Type[] { typeof(OBDELIXRibbonGroup) };
				default:
					return null;
			}
		}
	}
}
