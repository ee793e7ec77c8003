// VsHost's run of 011's X-Forms editors: 011 ships only abstract classes (ADXXFormsItemDesigner,
// OBDELIXProgIdEditor), so this example subclasses them as a product's X-Forms item does. It makes a
// stand-in C# project whose Forms.cs holds form classes (derived from the designer's form type,
// System.MarshalByRefObject here), puts an X-Forms item on a DesignSurface with the project item as
// its service, and opens the item's FormClassName editor as the Properties window does: the
// drop-down lists the classes read from the project's code model, VsHost prints them and picks one.
//
//   VsHost.exe xforms [<class to pick>]     "<New...>" shows the new item name dialog
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using ObroVik.Extensions.Design;
using VisualStudio.Stubs;

namespace VsHost
{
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

    public class XFormsModuleDesigner : ComponentDesigner, IRootDesigner
    {
        public ViewTechnology[] SupportedTechnologies => new[] { ViewTechnology.Default };
        public object GetView(ViewTechnology technology) => new Control();
    }

    [Designer(typeof(XFormsModuleDesigner), typeof(IRootDesigner))]
    public class XFormsModule : Component
    {
    }

    internal static partial class Program
    {
        private static int XForms(string[] args)
        {
            string pick = args.Length > 1 ? args[1] : "Acme.Pane1";
            string dir = Path.Combine(Path.GetTempPath(), "VsHost", "Acme");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Acme.csproj"), "<Project><ItemGroup><Compile Include=\"Forms.cs\" /></ItemGroup></Project>");
            File.WriteAllText(Path.Combine(dir, "Forms.cs"), "using System;\nnamespace Acme\n{\n    public class Pane1 : MarshalByRefObject { }\n    public class Helper { }\n}\n" +
                "namespace Acme.More\n{\n    class Pane2 : System.MarshalByRefObject { }\n}\n");
            var dte = new Dte(VsVersion, IntPtr.Zero);
            dte.Solution.Create(dir, "Acme");
            var project = dte.Solution.AddFromFile(Path.Combine(dir, "Acme.csproj"), false);
            var services = new ServiceContainer();
            services.AddService(typeof(EnvDTE.ProjectItem), project.ProjectItems.Item(1));
            services.AddService(typeof(EnvDTE.DTE), dte);
            var surface = new DesignSurface(services);
            surface.BeginLoad(typeof(XFormsModule));
            var host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
            var item = host.CreateComponent(typeof(XFormsItem));
            var property = TypeDescriptor.GetProperties(item)["FormClassName"];
            var editorService = new WindowsFormsEditorService();
            editorService.Shown += control =>
            {
                var list = (ListBox)control;
                foreach (string name in list.Items)
                    Console.WriteLine("listed: " + name);
                list.SelectedItem = pick;
                editorService.CloseDropDown();
            };
            // The editor shows its new item dialog itself (no IUIService here); VsHost names and cancels it.
            Application.Idle += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                    if (form is NewItemNameForm && form.Visible && form.DialogResult == DialogResult.None)
                    {
                        Console.WriteLine("window: " + form.GetType().FullName + " \"" + form.Text + "\"");
                        form.DialogResult = DialogResult.Cancel;
                    }
            };
            var context = new TypeDescriptorContext(surface, item, property, editorService);
            var editor = (UITypeEditor)property.GetEditor(typeof(UITypeEditor));
            Console.WriteLine("edit style: " + editor.GetEditStyle(context));
            Console.WriteLine("value: " + editor.EditValue(context, context, string.Empty));
            return 0;
        }
    }
}
