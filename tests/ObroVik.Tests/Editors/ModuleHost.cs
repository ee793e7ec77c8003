using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VisualStudio.Stubs;

namespace ObroVik.Tests.Editors
{
    // A module open in its own root designer, as VsHost opens it: a project of the given files in
    // the Visual Studio stand-in, a DesignSurface on the module class, and a property's editor run
    // through the Properties window's stand-ins. Message boxes on the way are answered and counted.
    sealed class ModuleHost : IDisposable
    {
        readonly DesignSurface surface;
        readonly Form form = new Form();
        readonly Timer dismiss = new Timer { Interval = 100 };
        public readonly System.Collections.Generic.List<string> Messages = new System.Collections.Generic.List<string>();

        // The module designers' project scans look up a class's base by its bare full name
        // (Type.GetType(name)); the runtime and Windows Forms types are in other assemblies, which
        // the stand-in host resolves among the loaded ones.
        static ModuleHost()
        {
            AppDomain.CurrentDomain.TypeResolve += (s, e) =>
                AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetType(e.Name, false, true) != null);
        }

        public ModuleHost(Type module, params (string name, string text)[] files)
        {
            var dir = Repo.TempDir();
            File.WriteAllText(Path.Combine(dir, "MyAddin1.csproj"), "<Project><ItemGroup>" +
                string.Concat(files.Select(f => "<Compile Include=\"" + f.name + "\" />")) + "</ItemGroup></Project>");
            foreach (var f in files)
                File.WriteAllText(Path.Combine(dir, f.name), f.text);
            var dte = new Dte("14.0", form.Handle);
            dte.Solution.Create(dir, "MyAddin1");
            var project = dte.Solution.AddFromFile(Path.Combine(dir, "MyAddin1.csproj"), false);
            dte.Select(project);
            var services = new ServiceContainer();
            services.AddService(typeof(EnvDTE.ProjectItem), project.ProjectItems.Item(1));
            services.AddService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider), new VisualStudio.Stubs.ServiceProvider(dte));
            services.AddService(typeof(INameCreationService), new NameCreationService());
            surface = new DesignSurface(services);
            services.AddService(typeof(IMenuCommandService), new MenuCommandService(surface));
            dismiss.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
                {
                    Messages.Add(Convert.ToString(box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(box)));
                    box.DialogResult = DialogResult.OK;
                }
            };
            dismiss.Start();
            surface.BeginLoad(module);
        }

        public IDesignerHost Host => (IDesignerHost)surface.GetService(typeof(IDesignerHost));
        public IComponent Root => Host.RootComponent;

        public T Add<T>() where T : IComponent => (T)Host.CreateComponent(typeof(T));

        // Runs editor (or the property's own) on component.property; act runs on the dialog or drop-down once it shows.
        public object Edit(object component, string property, Action<Control> act, UITypeEditor editor = null)
        {
            var pd = TypeDescriptor.GetProperties(component)[property];
            editor = editor ?? (UITypeEditor)pd.GetEditor(typeof(UITypeEditor));
            var editorService = new WindowsFormsEditorService();
            editorService.Shown += act;
            var context = new TypeDescriptorContext(surface, component, pd, editorService);
            return editor.EditValue(context, context, pd.GetValue(component));
        }

        // Picks an item of a drop-down list and closes the drop-down, as a click does.
        public static void Pick(Control control, string item)
        {
            var list = (ListBox)control;
            list.SelectedIndex = list.Items.IndexOf(item);
            control.FindForm().DialogResult = DialogResult.OK;
        }

        public void Dispose()
        {
            dismiss.Dispose();
            surface.Dispose();
            form.Dispose();
        }
    }
}
