/*
 * A drop-down property editor that lists matching form classes from the current project. EditValue
 * finds the component's ADXXFormsItemDesigner, lets it fill the list when the edited property
 * matches PropertyName, and adds "<New...>" for C# and VB projects. Picking a class returns its
 * name. Picking "<New...>" asks for an item name, looks up a template through the solution, queues
 * the add on a background delegate, and returns the new class's namespace-qualified name. Derived
 * editors supply the property name, the wizard name and the default item name.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Diagnostics;
using EnvDTE;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Globalization;

namespace ObroVik.Extensions.Design
{
    public abstract class OBDELIXProgIdEditor : UITypeEditor
    {
        public static string NewItemElement = "<New...>";
        public string ProjectKind = String.Empty;

        /// <summary>
        /// Saved in EditValue, then read by the mouse-up handler to close the same drop-down.
        /// </summary>
        private IWindowsFormsEditorService edSvc;

        /// <summary>
        /// A single sorted list is created once per editor and cleared at the start of each edit.
        /// </summary>
        private ListBox listBox;

        private string newValue = string.Empty;

        public static bool CompareOBDELIXStrings(String str1, String str2)
        {

            if (String.Compare(str1.Trim(), str2.Trim(), true, CultureInfo.InvariantCulture) == 0)
                return true;
            else
                return false;

        }

        public abstract string PropertyName();
        public abstract string GetWizardName();
        /// <summary>
        /// Receives the project's Kind GUID string unchanged, not upper-cased.
        /// </summary>
        public abstract string GetDefaultItemName(String ProjectKind);

        public OBDELIXProgIdEditor()
        {
            listBox = new ListBox();
            // Closing on mouse-up makes one click both select an entry and end the drop-down.
            listBox.MouseUp += new MouseEventHandler(listBox_MouseUp);
            listBox.BorderStyle = BorderStyle.None;
            listBox.Sorted = true;
            listBox.HorizontalScrollbar = true;
        }

        #region OBDELIXProgIdConverter Members

        public string NewValue
        {
            set
            {
                newValue = value;
            }
            get
            {
                return newValue;
            }
        }

        /// <summary>
        /// IUIService shows the dialog parented to the IDE. Without that service, the form shows as
        /// a plain modal dialog.
        /// </summary>
        private DialogResult ShowForm(IServiceProvider provider, Form form)
        {
            IUIService service = (IUIService)provider.GetService(typeof(IUIService));

            if (service != null)
                return service.ShowDialog(form);
            else
                return form.ShowDialog();
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Cleared on every edit, so NewValue is non-empty only when this edit picked a
            // different existing class.
            this.newValue = string.Empty;

            try
            {
                // Access Windows Forms editor service, which enables access
                // to the editor dropdown capabilities of the Visual Studio
                // properties window.
                edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

                if (edSvc != null)
                {
                    IDesignerHost host = provider.GetService(typeof(IDesignerHost)) as IDesignerHost;

                    if (host != null)
                    {
                        // An Instance that is not an IComponent throws InvalidCastException here,
                        // which the outer catch reports in a message box.
                        IDesigner des = host.GetDesigner((IComponent)(context.Instance));

                        if (des is ADXXFormsItemDesigner)
                        {

                            ADXXFormsItemDesigner designer = des as ADXXFormsItemDesigner; ;

                            listBox.Items.Clear();

                            // The project is scanned only when the edited property's name matches
                            // PropertyName, trimmed and without case. Otherwise the list holds at
                            // most the "<New...>" entry.
                            if (CompareOBDELIXStrings(context.PropertyDescriptor.Name, this.PropertyName()))
                                designer.ScanADXXForms(listBox, host);

                            // Read from the designer after the scan, which is the only place it is
                            // set.
                            String kind = designer.ProjectKind.ToUpper();

                            if (kind == LangKinds.CSharpProjectKind.ToUpper() || kind == LangKinds.VBProjectKind.ToUpper())
                                this.listBox.Items.Add(OBDELIXProgIdEditor.NewItemElement);

                            // Blocks until the drop-down closes, either through the mouse-up
                            // handler or by losing focus.
                            edSvc.DropDownControl(listBox);

                            // An index of -1 means nothing was picked, and the original value is
                            // returned.
                            if (this.listBox.SelectedIndex > -1)
                            {
                                if ((String)this.listBox.Items[this.listBox.SelectedIndex] == OBDELIXProgIdEditor.NewItemElement)
                                {
                                    try
                                    {
                                        DTE ideDTE = provider.GetService(typeof(DTE)) as DTE;
                                        
                                        if (ideDTE != null)
                                        {
                                            ProjectItem pi = host.GetService(typeof(ProjectItem)) as ProjectItem;

                                            if (pi != null)
                                            {
                                                Project project = pi.ContainingProject;

                                                if (project != null)
                                                {
                                                    String LangKind = String.Empty;

                                                    // Kinds other than C# and VB leave LangKind empty,
                                                    // so no item is created and the original value is
                                                    // returned.
                                                    kind = project.Kind.ToUpper();
                                                    switch (kind)
                                                    {
                                                        case LangKinds.CSharpProjectKind:
                                                            LangKind = "CSharp";
                                                            break;
                                                        case LangKinds.VBProjectKind:
                                                            LangKind = "VisualBasic";
                                                            break;
                                                    }
                                                    if (LangKind.Length > 0)
                                                    {
                                                        NewItemNameForm newItemNameForm = new NewItemNameForm(project, project.Kind, GetDefaultItemName(project.Kind));

                                                        if (this.ShowForm(provider, newItemNameForm) == DialogResult.OK)
                                                        {
                                                            string tmpltPath = string.Empty;
                                                            // Solution and GetProjectItemTemplate are both
                                                            // reached by late binding. If Solution cannot be
                                                            // cast, tmpltPath stays empty and is still passed to
                                                            // the add.
                                                            _Solution solution = ideDTE.GetType().InvokeMember("Solution", BindingFlags.Public | BindingFlags.GetProperty, null, ideDTE, new Object[] { }) as _Solution;

                                                                if (solution != null)
                                                                {
                                                                    tmpltPath = Convert.ToString(solution.GetType().InvokeMember("GetProjectItemTemplate", BindingFlags.Public | BindingFlags.InvokeMethod, null, solution, new Object[] { GetWizardName(), LangKind }));
                                                                }
                                                            
                                                            EventHandler addItemToProject = new EventHandler(AddFromTemplate);
                                                            // BeginInvoke runs AddFromTemplate on a pool thread,
                                                            // so EditValue returns the new name before the item
                                                            // exists in the project.
                                                            addItemToProject.BeginInvoke(this, new AddItemEventArgs(project, tmpltPath, newItemNameForm.NewItemName), null, null);                                                            
                                                            // With a default namespace "MyAddin" and the name
                                                            // "Form2.cs", the result is "MyAddin.Form2".
                                                            value = OBDELIXSolutionUtilites.GetDefaultNameSpace(project) + "." + Path.GetFileNameWithoutExtension(newItemNameForm.NewItemName);
                                                            return value;
                                                        }
                                                                                                
                                                    }
                                                    // On the successful return above, project is not
                                                    // released. pi is the host's own item and stays.
                                                    Marshal.ReleaseComObject(project);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception errUnexpected)
                                    {
                                        // Any failure in the new-item path is only traced, and the
                                        // property keeps its previous value.
                                        Trace.WriteLine("EditValue: " + Environment.NewLine + errUnexpected.Message + Environment.NewLine + (errUnexpected.InnerException != null ? errUnexpected.InnerException.Message : string.Empty), "ObroVik for Microsoft Office and .NET");
                                        return value;
                                    }
                                }
                                else
                                {
                                    // Choosing the entry that is already the value returns it
                                    // unchanged and leaves NewValue empty.
                                    if ((String)value != (String)this.listBox.Items[this.listBox.SelectedIndex])
                                    {
                                        this.newValue = (String)this.listBox.Items[this.listBox.SelectedIndex];
                                        value = this.newValue;
                                        return value;

                                    }

                                }
                            }
                        }

                    }

                }

            }
            catch (Exception e)
            {
                // Errors outside the new-item path are shown to the user, and execution falls
                // through to return the original value.
                MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            return value;
        }

        private void AddFromTemplate(object o, EventArgs e)
        {
            // Runs on the pool thread started by EditValue and waits 100 ms before touching the
            // project.
            System.Threading.Thread.Sleep(100); 
            AddItemEventArgs item = e as AddItemEventArgs;

            try
            {
                item.Project.ProjectItems.AddFromTemplate(item.Template, item.NewItemName);
            }
            catch (Exception errAddItem)
            {
                // A failed add is written only to debug output; the property has already been set
                // to the new name.
                Debug.WriteLine("AddFromTemplate: " + Environment.NewLine + errAddItem.Message);
            }
        }

        private void listBox_MouseUp(object sender, MouseEventArgs e)
        {
            edSvc.CloseDropDown();
        }

        /// <summary>
        /// Offers a drop-down only when there is an instance to edit. Otherwise it defers to the
        /// base style.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null && context.Instance != null)
            {
                return UITypeEditorEditStyle.DropDown;
            }
            return base.GetEditStyle(context);
        }
        #endregion
    }
}
