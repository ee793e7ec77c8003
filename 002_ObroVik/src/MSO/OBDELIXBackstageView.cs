using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The backstage view (the File tab); its Controls are backstage items.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXBackstageView : OBDELIXRibbonCustomControl
	{
		public OBDELIXBackstageView()
		{
			this.Controls = this.NewCollection();
		}

		public OBDELIXBackstageView(IContainer container) : this()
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
			get { return "backstage"; }
		}

		protected override Type[] GetAllowedTypes(string collectionName)
		{
			switch (collectionName)
			{
				case "Controls":
					return new Type[] { typeof(OBDELIXBackstageItem) };
				default:
					return null;
			}
		}
	}
}
