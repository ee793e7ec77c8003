using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using ObroVik.Projects.Common;

namespace ObroVik.Installer.Prerequisites
{
    /// <summary>
    /// The prerequisites the setup program installs first: whether to create it, where the packages
    /// come from, and which packages; below them the Visual Studio packages folder and default
    /// language (UIPackages). A plain dialog with the controls the publish form reads and sets; the
    /// prerequisites editor's controls find the open one as Instance.
    /// </summary>
    internal class PrerequisitesForm : DialogForm
    {
        public static PrerequisitesForm Instance { get; private set; }

        public ProjectProperties ProjectProperties { get; }

        public bool IsDirty { get; set; }

        private CheckBox ChkCreatePrerequisites;
        private RadioButton RbInstallFromVendor;
        private RadioButton RbInstallFromCustomLocation;
        private TextBox CustomLocationTbx;
        private TextBox BootstrapperPathTbx;
        private ListView PackagesView;

        public string Culture { get; set; }

        public string DTEVersion { get; set; }

        public string ImageRuntimeVersion { get; set; }

        /// <summary>
        /// Shows the prerequisites (package code and name) with check boxes, all checked.
        /// </summary>
        public void SetPrerequisitesList(SortedList list)
        {
            PackagesView.Items.Clear();
            foreach (DictionaryEntry entry in list)
                PackagesView.Items.Add(new ListViewItem(new string[] { Convert.ToString(entry.Key), Convert.ToString(entry.Value) }) { Checked = true });
        }

        /// <summary>
        /// Writes the checked prerequisites back into the same list.
        /// </summary>
        public void GetPrerequisitesList(SortedList list)
        {
            list.Clear();
            foreach (ListViewItem item in PackagesView.Items)
                if (item.Checked)
                    list[item.Text] = item.SubItems.Count > 1 ? item.SubItems[1].Text : item.Text;
        }

        public void SetInstallFrom(bool createPrerequisites, bool installFromVendor, bool installFromCustomLocation, string customLocation, string bootstrapperPath)
        {
            ChkCreatePrerequisites.Checked = createPrerequisites;
            RbInstallFromVendor.Checked = installFromVendor;
            RbInstallFromCustomLocation.Checked = installFromCustomLocation;
            CustomLocationTbx.Text = customLocation;
            BootstrapperPathTbx.Text = bootstrapperPath;
        }

        public void GetInstallFrom(ref bool createPrerequisites, ref bool installFromVendor, ref bool installFromCustomLocation, ref string customLocation, ref string bootstrapperPath)
        {
            createPrerequisites = ChkCreatePrerequisites.Checked;
            installFromVendor = RbInstallFromVendor.Checked;
            installFromCustomLocation = RbInstallFromCustomLocation.Checked;
            customLocation = CustomLocationTbx.Text.Trim();
            bootstrapperPath = BootstrapperPathTbx.Text.Trim();
        }

        public PrerequisitesForm(System.IServiceProvider serviceProvider)
        {
            Text = "Prerequisites";
            Instance = this;
            ProjectProperties = new ProjectProperties(Directory.GetCurrentDirectory(), Directory.GetCurrentDirectory());
            ChkCreatePrerequisites = Add(new CheckBox(), "Create setup program to install prerequisites");
            RbInstallFromVendor = Add(new RadioButton(), "Download prerequisites from the vendor's web site");
            RbInstallFromCustomLocation = Add(new RadioButton(), "Download prerequisites from this location:");
            CustomLocationTbx = Add(new TextBox(), "Custom location");
            BootstrapperPathTbx = Add(new TextBox(), "Bootstrapper path");
            PackagesView = Add(new ListView { View = System.Windows.Forms.View.Details, CheckBoxes = true, Height = 160 }, "Prerequisites");
            PackagesView.Columns.Add("Package", 140);
            PackagesView.Columns.Add("Name", 130);
            Add(new UIPackages(this) { Height = 120 }, "Packages");
        }
    }
}
