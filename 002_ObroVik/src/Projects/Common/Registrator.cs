/*
 * Drives registration and unregistration of Office add-in projects from inside Visual Studio.
 * RegisterDallaRen or UnregisterDallaRen records the start project and the build mode, switches
 * the project's COM-registration setting and starts a rebuild. The DTE build events hooked in
 * ConnectToDTE then do the work: OnBuildProjConfigBegin prepares loader files, and after a build
 * with no failed projects OnBuildProjConfigDone stamps loader version resources, registers the
 * output and signs files. Registration runs in a throwaway AppDomain, where a proxy Registrator's
 * RegisterAssembly writes Office, smart tag and Excel registry entries and updates the loader
 * manifest. The static DTEHelperObject shares the DTE, the active project name and the error list
 * between these steps, and ConnectToDTE must run, with BusyCallback set, before any build.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.Diagnostics;
using System.Resources;
using System.Security.Policy;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.Win32;
using EnvDTE;
using EnvDTE80;
using System.Runtime.CompilerServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using System.ComponentModel;
using System.Configuration;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using ObroVik.MSO;
using Environment = System.Environment;

namespace ObroVik.Projects.Common {
	/// <summary>
	/// Derives from MarshalByRefObject so that OnBuildProjConfigDone can create a second instance
	/// inside a separate AppDomain and call RegisterAssembly on it through a proxy; the output
	/// assembly is loaded in that domain, which is unloaded afterwards. Implementing IWin32Window
	/// lets the instance itself be passed as the owner of message boxes and the progress form.
	/// </summary>
	[ComVisible(false)]
	public class Registrator : MarshalByRefObject, IWin32Window, IDisposable {
		/// <summary>
		/// Unknown means no register or unregister request is pending. RebuildProject sets Register
		/// or Unregister, and the start project's build-done handler resets it to Unknown. The
		/// value crosses into the child AppDomain as an int and is cast back in RegisterAssembly.
		/// </summary>
		[ComVisible(false)]
		public enum BuildMode { Unknown, Register, Unregister };
		/// <summary>
		/// Interface id passed to QueryService in GetService, so any service comes back as a plain
		/// IUnknown pointer before it is wrapped.
		/// </summary>
		private static readonly Guid IID_IUnknown = new Guid("{00000000-0000-0000-C000-000000000046}");

		/// <summary>
		/// Project kind identifiers matched against EnvDTE.Project.Kind. RebuildProject uses them
		/// as switch labels against an upper-cased kind, so their letters must stay upper-case or
		/// no case will match.
		/// </summary>
		public const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
		public const string VBProjectKind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
		public const string VCProjectKind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
		public const string JSharpProjectKind = "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
		public const string ChromeProjectKind = "{656346D9-4656-40DA-A068-22D5425D4639}";
		public const string DeploymentProjectKind = "{54435603-DBB4-11D2-8724-00A0C9A8B90C}";

		public const string CSharpProjectType = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
		public const string VBProjectType = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
		public const string VCProjectType = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
		public const string JSharpProjectType = "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
		public const string ChromeProjectType = "{656346D9-4656-40DA-A068-22D5425D4639}";

		private bool disposed;
		/// <summary>
		/// Settable from outside. The proxy created in the child domain receives the project here,
		/// and RegisterAssembly reads it to find the Visual Studio major version. Handle also
		/// depends on it and returns zero while it is null.
		/// </summary>
		private EnvDTE.Project targetProject;
		/// <summary>
		/// Set by RegisterDallaRen and UnregisterDallaRen and compared by unique name in
		/// IsStartProject. Only the build of this project shows progress and runs registration, and
		/// that build's done handler clears it back to null.
		/// </summary>
		private EnvDTE.Project startProject;
		/// <summary>
		/// Holds the DTE build-event source while subscribed. Connected reports whether it is set,
		/// and Dispose unsubscribes and clears it.
		/// </summary>
		private EnvDTE.BuildEvents dteBuildEvents;
		/// <summary>
		/// Turned on by a register or unregister request and turned off in the start project's
		/// build-done handler. The begin handler shows progress only while it is true and a build
		/// mode is set.
		/// </summary>
		private bool showProgress;
		/// <summary>
		/// Fallback progress window, created only when the Visual Studio threaded wait dialog
		/// cannot be started. The done handler advances it and then disposes it.
		/// </summary>
		private ProgressForm progressForm;
		private BuildMode buildMode;
		/// <summary>
		/// Set by ChromeRebuild when the COM-registration property cannot be set on the active
		/// configuration, in which case the request is kept as a post-build marker instead.
		/// GetRegisterOutputState, the Temp copy step and RegisterAssembly all read it.
		/// </summary>
		private bool prismBugMode;
		/// <summary>
		/// Invoked with true at build begin and with false at build done, with no null check, so it
		/// must be assigned before the events subscribed in ConnectToDTE fire.
		/// </summary>
		private RegistratorCallback_Delegate busyCallback;
		private bool expressEdition;
		private ErrorList errorListProvider;
		private IVsThreadedWaitDialogFactory dialogFactory;
		/// <summary>
		/// Wait dialog of the current request. While it is non-null the done handler sleeps instead
		/// of moving the fallback progress bar, and it ends the dialog when finished.
		/// </summary>
		private IVsThreadedWaitDialog2 vsProgressDialog;
		private IVsUIShell uiShell;
		private IVsStatusbar vsStatusBar;
		/// <summary>
		/// Passed to the proxy as an int. VSTOCompatible makes both build handlers and
		/// RegisterAssembly skip all loader and registration work, while InternetExplorer combined
		/// with the broker subtype or a broker reference takes the broker path.
		/// </summary>
		private OBDELIXRuntimeType runtimePrjType = OBDELIXRuntimeType.Unknown;
		/// <summary>
		/// Set by CleanDallaRen and cleared in the start project's build-done handler. IEBrokerApp
		/// marks a broker application build, which the done handler also treats as the build that
		/// carries a request.
		/// </summary>
		private OBDELIXRuntimeType runtimePrjSubType = OBDELIXRuntimeType.Unknown;
		/// <summary>
		/// Last segment of the DTE registry root, for example "16.0". It is compared with "7.1",
		/// "8.0" and "9.0" to choose tool names and regasm copies, and MajorVSVersion splits it.
		/// </summary>
		private string vsVersion = string.Empty;
		/// <summary>
		/// Last-write time in UTC of each project's primary output, keyed by project unique name
		/// and captured before the build. SignProject compares it with the time after the build to
		/// skip re-signing the manifest when the output did not change, and build-done clears the
		/// whole list.
		/// </summary>
		private Dictionary<string, DateTime> modificationTimeList = new Dictionary<string, DateTime>();

		public Registrator() { }

		public Registrator(OBDELIXRuntimeType runtimeType) {
			this.runtimePrjType = runtimeType;
		}

		public Registrator(OBDELIXRuntimeType runtimeType, bool expressEdition) {
			this.runtimePrjType = runtimeType;
			this.expressEdition = expressEdition;
		}

		/// <summary>
		/// Detaches the four build handlers that ConnectToDTE attached and disposes the shared
		/// error list. The disposed flag makes a repeated call do nothing except SuppressFinalize.
		/// </summary>
		public void Dispose() {
			if (!this.disposed) {
				this.disposed = true;
				if (this.dteBuildEvents != null) {
					this.dteBuildEvents.OnBuildBegin -= new _dispBuildEvents_OnBuildBeginEventHandler(this.dteBuildEvents_OnBuildBegin);
					this.dteBuildEvents.OnBuildDone -= new _dispBuildEvents_OnBuildDoneEventHandler(this.dteBuildEvents_OnBuildDone);
					this.dteBuildEvents.OnBuildProjConfigBegin -= new _dispBuildEvents_OnBuildProjConfigBeginEventHandler(this.dteBuildEvents_OnBuildProjConfigBegin);
					this.dteBuildEvents.OnBuildProjConfigDone -= new _dispBuildEvents_OnBuildProjConfigDoneEventHandler(this.dteBuildEvents_OnBuildProjConfigDone);
					this.dteBuildEvents = null;
				}
				if (this.errorListProvider != null) {
					this.errorListProvider.Dispose();
				}
			}
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Adapts the DTE main window handle to IWin32Window. GetHandlePtr reads the handle
		/// directly without creating a wrapper, and Registrator.Handle uses it so dialogs are owned
		/// by the Visual Studio main window.
		/// </summary>
		private class DTEWindow : IWin32Window {
			private IntPtr handle = IntPtr.Zero;
			private DTEWindow(EnvDTE.DTE dte) {
				this.handle = (IntPtr)dte.MainWindow.HWnd;
			}
			public IntPtr Handle {
				get { return this.handle; }
			}
			public static IWin32Window GetHandle(EnvDTE.DTE dte) {
				return new Registrator.DTEWindow(dte);
			}
			public static IntPtr GetHandlePtr(EnvDTE.DTE dte) {
				return (IntPtr)dte.MainWindow.HWnd;
			}
		}

		/// <summary>
		/// Message-pump imports used by DoWindowEvents; SetWindowLong is declared alongside them.
		/// </summary>
		[DllImport("User32.dll")]
		private static extern bool PeekMessage(IntPtr lpMsg, IntPtr hWnd, int wMsgFilterMin, int wMsgFilterMax, uint wRemoveMsg);
		[DllImport("user32.dll")]
		private static extern bool TranslateMessage(IntPtr lpMsg);
		[DllImport("user32.dll")]
		private static extern bool DispatchMessage(IntPtr lpMsg);
		[DllImport("user32.dll")]
		private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		/// <summary>
		/// Version-information reads used by GetLoaderVersion and UpdateFileProductVersion. The
		/// file name is marshaled as an ANSI string, while VerQueryValue takes its sub-block path
		/// as a wide string.
		/// </summary>
		[DllImport("version.dll", CharSet = CharSet.Ansi)]
		private static extern uint GetFileVersionInfoSize([MarshalAs(UnmanagedType.LPStr)] string lptstrFilename, out uint lpdwHandle);
		[DllImport("version.dll", CharSet = CharSet.Ansi)]
		private static extern bool GetFileVersionInfo([MarshalAs(UnmanagedType.LPStr)] string lptstrFilename, uint dwHandle, uint dwLen, IntPtr lpData);
		[DllImport("version.dll", CharSet = CharSet.Auto)]
		private static extern bool VerQueryValue(IntPtr pBlock, [MarshalAs(UnmanagedType.LPWStr)] string lpSubBlock, out IntPtr lplpBuffer, out uint puLen);

		/// <summary>
		/// Resource-update imports used by UpdateFileProductVersion to write a rebuilt version
		/// block back into a binary.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern IntPtr BeginUpdateResource(string pFileName, bool bDeleteExistingResources);
		[DllImport("kernel32.dll")]
		private static extern bool UpdateResource(IntPtr hUpdate, IntPtr lpType, IntPtr lpID, ushort wLanguage, IntPtr lpData, uint cbData);
		[DllImport("kernel32.dll")]
		private static extern bool EndUpdateResource(IntPtr hUpdate, bool fDiscard);
		[DllImport("kernel32.dll")]
		private static extern uint GetLastError();

		/// <summary>
		/// Mirrors the Win32 MSG layout field for field, so DoWindowEvents can size an unmanaged
		/// buffer for PeekMessage with Marshal.SizeOf.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class NativeMessage {
			public IntPtr hwnd;
			public int message;
			public IntPtr wParam;
			public IntPtr lParam;
			public int time;
			public NativePoint pt;
		}
		private struct NativePoint {
			public int x, y;
		}

		/// <summary>
		/// Office host flags, one bit each, so a module's SupportedApps value is a mask tested bit
		/// by bit. RegisterAddinModule walks the values by doubling from 1 to 2048, so a new member
		/// has to fit that sequence, and GetRegKey maps each value to its registry application key.
		/// </summary>
		private enum OBDELIXOfficeHostApp {
			ohaUnknown = 0x0,
			ohaExcel = 0x1,
			ohaWord = 0x2,
			ohaOutlook = 0x4,
			ohaPowerPoint = 0x8,
			ohaAccess = 0x10,
			ohaProject = 0x20,
			ohaFrontPage = 0x40,
			ohaMapPoint = 0x80,
			ohaVisio = 0x100,
			ohaPublisher = 0x200,
			ohaInfoPath = 0x400,
			ohaOneNote = 0x800
		};

		/// <summary>
		/// Owner handle for dialogs: the DTE main window of the target project, or zero while no
		/// target project is set.
		/// </summary>
		public IntPtr Handle {
			get {
				return (this.targetProject != null) ? Registrator.DTEWindow.GetHandlePtr(this.targetProject.DTE) : IntPtr.Zero;
			}
		}
		public bool Connected {
			get {
				return this.dteBuildEvents != null;
			}
		}
		public OBDELIXRuntimeType RuntimePrjType {
			get { return this.runtimePrjType; }
		}
		public bool ExpressEdition {
			get { return this.expressEdition; }
		}
		public EnvDTE.Project TargetProject {
			get { return this.targetProject; }
			set { this.targetProject = value; }
		}
		public RegistratorCallback_Delegate BusyCallback {
			get { return this.busyCallback; }
			set { this.busyCallback = value; }
		}
		public string Version {
			get { return this.vsVersion; }
			set { this.vsVersion = value; }
		}
		/// <summary>
		/// Leading number of vsVersion, so "16.0" gives 16. It throws while vsVersion is empty or
		/// not numeric, as before ConnectToDTE or the Version setter has set it. SignProject uses
		/// it to pick the manifest signing method.
		/// </summary>
		private int MajorVSVersion {
			get { return Convert.ToInt32(this.vsVersion.Split('.')[0]); }
		}

		/// <summary>
		/// Stores the shell services, takes vsVersion from the last segment of the DTE registry
		/// root, creates the shared error list once and subscribes to the four build events. A
		/// failure creating the error list is ignored and leaves error reporting off. A failure
		/// subscribing clears dteBuildEvents so Connected reads false, and the exception is
		/// rethrown. Each further call adds the handlers once more.
		/// </summary>
		public void ConnectToDTE(_DTE dte, IVsThreadedWaitDialogFactory dialogFactory, IVsUIShell uiShell, IVsStatusbar vsStatusBar) {
			DTEHelperObject.DTEInstance = dte as DTE2;
			this.dialogFactory = dialogFactory;
			this.uiShell = uiShell;
			this.vsStatusBar = vsStatusBar;
			this.vsVersion = dte.RegistryRoot;
			this.vsVersion = Path.GetFileName(this.vsVersion);
			if (this.errorListProvider == null) {
				try {
					this.errorListProvider = new ErrorList();
					DTEHelperObject.ErrorToolWindow = this.errorListProvider;
				}
				catch { }
			}
			this.dteBuildEvents = dte.Events.BuildEvents;
			try {
				this.dteBuildEvents.OnBuildBegin += new _dispBuildEvents_OnBuildBeginEventHandler(this.dteBuildEvents_OnBuildBegin);
				this.dteBuildEvents.OnBuildDone += new _dispBuildEvents_OnBuildDoneEventHandler(this.dteBuildEvents_OnBuildDone);
				this.dteBuildEvents.OnBuildProjConfigBegin += new _dispBuildEvents_OnBuildProjConfigBeginEventHandler(this.dteBuildEvents_OnBuildProjConfigBegin);
				this.dteBuildEvents.OnBuildProjConfigDone += new _dispBuildEvents_OnBuildProjConfigDoneEventHandler(this.dteBuildEvents_OnBuildProjConfigDone);
			}
			catch {
				this.dteBuildEvents = null;
				throw;
			}
		}
		/// <summary>
		/// Dispatches every message already queued for hwnd until PeekMessage finds none. The last
		/// argument removes each message from the queue, and the buffer, sized from NativeMessage,
		/// is freed in finally even if dispatching throws.
		/// </summary>
		private void DoWindowEvents(IntPtr hwnd) {
			IntPtr pNativeMessage = IntPtr.Zero;
			try {
				pNativeMessage = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeMessage)));
				while (Registrator.PeekMessage(pNativeMessage, hwnd, 0, 0, 1)) {
					Registrator.TranslateMessage(pNativeMessage);
					Registrator.DispatchMessage(pNativeMessage);
				}
			}
			finally {
				if (pNativeMessage != IntPtr.Zero) {
					Marshal.FreeHGlobal(pNativeMessage);
				}
			}
		}
		/// <summary>
		/// Shows text in the Visual Studio status bar unless the bar is frozen, then blocks the
		/// calling thread for half a second, so each status step stays on screen before the next
		/// one replaces it. Nothing happens when no status bar service was passed to ConnectToDTE.
		/// </summary>
		private void SetVsStatusText(string text) {
			if (this.vsStatusBar != null) {
				int fFrozen;
				this.vsStatusBar.IsFrozen(out fFrozen);
				if (fFrozen == 0) {
					this.vsStatusBar.SetText(text);
					System.Threading.Thread.Sleep(500);
				}
			}
		}

		/// <summary>
		/// True only when a start project is recorded and its unique name equals that of prj. A COM
		/// failure reading either name counts as false.
		/// </summary>
		private bool IsStartProject(EnvDTE.Project prj) {
			if (prj != null) {
				try {
					return this.startProject != null && this.startProject.UniqueName == prj.UniqueName;
				}
				catch (Exception) {
				}
			}
			return false;
		}

		#region Loader locking
		/// <summary>
		/// Passes this registrator to Utilities.IsLoaderLocked and ignores the result.
		/// </summary>
		private void CheckRunningHosts(OBDELIXRegistryKey hkcr) {
			Utilities.IsLoaderLocked((object)this);
		}
		#endregion Loader locking

		#region DTE events
		/// <summary>
		/// Runs before each project configuration builds. For projects that IsDallaRen accepts it
		/// sets the active project name for error reporting and, unless the runtime is VSTO
		/// compatible, computes the primary output. Broker and deployment projects stop there.
		/// Add-in projects get their output folder prepared: the output's timestamp is recorded, a
		/// locked loader folder is waited on, old loaders are deleted and current ones copied from
		/// the project's Loader folder. For the start project of a request it also opens the
		/// progress UI.
		/// </summary>
		private void dteBuildEvents_OnBuildProjConfigBegin(string projectUniqueName, string ProjectConfig, string Platform, string SolutionConfig) {
			EnvDTE.Project project = null;
			string primaryOutput = string.Empty;
			string intermediateDir = string.Empty;
			bool brokerApp;
			bool deploymentAssembly;

			try {
				// Get a reference to the project name.
				if (this.IsDallaRen(projectUniqueName, out project, out brokerApp, out deploymentAssembly)) {
					DTEHelperObject.ActiveUniqueProjectName = project.UniqueName;
					if (this.runtimePrjType != OBDELIXRuntimeType.VSTOCompatible) {
						if (this.runtimePrjType == OBDELIXRuntimeType.InternetExplorer && (this.runtimePrjSubType == OBDELIXRuntimeType.IEBrokerApp || brokerApp)) {
							// For broker applications and deployment assemblies this handler only
							// computes the output path and does no loader preparation.
							primaryOutput = GetPrimaryOutput(project, out intermediateDir);
						}
						else if (deploymentAssembly) {
							primaryOutput = GetPrimaryOutput(project, out intermediateDir);
						}
						else {

							string projectFolder = string.Empty;
							string appPath = string.Empty;

							primaryOutput = GetPrimaryOutput(project, out intermediateDir);
							// The timestamp of the existing output is taken before the build
							// overwrites it, and SignProject later compares it with the post-build
							// time to see whether the output changed. On a first build there is no
							// file and so no entry.
							if (File.Exists(primaryOutput)) {
								if (this.modificationTimeList.ContainsKey(projectUniqueName))
									this.modificationTimeList[projectUniqueName] = File.GetLastWriteTimeUtc(primaryOutput);
								else
									this.modificationTimeList.Add(projectUniqueName, File.GetLastWriteTimeUtc(primaryOutput));
							}

							projectFolder = Path.GetDirectoryName(primaryOutput);
							string msg = "Visual Studio cannot access the '{0}' project because it is being used by another process.\r\nPlease close running Office application(s) to continue.";
							// Keeps asking while Utilities.IsLoaderLocked reports the output
							// folder in use. Retry checks again; Ignore goes on with the build
							// even though the folder may still be locked.
							while (Utilities.IsLoaderLocked(projectFolder)) {
								string result = Utilities.MessageBox(this, FormStartPosition.CenterParent, string.Format(msg, project.Name), "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.RetryIgnore, MessageBoxExIcon.Information);
								if (result == "Ignore")
									break;
							}

							// Removes every adxloader* file from the output folder; a file that
							// cannot be deleted is left and the loop goes on. The copy step
							// further down puts loaders back from the project's Loader folder.
							if (Directory.Exists(projectFolder)) {
								string[] loaders = Directory.GetFiles(projectFolder, "adxloader*");
								for (int i = 0; i < loaders.Length; i++) {
									try {
										File.Delete(loaders[i]);
									}
									catch { }
								}

							}

							string temporaryPath = this.GetProjectFolder(project);

							// Runs for the VC project kind, deleting every .tlog file in the
							// project folder and all its subfolders; files that cannot be deleted
							// are skipped.
							if (!Utilities.CompareOBDELIXStrings(project.Kind, Registrator.ChromeProjectKind) && Utilities.CompareOBDELIXStrings(project.Kind, Registrator.VCProjectKind)) {
								string[] tlog = Directory.GetFiles(temporaryPath, "*.tlog", SearchOption.AllDirectories);
								if (tlog != null && tlog.Length > 0) {
									for (int i = 0; i < tlog.Length; i++) {
										try {
											File.Delete(tlog[i]);
										}
										catch { }
									}
								}
							}

							string assemblyName = Path.GetFileNameWithoutExtension(primaryOutput);
							// Loader preparation happens only when the project has a Loader
							// folder. Loaders named for an earlier assembly name are renamed to
							// the current one, a 64-bit copy is added next to each 32-bit loader,
							// and the loader version is checked.
							if (Directory.Exists(Path.Combine(temporaryPath, "Loader"))) {
								this.CheckRenamedXllAssembly(temporaryPath, "adxloader", assemblyName);
								this.CheckRenamedXllAssembly(temporaryPath, "adxloader64", assemblyName);

								this.CheckX64Support(Path.Combine(temporaryPath, "Loader"), assemblyName);

								string signingXmlPath = Path.Combine(temporaryPath, project.Name + ".sign");
								bool signingEnabled = this.IsSigningEnabled(signingXmlPath);
								// The version check runs for a register request, or when no
								// request is pending and the .sign file enables signing; an
								// unregister request never triggers it. The second
								// IsSigningEnabled call reads the same file again and decides
								// whether CheckLoaderVersion asks before replacing.
								if (this.buildMode == BuildMode.Register || (this.buildMode != BuildMode.Unregister && signingEnabled)) {
									this.CheckLoaderVersion(Path.Combine(temporaryPath, "Loader"), assemblyName, this.IsSigningEnabled(signingXmlPath));
								}

								// Copies each loader from the Loader folder into the output
								// folder, creating that folder if needed. Existing files are not
								// overwritten, so a loader whose earlier deletion failed is left
								// as it was.
								string projectFolderTmp = projectFolder;
								// Copy loaders to the output folder
								string[] loaderTmpArray = Directory.GetFiles(Path.Combine(temporaryPath, "Loader"), "adxloader*");
								for (int i = 0; i < loaderTmpArray.Length; i++) {
									projectFolder = Path.Combine(projectFolderTmp, Path.GetFileName(loaderTmpArray[i]));
									if (!File.Exists(projectFolder)) {
										if (!Directory.Exists(projectFolderTmp))
											Directory.CreateDirectory(projectFolderTmp);
										File.Copy(loaderTmpArray[i], projectFolder);
									}
								}
							}

							// Progress appears only for the start project of a pending register or
							// unregister request. The Visual Studio threaded wait dialog is tried
							// first; when no factory was given or the dialog does not start with
							// S_OK, a ProgressForm is created instead.
							if (this.showProgress && this.buildMode != BuildMode.Unknown) {
								if (IsStartProject(project)) {
									bool createWaitDialog = false;
									string waitDialogText = "The '" + project.Name + "' project is being " + (this.buildMode == BuildMode.Register ? "registered" : "unregistered") + ".";
									if (this.dialogFactory != null) {
										vsProgressDialog = null;
										this.dialogFactory.CreateInstance(out vsProgressDialog);
										if (vsProgressDialog != null && vsProgressDialog.StartWaitDialog("ObroVik for Microsoft Office and .NET", waitDialogText, "Please wait...", null, waitDialogText, 0, false, true) == VSConstants.S_OK) {
											createWaitDialog = true;
											System.Threading.Thread.Sleep(1000);
										}
									}
									if (!createWaitDialog) {
										waitDialogText += "..";
										this.progressForm = new ProgressForm();
										this.progressForm.Text = "ObroVik for Microsoft Office and .NET";
										this.progressForm.ProgressLabel.Text = waitDialogText;

										WinAPI.RECT dteMainWindowRect;
										WinAPI.GetWindowRect(project.DTE.MainWindow.HWnd, out dteMainWindowRect);
										// Centres the form over the Visual Studio main window. For
										// a window spanning x from 100 to 1100 and a form 400
										// wide, Left is 100 + 500 - 200 = 400; the vertical
										// position is computed the same way.
										this.progressForm.Location = new Point(dteMainWindowRect.Left + (dteMainWindowRect.Right - dteMainWindowRect.Left) / 2 - this.progressForm.Width / 2, dteMainWindowRect.Top + (dteMainWindowRect.Bottom - dteMainWindowRect.Top) / 2 - this.progressForm.Height / 2);
										this.progressForm.Show(this);
										System.Windows.Forms.ProgressBar pBar = this.progressForm.Progress;
										// The bar moves one step per stage: once here, then once
										// before and once after registration in the done handler.
										pBar.Value = pBar.Value + 1;
										this.progressForm.Update();
									}
								}
							}

						}
					}
				}
			}
			catch (BadImageFormatException bef) {
				// A bad image is reported only while a request is pending and CheckForPlatform
				// accepts the platform. For a C# or VB project set to a platform other than Any
				// CPU, CheckForPlatform shows its own warning during this call and returns false,
				// so nothing is logged.
				if (this.buildMode != BuildMode.Unknown && this.CheckForPlatform(project, true)) {
					PackageLogger.LogAndMessage(this, bef);
				}
				return;
			}
			catch (Exception ex) {
				// A BadImageFormatException wrapped as the inner exception is treated like a
				// direct one; any other failure is logged and shown to the user.
				primaryOutput = string.Empty;
				intermediateDir = string.Empty;
				if (ex.InnerException != null) {
					if (ex.InnerException is BadImageFormatException) {
						if (this.buildMode == BuildMode.Unknown || !this.CheckForPlatform(project, true)) {
							return;
						}
					}
				}
				PackageLogger.LogAndMessage(this, ex);
			}
			finally {
				// The active project name is cleared whatever happens, so ErrorList drops reports
				// until the next handler sets a name again.
				DTEHelperObject.ActiveUniqueProjectName = string.Empty;
			}
		}

		/// <summary>
		/// Runs after each project configuration builds. It goes on only for projects that
		/// IsDallaRen accepts and only when the last build had no failed projects. Broker apps
		/// register their broker GUID and are signed, deployment assemblies are signed, and add-in
		/// outputs that built get their loaders' version resources aligned with the assembly. For
		/// the build carrying a request, the output is then registered in a separate AppDomain and
		/// signed, and the request's one-shot state is cleared in finally.
		/// </summary>
		private void dteBuildEvents_OnBuildProjConfigDone(string projectUniqueName, string ProjectConfig, string Platform, string SolutionConfig, bool Success) {
			bool buildProject = false;
			bool brokerApp;
			bool deploymentAssembly;
			string primaryOutput = string.Empty;
			string intermediateDir = string.Empty;

			EnvDTE.Project project = null;

			try {
				if (this.IsDallaRen(projectUniqueName, out project, out brokerApp, out deploymentAssembly)) {
					DTEHelperObject.ActiveUniqueProjectName = project.UniqueName;
					// buildProject marks the build that carries a request. It decides both whether
					// registration runs below and whether the request state is reset in finally.
					if (this.IsStartProject(project) || this.runtimePrjSubType == OBDELIXRuntimeType.IEBrokerApp) {
						buildProject = true;
					}

					// LastBuildInfo counts the projects that failed in the last build, so zero
					// means none failed.
					if (((project.DTE.Solution as Solution2).SolutionBuild as SolutionBuild2).LastBuildInfo == 0) {
						if (this.runtimePrjType != OBDELIXRuntimeType.VSTOCompatible) {
							if (this.runtimePrjType == OBDELIXRuntimeType.InternetExplorer && (this.runtimePrjSubType == OBDELIXRuntimeType.IEBrokerApp || brokerApp)) {

								primaryOutput = GetPrimaryOutput(project, out intermediateDir);
								if (File.Exists(primaryOutput)) {
									string brokerGUID = string.Empty;

									string appNameWithExtension = Path.GetFileName(primaryOutput);
									string primaryOutputDir = Path.GetDirectoryName(primaryOutput);

									// The broker GUID comes from the BROKER_GUID app setting in
									// the executable's .config file; a missing key or unreadable
									// file leaves it empty and skips registration. Constructing a
									// Guid from it throws on a malformed value, and the outer
									// catch logs that.
									if (File.Exists(Path.Combine(primaryOutputDir, appNameWithExtension + ".config"))) {
										try {
											brokerGUID = System.Configuration.ConfigurationManager.OpenExeConfiguration(primaryOutput).AppSettings.Settings["BROKER_GUID"].Value;
										}
										catch (Exception) { }

										if (!string.IsNullOrEmpty(brokerGUID)) {
											new Guid(brokerGUID);
											if (this.CheckForPermissions()) {
												Utilities.RegisterBrokerApp(brokerGUID, appNameWithExtension, primaryOutputDir);
											}
										}
									}

									// The broker executable is signed without loader handling,
									// whether or not a broker GUID was registered.
									this.SignProject(project, GetProjectFolder(project), primaryOutput, intermediateDir, false);
								}
							}
							else if (deploymentAssembly) {
								primaryOutput = GetPrimaryOutput(project, out intermediateDir);
								this.SignProject(project, GetProjectFolder(project), primaryOutput, intermediateDir, false);
							}
							else {

								primaryOutput = GetPrimaryOutput(project, out intermediateDir);
								// Nothing in this branch runs unless the output exists and this
								// configuration's build succeeded.
								if (File.Exists(primaryOutput) && Success) {
									bool isManagedAssembly = true;

									string assemblyVer = string.Empty;
									try {
										// GetAssemblyName reads the assembly identity without
										// loading it into this domain, and ToString(4) gives all
										// four parts, such as 1.2.0.0. A file that is not a
										// managed assembly throws, which skips the loader
										// stamping, while the registration step below still runs.
										assemblyVer = AssemblyName.GetAssemblyName(primaryOutput).Version.ToString(4);
									}
									catch (Exception) {
										isManagedAssembly = false;
									}

									if (isManagedAssembly) {
										string projectFolder = this.GetProjectFolder(project);
										string primaryOutputDir = Path.GetDirectoryName(primaryOutput);
										if (Directory.Exists(Path.Combine(projectFolder, "Loader"))) {
											bool needUpdate = false;
											string newCompanyName, newProductName, newCopyright, newDescription;
											string[] loaders = Directory.GetFiles(Path.Combine(projectFolder, "Loader"), "adxloader*");
											if (loaders.Length > 0) {
												bool assemblyResult;

												VersionResource versionResource = new VersionResource();
												versionResource.Language = ResourceUtil.NEUTRALLANGID;
												assemblyResult = LoadAssemblyDetails(primaryOutput, out newCompanyName, out newProductName, out newCopyright, out newDescription);

												for (int i = 0; i < loaders.Length; i++) {

													needUpdate = false;

													string newFilePath = Path.Combine(primaryOutputDir, Path.GetFileName(loaders[i]));

													string curCompanyName = string.Empty;
													string curProductName = string.Empty;
													string curCopyright = string.Empty;
													string curDescription = string.Empty;

													try {
														// Only .dll loaders are stamped; other files matched
														// by adxloader* keep needUpdate false and are not
														// copied.
														if (Path.GetExtension(loaders[i]).Equals(".dll", StringComparison.OrdinalIgnoreCase)) {
															versionResource.LoadFrom(loaders[i]);
															StringFileInfo sf = (StringFileInfo)versionResource["StringFileInfo"];
															string curFileVersion = sf.Default.Strings["ProductVersion"].StringValue;
															if (sf.Default.Strings.ContainsKey("CompanyName"))
																curCompanyName = sf.Default["CompanyName"];
															if (sf.Default.Strings.ContainsKey("ProductName"))
																curProductName = sf.Default["ProductName"];
															if (sf.Default.Strings.ContainsKey("LegalCopyright"))
																curCopyright = sf.Default["LegalCopyright"];
															if (sf.Default.Strings.ContainsKey("FileDescription"))
																curDescription = sf.Default["FileDescription"];

															if (versionResource.ProductVersion != assemblyVer || curFileVersion != assemblyVer) {
																if (!Signer.IsBinaryFileUnsigned(loaders[i], false))
																	Signer.RemoveSignatureFromBinaryFile(loaders[i]);

																versionResource.ProductVersion = assemblyVer;
																sf["ProductVersion"] = assemblyVer;
																needUpdate = true;
															}

															// The text fields are replaced only when the
															// assembly's own details could be read and at least
															// one of the four differs; all four are then written
															// together.
															if (assemblyResult) {
																if (curCompanyName != newCompanyName
																	|| curProductName != newProductName
																	|| curCopyright != newCopyright
																	|| curDescription != newDescription) {
																	sf["CompanyName"] = newCompanyName;
																	sf["ProductName"] = newProductName;
																	sf["LegalCopyright"] = newCopyright;
																	sf["FileDescription"] = newDescription;
																	needUpdate = true;
																}
															}

															if (needUpdate)
																versionResource.SaveTo(loaders[i]);
														}
														// A stamped loader overwrites the copy in the output
														// folder, so the output carries the new version.
														// Loaders that needed no change keep the copy the
														// begin handler placed there, and a failure for one
														// loader is ignored while the loop goes on.
														if (needUpdate) {
															projectFolder = Path.GetDirectoryName(newFilePath);
															if (!Directory.Exists(projectFolder))
																Directory.CreateDirectory(projectFolder);
															File.Copy(loaders[i], newFilePath, true);
														}
													}
													catch (Exception) { }
												}
											}
										}
									}

									// The registration steps up to the success message run only
									// for the build carrying the request; other accepted projects
									// are just signed, in the else branch below.
									if (buildProject) {
										if (vsProgressDialog != null) {
											System.Threading.Thread.Sleep(1000);
										}
										else if (progressForm != null) {
											System.Windows.Forms.ProgressBar pBar = this.progressForm.Progress;
											pBar.Value = pBar.Value + 1;
											this.progressForm.Update();
										}

										if (buildMode != BuildMode.Unknown) {
											this.SetVsStatusText(string.Format("{0} {1}...", this.buildMode == BuildMode.Register ? "Registering" : "Unregistering", Path.GetFileName(primaryOutput)));
										}

										// The output is loaded in a new AppDomain whose
										// application base is the output folder, so the assembly
										// files loaded there are released when the domain is
										// unloaded in finally. From Visual Studio major version
										// 10, probing of that base is turned off and
										// RegisterAssembly resolves dependencies through
										// DependencyResolveEventHandler instead.
										Evidence evidence = null;
										AppDomain domain = null;
										AppDomain defaultDomain = null;
										AppDomainSetup domainSetup = new AppDomainSetup();
										string domainName = "adxregistrator";
										string projectFolder = GetProjectFolder(project);

										try {
											string selectedConfiguration = (project.DTE.Solution as Solution2).SolutionBuild.ActiveConfiguration.Name;
											string assemblyName = Path.GetFileNameWithoutExtension(primaryOutput);
											defaultDomain = AppDomain.CurrentDomain;
											// While the proxy is created, every failed assembly
											// resolution in the current domain is answered with
											// this assembly, so the Registrator type loaded into
											// the child domain from its file can be matched when
											// the proxy is unwrapped here. The handler is removed
											// again in finally.
											defaultDomain.AssemblyResolve += new ResolveEventHandler(Registrator.AssemblyResolveEventHandler);
											domainSetup.ApplicationBase = Path.GetDirectoryName(primaryOutput);
											if (this.GetMajorVSVersion(project) >= 10)
												domainSetup.DisallowApplicationBaseProbing = true;

											domain = AppDomain.CreateDomain(domainName, evidence, domainSetup);
											if (domain == null)
												throw new ApplicationException("Unable to create AppDomain for the Primary Output.");
											// The proxy is a second Registrator created from this
											// assembly's file inside the child domain. Only the VS
											// version and the target project are set on it;
											// everything else travels as RegisterAssembly
											// arguments, with enums passed as ints.
											Registrator proxy = domain.CreateInstanceFromAndUnwrap(Assembly.GetAssembly(typeof(Registrator)).Location, typeof(Registrator).FullName) as Registrator;
											if (proxy != null) {
												proxy.Version = this.vsVersion;
												proxy.TargetProject = project;
												// RegisterAssembly returns its failure instead of
												// throwing. An IOException inside it ends the
												// handler quietly, skipping signing and the success
												// message; finally still closes the domain and the
												// progress UI, and the outer finally resets the
												// request.
												Exception error = proxy.RegisterAssembly((int)this.runtimePrjType, (int)this.buildMode, projectFolder, selectedConfiguration, primaryOutput, project.Kind, project.FullName, this.GetRegisterOutputState(project), this.prismBugMode, this.expressEdition);
												if (error != null) {
													if (error.InnerException != null && error.InnerException is IOException) {
														return;
													}
													throw error;
												}

												// Signing comes after registration because
												// RegisterAssembly may rewrite the loader manifest
												// in the output folder, which SignProject then
												// signs.
												this.SignProject(project, projectFolder, primaryOutput, intermediateDir, true);
											}
											else {
												throw new ApplicationException("Unable to create proxy for the Registrator class.");
											}
										}
										finally {
											if (defaultDomain != null)
												defaultDomain.AssemblyResolve -= new ResolveEventHandler(Registrator.AssemblyResolveEventHandler);
											// Unloading the domain releases the output assembly
											// the proxy loaded.
											if (domain != null)
												AppDomain.Unload(domain);

											if (vsProgressDialog != null) {
												System.Threading.Thread.Sleep(1000);
											}
											else if (this.progressForm != null) {
												System.Windows.Forms.ProgressBar pBar = this.progressForm.Progress;
												pBar.Value = pBar.Value + 1;
												this.progressForm.Update();
											}

											// For Chrome projects in emulation mode, VC projects
											// and express editions, every .dll in the output
											// folder is copied to the project's Temp folder. The
											// next registration unregisters the copy found there
											// before registering the new build (see
											// PreRegisterAssembly and RegisterAssembly), so the
											// Temp copy stands for what is currently registered.
											if ((Utilities.CompareOBDELIXStrings(project.Kind, Registrator.ChromeProjectKind) && this.prismBugMode)
												|| Utilities.CompareOBDELIXStrings(project.Kind, Registrator.VCProjectKind) || this.expressEdition) {
												string destPath = Path.Combine(projectFolder, "Temp");
												if (!Directory.Exists(destPath)) {
													Directory.CreateDirectory(destPath);
												}
												if (Directory.Exists(destPath)) {
													string[] dllFiles = Directory.GetFiles(Path.GetDirectoryName(primaryOutput), "*.dll");
													for (int i = 0; i < dllFiles.Length; i++) {
														try {
															File.Copy(dllFiles[i], Path.Combine(destPath, Path.GetFileName(dllFiles[i])), true);
														}
														catch { }
													}
												}
											}

											// The wait dialog or fallback form is closed here. The
											// outer finally repeats this step; the form is already
											// null by then, but the dialog is still referenced, so
											// EndWaitDialog is called there once more.
											if (vsProgressDialog != null) {
												vsProgressDialog.EndWaitDialog(out int pResult);
											}
											else if (this.progressForm != null) {
												this.progressForm.Dispose();
												this.progressForm = null;
											}
										}

										// The success message appears only for a register or
										// unregister request; a broker-subtype build with no
										// request finishes silently.
										if (this.buildMode != BuildMode.Unknown) {
											string message = "The ObroVik project " + ((this.buildMode == BuildMode.Register) ? "registration" : "unregistration") + " succeeded.";
											Utilities.MessageBox(this, FormStartPosition.CenterParent, message, "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Information);
										}
									}
									else {
										// Accepted projects that do not carry the request are
										// still signed with loader support after each successful
										// build.
										this.SignProject(project, GetProjectFolder(project), primaryOutput, intermediateDir, true);
									}
								}
							}
						}
					}
				}
			}
			catch (BadImageFormatException bef) {
				// Same reporting rules as in the begin handler.
				if (this.buildMode != BuildMode.Unknown && this.CheckForPlatform(project, true)) {
					PackageLogger.LogAndMessage(this, bef);
				}
				return;
			}
			catch (Exception ex) {
				if (ex.InnerException != null) {
					if (ex.InnerException is BadImageFormatException) {
						if (this.buildMode == BuildMode.Unknown || !this.CheckForPlatform(project, true)) {
							return;
						}
					}
				}
				PackageLogger.LogAndMessage(this, ex);
			}
			finally {
				// Resets the one-shot request after the build that carried it: the progress flag,
				// build mode, start project and subtype go back to defaults and any progress UI is
				// closed. Builds of other projects leave the request pending.
				if (buildProject) {
					this.showProgress = false;
					this.buildMode = BuildMode.Unknown;

					if (vsProgressDialog != null) {
						vsProgressDialog.EndWaitDialog(out int pResult);
					}
					else if (this.progressForm != null) {
						this.progressForm.Dispose();
						this.progressForm = null;
					}
					DTEHelperObject.ActiveUniqueProjectName = string.Empty;

					this.startProject = null;
					this.runtimePrjSubType = OBDELIXRuntimeType.Unknown;
				}
			}
		}

		private bool LoadAssemblyDetails(string assemblyPath, out string companyName, out string productName, out string copyrights, out string description) {
			companyName = string.Empty;
			productName = string.Empty;
			copyrights = string.Empty;
			description = string.Empty;
			try {
				VersionResource version = new VersionResource();
				version.Language = ResourceUtil.NEUTRALLANGID;
				version.LoadFrom(assemblyPath);
				StringFileInfo stringVersion = (StringFileInfo)version["StringFileInfo"];
				companyName = stringVersion["CompanyName"];
				description = stringVersion["FileDescription"];
				productName = stringVersion["ProductName"];
				copyrights = stringVersion["LegalCopyright"];
			}
			catch (Exception) {
				return false;
			}
			return true;
		}
		#endregion DTE events

		/// <summary>
		/// Convenience form that returns the parsed manifest, or null when extraction or parsing
		/// failed, dropping the error.
		/// </summary>
		private XmlDocument GetPEFileManifest(string fileName) {
			XmlDocument applicationXmlManifest;
			Exception error;
			GetPEFileManifest(fileName, out applicationXmlManifest, out error);
			return applicationXmlManifest;
		}
		/// <summary>
		/// Extracts the application manifest embedded in a PE file by loading the System.Deployment
		/// 4.0 assembly and calling its internal SystemUtils.GetManifestFromPEResources through
		/// reflection. The bytes are decoded with byte-order-mark detection, trimmed and parsed as
		/// XML. Any failure, including a file with no manifest resource, returns false with the
		/// exception in error.
		/// </summary>
		private bool GetPEFileManifest(string fileName, out XmlDocument applicationXmlManifest, out Exception error) {
			error = null;
			applicationXmlManifest = null;
			try {
				object systemUtilsType = Activator.CreateInstance(Assembly.Load("System.Deployment, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a").GetType("System.Deployment.Application.Win32InterOp.SystemUtils"));
				byte[] buffer1 = systemUtilsType.GetType().InvokeMember("GetManifestFromPEResources", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, systemUtilsType, new object[] { fileName }) as byte[];
				string applicationManifest = string.Empty;
				using (MemoryStream memoryStream = new MemoryStream(buffer1)) {
					using (StreamReader reader = new StreamReader(memoryStream, true)) {
						applicationManifest = reader.ReadToEnd().Trim();
					}
				}
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(applicationManifest);
				applicationXmlManifest = doc;
				error = null;
				return true;
			}
			catch (Exception x) {
				error = x;
				applicationXmlManifest = null;
				return false;
			}
		}

		#region IServiceProvider
		/// <summary>
		/// Asks a COM service provider for a service by GUID as IUnknown and wraps the pointer in a
		/// runtime-callable wrapper. The raw pointer is released after wrapping, because the
		/// wrapper holds its own reference. A failing HRESULT becomes an exception that is
		/// swallowed, so callers see null for any failure, just as when the object is not a service
		/// provider.
		/// </summary>
		public object GetService(object serviceProviderObject, Guid guid) {
			int hResult = 0;
			IntPtr IUnknownPtr;
			Guid serviceGuid = guid;
			Guid interfaceGuid = IID_IUnknown;
			object serviceObject = null;
			try {
				Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = serviceProviderObject as Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
				if (serviceProvider != null) {
					hResult = serviceProvider.QueryService(ref serviceGuid, ref interfaceGuid, out IUnknownPtr);
					if (hResult != 0) {
						Marshal.ThrowExceptionForHR(hResult);
					}
					else if (!IUnknownPtr.Equals(IntPtr.Zero)) {
						serviceObject = Marshal.GetObjectForIUnknown(IUnknownPtr);
						Marshal.Release(IUnknownPtr);
					}
				}
			}
			catch (Exception) { }
			return serviceObject;
		}
		/// <summary>
		/// Looks the service up through the DTE object first and falls back to
		/// Package.GetGlobalService; errors give null.
		/// </summary>
		public object GetService(Type serviceType) {
			object service = null;
			try {
				if (DTEHelperObject.DTEInstance != null) {
					service = this.GetService(DTEHelperObject.DTEInstance, serviceType.GUID);
				}
				if (service == null) {
					service = Package.GetGlobalService(serviceType);
				}
			}
			catch (Exception) { }
			return service;
		}
		/// <summary>
		/// Maps a project unique name to its hierarchy through the solution service; an empty name
		/// or any failure yields null.
		/// </summary>
		private IVsHierarchy GetHierarchy(string projectPath) {
			if (string.IsNullOrEmpty(projectPath))
				return null;

			IVsHierarchy hierarchy = null;
			try {
				IVsSolution vsSolution = this.GetService(typeof(SVsSolution)) as IVsSolution;
				vsSolution.GetProjectOfUniqueName(projectPath, out hierarchy);
			}
			catch (Exception) { }
			return hierarchy;
		}
		/// <summary>
		/// Reads the automation object of the hierarchy root. With throwOnError false a failing
		/// HRESULT is ignored, and the result is null unless the call still produced an
		/// EnvDTE.Project.
		/// </summary>
		private EnvDTE.Project GetProject(IVsHierarchy hierarchy, bool throwOnError) {
			object projectObject;
			if (throwOnError) ErrorHandler.ThrowOnFailure(hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out projectObject));
			else hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out projectObject);
			return projectObject as EnvDTE.Project;
		}
		#endregion IServiceProvider

		/// <summary>
		/// Classifies a project by its reference names. A broker reference sets brokerApp and makes
		/// the result false. A reference to one of the three 2005 module assemblies, with adxloader
		/// files in the project's Loader folder, makes it true and clears deploymentAssembly.
		/// Otherwise an IE reference with loaders makes it false, and a deployment reference alone
		/// makes it true. Any exception returns false, keeping the out flags found so far.
		/// </summary>
		private bool IsDallaRen(string projectUniqueName, out EnvDTE.Project project, out bool brokerApp, out bool deploymentAssembly) {
			project = null;
			brokerApp = false;
			deploymentAssembly = false;

			bool retVal = false;

			IVsHierarchy hierarchyItem = this.GetHierarchy(projectUniqueName);
			if (hierarchyItem != null) {
				project = this.GetProject(hierarchyItem, false);
				if (project != null) {
					try {
						ArrayList referenceList = Utilities.GetReferenceList(project);
						if (referenceList.Count > 0) {
							string brokerAppReference;
							bool ieProject = false;
							bool primaryOutputProject = false;
							for (int i = 0; i < referenceList.Count; i++) {
								brokerAppReference = (string)referenceList[i];
								// Prefixes are matched case-insensitively at the start of each
								// reference name. The broker prefix is tested inside the IE branch
								// because it begins with the IE prefix.
								if (brokerAppReference.StartsWith("ObroVik.IE", StringComparison.OrdinalIgnoreCase)) {
									if (brokerAppReference.StartsWith("ObroVik.IE.Broker", StringComparison.OrdinalIgnoreCase)) {
										brokerApp = true;
									}
									else {
										string folder = Path.GetDirectoryName(project.FullName);
										if (Directory.Exists(Path.Combine(folder, "Loader"))) {
											ieProject = Directory.GetFiles(Path.Combine(folder, "Loader"), "adxloader*", SearchOption.TopDirectoryOnly).Length != 0;
										}
									}
								}
								else if (brokerAppReference.StartsWith("ObroVik.MSO.2005", StringComparison.OrdinalIgnoreCase)
									|| brokerAppReference.StartsWith("ObroVik.RTD.2005", StringComparison.OrdinalIgnoreCase)
									|| brokerAppReference.StartsWith("ObroVik.SmartTag.2005", StringComparison.OrdinalIgnoreCase)) {
									string folder = Path.GetDirectoryName(project.FullName);
									if (Directory.Exists(Path.Combine(folder, "Loader"))) {
										primaryOutputProject = Directory.GetFiles(Path.Combine(folder, "Loader"), "adxloader*", SearchOption.TopDirectoryOnly).Length != 0;
									}
								}
								else if (brokerAppReference.StartsWith("ObroVik.Deployment", StringComparison.OrdinalIgnoreCase)) {
									deploymentAssembly = true;
								}
							}

							if (!brokerApp) {
								if (primaryOutputProject) {
									deploymentAssembly = false;
									retVal = true;
								}
								else if (!ieProject) {
									retVal = deploymentAssembly;
								}
							}
						}
					}
					catch (Exception) { }
				}
			}

			return retVal;
		}
		/// <summary>
		/// Probes write access by creating and deleting a CheckForPermissions key, first under
		/// HKEY_CLASSES_ROOT\CLSID and, only if that works, under HKLM\Software\Classes\CLSID. The
		/// flag is cleared whenever a probe key is created, so ending with it set means a probe
		/// failed: a warning asks for an elevated Visual Studio and false is returned. True comes
		/// back only when both probes succeed.
		/// </summary>
		private bool CheckForPermissions() {
			bool userAccessAllowed = true;
			try {
				using (RegistryKey hkcr = Registry.ClassesRoot.OpenSubKey("CLSID", true)) {
					if (hkcr != null) {
						using (RegistryKey checkForPermission = hkcr.CreateSubKey("CheckForPermissions")) {
							if (checkForPermission != null) {
								userAccessAllowed = false;
							}
						}
						if (!userAccessAllowed) {
							hkcr.DeleteSubKey("CheckForPermissions", false);
						}
					}
				}
			}
			catch { }
			if (!userAccessAllowed) {
				userAccessAllowed = true;
				try {
					using (RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software\\Classes\\CLSID", true)) {
						if (hklm != null) {
							using (RegistryKey checkForPermission = hklm.CreateSubKey("CheckForPermissions")) {
								if (checkForPermission != null) {
									userAccessAllowed = false;
								}
							}
							if (!userAccessAllowed) {
								hklm.DeleteSubKey("CheckForPermissions", false);
							}
						}
					}
				}
				catch { }
			}
			if (userAccessAllowed) {
				Utilities.MessageBox(this, "Requested registry access is not allowed.\r\nPlease make sure you're running Visual Studio using the 'Run as administrator' command.", "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Warning);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Returns false only for C# or VB projects whose active platform is something other than
		/// Any CPU, such as x86, after warning about it when asked to. Other project kinds, missing
		/// configurations and any COM error count as acceptable and give true.
		/// </summary>
		private bool CheckForPlatform(EnvDTE.Project project, bool showWarning) {
			if (project != null) {
				try {
					if (project != null) {
						if (project.ConfigurationManager != null
							&& project.ConfigurationManager.ActiveConfiguration != null) {

							if (Utilities.CompareOBDELIXStrings(project.Kind, Registrator.CSharpProjectKind)
								|| Utilities.CompareOBDELIXStrings(project.Kind, Registrator.VBProjectKind)) {
								string platformName = project.ConfigurationManager.ActiveConfiguration.PlatformName;

								if (!string.IsNullOrEmpty(platformName) && !platformName.Equals("Any CPU", StringComparison.InvariantCultureIgnoreCase)) {
									if (showWarning) {
										MessageBox.Show(this, "You've chosen to register this project for the " + platformName + " platform. " +
											"Please note that ObroVik provides special means to register and load add-ins built for the Any CPU platform. " +
											"Such add-ins are bit-insensitive and they can be loaded by all Office versions including 32bit and 64bit.",
											"ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Hand);
									}
									return false;
								}
							}
						}
					}
				}
				catch (Exception) { }
			}
			return true;
		}

		/// <summary>
		/// Starts a register request. After the registry write check it records the start project,
		/// turns on progress and rebuilds with COM registration enabled; the build events do the
		/// rest. Failures before the build starts are logged and shown.
		/// </summary>
		public void RegisterDallaRen(EnvDTE.Project project) {
			try {
				if (!this.CheckForPermissions())
					return;
				this.showProgress = true;
				this.startProject = project;
				this.RebuildProject(project, true);
			}
			catch (Exception ex) {
				PackageLogger.LogAndMessage(this, ex);
			}
		}
		/// <summary>
		/// Same as RegisterDallaRen, but rebuilds with COM registration disabled, so the build-done
		/// handler unregisters.
		/// </summary>
		public void UnregisterDallaRen(EnvDTE.Project project) {
			try {
				if (!this.CheckForPermissions())
					return;
				this.showProgress = true;
				this.startProject = project;
				this.RebuildProject(project, false);
			}
			catch (Exception ex) {
				PackageLogger.LogAndMessage(this, ex);
			}
		}
		/// <summary>
		/// Records the subtype for the build handlers and, for IE broker apps, removes the broker
		/// registration named by the BROKER_GUID setting of the output's .config file. A malformed
		/// GUID throws out of this method, since only the settings read is guarded.
		/// </summary>
		public void CleanDallaRen(EnvDTE.Project project, OBDELIXRuntimeType projectSubType) {
			this.runtimePrjSubType = projectSubType;
			if (this.runtimePrjSubType == OBDELIXRuntimeType.IEBrokerApp) {
				string intermediateDir;
				string primaryOutput = GetPrimaryOutput(project, out intermediateDir);
				if (File.Exists(primaryOutput)) {
					string brokerGUID = string.Empty;

					string appNameWithExtension = Path.GetFileName(primaryOutput);
					string primaryOutputDir = Path.GetDirectoryName(primaryOutput);

					if (File.Exists(Path.Combine(primaryOutputDir, appNameWithExtension + ".config"))) {
						try {
							brokerGUID = System.Configuration.ConfigurationManager.OpenExeConfiguration(primaryOutput).AppSettings.Settings["BROKER_GUID"].Value;
						}
						catch (Exception) { }
						if (!string.IsNullOrEmpty(brokerGUID)) {
							new Guid(brokerGUID);
							if (this.CheckForPermissions()) {
								Utilities.UnregisterBrokerApp(brokerGUID);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the build mode before dispatching on the upper-cased project kind, so the mode
		/// stays set even for a kind with no rebuild routine, such as a deployment project.
		/// </summary>
		private void RebuildProject(EnvDTE.Project project, bool register) {
			this.buildMode = register ? BuildMode.Register : BuildMode.Unregister;

			switch (Utilities.ToUpperOBDELIXString(project.Kind)) {
				case Registrator.CSharpProjectKind:
				case Registrator.JSharpProjectKind:
				case Registrator.VBProjectKind:
					this.VSLangRebuild(project, register); return;
				case Registrator.VCProjectKind:
					this.VCRebuild(project, register); return;
				case Registrator.ChromeProjectKind:
					this.ChromeRebuild(project, register); return;
				default:
					return;
			}
		}
		/// <summary>
		/// Builds the name BuildProject expects: "Debug|Any CPU" for configuration Debug and
		/// platform Any CPU, or just "Debug" when the platform name is empty.
		/// </summary>
		private static string GetProjectConfigurationName(EnvDTE.Project proj) {
			if (string.IsNullOrEmpty(proj.ConfigurationManager.ActiveConfiguration.PlatformName))
				return proj.ConfigurationManager.ActiveConfiguration.ConfigurationName;
			else
				return proj.ConfigurationManager.ActiveConfiguration.ConfigurationName + "|" + proj.ConfigurationManager.ActiveConfiguration.PlatformName;
		}
		/// <summary>
		/// Turns RegisterForComInterop on or off in the active configuration, saves the project so
		/// the build sees the change, and rebuilds it. The Build.RebuildSelection command is used
		/// when it is available; otherwise, or when the command is unknown,
		/// SolutionBuild.BuildProject builds the active configuration without waiting for it to
		/// finish.
		/// </summary>
		private void VSLangRebuild(EnvDTE.Project project, bool register) {
			EnvDTE.Command cmd = null;
			SolutionBuild solutionBuild = (project.DTE.Solution as Solution2).SolutionBuild;
			EnvDTE.Configuration configuration = project.ConfigurationManager.Item(project.ConfigurationManager.ActiveConfiguration.ConfigurationName, project.ConfigurationManager.ActiveConfiguration.PlatformName);
			try {
				// A project without this property cannot be registered this way and is reported as
				// an unsupported format.
				configuration.Properties.Item("RegisterForComInterop").Value = register;
			}
			catch {
				throw new ApplicationException("Unsupported project format.");
			}
			project.Save(project.FullName);
			try {
				cmd = project.DTE.Commands.Item("Build.RebuildSelection", -1);
			}
			catch {
				solutionBuild.BuildProject(GetProjectConfigurationName(project), project.UniqueName, false);
			}
			if (cmd != null) {
				if (cmd.IsAvailable) {
					project.DTE.ExecuteCommand("Build.RebuildSelection", "");
				}
				else {
					solutionBuild.BuildProject(GetProjectConfigurationName(project), project.UniqueName, false);
				}
			}
		}
		/// <summary>
		/// Records the request in the PostBuildEvent property instead of a real setting: existing
		/// register and unregister marker lines are stripped and one new marker is appended. For
		/// "copy a b" followed by the register marker and an unregister request, the result is
		/// "copy a b" followed by the unregister marker; an empty event becomes just the marker.
		/// GetRegisterOutputState later looks for the register marker.
		/// </summary>
		private void EmulateRegisterForComInterop(EnvDTE.Project project, bool register) {
			string postBuildEventExisted;
			for (int i = 1; i <= project.Properties.Count; i++) {
				Property property = project.Properties.Item(i);
				if (Utilities.CompareOBDELIXStrings(property.Name, "PostBuildEvent")) {
					postBuildEventExisted = (string)property.Value;
					if (!string.IsNullOrEmpty(postBuildEventExisted)) {
						postBuildEventExisted = postBuildEventExisted.Replace("\r\nrem Registering project...", string.Empty);
						postBuildEventExisted = postBuildEventExisted.Replace("\r\nrem Unregistering project...", string.Empty);

						postBuildEventExisted = postBuildEventExisted.Replace("rem Registering project...", string.Empty);
						postBuildEventExisted = postBuildEventExisted.Replace("rem Unregistering project...", string.Empty);

						postBuildEventExisted = postBuildEventExisted.Trim();

						if (!string.IsNullOrEmpty(postBuildEventExisted)) {
							property.Value = postBuildEventExisted + (register ? "\r\nrem Registering project..." : "\r\nrem Unregistering project...");
						}
						else {
							property.Value = register ? "rem Registering project..." : "rem Unregistering project...";
						}
					}
					else {
						property.Value = register ? "rem Registering project..." : "rem Unregistering project...";
					}
					break;
				}
			}
		}
		/// <summary>
		/// Chrome projects get the real RegisterForComInterop setting when the active configuration
		/// exposes properties and accepts it; otherwise prismBugMode is set and the request is
		/// emulated with the post-build marker. All files are saved before rebuilding, then the
		/// same command-or-BuildProject fallback as in VSLangRebuild runs.
		/// </summary>
		private void ChromeRebuild(EnvDTE.Project project, bool register) {
			EnvDTE.Command cmd = null;
			EnvDTE.Configuration tmpActiveConfiguration = null;
			EnvDTE.Configuration currentActiveConfiguration = null;
			Properties nestedProjectProperties = null;
			SolutionBuild solutionBuild = (project.DTE.Solution as Solution2).SolutionBuild;
			try {
				tmpActiveConfiguration = project.ConfigurationManager.ActiveConfiguration;
			}
			catch { }
			if (tmpActiveConfiguration != null) {
				currentActiveConfiguration = project.ConfigurationManager.Item(tmpActiveConfiguration.ConfigurationName, tmpActiveConfiguration.PlatformName);
				nestedProjectProperties = currentActiveConfiguration.Properties;
			}
			if (nestedProjectProperties == null) {
				prismBugMode = true;
				this.EmulateRegisterForComInterop(project, register);
			}
			else {
				prismBugMode = false;
				try {
					currentActiveConfiguration.Properties.Item("RegisterForComInterop").Value = register;
				}
				catch {
					prismBugMode = true;
				}
				if (prismBugMode)
					this.EmulateRegisterForComInterop(project, register);
			}

			Registrator.SaveSolution(project);
			try {
				cmd = project.DTE.Commands.Item("Build.RebuildSelection", -1);
			}
			catch {
				solutionBuild.BuildProject(GetProjectConfigurationName(project), project.UniqueName, false);
			}
			if (cmd != null) {
				if (cmd.IsAvailable) {
					project.DTE.ExecuteCommand("Build.RebuildSelection", "");
				}
				else {
					solutionBuild.BuildProject(GetProjectConfigurationName(project), project.UniqueName, false);
				}
			}
		}
		/// <summary>
		/// Changes the VC project through late binding: for VS 7.1 the Web Deployment tool's
		/// RegisterOutput, for 8.0 the Linker's RegisterOutput, and for other versions the Linker's
		/// PerUserRedirection. The project is saved and the configuration rebuilt directly, without
		/// a Visual Studio command.
		/// </summary>
		private void VCRebuild(EnvDTE.Project project, bool register) {
			object configurations = project.Object.GetType().InvokeMember("Configurations", BindingFlags.GetProperty, null, project.Object, null);
			object configuration = configurations.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, configurations, new object[] { Registrator.GetProjectConfigurationName(project) });
			object tools = configuration.GetType().InvokeMember("Tools", BindingFlags.GetProperty, null, configuration, null);

			if (Utilities.CompareOBDELIXStrings(this.vsVersion, "7.1")) {
				object linkerTool = tools.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, tools, new object[] { "Web Deployment" });
				linkerTool.GetType().InvokeMember("RegisterOutput", BindingFlags.SetProperty, null, linkerTool, new object[] { register });
			}
			else {
				object linkerTool = tools.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, tools, new object[] { "Linker" });
				if (Utilities.CompareOBDELIXStrings(this.vsVersion, "8.0"))
					linkerTool.GetType().InvokeMember("RegisterOutput", BindingFlags.SetProperty, null, linkerTool, new object[] { register });
				else
					linkerTool.GetType().InvokeMember("PerUserRedirection", BindingFlags.SetProperty, null, linkerTool, new object[] { register });
			}

			project.Object.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, project.Object, null);

			configuration.GetType().InvokeMember("Rebuild", BindingFlags.InvokeMethod, null, configuration, null);
		}
		/// <summary>
		/// Reads back what the rebuild routines set, split by project kind the same way. For Chrome
		/// it is true only in emulation mode with the register marker present in PostBuildEvent,
		/// and false outside emulation mode. VC reads the same tool property that VCRebuild wrote,
		/// and other kinds read RegisterForComInterop of the active configuration.
		/// </summary>
		private bool GetRegisterOutputState(EnvDTE.Project project) {
			if (Utilities.CompareOBDELIXStrings(project.Kind, Registrator.ChromeProjectKind)) {
				if (this.prismBugMode) {
					string postBuildEventValue;
					for (int i = 1; i <= project.Properties.Count; i++) {
						Property property = project.Properties.Item(i);
						if (Utilities.CompareOBDELIXStrings(property.Name, "PostBuildEvent")) {
							postBuildEventValue = property.Value.ToString();
							if (!string.IsNullOrEmpty(postBuildEventValue)
								&& Utilities.IndexOfOBDELIXString(postBuildEventValue, "rem Registering project") != -1)
								return true;
							else
								break;
						}
					}
				}
			}
			else if (Utilities.CompareOBDELIXStrings(project.Kind, Registrator.VCProjectKind)) {
				object configurations = project.Object.GetType().InvokeMember("Configurations", BindingFlags.GetProperty, null, project.Object, null);
				object configuration = configurations.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, configurations, new object[] { Registrator.GetProjectConfigurationName(project) });
				object tools = configuration.GetType().InvokeMember("Tools", BindingFlags.GetProperty, null, configuration, null);
				if (Utilities.CompareOBDELIXStrings(this.vsVersion, "7.1")) {
					object linkerTool = tools.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, tools, new object[] { "Web Deployment" });
					return Convert.ToBoolean(linkerTool.GetType().InvokeMember("RegisterOutput", BindingFlags.GetProperty, null, linkerTool, null));
				}
				object linkerTool1 = tools.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, tools, new object[] { "Linker" });
				if (Utilities.CompareOBDELIXStrings(this.vsVersion, "8.0"))
					return Convert.ToBoolean(linkerTool1.GetType().InvokeMember("RegisterOutput", BindingFlags.GetProperty, null, linkerTool1, null));
				else
					return Convert.ToBoolean(linkerTool1.GetType().InvokeMember("PerUserRedirection", BindingFlags.GetProperty, null, linkerTool1, null));
			}
			else {
				SolutionBuild solutionBuild = (project.DTE.Solution as Solution2).SolutionBuild;
				return Convert.ToBoolean(project.ConfigurationManager.Item(project.ConfigurationManager.ActiveConfiguration.ConfigurationName, project.ConfigurationManager.ActiveConfiguration.PlatformName).Properties.Item("RegisterForComInterop").Value);
			}
			return false;
		}

		/// <summary>
		/// Reads the loader manifest's assemblyIdentity. The name attribute is split at commas into
		/// assembly name and public key token, and xllClass and imageRuntimeVersion are copied when
		/// present. For name "MyAddin, PublicKeyToken=0123abcd" the assembly name is MyAddin and
		/// the returned token 0123abcd. If the file is missing or malformed, the ref values stay as
		/// passed in and the token is empty.
		/// </summary>
		private static string GetPublicTokenFromManifest(string loaderManifest, ref string storedAssemblyName, ref string storedXllClass, ref string imageRuntimeVersion) {
			string publicToken = string.Empty;

			XmlTextReader reader = null;
			XmlDocument oDoc = new XmlDocument();
			try {
				try {
					reader = new XmlTextReader(loaderManifest);
					reader.XmlResolver = null;
					oDoc.Load(reader);
				}
				finally {
					if (reader != null) {
						reader.Close();
					}
				}
				XmlElement oRoot = oDoc.DocumentElement;
				if (oRoot != null) {
					string[] assemblyNameParts;
					XmlElement oElementChild = oRoot["assemblyIdentity"];
					if (oElementChild != null) {
						XmlAttribute oAttributeAssemblyIdentity = oElementChild.Attributes["name"];
						if (oAttributeAssemblyIdentity != null) {
							assemblyNameParts = oAttributeAssemblyIdentity.Value.Split(',');
							if (assemblyNameParts.Length == 1) {
								storedAssemblyName = assemblyNameParts[0].Trim();
							}
							else if (assemblyNameParts.Length > 1) {
								storedAssemblyName = assemblyNameParts[0].Trim();
								assemblyNameParts = assemblyNameParts[1].Split('=');
								if (assemblyNameParts.Length > 1) {
									publicToken = assemblyNameParts[1].Trim();
								}
							}
						}
						oAttributeAssemblyIdentity = oElementChild.Attributes["xllClass"];
						if (oAttributeAssemblyIdentity != null) {
							storedXllClass = oAttributeAssemblyIdentity.Value;
						}
						oAttributeAssemblyIdentity = oElementChild.Attributes["imageRuntimeVersion"];
						if (oAttributeAssemblyIdentity != null) {
							imageRuntimeVersion = oAttributeAssemblyIdentity.Value;
						}
					}
					oElementChild = oRoot["loaderSettings"];
				}
			}
			catch { }

			return publicToken;
		}
		/// <summary>
		/// Returns the imageRuntimeVersion attribute of assemblyIdentity, or an empty string when
		/// the file, the element or the attribute is missing.
		/// </summary>
		private static string GetImageRuntimeVersionFromManifest(string loaderManifest) {
			string result = string.Empty;

			XmlTextReader reader = null;
			XmlDocument oDoc = new XmlDocument();
			try {
				try {
					reader = new XmlTextReader(loaderManifest);
					reader.XmlResolver = null;
					oDoc.Load(reader);
				}
				finally {
					if (reader != null) {
						reader.Close();
					}
				}
				XmlElement oRoot = oDoc.DocumentElement;
				if (oRoot != null) {
					XmlElement oElementChild = oRoot["assemblyIdentity"];
					if (oElementChild != null) {
						XmlAttribute oAttributeAssemblyIdentity = oElementChild.Attributes["imageRuntimeVersion"];
						if (oAttributeAssemblyIdentity != null) {
							result = oAttributeAssemblyIdentity.Value;
						}
					}
				}
			}
			catch { }

			return result;
		}
		/// <summary>
		/// Scans a Chrome project file for PropertyGroup elements whose Condition contains the
		/// configuration name after its first character, such as "'$(Configuration)' == 'Debug'"
		/// for Debug, and returns the first non-empty OutputPath inside one. A non-matching group
		/// stops matching until the next PropertyGroup. A read error or no match gives an empty
		/// string.
		/// </summary>
		private static string GetChromeOutputPath(string fullPath, string configuration) {
			bool propertiesGroup = false;
			XmlTextReader reader = null;

			try {
				reader = new XmlTextReader(fullPath);
				reader.XmlResolver = null;
				reader.MoveToContent();
				reader.Read();
				while (!reader.EOF) {
					reader.Read();
					reader.MoveToContent();
					if (reader.NodeType == XmlNodeType.Element) {
						if (Utilities.CompareOBDELIXStrings(reader.Name, "PropertyGroup")) {
							propertiesGroup = false;
							if (reader.HasAttributes && Utilities.IndexOfOBDELIXString(reader.GetAttribute("Condition"), configuration) > 0) {
								propertiesGroup = true;
							}
						}
						else if (propertiesGroup && Utilities.CompareOBDELIXStrings(reader.Name, "OutputPath")) {
							if (!reader.IsEmptyElement) {
								return reader.ReadElementString();
							}
						}
					}
				}
			}
			catch { }
			finally {
				if (reader != null) {
					reader.Close();
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Runs File.SaveAll when the command exists and is available; otherwise does nothing.
		/// </summary>
		private static void SaveSolution(EnvDTE.Project project) {
			EnvDTE.Command cmd = null;
			try {
				cmd = project.DTE.Commands.Item("File.SaveAll", -1);
			}
			catch { }
			if (cmd != null) {
				if (cmd.IsAvailable) {
					project.DTE.ExecuteCommand("File.SaveAll", "");
				}
			}
		}
		/// <summary>
		/// Computes the full path of the built output from project properties, by kind. C#, VB and
		/// J# join FULLPATH, the active configuration's OutputPath and OUTPUTFILENAME, so C:\P\,
		/// bin\Debug\ and A.dll give C:\P\bin\Debug\A.dll, while a rooted OutputPath is used as it
		/// is. intermediateDir is filled from IntermediatePath the same way and stays empty for
		/// other kinds. Any kind other than these four throws.
		/// </summary>
		public static string GetPrimaryOutput(EnvDTE.Project project, out string intermediateDir) {
			string primaryOutput = string.Empty;
			intermediateDir = string.Empty;

			SolutionBuild solutionBuild = (project.DTE.Solution as Solution2).SolutionBuild;
			string kind = Utilities.ToUpperOBDELIXString(project.Kind);

			if (Utilities.CompareOBDELIXStrings(kind, Registrator.CSharpProjectKind)
				|| Utilities.CompareOBDELIXStrings(kind, Registrator.VBProjectKind)
				|| Utilities.CompareOBDELIXStrings(kind, Registrator.JSharpProjectKind)) {
				string projectDir = string.Empty;
				string assemblyFileName = string.Empty;

				for (int i = 1; i <= project.Properties.Count; i++) {
					Property property = project.Properties.Item(i);
					if (Utilities.CompareOBDELIXStrings(property.Name, "FULLPATH")) {
						projectDir = (string)property.Value;
					}
					else if (Utilities.CompareOBDELIXStrings(property.Name, "OUTPUTFILENAME")) {
						assemblyFileName = (string)property.Value;
					}
				}

				EnvDTE.Configuration activeConfiguration = project.ConfigurationManager.ActiveConfiguration;

				string value = Convert.ToString(activeConfiguration.Properties.Item("OutputPath").Value);
				if (value != string.Empty) {
					if (Path.IsPathRooted(value)) {
						primaryOutput = Path.Combine(value, assemblyFileName);
					}
					else {
						primaryOutput = Path.GetFullPath(Path.Combine(projectDir, value));
						primaryOutput = Path.Combine(primaryOutput, assemblyFileName);
					}
				}
				else {
					primaryOutput = Path.Combine(projectDir, assemblyFileName);
				}

				value = Convert.ToString(activeConfiguration.Properties.Item("IntermediatePath").Value);
				if (value != string.Empty) {
					if (Path.IsPathRooted(value))
						intermediateDir = value;
					else
						intermediateDir = Path.GetFullPath(Path.Combine(projectDir, value));
				}
			}
			else if (Utilities.CompareOBDELIXStrings(kind, Registrator.VCProjectKind)) {
				object target;
				object projObject = project.Object;
				object configurations = projObject.GetType().InvokeMember("Configurations", BindingFlags.GetProperty, null, projObject, null);
				int configurationsCount = Convert.ToInt32(configurations.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, configurations, null));
				for (int i = 1; i <= configurationsCount; i++) {
					target = configurations.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, configurations, new object[] { i });
					// The first configuration whose name contains the active "Config|Platform"
					// string wins; if none matches the result stays empty.
					if (Utilities.IndexOfOBDELIXString(Convert.ToString(target.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, target, null)), Registrator.GetProjectConfigurationName(project)) >= 0) {
						primaryOutput = Convert.ToString(target.GetType().InvokeMember("PrimaryOutput", BindingFlags.GetProperty, null, target, null));
						break;
					}
				}
			}
			else if (Utilities.CompareOBDELIXStrings(kind, Registrator.ChromeProjectKind)) {
				string projectDir = string.Empty;
				string assemblyFileName = string.Empty;
				// Saves all files first, because the output path is read from the project file on
				// disk rather than from the loaded project.
				Registrator.SaveSolution(project);
				for (int i = 1; i <= project.Properties.Count; i++) {
					Property property = project.Properties.Item(i);
					if (Utilities.CompareOBDELIXStrings(property.Name, "FULLPATH")) {
						projectDir = (string)property.Value;
					}
					else if (Utilities.CompareOBDELIXStrings(property.Name, "ASSEMBLYNAME")) {
						assemblyFileName = (string)property.Value;
					}
				}

				EnvDTE.Configuration configuration = null;
				try {
					configuration = project.ConfigurationManager.ActiveConfiguration;
				}
				catch { }
				string value;
				// When the project exposes no active configuration, the solution's active
				// configuration name is searched for instead.
				if (configuration == null) {
					value = Registrator.GetChromeOutputPath(project.FullName, (project.DTE.Solution as Solution2).SolutionBuild.ActiveConfiguration.Name);
				}
				else {
					value = Registrator.GetChromeOutputPath(project.FullName, configuration.ConfigurationName);
				}
				// The assembly name's extension is replaced with .dll. Without an OutputPath, the
				// assembly name is joined to the project folder unchanged.
				if (value != string.Empty) {
					if (Path.IsPathRooted(value)) {
						primaryOutput = Path.Combine(value, Path.GetFileNameWithoutExtension(assemblyFileName) + ".dll");
					}
					else {
						primaryOutput = Path.GetFullPath(Path.Combine(projectDir, value));
						primaryOutput = Path.Combine(primaryOutput, Path.GetFileNameWithoutExtension(assemblyFileName) + ".dll");
					}
				}
				else {
					primaryOutput = Path.Combine(projectDir, assemblyFileName);
				}
			}
			else {
				throw new Exception("Unsupported project type.");
			}

			return primaryOutput;
		}
		/// <summary>
		/// Folder holding the project file for C#, J#, VB and Chrome projects, and the VC project's
		/// ProjectDirectory for VC; other kinds throw. Loader, Temp and .sign files are looked up
		/// relative to this folder.
		/// </summary>
		private string GetProjectFolder(EnvDTE.Project project) {
			string result;
			string kind = Utilities.ToUpperOBDELIXString(project.Kind);

			if (Utilities.CompareOBDELIXStrings(kind, Registrator.CSharpProjectKind)
				|| Utilities.CompareOBDELIXStrings(kind, Registrator.JSharpProjectKind)
				|| Utilities.CompareOBDELIXStrings(kind, Registrator.VBProjectKind)) {
				result = Path.GetDirectoryName(project.FullName);
			}
			else if (Utilities.CompareOBDELIXStrings(kind, Registrator.VCProjectKind)) {
				object projObject = project.Object;
				result = Convert.ToString(projObject.GetType().InvokeMember("ProjectDirectory", BindingFlags.GetProperty, null, projObject, null));
			}
			else if (Utilities.CompareOBDELIXStrings(kind, Registrator.ChromeProjectKind)) {
				result = Path.GetDirectoryName(project.FullName);
			}
			else {
				throw new Exception("Unsupported project type.");
			}
			return result;
		}
		/// <summary>
		/// Rewrites the loader manifest's assemblyIdentity. The name becomes the assembly name,
		/// with ", PublicKeyToken=" and the token appended when a token is given. xllClass is
		/// replaced only if the attribute already exists, while imageRuntimeVersion is added when
		/// missing. The document is written back over the same file as indented UTF-8, and a
		/// failure while reading leaves the file untouched.
		/// </summary>
		private static string SetPublicTokenInManifest(string loaderManifest, string assemblyName, string publicToken, string xllClass, string imageRuntimeVersion) {
			string storedAssemblyName = string.Empty;

			XmlTextReader reader = null;
			XmlDocument oDoc = new XmlDocument();
			try {
				try {
					reader = new XmlTextReader(loaderManifest);
					reader.XmlResolver = null;
					oDoc.Load(reader);
				}
				finally {
					if (reader != null) {
						reader.Close();
					}
				}
				XmlElement oRoot = oDoc.DocumentElement;
				if (oRoot != null) {
					XmlElement oElementChild = oRoot["assemblyIdentity"];
					if (oElementChild != null) {
						XmlAttribute oAttributeAssemblyIdentity = oElementChild.Attributes["name"];
						if (oAttributeAssemblyIdentity != null) {
							string[] assemblyNameParts = oAttributeAssemblyIdentity.Value.Split(',');
							if (assemblyNameParts.Length >= 1) {
								if (publicToken == string.Empty) {
									oAttributeAssemblyIdentity.Value = assemblyName;
								}
								else {
									oAttributeAssemblyIdentity.Value = assemblyName + ", PublicKeyToken=" + publicToken;
								}
							}
						}
						oAttributeAssemblyIdentity = oElementChild.Attributes["xllClass"];
						if (oAttributeAssemblyIdentity != null) {
							oAttributeAssemblyIdentity.Value = xllClass;
						}
						oAttributeAssemblyIdentity = oElementChild.Attributes["imageRuntimeVersion"];
						if (oAttributeAssemblyIdentity == null) {
							oAttributeAssemblyIdentity = oDoc.CreateAttribute("imageRuntimeVersion");
							oAttributeAssemblyIdentity.Value = imageRuntimeVersion;
							oElementChild.Attributes.Append(oAttributeAssemblyIdentity);
						}
						else {
							oAttributeAssemblyIdentity.Value = imageRuntimeVersion;
						}
					}
					oElementChild = oRoot["loaderSettings"];
				}

				XmlTextWriter writer = null;
				try {
					writer = new XmlTextWriter(loaderManifest, Encoding.UTF8);
					writer.Formatting = Formatting.Indented;
					oDoc.WriteTo(writer);
					writer.Flush();
				}
				finally {
					if (writer != null) {
						writer.Close();
					}
				}
			}
			catch { }

			return storedAssemblyName;
		}
		/// <summary>
		/// Sets or adds only the imageRuntimeVersion attribute and writes the manifest back the
		/// same way as SetPublicTokenInManifest.
		/// </summary>
		private static void SetImageRuntimeVersionInManifest(string loaderManifest, string imageRuntimeVersion) {
			XmlTextReader reader = null;
			XmlDocument oDoc = new XmlDocument();
			try {
				try {
					reader = new XmlTextReader(loaderManifest);
					reader.XmlResolver = null;
					oDoc.Load(reader);
				}
				finally {
					if (reader != null) {
						reader.Close();
					}
				}
				XmlElement oRoot = oDoc.DocumentElement;
				if (oRoot != null) {
					XmlElement oElementChild = oRoot["assemblyIdentity"];
					if (oElementChild != null) {
						XmlAttribute oAttributeAssemblyIdentity = oElementChild.Attributes["imageRuntimeVersion"];
						if (oAttributeAssemblyIdentity == null) {
							oAttributeAssemblyIdentity = oDoc.CreateAttribute("imageRuntimeVersion");
							oAttributeAssemblyIdentity.Value = imageRuntimeVersion;
							oElementChild.Attributes.Append(oAttributeAssemblyIdentity);
						}
						else {
							oAttributeAssemblyIdentity.Value = imageRuntimeVersion;
						}
					}
				}

				XmlTextWriter writer = null;
				try {
					writer = new XmlTextWriter(loaderManifest, Encoding.UTF8);
					writer.Formatting = Formatting.Indented;
					oDoc.WriteTo(writer);
					writer.Flush();
				}
				finally {
					if (writer != null) {
						writer.Close();
					}
				}
			}
			catch { }
		}
		/// <summary>
		/// Appends the assembly's public key token to publicToken as lowercase hex, two digits per
		/// byte, so bytes 0x0A and 0xB3 give "0ab3"; with no token nothing is added. With
		/// searchForXll, the first exported class whose base type name contains ADXXLLModule is
		/// stored in xllClass.
		/// </summary>
		private static void GetPublicToken(Assembly assembly, bool searchForXll, ref string publicToken, ref string xllClass, ref string imageRuntimeVersion) {
			byte[] bytes = assembly.GetName().GetPublicKeyToken();
			imageRuntimeVersion = assembly.ImageRuntimeVersion;
			if (bytes != null) {
				for (int n = 0; n < bytes.Length; ++n) {
					if (bytes[n] > 0x0f) {
						publicToken += bytes[n].ToString("x");
					}
					else {
						publicToken += "0" + bytes[n].ToString("x");
					}
				}
			}
			if (searchForXll) {
				Type[] types = assembly.GetExportedTypes();
				for (int i = 0; i < types.Length; i++) {
					if (types[i].IsClass && types[i].BaseType != null) {
						if (Utilities.IndexOfOBDELIXString(types[i].BaseType.Name, "ADXXLLModule") >= 0) {
							xllClass = types[i].FullName;
							break;
						}
					}
				}
			}

		}
		/// <summary>
		/// Makes sure a 64-bit loader sits beside the 32-bit one in the Loader folder, copying
		/// adxloader64.dll from the Redistributables folder next to the product bin folder. The
		/// generic name is checked first, and the assembly-specific name
		/// adxloader.&lt;assembly&gt;.dll only when adxloader.dll is absent. Existing 64-bit files
		/// are not replaced, and a missing redistributable makes File.Copy throw to the caller.
		/// </summary>
		private void CheckX64Support(string loaderFolder, string assemblyName) {
			string redistrPath = Path.GetFullPath(Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "..\\Redistributables"));
			string loaderPath = Path.Combine(loaderFolder, "adxloader.dll");
			if (File.Exists(loaderPath)) {
				loaderPath = Path.Combine(loaderFolder, "adxloader64.dll");
				if (!File.Exists(loaderPath)) {
					File.Copy(Path.Combine(redistrPath, "adxloader64.dll"), loaderPath);
				}
			}
			else {
				loaderPath = Path.Combine(loaderFolder, "adxloader." + assemblyName + ".dll");
				if (File.Exists(loaderPath)) {
					loaderPath = Path.Combine(loaderFolder, "adxloader64." + assemblyName + ".dll");
					if (!File.Exists(loaderPath)) {
						File.Copy(Path.Combine(redistrPath, "adxloader64.dll"), loaderPath);
					}
				}
			}
		}
		/// <summary>
		/// Renames loaders that carry an earlier assembly name: with assembly Sales,
		/// adxloader.Invoices.dll becomes adxloader.Sales.dll by copy and delete. The pattern needs
		/// a dot right after loaderName, so a call with adxloader does not pick up adxloader64
		/// files. A failure, such as an existing target, leaves the file in place.
		/// </summary>
		private void CheckRenamedXllAssembly(string projectFolder, string loaderName, string assemblyName) {
			string[] files = Directory.GetFiles(Path.Combine(projectFolder, "Loader"), loaderName + ".*.dll");
			string[] fileNameParts;
			foreach (string file in files) {
				fileNameParts = Path.GetFileName(file).Split('.');
				if (fileNameParts.Length > 2 && !Utilities.CompareOBDELIXStrings(fileNameParts[1], assemblyName)) {
					try {
						string newFilePath = Path.Combine(Path.GetDirectoryName(file), loaderName + "." + assemblyName + ".dll");
						File.Copy(file, newFilePath);
						File.Delete(file);
					}
					catch {
					}
				}
			}
		}

		private struct LoaderVersionInfo {
			public int Major;
			public int Minor;
			public int Build;
		}
		/// <summary>
		/// Reads FileVersion from one of two fixed string tables and accepts comma or dot
		/// separators, so "1, 2, 3, 0" gives major 1, minor 2 and build 3, with the fourth part
		/// ignored. Any count other than four parts, a missing version resource or a parse error
		/// returns false. The second table is tried only when the first one is missing.
		/// </summary>
		private bool GetLoaderVersion(string filePath, ref LoaderVersionInfo versionInfo) {
			uint infoSize = Registrator.GetFileVersionInfoSize(filePath, out uint dwHandle);
			if (infoSize != 0) {
				IntPtr infoPtr = IntPtr.Zero;
				try {
					infoPtr = Marshal.AllocHGlobal((int)infoSize);
					if (Registrator.GetFileVersionInfo(filePath, 0, infoSize, infoPtr)) {
						uint verLen = 0;
						IntPtr verPtr = IntPtr.Zero;
						if (Registrator.VerQueryValue(infoPtr, "\\StringFileInfo\\000004b0\\FileVersion", out verPtr, out verLen)) {
							string[] verParts = Marshal.PtrToStringAuto(verPtr).Split(',');
							if (verParts.Length != 4)
								verParts = Marshal.PtrToStringAuto(verPtr).Split('.');
							if (verParts.Length == 4) {
								versionInfo.Major = Convert.ToInt32(verParts[0].Trim());
								versionInfo.Minor = Convert.ToInt32(verParts[1].Trim());
								versionInfo.Build = Convert.ToInt32(verParts[2].Trim());
								return true;
							}
						}
						else if (Registrator.VerQueryValue(infoPtr, "\\StringFileInfo\\040904b0\\FileVersion", out verPtr, out verLen)) {
							string[] verParts = Marshal.PtrToStringAuto(verPtr).Split(',');
							if (verParts.Length != 4)
								verParts = Marshal.PtrToStringAuto(verPtr).Split('.');
							if (verParts.Length == 4) {
								versionInfo.Major = Convert.ToInt32(verParts[0].Trim());
								versionInfo.Minor = Convert.ToInt32(verParts[1].Trim());
								versionInfo.Build = Convert.ToInt32(verParts[2].Trim());
								return true;
							}
						}
					}
				}
				catch { }
				finally {
					if (infoPtr != IntPtr.Zero) {
						Marshal.FreeHGlobal(infoPtr);
					}
				}
			}
			return false;
		}
		/// <summary>
		/// True when either copy in the loader folder, the generic loaderName.dll or
		/// loaderName.&lt;assembly&gt;.dll, has a lower major, minor or build than the
		/// redistributable, compared in that order. So 1.2.9 is older than 1.3.0, but 1.3.0 is not
		/// older than 1.2.9. False when the redistributable's version cannot be read or neither
		/// copy is readable.
		/// </summary>
		private bool IsOldLoader(string loaderFolder, string loaderName, string redistrPath, string assemblyName) {
			LoaderVersionInfo sourceVersionInfo = new LoaderVersionInfo();
			LoaderVersionInfo destVersionInfo = new LoaderVersionInfo();
			if (this.GetLoaderVersion(Path.Combine(redistrPath, loaderName + ".dll"), ref sourceVersionInfo)) {
				string tmpPath = Path.Combine(loaderFolder, loaderName + ".dll");
				if (File.Exists(tmpPath) && this.GetLoaderVersion(tmpPath, ref destVersionInfo)) {
					if (destVersionInfo.Major < sourceVersionInfo.Major)
						return true;
					else if (destVersionInfo.Major == sourceVersionInfo.Major) {
						if (destVersionInfo.Minor < sourceVersionInfo.Minor)
							return true;
						else if (destVersionInfo.Minor == sourceVersionInfo.Minor
							&& destVersionInfo.Build < sourceVersionInfo.Build)
							return true;
					}
				}
				tmpPath = Path.Combine(loaderFolder, loaderName + "." + assemblyName + ".dll");
				if (File.Exists(tmpPath) && this.GetLoaderVersion(tmpPath, ref destVersionInfo)) {
					if (destVersionInfo.Major < sourceVersionInfo.Major)
						return true;
					else if (destVersionInfo.Major == sourceVersionInfo.Major) {
						if (destVersionInfo.Minor < sourceVersionInfo.Minor)
							return true;
						else if (destVersionInfo.Minor == sourceVersionInfo.Minor
							&& destVersionInfo.Build < sourceVersionInfo.Build)
							return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Asks whether to update an outdated loader and returns true only when the custom Update
		/// loader button is chosen. The message box is registered under a fixed name and deleted
		/// again in finally.
		/// </summary>
		private bool CheckForUpdateLoader() {
			MessageBoxEx messageForm = null;
			try {
				messageForm = MessageBoxExManager.CreateMessageBox("ObroVik for Microsoft Office and .NET");
				messageForm.Caption = "ObroVik for Microsoft Office and .NET";
				messageForm.Font = SystemFonts.MessageBoxFont;
				messageForm.AddButton("Update loader", "update", false);

				messageForm.NativeForm.CustomCancelButton = messageForm.AddButton(MessageBoxExButtons.Ok, true);
				messageForm.Icon = MessageBoxExIcon.Exclamation;
				messageForm.Text = "You are using an outdated version of the ObroVik loader." +
					"We\nstrongly recommend that you update the loader. You can find the latest" +
					"\nversion in the Redistributables folder of the ObroVik installation" +
					"\ndirectory.";
				string result = messageForm.Show(this);
				if (result == "update")
					return true;
			}
			finally {
				if (messageForm != null) {
					MessageBoxExManager.DeleteMessageBox("ObroVik for Microsoft Office and .NET");
				}
			}
			return false;
		}
		/// <summary>
		/// Tells the user the loader could not be replaced; the return value is false in every
		/// case.
		/// </summary>
		private bool ShowLoaderUpdateWarning() {
			MessageBoxEx messageForm = null;
			try {
				messageForm = MessageBoxExManager.CreateMessageBox("ObroVik for Microsoft Office and .NET");
				messageForm.Caption = "ObroVik for Microsoft Office and .NET";
				messageForm.Font = SystemFonts.MessageBoxFont;

				messageForm.NativeForm.CustomCancelButton = messageForm.AddButton(MessageBoxExButtons.Ok, true);
				messageForm.Icon = MessageBoxExIcon.Warning;
				messageForm.Text = "Unable to update the loader. The process cannot access the loader because" +
					"\nit is being used by another process or just marked as 'read-only'.";
				messageForm.Show(this);
			}
			finally {
				if (messageForm != null) {
					MessageBoxExManager.DeleteMessageBox("ObroVik for Microsoft Office and .NET");
				}
			}
			return false;
		}
		/// <summary>
		/// Overwrites loaders with the redistributable copies, but only names already present in
		/// the folder, generic and assembly-specific, for both bitnesses. A copy that fails, for
		/// example on a locked or read-only file, is skipped; CheckLoaderVersion finds this by
		/// checking the versions again.
		/// </summary>
		private void ReplaceLoader(string redistrPath, string currentLoaderFolder, string assemblyName) {
			string loaderPath = Path.Combine(redistrPath, "adxloader.dll");
			if (File.Exists(loaderPath)) {
				if (File.Exists(Path.Combine(currentLoaderFolder, "adxloader.dll"))) {
					try {
						File.Copy(loaderPath, Path.Combine(currentLoaderFolder, "adxloader.dll"), true);
					}
					catch { }
				}
				if (File.Exists(Path.Combine(currentLoaderFolder, "adxloader." + assemblyName + ".dll"))) {
					try {
						File.Copy(loaderPath, Path.Combine(currentLoaderFolder, "adxloader." + assemblyName + ".dll"), true);
					}
					catch { }
				}
			}
			loaderPath = Path.Combine(redistrPath, "adxloader64.dll");
			if (File.Exists(loaderPath)) {
				if (File.Exists(Path.Combine(currentLoaderFolder, "adxloader64.dll"))) {
					try {
						File.Copy(loaderPath, Path.Combine(currentLoaderFolder, "adxloader64.dll"), true);
					}
					catch { }
				}
				if (File.Exists(Path.Combine(currentLoaderFolder, "adxloader64." + assemblyName + ".dll"))) {
					try {
						File.Copy(loaderPath, Path.Combine(currentLoaderFolder, "adxloader64." + assemblyName + ".dll"), true);
					}
					catch { }
				}
			}
		}
		/// <summary>
		/// Checks the 32-bit loaders first and the 64-bit ones only when the 32-bit ones are
		/// current. With signing enabled an old loader is replaced without asking, otherwise only
		/// after the user agrees. Whichever bitness triggered it, ReplaceLoader updates both, and a
		/// warning follows if either is still old afterwards.
		/// </summary>
		private void CheckLoaderVersion(string currentLoaderFolder, string assemblyName, bool signingEnabled) {
			string redistrPath = Path.GetFullPath(Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "..\\Redistributables"));
			if (File.Exists(Path.Combine(redistrPath, "adxloader.dll")) && this.IsOldLoader(currentLoaderFolder, "adxloader", redistrPath, assemblyName)) {
				bool result = true;
				if (!signingEnabled) {
					result = this.CheckForUpdateLoader();
				}
				if (result) {
					this.ReplaceLoader(redistrPath, currentLoaderFolder, assemblyName);
					if (this.IsOldLoader(currentLoaderFolder, "adxloader", redistrPath, assemblyName) || this.IsOldLoader(currentLoaderFolder, "adxloader64", redistrPath, assemblyName))
						this.ShowLoaderUpdateWarning();
				}
				return;
			}
			if (File.Exists(Path.Combine(redistrPath, "adxloader64.dll")) && this.IsOldLoader(currentLoaderFolder, "adxloader64", redistrPath, assemblyName)) {
				bool result = true;
				if (!signingEnabled) {
					result = this.CheckForUpdateLoader();
				}
				if (result) {
					this.ReplaceLoader(redistrPath, currentLoaderFolder, assemblyName);
					if (this.IsOldLoader(currentLoaderFolder, "adxloader", redistrPath, assemblyName) || this.IsOldLoader(currentLoaderFolder, "adxloader64", redistrPath, assemblyName))
						this.ShowLoaderUpdateWarning();
				}
			}
		}

		/// <summary>
		/// Build start: marks the host busy, clears the log target when logging is on, and removes
		/// previous error-list entries so only this build's messages remain.
		/// </summary>
		private void dteBuildEvents_OnBuildBegin(vsBuildScope scope, vsBuildAction action) {
			this.busyCallback(true);
			OutputWindowHelper.Clear();
			if (this.errorListProvider != null) {
				this.errorListProvider.RemoveAllTasks();
			}
		}

		private string GetVSVersion(EnvDTE.Project project) {
			return Path.GetFileName(project.DTE.RegistryRoot);
		}

		/// <summary>
		/// Major version from the project's DTE registry root, or 8 when it cannot be parsed.
		/// Versions 10 and later switch RegisterAssembly to the resolve-handler and regasm-tool
		/// path.
		/// </summary>
		private int GetMajorVSVersion(EnvDTE.Project project) {
			try {
				string[] versionParts = this.GetVSVersion(project).Split('.');
				if (versionParts.Length > 0)
					return Convert.ToInt32(versionParts[0]);
			}
			catch (Exception) { }
			return 8;
		}

		/// <summary>
		/// Build end: clears the busy state and forgets every recorded output timestamp, so the
		/// next build starts with none.
		/// </summary>
		private void dteBuildEvents_OnBuildDone(vsBuildScope scope, vsBuildAction action) {
			this.busyCallback(false);
			this.modificationTimeList.Clear();
		}
		#region Class loading
		/// <summary>
		/// Answers every resolution request with this assembly, whatever name was asked for.
		/// OnBuildProjConfigDone attaches it only while it creates and uses the proxy.
		/// </summary>
		public static System.Reflection.Assembly AssemblyResolveEventHandler(object sender, System.ResolveEventArgs args) {
			return typeof(Registrator).Assembly;
		}
		#endregion Class loading

		#region Signing 
		/// <summary>
		/// Signs according to the project's .sign file. When signing is enabled, the certificate
		/// comes from the store by hash or from a file, with a password if one is set. With
		/// supportLoader the output, the loader manifest and each loader found in the output folder
		/// are signed and copied back to the Loader folder; without it only an unsigned output is
		/// signed. When signing is disabled, or a step fails, RemoveSign strips signatures again
		/// and a failure is reported as a warning.
		/// </summary>
		private void SignProject(EnvDTE.Project project, string projectFolder, string primaryOutput, string intermediateDir, bool supportLoader) {
			if (project != null) {
				string certificateFile, certificatePassword, certificateHash, timestamp, timestampSHA256;
				string projectName = project.Name;
				string uniqueProjectName = project.UniqueName;
				bool sha1, sha256;

				string loader32FilePath = string.Empty;
				// Each loader is the first file in the output folder matching adxloader.*dll or
				// adxloader64.*dll; when none is found the path stays empty and that loader is
				// skipped.
				if (supportLoader) {
					try {
						loader32FilePath = Directory.GetFiles(Path.GetDirectoryName(primaryOutput), "adxloader.*dll")[0];
					}
					catch (Exception) { }
				}
				string loader64FilePath = string.Empty;
				if (supportLoader) {
					try {
						loader64FilePath = Directory.GetFiles(Path.GetDirectoryName(primaryOutput), "adxloader64.*dll")[0];
					}
					catch (Exception) { }
				}

				try {
					string signingXmlPath = Path.Combine(projectFolder, projectName + ".sign");
					if (this.IsSigningEnabled(project, signingXmlPath, projectName, out certificateFile, out certificatePassword, out certificateHash, out sha1, out sha256, out timestamp, out timestampSHA256)) {
						string certificateFullPath = string.Empty;
						string certificatePath = string.Empty;
						X509Certificate2 certificate = null;

						this.SetVsStatusText("Checking the certificate...");
						// A certificate hash takes precedence over a certificate file, and a file
						// with a password is opened with it.
						if (!string.IsNullOrEmpty(certificateHash)) {
							StoreName certificateStore;
							certificate = Signer.GetCertificateByHash(certificateHash, out certificateStore);
							certificatePath = certificateHash;
							string signatureId = "/sign=\"" + Path.GetDirectoryName(primaryOutput) + "\" " +
								"/certificateHash=\"" + certificateHash + "\"";
						}
						else if (!string.IsNullOrEmpty(certificateFile)) {
							certificatePath = certificateFile;
							if (string.IsNullOrEmpty(certificatePassword)) {
								certificate = new X509Certificate2(certificateFile);
								string signatureId = "/sign=\"" + Path.GetDirectoryName(primaryOutput) + "\" " +
									"/certificateFile=\"" + certificateFile + "\"";
							}
							else {
								certificate = new X509Certificate2(certificateFile, certificatePassword);
								string signatureId = "/sign=\"" + Path.GetDirectoryName(primaryOutput) + "\" " +
									"/certificateFile=\"" + certificateFile + "\" " +
									"/certificatePassword=\"" + certificatePassword + "\"";
							}
						}
						// When neither source yields a certificate, a warning points at the .sign
						// file and the method returns without signing or removing signatures.
						if (certificate == null) {
							DTEHelperObject.ReportWarning("Signing is enabled but the certificate is not set.", projectName + ".sign");
							return;
						}
						// A certificate that cannot sign code or has no private key throws, and
						// the outer catch turns that into RemoveSign plus a warning naming the
						// hash or file.
						if (!Signer.CanSignWith(certificate))
							throw new ApplicationException(string.Format("This certificate cannot be used for code signing - '{0}'", certificatePath));
						if (!Signer.HasPrivateKey(certificate))
							throw new ApplicationException(string.Format("This certificate does not contain a private key - '{0}'", certificatePath));

						if (supportLoader) {
							string loaderFolder = Path.Combine(projectFolder, "Loader");
							string manifestPath = Path.Combine(Path.GetDirectoryName(primaryOutput), "adxloader.dll.manifest");

							// The manifest is re-signed unless the output still has the timestamp
							// recorded before the build and the manifest is already signed with
							// this certificate. An unchanged output whose manifest was signed with
							// a different certificate is therefore still re-signed.
							bool signManifest = true;
							if (this.modificationTimeList.ContainsKey(uniqueProjectName)) {
								if (File.GetLastWriteTimeUtc(primaryOutput) == this.modificationTimeList[uniqueProjectName])
									signManifest = false;
							}

							if (!signManifest)
								signManifest = !Signer.IsXMLFileSignedWith(certificate, manifestPath);

							this.SetVsStatusText(string.Format("Signing {0}...", Path.GetFileName(primaryOutput)));
							OutputWindowHelper.Write(string.Format("{0} -> Sign {1}... ", projectName, Path.GetFileName(primaryOutput)), false);
							try {
								// The output is signed before the manifest because the manifest
								// records the MD5 hash of the output file, so the hash must be
								// taken from the final, signed file.
								Signer.SignBinaryFile(certificate, primaryOutput, sha1, sha256, timestamp, timestampSHA256);
							}
							catch (Exception) {
								OutputWindowHelper.Write("Failed. See the 'Error List' window for more details.", true);
								throw;
							}
							OutputWindowHelper.Write("Success", true);
							// The signed output is also copied into the intermediate directory,
							// overwriting the copy there; a failure is only written to the output
							// window.
							if (!string.IsNullOrEmpty(intermediateDir)) {
								try {
									string primaryOutputFileName = Path.GetFileName(primaryOutput);
									string outputPath = Path.Combine(intermediateDir, primaryOutputFileName);
									File.Copy(primaryOutput, outputPath, true);
								}
								catch (Exception ex) {
									OutputWindowHelper.Write(string.Format("{0} -> Failed to update the '{1}' file in the intermediate directory of the project: {2}", projectName, Path.GetFileName(primaryOutput), ex.Message), true);
								}
							}

							if (signManifest) {
								this.SetVsStatusText(string.Format("Signing {0}...", Path.GetFileName(manifestPath)));
								OutputWindowHelper.Write(string.Format("{0} -> Sign {1}... ", projectName, Path.GetFileName(manifestPath)), false);
								try {
									string fileHash = Crypto.GetMD5FileHash(primaryOutput);
									// From Visual Studio major version 16 SignLoaderManifest2 is
									// used; earlier versions use SignLoaderManifest with X509Data
									// key info.
									if (this.MajorVSVersion >= 16)
										Signer.SignLoaderManifest2(certificate, manifestPath, fileHash, Path.GetFileNameWithoutExtension(primaryOutput));
									else
										Signer.SignLoaderManifest(certificate, manifestPath, fileHash, Path.GetFileNameWithoutExtension(primaryOutput), Signer.XMLKeyInfoType.X509Data);

									File.Copy(manifestPath, Path.Combine(loaderFolder, "adxloader.dll.manifest"), true);
								}
								catch (Exception) {
									OutputWindowHelper.Write("Failed. See the 'Error List' window for more details.", true);
									throw;
								}
								OutputWindowHelper.Write("Success", true);
							}
							// The manifest stores a hash of each loader through Signer.SaveHash
							// only when the manifest itself was re-signed in this call. The loader
							// is signed in either case and copied back to the Loader folder.
							if (!string.IsNullOrEmpty(loader32FilePath)) {
								if (signManifest) {
									Signer.SaveHash(manifestPath, loader32FilePath, "ObroVik.Design.fp.exe", Signer.XMLKeyInfoType.X509Data);
								}

								this.SetVsStatusText(string.Format("Signing {0}...", Path.GetFileName(loader32FilePath)));
								OutputWindowHelper.Write(string.Format("{0} -> Sign {1}... ", projectName, Path.GetFileName(loader32FilePath)), false);
								try {
									Signer.SignBinaryFile(certificate, loader32FilePath, sha1, sha256, timestamp, timestampSHA256);
									File.Copy(loader32FilePath, Path.Combine(loaderFolder, Path.GetFileName(loader32FilePath)), true);
								}
								catch (Exception) {
									OutputWindowHelper.Write("Failed. See the 'Error List' window for more details.", true);
									throw;
								}
								OutputWindowHelper.Write("Success", true);
							}
							if (!string.IsNullOrEmpty(loader64FilePath)) {
								if (signManifest) {
									Signer.SaveHash(manifestPath, loader64FilePath, "ObroVik.Design.fp.exe", Signer.XMLKeyInfoType.X509Data);
								}

								this.SetVsStatusText(string.Format("Signing {0}...", Path.GetFileName(loader64FilePath)));
								OutputWindowHelper.Write(string.Format("{0} -> Sign {1}... ", projectName, Path.GetFileName(loader64FilePath)), false);
								try {
									Signer.SignBinaryFile(certificate, loader64FilePath, sha1, sha256, timestamp, timestampSHA256);
									File.Copy(loader64FilePath, Path.Combine(loaderFolder, Path.GetFileName(loader64FilePath)), true);
								}
								catch (Exception) {
									OutputWindowHelper.Write("Failed. See the 'Error List' window for more details.", true);
									throw;
								}
								OutputWindowHelper.Write("Success", true);
							}
						}
						else {
							// Without loader support the output is signed only when it has no
							// signature yet, and the intermediate copy is refreshed either way.
							if (Signer.IsBinaryFileUnsigned(primaryOutput, true)) {
								this.SetVsStatusText(string.Format("Signing {0}...", Path.GetFileName(primaryOutput)));
								OutputWindowHelper.Write(string.Format("{0} -> Sign {1}... ", projectName, Path.GetFileName(primaryOutput)), false);
								try {
									Signer.SignBinaryFile(certificate, primaryOutput, sha1, sha256, timestamp, timestampSHA256);
								}
								catch (Exception) {
									OutputWindowHelper.Write("Failed. See the 'Error List' window for more details.", true);
									throw;
								}
								OutputWindowHelper.Write("Success", true);
							}
							if (!string.IsNullOrEmpty(intermediateDir)) {
								try {
									string primaryOutputFileName = Path.GetFileName(primaryOutput);
									string outputPath = Path.Combine(intermediateDir, primaryOutputFileName);
									File.Copy(primaryOutput, outputPath, true);
								}
								catch (Exception ex) {
									OutputWindowHelper.Write(string.Format("{0} -> Failed to update the '{1}' file in the intermediate directory of the project: {2}", projectName, Path.GetFileName(primaryOutput), ex.Message), true);
								}
							}
						}
					}
					else {
						// Unsign the signed loader(s) and primary output
						this.RemoveSign(projectFolder, primaryOutput, loader32FilePath, loader64FilePath);
					}
				}
				catch (Exception ex) {
					// Unsign the signed loader(s) and primary output
					this.RemoveSign(projectFolder, primaryOutput, loader32FilePath, loader64FilePath);
					DTEHelperObject.ReportWarning(this.ExceptionToMore(string.Format("Signing failed ({0}).", projectName), ex), ex.Source);
				}
			}
		}
		/// <summary>
		/// Undoes signing. When a signature was removed from the loader manifest, the manifest is
		/// copied back to the Loader folder and all other files are treated as signed. The output
		/// loses its signature if it has one; signed loaders in the Loader folder are replaced with
		/// the unsigned redistributables, and so are the matching output-folder copies that exist.
		/// All errors are swallowed.
		/// </summary>
		private void RemoveSign(string projectFolder, string primaryOutput, string loader32FilePath, string loader64FilePath) {
			try {
				string loaderFolder = Path.Combine(projectFolder, "Loader");
				string outputFolder = Path.GetDirectoryName(primaryOutput);
				string manifestPath = Path.Combine(Path.GetDirectoryName(primaryOutput), "adxloader.dll.manifest");
				bool totalResult = false;
				if (Signer.RemoveSignatureFromLoaderManifest(manifestPath)) {
					totalResult = true;
					if (Directory.Exists(loaderFolder))
						File.Copy(manifestPath, Path.Combine(loaderFolder, "adxloader.dll.manifest"), true);
				}

				if (!Signer.IsBinaryFileUnsigned(primaryOutput, true) || totalResult) {
					try {
						Signer.RemoveSignatureFromBinaryFile(primaryOutput);
					}
					catch { }
				}

				string redistrPath = Path.GetFullPath(Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "..\\Redistributables"));
				if (Directory.Exists(redistrPath)) {
					string tmpFilePath = Path.Combine(loaderFolder, Path.GetFileName(loader32FilePath));
					if (!Signer.IsBinaryFileUnsigned(tmpFilePath, true) || totalResult) {
						File.Copy(Path.Combine(redistrPath, "adxloader.dll"), tmpFilePath, true);
						tmpFilePath = Path.Combine(outputFolder, Path.GetFileName(loader32FilePath));
						if (File.Exists(tmpFilePath))
							File.Copy(Path.Combine(redistrPath, "adxloader.dll"), tmpFilePath, true);
					}
					tmpFilePath = Path.Combine(loaderFolder, Path.GetFileName(loader64FilePath));
					if (!Signer.IsBinaryFileUnsigned(tmpFilePath, true) || totalResult) {
						File.Copy(Path.Combine(redistrPath, "adxloader64.dll"), tmpFilePath, true);
						tmpFilePath = Path.Combine(outputFolder, Path.GetFileName(loader64FilePath));
						if (File.Exists(tmpFilePath))
							File.Copy(Path.Combine(redistrPath, "adxloader64.dll"), tmpFilePath, true);
					}
				}
			}
			catch (Exception) { }
		}
		private string ExceptionToMore(Exception objException) {
			return this.ExceptionToMore(string.Empty, objException);
		}
		/// <summary>
		/// Builds a message of a fixed error prefix, an optional source and the exception message.
		/// When OBDELIXExceptionManager supplies more text, a line of dashes as long as that
		/// heading separates it, so a 40-character heading gets 40 dashes.
		/// </summary>
		private string ExceptionToMore(string source, Exception objException) {
			StringBuilder builder = new StringBuilder();
			string message = "ObroVik for Microsoft Office and .NET error: " + (string.IsNullOrEmpty(source) ? string.Empty : source + " ") + objException.Message;
			builder.Append(message + Environment.NewLine);
			string exceptionText = OBDELIXExceptionManager.GetErrorText(objException);
			if (!string.IsNullOrEmpty(exceptionText)) {
				string line = string.Empty;
				for (int i = 0; i < message.Length; i++) {
					line += "-";
				}
				builder.Append(line + Environment.NewLine);
				builder.Append(exceptionText);
			}
			return builder.ToString();
		}
		/// <summary>
		/// Expands a leading [Name] token that names an Environment.SpecialFolder, compared without
		/// case. [MyDocuments]\certs\a.pfx becomes the My Documents path followed by \certs\a.pfx,
		/// normalized by GetFullPath. Unknown names and paths not starting with [ come back
		/// unchanged.
		/// </summary>
		private string ReplaceWithLocalPath(string filePath) {
			if (!string.IsNullOrEmpty(filePath) && filePath.Trim().StartsWith("[")) {
				string[] tmpPathParts = filePath.Trim().Split('[', ']');
				if (tmpPathParts.Length > 1 && !string.IsNullOrEmpty(tmpPathParts[1])) {
					foreach (var folder in Enum.GetValues(typeof(Environment.SpecialFolder))) {
						if (string.Compare(tmpPathParts[1], folder.ToString(), true) == 0) {
							filePath = Path.GetFullPath(filePath.Replace("[" + tmpPathParts[1] + "]", Environment.GetFolderPath((Environment.SpecialFolder)folder)));
							break;
						}
					}
				}
			}
			return filePath;
		}
		/// <summary>
		/// True only when the .sign file exists and its root carries enabled="true" exactly, case
		/// included. A file that is not well-formed XML throws to the caller.
		/// </summary>
		private bool IsSigningEnabled(string filePath) {
			bool enabled = false;

			if (File.Exists(filePath)) {
				XmlDocument oDoc = new XmlDocument();
				XmlTextReader reader = null;
				try {
					reader = new XmlTextReader(filePath);
					reader.XmlResolver = null;
					oDoc.Load(reader);
				}
				finally {
					if (reader != null) {
						reader.Close();
					}
				}

				XmlElement oRoot = oDoc.DocumentElement;
				if (oRoot.HasAttributes) {
					XmlAttribute enabledAttri = oRoot.Attributes["enabled"];
					if (enabledAttri != null) {
						enabled = enabledAttri.Value == "true";
					}
				}
			}
			return enabled;
		}
		/// <summary>
		/// Reads the full signing settings from the .sign file. Root attributes give enabled, sha1
		/// and sha256, and the children of signingOptions give the certificate path, hash,
		/// encrypted password and the two timestamp values. Missing items keep the defaults set
		/// first: empty strings and hash choices that depend on the Windows version.
		/// </summary>
		private bool IsSigningEnabled(EnvDTE.Project project, string filePath, string projectName, out string certificateFile, out string certificatePassword, out string certificateHash, out bool sha1, out bool sha256, out string timestamp, out string timestampSHA256) {
			bool enabled = false;

			certificateFile = string.Empty;
			certificatePassword = string.Empty;
			certificateHash = string.Empty;
			timestamp = string.Empty;
			timestampSHA256 = string.Empty;

			sha1 = true;
			sha256 = true;

			// Default digest choice by Windows version: below 6 and at 6.0 SHA-1 only, at 6.1
			// SHA-256 only, and from 6.2 both. For 6.1 the first test leaves sha256 true, so the
			// second clears sha1. Explicit sha1 or sha256 attributes in the file override these
			// defaults.
			if (Environment.OSVersion.Version.Major < 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0)) {
				sha256 = false;
			}

			if (Environment.OSVersion.Version.Major < 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)) {
				if (sha256)
					sha1 = false;
			}

			if (File.Exists(filePath)) {
				XmlDocument oDoc = new XmlDocument();
				XmlTextReader reader = null;
				try {
					reader = new XmlTextReader(filePath);
					reader.XmlResolver = null;
					oDoc.Load(reader);
				}
				finally {
					if (reader != null) {
						reader.Close();
					}
				}

				XmlElement oRoot = oDoc.DocumentElement;
				if (oRoot.HasAttributes) {
					XmlAttribute enabledAttri = oRoot.Attributes["enabled"];
					if (enabledAttri != null) {
						enabled = enabledAttri.Value == "true";
					}
					XmlAttribute sha1Attri = oRoot.Attributes["sha1"];
					if (sha1Attri != null) {
						sha1 = sha1Attri.Value == "true";
					}
					XmlAttribute sha256Attri = oRoot.Attributes["sha256"];
					if (sha256Attri != null) {
						sha256 = sha256Attri.Value == "true";
					}
				}
				if (oRoot.HasChildNodes) {
					// The stored password is decrypted with a key that Crypto.GetSHA1HashData
					// derives from the project name, after Crypto.Initialize with the same name; a
					// decryption failure leaves the password empty.
					Crypto.Initialize(project.Name);
					XmlNode child;
					string uniqueProjectName = Crypto.GetSHA1HashData(projectName, true);
					XmlElement oElementChild = oRoot["signingOptions"];
					if (oElementChild != null && oElementChild.HasChildNodes) {
						XmlNodeList osElementChildList = oElementChild.ChildNodes;
						for (int i = 0; i < osElementChildList.Count; i++) {
							child = osElementChildList[i];
							if (Utilities.CompareOBDELIXStrings(child.Name, "certificatePath")) {
								if (child.FirstChild != null)
									certificateFile = this.ReplaceWithLocalPath(child.FirstChild.Value);
							}
							else if (Utilities.CompareOBDELIXStrings(child.Name, "certificateHash")) {
								if (child.FirstChild != null)
									certificateHash = child.FirstChild.Value;
							}
							else if (Utilities.CompareOBDELIXStrings(child.Name, "certificatePassword")) {
								if (child.FirstChild != null) {
									try {
										certificatePassword = Crypto.Decrypt(child.FirstChild.Value, uniqueProjectName);
									}
									catch (Exception) { }
								}
							}
							else if (Utilities.CompareOBDELIXStrings(child.Name, "timestamp")) {
								if (child.FirstChild != null)
									timestamp = child.FirstChild.Value;
							}
							else if (Utilities.CompareOBDELIXStrings(child.Name, "timestampSHA256")) {
								if (child.FirstChild != null)
									timestampSHA256 = child.FirstChild.Value;
							}
						}
					}
				}
			}

			return enabled;
		}

		/// <summary>
		/// Writes an embedded resource's bytes to fileName, creating the file or overwriting an
		/// existing one.
		/// </summary>
		private void ExtractResource(string resource, string fileName) {
			FileStream stream = null;
			byte[] result = Utilities.GetEmbeddedStream(resource);
			try {
				stream = new FileStream(fileName, FileMode.Create);
				stream.Write(result, 0, result.Length);
			}
			finally {
				if (stream != null)
					stream.Close();
			}
		}

		/// <summary>
		/// Registers through a regasm executable extracted into a temporary _regasm folder beside
		/// the project. The executable and its config are chosen by Visual Studio version, with 8.0
		/// and 9.0 getting a separate pair, and by edition. The copy of the output left in the
		/// project's Temp folder is unregistered first, then the new output is registered with
		/// /codebase when registration is on, each run waiting for regasm to exit. The tools and
		/// the folder are deleted afterwards, even on failure.
		/// </summary>
		private void PreRegisterAssembly(string projectFullName, string primaryOutput, bool registerOutputState, bool expressEdition, string vsVersion) {
			string projectFolder = Path.Combine(Path.GetDirectoryName(projectFullName), "_regasm");
			try {
				if (!Directory.Exists(projectFolder)) {
					Directory.CreateDirectory(projectFolder);
				}
				if (Directory.Exists(projectFolder)) {
					string tmpPath = Path.Combine(projectFolder, "regasm.exe");
					string tmpPath1 = Path.Combine(projectFolder, "regasm.exe.config");
					try {
						if (!File.Exists(tmpPath)) {
							if (Utilities.CompareOBDELIXStrings(vsVersion, "8.0") || Utilities.CompareOBDELIXStrings(vsVersion, "9.0")) {
								if (expressEdition) {
									this.ExtractResource("ObroVik.Design.RegAsm2.exe", tmpPath);
									this.ExtractResource("ObroVik.Design.regasm2.exe.config", tmpPath1);
								}
								else {
									this.ExtractResource("ObroVik.Wizard.Regasm.RegAsm2.exe", tmpPath);
									this.ExtractResource("ObroVik.Wizard.Regasm.regasm2.exe.config", tmpPath1);
								}
							}
							else {
								if (expressEdition) {
									this.ExtractResource("ObroVik.Design.RegAsm.exe", tmpPath);
									this.ExtractResource("ObroVik.Design.regasm.exe.config", tmpPath1);
								}
								else {
									this.ExtractResource("ObroVik.Wizard.Regasm.RegAsm.exe", tmpPath);
									this.ExtractResource("ObroVik.Wizard.Regasm.regasm.exe.config", tmpPath1);
								}
							}
						}
						if (File.Exists(tmpPath)) {
							string primaryOutputTempFolder = Path.Combine(Path.GetDirectoryName(projectFullName), "Temp");
							if (Directory.Exists(primaryOutputTempFolder)) {
								string primaryOutputTempPath = Path.Combine(primaryOutputTempFolder, Path.GetFileName(primaryOutput));
								if (File.Exists(primaryOutputTempPath)) {
									System.Diagnostics.Process exeProcess = new System.Diagnostics.Process();
									exeProcess.StartInfo.FileName = tmpPath;
									exeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
									exeProcess.StartInfo.UseShellExecute = true;
									exeProcess.StartInfo.Arguments = "/u \"" + primaryOutputTempPath + "\" /codebase";
									exeProcess.Start();
									exeProcess.WaitForExit();
								}
							}
							if (registerOutputState) {
								System.Diagnostics.Process exeProcess = new System.Diagnostics.Process();
								exeProcess.StartInfo.FileName = tmpPath;
								exeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
								exeProcess.StartInfo.UseShellExecute = true;
								exeProcess.StartInfo.Arguments = "\"" + primaryOutput + "\" /codebase";
								exeProcess.Start();
								exeProcess.WaitForExit();
							}
						}
					}
					finally {
						if (File.Exists(tmpPath)) {
							try {
								File.Delete(tmpPath);
							}
							catch { }
						}
						if (File.Exists(tmpPath1)) {
							try {
								File.Delete(tmpPath1);
							}
							catch { }
						}
					}
				}
			}
			finally {
				if (Directory.Exists(projectFolder)) {
					try {
						Utilities.SafelyDeleteDirectory(projectFolder, true);
					}
					catch { }
				}
			}
		}

		#endregion Signing

		#region VSTORegistrator
		public static System.Reflection.Assembly DependencyResolveEventHandler(object sender, System.ResolveEventArgs args) {
			System.Reflection.Assembly assembly = null;
			try {
				string assemblyName = args.Name.Split(',')[0] + ".dll";
				assembly = Utilities.LoadFrom(Path.Combine(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase, assemblyName));
			}
			catch (Exception) { }
			return assembly;
		}

		/// <summary>
		/// Runs inside the child AppDomain on the proxy. It loads the output, aligns the loader
		/// manifest with the assembly's name, token, XLL class and runtime version, and does
		/// regasm-style registration for projects that cannot set it during the build. For a
		/// pending request it then registers or unregisters each public class by its base type. Any
		/// exception is wrapped and returned rather than thrown, so the caller in the default
		/// domain receives it as a value.
		/// </summary>
		public Exception RegisterAssembly(int rtmType, int bMode, string projectFolder, string configurationName, string primaryOutput, string projectKind, string projectFullName, bool registerOutputState, bool prismBugMode, bool expressEdition) {
			try {
				BuildMode buildMode = (BuildMode)bMode;
				OBDELIXRuntimeType runtime = (OBDELIXRuntimeType)rtmType;
				if (runtime != OBDELIXRuntimeType.VSTOCompatible) {
					string projectKey = string.Empty;
					string xllClass = string.Empty;
					string imageRuntimeVersion = string.Empty;
					string assemblyFileName = Path.GetFileNameWithoutExtension(primaryOutput);
					Assembly assembly = null;
					try {
						// From VS 10, dependencies resolve through DependencyResolveEventHandler
						// and the output is loaded with Utilities.LoadFrom; earlier versions use
						// Assembly.LoadFile. The handler stays attached to the child domain, which
						// the caller unloads.
						if (this.GetMajorVSVersion(this.TargetProject) >= 10) {
							AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(Registrator.DependencyResolveEventHandler);
							if ((Utilities.CompareOBDELIXStrings(projectKind, Registrator.ChromeProjectKind) && prismBugMode || Utilities.CompareOBDELIXStrings(projectKind, Registrator.VCProjectKind)) || expressEdition) {
								this.PreRegisterAssembly(projectFullName, primaryOutput, registerOutputState, expressEdition, vsVersion);
							}
							assembly = Utilities.LoadFrom(primaryOutput);
						}
						else {
							assembly = Assembly.LoadFile(primaryOutput);
						}
						string storedPublicToken = string.Empty;
						string storedAssemblyName = string.Empty;
						string storedXllClass = string.Empty;
						string storedImageRuntimeVersion = string.Empty;
						string loaderManifestPath = Path.Combine(Path.GetDirectoryName(primaryOutput), "adxloader.dll.manifest");
						storedPublicToken = Registrator.GetPublicTokenFromManifest(loaderManifestPath, ref storedAssemblyName, ref storedXllClass, ref storedImageRuntimeVersion);
						// The XLL class is searched for only when the existing manifest already
						// names one; for a manifest without xllClass both values stay empty and
						// compare equal.
						Registrator.GetPublicToken(assembly, ((storedXllClass == string.Empty) ? false : true), ref projectKey, ref xllClass, ref imageRuntimeVersion);
						// When any of the four values differs, both the output folder's manifest
						// and the project's Loader copy are rewritten.
						if (!Utilities.CompareOBDELIXStrings(xllClass, storedXllClass) || !Utilities.CompareOBDELIXStrings(projectKey, storedPublicToken) || !Utilities.CompareOBDELIXStrings(assemblyFileName, storedAssemblyName) || !Utilities.CompareOBDELIXStrings(imageRuntimeVersion, storedImageRuntimeVersion)) {
							Registrator.SetPublicTokenInManifest(loaderManifestPath, assemblyFileName, projectKey, xllClass, imageRuntimeVersion);
							Registrator.SetPublicTokenInManifest(Path.Combine(projectFolder, "Loader\\adxloader.dll.manifest"), assemblyFileName, projectKey, xllClass, imageRuntimeVersion);
						}

						// Before VS 10 the same emulated registration happens in-process with
						// RegistrationServices: the Temp copy is unregistered, then the new output
						// is registered with its code base.
						if (this.GetMajorVSVersion(this.TargetProject) < 10) {
							if ((Utilities.CompareOBDELIXStrings(projectKind, Registrator.ChromeProjectKind) && prismBugMode || Utilities.CompareOBDELIXStrings(projectKind, Registrator.VCProjectKind)) || expressEdition) {
								RegistrationServices regasm = new RegistrationServices();
								string primaryOutputTempFolder = Path.Combine(Path.GetDirectoryName(projectFullName), "Temp");
								if (Directory.Exists(primaryOutputTempFolder)) {
									string primaryOutputTempPath = Path.Combine(primaryOutputTempFolder, Path.GetFileName(primaryOutput));
									if (File.Exists(primaryOutputTempPath)) {
										Assembly obdelixAssembly = Assembly.LoadFile(primaryOutputTempPath);
										regasm.UnregisterAssembly(obdelixAssembly);
									}
								}
								if (registerOutputState) {
									regasm.RegisterAssembly(assembly, AssemblyRegistrationFlags.SetCodeBase);
								}
							}
						}

						// Per-type registration runs only for an explicit request. Each public
						// class is matched on the full name of its direct base type, so a class
						// that derives further down from a module base does not match.
						if (buildMode != BuildMode.Unknown) {
							System.Reflection.Module[] assemblyModules = assembly.GetModules();
							foreach (System.Reflection.Module module in assemblyModules) {
								Type[] assemblyTypes = module.GetTypes();
								foreach (Type type in assemblyTypes) {
									if (type.IsPublic && type.IsClass) {
										if (Utilities.CompareOBDELIXStrings(type.BaseType.FullName, "ObroVik.MSO.OBDELIXAddinModule")) {
											this.RegisterAddinModule(type, buildMode);
										}
										else if (Utilities.CompareOBDELIXStrings(type.BaseType.FullName, "ObroVik.RTD.ADXRTDServerModule")) {
										}
										else if (Utilities.CompareOBDELIXStrings(type.BaseType.FullName, "ObroVik.SmartTag.OBDELIXSmartTagActionImpl")) {
											this.RegisterSTAction(type, buildMode);
										}
										else if (Utilities.CompareOBDELIXStrings(type.BaseType.FullName, "ObroVik.SmartTag.OBDELIXSmartTagRecognizerImpl")) {
											this.RegisterSTRecognizer(type, buildMode);
										}
										else if (Utilities.CompareOBDELIXStrings(type.BaseType.FullName, "ObroVik.MSO.ADXXLLModule")) {
											this.RegisterXLLModule(type, buildMode, primaryOutput, storedAssemblyName);
										}
									}
								}
							}
						}
					}
					finally {
						assembly = null;
					}
				}
			}
			catch (Exception ex) {
				return new Exception("The 'RegisterAssembly' function failed.", ex);
			}
			return null;
		}

		/// <summary>
		/// Rewrites the product version in a binary's version resource. The requested string, up to
		/// four dot-separated parts, is parsed first, and the current ProductVersion is read from
		/// the string table named by the first translation entry. When the numbers differ, the new
		/// text is written over the old string in place, the fixed product version fields are
		/// updated, and the whole block is written back with the resource update API.
		/// </summary>
		private void UpdateFileProductVersion(string filePath, string productVersion) {
			if (!string.IsNullOrEmpty(productVersion)) {
				IntPtr retVal = IntPtr.Zero;
				try {
					uint major = 0;
					uint minor = 0;
					uint build = 0;
					uint revision = 0;
					uint major1 = 0;
					uint minor1 = 0;
					uint build1 = 0;
					uint revision1 = 0;
					string[] verParts = productVersion.Split('.');
					if (verParts.Length != 0) {
						switch (verParts.Length) {
							case 1:
								major1 = Convert.ToUInt32(verParts[0]);
								break;
							case 2:
								major1 = Convert.ToUInt32(verParts[0]);
								minor1 = Convert.ToUInt32(verParts[1]);
								break;
							case 3:
								major1 = Convert.ToUInt32(verParts[0]);
								minor1 = Convert.ToUInt32(verParts[1]);
								build1 = Convert.ToUInt32(verParts[2]);
								break;
							case 4:
								major1 = Convert.ToUInt32(verParts[0]);
								minor1 = Convert.ToUInt32(verParts[1]);
								build1 = Convert.ToUInt32(verParts[2]);
								revision1 = Convert.ToUInt32(verParts[3]);
								break;
						}
						uint pHandle = 0;
						uint infoSize = Registrator.GetFileVersionInfoSize(filePath, out pHandle);
						if (infoSize != 0) {
							retVal = Marshal.AllocHGlobal((int)infoSize);
							if (Registrator.GetFileVersionInfo(filePath, 0, infoSize, retVal)) {
								uint verLen = 0;
								IntPtr verPtr = IntPtr.Zero;
								// The first translation entry holds language and code page as two
								// 16-bit words; each is formatted as four hex digits and the two
								// are joined to name the string table, giving a key of the form
								// LLLLCCCC.
								if (Registrator.VerQueryValue(retVal, "\\VarFileInfo\\Translation", out verPtr, out verLen)) {
									uint a = (uint)Marshal.ReadInt16(verPtr);
									string lang = a.ToString("x4");
									a = (uint)Marshal.ReadInt16(new IntPtr(verPtr.ToInt64() + 2));
									lang += a.ToString("x4");
									verLen = 0;
									IntPtr verPtr1 = IntPtr.Zero;
									if (Registrator.VerQueryValue(retVal, "\\StringFileInfo\\" + lang + "\\ProductVersion", out verPtr1, out verLen)) {
										if (Marshal.PtrToStringAuto(verPtr1).Contains(","))
											verParts = Marshal.PtrToStringAuto(verPtr1).Split(',');
										else
											verParts = Marshal.PtrToStringAuto(verPtr1).Split('.');
										if (productVersion.Length > verLen - 1)
											productVersion = productVersion.Substring(0, (int)verLen - 1);
										switch (verParts.Length) {
											case 1:
												major = Convert.ToUInt32(verParts[0].Trim());
												break;
											case 2:
												major = Convert.ToUInt32(verParts[0].Trim());
												minor = Convert.ToUInt32(verParts[1].Trim());
												break;
											case 3:
												major = Convert.ToUInt32(verParts[0].Trim());
												minor = Convert.ToUInt32(verParts[1].Trim());
												build = Convert.ToUInt32(verParts[2].Trim());
												break;
											case 4:
												major = Convert.ToUInt32(verParts[0].Trim());
												minor = Convert.ToUInt32(verParts[1].Trim());
												build = Convert.ToUInt32(verParts[2].Trim());
												revision = Convert.ToUInt32(verParts[3].Trim());
												break;
										}
										if (major != major1 || minor != minor1 || build != build1 || revision != revision1) {
											byte[] textBytes = Encoding.Unicode.GetBytes(productVersion);
											Marshal.Copy(textBytes, 0, verPtr1, textBytes.Length);
											Marshal.WriteInt16(verPtr1, textBytes.Length, 0);
											verLen = 0;
											if (Registrator.VerQueryValue(retVal, "\\", out verPtr1, out verLen)) {
												Marshal.WriteInt32(new IntPtr(verPtr1.ToInt64() + 16), (int)((major1 << 16) | minor1));
												Marshal.WriteInt32(new IntPtr(verPtr1.ToInt64() + 20), (int)((build1 << 16) | revision1));
												IntPtr updateHandle = Registrator.BeginUpdateResource(filePath, false);
												if (updateHandle == IntPtr.Zero) {
													new Win32Exception((int)Registrator.GetLastError(), "Could not open file for writing.");
												}
												// The edited buffer replaces the version resource
												// with ID 1, using the language read from the first
												// translation entry.
												if (!Registrator.UpdateResource(updateHandle, (IntPtr)16, (IntPtr)1, (ushort)Marshal.ReadInt16(verPtr), retVal, infoSize)) {
													new Win32Exception((int)Registrator.GetLastError(), "Could not add resource.");
												}
												if (!Registrator.EndUpdateResource(updateHandle, false)) {
													new Win32Exception((int)Registrator.GetLastError(), "Could not write changes to file.");
												}
											}
										}
									}
								}
							}
						}
					}
				}
				finally {
					if (retVal != IntPtr.Zero) {
						Marshal.FreeHGlobal(retVal);
					}
				}
			}
		}
		/// <summary>
		/// Builds the add-in registry path for one host flag. MapPoint and Visio live under
		/// Software\Microsoft\&lt;app&gt;\AddIns and the others under
		/// Software\Microsoft\Office\&lt;app&gt;\AddIns, with the application key taken from
		/// OBDELIXConstants.obdelixOfficeAppKeys at Utilities.IndexOfApp's index. An empty pID
		/// yields the AddIns key itself, which the removal code opens to delete a child.
		/// </summary>
		private string GetRegKey(Registrator.OBDELIXOfficeHostApp host, string pID) {
			int officeAppKey = Utilities.IndexOfApp((int)host);
			if (host == Registrator.OBDELIXOfficeHostApp.ohaMapPoint || host == Registrator.OBDELIXOfficeHostApp.ohaVisio) {
				return string.Format("Software\\Microsoft\\{0}\\AddIns\\{1}", OBDELIXConstants.obdelixOfficeAppKeys[officeAppKey], pID);
			}
			return string.Format("Software\\Microsoft\\Office\\{0}\\AddIns\\{1}", OBDELIXConstants.obdelixOfficeAppKeys[officeAppKey], pID);
		}

		/// <summary>
		/// Handles one add-in module type: it creates an instance and reads its ProgId, name,
		/// all-users flag and supported hosts by reflection. Existing registrations are first
		/// removed for every host, in both registry views on a 64-bit system. A register request
		/// then writes the add-in keys for each supported host and registers task-pane controls; an
		/// unregister request unregisters them and calls UninstallControls. A module without a
		/// ProgId throws, and the instance is disposed at the end.
		/// </summary>
		private void RegisterAddinModule(Type t, BuildMode buildMode) {
			object addinModule = null;
			try {
				addinModule = Activator.CreateInstance(t);
				if (addinModule != null) {
					string progID = Convert.ToString(addinModule.GetType().InvokeMember("GetProgID", BindingFlags.InvokeMethod, null, addinModule, null));
					string addinName = Convert.ToString(addinModule.GetType().InvokeMember("AddinName", BindingFlags.GetProperty, null, addinModule, null));
					if (progID != string.Empty) {
						bool registerForAllUsers = Convert.ToBoolean(addinModule.GetType().InvokeMember("RegisterForAllUsers", BindingFlags.GetProperty, null, addinModule, null));
						int supportedApps = Convert.ToInt32(addinModule.GetType().InvokeMember("SupportedApps", BindingFlags.GetProperty, null, addinModule, null));
						RegistrationServices regasm = new RegistrationServices();

						bool excutingOn64bitOS = true;
						bool is64BitSystem = false;

						OBDELIXRegistryKey baseRegistryKey = null;
						OBDELIXRegistryKey baseRegistryUser = null;
						OBDELIXRegistryKey baseClassesRoot = null;

						// The returned value decides whether a second pass runs in the other
						// registry view; excutingOn64bitOS chooses the view of the first pass,
						// true meaning the 32-bit keys.
						is64BitSystem = Utilities.CheckSystemWow64Support(ref excutingOn64bitOS);
						try {
							if (excutingOn64bitOS) {
								baseRegistryUser = OBDELIXRegistry.CurrentUser32;
								baseRegistryKey = OBDELIXRegistry.LocalMachine32;
								baseClassesRoot = OBDELIXRegistry.ClassesRoot32;
							}
							else {
								baseRegistryUser = OBDELIXRegistry.CurrentUser64;
								baseRegistryKey = OBDELIXRegistry.LocalMachine64;
								baseClassesRoot = OBDELIXRegistry.ClassesRoot64;
							}

							// Drives the two-pass loop: false on entry, set to true together with
							// SwapPlatform after the first pass when is64BitSystem holds, and
							// reset to false after the second pass, which ends the loop.
							bool switchedTo64Bit = false;
							do {
								// Host values are single bit flags from 1 to 2048. Doubling walks
								// every flag of OBDELIXOfficeHostApp in turn, and the loop stops after
								// 2048.
								int obdelixOfficeHostApp = 1;
								do {
									bool pIDExists = false;
									using (OBDELIXRegistryKey _key = baseRegistryUser.OpenSubKey(GetRegKey((OBDELIXOfficeHostApp)obdelixOfficeHostApp, progID), false)) {
										if (_key != null)
											pIDExists = true;
									}
									if (pIDExists) {
										using (OBDELIXRegistryKey officeKey = baseRegistryUser.OpenSubKey(GetRegKey((OBDELIXOfficeHostApp)obdelixOfficeHostApp, string.Empty), true)) {
											if (officeKey != null) {
												officeKey.DeleteSubKey(progID, true);
											}
										}
										// Host flags 1, 2 and 8 also drop the ProgId from the
										// matching AddinsWL value list of the alternative office
										// suite, and flag 2048 deletes the type's AppID and CLSID
										// entries under the classes root.
										if (obdelixOfficeHostApp == 1) {
											using (OBDELIXRegistryKey officeKey = baseRegistryUser.OpenSubKey(@"Software\Kingsoft\Office\ET\AddinsWL", true)) {
												if (officeKey != null) {
													officeKey.DeleteValue(progID);
												}
											}
										}
										else if (obdelixOfficeHostApp == 2) {
											using (OBDELIXRegistryKey officeKey = baseRegistryUser.OpenSubKey(@"Software\Kingsoft\Office\WPS\AddinsWL", true)) {
												if (officeKey != null) {
													officeKey.DeleteValue(progID);
												}
											}
										}
										else if (obdelixOfficeHostApp == 8) {
											using (OBDELIXRegistryKey officeKey = baseRegistryUser.OpenSubKey(@"Software\Kingsoft\Office\WPP\AddinsWL", true)) {
												if (officeKey != null) {
													officeKey.DeleteValue(progID);
												}
											}
										}
										else if (obdelixOfficeHostApp == 2048) {
											using (OBDELIXRegistryKey obdelixAppIdKey = baseClassesRoot.OpenSubKey("AppID", true)) {
												if (obdelixAppIdKey != null) {
													obdelixAppIdKey.DeleteSubKey(t.GUID.ToString("B"), true);
												}
											}

											using (OBDELIXRegistryKey obdelixClsIdKey = baseClassesRoot.OpenSubKey("CLSID", true)) {
												if (obdelixClsIdKey != null) {
													obdelixClsIdKey.DeleteSubKey(t.GUID.ToString("B"), true);
												}
											}
										}
									}

									// Machine-wide keys are cleaned only for all-users modules,
									// and without the flag 2048 class entries handled above.
									if (registerForAllUsers) {
										pIDExists = false;
										using (OBDELIXRegistryKey _key = baseRegistryKey.OpenSubKey(GetRegKey((OBDELIXOfficeHostApp)obdelixOfficeHostApp, progID), false)) {
											if (_key != null)
												pIDExists = true;
										}
										if (pIDExists) {
											using (OBDELIXRegistryKey officeKey = baseRegistryKey.OpenSubKey(GetRegKey((OBDELIXOfficeHostApp)obdelixOfficeHostApp, string.Empty), true)) {
												if (officeKey != null) {
													officeKey.DeleteSubKey(progID, true);
												}
											}
											if (obdelixOfficeHostApp == 1) {
												using (OBDELIXRegistryKey officeKey = baseRegistryKey.OpenSubKey(@"Software\Kingsoft\Office\ET\AddinsWL", true)) {
													if (officeKey != null) {
														officeKey.DeleteValue(progID);
													}
												}
											}
											else if (obdelixOfficeHostApp == 2) {
												using (OBDELIXRegistryKey officeKey = baseRegistryKey.OpenSubKey(@"Software\Kingsoft\Office\WPS\AddinsWL", true)) {
													if (officeKey != null) {
														officeKey.DeleteValue(progID);
													}
												}
											}
											else if (obdelixOfficeHostApp == 8) {
												using (OBDELIXRegistryKey officeKey = baseRegistryKey.OpenSubKey(@"Software\Kingsoft\Office\WPP\AddinsWL", true)) {
													if (officeKey != null) {
														officeKey.DeleteValue(progID);
													}
												}
											}
										}
									}
								}
								while ((obdelixOfficeHostApp *= 2) <= 2048);

								if (is64BitSystem && !switchedTo64Bit) {
									switchedTo64Bit = true;
									if (baseRegistryKey != null)
										baseRegistryKey.SwapPlatform();
									if (baseRegistryUser != null)
										baseRegistryUser.SwapPlatform();
									if (baseClassesRoot != null)
										baseClassesRoot.SwapPlatform();
								}
								else
									switchedTo64Bit = false;

							} while (switchedTo64Bit);
						}
						finally {
							if (baseRegistryKey != null) baseRegistryKey.Dispose();
							if (baseRegistryUser != null) baseRegistryUser.Dispose();
							if (baseClassesRoot != null) baseClassesRoot.Dispose();
						}

						// Registration reads the description and LoadBehavior from the module,
						// then repeats the two-view walk, writing keys only for hosts whose bit is
						// set in SupportedApps. With SupportedApps 3, Excel and Word get keys and
						// every other host is skipped.
						if (buildMode == BuildMode.Register) {
							string addinDescription = Convert.ToString(addinModule.GetType().InvokeMember("Description", BindingFlags.GetProperty, null, addinModule, null));
							int addinLoadBehavior = Convert.ToInt32(addinModule.GetType().InvokeMember("LoadBehavior", BindingFlags.GetProperty, null, addinModule, null));

							try {
								if (excutingOn64bitOS) {
									baseRegistryUser = OBDELIXRegistry.CurrentUser32;
									baseRegistryKey = OBDELIXRegistry.LocalMachine32;
									baseClassesRoot = OBDELIXRegistry.ClassesRoot32;
								}
								else {
									baseRegistryUser = OBDELIXRegistry.CurrentUser64;
									baseRegistryKey = OBDELIXRegistry.LocalMachine64;
									baseClassesRoot = OBDELIXRegistry.ClassesRoot64;
								}

								bool switchedTo64Bit = false;
								do {
									OBDELIXRegistryKey baseKey = baseRegistryUser;
									if (registerForAllUsers) {
										baseKey = baseRegistryKey;
									}
									int obdelixOfficeHostApp = 1;
									do {
										if ((supportedApps & obdelixOfficeHostApp) == obdelixOfficeHostApp) {
											// The start-mode value always goes to the current
											// user's key, even for all-users modules, while
											// FriendlyName, Description, LoadBehavior and
											// CommandLineSafe go to the chosen base key. An empty
											// name or description falls back to the module's type
											// name.
											using (OBDELIXRegistryKey key = baseRegistryUser.CreateSubKey(GetRegKey((OBDELIXOfficeHostApp)obdelixOfficeHostApp, progID))) {
												if (key != null) {
													key.SetValue("OBDELIXStartMode", "FIRSTSTART");
												}
											}

											using (OBDELIXRegistryKey key = baseKey.CreateSubKey(GetRegKey((OBDELIXOfficeHostApp)obdelixOfficeHostApp, progID))) {
												if (key != null) {
													key.SetValue("FriendlyName", string.IsNullOrEmpty(addinName) ? addinModule.GetType().Name : addinName);
													key.SetValue("Description", string.IsNullOrEmpty(addinDescription) ? addinModule.GetType().Name : addinDescription);
													key.SetValue("LoadBehavior", addinLoadBehavior);
													key.SetValue("CommandLineSafe", 0);
												}
											}

											// For flags 1, 2 and 8 the ProgId is added to the
											// alternative suite's AddinsWL list only when
											// Utilities reports that application as installed. For
											// flag 2048 an AppID with an empty DllSurrogate value
											// is created for the type's GUID and linked from its
											// CLSID key.
											if (obdelixOfficeHostApp == 1 && Utilities.IsWPExcelInstalled()) {
												using (OBDELIXRegistryKey key = baseKey.CreateSubKey(@"Software\Kingsoft\Office\ET\AddinsWL")) {
													if (key != null) {
														key.SetValue(progID, string.Empty);
													}
												}
											}
											else if (obdelixOfficeHostApp == 2 && Utilities.IsWPWordInstalled()) {
												using (OBDELIXRegistryKey key = baseKey.CreateSubKey(@"Software\Kingsoft\Office\WPS\AddinsWL")) {
													if (key != null) {
														key.SetValue(progID, string.Empty);
													}
												}
											}
											else if (obdelixOfficeHostApp == 8 && Utilities.IsWPPowerPointInstalled()) {
												using (OBDELIXRegistryKey key = baseKey.CreateSubKey(@"Software\Kingsoft\Office\WPP\AddinsWL")) {
													if (key != null) {
														key.SetValue(progID, string.Empty);
													}
												}
											}
											else if (obdelixOfficeHostApp == 2048) {
												using (OBDELIXRegistryKey key = baseClassesRoot.CreateSubKey("AppID\\" + t.GUID.ToString("B"))) {
													if (key != null) {
														key.SetValue("DllSurrogate", string.Empty);
													}
												}
												using (OBDELIXRegistryKey key = baseClassesRoot.CreateSubKey("CLSID\\" + t.GUID.ToString("B"))) {
													if (key != null) {
														key.SetValue("AppID", t.GUID.ToString("B"));
													}
												}
											}
										}
									}
									while ((obdelixOfficeHostApp *= 2) <= 2048);

									if (is64BitSystem && !switchedTo64Bit) {
										switchedTo64Bit = true;
										if (baseRegistryKey != null)
											baseRegistryKey.SwapPlatform();
										if (baseRegistryUser != null)
											baseRegistryUser.SwapPlatform();
										if (baseClassesRoot != null)
											baseClassesRoot.SwapPlatform();
									}
									else
										switchedTo64Bit = false;

								} while (switchedTo64Bit);
							}
							finally {
								if (baseRegistryKey != null) baseRegistryKey.Dispose();
								if (baseRegistryUser != null) baseRegistryUser.Dispose();
								if (baseClassesRoot != null) baseClassesRoot.Dispose();
							}

							// Task-pane controls are registered after the add-in keys; on
							// unregister they are removed before UninstallControls runs on the
							// module.
							this.CheckCustomTaskPanes(addinModule, true);
						}
						else {
							this.CheckCustomTaskPanes(addinModule, false);
							addinModule.GetType().InvokeMember("UninstallControls", BindingFlags.InvokeMethod, null, addinModule, null);
						}
					}
					else {
						throw new ApplicationException("The '" + addinName + "' add-in doesn't have the ProgId.");
					}
				}
			}
			finally {
				if (addinModule is IDisposable) {
					((IDisposable)addinModule).Dispose();
				}
			}
		}

		/// <summary>
		/// Acts only when CheckSystemWow64Support returns true. Each task pane's ControlProgID is
		/// resolved first as a type name in the module's assembly, ignoring case, then as a COM
		/// ProgID. That type is registered or unregistered in the 64-bit hive when
		/// excutingOn64bitOS is set, otherwise in the 32-bit hive, and an unknown ProgID makes
		/// GetTypeFromProgID throw.
		/// </summary>
		private void CheckCustomTaskPanes(object obdelixModule, bool register) {
			bool excutingOn64bitOS = true;
			if (Utilities.CheckSystemWow64Support(ref excutingOn64bitOS)) {
				Type ctpType;
				string controlProgId;
				object target;
				object taskPanes = obdelixModule.GetType().InvokeMember("TaskPanes", BindingFlags.GetProperty, null, obdelixModule, null);
				int taskPanesCount = Convert.ToInt32(taskPanes.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, taskPanes, null));
				for (int i = 0; i < taskPanesCount; i++) {
					// An empty member name with GetProperty invokes the collection's default
					// indexer, here with index i.
					target = taskPanes.GetType().InvokeMember("", BindingFlags.GetProperty, null, taskPanes, new object[] { i });
					controlProgId = Convert.ToString(target.GetType().InvokeMember("ControlProgID", BindingFlags.GetProperty, null, target, null));
					if (!Utilities.IsNullOrEmpty(controlProgId)) {
						ctpType = obdelixModule.GetType().Assembly.GetType(controlProgId, false, true);
						if (ctpType == null)
							ctpType = Type.GetTypeFromProgID(controlProgId, true);
						if (ctpType != null) {
							if (register) {
								if (excutingOn64bitOS)
									Utilities.Instance.RegisterType(ctpType, true, true, OBDELIXTargetRegistryHive.trh64Bits, false, null);
								else
									Utilities.Instance.RegisterType(ctpType, true, true, OBDELIXTargetRegistryHive.trh32Bits, false, null);
							}
							else {
								if (excutingOn64bitOS)
									Utilities.Instance.UnregisterType(ctpType, true, OBDELIXTargetRegistryHive.trh64Bits, false, false, null);
								else
									Utilities.Instance.UnregisterType(ctpType, true, OBDELIXTargetRegistryHive.trh32Bits, false, false, null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles one smart tag action type. For an all-users module, the action's GUID key under
		/// the machine's Smart Tag Actions key is deleted in each registry view and, on register,
		/// recreated unless the module uses a shim; otherwise the same happens under the current
		/// user's key. Deletion uses the GUID as formatted and creation the upper-cased form, and
		/// registry key names are compared without case, so both address the same key.
		/// </summary>
		private void RegisterSTAction(Type actionType, BuildMode buildMode) {
			object action = null;
			try {
				action = Activator.CreateInstance(actionType);
				if (action != null) {
					bool registerForAllUsers = false;
					object smartTag = action.GetType().InvokeMember("SmartTagModule", BindingFlags.GetProperty, null, action, null);
					if (smartTag != null) {
						registerForAllUsers = Convert.ToBoolean(smartTag.GetType().InvokeMember("RegisterForAllUsers", BindingFlags.GetProperty, null, smartTag, null));
					}
					RegistrationServices regasm = new RegistrationServices();
					if (registerForAllUsers) {
						bool excutingOn64bitOS = true;
						bool is64BitSystem = false;

						OBDELIXRegistryKey baseRegistryKey = null;
						OBDELIXRegistryKey baseRegistryUser = null;

						is64BitSystem = Utilities.CheckSystemWow64Support(ref excutingOn64bitOS);
						try {
							if (excutingOn64bitOS) {
								baseRegistryUser = OBDELIXRegistry.CurrentUser32;
								baseRegistryKey = OBDELIXRegistry.LocalMachine32;
							}
							else {
								baseRegistryUser = OBDELIXRegistry.CurrentUser64;
								baseRegistryKey = OBDELIXRegistry.LocalMachine64;
							}

							bool switchedTo64Bit = false;
							do {
								using (OBDELIXRegistryKey officeKey = baseRegistryKey.OpenSubKey(@"Software\Microsoft\Office\Common\Smart Tag\Actions", true)) {
									if (officeKey != null) {
										officeKey.DeleteSubKey(actionType.GUID.ToString("B"), false);
									}
								}
								if (is64BitSystem && !switchedTo64Bit) {
									switchedTo64Bit = true;
									if (baseRegistryKey != null)
										baseRegistryKey.SwapPlatform();
									if (baseRegistryUser != null)
										baseRegistryUser.SwapPlatform();
								}
								else
									switchedTo64Bit = false;

							} while (switchedTo64Bit);
						}
						finally {
							if (baseRegistryKey != null) baseRegistryKey.Dispose();
							if (baseRegistryUser != null) baseRegistryUser.Dispose();
						}

						if (buildMode == BuildMode.Register) {
							bool useShim = false;
							if (smartTag != null) {
								useShim = Convert.ToBoolean(smartTag.GetType().InvokeMember("UseShim", BindingFlags.GetProperty, null, smartTag, null));
							}
							if (useShim == false) {
								try {
									if (excutingOn64bitOS) {
										baseRegistryUser = OBDELIXRegistry.CurrentUser32;
										baseRegistryKey = OBDELIXRegistry.LocalMachine32;
									}
									else {
										baseRegistryUser = OBDELIXRegistry.CurrentUser64;
										baseRegistryKey = OBDELIXRegistry.LocalMachine64;
									}

									bool switchedTo64Bit = false;
									do {
										using (OBDELIXRegistryKey actionKey = baseRegistryKey.CreateSubKey(@"Software\Microsoft\Office\Common\Smart Tag\Actions\" + Utilities.ToUpperOBDELIXString(actionType.GUID.ToString("B")))) {
										}
										if (is64BitSystem && !switchedTo64Bit) {
											switchedTo64Bit = true;
											if (baseRegistryKey != null)
												baseRegistryKey.SwapPlatform();
											if (baseRegistryUser != null)
												baseRegistryUser.SwapPlatform();
										}
										else
											switchedTo64Bit = false;

									} while (switchedTo64Bit);
								}
								finally {
									if (baseRegistryKey != null) baseRegistryKey.Dispose();
									if (baseRegistryUser != null) baseRegistryUser.Dispose();
								}
							}
						}
					}
					else {
						using (OBDELIXRegistry officeKey = OBDELIXRegistry.CurrentUser.OpenKey(@"Software\Microsoft\Office\Common\Smart Tag\Actions", true)) {
							if (officeKey.CurrentKey != null) {
								officeKey.CurrentKey.DeleteSubKey(actionType.GUID.ToString("B"), false);
							}
						}
						if (buildMode == BuildMode.Register) {
							bool useShim = false;
							if (smartTag != null) {
								useShim = Convert.ToBoolean(smartTag.GetType().InvokeMember("UseShim", BindingFlags.GetProperty, null, smartTag, null));
							}
							if (useShim == false) {
								using (OBDELIXRegistry.CurrentUser.CreateKey(@"Software\Microsoft\Office\Common\Smart Tag\Actions\" + Utilities.ToUpperOBDELIXString(actionType.GUID.ToString("B")))) {
								}
							}
						}
					}
				}
			}
			finally {
				if (action is IDisposable) {
					((IDisposable)action).Dispose();
				}
			}
		}

		/// <summary>
		/// Mirrors RegisterSTAction for recognizer types, using the Smart Tag Recognizers key
		/// instead of Actions.
		/// </summary>
		private void RegisterSTRecognizer(Type recognizerType, BuildMode buildMode) {
			object recognizer = null;
			try {
				recognizer = Activator.CreateInstance(recognizerType);
				if (recognizer != null) {
					bool registerForAllUsers = false;
					object smartTag = recognizer.GetType().InvokeMember("SmartTagModule", BindingFlags.GetProperty, null, recognizer, null);
					if (smartTag != null) {
						registerForAllUsers = Convert.ToBoolean(smartTag.GetType().InvokeMember("RegisterForAllUsers", BindingFlags.GetProperty, null, smartTag, null));
					}
					if (registerForAllUsers) {
						bool excutingOn64bitOS = true;
						bool is64BitSystem = false;

						OBDELIXRegistryKey baseRegistryKey = null;
						OBDELIXRegistryKey baseRegistryUser = null;

						is64BitSystem = Utilities.CheckSystemWow64Support(ref excutingOn64bitOS);
						try {
							if (excutingOn64bitOS) {
								baseRegistryUser = OBDELIXRegistry.CurrentUser32;
								baseRegistryKey = OBDELIXRegistry.LocalMachine32;
							}
							else {
								baseRegistryUser = OBDELIXRegistry.CurrentUser64;
								baseRegistryKey = OBDELIXRegistry.LocalMachine64;
							}

							bool switchedTo64Bit = false;
							do {
								using (OBDELIXRegistryKey officeKey = baseRegistryKey.OpenSubKey(@"Software\Microsoft\Office\Common\Smart Tag\Recognizers", true)) {
									if (officeKey != null) {
										officeKey.DeleteSubKey(recognizerType.GUID.ToString("B"), false);
									}
								}
								if (is64BitSystem && !switchedTo64Bit) {
									switchedTo64Bit = true;
									if (baseRegistryKey != null)
										baseRegistryKey.SwapPlatform();
									if (baseRegistryUser != null)
										baseRegistryUser.SwapPlatform();
								}
								else
									switchedTo64Bit = false;

							} while (switchedTo64Bit);
						}
						finally {
							if (baseRegistryKey != null) baseRegistryKey.Dispose();
							if (baseRegistryUser != null) baseRegistryUser.Dispose();
						}

						if (buildMode == BuildMode.Register) {
							bool useShim = false;
							if (smartTag != null) {
								useShim = Convert.ToBoolean(smartTag.GetType().InvokeMember("UseShim", BindingFlags.GetProperty, null, smartTag, null));
							}
							if (useShim == false) {
								try {
									if (excutingOn64bitOS) {
										baseRegistryUser = OBDELIXRegistry.CurrentUser32;
										baseRegistryKey = OBDELIXRegistry.LocalMachine32;
									}
									else {
										baseRegistryUser = OBDELIXRegistry.CurrentUser64;
										baseRegistryKey = OBDELIXRegistry.LocalMachine64;
									}

									bool switchedTo64Bit = false;
									do {
										using (OBDELIXRegistryKey officeKey = baseRegistryKey.CreateSubKey(@"Software\Microsoft\Office\Common\Smart Tag\Recognizers\" + Utilities.ToUpperOBDELIXString(recognizerType.GUID.ToString("B")))) {
										}
										if (is64BitSystem && !switchedTo64Bit) {
											switchedTo64Bit = true;
											if (baseRegistryKey != null)
												baseRegistryKey.SwapPlatform();
											if (baseRegistryUser != null)
												baseRegistryUser.SwapPlatform();
										}
										else
											switchedTo64Bit = false;

									} while (switchedTo64Bit);
								}
								finally {
									if (baseRegistryKey != null) baseRegistryKey.Dispose();
									if (baseRegistryUser != null) baseRegistryUser.Dispose();
								}
							}
						}
					}
					else {
						using (OBDELIXRegistry officeKey = OBDELIXRegistry.CurrentUser.OpenKey(@"Software\Microsoft\Office\Common\Smart Tag\Recognizers", true)) {
							if (officeKey.CurrentKey != null) {
								officeKey.CurrentKey.DeleteSubKey(recognizerType.GUID.ToString("B"), false);
							}
						}
						if (buildMode == BuildMode.Register) {
							bool useShim = false;
							if (smartTag != null) {
								useShim = Convert.ToBoolean(smartTag.GetType().InvokeMember("UseShim", BindingFlags.GetProperty, null, smartTag, null));
							}
							if (useShim == false) {
								using (OBDELIXRegistry.CurrentUser.CreateKey(@"Software\Microsoft\Office\Common\Smart Tag\Recognizers\" + Utilities.ToUpperOBDELIXString(recognizerType.GUID.ToString("B")))) {
								}
							}
						}
					}
				}
			}
			finally {
				if (recognizer is IDisposable) {
					((IDisposable)recognizer).Dispose();
				}
			}
		}

		/// <summary>
		/// Register reads LoadAtStartup from the module, removes any earlier registration under the
		/// manifest's stored assembly name, then adds the new one. Unregister first calls the base
		/// type's non-public UninstallXLL and then removes the registry entries.
		/// </summary>
		private void RegisterXLLModule(Type t, BuildMode buildMode, string primaryOutput, string manifestAssemblyName) {
			object xllModule = null;
			try {
				xllModule = Activator.CreateInstance(t);
				if (xllModule != null) {
					if (buildMode == BuildMode.Register) {
						bool autoLoad = Convert.ToBoolean(xllModule.GetType().InvokeMember("LoadAtStartup", BindingFlags.GetProperty, null, xllModule, null));
						// Removing first means an assembly renamed since the manifest was written
						// does not leave an entry pointing at the loader of its old name.
						this.UnregisterXLL(primaryOutput, manifestAssemblyName);
						this.RegisterXLL(primaryOutput, autoLoad);
					}
					else {
						xllModule.GetType().BaseType.InvokeMember("UninstallXLL", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, xllModule, null);
						this.UnregisterXLL(primaryOutput, manifestAssemblyName);
					}
				}
			}
			finally {
				if (xllModule is IDisposable) {
					((IDisposable)xllModule).Dispose();
				}
			}
		}
		/// <summary>
		/// Registers the XLL loader for every installed Excel version. Each entry of
		/// GetInstalledExcelVersions(true) packs the version in the low 16 bits and the bitness
		/// above them, so (64 &lt;&lt; 16) | 16 means version 16 with the 64-bit loader. With
		/// auto-load an OPEN value holding /R and the quoted loader path is added under
		/// Excel\Options; otherwise the loader path is added as a value name under the Add-in
		/// Manager key.
		/// </summary>
		private void RegisterXLL(string primaryOutput, bool autoLoad) {
			string dir = Path.GetDirectoryName(primaryOutput);
			string fileName = Path.GetFileNameWithoutExtension(primaryOutput);
			int excelVersion;
			string prefix = "adxloader";
			ArrayList versions = Utilities.GetInstalledExcelVersions(true);
			for (int i = 0; i < versions.Count; i++) {
				excelVersion = (int)versions[i] & 0xffff;
				// Each version takes the loader of its own bitness.
				prefix = "adxloader";
				if ((((int)versions[i]) >> 16) == 64)
					prefix = "adxloader64";
				if (autoLoad) {
					using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.OpenKey(string.Format("Software\\Microsoft\\Office\\{0}.0\\Excel\\Options", excelVersion), true)) {
						if (reg.CurrentKey != null) {
							string[] values = reg.CurrentKey.GetValueNames();
							// Sorted by number, so the last match carries the highest one.
							Array.Sort<string>(values, CompareOpenValueNames);
							int lastOpen = -1;
							int j;
							for (j = 0; j < values.Length; j++) {
								if (Utilities.IndexOfOBDELIXString(values[j], "OPEN") == 0)
									lastOpen = j;
							}
							// The new value takes the next number after the highest OPEN name:
							// none gives OPEN, OPEN alone gives OPEN1, and OPEN3 as the highest
							// gives OPEN4.
							if (lastOpen == -1) {
								reg.CurrentKey.SetValue("OPEN", "/R \"" + Path.Combine(dir, prefix + "." + fileName + ".dll") + "\"");
							}
							else if (Utilities.CompareOBDELIXStrings(values[lastOpen], "OPEN")) {
								reg.CurrentKey.SetValue("OPEN1", "/R \"" + Path.Combine(dir, prefix + "." + fileName + ".dll") + "\"");
							}
							else {
								// Remove(0, 4) strips the OPEN prefix, and the rest must parse as
								// an integer.
								int curOpenIndex = Convert.ToInt32(values[lastOpen].Remove(0, 4));
								reg.CurrentKey.SetValue("OPEN" + (curOpenIndex + 1).ToString(), "/R \"" + Path.Combine(dir, prefix + "." + fileName + ".dll") + "\"");
							}
						}
					}
				}
				else {
					using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.OpenKey(string.Format("Software\\Microsoft\\Office\\{0}.0\\Excel\\Add-in Manager", excelVersion), true)) {
						if (reg.CurrentKey != null) {
							reg.CurrentKey.SetValue(Path.Combine(dir, prefix + "." + fileName + ".dll"), string.Empty);
						}
					}
				}
			}
		}
		// Orders Excel's value names by their number: shorter names first, so "OPEN9" comes before
		// "OPEN10".
		private static int CompareOpenValueNames(string a, string b) {
			return a.Length != b.Length ? a.Length - b.Length : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
		}
		/// <summary>
		/// Removes this add-in's loaders from every installed Excel version. Every OPEN value is
		/// deleted: values pointing at adxloader.&lt;name&gt;.dll or adxloader64.&lt;name&gt;.dll
		/// in the output folder are dropped, and the others are written back numbered from OPEN
		/// with no gaps. Add-in Manager value names equal to either loader path are deleted too.
		/// </summary>
		private void UnregisterXLL(string primaryOutput, string manifestAssemblyName) {
			string dir = Path.GetDirectoryName(primaryOutput);
			// The manifest's stored name takes priority over the output file name, so the entries
			// written for an earlier assembly name are found.
			string fileName = manifestAssemblyName;
			if (fileName == string.Empty)
				fileName = Path.GetFileNameWithoutExtension(primaryOutput);
			int excelVersion;
			ArrayList versions = Utilities.GetInstalledExcelVersions(false);
			for (int i = 0; i < versions.Count; i++) {
				excelVersion = (int)versions[i];
				using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.OpenKey(string.Format("Software\\Microsoft\\Office\\{0}.0\\Excel\\Options", excelVersion), true)) {
					if (reg.CurrentKey != null) {
						string[] values = reg.CurrentKey.GetValueNames();
						// Sorted by number, so the other add-ins keep their order.
						Array.Sort<string>(values, CompareOpenValueNames);
						ArrayList otherXLL = new ArrayList();
						for (int j = 0; j < values.Length; j++) {
							if (Utilities.IndexOfOBDELIXString(values[j], "OPEN") == 0) {
								// A stored value starts with /R and a quote, so a path match is
								// expected after position 0. With OPEN pointing at another add-in
								// A, OPEN1 at this one and OPEN2 at B, the result is OPEN = A and
								// OPEN1 = B.
								if (Utilities.IndexOfOBDELIXString(reg.CurrentKey.GetValue(values[j]).ToString(), Path.Combine(dir, "adxloader." + fileName + ".dll")) > 0) {
									reg.CurrentKey.DeleteValue(values[j]);
								}
								else if (Utilities.IndexOfOBDELIXString(reg.CurrentKey.GetValue(values[j]).ToString(), Path.Combine(dir, "adxloader64." + fileName + ".dll")) > 0) {
									reg.CurrentKey.DeleteValue(values[j]);
								}
								else {
									otherXLL.Add(reg.CurrentKey.GetValue(values[j]).ToString());
									reg.CurrentKey.DeleteValue(values[j]);
								}
							}
						}
						if (otherXLL.Count > 0) {
							string keyName;
							for (int j = 0; j < otherXLL.Count; j++) {
								if (j == 0) {
									keyName = "OPEN";
								}
								else {
									keyName = "OPEN" + j.ToString();
								}
								reg.CurrentKey.SetValue(keyName, otherXLL[j].ToString());
							}
						}
					}
				}

				using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.OpenKey(string.Format("Software\\Microsoft\\Office\\{0}.0\\Excel\\Add-in Manager", excelVersion), true)) {
					if (reg.CurrentKey != null) {
						string[] values = reg.CurrentKey.GetValueNames();
						Array.Sort<string>(values);
						for (int j = 0; j < values.Length; j++) {
							if (Utilities.CompareOBDELIXStrings(values[j], Path.Combine(dir, "adxloader." + fileName + ".dll"))) {
								reg.CurrentKey.DeleteValue(values[j]);
							}
							else if (Utilities.CompareOBDELIXStrings(values[j], Path.Combine(dir, "adxloader64." + fileName + ".dll"))) {
								reg.CurrentKey.DeleteValue(values[j]);
							}
						}
					}
				}
			}
		}

		#endregion VSTORegistrator

		/// <summary>
		/// Static state shared by every Registrator and helper in the current AppDomain: the DTE
		/// set by ConnectToDTE, the unique name of the project a build handler is working on, and
		/// the error list. Reports are dropped while no error list exists or the list service was
		/// unavailable.
		/// </summary>
		private class DTEHelperObject {
			public static EnvDTE80.DTE2 DTEInstance = null;
			public static string ActiveUniqueProjectName = string.Empty;
			public static Registrator.ErrorList ErrorToolWindow = null;

			public static bool IsErrorToolWindowAvailable {
				get {
					return ErrorToolWindow != null && ErrorToolWindow.ErrorListAvailable;
				}
			}
			public static void ReportError(string text, string documentName) {
				if (ErrorToolWindow != null && ErrorToolWindow.ErrorListAvailable) {
					ErrorToolWindow.ReportError(text, documentName);
				}
			}
			public static void ReportWarning(string text, string documentName) {
				if (ErrorToolWindow != null && ErrorToolWindow.ErrorListAvailable) {
					ErrorToolWindow.ReportWarning(text, documentName);
				}
			}
			public static void ReportInfo(string text, string documentName) {
				if (ErrorToolWindow != null && ErrorToolWindow.ErrorListAvailable) {
					ErrorToolWindow.ReportInfo(text, documentName);
				}
			}
		}

		/// <summary>
		/// Writes to the Visual Studio Build output pane. EnableLog, WriteLogToFile and
		/// LogFileLocation start at zero or empty, so Clear does nothing unless another part of the
		/// program sets them.
		/// </summary>
		private class OutputWindowHelper {
			public static int EnableLog = 0;
			public static int WriteLogToFile = 0;
			public static string LogFileLocation = string.Empty;

			/// <summary>
			/// Makes the output window visible and active, then appends the text to the pane found
			/// by the build-pane GUID; errors go to the error list as errors.
			/// </summary>
			private static void WriteInternal(string text) {
				if (DTEHelperObject.DTEInstance != null) {
					try {
						OutputWindowPane outputPane = null;
						if (DTEHelperObject.DTEInstance.ToolWindows.OutputWindow != null) {
							OutputWindow outputWindow = DTEHelperObject.DTEInstance.ToolWindows.OutputWindow;
							EnvDTE.Window parentWindow = outputWindow.Parent;
							if (parentWindow != null) {
								if (!parentWindow.Visible)
									parentWindow.Visible = true;
								parentWindow.Activate();
							}
							string paneGuid;
							Guid buildPaneGuid = VSConstants.GUID_BuildOutputWindowPane;
							paneGuid = buildPaneGuid.ToString("B");
							outputPane = outputWindow.OutputWindowPanes.Item(paneGuid);
							if (outputPane != null) {
								outputPane.Activate();
								TextDocument textDocument = outputPane.TextDocument;
								outputPane.OutputString(text);
							}
						}
					}
					catch (Exception ex) {
						DTEHelperObject.ReportError(ex.Message, ex.Source);
					}
				}
			}
			public static void Write(string text, bool startNewLine = false) {
				if (startNewLine) {
					WriteInternal(text + "\r\n");
					return;
				}
				WriteInternal(text);
			}
			/// <summary>
			/// Starts a new line and, unless file logging is set, prefixes a fixed caption.
			/// </summary>
			public static void WriteLine(string text) {
				if (WriteLogToFile > 0) {
					WriteInternal("\r\n" + text);
					return;
				}
				WriteInternal("\r\nObroVik for Microsoft Office and .NET: " + text);
			}
			/// <summary>
			/// With logging on, deletes the log file when file logging is set, otherwise clears the
			/// pane named Build.
			/// </summary>
			public static void Clear() {
				if (EnableLog > 0) {
					if (WriteLogToFile > 0) {
						if (!string.IsNullOrEmpty(LogFileLocation)) {
							try {
								if (File.Exists(LogFileLocation))
									File.Delete(LogFileLocation);
							}
							catch (Exception ex) {
								DTEHelperObject.ReportError(ex.Message, ex.Source);
							}
						}
					}
					else if (DTEHelperObject.DTEInstance != null) {
						try {
							if (DTEHelperObject.DTEInstance.ToolWindows.OutputWindow != null) {
								OutputWindowPane outputPane = DTEHelperObject.DTEInstance.ToolWindows.OutputWindow.OutputWindowPanes.Item("Build");
								if (outputPane != null) {
									TextDocument textDocument = outputPane.TextDocument;
									outputPane.Clear();
								}
							}
						}
						catch (Exception ex) {
							DTEHelperObject.ReportError(ex.Message, ex.Source);
						}
					}
				}
			}
		}

		/// <summary>
		/// Error List provider for the package's messages, acting as its own service provider.
		/// ErrorListAvailable is decided by the first GetService call: if that lookup finds
		/// nothing, every later report is ignored. Tasks are also kept in ErrorTaskList so they can
		/// be checked for duplicates and removed together.
		/// </summary>
		private class ErrorList : System.IServiceProvider, IDisposable {
			private static readonly Guid IID_IUnknown = new Guid("{00000000-0000-0000-C000-000000000046}");

			private bool disposed;
			private bool UIServiceChecked;
			public ErrorListProvider ErrorProvider;
			public List<ErrorTask> ErrorTaskList;
			public bool ErrorListAvailable;

			/// <summary>
			/// Passing this instance to the provider routes all of the provider's service lookups
			/// through GetService below. The provider GUID is fixed, so every instance reports
			/// under one identity, and the provider is shown straight away.
			/// </summary>
			public ErrorList() {
				this.ErrorTaskList = new List<ErrorTask>();
				this.ErrorProvider = new ErrorListProvider(this);
				this.ErrorProvider.ProviderName = "ObroVik for Microsoft Office and .NET Error Provider";
				this.ErrorProvider.ProviderGuid = new Guid("F35BAF15-1B80-431A-AA64-78BDD2F8374D");
				this.ErrorProvider.Show();
			}
			/// <summary>
			/// The finalizer calls Dispose, which removes the tasks and disposes the provider;
			/// Dispose then suppresses the finalizer.
			/// </summary>
			~ErrorList() {
				this.Dispose();
			}
			public void Dispose() {
				if (!this.disposed) {
					this.disposed = true;
					if (this.ErrorTaskList != null && this.ErrorTaskList.Count > 0) {
						this.RemoveAllTasksInternal();
						this.ErrorTaskList = null;
					}
					if (this.ErrorProvider != null) {
						this.ErrorProvider.Dispose();
						this.ErrorProvider = null;
					}
				}
				GC.SuppressFinalize(this);
			}
			public object GetService(object serviceProviderObject, Guid guid) {
				int hResult = 0;
				IntPtr IUnknownPtr;
				Guid serviceGuid = guid;
				Guid interfaceGuid = IID_IUnknown;
				object serviceObject = null;
				try {
					Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = serviceProviderObject as Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
					if (serviceProvider != null) {
						hResult = serviceProvider.QueryService(ref serviceGuid, ref interfaceGuid, out IUnknownPtr);
						if (hResult != 0) {
							Marshal.ThrowExceptionForHR(hResult);
						}
						else if (!IUnknownPtr.Equals(IntPtr.Zero)) {
							serviceObject = Marshal.GetObjectForIUnknown(IUnknownPtr);
							Marshal.Release(IUnknownPtr);
						}
					}
				}
				catch (Exception) { }
				return serviceObject;
			}
			public object GetService(Type serviceType) {
				object service = null;
				try {
					if (DTEHelperObject.DTEInstance != null) {
						service = this.GetService(DTEHelperObject.DTEInstance, serviceType.GUID);
					}
					if (service == null) {
						service = Package.GetGlobalService(serviceType);
					}
					if (!this.UIServiceChecked) {
						this.UIServiceChecked = true;
						this.ErrorListAvailable = service != null;
					}
				}
				catch (Exception) { }
				return service;
			}
			public bool IsErrorListVisible {
				get {
					if (DTEHelperObject.DTEInstance != null && DTEHelperObject.DTEInstance.ToolWindows.ErrorList != null) {
						EnvDTE.Window parentWindow = DTEHelperObject.DTEInstance.ToolWindows.ErrorList.Parent;
						if (parentWindow != null)
							return parentWindow.Visible;
					}
					return false;
				}
			}
			public void ActivateErrorListToolWindow() {
				if (DTEHelperObject.DTEInstance != null && DTEHelperObject.DTEInstance.ToolWindows.ErrorList != null) {
					EnvDTE.Window parentWindow = DTEHelperObject.DTEInstance.ToolWindows.ErrorList.Parent;
					if (parentWindow != null) {
						parentWindow.Visible = true;
						parentWindow.Activate();
					}
				}
			}
			/// <summary>
			/// Adds a task unless one with the same text, ignoring case, already exists, and only
			/// while a build handler has set the active project name, so the task can be attached
			/// to that project's hierarchy. The first task of a batch also brings the Error List
			/// window forward, and failures are swallowed.
			/// </summary>
			private void ReportMessage(string text, string documentName, TaskErrorCategory category) {
				if (this.IsTaskExists(text))
					return;
				if (this.ErrorProvider != null && !string.IsNullOrEmpty(DTEHelperObject.ActiveUniqueProjectName)) {
					try {
						if (!this.IsErrorListVisible)
							this.ErrorProvider.Show();
						if (this.ErrorTaskList.Count == 0)
							this.ActivateErrorListToolWindow();
						ErrorTask task;
						IVsHierarchy hierarchy = null;
						(this.GetService(typeof(IVsSolution)) as IVsSolution).GetProjectOfUniqueName(DTEHelperObject.ActiveUniqueProjectName, out hierarchy);
						if (hierarchy != null) {
							task = new ErrorTask();
							task.ErrorCategory = category;
							task.HierarchyItem = hierarchy;
							task.Document = documentName;
							task.Text = text;
							this.ErrorTaskList.Add(task);
							this.ErrorProvider.Tasks.Add(task);
						}
					}
					catch (Exception) { }
				}
			}
			public void ReportError(string text, string documentName) {
				this.ReportMessage(text, documentName, TaskErrorCategory.Error);
			}
			public void ReportWarning(string text, string documentName) {
				this.ReportMessage(text, documentName, TaskErrorCategory.Warning);
			}
			public void ReportInfo(string text, string documentName) {
				this.ReportMessage(text, documentName, TaskErrorCategory.Message);
			}
			private bool IsTaskExists(string text) {
				foreach (ErrorTask task in this.ErrorTaskList) {
					if (!string.IsNullOrEmpty(task.Text) && task.Text.Equals(text, StringComparison.InvariantCultureIgnoreCase))
						return true;
				}
				return false;
			}
			/// <summary>
			/// Removes each tracked task from the provider with refresh suspended, so the list is
			/// redrawn once, then empties the tracked list.
			/// </summary>
			private void RemoveAllTasksInternal() {
				try {
					this.ErrorProvider.SuspendRefresh();
					foreach (ErrorTask task in this.ErrorTaskList) {
						this.ErrorProvider.Tasks.Remove(task);
					}
					this.ErrorTaskList.Clear();
					this.ErrorProvider.ResumeRefresh();
				}
				catch (Exception) { }
			}
			public void RemoveAllTasks() {
				if (this.ErrorProvider != null && this.ErrorTaskList.Count > 0) {
					this.RemoveAllTasksInternal();
				}
			}
		}
	}
}
