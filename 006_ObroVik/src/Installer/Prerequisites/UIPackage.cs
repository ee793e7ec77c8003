/*
 * Edits one bootstrapper package: its product name, its product code, and three child editors for
 * checks, relationships and schedules on tabs. LoadFromFile and SaveToFile map the two text boxes
 * to attributes of a UIPackage XML element and hand the named child elements to the child editors.
 * Build puts a new primary Product on the manifest and then lets each child editor add to it. This
 * control keeps its own dirty flag, which is set by text edits and cleared by load and save, and
 * IsDirty ORs it with the children's flags. The tree node it is given mirrors the product name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using ObroVik.Installer.Prerequisites.Manifests;
using System.ComponentModel;

namespace ObroVik.Installer.Prerequisites
{
	internal class UIPackage : UserControl
	{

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
            this.Label3 = new System.Windows.Forms.Label();
            this.ProductCode = new System.Windows.Forms.TextBox();
            this.TabControl1 = new System.Windows.Forms.TabControl();
            this.systemChecksPage = new System.Windows.Forms.TabPage();
            this.UiChecks1 = new ObroVik.Installer.Prerequisites.UIChecks();
            this.relatedPackagesPage = new System.Windows.Forms.TabPage();
            this.UiRelationships1 = new ObroVik.Installer.Prerequisites.UIRelationships();
            this.customSchedulesPage = new System.Windows.Forms.TabPage();
            this.UiSchedules1 = new ObroVik.Installer.Prerequisites.UISchedules();
            this.ProductName_ = new System.Windows.Forms.TextBox();
            this.Label4 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.TabControl1.SuspendLayout();
            this.systemChecksPage.SuspendLayout();
            this.relatedPackagesPage.SuspendLayout();
            this.customSchedulesPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // Label3
            // 
            this.Label3.AutoSize = true;
            this.Label3.Location = new System.Drawing.Point(11, 44);
            this.Label3.Name = "Label3";
            this.Label3.Size = new System.Drawing.Size(81, 15);
            this.Label3.TabIndex = 2;
            this.Label3.Text = "Product code:";
            // 
            // ProductCode
            // 
            this.ProductCode.Location = new System.Drawing.Point(106, 41);
            this.ProductCode.Name = "ProductCode";
            this.ProductCode.Size = new System.Drawing.Size(325, 23);
            this.ProductCode.TabIndex = 1;
            this.toolTip1.SetToolTip(this.ProductCode, "Required. This is the unique identifier used by the boostrapper system to identif" +
        "y packages.\r\nThe string should not include any spaces.\r\n");
            this.ProductCode.TextChanged += new System.EventHandler(this.ProductCode_TextChanged);
            // 
            // TabControl1
            // 
            this.TabControl1.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.TabControl1.Controls.Add(this.systemChecksPage);
            this.TabControl1.Controls.Add(this.relatedPackagesPage);
            this.TabControl1.Controls.Add(this.customSchedulesPage);
            this.TabControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.TabControl1.Location = new System.Drawing.Point(8, 88);
            this.TabControl1.Name = "TabControl1";
            this.TabControl1.SelectedIndex = 0;
            this.TabControl1.ShowToolTips = true;
            this.TabControl1.Size = new System.Drawing.Size(430, 302);
            this.TabControl1.TabIndex = 2;
            // 
            // systemChecksPage
            // 
            this.systemChecksPage.Controls.Add(this.UiChecks1);
            this.systemChecksPage.Location = new System.Drawing.Point(4, 27);
            this.systemChecksPage.Name = "systemChecksPage";
            this.systemChecksPage.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.systemChecksPage.Size = new System.Drawing.Size(422, 271);
            this.systemChecksPage.TabIndex = 1;
            this.systemChecksPage.Text = "System Checks";
            this.systemChecksPage.UseVisualStyleBackColor = true;
            // 
            // UiChecks1
            // 
            this.UiChecks1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UiChecks1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UiChecks1.Location = new System.Drawing.Point(3, 3);
            this.UiChecks1.Name = "UiChecks1";
            this.UiChecks1.Size = new System.Drawing.Size(416, 268);
            this.UiChecks1.TabIndex = 4;
            // 
            // relatedPackagesPage
            // 
            this.relatedPackagesPage.Controls.Add(this.UiRelationships1);
            this.relatedPackagesPage.Location = new System.Drawing.Point(4, 27);
            this.relatedPackagesPage.Name = "relatedPackagesPage";
            this.relatedPackagesPage.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.relatedPackagesPage.Size = new System.Drawing.Size(422, 271);
            this.relatedPackagesPage.TabIndex = 0;
            this.relatedPackagesPage.Text = "Related Packages";
            this.relatedPackagesPage.UseVisualStyleBackColor = true;
            // 
            // UiRelationships1
            // 
            this.UiRelationships1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UiRelationships1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UiRelationships1.Location = new System.Drawing.Point(3, 3);
            this.UiRelationships1.Name = "UiRelationships1";
            this.UiRelationships1.Size = new System.Drawing.Size(416, 268);
            this.UiRelationships1.TabIndex = 0;
            // 
            // customSchedulesPage
            // 
            this.customSchedulesPage.Controls.Add(this.UiSchedules1);
            this.customSchedulesPage.Location = new System.Drawing.Point(4, 27);
            this.customSchedulesPage.Name = "customSchedulesPage";
            this.customSchedulesPage.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.customSchedulesPage.Size = new System.Drawing.Size(422, 271);
            this.customSchedulesPage.TabIndex = 2;
            this.customSchedulesPage.Text = "Custom Schedules";
            this.customSchedulesPage.UseVisualStyleBackColor = true;
            // 
            // UiSchedules1
            // 
            this.UiSchedules1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UiSchedules1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UiSchedules1.Location = new System.Drawing.Point(3, 3);
            this.UiSchedules1.Name = "UiSchedules1";
            this.UiSchedules1.Size = new System.Drawing.Size(416, 268);
            this.UiSchedules1.TabIndex = 0;
            // 
            // ProductName_
            // 
            this.ProductName_.Location = new System.Drawing.Point(106, 12);
            this.ProductName_.Name = "ProductName_";
            this.ProductName_.Size = new System.Drawing.Size(325, 23);
            this.ProductName_.TabIndex = 0;
            this.toolTip1.SetToolTip(this.ProductName_, "Required. The product name that is used to create a subfolder under the Visual St" +
        "udio Packages directory.\r\n");
            this.ProductName_.TextChanged += new System.EventHandler(this.ProductName_TextChanged);
            this.ProductName_.Leave += new System.EventHandler(this.ProductName_Leave);
            // 
            // Label4
            // 
            this.Label4.AutoSize = true;
            this.Label4.Location = new System.Drawing.Point(11, 15);
            this.Label4.Name = "Label4";
            this.Label4.Size = new System.Drawing.Size(85, 15);
            this.Label4.TabIndex = 12;
            this.Label4.Text = "Product name:";
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.InitialDelay = 500;
            this.toolTip1.ReshowDelay = 100;
            this.toolTip1.ShowAlways = true;
            // 
            // UIPackage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.ProductName_);
            this.Controls.Add(this.Label4);
            this.Controls.Add(this.TabControl1);
            this.Controls.Add(this.ProductCode);
            this.Controls.Add(this.Label3);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "UIPackage";
            this.Padding = new System.Windows.Forms.Padding(8, 0, 4, 0);
            this.Size = new System.Drawing.Size(442, 390);
            this.Load += new System.EventHandler(this.UIPackage_Load);
            this.TabControl1.ResumeLayout(false);
            this.systemChecksPage.ResumeLayout(false);
            this.relatedPackagesPage.ResumeLayout(false);
            this.customSchedulesPage.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private TabPage customSchedulesPage;
        private Label Label3;
        private Label Label4;
		private TextBox ProductCode;
		private TextBox ProductName_;
		private TabPage relatedPackagesPage;
		private TabPage systemChecksPage;
		private TabControl TabControl1;
		public UIChecks UiChecks1;
		private UIRelationships UiRelationships1;
		public UISchedules UiSchedules1;
		/// <summary>
		/// Build refuses to run while the product code is exactly this text. The check is
		/// case-sensitive and untrimmed, so " Default.Product.v1" passes.
		/// </summary>
		private const string DefaultProductCode = "Default.Product.v1";
		private const string DisplayNameAttribute = "DisplayName";
		private bool m_Dirty;
		private const string ProductCodeAttribute = "ProductCode";
		private const string RebootAttribute = "RebootAction";
		public const string SaveFileElementName = "UIPackage";
		/// <summary>
		/// May be null; every update of the node's text is skipped then.
		/// </summary>
		private TreeNode myTreeNode;
		private ToolTip toolTip1;
		private PrerequisitesForm ownerForm;
		
		/// <summary>
		/// The fields are set before InitializeComponent, so the event handlers wired there can
		/// already use the tree node.
		/// </summary>
		public UIPackage (TreeNode parentNode, PrerequisitesForm ownerForm)
		{
			myTreeNode = parentNode;
            this.ownerForm = ownerForm;

			m_Dirty = false;
			InitializeComponent ();
		}

        public PrerequisitesForm OwnerForm => ownerForm;

        /// <summary>
        /// Trimmed, whereas Build and SaveToFile use the raw Text.
        /// </summary>
        public string PCode {
			get { return ProductCode.Text.Trim (); }
		}
		
		public string PName {
			get { return ProductName_.Text.Trim (); }
		}
		
		/// <summary>
		/// The primary product must exist before the three child Build calls, because each one
		/// receives it. If the code is still the default, the throw happens before the manifest is
		/// touched.
		/// </summary>
		public void Build (BootstrapperProduct manifestObject, TreeNode packageNode)
		{
			if (ProductCode.Text == DefaultProductCode) {
				throw new Exception ("Default Product Code must be changed from the default.");
			}
			manifestObject.primaryProduct = new Product (ProductCode.Text);
			
			UiChecks1.Build (manifestObject.primaryProduct, manifestObject);
			UiRelationships1.Build (manifestObject.primaryProduct, manifestObject);
			UiSchedules1.Build (manifestObject.primaryProduct, manifestObject);

		}
		
		/// <summary>
		/// A missing attribute or element leaves the current value in place. Setting Text fires the
		/// TextChanged handlers, which set m_Dirty, so the flag is cleared again at the end.
		/// </summary>
		public void LoadFromFile (XmlElement nodeToLoadFrom)
		{
			XmlAttribute xa;
			
			xa = nodeToLoadFrom.Attributes ["ProductName"];
			if ((xa != null)) {
				ProductName_.Text = xa.Value;
				// Unlike ProductName_TextChanged, an empty name here leaves the node's existing
				// label alone.
				if ((myTreeNode != null) && (!string.IsNullOrEmpty (xa.Value))) {
					myTreeNode.Text = xa.Value;
				}
			}
			
			xa = nodeToLoadFrom.Attributes [ProductCodeAttribute];
			if ((xa != null)) {
				ProductCode.Text = xa.Value;
			}
			
			XmlElement xe;
			
			// The relative path matches the first child element with this name.
			xe = (XmlElement)nodeToLoadFrom.SelectSingleNode ("UIChecks");
			if ((xe != null)) {
				UiChecks1.LoadFromFile (xe);
			}
			

			xe = (XmlElement)nodeToLoadFrom.SelectSingleNode ("Relationships");
			if ((xe != null)) {
				UiRelationships1.LoadFromFile (xe);
			}

			xe = (XmlElement)nodeToLoadFrom.SelectSingleNode ("CustomSchedules");
			if ((xe != null)) {
				UiSchedules1.LoadFromFile (xe);
			}
			
			m_Dirty = false;
		}
		
		private void ProductCode_TextChanged (object sender, System.EventArgs e)
		{
			m_Dirty = true;
		}
		
		/// <summary>
		/// Runs only when focus leaves the name box while the code box is completely empty. For
		/// example, "My Product" becomes "My.Product". A code of spaces only counts as not empty.
		/// </summary>
		private void ProductName_Leave (object sender, System.EventArgs e)
		{
			if (string.IsNullOrEmpty (ProductCode.Text)) {
				ProductCode.Text = ProductName_.Text.Replace (" ", ".");
			}
		}
		
		/// <summary>
		/// The node shows the raw text, even when that text is empty.
		/// </summary>
		private void ProductName_TextChanged (object sender, System.EventArgs e)
		{
			m_Dirty = true;
			if ((myTreeNode != null)) {
				myTreeNode.Text = ProductName_.Text;
			}
		}
		
		/// <summary>
		/// The child editors append their elements under the new root before the root is attached.
		/// Each call appends another UIPackage element to nodeToAddTo.
		/// </summary>
		public void SaveToFile (XmlElement nodeToAddTo)
		{
			XmlElement xeRoot;
			XmlAttribute xa;
			
			xeRoot = nodeToAddTo.OwnerDocument.CreateElement (SaveFileElementName);
			
			xa = nodeToAddTo.OwnerDocument.CreateAttribute ("ProductName");
			xa.Value = ProductName_.Text;
			xeRoot.Attributes.Append (xa);
			
			xa = nodeToAddTo.OwnerDocument.CreateAttribute (ProductCodeAttribute);
			xa.Value = ProductCode.Text;
			xeRoot.Attributes.Append (xa);
			
			UiChecks1.SaveToFile (xeRoot);
			UiRelationships1.SaveToFile (xeRoot);
			UiSchedules1.SaveToFile (xeRoot);

			nodeToAddTo.AppendChild (xeRoot);
			
			m_Dirty = false;
		}


		/// <summary>
		/// True if this control or any of the three child editors reports unsaved changes.
		/// </summary>
		public bool IsDirty {
			get {
				return ((m_Dirty || UiRelationships1.IsDirty || UiSchedules1.IsDirty || UiChecks1.IsDirty || m_Dirty));
			}
		}

		private void UIPackage_Load(object sender, EventArgs e) {
            relatedPackagesPage.ToolTipText =
                "Other Products (Installers) that this one depends on, or includes."
                ;
            systemChecksPage.ToolTipText =
                "Various checks that can be used to determine if a file should be run.\n" +
                "The result of the check is put into a Property which is used by an Install Condition."
                ;
            customSchedulesPage.ToolTipText =
                "Schedules can be used to control when in the install process certain actions are executed.\n" +
                "Currently only used for Install Conditions."
                ;
        }
	}
}
