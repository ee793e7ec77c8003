/*
 * Mirrors designer component events onto a COM ribbon preview so the design surface shows the
 * ribbon being edited. The constructor creates the preview object, Connect gives it a window to
 * draw in, and Destroy releases it. PerformAction turns add, exist, change and remove
 * notifications into BeginUpdate, AddControl, DeleteControl, SetParent and EndUpdate calls, keyed
 * by each control's ribbon Id. SynchronizeProperties pushes every property of a newly shown
 * control, and UpdateProps pushes one changed property. Nested controls added with no active
 * serialization context wait in newNestedControls until their parent reports a Controls change,
 * which places them in the preview.
 */
#region using directives
using System;
using ObroVik.MSO;
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using PipelineApi;
using System.Reflection;
using ObroVik.Projects.Common;
using ObroVik.Projects.Addin;
using ObroVik.WSM;
#endregion

namespace ObroVik.Design
{
    internal class RibbonDesigner: IADXDesignerInstance
    {
        #region local variables
        /// <summary>
        /// Kept as given by the constructor and handed back unchanged by BaseTypes.
        /// </summary>
        private Type[] baseTypes;
        /// <summary>
        /// The COM preview object. It is null when the ProgID is not registered, when the created
        /// object does not implement IADXRibbon, or after Destroy. PerformAction checks for null in
        /// every branch before use; SynchronizeProperties and UpdateProps do not check, and are
        /// reached only through those guarded branches.
        /// </summary>
        private IADXRibbon ribbonDesigner;
        /// <summary>
        /// Besides being exposed, the host's RootComponent supplies the fallback ImageList, read
        /// through its "Images" property, for controls that have no ImageList of their own.
        /// </summary>
        private IDesignerHost designerHost;
        /// <summary>
        /// Maps a control's site name to the SerializationContext recorded by CheckNewComponent.
        /// There is one entry per name, and a later record for the same name replaces the earlier
        /// one. Destroy clears it.
        /// </summary>
        private SortedList serializationContexts;
        /// <summary>
        /// Stays IntPtr.Zero until Connect stores the host window handle that the preview is
        /// created in.
        /// </summary>
        private IntPtr window = IntPtr.Zero;
        /// <summary>
        /// Components that CheckNewComponent reported as new but that are not tabs, office menus or
        /// quick access toolbars. Each one leaves the list when a parent's Controls change adds it
        /// to the preview, or when the component is removed.
        /// </summary>
        private ArrayList newNestedControls;
        #endregion

        #region construction/destruction
        /// <summary>
        /// Creates the preview object at construction, so a designer built where the COM class is
        /// missing still works but shows no ribbon preview.
        /// </summary>
        public RibbonDesigner(Type[] baseTypes, IDesignerHost dh)
        {
            this.baseTypes = baseTypes;
            designerHost = dh;
            serializationContexts = new SortedList();
            newNestedControls = new ArrayList();
            
            // A pointer size of 8 bytes means a 64-bit process, so the 64-bit ProgID is chosen;
            // otherwise the 32-bit one is used. Passing false makes GetTypeFromProgID return null
            // instead of throwing when the ProgID is not registered.
            Type ribbonType = Type.GetTypeFromProgID(Marshal.SizeOf(typeof(IntPtr)) == 8 ? "ObdelixNETDesign64.ObdelixRibbon" : "ObdelixNETDesign.ObdelixRibbon", false);
            if (ribbonType != null)
            {
                // The "as" cast leaves ribbonDesigner null if the created object does not
                // implement IADXRibbon, and every later preview call is then skipped.
                ribbonDesigner = Activator.CreateInstance(ribbonType) as IADXRibbon;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the live list rather than a copy, so callers see entries that CheckNewComponent
        /// adds later.
        /// </summary>
        public SortedList SerializationContexts
        {
            get { return serializationContexts; }
        }
        
        public IDesignerHost DesignerHost
        {
            get { return designerHost; }
        }
        #endregion

        #region IADXDesignerInstance members
        /// <summary>
        /// Stores the handle before creating the ribbon in it. With no preview object, only the
        /// handle is kept.
        /// </summary>
        void IADXDesignerInstance.Connect(IntPtr window)
        {
            this.window = window;
            if (ribbonDesigner != null)
                ribbonDesigner.CreateRibbon((int)this.window);
        }
		
		/// <summary>
		/// Clears the contexts, tears down the ribbon and releases the COM object, but only when a
		/// preview exists. A failure in DestroyRibbon is swallowed so the release still runs.
		/// Setting the field to null afterwards turns later PerformAction calls and a second
		/// Destroy into no-ops.
		/// </summary>
		void IADXDesignerInstance.Destroy()
        {
            if (ribbonDesigner != null)
            {
                serializationContexts.Clear();
                try
                {
                    ribbonDesigner.DestroyRibbon();
                }
                catch
                {
                }
                Marshal.ReleaseComObject(ribbonDesigner);
                ribbonDesigner = null;
            }
        }
        
        /// <summary>
        /// Returns the same array given to the constructor.
        /// </summary>
        public Type[] BaseTypes
        {
            get
            {
                return this.baseTypes;
            }
        }
        
        /// <summary>
        /// Has an empty body: the name and object passed in are not stored or used.
        /// </summary>
        void IADXDesignerInstance.SetCallbackEntryPoint(string name, object refObj)
        {
        }
        #endregion

        #region private
        /// <summary>
        /// Returns true when the control counts as new, that is, when no serialization manager is
        /// found or its Context is null. When a context is active, it returns false and records a
        /// SerializationContext under the control's site name. It reads control.Site, so the
        /// control must already be sited.
        /// </summary>
        private bool CheckNewComponent(OBDELIXRibbonCustomControl control)
        {
            bool notExists = true;
            IDesignerSerializationManager dsm = control.Site.GetService(typeof(IDesignerSerializationManager)) as IDesignerSerializationManager;
            if (dsm != null)
            {
                try
                {
                    // Any exception thrown while reading Context is swallowed, which leaves
                    // notExists true, so the control is treated as new.
                    if (dsm.Context != null)
                    {
                        notExists = false;
                    }
                }
                catch
                {
                }
                if (!notExists)
                {
                    // Assigning through the indexer replaces an existing entry with the same site
                    // name, where SortedList.Add would throw on a duplicate key.
                    this.serializationContexts[control.Site.Name] = new SerializationContext(this, dsm, control);
                }
            }
            return notExists;
        }
        #endregion

        /// <summary>
        /// Routes one designer notification to the preview. Added and Exists share a branch,
        /// Changed splits on whether the member is "Controls", and Removed deletes by Id. Every
        /// branch does nothing when no preview object exists.
        /// </summary>
        public void PerformAction(ActionNames action, IComponent component, object oldValue, object newValue, MemberDescriptor memberName)
        {
            OBDELIXRibbonCustomControl control;

            switch (action)
            {
                case ActionNames.anComponentAdded:
                case ActionNames.anComponentExists:
                    {
                        if (this.ribbonDesigner == null)
                            break;

                        // Tabs, office menus and quick access toolbars are top-level, so they are
                        // added with an empty parent Id and the update is scoped to the root.
                        if (component is OBDELIXRibbonTab || component is OBDELIXRibbonOfficeMenu || component is OBDELIXRibbonQuickAccessToolbar)
                        {
                            // BeginUpdate and EndUpdate are paired through try/finally, so the
                            // preview leaves update mode even if AddControl or
                            // SynchronizeProperties throws.
                            this.ribbonDesigner.Tabs.BeginUpdate(string.Empty);
                            try
                            {
                                control = component as OBDELIXRibbonCustomControl;
                                // CheckNewComponent runs first because of left-to-right
                                // evaluation, so the serialization context is recorded even for
                                // Exists. For example, Added with an active context gives false ||
                                // false and nothing is drawn, while Exists with the same context
                                // gives false || true and the control is drawn.
                                if (CheckNewComponent(control) || action == ActionNames.anComponentExists)
                                {
                                    this.ribbonDesigner.Tabs.AddControl(GetRibbonType(control), string.Empty, control.AsRibbon.Id, control.AsRibbon.Caption);
                                    // The control is added with only its Id and Caption, so the
                                    // rest of its properties and its image are pushed right after.
                                    SynchronizeProperties(control, control.AsRibbon.Id);
                                }
                            }
                            finally
                            {
                                this.ribbonDesigner.Tabs.EndUpdate(string.Empty);
                            }
                        }
                        else
                        {
                            // A nested control cannot be placed yet if it is new, because its
                            // parent may not have it in its Controls collection. It is parked, and
                            // the parent's Controls change places it later.
                            OBDELIXRibbonCustomControl c = component as OBDELIXRibbonCustomControl;
                            if (CheckNewComponent(c))
                            {
                                this.newNestedControls.Add(component);
                            }
                            else
                            {
                                // A non-new nested control is drawn only for Exists and only when
                                // it already belongs to a collection. The owner of that collection
                                // gives the parent Id, and the update is scoped to that parent.
                                if (action == ActionNames.anComponentExists && c.AsRibbon.Collection != null)
                                {
                                    string parentId = c.AsRibbon.Collection.Owner.AsRibbon.Id;
                                    this.ribbonDesigner.Tabs.BeginUpdate(parentId);
                                    try
                                    {
                                        this.ribbonDesigner.Tabs.AddControl(GetRibbonType(c), parentId, c.AsRibbon.Id, c.AsRibbon.Caption);
                                        SynchronizeProperties(c, c.AsRibbon.Id);
                                    }
                                    finally
                                    {
                                        this.ribbonDesigner.Tabs.EndUpdate(parentId);
                                    }
                                }
                            }
                        }
						
						break;
                    }
                case ActionNames.anComponentChanged:
                    {
                        if (this.ribbonDesigner == null)
                            break;

                        // Property names are matched with the Utilities string comparison. A
                        // "Controls" change means children were added or reordered; any other name
                        // is passed on as one property update.
                        if (Utilities.CompareOBDELIXStrings(memberName.Name, "Controls"))
                        {
                            // Reads the changed component's own Controls collection, and uses that
                            // collection's Owner Id as the parent Id for every child call below.
                            OBDELIXRibbonControlCollection controls = (component as OBDELIXRibbonCustomControl).AsRibbon.Controls;
                            string parentId = controls.Owner.AsRibbon.Id;
                            // An empty collection leads to no preview calls at all; removed
                            // children are handled by the Removed notification instead.
                            if (controls.Count > 0)
                            {
                                // With pending new controls, this pass only adds the children
                                // found in the pending list. With none pending, the children are
                                // treated as reordered.
                                if (this.newNestedControls.Count > 0)
                                {
                                    this.ribbonDesigner.Tabs.BeginUpdate(parentId);
                                    try
                                    {
                                        for (int i = 0; i < controls.Count; i++)
                                        {
                                            // For each child, the pending list is scanned. On a
                                            // match, the child is added, and RemoveAt runs in the
                                            // finally block, so it leaves the list even if
                                            // AddControl throws. The break then stops the scan for
                                            // that child. For example, with children [A, B, C] and
                                            // pending [C, X], only C is added and pending becomes
                                            // [X].
                                            for (int j = 0; j < this.newNestedControls.Count; j++)
                                            {
                                                if (controls[i].Equals(this.newNestedControls[j]))
                                                {
                                                    try
                                                    {
                                                        this.ribbonDesigner.Tabs.AddControl(GetRibbonType(controls[i]), parentId, controls[i].AsRibbon.Id, controls[i].AsRibbon.Caption);
                                                        SynchronizeProperties(controls[i], controls[i].AsRibbon.Id);
                                                        break;
                                                    }
                                                    finally
                                                    {
                                                        this.newNestedControls.RemoveAt(j);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        this.ribbonDesigner.Tabs.EndUpdate(parentId);
                                    }
                                }
                                else
                                {
                                    // No controls are pending, so each child is re-parented at its
                                    // current index so the preview order matches the collection.
                                    // For example, after B is moved before A, B is set at 0 and A
                                    // at 1.
                                    this.ribbonDesigner.Tabs.BeginUpdate(parentId);
                                    try
                                    {
                                        for (int i = 0; i < controls.Count; i++)
                                        {
                                            this.ribbonDesigner.Tabs.SetParent(parentId, controls[i].AsRibbon.Id, i);
                                        }
                                    }
                                    finally
                                    {
                                        this.ribbonDesigner.Tabs.EndUpdate(parentId);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Every member other than "Controls" goes through UpdateProps, which
                            // ignores names it does not list.
                            UpdateProps(component as OBDELIXRibbonCustomControl, memberName.Name, oldValue, newValue);
                        }

						break;
                    }
                case ActionNames.anComponentRemoved:
                    {
                        if (this.ribbonDesigner == null)
                            break;

                        // The component is dropped from the pending list first. ArrayList.Remove
                        // does nothing when the component is not there, so this is harmless for
                        // controls already drawn.
                        this.newNestedControls.Remove(component);

                        // Top-level kinds are deleted within an update scoped to the root,
                        // matching how they were added.
                        if (component is OBDELIXRibbonTab || component is OBDELIXRibbonOfficeMenu || component is OBDELIXRibbonQuickAccessToolbar)
                        {
                            this.ribbonDesigner.Tabs.BeginUpdate(string.Empty);
                            try
                            {
                                control = component as OBDELIXRibbonCustomControl;
                                this.ribbonDesigner.Tabs.DeleteControl(control.AsRibbon.Id);
                            }
                            finally
                            {
                                this.ribbonDesigner.Tabs.EndUpdate(string.Empty);
                            }
                        }
                        else
                        {
                            control = component as OBDELIXRibbonCustomControl;
                            // A nested control is deleted from the preview only while it still
                            // knows its collection, because the parent Id for the update scope is
                            // read from that collection's owner. Otherwise no preview call is
                            // made.
                            if (control.AsRibbon.Collection != null)
                            {
                                string parentId = control.AsRibbon.Collection.Owner.AsRibbon.Id;
                                this.ribbonDesigner.Tabs.BeginUpdate(parentId);
                                try
                                {
                                    this.ribbonDesigner.Tabs.DeleteControl(control.AsRibbon.Id);
                                }
                                finally
                                {
                                    this.ribbonDesigner.Tabs.EndUpdate(parentId);
                                }
                            }
                        }
                        
                        break;
                    }
            }
        }
		
		/// <summary>
		/// Maps the control's XmlType string to a preview control kind with a case-sensitive
		/// switch. "toggleButton" and "button" both map to the button kind, because toggle state
		/// travels separately as a property. Any unlisted string falls to the default kind.
		/// </summary>
		private OBDELIXControlType GetRibbonType(OBDELIXRibbonCustomControl control)
        {
            switch (control.AsRibbon.XmlType)
            {
                case "tab": return OBDELIXControlType.adxcontrolTab;
                case "group": return OBDELIXControlType.adxcontrolGroup;
                case "toggleButton": return OBDELIXControlType.adxcontrolButton;
                case "button": return OBDELIXControlType.adxcontrolButton;
                case "checkBox": return OBDELIXControlType.adxcontrolCheckBox;
                case "labelControl": return OBDELIXControlType.adxcontrolLabelControl;
                case "separator": return OBDELIXControlType.adxcontrolSeparator;
                case "editBox": return OBDELIXControlType.adxcontrolEditBox;
                case "item": return OBDELIXControlType.adxcontrolItem;
                case "comboBox": return OBDELIXControlType.adxcontrolComboBox;
                case "dropDown":	return OBDELIXControlType.adxcontrolDropDown;
                case "gallery": return OBDELIXControlType.adxcontrolGallery;
                case "dialogBoxLauncher": return OBDELIXControlType.adxcontrolDialogBoxLauncher;
                case "menu": return OBDELIXControlType.adxcontrolMenu;
                case "menuSeparator": return OBDELIXControlType.adxcontrolMenuSeparator;
                case "splitButton": return OBDELIXControlType.adxcontrolSplitButton;
                case "buttonGroup": return OBDELIXControlType.adxcontrolButtonGroup;
                case "box": return OBDELIXControlType.adxcontrolBox;
                default: return OBDELIXControlType.adxcontrolUnspecified; // unspecified
            }
        }
		
        /// <summary>
        /// Pushes a full snapshot of one control to the preview, addressed by its current ribbon
        /// Id. The order is: common text and state, image, tips, layout, type-specific values,
        /// gallery or dropdown items, then Visible and BoxStyle. It is called right after
        /// AddControl, inside the caller's update scope.
        /// </summary>
        public void SynchronizeProperties(object component, string initialId)
        {
			OBDELIXRibbonCustomControl control = component as OBDELIXRibbonCustomControl;
            
			this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropCaption, control.AsRibbon.Caption);
            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropDescription, control.AsRibbon.Description);
            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropEnabled, control.AsRibbon.Enabled);
            
			// Only buttons and split buttons carry a ToggleButton value, so other kinds skip this
			// property.
			if (control is OBDELIXRibbonButton)
            {
                this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropToggleButton, (control as OBDELIXRibbonButton).ToggleButton);
            }
            else if(control is OBDELIXRibbonSplitButton)
            {
                this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropToggleButton, (control as OBDELIXRibbonSplitButton).ToggleButton);
            }
			
            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropPressed, control.AsRibbon.Pressed);
            
			// The picture stays null when the control has no usable image, and UpdatePicture is
			// still called with null.
			object ipictureObj = null;
            try
            {
                // An Image of -1 or lower means no image. When the control has no ImageList, the
                // root component's "Images" property is used if the root has one.
                if (control.AsRibbon.Image > -1)
                {
                    ImageList imgs = null;
                    if (control.AsRibbon.ImageList == null)
                    {
                        PropertyDescriptor pdc = TypeDescriptor.GetProperties(designerHost.RootComponent).Find("Images", false);
                        if (pdc != null)
                            imgs = (ImageList)pdc.GetValue(designerHost.RootComponent);
                    }
                    else
                    {
                        imgs = control.AsRibbon.ImageList;
                    }
                    // The index must fall inside the list. For example, Image 3 with three images
                    // fails the check, and the picture is sent as null.
                    if (imgs != null && imgs.Images.Count > 0 && control.AsRibbon.Image < imgs.Images.Count)
                    {
                        Bitmap origImg = null;
                        try
                        {
                            // The clone is what gets made transparent and converted, so the
                            // ImageList's own image is not changed. If the image is not a Bitmap,
                            // the cast gives null and no picture is made. The clone is disposed in
                            // the finally block once the conversion is done.
                            origImg = imgs.Images[control.AsRibbon.Image].Clone() as Bitmap;
                            if (origImg != null)
                            {
                                // Color.Transparent means no key color, so MakeTransparent is
                                // called only for any other color.
                                if (!control.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
                                    origImg.MakeTransparent(control.AsRibbon.ImageTransparentColor);
                                ipictureObj = PictureConverter.ImageToIPicture(origImg);
                            }
                        }
                        finally
                        {
                            if (origImg != null)
                                origImg.Dispose();
                        }
                    }
                }
                this.ribbonDesigner.Tabs.UpdatePicture(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropImage, ipictureObj);
            }
            finally
            {
                // The COM picture is released after UpdatePicture has used it, including when
                // UpdatePicture throws.
                if (ipictureObj != null)
                    Marshal.ReleaseComObject(ipictureObj);
            }
            
			this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropScreenTip, control.AsRibbon.ScreenTip);
            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropSuperTip, control.AsRibbon.SuperTip);
            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropKeyTip, control.AsRibbon.KeyTip);
            
			this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropSize, control.AsRibbon.Size);
            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropTitle, control.AsRibbon.Title);
            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropShowCaption, control.AsRibbon.ShowCaption);
            
			// Combo boxes send SizeString and MaxLength, while dropdowns send SizeString and
			// ShowItemCaption; the two kinds are handled in separate branches.
			if (control is OBDELIXRibbonCustomComboBox)
            {
                this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropSizeString, (control as OBDELIXRibbonCustomComboBox).SizeString);
                this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropMaxLength, (control as OBDELIXRibbonCustomComboBox).MaxLength);
            }
            else if (control is OBDELIXRibbonDropDown)
            {
                this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropSizeString, (control as OBDELIXRibbonDropDown).SizeString);
                this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropShowItemCaption, (control as OBDELIXRibbonDropDown).ShowItemCaption);
            }
			
            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropText, control.AsRibbon.Text);
			
			if (control is OBDELIXRibbonGallery)
            {
                this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropRows, (control as OBDELIXRibbonGallery).Rows);
                this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropColumns, (control as OBDELIXRibbonGallery).Columns);
                this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropShowItemCaption, (control as OBDELIXRibbonGallery).ShowItemCaption);
                // A gallery item height or width of -1 is sent as 0. For example, ItemHeight -1 is
                // sent as 0, while ItemHeight 32 stays 32.
                this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropItemHeight, (control as OBDELIXRibbonGallery).ItemHeight == -1 ? 0 : (control as OBDELIXRibbonGallery).ItemHeight);
                this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropItemWidth, (control as OBDELIXRibbonGallery).ItemWidth == -1 ? 0 : (control as OBDELIXRibbonGallery).ItemWidth);
            }
			
            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropSelectedItemId, control.AsRibbon.SelectedItemId);
            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropSelectedItemIndex, control.AsRibbon.SelectedItemIndex);
			
			// Items sit under a child node whose Id is the control Id plus "_Items"; for
			// "gallery1" that is "gallery1_Items". That node is deleted and rebuilt, so an item
			// list that is now empty leaves no node behind.
			if (control.AsRibbon.Items != null)
            {
                this.ribbonDesigner.Tabs.DeleteControl(control.AsRibbon.Id + "_Items");
                if (control.AsRibbon.Items.Count > 0)
                {
                    this.ribbonDesigner.Tabs.AddControl(OBDELIXControlType.adxcontrolItems, control.AsRibbon.Id, control.AsRibbon.Id + "_Items", string.Empty);
                    for (int i = 0; i < control.AsRibbon.Items.Count; i++)
                    {
                        OBDELIXRibbonCustomControl item = control.AsRibbon.Items[i];
                        // Each item is added under the Items node with its caption. Its picture is
                        // then resolved the same way as the control's, and its screen tip and
                        // super tip are pushed.
                        this.ribbonDesigner.Tabs.AddControl(OBDELIXControlType.adxcontrolItem, control.AsRibbon.Id + "_Items", item.AsRibbon.Id, item.AsRibbon.Caption);
                        object ipictureObj1 = null;
                        try
                        {
                            if (item.AsRibbon.Image > -1)
                            {
                                ImageList imgs = null;
                                if (item.AsRibbon.ImageList == null)
                                {
                                    PropertyDescriptor pdc = TypeDescriptor.GetProperties(designerHost.RootComponent).Find("Images", false);
                                    if (pdc != null)
                                        imgs = (ImageList)pdc.GetValue(designerHost.RootComponent);
                                }
                                else
                                {
                                    imgs = item.AsRibbon.ImageList;
                                }
                                if (imgs != null && imgs.Images.Count > 0 && item.AsRibbon.Image < imgs.Images.Count)
                                {
                                    Bitmap origImg = null;
                                    try
                                    {
                                        origImg = imgs.Images[item.AsRibbon.Image].Clone() as Bitmap;
                                        if (origImg != null)
                                        {
                                            if (!item.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
                                                origImg.MakeTransparent(item.AsRibbon.ImageTransparentColor);
                                            ipictureObj1 = PictureConverter.ImageToIPicture(origImg);
                                        }
                                    }
                                    finally
                                    {
                                        if (origImg != null)
                                            origImg.Dispose();
                                    }
                                }
                            }
                            this.ribbonDesigner.Tabs.UpdatePicture(item.AsRibbon.Id, OBDELIXControlPropertyType.adxpropImage, ipictureObj1);
                        }
                        finally
                        {
                            if (ipictureObj1 != null)
                                Marshal.ReleaseComObject(ipictureObj1);
                        }
						
                        this.ribbonDesigner.Tabs.UpdateProp(item.AsRibbon.Id, OBDELIXControlPropertyType.adxpropScreenTip, item.AsRibbon.ScreenTip);
                        this.ribbonDesigner.Tabs.UpdateProp(item.AsRibbon.Id, OBDELIXControlPropertyType.adxpropSuperTip, item.AsRibbon.SuperTip);
                    }
                }
            }
			
            // Visible is sent after the items are rebuilt.
            this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropVisible, control.AsRibbon.Visible);
            
			if (control is OBDELIXRibbonBox)
            {
                this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropBoxStyle, (control as OBDELIXRibbonBox).BoxStyle);
            }
        }
		
		/// <summary>
		/// Forwards one changed property to the preview inside an update on the control. Property
		/// names are matched through Utilities.CompareOBDELIXStrings, and names not listed here are
		/// ignored.
		/// </summary>
		private void UpdateProps(OBDELIXRibbonCustomControl control, string propName, object oldValue, object newValue)
        {
            // BeginUpdate is inside the try block, so EndUpdate runs even if BeginUpdate or any
            // branch throws. Both calls read the control's current Id, which after a rename is
            // already the new Id.
            try
            {
                this.ribbonDesigner.Tabs.BeginUpdate(control.AsRibbon.Id);
                
                if (Utilities.CompareOBDELIXStrings(propName, "Id"))
                {
                    // A rename addresses the preview element by its old Id, which is oldValue cast
                    // to string, and gives it the control's new Id. For example, old "button1"
                    // becomes "btnSave".
                    this.ribbonDesigner.Tabs.UpdateProp((string)oldValue, OBDELIXControlPropertyType.adxpropId, control.AsRibbon.Id);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "Caption"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropCaption, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "Description"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropDescription, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "Enabled"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropEnabled, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "ToggleButton"))
                {
                    // For a button, a ToggleButton change also resends Pressed, and a Pressed
                    // change resends ToggleButton before Pressed, so the preview gets both values
                    // together.
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropToggleButton, newValue);
                    if (control is OBDELIXRibbonButton)
                        this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropPressed, (control as OBDELIXRibbonButton).Pressed);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "Pressed"))
                {
                    if (control is OBDELIXRibbonButton)
                        this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropToggleButton, (control as OBDELIXRibbonButton).ToggleButton);
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropPressed, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "Image")
                    || Utilities.CompareOBDELIXStrings(propName, "ImageTransparentColor"))
                {
                    // The picture is rebuilt from the control's current Image, ImageList and
                    // transparent color rather than from newValue, so a change to either property
                    // gives the same result.
                    object ipictureObj = null;
                    try
                    {
                        if (control.AsRibbon.Image > -1)
                        {
                            ImageList imgs = null;
                            if (control.AsRibbon.ImageList == null)
                            {
                                PropertyDescriptor pdc = TypeDescriptor.GetProperties(designerHost.RootComponent).Find("Images", false);
                                if (pdc != null)
                                    imgs = (ImageList)pdc.GetValue(designerHost.RootComponent);
                            }
                            else
                            {
                                imgs = control.AsRibbon.ImageList;
                            }
                            if (imgs != null && imgs.Images.Count > 0 && control.AsRibbon.Image < imgs.Images.Count)
                            {
                                Bitmap origImg = null;
                                try
                                {
                                    origImg = imgs.Images[control.AsRibbon.Image].Clone() as Bitmap;
                                    if (origImg != null)
                                    {
                                        if (!control.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
                                            origImg.MakeTransparent(control.AsRibbon.ImageTransparentColor);
                                        ipictureObj = PictureConverter.ImageToIPicture(origImg);
                                    }
                                }
                                finally
                                {
                                    if (origImg != null)
                                        origImg.Dispose();
                                }
                            }
                        }
                        this.ribbonDesigner.Tabs.UpdatePicture(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropImage, ipictureObj);
                    }
                    finally
                    {
                        if (ipictureObj != null)
                            Marshal.ReleaseComObject(ipictureObj);
                    }
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "ImageList"))
                {
                    object ipictureObj = null;
                    try
                    {
                        // Here, a null new list means no picture is sent, with no fallback to the
                        // root "Images" property. The list is read from the control rather than
                        // from newValue.
                        if (newValue != null && control.AsRibbon.Image > -1)
                        {
                            ImageList imgs = control.AsRibbon.ImageList;
                            if (imgs.Images.Count > 0 && control.AsRibbon.Image < imgs.Images.Count)
                            {
                                Bitmap origImg = null;
                                try
                                {
                                    origImg = imgs.Images[control.AsRibbon.Image].Clone() as Bitmap;
                                    if (origImg != null)
                                    {
                                        if (!control.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
                                            origImg.MakeTransparent(control.AsRibbon.ImageTransparentColor);
                                        ipictureObj = PictureConverter.ImageToIPicture(origImg);
                                    }
                                }
                                finally
                                {
                                    if (origImg != null)
                                        origImg.Dispose();
                                }
                            }
                            else
                            {
                                // When the current Image index does not fit the new list, the
                                // control's Image is reset to -1 and the picture is cleared. For
                                // example, Image 5 with a new three-image list becomes -1. An
                                // empty list is reset the same way.
                                control.AsRibbon.Image = -1;
                            }
                        }
                        this.ribbonDesigner.Tabs.UpdatePicture(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropImage, ipictureObj);
                    }
                    finally
                    {
                        if (ipictureObj != null)
                            Marshal.ReleaseComObject(ipictureObj);
                    }
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "ScreenTip"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropScreenTip, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "SuperTip"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropSuperTip, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "KeyTip"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropKeyTip, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "Size"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropSize, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "Title"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropTitle, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "ShowCaption"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropShowCaption, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "ShowItemCaption"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropShowItemCaption, newValue);
                }
                else if(Utilities.CompareOBDELIXStrings(propName, "SizeString"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropSizeString, newValue);
                }
                else if(Utilities.CompareOBDELIXStrings(propName, "MaxLength"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropMaxLength, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "Text"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropText, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "Rows"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropRows, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "Columns"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropColumns, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "SelectedItemId"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropSelectedItemId, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "SelectedItemIndex"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropSelectedItemIndex, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "ItemHeight"))
                {
                    // newValue is unboxed as int, so these two branches expect an integer value. A
                    // value of -1 is sent as 0, the same mapping SynchronizeProperties uses.
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropItemHeight, (int)newValue == -1 ? 0 : newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "ItemWidth"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropItemWidth, (int)newValue == -1 ? 0 : newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "Items"))
                {
                    // Rebuilds the "_Items" node the same way SynchronizeProperties does, except
                    // that each item's tips are sent before its picture.
                    if (control.AsRibbon.Items != null)
                    {
                        this.ribbonDesigner.Tabs.DeleteControl(control.AsRibbon.Id + "_Items");
                        if (control.AsRibbon.Items.Count > 0)
                        {
                            object ipictureObj = null;
                            ImageList imgs = null;
                            this.ribbonDesigner.Tabs.AddControl(OBDELIXControlType.adxcontrolItems, control.AsRibbon.Id, control.AsRibbon.Id + "_Items", string.Empty);
                            for (int i = 0; i < control.AsRibbon.Items.Count; i++)
                            {
                                OBDELIXRibbonCustomControl item = control.AsRibbon.Items[i];
                                this.ribbonDesigner.Tabs.AddControl(OBDELIXControlType.adxcontrolItem, control.AsRibbon.Id + "_Items", item.AsRibbon.Id, item.AsRibbon.Caption);
                                this.ribbonDesigner.Tabs.UpdateProp(item.AsRibbon.Id, OBDELIXControlPropertyType.adxpropScreenTip, item.AsRibbon.ScreenTip);
                                this.ribbonDesigner.Tabs.UpdateProp(item.AsRibbon.Id, OBDELIXControlPropertyType.adxpropSuperTip, item.AsRibbon.SuperTip);
                                // The picture is reset to null for each item, so a picture
                                // released for the previous item is not released again or sent for
                                // the next item.
                                ipictureObj = null;
                                try
                                {
                                    if (item.AsRibbon.Image > -1)
                                    {
                                        imgs = null;
                                        if (item.AsRibbon.ImageList == null)
                                        {
                                            PropertyDescriptor pdc = TypeDescriptor.GetProperties(designerHost.RootComponent).Find("Images", false);
                                            if (pdc != null)
                                                imgs = (ImageList)pdc.GetValue(designerHost.RootComponent);
                                        }
                                        else
                                        {
                                            imgs = item.AsRibbon.ImageList;
                                        }
                                        if (imgs != null && imgs.Images.Count > 0 && item.AsRibbon.Image < imgs.Images.Count)
                                        {
                                            Bitmap origImg = null;
                                            try
                                            {
                                                origImg = imgs.Images[item.AsRibbon.Image].Clone() as Bitmap;
                                                if (origImg != null)
                                                {
                                                    if (!item.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
                                                        origImg.MakeTransparent(item.AsRibbon.ImageTransparentColor);
                                                    ipictureObj = PictureConverter.ImageToIPicture(origImg);
                                                }
                                            }
                                            finally
                                            {
                                                if (origImg != null)
                                                    origImg.Dispose();
                                            }
                                        }
                                    }
                                    this.ribbonDesigner.Tabs.UpdatePicture(item.AsRibbon.Id, OBDELIXControlPropertyType.adxpropImage, ipictureObj);
                                }
                                finally
                                {
                                    if (ipictureObj != null)
                                        Marshal.ReleaseComObject(ipictureObj);
                                }
                            }
                        }
                    }
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "Visible"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropVisible, newValue);
                }
                else if (Utilities.CompareOBDELIXStrings(propName, "BoxStyle"))
                {
                    this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, OBDELIXControlPropertyType.adxpropBoxStyle, newValue);
                }
			}
            finally
            {
                // Closes the update scope opened at the start, whatever branch ran or failed.
                this.ribbonDesigner.Tabs.EndUpdate(control.AsRibbon.Id);
            }
        }
	}
}
