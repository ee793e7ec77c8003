using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A group of ribbon buttons drawn as one.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXRibbonButtonGroup : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonButtonGroup()
		{
			this.Controls = this.NewCollection();
		}

		public OBDELIXRibbonButtonGroup(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "buttonGroup"; }
		}

		protected override Type[] GetAllowedTypes(string collectionName)
		{
			switch (collectionName)
			{
				case "Controls":
					return new Type[] { typeof(OBDELIXRibbonButton), typeof(OBDELIXRibbonGallery), typeof(OBDELIXRibbonMenu), typeof(OBDELIXRibbonSplitButton) };
				default:
					return null;
			}
		}
	}
}
