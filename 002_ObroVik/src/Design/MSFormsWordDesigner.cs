/*
 * Acts as the Visual Studio root designer for a Word document module component. It builds the
 * designer verbs, creates child components inside designer transactions, and hosts an embedded
 * VisualDesigner view when a registry setting allows it. Through EnvDTE it finds the active
 * project and the Word file the module names. It then drives Word by late-bound COM to list inline
 * MSForms controls and custom document properties, and to check Document, PropertyId and
 * PropertyValue edits in ComponentPropertyChanging. Change handlers subscribed in Initialize keep
 * tags, ids and image lists consistent, and Dispose detaches them along with the IDE edit-command
 * hooks.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.InteropServices;
using System.Diagnostics;

using System.ComponentModel;
using System.ComponentModel.Design;
using System.CodeDom;
using ObroVik.Projects.Common;

using Microsoft.VisualStudio.OLE.Interop;
using VSLangProj2;
using EnvDTE;
using System.Runtime.InteropServices.ComTypes;
using System.Drawing.Design;
using ObroVik.MSO;
using ObroVik.Extensions.Design;

namespace ObroVik.Design
{
	[ComVisible(false)]
	public partial class MSFormsWordDesigner : ComponentDocumentDesigner, IMSFormsDesigner, IRootDesigner, IHelpPanel
	{
		#region MainWin32Window

		/// <summary>
		/// Wraps a raw window handle as an IWin32Window so message boxes and dialogs can take the
		/// IDE main window as their owner; a zero handle from GetHWND still produces a wrapper,
		/// holding IntPtr.Zero.
		/// </summary>
		class MainWindow : IWin32Window
		{
			/// <summary>
			/// Stored exactly as given; nothing checks that the handle refers to a live window.
			/// </summary>
			IntPtr handle = IntPtr.Zero;
			public MainWindow(IntPtr handle)
			{
				this.handle = handle;
			}
			public IntPtr Handle { get { return handle; } }
		}

		#endregion

		/// <summary>
		/// The root component being designed, set in Initialize with an as-cast, so it stays null
		/// for a component of any other type; the scan methods and the property checks read its
		/// Document, PropertyId and PropertyValue.
		/// </summary>
		private ObroVik.MSO.OBDELIXWordDocumentModule instance = null;
		/// <summary>
		/// Kept so Dispose can detach the same five handlers that Initialize attached to this
		/// service.
		/// </summary>
		private IComponentChangeService iComponentChangeService = null;

		/// <summary>
		/// Built on the first read of Verbs and returned unchanged afterwards, so the host edition
		/// known at that first read decides which verbs appear for the life of the designer.
		/// </summary>
		private DesignerVerbCollection verbCollection = null;

		/// <summary>
		/// Refreshed by every GetDTE call and set to null when the ProjectItem service is
		/// unavailable; GetActiveDocument reads it without refreshing, so it depends on an earlier
		/// GetDTE.
		/// </summary>
		private object dteObj = null;
		/// <summary>
		/// Output slot of the name search: GetFullItemName empties it, ProcessItems fills it with
		/// the disk path of a matching project item, and every caller treats an empty string as not
		/// found.
		/// </summary>
		private string itemFullName = string.Empty;
		/// <summary>
		/// Its integer keys 0 to 3 are the indexes that IHelpPanel.ExecuteVerb switches on, so the
		/// labels filled in Initialize must stay in the same order as those cases.
		/// </summary>
		private System.Collections.SortedList helpVerbs = new System.Collections.SortedList();
		private bool locked = false;
		/// <summary>
		/// Guards ComponentPropertyChanging against re-checking the property writes it makes
		/// itself; the catch in the Document branch resets it when a value is refused.
		/// </summary>
		protected bool changingHandled = false;
		/// <summary>
		/// Static, so the first designer to initialize in the process captures the OLE service
		/// provider and every later instance hands that same object to its VisualDesigner.
		/// </summary>
		private static IOleServiceProvider VSOLEServises = null;
		/// <summary>
		/// Created only when IsEmbeddedDesignerEnabled returns true and construction does not
		/// throw; every reader checks it for null, and without it the designer falls back to its
		/// plain Control view.
		/// </summary>
		private VisualDesigner visualDesigner = null;

		/// <summary>
		/// Filled lazily by the Verbs getter from the ProjectItem's containing project;
		/// CreateComponent and DestroyComponent dereference it to find the owner window for their
		/// error messages.
		/// </summary>
		Project project = null;

		/// <summary>
		/// Each CommandEvents object stays referenced here for as long as its handler is attached,
		/// so DisconnectEditCommands can detach from the very object it subscribed to.
		/// </summary>
		private CommandEvents cutEvent = null;
		private CommandEvents copyEvent = null;
		private CommandEvents pasteEvent = null;
		private CommandEvents deleteEvent = null;

		/// <summary>
		/// Assigned inside the verb array initializers in Verbs, so both stay null until Verbs has
		/// been read once; QueryCommandStatus, VerbCommandExecute and VisibleChanged update their
		/// Checked state only when they are set.
		/// </summary>
		private DesignerVerb helpPanelVerb = null;
		private DesignerVerb autoArrangeVerb = null;

		/// <summary>
		/// Set by the constructor from the license check; only licenseTimer_Tick reads it, and only
		/// together with a host edition other than FullVersion.
		/// </summary>
		private bool trialPeriodExpired = false;
		/// <summary>
		/// One-shot timer that delays the trial popup; Initialize creates it only in the first
		/// designer that finds TrialPopup.IsTrialPopupShown false.
		/// </summary>
		private System.Windows.Forms.Timer licenseTimer = null;

		/// <summary>
		/// Express editions are recognised from the DTE Edition string in the Verbs getter; any
		/// other edition string leaves the default FullVersion.
		/// </summary>
		private enum VSHostEdition
		{
			FullVersion,
			VCSharpExpress,
			VBExpress,
			DesktopExpress
		};

		private VSHostEdition hostEdition = VSHostEdition.FullVersion;

		/// <summary>
		/// The license check runs once per designer instance and its result is only stored, because
		/// the popup that uses it needs the IDE window and host edition, which are known only after
		/// Initialize and the first Verbs read.
		/// </summary>
		public MSFormsWordDesigner()
		{
			if (ObroVik.Projects.Common.EvaluationChecker.ValidateLicense() == false)
				this.trialPeriodExpired = true;
		}

		/// <summary>
		/// Depth-first search of the project tree for an item whose file name matches itemName,
		/// with collection indexes running from 1 to Count. The break ends only the current level:
		/// a match inside a recursive call sets itemFullName and returns, and the caller then goes
		/// on with its remaining siblings, so a later match elsewhere in the tree replaces an
		/// earlier one.
		/// </summary>
		private void ProcessItems(ProjectItems rootObj, string itemName)
		{
			int i;
			ProjectItem rootItem = null;
			ProjectItems rootItems = null;

			rootItems = rootObj;
			for (i = 1; i <= rootItems.Count; i++)
			{
				rootItem = rootItems.Item(i);
				// Only the file-name part of the item name is compared, so an item whose name
				// carries a folder part still matches a bare document name.
				if (Utilities.CompareOBDELIXStrings(System.IO.Path.GetFileName(rootItem.Name), itemName))
				{
					// get_FileNames(1) yields the item's first full path on disk, which the Word
					// automation below opens.
					this.itemFullName = rootItem.get_FileNames(1);
					break;
				}
				else
				{
					this.ProcessItems(rootItem.ProjectItems, itemName);
				}
			}
		}

		/// <summary>
		/// Resolves the project by asking the IDE for its active solution projects and taking the
		/// first one. When none is reported it falls back to the first selected item, returning
		/// that item's project or the project containing a selected file, and null when neither
		/// exists. It throws when no DTE can be reached through the ProjectItem service.
		/// </summary>
		public Project GetActiveProject()
		{
			GetDTE();
			if (this.DTEObj == null)
				throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");

			// ActiveSolutionProjects is read by late-bound reflection on the DTE object and cast
			// to an array; a non-empty array makes its element at index 0 the result.
			System.Array vals = dteObj.GetType().InvokeMember("ActiveSolutionProjects", BindingFlags.GetProperty, null, this.dteObj, null) as System.Array;
			if (vals.Length > 0)
			{
				return vals.GetValue(0) as Project;
			}
			else
			{
				EnvDTE.DTE dte = this.DTEObj as EnvDTE.DTE;
				if (dte.SelectedItems != null)
				{
					if (dte.SelectedItems.Count > 0)
					{
						// SelectedItems is indexed from 1, so this is the first selected entry.
						SelectedItem selItem = dte.SelectedItems.Item(1);
						if (selItem.Project != null)
						{
							return selItem.Project;
						}
						else if (selItem.ProjectItem != null)
						{
							return selItem.ProjectItem.ContainingProject;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Clears itemFullName before searching so a stale path from an earlier call cannot pass
		/// for a hit; with no active project the field simply stays empty.
		/// </summary>
		public void GetFullItemName(string itemName)
		{
			Project project = this.GetActiveProject();
			this.itemFullName = string.Empty;
			if (project != null)
				this.ProcessItems(project.ProjectItems, itemName);
		}

		/// <summary>
		/// Returns the project file's full path, or an empty string when no active project is
		/// found.
		/// </summary>
		public string GetProjectFullName()
		{
			Project project = this.GetActiveProject();
			if (project != null)
				return project.FullName;
			return string.Empty;
		}
		/// <summary>
		/// Uses the DTE already cached in dteObj without calling GetDTE, so a caller must have
		/// refreshed that cache first; it throws when the cache is null.
		/// </summary>
		public string GetActiveDocument()
		{
			if (this.DTEObj == null)
				throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
			EnvDTE.Document thisDocument = (this.DTEObj.GetType().InvokeMember("ActiveDocument", BindingFlags.GetProperty, null, this.DTEObj, null) as EnvDTE.Document);
			return thisDocument.FullName;
		}

		public string ItemFullName
		{
			get { return this.itemFullName; }
		}

		public object DTEObj
		{
			get { return this.dteObj; }
		}

		/// <summary>
		/// Resets dteObj first, so a missing ProjectItem service leaves it null instead of holding
		/// a DTE from an earlier call.
		/// </summary>
		public void GetDTE()
		{
			this.dteObj = null;

			ProjectItem item = GetService(typeof(ProjectItem)) as ProjectItem;
			if (item != null)
				this.dteObj = item.DTE;
		}

		/// <summary>
		/// Returns the IDE main window handle for use as a dialog owner, or IntPtr.Zero when no DTE
		/// object is found.
		/// </summary>
		public IntPtr GetHWND()
		{
			this.GetDTE();
			if (this.dteObj is DTE)
				return (IntPtr)((EnvDTE.DTE)dteObj).MainWindow.HWnd;
			return IntPtr.Zero;
		}

		/// <summary>
		/// The first read also detects the host edition and caches the containing project. Express
		/// editions get sixteen verbs including all the add commands; other editions get four: Add
		/// MSForms Control, Auto Arrange, Help Panel and About. Whichever list is built first is
		/// cached in verbCollection and returned from then on.
		/// </summary>
		public override DesignerVerbCollection Verbs
		{
			get
			{
				#region EE
				// Edition detection runs only while project is still null, so once a containing
				// project is found the edition is never examined again.
				if (project == null)
				{
					ProjectItem item = this.GetService(typeof(ProjectItem)) as ProjectItem;
					if (item != null)
					{
						// The Edition strings are matched exactly; any other spelling leaves
						// hostEdition at FullVersion and the short verb list applies.
						if (item.DTE.Edition == "C# Express")
						{
							this.hostEdition = VSHostEdition.VCSharpExpress;
						}
						else if (item.DTE.Edition == "VB Express")
						{
							this.hostEdition = VSHostEdition.VBExpress;
						}
						else if (item.DTE.Edition == "Desktop Express")
						{
							this.hostEdition = VSHostEdition.DesktopExpress;
						}
						// Setting project here also stops later edition checks, because this block
						// runs only while it is null. If the ProjectItem service is missing on the
						// first read, the short list is cached and kept even when an Express
						// edition is detected later.
						project = item.ContainingProject;
					}
				}

				if (this.hostEdition == VSHostEdition.VBExpress ||
					this.hostEdition == VSHostEdition.VCSharpExpress ||
					this.hostEdition == VSHostEdition.DesktopExpress)
				{
					if (verbCollection == null)
					{
						// The array order is the order shown to the user; autoArrangeVerb and
						// helpPanelVerb are captured from inside the initializer so their check
						// marks can be updated later.
						DesignerVerb[] verbs = new DesignerVerb[16] {
							new DesignerVerb("Add CommandBar", new EventHandler(OnVerbAddCommandBar)),
							new DesignerVerb("Add Main Menu", new EventHandler(OnVerbAddMainMenu)),
							new DesignerVerb("Add Context Menu", new EventHandler(OnVerbAddContextMenu)),
                            new DesignerVerb("Add Built-in Control Connector" , new EventHandler(OnVerbAddBuiltInControl)),
                            new DesignerVerb("Add Keyboard Shortcut", new EventHandler(OnVerbAddShortcut)),
							new DesignerVerb("Add Ribbon Tab" , new EventHandler(OnVerbAddRibbonTab)),
							new DesignerVerb("Add Ribbon Command" , new EventHandler(OnVerbAddRibbonCommand)),
							new DesignerVerb("Add Ribbon Quick Access Toolbar" , new EventHandler(OnVerbAddRibbonQAT)),
							new DesignerVerb("Add Ribbon Office Menu" , new EventHandler(OnVerbAddRibbonOfficeMenu)),
							new DesignerVerb("Add Ribbon Context Menu" , new EventHandler(OnVerbAddRibbonContextMenu)),
							new DesignerVerb("Add Backstage View" , new EventHandler(OnVerbAddRibbonBackstageView)),
							new DesignerVerb("Add Outlook Solution Module", new EventHandler(OnVerbAddSolutionModule)),
                            new DesignerVerb("Add MSForms Control", new EventHandler(OnVerbAddMSFormsControl)),
							autoArrangeVerb = new DesignerVerb("Auto Arrange", new EventHandler(OnVerbAutoArrange)),
							helpPanelVerb = new DesignerVerb("Help Panel", new EventHandler(this.OnVerbHelpPanel)),
                            new DesignerVerb("About...", new EventHandler(OnVerbAbout)),
						};
						verbCollection = new DesignerVerbCollection(verbs);
					}
					return verbCollection;
				}

				// Reached by non-Express hosts; since the same field caches both lists, whichever
				// branch runs first fixes the verbs.
				if (verbCollection == null)
				{
					DesignerVerb[] verbs = new DesignerVerb[4] {
                            new DesignerVerb("Add MSForms Control", new EventHandler(OnVerbAddMSFormsControl)),
							autoArrangeVerb = new DesignerVerb("Auto Arrange", new EventHandler(OnVerbAutoArrange)),
							helpPanelVerb = new DesignerVerb("Help Panel", new EventHandler(this.OnVerbHelpPanel)),
                            new DesignerVerb("About...", new EventHandler(OnVerbAbout)),
						};
					verbCollection = new DesignerVerbCollection(verbs);
				}

				return verbCollection;

				#endregion
			}
		}

		/// <summary>
		/// Hooks the IDE's Copy, Cut, Paste and Delete commands so their BeforeExecute events can
		/// be forwarded to the embedded designer. Commands are looked up by name, and any exception
		/// ends the setup silently, leaving in place the hooks made before the failure.
		/// </summary>
		private void ConnectToEditCommands()
		{
			EnvDTE.Command command = null;
			ProjectItem item = GetService(typeof(ProjectItem)) as ProjectItem;
			if (item != null)
			{
				try
				{
					command = item.DTE.Commands.Item("Edit.Copy", -1);
					if (command != null)
					{
						// The handler is attached to the stored CommandEvents object, and
						// DisconnectEditCommands later detaches from that same field.
						this.copyEvent = item.DTE.Events.get_CommandEvents(command.Guid, command.ID);
						this.copyEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(CopyBeforeExecute);
					}
					command = item.DTE.Commands.Item("Edit.Cut", -1);
					if (command != null)
					{
						this.cutEvent = item.DTE.Events.get_CommandEvents(command.Guid, command.ID);
						this.cutEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(CutBeforeExecute);
					}
					command = item.DTE.Commands.Item("Edit.Paste", -1);
					if (command != null)
					{
						this.pasteEvent = item.DTE.Events.get_CommandEvents(command.Guid, command.ID);
						this.pasteEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(PasteBeforeExecute);
					}
					command = item.DTE.Commands.Item("Edit.Delete", -1);
					if (command != null)
					{
						this.deleteEvent = item.DTE.Events.get_CommandEvents(command.Guid, command.ID);
						this.deleteEvent.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(DeleteBeforeExecute);
					}
				}
				catch { }
			}
		}

		/// <summary>
		/// Detaches each connected handler and nulls its field, so a second call does nothing;
		/// errors raised by the COM event objects are swallowed.
		/// </summary>
		private void DisconnectEditCommands()
		{
			try
			{
				if (cutEvent != null)
				{
					// A new delegate for the same target and method compares equal to the original
					// one, so this removes the subscription made in ConnectToEditCommands.
					cutEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(CutBeforeExecute);
					cutEvent = null;
				}
				if (copyEvent != null)
				{
					copyEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(CopyBeforeExecute);
					copyEvent = null;
				}
				if (pasteEvent != null)
				{
					pasteEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(PasteBeforeExecute);
					pasteEvent = null;
				}
				if (deleteEvent != null)
				{
					deleteEvent.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(DeleteBeforeExecute);
					deleteEvent = null;
				}
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// The IDE commands fire for every window, so this narrows the forwarding handlers to the
		/// case where the IDE's active window hosts the same root component as this designer's
		/// host. It returns false when any lookup is null or throws, and the IDE's default command
		/// then runs unchanged.
		/// </summary>
		private bool IsModuleSelected()
		{
			ProjectItem item = GetService(typeof(ProjectItem)) as ProjectItem;
			if (item != null)
			{
				try
				{
					EnvDTE.DTE dte = item.DTE;
					if (dte != null)
					{
						EnvDTE.Window activeWindow = null;
						try
						{
							// Reading ActiveWindow and its Object are each wrapped separately, so
							// a throw from either only makes the result false.
							activeWindow = dte.ActiveWindow;
						}
						catch { }
						if (activeWindow != null)
						{
							IDesignerHost host = null;
							try
							{
								host = activeWindow.Object as IDesignerHost;
							}
							catch { }
							if (host != null)
							{
								IDesignerHost oiDH = GetService(typeof(IDesignerHost)) as IDesignerHost;
								// Comparing root components ties the active window to this
								// designer's own document.
								if (oiDH.RootComponent.Equals(host.RootComponent))
									return true;
							}
						}
					}
				}
				catch
				{
				}
			}
			return false;
		}

		/// <summary>
		/// Forwards only when this document is the active one and the embedded designer exists;
		/// VisualDesigner may set CancelDefault to stop the IDE's own action. The Copy, Paste and
		/// Delete handlers below follow the same pattern.
		/// </summary>
		private void CutBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (this.IsModuleSelected() == true)
				if (this.visualDesigner != null)
					this.visualDesigner.CutBeforeExecute(ref CancelDefault);
		}

		private void CopyBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (this.IsModuleSelected() == true)
				if (this.visualDesigner != null)
					this.visualDesigner.CopyBeforeExecute(ref CancelDefault);
		}

		private void PasteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (this.IsModuleSelected() == true)
				if (this.visualDesigner != null)
					this.visualDesigner.PasteBeforeExecute(ref CancelDefault);
		}

		private void DeleteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (this.IsModuleSelected() == true)
				if (this.visualDesigner != null)
					this.visualDesigner.DeleteBeforeExecute(ref CancelDefault);
		}

		/// <summary>
		/// base.Initialize runs first because GetService works through the component's site, which
		/// the base class records. The method then captures the OLE services, subscribes the change
		/// handlers, builds the embedded designer and schedules the trial popup.
		/// </summary>
		public override void Initialize(System.ComponentModel.IComponent component)
		{
			base.Initialize(component);

			#region Wrapper
			// Only the first designer in the process queries this service; later instances reuse
			// the static value without asking their own host.
			if (VSOLEServises == null)
				VSOLEServises = GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
			#endregion

			this.instance = component as ObroVik.MSO.OBDELIXWordDocumentModule;

			this.iComponentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			// The five handlers attached here are detached in Dispose; without the service none of
			// the tag, id, image-list or property checks in this class run.
			if (iComponentChangeService != null)
			{
				iComponentChangeService.ComponentAdding += new ComponentEventHandler(this.ComponentAdding);
				iComponentChangeService.ComponentAdded += new ComponentEventHandler(this.ComponentAdded);
				iComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(this.ComponentPropertyChanged);
				iComponentChangeService.ComponentChanging += new ComponentChangingEventHandler(this.ComponentPropertyChanging);
				iComponentChangeService.ComponentRemoving += new ComponentEventHandler(this.ComponentRemoving);
			}

			// The embedded designer is optional: a failure in this block is reported in a message
			// box owned by the IDE window and Initialize carries on; if VisualDesigner
			// construction itself throws, visualDesigner stays null.
			if (this.IsEmbeddedDesignerEnabled() == true)
			{
				try
				{
					// Integer keys keep the SortedList in the order 0 to 3, the same order
					// ExecuteVerb expects.
					helpVerbs[0] = "Getting Started";
					helpVerbs[1] = "Deployment";
					helpVerbs[2] = "Learning Center";
					helpVerbs[3] = "Contact Support Service";

					// Initialize receives this designer as owner, the tray Control, the host and
					// the three overridable hooks below, so a derived designer changes the name
					// and panel support only by overriding those hooks.
					this.visualDesigner = new VisualDesigner(MSFormsWordDesigner.VSOLEServises);
					this.visualDesigner.Initialize(this, this.Control,
						(IDesignerHost)GetService(typeof(IDesignerHost)),
						this.GetDesignerName(),
						this.SupportBottomDesigner(),
						this.SupportTopPanel());

					// Edit commands are connected only after the embedded designer is built, since
					// the handlers have nothing to forward to otherwise.
					this.ConnectToEditCommands();
				}
				catch (System.Exception ex)
				{
					MessageBox.Show(new MainWindow(this.GetHWND()), ex.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			// TrialPopup.IsTrialPopupShown is set before the timer starts, so across all designers
			// in the process only the first to initialize schedules the popup. A Windows Forms
			// timer ticks on the UI message loop, so the dialog appears after Initialize has
			// returned, about 2000 ms later.
			if (TrialPopup.IsTrialPopupShown == false)
			{
				TrialPopup.IsTrialPopupShown = true;
				licenseTimer = new System.Windows.Forms.Timer();
				licenseTimer.Interval = 2000;
				licenseTimer.Tick += new EventHandler(licenseTimer_Tick);
				licenseTimer.Enabled = true;
			}
		}

		/// <summary>
		/// Name passed to VisualDesigner.Initialize; overridable together with the two flags below.
		/// </summary>
		protected virtual string GetDesignerName()
		{
			return "WordDocumentModule";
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
		/// Only the default view technology is offered, and GetView ignores the technology it is
		/// given.
		/// </summary>
		ViewTechnology[] IRootDesigner.SupportedTechnologies
		{
			get { return new ViewTechnology[1] { ViewTechnology.Default }; }
		}

		/// <summary>
		/// Returns the embedded designer's view when it exists, otherwise the designer's own
		/// Control.
		/// </summary>
		object IRootDesigner.GetView(ViewTechnology technology)
		{
			if (this.visualDesigner != null)
				return this.visualDesigner.View;

			return this.Control;
		}

		/// <summary>
		/// Reads EmbeddedDesignerEnabled from the current user's settings key, treating a missing
		/// key or a missing value as enabled; only the integer 1 counts as enabled, and a stored
		/// value of another type makes the int cast throw.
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
		/// True only when the embedded designer exists and reports its help panel as open.
		/// </summary>
		protected bool IsHelpPanelVisible()
		{
			return (this.visualDesigner != null && this.visualDesigner.IsHelpPanelVisible == true);
		}

		#region OBDELIXWordDocumentDesigner Members

		/// <summary>
		/// Reports whether a command id is supported: the listed add commands and 297 return true,
		/// while 819 and every unlisted id return false. Each query also syncs the Help Panel
		/// verb's check mark with the current panel state as a side effect.
		/// </summary>
		public virtual bool QueryCommandStatus(uint commandId)
		{
			if (this.helpPanelVerb != null)
				this.helpPanelVerb.Checked = this.IsHelpPanelVisible();

			switch (commandId)
			{
				case 264:	// AddCommandBar
				case 265:	// AddMainMenu
				case 272:	// AddContextMenu
				case 273:	// AddOlExplorerCommandBar
				case 274:	// AddOlExplorerMainMenu
				case 275:	// AddOlInspectorCommandBar
				case 276:	// AddOlInspectorMainMenu
				case 277:	// AddBuiltInControl
				case 278:	// AddShortcut
				case 279:	// AddOlShortcut
				case 280:	// AddRibbonTab
				case 281:	// AddRibbonCommand
                case 288:	// AddRibbonQat
                case 289:	// AddRibbonOfficeMenu
                case 290:	// AddRibbonContextMenu
                case 291:	// AddRibbonBackstageView
                case 292:	// AddOlSolutionModule

				case 297:	// MSForms
					return true;
				case 819:
					return false;
			}
			return false;
		}

		/// <summary>
		/// Dispatches a command id to the matching add-verb handler, passing this designer as
		/// sender; unknown ids do nothing.
		/// </summary>
		public virtual void VerbCommandExecute(uint commandId)
		{
			switch (commandId)
			{
				case 264:	// AddCommandBar
					this.OnVerbAddCommandBar(this, EventArgs.Empty);
					break;
				case 265:	// AddMainMenu
					this.OnVerbAddMainMenu(this, EventArgs.Empty);
					break;
				case 272:	// AddContextMenu
					this.OnVerbAddContextMenu(this, EventArgs.Empty);
					break;
				case 273:	// AddOlExplorerCommandBar
					this.OnVerbAddOlExplorerCommandBar(this, EventArgs.Empty);
					break;
				case 274:	// AddOlExplorerMainMenu
					this.OnVerbAddOlExplorerMainMenu(this, EventArgs.Empty);
					break;
				case 275:	// AddOlInspectorCommandBar
					this.OnVerbAddOlInspectorCommandBar(this, EventArgs.Empty);
					break;
				case 276:	// AddOlInspectorMainMenu
					this.OnVerbAddOlInspectorMainMenu(this, EventArgs.Empty);
					break;
				case 277:	// AddBuiltInControl
					this.OnVerbAddBuiltInControl(this, EventArgs.Empty);
					break;
				case 278:	// AddShortcut
					this.OnVerbAddShortcut(this, EventArgs.Empty);
					break;
				case 279:	// AddOlShortcut
					this.OnVerbAddOlShortcut(this, EventArgs.Empty);
					break;
				case 280:	// AddRibbonTab
					this.OnVerbAddRibbonTab(this, EventArgs.Empty);
					break;
				case 281:	// AddRibbonCommand
					this.OnVerbAddRibbonCommand(this, EventArgs.Empty);
					break;
                case 288:	// AddRibbonQAT
                    this.OnVerbAddRibbonQAT(this, EventArgs.Empty);
                    break;
                case 289:	// AddRibbonOfficeMenu
                    this.OnVerbAddRibbonOfficeMenu(this, EventArgs.Empty);
                    break;
                case 290:	// AddRibbonContextMenu
                    this.OnVerbAddRibbonContextMenu(this, EventArgs.Empty);
                    break;
                case 291:	// AddRibbonBackstageView
                    this.OnVerbAddRibbonBackstageView(this, EventArgs.Empty);
                    break;
                case 292:	// AddOlSolutionModule
                    this.OnVerbAddSolutionModule(this, EventArgs.Empty);
                    break;

				// Id 297 adds nothing here: it copies the embedded designer's auto-arrange state
				// to the Auto Arrange check mark and to the component tray, writing the tray only
				// when its value differs.
				case 297:
					if (this.visualDesigner != null)
					{
						bool isAutoArrange = this.visualDesigner.IsAutoArrange;
						if (this.autoArrangeVerb != null)
							this.autoArrangeVerb.Checked = isAutoArrange;
						// Control is cast to ComponentTray; when it is not one the as-cast gives
						// null and only the verb check mark is updated.
						ComponentTray tray = this.Control as ComponentTray;
						if (tray != null)
						{
							if (tray.AutoArrange != isAutoArrange)
								tray.AutoArrange = isAutoArrange;
						}
					}
					break;
			}
		}

		/// <summary>
		/// Only flips the embedded designer's flag; executing command 297 is what copies the new
		/// state to the verb and the tray.
		/// </summary>
		private void OnVerbAutoArrange(object sender, EventArgs e)
		{
			if (this.visualDesigner != null)
				this.visualDesigner.IsAutoArrange = !this.visualDesigner.IsAutoArrange;
		}

		/// <summary>
		/// Flips the embedded help panel; QueryCommandStatus and IHelpPanel.VisibleChanged then
		/// bring the verb's check mark in line.
		/// </summary>
		protected void OnVerbHelpPanel(object sender, EventArgs e)
		{
			if (this.visualDesigner != null)
				this.visualDesigner.IsHelpPanelVisible = !this.visualDesigner.IsHelpPanelVisible;
		}

		#endregion

		#region IHelpPanel Members

		/// <summary>
		/// Hands the help panel the same SortedList filled in Initialize; it is empty when the
		/// embedded designer was never enabled.
		/// </summary>
		SortedList IHelpPanel.GetVerbs()
		{
			return this.helpVerbs;
		}

		/// <summary>
		/// Reads the state back from the embedded designer instead of trusting the visible
		/// argument.
		/// </summary>
		void IHelpPanel.VisibleChanged(bool visible)
		{
			if (this.visualDesigner != null && this.helpPanelVerb != null)
				this.helpPanelVerb.Checked = this.visualDesigner.IsHelpPanelVisible;
		}

		/// <summary>
		/// The index matches the helpVerbs keys. Cases 0 and 1 pass a topic name to
		/// Utilities.StartHelpProcess on IDE version 10.0 and a topic id on other versions; case 2
		/// passes a web address and case 3 a mailto address whose subject includes
		/// Environment.TickCount. Any exception is swallowed.
		/// </summary>
		void IHelpPanel.ExecuteVerb(int index)
		{
			try
			{
				ProjectItem item = GetService(typeof(ProjectItem)) as ProjectItem;
				if (item != null)
				{
					switch (index)
					{
						case 0:
							// Version is compared as the exact string "10.0".
							if (item.DTE.Version == "10.0")
								Utilities.StartHelpProcess(item.DTE.Version, "ObdelixNetOfficeAddinSample", "office");
							else
								Utilities.StartHelpProcess(item.DTE.Version, "573e5146-2e23-4027-ba37-bcef465c6d44", "office");
							break;
						case 1:
							if (item.DTE.Version == "10.0")
								Utilities.StartHelpProcess(item.DTE.Version, "ObdelixNetDeployment", "office");
							else
								Utilities.StartHelpProcess(item.DTE.Version, "4b033ade-a33b-4fd3-b0ab-f139a0b79973", "office");
							break;
						case 2:
							Utilities.StartHelpProcess(item.DTE.Version, "http://www.vendor.example/learning-center/office-addin-net.php", "office");
							break;
						case 3:
							Utilities.StartHelpProcess(item.DTE.Version, "mailto:support@vendor.example?subject=Add-in%20Express%20feedback:%20Trial%20{ID:" + Environment.TickCount.ToString() + "}", String.Empty);
							break;
					}
				}
			}
			catch (System.Exception)
			{
			}
		}
		#endregion

		#region MSFormsWord Properties
		/// <summary>
		/// Walks a late-bound COM collection such as Word's Documents from 1 to Count and returns
		/// the first element whose FullName matches docFullName. Elements that do not match, or
		/// that throw while being read, are released straight away; the returned element is not, so
		/// the caller owns it and must release it. Returns null when nothing matches.
		/// </summary>
		public object FindDocument(object collection, string docFullName)
		{
			int docCount = 0;
			object doc = null;
			bool docFound = false;

			docCount = Convert.ToInt32(collection.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, collection, null));
			for (int i = 1; i <= docCount; i++)
			{
				doc = null;
				try
				{
					doc = collection.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, collection, new object[] { i });
					if (Utilities.CompareOBDELIXStrings(Convert.ToString(doc.GetType().InvokeMember("FullName", BindingFlags.GetProperty, null, doc, null)), docFullName))
					{
						// docFound is set before returning so the finally block, which still runs
						// on return, skips releasing the object handed to the caller.
						docFound = true;
						return doc;
					}
				}
				catch
				{
				}
				finally
				{
					if (doc != null && docFound == false)
					{
						System.Runtime.InteropServices.Marshal.ReleaseComObject(doc);
					}
				}
			}

			return null;
		}

		#region ScanMSFormsControls
		/// <summary>
		/// Fills listBox with the Name of every inline shape in the module's Word document whose
		/// OLE ProgID contains the control's version-independent ProgID. It returns at once when
		/// the module has no document name and throws when the DTE, the project item, the install
		/// check or the document itself cannot be obtained.
		/// </summary>
		public void ScanMSFormsControls(System.Windows.Forms.ListBox listBox, ObroVik.MSO.ADXMSFormsControl control)
		{
			if (this.instance.GetDocumentName() == string.Empty)
				return;
			this.GetDTE();
			if (this.DTEObj == null)
				throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");

			// Resolves the project item by name into itemFullName, the path opened in Word below.
			this.GetFullItemName(this.instance.GetDocumentName());
			if (this.itemFullName == string.Empty)
			{
				throw new System.ApplicationException("Error: The '" + this.instance.GetDocumentName() + "' document is not found.");
			}

			// IsMSAppInstalled is given a fixed class id; when it returns false the method throws
			// before any COM automation starts.
			if (!Utilities.IsMSAppInstalled("{00020813-0000-0000-C000-000000000046}"))
				throw new System.ApplicationException("Error: Microsoft Excel application is not installed.");

			int i = 0;
			int inlineShapesCount = 0;

			// isNewProcess and needClosing record what this method started itself, so the finally
			// block quits the application only if it was launched here and closes the document
			// only if it was opened here, leaving a user's running instance and open documents as
			// they were.
			bool isNewProcess = true;
			bool needClosing = false;

			object appObj = null;
			object doc = null;
			object docs = null;
			object inlineShapes = null;
			object inlineShape = null;
			object oleFormat = null;

			// The application ProgID is taken from a shared table at the index IndexOfApp(2)
			// returns.
			string progID = ObroVik.Projects.Common.OBDELIXConstants.obdelixOfficeProgIDs[ObroVik.Projects.Common.Utilities.IndexOfApp(2)];
			try
			{
				try
				{
					// GetActiveObject attaches to a running instance registered for the ProgID; it
					// throws when none is running, and the empty catch turns that into starting a
					// new instance below.
					appObj = Marshal.GetActiveObject(progID);
				}
				catch
				{
				}
				if (appObj != null)
				{
					isNewProcess = false;
				}
				else
				{
					// A new instance is started only when no running one was found, and
					// isNewProcess then stays true so the finally block quits it.
					appObj = Activator.CreateInstance(Type.GetTypeFromProgID(progID, false));
				}

				try
				{
					docs = appObj.GetType().InvokeMember("Documents", BindingFlags.GetProperty, null, appObj, null);
					// The document may already be open in that instance; only when it is not is it
					// opened from the resolved path and marked for closing.
					doc = this.FindDocument(docs, this.ItemFullName);
					if (doc == null)
					{
						needClosing = true;
						// Open receives only the path, so every other Open argument takes its
						// default.
						doc = docs.GetType().InvokeMember("Open", BindingFlags.InvokeMethod, null, docs, new object[] { this.ItemFullName });
					}
				}
				catch
				{
				}

				// Errors from Documents, FindDocument or Open are swallowed above, so a null doc
				// here is the one signal that the document could not be obtained.
				if (doc == null)
					throw new System.ApplicationException("Error: The '" + instance.Document + "' document is not found.");

				inlineShapesCount = 0;

				// Paired with the EndUpdate in the outer finally, so the list box repaints once
				// after all names are added.
				listBox.BeginUpdate();
				inlineShapes = doc.GetType().InvokeMember("InlineShapes", BindingFlags.GetProperty, null, doc, null);
				inlineShapesCount = Convert.ToInt32(inlineShapes.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, inlineShapes, null));
				// InlineShapes is indexed from 1 to Count inclusive, as Word collections are.
				for (i = 1; i <= inlineShapesCount; i++)
				{
					try
					{
						inlineShape = null;
						oleFormat = null;
						string currentItemProgID = string.Empty;
						// A shape with no OLEFormat or ProgID throws here and is skipped by
						// continue; the enclosing finally still releases whatever was obtained
						// before the throw.
						try
						{
							inlineShape = inlineShapes.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, inlineShapes, new object[] { i });
							oleFormat = inlineShape.GetType().InvokeMember("OLEFormat", BindingFlags.GetProperty, null, inlineShape, null);
							currentItemProgID = Convert.ToString(oleFormat.GetType().InvokeMember("ProgID", BindingFlags.GetProperty, null, oleFormat, null));
						}
						catch
						{
							continue;
						}
						if (currentItemProgID == null || currentItemProgID == string.Empty)
							continue;
						// The match is a substring test, so a ProgID carrying a version suffix,
						// for example one ending in .1, still matches the same id without the
						// suffix; IndexOfOBDELIXString returns -1 for no match.
						if (Utilities.IndexOfOBDELIXString(currentItemProgID, control.GetVersionIndependentProgID()) != -1)
						{
							object cntrl = null;
							try
							{
								// The control object behind the OLE format is read only for its
								// Name and is released right after in the finally block.
								cntrl = oleFormat.GetType().InvokeMember("Object", BindingFlags.GetProperty, null, oleFormat, null);
								string currentItemName = Convert.ToString(cntrl.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, cntrl, null));

								listBox.Items.Add(currentItemName);
							}
							finally
							{
								if (cntrl != null)
								{
									Marshal.ReleaseComObject(cntrl);
								}
							}
						}
					}
					finally
					{
						if (oleFormat != null)
						{
							Marshal.ReleaseComObject(oleFormat);
						}
						if (inlineShape != null)
						{
							Marshal.ReleaseComObject(inlineShape);
						}
					}
				}
			}
			finally
			{
				// Cleanup runs in reverse order of acquisition: the shapes collection, the
				// document (closed first when this method opened it), the Documents collection,
				// then the application (quit first when this method started it).
				listBox.EndUpdate();

				if (inlineShapes != null)
				{
					Marshal.ReleaseComObject(inlineShapes);
				}

				if (doc != null)
				{
					if (needClosing)
						doc.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, doc, new object[] { Type.Missing, Type.Missing, Type.Missing });
					Marshal.ReleaseComObject(doc);
				}

				if (docs != null)
				{
					Marshal.ReleaseComObject(docs);
				}

				if (appObj != null)
				{
					if (isNewProcess)
						appObj.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, appObj, new object[] { false });
					Marshal.ReleaseComObject(appObj);
				}
			}
		}
		#endregion

		#region ScanProperties
		/// <summary>
		/// Fills listBox with the names of the document's custom properties and appends each value
		/// to values in the same order, so list item n and values entry n belong together when both
		/// start empty.
		/// </summary>
		public void ScanProperties(System.Windows.Forms.ListBox listBox, string documentName, System.Collections.ArrayList values)
		{
			// documentName only gates the call and labels the error; the file actually searched
			// for is the module's own document name.
			if (documentName == string.Empty)
				return;
			this.GetDTE();
			if (this.DTEObj == null)
				throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");

			this.GetFullItemName(instance.GetDocumentName());
			if (this.itemFullName == string.Empty)
			{
				throw new System.ApplicationException("Error: The '" + documentName + "' document is not found.");
			}

			if (!Utilities.IsMSAppInstalled("{00020813-0000-0000-C000-000000000046}"))
				throw new System.ApplicationException("Error: Microsoft Word application is not installed.");

			int docCustomBuiltInPropCount = 0;
			int i = 0;

			bool isNewProcess = true;
			bool needClosing = false;

			object appObj = null;
			object doc = null;
			object docs = null;
			object obСustomDocumentProps = null;
			object docСustomBuiltInProp = null;
			string docСustomBuiltInPropName = string.Empty;
			object docСustomBuiltInPropValue = null;

			string progID = ObroVik.Projects.Common.OBDELIXConstants.obdelixOfficeProgIDs[ObroVik.Projects.Common.Utilities.IndexOfApp(2)];
			try
			{
				try
				{
					appObj = Marshal.GetActiveObject(progID);
				}
				catch
				{
				}
				if (appObj != null)
				{
					isNewProcess = false;
				}
				else
				{
					// Activator.CreateInstance throws when GetTypeFromProgID finds no registered
					// type, and that error leaves this method through the outer finally.
					appObj = Activator.CreateInstance(Type.GetTypeFromProgID(progID));
				}

				// Everything from here sits in a try whose catch returns silently, so any COM
				// failure ends the scan with whatever entries were already added and no error
				// reported.
				docCustomBuiltInPropCount = 0;
				try
				{
					docs = appObj.GetType().InvokeMember("Documents", BindingFlags.GetProperty, null, appObj, null);
					doc = this.FindDocument(docs, this.ItemFullName);
					if (doc == null)
					{
						needClosing = true;
						doc = docs.GetType().InvokeMember("Open", BindingFlags.InvokeMethod, null, docs, new object[] { this.ItemFullName });
					}

					obСustomDocumentProps = doc.GetType().InvokeMember("CustomDocumentProperties", BindingFlags.GetProperty, null, doc, null);

					docCustomBuiltInPropCount = Convert.ToInt32(obСustomDocumentProps.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, obСustomDocumentProps, null));

					listBox.BeginUpdate();
					// Properties whose name is empty or null are skipped, and the list box and
					// values receive an entry only together, keeping them aligned.
					for (i = 1; i <= docCustomBuiltInPropCount; i++)
					{
						docСustomBuiltInProp = null;
						docСustomBuiltInPropValue = null;
						docСustomBuiltInPropName = string.Empty;
						try
						{
							// Item is read with BindingFlags.GetProperty and a 1-based index,
							// treating it as an indexed property of the COM collection.
							docСustomBuiltInProp = obСustomDocumentProps.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, obСustomDocumentProps, new object[] { i });
							docСustomBuiltInPropName = Convert.ToString(docСustomBuiltInProp.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, docСustomBuiltInProp, null));
							docСustomBuiltInPropValue = docСustomBuiltInProp.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, docСustomBuiltInProp, null);
							if (docСustomBuiltInPropName != string.Empty && docСustomBuiltInPropName != null)
							{
								listBox.Items.Add(docСustomBuiltInPropName);
								values.Add(docСustomBuiltInPropValue);
							}
						}
						finally
						{
							if (docСustomBuiltInProp != null)
							{
								Marshal.ReleaseComObject(docСustomBuiltInProp);
							}
						}
					}
					return;
				}
				catch
				{
					return;
				}
			}
			finally
			{
				// Same cleanup order as in ScanMSFormsControls; both returns in the try block
				// above still pass through here.
				listBox.EndUpdate();

				if (obСustomDocumentProps != null)
				{
					Marshal.ReleaseComObject(obСustomDocumentProps);
				}
				if (doc != null)
				{
					if (needClosing)
						doc.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, doc, new object[] { Type.Missing, Type.Missing, Type.Missing });
					Marshal.ReleaseComObject(doc);
				}

				if (docs != null)
				{
					Marshal.ReleaseComObject(docs);
				}

				if (appObj != null)
				{
					if (isNewProcess)
						appObj.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, appObj, null);
					Marshal.ReleaseComObject(appObj);
				}
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// Sets the design-time Modifiers property to Private when it is not already, so the field
		/// generated for the new component is declared private; components without such a property
		/// are left alone and any failure is ignored.
		/// </summary>
		private void SetPrivateModifier(object component)
		{
			try
			{
				PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(component);
				foreach (PropertyDescriptor pd in pdc)
				{
					if (pd.Name == "Modifiers")
					{
						if ((MemberAttributes)pd.GetValue(component) != MemberAttributes.Private)
							pd.SetValue(component, System.CodeDom.MemberAttributes.Private);
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Creates the component through the host and commits the caller's transaction; on failure
		/// it cancels the transaction, shows the error owned by the IDE window and returns null,
		/// which every add verb treats as nothing more to do.
		/// </summary>
		private IComponent CreateComponent(IDesignerHost host, DesignerTransaction transaction, System.Type t)
		{
			IComponent component = null;
			try
			{
				component = host.CreateComponent(t);
				transaction.Commit();
			}
			catch (System.Exception e)
			{
				transaction.Cancel();
				// The owner window comes from project, which only the Verbs getter fills; it is
				// null until Verbs has found a ProjectItem.
				MessageBox.Show(new MainWindow((IntPtr)project.DTE.MainWindow.HWnd), e.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return component;
		}

		/// <summary>
		/// Counterpart of CreateComponent for removal, with the same commit-or-cancel rule and
		/// error message.
		/// </summary>
		private void DestroyComponent(IDesignerHost host, DesignerTransaction transaction, IComponent component)
		{
			try
			{
				host.DestroyComponent(component);
				transaction.Commit();
			}
			catch (System.Exception e)
			{
				transaction.Cancel();
				MessageBox.Show(new MainWindow((IntPtr)project.DTE.MainWindow.HWnd), e.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#region Adding ObroVik.MSO Components
		/// <summary>
		/// Every add verb follows one pattern: get the host, open a named transaction, create the
		/// component, select it, apply type-specific defaults and make its field private. The using
		/// block disposes the transaction after it has been committed or cancelled.
		/// </summary>
		protected void OnVerbAddSolutionModule(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type t = typeof(ObroVik.MSO.ADXOLSolutionModule);
				// typeof never yields null, so this check passes every time; only the verbs that
				// resolve their type by name through host.GetType can get null and then add
				// nothing.
				if (t != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.ADXOLSolutionModule..."))
					{
						IComponent component = CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
								selectionService.SetSelectedComponents(new IComponent[] { component });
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
						IComponent component = CreateComponent(host, transaction, t);
						if (component != null)
						{
							// A new command bar takes its site name as CommandBarName; the value
							// is written only when a string property of that name exists.
							PropertyDescriptor property = TypeDescriptor.GetProperties(component)["CommandBarName"];
							if (property != null && property.PropertyType == typeof(System.String))
							{
								// Site.Name is the name the host gave the component in its
								// container, so each new bar starts with a name distinct from the
								// others in that container.
								property.SetValue(component, component.Site.Name);
							}
							ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
								selectionService.SetSelectedComponents(new IComponent[] { component });
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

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
						IComponent component = CreateComponent(host, transaction, t);
						if (component != null)
						{
							PropertyDescriptor property = TypeDescriptor.GetProperties(component)["CommandBarName"];
							if (property != null && property.PropertyType == typeof(System.String))
							{
								property.SetValue(component, component.Site.Name);
							}
							// Outlook explorer bars are also marked Temporary when the component
							// exposes a boolean property of that name; the inspector bar verb
							// below does the same.
							property = TypeDescriptor.GetProperties(component)["Temporary"];
							if (property != null && property.PropertyType == typeof(System.Boolean))
							{
								property.SetValue(component, (bool)(true));
							}
							ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
								selectionService.SetSelectedComponents(new IComponent[] { component });
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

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
						IComponent component = CreateComponent(host, transaction, t);
						if (component != null)
						{
							PropertyDescriptor property = TypeDescriptor.GetProperties(component)["CommandBarName"];
							if (property != null && property.PropertyType == typeof(System.String))
							{
								property.SetValue(component, component.Site.Name);
							}
							property = TypeDescriptor.GetProperties(component)["Temporary"];
							if (property != null && property.PropertyType == typeof(System.Boolean))
							{
								property.SetValue(component, (bool)(true));
							}
							ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
								selectionService.SetSelectedComponents(new IComponent[] { component });
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates the built-in control connector with no extra defaults beyond selection and the
		/// private modifier.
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
						IComponent component = CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
								selectionService.SetSelectedComponents(new IComponent[] { component });
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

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
						IComponent component = CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
								selectionService.SetSelectedComponents(new IComponent[] { component });
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates the Outlook bar shortcut manager the same way, with no extra defaults.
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
						IComponent component = CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
								selectionService.SetSelectedComponents(new IComponent[] { component });
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives a new ribbon item its caption; the ribbon add verbs pass the component's site
		/// name.
		/// </summary>
		private void SetRibbonDefault(ObroVik.MSO.IADXRibbonComponent ribbonControl, string name)
		{
			ribbonControl.Caption = name;
		}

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
						IComponent component = CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
								selectionService.SetSelectedComponents(new IComponent[] { component });
							// The ribbon caption starts as the component's site name, e.g.
							// "obdelixRibbonTab1"-style generated names, so the new item is
							// visible and identifiable.
							this.SetRibbonDefault(component as ObroVik.MSO.IADXRibbonComponent, component.Site.Name);
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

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
						IComponent component = CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
								selectionService.SetSelectedComponents(new IComponent[] { component });
							this.SetRibbonDefault(component as ObroVik.MSO.IADXRibbonComponent, component.Site.Name);
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

        protected void OnVerbAddRibbonQAT(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                // Resolved by name through the designer host, so t is null when the host cannot
                // load the type and nothing is created.
                Type t = host.GetType("ObroVik.MSO.OBDELIXRibbonQuickAccessToolbar");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating a new ObroVik.MSO.OBDELIXRibbonQuickAccessToolbar..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            this.SetRibbonDefault(component as ObroVik.MSO.IADXRibbonComponent, component.Site.Name);
                            this.SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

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
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            this.SetRibbonDefault(component as ObroVik.MSO.IADXRibbonComponent, component.Site.Name);
                            this.SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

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
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            this.SetRibbonDefault(component as ObroVik.MSO.IADXRibbonComponent, component.Site.Name);
                            this.SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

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
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                            this.SetRibbonDefault(component as ObroVik.MSO.IADXRibbonComponent, component.Site.Name);
                            this.SetPrivateModifier(component);
                        }
                    }
                }
            }
        }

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
						IComponent component = CreateComponent(host, transaction, t);
						if (component != null)
						{
							ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
								selectionService.SetSelectedComponents(new IComponent[] { component });
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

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
						IComponent component = CreateComponent(host, transaction, t);
						if (component != null)
						{
							// Context menus, like the Outlook main menus below, are created with
							// Temporary set to true; the plain main menu verb sets no such
							// default.
							PropertyDescriptor property = TypeDescriptor.GetProperties(component)["Temporary"];
							if (property != null && property.PropertyType == typeof(System.Boolean))
							{
								property.SetValue(component, (bool)(true));
							}
							ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
								selectionService.SetSelectedComponents(new IComponent[] { component });
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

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
						IComponent component = CreateComponent(host, transaction, t);
						if (component != null)
						{
							PropertyDescriptor property = TypeDescriptor.GetProperties(component)["Temporary"];
							if (property != null && property.PropertyType == typeof(System.Boolean))
							{
								property.SetValue(component, (bool)(true));
							}
							ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
								selectionService.SetSelectedComponents(new IComponent[] { component });
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}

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
						IComponent component = CreateComponent(host, transaction, t);
						if (component != null)
						{
							PropertyDescriptor property = TypeDescriptor.GetProperties(component)["Temporary"];
							if (property != null && property.PropertyType == typeof(System.Boolean))
							{
								property.SetValue(component, (bool)(true));
							}
							ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
							if (selectionService != null)
								selectionService.SetSelectedComponents(new IComponent[] { component });
							this.SetPrivateModifier(component);
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Disables itself first so the popup shows only once. A non-full host edition with an
		/// expired trial gets the expiry warning; every other case shows the About form with status
		/// Trial, modal to the IDE window, and then disposes it.
		/// </summary>
		private void licenseTimer_Tick(object sender, EventArgs e)
		{
			this.licenseTimer.Enabled = false;
			if ((this.hostEdition != VSHostEdition.FullVersion)
				&& this.trialPeriodExpired)
			{
                MessageBox.Show(new MainWindow(this.GetHWND()), "Your trial period has expired. You can either purchase a license or uninstall the ObroVik for Microsoft Office and .NET product.", "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else
			{
				About frm = new About();
				if (frm != null)
				{
					frm.Status = "Trial";
					frm.ShowDialog(new MainWindow(this.GetHWND()));
					frm.Dispose();
				}
			}
		}

		/// <summary>
		/// Shows the same About dialog as the timer path, on demand from the About verb.
		/// </summary>
		public void OnVerbAbout(object sender, EventArgs e)
		{
			About frm = new About();
			if (frm != null)
			{
				frm.Status = "Trial";
				frm.ShowDialog(new MainWindow(this.GetHWND()));
				frm.Dispose();
			}
		}

		#region ScanDocuments
		/// <summary>
		/// Overload used by ScanDocuments: adds the file name of each item whose extension matches
		/// documentExt or templateExt and recurses only into items that do not match, so children
		/// of a matching item are not scanned. Files with the same name in different folders appear
		/// more than once.
		/// </summary>
		private void ProcessItems(ProjectItems rootObj, System.Windows.Forms.ListBox listBox, string documentExt, string templateExt)
		{
			int i;
			string fileName;
			ProjectItem rootItem = null;
			ProjectItems rootItems = null;

			rootItems = rootObj;
			for (i = 1; i <= rootItems.Count; i++)
			{
				rootItem = rootItems.Item(i);
				fileName = rootItem.Name;
				if (Utilities.CompareOBDELIXStrings(Path.GetExtension(fileName), templateExt)
					|| Utilities.CompareOBDELIXStrings(Path.GetExtension(fileName), documentExt))
				{
					listBox.Items.Add(System.IO.Path.GetFileName(fileName));
				}
				else
				{
					this.ProcessItems(rootItem.ProjectItems, listBox, documentExt, templateExt);
				}
			}
		}
		/// <summary>
		/// Fills listBox from the active project between BeginUpdate and EndUpdate; with no active
		/// project the list box is left untouched.
		/// </summary>
		public void ScanDocuments(System.Windows.Forms.ListBox listBox, string documentExt, string templateExt)
		{
			Project project = this.GetActiveProject();
			if (project != null)
			{
				try
				{
					listBox.BeginUpdate();
					this.ProcessItems(project.ProjectItems, listBox, documentExt, templateExt);
				}
				finally
				{
					listBox.EndUpdate();
				}
			}
		}
		#endregion

		#region Add/ExcludeDocument
		/// <summary>
		/// Removes the first item with the given file name at each level, recursing into
		/// non-matching items; since the caller continues after a nested removal, same-named files
		/// in several folders can all be removed. The break right after Remove keeps the 1-based
		/// loop from indexing past the shrunk collection.
		/// </summary>
		private void RemoveItem(ProjectItems rootObj, string itemName)
		{
			int i;
			ProjectItem rootItem = null;
			ProjectItems rootItems = null;

			rootItems = rootObj;
			for (i = 1; i <= rootItems.Count; i++)
			{
				rootItem = rootItems.Item(i);
				if (Utilities.CompareOBDELIXStrings(Path.GetFileName(rootItem.Name), itemName))
				{
					rootItem.Remove();
					break;
				}
				else
				{
					this.RemoveItem(rootItem.ProjectItems, itemName);
				}
			}
		}

		/// <summary>
		/// Removes any item with the same file name before adding the file, so adding a document
		/// again does not leave a second entry; AddFromFile places it at the project root. Returns
		/// the bare file name, or an empty string when there is no active project.
		/// </summary>
		public string AddDocument(string fileName)
		{
			Project project = this.GetActiveProject();
			if (project != null)
			{
				this.RemoveItem(project.ProjectItems, Path.GetFileName(fileName));
				project.ProjectItems.AddFromFile(fileName);
				return Path.GetFileName(fileName);
			}
			return String.Empty;
		}

		/// <summary>
		/// Removes the item by file name only; ProjectItem.Remove takes it out of the project
		/// without deleting the file from disk.
		/// </summary>
		public void ExcludeDocument(string fileName)
		{
			Project project = this.GetActiveProject();
			if (project != null)
			{
				this.RemoveItem(project.ProjectItems, Path.GetFileName(fileName));
			}
		}
		#endregion

		#region KillProcess
		/// <summary>
		/// Kills every running process with the given name, which GetProcessesByName expects
		/// without an extension, and releases each Process handle. Failures on single processes,
		/// such as one that exits meanwhile or cannot be opened, are ignored so the loop goes on.
		/// </summary>
		public void KillProcess(string processName)
		{
			System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(processName);
			for (int i = 0; i < processes.Length; i++)
			{
				try
				{
					if (!processes[i].HasExited)
					{
						processes[i].Kill();
						processes[i].Close();
					}
				}
				catch
				{
				}
			}
		}
		#endregion

		#region Adding Controls
		/// <summary>
		/// Shows the control picker modally and maps the first selected index to an add method; the
		/// order 0 command button through 10 toggle button must match the order of entries in the
		/// picker's ControlsView. A cancelled dialog or an empty selection adds nothing, and the
		/// form is disposed in every case.
		/// </summary>
		protected void OnVerbAddMSFormsControl(object sender, EventArgs e)
		{
            ADXMSFormsControlsForm MSFormsControlsForm = null;
            try
            {
                MSFormsControlsForm = new ADXMSFormsControlsForm();
                if (MSFormsControlsForm.ShowDialog(new MainWindow(this.GetHWND())) == DialogResult.OK)
                {
                    if (MSFormsControlsForm.ControlsView.SelectedIndices.Count > 0)
                    {
                        switch (MSFormsControlsForm.ControlsView.SelectedIndices[0])
                        {
                            case 0:
                                this.OnVerbAddCommandButton(this, EventArgs.Empty);
                                break;
                            case 1:
                                this.OnVerbAddCheckBox(this, EventArgs.Empty);
                                break;
                            case 2:
                                this.OnVerbAddComboBox(this, EventArgs.Empty);
                                break;
                            case 3:
                                this.OnVerbAddImage(this, EventArgs.Empty);
                                break;
                            case 4:
                                this.OnVerbAddLabel(this, EventArgs.Empty);
                                break;
                            case 5:
                                this.OnVerbAddListBox(this, EventArgs.Empty);
                                break;
                            case 6:
                                this.OnVerbAddOptionButton(this, EventArgs.Empty);
                                break;
                            case 7:
                                this.OnVerbAddScrollBar(this, EventArgs.Empty);
                                break;
                            case 8:
                                this.OnVerbAddSpinButton(this, EventArgs.Empty);
                                break;
                            case 9:
                                this.OnVerbAddTextBox(this, EventArgs.Empty);
                                break;
                            case 10:
                                this.OnVerbAddToggleButton(this, EventArgs.Empty);
                                break;
                        }
                    }
                }
            }
            finally
            {
                if (MSFormsControlsForm != null)
                    MSFormsControlsForm.Dispose();
            }
		}
        /// <summary>
        /// The MSForms control verbs resolve their type by name through the host and, unlike the
        /// menu and ribbon verbs, neither set defaults nor change the Modifiers property.
        /// </summary>
        protected void OnVerbAddCheckBox(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.MSO.ADXMSFormsCheckBox");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsCheckBox..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }

        protected void OnVerbAddComboBox(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.MSO.ADXMSFormsComboBox");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsComboBox..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }

        protected void OnVerbAddCommandButton(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {

                Type t = host.GetType("ObroVik.MSO.ADXMSFormsCommandButton");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsCommandButton..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }

        protected void OnVerbAddImage(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {

                Type t = host.GetType("ObroVik.MSO.ADXMSFormsImage");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsImage..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }

        protected void OnVerbAddLabel(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {

                Type t = host.GetType("ObroVik.MSO.ADXMSFormsLabelControl");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsLabelControl..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }

        protected void OnVerbAddListBox(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {

                Type t = host.GetType("ObroVik.MSO.ADXMSFormsListBox");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsListBox..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }

        protected void OnVerbAddOptionButton(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {

                Type t = host.GetType("ObroVik.MSO.ADXMSFormsOptionButton");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsOptionButton..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }

        protected void OnVerbAddScrollBar(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {

                Type t = host.GetType("ObroVik.MSO.ADXMSFormsScrollBar");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsScrollBar..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }

        protected void OnVerbAddSpinButton(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {

                Type t = host.GetType("ObroVik.MSO.ADXMSFormsSpinButton");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsSpinButton..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }

        protected void OnVerbAddTextBox(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.MSO.ADXMSFormsTextBox");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsTextBox..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }

        protected void OnVerbAddToggleButton(object sender, EventArgs e)
        {
            IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {

                Type t = host.GetType("ObroVik.MSO.ADXMSFormsToggleButton");
                if (t != null)
                {
                    using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.MSO.ADXMSFormsToggleButton..."))
                    {
                        IComponent component = CreateComponent(host, transaction, t);
                        if (component != null)
                        {
                            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
                            if (selectionService != null)
                                selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }
		#endregion

		/// <summary>
		/// Checks edits to Document, PropertyId and PropertyValue on the module before they apply,
		/// throwing to refuse a value. Text typed in the property grid arrives through the
		/// property's converter NewValue and a choice made in its editor through the editor's
		/// NewValue; both are reset to empty once handled. Checks that need the document open it
		/// through Word by COM, the same way the scan methods do.
		/// </summary>
		protected	void	ComponentPropertyChanging(object sender, ComponentChangingEventArgs e)
		{
			if (this.changingHandled == false)
			{
				// Changes that carry no Member are not checked.
				if (e.Member != null)
				{
					if (e.Component is ObroVik.MSO.OBDELIXWordDocumentModule)
					{
						// This flag is set before any work is done, so the first property this
						// handler sets itself is not checked again; ComponentPropertyChanged clears
						// it once a change is done.
						this.changingHandled = true;
						#region Document; PropertyId; PropertyValue
						// Only these three member names are examined; changes to any other
						// property of the module pass through without checks.
						if (Utilities.CompareOBDELIXStrings(e.Member.Name, "Document"))
						{
							bool removeProperties = true;
							
							OBDELIXWordDocumentNameEditor editor = null;
							OBDELIXForCheckingPurposesConverter converter = null;
							try
							{
								// The property's UI editor and converter are fetched by their
								// expected types; either may be null when the property uses other
								// classes, and its value path is then ignored.
								editor = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].GetEditor(typeof(UITypeEditor)) as OBDELIXWordDocumentNameEditor;
								converter = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].Converter as OBDELIXForCheckingPurposesConverter;

								string newValue = string.Empty;

								// A value chosen through the editor is not checked again;
								// PropertyId and PropertyValue are blanked on the way out unless
								// the editor reports Created, and this return still runs the
								// finally block.
								if (editor != null && editor.NewValue != string.Empty)
								{
									removeProperties = !editor.Created;
									return;
								}
								
								if (converter != null)
								{
									newValue = converter.NewValue;
								}

								if (newValue != string.Empty)
								{
									// Only the file name is kept. For example, a typed path ending
									// in Letter.docx yields the extension .docx, which matches
									// neither .DOT nor .DOC and is refused.
									newValue = Path.GetFileName(newValue);
									if (!Utilities.CompareOBDELIXStrings(Path.GetExtension(newValue), ".DOT") &&
										!Utilities.CompareOBDELIXStrings(Path.GetExtension(newValue), ".DOC"))
									{
										throw new System.ApplicationException("Error: The '" + newValue + "' document doesn't match format of this property.");
									}

									// Re-entering the current Document name skips the project
									// lookup; a different name must exist as a project item,
									// otherwise the change is refused.
									if (!Utilities.CompareOBDELIXStrings(((ObroVik.MSO.OBDELIXWordDocumentModule)e.Component).Document, newValue))
                                    {
                                        GetDTE();
                                        if (this.DTEObj == null)
                                            throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");

                                        GetFullItemName(newValue);
                                        if (this.itemFullName == string.Empty)
                                        {
                                            throw new System.ApplicationException("Error: The '" + newValue + "' document is not found.");
                                        }
                                    }

								}
							}
							catch
							{
								// A refused name changes nothing: the properties stay and the next
								// change is checked again.
								removeProperties = false;
								this.changingHandled = false;
								throw;
							}
							finally
							{
								// Runs on success as well as on the early editor return: unless
								// cleared in the catch or by the editor result, a Document change
								// blanks PropertyId and PropertyValue so the module does not keep
								// an id and value read from the previous document.
								if (removeProperties)
								{
									PropertyDescriptor pd1 = TypeDescriptor.GetProperties(e.Component)["PropertyId"];
									if (pd1 != null)
										pd1.SetValue(this.instance, string.Empty);
									pd1 = TypeDescriptor.GetProperties(e.Component)["PropertyValue"];
									if (pd1 != null)
										pd1.SetValue(this.instance, string.Empty);
								}
								
								// Both pending values are cleared whatever the outcome, so a later
								// edit cannot pick up a stale one.
								if (editor != null)
								{
									editor.NewValue = String.Empty;
								}
								if (converter != null)
								{
									converter.NewValue = String.Empty;
								}
							}
						}
						else if (Utilities.CompareOBDELIXStrings(e.Member.Name, "PropertyId"))
						{
							OBDELIXDocumentPropertiesEditor editor = null;
							OBDELIXForCheckingPurposesConverter converter = null;
							try
							{
								editor = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].GetEditor(typeof(UITypeEditor)) as OBDELIXDocumentPropertiesEditor;
								converter = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].Converter as OBDELIXForCheckingPurposesConverter;

								// The document name is read from the module's Document property;
								// with none set, a new id is accepted without any check.
								string docItemName = Convert.ToString(TypeDescriptor.GetProperties(e.Component)["Document"].GetValue(this.instance));
								if (docItemName != string.Empty)
								{
									string currPropertyId = string.Empty;
									// An id picked in the editor is accepted as it is.
									if (editor != null && editor.NewValue != string.Empty)
									{
										return;
									}
									if (converter != null)
									{
										currPropertyId = converter.NewValue;
									}
									// An empty typed id takes the else branch, which blanks
									// PropertyValue so no value outlives its id; an id equal to
									// the current one does nothing.
									if (currPropertyId != string.Empty)
									{
										if (!Utilities.CompareOBDELIXStrings((e.Component as ObroVik.MSO.OBDELIXWordDocumentModule).PropertyId, currPropertyId))
										{
											this.GetDTE();
											if (this.DTEObj == null)
												throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");

											this.GetFullItemName(docItemName);
											if (this.itemFullName == string.Empty)
											{
												throw new System.ApplicationException("Error: The '" + docItemName + "' document is not found.");
											}

											if (!Utilities.IsMSAppInstalled("{00020813-0000-0000-C000-000000000046}"))
												throw new System.ApplicationException("Error: Microsoft Word application is not installed.");

											bool isNewProcess = true;
											bool needClosing = false;

											object appObj = null;
											object doc = null;
											object docs = null;
											object docCustomBuiltInProps = null;
											object docCustomBuiltInProp = null;

											string progID = ObroVik.Projects.Common.OBDELIXConstants.obdelixOfficeProgIDs[ObroVik.Projects.Common.Utilities.IndexOfApp(2)];
											try
											{
												try
												{
													// Same attach-or-create rule as in the scan methods;
													// isNewProcess and needClosing drive the cleanup in
													// the outer finally.
													appObj = Marshal.GetActiveObject(progID);
												}
												catch
												{
												}
												if (appObj != null)
												{
													isNewProcess = false;
												}
												else
												{
													appObj = Activator.CreateInstance(Type.GetTypeFromProgID(progID));
												}
												try
												{
													docs = appObj.GetType().InvokeMember("Documents", BindingFlags.GetProperty, null, appObj, null);
													doc = this.FindDocument(docs, this.ItemFullName);
													if (doc == null)
													{
														needClosing = true;
														doc = docs.GetType().InvokeMember("Open", BindingFlags.InvokeMethod, null, docs, new object[] { this.ItemFullName });
													}
												}
												catch (System.Exception ex)
												{
                                                    // A failure to reach or open the document is shown
                                                    // here and returns without throwing, so the new id
                                                    // passes unchecked.
                                                    MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    return;
                                                }

												object property = null;
												string propertyName = string.Empty;
												try
												{
													docCustomBuiltInProps = doc.GetType().InvokeMember("CustomDocumentProperties", BindingFlags.GetProperty, null, doc, null);
													// The custom property is looked up using the typed
													// id as the key; a missing one throws inside this
													// try and leaves propertyName empty.
													docCustomBuiltInProp = docCustomBuiltInProps.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, docCustomBuiltInProps, new object[] { currPropertyId });
													propertyName = Convert.ToString(docCustomBuiltInProp.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, docCustomBuiltInProp, null));
													property = docCustomBuiltInProp.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, docCustomBuiltInProp, null);
												}
												catch
												{
												}
												finally
												{
													// The property and its collection are released here,
													// before the document cleanup in the outer finally.
													if (docCustomBuiltInProp != null)
													{
														Marshal.ReleaseComObject(docCustomBuiltInProp);
													}
													if (docCustomBuiltInProps != null)
													{
														Marshal.ReleaseComObject(docCustomBuiltInProps);
													}
												}

												// A found property copies its value as text into
												// PropertyValue, so choosing an id also fills in its
												// current value; for example an id whose value is 42
												// sets PropertyValue to "42". An id that is not
												// found is refused.
												if (propertyName != String.Empty)
												{
													// This write raises another change event for
													// PropertyValue, which this handler skips while
													// changingHandled is set.
													TypeDescriptor.GetProperties(e.Component)["PropertyValue"].SetValue(this.instance, property.ToString());
													return;
												}
												else
												{
													throw new System.ApplicationException("Error: The '" + currPropertyId + "' property is not found.");
												}
											}
											finally
											{
												if (doc != null)
												{
													if (needClosing)
														doc.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, doc, new object[] { Type.Missing, Type.Missing, Type.Missing });
													Marshal.ReleaseComObject(doc);
												}

												if (docs != null)
												{
													Marshal.ReleaseComObject(docs);
												}

												if (appObj != null)
												{
													if (isNewProcess)
														appObj.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, appObj, null);
													Marshal.ReleaseComObject(appObj);
												}
											}

										}

									}
									else
										TypeDescriptor.GetProperties(e.Component)["PropertyValue"].SetValue(this.instance, string.Empty);
								}
							}
							finally
							{
								// Cleared on every path out of the PropertyId branch, including
								// the early return and any throw.
								if (editor != null)
								{
									editor.NewValue = String.Empty;
								}
								if (converter != null)
								{
									converter.NewValue = String.Empty;
								}
							}
						}
						else if (Utilities.CompareOBDELIXStrings(e.Member.Name, "PropertyValue"))
						{
							// PropertyValue is checked only while both Document and PropertyId are
							// set, and it has no editor path, only the converter's typed text.
							OBDELIXForCheckingPurposesConverter converter = null;
							try
							{
								converter = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].Converter as OBDELIXForCheckingPurposesConverter;
								string docItemName = Convert.ToString(TypeDescriptor.GetProperties(e.Component)["Document"].GetValue(this.instance));
								string currPropertyId = Convert.ToString(TypeDescriptor.GetProperties(e.Component)["PropertyId"].GetValue(this.instance));
								if (docItemName != string.Empty && currPropertyId != string.Empty)
								{
									string currPropertyValue = string.Empty;
									if (converter != null)
									{
										currPropertyValue = converter.NewValue;
									}
									// An empty typed value, or one equal to the current
									// PropertyValue, is accepted without starting Word.
									if (currPropertyValue != string.Empty)
									{
										if (!Utilities.CompareOBDELIXStrings((e.Component as ObroVik.MSO.OBDELIXWordDocumentModule).PropertyValue, currPropertyValue))
										{
											this.GetDTE();
											if (this.DTEObj == null)
												throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");

											this.GetFullItemName(docItemName);
											if (this.itemFullName == string.Empty)
											{
												throw new System.ApplicationException("Error: The '" + docItemName + "' document is not found.");
											}

											if (!Utilities.IsMSAppInstalled("{00020813-0000-0000-C000-000000000046}"))
												throw new System.ApplicationException("Error: Microsoft Word application is not installed.");

											bool isNewProcess = true;
											bool needClosing = false;

											object appObj = null;
											object doc = null;
											object docs = null;
											object docCustomBuiltInProps = null;
											object docCustomBuiltInProp = null;

											string progID = ObroVik.Projects.Common.OBDELIXConstants.obdelixOfficeProgIDs[ObroVik.Projects.Common.Utilities.IndexOfApp(2)];
											try
											{
												try
												{
													appObj = Marshal.GetActiveObject(progID);
												}
												catch
												{
												}
												if (appObj != null)
												{
													isNewProcess = false;
												}
												else
												{
													appObj = Activator.CreateInstance(Type.GetTypeFromProgID(progID));
												}
												try
												{
													docs = appObj.GetType().InvokeMember("Documents", BindingFlags.GetProperty, null, appObj, null);
													doc = this.FindDocument(docs, this.ItemFullName);
													if (doc == null)
													{
														needClosing = true;
														doc = docs.GetType().InvokeMember("Open", BindingFlags.InvokeMethod, null, docs, new object[] { this.ItemFullName });
													}
												}
												catch (System.Exception ex)
												{
                                                    MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    return;
                                                }

												object property = null;
												try
												{
													docCustomBuiltInProps = doc.GetType().InvokeMember("CustomDocumentProperties", BindingFlags.GetProperty, null, doc, null);
													docCustomBuiltInProp = docCustomBuiltInProps.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, docCustomBuiltInProps, new object[] { currPropertyId });
													property = docCustomBuiltInProp.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, docCustomBuiltInProp, null);
												}
												catch
												{
												}
												finally
												{
													if (docCustomBuiltInProp != null)
													{
														Marshal.ReleaseComObject(docCustomBuiltInProp);
													}
													if (docCustomBuiltInProps != null)
													{
														Marshal.ReleaseComObject(docCustomBuiltInProps);
													}
												}

												// The typed value must equal the document property's
												// current value as text: with a stored value of 42,
												// typing 42 is accepted and typing 43 is refused. A
												// property that cannot be read is refused as well.
												if (property != null)
												{
													if (!Utilities.CompareOBDELIXStrings(currPropertyValue, property.ToString()))
													{
														throw new System.ApplicationException("Error: The '" + currPropertyValue + "' value is not correct value for the '" + currPropertyId + "' property.");
													}
												}
												else
												{
													throw new System.ApplicationException("Error: The '" + currPropertyId + "' property is not found.");
												}

												// The return passes through the finally below, which
												// closes or quits only what this branch opened or
												// started.
												return;
											}
											finally
											{
												if (doc != null)
												{
													if (needClosing)
														doc.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, doc, new object[] { Type.Missing, Type.Missing, Type.Missing });
													Marshal.ReleaseComObject(doc);
												}

												if (docs != null)
												{
													Marshal.ReleaseComObject(docs);
												}

												if (appObj != null)
												{
													if (isNewProcess)
														appObj.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, appObj, null);
													Marshal.ReleaseComObject(appObj);
												}
											}

										}

									}
								}
							}
							finally
							{
								if (converter != null)
								{
									converter.NewValue = String.Empty;
								}
							}
						}
						#endregion
					}
				}
			}
		}

		#region Ribbons property
		/// <summary>
		/// Pushes a new Ribbons value to every component in a ribbon collection and, recursively,
		/// to each one's Controls, TopItems, BottomItems, PrimaryItem, FirstColumn and
		/// SecondColumn. showWarning is passed by ref, so the user is asked at most once for the
		/// whole tree; the first non-empty collection reached while it is still true triggers the
		/// question.
		/// </summary>
		private bool UpdateRibbonsProperty(ObroVik.MSO.OBDELIXRibbonControlCollection collection, ObroVik.MSO.OBDELIXRibbons value, ref bool showWarning)
		{
			if (collection.Count > 0 & showWarning == true)
			{
				showWarning = false;
				if (MessageBox.Show(new MainWindow(this.GetHWND()),
				   "Do you want to apply the modified Ribbons property value to the child components as well?",
				   "ObroVik for Microsoft Office and .NET", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.No)
				{
					// Answering No returns false from the call that asked, before any item in that
					// collection changes; callers higher up do not look at the result and continue
					// with their own remaining items.
					return false;
				}
			}
			for (int i = 0; i < collection.Count; i++)
			{
				// Each value is written through the component's property descriptor rather than by
				// direct assignment.
				TypeDescriptor.GetProperties(collection[i])["Ribbons"].SetValue(collection[i], value);
				// AsRibbon exposes the child collections; each non-null one is walked with the
				// same value and the shared warning flag.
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
		#endregion

		#region Component adding/removing/adding
		/// <summary>
		/// When an ImageList is removed, every command bar button and ribbon component in the
		/// container that points at it has its ImageList cleared, so none of them keeps a reference
		/// to the removed list.
		/// </summary>
		protected void ComponentRemoving(object sender, System.ComponentModel.Design.ComponentEventArgs e)
		{
			if (e.Component is System.Windows.Forms.ImageList)
			{
				for (int i = 0; i < this.instance.Container.Components.Count; i++)
				{
					System.ComponentModel.IComponent item = this.instance.Container.Components[i];
					if (item is ObroVik.MSO.OBDELIXCommandBarButton)
					{
						ObroVik.MSO.OBDELIXCommandBarButton button = item as ObroVik.MSO.OBDELIXCommandBarButton;
						if (button.ImageList != null)
							if (e.Component.Equals(button.ImageList))
								button.ImageList = null;
					}
					else if (item is ObroVik.MSO.IADXRibbonComponent)
					{
						ObroVik.MSO.IADXRibbonComponent ribbon = item as ObroVik.MSO.IADXRibbonComponent;
						if (ribbon.ImageList != null)
							if (e.Component.Equals(ribbon.ImageList))
								ribbon.ImageList = null;
					}
				}
			}
		}

		/// <summary>
		/// Throwing from ComponentAdding stops the add. Components derived from
		/// OBDELIXBaseAppEvents are refused here, and a ribbon component of XmlType "qat" is
		/// refused when the container already holds one of that type, so a second one cannot be
		/// added.
		/// </summary>
		protected void ComponentAdding(object sender, System.ComponentModel.Design.ComponentEventArgs e)
		{
			if (e.Component is ObroVik.MSO.OBDELIXBaseAppEvents)
			{
				throw new Exception("It isn't possible to place the ObroVik.MSO.OBDELIXBaseAppEvents based components here!");
			}
			else if (e.Component is ObroVik.MSO.IADXRibbonComponent)
			{
				IComponent component;
				int QATCount = 0;
				string ribbonType = (e.Component as ObroVik.MSO.IADXRibbonComponent).XmlType;
				// Counting runs only for "qat", so other ribbon types have no limit; a single
				// existing match is enough to refuse.
				if (Utilities.CompareOBDELIXStrings(ribbonType, "qat"))
                {
                    for (int i = 0; i < this.instance.Container.Components.Count; i++)
                    {
                        component = this.instance.Container.Components[i];

                        if (component is ObroVik.MSO.IADXRibbonComponent &&
                            Utilities.CompareOBDELIXStrings(ribbonType, ((ObroVik.MSO.IADXRibbonComponent)component).XmlType))
                        {
                            QATCount++;
                        }
                    }
                }
                if (QATCount > 0)
                {
                    throw new Exception("This component is already added.");
                }
			}
		}

		/// <summary>
		/// Makes the identifying tag of a newly added command bar or control unique within the
		/// container, and gives a new ribbon component an Id when it has none.
		/// </summary>
		protected void ComponentAdded(object sender, System.ComponentModel.Design.ComponentEventArgs e)
		{
			// If any other command bar already uses the new bar's CommandBarTag, the new bar gets
			// a fresh GUID tag and its CommandBarName is reset to its site name; the loop stops at
			// the first clash.
			if (e.Component is ObroVik.MSO.OBDELIXCommandBar)
			{
				IComponent component;
				ObroVik.MSO.OBDELIXCommandBar _add = e.Component as ObroVik.MSO.OBDELIXCommandBar;
				string CommandBarTag = _add.CommandBarTag;
				for (int i = 0; i < this.instance.Container.Components.Count; i++)
				{
					component = this.instance.Container.Components[i];

					if (component is ObroVik.MSO.OBDELIXCommandBar)
					{
						if (component.Equals(_add) == false)
						{
							if (Utilities.CompareOBDELIXStrings(CommandBarTag, ((ObroVik.MSO.OBDELIXCommandBar)component).CommandBarTag))
							{
								// One replacement is enough, because a freshly generated GUID
								// string does not in practice equal an existing tag.
								_add.CommandBarTag = System.Guid.NewGuid().ToString();
								_add.CommandBarName = _add.Site.Name;
								break;
							}
						}
					}
				}
			}
			else if (e.Component is ObroVik.MSO.OBDELIXCommandBarControl)
			{
				// Same rule for command bar controls and their ControlTag, without any renaming.
				IComponent component;
				ObroVik.MSO.OBDELIXCommandBarControl _add = e.Component as ObroVik.MSO.OBDELIXCommandBarControl;
				string ControlTag = _add.ControlTag;
				for (int i = 0; i < this.instance.Container.Components.Count; i++)
				{
					component = this.instance.Container.Components[i];

					if (component is ObroVik.MSO.OBDELIXCommandBarControl)
					{
						if (component.Equals(_add) == false)
						{
							if (Utilities.CompareOBDELIXStrings(ControlTag, ((ObroVik.MSO.OBDELIXCommandBarControl)component).ControlTag))
							{
								_add.ControlTag = System.Guid.NewGuid().ToString();
								break;
							}
						}
					}
				}
			}
			else if (e.Component is ObroVik.MSO.IADXRibbonComponent)
			{
				ObroVik.MSO.IADXRibbonComponent _add = e.Component as ObroVik.MSO.IADXRibbonComponent;
				// An Id that is already set is kept as it is, even when another component uses the
				// same one.
				if (_add.Id == String.Empty)
				{
					// A ribbon component added with an empty Id gets one built from its type name
					// plus a fresh GUID, so two components never share a generated Id. The
					// "OBDELIX" prefix of the type name is lower-cased.
					_add.Id = _add.GetType().Name.Replace("OBDELIX", "obdelix") + "_" + Guid.NewGuid().ToString("B");
					// The "B" GUID format wraps the value in braces and separates groups with
					// hyphens. Removing the hyphens and braces leaves only hex digits after the
					// underscore, e.g. "obdelixRibbonTab_" followed by 32 hex characters.
					_add.Id = _add.Id.Replace("-", String.Empty);
					_add.Id = _add.Id.Replace("{", String.Empty);
					_add.Id = _add.Id.Replace("}", String.Empty);
				}
			}
		}
		#endregion

		/// <summary>
		/// Disconnects the IDE command hooks, disposes the embedded designer and detaches the
		/// change handlers before the base class cleans up, so these handlers are not called on a
		/// disposed designer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.DisconnectEditCommands();
				if (this.visualDesigner != null)
				{
					this.visualDesigner.Dispose();
					this.visualDesigner = null;
				}

				if (iComponentChangeService != null)
				{
					iComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(this.ComponentPropertyChanged);
					iComponentChangeService.ComponentChanging -= new ComponentChangingEventHandler(this.ComponentPropertyChanging);
					iComponentChangeService.ComponentAdding -= new ComponentEventHandler(this.ComponentAdding);
					iComponentChangeService.ComponentRemoving -= new ComponentEventHandler(this.ComponentRemoving);
					iComponentChangeService.ComponentAdded -= new ComponentEventHandler(this.ComponentAdded);
				}
			}

			base.Dispose(disposing);
		}
	}
}
