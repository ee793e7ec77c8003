/*
 * Edits a main-menu command bar's Controls collection as a tree. The root node is the bar under
 * edit (Context.Instance), and popups hold their own controls beneath them; each node's Tag is a
 * ListItem wrapping its component. Once CreateDesigner has made the COM preview bar, loads,
 * additions, deletions, moves, drag-drops and control property changes are repeated on it through
 * tag-keyed calls inside BeginUpdate and EndUpdate. Toolbar buttons and context-menu entries pair
 * up by index, and each button's Tag, set on Load, names a control type to create or a command.
 * Edits to a nested popup are committed by setting a copy through its Controls property
 * descriptor.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;

using ObroVik.MSO;

namespace ObroVik.Design
{
    internal class OBDELIXMainMenuEditorForm : OBDELIXCustomTreeViewCollectionEditor.OBDELIXCustomCollectionForm
    {
        private enum InternalButtonStyle
        {
            /// <summary>
            /// The numeric order of these values is what the preview receives for a button style.
            /// It differs from OBDELIXMsoButtonStyle (Icon is 1 and Caption is 2 here), so values go
            /// through TranslateButtonStyle rather than a direct cast.
            /// </summary>
            baButtonAutomatic = 0,
            baButtonIcon,
            baButtonCaption,
            baButtonIconAndCaption,
            baButtonIconAndWrapCaption,
            baButtonIconAndCaptionBellow,
            baButtonWrapCaption,
            baButtonIconAndWrapCaptionBellow
        };

        /// <summary>
        /// Holds the 16-pixel icons shared by the tree (indices from SetImage), the toolbar buttons
        /// (ImageIndex) and the owner-drawn context menu, which borrows each paired button's
        /// ImageIndex. Indices 7 to 9 serve delete, up and down, 10 the bar root and 11 the style
        /// button.
        /// </summary>
        private System.Windows.Forms.ImageList imageList1;
        /// <summary>
        /// Its twelve entries line up index-for-index with the first twelve topToolBar buttons,
        /// separators included, because menuItem_Click and menuItem_DrawItem look up
        /// topToolBar.Buttons[item.Index]. Inserting or reordering an entry in one list without the
        /// other makes a menu entry run or show another button's action.
        /// </summary>
        private System.Windows.Forms.ContextMenu contextMenu;
        private System.Windows.Forms.MenuItem buttonMenuItem;
        private System.Windows.Forms.MenuItem comboMenuItem;
        private System.Windows.Forms.MenuItem deleteMenuItem;
        private System.Windows.Forms.MenuItem upMenuItem;
        private System.Windows.Forms.MenuItem downMenuItem;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.ToolBar topToolBar;
        private System.Windows.Forms.ToolBarButton buttonButton;
        private System.Windows.Forms.ToolBarButton comboButton;
        private System.Windows.Forms.ToolBarButton dropdownButton;
        private System.Windows.Forms.ToolBarButton textButton;
        private System.Windows.Forms.ToolBarButton popupButton;
        private System.Windows.Forms.ToolBarButton controlButton;
        private System.Windows.Forms.ToolBarButton advancedButton;
        private System.Windows.Forms.ToolBarButton toolBarButton8;
        private System.Windows.Forms.ToolBarButton deleteButton;
        private System.Windows.Forms.MenuItem dropdownMenuItem;
        private System.Windows.Forms.MenuItem textMenuItem;
        private System.Windows.Forms.MenuItem popupMenuItem;
        private System.Windows.Forms.MenuItem controlMenuItem;
        private System.Windows.Forms.MenuItem advMenuItem;
        private System.Windows.Forms.ToolBarButton toolBarButton1;
        private System.Windows.Forms.ToolBarButton moveupButton;
        private System.Windows.Forms.ToolBarButton movedownButton;
        private System.Windows.Forms.Timer timerSize;        
        private System.Windows.Forms.ToolBarButton toolBarButton2;
        /// <summary>
        /// Clicking the button's face cycles through the three styles in topToolBar_ButtonClick.
        /// Its drop-down arrow opens styleContextMenu, whose entries call styleMenu_Click directly.
        /// </summary>
        private System.Windows.Forms.ToolBarButton styleButton;        
        private System.Windows.Forms.ContextMenu styleContextMenu;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem5;
        /// <summary>
        /// Owns imageList1 and timerSize, which were created with it as their container, so Dispose
        /// releases both.
        /// </summary>
        private IContainer components;        

        /// <summary>
        /// COM preview bar hosted in topPanel. It is null until CreateDesigner succeeds, and null
        /// again after DestroyDesigner or a failed creation. Every preview call in this class
        /// checks it first, so the editor keeps working without a preview.
        /// </summary>
        private IADXCommandBar commandbarDesigner = null;
        /// <summary>
        /// Panel height computed by DoBarResize from the preview's reported size, kept so
        /// RestoreSettings can apply it again.
        /// </summary>
        private int topPanelHeight;
        /// <summary>
        /// Event sink connected to the preview in CreateDesigner. DestroyDesigner disposes it
        /// before tearing the preview down.
        /// </summary>
        private DesignerEvents_SinkHelper designerEvents;
        /// <summary>
        /// 1-based number of the checked style entry: entry i of styleContextMenu corresponds to
        /// currentStyle i + 1. Valid values are 1 to 3, and the initial 1 selects entry 0 on Load.
        /// </summary>
        private int currentStyle = 1;

        /// <summary>
        /// Builds the controls only; the base class is constructed without an editor.
        /// </summary>
        public OBDELIXMainMenuEditorForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Builds the form for the given collection editor, which the base class receives before
        /// InitializeComponent runs.
        /// </summary>
        public OBDELIXMainMenuEditorForm(OBDELIXCustomTreeViewCollectionEditor editor):
            base(editor)
        {
            InitializeComponent();
        }
        /// <summary>
        /// The component container is disposed only on an explicit dispose; the base then releases
        /// the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Wires every owner-drawn context entry to the shared click, draw and measure handlers and
        /// starts them all disabled, so UpdateEnabled decides per selection what to enable. The
        /// combo, drop-down, edit and advanced entries and buttons are also hidden, so enabling
        /// them later does not show them. The style entries have only Click handlers and are not
        /// owner-drawn. The size timer ticks every 300 ms once enabled, and the form's Load event
        /// runs OBDELIXTreeViewEditorForm_Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OBDELIXCommandBarEditorForm));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.buttonMenuItem = new System.Windows.Forms.MenuItem();
            this.comboMenuItem = new System.Windows.Forms.MenuItem();
            this.dropdownMenuItem = new System.Windows.Forms.MenuItem();
            this.textMenuItem = new System.Windows.Forms.MenuItem();
            this.popupMenuItem = new System.Windows.Forms.MenuItem();
            this.controlMenuItem = new System.Windows.Forms.MenuItem();
            this.advMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.deleteMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.upMenuItem = new System.Windows.Forms.MenuItem();
            this.downMenuItem = new System.Windows.Forms.MenuItem();
            this.topToolBar = new System.Windows.Forms.ToolBar();
            this.buttonButton = new System.Windows.Forms.ToolBarButton();
            this.comboButton = new System.Windows.Forms.ToolBarButton();
            this.dropdownButton = new System.Windows.Forms.ToolBarButton();
            this.textButton = new System.Windows.Forms.ToolBarButton();
            this.popupButton = new System.Windows.Forms.ToolBarButton();
            this.controlButton = new System.Windows.Forms.ToolBarButton();
            this.advancedButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton8 = new System.Windows.Forms.ToolBarButton();
            this.deleteButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            this.moveupButton = new System.Windows.Forms.ToolBarButton();
            this.movedownButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
            this.styleButton = new System.Windows.Forms.ToolBarButton();
            this.styleContextMenu = new System.Windows.Forms.ContextMenu();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.timerSize = new System.Windows.Forms.Timer(this.components);
            this.topPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // addButton
            // 
            this.addButton.Name = "addButton";
            // 
            // cancelButton
            // 
            this.cancelButton.Name = "cancelButton";
            // 
            // addDownButton
            // 
            this.addDownButton.Name = "addDownButton";
            // 
            // listBox
            // 
            this.listBox.Name = "listBox";
            // 
            // propertyBrowser
            // 
            this.propertyBrowser.Name = "propertyBrowser";
            // 
            // downButton
            // 
            this.downButton.Name = "downButton";
            // 
            // okButton
            // 
            this.okButton.Name = "okButton";
            // 
            // helpButton
            // 
            this.helpButton.Name = "helpButton";
            // 
            // membersLabel
            // 
            this.membersLabel.Name = "membersLabel";
            // 
            // propertiesLabel
            // 
            this.propertiesLabel.Name = "propertiesLabel";
            // 
            // upButton
            // 
            this.upButton.Name = "upButton";
            // 
            // removeButton
            // 
            this.removeButton.Name = "removeButton";
            // 
            // groupBox1
            // 
            this.groupBox1.Name = "groupBox1";
            // 
            // topPanel
            // 
            this.topPanel.BackColor = System.Drawing.SystemColors.Control;
            this.topPanel.Controls.Add(this.topToolBar);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(665, 28);
            // 
            // imageList1
            // 
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                    this.buttonMenuItem,
                                                    this.comboMenuItem,
                                                    this.dropdownMenuItem,
                                                    this.textMenuItem,
                                                    this.popupMenuItem,
                                                    this.controlMenuItem,
                                                    this.advMenuItem,
                                                    this.menuItem1,
                                                    this.deleteMenuItem,
                                                    this.menuItem2,
                                                    this.upMenuItem,
                                                    this.downMenuItem});
            // 
            // buttonMenuItem
            // 
            this.buttonMenuItem.Enabled = false;
            this.buttonMenuItem.Index = 0;
            this.buttonMenuItem.OwnerDraw = true;
            this.buttonMenuItem.Text = "Button";
            this.buttonMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.buttonMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.buttonMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // comboMenuItem
            // 
            this.comboMenuItem.Enabled = false;
            this.comboMenuItem.Index = 1;
            this.comboMenuItem.OwnerDraw = true;
            this.comboMenuItem.Text = "ComboBox";
            this.comboMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.comboMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.comboMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            this.comboMenuItem.Visible = false;
            // 
            // dropdownMenuItem
            // 
            this.dropdownMenuItem.Enabled = false;
            this.dropdownMenuItem.Index = 2;
            this.dropdownMenuItem.OwnerDraw = true;
            this.dropdownMenuItem.Text = "DropDown";
            this.dropdownMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.dropdownMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.dropdownMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            this.dropdownMenuItem.Visible = false;
            // 
            // textMenuItem
            // 
            this.textMenuItem.Enabled = false;
            this.textMenuItem.Index = 3;
            this.textMenuItem.OwnerDraw = true;
            this.textMenuItem.Text = "Edit";
            this.textMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.textMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.textMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            this.textMenuItem.Visible = false;
            // 
            // popupMenuItem
            // 
            this.popupMenuItem.Enabled = false;
            this.popupMenuItem.Index = 4;
            this.popupMenuItem.OwnerDraw = true;
            this.popupMenuItem.Text = "Popup Menu";
            this.popupMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.popupMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.popupMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // controlMenuItem
            // 
            this.controlMenuItem.Enabled = false;
            this.controlMenuItem.Index = 5;
            this.controlMenuItem.OwnerDraw = true;
            this.controlMenuItem.Text = "Office Control";
            this.controlMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.controlMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.controlMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // advMenuItem
            // 
            this.advMenuItem.Enabled = false;
            this.advMenuItem.Index = 6;
            this.advMenuItem.OwnerDraw = true;
            this.advMenuItem.Text = "Advanced Control";
            this.advMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.advMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.advMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            this.advMenuItem.Visible = false;
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 7;
            this.menuItem1.Text = "-";
            // 
            // deleteMenuItem
            // 
            this.deleteMenuItem.Enabled = false;
            this.deleteMenuItem.Index = 8;
            this.deleteMenuItem.OwnerDraw = true;
            this.deleteMenuItem.Shortcut = System.Windows.Forms.Shortcut.Del;
            this.deleteMenuItem.Text = "Delete";
            this.deleteMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.deleteMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.deleteMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 9;
            this.menuItem2.Text = "-";
            // 
            // upMenuItem
            // 
            this.upMenuItem.Enabled = false;
            this.upMenuItem.Index = 10;
            this.upMenuItem.OwnerDraw = true;
            this.upMenuItem.Text = "Move Up";
            this.upMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.upMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.upMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // downMenuItem
            // 
            this.downMenuItem.Enabled = false;
            this.downMenuItem.Index = 11;
            this.downMenuItem.OwnerDraw = true;
            this.downMenuItem.Text = "Move Down";
            this.downMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.downMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.downMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // topToolBar
            // 
            this.topToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.topToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
                                                 this.buttonButton,
                                                 this.comboButton,
                                                 this.dropdownButton,
                                                 this.textButton,
                                                 this.popupButton,
                                                 this.controlButton,
                                                 this.advancedButton,
                                                 this.toolBarButton8,
                                                 this.deleteButton,
                                                 this.toolBarButton1,
                                                 this.moveupButton,
                                                 this.movedownButton,
                                                 this.toolBarButton2,
                                                 this.styleButton});
            this.topToolBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.topToolBar.DropDownArrows = true;
            this.topToolBar.ImageList = this.imageList1;
            this.topToolBar.Location = new System.Drawing.Point(0, 0);
            this.topToolBar.Name = "topToolBar";
            this.topToolBar.ShowToolTips = true;
            this.topToolBar.Size = new System.Drawing.Size(665, 28);
            this.topToolBar.TabIndex = 0;
            this.topToolBar.Wrappable = false;
            this.topToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.topToolBar_ButtonClick);
            // 
            // buttonButton
            // 
            this.buttonButton.ImageIndex = 0;
            this.buttonButton.ToolTipText = "OBDELIXCommandBarButton";
            // 
            // comboButton
            // 
            this.comboButton.ImageIndex = 1;
            this.comboButton.ToolTipText = "OBDELIXCommandBarComboBox";
            this.comboButton.Visible = false;
            // 
            // dropdownButton
            // 
            this.dropdownButton.ImageIndex = 2;
            this.dropdownButton.ToolTipText = "OBDELIXCommandBarDropDownList";
            this.dropdownButton.Visible = false;
            // 
            // textButton
            // 
            this.textButton.ImageIndex = 3;
            this.textButton.ToolTipText = "OBDELIXCommandBarEdit";
            this.textButton.Visible = false;
            // 
            // popupButton
            // 
            this.popupButton.ImageIndex = 4;
            this.popupButton.ToolTipText = "OBDELIXCommandBarPopup";
            // 
            // controlButton
            // 
            this.controlButton.ImageIndex = 5;
            this.controlButton.ToolTipText = "OBDELIXCommandBarControl";
            // 
            // advancedButton
            // 
            this.advancedButton.ImageIndex = 6;
            this.advancedButton.ToolTipText = "OBDELIXCommandBarAdvancedControl";
            this.advancedButton.Visible = false;
            // 
            // toolBarButton8
            // 
            this.toolBarButton8.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // deleteButton
            // 
            this.deleteButton.ImageIndex = 7;
            this.deleteButton.ToolTipText = "Delete";
            // 
            // toolBarButton1
            // 
            this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.toolBarButton1.Visible = false;
            // 
            // moveupButton
            // 
            this.moveupButton.ImageIndex = 8;
            this.moveupButton.ToolTipText = "Move Up";
            this.moveupButton.Visible = false;
            // 
            // movedownButton
            // 
            this.movedownButton.ImageIndex = 9;
            this.movedownButton.ToolTipText = "Move Down";
            this.movedownButton.Visible = false;
            // 
            // toolBarButton2
            // 
            this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // styleButton
            // 
            this.styleButton.DropDownMenu = this.styleContextMenu;
            this.styleButton.ImageIndex = 11;
            this.styleButton.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
            this.styleButton.ToolTipText = "Style";
            // 
            // styleContextMenu
            // 
            this.styleContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                         this.menuItem3,
                                                         this.menuItem4,
                                                         this.menuItem5});
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 0;
            this.menuItem3.Text = "Office 2003";
            this.menuItem3.Click += new System.EventHandler(this.styleMenu_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 1;
            this.menuItem4.Text = "Office XP";
            this.menuItem4.Click += new System.EventHandler(this.styleMenu_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 2;
            this.menuItem5.Text = "Office 2000";
            this.menuItem5.Click += new System.EventHandler(this.styleMenu_Click);
            // 
            // timerSize
            // 
            this.timerSize.Interval = 300;
            this.timerSize.Tick += new System.EventHandler(this.timerSize_Tick);
            // 
            // OBDELIXCommandBarEditorForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "OBDELIXCommandBarEditorForm";
            this.Load += new System.EventHandler(this.OBDELIXTreeViewEditorForm_Load);
            this.topPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Restores the saved panel height, then moves the table layout so its top sits
        /// originalTableShift below the panel. Its height changes by the same amount y, so its
        /// bottom edge stays put. For example, Top 60, panel height 40 and shift 4 give y = 16, a
        /// new Top of 44 and a height 16 larger.
        /// </summary>
        protected override void RestoreSettings()
        {
            topPanel.Height = topPanelHeight;
            // move the tableLayout up
            int y = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + this.originalTableShift);
            overArchingTableLayoutPanel.Top = this.topPanel.Height + this.originalTableShift;
            overArchingTableLayoutPanel.Height += y;

            base.RestoreSize();
        }
        /// <summary>
        /// Called with the preview bar's new size. The panel is made tall enough for the preview
        /// height, one toolbar button row and 6 more pixels, for example 22 + 22 + 6 = 50. The
        /// table layout is then shifted by the same rule as in RestoreSettings.
        /// </summary>
        internal override void DoBarResize(int width, int height)
        {
            // The first button's Rectangle gives the toolbar row height, so Buttons must not be
            // empty; InitializeComponent fills it with fourteen buttons.
            topPanelHeight = height + this.topToolBar.Buttons[0].Rectangle.Height + 6;
            topPanel.Height = topPanelHeight;
            // shorten the tableLayout up
            int y = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + this.originalTableShift);
            overArchingTableLayoutPanel.Top = this.topPanel.Height + this.originalTableShift;
            overArchingTableLayoutPanel.Height += y;

        }
        /// <summary>
        /// Searches level by level, comparing bars by CommandBarTag and controls by ControlTag.
        /// Every node of this collection is compared with controlID first. Only when none matches
        /// does it recurse into each child collection in order, so a match at this level wins over
        /// a deeper one under an earlier sibling. Returns null when nothing matches.
        /// </summary>
        protected TreeNode FindNode(string controlID, TreeNodeCollection collection)
        {
            TreeNode node = null;

            for (int i = 0; i < collection.Count; i++)
            {
                if (collection[i] != null)
                {
                    string s = string.Empty;
                    // Every node's Tag must be a ListItem holding either an OBDELIXCommandBar or an
                    // OBDELIXCommandBarControl; any other value makes the cast below throw.
                    object item = ((ListItem)collection[i].Tag).Value;
                    if (item is OBDELIXCommandBar)
                    {
                        s = ((OBDELIXCommandBar)item).CommandBarTag;
                    }
                    else
                    {
                        s = ((OBDELIXCommandBarControl)item).ControlTag;
                    }
                    if (Projects.Common.Utilities.CompareOBDELIXStrings(controlID, s))
                    {
                        node = collection[i];
                        break;
                    }
                }
            }

            // Reached only when no node at this level matched; the first child subtree that yields
            // a match ends the loop.
            if (node == null)
            {
                for (int i = 0; i < collection.Count; i++)
                {
                    if (collection[i] != null && collection[i].Nodes != null && collection[i].Nodes.Count > 0)
                    {
                        node = FindNode(controlID, collection[i].Nodes);
                        if (node != null)
                        {
                            break;
                        }
                    }
                }
            }
            return node;
        }
        /// <summary>
        /// False only inside DoControlSelect. While it is false, UpdateEnabled does not call
        /// SelectControl on the preview, so a selection made on request is not sent straight back.
        /// </summary>
        private bool allowSelection = true;
        /// <summary>
        /// Selects the tree node whose bar or control tag matches controlID and expands its parent
        /// so the node is visible. When no node matches, the selection and enabled states stay as
        /// they were. The finally block restores allowSelection even if selection or UpdateEnabled
        /// throws; otherwise later tree selections would stop reaching the preview.
        /// </summary>
        internal override void DoControlSelect(string controlID)
        {
            allowSelection = false;
            try
            {
                TreeNode node = FindNode(controlID, listBox.Nodes);
                if (node != null)
                {
                    listBox.SelectedNode = node;
                    if (node.Parent != null)
                    {
                        node.Parent.Expand();
                    }
                    UpdateEnabled();
                }
            }
            finally
            {
                allowSelection = true;
            }
        }
        /// <summary>
        /// Creates the preview only once; a second call while commandbarDesigner is set does
        /// nothing. The ProgID is chosen by pointer size, so an 8-byte IntPtr (a 64-bit process)
        /// loads the 64-bit registration. GetTypeFromProgID with throwOnError false returns null
        /// for an unregistered class, and the form is then left as it was, without a preview.
        /// </summary>
        internal override void CreateDesigner()
        {
            if (commandbarDesigner == null)
            {
                try
                {
                    Type type = Type.GetTypeFromProgID((Marshal.SizeOf(typeof(IntPtr)) == 8 ? "ObdelixNETDesign64.ObdelixCommandBar" : "ObdelixNETDesign.ObdelixCommandBar"), false);
                    if (type != null)
                    {
                        // If the created object does not implement IADXCommandBar, the as-cast
                        // yields null and the next call throws, which the catch below reports.
                        this.commandbarDesigner = Activator.CreateInstance(type) as IADXCommandBar;
                        // The preview is created as a child of topPanel's window, docked at the
                        // top. Reading Handle creates the panel's window if it does not exist yet.
                        this.commandbarDesigner.CreateCommandBar(this.topPanel.Handle.ToInt32(), OBDELIXDockingStyle.obdelixDockTop);
                        designerEvents = new DesignerEvents_SinkHelper(this);
                        designerEvents.ConnectTo(this.commandbarDesigner);
                        // Makes room for a 26-pixel preview row above the toolbar. It then applies
                        // the same top and height shift as RestoreSettings, so the table layout
                        // starts below the taller panel.
                        this.topPanel.Height = 26 + this.topToolBar.Height;
                        int y = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + this.originalTableShift);
                        overArchingTableLayoutPanel.Top = this.topPanel.Height + this.originalTableShift;
                        overArchingTableLayoutPanel.Height += y;
                        topPanel.Visible = true;
                    }
                }
                catch (Exception ex)
                {
                    // On any failure the error is shown and the whole top panel, including the
                    // toolbar inside it, is hidden. A partly created COM object is released, so
                    // commandbarDesigner is null again and later preview calls are skipped.
                    System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    topPanel.Visible = false;
                    if (this.commandbarDesigner != null)
                    {
                        Marshal.ReleaseComObject(this.commandbarDesigner);
                        this.commandbarDesigner = null;
                    }
                }
            }
        }
        /// <summary>
        /// Disposes the event sink before destroying the preview bar, then releases and nulls the
        /// COM reference. Afterwards CreateDesigner can build a new preview, and every guarded
        /// preview call becomes a no-op. Does nothing when no preview exists.
        /// </summary>
        internal override void DestroyDesigner()
        {
            if (this.commandbarDesigner != null)
            {
                this.designerEvents.Dispose();
                this.commandbarDesigner.DestroyCommandBar();
                Marshal.ReleaseComObject(this.commandbarDesigner);
                this.commandbarDesigner = null;
            }
        }
        /// <summary>
        /// Returns a fixed string naming this form's designer kind; it does not depend on the bar
        /// being edited.
        /// </summary>
        internal override string DesignerID()
        {
            return "MainMenuControlsDesigner";
        }
        #endregion Windows Form Designer generated code

        #region Service
        /// <summary>
        /// Copies a popup's Controls into the tree under parent, depth first, and into the preview
        /// when one exists. Each control reaches the preview before its own children, so a child's
        /// parent tag already exists there when the child is added. Every control is also recorded
        /// in originalItems, so ComponentChanged can mark the editor dirty when one of them
        /// changes.
        /// </summary>
        private void ProcessSubNodes(TreeNode parent, OBDELIXCommandBarPopupControlCollection controls)
        {
            TreeNode childNode;
            OBDELIXCommandBarControl control;
            ListItem listItem;
            for (int i = 0; i < controls.Count; i++)
            {
                control = controls[i];
                childNode = new TreeNode();
                listItem = new ListItem(control);
                childNode.Tag = listItem;
                childNode.ImageIndex = SetImage(control);
                childNode.SelectedImageIndex = childNode.ImageIndex;
                // The node text is the caption, or the component's site name when the caption is
                // empty, so every control here must be sited.
                if (control.Caption != string.Empty)
                {
                    childNode.Text = control.Caption;
                }
                else
                {
                    childNode.Text = control.Site.Name;
                }

                parent.Nodes.Add(childNode);
                this.originalItems.Add(control);
                if (this.commandbarDesigner != null)
                {
                    // The parent tag comes from the control's owning collection, which must be a
                    // popup here. SynchronizeProps sends the properties only after AddControl has
                    // created the control in the preview.
                    this.commandbarDesigner.ToolBar.AddControl(this.GetControlType(control), ((OBDELIXCommandBarControl)(control.Collection.Owner as OBDELIXCommandBarPopup)).ControlTag, control.ControlTag, control.Caption);
                    this.SynchronizeProps(control);
                }

                if (control is OBDELIXCommandBarPopup)
                {
                    ProcessSubNodes(childNode, (control as OBDELIXCommandBarPopup).Controls);
                }
            }
        }
        /// <summary>
        /// Rebuilds the tree and the preview from scratch whenever the edited value changes; the
        /// old nodes and originalItems are cleared first. With a null EditValue the tree is simply
        /// left empty. Otherwise Context.Instance, which must be an OBDELIXCommandBar, becomes the
        /// root node, followed by one node per entry in Items and, through ProcessSubNodes, every
        /// nested popup control. The root is then selected and the tree expanded, and UpdateEnabled
        /// sends the root selection to the preview.
        /// </summary>
        protected override void OnEditValueChanged()
        {
            collectionUpdated = false;

            if (originalItems == null)
            {
                originalItems = new ArrayList();
            }
            originalItems.Clear();

            listBox.Nodes.Clear();

            if (this.EditValue != null)
            {
                ListItem listItem;
                TreeNode rootNode, childNode;
                OBDELIXCommandBar bar = null;
                OBDELIXCommandBarControl control = null;

                try
                {
                    // Both the tree and the preview are frozen for the bulk insert. The finally
                    // block unfreezes them even if building a node throws, so neither is left in
                    // update mode.
                    listBox.BeginUpdate();
                    if (this.commandbarDesigner != null)
                    {
                        this.commandbarDesigner.ToolBar.BeginUpdate(string.Empty);
                    }

                    // The title is chosen by the edited instance's type; the two specific menu
                    // types are tested before the general case.
                    if (base.Context.Instance is OBDELIXOlExplorerMainMenu)
                    {
                        this.Text = "OBDELIXOlExplorerMainMenu Controls Collection";
                    }
                    else if (base.Context.Instance is OBDELIXOlInspectorMainMenu)
                    {
                        this.Text = "OBDELIXOlInspectorMainMenu Controls Collection";
                    }
                    else
                    {
                        this.Text = "OBDELIXMainMenu Controls Collection";
                    }
                    propertyBrowser.Site = new PropertyGridSite(base.Context, propertyBrowser);

                    rootNode = new TreeNode();
                    bar = base.Context.Instance as OBDELIXCommandBar;
                    listItem = new ListItem(bar);
                    rootNode.Tag = listItem;
                    rootNode.ImageIndex = SetImage(bar);
                    rootNode.SelectedImageIndex = rootNode.ImageIndex;
                    if (bar.CommandBarName != string.Empty)
                    {
                        rootNode.Text = bar.CommandBarName;
                    }
                    else
                    {
                        rootNode.Text = bar.Site.Name;
                    }
                    listBox.Nodes.Add(rootNode);

                    if (this.commandbarDesigner != null)
                    {
                        // The bar is registered in the preview as the top element with an empty
                        // parent tag. Its controls are then added with the bar's CommandBarTag as
                        // their parent.
                        this.commandbarDesigner.ToolBar.AddControl(OBDELIXControlType.obdelixControlBar, string.Empty, bar.CommandBarTag, string.Empty);
                    }

                    // Items holds only the bar's direct controls; nested popup contents come from
                    // each popup's own Controls collection.
                    foreach (object item in this.Items)
                    {
                        control = item as OBDELIXCommandBarControl;
                        childNode = new TreeNode();
                        listItem = new ListItem(control);
                        childNode.Tag = listItem;
                        childNode.ImageIndex = SetImage(control);
                        childNode.SelectedImageIndex = childNode.ImageIndex;
                        if (control.Caption != string.Empty)
                        {
                            childNode.Text = control.Caption;
                        }
                        else
                        {
                            childNode.Text = control.Site.Name;
                        }

                        rootNode.Nodes.Add(childNode);
                        this.originalItems.Add(control);
                        if (this.commandbarDesigner != null)
                        {
                            this.commandbarDesigner.ToolBar.AddControl(this.GetControlType(control), bar.CommandBarTag, control.ControlTag, control.Caption);
                            this.SynchronizeProps(control);
                        }
                        if (control is OBDELIXCommandBarPopup)
                        {
                            ProcessSubNodes(childNode, (control as OBDELIXCommandBarPopup).Controls);
                        }
                    }
                }
                finally
                {
                    listBox.EndUpdate();
                    if (this.commandbarDesigner != null)
                    {
                        this.commandbarDesigner.ToolBar.EndUpdate(string.Empty);
                    }
                }

                // Runs after the finally block, so the tree and the preview are out of update mode
                // before UpdateEnabled sends the root selection.
                listBox.SelectedNode = rootNode;
                listBox.ExpandAll();

                UpdateEnabled();
            }
            // Item height is adjusted even when EditValue is null and the tree is empty.
            AdjustListBoxItemHeight();
        }

        private OBDELIXControlType GetControlType(OBDELIXCommandBarControl control)
        {
            // The order matters: specific types are tested before the base OBDELIXCommandBarControl
            // case. Advanced controls and plain controls both map to the external type. Null maps
            // to obdelixControlLastType.
            if (control is OBDELIXCommandBarButton)
            {
                return OBDELIXControlType.obdelixControlButton;
            }
            else if (control is OBDELIXCommandBarComboBox)
            {
                return OBDELIXControlType.obdelixControlComboBox;
            }
            else if (control is OBDELIXCommandBarEdit)
            {
                return OBDELIXControlType.obdelixControlEditBox;
            }
            else if (control is OBDELIXCommandBarDropDownList)
            {
                return OBDELIXControlType.obdelixControlDropDown;
            }
            else if (control is OBDELIXCommandBarPopup)
            {
                return OBDELIXControlType.obdelixControlMenu;
            }
            else if (control is OBDELIXCommandBarAdvancedControl)
            {
                return OBDELIXControlType.obdelixControlExternal;
            }
            else if (control != null)
            {
                return OBDELIXControlType.obdelixControlExternal;
            }
            return OBDELIXControlType.obdelixControlLastType;
        }

        /// <summary>
        /// Applies one changed property of a control to the preview by turning the property name
        /// into a preview property type. Names not listed below change nothing, though the
        /// BeginUpdate and EndUpdate pair for the control's tag still runs. Any exception, from the
        /// preview or from image handling, is shown in a message box and not passed to the caller.
        /// Without a preview the method does nothing.
        /// </summary>
        private void UpdateProps(OBDELIXCommandBarControl control, string propName, object oldValue, object newValue)
        {
            try
            {
                if (commandbarDesigner != null)
                {
                    try
                    {
                        commandbarDesigner.ToolBar.BeginUpdate(control.ControlTag);
                        if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "BeginGroup"))
                        {
                            commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropBegingGroup, newValue);
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "Caption"))
                        {
                            commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropCaption, newValue);
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "Enabled"))
                        {
                            commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropEnabled, newValue);
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "Height"))
                        {
                            commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropHeight, newValue);
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "Width"))
                        {
                            commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropWidth, newValue);
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "TooltipText"))
                        {
                            commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropTooltipText, newValue);
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "Visible"))
                        {
                            commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropVisible, newValue);
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "Style"))
                        {
                            // Button styles are renumbered by TranslateButtonStyle before sending;
                            // other control types pass the new Style value unchanged.
                            if (control is OBDELIXCommandBarButton)
                            {
                                commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropStyle, TranslateButtonStyle((OBDELIXMsoButtonStyle)newValue));
                            }
                            else
                            {
                                commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropStyle, newValue);
                            }
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "State"))
                        {
                            commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropState, newValue);
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "Image") || Projects.Common.Utilities.CompareOBDELIXStrings(propName, "ImageTransparentColor"))
                        {
                            IPicture picture = null;
                            try
                            {
                                if (control.AsButton.Image > -1)
                                {
                                    ImageList imgList = null;
                                    // A button without its own ImageList takes images from the
                                    // root component's Images property, found through the designer
                                    // host. With no host or no such property, imgList stays null
                                    // and a null picture is sent.
                                    if (control.AsButton.ImageList == null)
                                    {
                                        IDesignerHost host = this.Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
                                        if (host != null)
                                        {
                                            PropertyDescriptor descriptorImages = TypeDescriptor.GetProperties(host.RootComponent).Find("Images", false);
                                            if (descriptorImages != null)
                                            {
                                                imgList = (ImageList)descriptorImages.GetValue(host.RootComponent);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        imgList = control.AsButton.ImageList;
                                    }

                                    // The index must fall inside the list; for example, Image 3
                                    // needs at least four images.
                                    if (imgList != null && imgList.Images.Count > 0 && control.AsButton.Image < imgList.Images.Count)
                                    {
                                        Bitmap image = null;
                                        try
                                        {
                                            // MakeTransparent works on the clone, which is
                                            // disposed once converted, and the COM picture is
                                            // released after UpdatePicture in the outer finally. A
                                            // non-bitmap image makes the as-cast give null, and
                                            // then no picture is made.
                                            image = imgList.Images[control.AsButton.Image].Clone() as Bitmap;
                                            if (image != null)
                                            {
                                                // Transparency is applied only when
                                                // ImageTransparentColor differs from the known color
                                                // Transparent. Color equality also compares how a
                                                // color was named, so a color with the same ARGB
                                                // value built another way counts as different.
                                                if (!control.AsButton.ImageTransparentColor.Equals(System.Drawing.Color.FromKnownColor(KnownColor.Transparent)))
                                                {
                                                    image.MakeTransparent(control.AsButton.ImageTransparentColor);
                                                }
                                                picture = PictureConverter.ImageToIPicture(image);
                                            }
                                        }
                                        finally
                                        {
                                            if (image != null)
                                            {
                                                image.Dispose();
                                            }
                                        }
                                    }
                                }
                                commandbarDesigner.ToolBar.UpdatePicture(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropCachedPic, picture);
                            }
                            finally
                            {
                                if (picture != null)
                                {
                                    Marshal.ReleaseComObject(picture);
                                }
                            }
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "ImageList"))
                        {
                            // Unlike the Image case, this uses only the button's own ImageList.
                            // When newValue is null it sends a null picture without reading Image.
                            IPicture pict = null;
                            try
                            {
                                if (newValue != null && control.AsButton.Image > -1)
                                {
                                    ImageList imgList = control.AsButton.ImageList;
                                    if (imgList.Images.Count > 0 && control.AsButton.Image < imgList.Images.Count)
                                    {
                                        Bitmap image = null;
                                        try
                                        {
                                            image = imgList.Images[control.AsButton.Image].Clone() as Bitmap;
                                            if (image != null)
                                            {
                                                if (!control.AsButton.ImageTransparentColor.Equals(System.Drawing.Color.FromKnownColor(KnownColor.Transparent)))
                                                {
                                                    image.MakeTransparent(control.AsButton.ImageTransparentColor);
                                                }
                                                pict = PictureConverter.ImageToIPicture(image);
                                            }
                                        }
                                        finally
                                        {
                                            if (image != null)
                                            {
                                                image.Dispose();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An Image index that no longer fits the new list is reset
                                        // to -1 on the component itself, and null is still sent
                                        // for this call.
                                        control.AsButton.Image = -1;
                                    }
                                }
                                commandbarDesigner.ToolBar.UpdatePicture(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropCachedPic, pict);
                            }
                            finally
                            {
                                if (pict != null)
                                {
                                    Marshal.ReleaseComObject(pict);
                                }
                            }
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "Text"))
                        {
                            commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropText, newValue);
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "SelectedItemIndex"))
                        {
                            commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropIndex, newValue);
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "Items"))
                        {
                            // Item lists are sent as the ToString text of the Items collection;
                            // other control types ignore an Items change.
                            if (control is OBDELIXCommandBarComboBox)
                            {
                                commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropList, (control.AsComboBox.Items).ToString());
                            }
                            else if (control is OBDELIXCommandBarDropDownList)
                            {
                                commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropList, (control.AsDropDownList.Items).ToString());
                            }
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "ListIndex"))
                        {
                            // ListIndex is unboxed to int, so newValue must be a boxed int.
                            // ListIndex and SelectedItemIndex both set the same preview index
                            // property.
                            commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropIndex, (int)newValue);
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "DropDownLines"))
                        {
                            commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropLines, newValue);
                        }
                        else if (Projects.Common.Utilities.CompareOBDELIXStrings(propName, "DropDownWidth"))
                        {
                            commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropDropDownWidth, newValue);
                        }
                    }
                    finally
                    {
                        // EndUpdate always pairs the BeginUpdate above, even when an update call
                        // throws.
                        this.commandbarDesigner.ToolBar.EndUpdate(control.ControlTag);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Maps each OBDELIXMsoButtonStyle to the InternalButtonStyle with the same meaning. For
        /// example, obdelixMsoButtonCaption becomes baButtonCaption, whose value is 2. Any value
        /// not listed falls back to baButtonAutomatic, which is 0.
        /// </summary>
        private InternalButtonStyle TranslateButtonStyle(OBDELIXMsoButtonStyle style)
        {
            switch (style)
            {
                case OBDELIXMsoButtonStyle.obdelixMsoButtonAutomatic:
                    return InternalButtonStyle.baButtonAutomatic;
                case OBDELIXMsoButtonStyle.obdelixMsoButtonCaption:
                    return InternalButtonStyle.baButtonCaption;
                case OBDELIXMsoButtonStyle.obdelixMsoButtonIcon:
                    return InternalButtonStyle.baButtonIcon;
                case OBDELIXMsoButtonStyle.obdelixMsoButtonIconAndCaption:
                    return InternalButtonStyle.baButtonIconAndCaption;
                case OBDELIXMsoButtonStyle.obdelixMsoButtonIconAndCaptionBelow:
                    return InternalButtonStyle.baButtonIconAndCaptionBellow;
                case OBDELIXMsoButtonStyle.obdelixMsoButtonIconAndWrapCaption:
                    return InternalButtonStyle.baButtonIconAndWrapCaption;
                case OBDELIXMsoButtonStyle.obdelixMsoButtonIconAndWrapCaptionBelow:
                    return InternalButtonStyle.baButtonIconAndWrapCaptionBellow;
                case OBDELIXMsoButtonStyle.obdelixMsoButtonWrapCaption:
                    return InternalButtonStyle.baButtonWrapCaption;
                default:
                    return InternalButtonStyle.baButtonAutomatic;
            }
        }
        /// <summary>
        /// Sends a control's full current state to the preview right after AddControl. Common
        /// properties come first, then type-specific ones: for buttons the state, translated style
        /// and cached picture, and for combo boxes, drop-down lists and edits their list and text
        /// settings. Everything shares one try block, so the first failing call stops the rest and
        /// the error is shown in a message box. Does nothing without a preview.
        /// </summary>
        private void SynchronizeProps(OBDELIXCommandBarControl control)
        {
            try
            {
                if (commandbarDesigner != null)
                {
                    commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropBegingGroup, control.BeginGroup);
                    commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropCaption, control.Caption);
                    commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropEnabled, control.Enabled);
                    // Height is not sent for combo boxes; their other properties, Width included,
                    // are.
                    if (!(control is OBDELIXCommandBarComboBox))
                    {
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropHeight, control.Height);
                    }
                    commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropTooltipText, control.TooltipText);
                    commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropVisible, control.Visible);
                    commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropWidth, control.Width);
                    if (control is OBDELIXCommandBarButton)
                    {
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropState, control.AsButton.State);
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropStyle, TranslateButtonStyle(control.AsButton.Style));
                        // The picture follows the same rules as the Image case in UpdateProps. It
                        // uses the button's own ImageList or else the root component's Images,
                        // needs an index inside the list, and applies transparency unless the
                        // color is Transparent. Null is sent when any of these fails.
                        IPicture pict = null;
                        try
                        {
                            if (control.AsButton.Image > -1)
                            {
                                ImageList imgList = null;
                                if (control.AsButton.ImageList == null)
                                {
                                    IDesignerHost host = this.Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
                                    if (host != null)
                                    {
                                        PropertyDescriptor descriptorImages = TypeDescriptor.GetProperties(host.RootComponent).Find("Images", false);
                                        if (descriptorImages != null)
                                        {
                                            imgList = (ImageList)descriptorImages.GetValue(host.RootComponent);
                                        }
                                    }
                                }
                                else
                                {
                                    imgList = control.AsButton.ImageList;
                                }

                                if (imgList != null && imgList.Images.Count > 0 && control.AsButton.Image < imgList.Images.Count)
                                {
                                    Bitmap image = null;
                                    try
                                    {
                                        image = imgList.Images[control.AsButton.Image].Clone() as Bitmap;
                                        if (image != null)
                                        {
                                            if (!control.AsButton.ImageTransparentColor.Equals(System.Drawing.Color.FromKnownColor(KnownColor.Transparent)))
                                            {
                                                image.MakeTransparent(control.AsButton.ImageTransparentColor);
                                            }
                                            pict = PictureConverter.ImageToIPicture(image);
                                        }
                                    }
                                    finally
                                    {
                                        if (image != null)
                                        {
                                            image.Dispose();
                                        }
                                    }
                                }
                            }
                            commandbarDesigner.ToolBar.UpdatePicture(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropCachedPic, pict);
                        }
                        finally
                        {
                            if (pict != null)
                            {
                                Marshal.ReleaseComObject(pict);
                            }
                        }
                    }
                    // Only one of the three list-control branches runs, so their order decides
                    // which property set a control gets.
                    if (control is OBDELIXCommandBarComboBox)
                    {
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropList, (control.AsComboBox.Items).ToString());
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropText, control.AsComboBox.Text);
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropIndex, control.AsComboBox.ListIndex);
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropLines, control.AsComboBox.DropDownLines);
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropDropDownWidth, control.AsComboBox.DropDownWidth);
                        // Combo boxes, drop-down lists and edits are all cast to
                        // OBDELIXCustomCommandBarComboBox to read Style, so each of those types must
                        // derive from it.
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropStyle, ((OBDELIXCustomCommandBarComboBox)control.AsComboBox).Style);
                    }
                    else if (control is OBDELIXCommandBarDropDownList)
                    {
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropList, (control.AsDropDownList.Items).ToString());
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropText, control.AsDropDownList.Text);
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropIndex, control.AsDropDownList.ListIndex);
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropLines, control.AsDropDownList.DropDownLines);
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropDropDownWidth, control.AsDropDownList.DropDownWidth);
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropStyle, ((OBDELIXCustomCommandBarComboBox)control.AsDropDownList).Style);
                    }
                    else if (control is OBDELIXCommandBarEdit)
                    {
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropStyle, ((OBDELIXCustomCommandBarComboBox)control.AsEdit).Style);
                        commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.obdelixControlPropText, control.AsEdit.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }
        /// <summary>
        /// Returns the imageList1 index for a component. It matches the ImageIndex of the toolbar
        /// button that creates the same type (0 for a button through 6 for an advanced control),
        /// gives 10 for the bar itself and -1 for anything else. OBDELIXCommandBarAdvancedControl
        /// is tested before OBDELIXCommandBarControl, so when it is also one it gets 6 rather than
        /// 5.
        /// </summary>
        private int SetImage(object component)
        {
            if (component is OBDELIXCommandBar)
            {
                return 10;
            }
            else if (component is OBDELIXCommandBarButton)
            {
                return 0;
            }
            else if (component is OBDELIXCommandBarComboBox)
            {
                return 1;
            }
            else if (component is OBDELIXCommandBarDropDownList)
            {
                return 2;
            }
            else if (component is OBDELIXCommandBarEdit)
            {
                return 3;
            }
            else if (component is OBDELIXCommandBarPopup)
            {
                return 4;
            }
            else if (component is OBDELIXCommandBarAdvancedControl)
            {
                return 6;
            }
            else if (component is OBDELIXCommandBarControl)
            {
                return 5;
            }
            return -1;
        }
        #endregion Service

        #region Overrides
        /// <summary>
        /// Removal is allowed exactly when deleteButton is enabled. UpdateEnabled enables it only
        /// for a selected popup or plain control in an editable collection, never for the root bar.
        /// </summary>
        protected override bool IsRemoveItemAllowed()
        {
            return deleteButton.Enabled;
        }
        /// <summary>
        /// Starts with everything disabled except the style button, then enables actions for the
        /// selected node. Up and down need a previous or next sibling, adding children needs a
        /// selected bar or popup, and delete needs a popup or plain control, all subject to
        /// CollectionEditable. While allowSelection is true it also selects the same bar or control
        /// in the preview. The base version runs last.
        /// </summary>
        protected override void UpdateEnabled()
        {
            // Within this method, when no node is selected or the collection is read-only, only
            // the style button stays enabled.
            bool enable = (listBox.SelectedNode != null && CollectionEditable);

            propertyBrowser.Enabled = enable;
            for (int i = 0; i < topToolBar.Buttons.Count; i++)
            {
                topToolBar.Buttons[i].Enabled = false;
            }
            styleButton.Enabled = true;

            for (int i = 0; i < contextMenu.MenuItems.Count; i++)
            {
                contextMenu.MenuItems[i].Enabled = false;
            }

            upButton.Enabled = false;
            downButton.Enabled = false;

            if (enable)
            {
                if (listBox.SelectedNode.PrevNode != null)
                {
                    upButton.Enabled = true;
                    upMenuItem.Enabled = true;
                }
                if (listBox.SelectedNode.NextNode != null)
                {
                    downButton.Enabled = true;
                    downMenuItem.Enabled = true;
                }
                if (listBox.SelectedNode.Parent != null)
                {
                    object parentItem = ((ListItem)(listBox.SelectedNode.Parent.Tag)).Value;
                }

                object item = ((ListItem)listBox.SelectedNode.Tag).Value;
                // Only the bar offers advanced controls as children, and the bar itself cannot be
                // deleted, so delete stays disabled here.
                if (item is OBDELIXCommandBar)
                {
                    buttonButton.Enabled = this.CollectionEditable;
                    comboButton.Enabled = this.CollectionEditable;
                    dropdownButton.Enabled = this.CollectionEditable;
                    textButton.Enabled = this.CollectionEditable;
                    popupButton.Enabled = this.CollectionEditable;
                    controlButton.Enabled = this.CollectionEditable;
                    advancedButton.Enabled = this.CollectionEditable;
                    buttonMenuItem.Enabled = this.CollectionEditable;
                    comboMenuItem.Enabled = this.CollectionEditable;
                    dropdownMenuItem.Enabled = this.CollectionEditable;
                    textMenuItem.Enabled = this.CollectionEditable;
                    popupMenuItem.Enabled = this.CollectionEditable;
                    controlMenuItem.Enabled = this.CollectionEditable;
                    advMenuItem.Enabled = this.CollectionEditable;
                    if (allowSelection)
                    {
                        if (this.commandbarDesigner != null)
                        {
                            this.commandbarDesigner.ToolBar.SelectControl((item as OBDELIXCommandBar).CommandBarTag);
                        }
                    }
                }
                else if (item is OBDELIXCommandBarPopup)
                {
                    buttonButton.Enabled = this.CollectionEditable;
                    comboButton.Enabled = this.CollectionEditable;
                    dropdownButton.Enabled = this.CollectionEditable;
                    textButton.Enabled = this.CollectionEditable;
                    popupButton.Enabled = this.CollectionEditable;
                    controlButton.Enabled = this.CollectionEditable;
                    deleteButton.Enabled = this.CollectionEditable;
                    buttonMenuItem.Enabled = this.CollectionEditable;
                    comboMenuItem.Enabled = this.CollectionEditable;
                    dropdownMenuItem.Enabled = this.CollectionEditable;
                    textMenuItem.Enabled = this.CollectionEditable;
                    popupMenuItem.Enabled = this.CollectionEditable;
                    controlMenuItem.Enabled = this.CollectionEditable;
                    if (allowSelection)
                    {
                        if (this.commandbarDesigner != null)
                        {
                            this.commandbarDesigner.ToolBar.SelectControl(((OBDELIXCommandBarControl)(item as OBDELIXCommandBarPopup)).ControlTag);
                        }
                    }
                }
                else
                {
                    deleteButton.Enabled = this.CollectionEditable;
                    deleteMenuItem.Enabled = this.CollectionEditable;
                    if (allowSelection)
                    {
                        if (this.commandbarDesigner != null)
                        {
                            this.commandbarDesigner.ToolBar.SelectControl((item as OBDELIXCommandBarControl).ControlTag);
                        }
                    }
                }
            }
            base.UpdateEnabled();
        }
        /// <summary>
        /// Links the tree to the shared image list and context menu, then tags the toolbar buttons.
        /// A Type tag is a control type that CreateAndAddInstance builds, and a string tag is a
        /// command.
        /// </summary>
        private void OBDELIXTreeViewEditorForm_Load(object sender, EventArgs e)
        {
            listBox.ImageList = this.imageList1;
            listBox.ContextMenu = contextMenu;

            buttonButton.Tag = typeof(OBDELIXCommandBarButton);
            comboButton.Tag = typeof(OBDELIXCommandBarComboBox);
            dropdownButton.Tag = typeof(OBDELIXCommandBarDropDownList);
            textButton.Tag = typeof(OBDELIXCommandBarEdit);
            popupButton.Tag = typeof(OBDELIXCommandBarPopup);
            controlButton.Tag = typeof(OBDELIXCommandBarControl);
            advancedButton.Tag = typeof(OBDELIXCommandBarAdvancedControl);

            deleteButton.Tag = "remove";
            moveupButton.Tag = "up";
            movedownButton.Tag = "down";
            styleButton.Tag = "style";

            // Goes through the same handler as a menu click, so the check mark and, when a preview
            // exists, the preview style match currentStyle from the start. For example,
            // currentStyle 1 selects entry 0.
            styleMenu_Click(styleContextMenu.MenuItems[currentStyle - 1], EventArgs.Empty);
        }
        /// <summary>
        /// Runs the toolbar button at the same index as the clicked menu entry, so the menu reuses
        /// the buttons' Tags. 'remove', 'up' and 'down' call the remove and move handlers, and a
        /// Type creates that control under the selected bar or popup. For moves, the base form's
        /// upButton and downButton are passed as sender instead of the toolbar button.
        /// </summary>
        private void menuItem_Click(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            ToolBarButton button = topToolBar.Buttons[item.Index];
            if (button.Tag is string)
            {
                if (Projects.Common.Utilities.CompareOBDELIXStrings((string)button.Tag, "remove"))
                {
                    RemoveButtonClick(button, EventArgs.Empty);
                }
                else if (Projects.Common.Utilities.CompareOBDELIXStrings((string)button.Tag, "up"))
                {
                    UpButtonClick(upButton, EventArgs.Empty);
                }
                else if (Projects.Common.Utilities.CompareOBDELIXStrings((string)button.Tag, "down"))
                {
                    DownButtonClick(downButton, EventArgs.Empty);
                }
            }
            else if (button.Tag is Type)
            {
                CreateAndAddInstance(button.Tag as Type);
            }
        }
        /// <summary>
        /// Paints an owner-drawn entry with MenuHelper: the background first, highlighted when
        /// selected, then either a separator or the text with the icon of the toolbar button at the
        /// same index. An index beyond the toolbar passes -1 as the image index.
        /// </summary>
        private void menuItem_DrawItem(object sender, DrawItemEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            MenuHelper helper = new MenuHelper(item, e.Graphics, imageList1);

            bool bSelected = ((e.State & DrawItemState.Selected) > 0);
            helper.DrawBackground(e.Bounds, bSelected);

            if (helper.IsSeperator())
            {
                helper.DrawSeperator(e.Bounds);
                return;
            }

            int imgIndex = -1;
            if (item.Index < topToolBar.Buttons.Count)
            {
                imgIndex = topToolBar.Buttons[item.Index].ImageIndex;
            }

            helper.DrawMenu(e.Bounds, bSelected, imgIndex);
        }
        /// <summary>
        /// Takes both sizes from a MenuHelper built on the same item and image list used when
        /// drawing.
        /// </summary>
        private void menuItem_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            MenuHelper helper = new MenuHelper(item, e.Graphics, imageList1);
            e.ItemHeight = helper.CalcHeight();
            e.ItemWidth = helper.CalcWidth();
        }
        /// <summary>
        /// Asks for confirmation, then removes the selected node's control. An item created this
        /// session and still in createdItems is simply destroyed and forgotten. An original item
        /// must pass CanRemoveInstance, is destroyed, and Items is rebuilt. Either way the preview
        /// drops the control by its ControlTag. Then the previous sibling, else the parent, else
        /// the next visible node is selected; deleting a popup's first child selects the popup.
        /// </summary>
        protected override void RemoveButtonClick(object sender, EventArgs e)
        {
            TreeNode focusedNode = null;
            TreeNode parentNode = null;
            TreeNode prevNode = null;

            if (listBox.SelectedNode != null)
            {
                object ownerItem = null;
                ListItem listItem = ((ListItem)(listBox.SelectedNode.Tag));
                if (MessageBox.Show("Would you like to delete the '" + this.GetDisplayShortText(listItem) + "' control?",
                    "ObroVik .NET", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    return;
                }
                // The editor is marked dirty as soon as the user confirms, before the removal is
                // attempted.
                this.dirty = true;
                parentNode = listBox.SelectedNode.Parent;
                if (parentNode != null)
                {
                    ownerItem = ((ListItem)(parentNode.Tag)).Value;
                }
                // The neighbours are read before removal, because a removed node no longer has a
                // Parent or siblings to read.
                prevNode = listBox.SelectedNode.PrevNode;
                focusedNode = listBox.SelectedNode.NextVisibleNode;

                // remove the object
                try
                {
                    listBox.BeginUpdate();
                    // createdItems only holds controls added straight to the edited bar (see
                    // CreateAndAddInstance), so controls added inside popups take the
                    // original-item path.
                    if (createdItems != null && createdItems.Contains(listItem.Value))
                    {
                        // Remove from newly added list
                        this.DestroyInstance(listItem.Value);
                        createdItems.Remove(listItem.Value);
                        listBox.SelectedNode.Remove();
                        listBox.SelectedNode = null;
                    }
                    else
                    {
                        // Remove from orginal list
                        try
                        {
                            // allow inheriting classes to perform cleanup before removing the item from the collection
                            if (!CanRemoveInstance(listItem.Value))
                            {
                                // This exception is caught just below and shown by DisplayError,
                                // so a refused removal leaves the node in place.
                                throw new Exception("The collection editor can't remove the '" + this.GetDisplayText(listItem) + "' item.");
                            }
                            else
                            {
                                DestroyInstance(listItem.Value);

                                // remove from Controls property
                                if (ownerItem is OBDELIXCommandBarPopup)
                                {
                                    OBDELIXCommandBarPopupControlCollection controls = (ownerItem as OBDELIXCommandBarPopup).Controls;
                                    TypeDescriptor.GetProperties(ownerItem)["Controls"].SetValue(ownerItem, controls.Copy());
                                    ((IList)controls).Clear();
                                    controls.Dispose();
                                }

                                listBox.SelectedNode.Remove();
                                listBox.SelectedNode = null;

                                // Items mirrors only the root's direct children in tree order;
                                // nested controls stay in their popups' collections.
                                object[] items = new object[listBox.Nodes[0].Nodes.Count];
                                for (int i = 0; i < items.Length; i++)
                                {
                                    items[i] = ((ListItem)listBox.Nodes[0].Nodes[i].Tag).Value;
                                }
                                this.Items = items;
                            }
                        }
                        catch (Exception ex)
                        {
                            this.DisplayError(ex);
                        }
                    }

                    // Update designer
                    if (this.commandbarDesigner != null)
                    {
                        this.commandbarDesigner.ToolBar.BeginUpdate(string.Empty);
                        OBDELIXCommandBarControl control = listItem.Value as OBDELIXCommandBarControl;
                        this.commandbarDesigner.ToolBar.DeleteControl(control.ControlTag);
                        this.commandbarDesigner.ToolBar.EndUpdate(string.Empty);
                    }
                }
                finally
                {
                    listBox.EndUpdate();
                }
            }

            // make sure a node is selected
            if (prevNode != null)
            {
                listBox.SelectedNode = prevNode;
            }
            else if (parentNode != null)
            {
                listBox.SelectedNode = parentNode;
            }
            else if (focusedNode != null)
            {
                listBox.SelectedNode = focusedNode;
            }
            // The base handler runs after the reselection. It is skipped entirely when the user
            // answers No.
            base.RemoveButtonClick(sender, e);
        }
        /// <summary>
        /// Moves the selected control one place up among its siblings. The node is cloned, the
        /// original node and item are removed, and both are inserted at the previous sibling's
        /// position. With [A, B, C] and C selected, B is at index 1; removing C gives [A, B], and
        /// inserting C at 1 gives [A, C, B]. A selected node with a parent is required, which the
        /// root lacks.
        /// </summary>
        protected override void UpButtonClick(object sender, EventArgs e)
        {
            TreeNode parentNode = listBox.SelectedNode.Parent;
            ListItem parentItem = (ListItem)parentNode.Tag;
            IList parentCollection = null;
            if (parentItem.Value is OBDELIXCommandBar)
            {
                parentCollection = (parentItem.Value as OBDELIXCommandBar).Controls;
            }
            else if (parentItem.Value is OBDELIXCommandBarPopup)
            {
                parentCollection = (parentItem.Value as OBDELIXCommandBarPopup).Controls;
            }
            if (parentCollection != null && listBox.SelectedNode.PrevNode != null)
            {
                TreeNode oldPrevNode = listBox.SelectedNode.PrevNode;
                ListItem oldPrevItem = (ListItem)oldPrevNode.Tag;

                // The index is taken before the removal. The moved item comes after its previous
                // sibling, so removing it does not shift that index.
                int index = parentCollection.IndexOf(oldPrevItem.Value);
                if (index > -1)
                {
                    object newItem = null;
                    dirty = true;
                    bool bExpanded = listBox.SelectedNode.IsExpanded;
                    TreeNode newNode = listBox.SelectedNode.Clone() as TreeNode;
                    newItem = ((ListItem)newNode.Tag).Value;
                    listBox.SelectedNode.Remove();
                    listBox.SelectedNode = null;
                    parentCollection.GetType().InvokeMember("Remove", System.Reflection.BindingFlags.InvokeMethod, null, parentCollection, new object[] { newItem });
                    // Relies on the parent's child nodes being in the same order as its
                    // collection, so that the node and the item land in matching slots.
                    parentNode.Nodes.Insert(oldPrevNode.Index, newNode);
                    parentCollection.Insert(index, newItem);

                    if (this.commandbarDesigner != null)
                    {
                        OBDELIXCommandBarControl control = newItem as OBDELIXCommandBarControl;
                        if (control.Collection.Owner is OBDELIXCommandBar)
                        {
                            OBDELIXCommandBar owner = control.Collection.Owner as OBDELIXCommandBar;

                            this.commandbarDesigner.ToolBar.BeginUpdate(owner.CommandBarTag);
                            // The preview gets the same owner and index, so its order follows the
                            // collection's.
                            this.commandbarDesigner.ToolBar.SetParent(owner.CommandBarTag, control.ControlTag, index);
                            this.commandbarDesigner.ToolBar.EndUpdate(owner.CommandBarTag);
                        }
                        else if (control.Collection.Owner is OBDELIXCommandBarPopup)
                        {
                            OBDELIXCommandBarPopup owner = control.Collection.Owner as OBDELIXCommandBarPopup;

                            this.commandbarDesigner.ToolBar.BeginUpdate(((OBDELIXCommandBarControl)owner).ControlTag);
                            this.commandbarDesigner.ToolBar.SetParent(((OBDELIXCommandBarControl)owner).ControlTag, control.ControlTag, index);
                            this.commandbarDesigner.ToolBar.EndUpdate(((OBDELIXCommandBarControl)owner).ControlTag);
                        }
                    }

                    // The edited root bar's collection is changed in place. Any other parent gets
                    // a copy set through its Controls property, after which the old collection is
                    // cleared and disposed.
                    if (!this.Context.Instance.Equals(parentItem.Value))
                    {
                        if (parentItem.Value is OBDELIXCommandBar)
                        {
                            TypeDescriptor.GetProperties(parentItem.Value)["Controls"].SetValue(parentItem.Value, (parentCollection as OBDELIXCommandBarControlCollection).Copy());
                            parentCollection.Clear();
                            (parentCollection as OBDELIXCommandBarControlCollection).Dispose();
                        }
                        else if (parentItem.Value is OBDELIXCommandBarPopup)
                        {
                            TypeDescriptor.GetProperties(parentItem.Value)["Controls"].SetValue(parentItem.Value, (parentCollection as OBDELIXCommandBarPopupControlCollection).Copy());
                            parentCollection.Clear();
                            (parentCollection as OBDELIXCommandBarPopupControlCollection).Dispose();
                        }
                    }

                    listBox.SelectedNode = newNode;
                    // ExpandAll reopens the clone, which is a new node; it expands every
                    // descendant, not only the node itself.
                    if (bExpanded)
                    {
                        listBox.SelectedNode.ExpandAll();
                    }
                }
            }
            base.UpButtonClick(sender, e);
        }
        /// <summary>
        /// Moves the selected control one place down by lifting its next sibling above it, rather
        /// than moving the selected node. With [A, B, C] and A selected, A is at index 0; B is
        /// cloned and removed, giving [A, C], and inserting B at 0 gives [B, A, C]. A stays
        /// selected, and the sibling's expanded state carries over to its clone.
        /// </summary>
        protected override void DownButtonClick(object sender, EventArgs e)
        {
            TreeNode parentNode = listBox.SelectedNode.Parent;
            ListItem parentItem = (ListItem)parentNode.Tag;
            IList parentCollection = null;
            if (parentItem.Value is OBDELIXCommandBar)
            {
                parentCollection = (parentItem.Value as OBDELIXCommandBar).Controls;
            }
            else if (parentItem.Value is OBDELIXCommandBarPopup)
            {
                parentCollection = (parentItem.Value as OBDELIXCommandBarPopup).Controls;
            }
            if (parentCollection != null && listBox.SelectedNode.NextNode != null)
            {
                TreeNode oldNode = listBox.SelectedNode;
                ListItem oldItem = (ListItem)oldNode.Tag;

                // The selected item's index is the slot the next sibling takes; removing the later
                // sibling does not change it.
                int index = parentCollection.IndexOf(oldItem.Value);
                if (index > -1)
                {
                    object newItem = null;
                    dirty = true;
                    bool bExpanded = listBox.SelectedNode.NextNode.IsExpanded;
                    TreeNode newNode = listBox.SelectedNode.NextNode.Clone() as TreeNode;
                    newItem = ((ListItem)newNode.Tag).Value;
                    listBox.SelectedNode.NextNode.Remove();
                    listBox.SelectedNode = null;
                    parentCollection.GetType().InvokeMember("Remove", System.Reflection.BindingFlags.InvokeMethod, null, parentCollection, new object[] { newItem });
                    parentNode.Nodes.Insert(oldNode.Index, newNode);
                    parentCollection.Insert(index, newItem);

                    if (this.commandbarDesigner != null)
                    {
                        OBDELIXCommandBarControl control = newItem as OBDELIXCommandBarControl;
                        if (control.Collection.Owner is OBDELIXCommandBar)
                        {
                            OBDELIXCommandBar owner = control.Collection.Owner as OBDELIXCommandBar;

                            this.commandbarDesigner.ToolBar.BeginUpdate(owner.CommandBarTag);
                            this.commandbarDesigner.ToolBar.SetParent(owner.CommandBarTag, control.ControlTag, index);
                            this.commandbarDesigner.ToolBar.EndUpdate(owner.CommandBarTag);
                        }
                        else if (control.Collection.Owner is OBDELIXCommandBarPopup)
                        {
                            OBDELIXCommandBarPopup owner = control.Collection.Owner as OBDELIXCommandBarPopup;

                            this.commandbarDesigner.ToolBar.BeginUpdate(((OBDELIXCommandBarControl)owner).ControlTag);
                            this.commandbarDesigner.ToolBar.SetParent(((OBDELIXCommandBarControl)owner).ControlTag, control.ControlTag, index);
                            this.commandbarDesigner.ToolBar.EndUpdate(((OBDELIXCommandBarControl)owner).ControlTag);
                        }
                    }

                    if (!this.Context.Instance.Equals(parentItem.Value))
                    {
                        if (parentItem.Value is OBDELIXCommandBar)
                        {
                            TypeDescriptor.GetProperties(parentItem.Value)["Controls"].SetValue(parentItem.Value, (parentCollection as OBDELIXCommandBarControlCollection).Copy());
                            parentCollection.Clear();
                            (parentCollection as OBDELIXCommandBarControlCollection).Dispose();
                        }
                        else if (parentItem.Value is OBDELIXCommandBarPopup)
                        {
                            TypeDescriptor.GetProperties(parentItem.Value)["Controls"].SetValue(parentItem.Value, (parentCollection as OBDELIXCommandBarPopupControlCollection).Copy());
                            parentCollection.Clear();
                            (parentCollection as OBDELIXCommandBarPopupControlCollection).Dispose();
                        }
                    }

                    listBox.SelectedNode = oldNode;
                    if (bExpanded)
                    {
                        newNode.ExpandAll();
                    }
                }
            }
            base.DownButtonClick(sender, e);
        }
        /// <summary>
        /// Outdents the selected control: it leaves its parent (newParentNode) and goes into the
        /// grandparent just after that parent. With root R holding [P, X] and P holding [a, b],
        /// moving a gives index 0 + 1 = 1, so R becomes [P, a, X]. Bars and advanced controls never
        /// move, and nothing happens without a grandparent. Only a popup grandparent's Controls is
        /// reassigned with a copy afterwards.
        /// </summary>
        protected override void LeftButtonClick(object sender, EventArgs e)
        {
            if (listBox.SelectedNode != null)
            {
                TreeNode selectedNode = listBox.SelectedNode;
                object selectedItem = ((ListItem)(selectedNode.Tag)).Value;
                if (!(selectedItem is OBDELIXCommandBar || selectedItem is OBDELIXCommandBarAdvancedControl))
                {
                    TreeNode parentNode = null;
                    TreeNode newParentNode = selectedNode.Parent;
                    if (newParentNode != null)
                    {
                        parentNode = newParentNode.Parent;
                    }
                    if (newParentNode != null && parentNode != null)
                    {
                        dirty = true;
                        object newParent = ((ListItem)(newParentNode.Tag)).Value;
                        object parent = ((ListItem)(parentNode.Tag)).Value;
                        // Read before the node moves. The parent node itself stays where it is, so
                        // this index is still right after the removal.
                        int index = newParentNode.Index + 1;

                        if (parent is OBDELIXCommandBar || parent is OBDELIXCommandBarPopup)
                        {
                            IList newParentCollection = null;
                            if (newParent is OBDELIXCommandBar)
                            {
                                newParentCollection = (newParent as OBDELIXCommandBar).Controls;
                            }
                            else if (newParent is OBDELIXCommandBarPopup)
                            {
                                newParentCollection = (newParent as OBDELIXCommandBarPopup).Controls;
                            }
                            newParentNode.Nodes.Remove(selectedNode);
                            newParentCollection.GetType().InvokeMember("Remove", System.Reflection.BindingFlags.InvokeMethod, null, newParentCollection, new object[] { selectedItem });
                            if (parent is OBDELIXCommandBar)
                            {
                                OBDELIXCommandBarControlCollection parentCollection = (parent as OBDELIXCommandBar).Controls;
                                parentNode.Nodes.Insert(index, selectedNode);
                                ((IList)parentCollection).Insert(index, selectedItem);

                                if (this.commandbarDesigner != null)
                                {
                                    this.commandbarDesigner.ToolBar.BeginUpdate((parent as OBDELIXCommandBar).CommandBarTag);
                                    // The preview position is read back from the collection after
                                    // the insert, so it is the item's actual index.
                                    this.commandbarDesigner.ToolBar.SetParent((parent as OBDELIXCommandBar).CommandBarTag, (selectedItem as OBDELIXCommandBarControl).ControlTag, ((OBDELIXBaseControlCollection)parentCollection).IndexOf(selectedItem as OBDELIXCommandBarControl));
                                    this.commandbarDesigner.ToolBar.EndUpdate((parent as OBDELIXCommandBar).CommandBarTag);
                                }
                                listBox.SelectedNode = selectedNode;
                            }
                            else if (parent is OBDELIXCommandBarPopup)
                            {
                                OBDELIXCommandBarPopupControlCollection parentCollection = (parent as OBDELIXCommandBarPopup).Controls;
                                parentNode.Nodes.Insert(index, selectedNode);
                                ((IList)parentCollection).Insert(index, selectedItem);

                                if (this.commandbarDesigner != null)
                                {
                                    this.commandbarDesigner.ToolBar.BeginUpdate(((OBDELIXCommandBarControl)(parent as OBDELIXCommandBarPopup)).ControlTag);
                                    this.commandbarDesigner.ToolBar.SetParent(((OBDELIXCommandBarControl)(parent as OBDELIXCommandBarPopup)).ControlTag, (selectedItem as OBDELIXCommandBarControl).ControlTag, ((OBDELIXBaseControlCollection)parentCollection).IndexOf(selectedItem as OBDELIXCommandBarControl));
                                    this.commandbarDesigner.ToolBar.EndUpdate(((OBDELIXCommandBarControl)(parent as OBDELIXCommandBarPopup)).ControlTag);
                                }
                                TypeDescriptor.GetProperties(parent)["Controls"].SetValue(parent, parentCollection.Copy());
                                ((IList)parentCollection).Clear();
                                parentCollection.Dispose();
                                listBox.SelectedNode = selectedNode;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Indents the selected control: it leaves its parent and becomes the last child of its
        /// previous sibling, which must be a bar or popup. With P holding [a] followed by sibling
        /// X, selecting X gives index P.Controls.Count = 1, so P becomes [a, X]. Bars and advanced
        /// controls never move, and a first child has no previous sibling, so nothing happens for
        /// it.
        /// </summary>
        protected override void RightButtonClick(object sender, EventArgs e)
        {
            if (listBox.SelectedNode != null)
            {
                TreeNode selectedNode = listBox.SelectedNode;
                object selectedItem = ((ListItem)(selectedNode.Tag)).Value;
                if (!(selectedItem is OBDELIXCommandBar || selectedItem is OBDELIXCommandBarAdvancedControl))
                {
                    TreeNode parentNode = null;
                    TreeNode newParentNode = selectedNode.Parent;
                    if (newParentNode != null)
                    {
                        parentNode = selectedNode.PrevNode;
                    }
                    if (newParentNode != null && parentNode != null)
                    {
                        object newParent = ((ListItem)(newParentNode.Tag)).Value;
                        object parent = ((ListItem)(parentNode.Tag)).Value;
                        if (parent is OBDELIXCommandBar || parent is OBDELIXCommandBarPopup)
                        {
                            dirty = true;
                            IList newParentCollection = null;
                            if (newParent is OBDELIXCommandBar)
                            {
                                newParentCollection = (newParent as OBDELIXCommandBar).Controls;
                            }
                            else if (newParent is OBDELIXCommandBarPopup)
                            {
                                newParentCollection = (newParent as OBDELIXCommandBarPopup).Controls;
                            }
                            newParentNode.Nodes.Remove(selectedNode);
                            newParentCollection.GetType().InvokeMember("Remove", System.Reflection.BindingFlags.InvokeMethod, null, newParentCollection, new object[] { selectedItem });
                            // A popup that loses the item gets a copy of its collection set
                            // through Controls at once. newParentCollection is then fetched again,
                            // so it refers to the new collection.
                            if (newParent is OBDELIXCommandBarPopup)
                            {
                                TypeDescriptor.GetProperties(newParent)["Controls"].SetValue(newParent, newParentCollection.GetType().InvokeMember("Copy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, newParentCollection, null));
                                newParentCollection.Clear();
                                newParentCollection.GetType().InvokeMember("Dispose", System.Reflection.BindingFlags.InvokeMethod, null, newParentCollection, null);
                                newParentCollection = (newParent as OBDELIXCommandBarPopup).Controls;
                            }

                            if (parent is OBDELIXCommandBar)
                            {
                                OBDELIXCommandBarControlCollection parentCollection = (parent as OBDELIXCommandBar).Controls;
                                // Appends at the end. The tree insert uses the same count, which
                                // relies on the node's children mirroring its collection.
                                int index = parentCollection.Count;
                                parentNode.Nodes.Insert(index, selectedNode);
                                ((IList)parentCollection).Insert(index, selectedItem);

                                if (this.commandbarDesigner != null)
                                {
                                    this.commandbarDesigner.ToolBar.BeginUpdate((parent as OBDELIXCommandBar).CommandBarTag);
                                    this.commandbarDesigner.ToolBar.SetParent((parent as OBDELIXCommandBar).CommandBarTag, (selectedItem as OBDELIXCommandBarControl).ControlTag, ((OBDELIXBaseControlCollection)parentCollection).IndexOf(selectedItem as OBDELIXCommandBarControl));
                                    this.commandbarDesigner.ToolBar.EndUpdate((parent as OBDELIXCommandBar).CommandBarTag);
                                }
                                listBox.SelectedNode = selectedNode;
                            }
                            else if (parent is OBDELIXCommandBarPopup)
                            {
                                OBDELIXCommandBarPopupControlCollection parentCollection = (parent as OBDELIXCommandBarPopup).Controls;
                                int index = parentCollection.Count;
                                parentNode.Nodes.Insert(index, selectedNode);
                                ((IList)parentCollection).Insert(index, selectedItem);

                                if (this.commandbarDesigner != null)
                                {
                                    this.commandbarDesigner.ToolBar.BeginUpdate(((OBDELIXCommandBarControl)(parent as OBDELIXCommandBarPopup)).ControlTag);
                                    this.commandbarDesigner.ToolBar.SetParent(((OBDELIXCommandBarControl)(parent as OBDELIXCommandBarPopup)).ControlTag, (selectedItem as OBDELIXCommandBarControl).ControlTag, ((OBDELIXBaseControlCollection)parentCollection).IndexOf(selectedItem as OBDELIXCommandBarControl));
                                    this.commandbarDesigner.ToolBar.EndUpdate(((OBDELIXCommandBarControl)(parent as OBDELIXCommandBarPopup)).ControlTag);
                                }
                                TypeDescriptor.GetProperties(parent)["Controls"].SetValue(parent, parentCollection.Copy());
                                ((IList)parentCollection).Clear();
                                parentCollection.Dispose();
                                listBox.SelectedNode = selectedNode;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Marks the editor dirty when any original item changes, compared by reference, and keeps
        /// the tree and preview in line. A bar's CommandBarName or Name change, or a control's
        /// Caption or Name change, refreshes the selected node's text; the selected node is assumed
        /// to hold the changed component. Every control change also goes to UpdateProps, whose
        /// mapping decides whether the preview is touched.
        /// </summary>
        protected override void ComponentChanged(ComponentChangedEventArgs e)
        {
            if (!dirty)
            {
                foreach (object item in this.originalItems)
                {
                    if (item == e.Component)
                    {
                        this.dirty = true;
                        break;
                    }
                }
            }

            if (e.Component is OBDELIXCommandBar)
            {
                if (Projects.Common.Utilities.CompareOBDELIXStrings(e.Member.Name, "CommandBarName") || Projects.Common.Utilities.CompareOBDELIXStrings(e.Member.Name, "Name"))
                {
                    if (listBox.SelectedNode != null)
                    {
                        OBDELIXCommandBar component = ((ListItem)listBox.SelectedNode.Tag).Value as OBDELIXCommandBar;
                        if (component.CommandBarName != string.Empty)
                        {
                            listBox.SelectedNode.Text = component.CommandBarName;
                        }
                        else
                        {
                            listBox.SelectedNode.Text = ((System.ComponentModel.Component)component).Site.Name;
                        }
                    }
                }
            }
            if (e.Component is OBDELIXCommandBarControl)
            {
                if (Projects.Common.Utilities.CompareOBDELIXStrings(e.Member.Name, "Caption") || Projects.Common.Utilities.CompareOBDELIXStrings(e.Member.Name, "Name"))
                {
                    if (listBox.SelectedNode != null)
                    {
                        OBDELIXCommandBarControl component = ((ListItem)listBox.SelectedNode.Tag).Value as OBDELIXCommandBarControl;
                        if (component.Caption != string.Empty)
                        {
                            listBox.SelectedNode.Text = component.Caption;
                        }
                        else
                        {
                            listBox.SelectedNode.Text = component.Site.Name;
                        }
                    }

                    UpdateProps((OBDELIXCommandBarControl)e.Component, e.Member.Name, e.OldValue, e.NewValue);
                }
                else
                {
                    UpdateProps((OBDELIXCommandBarControl)e.Component, e.Member.Name, e.OldValue, e.NewValue);
                }
            }
        }

        /// <summary>
        /// Creates the node for a new control under nodes, labelled with its caption or site name.
        /// When a preview exists, the control is registered there under parentTag with its full
        /// property state. The caller wraps this call in BeginUpdate and EndUpdate.
        /// </summary>
        private TreeNode AddInstance(TreeNodeCollection nodes, OBDELIXCommandBarControl control, string parentTag)
        {
            ListItem item = new ListItem(control);
            TreeNode node = new TreeNode();
            node.Tag = item;

            node.ImageIndex = SetImage(control);
            node.SelectedImageIndex = node.ImageIndex;
            string caption = control.Caption;
            if (caption != string.Empty)
            {
                node.Text = caption;
            }
            else
            {
                node.Text = control.Site.Name;
            }
            nodes.Add(node);
            if (commandbarDesigner != null)
            {
                this.commandbarDesigner.ToolBar.AddControl(GetControlType(control), parentTag, control.ControlTag, control.Caption);
                this.SynchronizeProps(control);
            }
            return node;
        }
        /// <summary>
        /// Creates a control of the given type as the last child of the selected bar or popup;
        /// UpdateEnabled enables creation only for those selections. The control joins the parent
        /// collection through its Add method, and a nested popup's collection is committed through
        /// its Controls property. Then the node and preview entry are added and Items is rebuilt
        /// from the root's direct children. Any error is shown by DisplayError.
        /// </summary>
        private void CreateAndAddInstance(Type type)
        {
            IList parentCollection = null;
            object parentItem = null;
            object item = null;
            OBDELIXCommandBarControl control = null;
            TreeNode parentNode = null;
            TreeNode node = null;

            try
            {
                if (listBox.SelectedNode != null)
                {
                    parentNode = listBox.SelectedNode.Parent;
                    if (parentNode != null)
                    {
                        parentItem = ((ListItem)parentNode.Tag).Value;
                    }
                    item = ((ListItem)listBox.SelectedNode.Tag).Value;
                }

                // With no selected node, item stays null and nothing is created.
                if (item != null)
                {
                    // A result that is not an OBDELIXCommandBarControl makes control null, and
                    // nothing further happens.
                    control = CreateInstance(type) as OBDELIXCommandBarControl;
                    if (control != null)
                    {
                        dirty = true;
                        if (this.createdItems == null)
                        {
                            this.createdItems = new ArrayList();
                        }

                        string parentTag = string.Empty;
                        if (item is OBDELIXCommandBar)
                        {
                            parentCollection = (item as OBDELIXCommandBar).Controls;
                            parentTag = (item as OBDELIXCommandBar).CommandBarTag;
                        }
                        else if (item is OBDELIXCommandBarPopup)
                        {
                            parentCollection = (item as OBDELIXCommandBarPopup).Controls;
                            parentTag = ((OBDELIXCommandBarControl)(item as OBDELIXCommandBarPopup)).ControlTag;
                        }

                        if (parentCollection != null)
                        {
                            parentCollection.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, parentCollection, new object[] { control });

                            // parentItem is non-null only when the selected node has a parent,
                            // meaning the target is a popup below the root. Its Controls property
                            // then gets a copy before the old collection is cleared and disposed.
                            if (parentItem != null)
                        {
                            TypeDescriptor.GetProperties(item)["Controls"].SetValue(item, parentCollection.GetType().InvokeMember("Copy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, parentCollection, null));
                            parentCollection.Clear();
                            parentCollection.GetType().InvokeMember("Dispose", System.Reflection.BindingFlags.InvokeMethod, null, parentCollection, null);
                        }

                            try
                            {
                                listBox.BeginUpdate();
                                if (this.commandbarDesigner != null)
                                {
                                    this.commandbarDesigner.ToolBar.BeginUpdate(parentTag);
                                }

                                node = AddInstance(listBox.SelectedNode.Nodes, control, parentTag);

                                // Only controls added straight to the edited bar go into
                                // createdItems; RemoveButtonClick destroys those without the
                                // CanRemoveInstance check.
                                if (this.Context.Instance.Equals(item))
                                {
                                    this.createdItems.Add(control);
                                }
                            }
                            finally
                            {
                                listBox.EndUpdate();
                                if (this.commandbarDesigner != null)
                                {
                                    this.commandbarDesigner.ToolBar.EndUpdate(parentTag);
                                }
                            }
                        }

                        // The parent that was selected is expanded and selected again, so further
                        // clicks keep adding to the same bar or popup.
                        node.Parent.Expand();
                        listBox.SelectedNode = node.Parent;
                        listBox.Invalidate();

                        object[] items = new object[listBox.Nodes[0].Nodes.Count];
                        for (int i = 0; i < items.Length; i++)
                        {
                            items[i] = ((ListItem)listBox.Nodes[0].Nodes[i].Tag).Value;
                        }
                        this.Items = items;
                        UpdateEnabled();
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }

        }
        protected override System.Windows.Forms.ImageList GetImages()
        {
            return imageList1;
        }
        /// <summary>
        /// Allows a drop by setting e.Effect to Move; when no rule applies, the effect is left as
        /// it was. Bars are never dragged. An advanced control may be dropped only on the bar or on
        /// a control that is not inside a popup, never on or into a popup. Any other control may be
        /// dropped on any node.
        /// </summary>
        protected override void DragOverCondition(TreeNode dropNode, System.Windows.Forms.DragEventArgs e)
        {
            object dragItem = ((ListItem)dragNode.Tag).Value;
            if (!(dragItem is OBDELIXCommandBar))
            {
                object item = ((ListItem)dropNode.Tag).Value;
                // cannot move the popup button 
                if (dragItem is OBDELIXCommandBarAdvancedControl)
                {
                    if (!(item is OBDELIXCommandBarPopup))
                    {
                        if (item is OBDELIXCommandBar)
                        {
                            e.Effect = DragDropEffects.Move;
                        }
                        else if (!((item as OBDELIXCommandBarControl).Collection.Owner is OBDELIXCommandBarPopup))
                        {
                            e.Effect = DragDropEffects.Move;
                        }
                    }
                }
                else
                {
                    e.Effect = DragDropEffects.Move;
                }
            }
        }
        /// <summary>
        /// Moves dragNode to dropNode. It first removes the node from its old parent and commits a
        /// popup parent's collection through its Controls property. A bar target gets the item
        /// appended. A popup target gets it appended inside, unless a popup is dragged; then, as
        /// for a plain control target, the item goes just before the target in the target's
        /// container. Indices are read after removal: dragging C onto A in [A, B, C] gives [C, A,
        /// B].
        /// </summary>
        protected override void DragDropCondition(TreeNode dropNode, System.Windows.Forms.DragEventArgs e)
        {
            // Dirty is set before anything moves.
            this.dirty = true;
            object dragItem = ((ListItem)dragNode.Tag).Value;
            // The dragged node has a parent, because the only parentless node is the root bar and
            // DragOverCondition never lets a bar be dragged.
            TreeNode oldParentNode = dragNode.Parent;
            object oldParentItem = ((ListItem)oldParentNode.Tag).Value;
            IList oldParentCollection = null;
            if (oldParentItem is OBDELIXCommandBar)
            {
                oldParentCollection = (oldParentItem as OBDELIXCommandBar).Controls;
            }
            else if (oldParentItem is OBDELIXCommandBarPopup)
            {
                oldParentCollection = (oldParentItem as OBDELIXCommandBarPopup).Controls;
            }
            oldParentNode.Nodes.Remove(dragNode);
            oldParentCollection.GetType().InvokeMember("Remove", System.Reflection.BindingFlags.InvokeMethod, null, oldParentCollection, new object[] { dragItem });

            if (oldParentItem is OBDELIXCommandBarPopup)
            {
                TypeDescriptor.GetProperties(oldParentItem)["Controls"].SetValue(oldParentItem, oldParentCollection.GetType().InvokeMember("Copy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, oldParentCollection, null));
                oldParentCollection.Clear();
                oldParentCollection.GetType().InvokeMember("Dispose", System.Reflection.BindingFlags.InvokeMethod, null, oldParentCollection, null);
                oldParentCollection = (oldParentItem as OBDELIXCommandBarPopup).Controls;
            }

            object dropItem = ((ListItem)dropNode.Tag).Value;
            if (dropItem is OBDELIXCommandBar)
            {
                OBDELIXCommandBarControlCollection dropCollection = (dropItem as OBDELIXCommandBar).Controls;
                dropNode.Nodes.Add(dragNode);
                ((OBDELIXBaseControlCollection)dropCollection).Add(dragItem as OBDELIXCommandBarControl);

                if (this.commandbarDesigner != null)
                {
                    this.commandbarDesigner.ToolBar.BeginUpdate((dropItem as OBDELIXCommandBar).CommandBarTag);
                    this.commandbarDesigner.ToolBar.SetParent((dropItem as OBDELIXCommandBar).CommandBarTag, (dragItem as OBDELIXCommandBarControl).ControlTag, ((OBDELIXBaseControlCollection)dropCollection).IndexOf(dragItem as OBDELIXCommandBarControl));
                    this.commandbarDesigner.ToolBar.EndUpdate((dropItem as OBDELIXCommandBar).CommandBarTag);
                }

            }
            else if (dropItem is OBDELIXCommandBarPopup)
            {
                // A popup dropped on another popup becomes its sibling, placed before it, rather
                // than being nested inside.
                if (dragItem is OBDELIXCommandBarPopup)
                {
                    TreeNode container = dropNode.Parent;
                    object containerItem = ((ListItem)container.Tag).Value;
                    int index = -1;
                    string tag = string.Empty;
                    IList cColl = null;
                    if (containerItem is OBDELIXCommandBar)
                    {
                        tag = (containerItem as OBDELIXCommandBar).CommandBarTag;
                        cColl = (IList)((containerItem as OBDELIXCommandBar).Controls as OBDELIXCommandBarControlCollection);
                        index = ((OBDELIXBaseControlCollection)cColl).IndexOf((OBDELIXCommandBarPopup)dropItem);
                    }
                    else if (containerItem is OBDELIXCommandBarPopup)
                    {
                        tag = ((OBDELIXCommandBarControl)(containerItem as OBDELIXCommandBarPopup)).ControlTag;
                        cColl = (IList)((containerItem as OBDELIXCommandBarPopup).Controls as OBDELIXCommandBarPopupControlCollection);
                        index = ((OBDELIXBaseControlCollection)cColl).IndexOf((OBDELIXCommandBarPopup)dropItem);
                    }

                    if (index > -1)
                    {
                        container.Nodes.Insert(dropNode.Index, dragNode);
                        cColl.Insert(index, dragItem);

                        if (this.commandbarDesigner != null)
                        {
                            this.commandbarDesigner.ToolBar.BeginUpdate(tag);
                            this.commandbarDesigner.ToolBar.SetParent(tag, (dragItem as OBDELIXCommandBarControl).ControlTag, index);
                            this.commandbarDesigner.ToolBar.EndUpdate(tag);
                        }
                    }

                    // As in the move handlers, the edited root bar's collection is changed in
                    // place. Any other container gets a copy set through its Controls property.
                    if (!containerItem.Equals(this.Context.Instance))
                    {
                        TypeDescriptor.GetProperties(containerItem)["Controls"].SetValue(containerItem, cColl.GetType().InvokeMember("Copy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, cColl, null));
                        cColl.Clear();
                        cColl.GetType().InvokeMember("Dispose", System.Reflection.BindingFlags.InvokeMethod, null, cColl, null);
                    }
                }
                else
                {
                    OBDELIXCommandBarPopupControlCollection dropCollection = (dropItem as OBDELIXCommandBarPopup).Controls;
                    dropNode.Nodes.Add(dragNode);
                    ((OBDELIXBaseControlCollection)dropCollection).Add(dragItem as OBDELIXCommandBarControl);

                    if (this.commandbarDesigner != null)
                    {
                        this.commandbarDesigner.ToolBar.BeginUpdate(((OBDELIXCommandBarControl)(dropItem as OBDELIXCommandBarPopup)).ControlTag);
                        this.commandbarDesigner.ToolBar.SetParent(((OBDELIXCommandBarControl)(dropItem as OBDELIXCommandBarPopup)).ControlTag, (dragItem as OBDELIXCommandBarControl).ControlTag, ((OBDELIXBaseControlCollection)dropCollection).IndexOf(dragItem as OBDELIXCommandBarControl));
                        this.commandbarDesigner.ToolBar.EndUpdate(((OBDELIXCommandBarControl)(dropItem as OBDELIXCommandBarPopup)).ControlTag);
                    }

                    // Dropping into a popup always reassigns that popup's Controls, after the
                    // preview has been updated.
                    TypeDescriptor.GetProperties(dropItem)["Controls"].SetValue(dropItem, dropCollection.Copy());
                    ((IList)dropCollection).Clear();
                    dropCollection.Dispose();
                }
            }
            else
            {
                TreeNode container = dropNode.Parent;
                object containerItem = ((ListItem)container.Tag).Value;
                int index = -1;
                string tag = string.Empty;
                IList cColl = null;
                if (containerItem is OBDELIXCommandBar)
                {
                    tag = (containerItem as OBDELIXCommandBar).CommandBarTag;
                    cColl = (IList)((containerItem as OBDELIXCommandBar).Controls as OBDELIXCommandBarControlCollection);
                    index = ((OBDELIXBaseControlCollection)cColl).IndexOf((OBDELIXCommandBarControl)dropItem);
                }
                else if (containerItem is OBDELIXCommandBarPopup)
                {
                    tag = ((OBDELIXCommandBarControl)(containerItem as OBDELIXCommandBarPopup)).ControlTag;
                    cColl = (IList)((containerItem as OBDELIXCommandBarPopup).Controls as OBDELIXCommandBarPopupControlCollection);
                    index = ((OBDELIXBaseControlCollection)cColl).IndexOf((OBDELIXCommandBarControl)dropItem);
                }

                if (index > -1)
                {
                    container.Nodes.Insert(dropNode.Index, dragNode);
                    cColl.Insert(index, dragItem);

                    if (this.commandbarDesigner != null)
                    {
                        this.commandbarDesigner.ToolBar.BeginUpdate(tag);
                        this.commandbarDesigner.ToolBar.SetParent(tag, (dragItem as OBDELIXCommandBarControl).ControlTag, index);
                        this.commandbarDesigner.ToolBar.EndUpdate(tag);
                    }

                    if (!containerItem.Equals(this.Context.Instance))
                    {
                        TypeDescriptor.GetProperties(containerItem)["Controls"].SetValue(containerItem, cColl.GetType().InvokeMember("Copy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, cColl, null));
                        cColl.Clear();
                        cColl.GetType().InvokeMember("Dispose", System.Reflection.BindingFlags.InvokeMethod, null, cColl, null);
                    }
                }
            }
        }
        #endregion Overrides

        /// <summary>
        /// Handles toolbar clicks by Tag. 'remove' deletes the selection, and a Type tag creates
        /// that control. 'style' advances currentStyle from 1 to 2 to 3 and back to 1, then applies
        /// it; from 3 it becomes 4, wraps to 1 and selects entry 0.
        /// </summary>
        private void topToolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            if (e.Button.Tag is string)
            {
                if (Projects.Common.Utilities.CompareOBDELIXStrings((string)e.Button.Tag, "remove"))
                {
                    RemoveButtonClick(e.Button, EventArgs.Empty);
                }
                else if (Projects.Common.Utilities.CompareOBDELIXStrings((string)e.Button.Tag, "style"))
                {
                    currentStyle ++;
                    if (currentStyle > 3)
                    {
                        currentStyle = 1;
                    }
                    styleMenu_Click(styleContextMenu.MenuItems[currentStyle - 1], EventArgs.Empty);
                }
            }
            else if (e.Button.Tag is Type)
            {
                CreateAndAddInstance(e.Button.Tag as Type);
            }
        }

        /// <summary>
        /// The timer is one-shot: the first tick disables it.
        /// </summary>
        private void timerSize_Tick(object sender, System.EventArgs e)
        {
            this.timerSize.Enabled = false;
        }

        /// <summary>
        /// Checks only the clicked style entry. When a preview exists, it sends that entry's style
        /// value with an empty control tag instead of a specific control's tag. currentStyle
        /// becomes the entry index plus one, which keeps toolbar cycling in step with choices made
        /// from the menu. sender must be one of styleContextMenu's entries.
        /// </summary>
        private void styleMenu_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < styleContextMenu.MenuItems.Count; i++)
            {
                styleContextMenu.MenuItems[i].Checked = false;
            }

            MenuItem mnu = sender as MenuItem;
            mnu.Checked = true;

            if (commandbarDesigner != null)
            {
                // Each entry index sends its own fixed value; an index outside 0 to 2 sends
                // nothing.
                switch (mnu.Index)
                {
                    case 0:		// Office 2003
                        commandbarDesigner.ToolBar.UpdateProp(string.Empty, OBDELIXControlPropertyType.obdelixControlPropStyle, 4);
                        break;
                    case 1:		// Office XP
                        commandbarDesigner.ToolBar.UpdateProp(string.Empty, OBDELIXControlPropertyType.obdelixControlPropStyle, 2);
                        break;
                    case 2:		// Office 2000
                        commandbarDesigner.ToolBar.UpdateProp(string.Empty, OBDELIXControlPropertyType.obdelixControlPropStyle, 1);
                        break;
                }
            }
            currentStyle = mnu.Index + 1;
        }
    }
}
