/*
 * Runs one shared scenario across eight designer views and adds a few checks on single views.
 * Build gives each view a tree in which controls 3 and 4 are siblings at positions 0 and 1, and
 * names a kind and parent for an add through the host. View_BuildsSelectsMovesDeletesAndAdds then
 * edits a caption, selects with and without a cancel, swaps 3 and 4, deletes 4 with and without a
 * cancel, adds a control, and checks the error codes for missing IDs. The other tests reach
 * private fields and protected methods through reflection, so renaming those members breaks the
 * tests only at run time.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Forms;
using ObroVik.Design.BstgDesigner;
using Xunit;

namespace ObroVik.Tests.Bstg
{
    /// <summary>
    /// Shares the "Bstg" collection with BstgRulesTests, so xUnit runs the tests of both classes
    /// one after another.
    /// </summary>
    [Collection("Bstg")]
    public class BstgViewsTests
    {
        /// <summary>
        /// Builds the view's own two-level tree and returns the ID of the container holding the
        /// two children 3 and 4, plus the kind and parent for an add through the host.
        /// </summary>
        static void Build(string view, BstgHost h, out BstgControlsTypes addKind, out int addParent)
        {
            // Every case must leave 3 and 4 under one parent in that order, because the swap
            // checks in View_BuildsSelectsMovesDeletesAndAdds expect it.
            switch (view)
            {
                case "BstgView":
                    h.Add(BstgControlsTypes.Tab, 1, -1, 0, "");
                    h.Add(BstgControlsTypes.Group, 2, 1, 0, "FirstColumn");
                    h.Add(BstgControlsTypes.CheckBox, 3, 2, 0, "TopItems");
                    h.Add(BstgControlsTypes.EditBox, 4, 2, 1, "TopItems");
                    // BottomItems 50 is created only to be the parent for the Hyperlink add.
                    Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.BottomItems, 50, 2));
                    addKind = BstgControlsTypes.Hyperlink; addParent = 50;
                    break;
                case "RibbonTabView":
                    h.Add(BstgControlsTypes.RibbonTabGroup, 1, -1, 0, "");
                    h.Add(BstgControlsTypes.RibbonTabButton, 3, 1, 0, "");
                    h.Add(BstgControlsTypes.RibbonTabCheckBox, 4, 1, 1, "");
                    // Unknown tells the caller to skip the add step for this view.
                    addKind = BstgControlsTypes.Unknown; addParent = 1;
                    break;
                case "RibbonQATView":
                    h.Add(BstgControlsTypes.RibbonQATButton, 3, -1, 0, "");
                    h.Add(BstgControlsTypes.RibbonQATSeparator, 4, -1, 1, "");
                    // A parent of -1 makes the add go to the top level, where 3 and 4 also sit.
                    addKind = BstgControlsTypes.RibbonQATButton; addParent = -1;
                    break;
                case "RibbonMenuView":
                    h.Add(BstgControlsTypes.RibbonMenu, 1, -1, 0, "");
                    h.Add(BstgControlsTypes.RibbonMenuButton, 3, 1, 0, "");
                    h.Add(BstgControlsTypes.RibbonMenuCheckBox, 4, 1, 1, "");
                    addKind = BstgControlsTypes.RibbonGallery; addParent = 1;
                    break;
                case "RibbonOfficeMenuView":
                    h.Add(BstgControlsTypes.RibbonOfficeMenu, 1, -1, 0, "");
                    h.Add(BstgControlsTypes.RibbonOfficeMenuButton, 3, 1, 0, "");
                    h.Add(BstgControlsTypes.RibbonOfficeMenuCheckBox, 4, 1, 1, "");
                    addKind = BstgControlsTypes.RibbonOfficeMenuSplitButton; addParent = 1;
                    break;
                case "ContextMenuView":
                    h.Add(BstgControlsTypes.CommandBarPopup, 1, -1, 0, "");
                    h.Add(BstgControlsTypes.CommandBarButton, 3, 1, 0, "");
                    h.Add(BstgControlsTypes.CommandBarPopup, 4, 1, 1, "");
                    addKind = BstgControlsTypes.CommandBarButton; addParent = -1;
                    break;
                default: // CommandBarView, MainMenuView
                    h.Add(BstgControlsTypes.CommandBarPopup, 1, -1, 0, "");
                    h.Add(BstgControlsTypes.CommandBarButton, 3, 1, 0, "");
                    h.Add(BstgControlsTypes.CommandBarPopup, 4, 1, 1, "");
                    addKind = BstgControlsTypes.CommandBarPopup; addParent = 1;
                    break;
            }
        }

        [Fact]
        public void ContextMenuView_IsBuiltWithoutAnError()
        {
            // Counts raises of Application.ThreadException while the view is built and disposed.
            // The handler is removed in finally so it cannot count errors from later tests.
            int errors = 0;
            System.Threading.ThreadExceptionEventHandler count = delegate { errors++; };
            Application.ThreadException += count;
            try { using (new BstgHost("ContextMenuView")) { } }
            finally { Application.ThreadException -= count; }
            Assert.Equal(0, errors);
        }

        [Theory]
        [InlineData("BstgView")]
        [InlineData("RibbonTabView")]
        [InlineData("CommandBarView")]
        [InlineData("MainMenuView")]
        [InlineData("ContextMenuView")]
        [InlineData("RibbonQATView")]
        [InlineData("RibbonMenuView")]
        [InlineData("RibbonOfficeMenuView")]
        public void View_BuildsSelectsMovesDeletesAndAdds(string view)
        {
            using (BstgHost h = new BstgHost(view))
            {
                BstgControlsTypes addKind;
                int addParent;
                h.BeginUpdate();
                Build(view, h, out addKind, out addParent);
                h.EndUpdate();

                Assert.Equal(BstgResult.OK, h.View.UpdateControlProperty(3, "Caption", "Alpha"));
                Assert.Equal("Alpha", h.View.GetControlByID(3).Caption);

                // The lambda captures cancelSelect, so flipping the flag later changes what the
                // same handler answers; the handler also records every control it is asked about.
                bool cancelSelect = false;
                List<BstgControl> selecting = new List<BstgControl>();
                h.On("BstgBeforeSelectedChanged", new BstgBeforeSelectedChanged_EventHandler((s, e) => { selecting.Add(e.Control); e.Cancel = cancelSelect; }));
                Assert.Equal(BstgResult.OK, h.View.SelectControl(3));
                Assert.Contains(h.View.GetControlByID(3), selecting);
                Assert.Same(h.View.GetControlByID(3), h.Selected);
                cancelSelect = true;
                // With the flag set, selecting 4 is cancelled and 3 stays selected.
                h.View.SelectControl(4);
                Assert.Same(h.View.GetControlByID(3), h.Selected);

                Assert.Equal(new List<int> { 3, 4 }, h.SiblingIds(3));
                // Moving 3 down and then up swaps it with 4 and back: {3,4}, then {4,3}, then
                // {3,4}.
                Assert.Equal(BstgResult.OK, h.View.MoveControlDown(3));
                Assert.Equal(new List<int> { 4, 3 }, h.SiblingIds(3));
                Assert.Equal(BstgResult.OK, h.View.MoveControlUp(3));
                Assert.Equal(new List<int> { 3, 4 }, h.SiblingIds(3));

                // The first delete is cancelled after the handler has seen ID 4; the second, with
                // cancelling off, removes the control.
                bool cancelRemove = true;
                int removing = 0;
                h.On("BstgBeforeControlRemoved", new BstgBeforeControlRemoved_EventHandler((s, e) => { removing = e.Control.ID; e.Cancel = cancelRemove; }));
                h.View.DeleteControl(4);
                Assert.Equal(4, removing);
                Assert.NotNull(h.View.GetControlByID(4));
                cancelRemove = false;
                h.View.DeleteControl(4);
                Assert.Null(h.View.GetControlByID(4));

                if (addKind != BstgControlsTypes.Unknown)
                {
                    List<string> added = new List<string>();
                    // The Before handler replaces the ID passed to AddControl with 77. The
                    // asserted order shows Before runs ahead of After, and After reports the
                    // parent chosen in Build.
                    h.On("BstgBeforeControlAdded", new BstgBeforeControlAdded_EventHandler((s, e) => { added.Add("before " + e.ControlType); e.ControlID = 77; }));
                    h.On("BstgAfterControlAdded", new BstgAfterControlAdded_EventHandler((s, e) => added.Add("after " + e.ParentID)));
                    Assert.Equal(BstgResult.OK, h.View.AddControl(addKind, -555, addParent));
                    Assert.Equal(new List<string> { "before " + addKind, "after " + addParent }, added);
                    Assert.NotNull(h.View.GetControlByID(77));
                }

                // ID 999 is never created, so a property update and an add that name it return the
                // two not-found codes.
                Assert.Equal(BstgResult.ControlNotFound, h.View.UpdateControlProperty(999, "Caption", "x"));
                Assert.Equal(BstgResult.ParentControlNotFound, h.View.AddControl(BstgControlsTypes.CheckBox, 78, 999));
            }
        }

        /// <summary>
        /// Reads an instance field by name from the object's runtime type. A private field declared
        /// only on a base type is not returned, and a missing field makes GetValue throw
        /// NullReferenceException.
        /// </summary>
        static object Get(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>A tab with a group whose primary menu holds a menu group (ID 4).</summary>
        static void BuildMenu(BstgHost h)
        {
            h.Add(BstgControlsTypes.Tab, 1, -1, 0, "");
            h.Add(BstgControlsTypes.Group, 2, 1, 0, "FirstColumn");
            Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.PrimaryItem, 20, 2));
            Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.PrimaryMenu, 3, 20));
            Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.MenuGroup, 4, 3));
        }

        [Fact]
        public void Drag_SubMenuOverASiblingMenuButtonIsAShuffle()
        {
            using (BstgHost h = new BstgHost("BstgView"))
            {
                ((BstgView)h.View).EnableDragAndDropPreviewLine = false;
                // Menu group 4 gets button 5 and submenu 6, and dragging the submenu over its
                // sibling button must allow Move. The data format is written out here rather than
                // built from the type name as in BstgRulesTests.DragOver.
                BuildMenu(h);
                Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.MenuButton, 5, 4));
                Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.SubMenu, 6, 4));
                BstgControl subMenu = h.View.GetControlByID(6);
                DragEventArgs args = new DragEventArgs(new DataObject("ObroVik.Design.BstgDesigner.BstgSubMenu", subMenu), 0, 10, 10, DragDropEffects.Move, DragDropEffects.None);
                typeof(Control).GetMethod("OnDragOver", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(h.View.GetControlByID(5), new object[] { args });
                Assert.Equal(DragDropEffects.Move, args.Effect);
            }
        }

        [Fact]
        public void MenuGroup_TakesItemsBeforeItIsPlaced()
        {
            using (BstgHost h = new BstgHost("BstgView"))
            {
                // Menu group 10 is added with no parent, and button 11 must still be placed under
                // it and be found by its ID.
                Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.MenuGroup, 10));
                Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.MenuButton, 11, 10));
                Assert.NotNull(h.View.GetControlByID(11));
            }
        }

        [Fact]
        public void ContextMenu_RegularButtonOffersDeleteButNoMove()
        {
            using (BstgHost h = new BstgHost("BstgView"))
            {
                h.Add(BstgControlsTypes.Tab, 1, -1, 0, "");
                h.Add(BstgControlsTypes.Group, 2, 1, 0, "FirstColumn");
                Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.PrimaryItem, 20, 2));
                Assert.Equal(BstgResult.OK, h.View.AddControl(BstgControlsTypes.RegularButton, 3, 20));
                // Sets the private CurrentControl of the designer's custom menu to regular button
                // 3 and calls ShowItemsFor. Available is checked rather than Visible, because
                // Visible stays false for items of a strip that is not shown. The indexes follow
                // the item order of the inner ContextMenuStrip, so inserting or removing a menu
                // item shifts them.
                object menu = Get(h.View, "CustomContextMenu");
                menu.GetType().GetField("CurrentControl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menu, h.View.GetControlByID(3));
                menu.GetType().GetMethod("ShowItemsFor", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, null);
                ToolStripItemCollection items = ((ContextMenuStrip)Get(menu, "CustomContextMenu")).Items;
                Assert.True(items[32].Available);
                Assert.False(items[34].Available);
                Assert.False(items[35].Available);
            }
        }

        [Fact]
        public void CommandBarComboBox_NewItemsReplaceTheOldOnes()
        {
            using (BstgHost h = new BstgHost("CommandBarView"))
            {
                h.Add(BstgControlsTypes.CommandBarComboBox, 1, -1, 0, "");
                CommandBarComboBox combo = (CommandBarComboBox)h.View.GetControlByID(1);
                // The second assignment must replace the first: after {"a","b"} and then {"c"},
                // the inner Items control holds exactly one control.
                combo.Items = new StringCollection { "a", "b" };
                combo.Items = new StringCollection { "c" };
                Assert.Equal(1, ((BstgControl)Get(Get(combo, "ControlsList"), "Items")).ControlsCount);
            }
        }
    }
}
