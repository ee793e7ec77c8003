using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ObroVik.Design;
using ObroVik.MSO;
using ObroVik.Tests.Designers;
using Xunit;

namespace ObroVik.Tests.Editors
{
    // The ribbon tab's tree editor: a tab with a group holding a box and a button (two levels below
    // the tab). A new button goes into the group, up, right into the box, left out again; the
    // first button is removed; OK keeps, Cancel drops. The ribbon's rules refuse a button that
    // would leave its group for the tab, or go into another button.
    [Collection("Bstg")]
    public class RibbonTreeEditorTests
    {
        static string[] EditTab(DialogResult close)
        {
            using (var host = new EditorHost())
            {
                var tab = host.Add<OBDELIXRibbonTab>();
                var group = host.Add<OBDELIXRibbonGroup>();
                var box = host.Add<OBDELIXRibbonBox>();
                var b1 = host.Add<OBDELIXRibbonButton>();
                tab.Controls.Add(group);
                group.Controls.Add(box);
                group.Controls.Add(b1);
                var components = host.Host.Container.Components.Count;

                host.Edit(tab, "Controls", control =>
                {
                    var form = (OBDELIXCustomTreeViewCollectionEditor.OBDELIXCustomCollectionForm)control;
                    var tree = EditorHost.Field<TreeView>(form, "listBox");
                    var groupNode = tree.Nodes[0].Nodes[0];
                    tree.SelectedNode = groupNode;
                    EditorHost.Call(form, "CreateAndAddInstance", typeof(OBDELIXRibbonButton));
                    var addedNode = groupNode.Nodes[2];
                    var added = EditorHost.Value(addedNode);
                    Assert.IsType<OBDELIXRibbonButton>(added);

                    // Up puts a clone of the node in place and selects it.
                    tree.SelectedNode = addedNode;
                    EditorHost.Call(form, "UpButtonClick", form, EventArgs.Empty);
                    Assert.Equal(1, tree.SelectedNode.Index);
                    EditorHost.Call(form, "DownButtonClick", form, EventArgs.Empty);
                    addedNode = tree.SelectedNode;
                    Assert.Equal(2, addedNode.Index);
                    // Into the button above: refused.
                    EditorHost.Call(form, "RightButtonClick", form, EventArgs.Empty);
                    Assert.Same(groupNode, addedNode.Parent);
                    // Out of the group onto the tab: refused.
                    EditorHost.Call(form, "LeftButtonClick", form, EventArgs.Empty);
                    Assert.Same(groupNode, addedNode.Parent);
                    Assert.False(form.MoveNode(addedNode, tree.Nodes[0]));

                    EditorHost.Call(form, "UpButtonClick", form, EventArgs.Empty);
                    addedNode = tree.SelectedNode;
                    EditorHost.Call(form, "RightButtonClick", form, EventArgs.Empty);
                    Assert.Same(box, EditorHost.Value(addedNode.Parent));
                    EditorHost.Call(form, "LeftButtonClick", form, EventArgs.Empty);
                    Assert.Same(groupNode, addedNode.Parent);
                    Assert.Equal(1, addedNode.Index);

                    tree.SelectedNode = groupNode.Nodes[2];
                    Assert.Same(b1, EditorHost.Value(tree.SelectedNode));
                    EditorHost.Call(form, "RemoveButtonClick", form, EventArgs.Empty);
                    Assert.Equal(2, groupNode.Nodes.Count);
                    form.DialogResult = close;
                });
                if (close == DialogResult.Cancel)
                    Assert.Equal(components, host.Host.Container.Components.Count);
                return new[] { EditorHost.Names(group.Controls), EditorHost.Names(box.Controls), b1.Site == null ? "b1 destroyed" : "b1 kept" };
            }
        }

        [Fact]
        public void RibbonTreeEditor_MovesItAllowsAndRefuses_OkKeepsCancelDrops()
        {
            Assert.Equal(new[] { "obdelixRibbonBox1,obdelixRibbonButton2", "", "b1 destroyed" }, EditTab(DialogResult.OK));
            Assert.Equal(new[] { "obdelixRibbonBox1,obdelixRibbonButton1", "", "b1 kept" }, EditTab(DialogResult.Cancel));
        }
    }
}
