/*
 * A one-pixel placeholder control for a RibbonOfficeMenuView that paints nothing, with helper
 * text, hover repaint, enabled state and expanding switched off.
 */
using System.Windows.Forms;
using System.Drawing;

namespace ObroVik.Design.BstgDesigner
{
	public class RibbonOfficeMenuEmpty : BstgControl 
	{
		public RibbonOfficeMenuEmpty(RibbonOfficeMenuView ParentView)
			: base()
		{
			this.ParentOfficeMenuView = ParentView;
			this.MinimumSize = new Size(this.GetSizeFromDpiInt(1), this.GetSizeFromDpiInt(1));
			this.HelperTextAllowed = false;
			this.IsMouseOverInvalidate = false;
			this.EnabledStateAllowed = false;
			this.ExpandAllowed = false;
		}

		/// <summary>
		/// Replaces the DPI-scaled minimum set in the constructor with an unscaled 1 by 1, which
		/// SetControlSize then copies.
		/// </summary>
		internal override void SetControlMinimumSize() 
		{
			this.MinimumSize = new Size(1, 1);
		}
		internal override void SetControlSize()
		{
			this.Size = this.MinimumSize;
		}
		protected override void OnPaint(PaintEventArgs e)
		{
		}
	}
}
