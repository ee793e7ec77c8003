/*
 * Provides a tree-based collection editor form with one function category as the root node, its
 * function descriptors as child nodes and each function's parameter descriptors as grandchild
 * nodes. OnEditValueChanged builds the tree, and each node's Tag holds a ListItem that wraps its
 * component. Tool strip buttons and context-menu items get string or Type tags in the Load
 * handler, and clicks dispatch on those tags to remove, move, expand, collapse or create
 * descriptors. Edits below the root often replace the owning collection property with a copy
 * through TypeDescriptor, then clear and dispose the old collection, and finally rebuild Items
 * from the root's child nodes. The dirty flag, createdItems and originalItems record whether
 * anything changed and which instances were created during this edit.
 */
namespace ObroVik.Design
{
  using System;
  using System.ComponentModel;
  using System.ComponentModel.Design;
  using System.Collections;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  using ObroVik.MSO;
  using ObroVik.Projects.Common;

  /// <summary>
  /// OBDELIX Excel category Collection Editor Form.
  /// <para>
  /// For internal use only.
  /// </para>
  /// </summary>
  [ComVisible(false)]
  public class OBDELIXExcelCategoryEditorForm : OBDELIXCustomTreeViewCollectionEditor.OBDELIXCustomCollectionForm
  {
    /// <summary>
    /// Item positions in this strip matter: UpdateEnabled and IsRemoveItemAllowed address buttons
    /// by index (0 add function, 1 add parameter, 3 delete), and menuItem_DrawItem pairs each
    /// context-menu index with the strip item at the same index to find its icon.
    /// </summary>
    private ToolStrip controlToolStrip;
    private ToolStripButton addFunctionButton;
    private ToolStripButton addParameterButton;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripButton deleteItemButton;
    /// <summary>
    /// Shared by the tree view, the tool strip and the owner-drawn menu; SetImage and the Load
    /// handler both depend on its image order.
    /// </summary>
    private ImageList imageList1;
    /// <summary>
    /// Its items follow the same positional layout as controlToolStrip (0 add function, 1 add
    /// parameter, 3 delete, 5 up, 6 down, 8 expand, 9 collapse), so that UpdateEnabled and
    /// menuItem_DrawItem can address both by the same index.
    /// </summary>
    private ContextMenu contextMenu;
    private MenuItem addFuncMenuItem;
    private MenuItem addParamMenuItem;
    private MenuItem deleteMenuItem;
    private MenuItem upMenuItem;
    private MenuItem downMenuItem;
    private MenuItem menuItem1;
    private MenuItem menuItem2;
    private MenuItem menuItem3;
    private MenuItem expandAllMenuItem;
    private MenuItem collapseAllMenuItem;
    private ToolStripButton moveUpButton;
    private ToolStripButton moveDownButton;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripButton expandAllButton;
    private ToolStripButton collapseAllButton;
    private IContainer components;

    #region Constructors

    /// <summary>
    ///  Creates a new instance of OBDELIXExcelCategoryEditorForm form.
    /// </summary>
    /// <remarks>For internal use only..</remarks>
    public OBDELIXExcelCategoryEditorForm()
    {
      this.InitializeComponent();
    }

    /// <summary>
    ///  Creates a new instance of OBDELIXExcelCategoryEditorForm form.
    /// </summary>
    /// <param name="editor">The collection editor.</param>
    /// <remarks>For internal use only.</remarks>
    public OBDELIXExcelCategoryEditorForm(OBDELIXCustomTreeViewCollectionEditor editor)
      : base(editor)
    {
      this.InitializeComponent();
      // Moves the layout panel up and makes it taller by the same amount, so its bottom edge stays
      // put; for example, with a 25-pixel top panel the difference is 75, so Top drops by 75 and
      // Height grows by 75.
      this.overArchingTableLayoutPanel.Top -= 100 - this.topPanel.Height;
      this.overArchingTableLayoutPanel.Height += 100 - this.topPanel.Height;
    }
    #endregion

    /// <summary>
    ///  Cleans up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    #region Designer generated code
    /// <summary>
    /// Each command menu item is owner-drawn and shares the same Click, DrawItem and MeasureItem
    /// handlers, and most of them start disabled until UpdateEnabled runs; the move buttons and the
    /// separator before them start hidden.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OBDELIXExcelCategoryEditorForm));
      this.controlToolStrip = new System.Windows.Forms.ToolStrip();
      this.addFunctionButton = new System.Windows.Forms.ToolStripButton();
      this.addParameterButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.deleteItemButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.moveUpButton = new System.Windows.Forms.ToolStripButton();
      this.moveDownButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.expandAllButton = new System.Windows.Forms.ToolStripButton();
      this.collapseAllButton = new System.Windows.Forms.ToolStripButton();
      this.imageList1 = new System.Windows.Forms.ImageList(this.components);
      this.contextMenu = new System.Windows.Forms.ContextMenu();
      this.addFuncMenuItem = new System.Windows.Forms.MenuItem();
      this.addParamMenuItem = new System.Windows.Forms.MenuItem();
      this.menuItem1 = new System.Windows.Forms.MenuItem();
      this.deleteMenuItem = new System.Windows.Forms.MenuItem();
      this.menuItem2 = new System.Windows.Forms.MenuItem();
      this.upMenuItem = new System.Windows.Forms.MenuItem();
      this.downMenuItem = new System.Windows.Forms.MenuItem();
      this.menuItem3 = new System.Windows.Forms.MenuItem();
      this.expandAllMenuItem = new System.Windows.Forms.MenuItem();
      this.collapseAllMenuItem = new System.Windows.Forms.MenuItem();
      this.topPanel.SuspendLayout();
      this.controlToolStrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // topPanel
      // 
      this.topPanel.AutoSize = true;
      this.topPanel.Controls.Add(this.controlToolStrip);
      this.topPanel.Location = new System.Drawing.Point(200, 0);
      this.topPanel.Size = new System.Drawing.Size(477, 25);
      // 
      // leftPanel
      // 
      this.leftPanel.Size = new System.Drawing.Size(200, 454);
      // 
      // controlToolStrip
      // 
      this.controlToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.controlToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addFunctionButton,
            this.addParameterButton,
            this.toolStripSeparator2,
            this.deleteItemButton,
            this.toolStripSeparator1,
            this.moveUpButton,
            this.moveDownButton,
            this.toolStripSeparator3,
            this.expandAllButton,
            this.collapseAllButton});
      this.controlToolStrip.Location = new System.Drawing.Point(0, 0);
      this.controlToolStrip.Name = "controlToolStrip";
      this.controlToolStrip.Size = new System.Drawing.Size(477, 25);
      this.controlToolStrip.TabIndex = 0;
      this.controlToolStrip.Text = "toolStrip1";
      this.controlToolStrip.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.controlToolStrip_ItemClicked);
      // 
      // addFunctionButton
      // 
      this.addFunctionButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.addFunctionButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.addFunctionButton.Name = "addFunctionButton";
      this.addFunctionButton.Size = new System.Drawing.Size(23, 22);
      this.addFunctionButton.Text = "Add Function";
      // 
      // addParameterButton
      // 
      this.addParameterButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.addParameterButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.addParameterButton.Name = "addParameterButton";
      this.addParameterButton.Size = new System.Drawing.Size(23, 22);
      this.addParameterButton.Text = "Add Parameter";
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
      // 
      // deleteItemButton
      // 
      this.deleteItemButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.deleteItemButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.deleteItemButton.Name = "deleteItemButton";
      this.deleteItemButton.Size = new System.Drawing.Size(23, 22);
      this.deleteItemButton.Text = "Delete Item";
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
      // 
      // moveUpButton
      // 
      this.moveUpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.moveUpButton.Image = ((System.Drawing.Image)(resources.GetObject("moveUpButton.Image")));
      this.moveUpButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.moveUpButton.Name = "moveUpButton";
      this.moveUpButton.Size = new System.Drawing.Size(23, 22);
      this.moveUpButton.Text = "toolStripButton1";
      this.moveUpButton.Visible = false;
      // 
      // moveDownButton
      // 
      this.moveDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.moveDownButton.Image = ((System.Drawing.Image)(resources.GetObject("moveDownButton.Image")));
      this.moveDownButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.moveDownButton.Name = "moveDownButton";
      this.moveDownButton.Size = new System.Drawing.Size(23, 22);
      this.moveDownButton.Text = "toolStripButton2";
      this.moveDownButton.Visible = false;
      // 
      // toolStripSeparator3
      // 
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
      this.toolStripSeparator3.Visible = false;
      // 
      // expandAllButton
      // 
      this.expandAllButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.expandAllButton.Image = ((System.Drawing.Image)(resources.GetObject("expandAllButton.Image")));
      this.expandAllButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.expandAllButton.Name = "expandAllButton";
      this.expandAllButton.Size = new System.Drawing.Size(23, 22);
      this.expandAllButton.Text = "Expand All";
      // 
      // collapseAllButton
      // 
      this.collapseAllButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.collapseAllButton.Image = ((System.Drawing.Image)(resources.GetObject("collapseAllButton.Image")));
      this.collapseAllButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.collapseAllButton.Name = "collapseAllButton";
      this.collapseAllButton.Size = new System.Drawing.Size(23, 22);
      this.collapseAllButton.Text = "Collapse All";
      // 
      // imageList1
      // 
      this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
      this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
      this.imageList1.Images.SetKeyName(0, "5.ico");
      this.imageList1.Images.SetKeyName(1, "3.ico");
      this.imageList1.Images.SetKeyName(2, "4.ico");
      this.imageList1.Images.SetKeyName(3, "delete.bmp");
      this.imageList1.Images.SetKeyName(4, "moveUP.bmp");
      this.imageList1.Images.SetKeyName(5, "moveDOWN.bmp");
      this.imageList1.Images.SetKeyName(6, "ExpandAll.bmp");
      this.imageList1.Images.SetKeyName(7, "CollapseAll.bmp");
      // 
      // contextMenu
      // 
      this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.addFuncMenuItem,
            this.addParamMenuItem,
            this.menuItem1,
            this.deleteMenuItem,
            this.menuItem2,
            this.upMenuItem,
            this.downMenuItem,
            this.menuItem3,
            this.expandAllMenuItem,
            this.collapseAllMenuItem});
      // 
      // addFuncMenuItem
      // 
      this.addFuncMenuItem.Enabled = false;
      this.addFuncMenuItem.Index = 0;
      this.addFuncMenuItem.OwnerDraw = true;
      this.addFuncMenuItem.Text = "Add Excel Function";
      this.addFuncMenuItem.Click += new System.EventHandler(this.menuItem_Click);
      this.addFuncMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
      this.addFuncMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
      // 
      // addParamMenuItem
      // 
      this.addParamMenuItem.Enabled = false;
      this.addParamMenuItem.Index = 1;
      this.addParamMenuItem.OwnerDraw = true;
      this.addParamMenuItem.Text = "Add Function Parameter";
      this.addParamMenuItem.Click += new System.EventHandler(this.menuItem_Click);
      this.addParamMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
      this.addParamMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
      // 
      // menuItem1
      // 
      this.menuItem1.Index = 2;
      this.menuItem1.Text = "-";
      // 
      // deleteMenuItem
      // 
      this.deleteMenuItem.Enabled = false;
      this.deleteMenuItem.Index = 3;
      this.deleteMenuItem.OwnerDraw = true;
      this.deleteMenuItem.Shortcut = System.Windows.Forms.Shortcut.Del;
      this.deleteMenuItem.Text = "Delete";
      this.deleteMenuItem.Click += new System.EventHandler(this.menuItem_Click);
      this.deleteMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
      this.deleteMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
      // 
      // menuItem2
      // 
      this.menuItem2.Index = 4;
      this.menuItem2.Text = "-";
      // 
      // upMenuItem
      // 
      this.upMenuItem.Enabled = false;
      this.upMenuItem.Index = 5;
      this.upMenuItem.OwnerDraw = true;
      this.upMenuItem.Text = "Move Up";
      this.upMenuItem.Click += new System.EventHandler(this.menuItem_Click);
      this.upMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
      this.upMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
      // 
      // downMenuItem
      // 
      this.downMenuItem.Enabled = false;
      this.downMenuItem.Index = 6;
      this.downMenuItem.OwnerDraw = true;
      this.downMenuItem.Text = "Move Down";
      this.downMenuItem.Click += new System.EventHandler(this.menuItem_Click);
      this.downMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
      this.downMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
      // 
      // menuItem3
      // 
      this.menuItem3.Index = 7;
      this.menuItem3.Text = "-";
      // 
      // expandAllMenuItem
      // 
      this.expandAllMenuItem.Index = 8;
      this.expandAllMenuItem.OwnerDraw = true;
      this.expandAllMenuItem.Text = "Expand All";
      this.expandAllMenuItem.Click += new System.EventHandler(this.menuItem_Click);
      this.expandAllMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
      this.expandAllMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
      // 
      // collapseAllMenuItem
      // 
      this.collapseAllMenuItem.Index = 9;
      this.collapseAllMenuItem.OwnerDraw = true;
      this.collapseAllMenuItem.Text = "Collapse All";
      this.collapseAllMenuItem.Click += new System.EventHandler(this.menuItem_Click);
      this.collapseAllMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
      this.collapseAllMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
      // 
      // OBDELIXExcelCategoryEditorForm
      // 
      this.ClientSize = new System.Drawing.Size(677, 454);
      this.Name = "OBDELIXExcelCategoryEditorForm";
      this.Load += new System.EventHandler(this.OBDELIXTreeViewEditorForm_Load);
      this.topPanel.ResumeLayout(false);
      this.topPanel.PerformLayout();
      this.controlToolStrip.ResumeLayout(false);
      this.controlToolStrip.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    #region Protected methods override

    /// <summary>
    ///  Creates the design-time components.
    /// </summary>
    internal override void CreateDesigner()
    {
      // Shows the top panel, which holds the command tool strip.
      this.topPanel.Visible = true;
    }

    /// <summary>
    ///  Destroys the design-time components.
    /// </summary>
    internal override void DestroyDesigner()
    {
    }

    protected override void RestoreSettings()
    {
      // Restores only the window size; no other setting is reloaded here.
      this.RestoreSize();
    }

    internal override string DesignerID() 
    {
      return "ExcelCategoryDesigner"; 
    }

    /// <summary>
    /// Adds one child node under parent for each parameter descriptor, in collection order, and
    /// records each descriptor in originalItems so that ComponentChanged can detect later edits to
    /// it.
    /// </summary>
    private void ProcessSubNodes(TreeNode parent, OBDELIXExcelParameterDescriptors parameters)
    {
      ListItem item;
      TreeNode node;
      OBDELIXExcelParameterDescriptor fd;
      for (int i = 0; i < parameters.Count; i++)
      {
        fd = parameters[i];
        node = new TreeNode();
        item = new ListItem(fd);
        node.Tag = item;
        node.ImageIndex = this.SetImage(fd);
        node.SelectedImageIndex = node.ImageIndex;
        // A non-empty parameter name becomes the node caption; otherwise the caption falls back to
        // the component's site name.
        if (fd.ParameterName != string.Empty)
          node.Text = fd.ParameterName;
        else
          node.Text = fd.Site.Name;
        parent.Nodes.Add(node);                    
        this.originalItems.Add(fd);
      }
    }

    /// <summary>
    ///  The Value property has changed so we must refresh the interface.
    /// </summary>
    protected override void OnEditValueChanged()
    {
      // Rebuilds the tree from scratch: the tracked originals and the existing nodes are dropped
      // first, so calling this twice does not duplicate anything.
      this.collectionUpdated = false;
      if (this.originalItems == null)
        this.originalItems = new ArrayList();
      this.originalItems.Clear();
      this.listBox.Nodes.Clear();
      if (this.EditValue != null)
      {
        ListItem item;
        TreeNode node, nodeF;
        OBDELIXExcelFunctionCategory fc = null;
        OBDELIXExcelFunctionDescriptor fd = null;

        try
        {
          this.listBox.BeginUpdate();
          this.Text = "OBDELIXExcelFunctionCategory Controls Collection";
          // declare a site for properties grid
          this.propertyBrowser.Site = new PropertyGridSite(this.Context, this.propertyBrowser);
          nodeF = new TreeNode();
          // The root node comes from the instance being edited, not from Items; Items supplies
          // only the function descriptors that sit directly below it.
          fc = this.Context.Instance as OBDELIXExcelFunctionCategory;
          item = new ListItem(fc);
          nodeF.Tag = item;
          nodeF.ImageIndex = this.SetImage(fc);
          nodeF.SelectedImageIndex = nodeF.ImageIndex;
          if (fc.CategoryName != string.Empty)
            nodeF.Text = fc.CategoryName;
          else
            nodeF.Text = fc.Site.Name;
          this.listBox.Nodes.Add(nodeF);
          // Each entry in Items becomes a second-level node and is recorded as an original item,
          // so ComponentChanged can mark the editor dirty when it changes.
          foreach (object obj in this.Items)
          {
            fd = obj as OBDELIXExcelFunctionDescriptor;

            node = new TreeNode();
            item = new ListItem(fd);
            node.Tag = item;
            node.ImageIndex = this.SetImage(fd);
            node.SelectedImageIndex = node.ImageIndex;
            if (fd.FunctionName != string.Empty)
              node.Text = fd.FunctionName;
            else
              node.Text = fd.Site.Name;
            nodeF.Nodes.Add(node);
            this.originalItems.Add(fd);
            // A third level is built only for functions that actually have parameter descriptors.
            if (fd.ParameterDescriptors.Count > 0)
              this.ProcessSubNodes(node, fd.ParameterDescriptors);
          }
        }
        finally
        {
          this.listBox.EndUpdate();
        }
        // Selecting the root after EndUpdate leaves the add-function command as the one enabled
        // add action, since UpdateEnabled bases its choices on the selected node's type.
        this.listBox.SelectedNode = nodeF;
        this.listBox.ExpandAll();
        this.UpdateEnabled();
      }
      // Runs even when EditValue is null, in which case the tree stays empty.
      this.AdjustListBoxItemHeight();
    }

    /// <summary>
    /// Sets the image for the node.
    /// </summary>
    /// <param name="component"></param>
    /// <returns></returns>
    private int SetImage(object component)
    {
      // The returned value indexes imageList1: 0 for a category, 1 for a function, 2 for a
      // parameter, and -1 (no image) for anything else; the add-function and add-parameter buttons
      // use images 1 and 2 for the same reason.
      if (component is OBDELIXExcelFunctionCategory)
        return 0;
      else if (component is OBDELIXExcelFunctionDescriptor)
        return 1;
      else if (component is OBDELIXExcelParameterDescriptor)
        return 2;
      else
        return -1;
    }

    /// <summary>
    ///  Checks if the current node can be removed.
    /// </summary>
    /// <returns>true if this item can be removed.</returns>
    protected override bool IsRemoveItemAllowed()
    {
      // Index 3 of the strip is the delete button, so removal is allowed exactly when
      // UpdateEnabled enabled that button for the current selection.
      return this.controlToolStrip.Items[3].Enabled;
    }

    /// <summary>
    ///  Update the Enabled properties of the Buttons.
    /// </summary>
    protected override void UpdateEnabled()
    {
      bool flag;
      int i;

      // Commands are enabled only when a node is selected and the collection is editable; the
      // property grid follows this same flag.
      flag = ((this.listBox.SelectedNode != null) && this.CollectionEditable);
      this.propertyBrowser.Enabled = flag;
      // Every strip and menu item is disabled first, so each selection change starts from a clean
      // state and only the cases below turn commands back on.
      for (i = 0; i < this.controlToolStrip.Items.Count; i++)
        this.controlToolStrip.Items[i].Enabled = false;
      for (i = 0; i < this.contextMenu.MenuItems.Count; i++)
        this.contextMenu.MenuItems[i].Enabled = false;

      this.upButton.Enabled = false;
      this.downButton.Enabled = false;
      this.expandAllButton.Enabled = true;
      this.collapseAllButton.Enabled = true;
      this.expandAllMenuItem.Enabled = true;
      this.collapseAllMenuItem.Enabled = true;
      if (flag)
      {
        // Move up and move down depend only on whether the selected node has a sibling before or
        // after it; the root has no siblings, so it can never be moved.
        if (this.listBox.SelectedNode.PrevNode != null)
        {
          this.upButton.Enabled = true;
          this.contextMenu.MenuItems[5].Enabled = true;
        }
        if (this.listBox.SelectedNode.NextNode != null)
        {
          this.downButton.Enabled = true;
          this.contextMenu.MenuItems[6].Enabled = true;
        }

        // The selected component's type picks the allowed commands: a category may only gain
        // functions, a function may gain parameters or be deleted, and a parameter may only be
        // deleted.
        object item = ((ListItem)this.listBox.SelectedNode.Tag).Value;

        if (item is OBDELIXExcelFunctionCategory)
        {
          this.controlToolStrip.Items[0].Enabled = this.CollectionEditable;
          this.contextMenu.MenuItems[0].Enabled = this.CollectionEditable;
        }
        else if (item is OBDELIXExcelFunctionDescriptor)
        {
          this.controlToolStrip.Items[1].Enabled = this.CollectionEditable;
          this.controlToolStrip.Items[3].Enabled = this.CollectionEditable;
          this.contextMenu.MenuItems[1].Enabled = this.CollectionEditable;
          this.contextMenu.MenuItems[3].Enabled = this.CollectionEditable;
        }
        else if (item is OBDELIXExcelParameterDescriptor) 
        {
          this.controlToolStrip.Items[3].Enabled = this.CollectionEditable;
          this.contextMenu.MenuItems[3].Enabled = this.CollectionEditable;
        }
      }
      // The base implementation runs after the local state is set, so it sees the final enabled
      // values.
      base.UpdateEnabled();
    }
    #endregion

    private void OBDELIXTreeViewEditorForm_Load(object sender, EventArgs e)
    {
      // Connects the image list and context menu to the tree, then assigns the tags that the click
      // handlers dispatch on; until this runs the tags are null and clicks match no branch.
      this.listBox.ImageList = this.imageList1;
      this.listBox.ContextMenu = this.contextMenu;
      this.controlToolStrip.ImageList = this.imageList1;

      // A Type tag means "create an instance of this type"; a string tag names a command.
      this.addFuncMenuItem.Tag = typeof(OBDELIXExcelFunctionDescriptor);
      this.addParamMenuItem.Tag = typeof(OBDELIXExcelParameterDescriptor);
      this.deleteMenuItem.Tag = "remove";
      this.upMenuItem.Tag = "up";
      this.downMenuItem.Tag = "down";
      this.expandAllMenuItem.Tag = "expandAll";
      this.collapseAllMenuItem.Tag = "collapseAll";


      // These indexes point into imageList1 and match the order of its keys, from the function
      // icon at 1 to collapse-all at 7.
      this.addFunctionButton.ImageIndex = 1;
      this.addParameterButton.ImageIndex = 2;
      this.deleteItemButton.ImageIndex = 3;
      this.moveUpButton.ImageIndex = 4;
      this.moveDownButton.ImageIndex = 5;
      this.expandAllButton.ImageIndex = 6;
      this.collapseAllButton.ImageIndex = 7;

      this.addFunctionButton.Tag = typeof(OBDELIXExcelFunctionDescriptor);
      this.addParameterButton.Tag = typeof(OBDELIXExcelParameterDescriptor);
      this.deleteItemButton.Tag = "remove";
      this.moveUpButton.Tag = "up";
      this.moveDownButton.Tag = "down";
      this.expandAllButton.Tag = "expandAll";
      this.collapseAllButton.Tag = "collapseAll";
    }

    private void menuItem_Click(object sender, EventArgs e)
    {
      MenuItem mnuItem = (MenuItem)sender;
      // String tags go to the command handlers and Type tags go to CreateAndAddInstance; a menu
      // item with any other tag does nothing.
      if (mnuItem.Tag is string)
      {
        if (Utilities.CompareOBDELIXStrings((string)mnuItem.Tag, "remove"))
          this.RemoveButtonClick(mnuItem, EventArgs.Empty);
        else if (Utilities.CompareOBDELIXStrings((string)mnuItem.Tag, "up"))
          this.UpButtonClick(this.upButton, EventArgs.Empty);
        else if (Utilities.CompareOBDELIXStrings((string)mnuItem.Tag, "down"))
          this.DownButtonClick(this.downButton, EventArgs.Empty);
        else if (Utilities.CompareOBDELIXStrings((string)mnuItem.Tag, "expandAll"))
          this.ExpandAllClick(this.downButton, EventArgs.Empty);
        else if (Utilities.CompareOBDELIXStrings((string)mnuItem.Tag, "collapseAll"))
          this.CollapseAllClick(this.downButton, EventArgs.Empty);
      }
      else if (mnuItem.Tag is Type)
        this.CreateAndAddInstance(mnuItem.Tag as Type);
    }

    private void menuItem_DrawItem(object sender, DrawItemEventArgs e)
    {
      MenuItem item = (MenuItem)sender;
      MenuHelper mnuHelper = new MenuHelper(item, e.Graphics, this.imageList1);
      // DrawItemState is a flag set, so the Selected bit is tested with a mask.
      bool selected = ((e.State & DrawItemState.Selected) > 0);
      // draw menu background
      mnuHelper.DrawBackground(e.Bounds, selected);

      // A separator is drawn as a line with no caption or icon, and drawing stops there.
      if (mnuHelper.IsSeperator())
      {
        // the item has - as its caption
        mnuHelper.DrawSeperator(e.Bounds);
        return;
      }

      // The menu index is reused as a strip index to borrow that button's icon; for example,
      // Delete is menu index 3, strip item 3 is deleteItemButton with ImageIndex 3, so the menu
      // shows the same delete image. An index past the end of the strip draws no icon.
      int imageIndex = -1;
      if (item.Index < this.controlToolStrip.Items.Count)
        imageIndex = this.controlToolStrip.Items[item.Index].ImageIndex;

      // draw the item caption and icon
      mnuHelper.DrawMenu(e.Bounds, selected, imageIndex);
    }

    private void menuItem_MeasureItem(object sender, MeasureItemEventArgs e)
    {
      MenuItem item = (MenuItem)sender;

      // Width and height come from the helper's measurement of this item's caption and icon.
      MenuHelper mnuHelper = new MenuHelper(item, e.Graphics, this.imageList1);

      e.ItemHeight = mnuHelper.CalcHeight();
      e.ItemWidth = mnuHelper.CalcWidth();
    }

    protected override void RemoveButtonClick(object sender, EventArgs e)
    {
      TreeNode parentNode = null;
      TreeNode nextNode = null;
      TreeNode prevNode = null;
      if (this.listBox.SelectedNode != null)
      {
        object parentObject = null;
        // Nothing changes if no node is selected or if the user answers No; the dirty flag is set
        // only after the user confirms.
        ListItem nodeToRemove = (ListItem)this.listBox.SelectedNode.Tag;
        if (MessageBox.Show("Would you like to delete the '" + this.GetDisplayShortText(nodeToRemove) + "' item?", "ObroVik .NET", 
          MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.No) 
        {
          return;
        }
        this.dirty = true;
        parentNode = this.listBox.SelectedNode.Parent;
        if (parentNode != null)
          parentObject = ((ListItem)parentNode.Tag).Value;

        // The neighbours are captured before removal because the selected node's links are gone
        // once it is removed; they decide what gets selected afterwards.
        prevNode = this.listBox.SelectedNode.PrevNode;
        nextNode = this.listBox.SelectedNode.NextVisibleNode;
        try
        {
          this.listBox.BeginUpdate();
          // Destroy the component
          if (this.createdItems != null && this.createdItems.Contains(nodeToRemove.Value))
          {
            // A component created during this edit is destroyed and forgotten from createdItems,
            // with no CanRemoveInstance check.
            this.DestroyInstance(nodeToRemove.Value);
            this.createdItems.Remove(nodeToRemove.Value);
            // Successfully removed from parent
            this.listBox.SelectedNode.Remove();
            this.listBox.SelectedNode = null;
            // Items holds only the root's direct children, so it is rebuilt from the first-level
            // nodes; parameter nodes never appear in this array.
            object[] newArray = new object[this.listBox.Nodes[0].Nodes.Count];
            for (int i = 0; i < newArray.Length; i++)
              newArray[i] = ((ListItem)this.listBox.Nodes[0].Nodes[i].Tag).Value;
            this.Items = newArray;
          }
          else
          {
            try
            {
              // A refusal from CanRemoveInstance is raised as an exception, so it ends up in
              // DisplayError through the catch below and the node stays in the tree.
              if (!this.CanRemoveInstance(nodeToRemove.Value))
                throw new Exception("The collection editor can't remove the '" + this.GetDisplayText(nodeToRemove) + "' item.");
              this.DestroyInstance(nodeToRemove.Value);
              // shallow copy of descriptor array
              if (parentObject is OBDELIXExcelFunctionDescriptor)
              {
                // When a parameter is removed, its function's ParameterDescriptors property is set
                // to a copy through TypeDescriptor, and the old collection is emptied before
                // Dispose so that Dispose runs on a collection holding no descriptors.
                OBDELIXExcelParameterDescriptors paramDescriptors = (parentObject as OBDELIXExcelFunctionDescriptor).ParameterDescriptors;
                TypeDescriptor.GetProperties(parentObject)["ParameterDescriptors"].SetValue(parentObject, paramDescriptors.Copy()); 
                ((IList)paramDescriptors).Clear();
                paramDescriptors.Dispose();
              }
              // Successfully removed from parent
              this.listBox.SelectedNode.Remove();
              this.listBox.SelectedNode = null;
              object[] newArray = new object[this.listBox.Nodes[0].Nodes.Count];
              for (int i = 0; i < newArray.Length; i++)
                newArray[i] = ((ListItem)this.listBox.Nodes[0].Nodes[i].Tag).Value;
              this.Items = newArray;
            }
            catch (Exception err)
            {
              this.DisplayError(err);
            }
          }
        }
        finally
        {
          this.listBox.EndUpdate();
        }
      }
      // Selection falls back in this order: previous sibling, then parent, then the next visible
      // node.
      if (prevNode != null)
        this.listBox.SelectedNode = prevNode;
      else if (parentNode != null)
        this.listBox.SelectedNode = parentNode;
      else if (nextNode != null)
        this.listBox.SelectedNode = nextNode;
      // Call base to validate
      base.RemoveButtonClick(sender, e);
    }

    /// <summary>
    ///  Moves the selected item up one place in the collection.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void UpButtonClick(object sender, System.EventArgs e)
    {
      // Expects a selected node with a parent; UpdateEnabled enables Move Up only when a previous
      // sibling exists, which excludes the root.
      TreeNode parentNode = this.listBox.SelectedNode.Parent;
      ListItem parentItem = (ListItem)parentNode.Tag;
      IList parentList = null;
      if (parentItem.Value is OBDELIXExcelFunctionCategory)
        parentList = (parentItem.Value as OBDELIXExcelFunctionCategory).FunctionDescriptors;
      else if (parentItem.Value is OBDELIXExcelFunctionDescriptor)
        parentList = (parentItem.Value as OBDELIXExcelFunctionDescriptor).ParameterDescriptors;
      if (parentList != null && this.listBox.SelectedNode.PrevNode != null)
      {
        TreeNode prevNode = this.listBox.SelectedNode.PrevNode;
        ListItem prevItem = (ListItem)prevNode.Tag;
        // The move proceeds only when the previous sibling's value is found in the parent's
        // collection; otherwise only the base handler runs.
        int nodeIndex = parentList.IndexOf(prevItem.Value);
        if (nodeIndex > -1)
        {
          object valueToMove = null;
          this.dirty = true;
          bool isExpanded = this.listBox.SelectedNode.IsExpanded;
          // The selected node is cloned with its subtree so it can be removed and re-inserted, and
          // its expanded state is saved first because the clone starts collapsed.
          TreeNode swapNode = this.listBox.SelectedNode.Clone() as TreeNode;
          valueToMove = ((ListItem)swapNode.Tag).Value;
          // Removing from list
          this.listBox.SelectedNode.Remove();
          this.listBox.SelectedNode = null;
          parentList.GetType().InvokeMember("Remove", System.Reflection.BindingFlags.InvokeMethod, null, parentList,
            new object[1] { valueToMove });
          // Adding to list
          parentNode.Nodes.Insert(prevNode.Index, swapNode);
          // Both tree and list are rebuilt at the previous item's position; for example, with [A,
          // B, C] and C selected, B's index is 1, so removing C gives [A, B] and inserting C at 1
          // gives [A, C, B].
          parentList.Insert(nodeIndex, valueToMove);
          // shallow copy of descriptor array
          if (!this.Context.Instance.Equals(parentItem.Value))
          {
            // Reached only when the parent is not the instance being edited; the collection is
            // then replaced by a copy through its property, and the old one is cleared and
            // disposed.
            if (parentItem.Value is OBDELIXExcelFunctionCategory)
            {
              TypeDescriptor.GetProperties(parentItem.Value)["FunctionDescriptors"].SetValue(
                parentItem.Value, (parentList as OBDELIXExcelFunctionDescriptors).Copy());
              parentList.Clear();
              (parentList as OBDELIXExcelFunctionDescriptors).Dispose();
            }
            else if (parentItem.Value is OBDELIXExcelFunctionDescriptor)
            {
              TypeDescriptor.GetProperties(parentItem.Value)["ParameterDescriptors"].SetValue(
                parentItem.Value, (parentList as OBDELIXExcelParameterDescriptors).Copy());
              parentList.Clear();
              (parentList as OBDELIXExcelParameterDescriptors).Dispose();
            }
          }
          this.listBox.SelectedNode = swapNode;
          // The clone is reselected, and its whole subtree is expanded again if the original node
          // was expanded.
          if (isExpanded)
            this.listBox.SelectedNode.ExpandAll();
        }
      }
      base.UpButtonClick(sender, e);
    }

    /// <summary>
    ///  Moves the selected item down one place in the collection.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void DownButtonClick(object sender, System.EventArgs e)
    {
      // Like UpButtonClick, this expects a selected node with a parent.
      TreeNode parentNode = this.listBox.SelectedNode.Parent;
      ListItem parentItem = (ListItem)parentNode.Tag;
      IList parentList = null;
      if (parentItem.Value is OBDELIXExcelFunctionCategory)
        parentList = (parentItem.Value as OBDELIXExcelFunctionCategory).FunctionDescriptors;
      else if (parentItem.Value is OBDELIXExcelFunctionDescriptor)
        parentList = (parentItem.Value as OBDELIXExcelFunctionDescriptor).ParameterDescriptors;
      // Move item down
      if (parentList != null && this.listBox.SelectedNode.NextNode != null)
      {
        TreeNode selectedNode = this.listBox.SelectedNode;
        ListItem selectedItem = (ListItem)selectedNode.Tag;
        // The move is done by lifting the next sibling above the selected node, so the selected
        // node's own node object stays in the tree.
        int nodeIndex = parentList.IndexOf(selectedItem.Value);
        if (nodeIndex > -1)
        {
          object valueToMove = null;
          this.dirty = true;
          // The expanded state is read from the next sibling, because that sibling is the node
          // being cloned and re-inserted.
          bool isExpanded = this.listBox.SelectedNode.NextNode.IsExpanded;
          TreeNode swapNode = this.listBox.SelectedNode.NextNode.Clone() as TreeNode;
          valueToMove = ((ListItem)swapNode.Tag).Value;
          // Removing from list
          this.listBox.SelectedNode.NextNode.Remove();
          this.listBox.SelectedNode = null;
          parentList.GetType().InvokeMember("Remove", System.Reflection.BindingFlags.InvokeMethod, null, parentList,
            new object[1] { valueToMove });
          // Adding to list
          parentNode.Nodes.Insert(selectedNode.Index, swapNode);
          // For example, with [A, B, C] and A selected at index 0, B is removed to give [A, C] and
          // then inserted at 0 to give [B, A, C]; in effect A moves down one place.
          parentList.Insert(nodeIndex, valueToMove);
          // shallow copy of descriptor array
          if (!this.Context.Instance.Equals(parentItem.Value))
          {
            if (parentItem.Value is OBDELIXExcelFunctionCategory)
            {
              TypeDescriptor.GetProperties(parentItem.Value)["FunctionDescriptors"].SetValue(
                parentItem.Value, (parentList as OBDELIXExcelFunctionDescriptors).Copy());
              parentList.Clear();
              (parentList as OBDELIXExcelFunctionDescriptors).Dispose();
            }
            else if (parentItem.Value is OBDELIXExcelFunctionDescriptor)
            {
              TypeDescriptor.GetProperties(parentItem.Value)["ParameterDescriptors"].SetValue(
                parentItem.Value, (parentList as OBDELIXExcelParameterDescriptors).Copy());
              parentList.Clear();
              (parentList as OBDELIXExcelParameterDescriptors).Dispose();
            }
          }
          // The original selected node is still in the tree, so it can be reselected directly.
          this.listBox.SelectedNode = selectedNode;
          if (isExpanded)
            swapNode.ExpandAll();
        }
      }
      // Call base to notify that component has been changed
      base.DownButtonClick(sender, e);
    }

    /// <summary>
    ///  An item has been changed so save away the changes.
    /// </summary>
    /// <param name="e"></param>
    protected override void ComponentChanged(ComponentChangedEventArgs e)
    {
      // Mark the editor dirty if one of the original items has changed
      if (!this.dirty)
      {
        // Reference equality against the recorded originals: only edits to components that were
        // loaded into the tree set dirty here, while edits to components created during this edit
        // rely on the dirty flag set when they were added.
        foreach (object o in this.originalItems)
        {
          if (o == e.Component)
          {
            this.dirty = true;
            break;
          }
        }
      }
      // FunctionName
      if ((e.Component is OBDELIXExcelFunctionDescriptor) && (Utilities.CompareOBDELIXStrings(e.Member.Name, "FunctionName")) 
        && (this.listBox.SelectedNode != null))
      {
        // The new caption is read from the selected node's value rather than from e.Component, and
        // an empty name falls back to the site name, as when the tree was built.
        OBDELIXExcelFunctionDescriptor item = ((ListItem)(this.listBox.SelectedNode.Tag)).Value as OBDELIXExcelFunctionDescriptor;
        if (item.FunctionName != string.Empty)
          this.listBox.SelectedNode.Text = item.FunctionName;
        else
          this.listBox.SelectedNode.Text = item.Site.Name;
      }

      // ParameterName
      if ((e.Component is OBDELIXExcelParameterDescriptor) && (Utilities.CompareOBDELIXStrings(e.Member.Name, "ParameterName"))
        && (this.listBox.SelectedNode != null))
      {
        // Same caption rule for parameter names: the parameter name if it is not empty, else the
        // site name.
        OBDELIXExcelParameterDescriptor item = ((ListItem)(this.listBox.SelectedNode.Tag)).Value as OBDELIXExcelParameterDescriptor;
        if (item.ParameterName != string.Empty)
          this.listBox.SelectedNode.Text = item.ParameterName;
        else
          this.listBox.SelectedNode.Text = item.Site.Name;
      }

    }

    private void ExpandAllClick(object sender, EventArgs e)
    {
      // Expands every node in the tree, not just the selected branch.
      if (this.listBox != null)
        this.listBox.ExpandAll();
    }

    private void CollapseAllClick(object sender, EventArgs e)
    {
      if (this.listBox != null)
      {
        // The selection is cleared before collapsing and then set to TopNode, the first visible
        // node, which after CollapseAll is the root.
        this.listBox.SelectedNode = null;
        this.listBox.CollapseAll();
        this.listBox.SelectedNode = this.listBox.TopNode;
        this.listBox.Invalidate();
      }
    }
    private void controlToolStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
      // Only the remove, expand-all and collapse-all strings are dispatched from the strip; Type
      // tags create instances as in the context menu.
      if (e.ClickedItem.Tag is string)
      {
        if (Utilities.CompareOBDELIXStrings((string)e.ClickedItem.Tag, "remove"))
          this.RemoveButtonClick(e.ClickedItem, EventArgs.Empty);
        else if (Utilities.CompareOBDELIXStrings((string)e.ClickedItem.Tag, "expandAll"))
          this.ExpandAllClick(e.ClickedItem, EventArgs.Empty);
        else if (Utilities.CompareOBDELIXStrings((string)e.ClickedItem.Tag, "collapseAll"))
          this.CollapseAllClick(e.ClickedItem, EventArgs.Empty);
      }
      else if (e.ClickedItem.Tag is Type)
        this.CreateAndAddInstance(e.ClickedItem.Tag as Type);
    }
    private TreeNode AddInstance(TreeNodeCollection nodes, Component control)
    {
      // Builds one tree node for a new component with the same image and caption rules as
      // OnEditValueChanged, appends it to nodes and returns it; a component that is neither a
      // function nor a parameter gets no caption here.
      ListItem item = new ListItem(control);
      TreeNode node = new TreeNode();
      node.Tag = item;
      node.ImageIndex = this.SetImage(control);
      node.SelectedImageIndex = node.ImageIndex;
      if (control is OBDELIXExcelFunctionDescriptor)
      {
        string text = (control as OBDELIXExcelFunctionDescriptor).FunctionName;
        if (text != string.Empty)
          node.Text = text;
        else 
          node.Text = control.Site.Name;
      }
      else if (control is OBDELIXExcelParameterDescriptor)
      {
        string text = (control as OBDELIXExcelParameterDescriptor).ParameterName;
        if (text != string.Empty)
          node.Text = text;
        else 
          node.Text = control.Site.Name;
      }
      nodes.Add(node);
      return node;
    }

    private void CreateAndAddInstance(Type type)
    {
      Component instance = null;
      IList list = null;
      object parentObject = null;
      object selectedObject = null;
      TreeNode parentNode = null;
      TreeNode childNode = null;
      try
      {
        // The selected node decides the target: its parent (if any) determines whether the
        // collection must be replaced by a copy, and its own value determines which collection
        // receives the new instance.
        if (this.listBox.SelectedNode != null)
        {
          parentNode = this.listBox.SelectedNode.Parent;
          if (parentNode != null)
            parentObject = ((ListItem)parentNode.Tag).Value;
          selectedObject = ((ListItem)this.listBox.SelectedNode.Tag).Value;
        }

        if (selectedObject != null)
        {
          // CreateInstance comes from the base editor; a result that is not a Component is ignored
          // and nothing changes.
          instance = this.CreateInstance(type) as Component;
          if (instance != null)
          {
            this.dirty = true;
            if (this.createdItems == null)
              this.createdItems = new ArrayList();
            string propName = string.Empty;
            // A category receives functions and a function receives parameters; if a parameter is
            // selected, list stays null and nothing is added.
            if (selectedObject is OBDELIXExcelFunctionCategory)
            {
              propName = "FunctionDescriptors";
              list = (selectedObject as OBDELIXExcelFunctionCategory).FunctionDescriptors;
            }
            else if (selectedObject is OBDELIXExcelFunctionDescriptor)
            {
              propName = "ParameterDescriptors";
              list = (selectedObject as OBDELIXExcelFunctionDescriptor).ParameterDescriptors;
            }
            if (list != null)
            {
              // Add is called by reflection on the runtime type of the collection, so the typed
              // Add method of the descriptor collection is used rather than IList.Add.
              list.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, list, new object[1] { instance });
              // A non-null parentObject means the selected node is not the root, so the collection
              // belongs to a nested object and is replaced by a copy; collections of the root are
              // changed in place.
              if (parentObject != null)
              {
                // In order to be serialized out the right way, we have to create a new collection.
                TypeDescriptor.GetProperties(selectedObject)[propName].SetValue(selectedObject, list.GetType().InvokeMember("Copy",
                  System.Reflection.BindingFlags.InvokeMethod |
                  System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                  System.Reflection.BindingFlags.NonPublic,
                  null, list, null));
                list.Clear();
                list.GetType().InvokeMember("Dispose", System.Reflection.BindingFlags.InvokeMethod, null, list, null);
              }

              try
              {
                this.listBox.BeginUpdate();
                childNode = this.AddInstance(this.listBox.SelectedNode.Nodes, instance);
                // Only instances added directly under the edited instance are recorded in
                // createdItems, which lets RemoveButtonClick destroy them without the
                // CanRemoveInstance check.
                if (this.Context.Instance.Equals(selectedObject))
                  this.createdItems.Add(instance);
              }
              finally
              {
                this.listBox.EndUpdate();
              }
            }
            // The parent of the new node is the node that was selected, so selection stays where
            // it was and the new child becomes visible.
            childNode.Parent.Expand();
            this.listBox.SelectedNode = childNode.Parent;
            this.listBox.Invalidate();
            // notify window about new instance
            object[] newArray = new object[this.listBox.Nodes[0].Nodes.Count];
            // Items is rebuilt from the root's first-level nodes, as in RemoveButtonClick, and
            // UpdateEnabled then refreshes the commands.
            for (int i = 0; i < newArray.Length; i++)
              newArray[i] = ((ListItem)this.listBox.Nodes[0].Nodes[i].Tag).Value;
            this.Items = newArray;
            this.UpdateEnabled();
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception raised while creating or adding the instance is reported through
        // DisplayError instead of leaving the form.
        this.DisplayError(ex);
      }
    }

    /// <summary>
    ///  Returns the ImageList to use on the Treeview.
    /// </summary>
    /// <returns>An ImageList containing the icons to use.</returns>
    protected override ImageList GetImages()
    {
      // Returns the same list that the tree, strip and menu use, so image indexes mean the same
      // thing everywhere.
      return this.imageList1;
    }

    protected override void DragOverCondition(TreeNode dropNode, DragEventArgs e)
    {
      // A category can never be dragged; a function may drop onto the category (append) or onto
      // another function (insert before it), and a parameter may drop onto a function (append) or
      // onto another parameter (insert before it). In every other case e.Effect is left as it was
      // passed in.
      object drag = ((ListItem)this.dragNode.Tag).Value;
      if (!(drag is OBDELIXExcelFunctionCategory))
      {
        object drop = ((ListItem)dropNode.Tag).Value;
        if (drop is OBDELIXExcelFunctionCategory)
        {
          if (drag is OBDELIXExcelFunctionDescriptor)
            e.Effect = DragDropEffects.Move;
        }
        else if (drop is OBDELIXExcelFunctionDescriptor)
        {
          if ((drag is OBDELIXExcelFunctionDescriptor) || (drag is OBDELIXExcelParameterDescriptor))
            e.Effect = DragDropEffects.Move;
        }
        else if (drop is OBDELIXExcelParameterDescriptor)
        {
          if (drag is OBDELIXExcelParameterDescriptor)
            e.Effect = DragDropEffects.Move;
        }
      }
    }

    protected override void DragDropCondition(TreeNode dropNode, DragEventArgs e)
    {
      this.dirty = true;

      // Only drags allowed by DragOverCondition arrive here, so the dragged node is never the root
      // and always has a parent.
      object drag = ((ListItem)this.dragNode.Tag).Value;
      TreeNode dragParent = this.dragNode.Parent;
      object dragParentValue = ((ListItem)dragParent.Tag).Value;
      IList dragParentList = null;
      if (drag is OBDELIXExcelFunctionDescriptor)
        dragParentList = (((ListItem)dragParent.Tag).Value as OBDELIXExcelFunctionCategory).FunctionDescriptors;
      else if (drag is OBDELIXExcelParameterDescriptor)
        dragParentList = (((ListItem)dragParent.Tag).Value as OBDELIXExcelFunctionDescriptor).ParameterDescriptors;
      // remove from list
      dragParent.Nodes.Remove(this.dragNode);
      // The dragged value is removed from its old collection by reflection before being added to
      // the new one, so it is never held by both collections.
      dragParentList.GetType().InvokeMember("Remove", System.Reflection.BindingFlags.InvokeMethod, null,
        dragParentList, new object[1] { drag });
      // When a parameter leaves a function, that function's ParameterDescriptors property is set
      // to a copy, and the local reference is then re-read from the property.
      if (dragParentValue is OBDELIXExcelFunctionDescriptor)
      {
        TypeDescriptor.GetProperties(dragParentValue)["ParameterDescriptors"].SetValue(dragParentValue,
          dragParentList.GetType().InvokeMember("Copy",
          System.Reflection.BindingFlags.InvokeMethod |
          System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
          System.Reflection.BindingFlags.NonPublic, null, dragParentList, null));
        dragParentList.Clear();
        dragParentList.GetType().InvokeMember("Dispose", System.Reflection.BindingFlags.InvokeMethod, null, dragParentList, null);
        dragParentList = (dragParentValue as OBDELIXExcelFunctionDescriptor).ParameterDescriptors;
      }
      // add to list
      object drop = ((ListItem)dropNode.Tag).Value;
      // Dropping a function onto the category appends it at the end of both the tree and the
      // collection.
      if (drop is OBDELIXExcelFunctionCategory)
      {
        OBDELIXExcelFunctionDescriptors functionDescriptors = (drop as OBDELIXExcelFunctionCategory).FunctionDescriptors;
        dropNode.Nodes.Add(this.dragNode);
        functionDescriptors.Add(drag as OBDELIXExcelFunctionDescriptor);
      }
      else if (drop is OBDELIXExcelFunctionDescriptor)
      {
        if (drag is OBDELIXExcelFunctionDescriptor)
        {
          TreeNode dropParentNode = dropNode.Parent;
          OBDELIXExcelFunctionDescriptors fds = ((dropParentNode.Tag as ListItem).Value as OBDELIXExcelFunctionCategory).FunctionDescriptors;          
          // The target's index is looked up after the removal, so the dragged function lands just
          // before the target; for example, with [A, B, C], dropping C onto A gives [A, B] and
          // then [C, A, B], and dropping A onto C gives [B, C] and then [B, A, C].
          int dropIndex = fds.IndexOf(drop as OBDELIXExcelFunctionDescriptor);
          if (dropIndex > -1)
          {
            dropParentNode.Nodes.Insert(dropNode.Index, this.dragNode);            
            ((IList)fds).Insert(dropIndex, drag);
          }
        }
        else if (drag is OBDELIXExcelParameterDescriptor)
        {
          // A parameter dropped onto a function is appended, and that function's collection is
          // then replaced by a copy in the same clear-and-dispose way.
          OBDELIXExcelParameterDescriptors paramDescriptors = (drop as OBDELIXExcelFunctionDescriptor).ParameterDescriptors;
          dropNode.Nodes.Add(this.dragNode);
          paramDescriptors.Add(drag as OBDELIXExcelParameterDescriptor);
          TypeDescriptor.GetProperties(drop)["ParameterDescriptors"].SetValue(drop, paramDescriptors.Copy());
          ((IList)paramDescriptors).Clear();
          paramDescriptors.Dispose();
        }
      }
      else
      {
        // The remaining case is a parameter dropped onto another parameter: it is inserted just
        // before the target inside the target's function, and that function's collection is
        // replaced by a copy.
        TreeNode dropParentNode = dropNode.Parent;
        OBDELIXExcelFunctionDescriptor dropParentValue = (dropParentNode.Tag as ListItem).Value as OBDELIXExcelFunctionDescriptor;

        OBDELIXExcelParameterDescriptors paramDescriptors = dropParentValue.ParameterDescriptors;
        int dropIndex = paramDescriptors.IndexOf(drop as OBDELIXExcelParameterDescriptor);
        if (dropIndex > -1)
        {
          dropParentNode.Nodes.Insert(dropNode.Index, this.dragNode);

          ((IList)paramDescriptors).Insert(dropIndex, drag);
          TypeDescriptor.GetProperties(dropParentValue)["ParameterDescriptors"].
            SetValue(dropParentValue, paramDescriptors.Copy());
          ((IList)paramDescriptors).Clear();
          paramDescriptors.Dispose();
        }
      }
    }
  }
}
