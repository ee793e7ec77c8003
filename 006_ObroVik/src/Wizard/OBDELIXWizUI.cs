/*
 * Runs a three-page Windows Forms wizard for a new Office add-in project. Page 1 picks the
 * language and the minimum Office version, page 2 the target applications, and page 3 the strong
 * name key file. Next and Back move activePage through DisplayPage, which shows one panel and
 * closes the form with OK after the last page or with Retry before the first. The project type,
 * set through ProjectType, decides whether page 2 is skipped. Every Next click first runs
 * ScanInstalledInterops, so the application checkboxes follow the version chosen on page 1.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using ObroVik.Projects.Common;

namespace ObroVik.Wizard
{
	internal class OBDELIXWizUI : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel panel3;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lbWelcome;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.Splitter splitter3;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Button btnBack;
		private System.Windows.Forms.Panel firstPanel;
		public System.Windows.Forms.Label LbNote; 
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.RadioButton CSharp;
		public System.Windows.Forms.RadioButton VB;
		public System.Windows.Forms.RadioButton CPP;
		public System.Windows.Forms.RadioButton JSharp;
		public System.Windows.Forms.RadioButton Chrome;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel thirdPanel;
		private System.Windows.Forms.Label label4;
		public System.Windows.Forms.RadioButton RBCreateSNK;
		public System.Windows.Forms.RadioButton RBChooseSNK;
		public System.Windows.Forms.TextBox tbExistingSNKFile;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.Panel secondPanel;
		private System.Windows.Forms.CheckBox InfoPathApp;
		private System.Windows.Forms.CheckBox PublisherApp;
		private System.Windows.Forms.CheckBox ExcelApp;
		private System.Windows.Forms.CheckBox WordApp;
		private System.Windows.Forms.CheckBox OutlookApp;
		private System.Windows.Forms.CheckBox PowerPointApp;
		private System.Windows.Forms.CheckBox AccessApp;
		private System.Windows.Forms.CheckBox ProjectApp;
		private System.Windows.Forms.CheckBox FrontPageApp;
		private System.Windows.Forms.CheckBox MapPointApp;
		private System.Windows.Forms.CheckBox VisioApp;
		private System.Windows.Forms.Label label6;
		public System.Windows.Forms.Label LbNote1;
		public System.Windows.Forms.Label LbNote2;
		private System.Windows.Forms.ComboBox installedMSOVersions;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.CheckBox OneNoteApp;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		/// <summary>
		/// Current wizard page; 0 until Load calls DisplayPage(1), so that first call is never
		/// swallowed by DisplayPage's same-page check.
		/// </summary>
		private int activePage;
		private OBDELIXNewProjectType projectType;
		private string vsVersion = string.Empty;
		private ArrayList availableOfficeIndexes = new ArrayList();

		/// <summary>
		/// Chains to the parameterless constructor so the controls exist before the version string
		/// is stored.
		/// </summary>
		public OBDELIXWizUI(string vsVersion) : this()
		{
			this.vsVersion = vsVersion;
		}

		public OBDELIXWizUI()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The three page panels are created hidden and overlapping at fixed spots; Load docks them
		/// to Fill, and DisplayPage sets which one is visible and the Next button text.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OBDELIXWizUI));
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnBack = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.secondPanel = new System.Windows.Forms.Panel();
			this.OneNoteApp = new System.Windows.Forms.CheckBox();
			this.label6 = new System.Windows.Forms.Label();
			this.InfoPathApp = new System.Windows.Forms.CheckBox();
			this.PublisherApp = new System.Windows.Forms.CheckBox();
			this.ExcelApp = new System.Windows.Forms.CheckBox();
			this.WordApp = new System.Windows.Forms.CheckBox();
			this.OutlookApp = new System.Windows.Forms.CheckBox();
			this.PowerPointApp = new System.Windows.Forms.CheckBox();
			this.AccessApp = new System.Windows.Forms.CheckBox();
			this.ProjectApp = new System.Windows.Forms.CheckBox();
			this.FrontPageApp = new System.Windows.Forms.CheckBox();
			this.MapPointApp = new System.Windows.Forms.CheckBox();
			this.VisioApp = new System.Windows.Forms.CheckBox();
			this.LbNote1 = new System.Windows.Forms.Label();
			this.thirdPanel = new System.Windows.Forms.Panel();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.tbExistingSNKFile = new System.Windows.Forms.TextBox();
			this.RBChooseSNK = new System.Windows.Forms.RadioButton();
			this.RBCreateSNK = new System.Windows.Forms.RadioButton();
			this.label4 = new System.Windows.Forms.Label();
			this.LbNote2 = new System.Windows.Forms.Label();
			this.firstPanel = new System.Windows.Forms.Panel();
			this.label3 = new System.Windows.Forms.Label();
			this.installedMSOVersions = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.Chrome = new System.Windows.Forms.RadioButton();
			this.JSharp = new System.Windows.Forms.RadioButton();
			this.CPP = new System.Windows.Forms.RadioButton();
			this.VB = new System.Windows.Forms.RadioButton();
			this.CSharp = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.LbNote = new System.Windows.Forms.Label();
			this.splitter3 = new System.Windows.Forms.Splitter();
			this.lbWelcome = new System.Windows.Forms.Label();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.secondPanel.SuspendLayout();
			this.thirdPanel.SuspendLayout();
			this.firstPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(229)), ((System.Byte)(229)));
			this.panel1.Controls.Add(this.btnBack);
			this.panel1.Controls.Add(this.btnNext);
			this.panel1.Controls.Add(this.btnCancel);
			this.panel1.Controls.Add(this.splitter2);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 328);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(371, 52);
			this.panel1.TabIndex = 0;
			// 
			// btnBack
			// 
			this.btnBack.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnBack.Location = new System.Drawing.Point(95, 17);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new System.Drawing.Size(85, 23);
			this.btnBack.TabIndex = 6;
			this.btnBack.Text = "< &Back";
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// btnNext
			// 
			this.btnNext.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnNext.Location = new System.Drawing.Point(186, 17);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(85, 23);
			this.btnNext.TabIndex = 5;
			this.btnNext.Text = "&Finish >";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(277, 17);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(85, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "&Cancel";
			// 
			// splitter2
			// 
			this.splitter2.BackColor = System.Drawing.SystemColors.Window;
			this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter2.Enabled = false;
			this.splitter2.Location = new System.Drawing.Point(0, 0);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(371, 1);
			this.splitter2.TabIndex = 3;
			this.splitter2.TabStop = false;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.panel3);
			this.panel2.Controls.Add(this.panel1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(160, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(371, 380);
			this.panel2.TabIndex = 1;
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(229)), ((System.Byte)(229)));
			this.panel3.Controls.Add(this.secondPanel);
			this.panel3.Controls.Add(this.thirdPanel);
			this.panel3.Controls.Add(this.firstPanel);
			this.panel3.Controls.Add(this.splitter3);
			this.panel3.Controls.Add(this.lbWelcome);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(371, 328);
			this.panel3.TabIndex = 1;
			// 
			// secondPanel
			// 
			this.secondPanel.Controls.Add(this.OneNoteApp);
			this.secondPanel.Controls.Add(this.label6);
			this.secondPanel.Controls.Add(this.InfoPathApp);
			this.secondPanel.Controls.Add(this.PublisherApp);
			this.secondPanel.Controls.Add(this.ExcelApp);
			this.secondPanel.Controls.Add(this.WordApp);
			this.secondPanel.Controls.Add(this.OutlookApp);
			this.secondPanel.Controls.Add(this.PowerPointApp);
			this.secondPanel.Controls.Add(this.AccessApp);
			this.secondPanel.Controls.Add(this.ProjectApp);
			this.secondPanel.Controls.Add(this.FrontPageApp);
			this.secondPanel.Controls.Add(this.MapPointApp);
			this.secondPanel.Controls.Add(this.VisioApp);
			this.secondPanel.Controls.Add(this.LbNote1);
			this.secondPanel.Location = new System.Drawing.Point(6, 67);
			this.secondPanel.Name = "secondPanel";
			this.secondPanel.Size = new System.Drawing.Size(325, 248);
			this.secondPanel.TabIndex = 16;
			this.secondPanel.Visible = false;
			// 
			// OneNoteApp
			// 
			this.OneNoteApp.Location = new System.Drawing.Point(208, 190);
			this.OneNoteApp.Name = "OneNoteApp";
			this.OneNoteApp.Size = new System.Drawing.Size(144, 24);
			this.OneNoteApp.TabIndex = 20;
			this.OneNoteApp.Text = "Microsoft OneNote";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(21, 41);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(122, 13);
			this.label6.TabIndex = 22;
			this.label6.Text = " Supported Applications:";
			// 
			// InfoPathApp
			// 
			this.InfoPathApp.Location = new System.Drawing.Point(44, 190);
			this.InfoPathApp.Name = "InfoPathApp";
			this.InfoPathApp.Size = new System.Drawing.Size(144, 24);
			this.InfoPathApp.TabIndex = 16;
			this.InfoPathApp.Text = "Microsoft InfoPath";
			// 
			// PublisherApp
			// 
			this.PublisherApp.Location = new System.Drawing.Point(208, 90);
			this.PublisherApp.Name = "PublisherApp";
			this.PublisherApp.Size = new System.Drawing.Size(144, 24);
			this.PublisherApp.TabIndex = 18;
			this.PublisherApp.Text = "Microsoft Publisher";
			// 
			// ExcelApp
			// 
			this.ExcelApp.Location = new System.Drawing.Point(44, 66);
			this.ExcelApp.Name = "ExcelApp";
			this.ExcelApp.Size = new System.Drawing.Size(144, 24);
			this.ExcelApp.TabIndex = 11;
			this.ExcelApp.Text = "Microsoft Excel";
			this.ExcelApp.CheckedChanged += new System.EventHandler(this.ExcelApp_CheckedChanged);
			// 
			// WordApp
			// 
			this.WordApp.Location = new System.Drawing.Point(44, 90);
			this.WordApp.Name = "WordApp";
			this.WordApp.Size = new System.Drawing.Size(144, 24);
			this.WordApp.TabIndex = 12;
			this.WordApp.Text = "Microsoft Word";
			// 
			// OutlookApp
			// 
			this.OutlookApp.Location = new System.Drawing.Point(44, 115);
			this.OutlookApp.Name = "OutlookApp";
			this.OutlookApp.Size = new System.Drawing.Size(144, 24);
			this.OutlookApp.TabIndex = 13;
			this.OutlookApp.Text = "Microsoft Outlook";
			// 
			// PowerPointApp
			// 
			this.PowerPointApp.Location = new System.Drawing.Point(44, 140);
			this.PowerPointApp.Name = "PowerPointApp";
			this.PowerPointApp.Size = new System.Drawing.Size(144, 24);
			this.PowerPointApp.TabIndex = 14;
			this.PowerPointApp.Text = "Microsoft PowerPoint";
			// 
			// AccessApp
			// 
			this.AccessApp.Location = new System.Drawing.Point(44, 165);
			this.AccessApp.Name = "AccessApp";
			this.AccessApp.Size = new System.Drawing.Size(144, 24);
			this.AccessApp.TabIndex = 15;
			this.AccessApp.Text = "Microsoft Access";
			// 
			// ProjectApp
			// 
			this.ProjectApp.Location = new System.Drawing.Point(208, 115);
			this.ProjectApp.Name = "ProjectApp";
			this.ProjectApp.Size = new System.Drawing.Size(144, 24);
			this.ProjectApp.TabIndex = 19;
			this.ProjectApp.Text = "Microsoft Project";
			// 
			// FrontPageApp
			// 
			this.FrontPageApp.Location = new System.Drawing.Point(208, 166);
			this.FrontPageApp.Name = "FrontPageApp";
			this.FrontPageApp.Size = new System.Drawing.Size(144, 24);
			this.FrontPageApp.TabIndex = 22;
			this.FrontPageApp.Text = "Microsoft FrontPage";
			// 
			// MapPointApp
			// 
			this.MapPointApp.Location = new System.Drawing.Point(208, 140);
			this.MapPointApp.Name = "MapPointApp";
			this.MapPointApp.Size = new System.Drawing.Size(144, 24);
			this.MapPointApp.TabIndex = 21;
			this.MapPointApp.Text = "Microsoft MapPoint";
			// 
			// VisioApp
			// 
			this.VisioApp.Location = new System.Drawing.Point(208, 66);
			this.VisioApp.Name = "VisioApp";
			this.VisioApp.Size = new System.Drawing.Size(144, 24);
			this.VisioApp.TabIndex = 17;
			this.VisioApp.Text = "Microsoft Visio";
			// 
			// LbNote1
			// 
			this.LbNote1.AutoSize = true;
			this.LbNote1.Location = new System.Drawing.Point(12, 10);
			this.LbNote1.Name = "LbNote1";
			this.LbNote1.Size = new System.Drawing.Size(254, 13);
			this.LbNote1.TabIndex = 0;
			this.LbNote1.Text = "This will create an add-in project for Microsoft Office.";
			// 
			// thirdPanel
			// 
			this.thirdPanel.Controls.Add(this.btnBrowse);
			this.thirdPanel.Controls.Add(this.tbExistingSNKFile);
			this.thirdPanel.Controls.Add(this.RBChooseSNK);
			this.thirdPanel.Controls.Add(this.RBCreateSNK);
			this.thirdPanel.Controls.Add(this.label4);
			this.thirdPanel.Controls.Add(this.LbNote2);
			this.thirdPanel.Location = new System.Drawing.Point(316, 73);
			this.thirdPanel.Name = "thirdPanel";
			this.thirdPanel.Size = new System.Drawing.Size(96, 58);
			this.thirdPanel.TabIndex = 15;
			this.thirdPanel.Visible = false;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Enabled = false;
			this.btnBrowse.Location = new System.Drawing.Point(324, 110);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(28, 23);
			this.btnBrowse.TabIndex = 5;
			this.btnBrowse.Text = "...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// tbExistingSNKFile
			// 
			this.tbExistingSNKFile.Enabled = false;
			this.tbExistingSNKFile.Location = new System.Drawing.Point(64, 111);
			this.tbExistingSNKFile.Name = "tbExistingSNKFile";
			this.tbExistingSNKFile.Size = new System.Drawing.Size(260, 20);
			this.tbExistingSNKFile.TabIndex = 4;
			this.tbExistingSNKFile.TextChanged += new System.EventHandler(this.tbExistingSNKFile_TextChanged);
			// 
			// RBChooseSNK
			// 
			this.RBChooseSNK.Location = new System.Drawing.Point(44, 88);
			this.RBChooseSNK.Name = "RBChooseSNK";
			this.RBChooseSNK.Size = new System.Drawing.Size(160, 24);
			this.RBChooseSNK.TabIndex = 3;
			this.RBChooseSNK.Text = "Use existing one";
			this.RBChooseSNK.CheckedChanged += new System.EventHandler(this.RBChooseSNK_CheckedChanged);
			// 
			// RBCreateSNK
			// 
			this.RBCreateSNK.Checked = true;
			this.RBCreateSNK.Location = new System.Drawing.Point(44, 65);
			this.RBCreateSNK.Name = "RBCreateSNK";
			this.RBCreateSNK.Size = new System.Drawing.Size(164, 24);
			this.RBCreateSNK.TabIndex = 2;
			this.RBCreateSNK.TabStop = true;
			this.RBCreateSNK.Text = "Generate new";
			this.RBCreateSNK.CheckedChanged += new System.EventHandler(this.RBCreateSNK_CheckedChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(21, 41);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(106, 13);
			this.label4.TabIndex = 1;
			this.label4.Text = "Strong name key file:";
			// 
			// LbNote2
			// 
			this.LbNote2.AutoSize = true;
			this.LbNote2.Location = new System.Drawing.Point(12, 10);
			this.LbNote2.Name = "LbNote2";
			this.LbNote2.Size = new System.Drawing.Size(254, 13);
			this.LbNote2.TabIndex = 0;
			this.LbNote2.Text = "This will create an add-in project for Microsoft Office.";
			// 
			// firstPanel
			// 
			this.firstPanel.Controls.Add(this.label3);
			this.firstPanel.Controls.Add(this.installedMSOVersions);
			this.firstPanel.Controls.Add(this.label2);
			this.firstPanel.Controls.Add(this.Chrome);
			this.firstPanel.Controls.Add(this.JSharp);
			this.firstPanel.Controls.Add(this.CPP);
			this.firstPanel.Controls.Add(this.VB);
			this.firstPanel.Controls.Add(this.CSharp);
			this.firstPanel.Controls.Add(this.label1);
			this.firstPanel.Controls.Add(this.LbNote);
			this.firstPanel.Location = new System.Drawing.Point(12, 76);
			this.firstPanel.Name = "firstPanel";
			this.firstPanel.Size = new System.Drawing.Size(310, 246);
			this.firstPanel.TabIndex = 14;
			this.firstPanel.Visible = false;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Enabled = false;
			this.label3.Location = new System.Drawing.Point(41, 186);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(166, 13);
			this.label3.TabIndex = 24;
			this.label3.Text = "Minimum supported Office version";
			// 
			// installedMSOVersions
			// 
			this.installedMSOVersions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.installedMSOVersions.Enabled = false;
			this.installedMSOVersions.FormattingEnabled = true;
			this.installedMSOVersions.Items.AddRange(new object[] { "Microsoft Office 2000", "Microsoft Office XP", "Microsoft Office 2003", "Microsoft Office 2007", "Microsoft Office 2010", "Microsoft Office 2013", "Microsoft Office 2016-2021" });
			this.installedMSOVersions.Location = new System.Drawing.Point(44, 205);
			this.installedMSOVersions.Name = "installedMSOVersions";
			this.installedMSOVersions.Size = new System.Drawing.Size(226, 21);
			this.installedMSOVersions.TabIndex = 23;
			this.installedMSOVersions.SelectedIndexChanged += new System.EventHandler(this.installedMSOVersions_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Enabled = false;
			this.label2.Location = new System.Drawing.Point(21, 158);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 13);
			this.label2.TabIndex = 7;
			this.label2.Text = "Interop assemblies: ";
			// 
			// Chrome
			// 
			this.Chrome.Enabled = false;
			this.Chrome.Location = new System.Drawing.Point(192, 89);
			this.Chrome.Name = "Chrome";
			this.Chrome.Size = new System.Drawing.Size(128, 24);
			this.Chrome.TabIndex = 6;
			this.Chrome.Text = "Delphi Prism Project";
			// 
			// JSharp
			// 
			this.JSharp.Location = new System.Drawing.Point(192, 65);
			this.JSharp.Name = "JSharp";
			this.JSharp.Size = new System.Drawing.Size(112, 24);
			this.JSharp.TabIndex = 5;
			this.JSharp.Text = "Visual J# Project";
			// 
			// CPP
			// 
			this.CPP.Location = new System.Drawing.Point(44, 113);
			this.CPP.Name = "CPP";
			this.CPP.Size = new System.Drawing.Size(128, 24);
			this.CPP.TabIndex = 4;
			this.CPP.Text = "Visual C++ Project";
			// 
			// VB
			// 
			this.VB.Location = new System.Drawing.Point(44, 89);
			this.VB.Name = "VB";
			this.VB.Size = new System.Drawing.Size(128, 24);
			this.VB.TabIndex = 3;
			this.VB.Text = "Visual Basic Project";
			// 
			// CSharp
			// 
			this.CSharp.Checked = true;
			this.CSharp.Location = new System.Drawing.Point(44, 65);
			this.CSharp.Name = "CSharp";
			this.CSharp.Size = new System.Drawing.Size(112, 24);
			this.CSharp.TabIndex = 2;
			this.CSharp.TabStop = true;
			this.CSharp.Text = "Visual C# Project";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(21, 41);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(162, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Select a programming language: ";
			// 
			// LbNote
			// 
			this.LbNote.AutoSize = true;
			this.LbNote.Location = new System.Drawing.Point(12, 10);
			this.LbNote.Name = "LbNote";
			this.LbNote.Size = new System.Drawing.Size(254, 13);
			this.LbNote.TabIndex = 0;
			this.LbNote.Text = "This will create an add-in project for Microsoft Office.";
			// 
			// splitter3
			// 
			this.splitter3.BackColor = System.Drawing.SystemColors.ControlDark;
			this.splitter3.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter3.Enabled = false;
			this.splitter3.Location = new System.Drawing.Point(0, 64);
			this.splitter3.Name = "splitter3";
			this.splitter3.Size = new System.Drawing.Size(371, 1);
			this.splitter3.TabIndex = 13;
			this.splitter3.TabStop = false;
			// 
			// lbWelcome
			// 
			this.lbWelcome.BackColor = System.Drawing.SystemColors.Window;
			this.lbWelcome.Dock = System.Windows.Forms.DockStyle.Top;
			this.lbWelcome.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.lbWelcome.Location = new System.Drawing.Point(0, 0);
			this.lbWelcome.Name = "lbWelcome";
			this.lbWelcome.Size = new System.Drawing.Size(371, 64);
			this.lbWelcome.TabIndex = 0;
			this.lbWelcome.Text = " Welcome to the ObroVik for Microsoft Office and .NET Project Wizard ";
			this.lbWelcome.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "warning-icon.png");
			// 
			// pictureBox1
			// 
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(160, 380);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			// 
			// openFileDialog
			// 
			this.openFileDialog.DefaultExt = "snk";
			this.openFileDialog.Filter = "SNK files|*.snk|All files|*.*";
			this.openFileDialog.RestoreDirectory = true;
			this.openFileDialog.Title = "Open";
			// 
			// OBDELIXWizUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(531, 380);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OBDELIXWizUI";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Microsoft Office Add-in";
			this.Load += new System.EventHandler(this.OBDELIXWizUI_Load);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.secondPanel.ResumeLayout(false);
			this.secondPanel.PerformLayout();
			this.thirdPanel.ResumeLayout(false);
			this.thirdPanel.PerformLayout();
			this.firstPanel.ResumeLayout(false);
			this.firstPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Reads LastPIAsVersion from the current user's settings key, using 0 when the value is
		/// absent. It falls back to VersionNeutral when the key itself cannot be opened.
		/// </summary>
		private SupportedOfficeVersion GetLastPIAsVersion()
		{
			using (OBDELIXRegistry regKey = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik\User Settings\ObroVik 9 for Microsoft Office and .NET\",false))
			{
				if (regKey.CurrentKey != null)
					return (SupportedOfficeVersion)((int)regKey.CurrentKey.GetValue("LastPIAsVersion", 0));
			}
			return SupportedOfficeVersion.VersionNeutral;
		}

		private void OBDELIXWizUI_Load(object sender, System.EventArgs e)
		{
			firstPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			thirdPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			secondPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			DisplayPage(1);
			// Casts the enum straight to a combo index, so the enum values must match the combo
			// item order by position; SelectedOfficeVersion relies on the same mapping.
			installedMSOVersions.SelectedIndex = (int)this.GetLastPIAsVersion();
			btnNext.Select();
		}

		/// <summary>
		/// Asking for the page already shown does nothing. Pages below 1 close with Retry and pages
		/// above 3 close with OK, because the skipping types step by 2. For example, a SmartTags
		/// wizard goes 1 → 3 → 5 on Next, and 1 → -1 on Back.
		/// </summary>
		private void DisplayPage(int pageNumber)
		{
			if (activePage != pageNumber)
			{
				// Set active page
				activePage = pageNumber;
				switch (activePage)
				{
					case -1:
					case 0 : 
						// Exit wizard, cancelling as appropriate
						DialogResult = DialogResult.Retry;
						this.Close();
						break;
					case 1 : 
                        // First page
						firstPanel.Visible = true;
						secondPanel.Visible = false;
						thirdPanel.Visible = false;
						// Next reads "Finish" only on page 3.
						btnNext.Text = "&Next >";
						btnBack.Text = "< &Back";
						btnNext.Enabled = true;
						break;
					case 2 :  
						// Second page
						secondPanel.Visible = true;
						firstPanel.Visible = false;
						thirdPanel.Visible = false;
						btnNext.Text = "&Next >";
						btnBack.Text = "< &Previous";
						CheckState();
						break;
					case 3 : 
						// Third page
						thirdPanel.Visible = true;
						secondPanel.Visible = false;
						firstPanel.Visible = false;
						btnNext.Text = "&Finish";
						btnBack.Text = "< &Previous";
						CheckState();
						break;
					case 4 :
					case 5 :
						// Exit wizard, completion was successful
						DialogResult = DialogResult.OK;
						this.Close();
						break;
				}
			}
		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
			// SmartTags, RTDServer and XLLAddin projects skip the applications page, so Back jumps
			// two pages and mirrors btnNext_Click.
			if (this.projectType == OBDELIXNewProjectType.SmartTags || this.projectType ==  OBDELIXNewProjectType.RTDServer ||
				this.projectType == OBDELIXNewProjectType.XLLAddin)
				this.DisplayPage(activePage - 2);
			else
				this.DisplayPage(activePage - 1);
		}

		private void btnNext_Click(object sender, System.EventArgs e)
		{
			// Runs before the page changes, so the page 2 checkboxes already reflect the Office
			// version picked on page 1.
			ScanInstalledInterops();	
			if (this.projectType == OBDELIXNewProjectType.SmartTags || this.projectType ==  OBDELIXNewProjectType.RTDServer ||
				this.projectType == OBDELIXNewProjectType.XLLAddin)
				this.DisplayPage(activePage + 2);
			else
				this.DisplayPage(activePage + 1);
		}

		/// <summary>
		/// Next is enabled on every page except page 3 with "Use existing one" selected and a path
		/// that is blank after trimming.
		/// </summary>
		private void CheckState()
		{
			btnNext.Enabled = true;
			switch (activePage)
			{
				case 2 : 
					break;
				case 3 : 
					if (RBChooseSNK.Checked)
					{
						if (Utilities.IsNullOrEmpty(tbExistingSNKFile.Text.Trim()))
							btnNext.Enabled = false;
						else
							btnNext.Enabled = true;
					}
					break;
			}
		}
		[Browsable(false)]
		public string VSVersion
		{
			get { return this.vsVersion;}
			set {this.vsVersion = value;}
		}
		/// <summary>
		/// When enabling, the combo is enabled before its selection is set; when disabling, the
		/// selection is set before the controls are disabled.
		/// </summary>
		public void EnableSelectedPIAs(int index, bool state)
		{
			if(state)
			{
				label2.Enabled = state;
				label3.Enabled = state;
				installedMSOVersions.Enabled = state;
				installedMSOVersions.SelectedIndex = index;
			}
			else
			{
				installedMSOVersions.SelectedIndex = index;
				label2.Enabled = state;
				label3.Enabled = state;
				installedMSOVersions.Enabled = state;
			}
		}
		public OBDELIXNewProjectType ProjectType
		{
			get{return projectType;}
			set{projectType = value;}
		}
		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			if (openFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				tbExistingSNKFile.Text = openFileDialog.FileName.Trim();
			}
		}

		private void RBCreateSNK_CheckedChanged(object sender, System.EventArgs e)
		{
			CheckState();
		}

		private void RBChooseSNK_CheckedChanged(object sender, System.EventArgs e)
		{
			tbExistingSNKFile.Enabled = RBChooseSNK.Checked;
			btnBrowse.Enabled = RBChooseSNK.Checked;
			CheckState();
		}

		private void tbExistingSNKFile_TextChanged(object sender, System.EventArgs e)
		{
			CheckState();
		}

		private void ExcelApp_CheckedChanged(object sender, System.EventArgs e)
		{
			CheckState();
		}
		public void SetTargetApplications(TargetApplications apps)
		{
		}
		/// <summary>
		/// ORs one flag for each checked application onto ohaUnknown, so nothing checked gives back
		/// ohaUnknown alone.
		/// </summary>
		public TargetApplications SupportedApps
		{
			get
			{
				TargetApplications apps = TargetApplications.ohaUnknown;
				if (ExcelApp.Checked) apps |= TargetApplications.ohaExcel;
				if (WordApp.Checked) apps |= TargetApplications.ohaWord;
				if (OutlookApp.Checked) apps |= TargetApplications.ohaOutlook;
				if (PowerPointApp.Checked) apps |= TargetApplications.ohaPowerPoint;
				if (AccessApp.Checked) apps |= TargetApplications.ohaAccess;
				if (ProjectApp.Checked) apps |= TargetApplications.ohaProject;
				if (FrontPageApp.Checked) apps |= TargetApplications.ohaFrontPage;
				if (MapPointApp.Checked) apps |= TargetApplications.ohaMapPoint;
				if (VisioApp.Checked) apps |= TargetApplications.ohaVisio;
				if (PublisherApp.Checked) apps |= TargetApplications.ohaPublisher;
				if (InfoPathApp.Checked) apps |= TargetApplications.ohaInfoPath;
				if (OneNoteApp.Checked) apps |= TargetApplications.ohaOneNote;

				return apps;
			}
		}

		public SupportedOfficeVersion SelectedOfficeVersion
		{
			// Maps the combo position to the enum by cast; no selection gives -1.
			get { return (SupportedOfficeVersion) installedMSOVersions.SelectedIndex;}
			set
			{
				installedMSOVersions.SelectedIndex = (int)value;
			}
		}
		private void installedMSOVersions_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Each scan first resets InfoPath, FrontPage and OneNote to disabled and MapPoint to
		/// enabled, then turns some on by version. It also checks Excel, and Word for SmartTags,
		/// for the types that need them. Checking Excel raises ExcelApp_CheckedChanged and so
		/// CheckState.
		/// </summary>
		private void ScanInstalledInterops()
		{
			InfoPathApp.Enabled = false;
			FrontPageApp.Enabled = false;
			OneNoteApp.Enabled = false;
			MapPointApp.Enabled = true;
			// Office 2000 enables all three optional applications for every project type.
			if (installedMSOVersions.SelectedIndex == 0) // MsOffice2000
			{
				InfoPathApp.Enabled = true;
				FrontPageApp.Enabled = true;
				OneNoteApp.Enabled = true;
				if (this.projectType == OBDELIXNewProjectType.XLLAddin)
					ExcelApp.Checked = true;
				else if (this.projectType == OBDELIXNewProjectType.RTDServer)
					ExcelApp.Checked = true;
				else if (this.projectType == OBDELIXNewProjectType.SmartTags)
				{
					ExcelApp.Checked = true;
					WordApp.Checked = true;
				}
			}
			else if (installedMSOVersions.SelectedIndex == 1) // MsOfficeXP
			{
				if (this.projectType == OBDELIXNewProjectType.XLLAddin)
					ExcelApp.Checked = true;
				else if (this.projectType == OBDELIXNewProjectType.RTDServer)
					ExcelApp.Checked = true;
				else if (this.projectType == OBDELIXNewProjectType.SmartTags)
				{
					ExcelApp.Checked = true;
					WordApp.Checked = true;
				}
			}
			else
			{
				// Shifts the combo index down by one, so the case labels below are one less than
				// the combo position; for example, Office 2010 at position 4 gives case 3.
				int index = installedMSOVersions.SelectedIndex - 1;
				// Only COM add-ins get version-based enabling here; XLL add-ins just get Excel
				// checked, and other types keep the defaults set at the top.
				if (this.projectType == OBDELIXNewProjectType.COMAddin)
					switch (index)
					{
						case 0:
							FrontPageApp.Enabled = true;
							break;
						case 1: // MsOffice2003
							FrontPageApp.Enabled = true;
							break;
						case 2: // MsOffice2007
						case 3: // MsOffice2010
							InfoPathApp.Enabled = true;
							// The 2007 and 2010 cases share InfoPath, but OneNote is enabled only
							// for 2010.
							if (index == 3)
								OneNoteApp.Enabled = true;
							break;
						case 4: // MsOffice2013
							InfoPathApp.Enabled = true; OneNoteApp.Enabled = true;
							break;
						case 5: // MsOffice2016-2021
						case 6:
							OneNoteApp.Enabled = true;
							// For the last two versions MapPoint is disabled and InfoPath stays
							// off.
							MapPointApp.Enabled = false;
							break;
					}
				else if (this.projectType == OBDELIXNewProjectType.XLLAddin)
					ExcelApp.Checked = true;
			}
		}
	}
}
