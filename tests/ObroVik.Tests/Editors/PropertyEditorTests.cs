using System;
using System.Linq;
using System.Windows.Forms;
using ObroVik.Design;
using ObroVik.MSO;
using Xunit;

namespace ObroVik.Tests.Editors
{
    // The property editors that list what the module's project holds, run on a module open in its
    // root designer with a project in the Visual Studio stand-in.
    [Collection("Bstg")]
    public class PropertyEditorTests
    {
        const string AddinModule = "using System;\nnamespace MyAddin1\n{\n    public class AddinModule : ObroVik.MSO.OBDELIXAddinModule { }\n}\n";
        const string Extras = "using System.Runtime.InteropServices;\nnamespace MyAddin1\n{\n" +
            "    public class Module2 : ObroVik.MSO.OBDELIXAddinAdditionalModule { }\n" +
            "}\n";

        // ModuleProgID lists the project's additional modules; the Shim ProgID list (shim projects
        // beside the add-in) is empty here, so its value stays.
        [Fact]
        public void ProgIdEditors_ReturnThePickedModule()
        {
            using (var host = new ModuleHost(typeof(OBDELIXAddinModule), ("AddinModule.cs", AddinModule), ("Extras.cs", Extras)))
            {
                var item = host.Add<OBDELIXAddinAdditionalModuleItem>();

                Assert.Equal("MyAddin1.Module2", host.Edit(item, "ModuleProgID", c => ModuleHost.Pick(c, "MyAddin1.Module2")));
                ((OBDELIXAddinModule)host.Root).AddinName = "old";
                Assert.Equal("old", host.Edit(host.Root, "AddinName", c => c.FindForm().DialogResult = DialogResult.OK, new OBDELIXShimProgIdEditor()));
                Assert.Empty(host.Messages);
            }
        }

        // The collection editors of the module's lists (additional modules, task panes, XLL
        // modules and smart tag actions share this path): the item added in the dialog is in
        // the collection when it closes with OK.
        [Fact]
        public void CollectionEditor_AddsAnAdditionalModule()
        {
            using (var host = new ModuleHost(typeof(OBDELIXAddinModule), ("AddinModule.cs", AddinModule)))
            {
                var module = (OBDELIXAddinModule)host.Root;
                host.Edit(module, "Modules", c =>
                {
                    c.Controls.OfType<Button>().Single(b => b.Text == "Add").PerformClick();
                    c.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                });

                var item = Assert.IsType<OBDELIXAddinAdditionalModuleItem>(Assert.Single(module.Modules.Cast<object>()));
                Assert.NotNull(item.Site);
            }
        }

        // An Excel sheet module: the workbook name lists the project's workbooks; the worksheet,
        // document property and MSForms control names are read from Excel, which is not installed
        // here: each says so and keeps its value.
        [Fact]
        public void DocumentEditors_ListTheProjectsWorkbooks_AndNeedExcelForTheRest()
        {
            using (var host = new ModuleHost(typeof(OBDELIXExcelSheetModule), ("AddinModule.cs", AddinModule.Replace("OBDELIXAddinModule", "OBDELIXExcelSheetModule")), ("Book1.xls", "")))
            {
                var sheet = (OBDELIXExcelSheetModule)host.Root;
                Assert.Equal("Book1.xls", host.Edit(sheet, "Document", c => ModuleHost.Pick(c, "Book1.xls")));
                sheet.Document = "Book1.xls";
                sheet.Worksheet = "Sheet1";
                var button = host.Add<ADXMSFormsCommandButton>();
                button.ControlName = "CommandButton1";

                Assert.Equal("Sheet1", host.Edit(sheet, "Worksheet", c => c.FindForm().DialogResult = DialogResult.OK));
                Assert.Equal("", host.Edit(sheet, "PropertyId", c => c.FindForm().DialogResult = DialogResult.OK));
                Assert.Equal("CommandButton1", host.Edit(button, "ControlName", c => c.FindForm().DialogResult = DialogResult.OK));
                Assert.Equal(Enumerable.Repeat("Error: Microsoft Excel application is not installed.", 3), host.Messages);
            }
        }

        // A Document picked in its editor and set as the Properties window does clears the
        // properties of the old document (PropertyId, PropertyValue; Worksheet) on every change,
        // not only the first.
        [Theory]
        [InlineData(typeof(OBDELIXWordDocumentModule), ".doc")]
        [InlineData(typeof(OBDELIXExcelSheetModule), ".xls")]
        public void DocumentChange_ClearsItsPropertiesEachTime(Type module, string ext)
        {
            using (var host = new ModuleHost(module, ("AddinModule.cs", AddinModule.Replace("OBDELIXAddinModule", module.Name)), ("a" + ext, ""), ("b" + ext, "")))
            {
                var document = (OBDELIXDocumentModule)host.Root;
                var sheet = document as OBDELIXExcelSheetModule;
                foreach (var name in new[] { "a" + ext, "b" + ext })
                {
                    document.PropertyId = document.PropertyValue = "x";
                    if (sheet != null)
                        sheet.Worksheet = "Sheet1";
                    System.ComponentModel.TypeDescriptor.GetProperties(document)["Document"].SetValue(document, host.Edit(document, "Document", c => ModuleHost.Pick(c, name)));

                    Assert.Equal(name, document.Document);
                    Assert.Equal("", document.PropertyId + document.PropertyValue + sheet?.Worksheet);
                }
            }
        }
    }
}
