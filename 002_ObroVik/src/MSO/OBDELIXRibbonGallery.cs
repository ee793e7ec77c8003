using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A ribbon gallery: a grid of items, and buttons below them.</summary>
	public class OBDELIXRibbonGallery : OBDELIXRibbonCustomDropDown
	{
		public OBDELIXRibbonGallery()
		{
		}

		public OBDELIXRibbonGallery(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "gallery"; }
		}

		public int Columns { get; set; }

		public int Rows { get; set; }

		public int ItemHeight { get; set; }

		public int ItemWidth { get; set; }
	}
}
