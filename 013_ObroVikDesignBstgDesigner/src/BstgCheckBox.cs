/*
 * Draws a designer check box: a 13-by-13 bitmap from the embedded resources, chosen by hover,
 * checked and enabled state, followed by the caption on one vertically centred line. The
 * constructor sets DPI-scaled defaults and the feature flags. SetControlMinimumSize measures the
 * caption to get the width, and SetControlSize then pins the control to that minimum. Because of
 * this, the caption and font have to be in place before sizing runs.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Text;

namespace ObroVik.Design.BstgDesigner
{
    public class BstgCheckBox : BstgControl
    {
        public BstgCheckBox(BstgView ParentView)
        {
            ParentBstgView = ParentView;

            // set control default for: MinimumSize, Font
            MinimumSize = new Size(0, GetSizeFromDpiInt(25f));

            ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(9f));

            // The caption is left-aligned, vertically centred and never wrapped, so a caption
            // longer than the control is clipped on one line instead of growing downward.
            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Near;
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Trimming = StringTrimming.None;
            CurrFormat.FormatFlags = StringFormatFlags.NoWrap;

            // These are the feature switches for this control type: no helper text, a checked
            // state, a repaint on hover, expansion allowed and an enabled state.
            HelperTextAllowed = false;
            CheckedStateAllowed = true;
            IsMouseOverInvalidate = true;
            ExpandAllowed = true;
            EnabledStateAllowed = true;


            // set control defaults for Expand
            Expand = ExpandEnum.Neither;
        }
        internal override void SetControlMinimumSize()
        {
            Graphics gr = this.CreateGraphics();
            
            // Width is the rounded caption width plus the scaled 26 units for the box and gap,
            // plus one more pixel. For example, a caption measuring 80.4 rounds to 80, and where
            // the scaled 26 stays 26 the minimum is 80 + 26 + 1 = 107.
            int padding = GetSizeFromDpiInt(26f);
            SizeF sz = gr.MeasureString(Caption, ControlFont);
            MinimumSize = new Size(Convert.ToInt32(sz.Width) + padding + 1, GetSizeFromDpiInt(25f));
            gr.Dispose();
        }
        internal override void SetControlSize()
        {
            // The check box never grows past its measured minimum, so a change to caption or font
            // needs SetControlMinimumSize to run first.
            Size = MinimumSize;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush brushForRectangle = new SolidBrush(GetBackgroundColor());
            Pen penForRectangle = null;
            System.Drawing.Drawing2D.LinearGradientBrush gradientBrushForRectangle = null;

            e.Graphics.FillRectangle(brushForRectangle, DisplayRectangle);

            // The box is centred vertically with integer division: a height of 25 and a 13-pixel
            // box give a top of (25 - 13) / 2 = 6.
            Rectangle checkBoxImageRect = new Rectangle(0, Convert.ToInt32((this.Height - GetSizeFromDpiInt(13f)) / 2), GetSizeFromDpiInt(13f), GetSizeFromDpiInt(13f));

            Rectangle helperTextRect = new Rectangle(this.Width - GetSizeFromDpiInt(11f), 7, GetSizeFromDpiInt(11f), GetSizeFromDpiInt(11f));

            // The resource name is built from state. Hover picks mouseover or normal, then
            // -checked is appended, and -enabled is appended for a disabled control. A hovered,
            // checked, disabled box therefore loads ...mouseover-checked-enabled.bmp. Every
            // combination needs a matching embedded bitmap, or GetManifestResourceStream returns
            // null and the Bitmap constructor receives it.
            string imageName = "";
            if (IsMouseOver)
            {
                imageName = "ObroVik.Design.resources.BstgCheckBox.mouseover";
            }
            else
            {
                imageName = "ObroVik.Design.resources.BstgCheckBox.normal";
            }
            if (Checked)
            {
                imageName += "-checked";
            }
            if (!EnabledState)
            {
                imageName += "-enabled";
            }
            imageName += ".bmp";

            Assembly asm = Assembly.GetExecutingAssembly();
            Stream imageStream = asm.GetManifestResourceStream(imageName);
            Bitmap checkBoxBitmap = new Bitmap(imageStream);

            imageStream = asm.GetManifestResourceStream("ObroVik.Design.resources.BstgCheckBox.I.bmp");
            Bitmap helperTextBitmap = new Bitmap(imageStream);
            helperTextBitmap.MakeTransparent(Color.Magenta);

            e.Graphics.DrawImage(checkBoxBitmap, checkBoxImageRect);
            checkBoxBitmap.Dispose();
            helperTextBitmap.Dispose();

            Rectangle textBounds = new Rectangle();
            // The caption starts at the scaled 17 units, just right of the 13-unit box. It spans
            // the full height so that CurrFormat's centre alignment lines it up with the box.
            int textLeft = GetSizeFromDpiInt(17f);
            textBounds = new Rectangle(textLeft, 0, DisplayRectangle.Width - GetSizeFromDpiInt(15f), DisplayRectangle.Height);
            // Text is black when the control is enabled and uses BstgService.NotEnabledColor when
            // disabled.
            if (EnabledState)
            {
                brushForRectangle = new SolidBrush(Color.Black);
            }
            else
            {
                brushForRectangle = new SolidBrush(BstgService.NotEnabledColor);
            }
            e.Graphics.DrawString(Caption, ControlFont, brushForRectangle, textBounds, CurrFormat);
            
            if (imageStream != null)
            {
                imageStream.Dispose();
            }
            if (brushForRectangle != null)
            {
                brushForRectangle.Dispose();
            }
            if (penForRectangle != null)
            {
                penForRectangle.Dispose();
            }
            if (gradientBrushForRectangle != null)
            {
                gradientBrushForRectangle.Dispose();
            }
            
            base.OnPaint(e);
        }
    }
}
