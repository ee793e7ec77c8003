/*
 * Holds the tree that the host mirrors into the bottom pane: a flat map from id to PaneControl,
 * where each control has ordered child lists keyed by collection name. The host adds a control
 * with RegisterControl, places it with LinkControl (or declares a collection with child id -1) and
 * drops a subtree with UnregisterControl; the Get* queries read the same map. The Do* methods
 * carry the preview's requests to the host's delegates after checking that the ids are registered,
 * and they do not change the tree themselves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace ObroVik.Design
{
    /// <summary>
    /// The model half of the bottom pane: the tree of controls the host mirrors into it (by id,
    /// the component's hash code) and the callbacks through which the preview reports user
    /// actions. A null or empty collection name stands for the control's default collection
    /// (Controls or Items).
    /// </summary>
    internal class DesignerPaneBase : UserControl
    {
        /// <summary>
        /// One registered control. ParentId -1 means it is not linked; Collection is the key of the
        /// parent's list that holds it. Children maps a collection key to ordered child ids, and
        /// SlotSupported maps it to the types that a declared collection takes.
        /// </summary>
        internal class PaneControl
        {
            public string TypeName;
            public int ControlsRestricted;
            public string[] Supported;
            public string DefaultCollection;
            public bool IsMovable;
            public int ParentId = -1;
            public string Collection = string.Empty;
            public Dictionary<string, List<int>> Children = new Dictionary<string, List<int>>();
            public Dictionary<string, string[]> SlotSupported = new Dictionary<string, string[]>();
        }

        /// <summary>
        /// Keyed by the host's control id; lookups go through GetControl, which gives null for an
        /// unknown id.
        /// </summary>
        private Dictionary<int, PaneControl> controls = new Dictionary<int, PaneControl>();

        public OnCreateDelegate OnCreate;
        public OnRemoveDelegate OnRemove;
        public OnChangeParentDelegate OnChangeParent;
        public OnSelectDelegate OnSelect;
        public OnShowPropertiesDelegate OnShowProperties;
        public OnDefaultActionDelegate OnDefaultAction;

        private static string Key(string collectionName)
        {
            // Null and "" map to the same key, so both mean the default collection.
            return collectionName ?? string.Empty;
        }

        private static string[] Split(string types)
        {
            // The types come as one ';'-separated string: "A;;B" gives A and B because empty
            // entries are dropped, and null or "" gives an empty array.
            return string.IsNullOrEmpty(types) ? new string[0] : types.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal PaneControl GetControl(int controlId)
        {
            PaneControl control;
            controls.TryGetValue(controlId, out control);
            return control;
        }

        internal void ClearControls()
        {
            controls.Clear();
        }

        internal void RegisterControl(string typeName, int controlId, int controlsRestricted, string supported, string defaultCollection, bool isMovable)
        {
            // Registering an id again updates its fields but keeps its parent link and children.
            PaneControl control = GetControl(controlId);
            if (control == null)
                controls[controlId] = control = new PaneControl();
            control.TypeName = typeName;
            control.ControlsRestricted = controlsRestricted;
            control.Supported = Split(supported);
            control.DefaultCollection = defaultCollection;
            control.IsMovable = isMovable;
        }

        /// <summary>
        /// Puts controlId at index of the parent's collection, taking it out of its former place
        /// first. A child id of -1 only declares the (possibly empty) collection and the types it
        /// takes.
        /// </summary>
        internal void LinkControl(int parentId, string collectionName, int controlId, int index, string supported)
        {
            PaneControl parent = GetControl(parentId);
            if (parent == null)
                return;
            string key = Key(collectionName);
            List<int> list;
            // The list is created even for a declaration, so an empty collection exists before it
            // has any child.
            if (!parent.Children.TryGetValue(key, out list))
                parent.Children[key] = list = new List<int>();
            if (controlId == -1)
            {
                parent.SlotSupported[key] = Split(supported);
                return;
            }
            PaneControl control = GetControl(controlId);
            if (control == null)
                return;
            // Unlinking first keeps a move inside the same list from leaving a duplicate, and the
            // index then refers to the list without the control. A negative or too-large index
            // appends: for [5, 7], index 9 inserts at 2.
            Unlink(controlId, control);
            if (index < 0 || index > list.Count)
                index = list.Count;
            list.Insert(index, controlId);
            control.ParentId = parentId;
            control.Collection = key;
        }

        private void Unlink(int controlId, PaneControl control)
        {
            // For an unlinked control (ParentId -1) no parent is found, so only ParentId is reset.
            PaneControl parent = GetControl(control.ParentId);
            List<int> list;
            if (parent != null && parent.Children.TryGetValue(control.Collection, out list))
                list.Remove(controlId);
            control.ParentId = -1;
        }

        /// <summary>Forgets the control and everything under it.</summary>
        internal void UnregisterControl(int controlId)
        {
            PaneControl control = GetControl(controlId);
            if (control == null)
                return;
            Unlink(controlId, control);
            // Each child's ParentId is cleared before its own removal, so its Unlink leaves this
            // control's lists alone; the array copy also keeps the loop independent of list
            // changes. Grandchildren go first and the control itself goes last.
            foreach (List<int> list in control.Children.Values)
                foreach (int childId in list.ToArray())
                {
                    PaneControl child = GetControl(childId);
                    if (child != null)
                        child.ParentId = -1;
                    UnregisterControl(childId);
                }
            controls.Remove(controlId);
        }

        /// <summary>The types a collection of the control takes: its declared slot, else its own list.</summary>
        internal string[] GetSupportedTypes(int parentId, string collectionName)
        {
            PaneControl parent = GetControl(parentId);
            if (parent == null)
                return new string[0];
            string[] types;
            // A declared slot list is used only when it is not empty; a slot declared with no
            // types falls back to the control's own Supported list.
            if (parent.SlotSupported.TryGetValue(Key(collectionName), out types) && types.Length > 0)
                return types;
            return parent.Supported;
        }

        public string GetControlTypeName(int controlId)
        {
            PaneControl control = GetControl(controlId);
            // An unknown id gives an empty string, not null.
            return control != null ? control.TypeName : string.Empty;
        }

        public int GetChildCount(int parentId, string collectionName)
        {
            PaneControl parent = GetControl(parentId);
            List<int> list;
            if (parent != null && parent.Children.TryGetValue(Key(collectionName), out list))
                return list.Count;
            return 0;
        }

        public int GetChildId(int parentId, string collectionName, int index)
        {
            PaneControl parent = GetControl(parentId);
            List<int> list;
            // -1 is returned for an unknown parent or collection and for an index out of range.
            if (parent != null && parent.Children.TryGetValue(Key(collectionName), out list) && index >= 0 && index < list.Count)
                return list[index];
            return -1;
        }

        public int GetChildIndex(int parentId, string collectionName, int controlId)
        {
            PaneControl parent = GetControl(parentId);
            List<int> list;
            // List.IndexOf also gives -1 when the control is not in that collection.
            if (parent != null && parent.Children.TryGetValue(Key(collectionName), out list))
                return list.IndexOf(controlId);
            return -1;
        }

        // The preview reports a user action; the host changes its components, and the change
        // comes back to the preview through the pane's AddControl/SetParent/DeleteControl.

        internal void DoSelect(int controlId, string collectionName, int index, SelectionTypes mode)
        {
            // Each Do* method silently drops the request when no delegate is set or an id is not
            // registered.
            if (OnSelect != null && GetControl(controlId) != null)
                OnSelect(controlId, collectionName, index, mode);
        }

        internal void DoCreate(string controlType, int parentId, string parentCollectionName)
        {
            if (OnCreate != null && GetControl(parentId) != null)
                OnCreate(controlType, parentId, parentCollectionName);
        }

        internal void DoRemove(int controlId)
        {
            if (OnRemove != null && GetControl(controlId) != null)
                OnRemove(controlId);
        }

        internal void DoChangeParent(int controlId, int newParentId, string newParentCollectionName, int index)
        {
            PaneControl control = GetControl(controlId);
            // Sends the old parent and collection along with the new ones. The control must be
            // movable and the new parent registered; the new collection name is normalised and the
            // index is passed as it is.
            if (OnChangeParent != null && control != null && control.IsMovable && GetControl(newParentId) != null)
                OnChangeParent(control.ParentId, controlId, control.Collection, newParentId, Key(newParentCollectionName), index);
        }

        internal void DoShowProperties(int controlId)
        {
            if (OnShowProperties != null && GetControl(controlId) != null)
                OnShowProperties(controlId);
        }

        internal void DoDefaultAction(int controlId)
        {
            if (OnDefaultAction != null && GetControl(controlId) != null)
                OnDefaultAction(controlId);
        }
    }
}
