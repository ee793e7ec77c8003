using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ObroVik.MSO;
using ObroVik.Tests.Designers;
using Xunit;

namespace ObroVik.Tests.Editors
{
    // The main menu and context menu tree editors as the Properties window opens them on the
    // menu's Controls: a menu with a button and a popup holding a button (two levels).
    [Collection("Bstg")]
    public class MenuTreeEditorTests
    {
        // Adds a button, moves it up, down, right (into the popup) and left, removes the first
        // button, closes with OK or Cancel; returns the menu's and the popup's controls after.
        static string[] EditMenu<TMenu>(DialogResult close) where TMenu : OBDELIXCommandBar
        {
            // Each call has its own host, so component names restart. That is why the OK and
            // Cancel runs expect the same names.
            using (var host = new EditorHost())
            {
                var menu = host.Add<TMenu>();
                var b1 = host.Add<OBDELIXCommandBarButton>();
                var popup = host.Add<OBDELIXCommandBarPopup>();
                var b2 = host.Add<OBDELIXCommandBarButton>();
                menu.Controls.Add(b1);
                menu.Controls.Add(popup);
                popup.Controls.Add(b2);
                // On Cancel, the container must go back to this count, so the button the editor
                // created must be gone.
                var components = host.Host.Container.Components.Count;

                host.Edit(menu, "Controls", control =>
                {
                    var form = (Form)control;
                    var tree = EditorHost.Field<TreeView>(form, "listBox");
                    var root = tree.Nodes[0];
                    tree.SelectedNode = root;
                    // With the root selected, the new button is appended as the third node, after
                    // b1 and the popup.
                    EditorHost.Call(form, "CreateAndAddInstance", typeof(OBDELIXCommandBarButton));
                    tree.SelectedNode = root.Nodes[2];
                    var added = EditorHost.Value(tree.SelectedNode);
                    EditorHost.Call(form, "UpButtonClick", form, EventArgs.Empty);
                    Assert.Same(added, EditorHost.Value(root.Nodes[1]));
                    EditorHost.Call(form, "DownButtonClick", form, EventArgs.Empty);
                    Assert.Same(added, EditorHost.Value(root.Nodes[2]));
                    tree.SelectedNode = root.Nodes[2];
                    // Moving right from index 2 puts the button into the popup just above it, as
                    // the second child after b2.
                    EditorHost.Call(form, "RightButtonClick", form, EventArgs.Empty);
                    Assert.Same(added, EditorHost.Value(root.Nodes[1].Nodes[1]));
                    // Moving left brings the button back to the menu level, just after the popup.
                    EditorHost.Call(form, "LeftButtonClick", form, EventArgs.Empty);
                    Assert.Same(added, EditorHost.Value(root.Nodes[2]));
                    tree.SelectedNode = root.Nodes[0];
                    // Removing b1 leaves the popup and the new button.
                    EditorHost.Call(form, "RemoveButtonClick", form, EventArgs.Empty);
                    Assert.Equal(2, root.Nodes.Count);
                    // Nothing goes left of the menu's own level.
                    tree.SelectedNode = root.Nodes[0];
                    EditorHost.Call(form, "LeftButtonClick", form, EventArgs.Empty);
                    Assert.Same(root, tree.Nodes[0]);
                    Assert.Equal(2, root.Nodes.Count);
                    form.DialogResult = close;
                });
                if (close == DialogResult.Cancel)
                    Assert.Equal(components, host.Host.Container.Components.Count);
                // If b1 has no Site, the removal destroyed it. On Cancel, b1 keeps its site.
                return new[] { EditorHost.Names(menu.Controls), EditorHost.Names(popup.Controls), b1.Site == null ? "b1 destroyed" : "b1 kept" };
            }
        }

        [Fact]
        public void MainMenuTreeEditor_OkKeepsAndCancelDrops()
        {
            // After OK, the menu holds the popup and the new button3, and b1 is gone. After
            // Cancel, the original button1 and popup1 are back.
            Assert.Equal(new[] { "obdelixCommandBarPopup1,obdelixCommandBarButton3", "obdelixCommandBarButton2", "b1 destroyed" }, EditMenu<OBDELIXMainMenu>(DialogResult.OK));
            Assert.Equal(new[] { "obdelixCommandBarButton1,obdelixCommandBarPopup1", "obdelixCommandBarButton2", "b1 kept" }, EditMenu<OBDELIXMainMenu>(DialogResult.Cancel));
        }

        [Fact]
        public void ContextMenuTreeEditor_OkKeepsAndCancelDrops()
        {
            Assert.Equal(new[] { "obdelixCommandBarPopup1,obdelixCommandBarButton3", "obdelixCommandBarButton2", "b1 destroyed" }, EditMenu<OBDELIXContextMenu>(DialogResult.OK));
            Assert.Equal(new[] { "obdelixCommandBarButton1,obdelixCommandBarPopup1", "obdelixCommandBarButton2", "b1 kept" }, EditMenu<OBDELIXContextMenu>(DialogResult.Cancel));
        }
    }
}
