/*
 * Fills one DPI-scaled pixel of width in the quick access toolbar with the toolbar's right
 * background bitmap. SetControlMinimumSize takes the height from that bitmap and SetControlSize
 * copies the minimum size, so the control never grows beyond it.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    public class RibbonQATEmpty : BstgControl
    {

        public RibbonQATEmpty(RibbonQATView ParentView)
        {
            this.ParentRibbonQATView = ParentView;
            this.MinimumSize = new Size(this.GetSizeFromDpiInt(1), this.GetSizeFromDpiInt(1));
            this.HelperTextAllowed = false;
            this.IsMouseOverInvalidate = false;
            this.EnabledStateAllowed = false;
            this.ExpandAllowed = false;
        }

        internal override void SetControlMinimumSize()
        {
            Bitmap BackgroundBitmap = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.QAT.right-background.bmp"));
            // Only the bitmap's height is used, scaled for DPI; the constructor's 1 by 1 size
            // holds until this runs.
            this.MinimumSize = new Size(this.GetSizeFromDpiInt(1), this.GetSizeFromDpiInt(BackgroundBitmap.Height));
            BackgroundBitmap.Dispose();
        }
        internal override void SetControlSize()
        {
            this.Size = this.MinimumSize;
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            Bitmap BackgroundBitmap = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.QAT.right-background.bmp"));
            BackgroundBitmap.MakeTransparent(Color.Magenta);
            // Magenta pixels become transparent, and nothing at all is drawn while EnabledState is
            // false.
            if (EnabledState) e.Graphics.DrawImage(BackgroundBitmap, this.DisplayRectangle);
            BackgroundBitmap.Dispose();
        }
    }
}
