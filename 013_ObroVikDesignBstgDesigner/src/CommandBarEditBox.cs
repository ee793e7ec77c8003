/*
 * Draws a command-bar edit box on a designer surface, either on a command bar or inside a popup
 * menu, and keeps its size in step with its parent. The Style, WidthInt, BeginGroup and Text
 * setters store a changed value and then trigger the matching size, layout or repaint work; Style
 * and WidthInt also ask the parent BstgControl to recompute its minimum size and relayout.
 * SetControlMinimumSize measures the caption with a temporary Graphics, sets MinimumSize and then
 * calls SetControlSize, which widens the control to the parent's MinimumChildControlsWidth.
 * OnPaint picks the bar or popup layout from the parent's type and paints, in order, the
 * background, the caption, a white edit area and a hover border.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace ObroVik.Design.BstgDesigner
{
	public class CommandBarEditBox : BstgControl
	{

		/// <summary>
		/// Only ComboLabel changes sizing and painting on a bar; inside a popup the caption is
		/// measured and drawn whatever the style.
		/// </summary>
		private CommandBarEditBoxStyles style;
		/// <summary>
		/// A lower bound on width, combined with the DPI-scaled base of 90 through Math.Max, so it
		/// can widen the control but never narrow it.
		/// </summary>
		private int width;
		private bool beginGroup;
		private string text = "";
		/// <summary>
		/// Recomputed on every paint, then used both for the white text area and for the hover
		/// border drawn around it.
		/// </summary>
		private Rectangle EditBoxRectangle;

		/// <summary>
		/// Shuffles are the sibling types this control may swap places with; parents are the
		/// containers it may be dropped into.
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			//to shuffle
			DragAndDropShuffles.Add(typeof(CommandBarButton));
			DragAndDropShuffles.Add(typeof(CommandBarComboBox));			
			DragAndDropShuffles.Add(typeof(CommandBarEditBox));
			DragAndDropShuffles.Add(typeof(CommandBarPopup));
			DragAndDropShuffles.Add(typeof(CommandBarAdvancedControl));
			
			//to make drag'n'drop
			DragAndDropParents.Add(typeof(CommandBarPopupItems));
			DragAndDropParents.Add(typeof(CommandBarView));
		}

		[DisplayName("Style")]
		public CommandBarEditBoxStyles Style
		{
			get
			{
				return style;
			}
			set
			{
				// Returning early on an unchanged value avoids a needless resize and relayout of
				// the parent.
				if (style == value)
				{
					return;      
				}
				style = value;
				// The control's own size is recomputed before the parent is asked to recompute and
				// relayout.
				SetControlMinimumSize();
				if (Parent != null)
				{
					(Parent as BstgControl).SetControlMinimumSize();
					(Parent as BstgControl).BstgRecalcControls();
					Invalidate();
				}
			}
		}

		[DisplayName("Width (int)")]
		public int WidthInt
		{
			get
			{
				return width;
			}
			set
			{
				if (value == width)
				{
					return;
				}
				// A value of 0, or any value below the scaled base of 90, leaves the width at that
				// base.
				width = value;
				SetControlMinimumSize();
				if (Parent != null)
				{
					(Parent as BstgControl).SetControlMinimumSize();
					(Parent as BstgControl).BstgRecalcControls();
					Invalidate();
				}
			}
		}

		[DisplayName("BeginGroup")]
		public bool BeginGroup
		{
			get
			{
				return beginGroup;
			}
			set
			{
				if (value == beginGroup)
				{
					return;
				}
				// The control's own minimum size does not depend on this flag, so only the parent
				// is recalculated and repainted.
				beginGroup = value;         
				if (Parent != null)
				{
					(Parent as BstgControl).BstgRecalcControls();
					Parent.Invalidate();
				}
			}
		}

		[DisplayName("Text")]
		[Editor(typeof(StringEditorControlGroupsAll), typeof(System.Drawing.Design.UITypeEditor))]
		public override string Text
		{
			get
			{
				return text;
			}
			set
			{
				if (text == value)
				{
					return;
				}
				// Text changes only trigger a repaint; the width does not follow the text length.
				text = value;
				Invalidate();
			}
		}

		public CommandBarEditBox(CommandBarView ParentView)
			: base()
		{
			// OnPaint uses this view to line the bar gradient up with the command bar rectangle.
			this.ParentCommandBarView = ParentView;

			this.MinimumSize = new Size(0, 0);			
			CaptionLeftInterspace = GetSizeFromDpiInt(1);
			ControlFont = new Font("Tahoma", GetFontSizeFromDpi(8.25f));
			// The same single-line, left-aligned, vertically centred format is used for measuring
			// and for drawing, so the measured caption width matches what is painted.
			CurrFormat = new StringFormat();
			CurrFormat.Alignment = StringAlignment.Near;
			CurrFormat.LineAlignment = StringAlignment.Center;
			CurrFormat.Trimming = StringTrimming.None;
			CurrFormat.FormatFlags = StringFormatFlags.NoWrap;

			// Assigning Style runs its setter, which sizes the control only if the value differs
			// from the field's current value; the explicit SetControlMinimumSize below sizes it in
			// either case.
			this.Style = CommandBarEditBoxStyles.ComboNormal;			

			IsMouseOverInvalidate = true;
			IsDragAndDropAllowed = true;

			HelperTextAllowed = false;
			AllowedCloseMenuIfSelected = false;

			EnabledStateAllowed = true;
			CheckedStateAllowed = false;

			SetControlMinimumSize();
		}


		/// <summary>
		/// Returns true only when the direct parent is a CommandBarPopupItems; with no parent the
		/// bar layout is used.
		/// </summary>
		private bool IsPopup()
		{			
			if (Parent != null)
			{
				if (Parent is CommandBarPopupItems)
				{
					return true;
				}

			}
			return false;
		}

		internal override void SetControlMinimumSize()
		{						
			Graphics g = this.CreateGraphics();
			
			int width = GetSizeFromDpiInt(90);
			int height = GetSizeFromDpiInt(20);

			// For example, with WidthInt 120 the width becomes 120, while WidthInt 50 leaves the
			// scaled 90.
			width = Math.Max(width, WidthInt);
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
			if (!IsPopup())
			{
				switch (this.Style)
				{
					case CommandBarEditBoxStyles.ComboLabel:
						// The caption is measured at one line height plus 5 scaled px, and 78
						// scaled px are added to leave room for the edit area to the right of the
						// label.
						SizeF StrSize = BstgService.GetStringSizeByHeight(g, this.Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);						
						width = Math.Max(width, Convert.ToInt32(StrSize.Width) + GetSizeFromDpiInt(78));
						break;
				}
			}
			else
			{
				//Editbox in the popup menu				
				SizeF StrSize = BstgService.GetStringSizeByHeight(g, this.Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
				// Adds the 24 px left column and 30 more to the bar allowance; for a caption 40 px
				// wide at unit scale, 40+78+24+30 = 172 if that exceeds the other bounds.
				width = Math.Max(width, Convert.ToInt32(StrSize.Width) + GetSizeFromDpiInt(78) + GetSizeFromDpiInt(24) + GetSizeFromDpiInt(30));
			}
			// Height is fixed at 20 scaled px for every style.
			this.MinimumSize = new Size(width, height);
			//the Size is also needed, because Size can be less than MinimumSize
			g.Dispose();	
			SetControlSize();
		}

		internal override void SetControlSize()
		{
			// Without a parent the control takes its own minimum width; with a parent whose
			// MinimumChildControlsWidth is 150 and a minimum of 120, it becomes 150.
			int w = 0;
			if (Parent != null)
			{
				w = (Parent as BstgControl).MinimumChildControlsWidth;
			}
			w = Math.Max(MinimumSize.Width, w);
			this.Size = new System.Drawing.Size(w, MinimumSize.Height);
			Invalidate();
		}

		#region DrawingOverrides
		protected override void OnPaint(PaintEventArgs e)
		{
			// Light grey base layer under everything drawn afterwards.
			System.Drawing.SolidBrush BackBrush = new SolidBrush(Color.FromArgb(246, 246, 246));
			e.Graphics.FillRectangle(BackBrush, this.DisplayRectangle);
			BackBrush.Dispose();

			if (!IsPopup())
			{
				// Converts the bar rectangle from view coordinates into this control's client
				// coordinates, so its gradient bands line up with the bar behind it.
				Point TopLeft = this.PointToClient(this.ParentCommandBarView.PointToScreen(new Point(this.ParentCommandBarView.CommandBarRectangle.X, this.ParentCommandBarView.CommandBarRectangle.Y)));				
				Rectangle R = new Rectangle(TopLeft.X, TopLeft.Y, this.ParentCommandBarView.CommandBarRectangle.Width, this.ParentCommandBarView.CommandBarRectangle.Height);

				// The upper band takes half the bar height plus 1 and the lower band the rest; for
				// a height of 26, R1 is 14 high and R2 starts 13 below R1's top with height 12.
				Rectangle R1 = new Rectangle(this.DisplayRectangle.X, R.Y + 1, this.DisplayRectangle.Width, Convert.ToInt32(R.Height / 2) + 1);
				Rectangle R2 = new Rectangle(this.DisplayRectangle.X, R.Y + R1.Height - 1, this.DisplayRectangle.Width, R.Height - R1.Height);
				// Brush rectangles extend 1 px beyond each band so the filled rows stay within the
				// gradient's range at its edges.
				LinearGradientBrush brushr1 = new LinearGradientBrush(new Rectangle(R1.X, R1.Y - 1, R1.Width, R1.Height + 2), Color.FromArgb(221, 236, 254), Color.FromArgb(202, 222, 248), LinearGradientMode.Vertical);
				LinearGradientBrush brushr2 = new LinearGradientBrush(new Rectangle(R2.X, R2.Y - 1, R2.Width, R2.Height + 2), Color.FromArgb(202, 222, 248), Color.FromArgb(100, 148, 219), LinearGradientMode.Vertical);
				e.Graphics.FillRectangle(brushr1, R1);
				e.Graphics.FillRectangle(brushr2, R2);
				if (brushr1 != null)
				{
					brushr1.Dispose();
				}
				if (brushr2 != null)
				{
					brushr2.Dispose();
				}
			}
			else
			{
				// A hovered, enabled popup item is fully highlighted; the border is 1 px smaller
				// because DrawRectangle draws one pixel past the given size.
				if (this.IsMouseOver && this.EnabledState)
				{
					SolidBrush BgBrush = new SolidBrush(Color.FromArgb(255, 238, 194));
					e.Graphics.FillRectangle(BgBrush, this.DisplayRectangle);
					if (BgBrush != null)
					{
						BgBrush.Dispose();
					}

					Pen BlueLinePen = new Pen(Color.FromArgb(0, 0, 128));

					e.Graphics.DrawRectangle(BlueLinePen, new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height - 1));


					if (BlueLinePen != null)
					{
						BlueLinePen.Dispose();
					}

				}
				else
				{
					
					// Otherwise only the 23 px left column gets a two-part horizontal gradient,
					// split at half its width plus 1.
					Rectangle R1 = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, GetSizeFromDpiInt(23), this.DisplayRectangle.Height);
					Rectangle R2 = new Rectangle(R1.X, R1.Y, Convert.ToInt32(R1.Width / 2) + 1, R1.Height);
					Rectangle R3 = new Rectangle(R2.Right, R1.Y, R1.Width - R2.Width, R1.Height) ;
					LinearGradientBrush brushr1 = new LinearGradientBrush(new Rectangle(R2.X - 1, R2.Y, R2.Width + 2, R2.Height), Color.FromArgb(221, 236, 254), Color.FromArgb(202, 222, 248), LinearGradientMode.Horizontal);
					LinearGradientBrush brushr2 = new LinearGradientBrush(new Rectangle(R3.X - 1, R3.Y, R3.Width + 2, R3.Height), Color.FromArgb(202, 222, 248), Color.FromArgb(100, 148, 219), LinearGradientMode.Horizontal);
					e.Graphics.FillRectangle(brushr1, R2);
					e.Graphics.FillRectangle(brushr2, R3);
					if (brushr1 != null)
					{
						brushr1.Dispose();
					}
					if (brushr2 != null)
					{
						brushr2.Dispose();
					}
				}
				
			}

			System.Drawing.SolidBrush TextBrush = null;
			if (!this.EnabledState)
			{
				TextBrush = new SolidBrush(BstgService.NotEnabledColor);
			}
			else
			{
				TextBrush = new SolidBrush(Color.Black);
			}
			
			e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

			//caption...
			SizeF StrSize = new SizeF(0, 0);
			if (!IsPopup())
			{
				switch (this.Style)
				{
					case CommandBarEditBoxStyles.ComboLabel:
						StrSize = BstgService.GetStringSizeByHeight(e.Graphics, this.Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
						// The label is drawn across the full width; the white edit area painted
						// next covers the part right of the measured caption.
						e.Graphics.DrawString(this.Caption, this.ControlFont, TextBrush, new Rectangle(this.DisplayRectangle.X + 1, this.DisplayRectangle.Y, this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height), CurrFormat);

						break;
				}
			}
			else
			{
				StrSize = BstgService.GetStringSizeByHeight(e.Graphics, this.Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
				// The popup caption is shifted past the 24 px column, CaptionLeftInterspace and 5
				// px; the edit area below uses the same offset.
				e.Graphics.DrawString(this.Caption, this.ControlFont, TextBrush, new Rectangle(this.DisplayRectangle.X + 1 + GetSizeFromDpiInt(24) + this.CaptionLeftInterspace + 5, this.DisplayRectangle.Y, this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height), CurrFormat);
			}

			//rectangle...
			int LeftEditBox = this.DisplayRectangle.X + Convert.ToInt32(StrSize.Width);
			if (!IsPopup())
			{
				EditBoxRectangle = new Rectangle(LeftEditBox + 1, this.DisplayRectangle.Y + 1, this.DisplayRectangle.Width - LeftEditBox - 2, this.DisplayRectangle.Height - 2);
			}
			else
			{
				EditBoxRectangle = new Rectangle(LeftEditBox + 1 + GetSizeFromDpiInt(24) + CaptionLeftInterspace + 5, this.DisplayRectangle.Y + 1, this.DisplayRectangle.Width - LeftEditBox - 2 - GetSizeFromDpiInt(24) - CaptionLeftInterspace - 5, this.DisplayRectangle.Height - 2);
			}
			BackBrush = new SolidBrush(Color.White);
			e.Graphics.FillRectangle(BackBrush, EditBoxRectangle);
			if (BackBrush != null)
			{
				BackBrush.Dispose();
			}
			// Text is drawn 1 px inside the edit area and clipped by its rectangle.
			if (this.Text != null)
			{
				Rectangle EditBoxRectangle2 = new Rectangle(this.EditBoxRectangle.Left + 1, this.EditBoxRectangle.Top, this.EditBoxRectangle.Width, this.EditBoxRectangle.Height);
				e.Graphics.DrawString(this.Text, this.ControlFont, TextBrush, EditBoxRectangle2, CurrFormat);
			}
			TextBrush.Dispose();

			// Hovering draws a dark blue border 1 px outside the edit area; unhovered, only popup
			// items get a light blue border, and the bar layout gets none.
			if (this.IsMouseOver)
			{
				Pen BlueLinePen = new Pen(Color.FromArgb(0, 0, 128));
				e.Graphics.DrawRectangle(BlueLinePen, new Rectangle(this.EditBoxRectangle.X - 1, this.EditBoxRectangle.Y - 1, this.EditBoxRectangle.Width + 1, this.EditBoxRectangle.Height + 1));
				if (BlueLinePen != null)
				{
					BlueLinePen.Dispose();
				}
							
			}
			else
			{
				if (IsPopup())
				{
					Pen GrayLinePen = new Pen(Color.FromArgb(203, 225, 252));
					e.Graphics.DrawRectangle(GrayLinePen, new Rectangle(this.EditBoxRectangle.X - 1, this.EditBoxRectangle.Y - 1, this.EditBoxRectangle.Width, this.EditBoxRectangle.Height + 1));
					if (GrayLinePen != null)
					{
						GrayLinePen.Dispose();
					}
				}
				
			}

			// Base painting runs last, so it draws over this control's own drawing.
			base.OnPaint(e);
		}

		#endregion
	}
}
