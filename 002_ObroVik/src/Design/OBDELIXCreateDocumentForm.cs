/*
 * A modal dialog that creates a new Excel workbook or Word document or template on disk, tagged
 * with one custom string property. The caller sets ModuleType to "Excel" or "Word" and assigns
 * Designer; DialogText, SwitchText and the text values can also be set before showing the form.
 * The path box, the Document/Template switch and the browse button keep the file extension matched
 * to the chosen type. OK is enabled only while all three text boxes hold non-blank text. On OK the
 * form drives Office through late-bound COM calls and then releases the COM objects it holds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;
using ObroVik.MSO;
using ObroVik.Projects.Common;

namespace ObroVik.Design
{
	/// <summary>
	/// Summary description for OBDELIXCreateDocumentForm.
	/// </summary>
	internal class OBDELIXCreateDocumentForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton rbtnDocument;
		private System.Windows.Forms.RadioButton rbtnTemplate;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox tbFullName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbPropertyName;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox tbPropertyValue;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Office property-type codes; only the string code is passed, as the Type argument of
		/// CustomDocumentProperties.Add in both the Excel and Word paths.
		/// </summary>
		private enum DocProperties
		{
			offPropertyTypeBoolean = 0x2, 
			offPropertyTypeDate = 0x3,
			offPropertyTypeFloat = 0x5,
			offPropertyTypeNumber = 0x1,
			offPropertyTypeString = 0x4
		}

		/// <summary>
		/// Excel file-format codes for Workbook.SaveAs; only xlWorkbookNormal (Document) and
		/// xlTemplate (Template) are used. xlExcel5 and xlExcel7 share the value 39, which C#
		/// allows.
		/// </summary>
		private enum ExcelFileFormat
		{
			xlAddIn = 18, // 0x00000012
			xlCSV = 6, // 0x00000006
			xlCSVMac = 22, // 0x00000016
			xlCSVMSDOS = 24, // 0x00000018
			xlCSVWindows = 23, // 0x00000017
			xlCurrentPlatformText = -4158, // 0xFFFFEFC2
			xlDBF2 = 7, // 0x00000007
			xlDBF3 = 8, // 0x00000008
			xlDBF4 = 11, // 0x0000000B
			xlDIF = 9, // 0x00000009
			xlExcel2 = 16, // 0x00000010
			xlExcel2FarEast = 27, // 0x0000001B
			xlExcel3 = 29, // 0x0000001D
			xlExcel4 = 33, // 0x00000021
			xlExcel4Workbook = 35, // 0x00000023
			xlExcel5 = 39, // 0x00000027
			xlExcel7 = 39, // 0x00000027
			xlExcel9795 = 43, // 0x0000002B
			xlHtml = 44, // 0x0000002C
			xlIntlAddIn = 26, // 0x0000001A
			xlIntlMacro = 25, // 0x00000019
			xlSYLK = 2, // 0x00000002
			xlTemplate = 17, // 0x00000011
			xlTextMac = 19, // 0x00000013
			xlTextMSDOS = 21, // 0x00000015
			xlTextPrinter = 36, // 0x00000024
			xlTextWindows = 20, // 0x00000014
			xlUnicodeText = 42, // 0x0000002A
			xlWJ2WD1 = 14, // 0x0000000E
			xlWJ3 = 40, // 0x00000028
			xlWJ3FJ3 = 41, // 0x00000029
			xlWK1 = 5, // 0x00000005
			xlWK1ALL = 31, // 0x0000001F
			xlWK1FMT = 30, // 0x0000001E
			xlWK3 = 15, // 0x0000000F
			xlWK3FM3 = 32, // 0x00000020
			xlWK4 = 38, // 0x00000026
			xlWKS = 4, // 0x00000004
			xlWorkbookNormal = -4143, // 0xFFFFEFC1
			xlWorks2FarEast = 28, // 0x0000001C
			xlWQ1 = 34 // 0x00000022
		}

		/// <summary>
		/// Word save-format codes for Document.SaveAs; only wdFormatDocument and wdFormatTemplate
		/// are used. wdFormatEncodedText and wdFormatUnicodeText share the value 7.
		/// </summary>
		private enum WordSaveFormat
		{
			wdFormatDocument = 0,
			wdFormatDOSText = 4,
			wdFormatDOSTextLineBreaks = 5,
			wdFormatEncodedText = 7,
			wdFormatHTML = 8,
			wdFormatRTF = 6,
			wdFormatTemplate = 1,
			wdFormatText = 2,
			wdFormatTextLineBreaks = 3,
			wdFormatUnicodeText = 7
		}

		public OBDELIXCreateDocumentForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			// base.Dispose runs whether or not disposing is true; only the designer container is
			// released on the managed path.
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.rbtnTemplate = new System.Windows.Forms.RadioButton();
			this.rbtnDocument = new System.Windows.Forms.RadioButton();
			this.tbFullName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.tbPropertyName = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tbPropertyValue = new System.Windows.Forms.TextBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Enabled = false;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(120, 272);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(200, 272);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.rbtnTemplate);
			this.groupBox1.Controls.Add(this.rbtnDocument);
			this.groupBox1.Location = new System.Drawing.Point(16, 16);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(264, 64);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Document Type";
			// 
			// rbtnTemplate
			// 
			this.rbtnTemplate.Location = new System.Drawing.Point(136, 24);
			this.rbtnTemplate.Name = "rbtnTemplate";
			this.rbtnTemplate.TabIndex = 1;
			this.rbtnTemplate.Text = "Template";
			this.rbtnTemplate.CheckedChanged += new System.EventHandler(this.rbtnTemplate_CheckedChanged);
			// 
			// rbtnDocument
			// 
			this.rbtnDocument.Checked = true;
			this.rbtnDocument.Location = new System.Drawing.Point(16, 24);
			this.rbtnDocument.Name = "rbtnDocument";
			this.rbtnDocument.TabIndex = 0;
			this.rbtnDocument.TabStop = true;
			this.rbtnDocument.Text = "Document";
			this.rbtnDocument.CheckedChanged += new System.EventHandler(this.rbtnDocument_CheckedChanged);
			// 
			// tbFullName
			// 
			this.tbFullName.Location = new System.Drawing.Point(16, 112);
			this.tbFullName.Name = "tbFullName";
			this.tbFullName.Size = new System.Drawing.Size(232, 20);
			this.tbFullName.TabIndex = 0;
			this.tbFullName.Text = "";
			this.tbFullName.TextChanged += new System.EventHandler(this.tbFullName_TextChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 96);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "Location";
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(248, 111);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(24, 23);
			this.btnBrowse.TabIndex = 1;
			this.btnBrowse.Text = "...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panel1.Location = new System.Drawing.Point(9, 256);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(272, 1);
			this.panel1.TabIndex = 6;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 144);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 16);
			this.label2.TabIndex = 7;
			this.label2.Text = "Property Name";
			// 
			// tbPropertyName
			// 
			this.tbPropertyName.Location = new System.Drawing.Point(16, 160);
			this.tbPropertyName.Name = "tbPropertyName";
			this.tbPropertyName.Size = new System.Drawing.Size(176, 20);
			this.tbPropertyName.TabIndex = 2;
			this.tbPropertyName.Text = "";
			this.tbPropertyName.TextChanged += new System.EventHandler(this.tbPropertyName_TextChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 192);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(100, 16);
			this.label3.TabIndex = 9;
			this.label3.Text = "Property Value";
			// 
			// tbPropertyValue
			// 
			this.tbPropertyValue.Location = new System.Drawing.Point(16, 208);
			this.tbPropertyValue.Name = "tbPropertyValue";
			this.tbPropertyValue.Size = new System.Drawing.Size(232, 20);
			this.tbPropertyValue.TabIndex = 3;
			this.tbPropertyValue.Text = "";
			this.tbPropertyValue.TextChanged += new System.EventHandler(this.tbPropertyValue_TextChanged);
			// 
			// OBDELIXCreateDocumentForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(292, 312);
			this.Controls.Add(this.tbPropertyValue);
			this.Controls.Add(this.tbPropertyName);
			this.Controls.Add(this.tbFullName);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "OBDELIXCreateDocumentForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Create a new document";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Picks the Office branch everywhere in the form; only the exact, case-sensitive strings
		/// "Excel" and "Word" match. Any other value leaves the browse filter empty, skips
		/// extension swaps, and lets OK close the dialog without creating a file.
		/// </summary>
		private string moduleType;
		public string ModuleType
		{
			get{return moduleType;}
			set{moduleType = value;}
		}

		/// <summary>
		/// Relabels only the Document radio button; the Template label stays "Template".
		/// </summary>
		public string SwitchText
		{
			get{return this.rbtnDocument.Text;}
			set{this.rbtnDocument.Text = value;}
		}

		/// <summary>
		/// Used as the title of the browse SaveFileDialog.
		/// </summary>
		private string dialogText;
		public string DialogText
		{
			get{return this.dialogText;}
			set{this.dialogText = value;}
		}

		/// <summary>
		/// Getters trim and setters store text as given, so a value set with surrounding spaces
		/// reads back trimmed; OK uses the trimmed text as the target path.
		/// </summary>
		public string FullName
		{
			get{return this.tbFullName.Text.Trim();}
			set{this.tbFullName.Text = value;}
		}

		/// <summary>
		/// Becomes the name of the custom document property added to the new file.
		/// </summary>
		public string PropertyName
		{
			get{return this.tbPropertyName.Text.Trim();}
			set{this.tbPropertyName.Text = value;}
		}

		/// <summary>
		/// Stored as that property's string value.
		/// </summary>
		public string PropertyValue
		{
			get{return this.tbPropertyValue.Text.Trim();}
			set{this.tbPropertyValue.Text = value;}
		}

		/// <summary>
		/// Must be assigned before OK is clicked: btnOK_Click calls FindDocument to refuse a file
		/// already open in Office, and ExcludeDocument before overwriting an existing file.
		/// </summary>
		private IMSFormsDesigner designer;
		public IMSFormsDesigner Designer
		{
			get{return this.designer;}
			set{this.designer = value;}
		}

		/// <summary>
		/// Lets the user pick a target path, then forces the extension that matches ModuleType and
		/// the switch, e.g. picking C:\Docs\report.txt with Word and Template yields
		/// C:\Docs\report.dot. Cancelling leaves the text box unchanged.
		/// </summary>
		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			
			try
			{
				#region Initialize the SaveFileDialog
				// No extension is appended, no existence check is made and no overwrite prompt is
				// shown here; the extension is forced after the dialog closes, and overwriting is
				// confirmed in btnOK_Click.
				saveFileDialog.AddExtension = false;
				saveFileDialog.CheckFileExists = false;
				saveFileDialog.CheckPathExists = false;
				saveFileDialog.OverwritePrompt = false;
				saveFileDialog.DereferenceLinks = false;

				if(this.rbtnDocument.Checked)
				{
					if(this.ModuleType == "Excel")
					{
						saveFileDialog.DefaultExt = "xls";
						saveFileDialog.Filter = "Microsoft Excel Workbooks (*.xls)|*.xls";
					}
					else
						if(this.ModuleType == "Word")
					{
						saveFileDialog.DefaultExt = "doc";
						saveFileDialog.Filter = "Microsoft Word Documents (*.doc)|*.doc";
					}
				}
				else
				{
					if(this.ModuleType == "Excel")
					{
						saveFileDialog.DefaultExt = "xlt";
						saveFileDialog.Filter = "Microsoft Excel Templates (*.xlt)|*.xlt";
					}
					else
						if(this.ModuleType == "Word")
					{
						saveFileDialog.DefaultExt = "dot";
						saveFileDialog.Filter = "Microsoft Word Templates (*.dot)|*.dot";
					}
				}
				saveFileDialog.FilterIndex = 0;
				saveFileDialog.RestoreDirectory = true;
				saveFileDialog.Title = this.dialogText;
				// Seeds the dialog from the current path, e.g. C:\Docs\a.doc opens in C:\Docs with
				// a.doc as the file name.
				if(this.tbFullName.Text.Trim() != string.Empty)
				{
					saveFileDialog.InitialDirectory = Path.GetDirectoryName(this.tbFullName.Text.Trim());
					saveFileDialog.FileName = Path.GetFileName(this.tbFullName.Text.Trim());
				}
				#endregion

				if(saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					// Only the folder and base name are kept, so any extension the user typed is
					// dropped before the matching one is added.
					string path = Path.GetDirectoryName(saveFileDialog.FileName);
					string fname = Path.GetFileNameWithoutExtension(saveFileDialog.FileName);

					if(this.rbtnDocument.Checked)
					{
						if(this.ModuleType == "Excel")
						{
							this.tbFullName.Text = Path.Combine(path, fname + ".xls");
						}
						else
							if(this.ModuleType == "Word")
						{
							this.tbFullName.Text = Path.Combine(path, fname + ".doc");
						}
					}
					else
					{
						if(this.ModuleType == "Excel")
						{
							this.tbFullName.Text = Path.Combine(path, fname + ".xlt");
						}
						else
							if(this.ModuleType == "Word")
						{
							this.tbFullName.Text = Path.Combine(path, fname + ".dot");
						}
					}
				}
			}
			finally
			{
				// The dialog is disposed even if ShowDialog or path parsing throws.
				saveFileDialog.Dispose();
			}
		}

		/// <summary>
		/// Both radio buttons raise CheckedChanged on each switch, one losing its check and one
		/// gaining it; each handler acts only when its own button is now checked.
		/// </summary>
		private void rbtnDocument_CheckedChanged(object sender, System.EventArgs e)
		{
			if(this.rbtnDocument.Checked)
			{
				if(this.tbFullName.Text != string.Empty)
				{
					// Malformed path text makes Path throw ArgumentException or its
					// ArgumentNullException subclass; such text is left as it is.
					try
					{
					string path = Path.GetDirectoryName(this.tbFullName.Text);
					string fname = Path.GetFileNameWithoutExtension(this.tbFullName.Text);

					if(this.ModuleType == "Excel")
					{
						// Swaps the extension in place, e.g. C:\Docs\Book.xlt becomes
						// C:\Docs\Book.xls; setting Text raises TextChanged, which re-runs
						// CheckOKButton.
						this.tbFullName.Text = Path.Combine(path, fname + ".xls");
					}
					else
						if(this.ModuleType == "Word")
					{
						this.tbFullName.Text = Path.Combine(path, fname + ".doc");
					}
					}
					catch(ArgumentException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Mirror of the Document handler: any extension becomes .xlt for Excel or .dot for Word.
		/// </summary>
		private void rbtnTemplate_CheckedChanged(object sender, System.EventArgs e)
		{
			if(this.rbtnTemplate.Checked)
			{
				if(this.tbFullName.Text != string.Empty)
				{
					try
					{
					string path = Path.GetDirectoryName(this.tbFullName.Text);
					string fname = Path.GetFileNameWithoutExtension(this.tbFullName.Text);

					if(this.ModuleType == "Excel")
					{
						this.tbFullName.Text = Path.Combine(path, fname + ".xlt");
					}
					else
						if(this.ModuleType == "Word")
					{
						this.tbFullName.Text = Path.Combine(path, fname + ".dot");
					}
					}
					catch(ArgumentException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Whitespace-only text counts as empty. Each TextChanged handler calls this, and OK starts
		/// disabled, so it stays off until all three boxes are filled.
		/// </summary>
		private void CheckOKButton()
		{
			if((this.tbFullName.Text.Trim() != string.Empty) && (this.tbPropertyName.Text.Trim() != string.Empty) &&
				(this.tbPropertyValue.Text.Trim() != string.Empty))
				this.btnOK.Enabled = true;
			else
				this.btnOK.Enabled = false;
		}

		private void tbFullName_TextChanged(object sender, System.EventArgs e)
		{
			CheckOKButton();
		}

		private void tbPropertyName_TextChanged(object sender, System.EventArgs e)
		{
			CheckOKButton();
		}

		private void tbPropertyValue_TextChanged(object sender, System.EventArgs e)
		{
			CheckOKButton();
		}

		/// <summary>
		/// Creates the file chosen in the dialog, tags it with one custom string property, and
		/// saves it in the format the Document/Template switch selects. Every failure ends in a
		/// message box rather than an exception; when Office fails to create or save the file,
		/// the dialog also stays open.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				string pathName = this.tbFullName.Text.Trim();
				// A bare name has an empty directory part, e.g. "Book.xls" gives "", which
				// Directory.Exists rejects, so a full path is needed. This throw reaches the outer
				// catch, which shows the message but leaves DialogResult as the OK button set it.
				if(!Directory.Exists(Path.GetDirectoryName(pathName)))
				{
					throw new ApplicationException("The '" + Path.GetDirectoryName(pathName) + "' directory doesn't exist.");
				}

				if(File.Exists(pathName))
				{
					if(MessageBox.Show("The '" + pathName + "' file already exists." + 
						"\r\nWould you like to rewrite it?", 
						"Fabrikam Tools .NET", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						try
						{
							// The file is dropped from the designer first, then deleted; a failure
							// in either step is ignored and creation continues.
							this.Designer.ExcludeDocument(pathName);
							File.Delete(pathName);
						}
						catch{}
					}
					else
					{
						// DialogResult.None cancels the close that the OK button's DialogResult
						// would cause, keeping the form open for another path.
						this.DialogResult = DialogResult.None;
						return;
					}
				}

				// Stays true only when this form starts its own Office instance; the finally
				// blocks then quit it, while an instance already running is released but left
				// open.
				bool activeInstance = true;

				if(ModuleType == "Excel")
				{
					object xlApp = null;
					object xlPropertyValue = null;
					object xlWorkbooks = null;
					object xlCustomProperties = null;
					object xlPropertyName = null;

					// The ProgID comes from a shared table indexed by the Excel application's
					// position.
					string excelProgId = OBDELIXConstants.obdelixOfficeProgIDs[Utilities.IndexOfApp(OBDELIXWizardData.DestinationApp.atExcel)];

					try
					{
						try
						{
							// Attaches to a running Excel if one is registered; when none is,
							// GetActiveObject throws and the empty catch falls through to starting
							// a new instance.
							xlApp = Marshal.GetActiveObject(excelProgId); 
						}
						catch 
						{
						}
    
						if(xlApp != null)
						{
							activeInstance = false;
						}
						else
						{
							xlApp = Activator.CreateInstance(Type.GetTypeFromProgID(excelProgId, false)); 
						}

						try
						{
							xlWorkbooks = xlApp.GetType().InvokeMember(
								"Workbooks", 
								BindingFlags.GetProperty, 
								null, 
								xlApp, 
								null);

							// FindDocument gets the open Workbooks collection and the path; a
							// non-null result means the file is already open, which is thrown
							// below and reported by the inner catch.
							if(this.Designer.FindDocument(xlWorkbooks, pathName) == null)
							{
								// Workbooks.Add with the template argument omitted creates a blank
								// workbook.
								xlPropertyValue = xlWorkbooks.GetType().InvokeMember(
									"Add", 
									BindingFlags.InvokeMethod, 
									null, 
									xlWorkbooks, 
									new object[] {System.Type.Missing});

								xlCustomProperties = xlPropertyValue.GetType().InvokeMember(
									"CustomDocumentProperties", 
									BindingFlags.GetProperty, 
									null, 
									xlPropertyValue, 
									null);

								// Arguments follow CustomDocumentProperties.Add: name,
								// LinkToContent false, string type, value, then false for
								// LinkSource.
								xlPropertyName = xlCustomProperties.GetType().InvokeMember(
									"Add", 
									BindingFlags.InvokeMethod, 
									null, 
									xlCustomProperties, 
									new object[] {this.tbPropertyName.Text.Trim(), false, DocProperties.offPropertyTypeString, 
												 this.tbPropertyValue.Text.Trim(), false});

								// Document saves as a normal workbook and Template as an Excel
								// template, both to the trimmed path checked above.
								if(this.rbtnDocument.Checked)
									xlPropertyValue.GetType().InvokeMember(
										"SaveAs", 
										BindingFlags.InvokeMethod, 
										null, 
										xlPropertyValue, 
										new object[] {this.tbFullName.Text.Trim(), ExcelFileFormat.xlWorkbookNormal});
								else
									xlPropertyValue.GetType().InvokeMember(
										"SaveAs", 
										BindingFlags.InvokeMethod, 
										null, 
										xlPropertyValue, 
										new object[] {this.tbFullName.Text.Trim(), ExcelFileFormat.xlTemplate});
							}
							else
								throw new ApplicationException("Error: The '" + pathName + "' workbook is already opened.");
						}
						catch(Exception exc)
						{
							// The message box appears before the finally block releases the COM
							// objects and, for a started instance, quits Excel.
							MessageBox.Show(exc.Message, 
								"Fabrikam Tools .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
							this.DialogResult = DialogResult.None;
						}
					}
					finally
					{
						// Releases run in reverse order of acquisition, child objects before the
						// application; each is skipped if the step that would obtain it never ran.
						if(xlPropertyName != null)
							Marshal.ReleaseComObject(xlPropertyName); 
						if(xlCustomProperties != null)
							Marshal.ReleaseComObject(xlCustomProperties); 
						if(xlPropertyValue != null)
							Marshal.ReleaseComObject(xlPropertyValue); 
						if(xlWorkbooks != null)
							Marshal.ReleaseComObject(xlWorkbooks); 

						if (xlApp != null)
						{
							// Quit goes only to an instance this form started, and it comes before
							// the final release because it is called through that reference.
							if(activeInstance)
								xlApp.GetType().InvokeMember(
									"Quit", 
									BindingFlags.InvokeMethod, 
									null, 
									xlApp, 
									null);
							Marshal.ReleaseComObject(xlApp);
						}
					}
				}
				// ModuleType cannot equal both strings, so at most one Office branch runs even
				// though this is a separate if.
				if(ModuleType == "Word")
				{
					object wdApp = null;
					object wdDocumentValue = null;
					object wdDocumentsValue = null;
					object wdCustomProperties = null;
					object wdPropertyName = null;

					string wordProgId = OBDELIXConstants.obdelixOfficeProgIDs[Utilities.IndexOfApp(OBDELIXWizardData.DestinationApp.atWord)];

					try
					{
						try
						{
							wdApp = Marshal.GetActiveObject(wordProgId); 
						}
						catch 
						{
						}
    
						if(wdApp != null)
						{
							activeInstance = false;
						}
						else
						{
							wdApp = Activator.CreateInstance(Type.GetTypeFromProgID(wordProgId, false)); 
						}

						try
						{
							wdDocumentsValue = wdApp.GetType().InvokeMember(
								"Documents", 
								BindingFlags.GetProperty, 
								null, 
								wdApp, 
								null);

							if(this.Designer.FindDocument(wdDocumentsValue, pathName) == null)
							{
								// The second argument of Documents.Add is NewTemplate: false
								// creates a document and true a template, so the choice is set at
								// creation as well as by the save format.
								if(this.rbtnDocument.Checked)
									wdDocumentValue = wdDocumentsValue.GetType().InvokeMember(
										"Add", 
										BindingFlags.InvokeMethod, 
										null, 
										wdDocumentsValue, 
										new object[] {System.Type.Missing, false, System.Type.Missing, System.Type.Missing});
								else
									wdDocumentValue = wdDocumentsValue.GetType().InvokeMember(
										"Add", 
										BindingFlags.InvokeMethod, 
										null, 
										wdDocumentsValue, 
										new object[] {System.Type.Missing, true, System.Type.Missing, System.Type.Missing});

								wdCustomProperties = wdDocumentValue.GetType().InvokeMember(
									"CustomDocumentProperties", 
									BindingFlags.GetProperty, 
									null, 
									wdDocumentValue, 
									null);

								wdPropertyName = wdCustomProperties.GetType().InvokeMember(
									"Add", 
									BindingFlags.InvokeMethod, 
									null, 
									wdCustomProperties, 
									new object[] {this.tbPropertyName.Text.Trim(), false, DocProperties.offPropertyTypeString, 
												 this.tbPropertyValue.Text.Trim(), false});

								if(this.rbtnDocument.Checked)
									wdDocumentValue.GetType().InvokeMember(
										"SaveAs", 
										BindingFlags.InvokeMethod, 
										null, 
										wdDocumentValue, 
										new object[] {this.tbFullName.Text.Trim(), WordSaveFormat.wdFormatDocument});
								else
									wdDocumentValue.GetType().InvokeMember(
										"SaveAs", 
										BindingFlags.InvokeMethod, 
										null, 
										wdDocumentValue, 
										new object[] {this.tbFullName.Text.Trim(), WordSaveFormat.wdFormatTemplate});
							}
							else
								throw new ApplicationException("Error: The '" + pathName + "' document is already opened.");
						}
						catch(Exception exc)
						{
							MessageBox.Show(exc.Message, 
								"Fabrikam Tools .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
							this.DialogResult = DialogResult.None;
						}

					}
					finally
					{
						// Same release order and Quit rule as the Excel branch.
						if(wdPropertyName != null)
							Marshal.ReleaseComObject(wdPropertyName); 
						if(wdCustomProperties != null)
							Marshal.ReleaseComObject(wdCustomProperties); 
						if(wdDocumentValue != null)
							Marshal.ReleaseComObject(wdDocumentValue); 
						if(wdDocumentsValue != null)
							Marshal.ReleaseComObject(wdDocumentsValue); 

						if (wdApp != null)
						{
							if(activeInstance)
								wdApp.GetType().InvokeMember(
									"Quit", 
									BindingFlags.InvokeMethod, 
									null, 
									wdApp, 
									null);
							Marshal.ReleaseComObject(wdApp);
						}
					}
				}

			}
			catch(Exception exc)
			{
				// Catches failures outside the inner Office catches, such as the missing-directory
				// check or a failure to start Office; the message is shown and DialogResult is
				// left unchanged.
				MessageBox.Show(exc.Message, 
					"Fabrikam Tools .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
