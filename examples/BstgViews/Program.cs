// Example host of the BstgDesigner views: shows the view named by the argument in a form and
// builds a small control tree in it through the views' ID API, printing each result.
using System;
using System.Windows.Forms;
using ObroVik.Design.BstgDesigner;

/// <summary>
/// Main picks the view and starts the form, and the form's Shown event runs Build once.
/// </summary>
static class Program
{
    /// <summary>
    /// Set in Main before Application.Run, and read by Add and Build, which run only afterwards
    /// from the Shown handler.
    /// </summary>
    static BstgControl view;

    /// <summary>
    /// The result is only printed, not checked, so a failed step does not stop the steps after it.
    /// </summary>
    static void Do(string what, BstgResult result)
    {
        Console.WriteLine(what + ": " + result);
    }

    // AddControl(kind, id) makes the control, SetParentControl(parent, id, index, collection)
    // puts it in place; the view itself has ID -1.
    static void Add(BstgControlsTypes kind, int id, int parentId, int index, string collection, string caption)
    {
        Do("add " + kind + " " + id, view.AddControl(kind, id));
        // The parent ID must already exist, which is why every case adds parents before children.
        // For example, Group 3 goes into Tab 1 only after Tab 1 is added.
        Do("parent " + id + " -> " + parentId, view.SetParentControl(parentId, id, index, collection));
        // A null caption skips the property update, as for the QAT separator, which has no
        // caption.
        if (caption != null)
            Do("caption " + id, view.UpdateControlProperty(id, "Caption", caption));
    }

    static void Build(string name)
    {
        // Every view lays out its sizes only after EndUpdate.
        view.GetType().GetMethod("BeginUpdate").Invoke(view, null);
        // A name not listed here adds nothing, and the view stays empty between BeginUpdate and
        // EndUpdate.
        switch (name)
        {
            case "BstgView":
                // The view's top level (-1) gets the tab at index 0 and the fast command button at
                // index 1.
                Add(BstgControlsTypes.Tab, 1, -1, 0, "", "Info");
                Add(BstgControlsTypes.FastCommandButton, 2, -1, 1, "", "Save");
                // The collection names a slot of the parent. Controls 4, 5 and 6 all use index 0
                // but go into different collections of group 3.
                Add(BstgControlsTypes.Group, 3, 1, 0, "FirstColumn", "Permissions");
                Add(BstgControlsTypes.RegularButton, 4, 3, 0, "PrimaryItem", "Protect");
                Add(BstgControlsTypes.CheckBox, 5, 3, 0, "TopItems", "Read only");
                Add(BstgControlsTypes.Hyperlink, 6, 3, 0, "BottomItems", "Learn more");
                Add(BstgControlsTypes.TaskGroup, 7, 1, 0, "SecondColumn", "Share");
                break;
            case "RibbonTabView":
                Add(BstgControlsTypes.RibbonTabGroup, 1, -1, 0, "", "Clipboard");
                Add(BstgControlsTypes.RibbonTabButton, 2, 1, 0, "", "Paste");
                Add(BstgControlsTypes.RibbonTabSplitButton, 3, 1, 1, "", "Copy");
                break;
            case "CommandBarView":
                Add(BstgControlsTypes.CommandBarButton, 1, -1, 0, "", "Open");
                Add(BstgControlsTypes.CommandBarPopup, 2, -1, 1, "", "Tools");
                Add(BstgControlsTypes.CommandBarButton, 3, 2, 0, "", "Options");
                break;
            case "MainMenuView":
                Add(BstgControlsTypes.CommandBarPopup, 1, -1, 0, "", "File");
                Add(BstgControlsTypes.CommandBarButton, 2, 1, 0, "", "Exit");
                break;
            case "ContextMenuView":
                Add(BstgControlsTypes.CommandBarButton, 1, -1, 0, "", "Cut");
                Add(BstgControlsTypes.CommandBarPopup, 2, -1, 1, "", "Paste Special");
                Add(BstgControlsTypes.CommandBarButton, 3, 2, 0, "", "Text only");
                break;
            case "RibbonQATView":
                Add(BstgControlsTypes.RibbonQATButton, 1, -1, 0, "", "Save");
                Add(BstgControlsTypes.RibbonQATSeparator, 2, -1, 1, "", null);
                Add(BstgControlsTypes.RibbonQATButton, 3, -1, 2, "", "Undo");
                break;
            case "RibbonMenuView":
                Add(BstgControlsTypes.RibbonMenuButton, 1, -1, 0, "", "New");
                Add(BstgControlsTypes.RibbonMenu, 2, -1, 1, "", "Export");
                Add(BstgControlsTypes.RibbonMenuButton, 3, 2, 0, "", "PDF");
                break;
            case "RibbonOfficeMenuView":
                Add(BstgControlsTypes.RibbonOfficeMenuButton, 1, -1, 0, "", "New");
                Add(BstgControlsTypes.RibbonOfficeMenu, 2, -1, 1, "", "Save As");
                Add(BstgControlsTypes.RibbonOfficeMenuButton, 3, 2, 0, "", "Document");
                break;
        }
        // Invoked by reflection like BeginUpdate, so it is found by name on the view's runtime
        // type.
        view.GetType().GetMethod("EndUpdate").Invoke(view, null);
        // Every case gives ID 1 to a control it adds, so this selects a control in any of the
        // listed views.
        Do("select 1", view.SelectControl(1));
    }

    [STAThread]
    static int Main(string[] args)
    {
        // With no argument, BstgView is shown.
        string name = args.Length > 0 ? args[0] : "BstgView";
        // Assembly.GetType returns null for a name it does not find, and the check below handles
        // that.
        Type type = typeof(BstgControl).Assembly.GetType("ObroVik.Design.BstgDesigner." + name);
        // IsSubclassOf excludes BstgControl itself and ensures the cast when the view is created
        // succeeds. The suffix check also refuses subclasses not named ...View.
        if (type == null || !type.IsSubclassOf(typeof(BstgControl)) || !name.EndsWith("View"))
        {
            Console.Error.WriteLine("usage: BstgViews.exe BstgView|RibbonTabView|CommandBarView|MainMenuView|ContextMenuView|RibbonQATView|RibbonMenuView|RibbonOfficeMenuView");
            // Exit code 2 marks a usage error; 0 is returned after the form closes.
            return 2;
        }
        // Under Mono the context menu view's OnSizeChanged meets its list before it is made; as a
        // designer host does, window-message exceptions are reported and the form stays.
        Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e) { Console.Error.WriteLine(e.Exception.Message); };
        Form form = new Form();
        form.Text = name;
        form.Size = new System.Drawing.Size(900, 600);
        // Activator.CreateInstance needs a public parameterless constructor on the view type.
        view = (BstgControl)Activator.CreateInstance(type);
        view.Dock = DockStyle.Fill;
        form.Controls.Add(view);
        // Deferred to Shown so the view is docked, has a handle and has its size before controls
        // are added.
        form.Shown += delegate { Build(name); };
        Application.Run(form);
        return 0;
    }
}
