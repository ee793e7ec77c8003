/*
 * Mirrors edits made in a command bar designer pane onto an external COM command bar designer,
 * passing each control id to it as a decimal string. The COM object is created lazily by
 * CreateView, picked by process bitness, and held in static fields with its event sink, so all
 * instances share one object. Every forwarding method returns early when that object is absent.
 * Controls other than groups and main menus are held in newControlsList until SetParentControlView
 * gives them a parent, and only then added. If creating the command bar fails, designerFailed
 * blocks every later CreateView.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ObroVik.MSO;

namespace ObroVik.Design
{
	[ComVisible(false)]
	internal class MSOCommandBarImpl : PresentationLayer
	{
		/// <summary>
		/// Handed to the event sink once the command bar exists, and used by the Style case to look
		/// up a control's type name.
		/// </summary>
		private DesignerPaneBase pane;

		/// <summary>
		/// Static, so a DestroyView on any instance releases the object for all of them.
		/// </summary>
		private static IADXCommandBar commandbarDesigner;
		private static DesignerEvents_SinkHelper designerEvents;
		/// <summary>
		/// Set only when CreateCommandBar throws; nothing shown resets it, so the designer is not
		/// retried for the life of the process.
		/// </summary>
		private static bool designerFailed;
		
		/// <summary>
		/// Its window handle hosts the command bar created by CreateView.
		/// </summary>
		private System.Windows.Forms.Control parent;


		/// <summary>
		/// Numeric values sent to the designer as a button's Style; TranslateButtonStyle maps the
		/// string names onto them.
		/// </summary>
		private enum InternalButtonStyle
		{
			baButtonAutomatic = 0,
			baButtonIcon = 1,
			baButtonCaption = 2,
			baButtonIconAndCaption = 3,
			baButtonIconAndWrapCaption = 4,
			baButtonIconAndCaptionBellow = 5,
			baButtonWrapCaption = 6,
			baButtonIconAndWrapCaptionBellow = 7
		}

		public MSOCommandBarImpl(DesignerPaneBase pane, System.Windows.Forms.Control parent)
		{
			this.pane = pane;
			this.parent = parent;
		}

		public override void CreateView()
		{
			if (designerFailed)
				return;

			if (commandbarDesigner == null)
			{
				// Marshal.SizeOf(IntPtr) is 8 in a 64-bit process, which selects the 64-bit
				// ProgID; passing false makes an unregistered ProgID return null instead of
				// throwing.
				Type type = Type.GetTypeFromProgID((Marshal.SizeOf(typeof(IntPtr)) == 8) ?
					"ObdelixNETDesign64.ObdelixCommandBar" : "ObdelixNETDesign.ObdelixCommandBar", false);
				
				if (type != null)
				{
					commandbarDesigner = Activator.CreateInstance(type) as IADXCommandBar;
					designerEvents = new DesignerEvents_SinkHelper();
					designerEvents.ConnectTo(commandbarDesigner);
				}
			}

			// Reached when the ProgID is not registered or the instance does not implement
			// IADXCommandBar; the view then simply stays absent.
			if (commandbarDesigner == null)
				return;
			
			try
			{
				commandbarDesigner.CreateCommandBar((int)parent.Handle, OBDELIXDockingStyle.ds_None);
				// The sink's Pane is replaced on each successful creation, so events go to the
				// pane that created the view most recently.
				if (designerEvents != null)
					designerEvents.Pane = this.pane;
			}
			catch
			{
				// The failure is recorded before teardown and rethrown, so the caller sees the
				// error and later calls no longer try.
				designerFailed = true;
				DestroyView();
				throw;
			}
		}

		/// <summary>
		/// Disconnects and disposes the event sink before destroying the bar and releasing the COM
		/// object; clearing the fields lets the next CreateView build a new object unless
		/// designerFailed is set.
		/// </summary>
		public override void DestroyView()
		{
			if (commandbarDesigner == null)
				return;
			if (designerEvents != null)
			{
				designerEvents.RemoveConnection();
				designerEvents.Dispose();
				designerEvents = null;
			}
			commandbarDesigner.DestroyCommandBar();
			Marshal.ReleaseComObject(commandbarDesigner);
			commandbarDesigner = null;
		}
		
		public override void UserPreferenceChanged()
		{
		}

		/// <summary>
		/// Remembered so that EndUpdateView passes the same id as the matching BeginUpdate;
		/// EndUpdateView's own argument is ignored.
		/// </summary>
		private string beginUpdateControlId = string.Empty;

		public override void BeginUpdateView(int controlId)
		{
			if (commandbarDesigner == null)
				return;
			// Example: controlId 0 becomes an empty string, while 42 becomes "42".
			beginUpdateControlId = ((controlId != 0) ? controlId.ToString() : string.Empty);
			commandbarDesigner.ToolBar.BeginUpdate(this.beginUpdateControlId);
		}
		
		public override void EndUpdateView(int controlId)
		{
			if (commandbarDesigner == null)
				return;
			commandbarDesigner.ToolBar.EndUpdate(this.beginUpdateControlId);
		}

		/// <summary>
		/// Keyed by control id, holding the OBDELIXControlType of controls that have been created
		/// but not yet placed under a parent.
		/// </summary>
		private SortedList newControlsList = new SortedList();

		public override void AddControlView(string typeName, int controlId)
		{
			if (commandbarDesigner == null)
				return;
			OBDELIXControlType ctType = this.GetControlType(typeName);
			// Groups and main menus are added at once with an empty parent id; any other control
			// waits here for SetParentControlView.
			if (ctType == OBDELIXControlType.tc_Group || ctType == OBDELIXControlType.tc_MainMenu)
				commandbarDesigner.ToolBar.AddControl(ctType, string.Empty, controlId.ToString(), string.Empty);
			else
				this.newControlsList[(object)controlId] = (object)this.GetControlType(typeName);
		}

		public override void SetParentControlView(int newParentId, int controlId, int index, string collectionName)
		{
			if (commandbarDesigner == null)
				return;
			// A pending control is added under its new parent, and index is not used for that
			// first add; the finally removes the entry even if AddControl throws, so a later call
			// treats the control as existing and uses SetParent.
			if (this.newControlsList.ContainsKey((object)controlId))
			{
				try
				{
					commandbarDesigner.ToolBar.AddControl((OBDELIXControlType)this.newControlsList[(object)controlId], newParentId.ToString(), controlId.ToString(), string.Empty);
				}
				finally
				{
					this.newControlsList.Remove((object)controlId);
				}
			}
			else
				commandbarDesigner.ToolBar.SetParent(newParentId.ToString(), controlId.ToString(), index);
		}
		
		public override void DeleteControlView(int controlId, int parentId)
		{
			if (commandbarDesigner == null)
				return;
			commandbarDesigner.ToolBar.DeleteControl(controlId.ToString());
		}

		public override void SelectControlView(int controlId, string collectionName, int itemIndex)
		{
			if (commandbarDesigner == null)
				return;
			commandbarDesigner.ToolBar.SelectControl(controlId.ToString());
		}

		/// <summary>
		/// Any unrecognised style string falls back to baButtonAutomatic.
		/// </summary>
		private InternalButtonStyle TranslateButtonStyle(string style)
		{
			switch (style)
			{
				case "obdelixMsoButtonAutomatic":
					return InternalButtonStyle.baButtonAutomatic;
				case "obdelixMsoButtonCaption":
					return InternalButtonStyle.baButtonCaption;
				case "obdelixMsoButtonIcon":
					return InternalButtonStyle.baButtonIcon;
				case "obdelixMsoButtonIconAndCaption":
					return InternalButtonStyle.baButtonIconAndCaption;
				case "obdelixMsoButtonIconAndCaptionBelow":
					return InternalButtonStyle.baButtonIconAndCaptionBellow;
				case "obdelixMsoButtonIconAndWrapCaption":
					return InternalButtonStyle.baButtonIconAndWrapCaption;
				case "obdelixMsoButtonIconAndWrapCaptionBelow":
					return InternalButtonStyle.baButtonIconAndWrapCaptionBellow;
				case "obdelixMsoButtonWrapCaption":
					return InternalButtonStyle.baButtonWrapCaption;
				default:
					return InternalButtonStyle.baButtonAutomatic;
			}
		}

		/// <summary>
		/// Each property name maps to a designer property type, and value is cast to the type that
		/// call expects, so a differently boxed value throws InvalidCastException; names not listed
		/// are ignored.
		/// </summary>
		public override void UpdateControlPropertyView(int controlId, string propName, object value)
		{
			if (commandbarDesigner == null)
				return;
			switch (propName)
			{
				case "BeginGroup":
					commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_BeginGroup, (bool)value);
					break;
				case "Caption":
					commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_Caption, (string)value);
					break;
				case "Enabled":
					commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_Enabled, (bool)value);
					break;
				case "Height":
					commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_Height, (int)value);
					break;
				case "Image":
					IPicture picture = (IPicture)null;
					// A value that is not a System.Drawing.Image sends a null picture; a converted
					// IPicture is released in finally, which runs even after the break inside try.
					try
					{
						if (value is System.Drawing.Image)
							picture = PictureConverter.ImageToIPicture(value as System.Drawing.Image);
						commandbarDesigner.ToolBar.UpdatePicture(controlId.ToString(), OBDELIXControlPropertyType.tp_Glyph, picture);
						break;
					}
					finally
					{
						if (picture != null)
							Marshal.ReleaseComObject((object)picture);
					}
				// ListIndex and SelectedItemIndex both set tp_SelectedItemIndex.
				case "ListIndex":
					commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_SelectedItemIndex, (int)value);
					break;
				case "Width":
					commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_Width, (int)value);
					break;
				case "Style":
					// Buttons get their style as an InternalButtonStyle parsed from the value's
					// string form, while other controls take it as an int.
					if (this.pane.GetControlTypeName(controlId).Equals("OBDELIXCommandBarButton"))
						commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_Style, (object)this.TranslateButtonStyle(value.ToString()));
					else
						commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_Style, (int)value);
					break;
				case "TooltipText":
					commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_ToolTip, (string)value);
					break;
				case "Visible":
					commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_Visible, (bool)value);
					break;
				case "State":
					commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_Pressed, (int)value);
					break;
				case "Text":
					commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_Text, (string)value);
					break;
				case "SelectedItemIndex":
					commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_SelectedItemIndex, (int)value);
					break;
				case "Items":
					commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_Items, (string)value);
					break;
				case "DropDownLines":
					commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_DropDownLines, (int)value);
					break;
				case "DropDownWidth":
					commandbarDesigner.ToolBar.UpdateProp(controlId.ToString(), OBDELIXControlPropertyType.tp_DropDownWidth, (int)value);
					break;
			}
		}

		/// <summary>
		/// Several host type names share one designer type; an unknown name returns the enum's
		/// default value.
		/// </summary>
		private OBDELIXControlType GetControlType(string typeName)
		{
			switch (typeName)
			{
				case "OBDELIXCommandBar":
				case "OBDELIXOlExplorerCommandBar":
				case "OBDELIXOlInspectorCommandBar":
					return OBDELIXControlType.tc_Group;
				case "OBDELIXMainMenu":
				case "OBDELIXOlExplorerMainMenu":
				case "OBDELIXOlInspectorMainMenu":
					return OBDELIXControlType.tc_MainMenu;
				case "OBDELIXCommandBarButton":
					return OBDELIXControlType.tc_Button;
				case "OBDELIXCommandBarComboBox":
					return OBDELIXControlType.tc_ComboBox;
				case "OBDELIXCommandBarDropDownList":
					return OBDELIXControlType.tc_DropDown;
				case "OBDELIXCommandBarEdit":
					return OBDELIXControlType.tc_EditBox;
				case "OBDELIXCommandBarPopup":
					return OBDELIXControlType.tc_Menu;
				case "OBDELIXCommandBarAdvancedControl":
				case "OBDELIXCommandBarControl":
					return OBDELIXControlType.tc_Control;
				default:
					return default(OBDELIXControlType);
			}
		}
	}
}
