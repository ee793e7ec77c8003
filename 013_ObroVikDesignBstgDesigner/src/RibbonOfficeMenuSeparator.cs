/*
 * Draws a separator row in an office menu: a captioned header band when Caption is set, otherwise
 * a thin horizontal line. Its height depends only on whether a caption is present, and
 * SetControlSize stretches it to the parent's MinimumChildControlsWidth. isLargeSize checks the
 * parent RibbonOfficeMenuItems and its ParentMenu to decide whether the plain line gets an extra
 * indent and whether a shaded side strip is drawn. The separator can be dragged, and
 * FillDragAndDropDefaultsLists supplies the types used for that.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	public class RibbonOfficeMenuSeparator: BstgControl
	{
		/// <summary>
		/// Registers the menu control types in DragAndDropShuffles and names RibbonOfficeMenuItems
		/// as the only type in DragAndDropParents.
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			DragAndDropShuffles.Add(typeof(RibbonOfficeMenuButton));
			DragAndDropShuffles.Add(typeof(RibbonOfficeMenuSeparator));
			DragAndDropShuffles.Add(typeof(RibbonOfficeMenuCheckBox));
			DragAndDropShuffles.Add(typeof(RibbonOfficeMenuItems));
			DragAndDropShuffles.Add(typeof(RibbonOfficeMenuGallery));

			DragAndDropParents.Add(typeof(RibbonOfficeMenuItems));
		}
		public RibbonOfficeMenuSeparator(RibbonOfficeMenuView ParentView) : base()
		{
			ParentBstgView = null;
			ParentRibbonView = null;
			ParentOfficeMenuView = ParentView;
			ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(8.5F), FontStyle.Bold);
			CurrFormat = new StringFormat();
			CurrFormat.Alignment = StringAlignment.Near;
			CurrFormat.LineAlignment = StringAlignment.Center;
			CurrFormat.Trimming = StringTrimming.Word;
			MinimumSize = new Size(0, 0);
			// OnPaint scales this value, but the uncaptioned minimum width adds it unscaled.
			CaptionLeftInterspace = 35;
			IsMouseOverInvalidate = false;
			IsDragAndDropAllowed = true;
			HelperTextAllowed = false;
			AllowedCloseMenuIfSelected = false;
			EnabledStateAllowed = false;
			SetControlMinimumSize();
		}
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		/// <summary>
		/// Ignores the parent: the height is 5 scaled pixels without a caption and 24 with one.
		/// </summary>
		private int GetHeightFromParent()
		{
			int Result = GetSizeFromDpiInt(5);
			if (Caption != null && Caption != "")
			{
				Result = GetSizeFromDpiInt(24);
			}
			return Result;
		}
		/// <summary>
		/// Without a caption the minimum width is CaptionLeftInterspace plus 22 scaled pixels,
		/// which is 57 at scale 1. With a caption it is the text width, measured at OneLineHeight
		/// plus 5 scaled pixels, plus 7 and then 10 scaled pixels. SetControlSize then widens the
		/// result to the parent's MinimumChildControlsWidth.
		/// </summary>
		internal override void SetControlMinimumSize()
		{
			Graphics gr = this.CreateGraphics();
			int IconPlace = GetSizeFromDpiInt(22);
			int NewMinWidthTemp = CaptionLeftInterspace + IconPlace;
			if (Caption != null && Caption != "")
			{
				SizeF TempF = new SizeF(0, 0);
				int InterspaceIcon = GetSizeFromDpiInt(7);
				TempF = BstgService.GetStringSizeByHeight(gr, Caption, ControlFont, OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
				NewMinWidthTemp = System.Convert.ToInt32(TempF.Width) + InterspaceIcon + GetSizeFromDpiInt(10);
			}
			MinimumSize = new System.Drawing.Size(NewMinWidthTemp, GetHeightFromParent());
			gr.Dispose();
			SetControlSize();
		}
		internal override void SetControlSize()
		{
			int ParentSize = 0;
			if (this.Parent != null)
			{
				ParentSize = ((BstgControl)this.Parent).MinimumChildControlsWidth;
			}
			ParentSize = Math.Max(MinimumSize.Width, ParentSize);
			this.Size = new System.Drawing.Size(ParentSize, MinimumSize.Height);
			this.Invalidate();
		}
		/// <summary>
		/// Returns true when the parent RibbonOfficeMenuItems has Large item size, or its
		/// ParentMenu is a RibbonOfficeMenuItems with Large size, or that ParentMenu is a
		/// RibbonOfficeMenuView. Returns false with no parent or with a parent of another type.
		/// </summary>
		private bool isLargeSize()
		{
			bool Result = false;
			if (this.Parent != null)
			{
				if (this.Parent as RibbonOfficeMenuItems != null)
				{
					if (((RibbonOfficeMenuItems)this.Parent).ItemSize == ItemSizesEnum.Large)
					{
						Result = true;
					}
					else if (((RibbonOfficeMenuItems)this.Parent).ParentMenu != null)
					{
						if (((RibbonOfficeMenuItems)this.Parent).ParentMenu as RibbonOfficeMenuItems != null && ((RibbonOfficeMenuItems)((RibbonOfficeMenuItems)this.Parent).ParentMenu).ItemSize == ItemSizesEnum.Large)
						{
							Result = true;
						}
						if (((RibbonOfficeMenuItems)this.Parent).ParentMenu as RibbonOfficeMenuView != null)
						{
							Result = true;
						}
					}
				}
			}
			return Result;
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			SolidBrush  WhiteBrush = new SolidBrush(System.Drawing.Color.White);;
			e.Graphics.FillRectangle(WhiteBrush, this.DisplayRectangle);
			if(WhiteBrush != null){WhiteBrush.Dispose();};

			SolidBrush FontBrush = null;

			// Left edge of the plain line: the scaled CaptionLeftInterspace, moved 10 scaled
			// pixels further right in large menus.
			int CaptionLeft = GetSizeFromDpiInt(CaptionLeftInterspace);
			int RightInterspace = 4;
			if (isLargeSize())
			{
				CaptionLeft += GetSizeFromDpiInt(10);
			}
			Rectangle TempRect = new System.Drawing.Rectangle(this.DisplayRectangle.X + CaptionLeft, this.DisplayRectangle.Y, this.DisplayRectangle.Width - CaptionLeft - RightInterspace * 2, GetHeightFromParent());
			if (!EnabledState)
			{
				FontBrush = new SolidBrush(BstgService.NotEnabledColor);
			}
			else
			{
				FontBrush = new SolidBrush(Color.FromArgb(59, 59, 59));
			}
			Pen TempPen = new Pen(Color.FromArgb(197, 197, 197), 1);
			PointF[] TempPoints;
			// The captioned form is a tinted band with gray lines at top and bottom and a white
			// line just below the top. The caption is drawn 7 scaled pixels in, in the enabled or
			// disabled color.
			if (Caption != null && Caption != "")
			{
				SolidBrush BlueBrush = new SolidBrush(Color.FromArgb(221, 231, 238));
				e.Graphics.FillRectangle(BlueBrush, this.DisplayRectangle);
				if(BlueBrush != null){BlueBrush.Dispose();};
				TempPoints = new PointF[2]{new PointF(this.DisplayRectangle.Left, this.DisplayRectangle.Top), new PointF(this.DisplayRectangle.Right, this.DisplayRectangle.Top)};
				e.Graphics.DrawLine(TempPen, TempPoints[0], TempPoints[1]);
				TempPoints = new PointF[2]{new PointF(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom - 1), new PointF(this.DisplayRectangle.Right, this.DisplayRectangle.Bottom - 1)};
				e.Graphics.DrawLine(TempPen, TempPoints[0], TempPoints[1]);
				TempPen = new Pen(Color.White, 1);
				TempPoints = new PointF[2]{new PointF(this.DisplayRectangle.Left, this.DisplayRectangle.Top + 1), new PointF(this.DisplayRectangle.Right, this.DisplayRectangle.Top + 1)};
				e.Graphics.DrawLine(TempPen, TempPoints[0], TempPoints[1]);
				TempRect = new System.Drawing.Rectangle(this.DisplayRectangle.X + GetSizeFromDpiInt(7), this.DisplayRectangle.Y, this.DisplayRectangle.Width - GetSizeFromDpiInt(7), GetHeightFromParent());
				if (!EnabledState)
				{
					FontBrush = new SolidBrush(BstgService.NotEnabledColor);
				}
				else
				{
					FontBrush = new SolidBrush(System.Drawing.Color.FromArgb(0, 21, 110));
				}
				e.Graphics.DrawString(this.Caption, ControlFont, FontBrush, TempRect, CurrFormat);		
			}
			else
			{
				TempPoints = new PointF[2]{new PointF(TempRect.Left, System.Convert.ToInt32(this.DisplayRectangle.Height / 2)), new PointF(this.DisplayRectangle.Right, System.Convert.ToInt32(this.DisplayRectangle.Height / 2))};
				e.Graphics.DrawLine(TempPen, TempPoints[0], TempPoints[1]);
				if (!isLargeSize())
				{
					TempPoints = new PointF[2]{new PointF(TempRect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Y), new PointF(TempRect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Bottom)};
					e.Graphics.DrawLine(TempPen, TempPoints[0], TempPoints[1]);

					Rectangle SideRect = new System.Drawing.Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, TempRect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Height);
					SolidBrush SideFillBrush = new SolidBrush(System.Drawing.Color.FromArgb(233, 238, 238));
					e.Graphics.FillRectangle(SideFillBrush, SideRect);
					if(SideFillBrush != null){SideFillBrush.Dispose();};
				}
			}
			
			if(TempPen != null){TempPen.Dispose();};
			if(FontBrush != null){FontBrush.Dispose();};
		
			// Base painting runs after the separator's own drawing.
			base.OnPaint(e);
		}		
	}
}
