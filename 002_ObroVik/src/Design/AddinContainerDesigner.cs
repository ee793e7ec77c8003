/*
 * Acts as the root designer for an add-in module component in Visual Studio. It builds the
 * designer verbs that create command bars, menus, shortcuts and ribbon components inside designer
 * transactions. It hosts a VisualDesigner view when the embedded designer is enabled, and routes
 * the IDE's Edit commands to that view. It also checks components through the component change
 * service as they are added, removed or changed. Initialize must run first: it subscribes the
 * change handlers, creates the VisualDesigner and starts a one-shot timer that shows the About or
 * trial dialog. The Verbs getter records the host edition and project, and later calls rely on
 * that. Dispose detaches everything Initialize attached.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Reflection;
using System.Design;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.CodeDom;
//
using EnvDTE;
using EnvDTE80;
using ObroVik.Design.Common;
using ObroVik.MSO;
using Microsoft.Win32;
using System.Security.Principal;
using ObroVik.Projects.Common;
namespace ObroVik.Design{
	#region AddinContainerDesigner
	[ComVisible(false)]
	public partial class AddinContainerDesigner : ComponentDocumentDesigner, IRootDesigner, IHelpPanel
	{
		#region static protected

		/// <summary>
		/// Static, so it is shared by every designer instance in the process. Initialize fills it
		/// once from the first designer's services, and each VisualDesigner created later receives
		/// that same provider.
		/// </summary>
		static IOleServiceProvider VSOLEServises = null;

		#endregion static protected

		#region protected
		
		/// <summary>
		/// Wraps a raw window handle as an IWin32Window. This lets MessageBox and ShowDialog use
		/// the Visual Studio main window, taken from GetHWND or the project's DTE, as their owner.
		/// </summary>
		protected class MainWindow : IWin32Window
		{
			private IntPtr handle = IntPtr.Zero;
			public MainWindow(IntPtr handle)
			{
				this.handle = handle;
			}
			public IntPtr Handle 
			{
				get
				{
					return handle;
				}
			}
		}
		/// <summary>
		/// Initialize keeps the FullVersion default. The Verbs getter changes it when DTE.Edition
		/// matches one of the three Express edition strings. It picks which verb list is built and
		/// whether licenseTimer_Tick may show the expiry warning.
		/// </summary>
		protected enum VSHostEdition
		{
			FullVersion = 0, VCSharpExpress = 1, VBExpress = 2, DesktopExpress = 3
		}
		#endregion protected



		#region private type

		/// <summary>
		/// Null if the root component is not this module type. ComponentRemoving, ComponentAdding
		/// and ComponentAdded scan instance.Container.Components through it.
		/// </summary>
		private  ObroVik.MSO.OBDELIXAddinAdditionalModule instance;
		private IComponentChangeService iComponentChangeService;
		/// <summary>
		/// Built on the first read of Verbs and then reused, so the list chosen on that first read
		/// stays for the designer's lifetime.
		/// </summary>
		private DesignerVerbCollection verbCollection;
		/// <summary>
		/// Refreshed by GetDTE on each call that needs it. GetActiveDocument and DTEObj read
		/// whatever the last GetDTE stored.
		/// </summary>
		private object dteObj;
  	    private bool locked = false;
		protected bool changingHandled = false;

		/// <summary>
		/// Written only by ProcessItems and reset to empty by GetFullItemName before each search,
		/// so ItemFullName is empty when no item matched.
		/// </summary>
		private string itemFullName = String.Empty;

		/// <summary>
		/// Keys 0 to 3 hold the help panel captions that Initialize adds. IHelpPanel.ExecuteVerb
		/// switches on the same indexes, so the two must stay in step.
		/// </summary>
		private SortedList helpVerbs = new SortedList();

		#endregion private type

		#region Designer core methods


		/// <summary>
		/// Runs the license check once per designer. trialPeriodExpired is only ever set here, and
		/// licenseTimer_Tick reads it later.
		/// </summary>
		public AddinContainerDesigner():base()
		{
			if (!EvaluationChecker.ValidateLicense())
				trialPeriodExpired = true;
        }

        public string ItemFullName
		{
			get
			{
				return this.itemFullName;
			}
		}

        public object DTEObj
		{
			get
			{
				return this.dteObj;
			}
		}

		/// <summary>
		/// Clears dteObj before the lookup. Without a ProjectItem service it then stays null
		/// instead of keeping a DTE from an earlier call.
		/// </summary>
		internal void GetDTE()
		{
			this.dteObj = null;
			ProjectItem iItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
			if (iItem != null)
				dteObj = iItem.DTE;
		}

		/// <summary>
		/// Returns IntPtr.Zero when no DTE is available. The MainWindow wrappers built from it then
		/// carry a zero owner handle.
		/// </summary>
		public IntPtr GetHWND()
		{
			this.GetDTE();
			if(dteObj is DTE)
			return (this.dteObj as DTE).MainWindow.HWnd;
			else
				return IntPtr.Zero;
		}

		/// <summary>
		/// Walks the project tree depth first through the EnvDTE collections. It compares the file
		/// name part of each item's Name with itemName through Utilities.CompareOBDELIXStrings, and
		/// on a match stores that item's first file path in itemFullName.
		/// </summary>
		private void ProcessItems(ProjectItems rootObj, string itemName)
		{
			int j;
			ProjectItem iProjectItem = null;
			ProjectItems iProjectItems = null;
			iProjectItems = rootObj;
			// EnvDTE collections are 1-based, so the loop runs from 1 to Count inclusive. With
			// Count 3 it visits Item(1), Item(2) and Item(3).
			for (j=1;j<=iProjectItems.Count;j++) 
			{
				iProjectItem = iProjectItems.Item(j);
				if (Utilities.CompareOBDELIXStrings(Path.GetFileName(iProjectItem.Name), itemName))
				{
					// get_FileNames also takes a 1-based index, so 1 is the item's first file on
					// disk.
					itemFullName = iProjectItem.get_FileNames(1);
					return;
				}
				ProcessItems(iProjectItem.ProjectItems, itemName);
			}
		}

		/// <summary>
		/// Throws ApplicationException when no DTE is found. When a DTE exists but no project can
		/// be found from either source, it returns null.
		/// </summary>
		public EnvDTE.Project GetActiveProject()
		{
			this.GetDTE();
			if (this.DTEObj == null)
				throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
			
			// ActiveSolutionProjects is read late-bound through reflection on the DTE object, and
			// the returned Array's first element is taken as the project.
			Array projects = dteObj.GetType().InvokeMember("ActiveSolutionProjects", BindingFlags.GetProperty,null,dteObj,null) as Array;
			if(projects.Length > 0)
				return projects.GetValue(0) as EnvDTE.Project;
			else
			{
				// Fallback for an empty active-projects array. It takes the first selected item
				// (index 1), then uses that item's project, or the project that contains the
				// selected project item.
				DTE iDTE = this.DTEObj as DTE;
				if (iDTE.SelectedItems != null && iDTE.SelectedItems.Count > 0)
				{
					SelectedItem iItem = iDTE.SelectedItems.Item(1);
					if (iItem.Project != null)
						return iItem.Project;
					else if (iItem.ProjectItem != null)
						return iItem.ProjectItem.ContainingProject;
				}
			}
			return null;
		}

		/// <summary>
		/// Clears ItemFullName first, then searches the active project. For a name that no item
		/// matches, ItemFullName ends up as an empty string.
		/// </summary>
		public void GetFullItemName(string itemName)
		{
			EnvDTE.Project project = this.GetActiveProject();
			itemFullName = String.Empty;
			if(project != null)
				this.ProcessItems(project.ProjectItems,itemName);
		}

		/// <summary>
		/// Returns an empty string when no project is found. GetActiveProject still throws first
		/// when there is no DTE at all.
		/// </summary>
		public string GetProjectFullName()
		{
			EnvDTE.Project project = this.GetActiveProject();
			if(project != null)
				return  project.FullName;
			else
				return String.Empty;
		}

		/// <summary>
		/// Reads ActiveDocument late-bound from the DTE stored by the last GetDTE call. It does not
		/// refresh dteObj itself, and it throws ApplicationException when that field is null.
		/// </summary>
		public string GetActiveDocument()
		{
			if (this.DTEObj == null)
				throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
			return (this.DTEObj.GetType().InvokeMember("ActiveDocument",BindingFlags.GetProperty,null,this.DTEObj,null) as Document).FullName;
		}

		/// <summary>
		/// Created only when the embedded designer is enabled. While it is null, the edit handlers,
		/// the auto-arrange and help-panel verbs and GetView all fall back or do nothing.
		/// </summary>
		private VisualDesigner visualDesigner;

		EnvDTE.Project project;
		/// <summary>
		/// These hold the DTE CommandEvents objects that ConnectToEditCommands subscribes to.
		/// Keeping them in fields keeps the event sources referenced while the handlers are
		/// attached. DisconnectEditCommands detaches each one and sets it to null.
		/// </summary>
		private CommandEvents cutEvent = null;
		private CommandEvents copyEvent = null;
		private CommandEvents pasteEvent = null;
		private CommandEvents deleteEvent = null;
		/// <summary>
		/// The first read with no project set looks up the ProjectItem service. From it, it records
		/// the host edition and the containing project, which CreateComponent and DestroyComponent
		/// later use for their message box owner.
		/// </summary>
		public override DesignerVerbCollection Verbs
		{
			get
			{
				if(this.project == null)
				{
					ProjectItem iItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
					if(iItem!= null)
					{
						
						if (iItem.DTE.Edition == "C# Express")
						{
							hostEdition = VSHostEdition.VCSharpExpress;
						}
						else if (iItem.DTE.Edition == "VB Express")
						{
							hostEdition = VSHostEdition.VBExpress;
						}
						else if (iItem.DTE.Edition == "Desktop Express")
						{
							hostEdition = VSHostEdition.DesktopExpress;
						}
						project = iItem.ContainingProject;
					}
				}
				// For the three Express editions the collection holds 20 verbs: 17 "Add" verbs
				// that call the OnVerbAdd handlers, then Auto Arrange, Help Panel and About.
				// autoArrangeVerb and helpPanelVerb are assigned inline so their check marks can
				// be updated later.
				if ((this.hostEdition == VSHostEdition.VBExpress) 
					|| (this.hostEdition == VSHostEdition.VCSharpExpress)
					|| (this.hostEdition == VSHostEdition.DesktopExpress))
				{
					if (verbCollection == null)
					{
								verbCollection = new DesignerVerbCollection(new DesignerVerb[]{
										new DesignerVerb("Add CommandBar",new EventHandler(OnVerbAddCommandBar)),
										new DesignerVerb("Add Main Menu",new EventHandler(OnVerbAddMainMenu)),
										new DesignerVerb("Add Context Menu",new EventHandler(OnVerbAddContextMenu)),
										new DesignerVerb("Add Explorer CommandBar",new EventHandler(OnVerbAddOlExplorerCommandBar)),
										new DesignerVerb("Add Explorer Main Menu",new EventHandler(OnVerbAddOlExplorerMainMenu)),
										new DesignerVerb("Add Inspector CommandBar",new EventHandler(OnVerbAddOlInspectorCommandBar)),
										new DesignerVerb("Add Inspector Main Menu",new EventHandler(OnVerbAddOlInspectorMainMenu)),
										new DesignerVerb("Add Built-in Control Connector",new EventHandler(OnVerbAddBuiltInControl)),
										new DesignerVerb("Add Keyboard Shortcut",new EventHandler(OnVerbAddShortcut)),
										new DesignerVerb("Add Outlook Bar Shortcut Manager",new EventHandler(OnVerbAddOlShortcut)),
										new DesignerVerb("Add Ribbon Tab",new EventHandler(OnVerbAddRibbonTab)),
										new DesignerVerb("Add Ribbon Command",new EventHandler(OnVerbAddRibbonCommand)),
										new DesignerVerb("Add Ribbon Quick Access Toolbar",new EventHandler(OnVerbAddRibbonQAT)),
										new DesignerVerb("Add Ribbon Office Menu",new EventHandler(OnVerbAddRibbonOfficeMenu)),
										new DesignerVerb("Add Ribbon Context Menu",new EventHandler(OnVerbAddRibbonContextMenu)),
										new DesignerVerb("Add Backstage View",new EventHandler(OnVerbAddRibbonBackstageView)),
										new DesignerVerb("Add Outlook Solution Module",new EventHandler(OnVerbAddSolutionModule)),
										this.autoArrangeVerb = new DesignerVerb("Auto Arrange", new EventHandler(this.OnVerbAutoArrange)),
										this.helpPanelVerb = new DesignerVerb("Help Panel",new EventHandler(OnVerbHelpPanel)),
										new DesignerVerb("About...",new EventHandler(OnVerbAbout))}
											);	
					}
					return verbCollection;
				}
				
				// Every other edition, including FullVersion when no ProjectItem service was
				// found, gets only Auto Arrange, Help Panel and About. Because verbCollection is
				// cached, whichever list is built first is kept.
				if (verbCollection == null)
				{
							verbCollection = new DesignerVerbCollection(new DesignerVerb[]{
										this.autoArrangeVerb = new DesignerVerb("Auto Arrange", new EventHandler(this.OnVerbAutoArrange)),
										this.helpPanelVerb = new DesignerVerb("Help Panel",new EventHandler(OnVerbHelpPanel)),
										new DesignerVerb("About...",new EventHandler(OnVerbAbout))}
							);	
				}
				return verbCollection;
			}
		}
		/// <summary>
		/// Subscribes to BeforeExecute for Edit.Copy, Edit.Cut, Edit.Paste and Edit.Delete, looked
		/// up by name. Any exception ends the whole try silently. If the Cut lookup throws, for
		/// example, Paste and Delete stay unhooked while Copy stays hooked.
		/// </summary>
		private void ConnectToEditCommands()
		{
			Command iCommand = null;
			ProjectItem iItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
			if(iItem!= null)
			{
				try
				{
					iCommand = iItem.DTE.Commands.Item("Edit.Copy",-1);
					if (iCommand != null)
					{
						copyEvent = iItem.DTE.Events.CommandEvents[iCommand.Guid, iCommand.ID]; 
						copyEvent.BeforeExecute +=new _dispCommandEvents_BeforeExecuteEventHandler(CopyBeforeExecute); 
					}

					iCommand = iItem.DTE.Commands.Item("Edit.Cut",-1);
					if (iCommand != null)
					{
						cutEvent = iItem.DTE.Events.CommandEvents[iCommand.Guid, iCommand.ID];
						cutEvent.BeforeExecute +=new _dispCommandEvents_BeforeExecuteEventHandler(CutBeforeExecute);
					}

					iCommand = iItem.DTE.Commands.Item("Edit.Paste",-1);
					if (iCommand != null)
					{
						pasteEvent = iItem.DTE.Events.CommandEvents[iCommand.Guid, iCommand.ID];
						pasteEvent.BeforeExecute +=new _dispCommandEvents_BeforeExecuteEventHandler(PasteBeforeExecute);
					}

					iCommand = iItem.DTE.Commands.Item("Edit.Delete",-1);
					if (iCommand != null)
					{
						deleteEvent = iItem.DTE.Events.CommandEvents[iCommand.Guid, iCommand.ID];
						deleteEvent.BeforeExecute +=new _dispCommandEvents_BeforeExecuteEventHandler(DeleteBeforeExecute);
					}
				}
				catch{}
			}
		}

		/// <summary>
		/// Each handler is removed only if its CommandEvents field is set, so calling this twice or
		/// before connecting does nothing. Exceptions are swallowed, and a failure partway leaves
		/// the later fields set.
		/// </summary>
		private void DisconnectEditCommands()
		{
			try
			{
				if(cutEvent != null)
				{
					cutEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(CutBeforeExecute);
					cutEvent = null;
				}
				if(copyEvent != null)
				{
					copyEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(CopyBeforeExecute);
					copyEvent = null;
				}
				if(pasteEvent != null)
				{
					pasteEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(PasteBeforeExecute);
					pasteEvent = null;
				}
				if(deleteEvent != null)
				{
					deleteEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(DeleteBeforeExecute);
					deleteEvent = null;
				}
			}
			catch (Exception){}
		}

		/// <summary>
		/// The Edit commands are global to the IDE, so this decides whether the active window
		/// belongs to this designer. Each DTE access is guarded, and any failure returns false.
		/// </summary>
		private bool IsModuleSelected()
		{
			ProjectItem iItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
			if(iItem!= null)
			{
				try
				{
					DTE dte = iItem.DTE;
					if(dte != null)
					{
						Window window = null;
						try{ window = dte.ActiveWindow;}catch{}
						if(window != null)
						{
							IDesignerHost window_host = null;
							try{ window_host = window.Object as IDesignerHost;}catch{}
							if(window_host != null)
							{
								IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
								// The same root component means the active window is showing this
								// designer's document.
								if(host.RootComponent.Equals(window_host.RootComponent)) return true;
							}
						}
					}
				}
				catch{}
			}
			return false;
		}

		/// <summary>
		/// Each of the four Edit handlers forwards CancelDefault by reference. VisualDesigner can
		/// then suppress the IDE's default command, but only when this document is active and the
		/// embedded designer exists.
		/// </summary>
		private void CutBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if(this.IsModuleSelected() && this.visualDesigner != null)
			{
				this.visualDesigner.CutBeforeExecute(ref CancelDefault);
			}
		}

		private void CopyBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if(this.IsModuleSelected() && this.visualDesigner != null)
			{
				this.visualDesigner.CopyBeforeExecute(ref CancelDefault);
			}
		}

		private void PasteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if(this.IsModuleSelected() && this.visualDesigner != null)
			{
				this.visualDesigner.PasteBeforeExecute(ref CancelDefault);
			}
		}

		private void DeleteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if(this.IsModuleSelected() && this.visualDesigner != null)
			{
				this.visualDesigner.DeleteBeforeExecute(ref CancelDefault);
			}
		}

		/// <summary>
		/// base.Initialize must run first so that GetService and Control are usable. The change
		/// handlers are subscribed before VisualDesigner is created, and the edit commands are
		/// hooked only after it is initialized.
		/// </summary>
		public override void Initialize(IComponent component)
		{
			base.Initialize (component);

			// Only the first designer in the process fills the static provider, and later
			// instances reuse it.
			if (VSOLEServises == null)
				VSOLEServises = this.GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;

			this.instance = component as ObroVik.MSO.OBDELIXAddinAdditionalModule;
			// Subscribes five change handlers. Dispose removes the same five, so any handler added
			// here needs a matching removal there.
			iComponentChangeService = (IComponentChangeService) GetService(typeof(IComponentChangeService));
			if (iComponentChangeService != null)
			{
				iComponentChangeService.ComponentAdding  += new ComponentEventHandler(ComponentAdding);
				iComponentChangeService.ComponentAdded   += new ComponentEventHandler(ComponentAdded);
				iComponentChangeService.ComponentChanged  += new ComponentChangedEventHandler(ComponentPropertyChanged);;
				iComponentChangeService.ComponentChanging   += new ComponentChangingEventHandler(ComponentPropertyChanging);;
				iComponentChangeService.ComponentRemoving   += new ComponentEventHandler(ComponentRemoving);;
			}
			// IsEmbeddedDesignerEnabled reads a per-user registry value. When it returns false, no
			// VisualDesigner is created, helpVerbs stays empty and GetView returns the base
			// Control.
			if (this.IsEmbeddedDesignerEnabled())
			{
				try
				{
					// The indexes 0 to 3 are the ones IHelpPanel.ExecuteVerb handles.
					helpVerbs[0] = "Getting Started";
					helpVerbs[1] = "Deployment";
					helpVerbs[2] = "Learning Center";
					helpVerbs[3] = "Contact Support Service";

					// The designer name and the two support flags come from virtual hooks, so
					// subclasses can change them without overriding Initialize.
					this.visualDesigner = new VisualDesigner(VSOLEServises);
					this.visualDesigner.Initialize(this, this.Control, 
						this.GetService(typeof(IDesignerHost)) as IDesignerHost,
						this.GetDesignerName(),
						this.SupportBottomDesigner(),
						this.SupportTopPanel());
					// Hooked last, so the edit handlers never run before visualDesigner has been
					// assigned.
					this.ConnectToEditCommands();
				}
				catch (Exception e)
				{
					// Initialization errors are shown to the user, owned by the Visual Studio main
					// window, and are not rethrown, so the designer keeps loading.
					MessageBox.Show(new MainWindow(GetHWND()), e.Message, 
						"ObroVik for Microsoft Office and .NET", 
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			#region Trial Version Checking
			// The flag is set before the timer starts. Designers initialized later skip this block
			// while the flag stays true.
			if (!TrialPopup.IsTrialPopupShown)
			{
				TrialPopup.IsTrialPopupShown = true;
				this.licenseTimer = new System.Windows.Forms.Timer();
				// Timer intervals are in milliseconds, so the dialog appears about two seconds
				// after Initialize, on the UI thread.
				this.licenseTimer.Interval = 2000;
				this.licenseTimer.Tick += new System.EventHandler(this.licenseTimer_Tick);
				this.licenseTimer.Enabled = true;
			}
			#endregion
		}
		/// <summary>
		/// Passed to VisualDesigner.Initialize. Subclasses override this and the two hooks below to
		/// change the name and which panels the view shows.
		/// </summary>
		protected virtual string GetDesignerName()
		{
			return "AdditionalAddinModule";
		}
		protected virtual bool SupportBottomDesigner()
		{
			return true;
		}
		protected virtual bool SupportTopPanel()
		{
			return true;
		}


		#endregion

		#region IRootDesigner
		

		/// <summary>
		/// Only the default view technology is offered. Visual Studio requests the view through
		/// GetView with that value.
		/// </summary>
		ViewTechnology[] IRootDesigner.SupportedTechnologies
		{
			get
			{
				return new ViewTechnology[]
					{
						ViewTechnology.Default
					};
			}
		}

		/// <summary>
		/// Returns the embedded designer's view when it exists, otherwise the base component tray
		/// control.
		/// </summary>
		object IRootDesigner.GetView (ViewTechnology technology)
		{
			if (visualDesigner != null)
					return visualDesigner.View;
			else
				return Control;
		}
		#endregion	

		#region Help Panel
		/// <summary>
		/// Reads EmbeddedDesignerEnabled under the current user's settings key, with 1 as the
		/// default when the value is absent. For example, a stored 0 gives false, while a stored 1
		/// or no value gives true.
		/// </summary>
		private bool IsEmbeddedDesignerEnabled()
		{
			using (OBDELIXRegistry hKeyStudio = OBDELIXRegistry.CurrentUser.OpenKey("SOFTWARE\\ObroVik\\User Settings\\ObroVik 9 for Microsoft Office and .NET\\", false))
			{
                if (hKeyStudio.CurrentKey != null)
					return ((int)hKeyStudio.CurrentKey.GetValue("EmbeddedDesignerEnabled", 1) == 1) ?
						true : false;
			}
			// A missing settings key also enables the embedded designer.
			return true;
		}
		
		/// <summary>
		/// False whenever there is no embedded designer, so the Help Panel verb is then shown
		/// unchecked.
		/// </summary>
		protected bool IsHelpPanelVisible()
		{
			return (this.visualDesigner != null && this.visualDesigner.IsHelpPanelVisible);
		}

        #endregion
        #region Verbs Methods
        public virtual bool QueryCommandStatus(uint commandId)
		{
            // The Help Panel verb's check mark is refreshed on every status query, so it follows
            // the panel's state. helpPanelVerb is created when the Verbs property is read; before
            // that the check mark is not updated here.
            if (this.helpPanelVerb != null)
                this.helpPanelVerb.Checked = this.IsHelpPanelVisible();
			// The IDs reported as available here are exactly the ones VerbCommandExecute handles.
			// 0x0333 and every other ID report false.
			switch (commandId)
			{
                case 0x0108:
                case 0x0109:
                case 0x0110:
                case 0x0111:
                case 0x0112:
                case 0x0113:
                case 0x0114:
                case 0x0115:
                case 0x0116:
                case 0x0117:
                case 0x0118:
                case 0x0119:
                case 0x0120:
                case 0x0121:
                case 0x0122:
                case 0x0123:
                case 0x0124:
                case 0x0129:
                    return true;
                case 0x0333:
                    return false;
				default:
				  return false;
			}
		}
		/// <summary>
		/// Maps each command ID to the matching OnVerb handler, passing this designer as sender.
		/// IDs it does not know are ignored.
		/// </summary>
		public virtual void VerbCommandExecute(uint commandId)
		{
			switch(commandId) 
			{
                case 0x0108:
                    OnVerbAddCommandBar(this, EventArgs.Empty);
                    break;
                case 0x0109:
                    OnVerbAddMainMenu(this, EventArgs.Empty);
                    break;
                case 0x0110:
                    OnVerbAddContextMenu(this, EventArgs.Empty);
                    break;
                case 0x0111:
                    OnVerbAddOlExplorerCommandBar(this, EventArgs.Empty);
                    break;
                case 0x0112:
                    OnVerbAddOlExplorerMainMenu(this, EventArgs.Empty);
                    break;
                case 0x0113:
                    OnVerbAddOlInspectorCommandBar(this, EventArgs.Empty);
                    break;
                case 0x0114:
                    OnVerbAddOlInspectorMainMenu(this, EventArgs.Empty);
                    break;
                case 0x0115:
                    OnVerbAddBuiltInControl(this, EventArgs.Empty);
                    break;
                case 0x0116:
                    OnVerbAddShortcut(this, EventArgs.Empty);
					break;
                case 0x0117:
                    OnVerbAddOlShortcut(this, EventArgs.Empty);
					break;
                case 0x0118:
                    OnVerbAddRibbonTab(this, EventArgs.Empty);
					break;
                case 0x0119:
                    OnVerbAddRibbonCommand(this, EventArgs.Empty);
					break;
                case 0x0120:
                    OnVerbAddRibbonQAT(this, EventArgs.Empty);
					break;
                case 0x0121:
                    OnVerbAddRibbonOfficeMenu(this, EventArgs.Empty);
					break;
                case 0x0122:
                    OnVerbAddRibbonContextMenu(this, EventArgs.Empty);
					break;
                case 0x0123:
                    OnVerbAddRibbonBackstageView(this, EventArgs.Empty);
					break;
                case 0x0124:
                    OnVerbAddSolutionModule(this, EventArgs.Empty);
					break;
                // This ID does not toggle anything. It copies visualDesigner.IsAutoArrange to the
                // verb's check mark and to the component tray's AutoArrange, writing the tray only
                // when the value differs.
                case 0x0129:
					if (this.visualDesigner != null)
					{
						bool isAutoArrange = this.visualDesigner.IsAutoArrange;
						if (this.autoArrangeVerb != null)
							this.autoArrangeVerb.Checked = isAutoArrange;
						ComponentTray iComponentTray = this.Control as ComponentTray;
						if (iComponentTray != null)
						{
							if (iComponentTray.AutoArrange != isAutoArrange)
								iComponentTray.AutoArrange = isAutoArrange;
						}
					}
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// Sets the design-time "Modifiers" property to MemberAttributes.Private, changing it only
		/// when it differs. Components without that property, or where setting it fails, are left
		/// as they are.
		/// </summary>
		void SetPrivateModifier(object component)
		{
			try
			{
				foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(component)) 
				{
					if (prop.Name == "Modifiers" && ((MemberAttributes)prop.GetValue(component)) != MemberAttributes.Private)
					{
						prop.SetValue(component, MemberAttributes.Private);
					}
				}
			}
			catch{}
		}
		
		/// <summary>
		/// Creates the component and commits the transaction at once. Later setup by the verb
		/// handlers therefore happens after the commit, outside the named transaction. Returns null
		/// after a failure.
		/// </summary>
		IComponent CreateComponent(IDesignerHost host, DesignerTransaction transaction, Type t)
		{
			IComponent component = null;
			try
			{
				component = host.CreateComponent(t);
				// Committing inside the try means a failed commit is also handled by the catch
				// below.
				transaction.Commit();
			}
			catch(Exception e)
			{
				// Cancelling rolls back the partial creation. The message box owner comes from the
				// project that the Verbs getter stored.
				transaction.Cancel();
				MessageBox.Show(new MainWindow(this.project.DTE.MainWindow.HWnd), e.Message, "ObroVik for Microsoft Office and .NET", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return component;
		}

		/// <summary>
		/// Same commit-or-cancel pattern as CreateComponent, for removing a component.
		/// </summary>
		void DestroyComponent(IDesignerHost host, DesignerTransaction transaction, IComponent component)
		{
			try
			{
				host.DestroyComponent(component);
				transaction.Commit();
			}
			catch(Exception e)
			{
				transaction.Cancel();
				MessageBox.Show(new MainWindow(this.project.DTE.MainWindow.HWnd), e.Message,"ObroVik for Microsoft Office and .NET", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Every OnVerbAdd handler follows the same steps: get the designer host, open a named
		/// transaction, create the component through CreateComponent, select it, then make its
		/// field private. A null host or a failed creation leaves the handler with nothing more to
		/// do.
		/// </summary>
		protected void OnVerbAddSolutionModule(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.ADXOLSolutionModule);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.ADXOLSolutionModule..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = 
									this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								// Selecting the new component shows it in the Properties window
								// right away.
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							// Called after selection, so every added component ends up with a
							// private field in the designer code.
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}
		
		protected void OnVerbAddCommandBar(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXCommandBar);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXCommandBar..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							PropertyDescriptor prop = TypeDescriptor.GetProperties(component)["CommandBarName"];
							if (prop != null && prop.PropertyType == typeof(string))
							{
								// A new command bar takes its site name as CommandBarName. For
								// example, a component sited as "obdelixCommandBar1" gets that bar
								// name.
								prop.SetValue(component, component.Site.Name);
							}

							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets CommandBarName to the site name and Temporary to true. Each is set only when a
		/// property with that name and the expected type exists.
		/// </summary>
		protected void OnVerbAddOlExplorerCommandBar(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXOlExplorerCommandBar);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXOlExplorerCommandBar..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							PropertyDescriptor prop = TypeDescriptor.GetProperties(component)["CommandBarName"];
							if (prop != null && prop.PropertyType == typeof(string))
							{
								prop.SetValue(component, component.Site.Name);
							}
							// Reuses prop for a second lookup. A missing Temporary property, or
							// one of the wrong type, is skipped without error.
							prop = TypeDescriptor.GetProperties(component)["Temporary"];
							if (prop != null && prop.PropertyType == typeof(bool))
							{
								prop.SetValue(component, true);
							}

							ISelectionService selectionService = 
									this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Same setup as the Explorer command bar: the bar name from the site name and Temporary
		/// set to true.
		/// </summary>
		protected void OnVerbAddOlInspectorCommandBar(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXOlInspectorCommandBar);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXOlInspectorCommandBar..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							PropertyDescriptor prop = TypeDescriptor.GetProperties(component)["CommandBarName"];
							if (prop != null && prop.PropertyType == typeof(string))
							{
								prop.SetValue(component, component.Site.Name);
							}
							prop = TypeDescriptor.GetProperties(component)["Temporary"];
							if (prop != null && prop.PropertyType == typeof(bool))
							{
								prop.SetValue(component, true);
							}

							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Only the common steps run here, with no property defaults beyond the private modifier.
		/// </summary>
		protected void OnVerbAddBuiltInControl(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXBuiltInControl);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXBuiltInControl..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

		/// <summary>
		/// The transaction description names a different type from the one created. Only the text
		/// of the undo entry is affected.
		/// </summary>
		protected void OnVerbAddShortcut(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXKeyboardShortcut);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXShortcut..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Only the common steps run here, with no property defaults.
		/// </summary>
		protected void OnVerbAddOlShortcut(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXOlBarShortcutManager);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXOlBarShortcutManager..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives a new ribbon component its site name as its Caption. For example, a component
		/// sited as "obdelixRibbonTab1" gets that caption.
		/// </summary>
		void SetRibbonDefault(IADXRibbonComponent ribbonControl, string name)
		{			
			ribbonControl.Caption = name;
		}

		/// <summary>
		/// The ribbon handlers also set the caption through SetRibbonDefault after selection.
		/// ComponentAdded has already filled in an empty Id by then.
		/// </summary>
		protected void OnVerbAddRibbonTab(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXRibbonTab);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXRibbonTab..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							// site.Name is the unique name the host assigned during creation.
							SetRibbonDefault(component as IADXRibbonComponent, component.Site.Name);
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Same steps as the ribbon tab, for a ribbon command component.
		/// </summary>
		protected void OnVerbAddRibbonCommand(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXRibbonCommand);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXRibbonCommand..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							SetRibbonDefault(component as IADXRibbonComponent, component.Site.Name);
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only this handler resolves its type by name through the host. If host.GetType returns
		/// null, no transaction is opened and nothing is created.
		/// </summary>
		protected void OnVerbAddRibbonQAT(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				// ComponentAdding rejects a second quick access toolbar. The second attempt then
				// fails inside CreateComponent, which shows the error.
				Type t = host.GetType("ObroVik.MSO.OBDELIXRibbonQuickAccessToolbar");
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXRibbonQuickAccessToolbar..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							SetRibbonDefault(component as IADXRibbonComponent, component.Site.Name);
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same steps as the ribbon tab, for an office menu component.
		/// </summary>
		protected void OnVerbAddRibbonOfficeMenu(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXRibbonOfficeMenu);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXRibbonOfficeMenu..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							SetRibbonDefault(component as IADXRibbonComponent, component.Site.Name);
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Same steps as the ribbon tab, for a ribbon context menu component.
		/// </summary>
		protected void OnVerbAddRibbonContextMenu(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXRibbonContextMenu);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXRibbonContextMenu..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							SetRibbonDefault(component as IADXRibbonComponent, component.Site.Name);
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Same steps as the ribbon tab, for a backstage view component.
		/// </summary>
		protected void OnVerbAddRibbonBackstageView(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXBackstageView);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXBackstageView..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							SetRibbonDefault(component as IADXRibbonComponent, component.Site.Name);
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Unlike the other menu handlers, this one sets no Temporary value.
		/// </summary>
		protected void OnVerbAddMainMenu(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXMainMenu);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXMainMenu..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Sets Temporary to true before selecting, and only when a bool property with that name
		/// exists.
		/// </summary>
		protected void OnVerbAddContextMenu(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXContextMenu);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXContextMenu..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							PropertyDescriptor prop = TypeDescriptor.GetProperties(component)["Temporary"];
							if (prop != null && prop.PropertyType == typeof(bool))
							{
								prop.SetValue(component, true);
							}
							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Same as the context menu handler: Temporary is set to true when that bool property
		/// exists.
		/// </summary>
		protected void OnVerbAddOlExplorerMainMenu(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXOlExplorerMainMenu);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXOlExplorerMainMenu..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							PropertyDescriptor prop = TypeDescriptor.GetProperties(component)["Temporary"];
							if (prop != null && prop.PropertyType == typeof(bool))
							{
								prop.SetValue(component, true);
							}
							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Same as the context menu handler: Temporary is set to true when that bool property
		/// exists.
		/// </summary>
		protected void OnVerbAddOlInspectorMainMenu(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.OBDELIXOlInspectorMainMenu);
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.OBDELIXOlInspectorMainMenu..."))
					{
						IComponent component = this.CreateComponent(host, transaction, t);
						if (component != null)
						{
							PropertyDescriptor prop = TypeDescriptor.GetProperties(component)["Temporary"];
							if (prop != null && prop.PropertyType == typeof(bool))
							{
								prop.SetValue(component, true);
							}
							ISelectionService selectionService = 
								this.GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
							{
								selectionService.SetSelectedComponents(new IComponent[] { component });
							}
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}
		/// <summary>
		/// Assigned only while the Verbs collection is built, and null before then.
		/// VerbCommandExecute syncs its check mark.
		/// </summary>
		private DesignerVerb autoArrangeVerb;
		/// <summary>
		/// Flips the embedded designer's auto-arrange state. The verb check and the tray are synced
		/// separately through VerbCommandExecute.
		/// </summary>
		private void OnVerbAutoArrange(object sender, EventArgs e)
		{
			if (this.visualDesigner != null)
			{
				this.visualDesigner.IsAutoArrange = !this.visualDesigner.IsAutoArrange;
			}
		}

		/// <summary>
		/// Assigned only while the Verbs collection is built. QueryCommandStatus and
		/// IHelpPanel.VisibleChanged keep its check mark in step with the panel.
		/// </summary>
		private DesignerVerb helpPanelVerb;
		/// <summary>
		/// Toggles the panel's visibility. The check mark follows through the VisibleChanged
		/// callback rather than here.
		/// </summary>
		protected void OnVerbHelpPanel(object sender, EventArgs e)
		{
			if (this.visualDesigner != null)
			{
				this.visualDesigner.IsHelpPanelVisible = !this.visualDesigner.IsHelpPanelVisible;
			}
		}
		
		/// <summary>
		/// Returns the live list, which holds the four captions from Initialize or stays empty when
		/// the embedded designer is disabled.
		/// </summary>
		SortedList IHelpPanel.GetVerbs()
		{
			return helpVerbs;
		}

		/// <summary>
		/// Reads the panel state from visualDesigner rather than from the visible argument.
		/// </summary>
		void IHelpPanel.VisibleChanged(bool visible)
		{
			if (this.visualDesigner != null && this.helpPanelVerb != null)
			{
				this.helpPanelVerb.Checked = this.visualDesigner.IsHelpPanelVisible;
			}
		}
		
		/// <summary>
		/// Each index matches a helpVerbs key. Indexes outside 0 to 3, a missing ProjectItem
		/// service and any exception do nothing.
		/// </summary>
		void IHelpPanel.ExecuteVerb(int index)
		{
			try
			{
				ProjectItem iItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
				if(iItem!= null) 
				{
					switch(index)
					{
						case 0:
							// When DTE.Version is exactly "10.0", a topic name is passed. Every
							// other version gets the identifier string from the else branch.
							if (iItem.DTE.Version == "10.0")
								Utilities.StartHelpProcess(iItem.DTE.Version, "ObdelixNetOfficeAddinSample", "office");
							else
								Utilities.StartHelpProcess(iItem.DTE.Version, "573e5146-2e23-4027-ba37-bcef465c6d44", "office");
							break;
						case 1:
							if (iItem.DTE.Version == "10.0")
								Utilities.StartHelpProcess(iItem.DTE.Version, "ObdelixNetDeployment", "office");
							else
								Utilities.StartHelpProcess(iItem.DTE.Version, "4b033ade-a33b-4fd3-b0ab-f139a0b79973", "office");
							break;
						case 2:
							Utilities.StartHelpProcess(iItem.DTE.Version, "http://www.vendor.example/learning-center/office-net.php", "office");
							break;
						case 3:
							// The current Environment.TickCount is appended to the subject, so
							// each request carries a different number.
							Utilities.StartHelpProcess(iItem.DTE.Version, "mailto:support@vendor.example?subject=Product%20feedback:%20Trial%20{ID:" + Environment.TickCount.ToString() + "}", String.Empty);
							break;
					}
				}
			}
			catch (Exception){}
		}
		#endregion

		#region Trial Version Checking
		/// <summary>
		/// Created only by the first designer that finds the popup flag unset. It is disabled on
		/// its first tick, so it fires once.
		/// </summary>
		private System.Windows.Forms.Timer licenseTimer;
		/// <summary>
		/// Read by the Verbs getter and licenseTimer_Tick. Only the Verbs getter writes it, so the
		/// tick sees FullVersion if Verbs has not been read by then.
		/// </summary>
		protected VSHostEdition hostEdition = VSHostEdition.FullVersion;

		/// <summary>
		/// Set only by the constructor, from EvaluationChecker.ValidateLicense.
		/// </summary>
		private bool trialPeriodExpired = false;


		/// <summary>
		/// Disabling the timer first makes the tick run once, even though the modal dialog keeps
		/// the message loop running.
		/// </summary>
		private void licenseTimer_Tick(object sender, System.EventArgs e)
		{
			this.licenseTimer.Enabled = false;
			// The expiry warning is shown only for a non-FullVersion host with an expired check,
			// and it skips the About dialog. Every other case shows About with Status "Trial",
			// owned by the main window.
			if(this.hostEdition != VSHostEdition.FullVersion)
				if (trialPeriodExpired)
				{
					MessageBox.Show(new MainWindow(GetHWND()), "Your trial period has expired. You can either purchase a license or uninstall the ObroVik for Microsoft Office and .NET product.", 
						"ObroVik for Microsoft Office and .NET", 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Warning);
					return;
				}
			About iAbout = new About();
			if(iAbout != null)
			{
				iAbout.Status = "Trial";
				iAbout.ShowDialog(new MainWindow(GetHWND()));
				iAbout.Dispose();
			}
		}
		/// <summary>
		/// Shows the same modal About dialog as the timer and disposes it after it closes.
		/// </summary>
		public virtual void OnVerbAbout(object sender, EventArgs e)
		{
			About about = new About();
			if( about != null)
			{
				about.Status = "Trial";
				about.ShowDialog(new MainWindow(GetHWND()));
				about.Dispose();
			}
		}
		#endregion

		#region IH Additional Work

		/// <summary>
		/// Resets changingHandled at the start of each change notification, then checks the member
		/// being changed.
		/// </summary>
		protected virtual  void ComponentPropertyChanging(object sender, ComponentChangingEventArgs e)
		{
			changingHandled = false;
			if (e.Member != null)
			{
				if (e.Member.Name == "Name")
				{
					if (OBDELIXCustomTreeViewCollectionEditor.ActiveInstance != null)
					{
						// Throwing from a ComponentChanging handler makes the property change
						// fail, so renames are rejected with this message while the collection
						// editor's ActiveInstance is set.
						throw new System.ApplicationException("This property can only be changed in the Properties window of Visual Studio. Please close the designer window and choose the component in the Properties window.");
					}
				}
				else if (e.Component is ObroVik.MSO.OBDELIXCommandBar)
				{
					// This flag records that the pending change is a non-Name change on an
					// OBDELIXCommandBar. It is reset at the start of every ComponentChanging event.
					changingHandled = true;
				}
			}
		}
		
		/// <summary>
		/// Converts the flags into ribbon names: first the document hosts, then the item types,
		/// then the remaining hosts.
		/// </summary>
		private string[] RibbonsToArray(ObroVik.MSO.OBDELIXRibbons ribbons)
		{
			List<string> arrayList = new List<string>();
			// Each set flag of the OBDELIXRibbons value adds one ribbon name, in this fixed order. For
			// example, ExcelWorkbook | OutlookTask gives { "Excel", "Outlook.Task",
			// "Office.IMLayerUI" }.
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.AccessDatabase) != 0)
				arrayList.Add("Access");
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.ExcelWorkbook) != 0)
				arrayList.Add("Excel");
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.PowerPointPresentation) != 0)
				arrayList.Add("PowerPoint");
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.WordDocument) != 0)
				arrayList.Add("Word");
			// Records whether any item-type flag was set, so the shared entry below is added only
			// once, however many of those flags are present.
			bool hasRibbonMail = false;
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.OutlookAppointment) != 0)
			{
				arrayList.Add("Outlook.Appointment");
				hasRibbonMail = true;
			}
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.OutlookContact) != 0)
			{
				arrayList.Add("Outlook.Contact");
				hasRibbonMail = true;
			}
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.OutlookMailRead) != 0)
			{
				arrayList.Add("Outlook.Mail.Read");
				hasRibbonMail = true;
			}
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.OutlookMeetingRequestRead) != 0)
			{
				arrayList.Add("Outlook.MeetingRequest.Read");
				hasRibbonMail = true;
			}
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.OutlookMeetingResponsePropose) != 0)
			{
				arrayList.Add("Outlook.MeetingResponse.Propose");
				hasRibbonMail = true;
			}
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.OutlookMeetingResponseRead) != 0)
			{
				arrayList.Add("Outlook.MeetingResponse.Read");
				hasRibbonMail = true;
			}
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.OutlookPostRead) != 0)
			{
				arrayList.Add("Outlook.Post.Read");
				hasRibbonMail = true;
			}
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.OutlookReport) != 0)
			{
				arrayList.Add("Outlook.Report");
				hasRibbonMail = true;
			}
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.OutlookRss) != 0)
			{
				arrayList.Add("Outlook.RSS");
				hasRibbonMail = true;
			}
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.OutlookTask) != 0)
			{
				arrayList.Add("Outlook.Task");
				hasRibbonMail = true;
			}
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.OutlookExplorer) != 0)
			{
				arrayList.Add("Outlook.Explorer");
				hasRibbonMail = true;
			}
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.OutlookMultimediaMessageRead) != 0)
			{
				arrayList.Add("Outlook.MultimediaMessage.Read");
				hasRibbonMail = true;
			}
			// Added after all item-type names and before the remaining hosts.
			if (hasRibbonMail)
				arrayList.Add("Office.IMLayerUI");
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.InfoPathDesigner) != 0)
				arrayList.Add("InfoPath.Designer");
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.InfoPathFiller) != 0)
				arrayList.Add("InfoPath.Filler");
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.Publisher) != 0)
				arrayList.Add("Publisher");
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.Project) != 0)
				arrayList.Add("Project");
			if ((ribbons & ObroVik.MSO.OBDELIXRibbons.VisioDrawing) != 0)
				arrayList.Add("Visio.Drawing");
			return arrayList.ToArray();
		}

		/// <summary>
		/// Copies value into the Ribbons property of every control in the tree below collection.
		/// showWarning is passed by reference and cleared before the prompt, so the question is
		/// asked at most once and only by the top-level call. Answering No returns false before
		/// anything is changed.
		/// </summary>
		private bool UpdateRibbonsProperty(ObroVik.MSO.OBDELIXRibbonControlCollection collection, ObroVik.MSO.OBDELIXRibbons value, ref bool showWarning)
		{
			if (collection.Count > 0 & showWarning)
			{
				showWarning = false;
				DialogResult dr = MessageBox.Show(new MainWindow(GetHWND()), 
					"Do you want to apply the modified Ribbons property value to the child components as well?", 
					"ObroVik for Microsoft Office and .NET",
					MessageBoxButtons.YesNo, MessageBoxIcon.Information);
				if (dr == DialogResult.No)
				{
					return false;
				}
			}
			for (int i = 0; i < collection.Count; i++)
			{
				// Setting through the property descriptor, not the member, lets the designer see
				// the change as a normal property edit.
				TypeDescriptor.GetProperties(collection[i])["Ribbons"].SetValue(collection[i], value);
				// Recurses into each child collection a ribbon control can own. The nested return
				// values are ignored.
				if (collection[i].AsRibbon.Controls != null)
				{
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
		/// Returns false at once when the collection belongs to a ribbon menu, leaving its children
		/// unchanged. Otherwise it sets Size on each child that has the property, and returns true.
		/// </summary>
		private bool UpdateSizeProperty(ObroVik.MSO.OBDELIXRibbonControlCollection collection, ObroVik.MSO.OBDELIXRibbonXControlSize value)
		{
			if (collection.Owner is ObroVik.MSO.OBDELIXRibbonMenu)
				return false;
			for (int i = 0; i < collection.Count; i++)
			{
				PropertyDescriptor pc = TypeDescriptor.GetProperties(collection[i])["Size"];
				if (pc != null)
				{
					pc.SetValue(collection[i], value);
					// Descends only into non-menu children that have a Size property. A child
					// without Size is skipped together with its whole subtree.
					if (!(collection[i] is ObroVik.MSO.OBDELIXRibbonMenu) && collection[i].AsRibbon.Controls != null)
					{
						UpdateSizeProperty(collection[i].AsRibbon.Controls, value);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Menus get ItemSize set to value directly. Other controls get Size Large when value is
		/// adxrxisWhole and Normal for any other value, for example a smaller item size maps to
		/// Normal.
		/// </summary>
		private bool UpdateItemSizeProperty(ObroVik.MSO.OBDELIXRibbonControlCollection collection, ObroVik.MSO.OBDELIXRibbonXItemSize value)
		{
			for (int i = 0; i < collection.Count; i++)
			{
				if (collection[i] is ObroVik.MSO.OBDELIXRibbonMenu)
				{
					PropertyDescriptor pc = TypeDescriptor.GetProperties(collection[i])["ItemSize"];
					if (pc != null)
					{						
						pc.SetValue(collection[i], value);
						if (collection[i].AsRibbon.Controls != null)
						{
							UpdateItemSizeProperty(collection[i].AsRibbon.Controls, value);
						}
					}
				}
				else
				{
					PropertyDescriptor pc = TypeDescriptor.GetProperties(collection[i])["Size"];
					if (pc != null)
					{
						// This maps the menu item size onto the control size enum.
						if (value == ObroVik.MSO.OBDELIXRibbonXItemSize.adxrxisWhole)
							pc.SetValue(collection[i], ObroVik.MSO.OBDELIXRibbonXControlSize.Large);
						else
							pc.SetValue(collection[i], ObroVik.MSO.OBDELIXRibbonXControlSize.Normal);
						if (collection[i].AsRibbon.Controls != null)
						{
							UpdateItemSizeProperty(collection[i].AsRibbon.Controls, value);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// When an ImageList is removed, every command bar button and ribbon component in the
		/// container that points to it has its ImageList cleared.
		/// </summary>
		protected virtual void ComponentRemoving(object sender, ComponentEventArgs e)
		{
			if (e.Component is System.Windows.Forms.ImageList)
			{
				for (int i = 0; i < instance.Container.Components.Count; i++)
				{
					System.ComponentModel.IComponent comp = instance.Container.Components[i];
					// Buttons are tested first. A component that is both a button and a ribbon
					// component goes through the button branch only.
					if (comp is ObroVik.MSO.OBDELIXCommandBarButton)
					{
						ObroVik.MSO.OBDELIXCommandBarButton button = comp as ObroVik.MSO.OBDELIXCommandBarButton;
						if (button.ImageList != null)
						{
							if (e.Component.Equals(button.ImageList))
							{
								button.ImageList = null;
							}
						}
					}
					else if (comp is ObroVik.MSO.IADXRibbonComponent)
					{
						ObroVik.MSO.IADXRibbonComponent tab = comp as ObroVik.MSO.IADXRibbonComponent;
						if (tab.ImageList != null)
						{
							if (e.Component.Equals(tab.ImageList))
							{
								tab.ImageList = null;
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Throwing here rejects the component being added. When the add comes from a verb,
		/// CreateComponent catches the exception, cancels the transaction and shows the message.
		/// </summary>
		protected virtual void ComponentAdding(object sender, ComponentEventArgs e)
		{
			if (e.Component is ObroVik.MSO.OBDELIXBaseAppEvents)
				throw new System.Exception("It isn't possible to place the ObroVik.MSO.OBDELIXBaseAppEvents based components here!");
			// count is raised only for a component whose XmlType is "qat". Other ribbon types skip
			// the scan, so count stays 0 and they are always allowed.
			if (e.Component is ObroVik.MSO.IADXRibbonComponent)
			{
				System.ComponentModel.IComponent ic;
				int count = 0;
				string type = (e.Component as ObroVik.MSO.IADXRibbonComponent).XmlType;
				// Counts ribbon components in the container with the same XmlType, compared
				// through Utilities.CompareOBDELIXStrings.
				if (Utilities.CompareOBDELIXStrings(type, "qat"))
				{
					for (int i = 0; i < instance.Container.Components.Count; i++)
					{
						ic = instance.Container.Components[i];
						if (ic is ObroVik.MSO.IADXRibbonComponent && Utilities.CompareOBDELIXStrings(type, (ic as ObroVik.MSO.IADXRibbonComponent).XmlType))
							count++;
					}
				}
				// With one quick access toolbar already present, count is 1 and the second one is
				// rejected.
				if (count > 0)
					throw new System.Exception("This component is already added.");
			}
		}

		/// <summary>
		/// Runs after the host has sited the component, so component.Site.Name is available. It
		/// repairs duplicate tags and empty ribbon Ids on the added component only.
		/// </summary>
		protected virtual void ComponentAdded(object sender, ComponentEventArgs e)
		{			
			if (e.Component is ObroVik.MSO.OBDELIXCommandBar)
			{
				System.ComponentModel.IComponent ic;
				ObroVik.MSO.OBDELIXCommandBar component = e.Component as ObroVik.MSO.OBDELIXCommandBar;
				string tag = component.CommandBarTag;
				for (int i = 0; i < instance.Container.Components.Count; i++)
				{
					ic = instance.Container.Components[i];
					if (ic is ObroVik.MSO.OBDELIXCommandBar && !ic.Equals(component) && Utilities.CompareOBDELIXStrings(tag, (ic as ObroVik.MSO.OBDELIXCommandBar).CommandBarTag))
					{
						// A newly added command bar whose tag matches another bar in the container
						// gets a fresh GUID tag and takes its site name as its bar name. Only the
						// first match matters, so the loop stops there. Tag comparison goes
						// through Utilities.CompareOBDELIXStrings, not plain equality.
						component.CommandBarTag = Guid.NewGuid().ToString();
						component.CommandBarName = component.Site.Name;
						break;
					}
				}
			}
			else if (e.Component is ObroVik.MSO.OBDELIXCommandBarControl)
			{
				System.ComponentModel.IComponent ic;
				ObroVik.MSO.OBDELIXCommandBarControl cc = e.Component as ObroVik.MSO.OBDELIXCommandBarControl;
				string tag = cc.ControlTag;
				for (int i = 0; i < instance.Container.Components.Count; i++)
				{
					ic = instance.Container.Components[i];
					// Same duplicate-tag handling as for command bars. A matching ControlTag on
					// another control gives the added one a new GUID tag, and its name is left
					// alone.
					if (ic is ObroVik.MSO.OBDELIXCommandBarControl && !ic.Equals(cc) && Utilities.CompareOBDELIXStrings(tag, (ic as ObroVik.MSO.OBDELIXCommandBarControl).ControlTag))
					{
						cc.ControlTag = Guid.NewGuid().ToString();
						break;
					}
				}
			}
			else if (e.Component is ObroVik.MSO.IADXRibbonComponent)
			{ 
				ObroVik.MSO.IADXRibbonComponent ribbonComponent = e.Component as ObroVik.MSO.IADXRibbonComponent;
				if (ribbonComponent.Id == String.Empty)
				{
					// A ribbon component with an empty Id gets the type name with "OBDELIX" changed to
					// "obdelix", an underscore, and a new GUID in "B" format. For example,
					// OBDELIXRibbonTab becomes "obdelixRibbonTab_{xxxxxxxx-xxxx-...}" before the cleanup
					// below.
					ribbonComponent.Id = ribbonComponent.GetType().Name.Replace("OBDELIX", "obdelix") + "_" + Guid.NewGuid().ToString("B");
					// Removing dashes and braces leaves only letters, digits and the underscore.
					// For example, OBDELIXRibbonTab ends up as "obdelixRibbonTab_" followed by 32
					// hexadecimal digits.
					ribbonComponent.Id = ribbonComponent.Id.Replace("-", String.Empty);
					ribbonComponent.Id = ribbonComponent.Id.Replace("{", String.Empty);
					ribbonComponent.Id = ribbonComponent.Id.Replace("}", String.Empty);
				}
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Detaches the Edit command handlers first, so they cannot reach a disposed
				// VisualDesigner. The change handlers are removed before base.Dispose runs.
				this.DisconnectEditCommands();
				if (visualDesigner != null)
				{
					visualDesigner.Dispose();
					visualDesigner = null;
				}
				
				if (iComponentChangeService != null)
				{
					iComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(ComponentPropertyChanged);
					iComponentChangeService.ComponentChanging  -= new ComponentChangingEventHandler(ComponentPropertyChanging);
					iComponentChangeService.ComponentAdding -= new ComponentEventHandler(ComponentAdding);
					iComponentChangeService.ComponentRemoving -= new ComponentEventHandler(ComponentRemoving);
					iComponentChangeService.ComponentAdded -= new ComponentEventHandler(ComponentAdded);
				}
			}
			base.Dispose (disposing);
		}
	}
	#endregion
}
