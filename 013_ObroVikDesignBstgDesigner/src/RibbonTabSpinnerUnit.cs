/*
 * Models a unit item that is placed inside a RibbonTabSpinner and holds that unit's abbreviation
 * strings. It has zero size and paints nothing. Its only visible effect is that changing
 * Abbreviations repaints the parent, because the spinner shows the first abbreviation next to its
 * value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    public class RibbonTabSpinnerUnit : BstgControl
    {
        /// <summary>
        /// Starts as an empty array rather than null, so the spinner's Length check works before
        /// any value is assigned.
        /// </summary>
        private String[] abbreviations = new String[0];


        protected override void FillDragAndDropDefaultsLists()
        {

            DragAndDropShuffles.Add(typeof(RibbonTabSpinnerUnit));

            DragAndDropParents.Add(typeof(RibbonTabSpinner));
        }

        public String[] Abbreviations
        {
            get { return abbreviations; }
            // The parent is invalidated because that is where the spinner draws the abbreviation
            // text. A detached unit just stores the value.
            set { abbreviations = value;
                if(this.Parent != null)
                    this.Parent.Invalidate();
            }
        }

        //Constructor with parentview
        public RibbonTabSpinnerUnit(RibbonTabView ParentView)
        {
            ParentRibbonTabView = ParentView;
            MinimumSize = new Size(0, 0);
            HelperTextAllowed = false;
            IsMouseOverInvalidate = false;
            EnabledStateAllowed = false;
            ExpandAllowed = false;
        }


        /// <summary>
        /// Sets the control minimum size info
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            MinimumSize = new Size(0, 0);
        }

        /// <summary>
        /// Sets the control actual size
        /// </summary>
        internal override void SetControlSize()
        {
            this.Size = MinimumSize;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
        }
    }
}
