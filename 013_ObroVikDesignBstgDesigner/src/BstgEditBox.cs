/*
 * Draws a labelled edit box: the caption sits on the left, and a bordered white box to its right
 * shows Text. The border caps are embedded bitmaps in a normal or mouse-over variant. OnPaint
 * rebuilds EditBoxRectangle on every paint, and OnMouseMove hit-tests against that rectangle, so
 * hover tracking depends on a paint having already happened. The hover flag repaints only when its
 * value changes. Changing SizeString recomputes MinimumSize, while changing Text only repaints.
 * SetControlSize later turns MinimumSize into an actual size according to Expand and the parent's
 * layout.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    public class BstgEditBox : BstgControl
    {
        #region Fields
        private string sizeString = "";
        /// <summary>
        /// Holds the edit box area in client coordinates, as of the last paint. It is empty until
        /// the first OnPaint, so no hover is detected before then.
        /// </summary>
        private Rectangle EditBoxRectangle;
        private bool isMouseOverEditBox;
        private string text = "";
        #endregion Fields
        
        #region Properties
        private bool IsMouseOverEditBox
        {
            get
            {
                return this.isMouseOverEditBox;
            }
            set
            {
                // While the control is disabled, hover changes are ignored, so the border look
                // does not change on mouse movement.
                if (!EnabledState) return;
                // Repaints only on a real change, so mouse moves that stay inside or outside the
                // box do not invalidate again and again.
                if (value != this.isMouseOverEditBox)
                {
                    this.isMouseOverEditBox = value;
                    this.Invalidate();
                }
            }
        }        

        public override string Text
        {
            get
            {
                return text;
            }
            set
            {
                // The same value returns early to skip a needless repaint. Text plays no part in
                // the size calculation, so the only follow-up is Invalidate.
                if (this.text == value)
                    return;

                this.text = value;
                this.Invalidate();
            }
        }
        
        public string SizeString
        {
            get
            {
                return this.sizeString;
            }
            set
            {
                // Recomputes MinimumSize immediately, which needs a Graphics from the control. The
                // control's actual Size is only updated when SetControlSize runs.
                if (value == this.sizeString) return;
                this.sizeString = value;
                SetControlMinimumSize();
            }
        }	
        #endregion Properties

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ParentView"></param>
        public BstgEditBox(BstgView ParentView)
        {
            ParentBstgView = ParentView;
            // Provisional height only; SetControlMinimumSize sets the width once it has measured
            // the caption.
            MinimumSize = new Size(0, GetSizeFromDpiInt(25));
            // The field already holds "", so the setter returns early and no measurement is done
            // here.
            this.SizeString = "";

            ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(9));

            // Near alignment with centred lines and NoWrap keeps the caption and Text
            // left-aligned, on one line, and vertically centred.
            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Near;
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Trimming = StringTrimming.None;
            CurrFormat.FormatFlags = StringFormatFlags.NoWrap;
            
            EnabledStateAllowed = true;
            ExpandAllowed = true;
            Expand = ExpandEnum.Neither;
        }

        #region Set Control Size
        /// <summary>
        /// Set minimum size of the control
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            // Fixed minimum box width, scaled for the current DPI.
            int editBoxMinimumWidth = GetSizeFromDpiInt(140);
            // Calculate the whole control width
            Graphics grfx = this.CreateGraphics();
            SizeF captionSize = grfx.MeasureString(Caption, ControlFont);
            SizeF sizeStringSize;
            sizeStringSize = new SizeF();
            // A null SizeString adds zero width.
            if (SizeString != null)
            {
                sizeStringSize = grfx.MeasureString(SizeString, this.ControlFont);
            }
            grfx.Dispose();

            // The width is the caption width plus the larger of the fixed box width and the
            // SizeString width, plus 1. For example, at 100% scale a 60 px caption gives 201; if
            // SizeString measures 180 px, the next line gives 241 and Max keeps 241.
            int minControlWidth = Convert.ToInt32(captionSize.Width) + editBoxMinimumWidth + 1;
            minControlWidth = Math.Max(minControlWidth, Convert.ToInt32(captionSize.Width) + Convert.ToInt32(sizeStringSize.Width) + 1);

            MinimumSize = new Size(minControlWidth, GetSizeFromDpiInt(25));
        }

        /// <summary>
        /// Set size of the control
        /// </summary>
        internal override void SetControlSize()
        {
            // Only Both or Horizontal stretch the control. The height is always
            // MinimumSize.Height, and no parent means the minimum size is used.
            if (Expand == ExpandEnum.Both || Expand == ExpandEnum.Horizontal)
            {
                if (this.Parent != null)
                {
                    // Inside a horizontally laid-out container the box keeps its minimum size, so
                    // siblings placed side by side keep their widths.
                    if (this.Parent != null && this.Parent is BstgLayoutContainer && (this.Parent as BstgLayoutContainer).ChildrenLayout == ChildrenLayoutEnum.Horizontal)
                    {
                        this.Size = MinimumSize;
                        return;
                    }
                    else
                        if (this.Parent != null && (this.Parent is BstgGroupBox || this.Parent is BstgLayoutContainer) &&
                            (this.Parent as BstgControl).Expand != ExpandEnum.Both && (this.Parent as BstgControl).Expand != ExpandEnum.Horizontal)
                            this.Size = new Size(Math.Max(MinimumSize.Width, this.Parent.Width - this.Location.X - 3), MinimumSize.Height);
                        else
                            this.Size = new Size((this.Parent as BstgControl).MinimumChildControlsWidth - 2, MinimumSize.Height);
                }
                else                
                    this.Size = MinimumSize;
            }
            else
                this.Size = MinimumSize;
        }
        
        #endregion Set Control Size

        /// <summary>
        /// Control is painting here
        /// </summary>
        /// <param name="e">Event receiver</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Fills the whole control first, so the caption and the area around the box sit on the
            // background colour.
            SolidBrush BackgroundBrush = new SolidBrush(GetBackgroundColor());
            Pen BorderLinePen = null;

            e.Graphics.FillRectangle(BackgroundBrush, this.DisplayRectangle);
            // The brush is reused as the text colour for the caption here and for Text further
            // down.
            if (this.EnabledState)
                BackgroundBrush = new SolidBrush(Color.Black);
            else
                BackgroundBrush = new SolidBrush(BstgService.NotEnabledColor);
            e.Graphics.DrawString(Caption, this.ControlFont, BackgroundBrush, this.DisplayRectangle, CurrFormat);

            SizeF CaptionSize = e.Graphics.MeasureString(Caption, this.ControlFont);
            // The box begins 9 px after the measured caption width. For example, a 60.4 px caption
            // gives Convert.ToInt32(68.4) = 68, plus 1, which is 69.
            int EditBoxStartsAt = Convert.ToInt32(CaptionSize.Width + 8) + 1;
            // The box runs from y = 2 to the right edge, with a DPI-scaled height of 22. It is
            // kept in a field for OnMouseMove.
            this.EditBoxRectangle = new Rectangle(EditBoxStartsAt, 2, this.DisplayRectangle.Width - EditBoxStartsAt, GetSizeFromDpiInt(22));

            Color gradUpperColor;
            Color BorderColor;
            string resName = "ObroVik.Design.resources.BstgEditBox.LeftBorder";
            string resName2 = "ObroVik.Design.resources.BstgEditBox.RightBorder";

            // The hover state chooses the line colours and the "-mouseover" or "-normal" suffix of
            // both bitmap resource names.
            if (this.IsMouseOverEditBox)
            {
                BorderColor = Color.FromArgb(207, 175, 90);
                gradUpperColor = Color.FromArgb(239, 218, 113);
                resName += "-mouseover.bmp";
                resName2 += "-mouseover.bmp";
            }
            else
            {
                BorderColor = Color.FromArgb(171, 175, 178);
                gradUpperColor = Color.FromArgb(225, 230, 236);
                resName += "-normal.bmp";
                resName2 += "-normal.bmp";
            }
            Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            // The name must match an embedded resource; otherwise the stream is null and building
            // the Bitmap fails.
            Stream ImageStream = asm.GetManifestResourceStream(resName);
            Bitmap LeftBorderImage = new Bitmap(ImageStream);
                        
            ImageStream = asm.GetManifestResourceStream(resName2);
            Bitmap RightBorderImage = new Bitmap(ImageStream);

            // Magenta pixels become transparent, so the background shows through around the
            // rounded caps.
            LeftBorderImage.MakeTransparent(Color.Magenta);
            RightBorderImage.MakeTransparent(Color.Magenta);

            // The two caps are 3 px wide at the box's left and right edges, stretched to the box
            // height.
            Rectangle LeftBorderRectangle = new Rectangle(EditBoxRectangle.Left, EditBoxRectangle.Top, 3, EditBoxRectangle.Height);
            e.Graphics.DrawImage(LeftBorderImage, LeftBorderRectangle);

            Rectangle RightBorderRectangle = new Rectangle(EditBoxRectangle.Right - 3, EditBoxRectangle.Top, 3, EditBoxRectangle.Height);
            e.Graphics.DrawImage(RightBorderImage, RightBorderRectangle);

            Rectangle TopBorderRectangle = new Rectangle(LeftBorderRectangle.Right, EditBoxRectangle.Top, EditBoxRectangle.Width - 6, EditBoxRectangle.Height);

            BorderLinePen = new Pen(BorderColor);
            // The top line is drawn in BorderColor and the bottom line in gradUpperColor, each
            // spanning the gap between the caps.
            e.Graphics.DrawLine(BorderLinePen, LeftBorderRectangle.Right, LeftBorderRectangle.Top, RightBorderRectangle.Left, RightBorderRectangle.Top);
            BorderLinePen = new Pen(gradUpperColor);
            e.Graphics.DrawLine(BorderLinePen, LeftBorderRectangle.Right, LeftBorderRectangle.Bottom - 1, RightBorderRectangle.Left, RightBorderRectangle.Bottom - 1);

            // The white fill is inset 3 px on each side and covers Top+1 through Bottom-2, so it
            // leaves both lines intact.
            Rectangle InnerRectangle = new Rectangle(EditBoxRectangle.Left + 3, EditBoxRectangle.Top + 1, EditBoxRectangle.Width - 6, EditBoxRectangle.Height - 2);
            SolidBrush Brush = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(Brush, InnerRectangle);
            Brush.Dispose();
            
            LeftBorderImage.Dispose();
            RightBorderImage.Dispose();
            if (this.Text != null)
            {
                // Text is inset 5 px on each side and uses the same brush and format as the
                // caption.
                Rectangle TheStringRectangle = new Rectangle(EditBoxRectangle.Left + 5, EditBoxRectangle.Top, EditBoxRectangle.Width - 10, EditBoxRectangle.Height);
                e.Graphics.DrawString(this.Text, this.ControlFont, BackgroundBrush, TheStringRectangle, CurrFormat);
            }
           
            if (ImageStream!=null)
                ImageStream.Dispose();

            if (BackgroundBrush != null)
                BackgroundBrush.Dispose();

            if (BorderLinePen != null)
                BorderLinePen.Dispose();
            
            base.OnPaint(e);
        }

        /// <summary>
        /// Tracks whether the mouse is over the edit box
        /// </summary>
        /// <param name="e">Event receiver</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Hit-tests against the rectangle from the last paint.
            if (EditBoxRectangle.Contains(e.Location))
                IsMouseOverEditBox = true;
            else
                IsMouseOverEditBox = false;
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Clears the edit box hover state when the mouse leaves the control
        /// </summary>
        /// <param name="e">Event receiver</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            // Leaving the control can skip the last in-box move, so the hover flag is cleared here
            // as well.
            IsMouseOverEditBox = false;
            base.OnMouseLeave(e);
        }
    }
}
