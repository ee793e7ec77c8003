/*
 * Provides the design surface for an RTD server module component and the designer verbs shown for
 * it. Initialize reads the Verbs property, which detects the host edition and project once and
 * builds a cached verb list; non-full editions also get a registration helper connected to the IDE
 * automation object and shell services. When a per-user registry setting allows it, an embedded
 * VisualDesigner supplies the view, and the IDE's global Edit.Cut/Copy/Paste/Delete commands are
 * hooked and forwarded to it only while this module's designer is the active window. Verb handlers
 * add topic components inside designer transactions, toggle designer options, and open
 * registration, publishing, signing, host configuration and About dialogs owned by the IDE main
 * window. Dispose removes the command and component-change hooks and releases the helpers.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;

using ObroVik.RTD;
using ObroVik.Projects.Common;

using EnvDTE;

using Microsoft.VisualStudio.Shell.Interop;
using ObroVik.Wizard;

namespace ObroVik.Design {

	#region ADXRTDServerModuleDesigner

	/// <summary>
	/// The IHelpPanel members supply the help captions and react to panel visibility; this instance
	/// is handed to the visual designer in Initialize.
	/// </summary>
	[ComVisible(false)]
	public class ADXRTDServerModuleDesigner : ComponentDocumentDesigner, IRootDesigner, IHelpPanel {
		/// <summary>
		/// Set in the Verbs getter by comparing the DTE Edition string; an edition matching none of
		/// the three Express strings stays FullVersion.
		/// </summary>
		private enum VSHostEdition { FullVersion = 0, VCSharpExpress = 1, VBExpress = 2, DesktopExpress = 3}

		/// <summary>
		/// Set in Initialize from the designed component; it is null if that component is not an
		/// ADXRTDServerModule.
		/// </summary>
		private ObroVik.RTD.ADXRTDServerModule instance = null;
		private IComponentChangeService iComponentChangeService = null;
		private DesignerVerbCollection verbCollection = null;
		private object dteObj = null;
		/// <summary>
		/// Static, so the first designer instance that finds an IOleServiceProvider fills it, and
		/// later instances in the same process reuse it.
		/// </summary>
		private static IOleServiceProvider	VSOLEServises = null;
		/// <summary>
		/// Filled lazily by the Verbs getter from the ProjectItem service; the register,
		/// unregister, publish and sign handlers read it directly.
		/// </summary>
		private EnvDTE.Project project = null;

		IVsThreadedWaitDialogFactory dialogFactory = null;
		IVsUIShell uiShell = null;
		IVsStatusbar vsStatusBar = null;
		private VisualDesigner visualDesigner = null;
		ObroVik.Projects.Common.Registrator regHelper;
		/// <summary>
		/// True only when the project's own folder contains a Loader subdirectory; it gates the
		/// registration verbs.
		/// </summary>
		bool validProject = false;

		EnvDTE.CommandEvents cutEvent = null;
		EnvDTE.CommandEvents copyEvent = null;
		EnvDTE.CommandEvents pasteEvent = null;
		EnvDTE.CommandEvents deleteEvent = null;

		DesignerVerb helpPanelVerb = null;
		DesignerVerb autoArrangeVerb = null;
		/// <summary>
		/// Maps help panel indexes 0 to 3 to captions; IHelpPanel.ExecuteVerb switches on the same
		/// indexes.
		/// </summary>
		SortedList helpVerbs = new SortedList();
		bool trialPeriodExpired = false;
		Timer licenseTimer = null;
		VSHostEdition hostEdition = VSHostEdition.FullVersion;

		/// <summary>
		/// Updated through RegistratorCallback, so register and unregister clicks are ignored while
		/// the registration helper reports it is busy.
		/// </summary>
		private bool wizardBusy = false;

		/// <summary>
		/// License validation runs once per designer instance; the result drives verb enabling and
		/// the message shown by the license timer.
		/// </summary>
		public ADXRTDServerModuleDesigner() : base() {
			if (!ObroVik.Projects.Common.EvaluationChecker.ValidateLicense()) {
				trialPeriodExpired = true;
			}
		}

		public object DTEObj => dteObj;

		/// <summary>
		/// Clears dteObj first, so a failed lookup leaves it null rather than holding a value from
		/// an earlier call.
		/// </summary>
		void GetDTE() {
			dteObj = null;
			EnvDTE.ProjectItem pi = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
			if (pi != null) dteObj = pi.DTE;
		}

		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern int GetForegroundWindow();
		/// <summary>
		/// Refreshes the DTE on each call and returns the IDE main window handle, or IntPtr.Zero
		/// when no DTE is available; callers use it as the owner of message boxes and dialogs.
		/// </summary>
		public IntPtr GetHWND() {
			this.GetDTE();
			if (dteObj is EnvDTE.DTE) {
				return new IntPtr((long)(dteObj as EnvDTE.DTE).MainWindow.HWnd);
			}
			return IntPtr.Zero;
		}

		public override DesignerVerbCollection Verbs {
			get	{
				if (project == null) {
					EnvDTE.ProjectItem pi = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
					// The Express edition and project are read only on the first call that finds a
					// ProjectItem; Initialize makes that call.
					if (pi != null)	{
						if (pi.DTE.Edition == "C# Express") {
							hostEdition = VSHostEdition.VCSharpExpress;
						}
						else if (pi.DTE.Edition == "VB Express") {
							hostEdition = VSHostEdition.VBExpress;
						}
						else if (pi.DTE.Edition == "Desktop Express") {
							hostEdition = VSHostEdition.DesktopExpress;
						}
						project = pi.ContainingProject;
						if (Directory.Exists(Path.Combine(Path.GetDirectoryName(project.FullName), "Loader"))) {
							validProject = true;
						}
					}
				}
				// The collection is built once and cached, so the edition, validProject and trial
				// state are fixed at that moment and later changes do not alter which verbs exist
				// or are enabled.
				if (verbCollection == null)	{
					int sharedCount = 5;
					// Example: in a full edition registratorCount is 0 and the array has 5 slots
					// starting with Add RTD Topic; in an Express edition it is 4, giving 9 slots
					// with the registration verbs at 0 to 3 and the shared verbs shifted to 4 to
					// 8.
					int registratorCount = hostEdition == VSHostEdition.FullVersion ? 0 : 4;
					DesignerVerb[] verbs = new DesignerVerb[sharedCount + registratorCount];
					if (registratorCount > 0) {
						verbs[0] = new DesignerVerb("Register OBDELIX Project", new EventHandler(OnVerbRegister));
						verbs[0].Enabled = validProject && !trialPeriodExpired;
						verbs[1] = new DesignerVerb("Unregister OBDELIX Project", new EventHandler(OnVerbUnregister));
						// Only unregister ignores trial expiry; the other three registration verbs
						// also require an unexpired trial.
						verbs[1].Enabled = validProject;
						verbs[2] = new DesignerVerb("Publish OBDELIX Project", new EventHandler(OnVerbPublish));
						verbs[2].Enabled = validProject && !trialPeriodExpired;
						verbs[3] = new DesignerVerb("Signing Options", new EventHandler(OnVerbSign));
						verbs[3].Enabled = validProject && !trialPeriodExpired;
					}
					verbs[registratorCount] = new DesignerVerb("Add RTD Topic", new EventHandler(OnVerbAddTopic));
					// Kept in fields so QueryCommandStatus, VerbCommandExecute and
					// IHelpPanel.VisibleChanged can update their Checked state.
					autoArrangeVerb = new DesignerVerb("Auto Arrange", new EventHandler(OnVerbAutoArrange));
					verbs[registratorCount + 1] = autoArrangeVerb;
					helpPanelVerb = new DesignerVerb("Help Panel",  new EventHandler(OnVerbHelpPanel));
					verbs[registratorCount + 2] = helpPanelVerb;
					verbs[registratorCount + 3] = new DesignerVerb("Host Configuration", new EventHandler(OnVerbHostConfig));
					verbs[registratorCount + 4] = new DesignerVerb("About...", new EventHandler(OnVerbAbout));
					verbCollection = new DesignerVerbCollection(verbs);
				}
				return verbCollection;
      }
		}

		/// <summary>
		/// Subscribes to BeforeExecute of the IDE's global Edit commands and keeps each
		/// CommandEvents object in a field so DisconnectEditCommands can remove the handler later;
		/// any exception stops the sequence and leaves the remaining commands unhooked.
		/// </summary>
		void ConnectToEditCommands() {
			EnvDTE.Command cmd = null;
			EnvDTE.ProjectItem pi = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
			if (pi != null) {
				try {
					cmd = pi.DTE.Commands.Item("Edit.Copy", -1);
					if (cmd != null) {
						// Indexing CommandEvents by the command's Guid and ID yields events for
						// that single command only.
						copyEvent = pi.DTE.Events.CommandEvents[cmd.Guid, cmd.ID];
						copyEvent.BeforeExecute +=  new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.CopyBeforeExecute);
					}
					cmd = pi.DTE.Commands.Item("Edit.Cut", -1);
					if (cmd != null) {
						cutEvent = pi.DTE.Events.CommandEvents[cmd.Guid, cmd.ID];
						cutEvent.BeforeExecute += new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.CutBeforeExecute);
					}
					cmd = pi.DTE.Commands.Item("Edit.Paste", -1);
					if (cmd != null) {
						pasteEvent = pi.DTE.Events.CommandEvents[cmd.Guid, cmd.ID];
						pasteEvent.BeforeExecute +=  new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.PasteBeforeExecute);
					}
					cmd = pi.DTE.Commands.Item("Edit.Delete", -1);
					if (cmd != null) {
						deleteEvent = pi.DTE.Events.CommandEvents[cmd.Guid, cmd.ID];
						deleteEvent.BeforeExecute += new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.DeleteBeforeExecute);
					}
				}
				catch {}
			}
		}

		/// <summary>
		/// Called from Dispose; each field is cleared after unhooking, so a second call does
		/// nothing.
		/// </summary>
		void DisconnectEditCommands() {
			try {
				if (cutEvent != null) {
					cutEvent.BeforeExecute -= new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.CutBeforeExecute);
					cutEvent = null;
				}
				if (copyEvent != null) {
					copyEvent.BeforeExecute -= new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.CopyBeforeExecute);
					copyEvent = null;
				}
				if (pasteEvent != null) {
					pasteEvent.BeforeExecute -= new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.PasteBeforeExecute);
					pasteEvent = null;
				}
				if (deleteEvent != null) {
					deleteEvent.BeforeExecute -= new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.DeleteBeforeExecute);
					deleteEvent = null;
				}
			}
			catch (Exception) { /* ignore */ }
		}

		/// <summary>
		/// The edit hooks fire for every window in the IDE, so this decides whether a command
		/// belongs to this designer by comparing this host's root component with the root component
		/// of the active window's designer host. A non-designer active window or any COM failure
		/// yields false.
		/// </summary>
		bool IsModuleSelected() {
			ProjectItem pi = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
			if (pi != null) {
				try {
					DTE dte = pi.DTE;
					if (dte != null) {
						Window win = null;
						try { win = dte.ActiveWindow; } catch {}
						if (win != null) {
							IDesignerHost awHost = null;
							try { awHost = win.Object as IDesignerHost; } catch {}
							if (awHost != null && 
								(this.GetService(typeof(IDesignerHost)) as IDesignerHost).RootComponent.Equals(awHost.RootComponent)) {
								return true;
							}
						}
					}
				}
				catch {}
			}
			return false;
		}
		
		/// <summary>
		/// Each of the four handlers forwards to the visual designer, which can set CancelDefault
		/// to suppress the IDE's own action; when this module is not active the IDE command runs
		/// untouched.
		/// </summary>
		private void CutBeforeExecute(string Guid, int ID,
			object CustomIn, object CustomOut, ref bool CancelDefault) {
			if (IsModuleSelected() && visualDesigner != null) {
				visualDesigner.CutBeforeExecute(ref CancelDefault);
			}
		}

		private void CopyBeforeExecute(string Guid, int ID,
			object CustomIn, object CustomOut, ref bool CancelDefault) {
			if (IsModuleSelected() && visualDesigner != null) {
				visualDesigner.CopyBeforeExecute(ref CancelDefault);
			}
		}

		private void PasteBeforeExecute(string Guid, int ID,
			object CustomIn, object CustomOut, ref bool CancelDefault) {
			if (IsModuleSelected() && visualDesigner != null) {
				visualDesigner.PasteBeforeExecute(ref CancelDefault);
			}
		}

		private void DeleteBeforeExecute(string Guid, int ID,
			object CustomIn, object CustomOut, ref bool CancelDefault) {
			if (IsModuleSelected() && visualDesigner != null) {
				visualDesigner.DeleteBeforeExecute(ref CancelDefault);
			}
		}

		/// <summary>
		/// The OLE service provider is cached first because both the registration setup and the
		/// embedded designer below need it.
		/// </summary>
		public override void Initialize(IComponent component) {
			base.Initialize(component);

			if (VSOLEServises == null) {
				VSOLEServises = this.GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
			}
			// Registration support is wired only for Express hosts; in the full version regHelper
			// stays null and the register verbs are not created. The Verbs getter reads the
			// edition, and a designer host calls Initialize before it reads the verbs.
			_ = this.Verbs;
			if (hostEdition != VSHostEdition.FullVersion) {
				regHelper = new ObroVik.Projects.Common.Registrator(ObroVik.Projects.Common.OBDELIXRuntimeType.Office, true);
				regHelper.BusyCallback = new ObroVik.Projects.Common.RegistratorCallback_Delegate(this.RegistratorCallback);
				// Initialize may run before anything has fetched the DTE, so it is looked up here;
				// without a DTE the helper exists but is never connected.
				if (dteObj == null) GetDTE();
				if (dteObj != null)	{
					if (VSOLEServises != null) {
						// Only the wait dialog factory comes from this temporary wrapper, which is
						// disposed after the lookups; the shell and status bar come from the
						// designer's own GetService.
						using (ServiceProvider serviceProvider = new ServiceProvider(VSOLEServises)) {
							dialogFactory =
								serviceProvider.GetService(typeof(SVsThreadedWaitDialogFactory)) as IVsThreadedWaitDialogFactory;
							uiShell = this.GetService(typeof(SVsUIShell)) as IVsUIShell;
							vsStatusBar = this.GetService(typeof(SVsStatusbar)) as IVsStatusbar;
						}
					}
					regHelper.ConnectToDTE(dteObj as _DTE, dialogFactory, uiShell, vsStatusBar);
				}
			}

			instance = component as ObroVik.RTD.ADXRTDServerModule;
			// Kept in a field so Dispose can detach the ComponentAdding handler.
			iComponentChangeService = ((IComponentChangeService)(base.GetService(typeof(IComponentChangeService))));
			if (iComponentChangeService != null) {
				iComponentChangeService.ComponentAdding += new ComponentEventHandler(ComponentAdding);
			}

			// The embedded designer is built only when the registry setting allows it and the OLE
			// provider exists; otherwise GetView falls back to the base component tray.
			if (IsEmbeddedDesignerEnabled() && VSOLEServises != null) {
				try {
					helpVerbs[0] = "Getting Started";
					helpVerbs[1] = "Deployment";
					helpVerbs[2] = "Learning Center";
					helpVerbs[3] = "Contact Support Service";
					visualDesigner = new VisualDesigner(VSOLEServises);
					visualDesigner.Initialize(this, base.Control, 
						(IDesignerHost)this.GetService(typeof(IDesignerHost)), "RTDModule", false, false);
					// Edit commands are hooked only after the visual designer is initialized,
					// since every handler forwards to it.
					ConnectToEditCommands();
				}
				catch(Exception ex) {
					// On failure the error is shown with the IDE main window as owner and the
					// designer continues without the edit command hooks.
					MessageBox.Show(new MainWindow(GetHWND()), ex.Message, 
						"ObroVik for Microsoft Office and .NET",  
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			// The static flag starts the timer only in the first designer opened in the process;
			// the timer defers the license dialog by about two seconds, and the tick handler
			// disables it so it fires once.
			if (!TrialPopup.IsTrialPopupShown) {
				TrialPopup.IsTrialPopupShown = true;
				licenseTimer = new Timer();
				licenseTimer.Interval = 2000;
				licenseTimer.Tick += new EventHandler(licenseTimer_Tick);
				licenseTimer.Enabled = true;
			}
		}

		ViewTechnology[] IRootDesigner.SupportedTechnologies {
      get {
        return new ViewTechnology[] { ViewTechnology.Default };
      }
    }

		/// <summary>
		/// Returns the embedded designer's view when one was created, otherwise the component tray
		/// control from ComponentDocumentDesigner.
		/// </summary>
		object IRootDesigner.GetView(ViewTechnology technology) {
			if (visualDesigner != null) {
				return visualDesigner.View;
			}
			return base.Control;
		}

		/// <summary>
		/// A missing key or missing value both count as enabled (default 1); any other stored
		/// number disables it. The value is cast to int, so it has to be stored as a DWORD.
		/// </summary>
		private bool IsEmbeddedDesignerEnabled() {
			using (OBDELIXRegistry key = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik\User Settings\" +
					@"ObroVik 9 for Microsoft Office and .NET\", false)) {
				if (key.CurrentKey != null) {
					return ((int)key.CurrentKey.GetValue("EmbeddedDesignerEnabled", 1)) == 1;
				}
			}
			return true;
		}

		/// <summary>
		/// Also syncs the Help Panel verb's check mark with the visual designer. Only command
		/// 0x0129, which VerbCommandExecute handles as auto arrange, is reported as supported.
		/// </summary>
		public  bool  QueryCommandStatus(uint commandId) {
			if (visualDesigner != null)	{
				helpPanelVerb.Checked = visualDesigner.IsHelpPanelVisible;
			}
			if (commandId == 0x0129) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// After the visual designer toggles auto arrange, its state is copied into the verb's
		/// check mark and into the component tray, writing the tray only when the value differs.
		/// </summary>
		public void VerbCommandExecute(uint commandId) {
			if (commandId == 0x0129) {// AutoArrange verb
				if (visualDesigner != null) {
					autoArrangeVerb.Checked = visualDesigner.IsAutoArrange;
					ComponentTray tray = base.Control as ComponentTray;
					if (tray != null && tray.AutoArrange != autoArrangeVerb.Checked) {
						tray.AutoArrange = autoArrangeVerb.Checked;
					}
				}
			}
		}

		/// <summary>
		/// Finds the Modifiers property supplied at design time and forces it to Private, so the
		/// field generated for the component is private; any exception is swallowed and the default
		/// modifier stays.
		/// </summary>
		void SetPrivateModifier(object component) {
			try {
				PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(component);
				PropertyDescriptor pdx;
				for (int i = 0; i < pdc.Count; ++i) {
					pdx = pdc[i];
					if (pdx.Name == "Modifiers" && 
						(MemberAttributes)pdx.GetValue(component) != MemberAttributes.Private) {
						pdx.SetValue(component, MemberAttributes.Private);
					}
				}
			}
			catch {}
		}

		/// <summary>
		/// Commits the caller's transaction on success; on failure it cancels it, shows the error
		/// and returns null, so callers must check the result. DestroyComponent below follows the
		/// same pattern.
		/// </summary>
		IComponent CreateComponent(IDesignerHost host, DesignerTransaction transaction, Type t) {
			IComponent ic = null;
			try {
				ic = host.CreateComponent(t);
				transaction.Commit();
			}
			catch(Exception e) {
				transaction.Cancel();
				MessageBox.Show(new MainWindow(new IntPtr((long)project.DTE.MainWindow.HWnd)), e.Message, "ObroVik for Microsoft Office and .NET",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return ic;
		}

		void DestroyComponent(IDesignerHost host, DesignerTransaction transaction, IComponent component) {
			try {
				host.DestroyComponent(component);
				transaction.Commit();
			}
			catch(Exception e) {
				transaction.Cancel();
				MessageBox.Show(new MainWindow(new IntPtr((long)project.DTE.MainWindow.HWnd)), e.Message, "ObroVik for Microsoft Office and .NET", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// The topic type is resolved by name through the designer host, so nothing happens if the
		/// project cannot load it. The new topic is selected so the property grid shows it, then
		/// its modifier is set to private.
		/// </summary>
		void OnVerbAddTopic(Object sender, EventArgs e) {
			IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null) {
				Type t = host.GetType("ObroVik.RTD.ADXRTDTopic");
				if (t != null) {
					using (DesignerTransaction transaction = 
							host.CreateTransaction("Creating new " + 
							"ObroVik.RTD.ADXRTDTopic...")) {
						IComponent ic = CreateComponent(host, transaction, t);
						if (ic != null) {
							ISelectionService ss = (ISelectionService)this.GetService(typeof(ISelectionService));
							if (ss != null) {
								IComponent[] ia = { ic as IComponent};
								ss.SetSelectedComponents(ia);
							}
							SetPrivateModifier(ic);
						}
					}
				}
			}
		}

		private void licenseTimer_Tick(object sender, EventArgs e) {
			// Disabled first so the tick runs once. In Express editions an expired trial shows
			// only a warning; in every other case, including a full edition with an expired trial,
			// the About form opens with status Trial.
			licenseTimer.Enabled = false;
			if (hostEdition != VSHostEdition.FullVersion && trialPeriodExpired) {
				MessageBox.Show(new MainWindow(GetHWND()), 
					"Your trial period has expired. You can either purchase a license " +
					"or uninstall the ObroVik for Microsoft Office and .NET product.",
					"ObroVik for Microsoft Office and .NET",
				     MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			else {
				Form frmLic = new About();
				if (frmLic != null) {
					((About)frmLic).Status = "Trial";
					frmLic.ShowDialog(new MainWindow(GetHWND()));
					frmLic.Dispose();
				}
			}
		}

		/// <summary>
		/// The About form always receives the Trial status string and is disposed after the modal
		/// dialog closes.
		/// </summary>
		public void OnVerbAbout(Object sender, EventArgs e) {
			Form frmAbout = new About();
			if (frmAbout != null) {
				((About)frmAbout).Status = "Trial";
				frmAbout.ShowDialog(new MainWindow(GetHWND()));
				frmAbout.Dispose();
			}
		}

		/// <summary>
		/// Reads ActiveSolutionProjects through late binding and returns the first entry; when that
		/// array is empty it falls back to the first selected item, using either the project itself
		/// or the project containing the selected item. Throws ApplicationException when no DTE can
		/// be obtained.
		/// </summary>
		public EnvDTE.Project GetActiveProject() {
			GetDTE();

			if (DTEObj == null) {
				throw new ApplicationException("Error: The active process of Visual Studio is not found.");
			}

			Array activeSolutionProjects = DTEObj.GetType().InvokeMember("ActiveSolutionProjects",
				BindingFlags.GetProperty, null, DTEObj, null) as Array;

			if (activeSolutionProjects.Length > 0)  {
				return (activeSolutionProjects.GetValue(0) as EnvDTE.Project);
			}
			else {
				DTE dte = DTEObj as DTE;
				if (dte.SelectedItems != null && dte.SelectedItems.Count > 0) {
					// DTE SelectedItems is 1-based, so Item(1) is the first selection.
					SelectedItem selItem = dte.SelectedItems.Item(1);
					if (selItem.Project != null) {
						return selItem.Project;
					}
					else if (selItem.ProjectItem != null) {
						return selItem.ProjectItem.ContainingProject;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the active project file's directory, or an empty string when no project or file
		/// name is found; errors, including the missing-DTE exception from GetActiveProject, are
		/// shown in a message box instead of being thrown.
		/// </summary>
		public string GetProjectFolder() {
			try {
				EnvDTE.Project prj = GetActiveProject();
				if (prj != null) {
					string prjFullName = prj.FileName;
					if (!string.IsNullOrEmpty(prjFullName)) {
						return Path.GetDirectoryName(prjFullName);
					}
				}
			}
			catch (Exception ex) {
				System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source,
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}
			return string.Empty;
		}

		private void OnVerbHostConfig(object sender, EventArgs e) {
			HostConfig.RunHostConfig(this.GetService(typeof(IDesignerHost)) as IDesignerHost, new MainWindow(GetHWND()));
		}

		private void OnVerbAutoArrange(object sender, EventArgs e) {
			if (visualDesigner != null) {
				visualDesigner.IsAutoArrange = !visualDesigner.IsAutoArrange;
			}
		}

		private void OnVerbHelpPanel(object sender, EventArgs e) {
			if (visualDesigner != null) {
				visualDesigner.IsHelpPanelVisible = !visualDesigner.IsHelpPanelVisible;
			}
		}

		/// <summary>
		/// Gives the help panel the index-to-caption list filled in Initialize; it stays empty when
		/// the embedded designer is off.
		/// </summary>
		SortedList IHelpPanel.GetVerbs() {
			return helpVerbs;
		}

		void IHelpPanel.VisibleChanged(bool visible) {
			if (visualDesigner != null) {
				helpPanelVerb.Checked = visualDesigner.IsHelpPanelVisible;
			}
		}

		/// <summary>
		/// The index matches the helpVerbs keys: 0 and 1 open help topics, using a named topic when
		/// DTE.Version is "10.0" and an identifier otherwise; 2 opens a web page and 3 composes a
		/// support mail whose subject carries Environment.TickCount. All errors are ignored.
		/// </summary>
		void IHelpPanel.ExecuteVerb(int index) {
			try {
				EnvDTE.ProjectItem pi = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
				if (pi != null)	{
					switch (index) {
						case 0:
							if (pi.DTE.Version == "10.0") {
								Utilities.StartHelpProcess(pi.DTE.Version, "ObdelixNetRtdServerSample", "office");
							}
							else {
								Utilities.StartHelpProcess(pi.DTE.Version, "cbaf4a52-daa1-4e2b-acc6-e04dc562ee49", "office");
							}
							break;
						case 1:
							if (pi.DTE.Version == "10.0") {
								Utilities.StartHelpProcess(pi.DTE.Version, "ObdelixNetDeployment", "office");
							}
							else {
								Utilities.StartHelpProcess(pi.DTE.Version, "4b033ade-a33b-4fd3-b0ab-f139a0b79973", "office");
							}
							break;
						case 2:
							Utilities.StartHelpProcess(pi.DTE.Version, @"http://www.add-in-express.com/learning-center/office-addin-net.php", "office");
							break;
						case 3:
							Utilities.StartHelpProcess(pi.DTE.Version, @"mailto:support@add-in-express.com?subject=Add-in%20Express.com%20feedback:%20Trial%20{ID:" + Environment.TickCount.ToString() + "}", string.Empty);
							break;
					}
				}
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Passed to the registration helper as its BusyCallback in Initialize.
		/// </summary>
		private void RegistratorCallback(bool busy)  {
			wizardBusy = busy;
		}

		private void OnVerbRegister(object sender, EventArgs e)	{
			// regHelper is null in full editions, where the register and unregister verbs are not
			// created.
			if (!wizardBusy && regHelper != null)	{
				regHelper.RegisterDallaRen(project);
			}
		}

		private void OnVerbUnregister(object sender, EventArgs e) {
			if (!wizardBusy && regHelper != null) {
				regHelper.UnregisterDallaRen(project);
			}
		}

		/// <summary>
		/// Takes the last segment of the DTE registry root path as the version string.
		/// </summary>
		private string GetVSVersion(DTE dte) {
			return Path.GetFileName(dte.RegistryRoot);
		}

		/// <summary>
		/// Example: a last segment of "10.0" splits into "10" and "0" and yields 10. A non-numeric
		/// segment asserts in debug builds and falls back to 10.
		/// </summary>
		private int GetMajorVSVersion(DTE dte)  {
			try {
				string[] numbers = GetVSVersion(dte).Split('.');
				if (numbers.Length > 0) {
					return Convert.ToInt32(numbers[0]);
				}
			}
			catch (Exception ex) {
				System.Diagnostics.Debug.Assert(false, ex.Message);
			}
			return 10;
		}

		/// <summary>
		/// Needs a built primary output: the path from GetPrimaryOutput must exist, otherwise a
		/// "not built" warning appears. The publication form is created from a COM ProgID and
		/// configured purely by reflection, so properties or methods it lacks are skipped silently.
		/// </summary>
		private void OnVerbPublish(object sender, EventArgs e) {
			Utilities.ToUpperOBDELIXString(project.Kind);
			SolutionBuild solutionBuild = project.DTE.Solution.SolutionBuild;
			string outputFilePath; 
			string sHelpFile = ObroVik.Projects.Common.Registrator.GetPrimaryOutput(project, out outputFilePath);
			if (File.Exists(sHelpFile)) {
				Form webpublication4 = null;
				try {
					int supportedApps_ = 0;
					string publicToken_ = "";
					string clickOnceVersion_ = "";
					string dependencies_ = "";
					string applicationName_ = "";
					string loaderPath_ = "";
					string loaderCulture_ = "";
					string publisher_ = "";
					string imageRuntimeVersion_ = "";
					uint stTargetFramework = 0;
					// Fills the ref strings and supportedApps_ from the built assembly; they feed
					// the form properties set below.
					Utilities.ExamineAssembly(false, sHelpFile, project.DTE.MainWindow.HWnd, 
						ref publicToken_, ref clickOnceVersion_, ref loaderPath_, 
						ref loaderCulture_,	ref dependencies_, 
						ref applicationName_, 
						ref publisher_, ref supportedApps_, ref imageRuntimeVersion_);
					Type typeDynamic = Type.GetTypeFromProgID("ObroVik.Projects.Common.WebPublicationForm", true);
					webpublication4 = Activator.CreateInstance(typeDynamic, new object[] {project.DTE.MainWindow.HWnd}) as Form;

					if (webpublication4 != null) {
						// The TargetFramework project property is read only for major version 10
						// and above; if it is missing or not numeric the value stays 0.
						if (GetMajorVSVersion(project.DTE) >= 10) {
							try {
								stTargetFramework = Convert.ToUInt32(project.Properties.Item("TargetFramework").Value);
							}
							catch {
							}
						}
						SetProperty("Package", webpublication4, null);
						SetProperty("VSOLEServises", webpublication4, VSOLEServises);
						SetProperty("TargetFramework", webpublication4, stTargetFramework);
						SetProperty("ImageRuntimeVersion", webpublication4, imageRuntimeVersion_);
						SetProperty("Processor", webpublication4, "x86");
						SetProperty("Culture", webpublication4, loaderCulture_);
						SetProperty("PublicToken", webpublication4, String.Empty);
						SetProperty("ClickOnceVersion", webpublication4, clickOnceVersion_);
						SetProperty("SupportedApps", webpublication4, supportedApps_);
						SetProperty("ApplicationManifest", webpublication4, Path.GetFileNameWithoutExtension(sHelpFile));
						// Example: an output named MyRtd.dll gives the application manifest MyRtd
						// and the deployment manifest myrtd.
						SetProperty("DeploymentManifest", webpublication4, Path.GetFileNameWithoutExtension(sHelpFile).ToLower());
						SetProperty("Dependencies", webpublication4, dependencies_);
						SetProperty("ApplicationName", webpublication4, applicationName_);
						SetProperty("Publisher", webpublication4, publisher_);
						SetProperty("DTEVersion", webpublication4, project.DTE.Version);
						// LoadData runs after every property is set and receives the project and
						// the output path.
						InvokeMethod("LoadData", webpublication4, project, sHelpFile);
						webpublication4.ShowDialog(new MainWindow(new IntPtr((long)project.DTE.MainWindow.HWnd)));
					}
				}
				catch (Exception ex) {
					System.Windows.Forms.MessageBox.Show(new MainWindow(new IntPtr((long)project.DTE.MainWindow.HWnd)), ex.Message, ex.Source,
						System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				}
				finally {
					// The form is disposed whether the dialog closed normally or an error was
					// shown.
					if (webpublication4 != null) {
						webpublication4.Dispose();
					}
				}
			} 
			else {
				System.Windows.Forms.MessageBox.Show(new MainWindow(new IntPtr((long)project.DTE.MainWindow.HWnd)), "The project is not built.", 
					"ObroVik for Office and .NET", 
				System.Windows.Forms.MessageBoxButtons.OK, 
				System.Windows.Forms.MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Access-denied errors get a plain message box owned by the IDE window; all other errors
		/// go to the shared exception manager.
		/// </summary>
		private void OnVerbSign(object sender, EventArgs e) {
			MainWindow win = new MainWindow(new IntPtr((long)project.DTE.MainWindow.HWnd));
			try {
				using (SignForm signForm = new SignForm()) {
					signForm.LoadData(project);
					signForm.ShowDialog(win);
				}
			}
			catch (UnauthorizedAccessException uaEx) {
				System.Windows.Forms.MessageBox.Show(win, uaEx.Message, uaEx.Source,
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}
			catch (Exception ex) {
				OBDELIXExceptionManager.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Looks up a public property by name; an absent property is ignored, but an exception from
		/// SetValue, such as a type mismatch, reaches the caller.
		/// </summary>
		private void SetProperty(string name, object obj, object value) {
			PropertyInfo pi = obj.GetType().GetProperty(name);
			if (pi != null) {
				pi.SetValue(obj, value, null);
			}
		}

		/// <summary>
		/// GetMethod by name alone throws AmbiguousMatchException if the target type has several
		/// overloads with that name.
		/// </summary>
		private void InvokeMethod(string name, object obj, object value1, object value2) {
			MethodInfo mi = obj.GetType().GetMethod(name);
			if (mi != null) {
				mi.Invoke(obj, new object[] {value1, value2});
			}
		}

		/// <summary>
		/// The exception propagates out of the add, so the host rejects Windows Forms controls on
		/// the module while other components pass.
		/// </summary>
		private void ComponentAdding(Object sender, ComponentEventArgs e) {
			if ((e.Component as System.Windows.Forms.Control) != null) {
				throw new Exception("Non OBDELIX components cannot be added.");
			}
		}

		/// <summary>
		/// Edit commands are unhooked before the visual designer they forward to is disposed; then
		/// the change service handler is detached and the registration helper released.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				DisconnectEditCommands();

				if (visualDesigner != null) {
					visualDesigner.Dispose();
					visualDesigner = null;
				}

				if (iComponentChangeService != null) {
					iComponentChangeService.ComponentAdding -= new ComponentEventHandler(ComponentAdding);
				}

				if (regHelper != null) {
					regHelper.Dispose();
				}
			}
			base.Dispose(disposing);
		}

	    /// <summary>
	    /// Wraps a raw IDE window handle as an IWin32Window so it can own message boxes and
	    /// dialogs; a zero handle is passed through unchanged.
	    /// </summary>
	    private class MainWindow : System.Windows.Forms.IWin32Window {
			IntPtr handle = IntPtr.Zero;
			public MainWindow(IntPtr handle) {
				this.handle = handle;
			}
			public IntPtr Handle {
				get { return this.handle; }
			}
		}
	}

	#endregion ADXRTDServerModuleDesigner

}
