/*
 * Mirrors a designer pane's ribbon controls into a COM ribbon designer hosted in a parent window.
 * One designer and its event sink live in static fields: the first CreateView creates them, all
 * instances share them, and DestroyView releases them. Control ids become strings and property
 * changes become typed UpdateProp calls on the Tabs collection. Non-tab controls wait in
 * newControlsList until SetParentControlView gives them a parent. Item lists are built through
 * pseudo-properties that add or delete a child container whose id is the owning control's id
 * followed by "_Items".
 */
using System;
using System.Collections;
using System.Windows.Forms;
using ObroVik.MSO;
using System.Runtime.InteropServices;

namespace ObroVik.Design
{
    /// <summary>
    /// Presentation layer over IADXRibbon. Every view method returns without effect while the
    /// shared designer is null, so calls before CreateView or after DestroyView are ignored.
    /// </summary>
    internal class RibbonTabImpl : PresentationLayer
    {
        private DesignerPaneBase pane;
        private Control parent;
        private static bool firstStart = true;
        /// <summary>
        /// Static, so every instance drives one ribbon designer, and DestroyView on any instance
        /// clears it for all.
        /// </summary>
        private static IADXRibbon ribbonDesigner = null;
        private static DesignerEvents_SinkHelper designerEvents = null;
        /// <summary>
        /// Set when CreateRibbon throws, and nothing in this class resets it, so CreateView stays a
        /// no-op from then on.
        /// </summary>
        private static bool designerFailed = false;
        /// <summary>
        /// Control id to OBDELIXControlType for controls added but not yet parented;
        /// SetParentControlView removes each entry.
        /// </summary>
        private SortedList newControlsList = new SortedList();
        /// <summary>
        /// Id saved by BeginUpdateView for the matching EndUpdateView; it is empty when controlId
        /// was 0.
        /// </summary>
        private string beginUpdateControlId = String.Empty;

        public RibbonTabImpl(DesignerPaneBase pane, Control parent)
        {
            this.pane = pane;
            this.parent = parent;
        }

        public override void CreateView()
        {
            if (designerFailed)
                return;

            if (ribbonDesigner == null)
            {
                // IntPtr.Size is 8 in a 64-bit process, which selects the 64-bit ProgID. Passing
                // false makes an unregistered ProgID return null rather than throw.
                Type ribbons =
                    Type.GetTypeFromProgID(IntPtr.Size == 8 ? "ObdelixNETDesign64.ObdelixRibbon" : "ObdelixNETDesign.ObdelixRibbon", false);
                if (ribbons != null)
                {
                    // The as cast gives null if the created object does not implement IADXRibbon.
                    ribbonDesigner = Activator.CreateInstance(ribbons) as IADXRibbon;

                    designerEvents = new DesignerEvents_SinkHelper();
                    designerEvents.ConnectTo((IADXRibbon)ribbonDesigner);
                }
            }
            if (ribbonDesigner != null)
            {
                try
                {                    
                    // Reading Handle creates the parent's window if needed, and its value is
                    // passed as a 32-bit integer.
                    ribbonDesigner.CreateRibbon(parent.Handle.ToInt32());
                    // Repointed on each CreateView, so the shared sink reports to the pane of the
                    // instance that created the view last.
                    if (designerEvents != null)
                        designerEvents.Pane = this.pane;
                }
                catch
                {
                    // Records the failure and releases the designer before rethrowing, so later
                    // CreateView calls return at once instead of trying again.
                    designerFailed = true;
                    this.DestroyView();
                    throw;
                }
            }
        }

        /// <summary>
        /// Detaches and disposes the sink before DestroyRibbon so teardown raises no events into
        /// the pane. After that the COM object is released and the field nulled, which disables the
        /// other methods.
        /// </summary>
        public override void DestroyView()
        {
            if (ribbonDesigner != null)
            {
                if (designerEvents != null)
                {
                    designerEvents.RemoveConnection();
                    designerEvents.Dispose();
                    designerEvents = null;
                }

                ribbonDesigner.DestroyRibbon();

                // Releases the COM reference immediately instead of leaving it to garbage
                // collection.
                Marshal.ReleaseComObject(ribbonDesigner);
                ribbonDesigner = null;
            }
        }

        public override void UserPreferenceChanged()
        {
        }

        /// <summary>
        /// Calls BeginUpdate on Tabs and saves the id; a second begin before the end overwrites it.
        /// </summary>
        public override void BeginUpdateView(int controlId)
        {
            if (ribbonDesigner == null)
                return;

            if (controlId == 0)
                beginUpdateControlId = String.Empty;
            else
                beginUpdateControlId = controlId.ToString();

            ribbonDesigner.Tabs.BeginUpdate(beginUpdateControlId);
        }

        public override void EndUpdateView(int controlId)
        {
            if (ribbonDesigner == null)
                return;

            // Uses the saved id, not controlId. For example, BeginUpdateView(0) followed by
            // EndUpdateView(9) ends with an empty id.
            ribbonDesigner.Tabs.EndUpdate(beginUpdateControlId);
        }

        /// <summary>
        /// Types that GetControlType maps to tc_Tab are created at once at the root with an empty
        /// parent id. Every other type is stored under its id until SetParentControlView names a
        /// parent, and a repeated id overwrites the stored type.
        /// </summary>
        public override void AddControlView(string typeName, int controlId)
        {
            if (ribbonDesigner == null)
                return;

            OBDELIXControlType type = this.GetControlType(typeName);

            if (type == OBDELIXControlType.tc_Tab)
                ribbonDesigner.Tabs.AddControl(type, String.Empty, controlId.ToString(), String.Empty);
            else
                newControlsList[controlId] = this.GetControlType(typeName);
        }

        /// <summary>
        /// A pending id is created under newParentId and always removed from the pending list, even
        /// when AddControl throws; index is not passed for it. Otherwise the existing control is
        /// moved to newParentId at position index.
        /// </summary>
        public override void SetParentControlView(int newParentId, int controlId, int index, string collectionName)
        {
            if (ribbonDesigner == null)
                return;

            if (newControlsList.ContainsKey(controlId))
            {
                try
                {
                    ribbonDesigner.Tabs.AddControl((OBDELIXControlType)newControlsList[controlId],
                        newParentId.ToString(), controlId.ToString(), String.Empty);
                }
                finally
                {
                    newControlsList.Remove(controlId);
                }
            }
            else
                ribbonDesigner.Tabs.SetParent(newParentId.ToString(), controlId.ToString(), index);
        }

        /// <summary>
        /// Deletes by control id only; parentId is not sent.
        /// </summary>
        public override void DeleteControlView(int controlId, int parentId)
        {
            if (ribbonDesigner == null)
                return;

            ribbonDesigner.Tabs.DeleteControl(controlId.ToString());
        }

        public override void SelectControlView(int controlId, string collectionName, int itemIndex)
        {
            if (ribbonDesigner == null)
                return;

            ribbonDesigner.Tabs.SelectControl(controlId.ToString());
        }

        /// <summary>
        /// Sends one pane property change by name, and unlisted names are ignored. Each case casts
        /// value to the type shown, so a value of another type throws before the designer is
        /// called.
        /// </summary>
        public override void UpdateControlPropertyView(int controlId, string propName, object value)
        {
            if (ribbonDesigner == null)
                return;

            switch (propName)
            {
                case "Caption":
                    ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Caption, (string)value);
                    break;

                case "Visible":
                    ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Visible, (bool)value);
                    break;

                case "Enabled":
                    ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Enabled, (bool)value);
                    break;

                case "Size":
                    ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Size, (int)value);
                    break;

                case "Title":
                    ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Title, (string)value);
                    break;

                case "Text":
                    ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Text, (string)value);
                    break;

                // A non-Image value, null included, sends a null picture. The converted IPicture
                // is released in finally after UpdatePicture.
                case "Image":
                    IPicture pic = null;
                    try
                    {
                        if (value is System.Drawing.Image)
                            pic = PictureConverter.ImageToIPicture(value as System.Drawing.Image);
                        ribbonDesigner.Tabs.UpdatePicture(controlId.ToString(), OBDELIXControlPropertyType.tp_Glyph, pic);
                    }
                    finally
                    {
                        if (pic != null)
                            Marshal.ReleaseComObject(pic);
                    }
                    break;

                case "ScreenTip":
                    ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_ScreenTip, (string)value);
                    break;

                case "SuperTip":
                    ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_SuperTip, (string)value);
                    break;


                case "KeyTip":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_KeyTip, (string)value);
                    break;

                // Deletes the item container created by CreateItems. For control 42 that is
                // "42_Items".
                case "DeleteItems":
                    ribbonDesigner.Tabs.DeleteControl(controlId.ToString() + "_Items");
                    break;

                // Adds a tc_Items container as a child of the control, with the id
                // "<controlId>_Items". It must exist before AddItem can attach items to it.
                case "CreateItems":
                    ribbonDesigner.Tabs.AddControl(OBDELIXControlType.tc_Items,
                         controlId.ToString(), controlId.ToString() + "_Items", String.Empty);
                    break;

                // value is the id of the item, which is placed under the owner's container. For
                // example, controlId 42 with value 7 adds item "7" under parent "42_Items".
                case "AddItem":
                    ribbonDesigner.Tabs.AddControl(OBDELIXControlType.tc_Item,
                         controlId.ToString() + "_Items", ((int)value).ToString(), String.Empty);
                    break;

                // -1 is sent as 0 and any other value passes unchanged, so -1 becomes 0 and 32
                // stays 32.
                case "ItemHeight":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_ItemHeight, (int) value == -1 ? 0 : (int) value);
                    break;

                // Same -1 to 0 conversion as ItemHeight.
                case "ItemWidth":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_ItemWidth, (int) value == -1 ? 0 : (int) value);
                    break;

                case "ShowItemCaption":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_ShowItemCaption, (bool) value);
                    break;

                case "ShowCaption":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_ShowCaption, (bool) value);
                    break;

                case "Description":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Description, (string) value);
                    break;

                case "ToggleButton":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_ToggleButton, (bool)value);
                    break;

                case "Rows":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Rows, (int) value);
                    break;

                case "Columns":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Columns, (int)value);
                    break;

                // Pressed is sent as a bool here.
                case "Pressed":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Pressed, (bool)value);
                    break;

                // Sets the selection by index as an int, while SelectedItemId below sets it by
                // string id.
                case "SelectedItemIndex":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_SelectedItemIndex, (int)value);
                    break;

                case "SelectedItemId":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_SelectedItemID, (string)value);
                    break;

                case "SizeString":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_SizeString, (string)value);
                    break;

                case "MaxLength":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_MaxLength, (int)value);
                    break;

                // The value must already be a boxed int, since it is cast directly.
                case "ImageTransparentColor":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_TransparentColor, (int)value);
                    break;

                case "BoxStyle":
					ribbonDesigner.Tabs.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_BoxStyle, (int)value);
                    break;
            }
        }

        /// <summary>
        /// Maps pane ribbon type names to designer control types. Unknown names cast to the enum's
        /// zero value, which AddControlView stores as pending like any other non-tab type.
        /// </summary>
        private OBDELIXControlType GetControlType(string typeName)
        {
            switch (typeName)
            {
                case "OBDELIXRibbonTab":
                    return OBDELIXControlType.tc_Tab;
                case "OBDELIXRibbonGroup":
                    return OBDELIXControlType.tc_Group;
                case "OBDELIXRibbonButton":
                    return OBDELIXControlType.tc_Button;
                case "OBDELIXRibbonCheckBox":
                    return OBDELIXControlType.tc_CheckBox;
                case "OBDELIXRibbonLabel":
                    return OBDELIXControlType.tc_Label;
                case "OBDELIXRibbonSeparator":
                    return OBDELIXControlType.tc_Separator;
                case "OBDELIXRibbonEditBox":
                    return OBDELIXControlType.tc_EditBox;
                case "OBDELIXRibbonItem":
                    return OBDELIXControlType.tc_Item;
                case "OBDELIXRibbonComboBox":
                    return OBDELIXControlType.tc_ComboBox;
                case "OBDELIXRibbonDropDown":
                    return OBDELIXControlType.tc_DropDown;
                case "OBDELIXRibbonGallery":
                    return OBDELIXControlType.tc_Galery;
                case "OBDELIXRibbonDialogBoxLauncher":
                    return OBDELIXControlType.tc_DialogBox;
                case "OBDELIXRibbonMenu":
                    return OBDELIXControlType.tc_Menu;
                case "OBDELIXRibbonMenuSeparator":
                    return OBDELIXControlType.tc_MenuSeparator;
                case "OBDELIXRibbonSplitButton":
                    return OBDELIXControlType.tc_SplitButton;
                case "OBDELIXRibbonButtonGroup":
                    return OBDELIXControlType.tc_ButtonGroup;
                case "OBDELIXRibbonBox":
                    return OBDELIXControlType.tc_Box;
                // Because this and the next two names map to tc_Tab, AddControlView creates them
                // as roots at once instead of waiting for a parent.
                case "OBDELIXRibbonOfficeMenu":
                    return OBDELIXControlType.tc_Tab; // Trick
                case "OBDELIXRibbonContextMenu":
                    return OBDELIXControlType.tc_Tab; // Trick
                case "OBDELIXRibbonQuickAccessToolbar":
                    return OBDELIXControlType.tc_Tab; // Trick
                default:
                    return (OBDELIXControlType)0;
            }
        }
    }
}
