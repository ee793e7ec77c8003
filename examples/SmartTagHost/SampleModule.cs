// The smart tag library the example loads, written as the product's smart tag module wizard and
// designer leave one: a module with one smart tag (two recognized terms, one action) and the
// recognizer and action classes Office creates by their COM class IDs.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ObroVik.SmartTag;

namespace SmartTagHost
{
    public class SampleModule : OBDELIXSmartTagModule
    {
        /// <summary>
        /// Owns termTag and showAction, which are passed to it on construction, and is disposed
        /// with the module.
        /// </summary>
        private IContainer components;
        private OBDELIXSmartTag termTag;
        private OBDELIXSmartTagAction showAction;

        public SampleModule()
        {
            InitializeComponent();
        }

        /// <summary>
        /// showAction is created before termTag's setup adds it to termTag.Actions.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.termTag = new OBDELIXSmartTag(this.components);
            this.showAction = new OBDELIXSmartTagAction(this.components);
            //
            // termTag
            //
            this.termTag.OBDELIXTag = "Term";
            this.termTag.Caption.Add(0, "ObroVik term");
            this.termTag.RecognizedWords.AddRange(new string[] { "ObroVik", "smart tag" });
            this.termTag.Actions.Add(this.showAction);
            this.termTag.Recognized += new OBDELIXSmartTagRecognized_EventHandler(this.termTag_Recognized);
            //
            // showAction
            //
            this.showAction.OBDELIXTag = "Show";
            this.showAction.Caption.Add(0, "Show the term");
            this.showAction.Click += new OBDELIXSmartTagAction_EventHandler(this.showAction_Click);
            //
            // SampleModule
            //
            this.NamespaceURI = "smarttaghost/smarttagmodule";
            this.LibraryName.Add(0, "SmartTagHost");
            this.Description.Add(0, "The smart tags of the SmartTagHost example");
            this.OnRecognizerInitialize += new EventHandler(this.SampleModule_OnRecognizerInitialize);
        }

        private void SampleModule_OnRecognizerInitialize(object sender, EventArgs e)
        {
            Console.WriteLine("module: recognizer initialized for \"" + this.ApplicationName + "\"");
        }

        /// <summary>
        /// Stores the sender tag's OBDELIXTag under "tag", so the host prints committed terms with
        /// tag=Term. The sender must be an OBDELIXSmartTag or the cast throws.
        /// </summary>
        private void termTag_Recognized(object sender, object propertiesObj)
        {
            ((ISmartTagProperties)propertiesObj).Write("tag", ((OBDELIXSmartTag)sender).OBDELIXTag);
        }

        private void showAction_Click(object sender, OBDELIXSmartTagActionEventArgs e)
        {
            Console.WriteLine("Click " + ((OBDELIXSmartTagAction)sender).OBDELIXTag + ": \"" + e.Text + "\" (" + e.AppName + ")");
        }

        protected override void Dispose(bool disposing)
        {
            // Components are released only on explicit disposal, and only if InitializeComponent
            // created them.
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// COM-visible with its own class ID and ProgId, so it can be created as a COM class. Its Guid
    /// must differ from SampleAction's.
    /// </summary>
    [ComVisible(true), Guid("5B0D6F5E-3C51-4C47-9A3B-6E2C0C1F7A11"), ProgId("SmartTagHost.SampleRecognizer")]
    public class SampleRecognizer : OBDELIXSmartTagRecognizerImpl
    {
        /// <summary>
        /// The recognizer and the action both name SampleModule, so they share one module
        /// definition of tags and actions.
        /// </summary>
        public SampleRecognizer() : base(typeof(SampleModule)) { }
    }

    [ComVisible(true), Guid("5B0D6F5E-3C51-4C47-9A3B-6E2C0C1F7A12"), ProgId("SmartTagHost.SampleAction")]
    public class SampleAction : OBDELIXSmartTagActionImpl
    {
        public SampleAction() : base(typeof(SampleModule)) { }
    }
}
