using System;
using System.Linq;
using System.Windows.Forms;
using ObroVik.Design;
using ObroVik.MSO;
using Xunit;

namespace ObroVik.Tests.Designers
{
    // The tree editor of a command bar's Controls as the Properties window opens it: a bar with a
    // button and a popup holding a button (two levels).
    [Collection("Bstg")]
    public class TreeEditorTests
    {
        static (OBDELIXCommandBar bar, OBDELIXCommandBarButton b1, OBDELIXCommandBarPopup popup, OBDELIXCommandBarButton b2) Bar(EditorHost host)
        {
            var bar = host.Add<OBDELIXCommandBar>();
            var b1 = host.Add<OBDELIXCommandBarButton>();
            var popup = host.Add<OBDELIXCommandBarPopup>();
            var b2 = host.Add<OBDELIXCommandBarButton>();
            bar.Controls.Add(b1);
            bar.Controls.Add(popup);
            popup.Controls.Add(b2);
            return (bar, b1, popup, b2);
        }

        // Adds a button to the bar, moves it up, down, into the popup (right) and out again (left),
        // removes the first button, then closes the dialog with OK or Cancel.
        static void EditBar(EditorHost host, OBDELIXCommandBar bar, DialogResult close)
        {
            host.Edit(bar, "Controls", control =>
            {
                var form = (Form)control;
                var tree = EditorHost.Field<TreeView>(form, "listBox");
                var root = tree.Nodes[0];
                tree.SelectedNode = root;
                EditorHost.Call(form, "CreateAndAddInstance", typeof(OBDELIXCommandBarButton));
                tree.SelectedNode = root.Nodes[2];
                var added = EditorHost.Value(tree.SelectedNode);
                EditorHost.Call(form, "UpButtonClick", form, EventArgs.Empty);
                Assert.Equal(1, tree.SelectedNode.Index);
                EditorHost.Call(form, "DownButtonClick", form, EventArgs.Empty);
                Assert.Same(added, EditorHost.Value(root.Nodes[2]));
                tree.SelectedNode = root.Nodes[2];
                EditorHost.Call(form, "RightButtonClick", form, EventArgs.Empty);
                Assert.Same(added, EditorHost.Value(root.Nodes[1].Nodes[1]));
                EditorHost.Call(form, "LeftButtonClick", form, EventArgs.Empty);
                Assert.Same(added, EditorHost.Value(root.Nodes[2]));
                tree.SelectedNode = root.Nodes[0];
                EditorHost.Call(form, "RemoveButtonClick", form, EventArgs.Empty);
                Assert.Equal(2, root.Nodes.Count);
                form.DialogResult = close;
            });
        }

        // The component a node of the tree shows (its Tag is the form's ListItem).
        [Fact]
        public void CommandBarTreeEditor_AddMoveRemove_OkKeepsTheChanges()
        {
            using (var host = new EditorHost())
            {
                var (bar, b1, popup, b2) = Bar(host);

                EditBar(host, bar, DialogResult.OK);

                Assert.Equal(popup.Site.Name + ",obdelixCommandBarButton3", EditorHost.Names(bar.Controls));
                Assert.Equal(b2.Site.Name, EditorHost.Names(popup.Controls));
                Assert.Null(b1.Site);
            }
        }

        [Fact]
        public void CommandBarTreeEditor_Cancel_PutsTheCollectionsBackAndDropsTheAddedControl()
        {
            using (var host = new EditorHost())
            {
                var (bar, b1, popup, b2) = Bar(host);
                var before = host.Host.Container.Components.Count;

                EditBar(host, bar, DialogResult.Cancel);

                Assert.Equal(b1.Site.Name + "," + popup.Site.Name, EditorHost.Names(bar.Controls));
                Assert.Equal(b2.Site.Name, EditorHost.Names(popup.Controls));
                Assert.Equal(before, host.Host.Container.Components.Count);
            }
        }

        // The moves the command bar editor refuses: nothing goes left of the bar's own level, an
        // advanced control never moves into a popup (neither right nor by drag and drop), and the
        // bar itself is no drag source.
        [Fact]
        public void CommandBarTreeEditor_RefusesMovesOutOfTheBarAndAdvancedControlsIntoPopups()
        {
            using (var host = new EditorHost())
            {
                var (bar, b1, popup, b2) = Bar(host);
                // An advanced control is placed only on an add-in module (its designer refuses any
                // other root), so here it stays outside the host.
                var advanced = new OBDELIXCommandBarAdvancedControl { Caption = "Advanced" };
                bar.Controls.Add(advanced);

                host.Edit(bar, "Controls", control =>
                {
                    var form = (OBDELIXCustomTreeViewCollectionEditor.OBDELIXCustomCollectionForm)control;
                    var tree = EditorHost.Field<TreeView>(form, "listBox");
                    var root = tree.Nodes[0];
                    var b1Node = root.Nodes[0];
                    var popupNode = root.Nodes[1];
                    var advancedNode = root.Nodes[2];

                    tree.SelectedNode = b1Node;
                    EditorHost.Call(form, "LeftButtonClick", form, EventArgs.Empty);
                    Assert.Equal(root, b1Node.Parent);

                    tree.SelectedNode = advancedNode;
                    EditorHost.Call(form, "RightButtonClick", form, EventArgs.Empty);
                    Assert.Equal(root, advancedNode.Parent);

                    Assert.False(form.MoveNode(advancedNode, popupNode));
                    Assert.False(form.MoveNode(advancedNode, popupNode.Nodes[0]));
                    Assert.True(form.MoveNode(b1Node, popupNode));
                    Assert.Equal(popupNode, b1Node.Parent);
                    form.DialogResult = DialogResult.OK;
                });

                Assert.Equal(new object[] { popup, advanced }, bar.Controls.Cast<object>().ToArray());
                Assert.Equal(b2.Site.Name + "," + b1.Site.Name, EditorHost.Names(popup.Controls));
            }
        }
    
        // The other four tree editors: each shows its component with two levels of children,
        // adds a child of the chosen kind under the selected root, and OK keeps it.
        [Theory]
        [InlineData("MainMenu")]
        [InlineData("ContextMenu")]
        [InlineData("RibbonTab")]
        [InlineData("ExcelCategory")]
        public void TreeEditor_ShowsTwoLevels_AddsUnderTheRoot_AndOkKeepsIt(string kind)
        {
            using (var host = new EditorHost())
            {
                object root;
                System.Collections.IList top;
                string property = "Controls";
                Type add;
                switch (kind)
                {
                    case "MainMenu":
                    case "ContextMenu":
                        var bar = kind == "MainMenu" ? (OBDELIXCommandBar)host.Add<OBDELIXMainMenu>() : host.Add<OBDELIXContextMenu>();
                        var popup = host.Add<OBDELIXCommandBarPopup>();
                        bar.Controls.Add(popup);
                        popup.Controls.Add(host.Add<OBDELIXCommandBarButton>());
                        root = bar; top = bar.Controls; add = typeof(OBDELIXCommandBarButton);
                        break;
                    case "RibbonTab":
                        var tab = host.Add<OBDELIXRibbonTab>();
                        var group = host.Add<OBDELIXRibbonGroup>();
                        tab.Controls.Add(group);
                        group.Controls.Add(host.Add<OBDELIXRibbonButton>());
                        root = tab; top = tab.Controls; add = typeof(OBDELIXRibbonGroup);
                        break;
                    default:
                        var category = host.Add<OBDELIXExcelFunctionCategory>();
                        var function = host.Add<OBDELIXExcelFunctionDescriptor>();
                        category.FunctionDescriptors.Add(function);
                        function.ParameterDescriptors.Add(host.Add<OBDELIXExcelParameterDescriptor>());
                        root = category; top = category.FunctionDescriptors; property = "FunctionDescriptors"; add = typeof(OBDELIXExcelFunctionDescriptor);
                        break;
                }

                host.Edit(root, property, control =>
                {
                    var form = (Form)control;
                    var tree = EditorHost.Field<TreeView>(form, "listBox");
                    Assert.Same(root, EditorHost.Value(tree.Nodes[0]));
                    Assert.Single(tree.Nodes[0].Nodes[0].Nodes);
                    tree.SelectedNode = tree.Nodes[0];
                    EditorHost.Call(form, "CreateAndAddInstance", add);
                    Assert.Equal(2, tree.Nodes[0].Nodes.Count);
                    form.DialogResult = DialogResult.OK;
                });

                Assert.Equal(2, top.Count);
                Assert.IsType(add, top[1]);
            }
        }
    }
}
