using System;

namespace ObroVik.Design
{
    /// <summary>
    /// One preview of the bottom pane (command bar, menu, ribbon tab, backstage ...). The pane
    /// (DesignerPaneManager) mirrors the selected component tree into it by control id: the id of
    /// a component is its hash code. Ids reach the view as the pane gets them; the view's own
    /// user actions come back through the pane (DesignerPaneBase).
    /// </summary>
    internal abstract class PresentationLayer
    {
        public abstract void CreateView();
        public abstract void DestroyView();
        public abstract void UserPreferenceChanged();
        public abstract void BeginUpdateView(int controlId);
        public abstract void EndUpdateView(int controlId);
        public abstract void AddControlView(string typeName, int controlId);
        public abstract void SetParentControlView(int newParentId, int controlId, int index, string collectionName);
        public abstract void DeleteControlView(int controlId, int parentId);
        public abstract void SelectControlView(int controlId, string collectionName, int itemIndex);
        public abstract void UpdateControlPropertyView(int controlId, string propName, object value);
    }
}
