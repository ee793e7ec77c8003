namespace ObroVik.Design
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;
	using Microsoft.Win32;
	using ObroVik.Projects.Common;

	/// <summary>
	/// The property-grid editor of the command bar, main menu, context menu, ribbon and Excel
	/// function category collections. It shows the edited component with its controls as a tree
	/// in the form that fits the component (OBDELIX{CommandBar,MainMenu,ContextMenu,Ribbon,
	/// ExcelCategory}EditorForm). OK keeps the edits and destroys the components the dialog removed;
	/// Cancel puts every collection of the tree back as it was and destroys the components created in
	/// the dialog.
	/// </summary>
	public class OBDELIXCustomTreeViewCollectionEditor : CollectionEditor
	{
		/// <summary>The editor whose dialog is open, or null.</summary>
		public static OBDELIXCustomTreeViewCollectionEditor ActiveInstance;

		private ITypeDescriptorContext editContext;
		private ArrayList instancesCreated;
		private ArrayList instancesRemoved;

		public OBDELIXCustomTreeViewCollectionEditor(Type type)
			: base(type)
		{
		}

		/// <summary>
		/// The form for the edited component: context.Instance is the component whose collection
		/// property is edited.
		/// </summary>
		protected virtual OBDELIXCustomCollectionForm CreateTreeViewForm(object instance)
		{
			if (instance is ObroVik.MSO.OBDELIXExcelFunctionCategory)
				return new OBDELIXExcelCategoryEditorForm(this);
			if (instance is ObroVik.MSO.IADXRibbonComponent)
				return new OBDELIXRibbonEditorForm(this);
			if (instance is ObroVik.MSO.OBDELIXMainMenu)
				return new OBDELIXMainMenuEditorForm(this);
			if (instance is ObroVik.MSO.OBDELIXContextMenu)
				return new OBDELIXContextMenuEditorForm(this);
			if (instance is ObroVik.MSO.OBDELIXCommandBar)
				return new OBDELIXCommandBarEditorForm(this);
			return null;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context == null || context.Instance == null || provider == null)
				return value;
			IWindowsFormsEditorService edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
			if (edSvc == null)
				return value;

			OBDELIXCustomTreeViewCollectionEditor lastInstance = ActiveInstance;
			ITypeDescriptorContext lastContext = this.editContext;
			ArrayList lastCreated = this.instancesCreated;
			ArrayList lastRemoved = this.instancesRemoved;
			this.editContext = context;
			this.instancesCreated = new ArrayList();
			this.instancesRemoved = new ArrayList();
			ActiveInstance = this;
			OBDELIXCustomCollectionForm form = null;
			try
			{
				form = this.CreateTreeViewForm(context.Instance);
				if (form == null)
					return value;
				ArrayList snapshot = TakeSnapshot(context.Instance, context.PropertyDescriptor);
				form.EditValue = value;
				if (edSvc.ShowDialog(form) == DialogResult.OK)
				{
					value = form.EditValue;
					// The dialog is closed: the designer's pane follows the changes below
					// (VisualDesigner leaves it alone while an editor is open).
					ActiveInstance = lastInstance;
					// The components the dialog removed go now that the removal is kept.
					foreach (object instance in this.instancesRemoved)
						this.DestroyNow(instance);
					if (context.PropertyDescriptor != null)
						context.OnComponentChanged();
				}
				else
					this.RestoreSnapshot(snapshot);
			}
			finally
			{
				if (form != null)
				{
					form.EditValue = null;
					form.Dispose();
				}
				this.editContext = lastContext;
				this.instancesCreated = lastCreated;
				this.instancesRemoved = lastRemoved;
				ActiveInstance = lastInstance;
			}
			return value;
		}

		internal ITypeDescriptorContext EditContext
		{
			get { return this.editContext; }
		}

		protected override object CreateInstance(Type itemType)
		{
			object instance = null;
			IDesignerHost host = this.GetEditService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null && typeof(IComponent).IsAssignableFrom(itemType))
				instance = host.CreateComponent(itemType);
			else
				instance = TypeDescriptor.CreateInstance(this.editContext, itemType, null, null);
			if (instance != null && this.instancesCreated != null)
				this.instancesCreated.Add(instance);
			return instance;
		}

		/// <summary>
		/// A component created in the dialog goes at once; one that was there before goes when the
		/// dialog closes with OK (Cancel puts it back).
		/// </summary>
		protected override void DestroyInstance(object instance)
		{
			// The forms copy the holding collection to its owner right after this, expecting the
			// removed control gone from it; the runtime's controls do not leave it on Dispose.
			IList holder = instance != null ? instance.GetType().GetProperty("Collection")?.GetValue(instance) as IList : null;
			if (holder != null)
				holder.Remove(instance);
			if (this.instancesRemoved != null && (this.instancesCreated == null || !this.instancesCreated.Contains(instance)))
			{
				if (!this.instancesRemoved.Contains(instance))
					this.instancesRemoved.Add(instance);
				return;
			}
			this.DestroyNow(instance);
		}

		private void DestroyNow(object instance)
		{
			IDesignerHost host = this.GetEditService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null && instance is IComponent)
			{
				if (((IComponent)instance).Site != null)
					host.DestroyComponent((IComponent)instance);
			}
			else if (instance is IDisposable)
				((IDisposable)instance).Dispose();
			if (this.instancesCreated != null)
				this.instancesCreated.Remove(instance);
		}

		internal object GetEditService(Type serviceType)
		{
			return this.editContext != null ? this.editContext.GetService(serviceType) : null;
		}

		internal object[] GetItemsOf(object editValue)
		{
			return this.GetItems(editValue);
		}

		internal object SetItemsOf(object editValue, object[] value)
		{
			return this.SetItems(editValue, value);
		}

		internal object CreateInstanceOf(Type itemType)
		{
			return this.CreateInstance(itemType);
		}

		internal void DestroyInstanceOf(object instance)
		{
			this.DestroyInstance(instance);
		}

		internal bool CanRemoveInstanceOf(object value)
		{
			return this.CanRemoveInstance(value);
		}

		/// <summary>
		/// One collection of the edited tree as it was when the dialog opened: the component, its
		/// collection property and the items in order.
		/// </summary>
		private class CollectionState
		{
			public object Component;
			public PropertyDescriptor Property;
			public object[] Items;
		}

		/// <summary>
		/// Records every collection reachable from the edited component: its collection-typed
		/// properties, and those of each component in them.
		/// </summary>
		private static ArrayList TakeSnapshot(object root, PropertyDescriptor rootProperty)
		{
			ArrayList states = new ArrayList();
			Hashtable visited = new Hashtable();
			Snapshot(root, states, visited);
			return states;
		}

		private static void Snapshot(object component, ArrayList states, Hashtable visited)
		{
			if (component == null || visited.ContainsKey(component))
				return;
			visited[component] = true;
			foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(component))
			{
				if (!typeof(IList).IsAssignableFrom(pd.PropertyType) || pd.PropertyType.IsArray)
					continue;
				IList list = null;
				try
				{
					list = pd.GetValue(component) as IList;
				}
				catch
				{
				}
				if (list == null)
					continue;
				object[] items = new object[list.Count];
				list.CopyTo(items, 0);
				bool components = false;
				foreach (object item in items)
					if (item is IComponent)
						components = true;
				if (!components && items.Length > 0)
					continue;
				CollectionState state = new CollectionState();
				state.Component = component;
				state.Property = pd;
				state.Items = items;
				states.Add(state);
				foreach (object item in items)
					Snapshot(item, states, visited);
			}
		}

		/// <summary>
		/// Cancel: each recorded collection gets its items back in their order, and the components
		/// created while the dialog was open, and not in a recorded collection, are destroyed.
		/// </summary>
		private void RestoreSnapshot(ArrayList states)
		{
			Hashtable kept = new Hashtable();
			foreach (CollectionState state in states)
			{
				foreach (object item in state.Items)
					kept[item] = true;
				IList list = null;
				try
				{
					list = state.Property.GetValue(state.Component) as IList;
				}
				catch
				{
				}
				if (list == null || SameItems(list, state.Items))
					continue;
				list.Clear();
				foreach (object item in state.Items)
					list.Add(item);
			}
			if (this.instancesCreated != null)
			{
				foreach (object instance in (ArrayList)this.instancesCreated.Clone())
				{
					if (!kept.ContainsKey(instance))
						this.DestroyNow(instance);
				}
			}
		}

		private static bool SameItems(IList list, object[] items)
		{
			if (list.Count != items.Length)
				return false;
			for (int i = 0; i < items.Length; i++)
				if (!object.ReferenceEquals(list[i], items[i]))
					return false;
			return true;
		}

		/// <summary>
		/// The tree-view dialog the five editor forms build on: a tree of the edited component
		/// (listBox) with a property grid, up/down/left/right and remove buttons, OK and Cancel,
		/// a top panel for the form's own toolbar and a left panel for a preview. It keeps the
		/// dialog's size per form (DesignerID) in the user's settings.
		/// </summary>
		public class OBDELIXCustomCollectionForm : Form
		{
			protected Panel topPanel;
			protected Panel leftPanel;
			protected TableLayoutPanel overArchingTableLayoutPanel;
			protected Label membersLabel;
			protected Label propertiesLabel;
			protected TreeView listBox;
			protected PropertyGrid propertyBrowser;
			protected Button upButton;
			protected Button downButton;
			protected Button leftButton;
			protected Button rightButton;
			protected Button removeButton;
			protected Button addButton;
			protected Button addDownButton;
			protected Button okButton;
			protected Button cancelButton;
			protected Button helpButton;
			protected GroupBox groupBox1;
			private FlowLayoutPanel moveButtonsPanel;
			private FlowLayoutPanel dialogButtonsPanel;

			/// <summary>Space between the top panel and the table below it.</summary>
			protected int originalTableShift = 4;
			/// <summary>Space between the left panel and the table beside it.</summary>
			protected int originalTableShift2 = 4;
			/// <summary>The table's width as the base form lays it out.</summary>
			protected int originalTableWidth;

			/// <summary>Set when the dialog changed the collection.</summary>
			protected bool dirty;
			/// <summary>Set when Items was written.</summary>
			protected bool collectionUpdated;
			/// <summary>While set, UpdateEnabled does nothing.</summary>
			protected bool lockUpdates;
			/// <summary>The components created in the dialog into the edited collection.</summary>
			protected ArrayList createdItems;
			/// <summary>The components shown when the dialog opened.</summary>
			protected ArrayList originalItems;
			/// <summary>The node being dragged in the tree.</summary>
			protected TreeNode dragNode;

			private readonly OBDELIXCustomTreeViewCollectionEditor editor;
			private object editValue;
			private bool designerCreated;
			private IComponentChangeService changeService;

			public OBDELIXCustomCollectionForm()
			{
				this.InitializeBase();
			}

			public OBDELIXCustomCollectionForm(OBDELIXCustomTreeViewCollectionEditor editor)
			{
				this.editor = editor;
				this.InitializeBase();
			}

			private void InitializeBase()
			{
				this.topPanel = new Panel();
				this.leftPanel = new Panel();
				this.overArchingTableLayoutPanel = new TableLayoutPanel();
				this.membersLabel = new Label();
				this.propertiesLabel = new Label();
				this.listBox = new TreeView();
				this.propertyBrowser = new PropertyGrid();
				this.upButton = new Button();
				this.downButton = new Button();
				this.leftButton = new Button();
				this.rightButton = new Button();
				this.removeButton = new Button();
				this.addButton = new Button();
				this.addDownButton = new Button();
				this.okButton = new Button();
				this.cancelButton = new Button();
				this.helpButton = new Button();
				this.groupBox1 = new GroupBox();
				this.moveButtonsPanel = new FlowLayoutPanel();
				this.dialogButtonsPanel = new FlowLayoutPanel();
				this.topPanel.SuspendLayout();
				this.overArchingTableLayoutPanel.SuspendLayout();
				this.SuspendLayout();

				this.ClientSize = new Size(665, 554);

				this.topPanel.Location = new Point(0, 0);
				this.topPanel.Size = new Size(665, 100);
				this.topPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

				this.leftPanel.Location = new Point(0, 0);
				this.leftPanel.Size = new Size(0, 554);
				this.leftPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
				this.leftPanel.Visible = false;

				this.membersLabel.AutoSize = true;
				this.membersLabel.Text = "&Members:";
				this.propertiesLabel.AutoSize = true;
				this.propertiesLabel.Text = "&Properties:";

				this.listBox.Dock = DockStyle.Fill;
				this.listBox.HideSelection = false;
				this.listBox.AllowDrop = true;
				this.listBox.AfterSelect += new TreeViewEventHandler(this.listBox_AfterSelect);
				this.listBox.ItemDrag += new ItemDragEventHandler(this.listBox_ItemDrag);
				this.listBox.DragOver += new DragEventHandler(this.listBox_DragOver);
				this.listBox.DragDrop += new DragEventHandler(this.listBox_DragDrop);
				this.listBox.KeyDown += new KeyEventHandler(this.listBox_KeyDown);

				this.propertyBrowser.Dock = DockStyle.Fill;
				this.propertyBrowser.HelpVisible = true;
				this.propertyBrowser.ToolbarVisible = true;
				this.propertyBrowser.PropertyValueChanged += new PropertyValueChangedEventHandler(this.propertyBrowser_PropertyValueChanged);

				this.InitButton(this.upButton, "Move Up", new EventHandler(this.upButton_Click));
				this.InitButton(this.downButton, "Move Down", new EventHandler(this.downButton_Click));
				this.InitButton(this.leftButton, "Move Left", new EventHandler(this.leftButton_Click));
				this.InitButton(this.rightButton, "Move Right", new EventHandler(this.rightButton_Click));
				this.InitButton(this.removeButton, "Remove", new EventHandler(this.removeButton_Click));
				this.addButton.Visible = false;
				this.addDownButton.Visible = false;
				this.moveButtonsPanel.FlowDirection = FlowDirection.TopDown;
				this.moveButtonsPanel.AutoSize = true;
				this.moveButtonsPanel.Controls.AddRange(new Control[] { this.upButton, this.downButton, this.leftButton, this.rightButton, this.removeButton, this.addButton, this.addDownButton });

				this.okButton.Text = "OK";
				this.okButton.DialogResult = DialogResult.OK;
				this.okButton.Size = new Size(75, 23);
				this.cancelButton.Text = "Cancel";
				this.cancelButton.DialogResult = DialogResult.Cancel;
				this.cancelButton.Size = new Size(75, 23);
				this.helpButton.Text = "Help";
				this.helpButton.Size = new Size(75, 23);
				this.helpButton.Visible = false;
				this.dialogButtonsPanel.FlowDirection = FlowDirection.RightToLeft;
				this.dialogButtonsPanel.Dock = DockStyle.Fill;
				this.dialogButtonsPanel.Controls.AddRange(new Control[] { this.helpButton, this.cancelButton, this.okButton });
				this.groupBox1.Height = 2;
				this.groupBox1.Dock = DockStyle.Fill;

				this.overArchingTableLayoutPanel.ColumnCount = 3;
				this.overArchingTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
				this.overArchingTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
				this.overArchingTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
				this.overArchingTableLayoutPanel.RowCount = 4;
				this.overArchingTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				this.overArchingTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
				this.overArchingTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 8F));
				this.overArchingTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
				this.overArchingTableLayoutPanel.Controls.Add(this.membersLabel, 0, 0);
				this.overArchingTableLayoutPanel.Controls.Add(this.propertiesLabel, 2, 0);
				this.overArchingTableLayoutPanel.Controls.Add(this.listBox, 0, 1);
				this.overArchingTableLayoutPanel.Controls.Add(this.moveButtonsPanel, 1, 1);
				this.overArchingTableLayoutPanel.Controls.Add(this.propertyBrowser, 2, 1);
				this.overArchingTableLayoutPanel.Controls.Add(this.groupBox1, 0, 2);
				this.overArchingTableLayoutPanel.SetColumnSpan(this.groupBox1, 3);
				this.overArchingTableLayoutPanel.Controls.Add(this.dialogButtonsPanel, 0, 3);
				this.overArchingTableLayoutPanel.SetColumnSpan(this.dialogButtonsPanel, 3);
				this.overArchingTableLayoutPanel.Location = new Point(this.originalTableShift2, this.topPanel.Height + this.originalTableShift);
				this.overArchingTableLayoutPanel.Size = new Size(665 - 2 * this.originalTableShift2, 554 - this.topPanel.Height - 2 * this.originalTableShift);
				this.overArchingTableLayoutPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				this.originalTableWidth = this.overArchingTableLayoutPanel.Width;

				this.AcceptButton = this.okButton;
				this.CancelButton = this.cancelButton;
				this.Controls.Add(this.overArchingTableLayoutPanel);
				this.Controls.Add(this.topPanel);
				this.Controls.Add(this.leftPanel);
				this.FormBorderStyle = FormBorderStyle.Sizable;
				this.MinimizeBox = false;
				this.MaximizeBox = false;
				this.ShowIcon = false;
				this.ShowInTaskbar = false;
				this.StartPosition = FormStartPosition.CenterParent;
				this.MinimumSize = new Size(500, 400);
				this.topPanel.ResumeLayout(false);
				this.overArchingTableLayoutPanel.ResumeLayout(false);
				this.overArchingTableLayoutPanel.PerformLayout();
				this.ResumeLayout(false);
			}

			private void InitButton(Button button, string text, EventHandler click)
			{
				button.Text = text;
				button.Size = new Size(80, 23);
				button.Click += click;
			}

			// ---- the edited collection ----------------------------------------------------

			/// <summary>The context of the property being edited.</summary>
			protected ITypeDescriptorContext Context
			{
				get { return this.editor != null ? this.editor.EditContext : null; }
			}

			/// <summary>
			/// The collection being edited. Setting it (before the dialog shows) creates the
			/// preview once and rebuilds the tree through OnEditValueChanged.
			/// </summary>
			public object EditValue
			{
				get { return this.editValue; }
				set
				{
					this.editValue = value;
					if (value == null)
						return;
					this.dirty = false;
					this.collectionUpdated = false;
					this.createdItems = null;
					if (!this.designerCreated)
					{
						this.designerCreated = true;
						this.CreateDesigner();
					}
					this.OnEditValueChanged();
				}
			}

			/// <summary>The items of the edited collection; setting writes them into it.</summary>
			protected object[] Items
			{
				get { return this.editor != null ? this.editor.GetItemsOf(this.editValue) : new object[0]; }
				set
				{
					if (this.editor != null)
						this.editValue = this.editor.SetItemsOf(this.editValue, value);
					this.collectionUpdated = true;
				}
			}

			/// <summary>False when the edited component is inherited read-only.</summary>
			protected bool CollectionEditable
			{
				get
				{
					ITypeDescriptorContext context = this.Context;
					if (context != null && context.Instance != null)
					{
						InheritanceAttribute inheritance = (InheritanceAttribute)TypeDescriptor.GetAttributes(context.Instance)[typeof(InheritanceAttribute)];
						if (inheritance != null && inheritance.InheritanceLevel == InheritanceLevel.InheritedReadOnly)
							return false;
					}
					if (this.editValue != null)
					{
						ReadOnlyAttribute readOnly = (ReadOnlyAttribute)TypeDescriptor.GetAttributes(this.editValue)[typeof(ReadOnlyAttribute)];
						if (readOnly != null && readOnly.IsReadOnly)
							return false;
					}
					return true;
				}
			}

			protected object CreateInstance(Type itemType)
			{
				return this.editor != null ? this.editor.CreateInstanceOf(itemType) : Activator.CreateInstance(itemType);
			}

			protected void DestroyInstance(object instance)
			{
				if (this.editor != null)
					this.editor.DestroyInstanceOf(instance);
			}

			protected bool CanRemoveInstance(object value)
			{
				return this.editor == null || this.editor.CanRemoveInstanceOf(value);
			}

			protected void DisplayError(Exception e)
			{
				IUIService uiService = this.GetService(typeof(IUIService)) as IUIService;
				if (uiService != null)
					uiService.ShowError(e);
				else
					MessageBox.Show(this, e.Message, "ObroVik .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			protected new object GetService(Type serviceType)
			{
				return this.editor != null ? this.editor.GetEditService(serviceType) : null;
			}

			/// <summary>"Name" of the item's component, else its type name.</summary>
			protected string GetDisplayShortText(ListItem item)
			{
				object value = item != null ? item.Value : null;
				if (value == null)
					return string.Empty;
				IComponent component = value as IComponent;
				if (component != null && component.Site != null && !string.IsNullOrEmpty(component.Site.Name))
					return component.Site.Name;
				PropertyDescriptor name = TypeDescriptor.GetProperties(value)["Name"];
				if (name != null && name.PropertyType == typeof(string))
				{
					string text = name.GetValue(value) as string;
					if (!string.IsNullOrEmpty(text))
						return text;
				}
				return value.GetType().Name;
			}

			/// <summary>"Name (Type)" of the item's component.</summary>
			protected string GetDisplayText(ListItem item)
			{
				object value = item != null ? item.Value : null;
				if (value == null)
					return string.Empty;
				string shortText = this.GetDisplayShortText(item);
				string typeName = value.GetType().Name;
				return shortText == typeName ? typeName : shortText + " (" + typeName + ")";
			}

			// ---- virtuals of the forms ----------------------------------------------------

			/// <summary>Creates the form's preview of the edited component.</summary>
			internal virtual void CreateDesigner()
			{
			}

			internal virtual void DestroyDesigner()
			{
			}

			/// <summary>The name the dialog's size is kept under.</summary>
			internal virtual string DesignerID()
			{
				return this.GetType().Name;
			}

			/// <summary>The preview selected the control with this tag.</summary>
			internal virtual void DoControlSelect(string controlID)
			{
			}

			/// <summary>The preview changed its size.</summary>
			internal virtual void DoBarResize(int width, int height)
			{
			}

			protected virtual void OnEditValueChanged()
			{
			}

			/// <summary>Enables the move and remove buttons for the selected node.</summary>
			protected virtual void UpdateEnabled()
			{
				TreeNode node = this.listBox.SelectedNode;
				bool editable = node != null && this.CollectionEditable;
				this.leftButton.Enabled = editable && node.Parent != null && node.Parent.Parent != null;
				this.rightButton.Enabled = editable && node.PrevNode != null;
				this.removeButton.Enabled = editable && node.Parent != null && this.IsRemoveItemAllowed();
			}

			protected virtual bool IsRemoveItemAllowed()
			{
				return true;
			}

			protected virtual ImageList GetImages()
			{
				return null;
			}

			protected virtual void UpButtonClick(object sender, EventArgs e)
			{
				this.UpdateEnabled();
			}

			protected virtual void DownButtonClick(object sender, EventArgs e)
			{
				this.UpdateEnabled();
			}

			protected virtual void LeftButtonClick(object sender, EventArgs e)
			{
				this.UpdateEnabled();
			}

			protected virtual void RightButtonClick(object sender, EventArgs e)
			{
				this.UpdateEnabled();
			}

			protected virtual void RemoveButtonClick(object sender, EventArgs e)
			{
				this.UpdateEnabled();
			}

			/// <summary>Sets e.Effect to Move when the dragged node may land on dropNode.</summary>
			protected virtual void DragOverCondition(TreeNode dropNode, DragEventArgs e)
			{
			}

			/// <summary>Moves the dragged node (and its component) onto dropNode.</summary>
			protected virtual void DragDropCondition(TreeNode dropNode, DragEventArgs e)
			{
			}

			/// <summary>A component of the edited tree changed (property grid, or a form's own edit).</summary>
			protected virtual void ComponentChanged(ComponentChangedEventArgs e)
			{
			}

			/// <summary>Applies the kept settings; the forms also lay out their panels here.</summary>
			protected virtual void RestoreSettings()
			{
				this.RestoreSize();
			}

			/// <summary>
			/// The kept settings "width,height[,left,top[,form's own]]" before they are applied;
			/// false keeps the dialog as it is.
			/// </summary>
			protected virtual bool OnLoadSetting(string[] settings)
			{
				return true;
			}

			/// <summary>The form's own part of the kept settings.</summary>
			protected virtual string OnSaveSetting()
			{
				return null;
			}

			// ---- helpers ------------------------------------------------------------------

			/// <summary>Row height of the tree from its images and font.</summary>
			protected void AdjustListBoxItemHeight()
			{
				int height = this.listBox.Font.Height + 4;
				ImageList images = this.GetImages();
				if (images != null)
					height = Math.Max(height, images.ImageSize.Height + 2);
				if (height % 2 != 0)
					height++;
				this.listBox.ItemHeight = height;
			}

			/// <summary>Applies the dialog size and place kept under DesignerID.</summary>
			protected void RestoreSize()
			{
				string saved = null;
				try
				{
					using (RegistryKey key = Registry.CurrentUser.OpenSubKey(OBDELIXConstants.obdelixProductSettingsRegKey + "Designers"))
					{
						if (key != null)
							saved = key.GetValue(this.DesignerID()) as string;
					}
				}
				catch
				{
				}
				if (string.IsNullOrEmpty(saved))
					return;
				string[] settings = saved.Split(',');
				if (settings.Length < 2 || !this.OnLoadSetting(settings))
					return;
				int width, height, left, top;
				if (int.TryParse(settings[0].Trim(), out width) && int.TryParse(settings[1].Trim(), out height))
					this.Size = new Size(Math.Max(width, this.MinimumSize.Width), Math.Max(height, this.MinimumSize.Height));
				if (settings.Length >= 4 && int.TryParse(settings[2].Trim(), out left) && int.TryParse(settings[3].Trim(), out top))
				{
					Rectangle area = Screen.GetWorkingArea(new Point(left, top));
					if (area.Contains(left, top))
					{
						this.StartPosition = FormStartPosition.Manual;
						this.Location = new Point(left, top);
					}
				}
			}

			private void SaveSize()
			{
				try
				{
					string settings = this.Size.Width + "," + this.Size.Height + "," + this.Location.X + "," + this.Location.Y;
					string own = this.OnSaveSetting();
					if (!string.IsNullOrEmpty(own))
						settings += "," + own;
					using (RegistryKey key = Registry.CurrentUser.CreateSubKey(OBDELIXConstants.obdelixProductSettingsRegKey + "Designers"))
					{
						key.SetValue(this.DesignerID(), settings);
					}
				}
				catch
				{
				}
			}

			// ---- form life ----------------------------------------------------------------

			protected override void OnLoad(EventArgs e)
			{
				base.OnLoad(e);
				this.RestoreSettings();
				this.changeService = this.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
				if (this.changeService != null)
					this.changeService.ComponentChanged += new ComponentChangedEventHandler(this.changeService_ComponentChanged);
				this.UpdateEnabled();
			}

			protected override void OnFormClosed(FormClosedEventArgs e)
			{
				if (this.changeService != null)
				{
					this.changeService.ComponentChanged -= new ComponentChangedEventHandler(this.changeService_ComponentChanged);
					this.changeService = null;
				}
				this.SaveSize();
				base.OnFormClosed(e);
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && this.designerCreated)
				{
					this.designerCreated = false;
					this.DestroyDesigner();
				}
				base.Dispose(disposing);
			}

			private void changeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
			{
				if (e.Member != null)
					this.ComponentChanged(e);
			}

			private void listBox_AfterSelect(object sender, TreeViewEventArgs e)
			{
				ListItem item = e.Node != null ? e.Node.Tag as ListItem : null;
				this.propertyBrowser.SelectedObject = item != null ? item.Value : null;
				this.UpdateEnabled();
			}

			private void propertyBrowser_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
			{
				this.dirty = true;
				// Without the host's change service the grid's edits are passed on here.
				if (this.changeService == null && e.ChangedItem != null && e.ChangedItem.PropertyDescriptor != null)
				{
					object component = this.propertyBrowser.SelectedObject;
					this.ComponentChanged(new ComponentChangedEventArgs(component, e.ChangedItem.PropertyDescriptor, e.OldValue, e.ChangedItem.Value));
				}
			}

			private void upButton_Click(object sender, EventArgs e)
			{
				if (this.listBox.SelectedNode != null && this.listBox.SelectedNode.Parent != null)
					this.UpButtonClick(sender, e);
			}

			private void downButton_Click(object sender, EventArgs e)
			{
				if (this.listBox.SelectedNode != null && this.listBox.SelectedNode.Parent != null)
					this.DownButtonClick(sender, e);
			}

			private void leftButton_Click(object sender, EventArgs e)
			{
				if (this.listBox.SelectedNode != null)
					this.LeftButtonClick(sender, e);
			}

			private void rightButton_Click(object sender, EventArgs e)
			{
				if (this.listBox.SelectedNode != null)
					this.RightButtonClick(sender, e);
			}

			private void removeButton_Click(object sender, EventArgs e)
			{
				if (this.listBox.SelectedNode != null && this.IsRemoveItemAllowed())
					this.RemoveButtonClick(sender, e);
			}

			private void listBox_KeyDown(object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Delete && e.Modifiers == Keys.None)
				{
					this.removeButton_Click(this.removeButton, EventArgs.Empty);
					e.Handled = true;
				}
			}

			private void listBox_ItemDrag(object sender, ItemDragEventArgs e)
			{
				TreeNode node = e.Item as TreeNode;
				if (node == null || node.Parent == null || !this.CollectionEditable)
					return;
				this.dragNode = node;
				this.listBox.SelectedNode = node;
				this.listBox.DoDragDrop(node, DragDropEffects.Move);
				this.dragNode = null;
			}

			/// <summary>The node under the cursor that the dragged node may be dropped on.</summary>
			private TreeNode GetDropNode(DragEventArgs e)
			{
				if (this.dragNode == null)
					return null;
				TreeNode dropNode = this.listBox.GetNodeAt(this.listBox.PointToClient(new Point(e.X, e.Y)));
				for (TreeNode node = dropNode; node != null; node = node.Parent)
				{
					if (node == this.dragNode)
						return null;
				}
				return dropNode;
			}

			private void listBox_DragOver(object sender, DragEventArgs e)
			{
				e.Effect = DragDropEffects.None;
				TreeNode dropNode = this.GetDropNode(e);
				if (dropNode != null)
				{
					this.listBox.SelectedNode = dropNode;
					this.DragOverCondition(dropNode, e);
				}
			}

			private void listBox_DragDrop(object sender, DragEventArgs e)
			{
				TreeNode dropNode = this.GetDropNode(e);
				if (dropNode == null)
					return;
				e.Effect = DragDropEffects.None;
				this.DragOverCondition(dropNode, e);
				if (e.Effect != DragDropEffects.Move)
					return;
				TreeNode moved = this.dragNode;
				this.DropNode(dropNode, e);
				this.listBox.SelectedNode = moved;
				this.UpdateEnabled();
			}

			/// <summary>
			/// Moves the dragged node onto dropNode as a drag and drop does, after the form's
			/// DragOverCondition allowed it; false when it did not.
			/// </summary>
			internal bool MoveNode(TreeNode node, TreeNode dropNode)
			{
				this.dragNode = node;
				try
				{
					DragEventArgs e = new DragEventArgs(null, 0, 0, 0, DragDropEffects.Move, DragDropEffects.None);
					this.DragOverCondition(dropNode, e);
					if (e.Effect != DragDropEffects.Move)
						return false;
					this.DropNode(dropNode, e);
					this.listBox.SelectedNode = node;
					this.UpdateEnabled();
					return true;
				}
				finally
				{
					this.dragNode = null;
				}
			}

			private void DropNode(TreeNode dropNode, DragEventArgs e)
			{
				this.listBox.BeginUpdate();
				try
				{
					this.DragDropCondition(dropNode, e);
					this.dirty = true;
				}
				catch (Exception ex)
				{
					this.DisplayError(ex);
				}
				finally
				{
					this.listBox.EndUpdate();
				}
			}

			/// <summary>A node's Tag: the component it shows.</summary>
			protected class ListItem
			{
				private readonly object value;

				public ListItem(object value)
				{
					this.value = value;
				}

				public object Value
				{
					get { return this.value; }
				}

				public override string ToString()
				{
					return this.value != null ? this.value.ToString() : string.Empty;
				}
			}

			/// <summary>
			/// The site of the property grid: it gives the grid the services of the edited
			/// property's context (the designer host, the change service).
			/// </summary>
			protected class PropertyGridSite : ISite
			{
				private readonly IServiceProvider serviceProvider;
				private readonly IComponent component;
				private bool inGetService;

				public PropertyGridSite(IServiceProvider serviceProvider, IComponent component)
				{
					this.serviceProvider = serviceProvider;
					this.component = component;
				}

				public IComponent Component { get { return this.component; } }
				public IContainer Container { get { return null; } }
				public bool DesignMode { get { return false; } }
				public string Name { get { return null; } set { } }

				public object GetService(Type serviceType)
				{
					if (!this.inGetService && this.serviceProvider != null)
					{
						try
						{
							this.inGetService = true;
							return this.serviceProvider.GetService(serviceType);
						}
						finally
						{
							this.inGetService = false;
						}
					}
					return null;
				}
			}
		}
	}
}
