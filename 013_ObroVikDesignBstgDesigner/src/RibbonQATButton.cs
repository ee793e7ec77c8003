/*
 * Draws and sizes one quick-access button: a fixed square whose side is 22 passed through
 * GetSizeFromDpiInt. It can be reordered among other buttons and separators or dropped into a
 * RibbonQATView. Painting goes in layers: an embedded background bitmap, a light top line and a
 * darker bottom line, then on hover an active image with a two-tone chamfered border. Last comes
 * the assigned image, or an embedded default icon when none is set, grayed while the button is
 * disabled. The embedded bitmaps are reloaded from the assembly's manifest resources on each paint
 * and disposed after drawing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	public class RibbonQATButton : BstgControl
	{
        private bool toggleButton;
        /// <summary>
        /// Setting a different value repaints the button; assigning the current value does nothing.
        /// </summary>
        public bool ToggleButton
        {
            get
            {
                return toggleButton;
            }
            set
            {
                if (toggleButton != value)
                {
                    toggleButton = value;
                    this.Invalidate();
                }
            }
        }

		/// <summary>
		/// Buttons and separators are shuffle partners, so a drop onto either reorders the row;
		/// RibbonQATView is the only accepted drop parent.
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonQATButton));
			DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonQATSeparator));

			DragAndDropParents.Add(typeof(ObroVik.Design.BstgDesigner.RibbonQATView));
		}

		public RibbonQATButton(RibbonQATView ParentView)
		{
			this.ParentRibbonQATView = ParentView;
			// The minimum size set here is the same one SetControlMinimumSize restores, and
			// SetControlSize copies it into Size, so the button stays a square of that side.
			this.MinimumSize = new Size(this.GetSizeFromDpiInt(22), this.GetSizeFromDpiInt(22));
			this.HelperTextAllowed = false;
			this.IsMouseOverInvalidate = true;
			this.EnabledStateAllowed = true;
			this.CheckedStateAllowed = true;
            this.ExpandAllowed = false;
		}

		internal override void SetControlMinimumSize()
		{
			this.MinimumSize = new Size(this.GetSizeFromDpiInt(22), this.GetSizeFromDpiInt(22));
		}

		internal override void SetControlSize()
		{
			Size = MinimumSize;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			System.Drawing.SolidBrush SB = null;
			System.Drawing.Pen DrawingPen = null;
			System.Drawing.Drawing2D.LinearGradientBrush LGB = null;

			Color PenColor1 = Color.White;
			Color PenColor2 = Color.White;
			System.Drawing.Point[] points;

			Rectangle ButtonRect = new System.Drawing.Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width, DisplayRectangle.Height);
			Bitmap backGround = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.QAT.items-background.bmp"));
			// Magenta pixels become transparent so the key colour never shows; while the button is
			// disabled the background bitmap is not drawn at all.
			backGround.MakeTransparent(Color.Magenta);
			if (EnabledState)
			{
				e.Graphics.DrawImage(backGround, DisplayRectangle);
			}
			backGround.Dispose();


			DrawingPen = new System.Drawing.Pen(Color.FromArgb(186, 204, 226), 1);
			points = new System.Drawing.Point[2];
			points[0] = new System.Drawing.Point(DisplayRectangle.Left, DisplayRectangle.Y);
			points[1] = new System.Drawing.Point(DisplayRectangle.Right, DisplayRectangle.Y);
			e.Graphics.DrawLine(DrawingPen, points[0], points[1]);

			if (DrawingPen != null)
				DrawingPen.Dispose();

			// The darker line is drawn at Bottom - 1 because Bottom is one past the last visible
			// row.
			DrawingPen = new Pen(Color.FromArgb(154, 179, 213), 1);
			points = new System.Drawing.Point[2];
			points[0] = new System.Drawing.Point(DisplayRectangle.Left, DisplayRectangle.Bottom - 1);
			points[1] = new System.Drawing.Point(DisplayRectangle.Right, DisplayRectangle.Bottom - 1);
			e.Graphics.DrawLine(DrawingPen, points[0], points[1]);


			if (IsMouseOver)
			{
				PenColor1 = Color.FromArgb(180, 159, 121);
				PenColor2 = Color.FromArgb(254, 247, 224);

				Bitmap backGroundMouseOver = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.QAT.items-active.bmp"));
				backGroundMouseOver.MakeTransparent(Color.Magenta);
				if (EnabledState)
				{
					// The hover image is inset one pixel on every side, leaving room for the outer
					// border drawn next.
					e.Graphics.DrawImage(backGroundMouseOver, new Rectangle(ButtonRect.X + 1, ButtonRect.Y + 1, ButtonRect.Width - 2, ButtonRect.Height - 2));
				}
				backGroundMouseOver.Dispose();

				DrawingPen = new System.Drawing.Pen(PenColor1, 1);
				// Nine points trace the outline with each corner cut by two pixels, and the last
				// point repeats the first to close it; for a 22 by 22 rectangle the top edge runs
				// from x 2 to x 19.
				points = new System.Drawing.Point[9];
				points[0] = new System.Drawing.Point(ButtonRect.X + 2, ButtonRect.Y);
				points[1] = new System.Drawing.Point(ButtonRect.Right - 3, ButtonRect.Y);
				points[2] = new System.Drawing.Point(ButtonRect.Right - 1, ButtonRect.Y + 2);
				points[3] = new System.Drawing.Point(ButtonRect.Right - 1, ButtonRect.Bottom - 3);
				points[4] = new System.Drawing.Point(ButtonRect.Right - 3, ButtonRect.Bottom - 1);
				points[5] = new System.Drawing.Point(ButtonRect.X + 2, ButtonRect.Bottom - 1);
				points[6] = new System.Drawing.Point(ButtonRect.X, ButtonRect.Bottom - 3);
				points[7] = new System.Drawing.Point(ButtonRect.X, ButtonRect.Y + 2);
				points[8] = new System.Drawing.Point(ButtonRect.X + 2, ButtonRect.Y);
				e.Graphics.DrawLines(DrawingPen, points);

				DrawingPen = new System.Drawing.Pen(PenColor2, 1);
				// The inner highlight repeats the same shape one pixel further in, so the two pens
				// give a dark outer rim and a light inner rim.
				points = new System.Drawing.Point[9];
				points[0] = new System.Drawing.Point(ButtonRect.X + 3, ButtonRect.Y + 1);
				points[1] = new System.Drawing.Point(ButtonRect.Right - 4, ButtonRect.Y + 1);
				points[2] = new System.Drawing.Point(ButtonRect.Right - 2, ButtonRect.Y + 3);
				points[3] = new System.Drawing.Point(ButtonRect.Right - 2, ButtonRect.Bottom - 4);
				points[4] = new System.Drawing.Point(ButtonRect.Right - 4, ButtonRect.Bottom - 2);
				points[5] = new System.Drawing.Point(ButtonRect.X + 3, ButtonRect.Bottom - 2);
				points[6] = new System.Drawing.Point(ButtonRect.X + 1, ButtonRect.Bottom - 4);
				points[7] = new System.Drawing.Point(ButtonRect.X + 1, ButtonRect.Y + 3);
				points[8] = new System.Drawing.Point(ButtonRect.X + 3, ButtonRect.Y + 1);
				e.Graphics.DrawLines(DrawingPen, points);
			}
            
			// The image area starts 3 pixels past half the extra width. When Width equals
			// MinimumSize.Width it starts at x 3. Integer division drops odd remainders, so a
			// 25-pixel button with a 22-pixel minimum starts at 1 + 3 = 4.
			Rectangle BackGroundRect = new Rectangle(Convert.ToInt32((Width - MinimumSize.Width) / 2) + 3, 0, this.MinimumSize.Width, Height);
			Rectangle ImageRect = new Rectangle();
			if (image != null)
            {
                int size = this.GetSizeFromDpiInt(16);
                // A custom image sits at the area's left edge and is centred vertically: with
                // Height 22 and a 16-pixel icon its top is (22 - 16) / 2 = 3.
                ImageRect = new Rectangle(BackGroundRect.Left, BackGroundRect.Top + Convert.ToInt32((Height - size) / 2), size, size);
				// Disabled buttons draw the copy returned by BstgService.ConvertToGrayscale rather
				// than the image itself.
				if (EnabledState)
					e.Graphics.DrawImage(image, ImageRect);
				else
					e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), ImageRect);
			}
			else
			{
				Bitmap DefaultImage = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.QAT.qatdefault.bmp"));
				DefaultImage.MakeTransparent(Color.Magenta);
				int size = this.GetSizeFromDpiInt(16);
				// The default icon is centred in the area's width and then moved left by 2 scaled
				// pixels. With a 22-pixel area at x 3 and a 16-pixel icon, that gives 3 + 3 - 2 =
				// 4.
				ImageRect = new Rectangle(BackGroundRect.Left + Convert.ToInt32((BackGroundRect.Width - size) / 2) - this.GetSizeFromDpiInt(2), BackGroundRect.Top + Convert.ToInt32((Height - size) / 2), size, size);
				if (EnabledState)
				{
					e.Graphics.DrawImage(DefaultImage, ImageRect);
				}
				else
				{
					e.Graphics.DrawImage(BstgService.ConvertToGrayscale(DefaultImage), ImageRect);
				}
				DefaultImage.Dispose();

			}

			if (SB != null)
				SB.Dispose();
			if (DrawingPen != null)
				DrawingPen.Dispose();
			if (LGB != null)
				LGB.Dispose();
			base.OnPaint(e);
		}
	}
}
