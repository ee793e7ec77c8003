using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A ribbon drop-down list.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXRibbonDropDown : OBDELIXRibbonCustomDropDown
	{
		public OBDELIXRibbonDropDown()
		{
			this.Items = this.NewCollection();
			this.Controls = this.NewCollection();
		}

		public OBDELIXRibbonDropDown(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "dropDown"; }
		}

		protected override Type[] GetAllowedTypes(string collectionName)
		{
			switch (collectionName)
			{
				case "Items":
					return new Type[] { typeof(OBDELIXRibbonItem) };
				case "Controls":
					return new Type[] { typeof(OBDELIXRibbonButton) };
				default:
					return null;
			}
		}
	}
}
