/*
 * Draws one fixed-size cell holding a single image, and sizes it from an element dimension that
 * depends on its parent. Inside a gallery the dimension is the gallery's ElementSize, inside a
 * RibbonTabGroup it is 32x32, and in any other parent it is 16x16. The minimum size is that
 * dimension plus the frame and image indent on each side, and SetControlSize pins the actual size
 * to it. OnPaint paints a background that matches the parent, adds a highlight frame when the cell
 * is hovered or checked, and centers the image.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Microsoft.Win32;

namespace ObroVik.Design.BstgDesigner
{
	public class RibbonTabGalleryButton : BstgControl
	{
		/// <summary>
		/// BorderWidth sets the thickness of the highlight frame and is also part of the padding;
		/// ImageIndent is the further gap between the frame and the image.
		/// </summary>
		internal int BorderWidth = 3;
		internal int ImageIndent = 2;

		public Size ElementDimension
		{
			get 
			{ 
                // The value is read anew on each call, so a new parent or a new gallery
                // ElementSize takes effect at the next SetControlMinimumSize.
                if (this.Parent != null)
                {
                    if (this.Parent is RibbonTabGallery)
                    {
                        return (this.Parent as RibbonTabGallery).ElementSize;
                    }
                    else if (this.Parent is RibbonTabGroup)
                    {
                        return new Size(32, 32);
                    }
                }
			    return new Size(16 , 16) ;
			}
		}

		public RibbonTabGalleryButton(ObroVik.Design.BstgDesigner.RibbonTabView ParentView)
		{
			this.ParentRibbonTabView = ParentView;
			this.MinimumSize = new Size(0,0);
			AllowedCloseMenuIfSelected = false;
			IsMouseOverInvalidate = true;
			IsDragAndDropAllowed = true;
			HelperTextAllowed = false;
			CheckedStateAllowed = true;
			// The size is computed with whatever Parent is set at this point; when there is none,
			// the 16x16 default applies.
			this.SetControlMinimumSize();
		    if (this.Parent != null)
		    {
                (this.Parent as BstgControl).BstgRecalcControls();
		    }
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		internal override void SetControlMinimumSize ()
		{
		    // Example: a 16 element, border 3 and indent 2 with no DPI scaling give 16 + 6 + 4 =
		    // 26 in each direction. This equals the 16 + 10 per cell that RibbonTabGallery
		    // reserves for each column.
		    int width = this.GetSizeFromDpiInt(this.ElementDimension.Width) + this.GetSizeFromDpiInt(this.BorderWidth) * 2 + this.GetSizeFromDpiInt(this.ImageIndent) * 2;
		    int height = this.GetSizeFromDpiInt(this.ElementDimension.Height) + this.GetSizeFromDpiInt(this.BorderWidth) * 2 + this.GetSizeFromDpiInt(this.ImageIndent) * 2;

			this.MinimumSize = new Size(width,height);	
							
			this.SetControlSize();
		}

		internal override void SetControlSize ()
		{
			// The size always equals the minimum size, so any width the parent hands down is not
			// used here.
			this.Size = new Size(this.MinimumSize.Width,this.MinimumSize.Height);
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
            // Inside a group, section or strip, the gradient spans the view's BottomRectangle
            // translated into this control's client coordinates. The button then shows the part of
            // that gradient found at its own position, instead of starting a full gradient at its
            // top.
            if (this.Parent != null && (this.Parent is RibbonTabGroup || this.Parent is RibbonTabGroupSection || this.Parent is RibbonTabStrip))
		    {
                Point origin = this.PointToClient(this.ParentRibbonTabView.PointToScreen(new Point(this.ParentRibbonTabView.BottomRectangle.X, this.ParentRibbonTabView.BottomRectangle.Y)));
                System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(origin.X, origin.Y, this.ParentRibbonTabView.BottomRectangle.Width, this.ParentRibbonTabView.BottomRectangle.Height), Color.White, Color.FromArgb(237, 240, 242), LinearGradientMode.Vertical);
                e.Graphics.FillRectangle(brush, this.DisplayRectangle);
                if (brush != null) brush.Dispose();
                brush = null;
            }
		    else
		    {
                SolidBrush brush = new SolidBrush(Color.White);
                e.Graphics.FillRectangle(brush, this.DisplayRectangle);
                if (brush != null) brush.Dispose();
                brush = null;
		    }
            
            if (this.IsMouseOver || this.Checked)
            {
                // Hover or checked alone uses the lighter color; when both hold, the stronger
                // color below is used.
                Color color = Color.FromArgb(255, 220, 99);
                if (this.Checked && this.IsMouseOver)
                {
                    color = Color.FromArgb(254, 169, 16);
                }
                Pen pen = new Pen(color, this.GetSizeFromDpiInt(this.BorderWidth));
                // Pens are drawn centered on the outline, so the rectangle is inset by 1 and
                // shrunk by the pen width to keep a thick frame mostly inside the control.
                Rectangle R = new Rectangle(this.DisplayRectangle.X + 1, this.DisplayRectangle.Y + 1, this.DisplayRectangle.Width - this.GetSizeFromDpiInt(this.BorderWidth), this.DisplayRectangle.Height - this.GetSizeFromDpiInt(this.BorderWidth));
                e.Graphics.DrawRectangle(pen, R);

                if (pen != null) pen.Dispose();
                pen = null;
            }

			// Example: a 26-wide display with a 16-wide element gives X + (26 - 16)/2 + 1 = X + 6.
			// DrawImageUnscaledAndClipped keeps the image at its own size and clips it to this
			// rectangle, so a larger image is cut rather than scaled.
			Rectangle R1 = new Rectangle(this.DisplayRectangle.X + System.Convert.ToInt32((this.DisplayRectangle.Width - this.GetSizeFromDpiInt(this.ElementDimension.Width))/2) + 1,
										this.DisplayRectangle.Y + System.Convert.ToInt32((this.DisplayRectangle.Height - this.GetSizeFromDpiInt(this.ElementDimension.Height))/2) + 1, 
                                                    this.GetSizeFromDpiInt(this.ElementDimension.Width), 
                                                    this.GetSizeFromDpiInt(this.ElementDimension.Height));
			if (image != null)
			{
				e.Graphics.DrawImageUnscaledAndClipped(this.image,R1);
			}
			
			base.OnPaint (e);
		}

		protected override void FillDragAndDropDefaultsLists ()
		{
			// Adds fourteen control types to DragAndDropShuffles; gallery and group are the two
			// types added to DragAndDropParents.
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabButton));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabToggleButton));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabGalleryButton));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabTextBox));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabCheckBox));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabLabel));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabSpinner));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabColorPicker));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabInsertTable));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabSplitButton));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabMRUSplitButton));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabFlyoutAnchor));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabDropDown));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabComboBox));
			this.DragAndDropParents.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabGallery));
			this.DragAndDropParents.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabGroup));
		}
	}
}
