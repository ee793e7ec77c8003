/*
 * Acts as the Visual Studio root designer for an Excel add-in module. It shows an embedded
 * VisualDesigner view when the registry setting allows it, and otherwise falls back to the base
 * component tray control. Initialize builds the VisualDesigner and hooks the IDE's Edit Cut, Copy,
 * Paste and Delete commands; each hooked command is forwarded only while this module's designer is
 * the active window. Dispose unhooks those commands before releasing the VisualDesigner. Designer
 * verbs and the help panel toggle features on the VisualDesigner and keep their Checked marks in
 * step with it. A one-shot timer shows either a trial-expired notice or the About box.
 */
using System;
using System.Collections;
using System.IO;
using System.Security;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ObroVik.MSO;
using Microsoft.Win32;
using ObroVik.Projects.Common;
using ObroVik.Design;
using ObroVik.Projects.Common.Licensing;
using System.IO.IsolatedStorage;

namespace ObroVik.Design
{
	/// <summary>
	/// Excel add-in module designer.
	/// </summary>
	[ComVisible(false)]
	public class ExcelAddinModuleDesigner : ComponentDocumentDesigner, IRootDesigner, IDesigner, IDisposable, IHelpPanel
	{
		/// <summary>
		/// Refilled on every GetHWND call, so it follows whatever ProjectItem service the designer
		/// host currently offers.
		/// </summary>
		private object dteObj = null;

		/// <summary>
		/// Gets an instance of the VS extensibility object used by the designer.
		/// </summary>
		public object DTEObj { get { return dteObj; } }

		/// <summary>
		/// Leaves dteObj null when the host provides no ProjectItem service, as happens outside a
		/// Visual Studio project.
		/// </summary>
		private void GetDTE()
		{
			dteObj = null;
			EnvDTE.ProjectItem tryPrjItem = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;

			if (tryPrjItem != null)
				dteObj = tryPrjItem.DTE;
		}

		/// <summary>
		/// Gets the handle to the Visual Studio main window.
		/// </summary>
		/// <returns>Unsuccessful: IntPtr.Zero</returns>
		public IntPtr GetHWND()
		{
			// Callers use the result as a dialog owner; IntPtr.Zero gives a MessageBox or form no
			// owner window.
			GetDTE();

			if (dteObj is EnvDTE.DTE)
				return new IntPtr((long)(dteObj as EnvDTE.DTE).MainWindow.HWnd);

			return IntPtr.Zero;
		}

		/// <summary>
		/// Wraps a raw window handle as an IWin32Window so the IDE main window can own the message
		/// boxes and dialogs shown here.
		/// </summary>
		class MainWindow : IWin32Window
		{
			private IntPtr handle = IntPtr.Zero;
			
			public MainWindow(IntPtr handle)
			{
				this.handle = handle;
			}
			
			#region IWin32Window Members

			public IntPtr Handle
			{
				get { return this.handle; }
			}

			#endregion
		}

		/// <summary>
		/// Built lazily by Verbs and then reused for the designer's lifetime.
		/// </summary>
		private DesignerVerbCollection verbCollection = null;
		/// <summary>
		/// Keys 0 to 3 hold the help panel captions and match the index values handled in
		/// IHelpPanel.ExecuteVerb.
		/// </summary>
		private SortedList helpVerbs = new SortedList();
		/// <summary>
		/// Static, so every designer instance in the process shares the provider obtained by the
		/// first Initialize that finds one.
		/// </summary>
		private static IOleServiceProvider VSOLEServises = null;
		private VisualDesigner visualDesigner = null;
		private EnvDTE.CommandEvents cutEvent = null;
		private EnvDTE.CommandEvents copyEvent = null;
		private EnvDTE.CommandEvents pasteEvent = null;
		private EnvDTE.CommandEvents deleteEvent = null;
		/// <summary>
		/// These hold the verb objects so their Checked state can be updated after the collection
		/// has been built.
		/// </summary>
		DesignerVerb helpPanelVerb = null;
		DesignerVerb autoArrangeVerb = null;

		private bool trialPeriodExpired;

		/// <summary>
		/// Initializes a new Excel add-in module designer.
		/// </summary>
		public ExcelAddinModuleDesigner()
		{

			// Only records the result here; it affects the user only later, in licenseTimer_Tick.
			if (!ObroVik.Projects.Common.EvaluationChecker.ValidateLicense())
			{
				trialPeriodExpired = true;
			}
		}

		/// <summary>
		/// Gets the collection of designer verbs supported by the designer.
		/// </summary>
		/// <returns>The collection of designer verbs supported by the designer. </returns>
		public override DesignerVerbCollection Verbs
		{
			get
			{
				// Side effect: this is the only place hostEdition is set. Until Verbs is first
				// read, hostEdition keeps its default, FullVersion.
				if (verbCollection == null)
				{
					EnvDTE.ProjectItem tryPrjItem = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
					if (tryPrjItem != null)
					{
						// An unrecognised edition string leaves hostEdition at FullVersion.
						if (tryPrjItem.DTE.Edition == "C# Express")
						{
							this.hostEdition = ExcelAddinModuleDesigner.VSHostEdition.VCSharpExpress;
						}
						else if (tryPrjItem.DTE.Edition == "VB Express")
						{
							this.hostEdition = ExcelAddinModuleDesigner.VSHostEdition.VBExpress;
						}
						else if (tryPrjItem.DTE.Edition == "Desktop Express")
						{
							this.hostEdition = ExcelAddinModuleDesigner.VSHostEdition.DesktopExpress;
						}
					}

					// Verb order gives Auto Arrange index 1 and Help Panel index 2; both are also
					// kept in fields for check-state updates.
					DesignerVerb[] verbs = new DesignerVerb[4];

					verbs[0] = new DesignerVerb("Host configuration", new EventHandler(this.OnVerbHostConfig));
					autoArrangeVerb = new DesignerVerb("Auto Arrange", new EventHandler(this.OnVerbAutoArrange));
					verbs[1] = autoArrangeVerb;
					helpPanelVerb = new DesignerVerb("Help Panel", new EventHandler(this.OnVerbHelpPanel));
					verbs[2] = helpPanelVerb;
					verbs[3] = new DesignerVerb("About...", new EventHandler(this.OnVerbAbout));
					
					verbCollection = new DesignerVerbCollection(verbs);
				}
				
				return verbCollection;
			}
		}

		/// <summary>
		/// Each CommandEvents object is kept in a field so DisconnectEditCommands can detach the
		/// same handler later. If any lookup throws, the empty catch stops the remaining
		/// subscriptions, and those already made stay attached.
		/// </summary>
		private void ConnectToEditCommands()
		{
			EnvDTE.Command cmd = null;
			EnvDTE.ProjectItem tryPrjItem = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;

			if(tryPrjItem != null)
			{
				try
				{
					cmd = tryPrjItem.DTE.Commands.Item("Edit.Copy", -1);
					if(cmd != null)
					{
						copyEvent = tryPrjItem.DTE.Events.get_CommandEvents(cmd.Guid, cmd.ID);
						copyEvent.BeforeExecute += new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(CopyBeforeExecute);
					}

					cmd = tryPrjItem.DTE.Commands.Item("Edit.Cut", -1);
					if(cmd != null)
					{
						cutEvent = tryPrjItem.DTE.Events.get_CommandEvents(cmd.Guid, cmd.ID);
                        cutEvent.BeforeExecute += new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(CutBeforeExecute);
					}

					cmd = tryPrjItem.DTE.Commands.Item("Edit.Paste", -1);
					if(cmd != null)
					{
						pasteEvent = tryPrjItem.DTE.Events.get_CommandEvents(cmd.Guid, cmd.ID);
						pasteEvent.BeforeExecute += new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(PasteBeforeExecute);
					}

					cmd = tryPrjItem.DTE.Commands.Item("Edit.Delete", -1);
					if(cmd != null)
					{
						deleteEvent = tryPrjItem.DTE.Events.get_CommandEvents(cmd.Guid, cmd.ID);
						deleteEvent.BeforeExecute += new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(DeleteBeforeExecute);
					}
				}
				catch{}
			}
		}

		/// <summary>
		/// Detaches each handler and clears its field, so a second call does nothing. An exception
		/// stops the remaining detaches.
		/// </summary>
		private void DisconnectEditCommands()
		{
			try
			{
				if(cutEvent != null)
				{
					cutEvent.BeforeExecute -= new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.CutBeforeExecute);
					cutEvent = null;
				}

				if(copyEvent != null)
				{
					copyEvent.BeforeExecute -= new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.CopyBeforeExecute);
					copyEvent = null;
				}

				if(pasteEvent != null)
				{
					pasteEvent.BeforeExecute -= new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.PasteBeforeExecute);
					pasteEvent = null;
				}

				if(deleteEvent != null)
				{
					deleteEvent.BeforeExecute -= new EnvDTE._dispCommandEvents_BeforeExecuteEventHandler(this.DeleteBeforeExecute);
					deleteEvent = null;
				}
			}
			catch(Exception){}
		}

		/// <summary>
		/// DTE command events fire for every window in the IDE, so this returns true only when the
		/// active window's designer host has the same root component as this designer. Any failure
		/// along the way, including a missing IDesignerHost service, ends in false.
		/// </summary>
		private bool IsModuleSelected()
		{
			EnvDTE.ProjectItem tryPrjItem = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;

			if(tryPrjItem != null)
			{
				try
				{
					EnvDTE.DTE dte = tryPrjItem.DTE;
					if(dte != null)
					{
						EnvDTE.Window wnd = null;
						try
						{
							wnd = dte.ActiveWindow;
						}
						catch{}

						if(wnd != null)
						{
							IDesignerHost host = null;
							try
							{
								host = wnd.Object as IDesignerHost;
							}
							catch{}

							if(host != null)
							{
								IDesignerHost tryDesigner = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
                                if (tryDesigner.RootComponent.Equals(host.RootComponent))
                                {
                                    return true;
                                }
							}
						}
					}
				}
				catch{}
			}

			return false;
		}

		/// <summary>
		/// The four BeforeExecute handlers pass CancelDefault by reference to the VisualDesigner,
		/// which can set it to true to suppress the IDE's default edit command.
		/// </summary>
		private void CutBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if(IsModuleSelected())
			{
                if (visualDesigner != null)
                {
                    visualDesigner.CutBeforeExecute(ref CancelDefault);
                }
			}
		}

		private void CopyBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if(IsModuleSelected())
			{
                if (visualDesigner != null)
                {
                    visualDesigner.CopyBeforeExecute(ref CancelDefault);
                }
			}
		}

		private void PasteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if(IsModuleSelected())
			{
                if (visualDesigner != null)
                {
                    visualDesigner.PasteBeforeExecute(ref CancelDefault);
                }
			}
		}

		private void DeleteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if(IsModuleSelected())
			{
                if (visualDesigner != null)
                {
                    visualDesigner.DeleteBeforeExecute(ref CancelDefault);
                }
			}
		}

		/// <summary>
		/// Initializes the designer with the specified component.
		/// </summary>
		/// <param name="component">The IComponent to associate with the designer.</param>
		public override void Initialize(IComponent component)
		{
			// The base initialization has to run first, because this.Control and the designer
			// services used below depend on it.
			base.Initialize(component);

			if(VSOLEServises == null)
				VSOLEServises = this.GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;

			if(IsEmbeddedDesignerEnabled() && VSOLEServises != null)
			{
				try
				{
					// The help panel verbs are filled only on this path, so with the embedded
					// designer disabled IHelpPanel.GetVerbs returns an empty list.
					helpVerbs[0] = "Getting Started";
					helpVerbs[1] = "Deployment";
					helpVerbs[2] = "Learning Center";
					helpVerbs[3] = "Contact Support Service";

					visualDesigner = new VisualDesigner(VSOLEServises);
					visualDesigner.Initialize(
						this,
						this.Control, 
						this.GetService(typeof(IDesignerHost)) as IDesignerHost, 
						"ExcelAddinModule",
						false,
						false);
					
					// Edit commands are hooked only after the VisualDesigner exists, although the
					// handlers still check for null.
					ConnectToEditCommands();

				}
				catch(Exception Ex)
				{
					// A failure here is reported in a message box and not rethrown. The designer
					// then keeps running with visualDesigner either null or partly initialized.
					MessageBox.Show(new MainWindow(GetHWND()), Ex.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			// TrialPopup.IsTrialPopupShown is checked and set before the timer starts. Once it is
			// set, later designer instances skip the popup for as long as that flag stays true.
			if (!TrialPopup.IsTrialPopupShown)
			{
				TrialPopup.IsTrialPopupShown = true;
				licenseTimer = new Timer();
				// The popup is delayed by 2000 ms through a WinForms timer, so it appears on the
				// UI thread after the designer has loaded.
				licenseTimer.Interval = 2000;
				licenseTimer.Tick += licenseTimer_Tick;
				licenseTimer.Enabled = true;
			}
		}

		/// <summary>
		/// Gets a collection of the ViewTechnology values that are supported by the root designer.
		/// </summary>
		/// <returns>
		/// The collection of the ViewTechnology values that are supported by the 
		/// root designer.The default implementation returns a new ViewTechnology 
		/// array with a single member, set to Default.
		/// </returns>
		ViewTechnology[] IRootDesigner.SupportedTechnologies
		{
			get
			{
				return new ViewTechnology[]{ViewTechnology.Default};
			}
		}

		/// <summary>
		/// Gets the view object for the designer.
		/// </summary>
		/// <param name="technology">One of the ViewTechnology values, indicating the technology to use.</param>
		/// <returns>The object that represents the design-time view of the specified component.</returns>
		object IRootDesigner.GetView(ViewTechnology technology)
		{
			// Falls back to the base Control when the embedded designer is disabled or failed to
			// initialize.
			return this.visualDesigner == null ? this.Control : this.visualDesigner.View;
		}

		private bool IsEmbeddedDesignerEnabled()
		{
			// With no key, or no EmbeddedDesignerEnabled value, the result defaults to enabled.
			// Only a stored value of 1 counts as enabled when the value exists.
			using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik\User Settings\ObroVik 9 for Microsoft Office and .NET\", false))
			{
				if (reg.CurrentKey != null)
				{
					return ((int)reg.CurrentKey.GetValue("EmbeddedDesignerEnabled", 1)) == 1;
				}
				return true;
			}
		}

		private string BuildFullPath(string fullName)
		{
			string result = string.Empty;
			fullName = fullName.Replace(" ", string.Empty);
			string[] parts = fullName.Split(new char[] { ',' });
			result = Path.Combine(
				Path.Combine(
					Path.Combine(
						Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"..\assembly\GAC_32")),
					parts[0]),
				parts[1].Split(new char[] { '=' })[1] + "__" + parts[3].Split(new char[] { '=' })[1]),
					parts[0] + ".dll"
				);
			return result;
		}

		/// <summary>
		/// Queries the command status.
		/// </summary>
		/// <param name="commandId">The command id.</param>
		/// <returns>true, if the command is supported; otherwise, false.</returns>
		public bool QueryCommandStatus(uint commandId)
		{
            // helpPanelVerb is set only when Verbs is built. If Verbs has not been read yet, the
            // Checked state is not updated here.
            if(visualDesigner != null && helpPanelVerb != null)
            {
                helpPanelVerb.Checked = visualDesigner.IsHelpPanelVisible;
            }
			
            // Only command id 297 is reported as supported; every other id returns false.
            if (commandId == 297)
				return true;

			return false;
		}

		/// <summary>
		/// Verbs the command execute.
		/// </summary>
		/// <param name="commandId">The command id.</param>
		public void VerbCommandExecute(uint commandId)
		{
			// For id 297 this reads the VisualDesigner's auto-arrange state, copies it to the
			// verb's check mark, and writes it to the component tray only when the tray's value
			// differs.
			if(commandId == 297)
			{
                if (visualDesigner != null)
                {
                    bool isAutoArrange = visualDesigner.IsAutoArrange;
                    if (autoArrangeVerb != null)
                        autoArrangeVerb.Checked = isAutoArrange;
                    ComponentTray ct = this.Control as ComponentTray;
                    if (ct != null && ct.AutoArrange != isAutoArrange)
                    {
                        ct.AutoArrange = isAutoArrange;
                    }

                }
			}
		}

		private void OnVerbHostConfig(object sender, EventArgs e)
		{
			// The IDE main window owns the host configuration dialog, so the dialog stays in front
			// of Visual Studio.
			HostConfig.RunHostConfig(this.GetService(typeof(IDesignerHost)) as IDesignerHost, new MainWindow(this.GetHWND()));
		}

		/// <summary>
		/// Only the VisualDesigner state changes here; the verb's check mark is updated in
		/// VerbCommandExecute.
		/// </summary>
		private void OnVerbAutoArrange(object sender, EventArgs e)
		{
            if (visualDesigner != null)
            {
                visualDesigner.IsAutoArrange = !visualDesigner.IsAutoArrange;
            }
		}

		/// <summary>
		/// Toggles visibility. The check mark is refreshed afterwards through
		/// IHelpPanel.VisibleChanged or QueryCommandStatus.
		/// </summary>
		private void OnVerbHelpPanel(object sender, EventArgs e)
		{
            if (visualDesigner != null)
            {
                visualDesigner.IsHelpPanelVisible = !visualDesigner.IsHelpPanelVisible;
            }
		}

		/// <summary>
		/// Returns the live helpVerbs list itself, not a copy.
		/// </summary>
		SortedList IHelpPanel.GetVerbs()
		{
			return helpVerbs;
		}

		/// <summary>
		/// Ignores the visible argument and reads IsHelpPanelVisible from the VisualDesigner
		/// instead.
		/// </summary>
		void IHelpPanel.VisibleChanged(bool visible)
		{
            if(visualDesigner != null && helpPanelVerb != null)
            {
                helpPanelVerb.Checked = visualDesigner.IsHelpPanelVisible;
            }			
		}

		/// <summary>
		/// The index is a key of helpVerbs. Values outside 0 to 3 do nothing, and every exception
		/// is swallowed.
		/// </summary>
		void IHelpPanel.ExecuteVerb(int index)
		{
			try
			{
				EnvDTE.ProjectItem tryPrjItem = this.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;

				if(tryPrjItem != null)
				{
					switch(index)
					{
						case 0:
							// DTE version "10.0" uses a different help topic identifier from other
							// IDE versions.
							if(tryPrjItem.DTE.Version == "10.0")
								Utilities.StartHelpProcess(tryPrjItem.DTE.Version, "ObdelixNetAutomationAddinSample", "office");
							else
								Utilities.StartHelpProcess(tryPrjItem.DTE.Version, "17b58a76-b0bc-4770-ace6-de242d2685dd", "office");
							
							break;

						case 1:
							if(tryPrjItem.DTE.Version == "10.0")
								Utilities.StartHelpProcess(tryPrjItem.DTE.Version, "ObdelixNetDeployment", "office");
							else
								Utilities.StartHelpProcess(tryPrjItem.DTE.Version, "4b033ade-a33b-4fd3-b0ab-f139a0b79973", "office");

							break;

						case 2:
							Utilities.StartHelpProcess(tryPrjItem.DTE.Version, "http://www.vendor.example/learning-center/office-addin-net.php", "office");
							break;

						case 3:
							// Environment.TickCount is added to the subject line as an ID, so each
							// request carries a different number.
							Utilities.StartHelpProcess(tryPrjItem.DTE.Version, "mailto:support@vendor.example?subject=Vendor.example%20feedback:%20Trial%20{ID:" + Environment.TickCount.ToString() + "}", "");
							break;
					}
				}
			}
			catch(Exception){}
		}

		/// <summary>
		/// FullVersion comes first, so it is the default value of an unassigned hostEdition.
		/// </summary>
		private enum VSHostEdition
		{
			FullVersion,
			VCSharpExpress,
			VBExpress,
			DesktopExpress,
		}

		private ExcelAddinModuleDesigner.VSHostEdition hostEdition;
		private Timer licenseTimer;

		/// <summary>
		/// Disables the timer first, so each timer fires only once. The expiry notice needs both an
		/// Express edition, which was detected by Verbs, and a failed license check in the
		/// constructor; every other case shows the About box.
		/// </summary>
		private void licenseTimer_Tick(object sender, EventArgs e)
		{
			licenseTimer.Enabled = false;
			if (this.hostEdition != ExcelAddinModuleDesigner.VSHostEdition.FullVersion && this.trialPeriodExpired)
			{
				MessageBox.Show(new MainWindow(this.GetHWND()), "Your trial period has expired. You can either purchase a license or uninstall the ObroVik for Microsoft Office and .NET product.", "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else
			{
				ShowAbout();
			}
		}

		public void OnVerbAbout(object sender, EventArgs e)
		{
			ShowAbout();
		}

		/// <summary>
		/// Always reports the status as Trial. The dialog is modal, owned by the IDE window, and
		/// disposed after it closes.
		/// </summary>
		private void ShowAbout()
		{
			About frmAbout = new About();
			if (frmAbout != null)
			{
				frmAbout.Status = "Trial";
				frmAbout.ShowDialog(new MainWindow(this.GetHWND()));
				frmAbout.Dispose();
			}
		}

		/// <summary>
		/// Joins the registry InstallRoot with the running runtime's version; for example, runtime
		/// 4.0.30319 gives InstallRoot\v4.0.30319. A missing key or any exception yields an empty
		/// string, and a missing InstallRoot value yields just the version folder name.
		/// </summary>
		private string GetFrameworkPath()
		{
			string result = string.Empty;
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\.NETFramework", false))
				{
					if (reg.CurrentKey != null)
					{
						string sInstallRoot = (string)reg.CurrentKey.GetValue("InstallRoot", "");
						string sVersion = "v" +
							Environment.Version.Major.ToString() + "." +
							Environment.Version.Minor.ToString() + "." +
							Environment.Version.Build.ToString();
						result = Path.Combine(sInstallRoot, sVersion);
					}
				}
			}
			catch{}
			return result;
		}
        #region IDisposable Members
        /// <summary>
        /// Releases the unmanaged resources used by the designer and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><b>true</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
        protected override void Dispose( bool disposing )
        {

            // Edit command handlers are detached before the VisualDesigner is disposed, so the IDE
            // no longer calls into it afterwards.
            if (disposing)
            {
                DisconnectEditCommands();
                if (visualDesigner != null)
                {
                    ((IDisposable)visualDesigner).Dispose();
                    visualDesigner = null;
                }
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
