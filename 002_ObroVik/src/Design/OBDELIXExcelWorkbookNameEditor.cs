/*
 * Drop-down editor for choosing an Excel workbook or template by name. The list opens with two
 * command entries, Create and Browse, followed by the .XLS and .XLT documents the component's
 * IMSFormsDesigner reports. Browse adds a file picked on disk and Create adds one made in
 * OBDELIXCreateDocumentForm, both through AddDocument; picking a listed name also works. NewValue
 * holds the chosen name only when it differs from the incoming value. Created turns true only
 * after a successful Create, which also copies the suggested custom property name and text onto
 * the component.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.IO;
using ObroVik.Projects.Common;
using System.Runtime.InteropServices;

namespace ObroVik.Design
{
	[ComVisible(false)]
	public class OBDELIXExcelWorkbookNameEditor : UITypeEditor
	{
		private IWindowsFormsEditorService edSvc = null;
		private ListBox listBox = null;
		/// <summary>
		/// Empty unless the last edit changed the value; reset at the start of every EditValue
		/// call.
		/// </summary>
		private string newValue = string.Empty;
		private bool created = false;

		public OBDELIXExcelWorkbookNameEditor()
		{
			listBox = new ListBox();
			listBox.MouseUp += new MouseEventHandler(listBox_MouseUp);
			listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			// Left unsorted so the two command entries stay at indexes 0 and 1, above the scanned
			// names.
			listBox.Sorted = false;
			listBox.HorizontalScrollbar = true;
		}

		public string NewValue
		{
			get { return newValue; }
			// Assigning an empty name also clears Created.
			set { newValue = value; if(newValue == string.Empty){ created = false;}}
		}

		public bool Created
		{
			get {return created;}
		}

		public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			created = false;
			newValue = string.Empty;
	
			if( context != null && context.Instance != null && provider != null )
			{
				
				try
				{
					edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
					if( edSvc != null )
					{
						IDesignerHost dh = provider.GetService(typeof(IDesignerHost)) as IDesignerHost;
						if( dh != null )
						{
							IDesigner desd = dh.GetDesigner((IComponent)context.Instance);
							if ( desd is IMSFormsDesigner) 
							{ 
								listBox.Items.Clear(); 
								listBox.Items.Add(" < Create... >");
								listBox.Items.Add(" < Browse... >");

								(desd as IMSFormsDesigner).ScanDocuments(listBox, ".XLS", ".XLT");

								edSvc.DropDownControl(listBox);

								// FindString returns the first item starting with the text, here 1
								// for Browse and 0 for Create; with nothing picked the index is -1
								// and neither command branch runs.
								if(listBox.SelectedIndex == listBox.FindString(" < Browse... >"))
								{
									OpenFileDialog dlg = new OpenFileDialog();

									try
									{
										dlg.AddExtension = false;
										dlg.CheckFileExists = true;
										dlg.CheckPathExists = true;
										dlg.DefaultExt = "xls";
										dlg.DereferenceLinks = false;
										dlg.Filter = "Microsoft Excel Files (*.xls;*.xlt)|*.xls;*.xlt";
										dlg.FilterIndex = 0;
										dlg.Multiselect = false;
										dlg.ReadOnlyChecked = false;
										dlg.RestoreDirectory = true;
										dlg.ShowReadOnly = false;
										dlg.Title = "Add Excel Workbook/Template";           

										if(dlg.ShowDialog() == DialogResult.OK)
										{
											bool found = false;
											string sname = Path.GetFileName(dlg.FileName);

											// Starts at 2 to skip the command entries, so that a
											// name already listed is not added a second time.
											for(int i = 2; i < listBox.Items.Count; i++)
											{
												if(Utilities.CompareOBDELIXStrings((string)listBox.Items[i], sname))
												{
													found = true;
													break;
												}
											}

											// AddDocument returns the name to use, or an empty
											// string, in which case the incoming value is returned
											// and NewValue stays empty.
											sname = (desd as IMSFormsDesigner).AddDocument(dlg.FileName);

											if(sname != string.Empty)
											{
												if(!found)listBox.Items.Add(sname);
											}
											else
											{
												return value;
											}
							
											// Only a different name counts as a change; re-picking
											// Book1.xls when the value is already Book1.xls leaves
											// NewValue empty.
											if((string)value != sname)
											{
												newValue = sname;
												value = newValue;
											}
										}
									}
									finally
									{
										dlg.Dispose();
									}
								}
								else if(listBox.SelectedIndex == listBox.FindString(" < Create... >"))
								{
									OBDELIXCreateDocumentForm f = null;

									try
									{
										f = new OBDELIXCreateDocumentForm();
										f.Designer = desd as IMSFormsDesigner;
										f.ModuleType = "Excel";
										f.Text = "Create a new Excel workbook/template.";
										f.SwitchText = "Workbook";
										f.DialogText = "Save Excel Workbook/Template";

										(desd as IMSFormsDesigner).GetDTE();
										string pname = (desd as IMSFormsDesigner).GetProjectFullName();
										// Suggested path is the project folder plus the active
										// document's base name with .xls, e.g. project
										// C:\Proj\MyProj.csproj and document Form1.cs give
										// C:\Proj\Form1.xls.
										f.FullName = Path.Combine(Path.GetDirectoryName(pname), Path.GetFileNameWithoutExtension((desd as IMSFormsDesigner).GetActiveDocument())) + ".xls";
										// Suggested custom property is "_OBDELIX_" plus the project
										// name, for example "_OBDELIX_MyProj".
										f.PropertyName = "_OBDELIX_" + Path.GetFileNameWithoutExtension(pname);
										// With project MyProj this reads "Created for the MyProj
										// project."
										f.PropertyValue = "Created for the " + Path.GetFileNameWithoutExtension(pname) + " project.";

										// A cancelled dialog, or a file that does not exist
										// afterwards, leaves the value as it was.
										if(f.ShowDialog() == DialogResult.OK && File.Exists(f.FullName))
										{
											bool found = false;
											string sname = Path.GetFileName(f.FullName);

											for(int i = 2; i < listBox.Items.Count; i++)
											{
												if(Utilities.CompareOBDELIXStrings((string)listBox.Items[i], sname))
												{
													found = true;
													break;
												}
											}

											sname = (desd as IMSFormsDesigner).AddDocument(f.FullName);

											if(sname != string.Empty)
											{
												created = true;
												if(!found)listBox.Items.Add(sname);
												// PropertyId and PropertyValue are written only if
												// the component exposes properties with those names.
												PropertyDescriptor prop = TypeDescriptor.GetProperties(context.Instance)["PropertyId"];
												if(prop != null) prop.SetValue(context.Instance, f.PropertyName);
												prop = TypeDescriptor.GetProperties(context.Instance)["PropertyValue"];
												if(prop != null) prop.SetValue(context.Instance, f.PropertyValue);
											}
											else
											{
												return value;
											}
							
											if((string)value != sname)
											{
												newValue = sname;
												value = newValue;
											}
										}
									}
									finally
									{
										if(f != null){f.Dispose();}
									}
								}
								else if(listBox.SelectedIndex > 0)
								{
									// Indexes 0 and 1 are handled above, so this branch covers the
									// scanned documents at index 2 and up.
									if((string)value != (string)listBox.Items[listBox.SelectedIndex])
									{
										newValue = (string)listBox.Items[listBox.SelectedIndex];
										value = newValue;
									}
								}															
							}
						}
					}
				}
				catch(Exception e)
				{
					// Errors are reported in a message box, and the value reached so far is
					// returned.
					System.Windows.Forms.MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			
			return value;
		}

		private void listBox_MouseUp(object sender, MouseEventArgs e)
		{
			edSvc.CloseDropDown();
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if( context != null && context.Instance != null )
			{
				return  UITypeEditorEditStyle.DropDown;
			}

			return base.GetEditStyle(context);
		}
	}
}
