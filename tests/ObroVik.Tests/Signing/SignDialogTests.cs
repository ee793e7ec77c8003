using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests.Signing
{
    [Collection("Signing")]
    public class SignDialogTests
    {
        // Sign assemblies: the dialog opens for the project, takes a PFX file and its password (a wrong
        // one is refused with the dialog's message), SHA-256 and a timestamp URL; OK saves <project>.sign
        // with the password encrypted; opened again, the dialog shows the saved options.
        [Fact]
        public void SignOptionsAreSavedAndShownAgain()
        {
            string dir = Repo.TempDir();
            try
            {
                string pfx = TestCertificates.CreatePfx(dir, "Test Signer", "secret");
                string projectFile = Path.Combine(dir, "MyAddin1.csproj");
                File.WriteAllText(projectFile, "<Project><PropertyGroup><AssemblyName>MyAddin1</AssemblyName></PropertyGroup></Project>");
                var project = new VisualStudio.Stubs.Project(null, null, projectFile);
                const string tsa = "http://localhost/timestamp";

                OnUiThread(ui =>
                {
                    using (var form = new SignForm())
                    {
                        form.LoadData(project);
                        form.Show();
                        // The file dialog starts in the certificate's folder, as if the user went there.
                        ((FileDialog)typeof(SignForm).GetField("openPfxDialog", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).InitialDirectory = dir;
                        Get<CheckBox>(form, "chkSign").Checked = true;

                        ui.Answers.Enqueue(pfx);
                        ui.Answers.Enqueue("wrong");
                        Get<Button>(form, "btnFromFile").PerformClick();
                        Assert.Single(ui.Messages);
                        Assert.Contains("certificate", ui.Messages[0], StringComparison.OrdinalIgnoreCase);
                        Assert.Equal("(none)", IssuedTo(form));
                        Assert.False(Get<Button>(form, "btnOk").Enabled);

                        ui.Answers.Enqueue(pfx);
                        ui.Answers.Enqueue("secret");
                        Get<Button>(form, "btnFromFile").PerformClick();
                        Assert.Single(ui.Messages);
                        Assert.Equal("Test Signer", IssuedTo(form));

                        Get<CheckBox>(form, "chkSHA1").Checked = false;
                        Get<TextBox>(form, "tbTimestampSHA256").Text = tsa;
                        Assert.True(Get<Button>(form, "btnOk").Enabled);
                        Get<Button>(form, "btnOk").PerformClick();
                    }

                    using (var form = new SignForm())
                    {
                        form.LoadData(project);
                        form.Show();
                        ui.WaitFor(() => IssuedTo(form) == "Test Signer");
                        Assert.True(Get<CheckBox>(form, "chkSign").Checked);
                        Assert.True(Get<CheckBox>(form, "chkSHA256").Checked);
                        Assert.False(Get<CheckBox>(form, "chkSHA1").Checked);
                        Assert.Equal(tsa, Get<TextBox>(form, "tbTimestampSHA256").Text);
                        Assert.Empty(ui.Messages.Skip(1));
                    }
                });

                var doc = new XmlDocument();
                doc.Load(Path.Combine(dir, "MyAddin1.sign"));
                Assert.Equal(pfx, doc.SelectSingleNode("//certificatePath").InnerText);
                string stored = doc.SelectSingleNode("//certificatePassword").InnerText;
                Assert.NotEqual("secret", stored);
                Crypto.Initialize("MyAddin1");
                Assert.Equal("secret", Crypto.Decrypt(stored, Crypto.GetSHA1HashData("MyAddin1", true)));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        static T Get<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        static string IssuedTo(Form form) => Get<ListView>(form, "detailsView").Items[0].SubItems[1].Text;

        // Runs the body on a UI thread with a timer that answers the dialogs it opens: the open-file
        // dialog and the password box take the next queued answer; any other window is a message,
        // whose text is recorded before it is closed.
        static void OnUiThread(Action<Ui> body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using (var ui = new Ui())
                        body(ui);
                }
                catch (Exception ex) { error = ex; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            if (!thread.Join(TimeSpan.FromMinutes(1)))
                throw new TimeoutException("The dialog did not finish.");
            if (error != null)
                throw new Exception("UI thread failed", error);
        }

        class Ui : IDisposable
        {
            public readonly Queue<string> Answers = new Queue<string>();
            public readonly List<string> Messages = new List<string>();
            readonly Dictionary<Form, int> seen = new Dictionary<Form, int>();
            readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };

            public Ui()
            {
                timer.Tick += (s, e) =>
                {
                    // A dialog shown again (the file dialog keeps its window) counts as new.
                    foreach (Form gone in seen.Keys.Where(f => !f.Visible).ToList())
                        seen.Remove(gone);
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        // Only this thread's windows: other tests may have theirs open meanwhile.
                        if (f is SignForm || f.InvokeRequired || !f.Visible || Seen(f) != 3)
                            continue;
                        var controls = All(f).ToList();
                        Button button;
                        if (f is CertificatePasswordForm)
                        {
                            controls.OfType<TextBox>().Single().Text = Answers.Count > 0 ? Answers.Dequeue() : string.Empty;
                            button = controls.OfType<Button>().Single(b => b.Text == "OK");
                        }
                        else if (f.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm")
                        {
                            controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = Answers.Count > 0 ? Answers.Dequeue() : string.Empty;
                            button = controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == "Open");
                        }
                        else
                        {
                            Messages.Add(TextOf(f, controls));
                            f.Close();
                            continue;
                        }
                        // Clicked after this tick, so that a window the click opens is answered too.
                        f.BeginInvoke((Action)(() => button.PerformClick()));
                    }
                };
                timer.Start();
            }

            // How many ticks the window has been seen: a dialog is answered once, when it has settled.
            int Seen(Form f)
            {
                seen.TryGetValue(f, out int n);
                return seen[f] = n + 1;
            }

            public void WaitFor(Func<bool> condition)
            {
                for (int i = 0; i < 100 && !condition(); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
            }

            public void Dispose() => timer.Dispose();

            static IEnumerable<Control> All(Control parent) =>
                parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

            // A message window's text: its controls' texts and the strings it keeps (a message box
            // draws its text itself).
            static string TextOf(Form f, List<Control> controls)
            {
                var texts = controls.Select(c => c.Text).ToList();
                for (var t = f.GetType(); t != typeof(Form); t = t.BaseType)
                    texts.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                                    .Where(fi => fi.FieldType == typeof(string)).Select(fi => (string)fi.GetValue(f)));
                return string.Join("\n", texts.Where(s => !string.IsNullOrEmpty(s)));
            }
        }
    }
}
