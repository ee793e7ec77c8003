using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ObroVik.Design;

namespace ObroVik.MSO
{
	/// <summary>
	/// The common part of the ribbon components. Each kind names its Ribbon XML element
	/// (XmlType), the child collections it has (made in its constructor with NewCollection) and
	/// the kinds each of them takes (GetAllowedTypes, which the visual designer reads by
	/// reflection). Id names the component in the design-time preview.
	/// </summary>
	public abstract class OBDELIXRibbonCustomControl : Component, IADXRibbonComponent
	{
		private OBDELIXRibbonControlCollection controls;
		private OBDELIXRibbonControlCollection items;
		private OBDELIXRibbonControlCollection topItems;
		private OBDELIXRibbonControlCollection bottomItems;
		private OBDELIXRibbonControlCollection firstColumn;
		private OBDELIXRibbonControlCollection secondColumn;
		private OBDELIXRibbonControlCollection primaryItem;

		private readonly Type[] controlTypes;

		protected OBDELIXRibbonCustomControl()
			: this(null)
		{
		}

		/// <summary>A component whose Controls take the given kinds (none given: it has no Controls).</summary>
		protected OBDELIXRibbonCustomControl(params Type[] controlTypes)
		{
			this.Id = this.GetType().Name + "_" + Guid.NewGuid().ToString("N");
			if (controlTypes != null && controlTypes.Length > 0)
			{
				this.controlTypes = controlTypes;
				this.Controls = this.NewCollection();
			}
		}

		/// <summary>The Ribbon XML element of this kind ("tab", "group", "button" ...).</summary>
		[Browsable(false)]
		public abstract string XmlType { get; }

		public string Id { get; set; }

		[Browsable(false)]
		public OBDELIXRibbonCustomControl AsRibbon
		{
			get { return this; }
		}

		[Browsable(false)]
		public OBDELIXRibbonButton AsRibbonButton
		{
			get { return this as OBDELIXRibbonButton; }
		}

		[Browsable(false)]
		public OBDELIXRibbonControlCollection Collection { get; internal set; }

		/// <summary>The topmost component above this one (itself when no collection holds it).</summary>
		[Browsable(false)]
		public IADXRibbonComponent Root
		{
			get
			{
				OBDELIXRibbonCustomControl control = this;
				while (control.Collection != null && control.Collection.Owner != null)
					control = control.Collection.Owner;
				return control;
			}
		}

		[SupportedInVisualDesigner]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public virtual OBDELIXRibbonControlCollection Controls
		{
			get { return this.controls; }
			set { this.controls = this.Adopt(value); }
		}

		[SupportedInVisualDesigner]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXRibbonControlCollection Items
		{
			get { return this.items; }
			set { this.items = this.Adopt(value); }
		}

		[SupportedInVisualDesigner]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXRibbonControlCollection TopItems
		{
			get { return this.topItems; }
			set { this.topItems = this.Adopt(value); }
		}

		[SupportedInVisualDesigner]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXRibbonControlCollection BottomItems
		{
			get { return this.bottomItems; }
			set { this.bottomItems = this.Adopt(value); }
		}

		[SupportedInVisualDesigner]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXRibbonControlCollection FirstColumn
		{
			get { return this.firstColumn; }
			set { this.firstColumn = this.Adopt(value); }
		}

		[SupportedInVisualDesigner]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXRibbonControlCollection SecondColumn
		{
			get { return this.secondColumn; }
			set { this.secondColumn = this.Adopt(value); }
		}

		[SupportedInVisualDesigner]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXRibbonControlCollection PrimaryItem
		{
			get { return this.primaryItem; }
			set { this.primaryItem = this.Adopt(value); }
		}

		/// <summary>How many controls Controls may hold (0: no limit).</summary>
		[Browsable(false)]
		public int ControlsRestricted
		{
			get { return this.controls != null ? this.controls.Restricted : 0; }
		}

		[Browsable(false)]
		public virtual bool IsMovable
		{
			get { return true; }
		}

		[SupportedInVisualDesigner]
		public string Caption { get; set; } = string.Empty;
		[SupportedInVisualDesigner]
		public string Description { get; set; } = string.Empty;
		[SupportedInVisualDesigner]
		public string KeyTip { get; set; } = string.Empty;
		[SupportedInVisualDesigner]
		public string ScreenTip { get; set; } = string.Empty;
		[SupportedInVisualDesigner]
		public string SuperTip { get; set; } = string.Empty;
		public string Text { get; set; } = string.Empty;
		public string Title { get; set; } = string.Empty;
		public string SelectedItemId { get; set; } = string.Empty;
		public int SelectedItemIndex { get; set; } = -1;
		[SupportedInVisualDesigner]
		public bool Enabled { get; set; } = true;
		[SupportedInVisualDesigner]
		public bool Visible { get; set; } = true;
		[SupportedInVisualDesigner]
		public bool Pressed { get; set; }
		[SupportedInVisualDesigner]
		public bool ShowCaption { get; set; } = true;
		[SupportedInVisualDesigner]
		public int Image { get; set; } = -1;
		public ImageList ImageList { get; set; }
		public Color ImageTransparentColor { get; set; } = Color.Transparent;
		[SupportedInVisualDesigner]
		public OBDELIXRibbonXControlSize Size { get; set; } = OBDELIXRibbonXControlSize.Normal;
		public OBDELIXRibbons Ribbons { get; set; }

		/// <summary>Whether the collection of that name takes a component of control's kind.</summary>
		public bool IsControlAllowed(IADXRibbonComponent control, string collectionName)
		{
			Type[] types = this.GetAllowedTypes(collectionName);
			if (control == null || types == null)
				return false;
			foreach (Type type in types)
			{
				if (type.IsInstanceOfType(control))
					return true;
			}
			return false;
		}

		/// <summary>The kinds the collection of that name takes; null where there is no such collection.</summary>
		protected virtual Type[] GetAllowedTypes(string collectionName)
		{
			return collectionName == "Controls" ? this.controlTypes : null;
		}

		/// <summary>A new, empty child collection of this component.</summary>
		protected OBDELIXRibbonControlCollection NewCollection()
		{
			return new OBDELIXRibbonControlCollection(this);
		}

		private OBDELIXRibbonControlCollection Adopt(OBDELIXRibbonControlCollection collection)
		{
			if (collection != null)
				collection.SetOwner(this);
			return collection;
		}
	}
}
