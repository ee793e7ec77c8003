/*
 * Shows an image on the designer surface, stretched over the control and greyed when disabled,
 * sizing itself to the DPI-scaled image or to a small placeholder when no image is set.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ObroVik.Design.BstgDesigner
{
    public class BstgImageControl : BstgControl
    {
        /// <summary>
        /// Sizes itself immediately, so a new instance already has a usable size before any image
        /// is assigned.
        /// </summary>
        public BstgImageControl(BstgView ParentView)
            : base()
        {

            this.ParentBstgView = ParentView;
            this.EnabledStateAllowed = true;
            this.SetControlMinimumSize();
            this.SetControlSize();
        }

        #region Internal

        internal override void SetControlMinimumSize()
        {
            // With no image the control keeps a 10 by 10 scaled placeholder, so it still occupies
            // an area in the layout.
            if (image == null)
            {
                this.MinimumSize = new Size(GetSizeFromDpiInt(10), GetSizeFromDpiInt(10));
            }
            else
            {
                this.MinimumSize = new Size(GetSizeFromDpiInt(this.image.Size.Width), GetSizeFromDpiInt(this.image.Size.Height));
            }

            this.SetControlSize();
        }

        internal override void SetControlSize()
        {

            this.Size = MinimumSize;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush brush = new SolidBrush(GetBackgroundColor());
            e.Graphics.FillRectangle(brush, this.DisplayRectangle);

            if (this.image != null)
            {
                if (EnabledState)
                {
                    // DrawImage into DisplayRectangle scales the image to the control's current
                    // size.
                    e.Graphics.DrawImage(this.image, this.DisplayRectangle);
                }
                else
                {
                    e.Graphics.DrawImage(BstgService.ConvertToGrayscale(this.image), this.DisplayRectangle);
                }
            }
            if (brush != null) brush.Dispose();

            base.OnPaint(e);
        }

        #endregion
    }
}
