/*
 * Extends a command bar control with the image, transparency, style and state settings of a
 * button.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ObroVik.Design;

namespace ObroVik.MSO
{
	/// <summary>A command bar button: caption, image (an index into ImageList) and style.</summary>
	public class OBDELIXCommandBarButton : OBDELIXCommandBarControl
	{
		public OBDELIXCommandBarButton()
		{
		}

		public OBDELIXCommandBarButton(IContainer container) : this()
		{
			container.Add(this);
		}

		[SupportedInVisualDesigner]
		public int Image { get; set; } = -1;

		public ImageList ImageList { get; set; }

		public Color ImageTransparentColor { get; set; } = Color.Transparent;

		[SupportedInVisualDesigner]
		public OBDELIXMsoButtonStyle Style { get; set; } = OBDELIXMsoButtonStyle.msoButtonAutomatic;

		[SupportedInVisualDesigner]
		public int State { get; set; }
	}
}
