using System;
using System.Drawing;
using System.Windows.Forms;
using ObroVik.Design;
using ObroVik.Design.BstgDesigner;
using Xunit;

namespace ObroVik.Tests.Pane
{
    /// <summary>The bottom pane (DesignerPaneManager) as VisualDesigner drives it, in a shown form.</summary>
    [Collection("Bstg")]
    public class PaneTests : IDisposable
    {
        readonly Form form = new Form();
        readonly DesignerPaneManager pane;

        public PaneTests()
        {
            Application.ThreadException += delegate { };
            pane = new DesignerPaneManager("14.0", form, null, null, new BottomUISplitter(), Color.White);
            pane.Dock = DockStyle.Fill;
            form.Size = new Size(900, 400);
            form.Controls.Add(pane);
            form.Show();
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
        }

        // A root component with one child, as VisualDesigner loads a selected command bar.
        BstgControl Open(string root, string child)
        {
            pane.OpenDesigner(root);
            pane.BeginUpdate(100);
            pane.AddControl(root, 100, 0, child, "Controls", true);
            pane.AddControl(child, 101, 0, "", "Controls", true);
            pane.SetParent(100, null, 101, 0, null);
            pane.UpdateProp(101, "Caption", "Open", false);
            pane.AddControl(child, 102, 0, "", "Controls", true);
            pane.SetParent(100, null, 102, 1, null);
            pane.EndUpdate(100);
            Application.DoEvents();
            return Assert.IsType<BstgPresentationLayer>(pane.Layer).View;
        }

        // Each kind gets its 013 view (the 004 native previews make none here); the pane's calls
        // reach the view, the view's user actions come back through the On* delegates only.
        [Theory]
        [InlineData("OBDELIXCommandBar", "CommandBarView", "OBDELIXCommandBarButton")]
        [InlineData("OBDELIXOlExplorerMainMenu", "MainMenuView", "OBDELIXCommandBarPopup")]
        [InlineData("OBDELIXContextMenu", "ContextMenuView", "OBDELIXCommandBarButton")]
        [InlineData("OBDELIXRibbonTab", "RibbonTabView", "OBDELIXRibbonGroup")]
        [InlineData("OBDELIXRibbonQuickAccessToolbar", "RibbonQATView", "OBDELIXRibbonButton")]
        [InlineData("OBDELIXRibbonOfficeMenu", "RibbonOfficeMenuView", "OBDELIXRibbonButton")]
        [InlineData("OBDELIXRibbonContextMenu", "RibbonMenuView", "OBDELIXRibbonButton")]
        [InlineData("OBDELIXBackstageView", "BstgView", "OBDELIXBackstageItem")]
        public void EachKindHasAView(string root, string viewName, string child)
        {
            int selected = 0, removed = 0;
            pane.OnSelect += (id, collection, index, mode) => selected = id;
            pane.OnRemove += id => removed = id;
            BstgControl view = Open(root, child);
            Assert.Equal(viewName, view.GetType().Name);
            BstgControl control = view.GetControlByID(101);
            Assert.Equal("Open", control.Caption);

            pane.SelectControl(101, string.Empty, -1);
            var selectedControl = view.GetType().GetProperty("SelectedControl");
            Assert.Same(control, selectedControl.GetValue(view, null));
            Assert.Equal(0, selected);

            selectedControl.SetValue(view, view.GetControlByID(102), null);
            Assert.Equal(102, selected);
            view.DeleteControl(101);
            Assert.Equal(101, removed);
            Assert.NotNull(view.GetControlByID(101));

            removed = 0;
            pane.DeleteControl(101);
            Assert.Null(view.GetControlByID(101));
            Assert.Equal(0, removed);
        }

        // Adding from the view asks the host for a runtime component of a type the parent takes;
        // moving in the view asks the host to move it; neither changes the view by itself.
        [Fact]
        public void ViewActionsBecomeHostRequests()
        {
            string created = null;
            int[] moved = null;
            pane.OnCreate += (type, parentId, collection) => created = type + "|" + parentId;
            pane.OnChangeParent += (parentId, id, collection, newParentId, newCollection, index) => moved = new[] { parentId, id, newParentId, index };
            BstgControl view = Open("OBDELIXCommandBar", "OBDELIXCommandBarButton");

            Assert.Equal(BstgResult.Cancelled, view.AddControl(BstgControlsTypes.CommandBarButton, -555, -1));
            Assert.Equal(typeof(ObroVik.MSO.OBDELIXCommandBarButton).AssemblyQualifiedName + "|100", created);
            view.MoveControlDown(101);
            Assert.Equal(new[] { 100, 101, 100, 1 }, moved);
            Assert.Equal(0, pane.GetChildIndex(100, null, 101));
        }

        // 004's native previews need a COM server by ProgID, which Mono cannot activate: the
        // pane takes that as no view and shows the kind's 013 view.
        [Fact]
        public void NativePreviewMakesNoView()
        {
            var native = new RibbonTabImpl(pane, new Panel());
            Assert.Throws<NotImplementedException>(() => native.CreateView());
            native.AddControlView("OBDELIXRibbonTab", 1);
            pane.OpenDesigner("OBDELIXRibbonTab");
            Assert.IsType<BstgPresentationLayer>(pane.Layer);
        }

        // A kind with no preview (function categories) keeps the empty panel, but the pane still
        // answers the host's questions about its tree.
        [Fact]
        public void KindWithoutViewKeepsTree()
        {
            pane.OpenDesigner("OBDELIXExcelFunctionCategory");
            Assert.Null(pane.Layer);
            pane.AddControl("OBDELIXExcelFunctionCategory", 1, 0, "OBDELIXExcelFunctionDescriptor", "FunctionDescriptors", true);
            pane.AddControl("OBDELIXExcelFunctionDescriptor", 2, 0, "", "", true);
            pane.AddControl("OBDELIXExcelFunctionDescriptor", 3, 0, "", "", true);
            pane.SetParent(1, "FunctionDescriptors", 2, 0, null);
            pane.SetParent(1, "FunctionDescriptors", 3, 0, null);
            Assert.Equal(3, pane.GetChildId(1, "FunctionDescriptors", 0));
            Assert.Equal(1, pane.GetChildIndex(1, "FunctionDescriptors", 2));
            Assert.Equal("OBDELIXExcelFunctionDescriptor", pane.GetControlTypeName(2));
            pane.DeleteControl(3);
            Assert.Equal(1, pane.GetChildCount(1, "FunctionDescriptors"));
        }
    }
}
