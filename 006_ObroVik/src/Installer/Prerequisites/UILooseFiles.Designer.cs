using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Installer.Prerequisites
{
    partial class UILooseFiles : UserControl
    {
		private System.ComponentModel.IContainer components = new System.ComponentModel.Container();
		private CheckBox CheckBox1;
		private Button RemoveButton;
		private OpenFileDialog OpenFileDialog1;
		private Button AddButton;
		private Panel panel1;
		private ToolTip toolTip1;
		private DataGridView GridView1;
		private ContextMenuStrip ContextMenuStrip1;
		private ToolStripMenuItem DeleteToolStripMenuItem;
		private Button RefreshButton;
		private DataGridViewTextBoxColumn File;
		private DataGridViewTextBoxColumn HomeSiteUrl;
		private DataGridViewTextBoxColumn PublicKey;
		private DataGridViewTextBoxColumn Hash;
		private DataGridViewCheckBoxColumn UpdateOnBuild;
    
        protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
        private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.RemoveButton = new System.Windows.Forms.Button();
            this.AddButton = new System.Windows.Forms.Button();
            this.OpenFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.CheckBox1 = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.RefreshButton = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.GridView1 = new System.Windows.Forms.DataGridView();
            this.File = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.HomeSiteUrl = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PublicKey = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Hash = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.UpdateOnBuild = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ContextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.DeleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GridView1)).BeginInit();
            this.ContextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // RemoveButton
            // 
            this.RemoveButton.Location = new System.Drawing.Point(331, 6);
            this.RemoveButton.Name = "RemoveButton";
            this.RemoveButton.Size = new System.Drawing.Size(87, 25);
            this.RemoveButton.TabIndex = 4;
            this.RemoveButton.Text = "Remove";
            this.toolTip1.SetToolTip(this.RemoveButton, "Remove the selected file.");
            this.RemoveButton.Click += new System.EventHandler(this.RemoveButton_Click);
            // 
            // AddButton
            // 
            this.AddButton.Location = new System.Drawing.Point(145, 6);
            this.AddButton.Name = "AddButton";
            this.AddButton.Size = new System.Drawing.Size(87, 25);
            this.AddButton.TabIndex = 2;
            this.AddButton.Text = "Add";
            this.toolTip1.SetToolTip(this.AddButton, "Add a new file.");
            this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // CheckBox1
            // 
            this.CheckBox1.Location = new System.Drawing.Point(3, 9);
            this.CheckBox1.Name = "CheckBox1";
            this.CheckBox1.Size = new System.Drawing.Size(56, 19);
            this.CheckBox1.TabIndex = 1;
            this.CheckBox1.Text = "Copy All Files If Not Homesite\r\n";
            this.CheckBox1.UseVisualStyleBackColor = true;
            this.CheckBox1.Visible = false;
            this.CheckBox1.CheckedChanged += new System.EventHandler(this.CheckBox1_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.RefreshButton);
            this.panel1.Controls.Add(this.AddButton);
            this.panel1.Controls.Add(this.CheckBox1);
            this.panel1.Controls.Add(this.RemoveButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 195);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(421, 36);
            this.panel1.TabIndex = 4;
            // 
            // RefreshButton
            // 
            this.RefreshButton.Location = new System.Drawing.Point(238, 6);
            this.RefreshButton.Name = "RefreshButton";
            this.RefreshButton.Size = new System.Drawing.Size(87, 25);
            this.RefreshButton.TabIndex = 3;
            this.RefreshButton.Text = "Refresh";
            this.toolTip1.SetToolTip(this.RefreshButton, "Refresh public key and hash of the selected file.");
            this.RefreshButton.Click += new System.EventHandler(this.RefreshButton_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.ShowAlways = true;
            // 
            // GridView1
            // 
            this.GridView1.AllowUserToDeleteRows = false;
            this.GridView1.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.GridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.GridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.File,
            this.HomeSiteUrl,
            this.PublicKey,
            this.Hash,
            this.UpdateOnBuild});
            this.GridView1.ContextMenuStrip = this.ContextMenuStrip1;
            this.GridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GridView1.Location = new System.Drawing.Point(0, 0);
            this.GridView1.MultiSelect = false;
            this.GridView1.Name = "GridView1";
            this.GridView1.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            this.GridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.GridView1.Size = new System.Drawing.Size(421, 195);
            this.GridView1.TabIndex = 5;
            this.toolTip1.SetToolTip(this.GridView1, "The list of additional files.");
            this.GridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.GridView1_CellContentClick);
            this.GridView1.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.GridView1_CellValueChanged);
            this.GridView1.SelectionChanged += new System.EventHandler(this.GridView1_SelectionChanged);
            this.GridView1.UserAddedRow += new System.Windows.Forms.DataGridViewRowEventHandler(this.GridView1_UserAddedRow);
            this.GridView1.UserDeletedRow += new System.Windows.Forms.DataGridViewRowEventHandler(this.GridView1_UserDeletedRow);
            // 
            // File
            // 
            this.File.HeaderText = "File";
            this.File.MinimumWidth = 100;
            this.File.Name = "File";
            this.File.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // HomeSiteUrl
            // 
            this.HomeSiteUrl.HeaderText = "Home site url";
            this.HomeSiteUrl.MinimumWidth = 120;
            this.HomeSiteUrl.Name = "HomeSiteUrl";
            this.HomeSiteUrl.Width = 120;
            // 
            // PublicKey
            // 
            this.PublicKey.HeaderText = "Public key";
            this.PublicKey.MinimumWidth = 100;
            this.PublicKey.Name = "PublicKey";
            // 
            // Hash
            // 
            this.Hash.HeaderText = "Hash";
            this.Hash.MinimumWidth = 100;
            this.Hash.Name = "Hash";
            // 
            // UpdateOnBuild
            // 
            this.UpdateOnBuild.HeaderText = "Update on build";
            this.UpdateOnBuild.Name = "UpdateOnBuild";
            // 
            // ContextMenuStrip1
            // 
            this.ContextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.DeleteToolStripMenuItem});
            this.ContextMenuStrip1.Name = "ContextMenuStrip1";
            this.ContextMenuStrip1.Size = new System.Drawing.Size(159, 26);
            // 
            // DeleteToolStripMenuItem
            // 
            this.DeleteToolStripMenuItem.Name = "DeleteToolStripMenuItem";
            this.DeleteToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Delete | System.Windows.Forms.Keys.Control) 
            | System.Windows.Forms.Keys.Back)));
            this.DeleteToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
            this.DeleteToolStripMenuItem.Text = "Delete";
            this.DeleteToolStripMenuItem.Click += new System.EventHandler(this.DeleteToolStripMenuItem_Click);
            // 
            // UILooseFiles
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.GridView1);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "UILooseFiles";
            this.Size = new System.Drawing.Size(421, 231);
            this.Load += new System.EventHandler(this.UILooseFiles_Load);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.GridView1)).EndInit();
            this.ContextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		
		private static List<WeakReference> __ENCList = new List<WeakReference>();
	}
}
