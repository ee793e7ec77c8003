/*
 * Builds one context menu that holds every designer command. For each right-clicked control it
 * hides all entries and shows only those that fit the control's type and its position among its
 * siblings. Items are addressed by their position in the menu, so LoadImages,
 * CreateFullContextMenu, ShowItemsFor, GetTypeFromClikedIndex and the click handler must stay in
 * step; inserting an item shifts every index after it. ShowMenu stores the target control, filters
 * the items and opens the menu at screen coordinates. A click either asks that control to add a
 * child of the mapped type or sends Delete, Move Up or Move Down to it. Dispose releases the menu
 * and then its icons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ObroVik.Design.BstgDesigner
{
    /// <summary>
    /// The class is kept out of the Toolbox and hidden from COM. One instance is built per BstgView
    /// and reused for every control the menu is shown on.
    /// </summary>
    [ToolboxItem(false)]
    [ComVisible(false)]
    class BstgCustomContextMenu
    {
        #region Private members
        /// <summary>
        /// Holds the 36 entries built by CreateFullContextMenu; the rest of the class refers to
        /// them directly by indices 0 to 35.
        /// </summary>
        private ContextMenuStrip CustomContextMenu;
        private BstgView ParentView;
        /// <summary>
        /// This is the control last passed to ShowMenu. The click handler acts on it, so it is set
        /// before the menu is opened.
        /// </summary>
        private BstgControl CurrentControl;
        /// <summary>
        /// Icons are stored in the fixed order of LoadImages. CreateFullContextMenu picks each one
        /// by index, so the two lists change together.
        /// </summary>
        private List<Image> Images = new List<Image>();
        /// <summary>
        /// Loads ContextMenuImages.&lt;name&gt;.bmp from the assembly's embedded resources and
        /// turns its magenta pixels transparent.
        /// </summary>
        private Image LoadImageFromResources(Assembly assembly, string name)
        {
            Bitmap image = new Bitmap(
              assembly.GetManifestResourceStream(
                "ObroVik.Design.resources.ContextMenuImages." + name + ".bmp")
            );
            image.MakeTransparent(Color.Magenta);

            return image;
        }
        /// <summary>
        /// Fills Images with 30 icons. The first 27 are for the add commands from Tab through
        /// LayoutContainer, and positions 27, 28 and 29 hold the icons for Delete, Move Up and Move
        /// Down.
        /// </summary>
        private void LoadImages()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Images.Add(LoadImageFromResources(assembly, "BstgTab"));
            Images.Add(LoadImageFromResources(assembly, "BstgFastCommandButton"));
            Images.Add(LoadImageFromResources(assembly, "BstgTaskFormGroup"));
            Images.Add(LoadImageFromResources(assembly, "BstgTaskFormGroupCategory"));
            Images.Add(LoadImageFromResources(assembly, "BstgTaskFormGroupTask"));
            Images.Add(LoadImageFromResources(assembly, "BstgGroup"));
            Images.Add(LoadImageFromResources(assembly, "BstgTaskGroup"));
            Images.Add(LoadImageFromResources(assembly, "BstgTaskGroupCategory"));
            Images.Add(LoadImageFromResources(assembly, "BstgTaskGroupTask"));
            Images.Add(LoadImageFromResources(assembly, "BstgPrimaryMenu"));
            Images.Add(LoadImageFromResources(assembly, "BstgSubMenu"));
            Images.Add(LoadImageFromResources(assembly, "BstgMenuGroup"));
            Images.Add(LoadImageFromResources(assembly, "BstgMenuButton"));
            Images.Add(LoadImageFromResources(assembly, "BstgMenuCheckBox"));
            Images.Add(LoadImageFromResources(assembly, "BstgMenuToggleButton"));
            Images.Add(LoadImageFromResources(assembly, "BstgRegularButton"));
            Images.Add(LoadImageFromResources(assembly, "BstgCheckBox"));
            Images.Add(LoadImageFromResources(assembly, "BstgGroupButton"));
            Images.Add(LoadImageFromResources(assembly, "BstgEditBox"));
            Images.Add(LoadImageFromResources(assembly, "BstgComboBox"));
            Images.Add(LoadImageFromResources(assembly, "BstgDropDown"));
            Images.Add(LoadImageFromResources(assembly, "BstgRadioGroup"));
            Images.Add(LoadImageFromResources(assembly, "BstgHyperlink"));
            Images.Add(LoadImageFromResources(assembly, "BstgLabelControl"));
            Images.Add(LoadImageFromResources(assembly, "BstgImageControl"));
            Images.Add(LoadImageFromResources(assembly, "BstgGroupBox"));
            Images.Add(LoadImageFromResources(assembly, "BstgLayoutContainer"));
            Images.Add(LoadImageFromResources(assembly, "RemoveControlButton"));
            Images.Add(LoadImageFromResources(assembly, "ControlUpButton"));
            Images.Add(LoadImageFromResources(assembly, "ControlDownButton"));
        }
        /// <summary>
        /// Disposes each icon and nulls its slot but keeps the list length, so a later lookup by
        /// index yields null rather than an out-of-range error.
        /// </summary>
        private void DisposeImages()
        {
            for (int i = 0; i < Images.Count; i++)
            {
                if (Images[i] != null)
                {
                    Images[i].Dispose();
                    Images[i] = null;
                }
            }
        }
        /// <summary>
        /// Index map of the items added below: 0-1 view-level adds, 2 separator, 3-9 task form and
        /// group adds, 10 separator, 11-16 menu adds, 17 separator, 18-29 control adds, 30 Add Item
        /// (no icon), 31 separator, 32 Delete, 33 separator, 34 Move Up, 35 Move Down.
        /// </summary>
        private void CreateFullContextMenu()
        {
            CustomContextMenu = new ContextMenuStrip();
            CustomContextMenu.Items.Add("Add Tab", Images[0]);
            CustomContextMenu.Items.Add("Add FastCommandButton", Images[1]);
            CustomContextMenu.Items.Add(new ToolStripSeparator());
            CustomContextMenu.Items.Add("Add TaskFormGroup", Images[2]);
            CustomContextMenu.Items.Add("Add TaskFormGroupCategory", Images[3]);
            CustomContextMenu.Items.Add("Add TaskFormGroupTask", Images[4]);
            CustomContextMenu.Items.Add("Add Group", Images[5]);
            CustomContextMenu.Items.Add("Add TaskGroup", Images[6]);
            CustomContextMenu.Items.Add("Add TaskGroupCategory", Images[7]);
            CustomContextMenu.Items.Add("Add TaskGroupTask", Images[8]);
            CustomContextMenu.Items.Add(new ToolStripSeparator());
            CustomContextMenu.Items.Add("Add PrimaryMenu", Images[9]);
            CustomContextMenu.Items.Add("Add SubMenu", Images[10]);
            CustomContextMenu.Items.Add("Add MenuGroup", Images[11]);
            CustomContextMenu.Items.Add("Add MenuButton", Images[12]);
            CustomContextMenu.Items.Add("Add MenuCheckBox", Images[13]);
            CustomContextMenu.Items.Add("Add MenuToggleButton", Images[14]);
            CustomContextMenu.Items.Add(new ToolStripSeparator());
            CustomContextMenu.Items.Add("Add RegularButton", Images[15]);
            CustomContextMenu.Items.Add("Add CheckBox", Images[16]);
            CustomContextMenu.Items.Add("Add GroupButton", Images[17]);
            CustomContextMenu.Items.Add("Add EditBox", Images[18]);
            CustomContextMenu.Items.Add("Add ComboBox", Images[19]);
            CustomContextMenu.Items.Add("Add DropDown", Images[20]);
            CustomContextMenu.Items.Add("Add RadioGroup", Images[21]);
            CustomContextMenu.Items.Add("Add Hyperlink", Images[22]);
            CustomContextMenu.Items.Add("Add LabelControl", Images[23]);
            CustomContextMenu.Items.Add("Add ImageControl", Images[24]);
            CustomContextMenu.Items.Add("Add GroupBox", Images[25]);
            CustomContextMenu.Items.Add("Add LayoutContainer", Images[26]);
            CustomContextMenu.Items.Add("Add Item");
            CustomContextMenu.Items.Add(new ToolStripSeparator());
            CustomContextMenu.Items.Add("Delete", Images[27]);
            CustomContextMenu.Items.Add(new ToolStripSeparator());
            CustomContextMenu.Items.Add("Move Up", Images[28]);
            CustomContextMenu.Items.Add("Move Down", Images[29]);
            // A single handler serves every item and tells them apart by index.
            CustomContextMenu.ItemClicked += new ToolStripItemClickedEventHandler(CustomContextMenu_ItemClicked);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Images must be loaded before the menu is built, because CreateFullContextMenu reads them
        /// by index.
        /// </summary>
        internal BstgCustomContextMenu(BstgView parentView)
        {
            ParentView = parentView;
            LoadImages();
            CreateFullContextMenu();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// The menu is released first, then the icons it displayed. A second call finds the menu
        /// field null and finds the image slots null, so it does no further work.
        /// </summary>
        public void Dispose()
        {
            if (CustomContextMenu != null)
            {
                CustomContextMenu.Dispose();
                CustomContextMenu = null;
            }
            DisposeImages();
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Every entry, separators included, is hidden, so nothing shown for the previous control
        /// stays visible.
        /// </summary>
        private void HideAllItems()
        {
            for (int i = CustomContextMenu.Items.Count - 1; i >= 0; i--)
            {
                CustomContextMenu.Items[i].Visible = false;
            }
        }
        internal void ShowMenu(BstgControl currentControl, Point Coordinates)
        {
            // The switch is read from the control's own ParentBstgView, not from the view passed
            // to the constructor.
            if (!currentControl.ParentBstgView.EnableCustomContextMenu)
            {
                // Display no context menu
                return;
            }
            CurrentControl = currentControl;
            ShowItemsFor();

            // Coordinates are relative to the control and are converted to screen coordinates for
            // Show.
            Point ContextMenuPoint = CurrentControl.PointToScreen(Coordinates);
            CustomContextMenu.Show(ContextMenuPoint);
        }
        #endregion
    
        #region Private methods
        private void ShowItemsFor()
        {
            // Filtering starts from an all-hidden menu, and each branch below only turns entries
            // on.
            HideAllItems();

            if (CurrentControl == null)
            {
                return;
            }

            // When the caption is non-empty, Delete, Move Up and Move Down name the control: a
            // caption of " Save " gives Delete "Save" after Trim.
            if (CurrentControl.Caption != "" && CurrentControl.Caption != null)
            {
                CustomContextMenu.Items[32].Text = "Delete \"" + CurrentControl.Caption.Trim() + "\"";
                CustomContextMenu.Items[34].Text = "Move Up \"" + CurrentControl.Caption.Trim() + "\"";
                CustomContextMenu.Items[35].Text = "Move Down \"" + CurrentControl.Caption.Trim() + "\"";
            }

            // AddDelete decides whether separator 31 appears before Delete. Branches that return
            // early skip the shared Delete and move logic below.
            bool AddDelete = false;
            // The view itself offers only Add Tab and Add FastCommandButton, with no Delete or
            // move.
            if (CurrentControl is BstgView)
            {
                CustomContextMenu.Items[0].Visible = true;
                CustomContextMenu.Items[1].Visible = true;
                return;
            }
            else if (CurrentControl is BstgFirstColumn || CurrentControl is BstgSecondColumn)
            {
                // A first column whose first child is a TaskFormGroup shows no items at all. An
                // empty first column also offers Add TaskFormGroup. In every other case both
                // column types offer Add Group and Add TaskGroup.
                if (CurrentControl is BstgFirstColumn)
                {
                    if (CurrentControl.LeftControls.Count > 0)
                    {
                        if (CurrentControl.LeftControls[0] is BstgTaskFormGroup)
                        {
                            return;
                        }
                    }
                    if (CurrentControl.LeftControls.Count == 0)
                    {
                        CustomContextMenu.Items[3].Visible = true;
                    }
                }
                CustomContextMenu.Items[6].Visible = true;
                CustomContextMenu.Items[7].Visible = true;
                return;
            }
            else if (CurrentControl is BstgTaskFormGroup)
            {
                // A TaskFormGroup offers Add TaskFormGroupCategory, the separator and Delete, but
                // never Move Up or Move Down.
                CustomContextMenu.Items[4].Visible = true;
                CustomContextMenu.Items[31].Visible = true;
                CustomContextMenu.Items[32].Visible = true;
                return;
            }
            else if (CurrentControl is BstgTaskFormGroupCategory)
            {
                CustomContextMenu.Items[5].Visible = true;
                AddDelete = true;
            }
            else if (CurrentControl is BstgTaskFormGroupTask)
            {
                CustomContextMenu.Items[6].Visible = true;
                AddDelete = true;
            }
            else if (CurrentControl is BstgGroupPrimaryItem)
            {
                // A primary-item slot that already holds an item shows nothing. An empty slot
                // offers Add PrimaryMenu and Add RegularButton, then goes on to Delete and the
                // move check.
                if ((CurrentControl as BstgGroupPrimaryItem).PrimaryItem != null)
                {
                    return;
                }
                CustomContextMenu.Items[11].Visible = true;
                CustomContextMenu.Items[18].Visible = true;
                AddDelete = true;
            }
            else if (CurrentControl is BstgGroupBottomItems || 
                CurrentControl is BstgGroupTopItems ||
                CurrentControl is BstgGroupBox || 
                CurrentControl is BstgLayoutContainer)
            {
                // Items 19-29 are the general controls, from CheckBox through LayoutContainer.
                CustomContextMenu.Items[19].Visible = true;
                CustomContextMenu.Items[20].Visible = true;
                CustomContextMenu.Items[21].Visible = true;
                CustomContextMenu.Items[22].Visible = true;
                CustomContextMenu.Items[23].Visible = true;
                CustomContextMenu.Items[24].Visible = true;
                CustomContextMenu.Items[25].Visible = true;
                CustomContextMenu.Items[26].Visible = true;
                CustomContextMenu.Items[27].Visible = true;
                CustomContextMenu.Items[28].Visible = true;
                CustomContextMenu.Items[29].Visible = true;
                AddDelete = true;
                // The top and bottom item areas return here, so they get the add items but no
                // Delete or move. A GroupBox or LayoutContainer goes on to both.
                if (CurrentControl is BstgGroupBottomItems || CurrentControl is BstgGroupTopItems)
                {
                    return;
                }
            }
            else if (CurrentControl is BstgTaskGroup)
            {
                // A TaskGroup offers Add TaskGroupCategory, and a TaskGroupCategory (next branch)
                // offers Add TaskGroupTask.
                CustomContextMenu.Items[8].Visible = true;
                AddDelete = true;
            }
            else if (CurrentControl is BstgTaskGroupCategory)
            {
                CustomContextMenu.Items[9].Visible = true;
                AddDelete = true;
            }
            else if (CurrentControl is BstgPrimaryMenu)
            {
                // A primary menu offers Add MenuGroup and Delete, and returns before the move
                // check.
                CustomContextMenu.Items[13].Visible = true;
                CustomContextMenu.Items[31].Visible = true;
                CustomContextMenu.Items[32].Visible = true;
                return;
            }
            else if (CurrentControl is BstgRegularButton)
            {
                // A regular button adds nothing; like a primary menu it gets the separator and
                // Delete, and no move.
                CustomContextMenu.Items[31].Visible = true;
                CustomContextMenu.Items[32].Visible = true;
                return;
            }
            else if (CurrentControl is BstgSubMenu)
            {
                // A submenu offers Add MenuGroup, then Delete and the move check.
                CustomContextMenu.Items[13].Visible = true;
                AddDelete = true;
            }
            else if (CurrentControl is BstgMenuGroup)
            {
                // A menu group offers Add SubMenu and the three menu item types: MenuButton,
                // MenuCheckBox and MenuToggleButton.
                CustomContextMenu.Items[12].Visible = true;
                CustomContextMenu.Items[14].Visible = true;
                CustomContextMenu.Items[15].Visible = true;
                CustomContextMenu.Items[16].Visible = true;
                AddDelete = true;
            }
            else if (CurrentControl is BstgComboBox || CurrentControl is BstgDropDown || CurrentControl is BstgRadioGroup)
            {
                // List-style controls get Add Item (index 30), whose click maps to
                // BstgControlsTypes.Item.
                CustomContextMenu.Items[30].Visible = true;
                AddDelete = true;
            }
                                    
            // Delete is shown for every control that reaches this point, including types that
            // match no branch above. Only controls that set AddDelete also get the separator
            // before it.
            if (AddDelete)
            {
                CustomContextMenu.Items[31].Visible = true;
            }
            CustomContextMenu.Items[32].Visible = true;
                        
            // Check position
            bool ShowMoveUpButton = false;
            bool ShowMoveDownButton = false;

            // The move buttons depend on the control's index in its parent's LeftControls. Index 0
            // of 3 shows only Move Down, index 2 of 3 only Move Up, and index 1 shows both. A lone
            // child shows neither, which also keeps separator 33 hidden.
            if (CurrentControl.Parent != null)
            {
                // A parent that is not a BstgControl makes the cast yield null, leaving both move
                // buttons hidden.
                BstgControl parent = CurrentControl.Parent as BstgControl;
                if (parent != null)
                {
                    int positionIndex = parent.LeftControls.IndexOf(CurrentControl);
                    if (positionIndex != 0)
                    {
                        ShowMoveUpButton = true;
                    }
                    if (positionIndex != (parent.LeftControls.Count - 1))
                    {
                        ShowMoveDownButton = true;
                    }    
                }
            }

            if (ShowMoveDownButton || ShowMoveUpButton)
            {
                CustomContextMenu.Items[33].Visible = true;
            }
            if (ShowMoveUpButton)
            {
                CustomContextMenu.Items[34].Visible = true;
            }
            if (ShowMoveDownButton)
            {
                CustomContextMenu.Items[35].Visible = true;
            }
        }
        /// <summary>
        /// Maps a menu index to the control type to add. Separators, Delete and the move items fall
        /// through to Unknown, which the click handler uses to route them to the switch instead.
        /// </summary>
        private BstgControlsTypes GetTypeFromClikedIndex(int Index)
        {
            switch (Index)
            {
                case 0:
                    return BstgControlsTypes.Tab;
                case 1:
                    return BstgControlsTypes.FastCommandButton;
                case 3:
                    return BstgControlsTypes.TaskFormGroup;
                case 4:
                    return BstgControlsTypes.TaskFormGroupCategory;
                case 5:
                    return BstgControlsTypes.TaskFormGroupTask;
                case 6:
                    return BstgControlsTypes.Group;
                case 7:
                    return BstgControlsTypes.TaskGroup;
                case 8:
                    return BstgControlsTypes.TaskGroupCategory;
                case 9:
                    return BstgControlsTypes.TaskGroupTask;
                case 11:
                    return BstgControlsTypes.PrimaryMenu;
                case 12:
                    return BstgControlsTypes.SubMenu;
                case 13:
                    return BstgControlsTypes.MenuGroup;
                case 14:
                    return BstgControlsTypes.MenuButton;
                case 15:
                    return BstgControlsTypes.MenuCheckBox;
                case 16:
                    return BstgControlsTypes.MenuToggleButon;
                case 18:
                    return BstgControlsTypes.RegularButton;
                case 19:
                    return BstgControlsTypes.CheckBox;
                case 20:
                    return BstgControlsTypes.GroupButton;
                case 21:
                    return BstgControlsTypes.EditBox;
                case 22:
                    return BstgControlsTypes.ComboBox;
                case 23:
                    return BstgControlsTypes.DropDown;
                case 24:
                    return BstgControlsTypes.RadioGroup;
                case 25:
                    return BstgControlsTypes.Hyperlink;
                case 26:
                    return BstgControlsTypes.LabelControl;
                case 27:
                    return BstgControlsTypes.ImageControl;
                case 28:
                    return BstgControlsTypes.GroupBox;
                case 29:
                    return BstgControlsTypes.LayoutContainer;
                case 30:
                    return BstgControlsTypes.Item;
            }
            return BstgControlsTypes.Unknown;
        }
        #endregion
    
        #region Events
        private void CustomContextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // This is the clicked item's index in the menu, the same numbering used when the items
            // were built.
            int index = CustomContextMenu.Items.IndexOf(e.ClickedItem);

            if (GetTypeFromClikedIndex(index) != BstgControlsTypes.Unknown)
            {
                // Add commands go to the control the menu was opened on. The call passes the
                // mapped type, the fixed value -555 and that control's ID.
                CurrentControl.AddControl(GetTypeFromClikedIndex(index), -555, CurrentControl.ID);
            }
            else
            {
                // For the other indices, 32 removes the control and 34 and 35 move it; any other
                // index does nothing.
                switch (index)
                {
                    case 32:
                        CurrentControl.BstgControlRemove();
                        break;
                    case 34:
                        CurrentControl.BstgControlUp();
                        break;
                    case 35:
                        CurrentControl.BstgControlDown();
                        break;
                }
            }
        }
        #endregion
    }
}
