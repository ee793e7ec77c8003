using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObroVik.Design;
using ObroVik.Design.BstgDesigner;
using ObroVik.MSO;
using VisualStudio.Stubs;
using Xunit;

namespace ObroVik.Tests.Pane
{
    /// <summary>An add-in module open in its designer, as VsHost opens it: the bottom pane follows the module's components.</summary>
    [Collection("Bstg")]
    public class ModulePaneTests
    {
        static DesignerPaneManager FindPane(Control control)
        {
            if (control is DesignerPaneManager pane)
                return pane;
            foreach (Control child in control.Controls)
                if (FindPane(child) is DesignerPaneManager found)
                    return found;
            return null;
        }

        // An add-in module open in its designer in a window, as VsHost opens it; act gets the host, the
        // surface and the bottom pane. The designer's trial notice (a message box, or the About box with
        // the trial status) and the tree editors' message boxes are closed as a user would.
        static void InDesigner(Action<IDesignerHost, DesignSurface, DesignerPaneManager> act)
        {
            string dir = Repo.TempDir();
            File.WriteAllText(Path.Combine(dir, "MyAddin1.csproj"), "<Project><ItemGroup><Compile Include=\"AddinModule.cs\" /></ItemGroup></Project>");
            File.WriteAllText(Path.Combine(dir, "AddinModule.cs"), "using System;\nnamespace MyAddin1\n{\n    public class AddinModule : ObroVik.MSO.OBDELIXAddinModule { }\n}\n");
            var form = new Form { Size = new System.Drawing.Size(1000, 700) };
            var dte = new Dte("14.0", form.Handle);
            dte.Solution.Create(dir, "MyAddin1");
            var project = dte.Solution.AddFromFile(Path.Combine(dir, "MyAddin1.csproj"), false);
            var services = new ServiceContainer();
            services.AddService(typeof(EnvDTE.ProjectItem), project.ProjectItems.Item(1));
            services.AddService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider), new VisualStudio.Stubs.ServiceProvider(dte));
            services.AddService(typeof(INameCreationService), new NameCreationService());
            var surface = new DesignSurface(services);
            services.AddService(typeof(IMenuCommandService), new MenuCommandService(surface));
            int notices = 0;
            var dismiss = new Timer { Interval = 100 };
            dismiss.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => (f.GetType().Name == "MessageBoxForm" || f is About) && f.Visible).ToList())
                {
                    notices++;
                    box.DialogResult = DialogResult.OK;
                }
            };
            dismiss.Start();
            try
            {
                bool noticeDue = !ObroVik.Design.TrialPopup.IsTrialPopupShown;
                surface.BeginLoad(typeof(OBDELIXAddinModule));
                var host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
                // Visual Studio reads the verbs for its menus before it shows the view.
                Assert.NotNull(host.GetDesigner(host.RootComponent).Verbs);
                var view = (Control)surface.View;
                view.Dock = DockStyle.Fill;
                form.Controls.Add(view);
                form.Show();
                Application.DoEvents();
                act(host, surface, FindPane(view));

                // The notice comes 2 s after the designer opens (once a process): it is not left for a later test.
                var until = DateTime.Now.AddSeconds(5);
                while (noticeDue && notices == 0 && DateTime.Now < until)
                    Application.DoEvents();
            }
            finally
            {
                dismiss.Dispose();
                form.Close();
                surface.Dispose();
            }
        }

        // Selecting a command bar fills the pane with its view and its button; a popup added to
        // the bar's collection comes into the view, deleting the button takes it out.
        [Fact]
        public void PaneFollowsTheSelectedCommandBar()
        {
            InDesigner((host, surface, pane) =>
            {
                var bar = (OBDELIXCommandBar)host.CreateComponent(typeof(OBDELIXCommandBar));
                var button = (OBDELIXCommandBarButton)host.CreateComponent(typeof(OBDELIXCommandBarButton));
                bar.Controls.Add(button);
                ((ISelectionService)surface.GetService(typeof(ISelectionService))).SetSelectedComponents(new[] { bar });
                Application.DoEvents();
                var barView = Assert.IsType<CommandBarView>(Assert.IsType<BstgPresentationLayer>(pane.Layer).View);
                Assert.NotNull(barView.GetControlByID(button.GetHashCode()));
                Assert.Equal(button.GetHashCode(), pane.GetChildId(bar.GetHashCode(), null, 0));

                // Added as the tree editor adds: a new component, then the collection property set.
                var popup = (OBDELIXCommandBarPopup)host.CreateComponent(typeof(OBDELIXCommandBarPopup));
                bar.Controls.Add(popup);
                TypeDescriptor.GetProperties(bar)["Controls"].SetValue(bar, bar.Controls.Copy());
                Application.DoEvents();
                Assert.NotNull(barView.GetControlByID(popup.GetHashCode()));
                Assert.Equal(popup.GetHashCode(), pane.GetChildId(bar.GetHashCode(), null, 1));

                host.DestroyComponent(button);
                Application.DoEvents();
                Assert.Null(barView.GetControlByID(button.GetHashCode()));
            });
        }

        // The selected ribbon tab's tree editor, opened as the Properties window opens it, adds two
        // groups; once it closes with OK the pane and its view hold both.
        [Fact]
        public void PaneShowsTheTreeEditorsItemsAfterOk()
        {
            InDesigner((host, surface, pane) =>
            {
                var tab = (OBDELIXRibbonTab)host.CreateComponent(typeof(OBDELIXRibbonTab));
                ((ISelectionService)surface.GetService(typeof(ISelectionService))).SetSelectedComponents(new[] { tab });
                Application.DoEvents();
                var property = TypeDescriptor.GetProperties(tab)["Controls"];
                var editorService = new WindowsFormsEditorService();
                editorService.Shown += control =>
                {
                    var tree = ObroVik.Tests.Designers.EditorHost.Field<TreeView>(control, "listBox");
                    for (int i = 0; i < 2; i++)
                    {
                        tree.SelectedNode = tree.Nodes[0];
                        ObroVik.Tests.Designers.EditorHost.Call(control, "CreateAndAddInstance", typeof(OBDELIXRibbonGroup));
                    }
                    ((Form)control).DialogResult = DialogResult.OK;
                };
                var context = new TypeDescriptorContext(surface, tab, property, editorService);
                ((System.Drawing.Design.UITypeEditor)property.GetEditor(typeof(System.Drawing.Design.UITypeEditor))).EditValue(context, context, tab.Controls);

                var view = Assert.IsType<RibbonTabView>(Assert.IsType<BstgPresentationLayer>(pane.Layer).View);
                Assert.Equal(2, tab.Controls.Count);
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal(tab.Controls[i].GetHashCode(), pane.GetChildId(tab.GetHashCode(), null, i));
                    Assert.NotNull(view.GetControlByID(tab.Controls[i].GetHashCode()));
                }
            });
        }
    }
}
