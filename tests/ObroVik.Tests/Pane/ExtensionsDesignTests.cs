using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ObroVik.Extensions.Design;
using VisualStudio.Stubs;
using Xunit;

namespace ObroVik.Tests.Pane
{
    // 011 ships only abstract classes; a product's X-Forms item names its form class through them.
    public class XFormsDesigner : ADXXFormsItemDesigner
    {
        internal override Type FormType() => typeof(MarshalByRefObject);
    }

    public class XFormsClassEditor : OBDELIXProgIdEditor
    {
        public override string PropertyName() => "FormClassName";
        public override string GetWizardName() => "XForm";
        public override string GetDefaultItemName(string projectKind) => "XForm1";
    }

    [Designer(typeof(XFormsDesigner))]
    public class XFormsItem : Component
    {
        [Editor(typeof(XFormsClassEditor), typeof(UITypeEditor))]
        public string FormClassName { get; set; }
    }

    // The module the item sits on, with a plain root designer (Mono's ComponentDocumentDesigner is not implemented).
    public class XFormsModuleDesigner : ComponentDesigner, IRootDesigner
    {
        public ViewTechnology[] SupportedTechnologies => new[] { ViewTechnology.Default };
        public object GetView(ViewTechnology technology) => new Control();
    }

    [Designer(typeof(XFormsModuleDesigner), typeof(IRootDesigner))]
    public class XFormsModule : Component
    {
    }

    public class ExtensionsDesignTests
    {
        // The ProgID editor drops down the project's classes derived from the designer's form type,
        // read from the stand-in project's code model, and returns the one picked.
        [Fact]
        public void ProgIdEditorListsTheProjectsForms()
        {
            string dir = Repo.TempDir();
            File.WriteAllText(Path.Combine(dir, "Acme.csproj"), "<Project><ItemGroup><Compile Include=\"Forms.cs\" /></ItemGroup></Project>");
            File.WriteAllText(Path.Combine(dir, "Forms.cs"), "using System;\nnamespace Acme\n{\n    public class Pane1 : MarshalByRefObject { }\n    public class Helper { }\n}\n" +
                "namespace Acme.More\n{\n    class Pane2 : System.MarshalByRefObject { }\n}\n");
            var dte = new Dte("14.0", IntPtr.Zero);
            dte.Solution.Create(dir, "Acme");
            var project = dte.Solution.AddFromFile(Path.Combine(dir, "Acme.csproj"), false);
            var services = new ServiceContainer();
            services.AddService(typeof(EnvDTE.ProjectItem), project.ProjectItems.Item(1));
            var surface = new DesignSurface(services);
            surface.BeginLoad(typeof(XFormsModule));
            var host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
            var item = (XFormsItem)host.CreateComponent(typeof(XFormsItem));
            var property = TypeDescriptor.GetProperties(item)["FormClassName"];
            var editorService = new WindowsFormsEditorService();
            string[] listed = null;
            editorService.Shown += control =>
            {
                var list = (ListBox)control;
                listed = list.Items.Cast<string>().ToArray();
                list.SelectedItem = "Acme.Pane1";
                editorService.CloseDropDown();
            };
            var context = new TypeDescriptorContext(surface, item, property, editorService);
            var editor = (UITypeEditor)property.GetEditor(typeof(UITypeEditor));

            Assert.Equal(UITypeEditorEditStyle.DropDown, editor.GetEditStyle(context));
            Assert.Equal("Acme.Pane1", editor.EditValue(context, context, ""));
            Assert.Equal(new[] { "<New...>", "Acme.More.Pane2", "Acme.Pane1" }, listed);
        }
    }
}
