using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using ObroVik.Design;
using ObroVik.MSO;
using Xunit;

namespace ObroVik.Tests.Designers
{
    // The property editors as the Properties window runs them on a component of the module: each
    // shows its drop-down or dialog, the user picks, and the editor returns the new value.
    [Collection("Bstg")]
    public class PropertyEditorTests
    {
        [Fact]
        public void ShortcutEditor_ReturnsThePickedShortcut()
        {
            using (var host = new EditorHost())
            {
                var shortcut = host.Add<OBDELIXKeyboardShortcut>();

                // The callback gets the editor's drop-down or dialog. Setting DialogResult to OK
                // is what makes the editor accept the pick.
                var value = host.Edit(shortcut, "ShortcutText", control =>
                {
                    var list = (ListBox)control;
                    // If the text is absent, FindStringExact gives -1 and nothing is selected, so
                    // the assert below fails.
                    list.SelectedIndex = list.FindStringExact("Ctrl+Shift+F5");
                    control.FindForm().DialogResult = DialogResult.OK;
                });

                Assert.Equal("Ctrl+Shift+F5", value);
            }
        }

        [Fact]
        public void ExplorerItemTypesEditor_ReturnsTheCheckedItemKinds()
        {
            using (var host = new EditorHost())
            {
                var bar = host.Add<OBDELIXOlExplorerCommandBar>();

                var value = host.Edit(bar, "ItemTypes", control =>
                {
                    var list = (CheckedListBox)control;
                    list.SetItemChecked(list.Items.IndexOf("Mail"), true);
                    list.SetItemChecked(list.Items.IndexOf("Contact"), true);
                    control.FindForm().DialogResult = DialogResult.OK;
                });

                // Each checked item adds its flag, so two checks give the OR of both.
                Assert.Equal(OBDELIXOlExplorerItemTypes.OlMailItem | OBDELIXOlExplorerItemTypes.OlContactItem, value);
            }
        }

        // The ribbon context menu's names: the grid offers the names of the menu's applications.
        [Fact]
        public void RibbonContextMenuNamesEditor_ReturnsThePickedNames_OnOkOnly()
        {
            using (var host = new EditorHost())
            {
                var menu = host.Add<OBDELIXRibbonContextMenu>();
                // Choosing the Excel ribbons limits the offered names to Excel ones, which the
                // column checks below rely on.
                menu.Ribbons = OBDELIXRibbonXMLNamespaces.Excel;

                var picked = (StringCollection)host.Edit(menu, "ContextMenuNames", control =>
                {
                    var grid = EditorHost.Field<DataGridView>(control, "dataGridView");
                    var column = EditorHost.Field<DataGridViewComboBoxColumn>(control, "CTXName");
                    Assert.True(column.Items.Contains("Excel.ContextMenuCell"));
                    Assert.False(column.Items.Contains("Word.ContextMenuText"));
                    grid.Rows.Add("Excel.ContextMenuCell");
                    ((Form)control).DialogResult = DialogResult.OK;
                });
                // This edit is cancelled, so the row added in it does not come back in the
                // returned value.
                var kept = (StringCollection)host.Edit(menu, "ContextMenuNames", control =>
                {
                    EditorHost.Field<DataGridView>(control, "dataGridView").Rows.Add("Excel.ContextMenuRow");
                    ((Form)control).DialogResult = DialogResult.Cancel;
                });

                Assert.Equal(new[] { "Excel.ContextMenuCell" }, ToArray(picked));
                Assert.Empty(kept);
            }
        }

        [Fact]
        public void NewGuidEditor_ReturnsANewGuidWhenTheUserConfirms()
        {
            using (var host = new EditorHost())
            {
                var editor = new OBDELIXNewGuidEditor();

                // There is no context or provider. The incoming value is a plain string, and a
                // parseable GUID string must come back.
                var value = editor.EditValue(null, null, "old tag");

                Assert.True(Guid.TryParse((string)value, out _));
                Assert.Equal(1, host.Messages);
            }
        }

        /// <summary>
        /// StringCollection has no generic enumerator, so it is copied to an array for the
        /// comparison.
        /// </summary>
        static string[] ToArray(StringCollection names)
        {
            var array = new string[names.Count];
            names.CopyTo(array, 0);
            return array;
        }
    }
}
