/*
 * Mirrors the pane's control tree into one BstgDesigner view and turns the user's gestures in that
 * view into requests to the pane. The root component type picks the view class and a prefix for
 * element kinds. The host calls CreateView first, then AddControlView for each control, then
 * SetParentControlView, which creates the element once its parent and collection are known. Every
 * pane call runs through Drive, which raises `driving` so that the view's Before* events caused by
 * those calls are ignored. Events the user causes are cancelled in the view and sent to the pane's
 * Do* methods, and the host's change comes back later as pane calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Reflection;
using System.Windows.Forms;
using ObroVik.Design.BstgDesigner;

namespace ObroVik.Design
{
    /// <summary>
    /// The bottom pane's preview over the managed views of ObroVik.Design.BstgDesigner, one view
    /// class per kind of root component. The views take the pane's ids as they are; the root
    /// component is the view itself (view id -1). A user action in the view is cancelled there
    /// and handed to the host through the pane; the host's change comes back as pane calls.
    /// </summary>
    internal class BstgPresentationLayer : PresentationLayer
    {
        // Root component type -> view class and the prefix its element kinds carry.
        private static readonly Dictionary<string, KeyValuePair<Type, string>> kinds = new Dictionary<string, KeyValuePair<Type, string>>
        {
            { "OBDELIXCommandBar", Kind(typeof(CommandBarView), "") },
            { "OBDELIXOlExplorerCommandBar", Kind(typeof(CommandBarView), "") },
            { "OBDELIXOlInspectorCommandBar", Kind(typeof(CommandBarView), "") },
            { "OBDELIXMainMenu", Kind(typeof(MainMenuView), "") },
            { "OBDELIXOlExplorerMainMenu", Kind(typeof(MainMenuView), "") },
            { "OBDELIXOlInspectorMainMenu", Kind(typeof(MainMenuView), "") },
            { "OBDELIXContextMenu", Kind(typeof(ContextMenuView), "") },
            { "OBDELIXRibbonTab", Kind(typeof(RibbonTabView), "RibbonTab") },
            { "OBDELIXRibbonQuickAccessToolbar", Kind(typeof(RibbonQATView), "RibbonQAT") },
            { "OBDELIXRibbonOfficeMenu", Kind(typeof(RibbonOfficeMenuView), "RibbonOfficeMenu") },
            { "OBDELIXRibbonContextMenu", Kind(typeof(RibbonMenuView), "RibbonMenu") },
            { "OBDELIXBackstageView", Kind(typeof(BstgView), "") },
        };

        // Element kinds whose view name is not the prefix plus the component's short name.
        private static readonly Dictionary<string, BstgControlsTypes> aliases = new Dictionary<string, BstgControlsTypes>
        {
            { "|CommandBarDropDownList", BstgControlsTypes.CommandBarDropDown },
            { "|CommandBarEdit", BstgControlsTypes.CommandBarEditBox },
            { "|Button", BstgControlsTypes.RegularButton },
            { "RibbonTab|Separator", BstgControlsTypes.RibbonTabGroupSeparator },
            { "RibbonTab|EditBox", BstgControlsTypes.RibbonTabTextBox },
            { "RibbonTab|Menu", BstgControlsTypes.RibbonTabFlyoutAnchor },
            { "RibbonTab|ButtonGroup", BstgControlsTypes.RibbonTabStrip },
            { "RibbonTab|Box", BstgControlsTypes.RibbonTabGroupSection },
            { "RibbonMenu|Menu", BstgControlsTypes.RibbonMenu },
            { "RibbonMenu|Gallery", BstgControlsTypes.RibbonGallery },
            { "RibbonMenu|MenuSeparator", BstgControlsTypes.RibbonMenuSeparator },
            { "RibbonOfficeMenu|Menu", BstgControlsTypes.RibbonOfficeMenu },
            { "RibbonOfficeMenu|MenuSeparator", BstgControlsTypes.RibbonOfficeMenuSeparator },
            { "RibbonQAT|MenuSeparator", BstgControlsTypes.RibbonQATSeparator },
        };

        // Backstage kinds by the component type and where it is put (the view or a collection).
        private static readonly Dictionary<string, BstgControlsTypes> backstage = new Dictionary<string, BstgControlsTypes>
        {
            { "OBDELIXBackstageItem|", BstgControlsTypes.Tab },
            { "OBDELIXBackstageItem|FirstColumn", BstgControlsTypes.Group },
            { "OBDELIXBackstageItem|SecondColumn", BstgControlsTypes.Group },
            { "OBDELIXRibbonButton|PrimaryItem", BstgControlsTypes.RegularButton },
            { "OBDELIXRibbonMenu|PrimaryItem", BstgControlsTypes.PrimaryMenu },
            { "OBDELIXRibbonButton|TopItems", BstgControlsTypes.RegularButton },
            { "OBDELIXRibbonButton|BottomItems", BstgControlsTypes.RegularButton },
        };

        /// <summary>
        /// Each name is looked up as an event on the concrete view class and bound to this class's
        /// private method named "View_" plus the name, so a handler with that exact name must
        /// exist. DestroyView pairs handlers[i] with eventNames[i], so this order must not change
        /// between CreateView and DestroyView.
        /// </summary>
        private static readonly string[] eventNames =
        {
            "BstgBeforeSelectedChanged", "BstgBeforeControlAdded", "BstgBeforeControlRemoved", "BstgBeforeControlMoved",
            "BstgBeforeControlChangedPosition", "BstgControlDoubleClicked", "BstgControlRightMouseButtonUp"
        };

        /// <summary>
        /// Builds an entry of the kinds table: Key is the view class, Value is the prefix that
        /// GetControlType puts before the element name.
        /// </summary>
        private static KeyValuePair<Type, string> Kind(Type viewType, string prefix)
        {
            return new KeyValuePair<Type, string>(viewType, prefix);
        }

        /// <summary>The view class for a root component type, or null when 013 has none.</summary>
        public static Type GetViewType(string rootTypeName)
        {
            // A null name is rejected before the lookup, because Dictionary.TryGetValue throws
            // ArgumentNullException on a null key.
            KeyValuePair<Type, string> kind;
            return rootTypeName != null && kinds.TryGetValue(rootTypeName, out kind) ? kind.Key : null;
        }

        private DesignerPaneBase pane;
        private Control parent;
        private string rootTypeName;
        private Type viewType;
        private string prefix;
        private BstgControl view;
        /// <summary>
        /// int.MinValue means that no root has been seen yet; AddControlView replaces it with the
        /// id of the first control of the root type.
        /// </summary>
        private int rootId = int.MinValue;
        /// <summary>
        /// Counts nested BeginUpdateView/EndUpdateView pairs across all controls; only the
        /// outermost pair reaches the view.
        /// </summary>
        private int updateDepth;
        // Set while the pane drives the view, so the view's own events are not sent back.
        private int driving;
        /// <summary>
        /// The exact delegate instances added in CreateView, kept so that DestroyView can remove
        /// them; index i belongs to eventNames[i].
        /// </summary>
        private List<Delegate> handlers = new List<Delegate>();
        /// <summary>
        /// Controls announced by AddControlView but not yet made in the view, as id to component
        /// type name; they are made in SetParentControlView because the parent decides their kind.
        /// </summary>
        private Dictionary<int, string> newControls = new Dictionary<int, string>();

        public BstgPresentationLayer(DesignerPaneBase pane, Control parent, string rootTypeName)
        {
            this.pane = pane;
            this.parent = parent;
            this.rootTypeName = rootTypeName;
            // The indexer throws KeyNotFoundException for a type not in kinds, while GetViewType
            // returns null for such a type.
            KeyValuePair<Type, string> kind = kinds[rootTypeName];
            this.viewType = kind.Key;
            this.prefix = kind.Value;
        }

        public BstgControl View
        {
            get { return view; }
        }

        /// <summary>
        /// The view's element kind for a component type: "OBDELIXRibbonButton" in a ribbon tab is
        /// RibbonTabButton, "OBDELIXCommandBarEdit" is CommandBarEditBox; Unknown when none fits.
        /// </summary>
        public BstgControlsTypes GetControlType(string typeName)
        {
            // Only one of "Ribbon" or "Backstage" is removed, and "Ribbon" is tried first; for
            // example "OBDELIXBackstageItem" becomes "Item".
            string name = typeName ?? string.Empty;
            if (name.StartsWith("OBDELIX"))
                name = name.Substring("OBDELIX".Length);
            if (name.StartsWith("Ribbon"))
                name = name.Substring("Ribbon".Length);
            else if (name.StartsWith("Backstage"))
                name = name.Substring("Backstage".Length);
            BstgControlsTypes type;
            // Lookup order: the alias table, then prefix plus name as an enum member, then the
            // bare name. For example, in a ribbon tab "OBDELIXRibbonSeparator" becomes
            // "Separator", and the alias "RibbonTab|Separator" gives RibbonTabGroupSeparator
            // before the enum is tried.
            if (aliases.TryGetValue(prefix + "|" + name, out type))
                return type;
            // Enum.IsDefined is checked first because Enum.Parse throws on a name that is not a
            // member; both are case-sensitive.
            if (Enum.IsDefined(typeof(BstgControlsTypes), prefix + name))
                return (BstgControlsTypes)Enum.Parse(typeof(BstgControlsTypes), prefix + name);
            // The bare name comes last, so a prefixed member wins when both exist.
            if (name.Length > 0 && Enum.IsDefined(typeof(BstgControlsTypes), name))
                return (BstgControlsTypes)Enum.Parse(typeof(BstgControlsTypes), name);
            return BstgControlsTypes.Unknown;
        }

        private BstgControlsTypes GetControlType(string typeName, int parentId, string collectionName)
        {
            BstgControlsTypes type;
            // Only the backstage view uses this table. Its key is the component type, "|" and the
            // collection, with an empty collection when the parent is the root. For example, an
            // "OBDELIXBackstageItem" under the root has the key "OBDELIXBackstageItem|" and
            // becomes a Tab, but in "FirstColumn" it is a Group. Any other pair falls through to
            // the name-based lookup.
            if (viewType == typeof(BstgView) && backstage.TryGetValue(typeName + "|" + (parentId == rootId ? string.Empty : collectionName), out type))
                return type;
            return GetControlType(typeName);
        }

        private int ViewId(int paneId)
        {
            // The view knows its root as -1 (the view itself), while the pane knows it by the
            // host's id; ids sent to the view go through here.
            return paneId == rootId ? -1 : paneId;
        }

        private object CallView(string method)
        {
            // Calls a public parameterless instance method of the concrete view class by name,
            // through reflection.
            return viewType.GetMethod(method, Type.EmptyTypes).Invoke(view, null);
        }

        public override void CreateView()
        {
            // The view class is created through its public parameterless constructor and fills the
            // parent control.
            view = (BstgControl)Activator.CreateInstance(viewType);
            view.Dock = DockStyle.Fill;
            foreach (string name in eventNames)
            {
                EventInfo ei = viewType.GetEvent(name);
                // Delegate.CreateDelegate binds the event's handler type to this instance's method
                // named "View_" plus the event name.
                Delegate handler = Delegate.CreateDelegate(ei.EventHandlerType, this, "View_" + name);
                ei.AddEventHandler(view, handler);
                handlers.Add(handler);
            }
            // The view goes into the parent only after all its handlers are wired.
            parent.Controls.Add(view);
        }

        public override void DestroyView()
        {
            if (view == null)
                return;
            // Removal by index works because CreateView fills handlers in eventNames order.
            for (int i = 0; i < handlers.Count; i++)
                viewType.GetEvent(eventNames[i]).RemoveEventHandler(view, handlers[i]);
            handlers.Clear();
            parent.Controls.Remove(view);
            view.Dispose();
            // Once view is null, the pane calls that check view, and Drive, do nothing until
            // CreateView runs again.
            view = null;
        }

        public override void UserPreferenceChanged()
        {
            // Invalidate(true) also repaints child controls, so the elements are redrawn as well.
            if (view != null)
                view.Invalidate(true);
        }

        public override void BeginUpdateView(int controlId)
        {
            // Post-increment: only the call that takes the depth from 0 to 1 calls BeginUpdate;
            // nested calls only count.
            if (view != null && updateDepth++ == 0)
                CallView("BeginUpdate");
        }

        public override void EndUpdateView(int controlId)
        {
            // The check updateDepth > 0 keeps an unmatched end from making the count negative. For
            // Begin, Begin, End, End, the EndUpdate call, layout and repaint run once, on the
            // second End.
            if (view != null && updateDepth > 0 && --updateDepth == 0)
            {
                CallView("EndUpdate");
                view.PerformLayout();
                view.Invalidate(true);
            }
        }

        public override void AddControlView(string typeName, int controlId)
        {
            if (view == null)
                return;
            // The first control of the root type becomes the root; a later one of the same type is
            // an ordinary element. Every other control waits in newControls until it is placed.
            if (typeName == rootTypeName && rootId == int.MinValue)
                rootId = controlId;
            else
                newControls[controlId] = typeName;
        }

        /// <summary>
        /// A control added before is made in the view here, where its parent tells its kind (a
        /// backstage item is a tab in the view, a group in a tab's column).
        /// </summary>
        public override void SetParentControlView(int newParentId, int controlId, int index, string collectionName)
        {
            // -1 declares an empty collection; the view's tabs and groups have theirs already.
            if (controlId == -1)
                return;
            // A control that is still pending is taken out of newControls and made once. If its
            // kind is Unknown or AddControl does not return OK, it is neither made nor placed. A
            // control that is already made is only moved.
            Drive(delegate
            {
                string typeName;
                if (newControls.TryGetValue(controlId, out typeName))
                {
                    newControls.Remove(controlId);
                    BstgControlsTypes type = GetControlType(typeName, newParentId, collectionName);
                    if (type == BstgControlsTypes.Unknown || view.AddControl(type, controlId) != BstgResult.OK)
                        return;
                }
                // The view receives an empty string instead of a null collection name.
                view.SetParentControl(ViewId(newParentId), controlId, index, collectionName ?? string.Empty);
            });
        }

        // The pane drives the view: the view's events from these calls are not sent back.
        private void Drive(Action action)
        {
            if (view == null)
                return;
            // driving is a counter, so nested Drive calls keep events suppressed until the
            // outermost call ends; finally restores it even when the action throws.
            driving++;
            try
            {
                action();
            }
            finally
            {
                driving--;
            }
        }

        public override void DeleteControlView(int controlId, int parentId)
        {
            // The root is the view itself and is never deleted as an element; DestroyView removes
            // the whole view.
            if (controlId != rootId)
                Drive(delegate { view.DeleteControl(controlId); });
        }

        public override void SelectControlView(int controlId, string collectionName, int itemIndex)
        {
            // Selecting the root selects the view itself (-1); the collection and item index are
            // passed through.
            Drive(delegate { view.SelectControl(ViewId(controlId), collectionName ?? string.Empty, itemIndex); });
        }

        public override void UpdateControlPropertyView(int controlId, string propName, object value)
        {
            // Like the other pane calls, this runs in Drive, so events it raises in the view are
            // not sent back to the pane.
            Drive(delegate { view.UpdateControlProperty(ViewId(controlId), propName, value); });
        }

        /// <summary>
        /// The pane control a view element stands for: the element itself when the pane knows its
        /// id, else the nearest known element above it; a tab column or group slot on the way
        /// gives the collection name.
        /// </summary>
        private int Resolve(BstgControl control, out string collectionName)
        {
            // Walks up the Control parent chain from the element toward the view.
            collectionName = null;
            for (Control c = control; c != null; c = c.Parent)
            {
                // Reaching the view means no registered element was found on the way, so the root
                // stands for the element.
                if (c == view)
                    return rootId;
                BstgControl bc = c as BstgControl;
                if (bc == null)
                    continue;
                // An element counts only if its ID is not -1 and the pane has registered that id;
                // the view's own containers are skipped.
                if (bc.ID != -1 && pane.GetControl(bc.ID) != null)
                    return bc.ID;
                // Only the innermost column or group slot met on the way sets the collection name.
                if (collectionName == null)
                {
                    switch (bc.GetType().Name)
                    {
                        case "BstgFirstColumn": collectionName = "FirstColumn"; break;
                        case "BstgSecondColumn": collectionName = "SecondColumn"; break;
                        case "BstgGroupPrimaryItem": collectionName = "PrimaryItem"; break;
                        case "BstgGroupTopItems": collectionName = "TopItems"; break;
                        case "BstgGroupBottomItems": collectionName = "BottomItems"; break;
                    }
                }
            }
            // Reached when the parent chain ends without passing the view.
            return rootId;
        }

        private void View_BstgBeforeSelectedChanged(object sender, BstgBeforeSelectedChangedEventArgs e)
        {
            if (driving > 0 || e.Control == null)
                return;
            string collectionName;
            // The view's own selection is not cancelled; the pane is asked to replace the
            // selection, with no collection and index -1.
            pane.DoSelect(Resolve(e.Control, out collectionName), string.Empty, -1, SelectionTypes.Replace);
        }

        private void View_BstgBeforeControlAdded(object sender, BstgControlAddedEventArgs e)
        {
            if (driving > 0)
                return;
            // The view must not add the element itself; the host creates the component through
            // DoCreate, and it comes back through AddControlView and SetParentControlView.
            e.Cancel = true;
            BstgControl parentControl = view.GetControlByID(e.ParentID);
            if (parentControl == null)
                return;
            string collectionName;
            int parentId = Resolve(parentControl, out collectionName);
            // The first supported type whose view kind equals the requested kind is created,
            // converted to its runtime type name for the host; if no type matches, nothing is
            // created.
            foreach (string typeName in pane.GetSupportedTypes(parentId, collectionName))
                if (GetControlType(typeName, parentId, collectionName) == e.ControlType)
                {
                    pane.DoCreate(DesignerPaneManager.GetRuntimeTypeName(typeName), parentId, collectionName);
                    break;
                }
        }

        private void View_BstgBeforeControlRemoved(object sender, BstgBeforeControlRemovedEventArgs e)
        {
            if (driving > 0)
                return;
            e.Cancel = true;
            string collectionName;
            int id = Resolve(e.Control, out collectionName);
            // The removal is forwarded only when e.Control itself is a pane control; if Resolve
            // climbed to an ancestor, the element is part of something else and nothing is
            // removed.
            if (id == e.Control.ID)
                pane.DoRemove(id);
        }

        private void View_BstgBeforeControlMoved(object sender, BstgBeforeControlMovedEventArgs e)
        {
            if (driving > 0)
                return;
            e.Cancel = true;
            DesignerPaneBase.PaneControl control = pane.GetControl(e.Control.ID);
            if (control == null)
                return;
            int index = pane.GetChildIndex(control.ParentId, control.Collection, e.Control.ID);
            // Moves by one place in the same collection. For example, at index 2 of 4, Up asks for
            // 1 and Down for 3; a move past either end (-1 or 4) is dropped.
            index += e.Avenue == BstgMoveAvenues.Up ? -1 : 1;
            if (index >= 0 && index < pane.GetChildCount(control.ParentId, control.Collection))
                pane.DoChangeParent(e.Control.ID, control.ParentId, control.Collection, index);
        }

        private void View_BstgBeforeControlChangedPosition(object sender, BstgBeforeControlChangedPositionEventArgs e)
        {
            if (driving > 0)
                return;
            e.Cancel = true;
            if (e.Control == null || e.NewParent == null || pane.GetControl(e.Control.ID) == null)
                return;
            string collectionName;
            int index = e.NewIndex;
            int newParentId = Resolve(e.NewParent, out collectionName);
            // This applies when there is no index and the drop target is itself a pane control.
            // For example, dropping onto the element at index 3 asks for index 3 in that element's
            // parent and collection. Otherwise the negative index is passed on as it is.
            if (index < 0 && newParentId == e.NewParent.ID)
            {
                // Dropped onto a sibling: it takes the sibling's place.
                DesignerPaneBase.PaneControl sibling = pane.GetControl(newParentId);
                index = pane.GetChildIndex(sibling.ParentId, sibling.Collection, newParentId);
                collectionName = sibling.Collection;
                newParentId = sibling.ParentId;
            }
            pane.DoChangeParent(e.Control.ID, newParentId, collectionName, index);
        }

        private void View_BstgControlDoubleClicked(object sender, BstgControlDoubleClickedEventArgs e)
        {
            if (driving > 0 || e.Control == null)
                return;
            string collectionName;
            // The default action runs on the nearest registered element.
            pane.DoDefaultAction(Resolve(e.Control, out collectionName));
        }

        private void View_BstgControlRightMouseButtonUp(object sender, BstgControlRightMouseButtonUpEventArgs e)
        {
            if (driving > 0 || e.Control == null)
                return;
            string collectionName;
            int id = Resolve(e.Control, out collectionName);
            // A new menu is built for each right click; the id is taken when the button is
            // released.
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Properties", null, delegate { pane.DoShowProperties(id); });
            menu.Show(e.ScreenPoint);
        }
    }
}
