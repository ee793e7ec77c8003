/*
 * Draws a large caption button on a tab and shows or hides the dropdown panel it owns when
 * clicked. The dropdown is created in the constructor and disposed with this control. While open,
 * the button is recorded in the view's LatestOpenedMenu, and OpenMenu closes whatever menu was
 * recorded there first. Sizing takes two steps: SetControlMinimumSize measures the caption over
 * two lines to get a minimum width, then SetControlSize stretches the button to the parent tab's
 * widest primary item. OnPaint picks the idle, hover or open look from IsMouseOver and the
 * dropdown's IsMenuShown, then draws the image, caption and a small arrow. A size change asks the
 * tab to recompute all primary item sizes, and the view's ResetActivated flag stops that from
 * recursing.
 */
namespace ObroVik.Design.BstgDesigner {
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Text;
    using System.Windows.Forms;
    using ObroVik.Design;

    public class BstgPrimaryMenu : BstgControl
    {
        /// <summary>
        /// Dropdown panel owned by this button. Dispose sets it to null, so ReOpenMenu, OpenMenu
        /// and CloseMenu check it before use.
        /// </summary>
        internal BstgPrimaryMenuItems ControlsList;

        /// <summary>
        /// The height is fixed at 82 DPI-scaled units and the minimum width starts at 0 until
        /// SetControlMinimumSize measures the caption. The dropdown's constructor reads this
        /// button's Width for its own minimum width, so it is created after the other settings.
        /// </summary>
        public BstgPrimaryMenu(BstgView ParentView) {

            ParentBstgView = ParentView;
            MinimumSize = new Size(0, GetSizeFromDpiInt(82));
            ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(9));

            // The same format is used to measure the caption in SetControlMinimumSize and to draw
            // it in OnPaint, so the measured and drawn wrapping agree.
            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Center;
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Trimming = StringTrimming.Word;

            IsMouseOverInvalidate = true;
            EnabledStateAllowed = true;
            ControlsList = new BstgPrimaryMenuItems(ParentView, this);
            
        }

        /// <summary>
        /// Registers BstgGroupPrimaryItem as the allowed drag-and-drop parent type for this button.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists() {
            DragAndDropParents.Add(typeof(BstgGroupPrimaryItem));
        }

        /// <summary>
        /// The dropdown is added to the view's Controls, not to this button's, so disposing this
        /// button does not dispose it automatically; it is disposed here explicitly.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(this.ControlsList != null) {
                this.ControlsList.Dispose();
                this.ControlsList = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Forwards to the dropdown, which resizes and moves itself to follow this button.
        /// </summary>
        internal override void ReOpenMenu() {
            if(this.ControlsList != null) {
                this.ControlsList.ReOpenMenu();
            }
        }

        /// <summary>
        /// Closes whichever menu the view has recorded as open, which may be this one, so only one
        /// top-level menu is registered at a time. Invalidate repaints this button, because OnPaint
        /// switches to the open-state colors when IsMenuShown is true.
        /// </summary>
        internal override void OpenMenu() {
            
            if(ParentBstgView.LatestOpenedMenu != null) {
                ParentBstgView.LatestOpenedMenu.CloseMenu();
                ParentBstgView.LatestOpenedMenu = null;
            }

            if(this.ControlsList != null) {
                this.ControlsList.ShowMenu();
                this.Invalidate();
                ParentBstgView.LatestOpenedMenu = this;
            }
        }

        /// <summary>
        /// LatestOpenedMenu is cleared even when the dropdown is null.
        /// </summary>
        internal override void CloseMenu() {
            if(this.ControlsList != null) {
                this.ControlsList.CloseMenu();
            }
            ParentBstgView.LatestOpenedMenu = null;
        }

        /// <summary>
        /// Opens the dropdown if it is hidden, then lets it open the nested submenus that lead to
        /// the view's SelectedControl.
        /// </summary>
        internal void OpenMenuToSelectedControl() {
            if(!this.ControlsList.IsMenuShown) {
                this.OpenMenu();
            }
            this.ControlsList.OpenMenuToSelectedControl();
        }

        /// <summary>
        /// Width is the caption's measured width inside a two-line-high box, plus 25, with a floor
        /// of 82 DPI units. At 96 DPI, a caption measuring 40 px gives max(65, 82) = 82, and one
        /// measuring 100 px gives 125. The height stays at 82 units.
        /// </summary>
        internal override void SetControlMinimumSize() {
            Graphics g = this.CreateGraphics();

            if(this.image != null) {
                Math.Min(GetSizeFromDpiInt(this.image.Width), GetSizeFromDpiInt(32));
            }
            
            int h = OneLineHeight * 2;
            SizeF sz =BstgService.GetStringSizeByHeight(g, Caption, ControlFont, h, CurrFormat);
            int w = Math.Max(Convert.ToInt32(sz.Width) + 25, GetSizeFromDpiInt(82));
            MinimumSize = new System.Drawing.Size(w, GetSizeFromDpiInt(82));
            g.Dispose();
        }

        /// <summary>
        /// Inside a tab, every primary item takes the tab's widest primary item width; otherwise
        /// the button uses its own minimum. ReOpenMenu then moves an open dropdown to match the new
        /// size.
        /// </summary>
        internal override void SetControlSize() {

            BstgTab tab = this.GetParentTab();
            if(tab != null) {
                this.Size = new Size(tab.GetMaximumPrimaryItemWidth(), this.MinimumSize.Height);
            } else {
                this.Size = this.MinimumSize;
            }
            
            this.ReOpenMenu();
            this.Invalidate();
        }

        /// <summary>
        /// ResetActivated is set around ReSetPrimaryItemsMinimumSize, so size changes caused by
        /// that call return here without starting another reset. The parent is then kept one pixel
        /// wider than this button.
        /// </summary>
        protected override void OnClientSizeChanged(EventArgs e) {
            base.OnClientSizeChanged(e);
            BstgTab currParentTab = this.GetParentTab();
            if(currParentTab != null && !this.ParentBstgView.ResetActivated) {
                this.ParentBstgView.ResetActivated = true;
                currParentTab.ReSetPrimaryItemsMinimumSize();
                this.ParentBstgView.ResetActivated = false;
            }
            if(this.Parent != null) {
                this.Parent.Width = this.Width + 1;
            }
        }


        /// <summary>
        /// Disabled buttons always use the plain look, even when hovered or open.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {

            SolidBrush myBrush = new SolidBrush(GetBackgroundColor());
            Pen myPen = null;
            LinearGradientBrush brush = null;

            Point[] pts;


            Color LightBorder = Color.White;
            Color DarkBorder = Color.White;
            Color LightBkgnd = Color.White;
            e.Graphics.FillRectangle(myBrush, this.DisplayRectangle);

            // One pixel down and five pixels shorter than the client area, leaving room below for
            // the two shadow lines drawn at Bottom-4 and Bottom-3.
            Rectangle newRect = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y + 1, this.DisplayRectangle.Width, this.DisplayRectangle.Height - 5);

            // высчитываем, выделяем ли мы
            if((!ControlsList.IsMenuShown && !IsMouseOver) || !this.EnabledState) {
                // Plain look, used when the menu is closed and the pointer is not over the button,
                // or when the button is disabled.
                LightBorder = Color.FromArgb(237, 239, 241);
                DarkBorder = Color.FromArgb(161, 162, 164);
                LightBkgnd = Color.FromArgb(222, 223, 224);
                // When disabled, the bottom border takes the background color and the fill below
                // is flat white.
                if(!this.EnabledState) {
                    DarkBorder = LightBkgnd;
                }

                if(!this.EnabledState) {
                    brush = new LinearGradientBrush(this.DisplayRectangle, Color.White, Color.White, LinearGradientMode.Vertical);
                } else {
                    brush = new LinearGradientBrush(this.DisplayRectangle, Color.White, LightBorder, LinearGradientMode.Vertical);
                }
                e.Graphics.FillRectangle(brush, newRect);

                myPen = new Pen(LightBkgnd, 1);
                // Top edge with two-pixel cut corners: from (X, Y+2) up to (X+2, Y), across to
                // (Right-3, Y), and down to (Right-1, Y+2).
                pts = new Point[] {new Point(newRect.X, newRect.Y+2),
                                            new Point(newRect.X + 2, newRect.Y),
                                            new Point(newRect.Right-3, newRect.Y),
                                            new Point(newRect.Right-1, newRect.Y+2)};
                e.Graphics.DrawLines(myPen, pts);

                myPen = new Pen(DarkBorder, 1);
                pts = new Point[] {new Point(newRect.Right-1, newRect.Bottom - 3),
                                            new Point(newRect.Right-3, newRect.Bottom - 1),
                                            new Point(newRect.X + 2, newRect.Bottom -1),
                                            new Point(newRect.X, newRect.Bottom-3) };
                e.Graphics.DrawLines(myPen, pts);

                // The side lines use a vertical gradient from LightBkgnd to DarkBorder, so each
                // end matches the top and bottom edge colors.
                brush = new LinearGradientBrush(newRect, LightBkgnd, DarkBorder, LinearGradientMode.Vertical);
                myPen = new Pen(brush, 1);
                pts = new Point[] {new Point(newRect.X, newRect.Y+2),
                                            new Point(newRect.X, newRect.Bottom-3) };
                e.Graphics.DrawLine(myPen, pts[0], pts[1]);
                pts = new Point[] {new Point(newRect.Right-1, newRect.Y+2),
                                            new Point(newRect.Right-1, newRect.Bottom-3) };
                e.Graphics.DrawLine(myPen, pts[0], pts[1]);
            } else {
                // Hover colors apply while the menu is closed; a second, darker set applies while
                // the dropdown is shown.
                if(!ControlsList.IsMenuShown) {
                    LightBorder = Color.FromArgb(254, 228, 134);
                    DarkBorder = Color.FromArgb(243, 207, 85);
                    LightBkgnd = Color.FromArgb(254, 247, 224);
                } else {
                    LightBorder = Color.FromArgb(255, 216, 107);
                    DarkBorder = Color.FromArgb(194, 138, 48);
                    LightBkgnd = Color.FromArgb(254, 247, 224);
                }

                e.Graphics.FillRectangle(myBrush, newRect);

                myBrush = new SolidBrush(LightBorder);
                Rectangle r = new Rectangle(newRect.X + 1, newRect.Y + 2, newRect.Width - 1, newRect.Height - 4);
                e.Graphics.FillRectangle(myBrush, r);

                // Height of the shaded bands at the top and bottom. With newRect 77 px high, 77 /
                // 3.5 gives 22.
                int len = Convert.ToInt32(newRect.Height / 3.5);

                // The brush rectangle is one pixel taller than the band it fills, so the filled
                // band lies inside a single gradient cycle.
                brush = new LinearGradientBrush(new Rectangle(newRect.Left, newRect.Bottom - len - 1, newRect.Width, len + 1), LightBorder, LightBkgnd, LinearGradientMode.Vertical);

                Rectangle newRect2 = new Rectangle(newRect.Left, newRect.Bottom - len, newRect.Width, len);
                e.Graphics.FillRectangle(brush, newRect2);

                brush = new LinearGradientBrush(new Rectangle(newRect.Left, newRect.Top, newRect.Width, len + 1), Color.FromArgb(254, 240, 185), LightBorder, LinearGradientMode.Vertical);
                newRect2 = new Rectangle(newRect.Left, newRect.Top, newRect.Width, len);
                e.Graphics.FillRectangle(brush, newRect2);


                // Closed outline with cut corners; the first point is repeated at the end to close
                // it.
                myPen = new Pen(DarkBorder, 1);
                pts = new Point[] {new Point(newRect.X+2, newRect.Y),
                                 new Point(newRect.Right-3, newRect.Y),
                                 new Point(newRect.Right-1, newRect.Y+2),
                                 new Point(newRect.Right-1, newRect.Bottom-3),
                                 new Point(newRect.Right-3, newRect.Bottom-1),
                                 new Point(newRect.X+2, newRect.Bottom-1),
                                 new Point(newRect.X, newRect.Bottom-3),
                                 new Point(newRect.X, newRect.Y + 2),
                                 new Point(newRect.X + 2, newRect.Y),};

                e.Graphics.DrawLines(myPen, pts);

                // The inner highlight line is drawn only for hover, not while the dropdown is
                // open.
                if(!ControlsList.IsMenuShown) {


                    myPen = new Pen(LightBkgnd);
                    pts = new Point[] {new Point(newRect.X+3, newRect.Y + 1),
                                new Point(newRect.Right-4, newRect.Y + 1),
                                new Point(newRect.Right-2, newRect.Y + 3),
                                new Point(newRect.Right-2, newRect.Bottom - 4),
                                new Point(newRect.Right-4, newRect.Bottom-2),
                                new Point(newRect.X+3, newRect.Bottom-2),
                                new Point(newRect.X+1, newRect.Bottom-4),
                                new Point(newRect.X+1, newRect.Y + 3),
                                new Point(newRect.X+3, newRect.Y + 1), };

                    e.Graphics.DrawLines(myPen, pts);
                }
            }


            // Two light shadow lines under newRect, drawn only when the button is enabled.
            if(this.EnabledState) {
                myBrush = new SolidBrush(Color.FromArgb(225, 226, 226));
                myPen = new Pen(myBrush, 1);
                pts = new Point[] {new Point(DisplayRectangle.X + 2, DisplayRectangle.Bottom - 4),
                                   new Point(DisplayRectangle.Right - 2, DisplayRectangle.Bottom-4) };
                e.Graphics.DrawLine(myPen, pts[0], pts[1]);

                myBrush = new SolidBrush(Color.FromArgb(243, 243, 244));
                myPen = new Pen(myBrush, 1);
                pts = new Point[] {new Point(DisplayRectangle.X + 3, DisplayRectangle.Bottom - 3),
                                   new Point(DisplayRectangle.Right - 3, DisplayRectangle.Bottom-3) };
                e.Graphics.DrawLine(myPen, pts[0], pts[1]);
            }

            // Stays empty when there is no image, so the text layout below takes the no-image
            // branch. The image is drawn as a square of min(image width, 32) DPI units, centered
            // horizontally at y = 9. For example, a 48 px image at 96 DPI is drawn at 32x32, with
            // x = (newRect.Width - 32) / 2.
            Rectangle imgRect = new Rectangle();
            if(image != null) {
                int len = Math.Min(GetSizeFromDpiInt(this.image.Width), GetSizeFromDpiInt(32));
                imgRect = new Rectangle(Convert.ToInt32((newRect.Width - len) / 2), 9, len, len);
                if(EnabledState) {
                    e.Graphics.DrawImage(image, imgRect);
                } else {
                    e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), imgRect);
                }
            }

            // True when the caption has more than one space-separated word. Then the arrow follows
            // the caption's second line; otherwise it sits centered below the text.
            bool upperShowSubMenuArrow = Caption.Split(' ').Length > 1;

            // выводим текст
            Rectangle textRect;
            if(image != null) {
                // The single-word case keeps 18 px free under the text for the arrow; the
                // multi-word case keeps only 3.
                int delta = 3;
                if(!upperShowSubMenuArrow) {
                    delta = 18;
                }
                textRect = new Rectangle(5, imgRect.Bottom + 3, newRect.Width - 10, newRect.Height - imgRect.Bottom - delta);
            } else {
                textRect = new Rectangle(5, 10, newRect.Width - 10, newRect.Height - 20);
            }

            // Two spaces are appended to multi-word captions; the arrow search below splits this
            // padded string.
            String strToDraw = this.Caption;
            if(upperShowSubMenuArrow) {
                strToDraw += "  ";
            }

            if(this.EnabledState) {
                myBrush = new SolidBrush(Color.Black);
            } else {
                myBrush = new SolidBrush(BstgService.NotEnabledColor);
            }
            e.Graphics.DrawString(strToDraw, this.ControlFont, myBrush, textRect, this.CurrFormat);

            // если не пустой текст, рисуем стрелку
            if(Caption != "") {

                Rectangle arrowRect;

                if(!upperShowSubMenuArrow) {
                    // Single word: the 5x3 arrow is centered horizontally, 12 px below the middle
                    // of textRect. With textRect.Top 44 and Height 20, y = 44 + 10 + 12 = 66.
                    int x = Convert.ToInt32(textRect.Height / 2) + textRect.Top + 12;
                    arrowRect = new Rectangle(Convert.ToInt32(this.DisplayRectangle.Width / 2), x, 5, 3);
                } else {
                    SizeF size;
                    // Для начала попробуем найти вторую строку заголовка
                    String[] tmpLines = strToDraw.Split(' ');
                    // Greedy wrap. The line built so far is measured before the next word is
                    // added; once it is too wide, the word added last starts the second line. For
                    // words w0 w1 w2, if "w0 w1" overflows, the second line is "w1 w2". If nothing
                    // overflows, the second line stays empty.
                    string tmpLine1 = tmpLines[0];

                    // Те же слова, которые не будут влезать в пункт, добавим в список 
                    // выходящих за его пределы
                    int i = 1;
                    String lineOutOfControl = "";
                    for(; i < tmpLines.Length; i++) {
                        size = e.Graphics.MeasureString(tmpLine1, this.ControlFont);
                        if(size.Width > textRect.Width) {
                            lineOutOfControl = tmpLines[(i - 1)];
                            break;
                        }
                        tmpLine1 = tmpLine1 + " " + tmpLines[i];
                    }
                    for(; i < tmpLines.Length; i++) {
                        lineOutOfControl = lineOutOfControl + " " + tmpLines[i];
                    }

                    // Вычисляем размеры второй строки       
                    size = e.Graphics.MeasureString(lineOutOfControl, this.ControlFont);

                    // Centers the second line in textRect and puts the arrow 3 px past its right
                    // end. For Width 72 and line width 40: (72 - 40) / 2 + 40 + 3 = 59. An empty
                    // second line puts the arrow 3 px right of center.
                    int x = Convert.ToInt32(((textRect.Width - size.Width) / 2) + size.Width) + 3;
                    // The arrow sits 7 px below the vertical middle of textRect.
                    int y = Convert.ToInt32(textRect.Height / 2) + textRect.Top + 7;
                    arrowRect = new Rectangle(x, y, 5, 3);
                }

                // The arrow bitmap is loaded from the embedded resource on every paint, with
                // magenta made transparent, and disposed right after drawing.
                System.IO.Stream arrow = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgPrimaryMenu.arrow.bmp");
                Bitmap bmp1 = new Bitmap(arrow);
                bmp1.MakeTransparent(Color.Magenta);
                e.Graphics.DrawImage(bmp1, arrowRect);
                bmp1.Dispose();
                if(arrow != null) {
                    arrow.Dispose();
                }
            }


            // Only the brushes and pen assigned last are disposed here.
            myBrush.Dispose();
            myPen.Dispose();
            brush.Dispose();

            base.OnPaint(e);
        }

        /// <summary>
        /// A left click toggles the dropdown open or closed.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            if(e.Button == MouseButtons.Left) {
                if(!this.ControlsList.IsMenuShown) {
                    this.OpenMenu();
                } else {
                    this.CloseMenu();
                }
            }
        }


        public BstgControl AddBstgMenuGroup(string newCaption) {
            return this.ControlsList.AddBstgMenuGroup(newCaption);
        }

    }
}
