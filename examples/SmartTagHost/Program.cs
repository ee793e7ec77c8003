// SmartTagHost: does Office's part for the smart tag runtime. It creates the sample library's
// recognizer and action (SampleModule.cs) as Office does through their COM classes, initializes the
// recognizer (which shows the product's trial About box; the run closes it, as the user would),
// lets it recognize a text through ISmartTagRecognizer.Recognize and ISmartTagRecognizer2.Recognize2
// with a site that records CommitSmartTag, and invokes the action's verb on each committed tag.
//
//   SmartTagHost.exe ["<text>"]     default text: "ObroVik zebra smart tag"
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ObroVik.SmartTag;

namespace SmartTagHost
{
    internal static class Program
    {
        private const string AppName = "SmartTagHost";

        [STAThread]
        private static int Main(string[] args)
        {
            string text = args.Length > 0 ? args[0] : "ObroVik zebra smart tag";
            CloseWindowsAsTheUser();

            var recognizerObject = new SampleRecognizer();
            var recognizer = (ISmartTagRecognizer)recognizerObject;
            var recognizer2 = (ISmartTagRecognizer2)recognizerObject;
            Console.WriteLine("recognizer " + recognizer.ProgId + ": \"" + recognizer.get_Name(1033) + "\", \"" + recognizer.get_Desc(1033) + "\", "
                + recognizer.SmartTagCount + " smart tag(s)");
            for (int id = 1; id <= recognizer.SmartTagCount; id++)
                Console.WriteLine("  smart tag " + id + ": " + recognizer.get_SmartTagName(id));
            recognizer2.SmartTagInitialize(AppName);

            Console.WriteLine("text: \"" + text + "\"");
            var site = new RecognizerSite();
            recognizer.Recognize(text, IF_TYPE.IF_TYPE_PARA, 1033, site);
            Print("Recognize", text, site.Commits);
            var site2 = new RecognizerSite();
            recognizer2.Recognize2(text, IF_TYPE.IF_TYPE_PARA, 1033, site2, AppName, null);
            Print("Recognize2", text, site2.Commits);

            var action = (ISmartTagAction)new SampleAction();
            foreach (var commit in site2.Commits)
            {
                int verbs = action.get_VerbCount(commit.Name);
                for (int verb = 1; verb <= verbs; verb++)
                {
                    int verbID = action.get_VerbID(commit.Name, verb);
                    Console.WriteLine("verb " + verbID + " " + action.get_VerbNameFromID(verbID) + " \"" + action.get_VerbCaptionFromID(verbID, AppName, 1033) + "\"");
                    action.InvokeVerb(verbID, AppName, null, commit.Properties, text.Substring(commit.Start - 1, commit.Length), "<xml/>");
                }
            }
            ((IDisposable)recognizerObject).Dispose();
            return 0;
        }

        private static void Print(string call, string text, List<Commit> commits)
        {
            Console.WriteLine(call + ": " + commits.Count + " committed");
            foreach (var c in commits)
                Console.WriteLine("  CommitSmartTag " + c.Name + " start " + c.Start + " length " + c.Length
                    + " \"" + text.Substring(c.Start - 1, c.Length) + "\" [" + c.Properties + "]");
        }

        // Names each window the runtime opens and closes it after a moment, as the user would.
        private static void CloseWindowsAsTheUser()
        {
            var seen = new Dictionary<Form, DateTime>();
            var timer = new Timer { Interval = 250 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                    if (!seen.ContainsKey(form))
                    {
                        seen[form] = DateTime.Now;
                        Console.WriteLine("window: " + form.GetType().FullName + " \"" + form.Text + "\"");
                    }
                foreach (var pair in seen)
                    if (pair.Key.Visible && DateTime.Now - pair.Value > TimeSpan.FromSeconds(1.5))
                        pair.Key.Close();
            };
            timer.Start();
        }
    }
}
