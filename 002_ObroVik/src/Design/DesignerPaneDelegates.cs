using System.ComponentModel.Design;

namespace ObroVik.Design
{
    // The callbacks of the bottom pane (DesignerPaneManager) to its host, VisualDesigner: the
    // user created, removed, moved, selected or double-clicked a control in the preview, asked
    // for its properties, or docked/undocked the pane. Ids are the components' hash codes.
    internal delegate void OnCreateDelegate(string controlType, int parentId, string parentCollectionName);
    internal delegate void OnRemoveDelegate(int controlId);
    internal delegate void OnChangeParentDelegate(int parentId, int controlId, string controlCollectionName, int newParentId, string newParentCollectionName, int index);
    internal delegate void OnSelectDelegate(int controlId, string collectionName, int index, SelectionTypes mode);
    internal delegate void OnShowPropertiesDelegate(int controlId);
    internal delegate void OnDefaultActionDelegate(int controlId);
    internal delegate void OnBeforeStateChangeDelegate(DesignerPaneManager.DPState newState);
}
