using System;
using System.Reflection;
using System.Collections;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using ObroVik.MSO;
using static ObroVik.Projects.Common.Utilities;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ObroVik.Design
{
	internal class OBDELIXContextMenuEditorForm : OBDELIXCustomTreeViewCollectionEditor.OBDELIXCustomCollectionForm
	{
		private System.Windows.Forms.ImageList imageList1;
		private ContextMenu contextMenu;
		private MenuItem buttonMenuItem;
		private MenuItem comboMenuItem;
		private MenuItem deleteMenuItem;
		private MenuItem upMenuItem;
		private MenuItem downMenuItem;
		private MenuItem menuItem1;
		private MenuItem menuItem2;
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
		private ToolBarButton toolBarButton1;
		private ToolBarButton moveupButton;
		private ToolBarButton movedownButton;
		private System.Windows.Forms.Timer timerSize;
		private ToolBarButton toolBarButton2;
		private ToolBarButton styleButton;
		private ContextMenu styleContextMenu;
		private MenuItem menuItem3;
		private MenuItem menuItem4;
		private MenuItem	menuItem5;
		private Splitter leftSplitter;
		private Splitter topSplitter;
		private System.ComponentModel.IContainer components;

		private IADXContextMenu commandbarDesigner = null;
		private int leftPanelWidth; 
		private int currentStyle = 1;
		DesignerEvents_SinkHelper designerEvents;
		private bool allowSelection = true;

		private enum InternalButtonStyle
		{
			baButtonAutomatic          = 0,
			baButtonIcon               = 1,
			baButtonCaption            = 2,
			baButtonIconAndCaption     = 3,
			baButtonIconAndWrapCaption = 4,
			baButtonIconAndCaptionBellow  = 5,
			baButtonWrapCaption           = 6,
			baButtonIconAndWrapCaptionBellow = 7
		}
	
		public OBDELIXContextMenuEditorForm()
		{
			InitializeComponent();
		}
    
		public OBDELIXContextMenuEditorForm(OBDELIXCustomTreeViewCollectionEditor editor) : base(editor)
		{
			InitializeComponent();
		}
    
		protected override void Dispose( bool disposing )
		{
			if(disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
    
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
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
			this.leftSplitter = new Splitter();
			this.topSplitter = new Splitter();
			this.topPanel.SuspendLayout();
			this.leftPanel.SuspendLayout();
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
			this.comboMenuItem.Visible = false;
			this.comboMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.comboMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.comboMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// dropdownMenuItem
			// 
			this.dropdownMenuItem.Enabled = false;
			this.dropdownMenuItem.Index = 2;
			this.dropdownMenuItem.OwnerDraw = true;
			this.dropdownMenuItem.Text = "DropDown";
			this.dropdownMenuItem.Visible = false;
			this.dropdownMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.dropdownMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.dropdownMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// textMenuItem
			// 
			this.textMenuItem.Enabled = false;
			this.textMenuItem.Index = 3;
			this.textMenuItem.OwnerDraw = true;
			this.textMenuItem.Text = "Edit";
			this.textMenuItem.Visible = false;
			this.textMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.textMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.textMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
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
			this.advMenuItem.Visible = false;
			this.advMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.advMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.advMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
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
			this.styleButton.ImageIndex = 11;
			this.styleButton.DropDownMenu = this.styleContextMenu;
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
			// leftSplitter
			// 
			this.leftSplitter.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.leftSplitter.Dock = System.Windows.Forms.DockStyle.Left;
			this.leftSplitter.Location = new System.Drawing.Point(200, 0);
			this.leftSplitter.Name = "leftSplitter";
			this.leftSplitter.Size = new System.Drawing.Size(2, 100);
			this.leftSplitter.TabIndex = 1;
			this.leftSplitter.TabStop = false;
			this.Controls.Add(this.leftSplitter);
			this.leftSplitter.BringToFront();
			// 
			// topSplitter
			// 
			this.topSplitter.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.topSplitter.Dock = System.Windows.Forms.DockStyle.Left;
			this.topSplitter.Location = new System.Drawing.Point(0, 0);
			this.topSplitter.Name = "topSplitter";
			this.topSplitter.Size = new System.Drawing.Size(2, 100);
			this.topSplitter.TabIndex = 1;
			this.topSplitter.TabStop = false;
			this.topSplitter.Enabled = false;
			this.topPanel.Controls.Add(this.topSplitter);
			this.topToolBar.BringToFront();
			// 
			// OBDELIXContextMenuEditorForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "OBDELIXCommandBarEditorForm";
			this.Load += new System.EventHandler(this.OBDELIXTreeViewEditorForm_Load);
			this.leftPanel.ResumeLayout(false);
			this.topPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		protected override void RestoreSettings()
		{
			leftPanel.Width = leftPanelWidth;
			int diff = this.overArchingTableLayoutPanel.Top - (topPanel.Height + originalTableShift);
			this.overArchingTableLayoutPanel.Top = topPanel.Height + originalTableShift;
			this.overArchingTableLayoutPanel.Height = overArchingTableLayoutPanel.Height + diff;
			RestoreSize();
		}
		internal override void DoBarResize(int width, int height)
		{
			leftSplitter.MinExtra = ClientSize.Width / 3;
			int diff = leftPanelWidth - (width + originalTableShift2);
			leftPanelWidth = width + originalTableShift2;
			int tableDiff = this.overArchingTableLayoutPanel.Top - (topPanel.Height + originalTableShift);
			this.overArchingTableLayoutPanel.Height = overArchingTableLayoutPanel.Height + tableDiff;
			this.overArchingTableLayoutPanel.Width = overArchingTableLayoutPanel.Width + diff;
			this.overArchingTableLayoutPanel.Top = topPanel.Height + originalTableShift;
			this.overArchingTableLayoutPanel.Left = this.leftPanelWidth;

		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);

			if (leftSplitter != null && leftPanel != null && commandbarDesigner != null && leftPanel.Visible)
			{
				int min = ClientSize.Width / 3;
				if (leftSplitter.SplitPosition >= ClientSize.Width - min)
				{
					leftSplitter.SplitPosition = ClientSize.Width - min - 10;
				}
			}
		}
		protected override bool OnLoadSetting(string[] settings)
		{
			if (settings.Length>=5)
			{
				if (leftSplitter != null)
				{
					leftSplitter.SplitPosition = System.Convert.ToInt32(settings[4].Trim());
				}
			}
			else if (settings.Length==2 || settings.Length==4)
			{
				settings[0] = (this.Size.Width + leftPanel.Width).ToString();
				settings[1] = this.Size.Height.ToString();
			}
			return true;
		}
		protected override string OnSaveSetting()
		{
			return leftSplitter.SplitPosition.ToString();
		}

		protected TreeNode FindNode(string controlID, TreeNodeCollection collection)
		{
			TreeNode node = null;
			for (int i = 0; i < collection.Count; i++)
			{
				if (collection[i] != null)
				{
					string tag = string.Empty;
					object value = ((ListItem)collection[i].Tag).Value;
					if (value is OBDELIXCommandBar)
					{
						tag = (value as OBDELIXCommandBar).CommandBarTag;
					}
					else
					{
						tag = (value as OBDELIXCommandBarControl).ControlTag;
					}
					if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(controlID, tag))
					{
						node = collection[i];
						break;
					}
				}
			}
			if (node == null)
			{
				for (int i = 0; i < collection.Count; i++)
				{
					if (collection[i] != null && collection[i].Nodes != null && collection[i].Nodes.Count > 0)
					{
						node = FindNode(controlID, collection[i].Nodes);
						if (node != null)
							break;
					}
				}
			}
			return node;
		}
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
		internal override void CreateDesigner()
		{
			if (commandbarDesigner == null)
			{
				try
				{
					Type designerType = Type.GetTypeFromProgID((IntPtr.Size == 8) ? 
						"ObdelixNETDesign64.ObdelixContextMenu" : 
						"ObdelixNETDesign.ObdelixContextMenu", false);
					if (designerType != null)
					{
						commandbarDesigner = Activator.CreateInstance(designerType) as IADXContextMenu;
						commandbarDesigner.CreateMenu((int)leftPanel.Handle);
						designerEvents = new DesignerEvents_SinkHelper(this);
						designerEvents.ConnectTo(commandbarDesigner);
						this.leftPanel.Width = 200;
						int diff = this.overArchingTableLayoutPanel.Top - (topPanel.Height + originalTableShift);
						this.overArchingTableLayoutPanel.Top = topPanel.Height + originalTableShift;
						this.overArchingTableLayoutPanel.Height = overArchingTableLayoutPanel.Height + diff;
						this.overArchingTableLayoutPanel.Width = originalTableWidth - leftPanelWidth;
						topPanel.Visible = true;
						leftPanel.Visible = true;
					}
				}
				catch (Exception exc)
				{									
					MessageBox.Show(exc.Message, exc.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
					topPanel.Visible = false;
					leftPanel.Visible = false;
					if (commandbarDesigner != null)
					{
						Marshal.ReleaseComObject(commandbarDesigner);
						commandbarDesigner = null;
					}
				}
			}
		}				
		internal override void DestroyDesigner()
		{
			if (commandbarDesigner != null)
			{
                designerEvents?.Dispose();
                commandbarDesigner.DestroyMenu();
				Marshal.ReleaseComObject(commandbarDesigner);
				commandbarDesigner = null;
			}
		}
		internal override string DesignerID()
		{
			return "ContextMenuControlsDesigner";
		}
		private void ProcessSubNodes(TreeNode parent, ObroVik.MSO.OBDELIXCommandBarPopupControlCollection controls)
		{
			ListItem listItem;
			TreeNode node;
			OBDELIXCommandBarControl control;
			for (int i = 0; i < controls.Count; i++)
			{
				control = controls[i];
				node = new TreeNode();
				listItem = new ListItem(control);
				node.Tag = listItem;
				node.ImageIndex = SetImage(control);
				node.SelectedImageIndex = node.ImageIndex;
				if (control.Caption != string.Empty)
				{
					node.Text = control.Caption;
				}
				else
				{
					node.Text = (control as IComponent).Site.Name;
				}
				parent.Nodes.Add(node);
			
				originalItems.Add(control);

				if (commandbarDesigner != null)
				{
					commandbarDesigner.Items.AddControl(GetControlType(control), (control.Collection.Owner as OBDELIXCommandBarPopup).ControlTag, 
						control.ControlTag, control.Caption);				
					SynchronizeProps(control);
				}

				if (control is OBDELIXCommandBarPopup)
				{
					ProcessSubNodes(node, (control as OBDELIXCommandBarPopup).Controls);
				}
			}
		}
		protected override void OnEditValueChanged() 
		{
			collectionUpdated = false;

			if (originalItems == null)
			{
				originalItems = new ArrayList();
			}
			originalItems.Clear();
			listBox.Nodes.Clear();

			if (EditValue != null)
			{
				ListItem listItem;
				TreeNode viewNode;
				TreeNode parentNode;
				OBDELIXCommandBar commandbar = null;
				OBDELIXCommandBarControl control = null;
				try
				{
					listBox.BeginUpdate();
					if (commandbarDesigner != null)
					{
						commandbarDesigner.Items.BeginUpdate(string.Empty);
					}
		
					this.Text = "OBDELIXContextMenu Controls Collection";

					propertyBrowser.Site = new PropertyGridSite(Context,propertyBrowser);

					parentNode = new TreeNode();
					commandbar = Context.Instance as OBDELIXCommandBar;
					listItem = new ListItem(commandbar);
					parentNode.Tag = listItem;
					parentNode.ImageIndex = SetImage(commandbar);
					parentNode.SelectedImageIndex = parentNode.ImageIndex;
					if (commandbar.CommandBarName != string.Empty)
					{
						parentNode.Text = commandbar.CommandBarName;
					}
					else
					{
						parentNode.Text = (commandbar as IComponent).Site.Name;
					}
					listBox.Nodes.Add(parentNode);

					if (commandbarDesigner != null)
					{
						commandbarDesigner.Items.AddControl(OBDELIXControlType.OBDELIXBar, string.Empty, 
						commandbar.CommandBarTag, string.Empty);
					}

					foreach (object control_loopVariable in Items)
					{
						control = control_loopVariable as OBDELIXCommandBarControl;
						viewNode = new TreeNode();
						listItem = new ListItem(control);
						viewNode.Tag = listItem;
						viewNode.ImageIndex = SetImage(control);
						viewNode.SelectedImageIndex = viewNode.ImageIndex;
						if (control.Caption != string.Empty)
						{
							viewNode.Text = control.Caption;
						}
						else
						{
							viewNode.Text = (control as IComponent).Site.Name;
						}
						parentNode.Nodes.Add(viewNode);

						originalItems.Add(control);

						if (commandbarDesigner != null)
						{
							commandbarDesigner.Items.AddControl(GetControlType(control), 
							commandbar.CommandBarTag, control.ControlTag, control.Caption);				
							SynchronizeProps(control);
						}

						if (control is OBDELIXCommandBarPopup)
						{
							ProcessSubNodes(viewNode, (control as OBDELIXCommandBarPopup).Controls);
						}
					}
				}
				finally
				{
					listBox.EndUpdate();
					if (commandbarDesigner != null)
					{
						commandbarDesigner.Items.EndUpdate(string.Empty);
					}
				}
				listBox.SelectedNode = parentNode;
				listBox.ExpandAll();
				UpdateEnabled();
			}
			AdjustListBoxItemHeight();
		}

		private OBDELIXControlType GetControlType(OBDELIXCommandBarControl control)
		{
			if (control is OBDELIXCommandBarButton)
			{
				return OBDELIXControlType.OBDELIXButton;
			}
			else if (control is OBDELIXCommandBarComboBox)
			{
				return OBDELIXControlType.OBDELIXComboBox;
			}
			else if (control is OBDELIXCommandBarEdit)
			{
				return OBDELIXControlType.OBDELIXTextBox;
			}
			else if (control is OBDELIXCommandBarDropDownList)
			{
				return OBDELIXControlType.OBDELIXList;
			}
			else if (control is OBDELIXCommandBarPopup)
			{
				return OBDELIXControlType.OBDELIXPopup;
			}
			else if (control is OBDELIXCommandBarAdvancedControl)
			{
				return OBDELIXControlType.OBDELIXAdvancedControl;
			}
			else if (control != null)
			{
				return OBDELIXControlType.OBDELIXAdvancedControl;
			}
			return OBDELIXControlType.OBDELIXUnknown;
		}
		private void UpdateProps(OBDELIXCommandBarControl control, string propName, object oldValue, object newValue)
		{
			try
			{
				if (commandbarDesigner != null)
				{
					IPicture picture = null;
					try
					{
						commandbarDesigner.Items.BeginUpdate(control.ControlTag);

						if (CompareOBDELIXStrings(propName, "BeginGroup"))
						{
							commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXBeginGroup, newValue);
						}
						else if (CompareOBDELIXStrings(propName, "Caption"))
						{
							commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXCaption, newValue);
						}
						else if (CompareOBDELIXStrings(propName, "Enabled"))
						{
							commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXEnabled, newValue);
						}
						else if (CompareOBDELIXStrings(propName, "Height"))
						{
							commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXHeight, newValue);
						}
						else if (CompareOBDELIXStrings(propName, "Width"))
						{
							commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXWidth, newValue);
						}
						else if (CompareOBDELIXStrings(propName, "TooltipText"))
						{
							commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXToolTip, newValue);
						}
						else if (CompareOBDELIXStrings(propName, "Visible"))
						{
							commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXVisible, newValue);
						}
						else if (CompareOBDELIXStrings(propName, "Style"))
						{
							if (control is OBDELIXCommandBarButton)
							{
								commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXStyle, 
									TranslateButtonStyle((OBDELIXMsoButtonStyle)newValue));
							}
							else
							{
								commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXStyle, newValue);
							}
						}
						else if (CompareOBDELIXStrings(propName, "State"))
						{
							commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXState, newValue);
						}
						else if (CompareOBDELIXStrings(propName, "Image") || CompareOBDELIXStrings(propName, "ImageTransparentColor"))
						{
							try
							{
								unsafe
								{
									if (control.AsButton.Image > -1)
									{
										ImageList imageList = null;
										if (control.AsButton.ImageList == null)
										{
											IDesignerHost host = Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
											if (host != null)
											{
												PropertyDescriptor pd = TypeDescriptor.GetProperties(host.RootComponent).Find("Images", false);
												if (pd != null)
												{
													imageList = (ImageList)pd.GetValue(host.RootComponent);
												}
											}
										}
										else
										{
											imageList = control.AsButton.ImageList;
										}
										if (imageList != null && imageList.Images.Count > 0 && control.AsButton.Image < imageList.Images.Count)
										{
											Bitmap bitmap = null;
											try
											{
												bitmap = imageList.Images[control.AsButton.Image].Clone() as Bitmap;
												if (bitmap != null)
												{
													if (!control.AsButton.ImageTransparentColor.Equals(
														Color.FromKnownColor(KnownColor.Transparent)))
													{
														bitmap.MakeTransparent(control.AsButton.ImageTransparentColor);
													}
													picture = PictureConverter.ImageToIPicture(bitmap);
												}
											}
											finally
											{
												if (bitmap != null)
												{
													bitmap.Dispose();
												}
											}
										}
									}
									commandbarDesigner.Items.UpdatePicture(control.ControlTag,
										OBDELIXControlPropertyType.OBDELIXPicture, picture);
								}
							}
							finally
							{
								if (picture != null)
								{
									Marshal.ReleaseComObject(picture);
								}
							}
						}
						else if (CompareOBDELIXStrings(propName, "ImageList"))
						{
							IPicture pic = null;
							try
							{
                                unsafe
                                {
                                    if (newValue != null && control.AsButton.Image > -1)
                                    {
                                        ImageList imageList = control.AsButton.ImageList;
                                        if (imageList.Images.Count > 0 && control.AsButton.Image < imageList.Images.Count)
                                        {
                                            Bitmap bitmap = null;
                                            try
                                            {
                                                bitmap = imageList.Images[control.AsButton.Image].Clone() as Bitmap;
                                                if (bitmap != null)
                                                {
                                                    if (!control.AsButton.ImageTransparentColor.Equals(
                                                        Color.FromKnownColor(KnownColor.Transparent)))
                                                    {
                                                        bitmap.MakeTransparent(control.AsButton.ImageTransparentColor);
                                                    }
                                                    pic = PictureConverter.ImageToIPicture(bitmap);
                                                }
                                            }
                                            finally
                                            {
                                                if (bitmap != null)
                                                {
                                                    bitmap.Dispose();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            control.AsButton.Image = -1;
                                        }
                                    }
                                    commandbarDesigner.Items.UpdatePicture(control.ControlTag, OBDELIXControlPropertyType.OBDELIXPicture, pic);
                                }
							}
							finally
							{
								if (pic != null)
								{
									Marshal.ReleaseComObject(pic);
								}
							}
						}
						else if (CompareOBDELIXStrings(propName, "Text"))
						{
							commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXText, newValue);
						}
						else if (CompareOBDELIXStrings(propName, "SelectedItemIndex"))
						{
							commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXListIndex, newValue);
						}
						else if (CompareOBDELIXStrings(propName, "Items"))
						{
							if (control is OBDELIXCommandBarComboBox)
							{
								commandbarDesigner.Items.UpdateProp(control.ControlTag, 
									OBDELIXControlPropertyType.OBDELIXList, control.AsComboBox.Items.ToString());
							}
							else if (control is OBDELIXCommandBarDropDownList)
							{
								commandbarDesigner.Items.UpdateProp(control.ControlTag, 
									OBDELIXControlPropertyType.OBDELIXList, control.AsDropDownList.Items.ToString());
							}
						}
						else if (CompareOBDELIXStrings(propName, "ListIndex"))
						{
							commandbarDesigner.Items.UpdateProp(control.ControlTag, 
								OBDELIXControlPropertyType.OBDELIXListIndex, (int)newValue);
						}
						else if (CompareOBDELIXStrings(propName, "DropDownLines"))
						{
							commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXDropDownLines, newValue);
						}
						else if (CompareOBDELIXStrings(propName, "DropDownWidth"))
						{
							commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXDropDownWidth, newValue);
						}
					}
					finally
					{
						commandbarDesigner.Items.EndUpdate(control.ControlTag);
					}
				}
			}
			catch (Exception exc)
			{									
				MessageBox.Show(exc.Message, exc.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		private InternalButtonStyle TranslateButtonStyle(OBDELIXMsoButtonStyle style)
		{
			switch (style)
			{
				case OBDELIXMsoButtonStyle.obdelixMsoButtonAutomatic:
				{
					return InternalButtonStyle.baButtonAutomatic;
				}
				case OBDELIXMsoButtonStyle.obdelixMsoButtonCaption:
				{
					return InternalButtonStyle.baButtonCaption;
				}
				case OBDELIXMsoButtonStyle.obdelixMsoButtonIcon:
				{
					return InternalButtonStyle.baButtonIcon;
				}
				case OBDELIXMsoButtonStyle.obdelixMsoButtonIconAndCaption:
				{
					return InternalButtonStyle.baButtonIconAndCaption;	
				}
				case OBDELIXMsoButtonStyle.obdelixMsoButtonIconAndCaptionBelow:
				{
					return InternalButtonStyle.baButtonIconAndCaptionBellow;										   
				}
				case OBDELIXMsoButtonStyle.obdelixMsoButtonIconAndWrapCaption:
				{
					return InternalButtonStyle.baButtonIconAndWrapCaption;											
				}
				case OBDELIXMsoButtonStyle.obdelixMsoButtonIconAndWrapCaptionBelow:
				{
					return InternalButtonStyle.baButtonIconAndWrapCaptionBellow;  
				}
				case OBDELIXMsoButtonStyle.obdelixMsoButtonWrapCaption:
				{
					return InternalButtonStyle.baButtonWrapCaption; 												 
				}
			}
			return InternalButtonStyle.baButtonAutomatic;
		}
		private void SynchronizeProps(OBDELIXCommandBarControl control)
		{
			try
			{
				if (commandbarDesigner != null)
				{
					commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXBeginGroup, control.BeginGroup);
					commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXCaption, control.Caption);
					commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXEnabled, control.Enabled);
					if (!(control is OBDELIXCommandBarComboBox))
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXHeight, control.Height);
					commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXToolTip, control.TooltipText);
					commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXVisible, control.Visible);
					commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXWidth, control.Width);
					if (control is OBDELIXCommandBarButton)
					{
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXState, control.AsButton.State);
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXStyle, 
							TranslateButtonStyle(control.AsButton.Style));
                        IPicture picture = null;
						try
						{
                            unsafe
                            {
                                if (control.AsButton.Image > -1)
                                {
                                    ImageList imageList = null;
                                    if (control.AsButton.ImageList == null)
                                    {
                                        IDesignerHost host = Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
                                        if (host != null)
                                        {
                                            PropertyDescriptor pd = TypeDescriptor.GetProperties(host.RootComponent).Find("Images", false);
                                            if (pd != null)
                                            {
                                                imageList = (ImageList)pd.GetValue(host.RootComponent);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        imageList = control.AsButton.ImageList;
                                    }
                                    if (imageList != null && imageList.Images.Count > 0 && control.AsButton.Image < imageList.Images.Count)
                                    {
                                        Bitmap bitmap = null;
                                        try
                                        {
                                            bitmap = imageList.Images[control.AsButton.Image].Clone() as Bitmap;
                                            if (bitmap != null)
                                            {
                                                if (!control.AsButton.ImageTransparentColor.Equals(
                                                    Color.FromKnownColor(KnownColor.Transparent)))
                                                {
                                                    bitmap.MakeTransparent(control.AsButton.ImageTransparentColor);
                                                }
                                                picture = PictureConverter.ImageToIPicture(bitmap);
                                            }
                                        }
                                        finally
                                        {
                                            if (bitmap != null)
                                            {
                                                bitmap.Dispose();
                                            }
                                        }
                                    }
                                }
                                commandbarDesigner.Items.UpdatePicture(control.ControlTag, OBDELIXControlPropertyType.OBDELIXPicture, picture);
                            }
						}
						finally
						{
							if (picture != null)
							{
								Marshal.ReleaseComObject(picture);
							}
						}
					}
					if (control is OBDELIXCommandBarComboBox)
					{
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXList, control.AsComboBox.Items.ToString());
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXText, control.AsComboBox.Text);
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXListIndex, control.AsComboBox.ListIndex);
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXDropDownLines, control.AsComboBox.DropDownLines);
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXDropDownWidth, control.AsComboBox.DropDownWidth);
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXStyle, ((OBDELIXCustomCommandBarComboBox)control.AsComboBox).Style);
					}
					else if (control is OBDELIXCommandBarDropDownList)
					{
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXList, control.AsDropDownList.Items.ToString());
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXText, control.AsDropDownList.Text);
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXListIndex, control.AsDropDownList.ListIndex);
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXDropDownLines, control.AsDropDownList.DropDownLines);
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXDropDownWidth, control.AsDropDownList.DropDownWidth);
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXStyle, ((OBDELIXCustomCommandBarComboBox)control.AsDropDownList).Style);
					}
					else if (control is OBDELIXCommandBarEdit)
					{
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXStyle, ((OBDELIXCustomCommandBarComboBox)control.AsEdit).Style);
						commandbarDesigner.Items.UpdateProp(control.ControlTag, OBDELIXControlPropertyType.OBDELIXText, control.AsEdit.Text);
					}
				}
			}
			catch (Exception exc)
			{									
				MessageBox.Show(exc.Message, exc.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		private int SetImage(object component)
		{
			if (component is OBDELIXCommandBar)
			{
				return 10;
			}
			if (component is OBDELIXCommandBarButton)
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
		protected override bool IsRemoveItemAllowed()
		{
			return this.deleteButton.Enabled;
		}
		protected override void UpdateEnabled()
		{
			bool enable = (listBox.SelectedNode != null) && (CollectionEditable == true);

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
				object value;
				value = ((ListItem)listBox.SelectedNode.Tag).Value;	
				if (value is OBDELIXCommandBar)
				{
					buttonButton.Enabled = CollectionEditable;
					comboButton.Enabled = CollectionEditable;
					dropdownButton.Enabled = CollectionEditable;
					textButton.Enabled = CollectionEditable;
					popupButton.Enabled = CollectionEditable;
					controlButton.Enabled = CollectionEditable;
					advancedButton.Enabled = CollectionEditable;
					buttonMenuItem.Enabled = CollectionEditable;
					comboMenuItem.Enabled = CollectionEditable;					
					dropdownMenuItem.Enabled = CollectionEditable;
					textMenuItem.Enabled = CollectionEditable;
					popupMenuItem.Enabled = CollectionEditable;
					controlMenuItem.Enabled = CollectionEditable;
					advMenuItem.Enabled = CollectionEditable;
					if (allowSelection && commandbarDesigner != null)
					{
						commandbarDesigner.Items.SelectControl((value as OBDELIXCommandBar).CommandBarTag);
					}
				}
				else if (value is OBDELIXCommandBarPopup)
				{
					buttonButton.Enabled = CollectionEditable;
					comboButton.Enabled = CollectionEditable;
					dropdownButton.Enabled = CollectionEditable;
					textButton.Enabled = CollectionEditable;
					popupButton.Enabled = CollectionEditable;
					controlButton.Enabled = CollectionEditable;
					deleteButton.Enabled = CollectionEditable;
					buttonMenuItem.Enabled = CollectionEditable;
					comboMenuItem.Enabled = CollectionEditable;					
					dropdownMenuItem.Enabled = CollectionEditable;
					textMenuItem.Enabled = CollectionEditable;
					popupMenuItem.Enabled = CollectionEditable;
					controlMenuItem.Enabled = CollectionEditable;
					if (allowSelection && commandbarDesigner != null)
					{
						commandbarDesigner.Items.SelectControl((value as OBDELIXCommandBarPopup).ControlTag);
					}
				}				
				else
				{
					deleteButton.Enabled = CollectionEditable;
					deleteMenuItem.Enabled = CollectionEditable;
					if (allowSelection && commandbarDesigner != null)
					{
						commandbarDesigner.Items.SelectControl((value as OBDELIXCommandBarControl).ControlTag);
					}
				}
			}
			base.UpdateEnabled ();
		}
		private void OBDELIXTreeViewEditorForm_Load(object sender, System.EventArgs e)
		{
			this.listBox.ImageList = imageList1;
			this.listBox.ContextMenu = contextMenu;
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
			styleMenu_Click(styleContextMenu.MenuItems[currentStyle - 1], EventArgs.Empty);
		}
		private void menuItem_Click(object sender, System.EventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			ToolBarButton button = topToolBar.Buttons[menuItem.Index];
			if (button.Tag is string) 
			{
				if (CompareOBDELIXStrings((string)button.Tag,"remove"))
				{
					RemoveButtonClick(button,System.EventArgs.Empty);
					return;
				}
				else if (CompareOBDELIXStrings((string)button.Tag,"up"))
				{
					UpButtonClick(upButton,System.EventArgs.Empty);
					return;
				}
				else if (CompareOBDELIXStrings((string)button.Tag,"down"))
				{
					DownButtonClick(downButton,System.EventArgs.Empty);
					return;
				}
			}
			else if (button.Tag is Type) 
			{
				CreateAndAddInstance(button.Tag as Type);
			}
		}

		private void menuItem_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			MenuHelper helper = new MenuHelper (menuItem, e.Graphics, imageList1);
			bool isReadOnly = ((e.State & DrawItemState.Selected) > 0);
			helper.DrawBackground (e.Bounds, isReadOnly);
			if (helper.IsSeperator() == true)
			{
				helper.DrawSeperator (e.Bounds);
			} 
			else 
			{
				int imageIndex = -1;
				if (menuItem.Index < topToolBar.Buttons.Count)
				{
					imageIndex = topToolBar.Buttons[menuItem.Index].ImageIndex;
				}
				helper.DrawMenu (e.Bounds, isReadOnly, imageIndex);
			}
		}

		private void menuItem_MeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
		{
			MenuHelper helper = new MenuHelper ((MenuItem)sender, e.Graphics, imageList1);
			e.ItemHeight = helper.CalcHeight ();
			e.ItemWidth = helper.CalcWidth ();
		}



		protected override void RemoveButtonClick(object sender, System.EventArgs e)
		{
			TreeNode parentNode = null;
			TreeNode nextNode = null;
			TreeNode prevNode = null;
			if (listBox.SelectedNode != null)
			{
				object removed = null;
				ListItem listItem = (ListItem)listBox.SelectedNode.Tag;
				if (MessageBox.Show("Would you like to delete the '" + 
					GetDisplayShortText(listItem) + "' control?", 
					"Toolbox Studio .NET", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				{
					return;
				}
				dirty = true;
				parentNode = listBox.SelectedNode.Parent;
				if (parentNode != null)
				{
					removed = ((ListItem)parentNode.Tag).Value;
				}
				prevNode = listBox.SelectedNode.PrevNode;
				nextNode = listBox.SelectedNode.NextVisibleNode;
				try 
				{
					listBox.BeginUpdate();
					if (createdItems != null && createdItems.Contains(listItem.Value))
					{
						DestroyInstance(listItem.Value);
						createdItems.Remove(listItem.Value);
						listBox.SelectedNode.Remove();
						listBox.SelectedNode = null;
					}
					else
					{
						try
						{
							if (!CanRemoveInstance(listItem.Value))
							{
								throw new Exception("The collection editor can't remove the '" +
									GetDisplayText(listItem)+"' item.");
							}
							DestroyInstance(listItem.Value);
							if (removed is OBDELIXCommandBarPopup)
							{
								ObroVik.MSO.OBDELIXCommandBarPopupControlCollection controls = (removed as OBDELIXCommandBarPopup).Controls;
								TypeDescriptor.GetProperties(removed)["Controls"].SetValue(removed,controls.Copy());
								controls.Clear();
								controls.Dispose();
							}
							listBox.SelectedNode.Remove();
							listBox.SelectedNode = null;
							object[] elements = new object[listBox.Nodes[0].Nodes.Count];
							for (int i = 0; i < elements.Length; i++)
							{
								elements[i] = ((ListItem)listBox.Nodes[0].Nodes[i].Tag).Value;
							}
							Items = elements;
						}
						catch (Exception exc)
						{
							DisplayError(exc);
						}
					}
					if (commandbarDesigner != null)
					{
						commandbarDesigner.Items.BeginUpdate(string.Empty);
				
						OBDELIXCommandBarControl control = listItem.Value as OBDELIXCommandBarControl;
						commandbarDesigner.Items.DeleteControl(control.ControlTag);

						commandbarDesigner.Items.EndUpdate(string.Empty);
					}
				}
				finally
				{	
					listBox.EndUpdate();
				}

			}
			if (prevNode != null)
			{
				listBox.SelectedNode = prevNode;
			}
			else if (parentNode != null)
			{
				listBox.SelectedNode = parentNode;
			}
			else if (nextNode != null)
			{
				listBox.SelectedNode = nextNode;
			}

			base.RemoveButtonClick(sender, e);
		}

		protected override void UpButtonClick(object sender, System.EventArgs e)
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
			if (parentCollection != null)
			{
				if (listBox.SelectedNode.PrevNode != null)
				{
					TreeNode node = listBox.SelectedNode.PrevNode;
					ListItem item = (ListItem)node.Tag;
					int pos = parentCollection.IndexOf(item.Value);
					if (pos > -1)
					{
						object element = null;
						dirty = true;
						bool selected = listBox.SelectedNode.IsExpanded;
						TreeNode newNode = listBox.SelectedNode.Clone() as TreeNode;
						element = ((ListItem)newNode.Tag).Value;
						listBox.SelectedNode.Remove();
						listBox.SelectedNode = null;
						parentCollection.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, parentCollection, new object[] {element});
						parentNode.Nodes.Insert(node.Index,newNode);
						parentCollection.Insert(pos,element);
						if (commandbarDesigner != null)
						{
							OBDELIXCommandBarControl control = element as OBDELIXCommandBarControl;
							if (control.Collection.Owner is OBDELIXCommandBar)
							{
								OBDELIXCommandBar parent = control.Collection.Owner as OBDELIXCommandBar;
								commandbarDesigner.Items.BeginUpdate(parent.CommandBarTag);
								commandbarDesigner.Items.SetParent(parent.CommandBarTag, control.ControlTag, pos);
								commandbarDesigner.Items.EndUpdate(parent.CommandBarTag);
							}
							else if (control.Collection.Owner is OBDELIXCommandBarPopup)
							{
								OBDELIXCommandBarPopup parent = control.Collection.Owner as OBDELIXCommandBarPopup;
								commandbarDesigner.Items.BeginUpdate(parent.ControlTag);
								commandbarDesigner.Items.SetParent(parent.ControlTag, control.ControlTag, pos);
								commandbarDesigner.Items.EndUpdate(parent.ControlTag);
							}
						}
						if (!Context.Instance.Equals(parentItem.Value))
						{
							if (parentItem.Value is OBDELIXCommandBar)
							{
								TypeDescriptor.GetProperties(parentItem.Value)["Controls"].SetValue(parentItem.Value,
									(parentCollection as OBDELIXCommandBarControlCollection).Copy());
								parentCollection.Clear();
								(parentCollection as OBDELIXCommandBarControlCollection).Dispose();
							}
							else if (parentItem.Value is OBDELIXCommandBarPopup)
							{
								TypeDescriptor.GetProperties(parentItem.Value)["Controls"].SetValue(parentItem.Value,
									(parentCollection as OBDELIXCommandBarPopupControlCollection).Copy());
								parentCollection.Clear();
								(parentCollection as OBDELIXCommandBarPopupControlCollection).Dispose();
							}
						}
						listBox.SelectedNode = newNode;
						if (selected)
						{
							listBox.SelectedNode.ExpandAll();
						}
					}
				}
			}
			base.UpButtonClick(sender, e);
		}

		protected override void DownButtonClick(object sender, System.EventArgs e)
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
			if (parentCollection != null)
			{
				if (listBox.SelectedNode.NextNode != null)
				{
					TreeNode node = listBox.SelectedNode;
					ListItem item = (ListItem)node.Tag;
					int pos = parentCollection.IndexOf(item.Value);
					if (pos > -1)
					{
						object element = null;
						dirty = true;
						bool selected = listBox.SelectedNode.NextNode.IsExpanded;
						TreeNode newNode = listBox.SelectedNode.NextNode.Clone() as TreeNode;
						element = ((ListItem)newNode.Tag).Value;
						listBox.SelectedNode.NextNode.Remove();
						listBox.SelectedNode = null;
						parentCollection.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, parentCollection, new object[] {element});
						parentNode.Nodes.Insert(node.Index,newNode);
						parentCollection.Insert(pos,element);
						if (commandbarDesigner != null)
						{
							OBDELIXCommandBarControl control = element as OBDELIXCommandBarControl;
							if (control.Collection.Owner is OBDELIXCommandBar)
							{
								OBDELIXCommandBar parent = control.Collection.Owner as OBDELIXCommandBar;
								commandbarDesigner.Items.BeginUpdate(parent.CommandBarTag);
								commandbarDesigner.Items.SetParent(parent.CommandBarTag, control.ControlTag, pos);
								commandbarDesigner.Items.EndUpdate(parent.CommandBarTag);
							}
							else if (control.Collection.Owner is OBDELIXCommandBarPopup)
							{
								OBDELIXCommandBarPopup parent = control.Collection.Owner as OBDELIXCommandBarPopup;
								commandbarDesigner.Items.BeginUpdate(parent.ControlTag);
								commandbarDesigner.Items.SetParent(parent.ControlTag, control.ControlTag, pos);
								commandbarDesigner.Items.EndUpdate(parent.ControlTag);
							}
						}
						if (!Context.Instance.Equals(parentItem.Value))
						{
							if (parentItem.Value is OBDELIXCommandBar)
							{
								TypeDescriptor.GetProperties(parentItem.Value)["Controls"].SetValue(parentItem.Value,
									(parentCollection as OBDELIXCommandBarControlCollection).Copy());
								parentCollection.Clear();
								(parentCollection as OBDELIXCommandBarControlCollection).Dispose();
							}
							else if (parentItem.Value is OBDELIXCommandBarPopup)
							{
								TypeDescriptor.GetProperties(parentItem.Value)["Controls"].SetValue(parentItem.Value,
									(parentCollection as OBDELIXCommandBarPopupControlCollection).Copy());
								parentCollection.Clear();
								(parentCollection as OBDELIXCommandBarPopupControlCollection).Dispose();
							}
						}
						listBox.SelectedNode = node;
						if (selected)
						{
							newNode.ExpandAll();
						}
					}
				}
			}

			base.DownButtonClick(sender, e);
		}

		protected override void LeftButtonClick(object sender, System.EventArgs e)
		{
			if (listBox.SelectedNode != null)
			{
				TreeNode selected = listBox.SelectedNode;
				object element = ((ListItem)selected.Tag).Value;
			
				if (!(element is OBDELIXCommandBar) && !(element is OBDELIXCommandBarAdvancedControl))
				{
					TreeNode parent = null;
					TreeNode pparent = selected.Parent;
					if (pparent != null)
					{
						parent = pparent.Parent;
					}
					if (pparent != null && parent != null)
					{
						dirty = true;
						object pvalue = ((ListItem)pparent.Tag).Value;
						object value = ((ListItem)parent.Tag).Value;
						int pos = pparent.Index + 1;

						if (value is OBDELIXCommandBar || value is OBDELIXCommandBarPopup)
						{
							IList col = null;
							if (pvalue is OBDELIXCommandBar)
							{
								col = (pvalue as OBDELIXCommandBar).Controls;
							}
							else if (pvalue is OBDELIXCommandBarPopup)
							{
								col = (pvalue as OBDELIXCommandBarPopup).Controls;
							}
							pparent.Nodes.Remove(selected);
							col.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, col, new object[] {element});
							if (pvalue is OBDELIXCommandBarPopup)
							{
								TypeDescriptor.GetProperties(pvalue)["Controls"].SetValue(pvalue,
									col.GetType().InvokeMember("Copy", BindingFlags.Instance | BindingFlags.NonPublic | 
									BindingFlags.Public | BindingFlags.InvokeMethod, null, col, null));
								col.Clear();
								col.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, col, null);
								col = (pvalue as OBDELIXCommandBarPopup).Controls;
							}
							if (value is OBDELIXCommandBar)
							{
								OBDELIXCommandBarControlCollection controls = (value as OBDELIXCommandBar).Controls;
								parent.Nodes.Insert(pos,selected);
								controls.Insert(pos,element);
								if (commandbarDesigner != null)
								{
									commandbarDesigner.Items.BeginUpdate((value as OBDELIXCommandBar).CommandBarTag);
									commandbarDesigner.Items.SetParent((value as OBDELIXCommandBar).CommandBarTag, 
										(element as OBDELIXCommandBarControl).ControlTag, controls.IndexOf((element as OBDELIXCommandBarControl)));
									commandbarDesigner.Items.EndUpdate((value as OBDELIXCommandBar).CommandBarTag);
								}
								listBox.SelectedNode = selected;
								
								return;
							}
							else if (value is OBDELIXCommandBarPopup)
							{
								OBDELIXCommandBarPopupControlCollection controls = (value as OBDELIXCommandBarPopup).Controls;
								parent.Nodes.Insert(pos,selected);
								controls.Insert(pos,element);
								if (commandbarDesigner != null)
								{
									commandbarDesigner.Items.BeginUpdate((value as OBDELIXCommandBarPopup).ControlTag);
									commandbarDesigner.Items.SetParent((value as OBDELIXCommandBarPopup).ControlTag, 
										(element as OBDELIXCommandBarControl).ControlTag, controls.IndexOf((element as OBDELIXCommandBarControl)));
									commandbarDesigner.Items.EndUpdate((value as OBDELIXCommandBarPopup).ControlTag);
								}
								TypeDescriptor.GetProperties(value)["Controls"].SetValue(value,controls.Copy());
								controls.Clear();
								controls.Dispose();
								listBox.SelectedNode = selected;						
							}
						}
					}
				}
			}
		}

		protected override void RightButtonClick(object sender, System.EventArgs e)
		{
			if (listBox.SelectedNode != null)
			{
				TreeNode selected = listBox.SelectedNode;
				object element = ((ListItem)selected.Tag).Value;

				if (!(element is OBDELIXCommandBar) && !(element is OBDELIXCommandBarAdvancedControl))
				{
					TreeNode parent = null;
					TreeNode pparent = selected.Parent;
					if (pparent != null)
					{
						parent = selected.PrevNode;
					}
					if (pparent != null && parent != null)
					{
						object pvalue = ((ListItem)pparent.Tag).Value;
						object value = ((ListItem)parent.Tag).Value;

						if (value is OBDELIXCommandBar || value is OBDELIXCommandBarPopup)
						{
							dirty = true;
							IList col = null;
							if (pvalue is OBDELIXCommandBar)
							{
								col = (pvalue as OBDELIXCommandBar).Controls;
							}
							else if (pvalue is OBDELIXCommandBarPopup)
							{
								col = (pvalue as OBDELIXCommandBarPopup).Controls;
							}
							pparent.Nodes.Remove(selected);
							col.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, col, new object[] {element});
							if (pvalue is OBDELIXCommandBarPopup)
							{
								TypeDescriptor.GetProperties(pvalue)["Controls"].SetValue(pvalue,col.GetType().InvokeMember("Copy", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.InvokeMethod, null, col, null));
								col.Clear();
								col.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, col, null);
								col = (pvalue as OBDELIXCommandBarPopup).Controls;
							}
							if (value is OBDELIXCommandBar)
							{
								OBDELIXCommandBarControlCollection controls = (value as OBDELIXCommandBar).Controls;
								int pos = controls.Count;
								parent.Nodes.Insert(pos,selected);
								controls.Insert(pos,element);
								if (commandbarDesigner != null)
								{
									commandbarDesigner.Items.BeginUpdate((value as OBDELIXCommandBar).CommandBarTag);
									commandbarDesigner.Items.SetParent((value as OBDELIXCommandBar).CommandBarTag, 
										(element as OBDELIXCommandBarControl).ControlTag, controls.IndexOf((element as OBDELIXCommandBarControl)));
									commandbarDesigner.Items.EndUpdate((value as OBDELIXCommandBar).CommandBarTag);
								}
								listBox.SelectedNode = selected;
								
								return;
							}
							else if (value is OBDELIXCommandBarPopup)
							{
								OBDELIXCommandBarPopupControlCollection controls = (value as OBDELIXCommandBarPopup).Controls;
								int pos = controls.Count;
								parent.Nodes.Insert(pos,selected);
								controls.Insert(pos,element);
								if (commandbarDesigner != null)
								{
									commandbarDesigner.Items.BeginUpdate((value as OBDELIXCommandBarPopup).ControlTag);
									commandbarDesigner.Items.SetParent((value as OBDELIXCommandBarPopup).ControlTag, 
										(element as OBDELIXCommandBarControl).ControlTag, controls.IndexOf((element as OBDELIXCommandBarControl)));
									commandbarDesigner.Items.EndUpdate((value as OBDELIXCommandBarPopup).ControlTag);
								}
								TypeDescriptor.GetProperties(value)["Controls"].SetValue(value,controls.Copy());
								controls.Clear();
								controls.Dispose();
								listBox.SelectedNode = selected;						
							}
						}
					}
				}
			}
		}

		protected override void ComponentChanged(System.ComponentModel.Design.ComponentChangedEventArgs e)
		{
			if (!dirty)
			{				
				foreach (Object comp_loopVariable in originalItems)
				{
					if (comp_loopVariable == e.Component)
					{
						dirty = true;
						break;
					}
				}
			}
			if (e.Component is OBDELIXCommandBar)
			{
				if (CompareOBDELIXStrings(e.Member.Name, "CommandBarName") || CompareOBDELIXStrings(e.Member.Name, "Name"))
				{
					if (listBox.SelectedNode != null)
					{
						OBDELIXCommandBar popup = ((ListItem)listBox.SelectedNode.Tag).Value as OBDELIXCommandBar;
						if (popup.CommandBarName != string.Empty)
						{
							listBox.SelectedNode.Text = popup.CommandBarName;
						}
						else
						{
							listBox.SelectedNode.Text = (popup as IComponent).Site.Name;
						}
					}
				}
			}
			if (e.Component is OBDELIXCommandBarControl)
			{
				if (CompareOBDELIXStrings(e.Member.Name, "Caption") || CompareOBDELIXStrings(e.Member.Name, "Name"))
				{
					if (listBox.SelectedNode != null)
					{
						OBDELIXCommandBarControl control = ((ListItem)listBox.SelectedNode.Tag).Value as OBDELIXCommandBarControl;
						if (control.Caption != string.Empty)
						{
							listBox.SelectedNode.Text = control.Caption;
						}
						else
						{
							listBox.SelectedNode.Text = (control as IComponent).Site.Name;
						}
					}
					UpdateProps(e.Component as OBDELIXCommandBarControl, e.Member.Name, e.OldValue, e.NewValue);
				}
				else
				{
					UpdateProps(e.Component as OBDELIXCommandBarControl, e.Member.Name, e.OldValue, e.NewValue);
				}
			}
		}
		private TreeNode AddInstance(TreeNodeCollection nodes, OBDELIXCommandBarControl control, string parentTag)
		{
			ListItem listItem = new ListItem(control);
			TreeNode viewNode = new TreeNode();
			viewNode.Tag = listItem;
			viewNode.ImageIndex = SetImage(control);
			viewNode.SelectedImageIndex = viewNode.ImageIndex;
			string text = control.Caption;
			if (text != string.Empty)
			{
				viewNode.Text = text;
			}
			else
			{
				viewNode.Text = (control as IComponent).Site.Name;
			}
			nodes.Add(viewNode);

			if (commandbarDesigner != null)
			{
				commandbarDesigner.Items.AddControl(GetControlType(control), parentTag, 
					control.ControlTag, control.Caption);	
				
				SynchronizeProps(control);
			}
			return viewNode;
		}

		private void CreateAndAddInstance(System.Type type)
		{
			IList collection = null;
			object parent = null;
			object selectedValue = null;
			OBDELIXCommandBarControl instance = null;

			TreeNode parentNode = null;
			TreeNode viewNode = null;
			try
			{
				if (listBox.SelectedNode != null)
				{
					parentNode = listBox.SelectedNode.Parent;
					if (parentNode != null)
					{
						parent = ((ListItem)parentNode.Tag).Value;
					}
					selectedValue = ((ListItem)listBox.SelectedNode.Tag).Value;
				}
				if (selectedValue != null)
				{
					instance = CreateInstance(type) as OBDELIXCommandBarControl;
					if (instance != null)
					{
						dirty = true;
						if (createdItems == null)
						{
							createdItems = new ArrayList();
						}
						string tag = string.Empty; 
						if (selectedValue is OBDELIXCommandBar)
						{
							collection = (selectedValue as OBDELIXCommandBar).Controls;
							tag = (selectedValue as OBDELIXCommandBar).CommandBarTag;
						}
						else if (selectedValue is OBDELIXCommandBarPopup)
						{
							collection = (selectedValue as OBDELIXCommandBarPopup).Controls;
							tag = (selectedValue as OBDELIXCommandBarPopup).ControlTag;
						}
						if (collection != null)
						{
							collection.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, collection, new object[] {instance});
							if (parent != null)
							{
								TypeDescriptor.GetProperties(selectedValue)["Controls"].SetValue(selectedValue,collection.GetType().InvokeMember("Copy", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.InvokeMethod, null, collection, null));
								collection.Clear();
								collection.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, collection, null);
							}

							try
							{
								listBox.BeginUpdate();
								if (commandbarDesigner != null)
								{
									commandbarDesigner.Items.BeginUpdate(tag);
								}
								viewNode = AddInstance(listBox.SelectedNode.Nodes, instance, tag);
								if (Context.Instance.Equals(selectedValue))
								{
									createdItems.Add(instance);
								}
							}
							finally
							{
								listBox.EndUpdate();
								if (commandbarDesigner != null)
								{
									commandbarDesigner.Items.EndUpdate(tag);
								}
							}
						}
						viewNode.Parent.Expand();
						listBox.SelectedNode = (TreeNode)viewNode.Parent;
						listBox.Invalidate();
						object[] elements = new object[listBox.Nodes[0].Nodes.Count];
						for (int i = 0; i < elements.Length; i++)
						{
							elements[i] = ((ListItem)listBox.Nodes[0].Nodes[i].Tag).Value;
						}
						Items = elements;
						UpdateEnabled();
					}
				}
			}
			catch(Exception exc)
			{
				DisplayError(exc);
			}
		}
		protected override ImageList GetImages()
		{
			return imageList1;
		}

		protected override void DragOverCondition(TreeNode dropNode, DragEventArgs e)
		{
			object value = ((ListItem)dragNode.Tag).Value;
			if (!(value is OBDELIXCommandBar))
			{
				object dropValue = ((ListItem)dropNode.Tag).Value;
				if (value is OBDELIXCommandBarAdvancedControl)
				{
					if (!(dropValue is OBDELIXCommandBarPopup))
					{
						if (dropValue is OBDELIXCommandBar || !((dropValue as OBDELIXCommandBarControl).Collection.Owner is OBDELIXCommandBarPopup))
						{
							e.Effect = DragDropEffects.Move;
							return;
						}
					}
				}
				else
				{
					e.Effect = DragDropEffects.Move;
				}
			}
		}
				
		protected override void DragDropCondition(TreeNode dropNode, DragEventArgs e)
		{
			dirty = true;
			object value = ((ListItem)dragNode.Tag).Value;

			TreeNode parentNode = dragNode.Parent;
			object parent = ((ListItem)parentNode.Tag).Value;
			IList col = null;
			if (parent is OBDELIXCommandBar)
			{
				col = (parent as OBDELIXCommandBar).Controls;
			}
			else if (parent is OBDELIXCommandBarPopup)
			{
				col = (parent as OBDELIXCommandBarPopup).Controls;
			}
			parentNode.Nodes.Remove(dragNode);
			col.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, col, new object[] {value});
			if (parent is OBDELIXCommandBarPopup)
			{
				TypeDescriptor.GetProperties(parent)["Controls"].SetValue(parent,col.GetType().InvokeMember("Copy", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.InvokeMethod, null, col, null));
				col.Clear();
				col.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, col, null);
				col = (parent as OBDELIXCommandBarPopup).Controls;
			}

			object dropValue = ((ListItem)dropNode.Tag).Value;
			if (dropValue is OBDELIXCommandBar)
			{
				OBDELIXCommandBarControlCollection controls = (dropValue as OBDELIXCommandBar).Controls;
				dropNode.Nodes.Add(dragNode);
				controls.Add(value as OBDELIXCommandBarControl);
				if (commandbarDesigner != null)
				{
					commandbarDesigner.Items.BeginUpdate((dropValue as OBDELIXCommandBar).CommandBarTag);
					commandbarDesigner.Items.SetParent((dropValue as OBDELIXCommandBar).CommandBarTag, 
						(value as OBDELIXCommandBarControl).ControlTag, controls.IndexOf((value as OBDELIXCommandBarControl)));
					commandbarDesigner.Items.EndUpdate((dropValue as OBDELIXCommandBar).CommandBarTag);
				}
			}
			else if (dropValue is OBDELIXCommandBarPopup)
			{
				if (value is OBDELIXCommandBarPopup)
				{
					TreeNode grandParentNode = dropNode.Parent;
					object grandParent = ((ListItem)grandParentNode.Tag).Value;
					int pos = -1;
					string grandParentTag = string.Empty; 
					IList grandParentCollection = null;
					if (grandParent is OBDELIXCommandBar)
					{
						grandParentTag = (grandParent as OBDELIXCommandBar).CommandBarTag;
						grandParentCollection = (grandParent as OBDELIXCommandBar).Controls;						
						pos = (grandParentCollection as OBDELIXCommandBarControlCollection).IndexOf(dropValue as OBDELIXCommandBarControl);
					}
					else if (grandParent is OBDELIXCommandBarPopup)
					{
						grandParentTag = (grandParent as OBDELIXCommandBarPopup).ControlTag;
						grandParentCollection = (grandParent as OBDELIXCommandBarPopup).Controls;
						pos = (grandParentCollection as OBDELIXCommandBarPopupControlCollection).IndexOf(dropValue as OBDELIXCommandBarControl);
					}
					if (pos > -1)
					{
						grandParentNode.Nodes.Insert(dropNode.Index, dragNode);
						grandParentCollection.Insert(pos, value);
						if (commandbarDesigner != null)
						{
							commandbarDesigner.Items.BeginUpdate(grandParentTag);
							commandbarDesigner.Items.SetParent(grandParentTag, (value as OBDELIXCommandBarControl).ControlTag, pos);
							commandbarDesigner.Items.EndUpdate(grandParentTag);
						}
					}
					if (!grandParent.Equals(Context.Instance))
					{
						TypeDescriptor.GetProperties(grandParent)["Controls"].SetValue(grandParent,grandParentCollection.GetType().InvokeMember("Copy", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.InvokeMethod, null, grandParentCollection, null));
						grandParentCollection.Clear();
						grandParentCollection.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, grandParentCollection, null);
					}
				}
				else
				{
					OBDELIXCommandBarPopupControlCollection controls = (dropValue as OBDELIXCommandBarPopup).Controls;
					dropNode.Nodes.Add(dragNode);
					controls.Add(value as OBDELIXCommandBarControl);
					if (commandbarDesigner != null)
					{
						commandbarDesigner.Items.BeginUpdate((dropValue as OBDELIXCommandBarPopup).ControlTag);
						commandbarDesigner.Items.SetParent((dropValue as OBDELIXCommandBarPopup).ControlTag, 
							(value as OBDELIXCommandBarControl).ControlTag, controls.IndexOf((value as OBDELIXCommandBarControl)));
						commandbarDesigner.Items.EndUpdate((dropValue as OBDELIXCommandBarPopup).ControlTag);
					}
					TypeDescriptor.GetProperties(dropValue)["Controls"].SetValue(dropValue,controls.Copy());
					controls.Clear();
					controls.Dispose();
				}
			}
			else
			{
				TreeNode grandParentNode = dropNode.Parent;
				object grandParent = ((ListItem)grandParentNode.Tag).Value;
				int pos = -1;
				string grandParentTag = string.Empty; 
				IList grandParentCollection = null;
				if (grandParent is OBDELIXCommandBar)
				{
					grandParentTag = (grandParent as OBDELIXCommandBar).CommandBarTag;
					grandParentCollection = (grandParent as OBDELIXCommandBar).Controls;						
					pos = (grandParentCollection as OBDELIXCommandBarControlCollection).IndexOf(dropValue as OBDELIXCommandBarControl);
				}
				else if (grandParent is OBDELIXCommandBarPopup)
				{
					grandParentTag = (grandParent as OBDELIXCommandBarPopup).ControlTag;
					grandParentCollection = (grandParent as OBDELIXCommandBarPopup).Controls;
					pos = (grandParentCollection as OBDELIXCommandBarPopupControlCollection).IndexOf(dropValue as OBDELIXCommandBarControl);
				}
				if (pos > -1)
				{
					grandParentNode.Nodes.Insert(dropNode.Index, dragNode);
					grandParentCollection.Insert(pos, value);
					if (commandbarDesigner != null)
					{
						commandbarDesigner.Items.BeginUpdate(grandParentTag);
						commandbarDesigner.Items.SetParent(grandParentTag, (value as OBDELIXCommandBarControl).ControlTag, pos);
						commandbarDesigner.Items.EndUpdate(grandParentTag);
					}
					if (!grandParent.Equals(Context.Instance))
					{
						TypeDescriptor.GetProperties(grandParent)["Controls"].SetValue(grandParent,grandParentCollection.GetType().InvokeMember("Copy", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.InvokeMethod, null, grandParentCollection, null));
						grandParentCollection.Clear();
						grandParentCollection.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, grandParentCollection, null);
					}
				}
			}
		}

		private void topToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button.Tag is string) 
			{
				if (CompareOBDELIXStrings((string)e.Button.Tag,"remove"))
				{
					RemoveButtonClick(e.Button,System.EventArgs.Empty);
					return;
				}
				else if (CompareOBDELIXStrings((string)e.Button.Tag,"style"))
				{
					currentStyle ++;
					if (currentStyle > 3)
						currentStyle = 1;
					styleMenu_Click(styleContextMenu.MenuItems[currentStyle - 1], System.EventArgs.Empty);
					return;
				} 
			}
			else if (e.Button.Tag is Type) 
			{
				CreateAndAddInstance(e.Button.Tag as Type);
			}
		}

		private void timerSize_Tick(object sender, System.EventArgs e)
		{
			timerSize.Enabled = false;
		}

		private void styleMenu_Click(object sender, System.EventArgs e)
		{
			for (int i = 0; i < styleContextMenu.MenuItems.Count; i++)
			{
				styleContextMenu.MenuItems[i].Checked = false;
			}
			MenuItem menuItem = sender as MenuItem;
			menuItem.Checked = true;
			if (commandbarDesigner != null)
			switch (menuItem.Index)
			{
				case 0:
				{
					commandbarDesigner.Items.UpdateProp(string.Empty, OBDELIXControlPropertyType.OBDELIXStyle, 4);
					break;
				}
				case 1:
				{
					commandbarDesigner.Items.UpdateProp(string.Empty, OBDELIXControlPropertyType.OBDELIXStyle, 2);
					break;
				}
				case 2:
				{
					commandbarDesigner.Items.UpdateProp(string.Empty, OBDELIXControlPropertyType.OBDELIXStyle, 1);
					break;
				}
			}
			currentStyle = menuItem.Index + 1;
		}
	}
}
