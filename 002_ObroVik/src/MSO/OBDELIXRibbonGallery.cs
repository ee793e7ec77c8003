using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A ribbon gallery: a grid of items, and buttons below them.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXRibbonGallery : OBDELIXRibbonCustomDropDown
	{
		public OBDELIXRibbonGallery()
		{
			this.Items = this.NewCollection();
			this.Controls = this.NewCollection();
		}

		public OBDELIXRibbonGallery(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "gallery"; }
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

		public int Columns { get; set; }

		public int Rows { get; set; }

		public int ItemHeight { get; set; }

		public int ItemWidth { get; set; }
	}
}
