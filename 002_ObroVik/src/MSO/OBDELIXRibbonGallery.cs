/*
 * A ribbon gallery, element "gallery", that adds four grid settings to the drop-down base:
 * Columns, Rows, ItemHeight and ItemWidth.
 */
using System.ComponentModel;
using ObroVik.Design;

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

		/// <summary>
		/// All four start at 0 and are stored unchecked; nothing here ties them to the number of
		/// items.
		/// </summary>
		[SupportedInVisualDesigner]
		public int Columns { get; set; }

		[SupportedInVisualDesigner]
		public int Rows { get; set; }

		[SupportedInVisualDesigner]
		public int ItemHeight { get; set; }

		[SupportedInVisualDesigner]
		public int ItemWidth { get; set; }
	}
}
