/*
 * Mirrors a designer pane's command-bar and context-menu controls into a COM designer object that
 * draws the menu inside a host window. One COM designer and its event sink live in static fields:
 * the first CreateView creates them, every instance shares them, and DestroyView releases them.
 * Pane callbacks arrive as integer control ids and property names, and each becomes a string id
 * plus a typed call on the designer's Items collection. Adding a non-root control takes two calls:
 * AddControlView records its type, and SetParentControlView creates it once the parent is known.
 * BeginUpdateView and EndUpdateView must come in pairs, because the end call reuses the id that
 * the begin call saved.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using ObroVik.MSO;
using System.Runtime.InteropServices;

namespace ObroVik.Design
{
    /// <summary>
    /// Presentation layer over IADXContextMenu. While the shared designer is null, every view
    /// method returns without doing anything, so calls before CreateView or after DestroyView are
    /// ignored.
    /// </summary>
    internal class MSOContextMenuImpl : PresentationLayer
    {
        /// <summary>
        /// Button layouts sent for the Style property of buttons. The members have no explicit
        /// values, so they number 0 to 7 in declared order, and reordering them changes what the
        /// designer receives.
        /// </summary>
        private enum InternalButtonStyle
        {
            baButtonAutomatic,
            baButtonIcon,
            baButtonCaption,
            baButtonIconAndCaption,
            baButtonIconAndWrapCaption,
            baButtonIconAndCaptionBellow,
            baButtonWrapCaption,
            baButtonIconAndWrapCaptionBellow
        }

        private DesignerPaneBase pane;
        private Control parent;
        /// <summary>
        /// Static, so all instances drive one designer, and DestroyView on any instance clears it
        /// for the others too.
        /// </summary>
        private static IADXContextMenu commandbarDesigner = null;
        private static DesignerEvents_SinkHelper designerEvents = null;
        /// <summary>
        /// Set when CreateMenu throws. Nothing in this class resets it, so after that CreateView
        /// returns at once for every instance.
        /// </summary>
        private static bool designerFailed = false;
        /// <summary>
        /// Maps control id to OBDELIXControlType for controls that have been added but not yet
        /// given a parent; SetParentControlView removes each entry.
        /// </summary>
        private SortedList newControlsList = new SortedList();
        /// <summary>
        /// Id string handed to the last BeginUpdate and reused by EndUpdate; it is empty when
        /// BeginUpdateView got controlId 0.
        /// </summary>
        private string beginUpdateControlId = String.Empty;
        
        private static bool firstStart = true;

        public MSOContextMenuImpl(DesignerPaneBase pane, Control parent)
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
                // The ProgID depends on process bitness: IntPtr.Size is 8 in a 64-bit process,
                // which picks the 64-bit registration. With throwOnError false, a missing
                // registration yields null instead of an exception.
                Type commandBars =
                    Type.GetTypeFromProgID(IntPtr.Size == 8 ? "ObdelixNETDesign64.ObdelixContextMenu" : "ObdelixNETDesign.ObdelixContextMenu", false);
                if (commandBars != null)
                {
                    // If the created object does not implement IADXContextMenu, the as cast leaves
                    // the field null.
                    commandbarDesigner = Activator.CreateInstance(commandBars) as IADXContextMenu;

                    designerEvents = new DesignerEvents_SinkHelper();
                    designerEvents.ConnectTo((IADXContextMenu)commandbarDesigner);
                }
            }
            if (commandbarDesigner != null)
            {
                try
                {
                    // Hosts the menu in the parent control's window; reading Handle creates that
                    // window if it does not exist yet.
                    commandbarDesigner.CreateMenu(parent.Handle.ToInt32());
                    // The sink is shared, so each CreateView points it at this instance's pane,
                    // and designer events go to the pane that called CreateView last.
                    if (designerEvents != null)
                        designerEvents.Pane = this.pane;
                }
                catch
                {
                    // Marks the designer as failed and tears it down before rethrowing, so the
                    // caller sees the error and later CreateView calls return without retrying.
                    designerFailed = true;
                    this.DestroyView();
                    throw;
                }
            }
        }

        /// <summary>
        /// The sink is detached and disposed before DestroyMenu, so teardown raises no events into
        /// the pane. Only then is the COM reference released and the field cleared, which makes the
        /// guards in the other methods skip it.
        /// </summary>
        public override void DestroyView()
        {
            if (commandbarDesigner != null)
            {
                if (designerEvents != null)
                {
                    designerEvents.RemoveConnection();
                    designerEvents.Dispose();
                    designerEvents = null;
                }

                commandbarDesigner.DestroyMenu();

                // Releases the runtime-callable wrapper's reference now instead of waiting for
                // garbage collection.
                Marshal.ReleaseComObject(commandbarDesigner);
                commandbarDesigner = null;
            }
        }

        public override void UserPreferenceChanged()
        {
        }

        /// <summary>
        /// Calls BeginUpdate on Items and saves the id for the matching EndUpdateView. A second
        /// begin before the end overwrites the saved id.
        /// </summary>
        public override void BeginUpdateView(int controlId)
        {
            if (commandbarDesigner == null)
                return;

            if (controlId == 0)
                beginUpdateControlId = String.Empty;
            else
                beginUpdateControlId = controlId.ToString();

            commandbarDesigner.Items.BeginUpdate(beginUpdateControlId);
        }

        public override void EndUpdateView(int controlId)
        {
            if (commandbarDesigner == null)
                return;

            // Ends with the id saved by BeginUpdateView, not its own argument: BeginUpdateView(15)
            // followed by EndUpdateView(0) passes "15".
            commandbarDesigner.Items.EndUpdate(beginUpdateControlId);
        }

        /// <summary>
        /// Root types (tc_Group, which OBDELIXContextMenu maps to, and tc_MainMenu) are created at
        /// once with an empty parent id. Any other type is only recorded under its id until
        /// SetParentControlView supplies a parent, and adding a pending id again overwrites its
        /// type.
        /// </summary>
        public override void AddControlView(string typeName, int controlId)
        {
            if (commandbarDesigner == null)
                return;

            OBDELIXControlType type = this.GetControlType(typeName);

            if (type == OBDELIXControlType.tc_Group || type == OBDELIXControlType.tc_MainMenu)
                commandbarDesigner.Items.AddControl(type, String.Empty, controlId.ToString(), String.Empty);
            else
                newControlsList[controlId] = this.GetControlType(typeName);
        }

        /// <summary>
        /// For a pending id, creates the control under newParentId and removes it from the pending
        /// list even if AddControl throws, so a failed add is not retried; index is not passed on
        /// this path. Otherwise moves the existing control to newParentId at position index.
        /// </summary>
        public override void SetParentControlView(int newParentId, int controlId, int index, string collectionName)
        {
            if (commandbarDesigner == null)
                return;

            if (newControlsList.ContainsKey(controlId))
            {
                try
                {
                    commandbarDesigner.Items.AddControl((OBDELIXControlType)newControlsList[controlId],
                        newParentId.ToString(), controlId.ToString(), String.Empty);
                }
                finally
                {
                    newControlsList.Remove(controlId);
                }
            }
            else
                commandbarDesigner.Items.SetParent(newParentId.ToString(), controlId.ToString(), index);
        }

        /// <summary>
        /// Deletes by control id alone; the designer is not given the parent id.
        /// </summary>
        public override void DeleteControlView(int controlId, int parentId)
        {
            if (commandbarDesigner == null)
                return;

            commandbarDesigner.Items.DeleteControl(controlId.ToString());
        }

        public override void SelectControlView(int controlId, string collectionName, int itemIndex)
        {
            if (commandbarDesigner == null)
                return;

            commandbarDesigner.Items.SelectControl(controlId.ToString());
        }

        /// <summary>
        /// Maps a style name to InternalButtonStyle. For example,
        /// "obdelixMsoButtonIconAndCaptionBelow" gives baButtonIconAndCaptionBellow, whose value is
        /// 5. Unrecognised strings fall back to baButtonAutomatic.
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
        /// Forwards one pane property change to the designer by name, and names not listed are
        /// ignored. value must hold the type each case casts to; otherwise the cast throws before
        /// anything is sent.
        /// </summary>
        public override void UpdateControlPropertyView(int controlId, string propName, object value)
        {
            if (commandbarDesigner == null)
                return;

            switch (propName)
            {
                case "Caption":
                    commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Caption, (string)value);
                    break;

                case "Visible":
                    commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Visible, (bool)value);
                    break;

                case "Enabled":
                    commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Enabled, (bool)value);
                    break;

                // State is sent to tp_Pressed as an int, unlike the bool properties above.
                case "State":
                    commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Pressed, (int)value);
                    break;

                case "Width":
                    commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Width, (int)value);
                    break;

                case "BeginGroup":
                    commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_BeginGroup, (bool)value);
                    break;

                case "Height":
                    commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Height, (int)value);
                    break;

                // A value that is not an Image, such as null, sends a null picture. The converted
                // IPicture is released in finally whether UpdatePicture returns or throws.
                case "Image":
                    IPicture pic = null;
                    try
                    {
                        if (value is Image)
                            pic = PictureConverter.ImageToIPicture(value as Image);
                        commandbarDesigner.Items.UpdatePicture(controlId.ToString(), OBDELIXControlPropertyType.tp_Glyph, pic);
                    }
                    finally
                    {
                        if (pic != null)
                            Marshal.ReleaseComObject(pic);
                    }
                    break;

                case "TooltipText":
                    commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_ToolTip, (string)value);
                    break;

                // Only controls whose pane type name is OBDELIXCommandBarButton have their value
                // translated through TranslateButtonStyle, so that value's ToString() must match
                // one of its names or the style becomes Automatic. All other controls send value
                // as an int.
                case "Style":
                    {
                        if (this.pane.GetControlTypeName(controlId).Equals("OBDELIXCommandBarButton"))
                        {
                            commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                                OBDELIXControlPropertyType.tp_Style, this.TranslateButtonStyle(value.ToString()));
                        }
                        else
                        {
                            commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                                OBDELIXControlPropertyType.tp_Style, (int)value);
                        }
                        break;
                    }

                case "Text":
                    commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Text, (string)value);
                    break;

                case "DropDownWidth":
                    commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_DropDownWidth, (int)value);
                    break;

                case "DropDownLines":
                    commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_DropDownLines, (int)value);
                    break;

                case "SelectedItemIndex":
                    commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_SelectedItemIndex, (int)value);
                    break;

                case "Items":
                    commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_Items, (string)value);
                    break;

                // ListIndex and SelectedItemIndex both set tp_SelectedItemIndex.
                case "ListIndex":
                    commandbarDesigner.Items.UpdateProp(controlId.ToString(),
                        OBDELIXControlPropertyType.tp_SelectedItemIndex, (int)value);
                    break;
            }
        }

        /// <summary>
        /// Maps pane type names to designer control types. OBDELIXContextMenu becomes tc_Group,
        /// which AddControlView treats as a root, and unknown names give the enum's zero value
        /// through the cast.
        /// </summary>
        private OBDELIXControlType GetControlType(string typeName)
        {
            switch (typeName)
            {
                case "OBDELIXContextMenu":
                    return OBDELIXControlType.tc_Group;
                case "OBDELIXCommandBarButton":
                    return OBDELIXControlType.tc_Button;
                case "OBDELIXCommandBarPopup":
                    return OBDELIXControlType.tc_Menu;
                case "OBDELIXCommandBarControl":
                    return OBDELIXControlType.tc_Control;
                default:
                    return (OBDELIXControlType)0;
            }
        }
    }
}
