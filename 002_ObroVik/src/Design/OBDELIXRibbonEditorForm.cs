/*
 * Edits a ribbon component's controls as a tree and, when the edited instance is an
 * OBDELIXRibbonTab, mirrors each change into a COM ribbon designer drawn inside topPanel.
 * OnEditValueChanged builds nodes whose Tag is a ListItem wrapping each control, recursing through
 * ProcessSubNodes and pushing each control's state through SynchronizeProps. Toolbar buttons and
 * context menu items share indices and dispatch on the button's Tag to create, delete or move
 * controls, as far as UpdateEnabled allows. The move handlers keep tree nodes, parent collections
 * and the designer in step, and property edits reach the designer through ComponentChanged and
 * UpdateProps.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;


using ObroVik.Design;
using ObroVik.MSO;
using ObroVik.Projects.Common;

namespace ObroVik.Design
{
	/// <summary>
	/// Tree-view collection editor form for ribbon controls; the base form supplies listBox,
	/// propertyBrowser, topPanel, the up and down buttons and the dirty, createdItems and
	/// originalItems state that the overrides here read and write.
	/// </summary>
	internal class OBDELIXRibbonEditorForm : ObroVik.Design.OBDELIXCustomTreeViewCollectionEditor.OBDELIXCustomCollectionForm
	{
		/// <summary>
		/// Image source for the tree nodes, the toolbar buttons and the owner-drawn menu items;
		/// SetImage and the toolbar ImageIndex values index into it, and Dispose releases it
		/// through components.
		/// </summary>
		private System.Windows.Forms.ImageList imageList1;
		/// <summary>
		/// Context menu of the tree; its 22 items sit at the same indices as the first 22
		/// topToolBar buttons, separators included, and menuItem_Click, menuItem_DrawItem and
		/// UpdateEnabled all rely on that pairing.
		/// </summary>
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem buttonMenuItem;
		private System.Windows.Forms.MenuItem comboMenuItem;
		private System.Windows.Forms.MenuItem deleteMenuItem;
		private System.Windows.Forms.MenuItem upMenuItem;
		private System.Windows.Forms.MenuItem downMenuItem;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		/// <summary>
		/// Command bar shown in topPanel; button order matters, because UpdateEnabled enables
		/// buttons by index and context menu items find their command through the button at the
		/// same index.
		/// </summary>
		private System.Windows.Forms.ToolBar topToolBar;
		private System.Windows.Forms.ToolBarButton deleteButton;
		private System.Windows.Forms.MenuItem dropdownMenuItem;
		private System.Windows.Forms.MenuItem menuMenuItem;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton moveupButton;
		private System.Windows.Forms.ToolBarButton movedownButton;
		private System.Windows.Forms.ToolBarButton groupButton;
		private System.Windows.Forms.ToolBarButton boxButton;
		private System.Windows.Forms.ToolBarButton toolBarButton4;
		private System.Windows.Forms.ToolBarButton buttonButton;
		private System.Windows.Forms.ToolBarButton splitButton;
		private System.Windows.Forms.ToolBarButton labelButton;
		private System.Windows.Forms.ToolBarButton checkboxButton;
		private System.Windows.Forms.ToolBarButton editboxButton;
		private System.Windows.Forms.ToolBarButton comboboxButton;
		private System.Windows.Forms.ToolBarButton dropdownButton;
		private System.Windows.Forms.ToolBarButton galleryButton;
		private System.Windows.Forms.ToolBarButton menuButton;
		private System.Windows.Forms.ToolBarButton toolBarButton15;
		private System.Windows.Forms.ToolBarButton sepButton;
		private System.Windows.Forms.ToolBarButton menusepButton;
		private System.Windows.Forms.ToolBarButton launcherButton;
		private System.Windows.Forms.ToolBarButton toolBarButton19;
		private System.Windows.Forms.ToolBarButton buttonGroupButton;
		private System.Windows.Forms.MenuItem groupMenuItem;
		private System.Windows.Forms.MenuItem boxMenuItem;
		private System.Windows.Forms.MenuItem buttonGroupMenuItem;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem splitMenuItem;
		private System.Windows.Forms.MenuItem labelMenuItem;
		private System.Windows.Forms.MenuItem checkMenuItem;
		private System.Windows.Forms.MenuItem editMenuItem;
		private System.Windows.Forms.MenuItem galleryMenuItem;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem sepMenuItem;
		private System.Windows.Forms.MenuItem menusepMenuItem;
		private System.Windows.Forms.MenuItem launcherMenuItem;
		/// <summary>
		/// Drop-down of styleButton with three entries; styleMenu_Click turns the clicked entry's
		/// index into the Style value sent to the designer.
		/// </summary>
		private System.Windows.Forms.ContextMenu styleContextMenu;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem7;
        /// <summary>
        /// Hidden by the Load handler, yet its "style" Tag still routes a click to the style
        /// cycling in topToolBar_ButtonClick.
        /// </summary>
        private System.Windows.Forms.ToolBarButton styleButton;
        private System.Windows.Forms.ToolBarButton styleSepButton;
        /// <summary>
        /// Container that owns imageList1 and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// COM ribbon designer drawing the preview inside topPanel; null until CreateDesigner
        /// succeeds and again after DestroyDesigner or a failed creation, so code that mirrors
        /// edits checks it before calling.
        /// </summary>
        private IADXRibbon ribbonDesigner;
        /// <summary>
        /// Panel height computed in DoBarResize and reapplied by WndProc and RestoreSettings; it
        /// keeps its default of 0 until DoBarResize has run.
        /// </summary>
        private int topPanelHeight;
        /// <summary>
        /// One-based position of the active entry in styleContextMenu; the style toolbar button
        /// cycles it through 1, 2 and 3, and styleMenu_Click sets it to the clicked index plus one.
        /// </summary>
        private int currentStyle = 1;
        /// <summary>
        /// Sink that receives the designer's events for this form; created and connected in
        /// CreateDesigner and disposed before the designer is destroyed.
        /// </summary>
        private DesignerEvents_SinkHelper designerEvents;
        /// <summary>
        /// Cleared while DoControlSelect handles a selection that came from the designer, so
        /// UpdateEnabled does not send that same selection back through SelectControl.
        /// </summary>
        private bool allowSelection = true;

        /// <summary>
        /// Window message number that WndProc treats as a request to reapply the stored panel
        /// height and restore the form size.
        /// </summary>
        private const uint WM_MYRESIZE = 11024;

        /// <summary>
        /// The base constructor runs first and creates the inherited controls that
        /// InitializeComponent then names and configures.
        /// </summary>
        public OBDELIXRibbonEditorForm() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the owning collection editor to the base form; the layout is built the same way
        /// as in the parameterless constructor.
        /// </summary>
        public OBDELIXRibbonEditorForm(OBDELIXCustomTreeViewCollectionEditor editor) :
            base(editor)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Releases the components container, and with it imageList1, before the base form disposes
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar and context menu in matching order, so index i in topToolBar.Buttons
        /// and contextMenu.MenuItems names the same command, with separators at 3, 13, 17 and 19
        /// and Move Up and Move Down at 20 and 21. Every owner-drawn menu item starts disabled and
        /// shares menuItem_Click, menuItem_DrawItem and menuItem_MeasureItem until UpdateEnabled
        /// turns items on. The toolbar docks to the bottom of topPanel here; CreateDesigner
        /// re-docks it to the top for instances that are not tabs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OBDELIXRibbonEditorForm));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.groupMenuItem = new System.Windows.Forms.MenuItem();
            this.boxMenuItem = new System.Windows.Forms.MenuItem();
            this.buttonGroupMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.buttonMenuItem = new System.Windows.Forms.MenuItem();
            this.splitMenuItem = new System.Windows.Forms.MenuItem();
            this.labelMenuItem = new System.Windows.Forms.MenuItem();
            this.checkMenuItem = new System.Windows.Forms.MenuItem();
            this.editMenuItem = new System.Windows.Forms.MenuItem();
            this.comboMenuItem = new System.Windows.Forms.MenuItem();
            this.dropdownMenuItem = new System.Windows.Forms.MenuItem();
            this.galleryMenuItem = new System.Windows.Forms.MenuItem();
            this.menuMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.sepMenuItem = new System.Windows.Forms.MenuItem();
            this.menusepMenuItem = new System.Windows.Forms.MenuItem();
            this.launcherMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.deleteMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.upMenuItem = new System.Windows.Forms.MenuItem();
            this.downMenuItem = new System.Windows.Forms.MenuItem();
            this.topToolBar = new System.Windows.Forms.ToolBar();
            this.groupButton = new System.Windows.Forms.ToolBarButton();
            this.boxButton = new System.Windows.Forms.ToolBarButton();
            this.buttonGroupButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
            this.buttonButton = new System.Windows.Forms.ToolBarButton();
            this.splitButton = new System.Windows.Forms.ToolBarButton();
            this.labelButton = new System.Windows.Forms.ToolBarButton();
            this.checkboxButton = new System.Windows.Forms.ToolBarButton();
            this.editboxButton = new System.Windows.Forms.ToolBarButton();
            this.comboboxButton = new System.Windows.Forms.ToolBarButton();
            this.dropdownButton = new System.Windows.Forms.ToolBarButton();
            this.galleryButton = new System.Windows.Forms.ToolBarButton();
            this.menuButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton15 = new System.Windows.Forms.ToolBarButton();
            this.sepButton = new System.Windows.Forms.ToolBarButton();
            this.menusepButton = new System.Windows.Forms.ToolBarButton();
            this.launcherButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton19 = new System.Windows.Forms.ToolBarButton();
            this.deleteButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            this.moveupButton = new System.Windows.Forms.ToolBarButton();
            this.movedownButton = new System.Windows.Forms.ToolBarButton();
            this.styleSepButton = new System.Windows.Forms.ToolBarButton();
            this.styleButton = new System.Windows.Forms.ToolBarButton();
            this.styleContextMenu = new System.Windows.Forms.ContextMenu();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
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
            this.groupMenuItem,
            this.boxMenuItem,
            this.buttonGroupMenuItem,
            this.menuItem6,
            this.buttonMenuItem,
            this.splitMenuItem,
            this.labelMenuItem,
            this.checkMenuItem,
            this.editMenuItem,
            this.comboMenuItem,
            this.dropdownMenuItem,
            this.galleryMenuItem,
            this.menuMenuItem,
            this.menuItem5,
            this.sepMenuItem,
            this.menusepMenuItem,
            this.launcherMenuItem,
            this.menuItem1,
            this.deleteMenuItem,
            this.menuItem2,
            this.upMenuItem,
            this.downMenuItem});
            // 
            // groupMenuItem
            // 
            this.groupMenuItem.Enabled = false;
            this.groupMenuItem.Index = 0;
            this.groupMenuItem.OwnerDraw = true;
            this.groupMenuItem.Text = "Group";
            this.groupMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.groupMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.groupMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // boxMenuItem
            // 
            this.boxMenuItem.Enabled = false;
            this.boxMenuItem.Index = 1;
            this.boxMenuItem.OwnerDraw = true;
            this.boxMenuItem.Text = "Box";
            this.boxMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.boxMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.boxMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // buttonGroupMenuItem
            // 
            this.buttonGroupMenuItem.Enabled = false;
            this.buttonGroupMenuItem.Index = 2;
            this.buttonGroupMenuItem.OwnerDraw = true;
            this.buttonGroupMenuItem.Text = "Button Group";
            this.buttonGroupMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.buttonGroupMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.buttonGroupMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 3;
            this.menuItem6.Text = "-";
            // 
            // buttonMenuItem
            // 
            this.buttonMenuItem.Enabled = false;
            this.buttonMenuItem.Index = 4;
            this.buttonMenuItem.OwnerDraw = true;
            this.buttonMenuItem.Text = "Button";
            this.buttonMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.buttonMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.buttonMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // splitMenuItem
            // 
            this.splitMenuItem.Enabled = false;
            this.splitMenuItem.Index = 5;
            this.splitMenuItem.OwnerDraw = true;
            this.splitMenuItem.Text = "Split Button";
            this.splitMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.splitMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.splitMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // labelMenuItem
            // 
            this.labelMenuItem.Enabled = false;
            this.labelMenuItem.Index = 6;
            this.labelMenuItem.OwnerDraw = true;
            this.labelMenuItem.Text = "Label";
            this.labelMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.labelMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.labelMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // checkMenuItem
            // 
            this.checkMenuItem.Enabled = false;
            this.checkMenuItem.Index = 7;
            this.checkMenuItem.OwnerDraw = true;
            this.checkMenuItem.Text = "Check Box";
            this.checkMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.checkMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.checkMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // editMenuItem
            // 
            this.editMenuItem.Enabled = false;
            this.editMenuItem.Index = 8;
            this.editMenuItem.OwnerDraw = true;
            this.editMenuItem.Text = "Edit Box";
            this.editMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.editMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.editMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // comboMenuItem
            // 
            this.comboMenuItem.Enabled = false;
            this.comboMenuItem.Index = 9;
            this.comboMenuItem.OwnerDraw = true;
            this.comboMenuItem.Text = "Combo Box";
            this.comboMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.comboMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.comboMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // dropdownMenuItem
            // 
            this.dropdownMenuItem.Enabled = false;
            this.dropdownMenuItem.Index = 10;
            this.dropdownMenuItem.OwnerDraw = true;
            this.dropdownMenuItem.Text = "Drop Down";
            this.dropdownMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.dropdownMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.dropdownMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // galleryMenuItem
            // 
            this.galleryMenuItem.Enabled = false;
            this.galleryMenuItem.Index = 11;
            this.galleryMenuItem.OwnerDraw = true;
            this.galleryMenuItem.Text = "Gallery";
            this.galleryMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.galleryMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.galleryMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // menuMenuItem
            // 
            this.menuMenuItem.Enabled = false;
            this.menuMenuItem.Index = 12;
            this.menuMenuItem.OwnerDraw = true;
            this.menuMenuItem.Text = "Menu";
            this.menuMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.menuMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.menuMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 13;
            this.menuItem5.Text = "-";
            // 
            // sepMenuItem
            // 
            this.sepMenuItem.Enabled = false;
            this.sepMenuItem.Index = 14;
            this.sepMenuItem.OwnerDraw = true;
            this.sepMenuItem.Text = "Separator";
            this.sepMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.sepMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.sepMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // menusepMenuItem
            // 
            this.menusepMenuItem.Enabled = false;
            this.menusepMenuItem.Index = 15;
            this.menusepMenuItem.OwnerDraw = true;
            this.menusepMenuItem.Text = "Menu Separator";
            this.menusepMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.menusepMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.menusepMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // launcherMenuItem
            // 
            this.launcherMenuItem.Enabled = false;
            this.launcherMenuItem.Index = 16;
            this.launcherMenuItem.OwnerDraw = true;
            this.launcherMenuItem.Text = "Dialog Box Launcher";
            this.launcherMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.launcherMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.launcherMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 17;
            this.menuItem1.Text = "-";
            // 
            // deleteMenuItem
            // 
            this.deleteMenuItem.Enabled = false;
            this.deleteMenuItem.Index = 18;
            this.deleteMenuItem.OwnerDraw = true;
            this.deleteMenuItem.Shortcut = System.Windows.Forms.Shortcut.Del;
            this.deleteMenuItem.Text = "Delete";
            this.deleteMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.deleteMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.deleteMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 19;
            this.menuItem2.Text = "-";
            // 
            // upMenuItem
            // 
            this.upMenuItem.Enabled = false;
            this.upMenuItem.Index = 20;
            this.upMenuItem.OwnerDraw = true;
            this.upMenuItem.Text = "Move Up";
            this.upMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
            this.upMenuItem.Click += new System.EventHandler(this.menuItem_Click);
            this.upMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
            // 
            // downMenuItem
            // 
            this.downMenuItem.Enabled = false;
            this.downMenuItem.Index = 21;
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
            this.groupButton,
            this.boxButton,
            this.buttonGroupButton,
            this.toolBarButton4,
            this.buttonButton,
            this.splitButton,
            this.labelButton,
            this.checkboxButton,
            this.editboxButton,
            this.comboboxButton,
            this.dropdownButton,
            this.galleryButton,
            this.menuButton,
            this.toolBarButton15,
            this.sepButton,
            this.menusepButton,
            this.launcherButton,
            this.toolBarButton19,
            this.deleteButton,
            this.toolBarButton1,
            this.moveupButton,
            this.movedownButton,
            this.styleSepButton,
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
            // groupButton
            // 
            this.groupButton.ImageIndex = 0;
            this.groupButton.ToolTipText = "OBDELIXRibbonGroup";
            // 
            // boxButton
            // 
            this.boxButton.ImageIndex = 1;
            this.boxButton.ToolTipText = "OBDELIXRibbonBox";
            // 
            // buttonGroupButton
            // 
            this.buttonGroupButton.ImageIndex = 2;
            this.buttonGroupButton.ToolTipText = "OBDELIXRibbonButtonGroup";
            // 
            // toolBarButton4
            // 
            this.toolBarButton4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // buttonButton
            // 
            this.buttonButton.ImageIndex = 3;
            this.buttonButton.ToolTipText = "OBDELIXRibbonButton";
            // 
            // splitButton
            // 
            this.splitButton.ImageIndex = 4;
            this.splitButton.ToolTipText = "OBDELIXRibbonSplitButton";
            // 
            // labelButton
            // 
            this.labelButton.ImageIndex = 5;
            this.labelButton.ToolTipText = "OBDELIXRibbonLabel";
            // 
            // checkboxButton
            // 
            this.checkboxButton.ImageIndex = 6;
            this.checkboxButton.ToolTipText = "OBDELIXRibbonCheckBox";
            // 
            // editboxButton
            // 
            this.editboxButton.ImageIndex = 7;
            this.editboxButton.ToolTipText = "OBDELIXRibbonEditBox";
            // 
            // comboboxButton
            // 
            this.comboboxButton.ImageIndex = 8;
            this.comboboxButton.ToolTipText = "OBDELIXRibbonComboBox";
            // 
            // dropdownButton
            // 
            this.dropdownButton.ImageIndex = 9;
            this.dropdownButton.ToolTipText = "OBDELIXRibbonDropDown";
            // 
            // galleryButton
            // 
            this.galleryButton.ImageIndex = 10;
            this.galleryButton.ToolTipText = "OBDELIXRibbonGallery";
            // 
            // menuButton
            // 
            this.menuButton.ImageIndex = 11;
            this.menuButton.ToolTipText = "OBDELIXRibbonMenu";
            // 
            // toolBarButton15
            // 
            this.toolBarButton15.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // sepButton
            // 
            this.sepButton.ImageIndex = 12;
            this.sepButton.ToolTipText = "OBDELIXRibbonSeparator";
            // 
            // menusepButton
            // 
            this.menusepButton.ImageIndex = 13;
            this.menusepButton.ToolTipText = "OBDELIXRibbonMenuSeparator";
            // 
            // launcherButton
            // 
            this.launcherButton.ImageIndex = 14;
            this.launcherButton.ToolTipText = "OBDELIXRibbonDialogBoxLauncher";
            // 
            // toolBarButton19
            // 
            this.toolBarButton19.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // deleteButton
            // 
            this.deleteButton.ImageIndex = 15;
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
            // styleSepButton
            // 
            this.styleSepButton.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // styleButton
            // 
            this.styleButton.DropDownMenu = this.styleContextMenu;
            this.styleButton.ImageIndex = 21;
            this.styleButton.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
            this.styleButton.ToolTipText = "Style";
            // 
            // styleContextMenu
            // 
            this.styleContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem3,
            this.menuItem4,
            this.menuItem7});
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
            // menuItem7
            // 
            this.menuItem7.Index = 2;
            this.menuItem7.Text = "Office 2000";
            this.menuItem7.Click += new System.EventHandler(this.styleMenu_Click);
            // 
            // OBDELIXRibbonEditorForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "OBDELIXRibbonEditorForm";
            this.Load += new System.EventHandler(this.OBDELIXTreeViewEditorForm_Load);
            this.topPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Handles WM_MYRESIZE by restoring the stored ribbon height for tabs and the saved form
        /// size for any instance, then passes every message, this one included, to the base window
        /// procedure.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if(m.Msg == WM_MYRESIZE)
            {
                try
                {
                    if(this.Context.Instance is OBDELIXRibbonTab)
                    {
                        this.topPanel.Height = this.topPanelHeight;
                        // Moves the table's top edge to just below the panel and changes its
                        // height by the same amount, so its bottom edge stays where it was. With
                        // originalTableShift 4, a panel grown from 28 to 150 and the table at Top
                        // 32: delta = 32 - 154 = -122, Top becomes 154 and Height shrinks by 122.
                        int delta = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + originalTableShift);
                        this.overArchingTableLayoutPanel.Top = this.topPanel.Height + originalTableShift;
                        this.overArchingTableLayoutPanel.Height += delta;
                    }
                    RestoreSize();
                }
                finally
                {
                    // Result is set to 1 in the finally block, so it is written even when the
                    // layout code throws; an exception still leaves the method before base.WndProc
                    // runs.
                    m.Result = new IntPtr(1);
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Applies the same panel height and table shift as the WM_MYRESIZE path, then restores the
        /// form size.
        /// </summary>
        protected override void RestoreSettings()
        {
            if(this.Context.Instance is OBDELIXRibbonTab)
            {
                this.topPanel.Height = topPanelHeight;
                int delta = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + originalTableShift);
                this.overArchingTableLayoutPanel.Top = this.topPanel.Height + originalTableShift;
                this.overArchingTableLayoutPanel.Height += delta;
            }
            RestoreSize();
        }

        /// <summary>
        /// Receives the size the designer needs; width is not used. Only for tabs, the panel grows
        /// to hold the ribbon plus the toolbar row and a 6-pixel margin: a ribbon height of 120
        /// with a button height of 22 gives 148, which is stored and applied at once.
        /// </summary>
        internal override void DoBarResize(int width, int height)
        {
            if(this.Context.Instance is OBDELIXRibbonTab)
            {
                // The first toolbar button's rectangle height stands for the height of the toolbar
                // row that shares the panel with the ribbon.
                this.topPanelHeight = height + this.topToolBar.Buttons[0].Rectangle.Height + 6;
                this.topPanel.Height = this.topPanelHeight;
                int delta = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + originalTableShift);
                this.overArchingTableLayoutPanel.Top = this.topPanel.Height + originalTableShift;
                this.overArchingTableLayoutPanel.Height += delta;
            }
        }

        /// <summary>
        /// Looks for the node whose control Id matches controlID under
        /// Utilities.CompareOBDELIXStrings. All nodes of one level are tested before any subtree,
        /// then each node's subtree is searched in order, and the first match wins. Returns null
        /// when nothing matches or the collection is empty.
        /// </summary>
        protected TreeNode FindNode(string controlID, TreeNodeCollection collection)
        {
            TreeNode result = null;
            for(int i = 0; i < collection.Count; i++)
            {
                if(collection[i] != null)
                {
                    string id = String.Empty;
                    // Every node's Tag is expected to be a ListItem; a node with another Tag makes
                    // this cast throw.
                    object obj = ((ListItem)collection[i].Tag).Value;
                    if(obj is IADXRibbonComponent)
                    {
                        id = ((IADXRibbonComponent)obj).Id;
                    }
                    if(Utilities.CompareOBDELIXStrings(controlID, id))
                    {
                        result = collection[i];
                        break;
                    }
                }
            }
            // Runs only when no node at this level matched; the loop stops at the first subtree
            // that returns a node.
            if(result == null)
            {
                for(int i = 0; i < collection.Count; i++)
                {
                    if(collection[i] != null && collection[i].Nodes != null && collection[i].Nodes.Count > 0)
                    {
                        result = FindNode(controlID, collection[i].Nodes);
                        if(result != null)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Selects in the tree the control the designer reports by Id, expands its parent so the
        /// node can be seen, and refreshes the commands; an Id with no matching node leaves the
        /// selection as it was.
        /// </summary>
        internal override void DoControlSelect(string controlID)
        {
            // Kept false across the whole selection change and restored in the finally block even
            // when selecting or refreshing throws.
            this.allowSelection = false;
            try
            {
                TreeNode node = this.FindNode(controlID, this.listBox.Nodes);
                if(node != null)
                {
                    this.listBox.SelectedNode = node;
                    if(node.Parent != null)
                    {
                        node.Parent.Expand();
                    }
                    this.UpdateEnabled();
                }
            }
            finally
            {
                this.allowSelection = true;
            }
        }

        /// <summary>
        /// Creates the COM ribbon designer once, lets it draw into topPanel and shifts the layout
        /// around the panel. If the ProgID is not registered nothing happens and the designer stays
        /// null; any exception is shown in a message box, the panel is hidden and a partly created
        /// designer is released.
        /// </summary>
        internal override void CreateDesigner()
        {
            if(this.ribbonDesigner == null)
            {
                try
                {
                    // A pointer size of 8 bytes means a 64-bit process and selects the 64-bit
                    // ProgID; passing false makes GetTypeFromProgID return null instead of
                    // throwing when the ProgID is missing.
                    Type designerType = Type.GetTypeFromProgID(Marshal.SizeOf(typeof(IntPtr)) == 8 ? "ObdelixNETDesign64.ObdelixRibbon" : "ObdelixNETDesign.ObdelixRibbon", false);
                    if(designerType != null)
                    {
                        this.ribbonDesigner = Activator.CreateInstance(designerType) as IADXRibbon;
                        // The designer draws into topPanel, identified by its window handle.
                        this.ribbonDesigner.CreateRibbon(this.topPanel.Handle.ToInt32());

                        // The event sink is connected only after the ribbon exists, and
                        // DestroyDesigner disposes it before anything else.
                        this.designerEvents = new DesignerEvents_SinkHelper(this);
                        this.designerEvents.ConnectTo(this.ribbonDesigner);
                        if(this.Context.Instance is OBDELIXRibbonTab)
                        {
                            // Tabs get a fixed 144-pixel panel here, which stays until DoBarResize
                            // sets a height derived from the designer's own size.
                            this.topPanel.Height = 144;
                            int delta = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + originalTableShift);
                            this.overArchingTableLayoutPanel.Top = this.topPanel.Height + originalTableShift;
                            this.overArchingTableLayoutPanel.Height += delta;
                        }
                        else
                        {
                            // Other instances keep the panel height set in InitializeComponent,
                            // move the toolbar to the top of the panel and bring the panel in
                            // front; the table below is shifted the same way as for tabs.
                            int delta = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + originalTableShift);
                            this.overArchingTableLayoutPanel.Top = this.topPanel.Height + originalTableShift;
                            this.overArchingTableLayoutPanel.Height += delta;
                            this.topToolBar.Dock = DockStyle.Top;
                            this.topPanel.BringToFront();
                        }
                        this.topPanel.Visible = true;
                    }
                }
                catch(Exception e)
                {
                    // Reports the failure with the exception's source as the caption and leaves
                    // the form usable without a preview.
                    MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    this.topPanel.Visible = false;
                    if(this.ribbonDesigner != null)
                    {
                        // Releases the runtime callable wrapper and clears the field so every
                        // later null check treats the designer as absent.
                        Marshal.ReleaseComObject(this.ribbonDesigner);
                        this.ribbonDesigner = null;
                    }
                }
            }
        }

        /// <summary>
        /// Identifier string this form returns to the base editor for its designer.
        /// </summary>
        internal override string DesignerID()
        {
            return "RibbonControlsDesigner";
        }

        /// <summary>
        /// Tears down in the reverse order of CreateDesigner: the event sink first, then the
        /// ribbon, then the COM reference; a second call does nothing because the field has been
        /// cleared.
        /// </summary>
        internal override void DestroyDesigner()
        {
            if(this.ribbonDesigner != null)
            {
                this.designerEvents.Dispose();
                this.ribbonDesigner.DestroyRibbon();
                Marshal.ReleaseComObject(this.ribbonDesigner);
                this.ribbonDesigner = null;
            }
        }

        /// <summary>
        /// Adds a node under parent for each control in children and walks each control's own
        /// Controls depth first. Each control is recorded in originalItems and, when a designer
        /// exists, added under its owner's Id and synchronised. Node text is the caption, or the
        /// site name when the caption is empty.
        /// </summary>
        private void ProcessSubNodes(TreeNode parent, OBDELIXRibbonControlCollection children)
        {
            ListItem item;
            TreeNode member;
            OBDELIXRibbonCustomControl control;
            for(int i = 0; i < children.Count; i++)
            {
                control = children[i];
                member = new TreeNode();
                item = new ListItem(control);
                member.Tag = item;
                member.ImageIndex = this.SetImage(control);
                member.SelectedImageIndex = member.ImageIndex;
                if(control.AsRibbon.Caption != String.Empty)
                {
                    member.Text = control.AsRibbon.Caption;
                }
                else
                {
                    member.Text = control.Site.Name;
                }
                parent.Nodes.Add(member);
                // Nested controls are recorded too, so ComponentChanged marks the editor dirty
                // when any of them changes.
                originalItems.Add(control);
                if(this.ribbonDesigner != null)
                {
                    // The control is added before the recursion into its children, so each child's
                    // parent Id already exists in the designer by the time the child is added.
                    this.ribbonDesigner.Tabs.AddControl(this.GetRibbonType(control), control.Collection.Owner.AsRibbon.Id, control.AsRibbon.Id, control.AsRibbon.Caption);
                    this.SynchronizeProps(control);
                }
                // A null or empty Controls collection ends the recursion for that branch.
                if(control.AsRibbon.Controls != null && control.AsRibbon.Controls.Count > 0)
                {
                    this.ProcessSubNodes(member, control.AsRibbon.Controls);
                }
            }
        }

        /// <summary>
        /// Maps the control's XmlType string to the designer's control type. Both toggleButton and
        /// button become RibbonButton, both menu and dynamicMenu become RibbonMenu, and any other
        /// string becomes Unknown.
        /// </summary>
        private OBDELIXControlType GetRibbonType(OBDELIXRibbonCustomControl control)
        {
            switch(control.AsRibbon.XmlType)
            {
                case "tab":
                {
                    return OBDELIXControlType.RibbonTab;
                }
                case "group":
                {
                    return OBDELIXControlType.RibbonGroup;
                }
                case "toggleButton":
                {
                    return OBDELIXControlType.RibbonButton;
                }
                case "button":
                {
                    return OBDELIXControlType.RibbonButton;
                }
                case "checkBox":
                {
                    return OBDELIXControlType.RibbonCheckBox;
                }
                case "labelControl":
                {
                    return OBDELIXControlType.RibbonLabel;
                }
                case "separator":
                {
                    return OBDELIXControlType.RibbonSeparator;
                }
                case "editBox":
                {
                    return OBDELIXControlType.RibbonEditBox;
                }
                case "item":
                {
                    return OBDELIXControlType.RibbonItem;
                }
                case "comboBox":
                {
                    return OBDELIXControlType.RibbonComboBox;
                }
                case "dropDown":
                {
                    return OBDELIXControlType.RibbonDropDown;
                }
                case "gallery":
                {
                    return OBDELIXControlType.RibbonGallery;
                }
                case "dialogBoxLauncher":
                {
                    return OBDELIXControlType.RibbonDialogBoxLauncher;
                }
                case "menu":
                case "dynamicMenu":
                {
                    return OBDELIXControlType.RibbonMenu;
                }
                case "menuSeparator":
                {
                    return OBDELIXControlType.RibbonMenuSeparator;
                }
                case "splitButton":
                {
                    return OBDELIXControlType.RibbonSplitButton;
                }
                case "buttonGroup":
                {
                    return OBDELIXControlType.RibbonButtonGroup;
                }
                case "box":
                {
                    return OBDELIXControlType.RibbonBox;
                }
                default:
                {
                    return OBDELIXControlType.Unknown;
                }
            }
        }

        /// <summary>
        /// Forwards one changed property of a control to the designer, only when the edited
        /// instance is a tab and a designer exists. Each property name selects one UpdateProp or
        /// UpdatePicture call inside a BeginUpdate and EndUpdate pair keyed by the control's Id;
        /// names that match no branch send nothing. Any exception is shown in a message box instead
        /// of reaching the caller.
        /// </summary>
        private void UpdateProps(OBDELIXRibbonCustomControl control, string propName, object oldValue, object newValue)
        {
            try
            {
                if(this.Context.Instance is OBDELIXRibbonTab && this.ribbonDesigner != null)
                {
                    try
                    {
                        // The EndUpdate in the finally block pairs with this call even when an
                        // update throws.
                        this.ribbonDesigner.Tabs.BeginUpdate(control.AsRibbon.Id);
                        if(Utilities.CompareOBDELIXStrings(propName, "Id"))
                        {
                            // For an Id change the designer still knows the control under its old
                            // Id, so oldValue is the key and the control's current Id is passed as
                            // the new value.
                            this.ribbonDesigner.Tabs.UpdateProp((string)oldValue, OBDELIXControlPropertyType.ControlID, control.AsRibbon.Id);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "Caption"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Caption, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "Description"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Description, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "Enabled"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Enabled, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "ToggleButton"))
                        {
                            // Toggle state and pressed state travel together: a ToggleButton
                            // change re-sends Pressed for buttons, and a Pressed change re-sends
                            // ToggleButton before the new pressed state.
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ToggleButton, newValue);
                            if(control is OBDELIXRibbonButton)
                            {
                                this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ButtonState, control.AsRibbonButton.Pressed);
                            }
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "Pressed"))
                        {
                            if(control is OBDELIXRibbonButton)
                            {
                                this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ToggleButton, control.AsRibbonButton.ToggleButton);
                            }
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ButtonState, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "Image") || Utilities.CompareOBDELIXStrings(propName, "ImageTransparentColor"))
                        {
                            // picture stays null when the control has no image, no usable list or
                            // an index past the end of the list, and UpdatePicture is then called
                            // with null.
                            IPicture picture = null;
                            try
                            {
                                if(control.AsRibbon.Image > -1)
                                {
                                    ImageList list = null;
                                    if(control.AsRibbon.ImageList == null)
                                    {
                                        // Without an ImageList of its own the control uses the
                                        // Images property of the designer host's root component,
                                        // looked up by name through TypeDescriptor.
                                        IDesignerHost host = this.Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
                                        if(host != null)
                                        {
                                            PropertyDescriptor pd = TypeDescriptor.GetProperties(host.RootComponent).Find("Images", false);
                                            if(pd != null)
                                            {
                                                list = (ImageList)pd.GetValue(host.RootComponent);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        list = control.AsRibbon.ImageList;
                                    }
                                    // Bounds check on the image index; Image 5 with a 3-image list
                                    // skips the conversion and sends a null picture.
                                    if(list != null && list.Images.Count > 0 && control.AsRibbon.Image < list.Images.Count)
                                    {
                                        Bitmap bitmap = null;
                                        try
                                        {
                                            // MakeTransparent runs on the clone, so the image held
                                            // by the list keeps its colours.
                                            bitmap = list.Images[control.AsRibbon.Image].Clone() as Bitmap;
                                            if(bitmap != null)
                                            {
                                                // Color.Transparent means no key colour; any other
                                                // colour is made transparent before the conversion.
                                                if(!control.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
                                                {
                                                    bitmap.MakeTransparent(control.AsRibbon.ImageTransparentColor);
                                                }
                                                // The bitmap is disposed in the finally block right
                                                // after the conversion, and the IPicture is released
                                                // by the outer finally once it has been sent.
                                                picture = PictureConverter.ImageToIPicture(bitmap);
                                            }
                                        }
                                        finally
                                        {
                                            if(bitmap != null)
                                            {
                                                bitmap.Dispose();
                                            }
                                        }
                                    }
                                }
                                this.ribbonDesigner.Tabs.UpdatePicture(control.AsRibbon.Id, OBDELIXControlPropertyType.ImageOrImageMso, picture);
                            }
                            finally
                            {
                                if(picture != null)
                                {
                                    Marshal.ReleaseComObject(picture);
                                }
                            }
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "ImageList"))
                        {
                            IPicture picture = null;
                            try
                            {
                                // A null new list or an Image of -1 sends a null picture. When the
                                // stored index no longer fits the new list, for example Image 4
                                // with a 2-image list, Image is reset to -1 and a null picture is
                                // sent.
                                if(newValue != null && control.AsRibbon.Image > -1)
                                {
                                    ImageList list = control.AsRibbon.ImageList;
                                    if(list.Images.Count > 0 && control.AsRibbon.Image < list.Images.Count)
                                    {
                                        Bitmap bitmap = null;
                                        try
                                        {
                                            bitmap = list.Images[control.AsRibbon.Image].Clone() as Bitmap;
                                            if(bitmap != null)
                                            {
                                                if(!control.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
                                                {
                                                    bitmap.MakeTransparent(control.AsRibbon.ImageTransparentColor);
                                                }
                                                picture = PictureConverter.ImageToIPicture(bitmap);
                                            }
                                        }
                                        finally
                                        {
                                            if(bitmap != null)
                                            {
                                                bitmap.Dispose();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        control.AsRibbon.Image = -1;
                                    }
                                }
                                this.ribbonDesigner.Tabs.UpdatePicture(control.AsRibbon.Id, OBDELIXControlPropertyType.ImageOrImageMso, picture);
                            }
                            finally
                            {
                                if(picture != null)
                                {
                                    Marshal.ReleaseComObject(picture);
                                }
                            }
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "ScreenTip"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ScreenTip, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "SuperTip"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.SuperTip, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "KeyTip"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.KeyTip, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "Size"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Size, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "Title"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Title, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "ShowCaption"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ShowCaption, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "ShowItemCaption"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ShowItemCaption, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "SizeString"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.SizeString, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "MaxLength"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.MaxLength, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "Text"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Text, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "Rows"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Rows, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "Columns"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Columns, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "SelectedItemId"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.SelectedItemId, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "SelectedItemIndex"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.SelectedItemIndex, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "ItemHeight"))
                        {
                            // An ItemHeight of -1 reaches the designer as 0; every other value
                            // passes through unchanged. The cast expects newValue to be a boxed
                            // int.
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ItemHeight, ((int)newValue) == -1 ? 0 : newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "ItemWidth"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ItemWidth, ((int)newValue) == -1 ? 0 : newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "Items"))
                        {
                            // Items are rebuilt rather than patched: the container named by the
                            // control's Id plus "_Items" is deleted, then, if any items remain,
                            // recreated with one child per item carrying its caption, tips and
                            // picture. A null Items list sends nothing.
                            if(control.AsRibbon.Items != null)
                            {
                                this.ribbonDesigner.Tabs.DeleteControl(control.AsRibbon.Id + "_Items");
                                if(control.AsRibbon.Items.Count > 0)
                                {
                                    IPicture clone = null;
                                    ImageList list = null;
                                    this.ribbonDesigner.Tabs.AddControl(OBDELIXControlType.RibbonItems, control.AsRibbon.Id, control.AsRibbon.Id + "_Items", String.Empty);
                                    OBDELIXRibbonCustomControl item;
                                    for(int i = 0; i < control.AsRibbon.Items.Count; i++)
                                    {
                                        item = control.AsRibbon.Items[i];
                                        this.ribbonDesigner.Tabs.AddControl(OBDELIXControlType.RibbonItem, control.AsRibbon.Id + "_Items", item.AsRibbon.Id, item.AsRibbon.Caption);
                                        this.ribbonDesigner.Tabs.UpdateProp(item.AsRibbon.Id, OBDELIXControlPropertyType.ScreenTip, item.AsRibbon.ScreenTip);
                                        this.ribbonDesigner.Tabs.UpdateProp(item.AsRibbon.Id, OBDELIXControlPropertyType.SuperTip, item.AsRibbon.SuperTip);
                                        // Reset for every item, so an item without an image sends
                                        // null instead of the previous item's already released
                                        // picture.
                                        clone = null;
                                        try
                                        {
                                            if(item.AsRibbon.Image > -1)
                                            {
                                                list = null;
                                                if(item.AsRibbon.ImageList == null)
                                                {
                                                    IDesignerHost host = this.Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
                                                    if(host != null)
                                                    {
                                                        PropertyDescriptor pd = TypeDescriptor.GetProperties(host.RootComponent).Find("Images", false);
                                                        if(pd != null)
                                                        {
                                                            list = (ImageList)pd.GetValue(host.RootComponent);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    list = item.AsRibbon.ImageList;
                                                }
                                                if(list != null && list.Images.Count > 0 && item.AsRibbon.Image < list.Images.Count)
                                                {
                                                    Bitmap bitmap = null;
                                                    try
                                                    {
                                                        bitmap = list.Images[item.AsRibbon.Image].Clone() as Bitmap;
                                                        if(bitmap != null)
                                                        {
                                                            if(!item.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
                                                            {
                                                                bitmap.MakeTransparent(item.AsRibbon.ImageTransparentColor);
                                                            }
                                                            clone = PictureConverter.ImageToIPicture(bitmap);
                                                        }
                                                    }
                                                    finally
                                                    {
                                                        if(bitmap != null)
                                                        {
                                                            bitmap.Dispose();
                                                        }
                                                    }
                                                }
                                            }
                                            this.ribbonDesigner.Tabs.UpdatePicture(item.AsRibbon.Id, OBDELIXControlPropertyType.ImageOrImageMso, clone);
                                        }
                                        finally
                                        {
                                            if(clone != null)
                                            {
                                                Marshal.ReleaseComObject(clone);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "Visible"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Visible, newValue);
                        }
                        else if(Utilities.CompareOBDELIXStrings(propName, "BoxStyle"))
                        {
                            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.BoxStyle, newValue);
                        }
                    }
                    finally
                    {
                        this.ribbonDesigner.Tabs.EndUpdate(control.AsRibbon.Id);
                    }
                }
            }
            catch(Exception e)
            {
                // Designer errors are shown here, so a failing designer call does not propagate
                // out of the ComponentChanged handling that called this method.
                MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Pushes the complete current state of one control to the designer after it has been
        /// added. Type-specific values go only to the types that carry them: toggle state for
        /// buttons and split buttons, size string and maximum length for combo boxes, size string
        /// and item captions for drop-downs, rows, columns and item sizes for galleries, and box
        /// style for boxes. It opens no update batch of its own, since its callers already hold
        /// one, and shows errors in a message box.
        /// </summary>
        private void SynchronizeProps(OBDELIXRibbonCustomControl control)
        {
            IPicture clone = null;
            // Shared by the control and its items; reset to null before each item's lookup so one
            // item's list is never reused for the next.
            ImageList list = null;
            try
            {
                if(this.Context.Instance is OBDELIXRibbonTab && this.ribbonDesigner != null)
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Description, control.AsRibbon.Description);
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Enabled, control.AsRibbon.Enabled);
                    if(control is OBDELIXRibbonButton)
                    {
                        this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ToggleButton, (control as OBDELIXRibbonButton).ToggleButton);
                    }
                    else if(control is OBDELIXRibbonSplitButton)
                    {
                        this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ToggleButton, (control as OBDELIXRibbonSplitButton).ToggleButton);
                    }
                    // Pressed is sent for every control type, right after the toggle state.
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ButtonState, control.AsRibbon.Pressed);
                    try
                    {
                        if(control.AsRibbon.Image > -1)
                        {
                            if(control.AsRibbon.ImageList == null)
                            {
                                IDesignerHost host = this.Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
                                if(host != null)
                                {
                                    PropertyDescriptor pd = TypeDescriptor.GetProperties(host.RootComponent).Find("Images", false);
                                    if(pd != null)
                                    {
                                        list = (ImageList)pd.GetValue(host.RootComponent);
                                    }
                                }
                            }
                            else
                            {
                                list = control.AsRibbon.ImageList;
                            }
                            if(list != null && list.Images.Count > 0 && control.AsRibbon.Image < list.Images.Count)
                            {
                                Bitmap bitmap = null;
                                try
                                {
                                    bitmap = list.Images[control.AsRibbon.Image].Clone() as Bitmap;
                                    if(bitmap != null)
                                    {
                                        if(!control.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
                                        {
                                            bitmap.MakeTransparent(control.AsRibbon.ImageTransparentColor);
                                        }
                                        clone = PictureConverter.ImageToIPicture(bitmap);
                                    }
                                }
                                finally
                                {
                                    if(bitmap != null)
                                    {
                                        bitmap.Dispose();
                                    }
                                }
                            }
                        }
                        this.ribbonDesigner.Tabs.UpdatePicture(control.AsRibbon.Id, OBDELIXControlPropertyType.ImageOrImageMso, clone);
                    }
                    finally
                    {
                        if(clone != null)
                        {
                            Marshal.ReleaseComObject(clone);
                        }
                    }
                    // Tips, size, title and caption visibility are sent for every control type.
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ScreenTip, control.AsRibbon.ScreenTip);
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.SuperTip, control.AsRibbon.SuperTip);
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.KeyTip, control.AsRibbon.KeyTip);
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Size, control.AsRibbon.Size);
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Title, control.AsRibbon.Title);
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ShowCaption, control.AsRibbon.ShowCaption);
                    // Combo boxes and drop-downs both send a size string; only the branch matching
                    // the control's type runs.
                    if(control is OBDELIXRibbonCustomComboBox)
                    {
                        this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.SizeString, (control as OBDELIXRibbonCustomComboBox).SizeString);
                        this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.MaxLength, (control as OBDELIXRibbonCustomComboBox).MaxLength);
                    }
                    else if(control is OBDELIXRibbonDropDown)
                    {
                        this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.SizeString, (control as OBDELIXRibbonDropDown).SizeString);
                        this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ShowItemCaption, ((OBDELIXRibbonCustomDropDown)(control as OBDELIXRibbonDropDown)).ShowItemCaption);
                    }
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Text, control.AsRibbon.Text);
                    if(control is OBDELIXRibbonGallery)
                    {
                        this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Rows, (control as OBDELIXRibbonGallery).Rows);
                        this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Columns, (control as OBDELIXRibbonGallery).Columns);
                        this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ShowItemCaption, ((OBDELIXRibbonCustomDropDown)(control as OBDELIXRibbonGallery)).ShowItemCaption);
                        // Item sizes of -1 are sent as 0, the same mapping UpdateProps uses.
                        this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ItemHeight, ((control as OBDELIXRibbonGallery).ItemHeight == -1) ? 0 : (control as OBDELIXRibbonGallery).ItemHeight);
                        this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.ItemWidth, ((control as OBDELIXRibbonGallery).ItemWidth == -1) ? 0 : (control as OBDELIXRibbonGallery).ItemWidth);
                    }
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.SelectedItemId, control.AsRibbon.SelectedItemId);
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.SelectedItemIndex, control.AsRibbon.SelectedItemIndex);
                    // Items are rebuilt the same way as in UpdateProps, deleting and recreating
                    // the container named by the control's Id plus "_Items".
                    if(control.AsRibbon.Items != null)
                    {
                        this.ribbonDesigner.Tabs.DeleteControl(control.AsRibbon.Id + "_Items");
                        if(control.AsRibbon.Items.Count > 0)
                        {
                            this.ribbonDesigner.Tabs.AddControl(OBDELIXControlType.RibbonItems, control.AsRibbon.Id, control.AsRibbon.Id + "_Items", String.Empty);
                            OBDELIXRibbonCustomControl item;
                            for(int i = 0; i < control.AsRibbon.Items.Count; i++)
                            {
                                item = control.AsRibbon.Items[i];
                                this.ribbonDesigner.Tabs.AddControl(OBDELIXControlType.RibbonItem, control.AsRibbon.Id + "_Items", item.AsRibbon.Id, item.AsRibbon.Caption);
                                // Reset per item so an item without an image sends null rather
                                // than a picture already released for the item before it.
                                clone = null;
                                try
                                {
                                    if(item.AsRibbon.Image > -1)
                                    {
                                        list = null;
                                        if(item.AsRibbon.ImageList == null)
                                        {
                                            IDesignerHost host = this.Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
                                            if(host != null)
                                            {
                                                PropertyDescriptor pd = TypeDescriptor.GetProperties(host.RootComponent).Find("Images", false);
                                                if(pd != null)
                                                {
                                                    list = (ImageList)pd.GetValue(host.RootComponent);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            list = item.AsRibbon.ImageList;
                                        }
                                        if(list != null && list.Images.Count > 0 && item.AsRibbon.Image < list.Images.Count)
                                        {
                                            Bitmap bitmap = null;
                                            try
                                            {
                                                bitmap = list.Images[item.AsRibbon.Image].Clone() as Bitmap;
                                                if(bitmap != null)
                                                {
                                                    if(!item.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
                                                    {
                                                        bitmap.MakeTransparent(item.AsRibbon.ImageTransparentColor);
                                                    }
                                                    clone = PictureConverter.ImageToIPicture(bitmap);
                                                }
                                            }
                                            finally
                                            {
                                                if(bitmap != null)
                                                {
                                                    bitmap.Dispose();
                                                }
                                            }
                                        }
                                    }
                                    this.ribbonDesigner.Tabs.UpdatePicture(item.AsRibbon.Id, OBDELIXControlPropertyType.ImageOrImageMso, clone);
                                }
                                finally
                                {
                                    if(clone != null)
                                    {
                                        Marshal.ReleaseComObject(clone);
                                    }
                                }
                                this.ribbonDesigner.Tabs.UpdateProp(item.AsRibbon.Id, OBDELIXControlPropertyType.ScreenTip, item.AsRibbon.ScreenTip);
                                this.ribbonDesigner.Tabs.UpdateProp(item.AsRibbon.Id, OBDELIXControlPropertyType.SuperTip, item.AsRibbon.SuperTip);
                            }
                        }
                    }
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.Visible, control.AsRibbon.Visible);
                    if(control is OBDELIXRibbonBox)
                    {
                        this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.BoxStyle, (control as OBDELIXRibbonBox).BoxStyle);
                    }
                }
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Rebuilds the whole tree, and for tabs the whole designer content, whenever a new value
        /// is being edited. The root node comes from Context.Instance, the top-level nodes from
        /// Items and deeper ones from ProcessSubNodes; afterwards the root is selected, the tree
        /// expanded and the commands refreshed. originalItems is cleared first, so it only holds
        /// the controls of the current value.
        /// </summary>
        protected override void OnEditValueChanged()
        {
            this.collectionUpdated = false;
            if(this.originalItems == null)
            {
                this.originalItems = new ArrayList();
            }
            this.originalItems.Clear();
            this.listBox.Nodes.Clear();
            // With no value the tree stays empty and only the item height is adjusted.
            if(this.EditValue!= null)
            {
                TreeNode parent;
                ListItem item;
                OBDELIXRibbonCustomControl control = null;
                try
                {
                    this.listBox.BeginUpdate();
                    if(this.Context.Instance is OBDELIXRibbonTab)
                    {
                        this.Text = "OBDELIXRibbonTab Controls Collection";
                        if(this.ribbonDesigner != null)
                        {
                            // Designer updates are batched under an empty Id for the whole
                            // rebuild; the matching EndUpdate sits in the finally block under the
                            // same condition.
                            this.ribbonDesigner.Tabs.BeginUpdate(String.Empty);
                        }
                    }
                    else if(this.Context.Instance is OBDELIXRibbonOfficeMenu)
                    {
                        this.Text = "OBDELIXRibbonOfficeMenu Controls Collection";
                    }
                    else if(this.Context.Instance is OBDELIXRibbonQuickAccessToolbar)
                    {
                        this.Text = "OBDELIXRibbonQuickAccessToolbar Controls Collection";
                    }
                    else if(this.Context.Instance is OBDELIXRibbonContextMenu)
                    {
                        this.Text = "OBDELIXRibbonContextMenu Controls Collection";
                    }
                    this.propertyBrowser.Site = new PropertyGridSite(this.Context, this.propertyBrowser);
                    // Now start adding the nodes.
                    parent = new TreeNode();
                    // Context.Instance must be an OBDELIXRibbonCustomControl, since the root node
                    // reads its caption and site name through it.
                    control = this.Context.Instance as OBDELIXRibbonCustomControl;
                    item = new ListItem(control);
                    parent.Tag = item;
                    parent.ImageIndex = this.SetImage(control);
                    parent.SelectedImageIndex = parent.ImageIndex;
                    if(control.AsRibbon.Caption != String.Empty)
                    {
                        parent.Text = control.AsRibbon.Caption;
                    }
                    else
                    {
                        parent.Text = control.Site.Name;
                    }
                    this.listBox.Nodes.Add(parent);
                    if(this.ribbonDesigner != null && this.Context.Instance is OBDELIXRibbonTab)
                    {
                        // The root is added to the designer with an empty parent Id because
                        // nothing in the tree owns it.
                        this.ribbonDesigner.Tabs.AddControl(this.GetRibbonType(control), String.Empty, control.AsRibbon.Id, control.AsRibbon.Caption);
                        this.SynchronizeProps(control);
                    }
                    TreeNode member;
                    // Each entry of Items is expected to be an OBDELIXRibbonCustomControl; its
                    // node goes directly under the root.
                    foreach(object obj in this.Items)
                    {
                        control = obj as OBDELIXRibbonCustomControl;
                        member = new TreeNode();
                        item = new ListItem(control);
                        member.Tag = item;
                        member.ImageIndex = this.SetImage(control);
                        member.SelectedImageIndex = member.ImageIndex;
                        if(control.AsRibbon.Caption != String.Empty)
                        {
                            member.Text = control.AsRibbon.Caption;
                        }
                        else
                        {
                            member.Text = control.Site.Name;
                        }
                        parent.Nodes.Add(member);
                        // Only top-level and nested controls go into originalItems, never the root
                        // instance itself.
                        this.originalItems.Add(control);
                        if(this.ribbonDesigner != null && this.Context.Instance is OBDELIXRibbonTab)
                        {
                            this.ribbonDesigner.Tabs.AddControl(this.GetRibbonType(control), control.Collection.Owner.AsRibbon.Id, control.AsRibbon.Id, control.AsRibbon.Caption);
                            this.SynchronizeProps(control);
                        }
                        // Deeper levels are handed to ProcessSubNodes, which follows the same
                        // node, record and designer steps.
                        if(control.AsRibbon.Controls != null && control.AsRibbon.Controls.Count > 0)
                        {
                            this.ProcessSubNodes(member, control.AsRibbon.Controls);
                        }
                    }
                }
                finally
                {
                    this.listBox.EndUpdate();
                    if(this.Context.Instance is OBDELIXRibbonTab && this.ribbonDesigner != null)
                    {
                        this.ribbonDesigner.Tabs.EndUpdate(String.Empty);
                    }
                }
                // Selection, expansion and UpdateEnabled run after both batches are closed.
                this.listBox.SelectedNode = parent;
                this.listBox.ExpandAll();
                this.UpdateEnabled();
            }
            // Runs whether or not a value was present.
            this.AdjustListBoxItemHeight();
        }

        /// <summary>
        /// Maps a control's type to its index in imageList1; the first matching test wins, so a
        /// type derived from one listed earlier gets the earlier index. Indices 0 to 14 equal the
        /// ImageIndex of the matching toolbar add buttons, the root types use 18, 19, 20 and 22,
        /// and any other object gets -1.
        /// </summary>
        private int SetImage(object control)
        {
            if(control is OBDELIXRibbonGroup)
            {
                return 0;
            }
            if(control is OBDELIXRibbonBox)
            {
                return 1;
            }
            if(control is OBDELIXRibbonButtonGroup)
            {
                return 2;
            }
            if(control is OBDELIXRibbonButton)
            {
                return 3;
            }
            if(control is OBDELIXRibbonSplitButton)
            {
                return 4;
            }
            if(control is OBDELIXRibbonLabel)
            {
                return 5;
            }
            if(control is OBDELIXRibbonCheckBox)
            {
                return 6;
            }
            if(control is OBDELIXRibbonEditBox)
            {
                return 7;
            }
            if(control is OBDELIXRibbonComboBox)
            {
                return 8;
            }
            if(control is OBDELIXRibbonDropDown)
            {
                return 9;
            }
            if(control is OBDELIXRibbonGallery)
            {
                return 10;
            }
            if(control is OBDELIXRibbonMenu)
            {
                return 11;
            }
            if(control is OBDELIXRibbonSeparator)
            {
                return 12;
            }
            if(control is OBDELIXRibbonMenuSeparator)
            {
                return 13;
            }
            if(control is OBDELIXRibbonDialogBoxLauncher)
            {
                return 14;
            }
            if(control is OBDELIXRibbonTab)
            {
                return 18;
            }
            if(control is OBDELIXRibbonOfficeMenu)
            {
                return 19;
            }
            if(control is OBDELIXRibbonQuickAccessToolbar)
            {
                return 20;
            }
            if(control is OBDELIXRibbonContextMenu)
            {
                return 22;
            }
            return -1;
        }

        /// <summary>
        /// Removal is allowed exactly when UpdateEnabled left the Delete toolbar button enabled.
        /// </summary>
        protected override bool IsRemoveItemAllowed()
        {
            return this.deleteButton.Enabled;
        }

        /// <summary>
        /// Recomputes every command from the selected node: all toolbar buttons and menu items are
        /// switched off, then the move commands and the add commands that the selected control's
        /// type accepts are switched back on. Add commands stay off once the child count reaches
        /// ControlsRestricted, where 0 means no limit; a limit of 3 with 3 children disables them
        /// while Delete stays on. OBDELIXRibbonTab, OBDELIXRibbonOfficeMenu,
        /// OBDELIXRibbonContextMenu and OBDELIXRibbonQuickAccessToolbar never enable Delete.
        /// </summary>
        protected override void UpdateEnabled()
        {
            // Nothing but the style button is enabled without a selection or when the collection
            // cannot be edited.
            bool isValid = this.listBox.SelectedNode != null && this.CollectionEditable;
            this.propertyBrowser.Enabled = isValid;
            for(int i = 0; i < this.topToolBar.Buttons.Count; i++)
            {
                this.topToolBar.Buttons[i].Enabled = false;
            }
            // The style button stays enabled whatever is selected, although the Load handler hides
            // it.
            this.styleButton.Enabled = true;
            for(int i = 0; i < this.contextMenu.MenuItems.Count; i++)
            {
                this.contextMenu.MenuItems[i].Enabled = false;
            }
            this.upButton.Enabled = false;
            this.downButton.Enabled = false;
            if(isValid)
            {
                // Move Up and Move Down depend only on siblings; menu items 20 and 21 follow the
                // inherited up and down buttons.
                if(this.listBox.SelectedNode.PrevNode != null)
                {
                    this.upButton.Enabled = true;
                    // Index 20 is the Move Up menu item.
                    this.contextMenu.MenuItems[20].Enabled = true;
                }
                if(this.listBox.SelectedNode.NextNode != null)
                {
                    this.downButton.Enabled = true;
                    this.contextMenu.MenuItems[21].Enabled = true;
                }
                OBDELIXRibbonCustomControl parent = null;
                if(this.listBox.SelectedNode.Parent != null)
                {
                    parent = ((ListItem)this.listBox.SelectedNode.Parent.Tag).Value as OBDELIXRibbonCustomControl;
                }
                OBDELIXRibbonCustomControl control = ((ListItem)this.listBox.SelectedNode.Tag).Value as OBDELIXRibbonCustomControl;
                // A tab accepts only groups, at index 0.
                if(control is OBDELIXRibbonTab)
                {
                    if(control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
                    {
                        this.topToolBar.Buttons[0].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[0].Enabled = this.CollectionEditable;
                    }
                }
                else if((control is OBDELIXRibbonOfficeMenu) || (control is OBDELIXRibbonContextMenu))
                {
                    // OBDELIXRibbonOfficeMenu and OBDELIXRibbonContextMenu accept buttons, split
                    // buttons, check boxes, galleries, menus and menu separators, indices 4, 5, 7,
                    // 11, 12 and 15.
                    if(control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
                    {
                        this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[5].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[7].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[11].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[12].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[15].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[5].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[7].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[11].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[12].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[15].Enabled = this.CollectionEditable;
                    }
                }
                else if(control is OBDELIXRibbonQuickAccessToolbar)
                {
                    // OBDELIXRibbonQuickAccessToolbar accepts buttons and separators, indices 4
                    // and 14.
                    if(control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
                    {
                        this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[14].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[14].Enabled = this.CollectionEditable;
                    }
                }
                else if(control is OBDELIXRibbonGroup)
                {
                    // Groups accept boxes, button groups, every control from button to menu and
                    // separators (1, 2, 4 to 12 and 14); the dialog box launcher at 16 is checked
                    // separately, and Delete at 18 is enabled whatever the child count.
                    if(control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
                    {
                        this.topToolBar.Buttons[1].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[2].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[5].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[6].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[7].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[8].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[9].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[10].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[11].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[12].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[14].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[1].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[2].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[5].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[6].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[7].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[8].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[9].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[10].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[11].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[12].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[14].Enabled = this.CollectionEditable;
                        // The launcher command stays off when a child is already a launcher, so
                        // these commands never add a second one to the same group; a group holding
                        // a button and a launcher leaves index 16 disabled.
                        bool times = false;
                        for(int i = 0; i < this.listBox.SelectedNode.Nodes.Count; i++)
                        {
                            if(((ListItem)this.listBox.SelectedNode.Nodes[i].Tag).Value is OBDELIXRibbonDialogBoxLauncher)
                            {
                                times = true;
                                break;
                            }
                        }
                        if(!times)
                        {
                            this.topToolBar.Buttons[16].Enabled = this.CollectionEditable;
                            this.contextMenu.MenuItems[16].Enabled = this.CollectionEditable;
                        }
                    }
                    this.topToolBar.Buttons[18].Enabled = this.CollectionEditable;
                    this.contextMenu.MenuItems[18].Enabled = this.CollectionEditable;
                }
                else if(control is OBDELIXRibbonMenu)
                {
                    // Menus accept the same six kinds as the root menus: buttons, split buttons,
                    // check boxes, galleries, menus and menu separators.
                    if(control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
                    {
                        this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[5].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[7].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[11].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[12].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[15].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[5].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[7].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[11].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[12].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[15].Enabled = this.CollectionEditable;
                    }
                    // A menu directly under a split button cannot be deleted; CreateAndAddInstance
                    // gives every new split button such a menu.
                    if(parent == null || !(parent is OBDELIXRibbonSplitButton))
                    {
                        this.topToolBar.Buttons[18].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[18].Enabled = this.CollectionEditable;
                    }
                }
                else if(control is OBDELIXRibbonButtonGroup)
                {
                    // Button groups accept buttons, split buttons, galleries, menus and
                    // separators, indices 4, 5, 11, 12 and 14.
                    if(control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
                    {
                        this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[5].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[11].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[12].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[14].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[5].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[11].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[12].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[14].Enabled = this.CollectionEditable;
                    }
                    this.topToolBar.Buttons[18].Enabled = this.CollectionEditable;
                    this.contextMenu.MenuItems[18].Enabled = this.CollectionEditable;
                }
                else if(control is OBDELIXRibbonBox)
                {
                    // Boxes accept what groups accept except separators and launchers: indices 1,
                    // 2 and 4 to 12.
                    if(control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
                    {
                        this.topToolBar.Buttons[1].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[2].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[5].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[6].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[7].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[8].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[9].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[10].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[11].Enabled = this.CollectionEditable;
                        this.topToolBar.Buttons[12].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[1].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[2].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[5].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[6].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[7].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[8].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[9].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[10].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[11].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[12].Enabled = this.CollectionEditable;
                    }
                    this.topToolBar.Buttons[18].Enabled = this.CollectionEditable;
                    this.contextMenu.MenuItems[18].Enabled = this.CollectionEditable;
                }
                else if(control is OBDELIXRibbonGallery || control is OBDELIXRibbonDropDown)
                {
                    // Galleries and drop-downs accept only buttons, index 4.
                    if(control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
                    {
                        this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
                        this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
                    }
                    this.topToolBar.Buttons[18].Enabled = this.CollectionEditable;
                    this.contextMenu.MenuItems[18].Enabled = this.CollectionEditable;
                }
                else if(control is OBDELIXRibbonSplitButton)
                {
                    // Split buttons accept no new children here; only Delete is offered.
                    this.topToolBar.Buttons[18].Enabled = this.CollectionEditable;
                    this.contextMenu.MenuItems[18].Enabled = this.CollectionEditable;
                }
                else
                {
                    // Every other control type holds no children, so only Delete is offered.
                    this.topToolBar.Buttons[18].Enabled = this.CollectionEditable;
                    this.contextMenu.MenuItems[18].Enabled = this.CollectionEditable;
                }
                // Sends the selection to the designer unless it came from the designer through
                // DoControlSelect.
                if(this.allowSelection && this.ribbonDesigner != null && control != null)
                {
                    this.ribbonDesigner.Tabs.SelectControl(((IADXRibbonComponent)control).Id);
                }
            }
            base.UpdateEnabled();
        }

        /// <summary>
        /// Wires the shared image list and context menu into the tree and tags every command
        /// button: a Type tag makes a click create a control of that type, and a string tag names a
        /// command. The style button and its separator are hidden here.
        /// </summary>
        private void OBDELIXTreeViewEditorForm_Load(object sender, System.EventArgs e)
        {
            this.listBox.ImageList = this.imageList1;
            this.listBox.ContextMenu = this.contextMenu;
            this.groupButton.Tag = typeof(OBDELIXRibbonGroup);
            this.boxButton.Tag = typeof(OBDELIXRibbonBox);
            this.buttonGroupButton.Tag = typeof(OBDELIXRibbonButtonGroup);
            this.buttonButton.Tag = typeof(OBDELIXRibbonButton);
            this.splitButton.Tag = typeof(OBDELIXRibbonSplitButton);
            this.labelButton.Tag = typeof(OBDELIXRibbonLabel);
            this.checkboxButton.Tag = typeof(OBDELIXRibbonCheckBox);
            this.editboxButton.Tag = typeof(OBDELIXRibbonEditBox);
            this.comboboxButton.Tag = typeof(OBDELIXRibbonComboBox);
            this.dropdownButton.Tag = typeof(OBDELIXRibbonDropDown);
            this.galleryButton.Tag = typeof(OBDELIXRibbonGallery);
            this.menuButton.Tag = typeof(OBDELIXRibbonMenu);
            this.sepButton.Tag = typeof(OBDELIXRibbonSeparator);
            this.menusepButton.Tag = typeof(OBDELIXRibbonMenuSeparator);
            this.launcherButton.Tag = typeof(OBDELIXRibbonDialogBoxLauncher);
            this.deleteButton.Tag = "remove";
            this.moveupButton.Tag = "up";
            this.movedownButton.Tag = "down";
            this.styleButton.Tag = "style";
            this.styleButton.Visible = false;
            this.styleSepButton.Visible = false;
        }

        /// <summary>
        /// Maps a context menu item to the toolbar button at the same index and runs the command
        /// its Tag names. Separator items have no Click handler, so every index reaching here has a
        /// tagged button.
        /// </summary>
        private void menuItem_Click(object sender, System.EventArgs e)
        {
            MenuItem menu = (MenuItem)sender;
            // Relies on the matching order built in InitializeComponent; reordering either list
            // breaks this lookup.
            ToolBarButton button = this.topToolBar.Buttons[menu.Index];
            if(button.Tag is string)
            {
                if(Utilities.CompareOBDELIXStrings((string)button.Tag, "remove"))
                {
                    this.RemoveButtonClick(button, EventArgs.Empty);
                }
                else if(Utilities.CompareOBDELIXStrings((string)button.Tag, "up"))
                {
                    // Move Up and Move Down call the inherited buttons' handlers with those
                    // buttons as sender, not the hidden toolbar buttons.
                    this.UpButtonClick(this.upButton, EventArgs.Empty);
                }
                else if(Utilities.CompareOBDELIXStrings((string)button.Tag, "down"))
                {
                    this.DownButtonClick(this.downButton, EventArgs.Empty);
                }
                return;
            }
            else if(button.Tag is Type)
            {
                // A Type tag creates a control of that type under the selected node.
                this.CreateAndAddInstance(button.Tag as Type);
            }
        }

        /// <summary>
        /// Owner-draws a context menu item with the icon of the toolbar button at the same index,
        /// so menu and toolbar show the same image; the index stays -1, and no icon is drawn, when
        /// it lies past the toolbar.
        /// </summary>
        private void menuItem_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            MenuHelper helper = new MenuHelper(menuItem, e.Graphics, this.imageList1);

            bool selected = (e.State & DrawItemState.Selected) > 0;
            helper.DrawBackground(e.Bounds, selected);
            if(helper.IsSeperator())
            {
                helper.DrawSeperator(e.Bounds);
            }
            else
            {
                int imageIndex = -1;
                if(menuItem.Index < topToolBar.Buttons.Count)
                {
                    imageIndex = topToolBar.Buttons[menuItem.Index].ImageIndex;
                }

                helper.DrawMenu(e.Bounds, selected, imageIndex);
            }
        }

        /// <summary>
        /// Sizes an owner-drawn item with the same MenuHelper inputs, item and image list, that the
        /// drawing handler uses.
        /// </summary>
        private void menuItem_MeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            MenuHelper helper = new MenuHelper(menuItem, e.Graphics, this.imageList1);
            e.ItemHeight = helper.CalcHeight();
            e.ItemWidth = helper.CalcWidth();
        }

        /// <summary>
        /// Deletes the selected control after a Yes/No confirmation; No returns before the base
        /// handler runs. A control still listed in createdItems is destroyed and dropped from that
        /// list; any other must pass CanRemoveInstance and, when its parent is not the root, the
        /// parent's Controls are reassigned. For tabs the designer deletes the control as well, and
        /// the selection moves to the previous sibling, else the parent, else the next visible
        /// node.
        /// </summary>
        protected override void RemoveButtonClick(object sender, System.EventArgs e)
        {
            TreeNode parentNode = null;
            TreeNode nextVisibleNode = null;
            TreeNode prevNode = null;
            if(this.listBox.SelectedNode != null)
            {
                OBDELIXRibbonCustomControl parentControl = null;

                ListItem item = (ListItem)this.listBox.SelectedNode.Tag;
                if(MessageBox.Show("Would you like to delete the '" + this.GetDisplayShortText(item) + "' control?", "ObroVik .NET", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    return;
                }
                // Marked dirty as soon as the user confirms, before the removal itself runs.
                this.dirty = true;
                parentNode = this.listBox.SelectedNode.Parent;
                if(parentNode != null)
                {
                    parentControl = ((ListItem)parentNode.Tag).Value as OBDELIXRibbonCustomControl;
                }
                prevNode = this.listBox.SelectedNode.PrevNode;
                // Neighbours are captured before the node is removed, since afterwards they can no
                // longer be read from it.
                nextVisibleNode = this.listBox.SelectedNode.NextVisibleNode;
                try
                {
                    this.listBox.BeginUpdate();
                    // createdItems only holds controls added directly to the root, as
                    // CreateAndAddInstance records them.
                    if(this.createdItems != null && this.createdItems.Contains(item.Value))
                    {
                        this.DestroyInstance(item.Value);
                        this.createdItems.Remove(item.Value);
                        this.listBox.SelectedNode.Remove();
                        this.listBox.SelectedNode = null;
                        // Items is rebuilt from the root's direct children after the removal; with
                        // A, B and C under the root, deleting B sets Items to A and C.
                        object[] createdRemaining = new object[this.listBox.Nodes[0].Nodes.Count];
                        for(int i = 0; i < createdRemaining.Length; i++)
                        {
                            createdRemaining[i] = ((ListItem)this.listBox.Nodes[0].Nodes[i].Tag).Value;
                        }
                        this.Items = createdRemaining;
                    }
                    else
                    {
                        try
                        {
                            if(!this.CanRemoveInstance(item.Value))
                            {
                                throw new System.Exception("The collection editor can't remove the '" +
                                    this.GetDisplayText(item) + "' item.");
                            }
                            this.DestroyInstance(item.Value);
                            // For a parent that is not the root, its Controls property is set to a
                            // copy through the property descriptor and the old collection is
                            // cleared and disposed, so the change goes through the component's
                            // property instead of only mutating the existing collection. The same
                            // pattern follows every structural change in this form.
                            if(parentControl != null && !((IADXRibbonComponent)parentControl).Root.Equals(parentControl))
                            {
                                OBDELIXRibbonControlCollection children = parentControl.AsRibbon.Controls;
                                TypeDescriptor.GetProperties(parentControl)["Controls"].SetValue(parentControl, children.Copy());
                                children.Clear();
                                children.Dispose();
                            }
                            this.listBox.SelectedNode.Remove();
                            this.listBox.SelectedNode = null;
                            object[] items = new object[this.listBox.Nodes[0].Nodes.Count];
                            for(int i = 0; i < items.Length; i++)
                            {
                                items[i] = ((ListItem)this.listBox.Nodes[0].Nodes[i].Tag).Value;
                            }
                            this.Items = items;
                        }
                        catch(Exception exc)
                        {
                            // Failures are shown through DisplayError rather than thrown.
                            this.DisplayError(exc);
                        }
                    }
                    // The designer is updated after the tree, inside its own batch keyed by an
                    // empty Id.
                    if(this.ribbonDesigner != null && this.Context.Instance is OBDELIXRibbonTab)
                    {
                        this.ribbonDesigner.Tabs.BeginUpdate(String.Empty);
                        OBDELIXRibbonCustomControl control = item.Value as OBDELIXRibbonCustomControl;
                        this.ribbonDesigner.Tabs.DeleteControl(control.AsRibbon.Id);
                        this.ribbonDesigner.Tabs.EndUpdate(String.Empty);
                    }
                }
                finally
                {
                    this.listBox.EndUpdate();
                }
            }
            // Prefers the previous sibling, then the parent, then the next visible node, keeping
            // the selection close to the deleted control.
            if(prevNode != null)
            {
                this.listBox.SelectedNode = prevNode;
            }
            else if(parentNode != null)
            {
                this.listBox.SelectedNode = parentNode;
            }
            else if(nextVisibleNode != null)
            {
                this.listBox.SelectedNode = nextVisibleNode;
            }
            base.RemoveButtonClick(sender, e);
        }

        /// <summary>
        /// Swaps the selected node with its previous sibling in both the tree and the parent's
        /// Controls, then tells the designer the new position. The selected node must have a parent
        /// whose Tag holds a ribbon control. For children A, B, C with C selected: oldValue is
        /// IndexOf(B) = 1, removing C leaves A, B, and reinserting at 1 gives A, C, B.
        /// </summary>
        protected override void UpButtonClick(object sender, System.EventArgs e)
        {
            TreeNode parent = this.listBox.SelectedNode.Parent;
            ListItem item = (ListItem)parent.Tag;
            OBDELIXRibbonControlCollection parentControls = (item.Value as OBDELIXRibbonCustomControl).AsRibbon.Controls;
            if(parentControls != null && this.listBox.SelectedNode.PrevNode != null)
            {
                TreeNode childNode = this.listBox.SelectedNode.PrevNode;
                ListItem childItem = (ListItem)childNode.Tag;
                // Positions come from the collection, not the tree; -1 means the sibling is not in
                // the parent's Controls and nothing moves.
                int oldValue = parentControls.IndexOf(childItem.Value as OBDELIXRibbonCustomControl);
                if(oldValue > -1)
                {
                    OBDELIXRibbonCustomControl active = null;
                    this.dirty = true;
                    bool expanded = this.listBox.SelectedNode.IsExpanded;
                    // The node is moved as a clone, subtree and Tag included, and the clone
                    // becomes the selection afterwards.
                    TreeNode clone = this.listBox.SelectedNode.Clone() as TreeNode;
                    active = ((ListItem)clone.Tag).Value as OBDELIXRibbonCustomControl;
                    this.listBox.SelectedNode.Remove();
                    this.listBox.SelectedNode = null;
                    parentControls.Remove(active);
                    // childNode.Index is read after the removal, which leaves the previous
                    // sibling's index unchanged.
                    parent.Nodes.Insert(childNode.Index, clone);
                    ((IList)parentControls).Insert(oldValue, active);
                    if(this.ribbonDesigner != null)
                    {
                        this.ribbonDesigner.Tabs.BeginUpdate(active.Collection.Owner.AsRibbon.Id);
                        this.ribbonDesigner.Tabs.SetParent(active.Collection.Owner.AsRibbon.Id, active.AsRibbon.Id, oldValue);
                        this.ribbonDesigner.Tabs.EndUpdate(active.Collection.Owner.AsRibbon.Id);
                    }
                    // The sibling's Root equals the parent only when the parent is the root;
                    // otherwise the parent's Controls are reassigned through the property
                    // descriptor.
                    if(!((IADXRibbonComponent)childItem.Value).Root.Equals(item.Value))
                    {
                        TypeDescriptor.GetProperties(item.Value)["Controls"].SetValue(item.Value, parentControls.Copy());
                        parentControls.Clear();
                        parentControls.Dispose();
                    }
                    this.listBox.SelectedNode = clone;
                    // A node that was expanded comes back with all its descendants expanded, not
                    // with its earlier layout.
                    if(expanded)
                    {
                        this.listBox.SelectedNode.ExpandAll();
                    }
                }
            }
            base.UpButtonClick(sender, e);
        }

        /// <summary>
        /// Moves the next sibling above the selected node, which moves the selected node down by
        /// one. For children A, B, C with A selected: oldValue is IndexOf(A) = 0, removing B leaves
        /// A, C, and reinserting at 0 gives B, A, C; A stays selected.
        /// </summary>
        protected override void DownButtonClick(object sender, System.EventArgs e)
        {
            TreeNode parent = this.listBox.SelectedNode.Parent;
            ListItem item = (ListItem)parent.Tag;
            OBDELIXRibbonControlCollection parentControls = (item.Value as OBDELIXRibbonCustomControl).AsRibbon.Controls;
            if(parentControls != null && this.listBox.SelectedNode.NextNode != null)
            {
                TreeNode childNode = this.listBox.SelectedNode;
                ListItem childItem = (ListItem)childNode.Tag;
                int oldValue = parentControls.IndexOf(childItem.Value as OBDELIXRibbonCustomControl);
                if(oldValue > -1)
                {
                    OBDELIXRibbonCustomControl active = null;
                    this.dirty = true;
                    // Expansion is read from the sibling that moves, because its node is the one
                    // replaced by a clone.
                    bool expanded = this.listBox.SelectedNode.NextNode.IsExpanded;
                    TreeNode clone = this.listBox.SelectedNode.NextNode.Clone() as TreeNode;
                    active = ((ListItem)clone.Tag).Value as OBDELIXRibbonCustomControl;
                    this.listBox.SelectedNode.NextNode.Remove();
                    this.listBox.SelectedNode = null;
                    parentControls.Remove(active);
                    // childNode.Index is read after the sibling's removal, so the clone lands
                    // right before the selected node.
                    parent.Nodes.Insert(childNode.Index, clone);
                    ((IList)parentControls).Insert(oldValue, active);
                    if(this.ribbonDesigner != null && this.Context.Instance is OBDELIXRibbonTab)
                    {
                        this.ribbonDesigner.Tabs.BeginUpdate(active.Collection.Owner.AsRibbon.Id);
                        this.ribbonDesigner.Tabs.SetParent(active.Collection.Owner.AsRibbon.Id, active.AsRibbon.Id, oldValue);
                        this.ribbonDesigner.Tabs.EndUpdate(active.Collection.Owner.AsRibbon.Id);
                    }
                    if(!((IADXRibbonComponent)childItem.Value).Root.Equals(item.Value))
                    {
                        TypeDescriptor.GetProperties(item.Value)["Controls"].SetValue(item.Value, parentControls.Copy());
                        parentControls.Clear();
                        parentControls.Dispose();
                    }
                    // Reselects the original node, which is still in the tree, rather than the
                    // clone.
                    this.listBox.SelectedNode = childNode;
                    if(expanded)
                    {
                        clone.ExpandAll();
                    }
                }
            }
            base.DownButtonClick(sender, e);
        }

        /// <summary>
        /// Decides whether movingControl may be placed under movingTargetControl: never out of a
        /// split button, never to its current parent, and otherwise only when the target's Controls
        /// accept the control's type and are below their Restricted count, where 0 means no limit.
        /// </summary>
        private bool IsMovable(IADXRibbonComponent movingControl, IADXRibbonComponent movingParentControl, IADXRibbonComponent movingTargetControl)
        {
            if(movingParentControl is OBDELIXRibbonSplitButton)
            {
                return false;
            }
            if(movingTargetControl == movingParentControl)
            {
                return false;
            }
            if(movingTargetControl.Controls != null && movingTargetControl.IsControlAllowed(movingControl, "Controls"))
            {
                if(movingTargetControl.Controls.Restricted == 0 || movingTargetControl.Controls.Count < movingTargetControl.Controls.Restricted)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the selected control one level up, right after its old parent among the
        /// grandparent's children: with grandparent children P and Q and X inside P, X ends up
        /// between P and Q. A control directly under the root has no grandparent and stays where it
        /// is.
        /// </summary>
        protected override void LeftButtonClick(object sender, System.EventArgs e)
        {
            if(this.listBox.SelectedNode != null)
            {
                TreeNode controlNode = this.listBox.SelectedNode;
                IADXRibbonComponent control = ((ListItem)controlNode.Tag).Value as IADXRibbonComponent;
                TreeNode newParentNode = null;
                TreeNode parentNode = controlNode.Parent;
                if(parentNode != null)
                {
                    newParentNode = parentNode.Parent;
                }
                if(parentNode != null && newParentNode != null)
                {
                    IADXRibbonComponent parentControl = ((ListItem)parentNode.Tag).Value as IADXRibbonComponent;
                    IADXRibbonComponent newParentControl = ((ListItem)newParentNode.Tag).Value as IADXRibbonComponent;
                    if(this.IsMovable(control, parentControl, newParentControl))
                    {
                        this.dirty = true;
                        // Read before any node is removed; the same index is used for the tree and
                        // the collection, so both must list children in the same order.
                        int newIndex = parentNode.Index + 1;
                        OBDELIXRibbonControlCollection parentControls = parentControl.Controls;
                        parentNode.Nodes.Remove(controlNode);
                        // The control leaves the old parent's tree and collection before anything
                        // is inserted, so it is never listed under two parents.
                        parentControls.Remove(control as OBDELIXRibbonCustomControl);
                        if(!((IADXRibbonComponent)parentControl).Root.Equals(parentControl))
                        {
                            TypeDescriptor.GetProperties(parentControl)["Controls"].SetValue(parentControl, parentControls.Copy());
                            parentControls.Clear();
                            parentControls.Dispose();
                            parentControls = parentControl.Controls;
                        }
                        OBDELIXRibbonControlCollection newParentControls = newParentControl.Controls;
                        // Inserted into the grandparent's nodes and collection at the same
                        // position.
                        newParentNode.Nodes.Insert(newIndex, controlNode);
                        ((IList)newParentControls).Insert(newIndex, control as OBDELIXRibbonCustomControl);
                        if(this.ribbonDesigner != null && this.Context.Instance is OBDELIXRibbonTab)
                        {
                            this.ribbonDesigner.Tabs.BeginUpdate(control.Collection.Owner.AsRibbon.Id);
                            // The designer receives the control's position in its new collection,
                            // read after the insert.
                            this.ribbonDesigner.Tabs.SetParent(control.Collection.Owner.AsRibbon.Id, control.Id, newParentControls.IndexOf(control as OBDELIXRibbonCustomControl));
                            this.ribbonDesigner.Tabs.EndUpdate(control.Collection.Owner.AsRibbon.Id);
                        }
                        if(!((IADXRibbonComponent)newParentControl).Root.Equals(newParentControl))
                        {
                            TypeDescriptor.GetProperties(newParentControl)["Controls"].SetValue(newParentControl, newParentControls.Copy());
                            newParentControls.Clear();
                            newParentControls.Dispose();
                        }
                        this.listBox.SelectedNode = controlNode;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selected control into its previous sibling, after that sibling's existing
        /// children; with A and B under P and B selected, B becomes A's last child. A first child
        /// has no previous sibling and stays where it is.
        /// </summary>
        protected override void RightButtonClick(object sender, System.EventArgs e)
        {
            if(this.listBox.SelectedNode != null)
            {
                TreeNode controlNode = this.listBox.SelectedNode;
                IADXRibbonComponent control = ((ListItem)controlNode.Tag).Value as IADXRibbonComponent;
                TreeNode newParentNode = null;
                TreeNode parentNode = controlNode.Parent;
                if(parentNode != null)
                {
                    newParentNode = controlNode.PrevNode;
                }
                if(parentNode != null && newParentNode != null)
                {
                    IADXRibbonComponent parentControl = ((ListItem)parentNode.Tag).Value as IADXRibbonComponent;
                    IADXRibbonComponent newParentControl = ((ListItem)newParentNode.Tag).Value as IADXRibbonComponent;
                    if(this.IsMovable(control, parentControl, newParentControl))
                    {
                        this.dirty = true;
                        OBDELIXRibbonControlCollection parentControls = parentControl.Controls;
                        parentNode.Nodes.Remove(controlNode);
                        parentControls.Remove(control as OBDELIXRibbonCustomControl);
                        if(!((IADXRibbonComponent)parentControl).Root.Equals(parentControl))
                        {
                            TypeDescriptor.GetProperties(parentControl)["Controls"].SetValue(parentControl, parentControls.Copy());
                            parentControls.Clear();
                            parentControls.Dispose();
                            parentControls = parentControl.Controls;
                        }
                        OBDELIXRibbonControlCollection newParentControls = newParentControl.Controls;
                        // Taken from the target's count before the insert, so the control is
                        // appended at the end.
                        int newIndex = newParentControls.Count;
                        newParentNode.Nodes.Insert(newIndex, controlNode);
                        ((IList)newParentControls).Insert(newIndex, control as OBDELIXRibbonCustomControl);
                        if(this.ribbonDesigner != null && this.Context.Instance is OBDELIXRibbonTab)
                        {
                            this.ribbonDesigner.Tabs.BeginUpdate(control.Collection.Owner.AsRibbon.Id);
                            this.ribbonDesigner.Tabs.SetParent(control.Collection.Owner.AsRibbon.Id, control.Id, newParentControls.IndexOf(control as OBDELIXRibbonCustomControl));
                            this.ribbonDesigner.Tabs.EndUpdate(control.Collection.Owner.AsRibbon.Id);
                        }
                        if(!((IADXRibbonComponent)newParentControl).Root.Equals(newParentControl))
                        {
                            TypeDescriptor.GetProperties(newParentControl)["Controls"].SetValue(newParentControl, newParentControls.Copy());
                            newParentControls.Clear();
                            newParentControls.Dispose();
                        }
                        this.listBox.SelectedNode = controlNode;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the editor dirty when the changed component is one of originalItems, then forwards
        /// any member change of a ribbon control to UpdateProps. A Caption or Name change also
        /// retitles the selected node, treating the changed component as the selected one.
        /// </summary>
        protected override void ComponentChanged(ComponentChangedEventArgs e)
        {
            if(!this.dirty)
            {
                foreach(object obj in this.originalItems)
                {
                    // A linear scan by reference; once dirty is set the scan is skipped on later
                    // changes.
                    if(obj == e.Component)
                    {
                        this.dirty = true;
                        break;
                    }
                }
            }
            if(e.Member != null && e.Component is OBDELIXRibbonCustomControl)
            {
                if(Utilities.CompareOBDELIXStrings(e.Member.Name, "Caption") ||
                    Utilities.CompareOBDELIXStrings(e.Member.Name, "Name"))
                {
                    if(this.listBox.SelectedNode != null)
                    {
                        OBDELIXRibbonCustomControl control = ((ListItem)this.listBox.SelectedNode.Tag).Value as OBDELIXRibbonCustomControl;
                        // After such a change boxes, button groups, dialog box launchers and
                        // separators show their site name whatever the caption; other controls
                        // show the caption, or the site name when it is empty.
                        if((control is OBDELIXRibbonBox) || (control is OBDELIXRibbonButtonGroup) || (control is OBDELIXRibbonDialogBoxLauncher) || (control is OBDELIXRibbonSeparator))
                        {
                            this.listBox.SelectedNode.Text = control.Site.Name;
                        }
                        else if(control.AsRibbon.Caption != String.Empty)
                        {
                            this.listBox.SelectedNode.Text = control.AsRibbon.Caption;
                        }
                        else
                        {
                            this.listBox.SelectedNode.Text = control.Site.Name;
                        }
                    }
                    // Forwarded after the retitling, so the tree text is updated even when the
                    // designer call fails.
                    this.UpdateProps(e.Component as OBDELIXRibbonCustomControl, e.Member.Name, e.OldValue, e.NewValue);
                }
                else
                {
                    this.UpdateProps(e.Component as OBDELIXRibbonCustomControl, e.Member.Name, e.OldValue, e.NewValue);
                }
            }
        }

        /// <summary>
        /// Appends a node for control to nodes and, for tabs with a designer, adds the control
        /// under its collection owner's Id and synchronises it. The control must already be in its
        /// parent's collection, since Collection.Owner supplies the designer parent Id.
        /// </summary>
        private TreeNode AddInstance(TreeNodeCollection nodes, OBDELIXRibbonCustomControl control)
        {
            ListItem item = new ListItem(control);
            TreeNode member = new TreeNode();
            member.Tag = item;
            member.ImageIndex = this.SetImage(control);
            member.SelectedImageIndex = member.ImageIndex;
            if(control.AsRibbon.Caption != String.Empty)
            {
                member.Text = control.AsRibbon.Caption;
            }
            else
            {
                member.Text = control.Site.Name;
            }
            nodes.Add(member);
            if(this.ribbonDesigner != null && this.Context.Instance is OBDELIXRibbonTab)
            {
                this.ribbonDesigner.Tabs.AddControl(this.GetRibbonType(control), control.Collection.Owner.AsRibbon.Id, control.AsRibbon.Id, control.AsRibbon.Caption);
                this.SynchronizeProps(control);
            }
            return member;
        }

        /// <summary>
        /// Creates a control of the given type as the last child of the selected node and refreshes
        /// the tree, Items and commands. Exceptions from creation or from the designer are reported
        /// through DisplayError instead of being thrown.
        /// </summary>
        private void CreateAndAddInstance(Type type)
        {
            OBDELIXRibbonCustomControl parentControl = null;
            OBDELIXRibbonCustomControl mustParent = null;
            OBDELIXRibbonCustomControl newControl = null;
            TreeNode parentNode = null;
            TreeNode newNode = null;
            try
            {
                if(this.listBox.SelectedNode != null)
                {
                    parentNode = this.listBox.SelectedNode.Parent;
                    if(parentNode != null)
                    {
                        // mustParent is set whenever the selected node is not the root; that is
                        // the case where the parent's Controls are reassigned through the property
                        // descriptor.
                        mustParent = ((ListItem)parentNode.Tag).Value as OBDELIXRibbonCustomControl;
                    }
                    parentControl = ((ListItem)this.listBox.SelectedNode.Tag).Value as OBDELIXRibbonCustomControl;
                }
                if(parentControl != null)
                {
                    // CreateInstance comes from the base editor; a result that is not an
                    // OBDELIXRibbonCustomControl leaves everything unchanged.
                    newControl = this.CreateInstance(type) as OBDELIXRibbonCustomControl;
                    if(newControl != null)
                    {
                        this.dirty = true;
                        if(this.createdItems == null)
                        {
                            this.createdItems = new ArrayList();
                        }
                        if(parentControl.AsRibbon.Controls != null)
                        {
                            // The control joins the parent's collection before AddInstance runs,
                            // since AddInstance reads the designer parent Id from
                            // control.Collection.Owner.
                            parentControl.AsRibbon.Controls.Add(newControl, parentControl.AsRibbon.Ribbons);
                            if(mustParent != null)
                            {
                                OBDELIXRibbonControlCollection children = parentControl.AsRibbon.Controls;
                                TypeDescriptor.GetProperties(parentControl)["Controls"].SetValue(parentControl, children.Copy());
                                children.Clear();
                                children.Dispose();
                            }
                            try
                            {
                                this.listBox.BeginUpdate();
                                if(this.ribbonDesigner != null && this.Context.Instance is OBDELIXRibbonTab)
                                {
                                    // The designer batch is keyed by the new control's owner Id
                                    // and closed in the finally block under the same condition.
                                    this.ribbonDesigner.Tabs.BeginUpdate(newControl.Collection.Owner.AsRibbon.Id);
                                }
                                // The new node goes under the selected node, which is the
                                // control's parent.
                                newNode = this.AddInstance(this.listBox.SelectedNode.Nodes, newControl);
                                if(newControl is OBDELIXRibbonSplitButton)
                                {
                                    // Every new split button gets a menu child straight away;
                                    // UpdateEnabled keeps that menu from being deleted, and the
                                    // move and drag checks keep children from leaving a split
                                    // button.
                                    OBDELIXRibbonCustomControl smartTag = this.CreateInstance(typeof(OBDELIXRibbonMenu)) as OBDELIXRibbonCustomControl;
                                    newControl.AsRibbon.Controls.Add(smartTag, newControl.AsRibbon.Ribbons);
                                    OBDELIXRibbonControlCollection children = newControl.AsRibbon.Controls;
                                    TypeDescriptor.GetProperties(newControl)["Controls"].SetValue(newControl, children.Copy());
                                    children.Clear();
                                    children.Dispose();
                                    this.AddInstance(newNode.Nodes, smartTag);
                                    newNode.Expand();
                                }
                                // Only controls created directly under the root are recorded in
                                // createdItems, which RemoveButtonClick later consults.
                                if(this.Context.Instance.Equals(parentControl))
                                {
                                    this.createdItems.Add(newControl);
                                }
                            }
                            finally
                            {
                                this.listBox.EndUpdate();
                                if(this.ribbonDesigner != null && this.Context.Instance is OBDELIXRibbonTab)
                                {
                                    this.ribbonDesigner.Tabs.EndUpdate(newControl.Collection.Owner.AsRibbon.Id);
                                }
                            }
                        }
                        newNode.Parent.Expand();
                        // Reselects the node the control was added to, the one selected before, so
                        // the same add command can be used again.
                        this.listBox.SelectedNode = newNode.Parent;
                        this.listBox.Invalidate();
                        // Items is refreshed from the root's direct children, as after a removal.
                        object[] items = new object[this.listBox.Nodes[0].Nodes.Count];
                        for(int i = 0; i < items.Length; i++)
                        {
                            items[i] = ((ListItem)this.listBox.Nodes[0].Nodes[i].Tag).Value;
                        }
                        this.Items = items;
                        this.UpdateEnabled();
                    }
                }
            }
            catch(Exception exc)
            {
                this.DisplayError(exc);
            }
        }

        /// <summary>
        /// Gives the base form the same image list the tree uses.
        /// </summary>
        protected override System.Windows.Forms.ImageList GetImages()
        {
            return this.imageList1;
        }

        /// <summary>
        /// Sets a Move effect only for allowed drops and leaves e.Effect unchanged otherwise. The
        /// root and any child of a split button cannot be dragged. A target with Controls takes the
        /// control if it allows the type and is the current parent or has room; a target that
        /// refuses the type but shares the dragged control's parent allows a reorder; a target
        /// without Controls hands the same test to its own parent.
        /// </summary>
        protected override void DragOverCondition(TreeNode dropNode, DragEventArgs e)
        {
            IADXRibbonComponent movingControl = ((ListItem)this.dragNode.Tag).Value as IADXRibbonComponent;
            if(!((IADXRibbonComponent)movingControl).Root.Equals(movingControl))
            {
                // A non-root dragged node always has a parent, so this lookup is safe to make
                // here.
                IADXRibbonComponent movingParentControl = ((ListItem)this.dragNode.Parent.Tag).Value as IADXRibbonComponent;
                if(movingParentControl is OBDELIXRibbonSplitButton)
                {
                    return;
                }
                IADXRibbonComponent movingTargetControl = ((ListItem)dropNode.Tag).Value as IADXRibbonComponent;
                IADXRibbonComponent movingTargetParentControl = null;
                if(dropNode.Parent != null)
                {
                    movingTargetParentControl = ((ListItem)dropNode.Parent.Tag).Value as IADXRibbonComponent;
                }
                if(movingTargetControl.Controls != null)
                {
                    if(movingTargetControl.IsControlAllowed(movingControl, "Controls"))
                    {
                        // Dropping back onto the current parent needs no room check, because the
                        // child count does not grow.
                        if(movingTargetControl.Equals(movingParentControl))
                        {
                            e.Effect = DragDropEffects.Move;
                            return;
                        }
                        if(movingTargetControl.Controls.Restricted == 0 || movingTargetControl.Controls.Count < movingTargetControl.Controls.Restricted)
                        {
                            e.Effect = DragDropEffects.Move;
                            return;
                        }
                    }
                    else if(movingTargetParentControl == movingParentControl)
                    {
                        // The target refuses the type but is a sibling, so the drop becomes a
                        // reorder within the same parent.
                        e.Effect = DragDropEffects.Move;
                        return;
                    }
                }
                else if(movingTargetParentControl != null && movingTargetParentControl.IsControlAllowed(movingControl, "Controls"))
                {
                    // The target has no children of its own, so the drop lands beside it, under
                    // its parent.
                    if(movingTargetParentControl.Equals(movingParentControl))
                    {
                        e.Effect = DragDropEffects.Move;
                        return;
                    }
                    if(movingTargetParentControl.Controls.Restricted == 0 || movingTargetParentControl.Controls.Count < movingTargetParentControl.Controls.Restricted)
                    {
                        e.Effect = DragDropEffects.Move;
                    }
                }
            }
        }

        /// <summary>
        /// Performs a drop accepted by DragOverCondition: the dragged control leaves its parent
        /// first, then is appended to the drop target when the target accepts its type, or
        /// otherwise inserted just before the drop target among the target's siblings. The dragged
        /// node must have a parent, which DragOverCondition ensures by refusing the root.
        /// </summary>
        protected override void DragDropCondition(TreeNode dropNode, DragEventArgs e)
        {
            this.dirty = true;
            IADXRibbonComponent movingControl = ((ListItem)this.dragNode.Tag).Value as IADXRibbonComponent;
            TreeNode movingParentNode = this.dragNode.Parent;
            IADXRibbonComponent movingParentControl = ((ListItem)movingParentNode.Tag).Value as IADXRibbonComponent;
            OBDELIXRibbonControlCollection movingParentControls = movingParentControl.Controls;
            // Removal comes before any insert, so the control is never listed under two parents
            // and the indices read later already reflect its absence.
            movingParentNode.Nodes.Remove(this.dragNode);
            movingParentControls.Remove(movingControl as OBDELIXRibbonCustomControl);
            if(!((IADXRibbonComponent)movingParentControl).Root.Equals(movingParentControl))
            {
                TypeDescriptor.GetProperties(movingParentControl)["Controls"].SetValue(movingParentControl, movingParentControls.Copy());
                movingParentControls.Clear();
                movingParentControls.Dispose();
                movingParentControls = movingParentControl.Controls;
            }
            IADXRibbonComponent movingTargetControl = ((ListItem)dropNode.Tag).Value as IADXRibbonComponent;
            if(movingTargetControl.Controls != null)
            {
                OBDELIXRibbonControlCollection movingTargetControls = movingTargetControl.Controls;
                if(movingTargetControl.IsControlAllowed(movingControl, "Controls"))
                {
                    // Appended to the end of both the target's nodes and its collection, which
                    // keeps the two orders aligned.
                    dropNode.Nodes.Add(this.dragNode);
                    movingTargetControls.Add(movingControl as OBDELIXRibbonCustomControl);
                    if(this.ribbonDesigner != null && this.Context.Instance is OBDELIXRibbonTab)
                    {
                        this.ribbonDesigner.Tabs.BeginUpdate(movingControl.Collection.Owner.AsRibbon.Id);
                        this.ribbonDesigner.Tabs.SetParent(movingControl.Collection.Owner.AsRibbon.Id, movingControl.Id, movingTargetControls.IndexOf(movingControl as OBDELIXRibbonCustomControl));
                        this.ribbonDesigner.Tabs.EndUpdate(movingControl.Collection.Owner.AsRibbon.Id);
                    }
                    if(!((IADXRibbonComponent)movingTargetControl).Root.Equals(movingTargetControl))
                    {
                        TypeDescriptor.GetProperties(movingTargetControl)["Controls"].SetValue(movingTargetControl, movingTargetControls.Copy());
                        movingTargetControls.Clear();
                        movingTargetControls.Dispose();
                    }
                }
                else
                {
                    TreeNode movingTargetParentNode = dropNode.Parent;
                    IADXRibbonComponent movingTargetParentControl = ((ListItem)movingTargetParentNode.Tag).Value as IADXRibbonComponent;
                    OBDELIXRibbonControlCollection movingTargetParentControls = movingTargetParentControl.Controls;
                    // Read after the dragged control was removed, so a reorder within one parent
                    // works: for A, B, C with C dropped on B, removal leaves A, B, newIndex is 1
                    // and the result is A, C, B.
                    int newIndex = movingTargetParentControls.IndexOf(movingTargetControl as OBDELIXRibbonCustomControl);
                    if(newIndex > -1)
                    {
                        movingTargetParentNode.Nodes.Insert(dropNode.Index, this.dragNode);
                        ((IList)movingTargetParentControls).Insert(newIndex, movingControl);
                        if(this.ribbonDesigner != null && this.Context.Instance is OBDELIXRibbonTab)
                        {
                            this.ribbonDesigner.Tabs.BeginUpdate(movingControl.Collection.Owner.AsRibbon.Id);
                            this.ribbonDesigner.Tabs.SetParent(movingControl.Collection.Owner.AsRibbon.Id, movingControl.Id, newIndex);
                            this.ribbonDesigner.Tabs.EndUpdate(movingControl.Collection.Owner.AsRibbon.Id);
                        }
                        if(!((IADXRibbonComponent)movingTargetParentControl).Root.Equals(movingTargetParentControl))
                        {
                            TypeDescriptor.GetProperties(movingTargetParentControl)["Controls"].SetValue(movingTargetParentControl, movingTargetParentControls.Copy());
                            movingTargetParentControls.Clear();
                            movingTargetParentControls.Dispose();
                        }
                    }
                }
            }
            else
            {
                TreeNode movingTargetParentNode = dropNode.Parent;
                IADXRibbonComponent movingTargetParentControl = ((ListItem)movingTargetParentNode.Tag).Value as IADXRibbonComponent;
                OBDELIXRibbonControlCollection movingTargetParentControls = movingTargetParentControl.Controls;
                // Same insert-before-target rule when the drop target has no Controls.
                int newIndex = movingTargetParentControls.IndexOf(movingTargetControl as OBDELIXRibbonCustomControl);
                if(newIndex > -1)
                {
                    movingTargetParentNode.Nodes.Insert(dropNode.Index, this.dragNode);
                    ((IList)movingTargetParentControls).Insert(newIndex, movingControl);
                    if(this.ribbonDesigner != null && this.Context.Instance is OBDELIXRibbonTab)
                    {
                        this.ribbonDesigner.Tabs.BeginUpdate(movingControl.Collection.Owner.AsRibbon.Id);
                        this.ribbonDesigner.Tabs.SetParent(movingControl.Collection.Owner.AsRibbon.Id, movingControl.Id, newIndex);
                        this.ribbonDesigner.Tabs.EndUpdate(movingControl.Collection.Owner.AsRibbon.Id);
                    }
                    if(!((IADXRibbonComponent)movingTargetParentControl).Root.Equals(movingTargetParentControl))
                    {
                        TypeDescriptor.GetProperties(movingTargetParentControl)["Controls"].SetValue(movingTargetParentControl, movingTargetParentControls.Copy());
                        movingTargetParentControls.Clear();
                        movingTargetParentControls.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Toolbar buttons dispatch on their Tag, as set in OBDELIXTreeViewEditorForm_Load. A Type
        /// creates a control, and a string selects a command. Other tags do nothing here.
        /// </summary>
        private void topToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            if(e.Button.Tag is string)
            {
                if(Utilities.CompareOBDELIXStrings((string)e.Button.Tag, "remove"))
                {
                    this.RemoveButtonClick(e.Button, EventArgs.Empty);
                    return;
                }
                else if(Utilities.CompareOBDELIXStrings((string)e.Button.Tag, "style"))
                {
                    // Cycles 1, 2, 3 and back to 1; from 3 the value wraps to 1 and the first
                    // style entry is applied.
                    currentStyle++;
                    if(currentStyle > 3)
                    {
                        currentStyle = 1;
                    }
                    // currentStyle is one-based, so the entry at currentStyle - 1 is passed as
                    // sender.
                    this.styleMenu_Click(styleContextMenu.MenuItems[currentStyle - 1], EventArgs.Empty);
                    return;
                }
            }
            else if(e.Button.Tag is Type)
            {
                this.CreateAndAddInstance(e.Button.Tag as Type);
            }
        }

        /// <summary>
        /// Checks only the clicked style entry and sends the matching Style value to the designer
        /// with an empty Id; entries 0, 1 and 2 send 4, 2 and 1. currentStyle follows the chosen
        /// entry so toolbar cycling continues from it.
        /// </summary>
        private void styleMenu_Click(object sender, System.EventArgs e)
        {
            for(int i = 0; i < this.styleContextMenu.MenuItems.Count; i++)
            {
                this.styleContextMenu.MenuItems[i].Checked = false;
            }
            MenuItem menuItem = sender as MenuItem;
            menuItem.Checked = true;
            switch(menuItem.Index)
            {
                case 0:
                    this.ribbonDesigner.Tabs.UpdateProp(String.Empty, OBDELIXControlPropertyType.Style, 4);
                    break;
                case 1:
                    this.ribbonDesigner.Tabs.UpdateProp(String.Empty, OBDELIXControlPropertyType.Style, 2);
                    break;
                case 2:
                    this.ribbonDesigner.Tabs.UpdateProp(String.Empty, OBDELIXControlPropertyType.Style, 1);
                    break;
            }
            currentStyle = menuItem.Index + 1;
        }
	}
}
