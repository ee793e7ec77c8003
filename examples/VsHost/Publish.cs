// VsHost's part for the publish dialog. "Create Web Setup" (cmdCreateWebSetup) opens the product's
// publish form (WebPublicationForm) for the selected, built project; VsHost does the user's part in it
// as the user would: it fills the fields of the tab, presses its buttons, answers each message box the
// product shows with its first button (printing the message), and closes the form when the run is over.
//
//   VsHost.exe publish clickonce <project folder> <publish url> [<pfx> <password>]
//       Prepare, then Publish on the ClickOnce tab: manifests in <project>/Publish
//   VsHost.exe publish msi <project folder> <file.msi> <publishing location> <installation url> [<pfx> <password>]
//       opens the MSI on the MSI tab, then Publish: version info, updater and downloader in the location
//   VsHost.exe publish dialogs <project folder> <file.msi> <publishing location> <pfx>
//       opens each option dialog from its button, answers it and saves the options
//   VsHost.exe publish show <project folder>
//       prints the fields the form shows on both tabs (the saved options) and closes it
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using ObroVik.Projects.Common;
using ObroVik.Wizard;

namespace VsHost
{
    internal static partial class Program
    {
        private static int Publish(string[] args)
        {
            string mode = args[1];
            var package = OpenAndSite(args[2], out _);
            var steps = new Queue<Action<WebPublicationForm>>();
            switch (mode)
            {
                case "clickonce":
                    steps.Enqueue(form =>
                    {
                        Field<TabControl>(form, "deploymentTabs").SelectedTab = Field<TabPage>(form, "clickoncePage");
                        Field<TextBox>(form, "clickonceUrlText").Text = args[3];
                        if (args.Length > 5)
                        {
                            Field<TextBox>(form, "clickonceCertFileText").Text = args[4];
                            Field<MaskedTextBox>(form, "clickonceCertPwdText").Text = args[5];
                        }
                        Field<Button>(form, "clickoncePrepareButton").PerformClick();
                    });
                    steps.Enqueue(form => Field<Button>(form, "clickoncePublishButton").PerformClick());
                    break;
                case "msi":
                    steps.Enqueue(form =>
                    {
                        Field<TabControl>(form, "deploymentTabs").SelectedTab = Field<TabPage>(form, "msiPage");
                        Field<TextBox>(form, "msiPathText").Text = args[3];
                        Invoke(form, "MsiOpenDatabase", true);
                        Console.WriteLine("product: " + Field<Label>(form, "msiProductNameText").Text + " " + Field<Label>(form, "msiProductCodeText").Text + " " + Field<ComboBox>(form, "msiVersionCmb").Text);
                    });
                    steps.Enqueue(form =>
                    {
                        Field<TextBox>(form, "msiPublishingLocationText").Text = args[4];
                        Field<TextBox>(form, "msiUrlText").Text = args[5];
                        if (args.Length > 7)
                        {
                            Field<TextBox>(form, "msiCertFileText").Text = args[6];
                            Field<MaskedTextBox>(form, "msiCertPwdText").Text = args[7];
                        }
                        Field<Button>(form, "msiPublishButton").PerformClick();
                    });
                    break;
                case "dialogs":
                    // Each sub-dialog from its button; the user's answer is set in OnDialog below.
                    steps.Enqueue(form =>
                    {
                        Field<TabControl>(form, "deploymentTabs").SelectedTab = Field<TabPage>(form, "clickoncePage");
                        Field<Button>(form, "clickoncePreferencesButton").PerformClick();
                    });
                    steps.Enqueue(form => Field<Button>(form, "clickoncePrerequisitesButton").PerformClick());
                    steps.Enqueue(form =>
                    {
                        Field<TabControl>(form, "deploymentTabs").SelectedTab = Field<TabPage>(form, "msiPage");
                        Field<TextBox>(form, "msiPathText").Text = args[3];
                        Invoke(form, "MsiOpenDatabase", true);
                        Field<TextBox>(form, "msiPublishingLocationText").Text = args[4];
                        Field<TextBox>(form, "msiCertFileText").Text = args[5];
                    });
                    steps.Enqueue(form => Field<Button>(form, "msiPrerequisitesButton").PerformClick());
                    steps.Enqueue(form => Field<Button>(form, "msiPreferencesButton").PerformClick());
                    steps.Enqueue(form => Field<Button>(form, "msiCustomActionsButton").PerformClick());
                    steps.Enqueue(form => PickFromList(Field<ComboBox>(form, "msiEditionCmb"), "<New...>"));
                    steps.Enqueue(form => PickFromList(Field<ComboBox>(form, "msiEditionCmb"), "<Edit...>"));
                    steps.Enqueue(form => Invoke(form, "SaveCurrentSettings"));
                    break;
                case "show":
                    break;
                default:
                    Console.WriteLine("unknown publish mode: " + mode);
                    return 2;
            }
            steps.Enqueue(form =>
            {
                foreach (var name in new[] { "clickonceUrlText", "clickonceCertFileText", "clickonceMinVerText", "msiPathText", "msiPublishingLocationText", "msiUrlText", "msiProductNameText", "msiProductCodeText", "msiProductAuthorText" })
                    Console.WriteLine("field " + name + " = \"" + Field<Control>(form, name).Text + "\"");
                foreach (var name in new[] { "msiVersionCmb", "msiEditionCmb" })
                {
                    var list = Field<ComboBox>(form, name);
                    Console.WriteLine("field " + name + " = \"" + list.Text + "\" of \"" + string.Join(", ", list.Items.Cast<object>()) + "\"");
                }
                form.Close();
            });

            // The user's part: one step at a time, when no other window of the run is open.
            var seen = new HashSet<Form>();
            bool busy = false;
            var timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) =>
            {
                var forms = Application.OpenForms.Cast<Form>().ToList();
                foreach (var form in forms)
                    if (seen.Add(form))
                    {
                        Console.WriteLine("window: " + form.GetType().FullName + " \"" + form.Text + "\"");
                        form.FormClosed += (o, a) => Console.WriteLine("closed: " + form.GetType().Name + " " + form.DialogResult);
                    }
                var box = forms.OfType<MessageBoxExForm>().FirstOrDefault();
                if (box != null)
                {
                    Console.WriteLine("message: " + box.Controls.Cast<Control>().SelectMany(All).OfType<LinkLabel>().Select(l => l.Text).FirstOrDefault());
                    box.Controls.Cast<Control>().SelectMany(All).OfType<Button>().First().PerformClick();
                    return;
                }
                var dialog = forms.OfType<DialogForm>().FirstOrDefault(d => d.Visible);
                if (dialog != null)
                {
                    OnDialog(dialog);
                    ((Button)dialog.AcceptButton).PerformClick();
                    return;
                }
                var publish = forms.OfType<WebPublicationForm>().FirstOrDefault();
                if (busy || publish == null || forms.OfType<PublishProgressForm>().Any() || steps.Count == 0)
                    return;
                // Run from the form's message queue, not inside Tick: a window the step opens then
                // still gets this timer's ticks.
                busy = true;
                var step = steps.Dequeue();
                publish.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        step(publish);
                    }
                    finally
                    {
                        busy = false;
                    }
                }));
            };
            timer.Start();

            // Visual Studio's UI thread runs Windows Forms' synchronization context, so the form's
            // background workers report back on it.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            ObroVik.Deployment.Updater.MessageHook.Install();
            var group = GuidList.guidOBDELIXPackageCmdSet;
            int hr = ((IOleCommandTarget)package).Exec(ref group, PkgCmdIDList.cmdCreateWebSetup, 0, IntPtr.Zero, IntPtr.Zero);
            timer.Stop();
            Console.WriteLine("Exec cmdCreateWebSetup: 0x" + hr.ToString("X8"));
            ((IVsPackage)package).Close();
            return hr == 0 ? 0 : 1;
        }

        // The user's part in each sub-dialog: a value the publish form reads back after OK.
        private static void OnDialog(DialogForm dialog)
        {
            switch (dialog)
            {
                case ClickOncePreferences preferences:
                    preferences.SupportURL.Text = "http://localhost/support";
                    break;
                case PreferencesForm preferences:
                    preferences.WebPageTbx.Text = "http://localhost/web";
                    break;
                case AddNewEditionForm edition:
                    dialog.Controls.Cast<Control>().SelectMany(All).OfType<TextBox>().First().Text = "Premium";
                    break;
                case CustomActionsForm customActions:
                    customActions.CAAssemblyText.Text = "actions.dll";
                    customActions.CAClassNameDropDown.Text = "Actions.Setup";
                    break;
            }
            Console.WriteLine("dialog: " + dialog.GetType().Name + " \"" + dialog.Text + "\"");
        }

        // The user opens the list and picks the item: Windows reports the commit of the choice.
        private static void PickFromList(ComboBox list, string item)
        {
            list.DroppedDown = true;
            list.SelectedItem = item;
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
        }

        private static IEnumerable<Control> All(Control control)
        {
            return new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(All));
        }

        private static T Field<T>(WebPublicationForm form, string name) where T : class
        {
            return (T)typeof(WebPublicationForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static void Invoke(WebPublicationForm form, string name, params object[] args)
        {
            typeof(WebPublicationForm).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(form, args);
        }
    }
}
