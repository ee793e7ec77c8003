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
    // The Excel function category's tree editor: a category with two functions, the first with a
    // parameter. A new parameter goes into the first function, up and down, over to the second
    // function by drag and drop (this editor's only way between levels), the first parameter is
    // removed; OK keeps, Cancel drops. Refused: a parameter onto the category, a function onto a
    // parameter, the category itself.
    [Collection("Bstg")]
    public class ExcelCategoryEditorTests
    {
        static string[] EditCategory(DialogResult close)
        {
            using (var host = new EditorHost())
            {
                var category = host.Add<OBDELIXExcelFunctionCategory>();
                var f1 = host.Add<OBDELIXExcelFunctionDescriptor>();
                var f2 = host.Add<OBDELIXExcelFunctionDescriptor>();
                var p1 = host.Add<OBDELIXExcelParameterDescriptor>();
                category.FunctionDescriptors.Add(f1);
                category.FunctionDescriptors.Add(f2);
                f1.ParameterDescriptors.Add(p1);
                var components = host.Host.Container.Components.Count;

                host.Edit(category, "FunctionDescriptors", control =>
                {
                    var form = (OBDELIXCustomTreeViewCollectionEditor.OBDELIXCustomCollectionForm)control;
                    var tree = EditorHost.Field<TreeView>(form, "listBox");
                    var root = tree.Nodes[0];
                    tree.SelectedNode = root.Nodes[0];
                    EditorHost.Call(form, "CreateAndAddInstance", typeof(OBDELIXExcelParameterDescriptor));
                    var addedNode = root.Nodes[0].Nodes[1];
                    Assert.IsType<OBDELIXExcelParameterDescriptor>(EditorHost.Value(addedNode));
                    tree.SelectedNode = addedNode;
                    // Up and down put a clone of the node in place and select it.
                    EditorHost.Call(form, "UpButtonClick", form, EventArgs.Empty);
                    Assert.Equal(0, tree.SelectedNode.Index);
                    EditorHost.Call(form, "DownButtonClick", form, EventArgs.Empty);
                    Assert.Equal(1, tree.SelectedNode.Index);
                    addedNode = tree.SelectedNode;

                    Assert.False(form.MoveNode(addedNode, root));
                    Assert.False(form.MoveNode(root.Nodes[1], root.Nodes[0].Nodes[0]));
                    Assert.False(form.MoveNode(root, root.Nodes[1]));
                    Assert.True(form.MoveNode(addedNode, root.Nodes[1]));
                    Assert.Same(f2, EditorHost.Value(addedNode.Parent));

                    tree.SelectedNode = root.Nodes[0].Nodes[0];
                    Assert.Same(p1, EditorHost.Value(tree.SelectedNode));
                    EditorHost.Call(form, "RemoveButtonClick", form, EventArgs.Empty);
                    Assert.Empty(root.Nodes[0].Nodes.Cast<TreeNode>());
                    form.DialogResult = close;
                });
                if (close == DialogResult.Cancel)
                    Assert.Equal(components, host.Host.Container.Components.Count);
                return new[] { EditorHost.Names(category.FunctionDescriptors), EditorHost.Names(f1.ParameterDescriptors), EditorHost.Names(f2.ParameterDescriptors), p1.Site == null ? "p1 destroyed" : "p1 kept" };
            }
        }

        [Fact]
        public void ExcelCategoryEditor_MovesItAllowsAndRefuses_OkKeepsCancelDrops()
        {
            Assert.Equal(new[] { "obdelixExcelFunctionDescriptor1,obdelixExcelFunctionDescriptor2", "", "obdelixExcelParameterDescriptor2", "p1 destroyed" }, EditCategory(DialogResult.OK));
            Assert.Equal(new[] { "obdelixExcelFunctionDescriptor1,obdelixExcelFunctionDescriptor2", "obdelixExcelParameterDescriptor1", "", "p1 kept" }, EditCategory(DialogResult.Cancel));
        }
    }
}
