/*
 * Draws one gallery entry showing an image, a caption or both. Its size comes from the settings of
 * its container's ParentMenu when that menu is a RibbonOfficeMenuGallery. SetControlMinimumSize
 * builds the size from padding, an image cell and the measured caption, and SetControlSize applies
 * it unchanged. OnPaint repeats the same settings lookup to place image and caption inside that
 * size. While the mouse is over the item, a frame assembled from five embedded bitmaps is drawn
 * behind the content.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace ObroVik.Design.BstgDesigner
{
	public class RibbonOfficeMenuItem: BstgControl
	{
		public RibbonOfficeMenuItem(RibbonOfficeMenuView ParentView) : base()
		{
			ParentRibbonView = null;
			ParentOfficeMenuView = ParentView;
			MinimumSize = new Size(0, GetSizeFromDpiInt(21));
			ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(8));
			CurrFormat = new StringFormat();
			// This centered alignment is replaced by Near the first time a caption is painted, and
			// stays that way.
			CurrFormat.Alignment = StringAlignment.Center;
			CurrFormat.LineAlignment = StringAlignment.Center;
			CurrFormat.Trimming = StringTrimming.Word;
			HelperTextAllowed = false;
			IsMouseOverInvalidate = true;
			EnabledStateAllowed = true;
			ExpandAllowed = false;
		}
		internal override void SetControlMinimumSize()
		{
			bool ShowTextOn = true;
			int ItemWidth = 0;
			int ItemHeight = 0;
			// The parent is cast to RibbonOfficeMenuGalleryItemsContainer. Gallery settings are
			// read only when its ParentMenu is a RibbonOfficeMenuGallery; otherwise the caption is
			// shown and no fixed item size applies.
			if (this.Parent != null)
			{
				if (((RibbonOfficeMenuGalleryItemsContainer)this.Parent).ParentMenu as RibbonOfficeMenuGallery != null)
				{
					ShowTextOn = ((RibbonOfficeMenuGallery)((RibbonOfficeMenuGalleryItemsContainer)this.Parent).ParentMenu).ShowItemCaption;
					ItemWidth = ((RibbonOfficeMenuGallery)((RibbonOfficeMenuGalleryItemsContainer)this.Parent).ParentMenu).ItemWidth;
					ItemHeight = ((RibbonOfficeMenuGallery)((RibbonOfficeMenuGalleryItemsContainer)this.Parent).ParentMenu).ItemHeight;
				}
			}
			Graphics gr = this.CreateGraphics();
			int PlaceTop = GetSizeFromDpiInt(8);
			int PlaceRight = GetSizeFromDpiInt(8);
			// An image without a caption gets a 4-pixel pad that is not DPI-scaled; in every other
			// case the pad is 8 scaled pixels.
			if (image != null && !ShowTextOn)
			{
				PlaceTop = 4;
				PlaceRight = 4;
			}

			// The image cell uses ItemHeight and ItemWidth when they are positive. Otherwise both
			// sides use the image's height, giving a square cell, and OnPaint sizes the drawn
			// image the same way.
			if (image != null)
			{
				if (ItemHeight > 0)
				{
					PlaceTop += GetSizeFromDpiInt(ItemHeight);
				}
				else
				{
					PlaceTop += GetSizeFromDpiInt(image.Size.Height);
				}
				if (ItemWidth > 0)
				{
					PlaceRight += GetSizeFromDpiInt(ItemWidth);
				}
				else
				{
					PlaceRight += GetSizeFromDpiInt(image.Size.Height);
				}
			}

			SizeF TempF = new SizeF(0, 0);
			// A caption adds its measured width and 4 scaled pixels, and raises the height to at
			// least 21 scaled pixels. Example at scale 1 with a 32x32 image and a 40-pixel
			// caption: height is max(8 + 32, 21) = 40 and width is 40 + 8 + 32 + 4 = 84.
			if (ShowTextOn)
			{
				TempF = gr.MeasureString(Caption, ControlFont);

				PlaceTop = Math.Max(PlaceTop, GetSizeFromDpiInt(21));			
				PlaceRight += GetSizeFromDpiInt(4);
			}

			if (image != null)
			{
				MinimumSize = new System.Drawing.Size(System.Convert.ToInt32(TempF.Width) + PlaceRight , PlaceTop);
			}
			else
			{
				MinimumSize = new System.Drawing.Size(System.Convert.ToInt32(TempF.Width) + PlaceRight, PlaceTop);
			}
			
			gr.Dispose();
		}	
		/// <summary>
		/// Items keep exactly their minimum size and are not stretched to the container's width.
		/// </summary>
		internal override void SetControlSize()
		{
			this.Size = MinimumSize;
		}
		protected override void OnPaint(PaintEventArgs e)
		{						
			SolidBrush FontBrush = new SolidBrush(GetBackgroundColor());
			Pen WhitePen = null;
			System.Drawing.Drawing2D.LinearGradientBrush LinearBrush = null;

			Color BorderLineColor = System.Drawing.Color.White;
			Color InternalColor1 = System.Drawing.Color.White;
			Color InternalColor2 = System.Drawing.Color.White;

			// The background from GetBackgroundColor goes down before the hover frame and the
			// content.
			e.Graphics.FillRectangle(FontBrush, this.DisplayRectangle);

			Rectangle TempRect = new System.Drawing.Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, DisplayRectangle.Width, DisplayRectangle.Height);

			Rectangle PartRect = new Rectangle();
			Stream ImgStream = null;
			// The left and right bitmaps span the full height at their DPI-scaled widths. Top and
			// bottom fill the width between them at their scaled heights. The center bitmap is
			// stretched over the remaining area, and each stream and bitmap is disposed right
			// after it is drawn.
			if (IsMouseOver)			
			{
				ImgStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuItem.left.bmp");
				Bitmap  LetiBitmap = new Bitmap(ImgStream);
				Rectangle LeftPartRect = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, GetSizeFromDpiInt(LetiBitmap.Size.Width), this.DisplayRectangle.Height);
				e.Graphics.DrawImage(LetiBitmap, LeftPartRect);
				if(ImgStream != null){ImgStream.Dispose();}
				LetiBitmap.Dispose();
				
				ImgStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuItem.right.bmp");
				Bitmap  JobbraBitmap = new Bitmap(ImgStream);
				Rectangle RightPartRect = new Rectangle(this.DisplayRectangle.Right - GetSizeFromDpiInt(JobbraBitmap.Size.Width), this.DisplayRectangle.Top, GetSizeFromDpiInt(JobbraBitmap.Size.Width), this.DisplayRectangle.Height);
				e.Graphics.DrawImage(JobbraBitmap, RightPartRect);
				if(ImgStream != null){ImgStream.Dispose();}
				JobbraBitmap.Dispose();

				ImgStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuItem.top.bmp");
				Bitmap  BalBitmap = new Bitmap(ImgStream);
				Rectangle TopPartRect = new Rectangle(this.DisplayRectangle.Left + LeftPartRect.Width, this.DisplayRectangle.Top, this.DisplayRectangle.Width - LeftPartRect.Width - RightPartRect.Width, GetSizeFromDpiInt(BalBitmap.Size.Height));
				e.Graphics.DrawImage(BalBitmap, TopPartRect);
				if(ImgStream != null){ImgStream.Dispose();}
				BalBitmap.Dispose();

				ImgStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuItem.bottom.bmp");
				Bitmap  FelsoBitmap = new Bitmap(ImgStream);
				Rectangle BottomPartRect = new Rectangle(this.DisplayRectangle.Left + LeftPartRect.Width, this.DisplayRectangle.Bottom - GetSizeFromDpiInt(FelsoBitmap.Size.Height), this.DisplayRectangle.Width - LeftPartRect.Width - RightPartRect.Width, GetSizeFromDpiInt(FelsoBitmap.Size.Height));
				e.Graphics.DrawImage(FelsoBitmap, BottomPartRect);
				if(ImgStream != null){ImgStream.Dispose();}
				FelsoBitmap.Dispose();

				ImgStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuItem.center.bmp");
				Bitmap  KozepBitmap = new Bitmap(ImgStream);
				PartRect = new Rectangle(LeftPartRect.Right, TopPartRect.Bottom, this.DisplayRectangle.Width - LeftPartRect.Width - RightPartRect.Width, this.DisplayRectangle.Height - TopPartRect.Height - BottomPartRect.Height);
				e.Graphics.DrawImage(KozepBitmap, PartRect);
				if(ImgStream != null){ImgStream.Dispose();}
				KozepBitmap.Dispose();
			}


			bool ShowTextOn = true;
			int ItemWidth = 0;
			int ItemHeight = 0;
			if (this.Parent != null)
			{
				if (((RibbonOfficeMenuGalleryItemsContainer)this.Parent).ParentMenu as RibbonOfficeMenuGallery != null)
				{
					ShowTextOn = ((RibbonOfficeMenuGallery)((RibbonOfficeMenuGalleryItemsContainer)this.Parent).ParentMenu).ShowItemCaption;
					ItemWidth = ((RibbonOfficeMenuGallery)((RibbonOfficeMenuGalleryItemsContainer)this.Parent).ParentMenu).ItemWidth;
					ItemHeight = ((RibbonOfficeMenuGallery)((RibbonOfficeMenuGalleryItemsContainer)this.Parent).ParentMenu).ItemHeight;
				}
			}
			// The content block is MinimumSize wide and centered in the actual width, then shifted
			// 4 pixels right with a caption or 2 without.
			if (ShowTextOn)
			{
				PartRect = new Rectangle(System.Convert.ToInt32((this.Width - MinimumSize.Width) / 2) + 4, 0, MinimumSize.Width, this.Height);
			}
			else
			{
				PartRect = new Rectangle(System.Convert.ToInt32((this.Width - MinimumSize.Width) / 2) + 2, 0, MinimumSize.Width, this.Height);
			}
			Rectangle ImageRect = new Rectangle();

			if (image != null)
			{
				int ImageHeight = GetSizeFromDpiInt(image.Size.Height);
				int ImageWidth = GetSizeFromDpiInt(image.Size.Height);
				if (ItemWidth > 0)
				{
					ImageWidth = GetSizeFromDpiInt(ItemWidth);
				}
				if (ItemHeight > 0)
				{
					ImageHeight = GetSizeFromDpiInt(ItemHeight);
				}
				// The image sits at the block's left edge, vertically centered in the item; a
				// disabled item draws the copy returned by BstgService.ConvertToGrayscale.
				ImageRect = new Rectangle(PartRect.Left, PartRect.Top + System.Convert.ToInt32((this.Height - ImageHeight) / 2), ImageWidth, ImageHeight);
				if (EnabledState)
				{
					e.Graphics.DrawImage(image, ImageRect);
				}
				else
				{
					e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), ImageRect);
				}				
			}

			if (ShowTextOn)
			{
				Rectangle CaptionRect = new Rectangle();
				int LeftIndent = 2;
				// The caption starts 2 pixels right of the image, where ImageRect's width is 0
				// without an image. It is near-aligned and vertically centered, and its color
				// follows EnabledState.
				CaptionRect = new Rectangle(PartRect.Left + ImageRect.Width + LeftIndent, 0, TempRect.Width, this.Height);
				CurrFormat.Alignment = StringAlignment.Near;
				if (EnabledState)
				{
					FontBrush = new SolidBrush(System.Drawing.Color.FromArgb(0, 21, 110));
				}
				else
				{
					FontBrush = new SolidBrush(BstgService.NotEnabledColor);
				}
				e.Graphics.DrawString(Caption, ControlFont, FontBrush, CaptionRect, CurrFormat);
			}

			if (FontBrush != null) { FontBrush.Dispose(); };
			if (WhitePen != null) { WhitePen.Dispose(); };
			if (LinearBrush != null) { LinearBrush.Dispose(); };
			
			// Base painting runs after the item's own drawing.
			base.OnPaint(e);
		}
	}
}
