/*
 * Implements two designer controls for command bars and menus: a button that sizes and paints
 * itself from its caption, icon and style, and an empty 1x1 placeholder. Changing Style, WidthInt,
 * HeightInt or BeginGroup recomputes the button's own minimum size, then makes the parent
 * BstgControl recompute its layout. Layout runs from SetControlMinimumSize, which measures the
 * caption, to SetControlSize, which widens the button to the parent's MinimumChildControlsWidth.
 * Both sizing and painting branch on whether the parent is a CommandBarPopupItems, switching
 * between a toolbar button and a menu row with a left icon gutter. CurrFormat is shared by
 * measuring and drawing, so any paint branch that changes its alignment restores it to Center.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using Drawing2D = System.Drawing.Drawing2D;

namespace ObroVik.Design.BstgDesigner
{
	#region CommandBarButton

	/// <summary>
	/// Button used on command bars, main menus and popup item lists; its size and look depend on
	/// Style, State, the parent type and the mouse-over and enabled flags from BstgControl.
	/// </summary>
	public class CommandBarButton : BstgControl
	{
        /// <summary>
        /// Released and set to null in Dispose when it holds a font.
        /// </summary>
        Font ControlFontBold;
		/// <summary>
		/// Layout and drawing variant; each branch in SetControlMinimumSize and OnPaint keys off
		/// this value.
		/// </summary>
		private CommandBarButtonStyles style;
		/// <summary>
		/// ButtonDown and ButtonMixed draw a pressed look on bars and a checked box in popups; only
		/// ButtonUp gets the blended bar background.
		/// </summary>
		private CommandBarButtonStates state;
		/// <summary>
		/// Lower bound on the minimum width set through WidthInt; the default 0 leaves the
		/// DPI-scaled floor of 25 in force.
		/// </summary>
		private int width;
		/// <summary>
		/// Lower bound on the minimum height set through HeightInt; the default 0 leaves the
		/// DPI-scaled floor of 22 in force.
		/// </summary>
		private int height;
		private bool beginGroup;

		/// <summary>
		/// DPI-scaled square icon edge, set to 16 scaled in BaseInitialize and used for both
		/// measuring and drawing.
		/// </summary>
		private int ImageSize;

		#region internal methods

		/// <summary>
		/// Fills the inherited drag-and-drop lists: five command-bar control types go into
		/// DragAndDropShuffles and three container types into DragAndDropParents.
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			DragAndDropShuffles.Add(typeof(CommandBarButton));
			DragAndDropShuffles.Add(typeof(CommandBarComboBox));
			DragAndDropShuffles.Add(typeof(CommandBarEditBox));
			DragAndDropShuffles.Add(typeof(CommandBarPopup));
			DragAndDropShuffles.Add(typeof(CommandBarAdvancedControl));
			DragAndDropParents.Add(typeof(CommandBarPopupItems));
			DragAndDropParents.Add(typeof(CommandBarView));
			DragAndDropParents.Add(typeof(MainMenuView));
		}

		#endregion

		public CommandBarButtonStyles Style
        {
            get { return this.style; }
            set
            {
                // Returning early on an unchanged value skips the measuring and relayout below.
                if (this.style == value)
                    return;
				this.style = value;

				// Own size first, so the parent's minimum-size pass and relayout see this button's
				// new size.
				this.SetControlMinimumSize();
				// Without a parent only the button resizes; the parent is cast to BstgControl, so
				// any parent it has must be one.
				if (this.Parent != null)
				{
					(this.Parent as BstgControl).SetControlMinimumSize();
					(this.Parent as BstgControl).BstgRecalcControls();
					// Bar and menu views rebuild their left controls, and any other parent is only
					// repainted.
					if (this.Parent is CommandBarView)
						(this.Parent as CommandBarView).RefreshLeftControls();
					else if (this.Parent is MainMenuView)
						(this.Parent as MainMenuView).RefreshLeftControls();
					else
						this.Parent.Invalidate();
                    this.Invalidate();
				}
            }
        }
		public CommandBarButtonStates State
        {
            get { return this.state; }
            set
            {
                if (this.state == value)
                    return;
				// A state change never alters size, so a repaint is enough.
				this.state = value;
                this.Invalidate();
            }
        }
		public int WidthInt
		{
            get { return this.width; }
            set
            {
                // Equal values return early, avoiding a remeasure.
                if (value == this.width)
                    return;
				this.width = value;

				// The new width only takes effect as a floor in SetControlMinimumSize, which is
				// why it runs here.
				this.SetControlMinimumSize();
				// Parent gets its minimum size and layout recomputed, so siblings sharing
				// MinimumChildControlsWidth can widen too.
				if (this.Parent != null)
				{
					(this.Parent as BstgControl).SetControlMinimumSize();
					(this.Parent as BstgControl).BstgRecalcControls();
                    this.Invalidate();
				}
			}
        }
		public int HeightInt
		{
            get { return this.height; }
            set
            {
                // Equal values return early, avoiding a remeasure.
                if (value == this.height)
                    return;
				this.height = value;

				// The new height only takes effect as a floor in SetControlMinimumSize.
				this.SetControlMinimumSize();
				// Unlike WidthInt, the parent's minimum size is not recomputed here; it is relaid
				// out and then its left controls are refreshed or it is repainted.
				if (this.Parent != null)
				{
					(this.Parent as BstgControl).BstgRecalcControls();
					if (this.Parent is CommandBarView)
						(this.Parent as CommandBarView).RefreshLeftControls();
					else if (this.Parent is MainMenuView)
						(this.Parent as MainMenuView).RefreshLeftControls();
					else
						this.Parent.Invalidate();
                    this.Invalidate();
				}
			}
        }
        public bool BeginGroup
        {
            get { return this.beginGroup; }
            set
			{
                if (this.beginGroup == value)
                    return;
				// The group flag does not change this button's size, so only the parent relays out
				// and repaints.
				this.beginGroup = value;
				if (this.Parent != null)
				{
					(this.Parent as BstgControl).BstgRecalcControls();
					this.Parent.Invalidate();
				}
			}
        }
		
		/// <summary>
		/// Shared setup for all three constructors; the order matters because the Style setter can
		/// call SetControlMinimumSize, which measures with ControlFont and CurrFormat.
		/// </summary>
		private void BaseInitialize()
		{
			// Starts from zero so the later measuring pass sets the real minimum size.
			this.MinimumSize = new Size(0, 0);
			this.CaptionLeftInterspace = GetSizeFromDpiInt(1);
			// Font size passes through GetFontSizeFromDpi; every measurement of Caption uses this
			// font.
			this.ControlFont = new Font("Tahoma", GetFontSizeFromDpi(8.25f));

			// One StringFormat instance, centered both ways, serves both measuring and drawing;
			// OnPaint changes its Alignment temporarily and puts Center back.
			this.CurrFormat = new StringFormat();
			this.CurrFormat.Alignment = StringAlignment.Center;
            this.CurrFormat.LineAlignment = StringAlignment.Center;
            // Word trimming applies when a caption does not fit its rectangle.
            this.CurrFormat.Trimming = StringTrimming.Word;

			// Goes through the property, so it only triggers sizing if the value differs from the
			// field's current value.
			this.Style = CommandBarButtonStyles.ButtonCaption;
			this.State = CommandBarButtonStates.ButtonUp;

			// ImageSize is assigned after Style, so any sizing triggered above used 0 for the
			// icon; the final SetControlMinimumSize call recomputes with the real value.
			this.ImageSize = this.GetSizeFromDpiInt(16);

			// Mouse enter and leave repaint the button, which the hover branches of OnPaint need.
			this.IsMouseOverInvalidate = true;
			this.IsDragAndDropAllowed = true;
			this.HelperTextAllowed = false;
			this.AllowedCloseMenuIfSelected = false;
			this.EnabledStateAllowed = true;
			this.CheckedStateAllowed = false;

			// Always runs at least once here, whether or not the Style setter already sized the
			// button.
			this.SetControlMinimumSize();
        }
        /// <summary>
        /// Stores the command bar view, which OnPaint uses to line up this button's background with
        /// the bar's gradient.
        /// </summary>
        public CommandBarButton(CommandBarView ParentView) 
        {
			this.ParentCommandBarView = ParentView;
			this.BaseInitialize();
        }
		/// <summary>
		/// Stores the main menu view, which OnPaint uses to take this button's slice of the menu's
		/// horizontal gradient.
		/// </summary>
		public CommandBarButton(MainMenuView ParentView)
		{
			this.ParentMainMenuView = ParentView;
			this.BaseInitialize();
		}
		/// <summary>
		/// Stores the context menu view; OnPaint only reads the command bar and main menu views for
		/// its bar background.
		/// </summary>
		public CommandBarButton(ContextMenuView ParentView)
		{
			this.ParentContextMenuView = ParentView;
			this.BaseInitialize();
		}
        
		/// <summary>
		/// The font is released and nulled before the base Dispose, so a second call does not
		/// dispose it twice.
		/// </summary>
		protected override void Dispose(bool disposing)
        {
            if (ControlFontBold != null)
            {
                ControlFontBold.Dispose();
                ControlFontBold = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// True only while the parent is a CommandBarPopupItems; sizing and painting then use the
        /// menu-row layout.
        /// </summary>
        private bool IsPopup()
        {
            if (this.Parent != null && (this.Parent is CommandBarPopupItems))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Computes MinimumSize from the caption, icon and Style, then calls SetControlSize so the
        /// real Size follows at once.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            // A Graphics from this control is needed to measure text; it is disposed once the size
            // is known.
            Graphics grfx = this.CreateGraphics();
            int str_width = GetSizeFromDpiInt(25);
            int str_height = GetSizeFromDpiInt(22);
            // WidthInt and HeightInt only raise the floor; they can never shrink the button below
            // the DPI default.
            str_width = Math.Max(str_width, this.WidthInt);
            str_height = Math.Max(str_height, this.HeightInt);

            SizeF strSize = new SizeF();
            // Bar or menu buttons size by style; popup rows size by whether the caption wraps.
            if (!IsPopup())
            {
                if (this.Style == CommandBarButtonStyles.ButtonCaption)
                {
                    // Single-line caption: the height limit is one line plus 5 scaled, so only
                    // width grows; the +1 allows for Convert.ToInt32 rounding the measured width.
                    strSize = BstgService.GetStringSizeByHeight(grfx, this.Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), this.CurrFormat);
                    str_width = Math.Max(str_width, Convert.ToInt32(strSize.Width) + 1);
                }
                else if (this.Style == CommandBarButtonStyles.ButtonWrapCaption)
                {
                    // Wrapping caption: a limit of 1000 lines leaves the height free, so both
                    // width and height can grow.
                    strSize = BstgService.GetStringSizeByHeight(grfx, this.Caption, this.ControlFont, this.OneLineHeight * 1000, this.CurrFormat);
                    str_width = Math.Max(str_width, Convert.ToInt32(strSize.Width) + 1);
                    str_height = Math.Max(str_height, Convert.ToInt32(strSize.Height) + GetSizeFromDpiInt(3));
                }
                else if (this.Style == CommandBarButtonStyles.ButtonIcon || this.Style == CommandBarButtonStyles.None)
                {
                    str_width = Math.Max(str_width, this.ImageSize);
                }
                else if (this.Style == CommandBarButtonStyles.ButtonIconAndCaption)
                {
                    strSize = BstgService.GetStringSizeByHeight(grfx, this.Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), this.CurrFormat);
                    // Icon sits left of the text, so width is text plus 1, the caption gap and the
                    // icon.
                    str_width = Math.Max(str_width, Convert.ToInt32(strSize.Width) + 1 + this.CaptionLeftInterspace + this.ImageSize);
                }
                else if (this.Style == CommandBarButtonStyles.ButtonIconAndWrapCaption)
                {
                    strSize = BstgService.GetStringSizeByHeight(grfx, this.Caption, this.ControlFont, this.OneLineHeight * 1000, this.CurrFormat);
                    str_width = Math.Max(str_width, Convert.ToInt32(strSize.Width) + 1 + this.CaptionLeftInterspace + this.ImageSize);
                    str_height = Math.Max(str_height, Convert.ToInt32(strSize.Height) + GetSizeFromDpiInt(3));
                }
                else if (this.Style == CommandBarButtonStyles.ButtonIconAndCaptionBelow)
                {
                    // Icon sits above the text, so height adds text height, 4 scaled and the icon;
                    // width only needs the text and gap.
                    strSize = BstgService.GetStringSizeByHeight(grfx, this.Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), this.CurrFormat);
                    str_width = Math.Max(str_width, Convert.ToInt32(strSize.Width) + 1 + this.CaptionLeftInterspace);
                    str_height = Math.Max(str_height, Convert.ToInt32(strSize.Height) + GetSizeFromDpiInt(4) + this.ImageSize);
                }
                else if (this.Style == CommandBarButtonStyles.ButtonIconAndWrapCaptionBelow)
                {
                    strSize = BstgService.GetStringSizeByHeight(grfx, this.Caption, this.ControlFont, this.OneLineHeight * 1000, this.CurrFormat);
                    str_width = Math.Max(str_width, Convert.ToInt32(strSize.Width) + 1 + this.CaptionLeftInterspace);
                    str_height = Math.Max(str_height, Convert.ToInt32(strSize.Height) + GetSizeFromDpiInt(4) + this.ImageSize);
                }
            }
            else
            {
                // Popup rows with a single-line caption; icon styles are included because the icon
                // sits in the left gutter, not beside the text.
                if (this.Style == CommandBarButtonStyles.ButtonCaption ||
                    this.Style == CommandBarButtonStyles.ButtonIconAndCaption ||
                    this.Style == CommandBarButtonStyles.ButtonIcon ||
                    this.Style == CommandBarButtonStyles.None ||
                    this.Style == CommandBarButtonStyles.ButtonIconAndCaptionBelow)
                {
                    strSize = BstgService.GetStringSizeByHeight(grfx, this.Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), this.CurrFormat);
                    // Width is caption plus 24 and 30 scaled for the icon gutter and margins; for
                    // a 40-pixel caption with unscaled sizes that is max(25, 40 + 24 + 30) = 94.
                    str_width = Math.Max(str_width, Convert.ToInt32(strSize.Width) + GetSizeFromDpiInt(24) + GetSizeFromDpiInt(30));
                }
                else if (this.Style == CommandBarButtonStyles.ButtonWrapCaption ||
                    this.Style == CommandBarButtonStyles.ButtonIconAndWrapCaption ||
                    this.Style == CommandBarButtonStyles.ButtonIconAndWrapCaptionBelow)
                {
                    // Wrapping popup rows also grow in height with the caption, plus 3 scaled.
                    strSize = BstgService.GetStringSizeByHeight(grfx, this.Caption, this.ControlFont, this.OneLineHeight * 1000, this.CurrFormat);
                    str_width = Math.Max(str_width, Convert.ToInt32(strSize.Width) + GetSizeFromDpiInt(24) + GetSizeFromDpiInt(30));
                    str_height = Math.Max(str_height, Convert.ToInt32(strSize.Height) + GetSizeFromDpiInt(3));
                }
            }
            this.MinimumSize = new Size(str_width, str_height);

            grfx.Dispose();

            // Applies the new minimum immediately, so callers never see Size lagging behind
            // MinimumSize.
            SetControlSize();
        }
		/// <summary>
		/// Width is the larger of this button's minimum width and the parent's
		/// MinimumChildControlsWidth, which lines up all rows in a popup; height is just the
		/// minimum height. Example: minimum 60 and parent 94 give width 94.
		/// </summary>
		internal override void SetControlSize()
		{
			int parentW = 0;
			if(this.Parent != null)
			{
				parentW = (this.Parent as BstgControl).MinimumChildControlsWidth;
			}
			parentW = Math.Max(this.MinimumSize.Width, parentW);
			
			this.Size = new Size(parentW, this.MinimumSize.Height);
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			SolidBrush sb = new SolidBrush(Color.FromArgb(246, 246, 246));
			// A flat light grey base covers the whole button; the branches below paint over it or,
			// if none applies, leave it as the background.
			e.Graphics.FillRectangle(sb, this.DisplayRectangle);
			if (sb != null)
				sb.Dispose();


			// Bar or menu button background; popup rows are handled in the else branch.
			if (!IsPopup())
            {
				if(this.IsMouseOver && this.EnabledState)
				{
					Drawing2D.LinearGradientBrush gradBr = null;
					// Hovered and enabled: a warm vertical gradient, reversed in color when the
					// button is down or mixed.
					if(this.State == CommandBarButtonStates.ButtonUp)
						gradBr = new Drawing2D.LinearGradientBrush(new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y - 1, this.DisplayRectangle.Width, this.DisplayRectangle.Height + 2), Color.FromArgb(255, 242, 201), Color.FromArgb(255, 210, 148), Drawing2D.LinearGradientMode.Vertical);
					else
						gradBr = new Drawing2D.LinearGradientBrush(new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y - 1, this.DisplayRectangle.Width, this.DisplayRectangle.Height + 2), Color.FromArgb(254, 146, 79), Color.FromArgb(255, 210, 141), Drawing2D.LinearGradientMode.Vertical);

					e.Graphics.FillRectangle(gradBr, this.DisplayRectangle);
					if(gradBr != null)
						gradBr.Dispose();

					Pen pen = new Pen(Color.FromArgb(0, 0, 128));
					// DrawRectangle outlines include the right and bottom edge, so width and
					// height are cut by 1 to keep the navy border inside the control.
					e.Graphics.DrawRectangle(pen, new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height - 1));
					if(pen != null)
						pen.Dispose();
				}
				else
				{
					// ButtonUp without hover draws the parent's own background so the button
					// blends in; if neither parent view below is set, the flat grey base stays.
					if(this.State == CommandBarButtonStates.ButtonUp)
					{
						if (this.ParentCommandBarView != null)
						{
							// Maps the bar's CommandBarRectangle origin into this control's
							// coordinates, so the gradient bands line up with the bar behind the
							// button wherever it sits.
							Point p = this.PointToClient(ParentCommandBarView.PointToScreen(new Point(this.ParentCommandBarView.CommandBarRectangle.X, this.ParentCommandBarView.CommandBarRectangle.Y)));
							Rectangle pr = new Rectangle(p.X, p.Y, this.ParentCommandBarView.CommandBarRectangle.Width, this.ParentCommandBarView.CommandBarRectangle.Height);
							// Top band is half the bar height plus 1 (integer division first), and
							// the lower band starts 1 pixel into it. Example: bar height 26 gives
							// a 14-pixel top band at bar top + 1 and a 12-pixel band at bar top +
							// 13.
							Rectangle rect1 = new Rectangle(this.DisplayRectangle.X, pr.Y + 1, this.DisplayRectangle.Width, Convert.ToInt32(pr.Height / 2) + 1 );
							Rectangle rect2 = new Rectangle(this.DisplayRectangle.X, pr.Y + rect1.Height - 1, this.DisplayRectangle.Width, pr.Height - rect1.Height );
							Drawing2D.LinearGradientBrush gb1 = new Drawing2D.LinearGradientBrush(new Rectangle(rect1.X, rect1.Y - 1, rect1.Width, rect1.Height + 2), Color.FromArgb(221, 236, 254), Color.FromArgb(202, 222, 248), Drawing2D.LinearGradientMode.Vertical);
							Drawing2D.LinearGradientBrush gb2 = new Drawing2D.LinearGradientBrush(new Rectangle(rect2.X, rect2.Y - 1, rect2.Width, rect2.Height + 2), Color.FromArgb(202, 222, 248), Color.FromArgb(100, 148, 219), Drawing2D.LinearGradientMode.Vertical);
							e.Graphics.FillRectangle(gb1, rect1);
							e.Graphics.FillRectangle(gb2, rect2);
							if(gb1 != null)
								gb1.Dispose();
							if(gb2 != null)
								gb2.Dispose();
						}
						else if (this.ParentMainMenuView != null)
						{
							// Same mapping for a main menu: the brush spans the whole menu in
							// local coordinates, so this button shows the slice of the horizontal
							// gradient at its position.
							Point p = this.PointToClient(ParentMainMenuView.PointToScreen(new Point(this.ParentMainMenuView.DisplayRectangle.X, this.ParentMainMenuView.DisplayRectangle.Y)));
							Drawing2D.LinearGradientBrush gb = new Drawing2D.LinearGradientBrush(new Rectangle(p.X, p.Y , this.ParentMainMenuView.DisplayRectangle.Width, this.ParentMainMenuView.DisplayRectangle.Height), Color.FromArgb(158, 190, 245), Color.FromArgb(195, 218, 249), Drawing2D.LinearGradientMode.Horizontal);
							e.Graphics.FillRectangle(gb, this.DisplayRectangle);
							if(gb != null)
								gb.Dispose();
						}
					}
					else
					{
						// Down or mixed without hover: an orange gradient with the same padding
						// trick, plus the navy border.
						Drawing2D.LinearGradientBrush gb1 = new Drawing2D.LinearGradientBrush(new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y - 1, this.DisplayRectangle.Width, this.DisplayRectangle.Height + 2), Color.FromArgb(255, 210, 141), Color.FromArgb(254, 146, 79), Drawing2D.LinearGradientMode.Vertical);
						e.Graphics.FillRectangle(gb1, this.DisplayRectangle);
						if(gb1 != null)
							gb1.Dispose();

						Pen pen = new Pen(Color.FromArgb(0, 0, 128));
						e.Graphics.DrawRectangle(pen, new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height - 1));
						if(pen != null)
							pen.Dispose();
					}
				}
            }
            else //IsPopup
            {
                // Popup row, hovered and enabled: a flat highlight across the whole row with a
                // navy border.
                if (this.IsMouseOver && this.EnabledState)
                {
                    sb = new SolidBrush(Color.FromArgb(255, 238, 194));
                    e.Graphics.FillRectangle(sb, this.DisplayRectangle);
                    if (sb != null)
                        sb.Dispose();

                    Pen pen = new Pen(Color.FromArgb(0, 0, 128));
                    e.Graphics.DrawRectangle(pen, new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height - 1));
                    if (pen != null)
                        pen.Dispose();
                }
                else
                {
                    // Otherwise only the 23-scaled left gutter is painted, in two horizontal
                    // gradient halves. Example: with width 23 the first half is 23 / 2 + 1 = 12
                    // wide and the second 11.
                    Rectangle fr = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, GetSizeFromDpiInt(23), this.DisplayRectangle.Height);
                    Rectangle r1f = new Rectangle(fr.X, fr.Y, Convert.ToInt32(fr.Width / 2) + 1, fr.Height);
                    Rectangle r2f = new Rectangle(r1f.Right, fr.Y, fr.Width - r1f.Width, fr.Height);
                    // The brush rectangles are 1 pixel wider on each side so the edge columns stay
                    // inside the gradient.
                    Drawing2D.LinearGradientBrush gb1f = new Drawing2D.LinearGradientBrush(new Rectangle(r1f.X - 1, r1f.Y, r1f.Width + 2, r1f.Height), Color.FromArgb(221, 236, 254), Color.FromArgb(202, 222, 248), Drawing2D.LinearGradientMode.Horizontal);
                    Drawing2D.LinearGradientBrush gb2f = new Drawing2D.LinearGradientBrush(new Rectangle(r2f.X - 1, r2f.Y, r2f.Width + 2, r2f.Height), Color.FromArgb(202, 222, 248), Color.FromArgb(100, 148, 219), Drawing2D.LinearGradientMode.Horizontal);
                    e.Graphics.FillRectangle(gb1f, r1f);
                    e.Graphics.FillRectangle(gb2f, r2f);
                    if (gb1f != null)
                        gb1f.Dispose();
                    if (gb2f != null)
                        gb2f.Dispose();
                }
            }
            // The disabled text color comes from BstgService.NotEnabledColor; enabled text is
            // black.
            SolidBrush txtBrush = null; ;
			if (!this.EnabledState)
				txtBrush = new SolidBrush(BstgService.NotEnabledColor);
			else
				txtBrush = new SolidBrush(Color.Black);

            // Text is drawn without antialiasing, snapped to the pixel grid.
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            if (!IsPopup())
            {
                // ButtonCaption draws the caption centered in the whole button through the default
                // CurrFormat.
                if (this.Style == CommandBarButtonStyles.ButtonCaption)
                {
                
                    e.Graphics.DrawString(this.Caption, this.ControlFont, txtBrush, this.DisplayRectangle, CurrFormat);
                }
                else if (this.Style == CommandBarButtonStyles.ButtonIcon || this.Style == CommandBarButtonStyles.None)
                {
                    // Without an image these styles draw nothing beyond the background; a disabled
                    // button draws a grayscale copy of its icon.
                    if (this.image != null)
                    {
                        Rectangle imageRect = new Rectangle(this.DisplayRectangle.X + Convert.ToInt32((this.DisplayRectangle.Width - ImageSize) / 2), this.DisplayRectangle.Y + Convert.ToInt32((this.DisplayRectangle.Height - ImageSize) / 2), ImageSize, ImageSize);
                        if (this.EnabledState)
                            e.Graphics.DrawImage(this.image, imageRect);
                        else
                            e.Graphics.DrawImage(BstgService.ConvertToGrayscale(this.image), imageRect);
                    }
                }
                else if (this.Style == CommandBarButtonStyles.ButtonIconAndCaption)
                {
                    // Icon and text are measured as one block of width text + 1 + ImageSize,
                    // centered horizontally with a 4-pixel shift right and centered vertically on
                    // the icon height.
                    SizeF realStrSize = BstgService.GetStringSizeByHeight(e.Graphics, this.Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), this.CurrFormat);
                    int realW = Convert.ToInt32(realStrSize.Width) + 1 + ImageSize;
                    Rectangle realRect = new Rectangle(this.DisplayRectangle.X + Convert.ToInt32((this.DisplayRectangle.Width - realW) / 2) + 4, this.DisplayRectangle.Y + Convert.ToInt32((this.DisplayRectangle.Height - ImageSize) / 2), realW, ImageSize);

                    Rectangle imageRect = new Rectangle(realRect.X, realRect.Y, ImageSize, ImageSize);
                    if (image != null)
                    {
                        if (this.EnabledState)
                            e.Graphics.DrawImage(image, imageRect);
                        else
                            e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), imageRect);
                    }

                    // Text must start right after the icon, so alignment is Near only for this
                    // draw and goes back to Center, as measuring and the other branches rely on
                    // Center.
                    CurrFormat.Alignment = StringAlignment.Near;

                    Rectangle textRect = new Rectangle(imageRect.Right + this.CaptionLeftInterspace, realRect.Y, realRect.Width - imageRect.Width, realRect.Height);
                    e.Graphics.DrawString(this.Caption, this.ControlFont, txtBrush, textRect, CurrFormat);

                    CurrFormat.Alignment = StringAlignment.Center;
                }
                else if (this.Style == CommandBarButtonStyles.ButtonIconAndWrapCaption)
                {
                    // Like the branch above, but the caption may wrap, so the block height is the
                    // larger of the icon and the text, and the icon is centered vertically inside
                    // it.
                    SizeF realStrSize = BstgService.GetStringSizeByHeight(e.Graphics, this.Caption, this.ControlFont, this.OneLineHeight * 1000, this.CurrFormat);
                    int realW = Convert.ToInt32(realStrSize.Width) + 2 + ImageSize;
                    int realH = ImageSize;
                    realH = Math.Max(realH, Convert.ToInt32(realStrSize.Height) + 1);
                    Rectangle realRect = new Rectangle(this.DisplayRectangle.X + Convert.ToInt32((this.DisplayRectangle.Width - realW) / 2) + 4, this.DisplayRectangle.Y + Convert.ToInt32((this.DisplayRectangle.Height - realH) / 2), realW, realH);

                    Rectangle imageRect = new Rectangle(realRect.X, realRect.Y + Convert.ToInt32((realRect.Height - ImageSize) / 2), ImageSize, ImageSize);
                    if (image != null)
                    {
                        if (this.EnabledState)
                            e.Graphics.DrawImage(image, imageRect);
                        else
                            e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), imageRect);
                    }

                    CurrFormat.Alignment = StringAlignment.Near;

                    Rectangle textRect = new Rectangle(imageRect.Right + this.CaptionLeftInterspace, realRect.Y, realRect.Width - imageRect.Width, realRect.Height);
                    e.Graphics.DrawString(this.Caption, this.ControlFont, txtBrush, textRect, CurrFormat);

                    CurrFormat.Alignment = StringAlignment.Center;
                }
                else if (this.Style == CommandBarButtonStyles.ButtonIconAndCaptionBelow)
                {
                    // Icon centered on top and caption below; the block spans the full button
                    // width and is centered vertically on text + 1 + icon height.
                    SizeF realStrSize = BstgService.GetStringSizeByHeight(e.Graphics, this.Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), this.CurrFormat);
                    int realW = Convert.ToInt32(realStrSize.Width) + 1;
                    realW = Math.Max(realW, ImageSize);
                    int realH = Convert.ToInt32(realStrSize.Height) + 1 + ImageSize;
                    Rectangle realRect = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y + Convert.ToInt32((this.DisplayRectangle.Height - realH) / 2), this.DisplayRectangle.Width, realH);

                    Rectangle imageRect = new Rectangle(realRect.X + Convert.ToInt32((realRect.Width - ImageSize) / 2), realRect.Y + 1, ImageSize, ImageSize);
                    if (image != null)
                    {
                        if (this.EnabledState)
                            e.Graphics.DrawImage(image, imageRect);
                        else
                            e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), imageRect);
                    }

                    // The text area starts 1 pixel under the icon and fills the rest of the block,
                    // drawn with the centered CurrFormat.
                    Rectangle textRect = new Rectangle(realRect.X + this.CaptionLeftInterspace, imageRect.Bottom + 1, realRect.Width, realRect.Height - imageRect.Height - 1);
                    e.Graphics.DrawString(this.Caption, this.ControlFont, txtBrush, textRect, CurrFormat);
                }
                else if (this.Style == CommandBarButtonStyles.ButtonWrapCaption)
                {
                 // Wrapping caption with no icon: drawn centered in the full button, where the
                 // height from SetControlMinimumSize leaves room for every line.
                 e.Graphics.DrawString(this.Caption, this.ControlFont, txtBrush, this.DisplayRectangle, CurrFormat);
                }
                else if (this.Style == CommandBarButtonStyles.ButtonIconAndWrapCaptionBelow)
                {
                    // Like the caption-below branch, but the block is only as wide as the wider of
                    // the wrapped text + 2 and the icon, and is centered both ways.
                    SizeF realStrSize = BstgService.GetStringSizeByHeight(e.Graphics, this.Caption, this.ControlFont, this.OneLineHeight * 1000, this.CurrFormat);
                    int realW = Convert.ToInt32(realStrSize.Width) + 2;
                    realW = Math.Max(realW, ImageSize);
                    int realH = Convert.ToInt32(realStrSize.Height) + 1 + ImageSize;
                    Rectangle realRect = new Rectangle(this.DisplayRectangle.X + Convert.ToInt32((this.DisplayRectangle.Width - realW) / 2), this.DisplayRectangle.Y + Convert.ToInt32((this.DisplayRectangle.Height - realH) / 2), realW, realH);

                    Rectangle imageRect = new Rectangle(realRect.X + Convert.ToInt32((realRect.Width - ImageSize) / 2), realRect.Y + 1, ImageSize, ImageSize);
                    if (image != null)
                    {
                        if (this.EnabledState)
                            e.Graphics.DrawImage(image, imageRect);
                        else
                            e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), imageRect);
                    }

                    Rectangle textRect = new Rectangle(realRect.X + this.CaptionLeftInterspace, imageRect.Bottom + 1, realRect.Width, realRect.Height - imageRect.Height - 1);
                    e.Graphics.DrawString(this.Caption, this.ControlFont, txtBrush, textRect, CurrFormat);
                }
                
            }
            else // is popup
            {
                // Popup rows keep a 23-scaled gutter on the left for the icon or check mark; the
                // caption starts after it plus the caption gap and 5 pixels.
                int imageRectW = GetSizeFromDpiInt(23);
                
                // Menu captions are left-aligned; Center is restored right after drawing.
                CurrFormat.Alignment = StringAlignment.Near;
                
                Rectangle captionRect = new Rectangle();
                captionRect.X = this.DisplayRectangle.X + imageRectW + this.CaptionLeftInterspace + 5;
                captionRect.Width = this.DisplayRectangle.Width - imageRectW;
                captionRect.Y = this.DisplayRectangle.Y;
                captionRect.Height = this.DisplayRectangle.Height;

                e.Graphics.DrawString(this.Caption, this.ControlFont, txtBrush, captionRect, CurrFormat);
                
                CurrFormat.Alignment = StringAlignment.Center;

                // Down and mixed rows show a 20-scaled square centered in the gutter as a checked
                // marker, darker while hovered.
                if (this.State == CommandBarButtonStates.ButtonDown || this.State == CommandBarButtonStates.ButtonMixed)
                {
                    Rectangle imageRect1 = new Rectangle(this.DisplayRectangle.X + (imageRectW - GetSizeFromDpiInt(20)) / 2, this.DisplayRectangle.Y + GetSizeFromDpiInt(1), GetSizeFromDpiInt(20), GetSizeFromDpiInt(20));

                    if (this.IsMouseOver)
                        sb = new SolidBrush(Color.FromArgb(254, 128, 62));
                    else
                        sb = new SolidBrush(Color.FromArgb(255, 192, 111));

                    e.Graphics.FillRectangle(sb, imageRect1);
                    if (sb != null)
                        sb.Dispose();

                    Pen pen = new Pen(Color.FromArgb(0, 0, 128));
                    e.Graphics.DrawRectangle(pen, new Rectangle(imageRect1.X, imageRect1.Y, imageRect1.Width - 1, imageRect1.Height - 1));
                    if (pen != null)
                        pen.Dispose();
                } 

                Rectangle imageRect;

                // The icon is centered across the gutter and placed 3 scaled pixels below the row
                // top.
                imageRect = new Rectangle(this.DisplayRectangle.X + (imageRectW - ImageSize) / 2, this.DisplayRectangle.Y + GetSizeFromDpiInt(3), ImageSize, ImageSize);

                bool imageDrawn = false;
                if (this.image != null)
                {
                    // Only styles that include an icon show the image in a popup; ButtonCaption
                    // and ButtonWrapCaption never draw it here.
                    if (this.Style == CommandBarButtonStyles.None ||
                        this.Style == CommandBarButtonStyles.ButtonIcon ||
                        this.Style == CommandBarButtonStyles.ButtonIconAndCaption ||
                        this.Style == CommandBarButtonStyles.ButtonIconAndCaptionBelow ||
                        this.Style == CommandBarButtonStyles.ButtonIconAndWrapCaption ||
                        this.Style == CommandBarButtonStyles.ButtonIconAndWrapCaptionBelow)
                    {
                        if (this.EnabledState)
                            e.Graphics.DrawImage(this.image, imageRect);
                        else
                            e.Graphics.DrawImage(BstgService.ConvertToGrayscale(this.image), imageRect);
                        imageDrawn = true;
                    }
                }
                // A checked row with no drawn icon shows a check mark loaded from an embedded
                // resource, with magenta made transparent.
                if (!imageDrawn && (this.State == CommandBarButtonStates.ButtonDown || this.State == CommandBarButtonStates.ButtonMixed))
                {
                    Bitmap bm = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.CommandBar.check.bmp"));
                    bm.MakeTransparent(Color.Magenta);

                    // The bitmap's pixel size is DPI-scaled and centered inside the icon
                    // rectangle.
                    Rectangle imageRect1 = new Rectangle(imageRect.X + Convert.ToInt32((imageRect.Width - GetSizeFromDpiInt(bm.Width)) / 2), imageRect.Y + Convert.ToInt32((imageRect.Height - GetSizeFromDpiInt(bm.Height)) / 2), GetSizeFromDpiInt(bm.Width), GetSizeFromDpiInt(bm.Height));
                    if (this.EnabledState)
                        e.Graphics.DrawImage(bm, imageRect1);
                    else
                        e.Graphics.DrawImage(BstgService.ConvertToGrayscale(bm), imageRect1);
                    // The check bitmap is loaded on every such paint and released right after
                    // drawing.
                    if (bm != null)
                        bm.Dispose();
                }
            }
			txtBrush.Dispose();
			// Base painting runs last, so Paint event handlers draw on top of everything above.
			base.OnPaint(e);
		}
	}

	#endregion

	#region CommandBarEmpty

	/// <summary>
	/// Empty placeholder for a CommandBarView: it takes up 1x1, has no hover repaint, enabled state
	/// or expanding, and draws nothing.
	/// </summary>
	public class CommandBarEmpty : BstgControl
	{
		public CommandBarEmpty(CommandBarView ParentView)
		{
			this.ParentCommandBarView = ParentView;

			// The constructor uses a DPI-scaled 1x1, while SetControlMinimumSize below sets a
			// fixed 1x1.
			this.MinimumSize = new Size(GetSizeFromDpiInt(1), GetSizeFromDpiInt(1));
			this.HelperTextAllowed = false;
			IsMouseOverInvalidate = false;
			this.EnabledStateAllowed = false;
			this.ExpandAllowed = false;
        }

		internal override void SetControlMinimumSize()
		{
			this.MinimumSize = new Size(1, 1);
		}

		/// <summary>
		/// Size always equals MinimumSize; the parent's MinimumChildControlsWidth is not applied
		/// here.
		/// </summary>
		internal override void SetControlSize()
		{
			this.Size = this.MinimumSize;
		}

		/// <summary>
		/// Draws nothing and does not call base.OnPaint, so Paint event handlers on this control
		/// are not raised.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
        {
        }
	}
	#endregion
}
