// VsHost's designer host: opens an add-in module in a System.ComponentModel.Design.DesignSurface
// as Visual Studio's WinForms designer does (the module class is the runtime's; its root designer
// comes from the class's [Designer] attribute), lists and invokes the root designer's verbs, and
// opens a property's editor (a tree editor of a collection, or a property editor) through the
// Properties window's stand-ins (VisualStudio.Stubs.WindowsFormsEditorService and
// TypeDescriptorContext).
//
//   VsHost.exe designer <module> [verbs]                         the surface and its verbs
//   VsHost.exe designer <module> verb "<verb>"                   invokes one verb, then lists the module's components
//   VsHost.exe designer <module> edit <component> <property>     adds a <component> to the module and opens the
//                                                                editor of its <property>; prints the value it returns
//   VsHost.exe designer <module> set <property> <value> ...      sets values in order as the Properties window does
//                                                                when a value is typed (the property's converter's
//                                                                ConvertFromString, then SetValue); prints each value
//                                                                taken or the error that refused it, and the values
//                                                                the change also changed. <property> is a module's
//                                                                property; <component>.<property> adds a new
//                                                                <component> (to the module's collection of such
//                                                                items, as its collection editor does) and sets its
//                                                                property; "file <name>" puts an empty file <name>
//                                                                in the project's folder and adds it to the project
//                                                                (Add Existing Item)
//
// <module> is a runtime class name (OBDELIXAddinModule, ADXXLLModule, ADXRTDServerModule ...), <component> a
// runtime component class name (OBDELIXCommandBar, OBDELIXRibbonTab ...). VSHOST_CLOSE_AFTER=<seconds> closes
// every window VsHost or the designer opens after that many seconds (unattended runs); without it they stay
// until closed. VSHOST_EDITION sets Visual Studio's edition (default "Professional"; "C# Express" shows the
// designers' own Register/Publish/Signing/Add verbs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VisualStudio.Stubs;

namespace VsHost
{
    internal static partial class Program
    {
        private static int Designer(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: VsHost.exe designer <module> [verbs | verb \"<verb>\" | edit <component> <property> | set <property> <value> ...]");
                return 2;
            }
            var moduleType = RuntimeType(args[1]);
            if (moduleType == null)
            {
                Console.WriteLine("unknown module class: " + args[1]);
                return 2;
            }
            string action = args.Length > 2 ? args[2] : "verbs";

            // Like Visual Studio, the host reports an exception of a window's message handling and goes on
            // (013's ContextMenuView, shown in the bottom pane, fails in OnSizeChanged before it has items).
            Application.ThreadException += (s, e) => Console.WriteLine("ui error: " + e.Exception.GetType().Name + ": " + e.Exception.Message);
            // The designers' project scans look a class's base up by its bare name (Type.GetType("ObroVik.MSO.X"));
            // the host resolves such a name among the loaded assemblies, where the runtime is.
            AppDomain.CurrentDomain.TypeResolve += (s, e) =>
                AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetType(e.Name, false, true) != null);
            var host = new DesignerHostWindow(moduleType);
            WatchWindows(host.Form);
            int result = 0;
            host.Form.Shown += (s, e) =>
            {
                try
                {
                    switch (action)
                    {
                        case "verbs":
                            break;
                        case "verb":
                            result = host.InvokeVerb(args[3]) ? 0 : 1;
                            host.PrintComponents();
                            break;
                        case "edit":
                            var componentType = RuntimeType(args[3]);
                            if (componentType == null)
                            {
                                Console.WriteLine("unknown component class: " + args[3]);
                                result = 2;
                                break;
                            }
                            result = host.EditProperty(componentType, args[4]) ? 0 : 1;
                            break;
                        case "set":
                            result = host.SetValues(args.Skip(3).ToArray()) ? 0 : 1;
                            break;
                        default:
                            Console.WriteLine("unknown designer action: " + action);
                            result = 2;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex);
                    result = 1;
                }
            };
            host.Open();
            Application.Run(host.Form);
            return result;
        }

        // A class of the add-in runtime (ObroVik.MSO, ObroVik.RTD, ObroVik.SmartTag, ObroVik.Deployment) by its name.
        private static Type RuntimeType(string name)
        {
            var assemblies = new[] { typeof(ObroVik.Projects.Common.Utilities).Assembly, typeof(ObroVik.Design.IHelpPanel).Assembly };
            foreach (var assembly in assemblies)
                foreach (var ns in new[] { "ObroVik.MSO.", "ObroVik.RTD.", "ObroVik.SmartTag.", "ObroVik.Deployment.", "" })
                {
                    var type = assembly.GetType(ns + name, false);
                    if (type != null)
                        return type;
                }
            return null;
        }

        private static int CloseAfter()
        {
            int.TryParse(Environment.GetEnvironmentVariable("VSHOST_CLOSE_AFTER"), out var seconds);
            return seconds;
        }

        // Visual Studio's main window notices the windows the designer opens; VsHost names them and,
        // with VSHOST_CLOSE_AFTER set, closes the topmost one each time it has been up that many
        // seconds (a message box, an editor, a dialog), and the designer window when it is alone.
        private static void WatchWindows(Form main)
        {
            var seen = new Dictionary<Form, DateTime>();
            var watch = new Timer { Interval = 250 };
            watch.Tick += (s, e) =>
            {
                var open = Application.OpenForms.Cast<Form>().ToList();
                foreach (Form form in open)
                {
                    if (!seen.ContainsKey(form))
                    {
                        seen[form] = DateTime.Now;
                        if (form != main)
                            Console.WriteLine("window: " + Describe(form));
                    }
                }
                if (CloseAfter() <= 0)
                    return;
                var top = open.Where(f => f != main && f.Visible).OrderBy(f => seen[f]).LastOrDefault();
                if (top != null && DateTime.Now - seen[top] > TimeSpan.FromSeconds(CloseAfter()))
                {
                    seen[top] = DateTime.Now;
                    Console.WriteLine("closing: \"" + top.Text + "\"");
                    if (top.Modal)
                        top.DialogResult = DialogResult.Cancel;
                    else
                        top.Close();
                }
                else if (top == null && open.Count == 1 && open[0] == main && DateTime.Now - seen[main] > TimeSpan.FromSeconds(2 * CloseAfter()))
                {
                    watch.Stop();
                    main.Close();
                }
            };
            watch.Start();
        }

        // The text of a message box (Mono's MessageBoxForm keeps it in a field).
        private static string MessageText(Form form)
        {
            var field = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return field != null ? ": " + field.GetValue(form) : "";
        }

        // The designer window of Visual Studio: a DesignSurface on the module, with the services
        // Visual Studio's designer host adds (the module's project item, the OLE service provider,
        // the menu command service), its view in a window.
        internal sealed class DesignerHostWindow
        {
            private readonly Type moduleType;
            private readonly ServiceContainer services = new ServiceContainer();
            private DesignSurface surface;
            private Dte dte;

            public DesignerHostWindow(Type moduleType)
            {
                this.moduleType = moduleType;
                Form = new Form { Text = moduleType.Name + " [Design]", Size = new Size(1000, 700), StartPosition = FormStartPosition.CenterScreen };
            }

            public Form Form { get; }
            public IDesignerHost Host => (IDesignerHost)surface.GetService(typeof(IDesignerHost));
            public IDesigner RootDesigner => Host.GetDesigner(Host.RootComponent);

            public void Open(string folder = null)
            {
                folder = folder ?? MakeAddinProject(moduleType);
                WriteModuleFile(Path.Combine(folder, "AddinModule.cs"));
                dte = new Dte(VsVersion, Form.Handle);
                // Visual Studio's edition: the module designers show the Register/Publish/Signing and
                // Add verbs themselves in the Express editions ("C# Express", "VB Express",
                // "Desktop Express"); in the others the package's menu commands do that.
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("VSHOST_EDITION")))
                    dte.Edition = Environment.GetEnvironmentVariable("VSHOST_EDITION");
                Console.WriteLine("edition: " + dte.Edition);
                dte.Solution.Create(folder, Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar)));
                var project = dte.Solution.AddFromFile(Directory.GetFiles(folder, "*.csproj").Single(), false);
                dte.Select(project);
                var item = project.ProjectItems.Item("AddinModule.cs");
                Console.WriteLine("project item: " + item.Name + " in " + project.Name);

                services.AddService(typeof(EnvDTE.ProjectItem), item);
                services.AddService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider), new VisualStudio.Stubs.ServiceProvider(dte));
                services.AddService(typeof(System.ComponentModel.Design.Serialization.INameCreationService), new NameCreationService());
                surface = new DesignSurface(services);
                services.AddService(typeof(IMenuCommandService), new MenuCommandService(surface));
                surface.BeginLoad(moduleType);
                foreach (var error in surface.LoadErrors)
                    Console.WriteLine("load error: " + error);
                var designer = RootDesigner;
                Console.WriteLine("root designer: " + (designer != null ? designer.GetType().FullName : "(none)") + " on " + Host.RootComponent.GetType().FullName);
                PrintVerbs();

                // Closing the designer window unloads the module, as closing the designer in Visual Studio does.
                Form.FormClosed += (s, e) => surface.Dispose();
                var view = surface.View as Control;
                if (view != null)
                {
                    view.Dock = DockStyle.Fill;
                    Form.Controls.Add(view);
                }
                Console.WriteLine("view: " + (view != null ? view.GetType().FullName : "(none)"));
            }

            // The module's code file as the product's item template writes it: usings, then the
            // module class in the project's namespace, derived from the runtime's module class.
            private void WriteModuleFile(string fileName)
            {
                File.WriteAllText(fileName,
"using System;\r\nusing System.ComponentModel;\r\nusing System.Windows.Forms;\r\n\r\nnamespace MyAddin1\r\n{\r\n" +
"    public partial class AddinModule : " + moduleType.FullName + "\r\n    {\r\n        public AddinModule()\r\n        {\r\n        }\r\n    }\r\n}\r\n");
            }

            public void PrintVerbs()
            {
                var verbs = RootDesigner?.Verbs;
                if (verbs == null)
                {
                    Console.WriteLine("verbs: (none)");
                    return;
                }
                foreach (DesignerVerb verb in verbs)
                    Console.WriteLine("verb: " + verb.Text + (verb.Enabled ? "" : " (disabled)"));
            }

            public void PrintComponents()
            {
                foreach (IComponent component in Host.Container.Components)
                    Console.WriteLine("component: " + component.Site.Name + " " + component.GetType().FullName);
            }

            // Invokes a verb as the designer's context menu does.
            public bool InvokeVerb(string text)
            {
                foreach (DesignerVerb verb in RootDesigner.Verbs)
                {
                    if (verb.Text != text)
                        continue;
                    if (!verb.Enabled)
                    {
                        Console.WriteLine("verb disabled: " + text);
                        return false;
                    }
                    Console.WriteLine("invoke: " + text);
                    verb.Invoke();
                    return true;
                }
                Console.WriteLine("no such verb: " + text);
                return false;
            }

            // Adds a component of the given class to the module (as the designer's Add verbs do), selects
            // it and opens the editor of one of its properties as the Properties window does.
            public bool EditProperty(Type componentType, string propertyName)
            {
                var component = Host.CreateComponent(componentType);
                ((ISelectionService)surface.GetService(typeof(ISelectionService))).SetSelectedComponents(new[] { component });
                Console.WriteLine("component: " + component.Site.Name + " " + componentType.FullName);
                var property = TypeDescriptor.GetProperties(component)[propertyName];
                if (property == null)
                {
                    Console.WriteLine("no such property: " + propertyName);
                    return false;
                }
                var editor = property.GetEditor(typeof(UITypeEditor)) as UITypeEditor;
                Console.WriteLine("editor: " + (editor != null ? editor.GetType().FullName : "(none)"));
                if (editor == null)
                    return false;
                var editorService = new WindowsFormsEditorService(Form);
                editorService.Shown += control => Console.WriteLine("editor shows: " + control.GetType().FullName + " \"" + control.Text + "\"");
                var context = new TypeDescriptorContext(surface, component, property, editorService);
                var oldValue = property.GetValue(component);
                Console.WriteLine("edit style: " + editor.GetEditStyle(context));
                var newValue = editor.EditValue(context, context, oldValue);
                if (!property.IsReadOnly && !Equals(newValue, oldValue))
                    property.SetValue(component, newValue);
                Console.WriteLine("value: " + Describe(newValue));
                return true;
            }

            // Sets values as the Properties window does when a value is typed in: the property's converter
            // makes the value of the text (ConvertFromString), then the property's SetValue sets it; the
            // designers' ComponentChanging handlers refuse a value by throwing. Prints the property's value
            // after each, and the other values of the component that changed with it.
            public bool SetValues(string[] pairs)
            {
                bool allTaken = true;
                for (int i = 0; i + 1 < pairs.Length; i += 2)
                {
                    string name = pairs[i], text = pairs[i + 1];
                    if (name == "file")
                    {
                        var project = ((EnvDTE.ProjectItem)services.GetService(typeof(EnvDTE.ProjectItem))).ContainingProject;
                        var fileName = Path.Combine(Path.GetDirectoryName(project.FullName), text);
                        File.WriteAllText(fileName, "");
                        Console.WriteLine("project item: " + project.ProjectItems.AddFromFile(fileName).Name);
                        continue;
                    }
                    IComponent component = Host.RootComponent;
                    if (name.Contains("."))
                    {
                        var componentType = RuntimeType(name.Substring(0, name.IndexOf('.')));
                        name = name.Substring(name.IndexOf('.') + 1);
                        component = Host.CreateComponent(componentType);
                        foreach (PropertyDescriptor collection in TypeDescriptor.GetProperties(Host.RootComponent))
                            if (collection.GetValue(Host.RootComponent) is IList list && collection.PropertyType.GetProperty("Item", new[] { typeof(int) })?.PropertyType.IsAssignableFrom(componentType) == true)
                            {
                                list.Add(component);
                                Console.WriteLine("component: " + component.Site.Name + " in " + collection.Name);
                            }
                    }
                    var property = TypeDescriptor.GetProperties(component)[name];
                    if (property == null)
                    {
                        Console.WriteLine("no such property: " + name);
                        return false;
                    }
                    var before = TypeDescriptor.GetProperties(component).Cast<PropertyDescriptor>().ToDictionary(p => p.Name, p => p.GetValue(component));
                    try
                    {
                        property.SetValue(component, property.Converter.ConvertFromString(new TypeDescriptorContext(surface, component, property, null), System.Globalization.CultureInfo.CurrentCulture, text));
                        Console.WriteLine("set " + component.Site.Name + "." + name + " \"" + text + "\": taken");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("set " + component.Site.Name + "." + name + " \"" + text + "\": refused: " + ex.Message);
                        allTaken = false;
                    }
                    Console.WriteLine("  " + name + " = \"" + property.GetValue(component) + "\"");
                    foreach (PropertyDescriptor other in TypeDescriptor.GetProperties(component))
                        if (other.Name != name && !Equals(before[other.Name], other.GetValue(component)))
                            Console.WriteLine("  " + other.Name + " = \"" + other.GetValue(component) + "\" (was \"" + before[other.Name] + "\")");
                }
                return allTaken;
            }

            private static string Describe(object value)
            {
                if (value is string || value == null || !(value is IEnumerable))
                    return value == null ? "(null)" : value.ToString();
                var items = ((IEnumerable)value).Cast<object>().Select(o => o is IComponent c && c.Site != null ? c.Site.Name : Convert.ToString(o));
                return "[" + string.Join(", ", items) + "]";
            }
        }
    }
}
