/*
 * Keeps a list of Relationship objects that are both list items and editor controls. Selecting an
 * item docks that object in the panel below the list, and with no selection a blank Relationship
 * is shown instead. Add and remove change the list, and load, save and Build pass each item's work
 * on to it in list order under a Relationships element. IsDirty combines this control's flag with
 * each relationship's own flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using ObroVik.Installer.Prerequisites.Manifests;
using System.Collections.Generic;
using System.ComponentModel;
namespace ObroVik.Installer.Prerequisites
{
	internal class UIRelationships : UserControl
	{

		public UIRelationships ()
		{
			// Load is hooked here rather than in the designer code.
			Load += UIRelationships_Load;

			//This call is required by the Windows Form Designer
			m_Dirty = false;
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
            this.RelationshipList = new System.Windows.Forms.ListBox();
            this.AddBtn = new System.Windows.Forms.Button();
            this.RemoveBtn = new System.Windows.Forms.Button();
            this.RelationshipPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // RelationshipList
            // 
            this.RelationshipList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RelationshipList.FormattingEnabled = true;
            this.RelationshipList.HorizontalScrollbar = true;
            this.RelationshipList.IntegralHeight = false;
            this.RelationshipList.ItemHeight = 15;
            this.RelationshipList.Location = new System.Drawing.Point(0, 0);
            this.RelationshipList.Name = "RelationshipList";
            this.RelationshipList.Size = new System.Drawing.Size(324, 100);
            this.RelationshipList.TabIndex = 0;
            this.toolTip1.SetToolTip(this.RelationshipList, "The list of related products that either depend upon or are included in the curre" +
        "nt product.\r\n");
            this.RelationshipList.SelectedIndexChanged += new System.EventHandler(this.RelationshipList_SelectedIndexChanged);
            // 
            // AddBtn
            // 
            this.AddBtn.Location = new System.Drawing.Point(8, 0);
            this.AddBtn.Name = "AddBtn";
            this.AddBtn.Size = new System.Drawing.Size(87, 25);
            this.AddBtn.TabIndex = 1;
            this.AddBtn.Text = "&Add";
            this.toolTip1.SetToolTip(this.AddBtn, "Add a new relationship.");
            this.AddBtn.Click += new System.EventHandler(this.AddBtn_Click);
            // 
            // RemoveBtn
            // 
            this.RemoveBtn.Location = new System.Drawing.Point(8, 31);
            this.RemoveBtn.Name = "RemoveBtn";
            this.RemoveBtn.Size = new System.Drawing.Size(87, 25);
            this.RemoveBtn.TabIndex = 2;
            this.RemoveBtn.Text = "&Remove";
            this.toolTip1.SetToolTip(this.RemoveBtn, "Remove the relationship.");
            this.RemoveBtn.Click += new System.EventHandler(this.RemoveBtn_Click);
            // 
            // RelationshipPanel
            // 
            this.RelationshipPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.RelationshipPanel.Location = new System.Drawing.Point(0, 100);
            this.RelationshipPanel.Name = "RelationshipPanel";
            this.RelationshipPanel.Size = new System.Drawing.Size(324, 126);
            this.RelationshipPanel.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.AddBtn);
            this.panel1.Controls.Add(this.RemoveBtn);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(324, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(95, 226);
            this.panel1.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.RelationshipList);
            this.panel2.Controls.Add(this.RelationshipPanel);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(324, 226);
            this.panel2.TabIndex = 0;
            // 
            // toolTip1
            // 
            this.toolTip1.ShowAlways = true;
            // 
            // UIRelationships
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "UIRelationships";
            this.Size = new System.Drawing.Size(419, 226);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		private ListBox RelationshipList;
		private Button AddBtn;
		private Button RemoveBtn;
		private Panel RelationshipPanel;
		private bool m_Dirty;
		private Panel panel1;
		private Panel panel2;
		private ToolTip toolTip1;

		public const string SaveFileElementName = "Relationships";

		private void AddBtn_Click (object sender, System.EventArgs e)
		{
			// The new relationship is given the list box it will live in.
			Relationship relation = new Relationship (RelationshipList);
			AddToRelationshipList (relation);
			UpdateUIState ();
			m_Dirty = true;
		}
		
		/// <summary>
		/// Clearing and then setting the selection fires SelectedIndexChanged, which shows the new
		/// item's editor.
		/// </summary>
		private void AddToRelationshipList (Relationship relation)
		{
			RelationshipList.Items.Add (relation);
			RelationshipList.Focus ();
			RelationshipList.SelectedItems.Clear ();
			RelationshipList.SelectedItem = relation;
		}
		
		public void Build (ObroVik.Installer.Prerequisites.Manifests.Element nodeToAddTo, ObroVik.Installer.Prerequisites.Manifests.BootstrapperProduct rootProduct)
		{
			foreach (Relationship relation in RelationshipList.Items) {
				relation.Build (nodeToAddTo, rootProduct);
			}
		}
		
		/// <summary>
		/// Appends to any existing items rather than replacing them. Each loaded item is selected
		/// in turn, so the last one ends up shown.
		/// </summary>
		public void LoadFromFile (XmlElement nodeToLoadFrom)
		{
			XmlNodeList nodes = nodeToLoadFrom.SelectNodes ("Relationship");
			foreach (XmlElement node in nodes) {
				Relationship relation = new Relationship (RelationshipList);
				relation.LoadFromFile (node);
				AddToRelationshipList (relation);
			}
			m_Dirty = false;
		}
		
		private void RelationshipList_SelectedIndexChanged (object sender, System.EventArgs e)
		{
			if (RelationshipList.SelectedItems.Count > 0) {
				// Cast to Control, so every list item must be a control, as Relationship is.
				ShowControl ((Control)RelationshipList.SelectedItems [0]);
			} else {
				ShowControl (null);
			}
			UpdateUIState ();
		}
		
		/// <summary>
		/// Removes the selected items one by one until none stay selected. Afterwards it selects
		/// the first remaining item, or shows a blank editor if the list is empty.
		/// </summary>
		private void RemoveBtn_Click (object sender, System.EventArgs e)
		{
			while (RelationshipList.SelectedItems.Count > 0) {
				RelationshipList.Items.Remove (RelationshipList.SelectedItems [0]);
			}
			if (RelationshipList.Items.Count > 0) {
				RelationshipList.SelectedItem = RelationshipList.Items [0];
			} else {
				ShowControl (null);
			}
			UpdateUIState ();
			m_Dirty = true;
		}
		
		/// <summary>
		/// An empty list still writes an empty Relationships element.
		/// </summary>
		public void SaveToFile (XmlElement nodeToAddTo)
		{
			XmlElement xeRelationships;
			
			xeRelationships = nodeToAddTo.OwnerDocument.CreateElement (SaveFileElementName);
			foreach (Relationship relation in RelationshipList.Items) {
				relation.SaveToFile (xeRelationships);
			}
			nodeToAddTo.AppendChild (xeRelationships);
			m_Dirty = false;
		}
		
		/// <summary>
		/// Substituting a blank Relationship for null means the panel always holds an editor.
		/// Clearing the panel only detaches the previous editor, which is still referenced by its
		/// list item. Refresh redraws the list so edited display text shows up.
		/// </summary>
		private void ShowControl (Control ctrl)
		{
			if (ctrl == null) {
				ctrl = new Relationship (null);
			}
			RelationshipPanel.Controls.Clear ();
			RelationshipPanel.Controls.Add (ctrl);
			ctrl.Dock = DockStyle.Fill;
			RelationshipList.Refresh ();
		}
		
		private void UIRelationships_Load (object sender, System.EventArgs e)
		{
			// Items are listed by their DisplayText property.
			RelationshipList.DisplayMember = "DisplayText";
			if (RelationshipList.Items.Count == 0) {
				ShowControl (null);
			}
			UpdateUIState ();
		}
		
		private void UpdateUIState ()
		{
			RemoveBtn.Enabled = (RelationshipList.Items.Count >= 0 && RelationshipList.SelectedItem != null);
		}
		
		/// <summary>
		/// Returns true as soon as the control's own flag or any relationship's flag is set.
		/// </summary>
		public bool IsDirty {
			get {
				if ((m_Dirty)) {
					return true;
				}
				foreach (Relationship relation in RelationshipList.Items) {
					if (relation.IsDirty) {
						return true;
					}
				}
				return m_Dirty;
			}
		}
	}
}
