/*
 * Shows the project's bootstrapper root directory in a read-only box and offers a default-culture
 * picker that writes to the shared ProjectProperties and marks the parent form dirty. The link
 * label only raises OnLinkLabelClicked for the owner to handle. While uiLocked is true, the change
 * handlers ignore the events caused by the constructor filling the controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using ObroVik.Installer.Prerequisites.Manifests;
using System.ComponentModel;
namespace ObroVik.Installer.Prerequisites
{
	internal class UIPackages : UserControl
	{
		private ComboBox CultureCombo;
		private Button BrowseButton;
		private TextBox SpecifiedDirectory;
		private Label Label2;
		private LinkLabel linkLabel1;
		private PrerequisitesForm parentForm;
		private Label label1;
		private ProjectProperties m_ProjectProperties;
		private ToolTip toolTip1;
		private bool uiLocked;

		public event EventHandler OnLinkLabelClicked;

		/// <summary>
		/// Leaves parentForm and m_ProjectProperties unset, so the browse and culture handlers
		/// depend on the other constructor.
		/// </summary>
		public UIPackages ()
		{
			//This call is required by the Windows Form Designer.
			InitializeComponent ();
		}

		//UserControl overrides dispose to clean up the component list.
		protected override void Dispose (bool disposing)
		{
			if (disposing) {
				if ((components != null)) {
					components.Dispose ();
				}
			}
			base.Dispose (disposing);
		}

		//Required by the Windows Form Designer
		private IContainer components = new System.ComponentModel.Container ();

		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.CultureCombo = new System.Windows.Forms.ComboBox();
            this.BrowseButton = new System.Windows.Forms.Button();
            this.SpecifiedDirectory = new System.Windows.Forms.TextBox();
            this.Label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // linkLabel1
            // 
            this.linkLabel1.Location = new System.Drawing.Point(347, 141);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(52, 40);
            this.linkLabel1.TabIndex = 0;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Click here to create a new package.";
            this.linkLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.linkLabel1.Visible = false;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // CultureCombo
            // 
            this.CultureCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CultureCombo.FormattingEnabled = true;
            this.CultureCombo.Location = new System.Drawing.Point(36, 158);
            this.CultureCombo.Name = "CultureCombo";
            this.CultureCombo.Size = new System.Drawing.Size(252, 23);
            this.CultureCombo.TabIndex = 0;
            this.CultureCombo.Visible = false;
            this.CultureCombo.SelectedIndexChanged += new System.EventHandler(this.CultureCombo_SelectedIndexChanged);
            // 
            // BrowseButton
            // 
            this.BrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BrowseButton.Location = new System.Drawing.Point(396, 149);
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.Size = new System.Drawing.Size(25, 25);
            this.BrowseButton.TabIndex = 2;
            this.BrowseButton.Text = "...";
            this.BrowseButton.Visible = false;
            this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            // 
            // SpecifiedDirectory
            // 
            this.SpecifiedDirectory.BackColor = System.Drawing.SystemColors.Control;
            this.SpecifiedDirectory.Location = new System.Drawing.Point(16, 33);
            this.SpecifiedDirectory.Multiline = true;
            this.SpecifiedDirectory.Name = "SpecifiedDirectory";
            this.SpecifiedDirectory.ReadOnly = true;
            this.SpecifiedDirectory.Size = new System.Drawing.Size(413, 46);
            this.SpecifiedDirectory.TabIndex = 1;
            this.toolTip1.SetToolTip(this.SpecifiedDirectory, "Directory to build the boostrapper and related files.");
            this.SpecifiedDirectory.TextChanged += new System.EventHandler(this.SpecifiedDirectory_TextChanged);
            // 
            // Label2
            // 
            this.Label2.AutoSize = true;
            this.Label2.Location = new System.Drawing.Point(33, 140);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(88, 15);
            this.Label2.TabIndex = 14;
            this.Label2.Text = "Default culture:";
            this.Label2.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(180, 15);
            this.label1.TabIndex = 18;
            this.label1.Text = "Visual Studio packages directory:";
            // 
            // UIPackages
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.BrowseButton);
            this.Controls.Add(this.CultureCombo);
            this.Controls.Add(this.SpecifiedDirectory);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.linkLabel1);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "UIPackages";
            this.Size = new System.Drawing.Size(442, 276);
            this.Load += new System.EventHandler(this.UIPackages_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		public UIPackages (PrerequisitesForm parent)
		{
			parentForm = parent;
			InitializeComponent ();
			// Filling the combo fires SelectedIndexChanged, and the lock keeps that from writing
			// back or marking the form dirty. The finally block releases the lock even if filling
			// throws.
			uiLocked = true;
			try {
				m_ProjectProperties = parentForm.ProjectProperties;
				SpecifiedDirectory.Text = m_ProjectProperties.BootstrapperRootDirectory.FullName;
				Helpers.FillLanguageCombo (CultureCombo, m_ProjectProperties.DefaultLangauge);
			} finally {
				uiLocked = false;
			}
		}
		
		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
            if(OnLinkLabelClicked != null)
			    OnLinkLabelClicked(this, EventArgs.Empty);
		}
        private void UIPackages_Load(object sender, EventArgs e)
        {

        }
		
		private void SpecifiedDirectory_TextChanged (object sender, System.EventArgs e)
		{
			if (uiLocked) {
				return;
			}
		}
		
		/// <summary>
		/// With an empty box, the dialog starts at the build directory rather than the root
		/// directory. The box changes only when the user confirms with OK.
		/// </summary>
		private void BrowseButton_Click (object sender, System.EventArgs e)
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog ();
			fbd.ShowNewFolderButton = true;
			if (string.IsNullOrEmpty (SpecifiedDirectory.Text)) {
				fbd.SelectedPath = m_ProjectProperties.BootstrapperBuildDirectory.FullName;
			} else {
				fbd.SelectedPath = SpecifiedDirectory.Text;
			}
			if ((fbd.ShowDialog (parentForm) == DialogResult.OK)) {
				SpecifiedDirectory.Text = fbd.SelectedPath;
			}
		}
		
		/// <summary>
		/// The selected item is cast to CultureInfo. If the cast or the assignment throws, a fixed
		/// culture is stored instead and the form is not marked dirty.
		/// </summary>
		private void CultureCombo_SelectedIndexChanged (object sender, System.EventArgs e)
		{
			if (!uiLocked) {
				try {
					m_ProjectProperties.DefaultLangauge = (CultureInfo)(CultureCombo.SelectedItem);
					parentForm.IsDirty = true;
				} catch (Exception) {
					m_ProjectProperties.DefaultLangauge = CultureInfo.GetCultureInfo (1033);
				}
			}
		}		
		
	}
}
