/*
 * Drives the Visual Studio design surface for an Excel sheet module component. It reaches the IDE
 * through the EnvDTE ProjectItem service, finds the active project and the workbook files in it,
 * and drives Excel through late-bound COM reflection to list worksheets, custom document
 * properties and embedded MSForms controls. Menu verbs and numeric command IDs both lead to
 * OnVerbAdd handlers, which create a component inside a designer transaction and then select it.
 * Handlers on the component change service refuse or adjust components being added or removed, and
 * check edits to Document, PropertyId, PropertyValue and Worksheet against the real workbook
 * before they are applied. Initialize must run first: it caches the services and the designed
 * component, builds the embedded visual designer that the IDE edit-command hooks forward to, and
 * sets up the subscriptions that Dispose removes.
 */
using ObroVik.MSO;
using ObroVik.Extensions.Design;

namespace ObroVik.Design
{
	/// <summary>
	/// OBDELIXDoc Designer for Excel worksheet module(s) added-in to the Projects.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public partial class MSFormsExcelDesigner : ComponentDocumentDesigner, IMSFormsDesigner, System.ComponentModel.Design.IRootDesigner, IHelpPanel
	{
		/// <summary>
		/// Result slot for GetFullItemName. Callers call GetFullItemName and then read
		/// ItemFullName, and an empty string means the file was not found in the active project. It
		/// is reset to empty at the start of each lookup, so a failed search never leaves the
		/// previous path behind.
		/// </summary>
		private string itemFullName = string.Empty;

		/// <summary>
		/// Static, so it is shared by every designer instance in the process. The first Initialize
		/// call that obtains a non-null provider stores it, and later instances reuse it when they
		/// build their VisualDesigner.
		/// </summary>
		private static IOleServiceProvider VSOLEServises = null;
		/// <summary>
		/// Cached in Initialize so that Dispose can detach the same five handlers from the same
		/// service instance.
		/// </summary>
		System.ComponentModel.Design.IComponentChangeService iComponentChangeService = null;
		/// <summary>
		/// The designed component, cast with 'as', so it is null if the component is some other
		/// type. The scan methods and the property-change checks read Document, Worksheet,
		/// PropertyId and PropertyValue from it, and they write cleared values back to it.
		/// </summary>
		private ObroVik.MSO.OBDELIXExcelSheetModule instance = null;
		/// <summary>
		/// Built lazily on the first Verbs read and returned unchanged afterwards, so the edition
		/// detected at that first read fixes which verb set the designer shows.
		/// </summary>
		System.ComponentModel.Design.DesignerVerbCollection verbCollection = null;
		/// <summary>
		/// Holds the DTE automation object as a plain object. GetDTE overwrites it, and most
		/// callers invoke GetDTE just before reading DTEObj so the reference is fresh.
		/// </summary>
		private object dteObj = null;
		private bool locked = false;
		protected bool changingHandled = false;
		/// <summary>
		/// Exists only when the embedded designer is enabled and Initialize reached its
		/// construction. Every user (edit-command hooks, help panel, auto arrange, GetView) checks
		/// it for null first.
		/// </summary>
		private VisualDesigner visualDesigner = null;
		/// <summary>
		/// Set by the Verbs getter once the ProjectItem service is available. CreateComponent and
		/// DestroyComponent use its DTE to find the owner window for their error boxes.
		/// </summary>
		private EnvDTE.Project project = null;
		/// <summary>
		/// The four CommandEvents objects are held in fields so that the BeforeExecute handlers
		/// stay attached for the designer's lifetime and can be detached again in
		/// DisconnectEditCommands.
		/// </summary>
		EnvDTE.CommandEvents cutEvent = null;
		EnvDTE.CommandEvents copyEvent = null;
		EnvDTE.CommandEvents pasteEvent = null;
		EnvDTE.CommandEvents deleteEvent = null;
		/// <summary>
		/// Keys 0 to 3 map to help captions. IHelpPanel.GetVerbs hands this list out, and the key
		/// comes back as the index argument of IHelpPanel.ExecuteVerb.
		/// </summary>
		private System.Collections.SortedList helpVerbs = new System.Collections.SortedList();
		/// <summary>
		/// Kept so that its Checked mark can follow the help panel's visibility from
		/// QueryCommandStatus and IHelpPanel.VisibleChanged.
		/// </summary>
		private System.ComponentModel.Design.DesignerVerb helpPanelVerb = null;
		/// <summary>
		/// Kept so that VerbCommandExecute can set its Checked mark to match the visual designer's
		/// auto-arrange state.
		/// </summary>
		private System.ComponentModel.Design.DesignerVerb autoArrangeVerb = null;
		/// <summary>
		/// A one-shot timer created by at most one designer per process (see the TrialPopup flag in
		/// Initialize). Its Tick handler disables it at once.
		/// </summary>
		private System.Windows.Forms.Timer licenseTimer = null;

		/// <summary>
		/// Classification of DTE.Edition made in the Verbs getter. The edition decides which verb
		/// list is built and whether an expired license produces a warning instead of the About
		/// dialog.
		/// </summary>
		private enum VSHostEdition
		{
			FullVersion,
			VCSharpExpress,
			VBExpress,
			DesktopExpress
		}
		/// <summary>
		/// Stays FullVersion until the Verbs getter reads the IDE edition, and for every edition
		/// string that getter does not recognise.
		/// </summary>
		private VSHostEdition hostEdition = VSHostEdition.FullVersion;

		/// <summary>
		/// Set once in the constructor. It is read only by licenseTimer_Tick, and only for the
		/// non-full editions.
		/// </summary>
		private bool trialPeriodExpired = false;

		/// <summary>
		/// Initializes a new instance of the MSFormsExcelDesigner class.
		/// </summary>
		public MSFormsExcelDesigner()
		{
			// The license is checked once per designer instance. A failed check just records the
			// flag here, and any message is deferred to the timer so that nothing is shown while
			// the designer is still being created.
			if (ObroVik.Projects.Common.EvaluationChecker.ValidateLicense())
			{
			}
			else
			{
				trialPeriodExpired = true;
			}
		}

		/// <summary>
		/// Depth-first search of the project tree for an item whose file-name part matches
		/// itemName. On a match it stores that item's first file path and returns. The return ends
		/// only the current level, and the caller's loop then goes on with later siblings. So when
		/// several items share a name, itemFullName holds the last match visited. A matching item
		/// is not searched below.
		/// </summary>
		private void ProcessItems(EnvDTE.ProjectItems rootObj, string itemName)
		{
			int i;
			EnvDTE.ProjectItem aProjectItem = null;
			EnvDTE.ProjectItems aProjectItemCollection = null;

			aProjectItemCollection = rootObj;
			// EnvDTE collections are indexed from 1, so the loop runs 1..Count inclusive.
			for (i = 1; i <= aProjectItemCollection.Count; i++)
			{
				aProjectItem = aProjectItemCollection.Item(i);
				if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(System.IO.Path.GetFileName(aProjectItem.Name), itemName))
				{
					// FileNames is indexed from 1, so this takes the item's first full path on
					// disk, for example a path ending in Workbook.xls for an item named
					// Workbook.xls.
					itemFullName = aProjectItem.get_FileNames(1/*vsFileNameMask*/);
					return;
				}
				else
				{
					// A non-matching item may be a folder or have nested items, so its own
					// ProjectItems collection is searched with the same name.
					this.ProcessItems(aProjectItem.ProjectItems, itemName);
				}
			}
		}

		/// <summary>
		/// Retrieves the active project in the IDE.
		/// </summary>
		public EnvDTE.Project GetActiveProject()
		{
			// Refreshes the DTE reference first and throws ApplicationException when there is
			// none. It reads ActiveSolutionProjects by late binding because dteObj is typed as
			// object, and returns the first project in the array. With an empty array it falls
			// back to the first selected item: that item's project, or the project containing the
			// selected file. It returns null when nothing is selected or the selection has
			// neither.
			this.GetDTE();
			if(this.DTEObj == null)
			{
				throw(new System.ApplicationException("Error: The active process of Visual Studio is not found."));
			}

			System.Reflection.BindingFlags bf = System.Reflection.BindingFlags.GetProperty;
			object[] args = null;
			System.Array arr = (System.Array)this.dteObj.GetType().InvokeMember("ActiveSolutionProjects", bf, null, this.dteObj, args);
			if (arr.Length > 0)
			{
				return (EnvDTE.Project)arr.GetValue(0);
			}
			else
			{
				EnvDTE.DTE aDTE = (EnvDTE.DTE)DTEObj;
				if ((aDTE.SelectedItems != null) && (aDTE.SelectedItems.Count > 0))
				{
					// SelectedItems is indexed from 1, so Item(1) is the first selection.
					EnvDTE.SelectedItem sItem = aDTE.SelectedItems.Item(1);
					if (sItem.Project != null)
						return sItem.Project;
					else if (sItem.ProjectItem != null)
						return sItem.ProjectItem.ContainingProject;
					else
						return null;
				}
				else
					return null;
			}
		}

		/// <summary>
		/// Retrieves the full name of a specified Visual Studio file in the active project.
		/// </summary>
		/// <param name="itemName">
		/// The name of a specified file. You can pass the document or template only.
		/// (The full file name of Excel file I.e. GetFullItemName("Timesheet.xls"))
		/// </param>
		public void GetFullItemName(string itemName)
		{
			// Sets itemFullName to empty before searching, so the caller sees empty both when
			// there is no active project and when no item matches.
			EnvDTE.Project aProject = this.GetActiveProject();
			this.itemFullName = string.Empty;
			if(aProject != null)
			{
				this.ProcessItems(aProject.ProjectItems, itemName);
			}
		}
		
		/// <summary>
		/// Returns the full name of the active project.
		/// </summary>
		public string GetProjectFullName()
		{
			// Returns the active project's FullName, or empty when there is no active project.
			// GetActiveProject still throws when the DTE is unavailable.
			EnvDTE.Project aProject = this.GetActiveProject();
			if(aProject != null)
			{
				return aProject.FullName;
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Returns the full path and file name of the document and template. 
		/// </summary>
		public string GetActiveDocument()
		{
			// Unlike GetActiveProject, this does not call GetDTE. It relies on dteObj from an
			// earlier call and throws when none has been stored. ActiveDocument is read by late
			// binding and cast to EnvDTE.Document.
			if(this.DTEObj == null)
			{
				throw(new System.ApplicationException("Error: The active process of Visual Studio is not found."));
			}
				
			System.Reflection.BindingFlags bf = System.Reflection.BindingFlags.GetProperty;
			object[] args = null;
			return ((EnvDTE.Document)this.DTEObj.GetType().InvokeMember("ActiveDocument", bf, null, this.dteObj, args)).FullName;
		}

		/// <summary>
		/// The full file name of Excel file. E.g. c:\ExcelAddInProject\Workbook.xls
		/// </summary>
		public string ItemFullName
		{
			get
			{
				return itemFullName;
			}
		}

		/// <summary>
		/// An EnvDTE.DTE reference automation object. 
		/// </summary>
		public object DTEObj
		{
			get{return dteObj;}
		}

		/// <summary>
		/// Retrieves an EnvDTE.DTE object from the ProjectItem object
		/// </summary>
		public void GetDTE()
		{
			// Clears the field first, so the result is null rather than stale whenever the
			// designer host no longer provides a ProjectItem service.
			dteObj = null;
			EnvDTE.ProjectItem projectItem = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
			if(projectItem != null)
				dteObj = projectItem.DTE;
		}

		/// <summary>
		/// Returns a handle (HWND) to the main MS VS window.
		/// </summary>
		public System.IntPtr GetHWND()
		{
			// Used to find an owner window for the dialogs. It returns IntPtr.Zero when the DTE is
			// missing or is not an EnvDTE.DTE, and callers wrap whatever comes back in MainWindow.
			this.GetDTE();
			if(this.DTEObj is EnvDTE.DTE)
			{
				return (System.IntPtr)((EnvDTE.DTE)(this.DTEObj)).MainWindow.HWnd;
			}
			else
			{
				return System.IntPtr.Zero;
			}
		}

		/// <summary>
		/// Custom verbs which have been added
		/// </summary>
		public override System.ComponentModel.Design.DesignerVerbCollection Verbs
		{
			get
			{
				// Edition detection runs inside the getter and is guarded by project being null.
				// project is assigned only when the ProjectItem service is found, so detection is
				// retried on later reads until that succeeds.
				if (this.project == null)
				{
					EnvDTE.ProjectItem projectItem = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
					if (projectItem != null)
					{
						// The edition strings are compared exactly. Any other value, including the
						// full editions, leaves hostEdition as FullVersion.
						if (projectItem.DTE.Edition == "C# Express")
							this.hostEdition = VSHostEdition.VCSharpExpress;
						else if (projectItem.DTE.Edition == "VB Express")
							this.hostEdition = VSHostEdition.VBExpress;
						else if (projectItem.DTE.Edition == "Desktop Express")
							this.hostEdition = VSHostEdition.DesktopExpress;

						this.project = projectItem.ContainingProject;
					}
				}

				// The Express editions get all sixteen verbs, with the command bar, ribbon and
				// solution module creators. Other editions get the four-verb list below and reach
				// those creators through VerbCommandExecute and command IDs. Because
				// verbCollection is cached, whichever branch builds it first decides the list for
				// the designer's lifetime.
				if (hostEdition == VSHostEdition.VBExpress || hostEdition == VSHostEdition.VCSharpExpress || hostEdition == VSHostEdition.DesktopExpress)
				{
					if (this.verbCollection == null)
					{
						// The assignments inside the initializer store the Auto Arrange and Help
						// Panel verbs in fields, so their Checked marks can be changed later
						// without searching the collection.
						System.ComponentModel.Design.DesignerVerb[] verbs = new System.ComponentModel.Design.DesignerVerb[] 
							{
								new System.ComponentModel.Design.DesignerVerb("Add CommandBar",  new System.EventHandler(this.OnVerbAddCommandBar)),
								new System.ComponentModel.Design.DesignerVerb("Add Main Menu",  new System.EventHandler(this.OnVerbAddMainMenu)),
								new System.ComponentModel.Design.DesignerVerb("Add Context Menu",  new System.EventHandler(this.OnVerbAddContextMenu)),
								new System.ComponentModel.Design.DesignerVerb("Add Built-in Control Connector",  new System.EventHandler(this.OnVerbAddBuiltInControl)),
								new System.ComponentModel.Design.DesignerVerb("Add Keyboard Shortcut",  new System.EventHandler(this.OnVerbAddShortcut)),
								new System.ComponentModel.Design.DesignerVerb("Add Ribbon Tab",  new System.EventHandler(this.OnVerbAddRibbonTab)),
								new System.ComponentModel.Design.DesignerVerb("Add Ribbon Command",  new System.EventHandler(this.OnVerbAddRibbonCommand)),
								new System.ComponentModel.Design.DesignerVerb("Add Ribbon Quick Access Toolbar",  new System.EventHandler(this.OnVerbAddRibbonQAT)),
								new System.ComponentModel.Design.DesignerVerb("Add Ribbon Office Menu",  new System.EventHandler(this.OnVerbAddRibbonOfficeMenu)),
								new System.ComponentModel.Design.DesignerVerb("Add Ribbon Context Menu",  new System.EventHandler(this.OnVerbAddRibbonContextMenu)),
								new System.ComponentModel.Design.DesignerVerb("Add Backstage View",  new System.EventHandler(this.OnVerbAddRibbonBackstageView)),
								new System.ComponentModel.Design.DesignerVerb("Add Outlook Solution Module",  new System.EventHandler(this.OnVerbAddSolutionModule)),
								new System.ComponentModel.Design.DesignerVerb("Add MSForms Control",  new System.EventHandler(this.OnVerbAddMSFormsControl)),
								this.autoArrangeVerb = new System.ComponentModel.Design.DesignerVerb("Auto Arrange",  new System.EventHandler(this.OnVerbAutoArrange)),
								this.helpPanelVerb = new System.ComponentModel.Design.DesignerVerb("Help Panel",  new System.EventHandler(this.OnVerbHelpPanel)),
								new System.ComponentModel.Design.DesignerVerb("About...",  new System.EventHandler(this.OnVerbAbout))
							};
						this.verbCollection = new System.ComponentModel.Design.DesignerVerbCollection(verbs);
					}
					return this.verbCollection;
				}
	
				// Non-Express list: only the MSForms control creator, Auto Arrange, Help Panel and
				// About. It is built once and cached the same way.
				if (this.verbCollection == null)
				{
					System.ComponentModel.Design.DesignerVerb[] verbs = new System.ComponentModel.Design.DesignerVerb[] 
						{
							new System.ComponentModel.Design.DesignerVerb("Add MSForms Control",  new System.EventHandler(this.OnVerbAddMSFormsControl)),
							this.autoArrangeVerb = new System.ComponentModel.Design.DesignerVerb("Auto Arrange",  new System.EventHandler(this.OnVerbAutoArrange)),
							this.helpPanelVerb = new System.ComponentModel.Design.DesignerVerb("Help Panel",  new System.EventHandler(this.OnVerbHelpPanel)),
							new System.ComponentModel.Design.DesignerVerb("About...",  new System.EventHandler(this.OnVerbAbout))
						};
					this.verbCollection = new System.ComponentModel.Design.DesignerVerbCollection(verbs);
				}
				return this.verbCollection;
			}
		}

		/// <summary>
		/// Hooks BeforeExecute of the IDE's Edit.Copy, Edit.Cut, Edit.Paste and Edit.Delete
		/// commands so that the embedded visual designer can handle them. All four lookups share
		/// one try, so an exception on one command skips the ones after it, and the hooks made
		/// before it stay attached. Nothing happens without a ProjectItem service.
		/// </summary>
		private void ConnectToEditCommands()
		{
			EnvDTE.Command cmd = null;

			EnvDTE.ProjectItem projectItem = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
			if (projectItem != null)
			{
				try
				{
					cmd = projectItem.DTE.Commands.Item("Edit.Copy",-1);
					if(cmd != null)
					{
						// get_CommandEvents is keyed by the command's GUID and numeric ID, so the
						// events fire only for that one command.
						copyEvent = projectItem.DTE.Events.get_CommandEvents(cmd.Guid, cmd.ID);
						copyEvent.BeforeExecute += new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.copyBeforeExecute);
					}
					
					cmd = projectItem.DTE.Commands.Item("Edit.Cut",-1);
					if(cmd != null)
					{
						cutEvent = projectItem.DTE.Events.get_CommandEvents(cmd.Guid, cmd.ID);
						cutEvent.BeforeExecute += new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.cutBeforeExecute);
					}

					cmd = projectItem.DTE.Commands.Item("Edit.Paste",-1);
					if(cmd != null)
					{
						pasteEvent = projectItem.DTE.Events.get_CommandEvents(cmd.Guid, cmd.ID);
						pasteEvent.BeforeExecute += new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.pasteBeforeExecute);
					}

					cmd = projectItem.DTE.Commands.Item("Edit.Delete",-1);
					if(cmd != null)
					{
						deleteEvent = projectItem.DTE.Events.get_CommandEvents(cmd.Guid, cmd.ID);
						deleteEvent.BeforeExecute += new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.deleteBeforeExecute);
					}
				}
				catch {}
			}
		}

		/// <summary>
		/// Detaches each hook that was made and nulls its field. A second call finds all fields
		/// null and does nothing. Errors while detaching are swallowed so that Dispose can go on.
		/// </summary>
		private void DisconnectEditCommands()
		{
			try
			{
				if (cutEvent != null)
				{
					cutEvent.BeforeExecute -= new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.cutBeforeExecute);
					cutEvent = null;
				}

				if (copyEvent != null)
				{
					copyEvent.BeforeExecute -= new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.copyBeforeExecute);
					copyEvent = null;
				}

				if (pasteEvent != null)
				{
					pasteEvent.BeforeExecute -= new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.pasteBeforeExecute);  
					pasteEvent = null;
				}

				if (deleteEvent != null)
				{
					deleteEvent.BeforeExecute -= new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.deleteBeforeExecute);  
					deleteEvent = null;
				}
			}
			catch (System.Exception){} 
		}

		/// <summary>
		/// The IDE command events are raised for every designer that hooked them, not only the
		/// focused one. This check returns true only when the IDE's active window hosts a designer
		/// whose root component equals this designer's root component. Each COM access is wrapped,
		/// so any failure (no active window, a window that is not a designer) returns false and the
		/// command runs normally.
		/// </summary>
		private bool IsModuleSelected()
		{
			EnvDTE.ProjectItem projectItem = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
			if (projectItem != null)
			{
				try
				{
					EnvDTE.DTE dte = projectItem.DTE;
					if (dte != null)
					{
						EnvDTE.Window window = null;
						try
						{
							window = dte.ActiveWindow;
						}
						catch { }

						if (window != null)
						{
							System.ComponentModel.Design.IDesignerHost dh = null;
							try
							{
								dh = window.Object as System.ComponentModel.Design.IDesignerHost;
							}
							catch { }

							// Comparing root components rather than host objects identifies the
							// design surface itself, so a different sheet module open in another
							// window does not count as this one.
							if ((dh != null) && (((System.ComponentModel.Design.IDesignerHost)this.GetService(typeof(System.ComponentModel.Design.IDesignerHost))).RootComponent.Equals(dh.RootComponent)))
							{
								return true;
							}
						}
					}
				}
				catch
				{ }
			}
			return false;
		}

		/// <summary>
		/// Forwarded only when this designer's surface is active and a visual designer exists.
		/// CancelDefault is passed by reference so that VisualDesigner can stop the IDE's own Cut
		/// from running.
		/// </summary>
		private void cutBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (this.IsModuleSelected() && this.visualDesigner != null)
				this.visualDesigner.CutBeforeExecute(ref CancelDefault);
		}

		/// <summary>
		/// Same gate as for Cut, so a copy made in another window leaves this designer untouched.
		/// </summary>
		private void copyBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (this.IsModuleSelected() && this.visualDesigner != null)
				this.visualDesigner.CopyBeforeExecute(ref CancelDefault);
		}

		/// <summary>
		/// Same gate. Whether the IDE's default paste also runs depends on what PasteBeforeExecute
		/// leaves in CancelDefault.
		/// </summary>
		private void pasteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (this.IsModuleSelected() && this.visualDesigner != null)
				this.visualDesigner.PasteBeforeExecute(ref CancelDefault);
		}

		/// <summary>
		/// Same gate. A delete pressed in another window never reaches this designer's components.
		/// </summary>
		private void deleteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (this.IsModuleSelected() && this.visualDesigner != null)
				this.visualDesigner.DeleteBeforeExecute(ref CancelDefault);
		}

		/// <summary>
		/// This is the method that is called immediately after the designer instance has 
		/// been created and it will be called only once. It provides you with a reference
		/// to an IComponent interface for the base component that is being designed. 
		/// </summary>
		/// <param name="component">The base component for this designer instance.</param>
		public override void Initialize(System.ComponentModel.IComponent component)
		{
			// base.Initialize runs first because it sites the designer, and every GetService call
			// after it depends on that.
			base.Initialize(component);
			// Only the first designer in the process stores the OLE service provider. Later
			// instances keep the stored one even if their own host would return another.
			if (VSOLEServises == null)
				VSOLEServises = this.GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;

			// If the component is not an OBDELIXExcelSheetModule, instance stays null. The change
			// handlers, scan methods and ComponentAdded read instance.Container, so they assume
			// this cast succeeded.
			this.instance = component as ObroVik.MSO.OBDELIXExcelSheetModule;

			this.iComponentChangeService = (System.ComponentModel.Design.IComponentChangeService) 
				this.GetService(typeof(System.ComponentModel.Design.IComponentChangeService));
			// The five handlers are attached only when the service exists. Dispose checks the same
			// field before detaching.
			if(this.iComponentChangeService != null)
			{
				this.iComponentChangeService.ComponentAdding += new System.ComponentModel.Design.ComponentEventHandler(this.ComponentAdding);
				this.iComponentChangeService.ComponentAdded += new System.ComponentModel.Design.ComponentEventHandler(this.ComponentAdded);
				this.iComponentChangeService.ComponentChanged += new System.ComponentModel.Design.ComponentChangedEventHandler(this.ComponentPropertyChanged);
				this.iComponentChangeService.ComponentChanging += new System.ComponentModel.Design.ComponentChangingEventHandler(this.ComponentPropertyChanging);
				this.iComponentChangeService.ComponentRemoving += new System.ComponentModel.Design.ComponentEventHandler(this.ComponentRemoving);
			}

			// With the embedded designer disabled in the registry, no VisualDesigner is built and
			// the edit commands are not hooked. GetView then returns the base Control.
			if (this.IsEmbeddedDesignerEnabled())
			{
				try
				{
					// Keys 0 to 3 correspond to the cases of IHelpPanel.ExecuteVerb. Changing a
					// key here without changing that switch sends a caption to a different action.
					helpVerbs[0] = "Getting Started";
					helpVerbs[1] = "Deployment";
					helpVerbs[2] = "Learning Center";
					helpVerbs[3] = "Contact Support Service";

					// Construction is followed by Initialize, which takes this designer, the base
					// view control, the designer host, and the three values from the overridable
					// methods below.
					visualDesigner = new VisualDesigner(VSOLEServises);
					visualDesigner.Initialize(this, Control, 
						this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as System.ComponentModel.Design.IDesignerHost, 
						this.GetDesignerName(), this.SupportBottomDesigner(), this.SupportTopPanel());

					// Hooked only after visualDesigner exists, because every BeforeExecute handler
					// forwards to it. If VisualDesigner construction or Initialize throws, this
					// call is skipped, the error is shown in a message box, and designer loading
					// goes on.
					this.ConnectToEditCommands();
				}
				catch (System.Exception ex)
				{
					System.Windows.Forms.MessageBox.Show(new MainWindow(this.GetHWND()), ex.Message, "ObroVik for Microsoft Office and .NET", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				}
			}

			// TrialPopup.IsTrialPopupShown is process-wide. It is set before the timer starts, so
			// only the first designer to initialize schedules the dialog, and designers opened
			// later or at the same time do not.
			if (!TrialPopup.IsTrialPopupShown)
			{
				TrialPopup.IsTrialPopupShown = true;

				licenseTimer = new System.Windows.Forms.Timer();
				// The 2000 ms interval delays the dialog by two seconds, so it appears after the
				// designer has finished loading rather than during Initialize.
				licenseTimer.Interval = 2000;
				licenseTimer.Tick += new System.EventHandler(this.licenseTimer_Tick);
				licenseTimer.Enabled = true;
			}
		}

		/// <summary>
		/// Overridable hooks whose results go straight into VisualDesigner.Initialize. A derived
		/// designer changes the designer name or the two layout flags by overriding them.
		/// </summary>
		protected virtual string GetDesignerName()
		{
			return "ExcelWorksheetModule";
		}

		protected virtual bool SupportBottomDesigner()
		{
			return true;
		}

		protected virtual bool SupportTopPanel()
		{
			return true;
		}

		/// <summary>
		/// Only ViewTechnology.Default is offered, which is the technology GetView below answers
		/// for.
		/// </summary>
		System.ComponentModel.Design.ViewTechnology[] System.ComponentModel.Design.IRootDesigner.SupportedTechnologies
		{
			get
			{
				return new System.ComponentModel.Design.ViewTechnology[] { System.ComponentModel.Design.ViewTechnology.Default };
			}
		}

		/// <summary>
		/// The technology argument is not examined. The visual designer's view is returned when it
		/// was built, otherwise the base designer's Control.
		/// </summary>
		object System.ComponentModel.Design.IRootDesigner.GetView(System.ComponentModel.Design.ViewTechnology technology)
		{
			if (visualDesigner != null)
				return visualDesigner.View;
			return Control;
		}

		/// <summary>
		/// Reads EmbeddedDesignerEnabled from the per-user settings key. A missing key or a missing
		/// value counts as enabled, because the default passed to GetValue is 1 and the method ends
		/// with true. Only a stored value of exactly 1 enables the designer; 0 or any other integer
		/// disables it. The 'using' block disposes the registry wrapper.
		/// </summary>
		private bool IsEmbeddedDesignerEnabled()
		{
			using (ObroVik.Projects.Common.OBDELIXRegistry registry = ObroVik.Projects.Common.OBDELIXRegistry.CurrentUser.OpenKey("SOFTWARE\\ObroVik\\User Settings\\ObroVik 9 for Microsoft Office and .NET\\", false))
			{
				if (registry.CurrentKey != null)
					return ((int)registry.CurrentKey.GetValue("EmbeddedDesignerEnabled", 1) == 1);
			}
			return true;
		}

		/// <summary>
		/// False whenever there is no visual designer, so the Help Panel verb shows unchecked in
		/// that case.
		/// </summary>
		protected bool IsHelpPanelVisible()
		{
			return ((visualDesigner != null) && visualDesigner.IsHelpPanelVisible);
		}

		/// <summary>
		/// Updates available verbs in accordance with commands statuses.
		/// </summary>
		public virtual bool QueryCommandStatus(uint commandId)
		{
			// Each status query also refreshes the Help Panel check mark from the visual designer.
			// It returns true for the add commands listed and for 0x0129, and false for the help
			// panel ID and any unknown ID, regardless of the edition or the verb list shown.
			if (this.helpPanelVerb != null)
				this.helpPanelVerb.Checked = this.IsHelpPanelVisible();
			switch (commandId)
			{
				case 0x0108: // cmdidAddCommandBar
				case 0x0109: // cmdidAddMainMenu
				case 0x0110: // cmdidAddContextMenu
				case 0x0111: // cmdidAddOlExplorerCommandBar
				case 0x0112: // cmdidAddOlExplorerMainMenu
				case 0x0113: // cmdidCommandBarAddOlInspectorCommandBar
				case 0x0114: // cmdidCommandBarAddOlInspectorMainMenu
				case 0x0115: // cmdidAddBuiltInControl
				case 0x0116: // cmdidAddShortcut
				case 0x0117: // cmdidAddOlShortcut
				case 0x0118: // cmdidAddRibbonTab
				case 0x0119: // cmdidAddRibbonCommand
				case 0x0120: // cmdidAddRibbonQuickAccessToolbar
				case 0x0121: // cmdidAddRibbonOfficeMenu
				case 0x0122: // cmdidAddRibbonContextMenu
				case 0x0123: // cmdidAddRibbonBackstageView
				case 0x0124: // cmdidAddSolutionModule
				case 0x0129:
					return true;
				case 0x0333: // cmdidHelpPanel
					return false;
				default:
					return false; 
			}
		}

		/// <summary>
		/// Executes the verb
		/// </summary>
		/// <param name="commandId">Command's ID</param>
		public virtual void VerbCommandExecute(uint commandId)
		{
			// Maps command IDs to the same handlers the verbs use, and also to the Outlook
			// explorer, inspector and shortcut creators, which have no verb. An unknown ID does
			// nothing.
			switch (commandId) 
			{ 
				case 0x0108: // cmdidAddCommandBar
					this.OnVerbAddCommandBar(this, System.EventArgs.Empty);
					break;
				case 0x0109: // cmdidAddMainMenu
					this.OnVerbAddMainMenu(this, System.EventArgs.Empty);
					break; 
				case 0x0110: // cmdidAddContextMenu
					this.OnVerbAddContextMenu(this, System.EventArgs.Empty);
					break; 
				case 0x0111: // cmdidAddOlExplorerCommandBar
					this.OnVerbAddOlExplorerCommandBar(this, System.EventArgs.Empty);
					break;
				case 0x0112: // cmdidAddOlExplorerMainMenu
					this.OnVerbAddOlExplorerMainMenu(this, System.EventArgs.Empty);
					break; 
				case 0x0113: // cmdidAddOlInspectorCommandBar
					this.OnVerbAddOlInspectorCommandBar(this, System.EventArgs.Empty);
					break;
				case 0x0114: // cmdidAddOlInspectorMainMenu
					this.OnVerbAddOlInspectorMainMenu(this, System.EventArgs.Empty);
					break; 
				case 0x0115: // cmdidAddBuiltInControl
					this.OnVerbAddBuiltInControl(this, System.EventArgs.Empty);
					break;
				case 0x0116: // cmdidAddShortcut
					this.OnVerbAddShortcut(this, System.EventArgs.Empty);
					break;
				case 0x0117: // cmdidAddOlShortcut
					this.OnVerbAddOlShortcut(this, System.EventArgs.Empty);
					break;
				case 0x0118: // cmdidAddRibbonTab
					this.OnVerbAddRibbonTab(this, System.EventArgs.Empty);
					break;
				case 0x0119: // cmdidAddRibbonCommand
					this.OnVerbAddRibbonCommand(this, System.EventArgs.Empty);
					break;
				case 0x0120: // cmdidAddRibbonQuickAccessToolbar
					this.OnVerbAddRibbonQAT(this, System.EventArgs.Empty);
					break;
				case 0x0121: // cmdidAddRibbonOfficeMenu
					this.OnVerbAddRibbonOfficeMenu(this, System.EventArgs.Empty);
					break;
				case 0x0122: // cmdidAddRibbonContextMenu
					this.OnVerbAddRibbonContextMenu(this, System.EventArgs.Empty);
					break;
				case 0x0123: // cmdidAddRibbonBackstageView
					this.OnVerbAddRibbonBackstageView(this, System.EventArgs.Empty);
					break;
				case 0x0124: // cmdidAddSolutionModule
					this.OnVerbAddSolutionModule(this, System.EventArgs.Empty);
					break;
				case 0x0129:
					// Unlike OnVerbAutoArrange, this case does not toggle anything. It reads the
					// visual designer's current auto-arrange state and copies it to the verb's
					// check mark and to the component tray.
					if (this.visualDesigner != null)
					{
						bool isAutoArrange = this.visualDesigner.IsAutoArrange;
						if (this.autoArrangeVerb != null)
							this.autoArrangeVerb.Checked = isAutoArrange;
						// The base Control is used only when it is a ComponentTray. For any other
						// control the cast yields null and only the verb mark is updated.
						System.Windows.Forms.Design.ComponentTray tray = this.Control as System.Windows.Forms.Design.ComponentTray;
						// AutoArrange is written only when it differs, so a status refresh does
						// not set the tray again with the value it already has.
						if ((tray != null) && (tray.AutoArrange != isAutoArrange))
						{
							tray.AutoArrange = isAutoArrange;
						}
					}
					break;
				default:
					break; 
			}
		}

		/// <summary>
		/// Flips the visual designer's flag and nothing else. The verb mark and the tray pick up
		/// the new state through command 0x0129 in VerbCommandExecute.
		/// </summary>
		private void OnVerbAutoArrange(object sender, System.EventArgs e)
		{
			if (this.visualDesigner != null)
				this.visualDesigner.IsAutoArrange = !this.visualDesigner.IsAutoArrange;
		}

		/// <summary>
		/// Turns On/Off the Getting Started Help Panel 
		/// </summary>
		protected void OnVerbHelpPanel(object sender, System.EventArgs e)
		{
			// Flips visibility on the visual designer. The check mark follows through
			// IHelpPanel.VisibleChanged and QueryCommandStatus.
			if (this.visualDesigner != null)
				this.visualDesigner.IsHelpPanelVisible = !this.visualDesigner.IsHelpPanelVisible;
		}

		/// <summary>
		/// Returns the field itself, so changes the caller makes to the list are seen by this
		/// designer too.
		/// </summary>
		System.Collections.SortedList IHelpPanel.GetVerbs()
		{
			return this.helpVerbs;
		}
		
		/// <summary>
		/// The visible argument is not used. The check mark is read back from the visual designer,
		/// so both always show the same state.
		/// </summary>
		void IHelpPanel.VisibleChanged(bool visible)
		{
			if (visualDesigner != null && this.helpPanelVerb != null)
				this.helpPanelVerb.Checked = visualDesigner.IsHelpPanelVisible;
		}
		
		/// <summary>
		/// index is a key from helpVerbs. Cases 0 and 1 pass one topic argument when DTE.Version is
		/// exactly "10.0" and another for every other version. Case 3 appends Environment.TickCount
		/// at call time, so its argument differs on each call. An index outside 0 to 3 does
		/// nothing, and every exception is swallowed so that a help failure never reaches the
		/// designer.
		/// </summary>
		void IHelpPanel.ExecuteVerb(int index)
		{
			try
			{
				EnvDTE.ProjectItem projectItem = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
				if (projectItem != null)
				{
					switch (index)
					{
						case 0:
							if (projectItem.DTE.Version == "10.0")
								ObroVik.Projects.Common.Utilities.StartHelpProcess(projectItem.DTE.Version, "ObdelixNetOfficeAddinSample", "office");
							else
								ObroVik.Projects.Common.Utilities.StartHelpProcess(projectItem.DTE.Version, "573e5146-2e23-4027-ba37-bcef465c6d44", "office");

							break;
						case 1:
							if (projectItem.DTE.Version == "10.0")
								ObroVik.Projects.Common.Utilities.StartHelpProcess(projectItem.DTE.Version, "ObdelixNetDeployment", "office");
							else
								ObroVik.Projects.Common.Utilities.StartHelpProcess(projectItem.DTE.Version, "4b033ade-a33b-4fd3-b0ab-f139a0b79973", "office");

							break;
						case 2:
							ObroVik.Projects.Common.Utilities.StartHelpProcess(projectItem.DTE.Version, "http://www.vendor.example/learning-center/office.php", "office");
							break;
						case 3:
							ObroVik.Projects.Common.Utilities.StartHelpProcess(projectItem.DTE.Version, "mailto:support@vendor.example?subject=Product%20feedback:%20Trial%20{ID:" + System.Environment.TickCount.ToString() + "}", string.Empty);
							break;
					}
				}
			}
			catch (System.Exception) { }
		}

		/// <summary>
		/// Finds the specified workbook in the collection of open workbooks. 
		/// </summary>
		/// <param name="collection">Collection of Excel workbooks (Excel.Application().Workbooks)</param>
		/// <param name="docFullName">The full file name of required document (E.g. c:\ExcelAddInProject\OBDELIXExcelWorkbook1.xls)</param>
		public object FindDocument(object collection, string docFullName)
		{
			// Looks up a workbook by full path among Excel's open workbooks through late-bound
			// Count and 1-based Item calls. Each non-matching workbook wrapper is released in the
			// finally of its own iteration. The matching one is returned unreleased, so the caller
			// owns it and must release it. Items whose lookup or FullName read throws are skipped.
			// An empty collection or no match returns null.
			int documentsCount = 0;
			object doc = null;
			bool match = false;

			documentsCount = System.Convert.ToInt32(collection.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, collection, null));
			for (int i = 1; i <= documentsCount; i++)
			{
				doc = null;
				try
				{
					doc = collection.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, collection, new object[] { i });
					if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(System.Convert.ToString(doc.GetType().InvokeMember("FullName", System.Reflection.BindingFlags.GetProperty, null, doc, null)), docFullName))
					{
						// match must be set before the return, because the finally still runs
						// after the return statement and would otherwise release the very object
						// being handed back.
						match = true;
						return doc;
					}
				}
				catch {}
				finally
				{
					if ((doc != null) && (!match))
						System.Runtime.InteropServices.Marshal.ReleaseComObject(doc);
				}
			}
			return null;
		}

		/// <summary>
		/// Retrieves a collection of names of available MSForms controls, which are placed on the worksheet module.
		/// </summary>
		/// <param name="listBox">A ListBox control to display the retrieved items</param>
		/// <param name="control">ObroVik.MSO.ADXMSFormsControl object</param>
		public void ScanMSFormsControls(System.Windows.Forms.ListBox listBox, ObroVik.MSO.ADXMSFormsControl control)
		{
			// Returns quietly when the module has no document or no worksheet yet. It throws
			// ApplicationException when the DTE is missing, the workbook is not in the active
			// project, or the Excel check fails. It then attaches to a running Excel or starts
			// one, opens the workbook unless it is already open, and lists the Name of every OLE
			// shape on the sheet whose ProgId matches the control's version-independent ProgID.
			if (((ObroVik.MSO.OBDELIXDocumentModule)instance).GetDocumentName() == string.Empty)
				return;
			if (instance.Worksheet == string.Empty)
				return;

			this.GetDTE();
			if(this.DTEObj == null)
				throw(new System.ApplicationException("Error: The active process of Visual Studio is not found."));

            this.GetFullItemName(((ObroVik.MSO.OBDELIXDocumentModule)instance).GetDocumentName());
			if(this.ItemFullName == string.Empty)
                throw(new System.ApplicationException("Error: The '" + ((ObroVik.MSO.OBDELIXDocumentModule)instance).GetDocumentName() + "' document is not found."));

			if (!ObroVik.Projects.Common.Utilities.IsMSAppInstalled("{00020813-0000-0000-C000-000000000046}"))
				throw(new System.ApplicationException("Error: Microsoft Excel application is not installed."));
				
			int i = 0, count = 0;
			string shapeType;
			string name;
			bool isNewInstance = true;
			bool isNewDocument = false;
			object excelApplication = null, excelWorkbooks = null, excelWorkbook = null, excelWorksheets = null;
			object excelWorksheet = null, excelShapes = null, excelShape = null, excelOleFormat = null, excelOleObject = null;
			object excelOleObjObject = null;
			// The ProgID is looked up in a shared table at the position IndexOfApp gives for the
			// Excel host, and the same string is used both to attach and to create.
			string excelApp = ObroVik.Projects.Common.OBDELIXConstants.obdelixOfficeProgIDs[ObroVik.Projects.Common.Utilities.IndexOfApp(ObroVik.Projects.Common.OBDELIXHostApplication.OfficeExcel)];
			try
			{
				// GetActiveObject throws when no instance is registered as running. The exception
				// is swallowed, so a null result means "start a new one".
				try
				{
					//Application object
					excelApplication = System.Runtime.InteropServices.Marshal.GetActiveObject(excelApp);
				}
				catch {}

				// isNewInstance records ownership, so the finally quits Excel only when this
				// method started it and leaves a user's running Excel open.
				if (excelApplication != null)
					isNewInstance = false;
				else
					excelApplication = System.Activator.CreateInstance(System.Type.GetTypeFromProgID(excelApp));
				
				try
				{
					//WorkBooks object
					excelWorkbooks = excelApplication.GetType().InvokeMember("Workbooks", System.Reflection.BindingFlags.GetProperty, null, excelApplication, null);
					
					//Workbook object
					excelWorkbook = this.FindDocument(excelWorkbooks, this.ItemFullName);
					// A workbook that was not already open is opened here and flagged, so the
					// finally closes it again. A workbook the user had open stays open.
					if(excelWorkbook == null)
					{
						isNewDocument = true;
						excelWorkbook = excelWorkbooks.GetType().InvokeMember("Open", System.Reflection.BindingFlags.InvokeMethod, null, 
							excelWorkbooks, new object[] { this.ItemFullName });
					}
					//WorkSheets object
					excelWorksheets = excelWorkbook.GetType().InvokeMember("Worksheets", System.Reflection.BindingFlags.GetProperty, null, excelWorkbook, null);

					// WorkSheet object
					excelWorksheet = excelWorksheets.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, excelWorksheets, new object[] { instance.Worksheet });
				}
				catch {}

				// Any failure in the chain above, including a workbook that fails to open, is
				// swallowed and leaves excelWorksheet null. It then surfaces as this single
				// "worksheet is not found" error.
				if (excelWorksheet == null)
					throw(new System.ApplicationException("Error: The '" + instance.Worksheet + "' worksheet is not found."));

				count = 0;
				//
				listBox.BeginUpdate();
				excelShapes = excelWorksheet.GetType().InvokeMember("Shapes", System.Reflection.BindingFlags.GetProperty, null, excelWorksheet, null);
				count = System.Convert.ToInt32(excelShapes.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, excelShapes, null));
				for (i = 1; i <= count; i++)
				{
					try
					{
						excelShape = null;
						excelOleFormat = null;
						shapeType = string.Empty;
						try
						{
							excelShape = excelShapes.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod, null, excelShapes, new object[] { i });
							excelOleFormat = excelShape.GetType().InvokeMember("OLEFormat", System.Reflection.BindingFlags.GetProperty, null, excelShape, null);
							//
							shapeType = System.Convert.ToString(excelOleFormat.GetType().InvokeMember("ProgId", System.Reflection.BindingFlags.GetProperty, null, excelOleFormat, null));
						}
						catch {}

						// A shape whose OLEFormat or ProgId cannot be read leaves shapeType empty
						// and is skipped. The 'continue' still runs the finally below, so that
						// shape's wrappers are released.
						if ((shapeType == null) ||(shapeType == string.Empty))
							continue;

						// A result other than -1 from IndexOfOBDELIXString counts as a match, so
						// the test searches for the version-independent ProgID inside the shape's
						// ProgId.
						if (ObroVik.Projects.Common.Utilities.IndexOfOBDELIXString(shapeType, control.GetVersionIndependentProgID()) != -1)
						{
							excelOleObject = null;
							try
							{
								// Two unwrapping steps: OLEFormat.Object returns the sheet's OLE
								// object, and that object's Object property is the control whose
								// Name is listed. Each layer is released in its own finally,
								// innermost first.
								excelOleObject = excelOleFormat.GetType().InvokeMember("Object", System.Reflection.BindingFlags.GetProperty, null, excelOleFormat, null);
								if (excelOleObject != null)
								{
									excelOleObjObject = null;
									try
									{
										excelOleObjObject = excelOleObject.GetType().InvokeMember("Object", System.Reflection.BindingFlags.GetProperty, null, excelOleObject, null);
										name = System.Convert.ToString(excelOleObjObject.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, excelOleObjObject, null));
										listBox.Items.Add(name);
									}
									finally
									{
										if (excelOleObjObject != null)
											System.Runtime.InteropServices.Marshal.ReleaseComObject(excelOleObjObject);
									}
								}
							}
							finally
							{
								if (excelOleObject != null)
									System.Runtime.InteropServices.Marshal.ReleaseComObject(excelOleObject);
							}
						}
					}
					finally
					{
						// Runs for every shape, whether matched, skipped or failed, so no
						// per-shape COM wrapper outlives its loop pass.
						if (excelOleFormat != null)
							System.Runtime.InteropServices.Marshal.ReleaseComObject(excelOleFormat);
						if (excelShape != null)
							System.Runtime.InteropServices.Marshal.ReleaseComObject(excelShape);
					}
				}
			}
			finally
			{
				// Teardown goes from the innermost objects outwards: shapes, worksheet, workbook
				// (closed first if this method opened it), the Worksheets and Workbooks
				// collections, and finally the application (quit first if this method started it).
				// The three Type.Missing arguments leave Workbook.Close's optional parameters
				// unspecified.
				listBox.EndUpdate();
				if (excelShapes != null)
					System.Runtime.InteropServices.Marshal.ReleaseComObject(excelShapes);
				if (excelWorksheet != null)
					System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorksheet);
				if (excelWorkbook != null)
				{
					if (isNewDocument)
						excelWorkbook.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, excelWorkbook, new object[] { System.Type.Missing, System.Type.Missing, System.Type.Missing });
					System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbook);
				}
				if (excelWorksheets != null)
					System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorksheets);
				if (excelWorkbooks != null)
					System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbooks);
				if (excelApplication != null)
				{
					if (isNewInstance)
						excelApplication.GetType().InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, null, excelApplication, null);
					System.Runtime.InteropServices.Marshal.ReleaseComObject(excelApplication);
				}
				
			}
		}
	
		/// <summary>
		/// Retrieves a collection of names of available properties, which have been assigned to the document.
		/// </summary>
		/// <param name="listBox">A ListBox control to display the retrieved items</param>
		/// <param name="documentName">The document name</param>
		/// <param name="values">Collection of the property values</param>
		public void ScanProperties(System.Windows.Forms.ListBox listBox, string documentName, System.Collections.ArrayList values)
		{
			// Fills listBox with custom document property names and values with their values, one
			// entry each for every property with a non-empty name, so item k of the list box pairs
			// with entry k of values when both start empty. A property that throws ends the loop
			// through the outer empty catch, and the properties after it are not listed.
			if (documentName == string.Empty)
				return;

			this.GetDTE();
			if(this.DTEObj == null)
				throw(new System.ApplicationException("Error: The active process of Visual Studio is not found."));

			// The lookup uses the document name stored on the module, while the error message
			// below quotes the documentName argument.
			this.GetFullItemName(((ObroVik.MSO.OBDELIXDocumentModule)instance).GetDocumentName());
			if(this.ItemFullName == string.Empty)
                throw(new System.ApplicationException("Error: The '" + documentName + "' workbook is not found."));

			if (!ObroVik.Projects.Common.Utilities.IsMSAppInstalled("{00020813-0000-0000-C000-000000000046}"))
				throw(new System.ApplicationException("Error: Microsoft Excel application is not installed."));

			int i = 0, count = 0;
			string name;
			object value;
			bool isNewInstance = true, isNewDocument = false;
			object excelApplication = null, excelWorkbooks = null, excelWorkbook = null, excelProperties = null;
			object excelProperty = null;
			string excelApp = ObroVik.Projects.Common.OBDELIXConstants.obdelixOfficeProgIDs[ObroVik.Projects.Common.Utilities.IndexOfApp(ObroVik.Projects.Common.OBDELIXHostApplication.OfficeExcel)];
			try
			{
				try
				{
					//Application object
					excelApplication = System.Runtime.InteropServices.Marshal.GetActiveObject(excelApp);
				}
				catch (System.Exception){}

				// The same ownership rule as in ScanMSFormsControls: only an Excel instance
				// started here is quit in the finally.
				if (excelApplication != null)
					isNewInstance = false;
				else
					excelApplication = System.Activator.CreateInstance(System.Type.GetTypeFromProgID(excelApp));

				count = 0;
				//
				try
				{
					//Workbooks object
					excelWorkbooks = excelApplication.GetType().InvokeMember("Workbooks", System.Reflection.BindingFlags.GetProperty, null, excelApplication, null);
					//Workbook object
					excelWorkbook = this.FindDocument(excelWorkbooks, this.ItemFullName);
					if (excelWorkbook == null)
					{
						isNewDocument = true;
						excelWorkbook = excelWorkbooks.GetType().InvokeMember("Open", System.Reflection.BindingFlags.InvokeMethod, null, 
						excelWorkbooks, new object[] { this.ItemFullName });
					}
					//CustomDocumentProperties object
					excelProperties = excelWorkbook.GetType().InvokeMember("CustomDocumentProperties", System.Reflection.BindingFlags.GetProperty, null, excelWorkbook, null);
					count = System.Convert.ToInt32(excelProperties.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, excelProperties, null));

					// BeginUpdate is called inside the try, while EndUpdate sits in the finally
					// and runs even if opening the workbook failed before this line.
					listBox.BeginUpdate();
					//
					for (i = 1; i <= count; i++)
					{
						value = null;
						excelProperty = null;
						name = string.Empty;
						try
						{
							excelProperty = excelProperties.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, excelProperties, new object[] { i });
							name = System.Convert.ToString(excelProperty.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, excelProperty, null));
							value = excelProperty.GetType().InvokeMember("Value", System.Reflection.BindingFlags.GetProperty, null, excelProperty, null);
							// The name and the value are added together or not at all, which keeps
							// the two collections aligned index by index.
							if ((name != string.Empty) && (name != null))
							{
								listBox.Items.Add(name);
								values.Add(value);
							}
						}
						finally
						{
							if (excelProperty != null)
								System.Runtime.InteropServices.Marshal.ReleaseComObject(excelProperty);
						}
					}
				}
				catch {}
			}
			finally
			{
				// The workbook is closed only when this method opened it, and the application is
				// quit only when this method started it. Every wrapper is released in both cases.
				listBox.EndUpdate();
				if (excelProperties != null)
					System.Runtime.InteropServices.Marshal.ReleaseComObject(excelProperties);

				if (excelWorkbook != null)
				{
					if (isNewDocument)
						excelWorkbook.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, excelWorkbook, new object[] { System.Type.Missing, System.Type.Missing, System.Type.Missing });
					System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbook);
				}
				
				if (excelWorkbooks != null)
					System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbooks);
				
				if (excelApplication != null)
				{
					if (isNewInstance)
						excelApplication.GetType().InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, null, excelApplication, null);
					System.Runtime.InteropServices.Marshal.ReleaseComObject(excelApplication);
				}
			}
		}

		/// <summary>
		/// Retrieves a collection of names of available worksheets with wich you can link the specified workbook.
		/// </summary>
		/// <param name="listBox">A ListBox control to display the retrieved items</param>
		/// <param name="documentName">The document name</param>
		public void ScanWorksheets(System.Windows.Forms.ListBox listBox, string documentName)
		{
			// Lists the names of the workbook's worksheets, leaving out any sheet whose name
			// compares equal to documentName. Errors while reaching the workbook are swallowed and
			// leave count at 0, which ends the method early with no items. The early return still
			// runs the finally, so Excel is cleaned up.
			if (documentName == string.Empty)
				return;

			this.GetDTE();
			if(this.DTEObj == null)
				throw(new System.ApplicationException("Error: The active process of Visual Studio is not found."));

			this.GetFullItemName(documentName);
			if(this.ItemFullName == string.Empty)
                throw(new System.ApplicationException("Error: The '" + documentName + "' workbook is not found."));

			if (!ObroVik.Projects.Common.Utilities.IsMSAppInstalled("{00020813-0000-0000-C000-000000000046}"))
				throw(new System.ApplicationException("Error: Microsoft Excel application is not installed."));

			int i = 0, count = 0;
			string name;
			bool isNewInstance = true, isNewDocument = false;
			object excelApplication = null, excelWorkbook = null, excelWorksheets = null;
			object excelWorksheet = null, excelWorkbooks = null;
			string excelApp = ObroVik.Projects.Common.OBDELIXConstants.obdelixOfficeProgIDs[ObroVik.Projects.Common.Utilities.IndexOfApp(ObroVik.Projects.Common.OBDELIXHostApplication.OfficeExcel)];
			try
			{
				try
				{
					//Application object
					excelApplication = System.Runtime.InteropServices.Marshal.GetActiveObject(excelApp);
				}
				catch (System.Exception){}

				if (excelApplication != null)
					isNewInstance = false;
				else
					excelApplication = System.Activator.CreateInstance(System.Type.GetTypeFromProgID(excelApp));

				count = 0;

				//
				try
				{
					//Workbooks object
					excelWorkbooks = excelApplication.GetType().InvokeMember("Workbooks", System.Reflection.BindingFlags.GetProperty, null, excelApplication, null);
					//Workbook object
					excelWorkbook = this.FindDocument(excelWorkbooks, this.ItemFullName);
					if(excelWorkbook == null)
					{
						isNewDocument = true;
						excelWorkbook = excelWorkbooks.GetType().InvokeMember("Open", System.Reflection.BindingFlags.InvokeMethod, null, excelWorkbooks, 
							new object[] { this.ItemFullName });
					}
					//WorkSheets object
					excelWorksheets = excelWorkbook.GetType().InvokeMember("Worksheets", System.Reflection.BindingFlags.GetProperty, null, excelWorkbook, null);
					count = System.Convert.ToInt32(excelWorksheets.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, excelWorksheets, null));
				}
				catch{}

				// The return exits through the finally, so a workbook or Excel instance started
				// here is still closed.
				if (count == 0)
					return;

				//
				listBox.BeginUpdate();
				for (i = 1; i <= count; i++)
				{
					try
					{
						excelWorksheet = null;
						name = string.Empty;
						try
						{
							excelWorksheet = excelWorksheets.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, excelWorksheets, new object[] { i });
							//Name of worksheets
							name = System.Convert.ToString(excelWorksheet.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, excelWorksheet, null));
							// A sheet named the same as the document is blanked here and then
							// skipped by the empty-name check below.
							if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(name, documentName))
								name = string.Empty;
						}
						catch {}

						if ((name != null) && (name != string.Empty))
							listBox.Items.Add(name);
					}
					finally
					{
						if (excelWorksheet != null)
							System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorksheet);
					}
				}
			}
			finally
			{
				listBox.EndUpdate();
				if (excelWorkbook != null)
				{
					if (isNewDocument)
						excelWorkbook.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, excelWorkbook, new object[] { System.Type.Missing, System.Type.Missing, System.Type.Missing });
					System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbook);
				}
				if (excelWorksheets != null)
					System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorksheets);
				if (excelWorkbooks != null)
					System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbooks);

				if (excelApplication != null)
				{
					if (isNewInstance)
						excelApplication.GetType().InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, null, excelApplication, null);
					System.Runtime.InteropServices.Marshal.ReleaseComObject(excelApplication);
				}
			}
		}

		/// <summary>
		/// Looks for the design-time "Modifiers" property, of type CodeDom MemberAttributes, and
		/// sets it to Private when it differs, so the component's generated field is private. A
		/// component without the property is left alone, and any exception is swallowed.
		/// </summary>
		private void SetPrivateModifier(object component)
		{
			try
			{
				System.ComponentModel.PropertyDescriptorCollection props = System.ComponentModel.TypeDescriptor.GetProperties(component);
				foreach (System.ComponentModel.PropertyDescriptor prop in props)
				{
					if (prop.Name == "Modifiers")
					{
						if (((System.CodeDom.MemberAttributes)prop.GetValue(component)) != System.CodeDom.MemberAttributes.Private)
						{
							prop.SetValue(component, System.CodeDom.MemberAttributes.Private);
						}
					}
				}
			}
			catch{}
		}

		/// <summary>
		/// Creates the component through the host and commits the caller's transaction at once. On
		/// failure it cancels the transaction, reports the message with the IDE main window as
		/// owner, and returns null. Because the transaction is already finished here, the property
		/// values and selection the callers set afterwards are applied outside it, and the callers'
		/// using blocks dispose a completed transaction. ComponentAdding may throw from inside
		/// host.CreateComponent, and that lands in this catch.
		/// </summary>
		private System.ComponentModel.IComponent CreateComponent(System.ComponentModel.Design.IDesignerHost host, System.ComponentModel.Design.DesignerTransaction transaction, System.Type t)
		{
			System.ComponentModel.IComponent newComponent  = null;
			try
			{
				newComponent = host.CreateComponent(t);
				transaction.Commit();
			}
			catch(System.Exception ex)
			{
				transaction.Cancel();
				// The owner window comes from this.project, which only the Verbs getter assigns.
				System.Windows.Forms.MessageBox.Show(new MainWindow((System.IntPtr)this.project.DTE.MainWindow.HWnd), 
					ex.Message, 
					"ObroVik for Microsoft Office and .NET",
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Error);
			}
			return newComponent;
		}

		/// <summary>
		/// Same pattern as CreateComponent: destroy, commit, or cancel and report the error.
		/// Nothing is returned, so the caller cannot tell whether the removal succeeded.
		/// </summary>
		private void DestroyComponent(System.ComponentModel.Design.IDesignerHost host, System.ComponentModel.Design.DesignerTransaction transaction, System.ComponentModel.IComponent component)
		{
			try
			{
				host.DestroyComponent(component);
				transaction.Commit();
			}
			catch(System.Exception ex)
			{
				transaction.Cancel();
				System.Windows.Forms.MessageBox.Show(new MainWindow((System.IntPtr)this.project.DTE.MainWindow.HWnd), 
					ex.Message, 
					"ObroVik for Microsoft Office and .NET",
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Implements the Add Solution Module command. Creating new instance of the ObroVik.MSO.ADXOLSolutionModule class.
		/// </summary>
		protected void OnVerbAddSolutionModule(object sender, System.EventArgs e)
		{
			// Template shared by the OnVerbAdd handlers. Get the designer host, create the
			// component inside a named transaction, select the new component, then set its
			// declaration to private. A missing host does nothing. The typeof expression is never
			// null, so the type check only matters in the variants that resolve the type by name
			// through host.GetType.
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				System.Type t = typeof(ObroVik.MSO.ADXOLSolutionModule);
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.ADXOLSolutionModule..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								// Selecting the new component makes it the current selection, so
								// the property grid shows it straight away.
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add CommandBar command. Creating new instance of the ObroVik.MSO.OBDELIXCommandBar class.
		/// </summary>
		protected void OnVerbAddCommandBar(object sender, System.EventArgs e)
		{
			// The generic template plus one step: a string CommandBarName property is set to the
			// site name. ComponentAdded has already run during CreateComponent, so this value is
			// written after any tag reset it made.
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				System.Type t = typeof(ObroVik.MSO.OBDELIXCommandBar);
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXCommandBar..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.PropertyDescriptor pdCBId =  
								System.ComponentModel.TypeDescriptor.GetProperties(newComponent)["CommandBarName"];
							if ((pdCBId != null) && (pdCBId.PropertyType == typeof(string) ))
							{
								// The command bar's name starts out equal to its site name, for
								// example "obdelixCommandBar1".
								pdCBId.SetValue(newComponent, newComponent.Site.Name);
							}
							
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}
            
		/// <summary>
		/// Implements the Add OlExplorerCommandBar command. Creating new instance of the ObroVik.MSO.OBDELIXOlExplorerCommandBar class.
		/// </summary>
		protected void OnVerbAddOlExplorerCommandBar(object sender, System.EventArgs e)
		{
			// The command bar template with one more step: a bool "Temporary" property, when
			// present, is set to true. No verb in the Verbs lists points here; VerbCommandExecute
			// reaches it by command ID.
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				System.Type t = typeof(ObroVik.MSO.OBDELIXOlExplorerCommandBar);
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXOlExplorerCommandBar..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.PropertyDescriptor pdCBId =  
								System.ComponentModel.TypeDescriptor.GetProperties(newComponent)["CommandBarName"];
							if ((pdCBId != null) && (pdCBId.PropertyType == typeof(string) ))
							{
								// The bar name starts out equal to the site name the host
								// assigned, as in OnVerbAddCommandBar.
								pdCBId.SetValue(newComponent, newComponent.Site.Name);
							}

							System.ComponentModel.PropertyDescriptor pdTemporary =  
								System.ComponentModel.TypeDescriptor.GetProperties(newComponent)["Temporary"];
							if ((pdTemporary != null) && (pdTemporary.PropertyType == typeof(bool) ))
							{
								pdTemporary.SetValue(newComponent, true);
							}

							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}
            
		/// <summary>
		/// Implements the Add OlInspectorCommandBar command. Creating new instance of the ObroVik.MSO.OBDELIXOlInspectorCommandBar class.
		/// </summary>
		protected void OnVerbAddOlInspectorCommandBar(object sender, System.EventArgs e)
		{
			// Same steps as the explorer command bar handler, applied to the inspector command bar
			// type: name from the site, Temporary set to true, select, make private.
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				System.Type t = typeof(ObroVik.MSO.OBDELIXOlInspectorCommandBar);
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXOlInspectorCommandBar..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.PropertyDescriptor pdCBId =  
								System.ComponentModel.TypeDescriptor.GetProperties(newComponent)["CommandBarName"];
							if ((pdCBId != null) && (pdCBId.PropertyType == typeof(string) ))
							{
								pdCBId.SetValue(newComponent, newComponent.Site.Name);
							}

							System.ComponentModel.PropertyDescriptor pdTemporary =  
								System.ComponentModel.TypeDescriptor.GetProperties(newComponent)["Temporary"];
							if ((pdTemporary != null) && (pdTemporary.PropertyType == typeof(bool) ))
							{
								pdTemporary.SetValue(newComponent, true);
							}

							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add BuiltInControl command. Creating new instance of the ObroVik.MSO.OBDELIXBuiltInControl class.
		/// </summary>
		protected void OnVerbAddBuiltInControl(object sender, System.EventArgs e)
		{
			// Plain template with no extra property defaults.
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				System.Type t = typeof(ObroVik.MSO.OBDELIXBuiltInControl);
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXBuiltInControl..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add Shortcut command. Creating new instance of the ObroVik.MSO.OBDELIXKeyboardShortcut class.
		/// </summary>
		protected void OnVerbAddShortcut(object sender, System.EventArgs e)
		{
			// Plain template. The transaction description names a different type from the one
			// created, which matters only where transaction names are shown, such as undo history.
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				System.Type t = typeof(ObroVik.MSO.OBDELIXKeyboardShortcut);
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXShortcut..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add OlShortcutManager command. Creating new instance of the ObroVik.MSO.OBDELIXOlBarShortcutManager class.
		/// </summary>
		protected void OnVerbAddOlShortcut(object sender, System.EventArgs e)
		{
			// Plain template. No verb in the Verbs lists points here; only VerbCommandExecute
			// calls it.
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				System.Type t = typeof(ObroVik.MSO.OBDELIXOlBarShortcutManager);
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXOlBarShortcutManager..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives a new ribbon component a caption equal to its site name, so it shows a caption as
		/// soon as it is created.
		/// </summary>
		private void SetRibbonDefault(ObroVik.MSO.IADXRibbonComponent ribbonControl, string name)
		{
			ribbonControl.Caption = name;
		}

		/// <summary>
		/// Implements the Add Ribbon Tab command. Creating new instance of the ObroVik.MSO.OBDELIXRibbonTab class.
		/// </summary>
		protected void OnVerbAddRibbonTab(object sender, System.EventArgs e)
		{
			// Ribbon template: select first, then set the caption from the site name, then make
			// the declaration private. The site name is read after CreateComponent, which has
			// already run ComponentAdded and assigned the ribbon Id.
			System.ComponentModel.Design.IDesignerHost host =
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as
				System.ComponentModel.Design.IDesignerHost;

			if (host != null)
			{
				System.Type t = typeof(ObroVik.MSO.OBDELIXRibbonTab);
				if (t != null)
				{
					using (System.ComponentModel.Design.DesignerTransaction transaction =
							  host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXRibbonTab..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[] { newComponent });
							}
							SetRibbonDefault(newComponent as ObroVik.MSO.IADXRibbonComponent, newComponent.Site.Name);
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add Ribbon Command command. Creating new instance of the ObroVik.MSO.OBDELIXRibbonCommand class.
		/// </summary>
		protected void OnVerbAddRibbonCommand(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host =
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as
				System.ComponentModel.Design.IDesignerHost;

			if (host != null)
			{
				System.Type t = typeof(ObroVik.MSO.OBDELIXRibbonCommand);
				if (t != null)
				{
					using (System.ComponentModel.Design.DesignerTransaction transaction =
							  host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXRibbonCommand..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[] { newComponent });
							}
							SetRibbonDefault(newComponent as ObroVik.MSO.IADXRibbonComponent, newComponent.Site.Name);
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add Ribbon QAT command. Creating new instance of the ObroVik.MSO.OBDELIXRibbonQuickAccessToolbar class.
		/// </summary>
		protected void OnVerbAddRibbonQAT(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host =
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as
				System.ComponentModel.Design.IDesignerHost;

			if (host != null)
			{
				// Unlike the other ribbon handlers, the type is resolved by name through the host,
				// and a null result skips creation. ComponentAdding refuses a second component of
				// the "qat" XmlType; CreateComponent then cancels the transaction and shows that
				// message.
				System.Type t = host.GetType("ObroVik.MSO.OBDELIXRibbonQuickAccessToolbar");
				if (t != null)
				{
					using (System.ComponentModel.Design.DesignerTransaction transaction =
							  host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXRibbonQuickAccessToolbar..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[] { newComponent });
							}
							SetRibbonDefault(newComponent as ObroVik.MSO.IADXRibbonComponent, newComponent.Site.Name);
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add Ribbon OfficeMenu command. Creating new instance of the ObroVik.MSO.OBDELIXRibbonOfficeMenu class.
		/// </summary>
		protected void OnVerbAddRibbonOfficeMenu(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host =
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as
				System.ComponentModel.Design.IDesignerHost;

			if (host != null)
			{
				// Ribbon template unchanged; the Office menu gets a caption equal to its site
				// name.
				System.Type t = typeof(ObroVik.MSO.OBDELIXRibbonOfficeMenu);
				if (t != null)
				{
					using (System.ComponentModel.Design.DesignerTransaction transaction =
							  host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXRibbonOfficeMenu..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[] { newComponent });
							}
							SetRibbonDefault(newComponent as ObroVik.MSO.IADXRibbonComponent, newComponent.Site.Name);
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add Ribbon ContextMenu command. Creating new instance of the ObroVik.MSO.OBDELIXRibbonContextMenu class.
		/// </summary>
		protected void OnVerbAddRibbonContextMenu(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host =
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as
				System.ComponentModel.Design.IDesignerHost;

			if (host != null)
			{
				// Ribbon template unchanged; the ribbon context menu gets its caption from the
				// site name.
				System.Type t = typeof(ObroVik.MSO.OBDELIXRibbonContextMenu);
				if (t != null)
				{
					using (System.ComponentModel.Design.DesignerTransaction transaction =
							  host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXRibbonContextMenu..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[] { newComponent });
							}
							SetRibbonDefault(newComponent as ObroVik.MSO.IADXRibbonComponent, newComponent.Site.Name);
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add Ribbon BackstageView command. Creating new instance of the ObroVik.MSO.OBDELIXBackstageView class.
		/// </summary>
		protected void OnVerbAddRibbonBackstageView(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host =
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as
				System.ComponentModel.Design.IDesignerHost;

			if (host != null)
			{
				// Ribbon template unchanged; the backstage view gets its caption from the site
				// name.
				System.Type t = typeof(ObroVik.MSO.OBDELIXBackstageView);
				if (t != null)
				{
					using (System.ComponentModel.Design.DesignerTransaction transaction =
							  host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXBackstageView..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[] { newComponent });
							}
							SetRibbonDefault(newComponent as ObroVik.MSO.IADXRibbonComponent, newComponent.Site.Name);
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add MainMenu command. Creating new instance of the ObroVik.MSO.OBDELIXMainMenu class.
		/// </summary>
		protected void OnVerbAddMainMenu(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				// Plain template with no extra property defaults.
				System.Type t = typeof(ObroVik.MSO.OBDELIXMainMenu);
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXMainMenu..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add ContextMenu command. Creating new instance of the ObroVik.MSO.OBDELIXContextMenu class.
		/// </summary>
		protected void OnVerbAddContextMenu(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				// The template with one extra step: a bool "Temporary" property, when present, is
				// set to true before the component is selected.
				System.Type t = typeof(ObroVik.MSO.OBDELIXContextMenu);
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXContextMenu..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.PropertyDescriptor pd =  
								System.ComponentModel.TypeDescriptor.GetProperties(newComponent)["Temporary"];
							if ((pd != null) && (pd.PropertyType == typeof(bool) ))
							{
								pd.SetValue(newComponent, true);
							}

							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}
    
		/// <summary>
		/// Implements the Add OlExplorerMainMenu command. Creating new instance of the ObroVik.MSO.OBDELIXOlExplorerMainMenu class.
		/// </summary>
		protected void OnVerbAddOlExplorerMainMenu(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				// Same Temporary step as the context menu. No verb in the Verbs lists points here;
				// VerbCommandExecute reaches it by command ID.
				System.Type t = typeof(ObroVik.MSO.OBDELIXOlExplorerMainMenu);
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXOlExplorerMainMenu..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.PropertyDescriptor pd =  
								System.ComponentModel.TypeDescriptor.GetProperties(newComponent)["Temporary"];
							if ((pd != null) && (pd.PropertyType == typeof(bool) ))
							{
								pd.SetValue(newComponent, true);
							}

							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}
            
		/// <summary>
		/// Implements the Add OlInspectorMainMenu command. Creating new instance of the ObroVik.MSO.OBDELIXOlInspectorMainMenu class.
		/// </summary>
		protected void OnVerbAddOlInspectorMainMenu(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				// Same as the explorer main menu handler, for the inspector main menu type, and
				// reached only through VerbCommandExecute.
				System.Type t = typeof(ObroVik.MSO.OBDELIXOlInspectorMainMenu);
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXOlInspectorMainMenu..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.PropertyDescriptor pd =  
								System.ComponentModel.TypeDescriptor.GetProperties(newComponent)["Temporary"];
							if ((pd != null) && (pd.PropertyType == typeof(bool) ))
							{
								pd.SetValue(newComponent, true);
							}

							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
							SetPrivateModifier(newComponent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Displays the trial popup dialog box. This is the method that is called after the designer has been loaded.
		/// </summary>
		private void licenseTimer_Tick(object sender, System.EventArgs e)
		{
			// Disabled first so the dialog appears once, even though the timer would keep firing
			// every two seconds. For the Express editions an expired license shows only the
			// warning and returns. Every other case, including a full edition whatever the license
			// state, shows the About dialog with status "Trial".
			licenseTimer.Enabled = false;

			if (hostEdition != VSHostEdition.FullVersion)
			{
				if(trialPeriodExpired)
				{
					System.Windows.Forms.MessageBox.Show(new MainWindow(this.GetHWND()), 
						"Your trial period has expired. You can either purchase a license or uninstall the ObroVik for Microsoft Office and .NET product.", 
						"ObroVik for Microsoft Office and .NET",
						System.Windows.Forms.MessageBoxButtons.OK,
						System.Windows.Forms.MessageBoxIcon.Warning);
					return;
				}
			}

			About about = new About();
			if (about != null)
			{
				about.Status = "Trial";
				// The dialog is modal and owned by the IDE main window through MainWindow, and it
				// is disposed once it closes.
				about.ShowDialog(new MainWindow(this.GetHWND()));
				about.Dispose();
			}
		}
		
		/// <summary>
		/// Executes the 'About' verb. Displays the 'About' window
		/// </summary>
		public void OnVerbAbout(object sender, System.EventArgs e)
		{
			// Shows the same About dialog as the timer, on demand, with the status set to "Trial".
			About about = new About();
			if(about != null)
			{
				about.Status = "Trial";
				about.ShowDialog(new MainWindow(this.GetHWND()));
				about.Dispose();
			}
		}

		/// <summary>
		/// Collects into listBox the file names of items whose extension matches either argument;
		/// for example "Book1.xls" gives ".xls" and is added when documentExt is ".xls". Items that
		/// do not match, such as a folder named "Docs" with no extension, are searched recursively.
		/// The extensions are compared with the leading dot that Path.GetExtension returns.
		/// </summary>
		private void ProcessItems(EnvDTE.ProjectItems rootObj, System.Windows.Forms.ListBox listBox, string documentExt, string templateExt)
		{
			int i;
			string strName;
			EnvDTE.ProjectItem aProjectItem = null;
			EnvDTE.ProjectItems aProjectItemCollection = null;

			aProjectItemCollection = rootObj;
			for (i = 1; i <= aProjectItemCollection.Count; i++)
			{
				aProjectItem = aProjectItemCollection.Item(i);
				strName = aProjectItem.Name;
				if ((ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(System.IO.Path.GetExtension(strName), templateExt)) ||
					(ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(System.IO.Path.GetExtension(strName), documentExt)))
					listBox.Items.Add(System.IO.Path.GetFileName(strName));
				else
					this.ProcessItems(aProjectItem.ProjectItems, listBox, documentExt, templateExt); 
			}
		}

		/// <summary>
		/// Retrieves a collection of file names of all available documents and templates added to the current project.
		/// </summary>
		/// <param name="listBox">A ListBox control to display the retrieved items</param>
		/// <param name="documentExt">The file extension for Excel document files</param>
		/// <param name="templateExt">The file extension for Excel template files</param>
		public void ScanDocuments(System.Windows.Forms.ListBox listBox, string documentExt, string templateExt)
		{
			// Nothing happens without an active project. GetActiveProject still throws when the
			// DTE is missing, and the update bracket guarantees EndUpdate once BeginUpdate has
			// run.
			EnvDTE.Project aProject = this.GetActiveProject();
			if(aProject != null)
			{
				try
				{
					listBox.BeginUpdate();
					this.ProcessItems(aProject.ProjectItems, listBox, documentExt, templateExt); 
				}
				finally
				{
					listBox.EndUpdate();
				}
			}
		}
		
		/// <summary>
		/// Removes the first item at a given level whose file-name part matches. ProjectItem.Remove
		/// takes the item out of the project without deleting the file. As in ProcessItems, the
		/// return ends only the current recursion level, so the caller's loop keeps searching.
		/// </summary>
		private void RemoveItem(EnvDTE.ProjectItems rootObj, string itemName)
		{
			int i;
			EnvDTE.ProjectItem aProjectItem = null;
			EnvDTE.ProjectItems aProjectItemCollection = null;

			aProjectItemCollection = rootObj;
			for (i = 1; i <= aProjectItemCollection.Count; i++)
			{
				aProjectItem = aProjectItemCollection.Item(i);
				if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(System.IO.Path.GetFileName(aProjectItem.Name), itemName))
				{ 
					aProjectItem.Remove();
					return;
				}
				else
					this.RemoveItem(aProjectItem.ProjectItems, itemName); 
			}
		}

		/// <summary>
		/// Adds an existing XLS or XLT to the Project Items in the Solution Explorer.
		/// </summary>
		/// <param name="fileName">The full file name (E.g. c:\ExcelAddInProject\Worksheet.xlt)</param>
		public string AddDocument(string fileName)
		{
			// An item with the same file name is removed first, so the file added next replaces
			// any existing entry of that name rather than sitting next to it. The bare file name
			// returned is the form the Document property holds and GetFullItemName searches for.
			// Empty means there was no active project.
			EnvDTE.Project project = this.GetActiveProject();
			if(project != null)
			{
				this.RemoveItem(project.ProjectItems, System.IO.Path.GetFileName(fileName));
				project.ProjectItems.AddFromFile(fileName);
				return System.IO.Path.GetFileName(fileName);
			}

			return string.Empty;
		}

		/// <summary>
		/// Excludes existing XLS or XLT from the Project Items in the Solution Explorer.
		/// </summary>
		/// <param name="fileName">The full file name (E.g. c:\ExcelAddInProject\Worksheet.xlt)</param>
		public void ExcludeDocument(string fileName)
		{
			// Removes the project item matching the path's file name, wherever it sits in the
			// tree. Nothing happens without an active project.
			EnvDTE.Project project = this.GetActiveProject();
			if(project != null)
			{
				this.RemoveItem(project.ProjectItems, System.IO.Path.GetFileName(fileName));
			}
		}

		/// <summary>
		/// Forceably kills a process with the specified name.
		/// </summary>
		/// <param name="processName">The name of process. E.g. notepad.exe</param>
		public void KillProcess(string processName)
		{
			// Kills every process returned for the name that has not already exited, then closes
			// its handle. A failure on one process, such as access being refused or the process
			// exiting in between, is swallowed and the loop goes on.
			System.Diagnostics.Process[] procs = System.Diagnostics.Process.GetProcessesByName(processName);
			for(int i = 0; i < procs.Length; i++)
			{
				try
				{
					if(!procs[i].HasExited)
					{
						procs[i].Kill();
						procs[i].Close();
					} 
				}
				catch { }
			}
		}

		/// <summary>
		/// Implements the Add MSForms Control command. Lets the user choose an MSForms control and creates it.
		/// </summary>
		protected void OnVerbAddMSFormsControl(object sender, System.EventArgs e)
		{
			// Shows the control picker modally and maps the position of the first selected entry
			// to one of eleven creators, 0 to 10 in fixed order. Reordering entries in the
			// picker's list would therefore change which control gets created. Cancel, no
			// selection, or a position beyond 10 creates nothing, and the form is disposed in
			// every case.
			ADXMSFormsControlsForm ctrlForm = null;
			try
			{
				ctrlForm = new ADXMSFormsControlsForm();
				if (ctrlForm.ShowDialog(new MainWindow(this.GetHWND())) == System.Windows.Forms.DialogResult.OK)
				{
					if (ctrlForm.ControlsView.SelectedIndices.Count > 0)
					{
						switch (ctrlForm.ControlsView.SelectedIndices[0])
						{
							case 0:
								this.OnVerbAddCommandButton(this, System.EventArgs.Empty);
								break;
							case 1:
								this.OnVerbAddCheckBox(this, System.EventArgs.Empty);
								break;
							case 2:
								this.OnVerbAddComboBox(this, System.EventArgs.Empty);
								break;
							case 3:
								this.OnVerbAddImage(this, System.EventArgs.Empty);
								break;
							case 4:
								this.OnVerbAddLabel(this, System.EventArgs.Empty);
								break;
							case 5:
								this.OnVerbAddListBox(this, System.EventArgs.Empty);
								break;
							case 6:
								this.OnVerbAddOptionButton(this, System.EventArgs.Empty);
								break;
							case 7:
								this.OnVerbAddScrollBar(this, System.EventArgs.Empty);
								break;
							case 8:
								this.OnVerbAddSpinButton(this, System.EventArgs.Empty);
								break;
							case 9:
								this.OnVerbAddTextBox(this, System.EventArgs.Empty);
								break;
							case 10:
								this.OnVerbAddToggleButton(this, System.EventArgs.Empty);
								break;
						}
					}
				}
			}
			finally
			{
				if (ctrlForm != null)
					ctrlForm.Dispose();
			}
		}

		/// <summary>
		/// Implements the Add CheckBox command. Creating new instance of the ObroVik.MSO.ADXMSFormsCheckBox class.
		/// </summary>
		protected void OnVerbAddCheckBox(object sender, System.EventArgs e)
		{
			// MSForms template: the type is resolved by name through the host, and creation is
			// skipped when it is not found. Unlike the command bar and ribbon handlers, there is
			// no SetPrivateModifier call, so the generated field keeps whatever modifier it was
			// given.
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				System.Type t = host.GetType("ObroVik.MSO.ADXMSFormsCheckBox");
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsCheckBox..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add ComboBox command. Creating new instance of the ObroVik.MSO.ADXMSFormsComboBox class.
		/// </summary>
		protected void OnVerbAddComboBox(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				// Same MSForms template, for the combo box type, resolved by name through the
				// host.
				System.Type t = host.GetType("ObroVik.MSO.ADXMSFormsComboBox");
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsComboBox..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add CommandButton command. Creating new instance of the ObroVik.MSO.ADXMSFormsCommandButton class.
		/// </summary>
		protected void OnVerbAddCommandButton(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				// Same MSForms template. The command button sits at position 0 of the picker.
				System.Type t = host.GetType("ObroVik.MSO.ADXMSFormsCommandButton");
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsCommandButton..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add Image command. Creating new instance of the ObroVik.MSO.ADXMSFormsImage class.
		/// </summary>
		protected void OnVerbAddImage(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				// Same MSForms template, for the image type.
				System.Type t = host.GetType("ObroVik.MSO.ADXMSFormsImage");
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsImage..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add Label command. Creating new instance of the ObroVik.MSO.ADXMSFormsLabelControl class.
		/// </summary>
		protected void OnVerbAddLabel(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				// Same MSForms template, for the label control type.
				System.Type t = host.GetType("ObroVik.MSO.ADXMSFormsLabelControl");
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsLabelControl..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add ListBox command. Creating new instance of the ObroVik.MSO.ADXMSFormsListBox class.
		/// </summary>
		protected void OnVerbAddListBox(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				// Same MSForms template, for the list box type.
				System.Type t = host.GetType("ObroVik.MSO.ADXMSFormsListBox");
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsListBox..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add OptionButton command. Creating new instance of the ObroVik.MSO.ADXMSFormsOptionButton class.
		/// </summary>
		protected void OnVerbAddOptionButton(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				// Same MSForms template, for the option button type.
				System.Type t = host.GetType("ObroVik.MSO.ADXMSFormsOptionButton");
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsOptionButton..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add ScrollBar command. Creating new instance of the ObroVik.MSO.ADXMSFormsScrollBar class.
		/// </summary>
		protected void OnVerbAddScrollBar(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				// Same MSForms template, for the scroll bar type.
				System.Type t = host.GetType("ObroVik.MSO.ADXMSFormsScrollBar");
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsScrollBar..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add SpinButton command. Creating new instance of the ObroVik.MSO.ADXMSFormsSpinButton class.
		/// </summary>
		protected void OnVerbAddSpinButton(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				// Same MSForms template, for the spin button type.
				System.Type t = host.GetType("ObroVik.MSO.ADXMSFormsSpinButton");
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsSpinButton..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add TextBox command. Creating new instance of the ObroVik.MSO.ADXMSFormsTextBox class.
		/// </summary>
		protected void OnVerbAddTextBox(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				// Same MSForms template, for the text box type.
				System.Type t = host.GetType("ObroVik.MSO.ADXMSFormsTextBox");
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsTextBox..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Add ToggleButton command. Creating new instance of the ObroVik.MSO.ADXMSFormsToggleButton class.
		/// </summary>
		protected void OnVerbAddToggleButton(object sender, System.EventArgs e)
		{
			System.ComponentModel.Design.IDesignerHost host = 
				this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as 
				System.ComponentModel.Design.IDesignerHost;

			if(host != null)
			{
				// Same MSForms template. The toggle button is the last picker position, 10.
				System.Type t = host.GetType("ObroVik.MSO.ADXMSFormsToggleButton");
				if(t != null)
				{
					using(System.ComponentModel.Design.DesignerTransaction transaction = 
							  host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsToggleButton..."))
					{
						System.ComponentModel.IComponent newComponent = this.CreateComponent(host, transaction, t);
						if (newComponent != null)
						{
							System.ComponentModel.Design.ISelectionService iSelService =
								this.GetService(typeof(System.ComponentModel.Design.ISelectionService)) as 
								System.ComponentModel.Design.ISelectionService;
							if (iSelService != null)
							{
								iSelService.SetSelectedComponents(new System.ComponentModel.IComponent[]{newComponent});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// This event notifies you that a component property value is about to change.
		/// </summary>
		protected void ComponentPropertyChanging(object sender, System.ComponentModel.Design.ComponentChangingEventArgs e)
		{
			// Checks a proposed change to Document, PropertyId, PropertyValue or Worksheet before
			// it is applied. ComponentChangingEventArgs carries no new value, so the proposed
			// value is read from the property's editor or converter, whose NewValue is filled in
			// when the user picks or types it. An exception thrown here propagates to whoever is
			// setting the property. Changes to other members or other components pass through.
			if (!this.changingHandled)
			{
				if ((e.Member != null) && (e.Component is ObroVik.MSO.OBDELIXExcelSheetModule))
				{
					// This flag is set before any property is written below. The SetValue calls in
					// this handler raise ComponentChanging again, and the flag makes the first of
					// those nested events skip these checks; ComponentPropertyChanged clears it once
					// a change is done.
					changingHandled = true;
                    // Document: a value picked through the workbook editor is taken without
                    // further checks, and the dependent properties are kept only when the editor
                    // reports that it created the document. A typed value arrives through the
                    // converter and is checked for extension and presence in the project.
                    if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(e.Member.Name, "Document"))
					{
						bool needClearProperty = true;
						OBDELIXExcelWorkbookNameEditor wsEditor = null;
						OBDELIXForCheckingPurposesConverter wsConverter = null;
						try
						{
							// Both are cast with 'as', so either is null when the property uses a
							// different editor or converter, and that path is then skipped.
							wsEditor = System.ComponentModel.TypeDescriptor.GetProperties(e.Component)[e.Member.Name].GetEditor(typeof(System.Drawing.Design.UITypeEditor)) as OBDELIXExcelWorkbookNameEditor;
							wsConverter = System.ComponentModel.TypeDescriptor.GetProperties(e.Component)[e.Member.Name].Converter as OBDELIXForCheckingPurposesConverter;

							string fileName = string.Empty;
							// For example, with editor NewValue "Book1.xls" and Created true,
							// needClearProperty becomes false, and PropertyId, PropertyValue and
							// Worksheet keep their values.
							if ((wsEditor != null) && (wsEditor.NewValue != string.Empty))
							{
								needClearProperty = !wsEditor.Created;
							}
							else
							{
								if (wsConverter != null)
									fileName = wsConverter.NewValue;

								if (fileName != string.Empty)
								{
									// Directories are stripped, so "C:\Work\Book1.xls" is checked
									// and looked up as "Book1.xls".
									fileName = System.IO.Path.GetFileName(fileName);

									// Only .XLS and .XLT names are accepted, compared through
									// CompareOBDELIXStrings. Any other extension aborts the property
									// change with this exception.
									if ((!ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(System.IO.Path.GetExtension(fileName), ".XLT")) &&
										(!ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(System.IO.Path.GetExtension(fileName), ".XLS")))
										throw new System.ApplicationException("Error: The '" + fileName + "' document doesn't match format of this property.");
										
									// Typing the current document name again skips the project
									// lookup. needClearProperty is still true in that case, so the
									// three dependent properties are cleared anyway.
									if (!ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings((e.Component as ObroVik.MSO.OBDELIXExcelSheetModule).Document, fileName))
									{
										this.GetDTE();
										if(this.DTEObj == null)
											throw(new System.ApplicationException("Error: The active process of Visual Studio is not found."));

										this.GetFullItemName(fileName);
										if(this.ItemFullName == string.Empty)
											throw(new System.ApplicationException("Error: The '" + fileName + "' workbook is not found."));
									}
								}
							}
						}
						catch
						{
							// A refused name changes nothing: the properties stay and the next change
							// is checked again.
							needClearProperty = false;
							changingHandled = false;
							throw;
						}
						finally
						{
							// A new Document invalidates PropertyId, PropertyValue and Worksheet,
							// because they refer to the old workbook, so all three are cleared.
							// They are kept when the workbook name editor reports that it
							// created the document, or when the new name is rejected.
							if (needClearProperty)
							{
								System.ComponentModel.PropertyDescriptor pdId = System.ComponentModel.TypeDescriptor.GetProperties(e.Component)["PropertyId"];
								if (pdId != null)
									pdId.SetValue(this.instance, string.Empty);
								System.ComponentModel.PropertyDescriptor pdValue = System.ComponentModel.TypeDescriptor.GetProperties(e.Component)["PropertyValue"];
								if (pdValue != null)
									pdValue.SetValue(this.instance, string.Empty);

								System.ComponentModel.PropertyDescriptor pdWorksheet = System.ComponentModel.TypeDescriptor.GetProperties(e.Component)["Worksheet"];
								if (pdWorksheet != null)
									pdWorksheet.SetValue(this.instance, string.Empty);
							}
							// The editor and converter values are cleared whether the change
							// succeeded or not, so a later change never sees a stale pick.
							if (wsEditor != null)
								wsEditor.NewValue = string.Empty;
							if (wsConverter != null)
								wsConverter.NewValue = string.Empty;
						}
					}
                    else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(e.Member.Name, "PropertyId"))
					{
						// PropertyId: checked only when a Document is set. A value picked through
						// the properties editor is trusted and the handler returns, while the
						// finally still clears the staged values. A typed name that differs from
						// the current one is looked up among the workbook's custom properties. If
						// found, PropertyValue is set to that property's value; otherwise the
						// change is refused. A typed empty name clears PropertyValue.
						OBDELIXDocumentPropertiesEditor uiEditor = null;
						OBDELIXForCheckingPurposesConverter wsConverter = null;
						try
						{
							uiEditor = System.ComponentModel.TypeDescriptor.GetProperties(e.Component)[e.Member.Name].GetEditor(typeof(System.Drawing.Design.UITypeEditor)) as OBDELIXDocumentPropertiesEditor;
							wsConverter = System.ComponentModel.TypeDescriptor.GetProperties(e.Component)[e.Member.Name].Converter as OBDELIXForCheckingPurposesConverter;

							// Document is read through its property descriptor on the designed
							// component, so the check uses the value currently stored, not one
							// still being edited.
							string fileName = System.Convert.ToString(System.ComponentModel.TypeDescriptor.GetProperties(e.Component)["Document"].GetValue(this.instance));
							if(fileName != string.Empty)
                            {
								string propName = string.Empty;
								if((uiEditor != null) && (uiEditor.NewValue != string.Empty))
								{
									return;
								}
								else
								{
									if (wsConverter != null)
										propName = wsConverter.NewValue;

									if(propName != string.Empty)
									{
										if (!ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(((ObroVik.MSO.OBDELIXDocumentModule)(e.Component as ObroVik.MSO.OBDELIXExcelSheetModule)).PropertyId, propName))
										{
											//check  property
											this.GetDTE();
											if(this.DTEObj == null)
												throw(new System.ApplicationException("Error: The active process of Visual Studio is not found."));
											//GetFullItemName
											this.GetFullItemName(fileName);
											if(this.ItemFullName == string.Empty)
												throw(new System.ApplicationException("Error: The '" + fileName + "' workbook is not found."));
												
											if (!ObroVik.Projects.Common.Utilities.IsMSAppInstalled("{00020813-0000-0000-C000-000000000046}"))
												throw(new System.ApplicationException("Error: Microsoft Excel application is not installed."));
											
											
											bool isNewInstance = true, isNewDocument = false;
											object excelApplication = null, excelWorkbook = null, excelWorkbooks = null;
											object excelProperties = null;
											object excelProperty = null;
											string excelApp = ObroVik.Projects.Common.OBDELIXConstants.obdelixOfficeProgIDs[ObroVik.Projects.Common.Utilities.IndexOfApp(ObroVik.Projects.Common.OBDELIXHostApplication.OfficeExcel)];
											try
											{
												try
												{
													//Application object
													excelApplication = System.Runtime.InteropServices.Marshal.GetActiveObject(excelApp);
												}
												catch {}

												if (excelApplication != null)
													isNewInstance = false;
												else
													excelApplication = System.Activator.CreateInstance(System.Type.GetTypeFromProgID(excelApp));

												try
												{
													//Workbooks object
													excelWorkbooks = excelApplication.GetType().InvokeMember("Workbooks", System.Reflection.BindingFlags.GetProperty, null, excelApplication, null);
													//Workbook object
													excelWorkbook = this.FindDocument(excelWorkbooks, this.ItemFullName);
													if(excelWorkbook == null)
													{
														isNewDocument = true;
														excelWorkbook = excelWorkbooks.GetType().InvokeMember("Open", System.Reflection.BindingFlags.InvokeMethod, null, excelWorkbooks, new object[] { this.ItemFullName });
													}
												}
												catch (System.Exception ex)
												{
													// A failure to reach or open the workbook is shown
													// in a message box, and the handler returns
													// normally, so no exception cancels the change.
													System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
													return;
												}
							
												object docPropertyValue = null;
												string docPropertyName = string.Empty;
												try
												{
													excelProperties = excelWorkbook.GetType().InvokeMember("CustomDocumentProperties", System.Reflection.BindingFlags.GetProperty, null, excelWorkbook, null);
													// CustomDocumentProperties.Item is called with the
													// name. A missing name throws, the empty catch
													// swallows it, and docPropertyName stays empty,
													// which leads to the not-found exception below.
													excelProperty = excelProperties.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, excelProperties, new object[] { propName });
													docPropertyName = System.Convert.ToString(excelProperty.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, excelProperty, null));
													docPropertyValue = excelProperty.GetType().InvokeMember("Value", System.Reflection.BindingFlags.GetProperty, null, excelProperty, null);
												}
												catch {}
												finally
												{
													if (excelProperty != null)
														System.Runtime.InteropServices.Marshal.ReleaseComObject(excelProperty);
													if (excelProperties != null)
														System.Runtime.InteropServices.Marshal.ReleaseComObject(excelProperties);
												}

												if(docPropertyName != string.Empty)
												{
													// The value is stored as its string form. This
													// SetValue raises ComponentChanging again for
													// PropertyValue.
													System.ComponentModel.TypeDescriptor.GetProperties(e.Component)["PropertyValue"].SetValue(this.instance, docPropertyValue.ToString());
													return;
												}
												else
												{
													// Thrown from inside the outer try, so the finally
													// still closes and releases whatever this handler
													// opened before the exception leaves.
													throw new System.ApplicationException("Error: The '" + propName + "' property is not found.");
												}
											}
											finally
											{
												if (excelWorkbook != null)
												{
													if (isNewDocument)
														excelWorkbook.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, excelWorkbook, new object[] { System.Type.Missing, System.Type.Missing, System.Type.Missing });
													System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbook);
												}
												if (excelWorkbooks != null)
													System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbooks);
				
												if (excelApplication != null)
												{
													if (isNewInstance)
														excelApplication.GetType().InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, null, excelApplication, null);
													System.Runtime.InteropServices.Marshal.ReleaseComObject(excelApplication);
												}
											}
										}
									}
									else
									{
										System.ComponentModel.TypeDescriptor.GetProperties(e.Component)["PropertyValue"].SetValue(this.instance, string.Empty);
									}
								}
							}
						}
						finally
						{
							if (uiEditor != null)
								uiEditor.NewValue = string.Empty;
							if (wsConverter != null)
								wsConverter.NewValue = string.Empty;
						}
					}
                    else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(e.Member.Name, "PropertyValue"))
					{
						// PropertyValue: checked only when both Document and PropertyId are set,
						// and only when the typed value differs from the current one. The
						// workbook's actual value must compare equal to the typed text: for a
						// property "Version" holding 3, typing "3" passes, and typing "4" throws.
						OBDELIXForCheckingPurposesConverter wsConverter = null;
						try
						{
							wsConverter = System.ComponentModel.TypeDescriptor.GetProperties(e.Component)[e.Member.Name].Converter as OBDELIXForCheckingPurposesConverter;

							string fileName = System.Convert.ToString(System.ComponentModel.TypeDescriptor.GetProperties(e.Component)["Document"].GetValue(this.instance));
							string strPropertyId = System.Convert.ToString(System.ComponentModel.TypeDescriptor.GetProperties(e.Component)["PropertyId"].GetValue(this.instance));
							if((fileName != string.Empty) && (strPropertyId != string.Empty))
                            {
								string docPropertyValue = string.Empty;
								if(wsConverter != null)
									docPropertyValue = wsConverter.NewValue;

								// An empty typed value, or one equal to the current value, skips
								// the workbook check entirely.
								if((docPropertyValue != string.Empty) && (!ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(((ObroVik.MSO.OBDELIXDocumentModule)(e.Component as ObroVik.MSO.OBDELIXExcelSheetModule)).PropertyValue, docPropertyValue)))
								{
									//check  property
									this.GetDTE();
									if(this.DTEObj == null)
										throw(new System.ApplicationException("Error: The active process of Visual Studio is not found."));
									this.GetFullItemName(fileName);
									if(this.ItemFullName == string.Empty)
										throw(new System.ApplicationException("Error: The '" + fileName + "' workbook is not found."));

									if (!ObroVik.Projects.Common.Utilities.IsMSAppInstalled("{00020813-0000-0000-C000-000000000046}"))
										throw(new System.ApplicationException("Error: Microsoft Excel application is not installed."));

									bool isNewInstance = true, isNewDocument = false;
									object excelApplication = null, excelWorkbook = null, excelWorkbooks = null;
									object excelProperties = null;
									object excelProperty = null;
									string excelApp = ObroVik.Projects.Common.OBDELIXConstants.obdelixOfficeProgIDs[ObroVik.Projects.Common.Utilities.IndexOfApp(ObroVik.Projects.Common.OBDELIXHostApplication.OfficeExcel)];
									try
									{
										try
										{
											//Application object
											excelApplication = System.Runtime.InteropServices.Marshal.GetActiveObject(excelApp);
										}
										catch {}

										if (excelApplication != null)
											isNewInstance = false;
										else
											excelApplication = System.Activator.CreateInstance(System.Type.GetTypeFromProgID(excelApp));
					
										try
										{
											//Workbooks object
											excelWorkbooks = excelApplication.GetType().InvokeMember("Workbooks", System.Reflection.BindingFlags.GetProperty, null, excelApplication, null);
											//Workbook object
											excelWorkbook = this.FindDocument(excelWorkbooks, this.ItemFullName);
											if(excelWorkbook == null)
											{
												isNewDocument = true;
												excelWorkbook = excelWorkbooks.GetType().InvokeMember("Open", System.Reflection.BindingFlags.InvokeMethod, null, excelWorkbooks, new object[] { this.ItemFullName });
											}
										}
										catch (System.Exception ex)
										{
											System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
											return;
										}
							
										object docPropertyValue1 = null;
										try
										{
											excelProperties = excelWorkbook.GetType().InvokeMember("CustomDocumentProperties", System.Reflection.BindingFlags.GetProperty, null, excelWorkbook, null);
											excelProperty = excelProperties.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, excelProperties, new object[] { strPropertyId });
											docPropertyValue1 = excelProperty.GetType().InvokeMember("Value", System.Reflection.BindingFlags.GetProperty, null, excelProperty, null);
										}
										catch {}
										finally
										{
											if (excelProperty != null)
												System.Runtime.InteropServices.Marshal.ReleaseComObject(excelProperty);
											if (excelProperties != null)
												System.Runtime.InteropServices.Marshal.ReleaseComObject(excelProperties);
										}

										// A null value covers both a missing property and a failed
										// read, because the empty catch above leaves
										// docPropertyValue1 null in both cases.
										if(docPropertyValue1 != null)
										{
											if (!ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(docPropertyValue, docPropertyValue1.ToString()))
											{
												throw new System.ApplicationException("Error: The '" + docPropertyValue + "' value is not correct value for the '" + strPropertyId  + "' property.");
											}
										}
										else
										{
											throw new System.ApplicationException("Error: The '" + strPropertyId + "' property is not found.");
										}
									}
									finally
									{
										if (excelWorkbook != null)
										{
											if (isNewDocument)
												excelWorkbook.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, excelWorkbook, new object[] { System.Type.Missing, System.Type.Missing, System.Type.Missing });
											System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbook);
										}
										if (excelWorkbooks != null)
											System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbooks);
				
										if (excelApplication != null)
										{
											if (isNewInstance)
												excelApplication.GetType().InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, null, excelApplication, null);
											System.Runtime.InteropServices.Marshal.ReleaseComObject(excelApplication);
										}
									}
								}
							}
						}
						finally
						{
							if (wsConverter != null)
								wsConverter.NewValue = string.Empty;
						}
					}
                    else if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(e.Member.Name, "Worksheet"))
					{
						// Worksheet: checked only when a Document is set. A name picked through
						// the worksheet editor is trusted and the handler returns. A typed name
						// that differs from the current one must exist in the workbook, or the
						// change is refused. A typed empty name sets PropertyValue to empty.
						OBDELIXExcelWorksheetNameEditor wsEditor = null;
						OBDELIXForCheckingPurposesConverter wsConverter = null;
						try
						{
							wsEditor = System.ComponentModel.TypeDescriptor.GetProperties(e.Component)[e.Member.Name].GetEditor(typeof(System.Drawing.Design.UITypeEditor)) as OBDELIXExcelWorksheetNameEditor;
							wsConverter = System.ComponentModel.TypeDescriptor.GetProperties(e.Component)[e.Member.Name].Converter as OBDELIXForCheckingPurposesConverter;

							string fileName = System.Convert.ToString(System.ComponentModel.TypeDescriptor.GetProperties(e.Component)["Document"].GetValue(this.instance));
							if(fileName != string.Empty)
							{
								string wsName = string.Empty;
								if((wsEditor != null) && (wsEditor.NewValue != string.Empty))
								{
									return;
								}
								else
								{
									if (wsConverter != null)
										wsName = wsConverter.NewValue;

									if (wsName != string.Empty)
									{
										if (!ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings((e.Component as ObroVik.MSO.OBDELIXExcelSheetModule).Worksheet, wsName))
										{
											//check  worksheet
											this.GetDTE();
											if(this.DTEObj == null)
												throw(new System.ApplicationException("Error: The active process of Visual Studio is not found."));
											//GetFullItemName
											this.GetFullItemName(fileName);
											if(this.ItemFullName == string.Empty)
												throw(new System.ApplicationException("Error: The '" + fileName + "' workbook is not found."));
											
											if (!ObroVik.Projects.Common.Utilities.IsMSAppInstalled("{00020813-0000-0000-C000-000000000046}"))
												throw(new System.ApplicationException("Error: Microsoft Excel application is not installed."));

											bool isNewInstance = true, isNewDocument = false;
											object excelApplication = null, excelWorkbook = null, excelWorksheets = null;
											object excelWorksheet = null, excelWorkbooks = null;
											string excelApp = ObroVik.Projects.Common.OBDELIXConstants.obdelixOfficeProgIDs[ObroVik.Projects.Common.Utilities.IndexOfApp(ObroVik.Projects.Common.OBDELIXHostApplication.OfficeExcel)];
											try
											{
												try
												{
													//Application object
													excelApplication = System.Runtime.InteropServices.Marshal.GetActiveObject(excelApp);
												}
												catch {}

												if (excelApplication != null)
													isNewInstance = false;
												else
													excelApplication = System.Activator.CreateInstance(System.Type.GetTypeFromProgID(excelApp));

												try
												{
													//Workbooks object
													excelWorkbooks = excelApplication.GetType().InvokeMember("Workbooks", System.Reflection.BindingFlags.GetProperty, null, excelApplication, null);
													//Workbook object
													excelWorkbook = this.FindDocument(excelWorkbooks, this.ItemFullName);
													if(excelWorkbook == null)
													{
														isNewDocument = true;
														excelWorkbook = excelWorkbooks.GetType().InvokeMember("Open", System.Reflection.BindingFlags.InvokeMethod, null, excelWorkbooks, new object[] { this.ItemFullName });
													}
													//WorkSheets object
													excelWorksheets = excelWorkbook.GetType().InvokeMember("Worksheets", System.Reflection.BindingFlags.GetProperty, null, excelWorkbook, null);
												}
												catch (System.Exception ex)
												{
													System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
													return;
												}
			
												string name = string.Empty;
												try
												{
													// Worksheets.Item takes the name. A missing sheet
													// throws, the catch swallows it, name stays empty,
													// and the comparison below then refuses the change.
													excelWorksheet = excelWorksheets.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, excelWorksheets, new object[] { wsName });
													//Name of worksheets
													name = System.Convert.ToString(excelWorksheet.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, excelWorksheet, null));
												}
												catch {}
												finally
												{
													if (excelWorksheet != null)
														System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorksheet);
												}
												// The name Excel returns is compared with the typed
												// one through CompareOBDELIXStrings, so only a sheet
												// that actually exists passes.
												if(!ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(name, wsName))
												{
													throw new System.ApplicationException("Error: The '" + wsName + "' worksheet is not found.");
												}
												return;
											}
											finally
											{
												if (excelWorksheets != null)
													System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorksheets);
												if (excelWorkbook != null)
												{
													if (isNewDocument)
														excelWorkbook.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, excelWorkbook, new object[] { System.Type.Missing, System.Type.Missing, System.Type.Missing });
													System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbook);
												}
												if (excelWorkbooks != null)
													System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbooks);
				
												if (excelApplication != null)
												{
													if (isNewInstance)
														excelApplication.GetType().InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, null, excelApplication, null);
													System.Runtime.InteropServices.Marshal.ReleaseComObject(excelApplication);
												}
											}
										}
									}
									else
									{
										System.ComponentModel.TypeDescriptor.GetProperties(e.Component)["PropertyValue"].SetValue(this.instance, string.Empty);
									}
								}
							}
						}
						finally
						{
							if (wsEditor != null)
								wsEditor.NewValue = string.Empty;
							if (wsConverter != null)
								wsConverter.NewValue = string.Empty;
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates the appropriate OBDELIXRibbons property within specified collection.
		/// </summary>
		/// <param name="collection">Specified collection of Ribbon components</param>
		/// <param name="value">The OBDELIXRibbons enumerator value</param>
		/// <param name="showWarning">Indicates whether it's necessary to show warnings</param>
		private bool UpdateRibbonsProperty(ObroVik.MSO.OBDELIXRibbonControlCollection collection, ObroVik.MSO.OBDELIXRibbons value, ref bool showWarning)
		{
			// Sets the Ribbons value on each component in the collection and recurses into
			// Controls, TopItems, BottomItems, PrimaryItem, FirstColumn and SecondColumn.
			// showWarning is passed by reference through the whole recursion, so the user is asked
			// at most once, at the first non-empty collection reached. Answering No returns false
			// at that level. For example, a tab with two groups of three buttons is asked about
			// once and then all nine components are updated.
			if (collection.Count > 0 & showWarning)
			{
				showWarning = false;
				if (System.Windows.Forms.MessageBox.Show(new MainWindow(this.GetHWND()), "Do you want to apply the modified Ribbons property value to the child components as well?", "ObroVik for Microsoft Office and .NET", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Information) == System.Windows.Forms.DialogResult.No)
				{
					return false;
				}
			}

			for (int i = 0; i < collection.Count; i++)
			{
				System.ComponentModel.TypeDescriptor.GetProperties(collection[i])["Ribbons"].SetValue(collection[i], value);

				if (collection[i].AsRibbon.Controls != null)
				{
					// The value returned by the nested calls is ignored. Once the user has
					// answered, showWarning is false and every deeper level is updated without
					// asking again.
					UpdateRibbonsProperty(collection[i].AsRibbon.Controls, value, ref showWarning);
				}
				if (collection[i].AsRibbon.TopItems != null)
				{
					UpdateRibbonsProperty(collection[i].AsRibbon.TopItems, value, ref showWarning);
				}
				if (collection[i].AsRibbon.BottomItems != null)
				{
					UpdateRibbonsProperty(collection[i].AsRibbon.BottomItems, value, ref showWarning);
				}
				if (collection[i].AsRibbon.PrimaryItem != null)
				{
					UpdateRibbonsProperty(collection[i].AsRibbon.PrimaryItem, value, ref showWarning);
				}
				if (collection[i].AsRibbon.FirstColumn != null)
				{
					UpdateRibbonsProperty(collection[i].AsRibbon.FirstColumn, value, ref showWarning);
				}
				if (collection[i].AsRibbon.SecondColumn != null)
				{
					UpdateRibbonsProperty(collection[i].AsRibbon.SecondColumn, value, ref showWarning);
				}
			}
			return true;           
		}

		/// <summary>
		/// This event is raised just before a component is removed from the designer.
		/// </summary>
		protected void ComponentRemoving(object sender, System.ComponentModel.Design.ComponentEventArgs e)
		{
			// When an ImageList is about to be removed, every command bar button and ribbon
			// component in the container that points at it has its ImageList set to null, so none
			// keeps a reference to a removed component. Other removals are not touched.
			if (e.Component is System.Windows.Forms.ImageList)
			{
				System.ComponentModel.IComponent iComp;
				ObroVik.MSO.OBDELIXCommandBarButton button;
				ObroVik.MSO.IADXRibbonComponent ribbonControl;
				for (int i = 0; i < this.instance.Container.Components.Count; i++)
				{
					iComp = this.instance.Container.Components[i];
					if (iComp is ObroVik.MSO.OBDELIXCommandBarButton)
					{
						button = iComp as ObroVik.MSO.OBDELIXCommandBarButton;
						if ((button.ImageList != null) && (e.Component.Equals(button.ImageList)))
						{
							button.ImageList = null;
						}
					}
					else if (iComp is ObroVik.MSO.IADXRibbonComponent)
					{
						ribbonControl = iComp as ObroVik.MSO.IADXRibbonComponent;
						if ((ribbonControl.ImageList != null) && (e.Component.Equals(ribbonControl.ImageList)))
						{
							ribbonControl.ImageList = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// This event is raised just before a new component is added to the designer.
		/// </summary>
		protected void ComponentAdding(object sender, System.ComponentModel.Design.ComponentEventArgs e)
		{
			if (e.Component is ObroVik.MSO.OBDELIXBaseAppEvents)
			{
				// Components derived from OBDELIXBaseAppEvents are refused by throwing, which cancels
				// the add in the designer.
				throw new System.Exception("It isn't possible to place the ObroVik.MSO.OBDELIXBaseAppEvents based components here!");
			}
			// Among ribbon components only the "qat" XmlType is counted, so other ribbon types can
			// be added any number of times.
			if (e.Component is ObroVik.MSO.IADXRibbonComponent)
			{
				System.ComponentModel.IComponent iComp;
				int count = 0;
				string type = (e.Component as ObroVik.MSO.IADXRibbonComponent).XmlType;
                if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(type, "qat"))
				{
					for (int i = 0; i < this.instance.Container.Components.Count; i++)
					{
						iComp = this.instance.Container.Components[i];
						if ((iComp is ObroVik.MSO.IADXRibbonComponent)  && ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(type, (iComp as ObroVik.MSO.IADXRibbonComponent).XmlType))
						{
							count++;
						}
					}
				}
				// For example, adding a second quick access toolbar finds count 1 and throws.
				// CreateComponent catches the exception, cancels its transaction and shows this
				// message.
				if (count > 0)
				{
					throw new System.Exception("This component is already added.");
				}
			}
		}

		/// <summary>
		/// This event is raised just after a new component has been added.
		/// </summary>
		protected void ComponentAdded(object sender, System.ComponentModel.Design.ComponentEventArgs e)
		{
			// Runs during host.CreateComponent, and also for components that arrive by other
			// routes such as paste. A command bar whose CommandBarTag equals another bar's tag
			// gets a fresh GUID tag, and its name is reset to its site name. The loop stops at the
			// first duplicate found.
			if (e.Component is ObroVik.MSO.OBDELIXCommandBar)
			{
				System.ComponentModel.IComponent iComp;
				ObroVik.MSO.OBDELIXCommandBar cbControl = e.Component as ObroVik.MSO.OBDELIXCommandBar;
				string tag = cbControl.CommandBarTag;
				for (int i = 0; i < this.instance.Container.Components.Count; i++)
				{
					iComp = this.instance.Container.Components[i];
					if ((iComp is ObroVik.MSO.OBDELIXCommandBar) && !iComp.Equals(cbControl) && (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(tag, (iComp as ObroVik.MSO.OBDELIXCommandBar).CommandBarTag)))
					{
						// A new GUID string cannot match an existing tag, so a single reassignment
						// is enough and the loop can return.
						cbControl.CommandBarTag = System.Guid.NewGuid().ToString();
						cbControl.CommandBarName = cbControl.Site.Name;
						return;
					}
				}
			}
			else if (e.Component is ObroVik.MSO.OBDELIXCommandBarControl)
			{
				// Command bar controls follow the same duplicate-tag rule on ControlTag, but only
				// the tag is replaced and the control's other properties stay as they are.
				System.ComponentModel.IComponent iComp;
				ObroVik.MSO.OBDELIXCommandBarControl cbControl = e.Component as ObroVik.MSO.OBDELIXCommandBarControl;
				string tag = cbControl.ControlTag;
				for (int i = 0; i < this.instance.Container.Components.Count; i++)
				{
					iComp = this.instance.Container.Components[i];
					if ((iComp is ObroVik.MSO.OBDELIXCommandBarControl) && !iComp.Equals(cbControl) && (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(tag, (iComp as ObroVik.MSO.OBDELIXCommandBarControl).ControlTag)))
					{
						cbControl.ControlTag = System.Guid.NewGuid().ToString();
						return;
					}
				}
			}
			else if (e.Component is ObroVik.MSO.IADXRibbonComponent)
			{
				ObroVik.MSO.IADXRibbonComponent ribbonControl = e.Component as ObroVik.MSO.IADXRibbonComponent;
				// A ribbon Id is generated only when the Id is empty, so Ids that were copied or
				// already set are kept. For example, an OBDELIXRibbonTab gets "obdelixRibbonTab_" followed
				// by the GUID's 32 hex digits, with the braces and hyphens removed.
				if (ribbonControl.Id == string.Empty)
				{
					ribbonControl.Id = e.Component.GetType().Name.Replace("OBDELIX", "obdelix") + "_" + System.Guid.NewGuid().ToString("B");
					ribbonControl.Id = ribbonControl.Id.Replace("-", string.Empty);
					ribbonControl.Id = ribbonControl.Id.Replace("{", string.Empty);
					ribbonControl.Id = ribbonControl.Id.Replace("}", string.Empty);
				}
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by the MSFormsExcelDesigner and optionally releases the managed resources.  
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Teardown order: the IDE command hooks are detached first, because their handlers
			// forward to visualDesigner, which is disposed next. Then the change-service handlers
			// are removed, and the base designer is disposed last. Removing uses fresh delegates,
			// which match the attached ones because delegate equality compares target and method.
			if (disposing)
			{
				// cleanup
				DisconnectEditCommands();
				
				if (visualDesigner != null)
				{
					visualDesigner.Dispose();
					visualDesigner = null;
				}

				if (iComponentChangeService != null)
				{
					iComponentChangeService.ComponentChanged -= new System.ComponentModel.Design.ComponentChangedEventHandler(this.ComponentPropertyChanged);
					iComponentChangeService.ComponentChanging -= new System.ComponentModel.Design.ComponentChangingEventHandler(this.ComponentPropertyChanging);
					iComponentChangeService.ComponentAdding -= new System.ComponentModel.Design.ComponentEventHandler(this.ComponentAdding);
					iComponentChangeService.ComponentRemoving -= new System.ComponentModel.Design.ComponentEventHandler(this.ComponentRemoving);
					iComponentChangeService.ComponentAdded -= new System.ComponentModel.Design.ComponentEventHandler(this.ComponentAdded);
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Wraps a raw window handle as IWin32Window so the WinForms dialogs in this class can take
		/// the IDE main window as their owner. The handle is stored as given, including
		/// IntPtr.Zero.
		/// </summary>
		private class MainWindow : System.Windows.Forms.IWin32Window
		{
			private System.IntPtr handle = System.IntPtr.Zero;
			public MainWindow(System.IntPtr handle)
			{
				this.handle = handle;
			}
			public System.IntPtr Handle
			{
				get { return this.handle; }
			}
		}
	}
}
