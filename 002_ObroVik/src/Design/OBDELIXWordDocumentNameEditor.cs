/*
 * Lets the user pick a Word document or template for a forms-designer component from a drop-down
 * that also offers to create or browse for a file. EditValue fills the reused list with two
 * command entries followed by the documents the IMSFormsDesigner finds for .DOC and .DOT, drops it
 * down, then branches on the selection. Browse opens a file dialog, Create shows
 * OBDELIXCreateDocumentForm, and any other entry past the commands is taken as is. A new file is
 * registered through AddDocument, whose returned name becomes the value. After a successful
 * Create, the component's PropertyId and PropertyValue are also set and Created becomes true.
 */
using System.Drawing.Design;

namespace ObroVik.Design 
{
    #region OBDELIXWordDocumentNameEditor
    [System.Runtime.InteropServices.ComVisible(false)]
	public class OBDELIXWordDocumentNameEditor : System.Drawing.Design.UITypeEditor
    {
		private System.Windows.Forms.Design.IWindowsFormsEditorService edSvc = null;
		System.Windows.Forms.ListBox listBox;
		private string newValue = string.Empty;
		/// <summary>
		/// True only after a file made through Create has been added; cleared at the start of each
		/// edit and whenever NewValue is set to empty.
		/// </summary>
		private bool created = false;

        public OBDELIXWordDocumentNameEditor()
		{
			this.listBox = new System.Windows.Forms.ListBox();
			this.listBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listBox_MouseUp);
			this.listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listBox.Sorted = false;
			this.listBox.HorizontalScrollbar = true;
		}

		public string NewValue
		{
			get{return this.newValue;}
			// Setting NewValue to empty also clears Created, so callers reset both in one step.
			set
			{
				this.newValue = value;
				if (this.newValue == string.Empty)
					this.created = false;
			}
		}

		public bool Created
		{
			get{return this.created;}
		}
		
		// Displays a drop down list
		// and gets the selected value
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context,
			System.IServiceProvider provider, object value)		
		{
			this.created = false;
			this.newValue = string.Empty;
			// Without a context, an instance and a provider, nothing is shown and the value is
			// returned unchanged.
			if(context != null && context.Instance != null && provider != null)
			{
				try
				{
					// Get the Editor Service
					this.edSvc = (System.Windows.Forms.Design.IWindowsFormsEditorService)
						provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
					if (this.edSvc != null)
					{
						// Clear the list and add options based on the component
						// being edited
                        System.ComponentModel.Design.IDesignerHost host = provider.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as System.ComponentModel.Design.IDesignerHost;
						if(host != null)
						{
							System.ComponentModel.Design.IDesigner designer =
								host.GetDesigner((System.ComponentModel.IComponent)context.Instance);
							if(designer is IMSFormsDesigner)
							{
								this.listBox.Items.Clear();
								// The list is unsorted, so the two command entries keep positions
								// 0 and 1; the duplicate searches below therefore start at index 2
								// to skip them.
								this.listBox.Items.Add(" < Create... >");
								this.listBox.Items.Add(" < Browse... >");
                                (designer as IMSFormsDesigner).ScanDocuments(this.listBox, ".DOC", ".DOT");

								// Drop down the list box
								edSvc.DropDownControl(this.listBox);

								// The command entries are found by their text and compared with
								// SelectedIndex, so with nothing selected (-1) neither command
								// branch runs.
								if(this.listBox.SelectedIndex == this.listBox.FindString(" < Browse... >"))
								{
									System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
									try
									{
										dlg.AddExtension = false;
										dlg.CheckFileExists = true;
										dlg.CheckPathExists = true;
										dlg.DefaultExt = "doc";
										dlg.DereferenceLinks = false;
										dlg.Filter = "Microsoft Word Files (*.doc;*.dot)|*.doc;*.dot";
										dlg.FilterIndex = 0;
										dlg.Multiselect = false;
										dlg.ReadOnlyChecked = false;
										dlg.RestoreDirectory = true;
										dlg.ShowReadOnly = false;
										dlg.Title = "Add Word Document/Template";
										// show the dialog
										if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
										{
											bool found = false;
											string addedItemName = System.IO.Path.GetFileName(dlg.FileName);
											// Checks whether the chosen file name is already
											// listed, comparing from index 2 with
											// CompareOBDELIXStrings, so it is not added a second
											// time.
											for (int i = 2; i < this.listBox.Items.Count; i += 1)
											{
												if(ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings((string)this.listBox.Items[i], addedItemName))
												{
													found = true;
													break;
												}
											}
                                            // The name returned by AddDocument replaces the file
                                            // name and becomes the value; an empty result ends the
                                            // edit and returns the incoming value.
                                            addedItemName = (designer as IMSFormsDesigner).AddDocument(dlg.FileName);
											if(addedItemName != string.Empty)
											{
												if(!found)
													this.listBox.Items.Add(addedItemName);
											}
											else
												return value;

											// Get the selected value
											if((string)value != (string)addedItemName)
											{
												this.newValue = addedItemName;
												value = this.newValue;
											}
										}
									}
									finally
									{
										// The dialog is disposed even when an exception leaves the
										// block.
										dlg.Dispose();
									}
								}
								else if(this.listBox.SelectedIndex == this.listBox.FindString(" < Create... >"))
								{
									// The create form suggests a .doc path next to the project,
									// named after the active document, with _OBDELIX_ plus the project
									// name as the property name; for example MyAddin.csproj gives
									// _OBDELIX_MyAddin.
									ObroVik.Design.OBDELIXCreateDocumentForm form = null;
									try
									{
                                        form = new ObroVik.Design.OBDELIXCreateDocumentForm();
                                        form.Designer = designer as IMSFormsDesigner;
                                        form.ModuleType = "Word";
                                        form.Text = "Create a new Word document/template.";
                                        form.SwitchText = "Document";
                                        form.DialogText = "Save Word Document/Template";
                                        (designer as IMSFormsDesigner).GetDTE();
                                        string projectName = (designer as IMSFormsDesigner).GetProjectFullName();
                                        form.FullName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(projectName), System.IO.Path.GetFileNameWithoutExtension((designer as IMSFormsDesigner).GetActiveDocument())) + ".doc";
                                        form.PropertyName = "_OBDELIX_" + System.IO.Path.GetFileNameWithoutExtension(projectName);
										// The text names the project; for example MyAddin.csproj
										// gives "Created for the MyAddin project."
										form.PropertyValue = "Created for the " + System.IO.Path.GetFileNameWithoutExtension(projectName) + " project.";
										if(form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
										{
											// The edit goes ahead only if the form closed with OK
											// and a file exists at form.FullName; otherwise the
											// value is returned unchanged.
											if(System.IO.File.Exists(form.FullName))
											{
												bool found = false;
												string addedItemName = System.IO.Path.GetFileName(form.FullName);
												for (int i = 2; i < this.listBox.Items.Count; i += 1)
												{
													if(ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings((string)this.listBox.Items[i], addedItemName))
													{
														found = true;
														break;
													}
												}
                                                addedItemName = (designer as IMSFormsDesigner).AddDocument(form.FullName);
												if(addedItemName != string.Empty)
												{
													// Created is set only on this path, after
													// AddDocument has returned a non-empty name.
													this.created = true;
													if(!found)
														this.listBox.Items.Add(addedItemName);
													// update the selected stat object
													System.ComponentModel.PropertyDescriptor descr = System.ComponentModel.TypeDescriptor.GetProperties(context.Instance)["PropertyId"];
													if (descr != null)
														descr.SetValue(context.Instance, form.PropertyName);
													descr = System.ComponentModel.TypeDescriptor.GetProperties(context.Instance)["PropertyValue"];
													if (descr != null)
														descr.SetValue(context.Instance, form.PropertyValue);
												}
												else
													return value;

												// Get the selected value
												if((string)value != (string)addedItemName)
												{
													this.newValue = addedItemName;
													value = this.newValue;
												}
											}
										}
									}
									finally
									{
										if(form != null)
											form.Dispose();
									}
								}
								else
								{
									// Indexes 0 and 1 are taken by the branches above, so this
									// check accepts only scanned documents from index 2 on, and -1
									// keeps the value.
									if (this.listBox.SelectedIndex > 0)
									{
										// Get the selected value
										if((string)value != (string)this.listBox.Items[this.listBox.SelectedIndex])
										{
											this.newValue = (string)this.listBox.Items[this.listBox.SelectedIndex];
											value = this.newValue;
										}
									}
								}
							}
						}
					}
				}
				catch(System.Exception ex)
				{
					// Errors are shown in a message box, and the value is returned as it stood.
					System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Error);
				}
			}

			return value;
		}
		
		private void listBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The drop-down closes on mouse-up; the Browse and Create dialogs open only after
			// DropDownControl has returned.
			this.edSvc.CloseDropDown();
		}

		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
		{
			// A drop-down is offered only when there is a context with an instance.
			if(context != null && context.Instance != null)
				return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
			return base.GetEditStyle(context);
		}
	}
    #endregion
}
