/*
 * Checks rules of the Bstg designer by driving its views through BstgHost and by calling protected
 * or private members through reflection. It covers the Add-name map, where a dragged group may
 * drop, cancellation through the Before events, nested task-form and ribbon-menu trees, clearing
 * the selection, painting and label width. Each test builds a small tree of controls given by ID,
 * parent ID and position, then asserts the result codes of View calls and the shape of the tree
 * afterwards. Members are found by name at run time, so renaming a method, field or event breaks
 * these tests only when they run, not when they compile.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ObroVik.Design.BstgDesigner;
using Xunit;

namespace ObroVik.Tests.Bstg
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other, and BstgViewsTests uses
    /// the same collection name.
    /// </summary>
    [Collection("Bstg")]
    public class BstgRulesTests
    {
        [Fact]
        public void NameMap_EveryAddNameIsAMethodOfSomeControl()
        {
            // BstgService is looked up by its full name in the designer's assembly; if the type or
            // its private static method is renamed, this line or the Invoke below throws instead
            // of failing an assertion.
            Assembly asm = typeof(BstgControl).Assembly;
            MethodInfo map = asm.GetType("ObroVik.Design.BstgDesigner.BstgService").GetMethod("GetAddStringFromEnum", BindingFlags.NonPublic | BindingFlags.Static);
            // The set holds the names of public instance methods on BstgControl subclasses that
            // take one string and return BstgControl. Each enum value's mapped name must be among
            // them; a miss shows up as the message "kind -> name".
            HashSet<string> methods = new HashSet<string>(
                from t in asm.GetTypes() where t.IsSubclassOf(typeof(BstgControl))
                from m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                where m.ReturnType == typeof(BstgControl) && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string)
                select m.Name);
            foreach (BstgControlsTypes kind in Enum.GetValues(typeof(BstgControlsTypes)))
            {
                string name = (string)map.Invoke(null, new object[] { kind });
                // Kinds that map to an empty string are not checked.
                if (name != "")
                    Assert.True(methods.Contains(name), kind + " -> " + name);
            }
        }

        /// <summary>
        /// Runs the target's protected OnDragOver as a drag would, with a data format built from
        /// the namespace and the dragged control's type name. The Effect starts as None, so a Move
        /// in the result can only come from the target's own handling.
        /// </summary>
        static DragDropEffects DragOver(BstgControl dragged, BstgControl target)
        {
            DataObject data = new DataObject("ObroVik.Design.BstgDesigner." + dragged.GetType().Name, dragged);
            DragEventArgs args = new DragEventArgs(data, 0, 10, 10, DragDropEffects.Move, DragDropEffects.None);
            typeof(Control).GetMethod("OnDragOver", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { args });
            return args.Effect;
        }

        [Fact]
        public void Drag_GroupGoesToAColumnButNotIntoATaskFormGroup()
        {
            using (BstgHost h = new BstgHost("BstgView"))
            {
                ((BstgView)h.View).EnableDragAndDropPreviewLine = false;
                // Tab 1 holds group 2 and, added through the host's AddControl, a second column 5;
                // tab 3 holds task-form group 4.
                h.BeginUpdate();
                h.Add(BstgControlsTypes.Tab, 1, -1, 0, "");
                h.Add(BstgControlsTypes.Group, 2, 1, 0, "FirstColumn");
                h.Add(BstgControlsTypes.Tab, 3, -1, 1, "");
                h.Add(BstgControlsTypes.TaskFormGroup, 4, 3, 0, "FirstColumn");
                Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.SecondColumn, 5, 1));
                h.EndUpdate();

                BstgControl group = h.View.GetControlByID(2);
                // The group may drop onto the column, but not into the task-form group and not
                // onto itself.
                Assert.Equal(DragDropEffects.Move, DragOver(group, h.View.GetControlByID(5)));
                Assert.Equal(DragDropEffects.None, DragOver(group, h.View.GetControlByID(4)));
                Assert.Equal(DragDropEffects.None, DragOver(group, group));
            }
        }

        [Fact]
        public void TaskForm_TasksAndTheirGroupsAreAddedThroughTheHost()
        {
            using (BstgHost h = new BstgHost("BstgView"))
            {
                // Builds the chain tab 1, task-form group 2, category 3, task 4, group 5, TopItems
                // 7, checkbox 6. IDs come from the caller and need not rise with depth, as
                // TopItems 7 holding checkbox 6 shows.
                h.BeginUpdate();
                h.Add(BstgControlsTypes.Tab, 1, -1, 0, "");
                h.Add(BstgControlsTypes.TaskFormGroup, 2, 1, 0, "FirstColumn");
                h.EndUpdate();
                Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.TaskFormGroupCategory, 3, 2));
                Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.TaskFormGroupTask, 4, 3));
                Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.Group, 5, 4));
                Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.TopItems, 7, 5));
                Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.CheckBox, 6, 7));
                Assert.Equal(BstgResult.OK, h.View.SelectControl(6));
                // Selecting inside a task's page checks the task, which shows its page.
                Assert.True(h.View.GetControlByID(4).Checked);
                Assert.True(h.View.GetControlByID(5).Parent.Visible);
            }
        }

        [Fact]
        public void Cancel_AddMoveAndPositionChangeLeaveTheTree()
        {
            using (BstgHost h = new BstgHost("CommandBarView"))
            {
                // Popup 1 holds buttons 2 and 3 at positions 0 and 1. Each later step registers a
                // cancelling Before handler and checks that the order 2, 3 is unchanged.
                h.BeginUpdate();
                h.Add(BstgControlsTypes.CommandBarPopup, 1, -1, 0, "");
                h.Add(BstgControlsTypes.CommandBarButton, 2, 1, 0, "");
                h.Add(BstgControlsTypes.CommandBarButton, 3, 1, 1, "");
                h.EndUpdate();

                h.On("BstgBeforeControlAdded", new BstgBeforeControlAdded_EventHandler((s, e) => e.Cancel = true));
                // A cancelled add returns Cancelled and leaves no new control among the siblings.
                Assert.Equal(BstgResult.Cancelled, h.View.AddControl(BstgControlsTypes.CommandBarButton, -555, 1));
                Assert.Equal(new List<int> { 2, 3 }, h.SiblingIds(2));

                h.On("BstgBeforeControlMoved", new BstgBeforeControlMoved_EventHandler((s, e) => e.Cancel = true));
                h.View.MoveControlDown(2);
                Assert.Equal(new List<int> { 2, 3 }, h.SiblingIds(2));

                h.On("BstgBeforeControlChangedPosition", new BstgBeforeControlChangedPosition_EventHandler((s, e) => e.Cancel = true));
                // Moving 3 to the top level (parent -1) is refused through the position-change
                // event, not through the move event.
                h.View.SetParentControl(-1, 3, 0, "");
                Assert.Equal(new List<int> { 2, 3 }, h.SiblingIds(2));
            }
        }

        [Theory]
        [InlineData("CommandBarView")]
        [InlineData("MainMenuView")]
        [InlineData("ContextMenuView")]
        [InlineData("BstgView")]
        public void Cancel_MoveOntoAnotherAllowedParentLeavesTheHost(string view)
        {
            // For BstgView, checkbox 3 sits in TopItems and the target is BottomItems 50 in the
            // same group; the assignment inside the AddControl call sets to for the move. The
            // other views try to lift button 3 out of popup 1 to parent -1.
            using (BstgHost h = new BstgHost(view))
            {
                int to = -1;
                if (view == "BstgView")
                {
                    h.Add(BstgControlsTypes.Tab, 1, -1, 0, "");
                    h.Add(BstgControlsTypes.Group, 2, 1, 0, "FirstColumn");
                    h.Add(BstgControlsTypes.CheckBox, 3, 2, 0, "TopItems");
                    Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.BottomItems, to = 50, 2));
                }
                else
                {
                    h.Add(BstgControlsTypes.CommandBarPopup, 1, -1, 0, "");
                    h.Add(BstgControlsTypes.CommandBarButton, 3, 1, 0, "");
                }
                // Assert.Same compares this exact container object, so after the cancelled move
                // control 3 must still be hosted by the same instance, not merely sit at the same
                // place.
                Control host = h.View.GetControlByID(3).Parent;

                h.On("BstgBeforeControlChangedPosition", new BstgBeforeControlChangedPosition_EventHandler((s, e) => e.Cancel = true));
                h.View.SetParentControl(to, 3, 0, "");
                Assert.Same(host, h.View.GetControlByID(3).Parent);
            }
        }

        /// <summary>
        /// Any view other than RibbonMenuView gets the office-menu kinds; entry picks the menu
        /// kind, otherwise the button kind.
        /// </summary>
        static BstgControlsTypes MenuKind(string view, bool entry)
        {
            if (view == "RibbonMenuView")
                return entry ? BstgControlsTypes.RibbonMenu : BstgControlsTypes.RibbonMenuButton;
            return entry ? BstgControlsTypes.RibbonOfficeMenu : BstgControlsTypes.RibbonOfficeMenuButton;
        }

        [Theory]
        [InlineData("RibbonMenuView")]
        [InlineData("RibbonOfficeMenuView")]
        public void Menu_CancelledMoveToAnotherSubmenuLeavesTheItemWhereItWas(string view)
        {
            using (BstgHost h = new BstgHost(view))
            {
                // Menus 1 and 2 sit at top-level positions 0 and 1, and button 3 is inside menu 1.
                // After the cancelled move to menu 2, button 3 must stay in the same list and be
                // alone there.
                h.Add(MenuKind(view, true), 1, -1, 0, "");
                h.Add(MenuKind(view, true), 2, -1, 1, "");
                h.Add(MenuKind(view, false), 3, 1, 0, "");
                Control list = h.View.GetControlByID(3).Parent;

                h.On("BstgBeforeControlChangedPosition", new BstgBeforeControlChangedPosition_EventHandler((s, e) => e.Cancel = true));
                h.View.SetParentControl(2, 3, 0, "");
                Assert.Same(list, h.View.GetControlByID(3).Parent);
                Assert.Equal(new List<int> { 3 }, h.SiblingIds(3));
            }
        }

        [Theory]
        [InlineData("RibbonMenuView")]
        [InlineData("RibbonOfficeMenuView")]
        public void Menu_SubmenuAddedThroughTheHostTakesItems(string view)
        {
            using (BstgHost h = new BstgHost(view))
            {
                h.Add(MenuKind(view, true), 1, -1, 0, "");
                // Menu 2 is nested through the host's AddControl rather than through Add. It must
                // then accept button 3 and an ItemSize change; any exception fails the test.
                Assert.Equal(BstgResult.OK, h.View.AddControl(MenuKind(view, true), 2, 1));
                h.Add(MenuKind(view, false), 3, 2, 0, "");
                Assert.Equal(BstgResult.OK, h.View.UpdateControlProperty(2, "ItemSize", ItemSizesEnum.Large));
            }
        }

        [Theory]
        [InlineData("RibbonMenuView")]
        [InlineData("RibbonOfficeMenuView")]
        public void Menu_ItemSizeIsSetOnASubmenuNotYetPlaced(string view)
        {
            using (BstgHost h = new BstgHost(view))
            {
                // AddControl without a parent ID leaves menu 1 unplaced, and ItemSize must still
                // be accepted.
                Assert.Equal(BstgResult.OK, h.View.AddControl(MenuKind(view, true), 1));
                Assert.Equal(BstgResult.OK, h.View.UpdateControlProperty(1, "ItemSize", ItemSizesEnum.Large));
            }
        }

        [Theory]
        [InlineData("RibbonMenuView", BstgControlsTypes.RibbonMenuButton)]
        [InlineData("RibbonOfficeMenuView", BstgControlsTypes.RibbonOfficeMenuButton)]
        [InlineData("ContextMenuView", BstgControlsTypes.CommandBarButton)]
        [InlineData("CommandBarView", BstgControlsTypes.CommandBarButton)]
        public void Select_NullClearsTheSelection(string view, BstgControlsTypes kind)
        {
            using (BstgHost h = new BstgHost(view))
            {
                h.Add(kind, 1, -1, 0, "");
                Assert.Equal(BstgResult.OK, h.View.SelectControl(1));
                // The property is looked up on the view's runtime type, so each view class tested
                // here needs a public SelectedControl with a setter.
                h.View.GetType().GetProperty("SelectedControl").SetValue(h.View, null, null);
                Assert.Null(h.Selected);
            }
        }

        [Fact]
        public void Menu_LargeGalleryPopupWithItemsPaints()
        {
            using (BstgHost h = new BstgHost("RibbonOfficeMenuView"))
            {
                // Gallery 1 gets an item and a button. Its private ControlsList field, read as
                // RibbonOfficeMenuItems, is then switched to large items and painted through its
                // protected OnPaint onto a bitmap of its own size; the test only needs no
                // exception. Bitmap throws on a zero width or height, so a zero-sized popup fails
                // before painting starts.
                h.Add(BstgControlsTypes.RibbonOfficeMenuGallery, 1, -1, 0, "");
                Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.Item, 2, 1));
                h.Add(BstgControlsTypes.RibbonOfficeMenuButton, 3, 1, 0, "");
                RibbonOfficeMenuItems popup = (RibbonOfficeMenuItems)typeof(RibbonOfficeMenuGallery).GetField("ControlsList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h.View.GetControlByID(1));
                popup.ItemSize = ItemSizesEnum.Large;
                using (Bitmap bmp = new Bitmap(popup.Width, popup.Height))
                using (Graphics g = Graphics.FromImage(bmp))
                    typeof(RibbonOfficeMenuItems).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(popup, new object[] { new PaintEventArgs(g, new Rectangle(0, 0, bmp.Width, bmp.Height)) });
            }
        }

        [Fact]
        public void Label_CaptionOnlyIsAsWideAsItsCaption()
        {
            using (BstgHost h = new BstgHost("RibbonTabView"))
            {
                h.Add(BstgControlsTypes.RibbonTabGroup, 1, -1, 0, "");
                h.Add(BstgControlsTypes.RibbonTabLabel, 2, 1, 0, "");
                // For this caption, the label's width under CaptionOnly must equal its width
                // before DisplayMode changed.
                Assert.Equal(BstgResult.OK, h.View.UpdateControlProperty(2, "Caption", "Table of contents"));
                int withoutImage = h.View.GetControlByID(2).Width;
                Assert.Equal(BstgResult.OK, h.View.UpdateControlProperty(2, "DisplayMode", RibbonTabDisplayMode.CaptionOnly));
                Assert.Equal(withoutImage, h.View.GetControlByID(2).Width);
            }
        }

        [Fact]
        public void Add_WithoutAnIDFromTheHostIsRefused()
        {
            using (BstgHost h = new BstgHost("RibbonQATView"))
            {
                // The handler sets no ControlID, so the ID argument stays as given, and with no
                // parent the add is refused with IDNotSelected.
                h.On("BstgBeforeControlAdded", new BstgBeforeControlAdded_EventHandler((s, e) => { }));
                Assert.Equal(BstgResult.IDNotSelected, h.View.AddControl(BstgControlsTypes.RibbonQATButton, -555, -1));
            }
        }
    }
}
