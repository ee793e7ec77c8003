/*
 * Implements the collection editor form for a command bar's controls: a tree (listBox) shows the
 * command bar as root, its controls as children, and popup contents nested below their popup. A
 * property grid, a toolbar and an owner-drawn context menu add, delete and reorder entries, and
 * drag and drop or the left/right actions move them between levels. Every structural change is
 * made both to the tree and to the owning Controls collection, and popup collections are then
 * reassigned through their "Controls" property descriptor with a copy. When CreateDesigner has
 * produced a COM preview before OnEditValueChanged runs, each change is also mirrored to it
 * through ToolBar calls keyed by CommandBarTag and ControlTag. ComponentChanged forwards property
 * edits from the grid to the preview through UpdateProps.
 */
namespace ObroVik.Design 
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.ComponentModel.Design;
    using System.Collections;
    using System.Windows.Forms;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using ObroVik.MSO;
    using ObroVik.Projects.Common;

    /// <summary>
    /// Fields used here but not declared, such as listBox, propertyBrowser, topPanel,
    /// overArchingTableLayoutPanel, originalTableShift, originalItems, createdItems, dirty and
    /// lockUpdates, come from the base form. listBox is used as a tree: each node's Tag is a
    /// ListItem whose Value is the command bar or one of its controls.
    /// </summary>
    internal class OBDELIXCommandBarEditorForm : OBDELIXCustomTreeViewCollectionEditor.OBDELIXCustomCollectionForm {
		/// <summary>
		/// One image list serves the tree nodes, the toolbar buttons and the owner-drawn menu. The
		/// toolbar uses indices 0 to 9 and 11, and SetImage gives the root node 10, so tree icons
		/// match the toolbar button that creates the same control type.
		/// </summary>
		private ImageList imageList1;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Its first twelve items are in the same order as the first twelve topToolBar buttons,
		/// separators included. menuItem_Click and menuItem_DrawItem look up the toolbar button at
		/// the menu item's Index, so the two lists must be kept aligned when either is edited.
		/// </summary>
		private ContextMenu contextMenu;
		private MenuItem buttonMenuItem;
		private MenuItem comboMenuItem;
		private MenuItem deleteMenuItem;
		private MenuItem upMenuItem;
		private MenuItem downMenuItem;
		private ToolBar topToolBar;
		private ToolBarButton buttonButton;
		private ToolBarButton comboButton;
		private ToolBarButton dropdownButton;
		private ToolBarButton textButton;
		private ToolBarButton popupButton;
		private ToolBarButton controlButton;
		private ToolBarButton advancedButton;
		private ToolBarButton toolBarButton8;
		private ToolBarButton deleteButton;
		private MenuItem dropdownMenuItem;
		private MenuItem textMenuItem;
		private MenuItem popupMenuItem;
		private MenuItem controlMenuItem;
		private MenuItem advMenuItem;
		private MenuItem menuItem1;
		private MenuItem menuItem2;
		/// <summary>
		/// COM preview of the command bar, or null when it was never created, failed to create or
		/// was destroyed. Every preview call in this form first checks it for null, so the editor
		/// works without a preview.
		/// </summary>
		private ObroVik.MSO.IADXCommandBar commandbarDesigner = null;
		/// <summary>
		/// Height last computed by DoBarResize; RestoreSettings reapplies it. It stays 0 until
		/// DoBarResize has run.
		/// </summary>
		private int topPanelHeight = 0;
	    /// <summary>
	    /// Event sink connected to the preview in CreateDesigner and disposed in DestroyDesigner
	    /// before the preview is released.
	    /// </summary>
	    private DesignerEvents_SinkHelper designerEvents;
		private ToolBarButton toolBarButton1;
		private ToolBarButton moveupButton;
		private ToolBarButton movedownButton;
		private Timer timerSize;
		private ToolBarButton toolBarButton2;
		private ToolBarButton styleButton;
		private ContextMenu styleContextMenu;
		private MenuItem menuItem3;
		private MenuItem menuItem4;
		private MenuItem menuItem5;
		/// <summary>
		/// One-based position of the checked item in styleContextMenu: 1 is the first item.
		/// styleMenu_Click sets it to Index + 1, and the style toolbar button cycles it 1, 2, 3, 1.
		/// </summary>
		private int currentStyle = 1;
		/// <summary>
		/// While false, UpdateEnabled does not send the selection to the preview. DoControlSelect
		/// clears it while it selects the node the preview asked for, so that selection is not sent
		/// straight back.
		/// </summary>
		private bool allowSelection = true;

		/// <summary>
		/// Values sent to the preview for a button's Style. The members are not in the same order
		/// as OBDELIXMsoButtonStyle, so TranslateButtonStyle maps them by name, not by number.
		/// </summary>
		private enum InternalButtonStyle {
			baButtonAutomatic = 0,
			baButtonIcon = 1,
			baButtonCaption = 2,
			baButtonIconAndCaption = 3,
			baButtonIconAndWrapCaption = 4,
			baButtonIconAndCaptionBellow = 5,
			baButtonWrapCaption = 6,
			baButtonIconAndWrapCaptionBellow = 7
		}

		public OBDELIXCommandBarEditorForm() {
			this.InitializeComponent();
		}

		/// <summary>
		/// Passes the owning collection editor to the base form before the child controls are
		/// built.
		/// </summary>
		public OBDELIXCommandBarEditorForm(OBDELIXCustomTreeViewCollectionEditor editor) : base(editor) {
			this.InitializeComponent();
		}

		protected override void Dispose( bool disposing ) {
			// Only imageList1 and timerSize were created with the components container, so these
			// are what the container disposes here.
			if ( disposing ) {
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OBDELIXCommandBarEditorForm));
			this.imageList1 = new ImageList(this.components);
			this.contextMenu = new ContextMenu();
			this.buttonMenuItem = new MenuItem();
			this.comboMenuItem = new MenuItem();
			this.dropdownMenuItem = new MenuItem();
			this.textMenuItem = new MenuItem();
			this.popupMenuItem = new MenuItem();
			this.controlMenuItem = new MenuItem();
			this.advMenuItem = new MenuItem();
			this.menuItem1 = new MenuItem();
			this.deleteMenuItem = new MenuItem();
			this.menuItem2 = new MenuItem();
			this.upMenuItem = new MenuItem();
			this.downMenuItem = new MenuItem();
			this.topToolBar = new ToolBar();
			this.buttonButton = new ToolBarButton();
			this.comboButton = new ToolBarButton();
			this.dropdownButton = new ToolBarButton();
			this.textButton = new ToolBarButton();
			this.popupButton = new ToolBarButton();
			this.controlButton = new ToolBarButton();
			this.advancedButton = new ToolBarButton();
			this.toolBarButton8 = new ToolBarButton();
			this.deleteButton = new ToolBarButton();
			this.toolBarButton1 = new ToolBarButton();
			this.moveupButton = new ToolBarButton();
			this.movedownButton = new ToolBarButton();
			this.toolBarButton2 = new ToolBarButton();
			this.styleButton = new ToolBarButton();
			this.styleContextMenu = new ContextMenu();
			this.menuItem3 = new MenuItem();
			this.menuItem4 = new MenuItem();
			this.menuItem5 = new MenuItem();
			this.timerSize = new Timer(this.components);
			this.topPanel.SuspendLayout();
			this.SuspendLayout();
			this.addButton.Name = "addButton";
			this.cancelButton.Name = "cancelButton";
			this.addDownButton.Name = "addDownButton";
			this.listBox.Name = "listBox";
			this.propertyBrowser.Name = "propertyBrowser";
			this.downButton.Name = "downButton";
			this.okButton.Name = "okButton";
			this.helpButton.Name = "helpButton";
			this.membersLabel.Name = "membersLabel";
			this.propertiesLabel.Name = "propertiesLabel";
			this.upButton.Name = "upButton";
			this.removeButton.Name = "removeButton";
			this.groupBox1.Name = "groupBox1";
			// 
			// topPanel
			// 
			this.topPanel.BackColor = System.Drawing.SystemColors.Control;
			this.topPanel.Controls.Add(this.topToolBar);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(665, 28);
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
			this.buttonMenuItem.DrawItem += new DrawItemEventHandler(this.menuItem_DrawItem);
			this.buttonMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.buttonMenuItem.MeasureItem += new MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// comboMenuItem
			// 
			this.comboMenuItem.Enabled = false;
			this.comboMenuItem.Index = 1;
			this.comboMenuItem.OwnerDraw = true;
			this.comboMenuItem.Text = "ComboBox";
			this.comboMenuItem.DrawItem += new DrawItemEventHandler(this.menuItem_DrawItem);
			this.comboMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.comboMenuItem.MeasureItem += new MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// dropdownMenuItem
			// 
			this.dropdownMenuItem.Enabled = false;
			this.dropdownMenuItem.Index = 2;
			this.dropdownMenuItem.OwnerDraw = true;
			this.dropdownMenuItem.Text = "DropDown";
			this.dropdownMenuItem.DrawItem += new DrawItemEventHandler(this.menuItem_DrawItem);
			this.dropdownMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.dropdownMenuItem.MeasureItem += new MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// textMenuItem
			// 
			this.textMenuItem.Enabled = false;
			this.textMenuItem.Index = 3;
			this.textMenuItem.OwnerDraw = true;
			this.textMenuItem.Text = "Edit";
			this.textMenuItem.DrawItem += new DrawItemEventHandler(this.menuItem_DrawItem);
			this.textMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.textMenuItem.MeasureItem += new MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// popupMenuItem
			// 
			this.popupMenuItem.Enabled = false;
			this.popupMenuItem.Index = 4;
			this.popupMenuItem.OwnerDraw = true;
			this.popupMenuItem.Text = "Popup Menu";
			this.popupMenuItem.DrawItem += new DrawItemEventHandler(this.menuItem_DrawItem);
			this.popupMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.popupMenuItem.MeasureItem += new MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// controlMenuItem
			// 
			this.controlMenuItem.Enabled = false;
			this.controlMenuItem.Index = 5;
			this.controlMenuItem.OwnerDraw = true;
			this.controlMenuItem.Text = "Office Control";
			this.controlMenuItem.DrawItem += new DrawItemEventHandler(this.menuItem_DrawItem);
			this.controlMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.controlMenuItem.MeasureItem += new MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// advMenuItem
			// 
			this.advMenuItem.Enabled = false;
			this.advMenuItem.Index = 6;
			this.advMenuItem.OwnerDraw = true;
			this.advMenuItem.Text = "Advanced Control";
			this.advMenuItem.DrawItem += new DrawItemEventHandler(this.menuItem_DrawItem);
			this.advMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.advMenuItem.MeasureItem += new MeasureItemEventHandler(this.menuItem_MeasureItem);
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
			this.deleteMenuItem.DrawItem += new DrawItemEventHandler(this.menuItem_DrawItem);
			this.deleteMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.deleteMenuItem.MeasureItem += new MeasureItemEventHandler(this.menuItem_MeasureItem);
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
			this.upMenuItem.DrawItem += new DrawItemEventHandler(this.menuItem_DrawItem);
			this.upMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.upMenuItem.MeasureItem += new MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// downMenuItem
			// 
			this.downMenuItem.Enabled = false;
			this.downMenuItem.Index = 11;
			this.downMenuItem.OwnerDraw = true;
			this.downMenuItem.Text = "Move Down";
			this.downMenuItem.DrawItem += new DrawItemEventHandler(this.menuItem_DrawItem);
			this.downMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.downMenuItem.MeasureItem += new MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// topToolBar
			// 
			this.topToolBar.Appearance = ToolBarAppearance.Flat;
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
			// 
			// dropdownButton
			// 
			this.dropdownButton.ImageIndex = 2;
			this.dropdownButton.ToolTipText = "OBDELIXCommandBarDropDownList";
			// 
			// textButton
			// 
			this.textButton.ImageIndex = 3;
			this.textButton.ToolTipText = "OBDELIXCommandBarEdit";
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
		#endregion

		protected override void RestoreSettings() {
			// Reapplies the height from DoBarResize and moves the table below the panel so its
			// bottom edge stays where it was. shiftAmount is the old top minus the new top; for
			// example old Top 60, originalTableShift 4 and panel height 40 give a shift of 60 - 44
			// = 16, the table moves to Top 44 and grows by 16 in Height. If DoBarResize never ran,
			// topPanelHeight is 0 and the panel collapses.
			this.topPanel.Height = this.topPanelHeight;
			int shiftAmount = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + this.originalTableShift);
			this.overArchingTableLayoutPanel.Top = this.topPanel.Height + this.originalTableShift;
			this.overArchingTableLayoutPanel.Height += shiftAmount;
			this.RestoreSize();
		}

		internal override void DoBarResize(int width, int height) {
			// Panel height is the preview bar's reported height plus the height of the first
			// toolbar button plus a 6-pixel margin; a 22-pixel bar and a 22-pixel button give 50.
			// The table is then moved by the same top-and-height shift as in RestoreSettings, so
			// it fills the space the panel gives up or takes.
			this.topPanelHeight = height + this.topToolBar.Buttons[0].Rectangle.Height + 6;
			this.topPanel.Height = this.topPanelHeight;
			int shiftAmount = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + this.originalTableShift);
			this.overArchingTableLayoutPanel.Top = this.topPanel.Height + this.originalTableShift;
			this.overArchingTableLayoutPanel.Height += shiftAmount;
		}

		protected TreeNode FindNode(string controlID, TreeNodeCollection collection) {
			// Searches one tree level first and only then recurses into each child's nodes in
			// order, so a match at a shallower level of the same collection wins over one deeper
			// down. The root's tag is its CommandBarTag, so controlID can also select the root.
			// Returns null when nothing matches.
			TreeNode result = null;
			for(int i = 0; i < collection.Count; i++) {
				if(collection[i] != null ) {
					string tag = string.Empty;
					// Each node Tag must be a ListItem whose Value is an OBDELIXCommandBar or an
					// OBDELIXCommandBarControl. Any other value makes the cast on the else branch
					// yield null, and the ControlTag read then throws.
					object parent = ((ListItem)collection[i].Tag).Value;
					if(parent is OBDELIXCommandBar) {
						tag = (parent as OBDELIXCommandBar).CommandBarTag;
					}
					else {
						tag = (parent as OBDELIXCommandBarControl).ControlTag;
					}
					// Tags are compared with Utilities.CompareOBDELIXStrings, the same comparison
					// this form uses for property names and button tags.
					if(Utilities.CompareOBDELIXStrings(controlID, tag)) {
						result = collection[i];
						break;
					}
				}
			}
			if(result == null) {
				for(int i = 0; i < collection.Count; i++) {
					if(collection[i] != null && collection[i].Nodes != null && collection[i].Nodes.Count > 0) {
						result = FindNode(controlID, collection[i].Nodes);
						if(result != null)
							break;
					}
				}
			}
			return result;
		}

		internal override void DoControlSelect(string controlID) {
			// Cleared before the node is selected so the UpdateEnabled call below does not echo
			// the selection back to the preview. The finally block sets it again even if the
			// lookup or selection throws. When no node matches, the tree and the button states are
			// left unchanged.
			this.allowSelection = false;
			try {
				TreeNode selNode = this.FindNode(controlID, this.listBox.Nodes);
				if(selNode != null) {
					this.listBox.SelectedNode = selNode;
					if(selNode.Parent != null) {
						// Expands only the direct parent, enough for a child of the root or of a
						// top-level popup to be visible.
						selNode.Parent.Expand();
					}
					this.UpdateEnabled();
				}
			}
			finally {
				this.allowSelection = true;
			}
		}

		internal override void CreateDesigner() {
			// Does nothing when a preview already exists. The ProgID is chosen by pointer size: an
			// 8-byte IntPtr means a 64-bit process, which uses the ProgID ending in 64. With
			// throwOnError false, an unregistered ProgID gives a null type and the form simply
			// runs without a preview.
			if(this.commandbarDesigner == null) {
				try {
					Type	type = Type.GetTypeFromProgID(Marshal.SizeOf(typeof(System.IntPtr)) == 8 ? "ObdelixNETDesign64.ObdelixCommandBar" : "ObdelixNETDesign.ObdelixCommandBar", false);
					if(type != null) {
						this.commandbarDesigner = Activator.CreateInstance(type) as ObroVik.MSO.IADXCommandBar;
						// The preview bar is created inside topPanel by passing the panel's window
						// handle, with no docking.
						commandbarDesigner.CreateCommandBar(this.topPanel.Handle.ToInt32(), OBDELIXDockingStyle.doDockNone);
						this.designerEvents = new DesignerEvents_SinkHelper(this);
						this.designerEvents.ConnectTo(commandbarDesigner);
						// Makes room for the preview above the form's toolbar: 26 pixels plus the
						// toolbar's height, then shifts the table as in RestoreSettings.
						this.topPanel.Height = 26 + this.topToolBar.Height;
						int shiftAmount = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + this.originalTableShift);
						this.overArchingTableLayoutPanel.Top = this.topPanel.Height + this.originalTableShift;
						this.overArchingTableLayoutPanel.Height += shiftAmount;
						this.topPanel.Visible = true;
					}
				}
				catch( System.Exception ex ) {
					// Any failure while creating or connecting the preview is reported, the panel
					// is hidden and a partly created preview is released, so commandbarDesigner is
					// null afterwards and later calls skip the preview.
					MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
					this.topPanel.Visible = false;
					if(this.commandbarDesigner != null) {
						Marshal.ReleaseComObject(this.commandbarDesigner);
						this.commandbarDesigner = null;
					}
				}
			}
		}

		internal override void DestroyDesigner() {
			// The event sink is disposed before the bar is destroyed and the COM object released.
			// The field is then set to null, so a second call does nothing.
			if(this.commandbarDesigner != null) {
				this.designerEvents.Dispose();
				this.commandbarDesigner.DestroyCommandBar();
				Marshal.ReleaseComObject(this.commandbarDesigner);
				this.commandbarDesigner = null;
			}
		}

		internal override string DesignerID() {
			return "CommandBarControlsDesigner";
		}

		private void ProcessSubNodes( TreeNode parent, OBDELIXCommandBarPopupControlCollection controls) {
			// Builds tree nodes for a popup's controls, recursing once per level of popup nesting.
			// Each control is also added to originalItems so ComponentChanged can mark the editor
			// dirty when a loaded control changes.
			OBDELIXCommandBarControl control;
			// Display each Control in the CommandBar.
			for ( int i = 0; i < controls.Count; i++) {
				control = controls[i];
				// Create new node
				TreeNode node = new TreeNode();
				ListItem  func = new ListItem(control);
				node.Tag = func;
				// Set proper image
				node.ImageIndex = this.SetImage(control);
				node.SelectedImageIndex = node.ImageIndex;
				// Caption
				if(control.Caption != string.Empty) {
					node.Text = control.Caption;
				}
				else {
					node.Text = control.Site.Name;
				}
				// Add new node to the node list
				parent.Nodes.Add( node );
				this.originalItems.Add( control );

				if(this.commandbarDesigner != null) {
					// The preview parent tag is read from the popup that owns the control's
					// collection, so the preview nests the control under the same popup as the
					// tree. SynchronizeProps then pushes the control's full property state.
					this.commandbarDesigner.ToolBar.AddControl(this.GetControlType(control), ((OBDELIXCommandBarControl)(control.Collection.Owner as OBDELIXCommandBarPopup)).ControlTag, control.ControlTag, control.Caption);
					this.SynchronizeProps(control);
				}

				// Traverse through OBDELIXCommandBarPopup Class
				if ( control is OBDELIXCommandBarPopup ) {
					this.ProcessSubNodes( node, ( control as OBDELIXCommandBarPopup ).Controls );
				}
			}
		}

		/// <summary>
		/// Initializes the CommandBar Editor Form.
		/// </summary>
		protected override void OnEditValueChanged() {

			// Rebuilds the tree, originalItems and the preview from scratch each time the edited
			// value changes. When EditValue is null, only the list's item height is adjusted and
			// the tree stays empty.
			this.collectionUpdated = false;

			if(this.originalItems == null)
				this.originalItems = new ArrayList();
			this.originalItems.Clear();
			
			this.listBox.Nodes.Clear();
			if ( this.EditValue != null ) {
				// The base handler runs before this.Items is read below.
				base.OnEditValueChanged();

				OBDELIXCommandBar    commandbar = null;
				OBDELIXCommandBarControl control = null;
				TreeNode root = null;

				try {
					// The tree and the preview are both put into update mode for the whole
					// rebuild; the finally block ends both modes even if building a node throws.
					this.listBox.BeginUpdate();
					if(this.commandbarDesigner != null)
						this.commandbarDesigner.ToolBar.BeginUpdate(string.Empty);
					// The window title depends on the edited instance's type; the two specific
					// command bar types are tested before falling back to the general title.
					if(this.Context.Instance is OBDELIXOlExplorerCommandBar)
						this.Text = "OBDELIXOlExplorerCommandBar Controls Collection";
					else if(this.Context.Instance is OBDELIXOlInspectorCommandBar)
						this.Text = "OBDELIXOlInspectorCommandBar Controls Collection";
					else
						this.Text = "OBDELIXCommandBar Controls Collection";
					// Gives the property grid a site built on the editor's context, so it works
					// with the same services as the editor.
					this.propertyBrowser.Site = new PropertyGridSite( this.Context, this.propertyBrowser );
					root = new TreeNode();

					// Context.Instance is expected to be an OBDELIXCommandBar. If it is anything else,
					// commandbar is null and the CommandBarName read throws.
					commandbar = this.Context.Instance as OBDELIXCommandBar;
					ListItem  item = new ListItem(commandbar);
					root.Tag = item;
					root.ImageIndex = this.SetImage(commandbar);
					root.SelectedImageIndex = root.ImageIndex;
					if(commandbar.CommandBarName != string.Empty) {
						root.Text = commandbar.CommandBarName;
					}
					else {
						root.Text = commandbar.Site.Name;
					}
					// Add the parent node to the listbox.
					this.listBox.Nodes.Add( root );

					// The command bar itself is added to the preview first, with an empty parent
					// tag, so its controls can be parented to its CommandBarTag.
					if(this.commandbarDesigner != null)
						this.commandbarDesigner.ToolBar.AddControl(OBDELIXControlType.ctCommandBar, string.Empty, commandbar.CommandBarTag, string.Empty);

					// this.Items holds only the command bar's direct controls; popup contents are
					// reached through ProcessSubNodes.
					foreach (object o in this.Items) {
						control = o as OBDELIXCommandBarControl;
						// Create new node
						TreeNode node = new TreeNode();
						item = new ListItem(control);
						node.Tag = item;
						// Set proper image
						node.ImageIndex = this.SetImage(control);
						node.SelectedImageIndex = node.ImageIndex;
						// Caption
						if(control.Caption != string.Empty) {
							node.Text = control.Caption;
						}
						else
						{
							node.Text = control.Site.Name;
						}
						// Add new node to the node list
						root.Nodes.Add( node );
						this.originalItems.Add( control );

						if(this.commandbarDesigner != null) {
							this.commandbarDesigner.ToolBar.AddControl(this.GetControlType(control), commandbar.CommandBarTag, control.ControlTag, control.Caption);
							this.SynchronizeProps(control);
						}

						// Create a node for each Control in the CommandBar.
						if ( control is OBDELIXCommandBarPopup ) {
							this.ProcessSubNodes( node, (control as OBDELIXCommandBarPopup).Controls );
						}
					}
				}
				finally {
					this.listBox.EndUpdate();
					if(this.commandbarDesigner != null)
						this.commandbarDesigner.ToolBar.EndUpdate(string.Empty);
				}

				// Select the root node.
				this.listBox.SelectedNode = root;
				this.listBox.ExpandAll();
				// Set the state of the Up, Down, Add, and Remove buttons.
				this.UpdateEnabled();
			}
			// Runs whether or not there was a value to load.
			this.AdjustListBoxItemHeight();
		}

		private OBDELIXControlType GetControlType(OBDELIXCommandBarControl control) {
			// Types are tested in this order and the first match wins. Any other non-null control,
			// including a plain OBDELIXCommandBarControl, is reported to the preview as an
			// advanced control; only null gives ctNone.
			if(control is OBDELIXCommandBarButton)
				return OBDELIXControlType.ctCommandBarButton;
			else if(control is OBDELIXCommandBarComboBox)
				return OBDELIXControlType.ctCommandBarComboBox;
			else if(control is OBDELIXCommandBarEdit)
				return OBDELIXControlType.ctCommandBarEdit;
			else if(control is OBDELIXCommandBarDropDownList)
				return OBDELIXControlType.ctCommandBarDropDownList;
			else if(control is OBDELIXCommandBarPopup)
				return OBDELIXControlType.ctCommandBarPopup;
			else if(control is OBDELIXCommandBarAdvancedControl)
				return OBDELIXControlType.ctCommandBarAdvancedControl;
			else if(control != null)
				return OBDELIXControlType.ctCommandBarAdvancedControl;
			return OBDELIXControlType.ctNone;
		}

		/// <summary>
		/// Forwards one changed property to the preview. Property names are matched with
		/// Utilities.CompareOBDELIXStrings. Names not listed are ignored, which is how properties with
		/// no preview counterpart are dropped. Any exception is shown in a message box rather than
		/// passed on to the designer.
		/// </summary>
		private void UpdateProps(OBDELIXCommandBarControl control, string propName, object oldValue, object newValue) {
			try {
				if(this.commandbarDesigner != null) {
					try {
						// Each property update is wrapped in BeginUpdate and EndUpdate keyed by
						// the control's tag. The finally block ends the update even when a branch
						// throws; the exception then reaches the outer catch and is shown.
						this.commandbarDesigner.ToolBar.BeginUpdate(control.ControlTag);

						if(Utilities.CompareOBDELIXStrings(propName, "BeginGroup")) {
							this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptBeginGroup, newValue);
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "Caption")) {
							this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptCaption, newValue);
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "Enabled")) {
							this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptEnabled, newValue);
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "Height")) {
							this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptHeight, newValue);
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "Width")) {
							this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptWidth, newValue);
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "TooltipText")) {
							this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptTooltipText, newValue);
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "Visible")) {
							this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptVisible, newValue);
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "Style")) {
							// Only buttons have their Style translated, because
							// InternalButtonStyle orders its members differently from
							// OBDELIXMsoButtonStyle; other controls' Style is sent unchanged.
							if(control is OBDELIXCommandBarButton) {
								this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptStyle, this.TranslateButtonStyle((OBDELIXMsoButtonStyle)newValue));
							}
							else {
								this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptStyle, newValue);
							}
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "State")) {
							this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptState, newValue);
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "Image") || Utilities.CompareOBDELIXStrings(propName, "ImageTransparentColor")) {
							ObroVik.MSO.IPicture pic = null;
							try {
								if(control.AsButton.Image > -1) {
									ImageList imgList = null;
									if(control.AsButton.ImageList == null) {
										IDesignerHost host = this.Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
										if(host != null) {
											PropertyDescriptor pd = TypeDescriptor.GetProperties(host.RootComponent).Find("Images", false);
											if(pd != null) {
												imgList = (ImageList)pd.GetValue(host.RootComponent);
											}
										}
									}
									else {
										imgList = control.AsButton.ImageList;
									}

									if(imgList != null && imgList.Images.Count > 0 && control.AsButton.Image < imgList.Images.Count) {
										Bitmap img = null;
										try {
											// MakeTransparent works on the clone, and the clone is
											// disposed in the finally block once it has been
											// converted to an IPicture.
											img = imgList.Images[control.AsButton.Image].Clone() as Bitmap;
											if(img != null) {
												// A transparent color equal to Color.Transparent
												// means no color is keyed out.
												if(!control.AsButton.ImageTransparentColor.Equals(Color.FromKnownColor(KnownColor.Transparent))) {
													img.MakeTransparent(control.AsButton.ImageTransparentColor);
												}
												pic = PictureConverter.ImageToIPicture(img);
											}
										}
										finally {
											if(img != null)
												img.Dispose();
										}
									}
								}
								this.commandbarDesigner.ToolBar.UpdatePicture(control.ControlTag, OBDELIXControlPropertyType.adxcptImage, pic);
							}
							finally {
								// The converted picture is released as a COM object after the
								// preview has received it.
								if(pic != null)
									Marshal.ReleaseComObject(pic);
							}
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "ImageList")) {
							// Uses only the button's own list, with no fallback to the root
							// component's Images. When a new list is set but the current index is
							// outside it, the button's Image is reset to -1 and null is sent.
							ObroVik.MSO.IPicture pic = null;
							try {
								if(newValue != null && control.AsButton.Image > -1) {
									ImageList imgList = control.AsButton.ImageList;
									if(imgList.Images.Count > 0 && control.AsButton.Image < imgList.Images.Count) {
										Bitmap img = null;
										try {
											img = imgList.Images[control.AsButton.Image].Clone() as Bitmap;
											if(img != null) {
												if(!control.AsButton.ImageTransparentColor.Equals(Color.FromKnownColor(KnownColor.Transparent))) {
													img.MakeTransparent(control.AsButton.ImageTransparentColor);
												}
												pic = PictureConverter.ImageToIPicture(img);
											}
										}
										finally {
											if(img != null)
												img.Dispose();
										}
									}
									else
										control.AsButton.Image = -1;
								}
								this.commandbarDesigner.ToolBar.UpdatePicture(control.ControlTag, OBDELIXControlPropertyType.adxcptImage, pic);
							}
							finally {
								if(pic != null)
									Marshal.ReleaseComObject(pic);
							}
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "Text")) {
							this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptText, newValue);
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "SelectedItemIndex")) {
							this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptListIndex, newValue);
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "Items")) {
							if(control is OBDELIXCommandBarComboBox) {
								this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptList, control.AsComboBox.Items.ToString());
							}
							else if(control is OBDELIXCommandBarDropDownList) {
								this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptList, control.AsDropDownList.Items.ToString());
							}
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "ListIndex")) {
							// Both SelectedItemIndex and ListIndex update the same preview
							// property; ListIndex is unboxed to an Int32 first.
							this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptListIndex, (Int32)newValue);
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "DropDownLines")) {
							this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptDropDownLines, newValue);
						}
						else if(Utilities.CompareOBDELIXStrings(propName, "DropDownWidth")) {
							this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptDropDownWidth, newValue);
						}
					}
					finally {
						this.commandbarDesigner.ToolBar.EndUpdate(control.ControlTag);
					}
				}
			}
			catch ( System.Exception ex ) {
				// Errors from the preview are shown to the user instead of reaching the component
				// change service that raised the event.
				MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		// translation from ObroVik.MSO.OBDELIXMsoButtonStyle to OBDELIXCommandBarEditorForm.InternalButtonStyle
		private OBDELIXCommandBarEditorForm.InternalButtonStyle TranslateButtonStyle(OBDELIXMsoButtonStyle style) {
			// Matches by member name; for example msoButtonCaption becomes baButtonCaption, sent
			// as 2. Any style not listed falls back to baButtonAutomatic.
			switch(style) {
				case OBDELIXMsoButtonStyle.msoButtonAutomatic:
					return OBDELIXCommandBarEditorForm.InternalButtonStyle.baButtonAutomatic;	
				case OBDELIXMsoButtonStyle.msoButtonCaption:
					return OBDELIXCommandBarEditorForm.InternalButtonStyle.baButtonCaption;	
				case OBDELIXMsoButtonStyle.msoButtonIcon:
					return OBDELIXCommandBarEditorForm.InternalButtonStyle.baButtonIcon;	
				case OBDELIXMsoButtonStyle.msoButtonIconAndCaption:
					return OBDELIXCommandBarEditorForm.InternalButtonStyle.baButtonIconAndCaption;	
				case OBDELIXMsoButtonStyle.msoButtonIconAndCaptionBelow:
					return OBDELIXCommandBarEditorForm.InternalButtonStyle.baButtonIconAndCaptionBellow;	
				case OBDELIXMsoButtonStyle.msoButtonIconAndWrapCaption:
					return OBDELIXCommandBarEditorForm.InternalButtonStyle.baButtonIconAndWrapCaption;	
				case OBDELIXMsoButtonStyle.msoButtonIconAndWrapCaptionBelow:
					return OBDELIXCommandBarEditorForm.InternalButtonStyle.baButtonIconAndWrapCaptionBellow;	
				case OBDELIXMsoButtonStyle.msoButtonWrapCaption:
					return OBDELIXCommandBarEditorForm.InternalButtonStyle.baButtonWrapCaption;	
				default :
					return OBDELIXCommandBarEditorForm.InternalButtonStyle.baButtonAutomatic;
			}
		}

		private void SynchronizeProps(OBDELIXCommandBarControl control) {
			// Pushes a control's complete state to the preview right after it has been added
			// there, by the initial build and by AddInstance. Because the whole body is in one try
			// block, a failing property stops the remaining ones and is shown in a message box.
			try {
				if(this.commandbarDesigner != null) {
					this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptBeginGroup, control.BeginGroup);
					this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptCaption, control.Caption);
					this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptEnabled, control.Enabled);
					// Height is not sent for combo boxes.
					if(!(control is OBDELIXCommandBarComboBox)) {
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptHeight, control.Height);
					}
					this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptTooltipText, control.TooltipText);
					this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptVisible, control.Visible);
					this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptWidth, control.Width);

					if(control is OBDELIXCommandBarButton) {
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptState, control.AsButton.State);
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptStyle, this.TranslateButtonStyle(control.AsButton.Style));
						// The picture is resolved with the same rules as the Image branch of
						// UpdateProps: the button's own list or the root's Images, index in range,
						// clone, optional transparency, then release of the COM picture.
						ObroVik.MSO.IPicture pic = null;
						try {
							if(control.AsButton.Image > -1) {
								ImageList imgList = null;
								if(control.AsButton.ImageList == null) {
									IDesignerHost host = this.Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
									if(host != null) {
										PropertyDescriptor pd = TypeDescriptor.GetProperties(host.RootComponent).Find("Images", false);
										if(pd != null) {
											imgList = (ImageList)pd.GetValue(host.RootComponent);
										}
									}
								}
								else {
									imgList = control.AsButton.ImageList;
								}

								if(imgList != null && imgList.Images.Count > 0 && control.AsButton.Image < imgList.Images.Count) {
									Bitmap img = null;
									try {
										img = imgList.Images[control.AsButton.Image].Clone() as Bitmap;
										if(img != null) {
											if(!control.AsButton.ImageTransparentColor.Equals(Color.FromKnownColor(KnownColor.Transparent))) {
												img.MakeTransparent(control.AsButton.ImageTransparentColor);
											}
											pic = PictureConverter.ImageToIPicture(img);
										}
									}
									finally {
										if(img != null)
											img.Dispose();
									}
								}
							}
							this.commandbarDesigner.ToolBar.UpdatePicture(control.ControlTag, OBDELIXControlPropertyType.adxcptImage, pic);
						}
						finally {
							if(pic != null)
								Marshal.ReleaseComObject(pic);
						}
					}

					if(control is OBDELIXCommandBarComboBox) {
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptList, control.AsComboBox.Items.ToString());
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptText, control.AsComboBox.Text);
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptListIndex, control.AsComboBox.ListIndex);
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptDropDownLines, control.AsComboBox.DropDownLines);
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptDropDownWidth, control.AsComboBox.DropDownWidth);

						// Combo, drop-down and edit Style values are read through the
						// OBDELIXCustomCommandBarComboBox type. The style is sent after the list and
						// text.
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptStyle, ((ObroVik.MSO.OBDELIXCustomCommandBarComboBox)control.AsComboBox).Style);
					}
					else if(control is OBDELIXCommandBarDropDownList) {
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptList, control.AsDropDownList.Items.ToString());
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptText, control.AsDropDownList.Text);
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptListIndex, control.AsDropDownList.ListIndex);
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptDropDownLines, control.AsDropDownList.DropDownLines);
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptDropDownWidth, control.AsDropDownList.DropDownWidth);

						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptStyle, ((ObroVik.MSO.OBDELIXCustomCommandBarComboBox)control.AsDropDownList).Style);
					}
					else if(control is OBDELIXCommandBarEdit) {
						// For an edit control the style is sent before its text.
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptStyle, ((ObroVik.MSO.OBDELIXCustomCommandBarComboBox)control.AsEdit).Style);
						this.commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.adxcptText, control.AsEdit.Text);
					}
				}
			}
			catch ( System.Exception ex ) {
				MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Sets the image indices based on the passed type.
		/// </summary>
		/// <param name="component"></param>
		/// <returns></returns>
		private int SetImage( object component ) {
			// Returns the image index shown for a component in the tree. Control types use the
			// same indices as the toolbar buttons that create them, the root uses 10, and anything
			// unknown gets -1. The general OBDELIXCommandBarControl test comes last, so the more
			// specific types are matched first and a plain control gets 5.
			if(component is OBDELIXCommandBar)
				return 10;
			else if  ( component is OBDELIXCommandBarButton) {
				return 0;
			}
			else if ( component is OBDELIXCommandBarComboBox) {
				return 1;
			}
			else if ( component is OBDELIXCommandBarDropDownList) {
				return 2;
			}
			else if ( component is OBDELIXCommandBarEdit) {
				return 3;
			}
			else if ( component is OBDELIXCommandBarPopup) {
				return 4;
			}
			else if ( component is OBDELIXCommandBarAdvancedControl) {
				return 6;
			}
			else if ( component is OBDELIXCommandBarControl) {
				return 5;
			}
			return -1;
		}

		protected override bool IsRemoveItemAllowed() {
			// Tied to the delete button's state set by UpdateEnabled, which is never enabled when
			// the root command bar is selected, so the root cannot be removed.
			return this.deleteButton.Enabled;
		}

		/// <summary>
		/// Updates up, down, and add button's enabled state.
		/// </summary>
		protected override void UpdateEnabled() {
			// Skipped entirely while the base form holds lockUpdates.
			if (this.lockUpdates) {
				return;
			}
			// Everything is first switched off, except the style button, which stays usable with
			// or without a selection; the branches below then switch items back on for the
			// selected node.
			bool enabled = ((this.listBox.SelectedNode != null) && (this.CollectionEditable));
			this.propertyBrowser.Enabled = enabled;
			// Update the toolbar
			for(int i = 0; i < this.topToolBar.Buttons.Count; i++) {
				this.topToolBar.Buttons[i].Enabled = false;
			}
			this.styleButton.Enabled = true;
			for(int i = 0; i < this.contextMenu.MenuItems.Count; i++) {
				this.contextMenu.MenuItems[i].Enabled = false;
			}
			this.upButton.Enabled = false;
			this.downButton.Enabled = false;
			if(enabled) {
				// Move up and down depend only on whether the node has a sibling before or after
				// it within the same parent.
				if(this.listBox.SelectedNode.PrevNode != null) {
					this.upButton.Enabled = true;
					this.upMenuItem.Enabled = true;
				}
				if(this.listBox.SelectedNode.NextNode != null) {
					this.downButton.Enabled = true;
					this.downMenuItem.Enabled = true;
				}
				ListItem item = ((ListItem)this.listBox.SelectedNode.Tag);
				object obj;
				// Root selected: every add action, including advanced controls, but no delete.
				if((obj = item.Value) is OBDELIXCommandBar) {
					this.buttonButton.Enabled = this.CollectionEditable;
					this.comboButton.Enabled = this.CollectionEditable;
					this.dropdownButton.Enabled = this.CollectionEditable;
					this.textButton.Enabled = this.CollectionEditable;
					this.popupButton.Enabled = this.CollectionEditable;
					this.controlButton.Enabled = this.CollectionEditable;
					this.advancedButton.Enabled = this.CollectionEditable;
					this.buttonMenuItem.Enabled = this.CollectionEditable;
					this.comboMenuItem.Enabled = this.CollectionEditable;
					this.dropdownMenuItem.Enabled = this.CollectionEditable;
					this.textMenuItem.Enabled = this.CollectionEditable;
					this.popupMenuItem.Enabled = this.CollectionEditable;
					this.controlMenuItem.Enabled = this.CollectionEditable;
					this.advMenuItem.Enabled = this.CollectionEditable;

					// The preview's selection follows the tree unless DoControlSelect is applying
					// a selection that came from the preview.
					if(this.allowSelection && this.commandbarDesigner != null)
						this.commandbarDesigner.ToolBar.SelectControl((obj as OBDELIXCommandBar).CommandBarTag);
				}
				else  if(obj is OBDELIXCommandBarPopup) {
					this.buttonButton.Enabled = this.CollectionEditable;
					this.comboButton.Enabled = this.CollectionEditable;
					this.dropdownButton.Enabled = this.CollectionEditable;
					this.textButton.Enabled = this.CollectionEditable;
					this.popupButton.Enabled = this.CollectionEditable;
					this.controlButton.Enabled = this.CollectionEditable;
					this.deleteButton.Enabled = this.CollectionEditable;
					this.buttonMenuItem.Enabled = this.CollectionEditable;
					this.comboMenuItem.Enabled = this.CollectionEditable;
					this.dropdownMenuItem.Enabled = this.CollectionEditable;
					this.textMenuItem.Enabled = this.CollectionEditable;
					this.popupMenuItem.Enabled = this.CollectionEditable;
					this.controlMenuItem.Enabled = this.CollectionEditable;
					if(this.allowSelection && this.commandbarDesigner != null)
						this.commandbarDesigner.ToolBar.SelectControl(((OBDELIXCommandBarControl)(obj as OBDELIXCommandBarPopup)).ControlTag);
				}
				else {
					this.deleteButton.Enabled = this.CollectionEditable;
					this.deleteMenuItem.Enabled = this.CollectionEditable;
					if(this.allowSelection && this.commandbarDesigner != null)
						this.commandbarDesigner.ToolBar.SelectControl((obj as OBDELIXCommandBarControl).ControlTag);
				}
			}
			// Runs last, after this form has set its own button states.
			base.UpdateEnabled();
		}

		private void OBDELIXTreeViewEditorForm_Load(object sender, System.EventArgs e) {
			// Assign the component images.
			this.listBox.ImageList = this.imageList1;
			this.listBox.ContextMenu = this.contextMenu;
			// Add buttons carry the control Type that CreateAndAddInstance creates; command
			// buttons carry strings that topToolBar_ButtonClick and menuItem_Click compare.
			this.buttonButton.Tag = typeof(OBDELIXCommandBarButton);
			this.comboButton.Tag = typeof(OBDELIXCommandBarComboBox);
			this.dropdownButton.Tag = typeof(OBDELIXCommandBarDropDownList);
			this.textButton.Tag = typeof(OBDELIXCommandBarEdit);
			this.popupButton.Tag = typeof(OBDELIXCommandBarPopup);
			this.controlButton.Tag = typeof(OBDELIXCommandBarControl);
			this.advancedButton.Tag = typeof(OBDELIXCommandBarAdvancedControl);
			this.deleteButton.Tag = "remove";
			this.moveupButton.Tag = "up";
			this.movedownButton.Tag = "down";
			this.styleButton.Tag = "style";
			// Applies the stored style (1 means the first menu item) so the check mark is set; if
			// the preview does not exist yet, only the check mark changes.
			this.styleMenu_Click(this.styleContextMenu.MenuItems[this.currentStyle - 1], EventArgs.Empty);
		}

		// events
		private void menuItem_Click(object sender, System.EventArgs e) {
			MenuItem menuItem = (MenuItem)sender;
			// The menu item's Index selects the toolbar button at the same position, so Move Up
			// and Move Down reach the hidden moveupButton and movedownButton and run through their
			// "up" and "down" tags.
			ToolBarButton button = this.topToolBar.Buttons[menuItem.Index];
			if(button.Tag is string) {
				if(Utilities.CompareOBDELIXStrings((string)button.Tag, "remove")) {
					this.RemoveButtonClick(button, EventArgs.Empty);
					return;
				}
				if(Utilities.CompareOBDELIXStrings((string)button.Tag, "up")) {
					// The base up and down handlers receive the form's own up and down buttons as
					// sender.
					this.UpButtonClick(this.upButton, EventArgs.Empty);
					return;
				}
				if(Utilities.CompareOBDELIXStrings((string)button.Tag, "down")) {
					this.DownButtonClick(this.downButton, EventArgs.Empty);
					return;
				}
				
			}
			else if(button.Tag is Type) {
				this.CreateAndAddInstance(button.Tag as Type);
			}
		}

		private void menuItem_DrawItem(object sender, DrawItemEventArgs e) {
			MenuItem menu = (MenuItem)sender;
			MenuHelper helper = new MenuHelper(menu, e.Graphics, this.imageList1);
			// Background is drawn first for every item; separators then return without text or
			// icon.
			bool isSelected = (e.State & DrawItemState.Selected) > 0;
			helper.DrawBackground(e.Bounds, isSelected);

			if(helper.IsSeperator()) {
				helper.DrawSeperator(e.Bounds);
				return;
			}

			int imageIndex = -1;
			// The icon comes from the toolbar button at the same index; an index beyond the
			// toolbar gives -1 and no icon.
			if(menu.Index < this.topToolBar.Buttons.Count) {
				imageIndex = this.topToolBar.Buttons[menu.Index].ImageIndex;
			}
			helper.DrawMenu(e.Bounds, isSelected, imageIndex );
		}

		private void menuItem_MeasureItem(object sender, MeasureItemEventArgs e) {
			MenuItem menu = (MenuItem)sender;
			MenuHelper helper = new MenuHelper(menu, e.Graphics, this.imageList1);

			// Size is measured by MenuHelper with the same image list used for drawing.
			e.ItemHeight = helper.CalcHeight();
			e.ItemWidth = helper.CalcWidth();
		}

		protected override void RemoveButtonClick(object sender, System.EventArgs e) {
			TreeNode prevNode = null;
			TreeNode nextNode = null;
			TreeNode newNode = null;
			if(this.listBox.SelectedNode != null)
			{
				object prop = null;
				ListItem listItem = (ListItem)this.listBox.SelectedNode.Tag;
				// Only an explicit No cancels; the dialog has no other way to close without an
				// answer.
				if(MessageBox.Show("Would you like to delete the '" + this.GetDisplayShortText(listItem) + "' control?", "ObroVik .NET", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					return;
				this.dirty = true;
				// Parent, previous sibling and next visible node are remembered before removal so
				// a nearby node can be selected afterwards, in that order of preference.
				newNode = this.listBox.SelectedNode.Parent;
				if(newNode != null) {
					prop = ((ListItem)newNode.Tag).Value;
				}
				prevNode = this.listBox.SelectedNode.PrevNode;
				nextNode = this.listBox.SelectedNode.NextVisibleNode;
				try {
					this.listBox.BeginUpdate();
					// A control created during this session is destroyed and forgotten from
					// createdItems without rebuilding Items.
					if(this.createdItems != null && this.createdItems.Contains(listItem.Value)) {
						this.DestroyInstance(listItem.Value);
						this.createdItems.Remove(listItem.Value);
						this.listBox.SelectedNode.Remove();
						this.listBox.SelectedNode = null;
					}
					else {
						try {
							// For a control that existed before, CanRemoveInstance must allow the
							// removal; otherwise the message is shown through DisplayError.
							if(!this.CanRemoveInstance(listItem.Value))
								throw new Exception("The collection editor can't remove the '" + this.GetDisplayText(listItem) + "' item.");

							this.DestroyInstance(listItem.Value);

							// When the control was inside a popup, the popup's Controls property
							// is reassigned to a copy through its property descriptor, then the
							// old collection is cleared and disposed.
							if(prop is OBDELIXCommandBarPopup) {
								OBDELIXCommandBarPopupControlCollection popupControlCollection = (prop as OBDELIXCommandBarPopup).Controls;
								TypeDescriptor.GetProperties(prop)["Controls"].SetValue(prop, popupControlCollection.Copy());
								popupControlCollection.Clear();
								popupControlCollection.Dispose();
							}

							this.listBox.SelectedNode.Remove();
							this.listBox.SelectedNode = null;
							// Items is rebuilt from the root's direct children in tree order, so
							// the collection the editor returns matches the tree; controls nested
							// in popups are not part of it.
							object[] result = new object[this.listBox.Nodes[0].Nodes.Count];
							for(int i = 0; i < result.Length; i++){
								result[i] = ((ListItem)this.listBox.Nodes[0].Nodes[i].Tag).Value;
							}
							this.Items = result;
						}
						catch(Exception ex) {
							this.DisplayError(ex);
						}
					}
					if(this.commandbarDesigner != null) {
						this.commandbarDesigner.ToolBar.BeginUpdate(string.Empty);
						// The control is removed from the preview by its tag.
						OBDELIXCommandBarControl control = (listItem.Value as OBDELIXCommandBarControl);
						this.commandbarDesigner.ToolBar.DeleteControl(control.ControlTag);
						this.commandbarDesigner.ToolBar.EndUpdate(string.Empty);
					}
				}
				finally {
					this.listBox.EndUpdate();
				}
			}
			if(prevNode != null) {
				this.listBox.SelectedNode = prevNode;
			}
			else if(newNode != null) {
				this.listBox.SelectedNode = newNode;
			}
			else if(nextNode != null) {
				this.listBox.SelectedNode = nextNode;
			}

			base.RemoveButtonClick(sender, e);
		}

		// Move the selected node above it's previous sibling.
		protected override void UpButtonClick(object sender, System.EventArgs e) {
			// Get the parent node.
			TreeNode parent = this.listBox.SelectedNode.Parent;
			// The parent's Controls collection is the one that is reordered; a parent that is
			// neither a command bar nor a popup leaves collection null and nothing moves.
			ListItem item = (ListItem)parent.Tag;
			IList collection = null;
			if(item.Value is OBDELIXCommandBar) {
				collection = (item.Value as OBDELIXCommandBar).Controls;
			}
			else if(item.Value is OBDELIXCommandBarPopup) {
				collection = (item.Value as OBDELIXCommandBarPopup).Controls;
			}
			// Verify that this is not the root node or the first node in the listbox.
			if ((collection != null) && (this.listBox.SelectedNode.PrevNode != null)) {
				TreeNode sourceNode = this.listBox.SelectedNode.PrevNode;
				ListItem sourceItem = (ListItem)sourceNode.Tag;
				// Get the associated indexes in the command bar collections.
				int sourceIndex = collection.IndexOf(sourceItem.Value);
				if(sourceIndex > -1) {
					Object copiedItem = null;
					this.dirty = true;
					bool isExpanded = this.listBox.SelectedNode.IsExpanded;
					// Cloning the node keeps its Tag and child nodes, so the subtree moves with
					// it.
					TreeNode nodeCopy = this.listBox.SelectedNode.Clone() as TreeNode;
					copiedItem = ((ListItem)nodeCopy.Tag).Value;
					this.listBox.SelectedNode.Remove();
					this.listBox.SelectedNode = null;
					// Remove is invoked by name on the collection's runtime type rather than
					// through IList.
					collection.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, collection, new object[] {copiedItem});
					// Insert into the treeview.
					parent.Nodes.Insert(sourceNode.Index, nodeCopy);
					// Insert into the command bar collection.
					collection.Insert(sourceIndex, copiedItem);
					if(this.commandbarDesigner != null) {
						OBDELIXCommandBarControl control = (copiedItem as OBDELIXCommandBarControl);
						if(control.Collection.Owner is OBDELIXCommandBar) {
							OBDELIXCommandBar commandbar = (control.Collection.Owner as OBDELIXCommandBar);
							this.commandbarDesigner.ToolBar.BeginUpdate(commandbar.CommandBarTag);
							// SetParent with the same parent and the new index moves the control
							// within the preview.
							this.commandbarDesigner.ToolBar.SetParent(commandbar.CommandBarTag, control.ControlTag, sourceIndex);
							this.commandbarDesigner.ToolBar.EndUpdate(commandbar.CommandBarTag);
						}
						else if(control.Collection.Owner is OBDELIXCommandBarPopup) {
							OBDELIXCommandBarPopup popup = (control.Collection.Owner as OBDELIXCommandBarPopup);
							this.commandbarDesigner.ToolBar.BeginUpdate(((OBDELIXCommandBarControl)popup).ControlTag);
							this.commandbarDesigner.ToolBar.SetParent(((OBDELIXCommandBarControl)popup).ControlTag, control.ControlTag, sourceIndex);
							this.commandbarDesigner.ToolBar.EndUpdate(((OBDELIXCommandBarControl)popup).ControlTag);
						}
					}
					// A parent other than the edited instance has its Controls property reassigned
					// to a copy through the property descriptor, and the old collection is cleared
					// and disposed.
					if(!Context.Instance.Equals(item.Value)) {
						if(item.Value is OBDELIXCommandBar) {
							TypeDescriptor.GetProperties(item.Value)["Controls"].SetValue(item.Value, ((OBDELIXCommandBarControlCollection)collection).Copy());
							collection.Clear();
							((OBDELIXCommandBarControlCollection)collection).Dispose();
						}
						else if(item.Value is OBDELIXCommandBarPopup) {
							TypeDescriptor.GetProperties(item.Value)["Controls"].SetValue(item.Value, ((OBDELIXCommandBarPopupControlCollection)collection).Copy());
							collection.Clear();
							((OBDELIXCommandBarPopupControlCollection)collection).Dispose();
						}
					}
					this.listBox.SelectedNode = nodeCopy;
					// ExpandAll opens the whole moved subtree, not only the nodes that were open
					// before.
					if(isExpanded)
						this.listBox.SelectedNode.ExpandAll();
				}
			}
			base.UpButtonClick(sender, e);
		}

		// Move the selected node below it's next sibling.
		protected override void DownButtonClick(object sender, System.EventArgs e) {
			// Get the parent node.
			TreeNode parent = this.listBox.SelectedNode.Parent;
			// The same approach as UpButtonClick, but the next sibling is moved above the selected
			// node.
			ListItem item = (ListItem)parent.Tag;
			IList collection = null;
			if(item.Value is OBDELIXCommandBar) {
				collection = (item.Value as OBDELIXCommandBar).Controls;
			}
			else if(item.Value is OBDELIXCommandBarPopup) {
				collection = (item.Value as OBDELIXCommandBarPopup).Controls;
			}
			// Verify that this is not the root node or the last node in the listbox.
			if ((collection != null) && (this.listBox.SelectedNode.NextNode != null)) {
				TreeNode sourceNode = this.listBox.SelectedNode;
				ListItem sourceItem = (ListItem)sourceNode.Tag;
				// Get the associated indexes in the command bar collections.
				int sourceIndex = collection.IndexOf(sourceItem.Value);
				if(sourceIndex > -1) {
					Object copiedItem = null;
					this.dirty = true;
					bool isExpanded = this.listBox.SelectedNode.NextNode.IsExpanded;
					TreeNode nodeCopy = this.listBox.SelectedNode.NextNode.Clone() as TreeNode;
					copiedItem = ((ListItem)nodeCopy.Tag).Value;
					this.listBox.SelectedNode.NextNode.Remove();
					this.listBox.SelectedNode = null;
					collection.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, collection, new object[] {copiedItem});
					// Insert into the treeview.
					parent.Nodes.Insert(sourceNode.Index, nodeCopy);
					// Insert into the command bar collection.
					collection.Insert(sourceIndex, copiedItem);
					if(this.commandbarDesigner != null) {
						OBDELIXCommandBarControl control = (copiedItem as OBDELIXCommandBarControl);
						if(control.Collection.Owner is OBDELIXCommandBar) {
							OBDELIXCommandBar commandbar = (control.Collection.Owner as OBDELIXCommandBar);
							this.commandbarDesigner.ToolBar.BeginUpdate(commandbar.CommandBarTag);
							this.commandbarDesigner.ToolBar.SetParent(commandbar.CommandBarTag, control.ControlTag, sourceIndex);
							this.commandbarDesigner.ToolBar.EndUpdate(commandbar.CommandBarTag);
						}
						else if(control.Collection.Owner is OBDELIXCommandBarPopup) {
							OBDELIXCommandBarPopup popup = (control.Collection.Owner as OBDELIXCommandBarPopup);
							this.commandbarDesigner.ToolBar.BeginUpdate(((OBDELIXCommandBarControl)popup).ControlTag);
							this.commandbarDesigner.ToolBar.SetParent(((OBDELIXCommandBarControl)popup).ControlTag, control.ControlTag, sourceIndex);
							this.commandbarDesigner.ToolBar.EndUpdate(((OBDELIXCommandBarControl)popup).ControlTag);
						}
					}
					if(!Context.Instance.Equals(item.Value)) {
						if(item.Value is OBDELIXCommandBar) {
							TypeDescriptor.GetProperties(item.Value)["Controls"].SetValue(item.Value, ((OBDELIXCommandBarControlCollection)collection).Copy());
							collection.Clear();
							((OBDELIXCommandBarControlCollection)collection).Dispose();
						}
						else if(item.Value is OBDELIXCommandBarPopup) {
							TypeDescriptor.GetProperties(item.Value)["Controls"].SetValue(item.Value, ((OBDELIXCommandBarPopupControlCollection)collection).Copy());
							collection.Clear();
							((OBDELIXCommandBarPopupControlCollection)collection).Dispose();
						}
					}
					// The original selected node stays selected; the expansion state restored
					// belongs to the moved sibling.
					this.listBox.SelectedNode = sourceNode;
					if(isExpanded)
						nodeCopy.ExpandAll();
				}
			}
			base.DownButtonClick(sender, e);
		}
		
		// Move selected node to parents level.
		protected override void LeftButtonClick(object sender, System.EventArgs e) {
			// Check to see if there's a selected node. 
			if(this.listBox.SelectedNode != null) {
				TreeNode selectedNode = this.listBox.SelectedNode;
				object selectedItem = ((ListItem)selectedNode.Tag).Value;
				// Check to see that we aren't the root node.
				if(!(selectedItem is OBDELIXCommandBar || selectedItem is OBDELIXCommandBarAdvancedControl)) {
					TreeNode node = null;
					TreeNode parentNode = selectedNode.Parent;
					if (parentNode != null) {
						node = parentNode.Parent;
					}
					// Verify that this is not the root node or a child of the root node.
					if((parentNode != null) && (node != null)) {
						this.dirty = true;
						object parent = ((ListItem)parentNode.Tag).Value;
						object grandparent = ((ListItem)node.Tag).Value;
						// Set the insert index to one node passed the currently selected node's parent.
						int insertIndex = parentNode.Index + 1;
						if (grandparent is OBDELIXCommandBar || grandparent is OBDELIXCommandBarPopup) {
							// Remove from current parent.
							IList parentCollection = null;
							if(parent is OBDELIXCommandBar) {
								parentCollection = (parent as OBDELIXCommandBar).Controls;
							}
							else if(parent is OBDELIXCommandBarPopup) {
								parentCollection = (parent as OBDELIXCommandBarPopup).Controls;
							}
							parentNode.Nodes.Remove(selectedNode);
							parentCollection.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, parentCollection, new object[] {selectedItem});
							// A popup parent has its Controls property reassigned to a copy after
							// the removal.
							if(parent is OBDELIXCommandBarPopup) {
								TypeDescriptor.GetProperties(parent)["Controls"].SetValue(parent, parentCollection.GetType().InvokeMember("Copy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, parentCollection, null));
								parentCollection.Clear();
								parentCollection.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, parentCollection, null);
								parentCollection = (parent as OBDELIXCommandBarPopup).Controls;
							}

							if(grandparent is OBDELIXCommandBar) {
								OBDELIXCommandBarControlCollection grandParentCollection = (grandparent as OBDELIXCommandBar).Controls;
								// Insert into new parent immediately following current parent.
								node.Nodes.Insert(insertIndex, selectedNode);
								((IList)grandParentCollection).Insert(insertIndex, selectedItem);
								if(this.commandbarDesigner != null) {
									this.commandbarDesigner.ToolBar.BeginUpdate((grandparent as OBDELIXCommandBar).CommandBarTag);
									// The preview index is read back from the collection after the
									// insert.
									this.commandbarDesigner.ToolBar.SetParent((grandparent as OBDELIXCommandBar).CommandBarTag, (selectedItem as OBDELIXCommandBarControl).ControlTag, grandParentCollection.IndexOf(selectedItem as OBDELIXCommandBarControl));
									this.commandbarDesigner.ToolBar.EndUpdate((grandparent as OBDELIXCommandBar).CommandBarTag);
								}
								this.listBox.SelectedNode = selectedNode;
								return;
							}
							else if(grandparent is OBDELIXCommandBarPopup) {
								OBDELIXCommandBarPopupControlCollection grandParentCollection = (grandparent as OBDELIXCommandBarPopup).Controls;
								// Insert into new parent immediately following current parent.
								node.Nodes.Insert(insertIndex, selectedNode);
								((IList)grandParentCollection).Insert(insertIndex, selectedItem);
								if(this.commandbarDesigner != null) {
									this.commandbarDesigner.ToolBar.BeginUpdate(((OBDELIXCommandBarControl)(grandparent as OBDELIXCommandBarPopup)).ControlTag);
									this.commandbarDesigner.ToolBar.SetParent(((OBDELIXCommandBarControl)(grandparent as OBDELIXCommandBarPopup)).ControlTag, (selectedItem as OBDELIXCommandBarControl).ControlTag, grandParentCollection.IndexOf(selectedItem as OBDELIXCommandBarControl));
									this.commandbarDesigner.ToolBar.EndUpdate(((OBDELIXCommandBarControl)(grandparent as OBDELIXCommandBarPopup)).ControlTag);
								}
								//Finalize work with OBDELIXCommandBarPopup
								TypeDescriptor.GetProperties(grandparent)["Controls"].SetValue(grandparent, grandParentCollection.Copy());
								grandParentCollection.Clear();
								grandParentCollection.Dispose();

								this.listBox.SelectedNode = selectedNode;
							}
						}
					}
				}
			}
		}

		// Moves selected node into the previous node, appended at the end of its children.
		protected override void RightButtonClick(object sender, System.EventArgs e) {
			// Check to see if there's a selected node. 
			if(this.listBox.SelectedNode != null) {
				TreeNode selectedNode = this.listBox.SelectedNode;
				object selectedItem = ((ListItem)selectedNode.Tag).Value;
				// Check to see that we aren't the root node.
				if(!(selectedItem is OBDELIXCommandBar || selectedItem is OBDELIXCommandBarAdvancedControl)) {
					TreeNode parentNode = selectedNode.Parent;
					TreeNode prevNode = null;
					if((parentNode != null)) {
						prevNode = selectedNode.PrevNode;
					}
					// Verify that this is not the root node or a child of the root node.
					if((parentNode != null) && (prevNode != null)) {
						object parent = ((ListItem)parentNode.Tag).Value;
						object prev = ((ListItem)prevNode.Tag).Value;
						// Only a previous sibling that is a popup or command bar can receive the
						// control.
						if (prev is OBDELIXCommandBar || prev is OBDELIXCommandBarPopup) {
							this.dirty = true;
							// Remove from current parent.
							IList parentCollection = null;
							if(parent is OBDELIXCommandBar) {
								parentCollection = (parent as OBDELIXCommandBar).Controls;
							}
							else if(parent is OBDELIXCommandBarPopup) {
								parentCollection = (parent as OBDELIXCommandBarPopup).Controls;
							}
							parentNode.Nodes.Remove(selectedNode);
							parentCollection.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, parentCollection, new object[] {selectedItem});
							if(parent is OBDELIXCommandBarPopup) {
								TypeDescriptor.GetProperties(parent)["Controls"].SetValue(parent, parentCollection.GetType().InvokeMember("Copy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, parentCollection, null));
								parentCollection.Clear();
								parentCollection.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, parentCollection, null);
								parentCollection = (parent as OBDELIXCommandBarPopup).Controls;
							}

							if(prev is OBDELIXCommandBar) {
								OBDELIXCommandBarControlCollection prevCollection = (prev as OBDELIXCommandBar).Controls;
								// The control is appended after the new parent's existing
								// controls. For root [P, x] with P holding [a, b], indenting x
								// gives P [a, b, x]. The collection count is also used as the tree
								// index, which relies on the node having as many children as the
								// collection.
								int insertIndex = prevCollection.Count;
								// Insert into new parent (the previous node).
								prevNode.Nodes.Insert(insertIndex, selectedNode);
								((IList)prevCollection).Insert(insertIndex, selectedItem);
								if(this.commandbarDesigner != null) {
									this.commandbarDesigner.ToolBar.BeginUpdate((prev as OBDELIXCommandBar).CommandBarTag);
									this.commandbarDesigner.ToolBar.SetParent((prev as OBDELIXCommandBar).CommandBarTag, (selectedItem as OBDELIXCommandBarControl).ControlTag, prevCollection.IndexOf(selectedItem as OBDELIXCommandBarControl));
									this.commandbarDesigner.ToolBar.EndUpdate((prev as OBDELIXCommandBar).CommandBarTag);
								}
								this.listBox.SelectedNode = selectedNode;
								return;
							}
							else if(prev is OBDELIXCommandBarPopup) {
								OBDELIXCommandBarPopupControlCollection prevCollection = (prev as OBDELIXCommandBarPopup).Controls;
								int insertIndex = prevCollection.Count;
								// Insert into new parent (the previous node).
								prevNode.Nodes.Insert(insertIndex, selectedNode);
								((IList)prevCollection).Insert(insertIndex, selectedItem);
								if(this.commandbarDesigner != null) {
									this.commandbarDesigner.ToolBar.BeginUpdate(((OBDELIXCommandBarControl)(prev as OBDELIXCommandBarPopup)).ControlTag);
									this.commandbarDesigner.ToolBar.SetParent(((OBDELIXCommandBarControl)(prev as OBDELIXCommandBarPopup)).ControlTag, (selectedItem as OBDELIXCommandBarControl).ControlTag, prevCollection.IndexOf(selectedItem as OBDELIXCommandBarControl));
									this.commandbarDesigner.ToolBar.EndUpdate(((OBDELIXCommandBarControl)(prev as OBDELIXCommandBarPopup)).ControlTag);
								}
								//Finalize work with OBDELIXCommandBarPopup
								TypeDescriptor.GetProperties(prev)["Controls"].SetValue(prev, prevCollection.Copy());
								prevCollection.Clear();
								prevCollection.Dispose();
								this.listBox.SelectedNode = selectedNode;	
							}
						}
					}
				}
			}
		}

		protected override void ComponentChanged(System.ComponentModel.Design.ComponentChangedEventArgs e) {
			// Only controls loaded at startup are checked by reference; controls created in this
			// session set dirty when they are added.
			if(!this.dirty) {
				IEnumerator enumerator = this.originalItems.GetEnumerator();
				while (enumerator.MoveNext()) {
					if(((object)enumerator.Current) == e.Component) {
						this.dirty = true;
						break;
					}
				}
			}
			if(e.Component is OBDELIXCommandBar) {
				// A rename updates the selected node's text, since the property grid edits the
				// selected component.
				if(Utilities.CompareOBDELIXStrings(e.Member.Name, "CommandBarName") || Utilities.CompareOBDELIXStrings(e.Member.Name, "Name")) {
					if(this.listBox.SelectedNode != null) {
						OBDELIXCommandBar commandbar = ((ListItem)this.listBox.SelectedNode.Tag).Value as OBDELIXCommandBar;
						if(commandbar.CommandBarName != string.Empty) {
							this.listBox.SelectedNode.Text = commandbar.CommandBarName;
						}
						else {
							this.listBox.SelectedNode.Text = commandbar.Site.Name;
						}
					}
				}
			}
			// Every property change on a control, rename or not, is also forwarded to the preview
			// through UpdateProps.
			if(e.Component is OBDELIXCommandBarControl) {
				if(Utilities.CompareOBDELIXStrings(e.Member.Name, "Caption") || Utilities.CompareOBDELIXStrings(e.Member.Name, "Name")) {
					if(this.listBox.SelectedNode != null) {
						OBDELIXCommandBarControl commandbar = ((ListItem)this.listBox.SelectedNode.Tag).Value as OBDELIXCommandBarControl;
						if(commandbar.Caption != string.Empty) {
							this.listBox.SelectedNode.Text = commandbar.Caption;
						}
						else {
							this.listBox.SelectedNode.Text = commandbar.Site.Name;
						}
					}
					this.UpdateProps((OBDELIXCommandBarControl)e.Component, e.Member.Name, e.OldValue, e.NewValue);
				}
				else {
					this.UpdateProps((OBDELIXCommandBarControl)e.Component, e.Member.Name, e.OldValue, e.NewValue);
				}
			}
		}

		private TreeNode AddInstance(TreeNodeCollection nodes, OBDELIXCommandBarControl control, string parentTag) {
			// Creates and appends a tree node for a newly created control, then adds it to the
			// preview under parentTag and pushes its full state with SynchronizeProps. Returns the
			// new node.
			ListItem  item = new ListItem(control);
			// Create new node
			TreeNode node = new TreeNode();
			node.Tag = item;
			// Set proper image
			node.ImageIndex = this.SetImage( control );
			node.SelectedImageIndex = node.ImageIndex;
			// Caption
			string caption = control.Caption;
			if(caption != string.Empty) {
				node.Text = caption;
			}
			else {
				node.Text = control.Site.Name;
			}
			// Add new node to the node list
			nodes.Add( node );

			if(this.commandbarDesigner != null) {
				this.commandbarDesigner.ToolBar.AddControl(this.GetControlType(control), parentTag, control.ControlTag, control.Caption);
				this.SynchronizeProps(control);
			}
			return node;
		}

		private void CreateAndAddInstance(Type type)
		{
			IList		collection = null;
			object	    parent = null;
			object		parentComponent = null;
			OBDELIXCommandBarControl   createdItem = null;
			TreeNode	parentNode = null;
			TreeNode	newNode = null;
			try {
				// The selected node becomes the container; UpdateEnabled enables the add actions
				// only when that node is the command bar or a popup. parent is the container's own
				// parent, null only when the root is selected.
				if(this.listBox.SelectedNode != null) {
					parentNode = this.listBox.SelectedNode.Parent;
					if(parentNode != null) {
						parent = ((ListItem)parentNode.Tag).Value;
					}
					parentComponent = ((ListItem)this.listBox.SelectedNode.Tag).Value;
				}
				if(parentComponent != null) {
					createdItem = this.CreateInstance( type ) as OBDELIXCommandBarControl;
						
					if(createdItem != null) {
						this.dirty = true;
						if(this.createdItems == null)
							this.createdItems = new ArrayList();

						string controlTag = string.Empty;

						if(parentComponent is OBDELIXCommandBar) {
							collection = (parentComponent as OBDELIXCommandBar).Controls;
							controlTag = (parentComponent as OBDELIXCommandBar).CommandBarTag;
						}
						else if(parentComponent is OBDELIXCommandBarPopup) {
							collection = (parentComponent as OBDELIXCommandBarPopup).Controls;
							controlTag = ((OBDELIXCommandBarControl)(parentComponent as OBDELIXCommandBarPopup)).ControlTag;
						}

						if(collection != null) {
							// Add is invoked by name on the collection's runtime type.
							collection.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, collection, new System.Object[] {createdItem});

							// When the container is not the root, it is a nested container, so its
							// Controls property is reassigned to a copy and the old collection
							// cleared and disposed.
							if(parent != null) {
								TypeDescriptor.GetProperties(parentComponent)["Controls"].SetValue(parentComponent, collection.GetType().InvokeMember("Copy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, collection, null));
								collection.Clear();
								collection.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, collection, null);
							}

							try {
								this.listBox.BeginUpdate();
								if(this.commandbarDesigner != null)
									this.commandbarDesigner.ToolBar.BeginUpdate(controlTag);

								newNode = this.AddInstance(this.listBox.SelectedNode.Nodes, createdItem, controlTag);
								// Only controls added directly to the edited instance are tracked
								// in createdItems, which RemoveButtonClick uses to tell new
								// controls from existing ones.
								if(this.Context.Instance.Equals(parentComponent))
									this.createdItems.Add(createdItem);
							}
							finally {
								this.listBox.EndUpdate();
								if(this.commandbarDesigner != null)
									this.commandbarDesigner.ToolBar.EndUpdate(controlTag);
							}
						}
						// The container is expanded and kept selected, so several controls can be
						// added in a row.
						newNode.Parent.Expand();
						this.listBox.SelectedNode = newNode.Parent;
						// Invalidate so the tree redisplays the current state.
						this.listBox.Invalidate();

						// Items is rebuilt from the root's direct children so it matches the tree
						// after the addition.
						object[] result = new object[this.listBox.Nodes[0].Nodes.Count];
						for(int i = 0; i < result.Length; i++){
							result[i] = ((ListItem)this.listBox.Nodes[0].Nodes[i].Tag).Value;
						}
						this.Items = result;

						this.UpdateEnabled();
					}
				}
			}
			catch(Exception ex) {
				this.DisplayError(ex);
			}
		}

		protected override ImageList GetImages() {
			return this.imageList1;
		}

		protected override void DragOverCondition(TreeNode dropNode, DragEventArgs e) {
			// The command bar itself can never be dragged. An advanced control can be dropped on
			// the command bar or on a control that is not inside a popup, but never on or into a
			// popup. Any other control can be dropped on any node. The effect is only set to Move
			// for allowed drops.
			object srcItem = ((ListItem)this.dragNode.Tag).Value;
			// Check to see if we can drag onto the target node.
			if(!(srcItem is OBDELIXCommandBar)) {
				object destItem = ((ListItem)dropNode.Tag).Value;
				if(srcItem is OBDELIXCommandBarAdvancedControl) {
					if(!(destItem is OBDELIXCommandBarPopup)) {
						if((destItem is OBDELIXCommandBar)) {
							e.Effect = DragDropEffects.Move;
						}
						else if(!((destItem as OBDELIXCommandBarControl).Collection.Owner is OBDELIXCommandBarPopup)) {
							e.Effect = DragDropEffects.Move;
						}
					}
				}
				else {
					e.Effect = DragDropEffects.Move;
				}
			}
		}

		protected override void DragDropCondition(TreeNode dropNode, DragEventArgs e) {
			// The dragged item is first removed from its old parent in the tree and the
			// collection, with a popup parent reassigned a copy of its Controls; the drop target
			// then decides where it goes.
			this.dirty = true;
			// Move a node to a new location.
			object srcItem = ((ListItem)this.dragNode.Tag).Value;
			TreeNode srcParent = this.dragNode.Parent;
			object srcParentItem = ((ListItem)srcParent.Tag).Value;
			IList srcParentCollection = null;
			if(srcParentItem is OBDELIXCommandBar) {
				srcParentCollection = (srcParentItem as OBDELIXCommandBar).Controls;
			}
			else if(srcParentItem is OBDELIXCommandBarPopup) {
				srcParentCollection = (srcParentItem as OBDELIXCommandBarPopup).Controls;
			}

			srcParent.Nodes.Remove(this.dragNode);
			srcParentCollection.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, srcParentCollection, new object[] {srcItem});
			if(srcParentItem is OBDELIXCommandBarPopup) {
				TypeDescriptor.GetProperties(srcParentItem)["Controls"].SetValue(srcParentItem, srcParentCollection.GetType().InvokeMember("Copy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, srcParentCollection, null));
				srcParentCollection.Clear();
				srcParentCollection.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, srcParentCollection, null);
				srcParentCollection = (srcParentItem as OBDELIXCommandBarPopup).Controls;
			}

			object destItem = ((ListItem)dropNode.Tag).Value;
			// Deal with the root, different from all other components.
			if(destItem is OBDELIXCommandBar) {
				OBDELIXCommandBarControlCollection destParentCollection = (destItem as OBDELIXCommandBar).Controls;
				dropNode.Nodes.Add(this.dragNode);
				destParentCollection.Add(srcItem as OBDELIXCommandBarControl);
				if(this.commandbarDesigner != null) {
					this.commandbarDesigner.ToolBar.BeginUpdate((destItem as OBDELIXCommandBar).CommandBarTag);
					this.commandbarDesigner.ToolBar.SetParent((destItem as OBDELIXCommandBar).CommandBarTag, (srcItem as OBDELIXCommandBarControl).ControlTag, destParentCollection.IndexOf(srcItem as OBDELIXCommandBarControl));
					this.commandbarDesigner.ToolBar.EndUpdate((destItem as OBDELIXCommandBar).CommandBarTag);
				}
				return;
			}
			else if(destItem is OBDELIXCommandBarPopup) {
				// A popup dropped on another popup becomes its sibling, inserted before the
				// target, instead of being nested in it.
				if(srcItem is OBDELIXCommandBarPopup) {
					TreeNode destParent = dropNode.Parent;
					object destParentItem = ((ListItem)destParent.Tag).Value;

					int insertIndex = -1;
					string commandBarTag = string.Empty;
					IList popupCollection = null;

					if(destParentItem is OBDELIXCommandBar) {
						commandBarTag = (destParentItem as OBDELIXCommandBar).CommandBarTag;
						popupCollection = (destParentItem as OBDELIXCommandBar).Controls;
						insertIndex = (popupCollection as OBDELIXCommandBarControlCollection).IndexOf(destItem as OBDELIXCommandBarControl);
					}
					else if(destParentItem is OBDELIXCommandBarPopup) {
						commandBarTag = ((OBDELIXCommandBarControl)(destParentItem as OBDELIXCommandBarPopup)).ControlTag;
						popupCollection = (destParentItem as OBDELIXCommandBarPopup).Controls;
						insertIndex = (popupCollection as OBDELIXCommandBarPopupControlCollection).IndexOf(destItem as OBDELIXCommandBarControl);
					}

					if(insertIndex > -1) {
						destParent.Nodes.Insert(dropNode.Index, this.dragNode);
						popupCollection.Insert(insertIndex, srcItem);

						if(this.commandbarDesigner != null) {
							this.commandbarDesigner.ToolBar.BeginUpdate(commandBarTag);
							this.commandbarDesigner.ToolBar.SetParent(commandBarTag, (srcItem as OBDELIXCommandBarControl).ControlTag, insertIndex);
							this.commandbarDesigner.ToolBar.EndUpdate(commandBarTag);
						}
					}
					
					if(!destParentItem.Equals(this.Context.Instance)) {
						TypeDescriptor.GetProperties(destParentItem)["Controls"].SetValue(destParentItem, popupCollection.GetType().InvokeMember("Copy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, popupCollection, null));
						popupCollection.Clear();
						popupCollection.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, popupCollection, null);
					}
					return;
				}

				// Any other control dropped on a popup is appended inside it, and the popup's
				// Controls are reassigned a copy.
				OBDELIXCommandBarPopupControlCollection destParentCollection = (destItem as OBDELIXCommandBarPopup).Controls;
				dropNode.Nodes.Add(this.dragNode);
				destParentCollection.Add(srcItem as OBDELIXCommandBarControl);
				if(this.commandbarDesigner != null) {
					this.commandbarDesigner.ToolBar.BeginUpdate(((OBDELIXCommandBarControl)(destItem as OBDELIXCommandBarPopup)).ControlTag);
					this.commandbarDesigner.ToolBar.SetParent(((OBDELIXCommandBarControl)(destItem as OBDELIXCommandBarPopup)).ControlTag, (srcItem as OBDELIXCommandBarControl).ControlTag, destParentCollection.IndexOf(srcItem as OBDELIXCommandBarControl));
					this.commandbarDesigner.ToolBar.EndUpdate(((OBDELIXCommandBarControl)(destItem as OBDELIXCommandBarPopup)).ControlTag);
				}
				//Finalize work with OBDELIXCommandBarPopup
				TypeDescriptor.GetProperties(destItem)["Controls"].SetValue(destItem, destParentCollection.Copy());
				destParentCollection.Clear();
				destParentCollection.Dispose();
				return;
			}
			else {
				// Dropped on an ordinary control: inserted before that control in the same parent.
				// For root [A, B, C], dragging C onto A gives insertIndex 0 and root [C, A, B].
				TreeNode destParent = dropNode.Parent;
				object destParentItem = ((ListItem)destParent.Tag).Value;

				int insertIndex = -1;
				string commandBarTag = string.Empty;
				IList popupCollection = null;

				if(destParentItem is OBDELIXCommandBar) {
					commandBarTag = (destParentItem as OBDELIXCommandBar).CommandBarTag;
					popupCollection = (destParentItem as OBDELIXCommandBar).Controls;
					insertIndex = (popupCollection as OBDELIXCommandBarControlCollection).IndexOf(destItem as OBDELIXCommandBarControl);
				}
				else if(destParentItem is OBDELIXCommandBarPopup) {
					commandBarTag = ((OBDELIXCommandBarControl)(destParentItem as OBDELIXCommandBarPopup)).ControlTag;
					popupCollection = (destParentItem as OBDELIXCommandBarPopup).Controls;
					insertIndex = (popupCollection as OBDELIXCommandBarPopupControlCollection).IndexOf(destItem as OBDELIXCommandBarControl);
				}

				if(insertIndex > -1) {
					destParent.Nodes.Insert(dropNode.Index, this.dragNode);
					popupCollection.Insert(insertIndex, srcItem);

					if(this.commandbarDesigner != null) {
						this.commandbarDesigner.ToolBar.BeginUpdate(commandBarTag);
						this.commandbarDesigner.ToolBar.SetParent(commandBarTag, (srcItem as OBDELIXCommandBarControl).ControlTag, insertIndex);
						this.commandbarDesigner.ToolBar.EndUpdate(commandBarTag);
					}
					
					if(!destParentItem.Equals(this.Context.Instance)) {
						TypeDescriptor.GetProperties(destParentItem)["Controls"].SetValue(destParentItem, popupCollection.GetType().InvokeMember("Copy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, popupCollection, null));
						popupCollection.Clear();
						popupCollection.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, popupCollection, null);
					}
				}
			}
		}

		private void topToolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e) {
			// Only the "remove" and "style" strings are handled here; the up and down buttons are
			// hidden and are reached through the context menu.
			if(e.Button.Tag is string) {
				if(Utilities.CompareOBDELIXStrings((string)e.Button.Tag, "remove")) {
					this.RemoveButtonClick(e.Button, EventArgs.Empty);
					return;
				}
				if(Utilities.CompareOBDELIXStrings((string)e.Button.Tag, "style")) {
					// Clicking the style button body moves to the next style, wrapping from 3 back
					// to 1; the drop-down arrow shows the menu instead.
					this.currentStyle++;
					if(this.currentStyle > 3)
						this.currentStyle = 1;
					this.styleMenu_Click(this.styleContextMenu.MenuItems[this.currentStyle - 1], EventArgs.Empty);
					return;
				}
				
			}
			else if(e.Button.Tag is Type) {
				this.CreateAndAddInstance(e.Button.Tag as Type);
			}
		}

		private void timerSize_Tick(object sender, System.EventArgs e) {
			// The Tick handler turns the timer off.
			this.timerSize.Enabled=false;
		}

		private void styleMenu_Click(object sender, System.EventArgs e) {
			// Exactly one style item stays checked. The style value sent for each item goes to the
			// preview with an empty tag, so it applies to the whole bar rather than one control.
			for(int i = 0; i < this.styleContextMenu.MenuItems.Count; i++) {
				this.styleContextMenu.MenuItems[i].Checked = false;
			}
			MenuItem item = sender as MenuItem;
			item.Checked = true;
			if(this.commandbarDesigner != null) {
				switch(item.Index) {
					case 0:
						this.commandbarDesigner.ToolBar.UpdateProp(string.Empty, OBDELIXControlPropertyType.adxcptStyle, 4);
						break;
					case 1:
						this.commandbarDesigner.ToolBar.UpdateProp(string.Empty, OBDELIXControlPropertyType.adxcptStyle, 2);
						break;
					case 2:
						this.commandbarDesigner.ToolBar.UpdateProp(string.Empty, OBDELIXControlPropertyType.adxcptStyle, 1);
						break;
				}
			}
			// The chosen position is stored so the style button keeps cycling from the item picked
			// in the menu.
			this.currentStyle = item.Index + 1;
		}
	}
}
