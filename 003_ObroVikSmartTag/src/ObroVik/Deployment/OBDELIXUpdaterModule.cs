using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ObroVik.Deployment.Pipes;
using ObroVik.Projects.Common;
using static ObroVik.Projects.Common.IPC;
using CTVersionInfo = ObroVik.Projects.Common.Utilities.CTVersionInfo;

namespace ObroVik.Deployment
{
	/// <summary>
	/// The base of an updater program (<app>.updater.exe). Run serves the updater pipe, over which
	/// the add-in's instances register (OBDELIXUpdaterApp) and the downloader reports, raises
	/// OnInitialize (where the program runs its user interface), then OnFinalize. The settings are
	/// the program's resource set "ObroVik.Deployment.Updater.Properties.Resources", which the
	/// publish form writes.
	/// </summary>
	public class OBDELIXUpdaterModule : Component, IApplicationContext, IPCCallback
	{
		private const string SettingsName = "ObroVik.Deployment.Updater.Properties.Resources";

		protected static long initializedCompletely = 0;

		private static readonly object LockLogObject = new object();

		private readonly ResourceManager settings;
		private readonly Dictionary<long, ConnectionData> activeConnections = new Dictionary<long, ConnectionData>();
		private readonly Dictionary<int, MemoryStream> pipeBuffer = new Dictionary<int, MemoryStream>();
		private int pipeCount;
		private IPCServer server;
		private string moduleName = string.Empty;
		private string productInstallDir = string.Empty;
		private string logFilePath = string.Empty;
		private StreamWriter logWriter;
		private byte[] lastErrorData;

		public event OBDELIXUpdaterModuleInitialize_EventHandler OnInitialize;

		public event OBDELIXUpdaterModuleDataReceived_EventHandler OnDataReceived;

		public event OBDELIXUpdaterModulePipeClosed_EventHandler OnPipeClosed;

		public event EventHandler OnFinalize;

		public OBDELIXUpdaterModule()
		{
			this.settings = new ResourceManager(SettingsName, this.GetType().Assembly);
		}

		#region Settings

		private string Setting(string name)
		{
			string value = this.settings.GetString(name);
			return value ?? string.Empty;
		}

		public string ModuleName
		{
			get { return this.moduleName; }
			set { this.moduleName = value; }
		}

		public string TypeName
		{
			get { return this.GetType().FullName; }
		}

		public string ProductName
		{
			get { return this.Setting("ProductName"); }
		}

		public string ProductCode
		{
			get { return this.Setting("ProductCode"); }
		}

		public string InstallationUrl
		{
			get { return this.Setting("InstallationUrl"); }
		}

		public string Privileges
		{
			get { return this.Setting("Privileges"); }
		}

		public string Language
		{
			get { return this.Setting("Language"); }
		}

		public bool SilentMode
		{
			get { return Convert.ToBoolean(this.Setting("SilentMode")); }
		}

		public bool SysLogEnabled
		{
			get { return Convert.ToBoolean(this.Setting("WriteToSysLog")); }
		}

		/// <summary>
		/// The buttons of the running-applications warning (setting ShowRunningAppDialogButtons).
		/// </summary>
		protected MessageBoxButtons ShowRunningAppDialogButtons
		{
			get
			{
				MessageBoxButtons buttons;
				if (Enum.TryParse(this.Setting("ShowRunningAppDialogButtons"), true, out buttons))
					return buttons;
				return MessageBoxButtons.YesNoCancel;
			}
		}

		/// <summary>
		/// The publisher's icons for the running-applications warning and the update-complete
		/// message; none is set, so the message boxes show their standard icons.
		/// </summary>
		protected System.Drawing.Icon RunningAppsDialogIcon
		{
			get { return null; }
		}

		protected System.Drawing.Icon UpdateCompleteDialogIcon
		{
			get { return null; }
		}

		/// <summary>
		/// The Windows service that installs for all users: "<ProjectName>_<ApplicationID>".
		/// </summary>
		public string ServiceName
		{
			get { return this.Setting("ProjectName") + "_" + this.Setting("ApplicationID"); }
		}

		private string PipeNameBase
		{
			get { return new Guid(this.ProductCode).ToString("N") + "_" + this.Setting("Version").Replace(".", "_"); }
		}

		/// <summary>
		/// The pipe the add-in's instances and the downloader open: "{ProductCode:N}_{version}_{account}",
		/// the account being LocalSystem for a silent administrator install, else the current user
		/// (backslashes and spaces as underscores), as OBDELIXUpdaterApp names it.
		/// </summary>
		public string UpdaterPipeName
		{
			get
			{
				string account;
				if (this.SilentMode && !this.Privileges.Equals("user", StringComparison.OrdinalIgnoreCase))
					account = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).Value;
				else
					account = WindowsIdentity.GetCurrent().Name;
				return (this.PipeNameBase + "_" + account.Replace("\\", "_")).Replace(" ", "_");
			}
		}

		public string FullUpdaterPipeName
		{
			get { return @"\\.\pipe\" + this.UpdaterPipeName; }
		}

		/// <summary>
		/// The pipe of the updater service (UpdaterService): "{ProductCode:N}_{version}_UpdaterService".
		/// </summary>
		public string ServicePipeName
		{
			get { return this.PipeNameBase + "_UpdaterService"; }
		}

		#endregion

		#region Host

		public virtual IContainer GetContainer()
		{
			return null;
		}

		public virtual IWin32Window ParentWindowHandle
		{
			get { return null; }
		}

		public virtual Form AppForm
		{
			get { return null; }
		}

		protected virtual IntPtr GetMainWindowHandle()
		{
			return IntPtr.Zero;
		}

		/// <summary>
		/// Runs the updater: arguments /sid="..." /installDir="...". Serves the updater pipe while
		/// OnInitialize runs (the program's user interface), then raises OnFinalize.
		/// </summary>
		public void Run(string[] args)
		{
			string sid = string.Empty;
			foreach (string arg in args)
			{
				if (arg.StartsWith("/sid=", StringComparison.OrdinalIgnoreCase))
					sid = arg.Substring("/sid=".Length).Trim('"');
				else if (arg.StartsWith("/installDir=", StringComparison.OrdinalIgnoreCase))
					this.productInstallDir = arg.Substring("/installDir=".Length).Trim('"');
			}

			this.OpenLog();
			this.WriteToLog(string.Format("Updater pipe: {0}", this.FullUpdaterPipeName), true);
			try
			{
				this.server = new IPCServer(this.UpdaterPipeName, this);
				string downloaderCommandLine = string.Format("/updaterPipe=\"{0}\" /sid=\"{1}\" /installDir=\"{2}\"",
					this.FullUpdaterPipeName, sid, this.productInstallDir);
				OBDELIXUpdaterModuleInitializeEventArgs e = new OBDELIXUpdaterModuleInitializeEventArgs(this.productInstallDir, downloaderCommandLine);
				if (this.OnInitialize != null)
					this.OnInitialize(this, e);
			}
			catch (Exception e)
			{
				this.HandleException(e, true);
			}
			finally
			{
				try
				{
					if (this.OnFinalize != null)
						this.OnFinalize(this, EventArgs.Empty);
				}
				catch (Exception e)
				{
					this.HandleException(e, true);
				}
				if (this.server != null)
				{
					this.server.ServerStop();
					this.server = null;
				}
				this.WriteToLog("Updater closed.", true);
				this.CloseLog();
			}
		}

		#endregion

		#region Update check and launch

		/// <summary>
		/// True when the updater has what a check needs: a product code, a version and an
		/// installation URL.
		/// </summary>
		public bool IsUpdatable()
		{
			return !string.IsNullOrEmpty(this.ProductCode) && !string.IsNullOrEmpty(this.Setting("Version")) &&
				(!string.IsNullOrEmpty(this.InstallationUrl) || !string.IsNullOrEmpty(this.Setting("AdditionalInstallationURLs")));
		}

		/// <summary>
		/// The add-in's own switch (autoUpdateEnabled in its adxloader.dll.manifest); true when the
		/// add-in has no manifest to say otherwise.
		/// </summary>
		public bool IsAutoUpdateEnabled()
		{
			string manifest = Path.Combine(this.productInstallDir, "adxloader.dll.manifest");
			if (string.IsNullOrEmpty(this.productInstallDir) || !File.Exists(manifest))
				return true;
			string application, url, language, version, productCode, appId, appDataDir;
			bool autoUpdates, updaterAutoDownload, silent;
			Utilities.GetDeploymentProperties(manifest, out application, out url, out language, out version, out productCode,
				out appId, out autoUpdates, out updaterAutoDownload, out silent, out appDataDir);
			return autoUpdates;
		}

		internal string CheckForUpdates(out CTVersionInfo versionInfo)
		{
			return this.CheckForUpdates(this.InstallationUrl, null, out versionInfo);
		}

		internal string CheckForUpdates(IWebProxy proxy, out CTVersionInfo versionInfo)
		{
			return this.CheckForUpdates(this.InstallationUrl, proxy, out versionInfo);
		}

		internal string CheckForUpdates(string url, out CTVersionInfo versionInfo)
		{
			return this.CheckForUpdates(url, null, out versionInfo);
		}

		/// <summary>
		/// Reads version_info.xml at the URL and gives the URL of the newest version above this
		/// one for the updater's language (empty when there is none).
		/// </summary>
		internal string CheckForUpdates(string url, IWebProxy proxy, out CTVersionInfo versionInfo)
		{
			return Utilities.CheckForUpdates(this, url, proxy, this.productInstallDir, out versionInfo, this.Setting("Version"), this.Language);
		}

		public Process LaunchUpdates(string updateUrl, string commandLine, bool runAsAdministrator)
		{
			return this.LaunchUpdates(updateUrl, string.Empty, null, commandLine, runAsAdministrator);
		}

		public Process LaunchUpdates(string updateUrl, string tempDir, string commandLine, bool runAsAdministrator)
		{
			return this.LaunchUpdates(updateUrl, tempDir, null, commandLine, runAsAdministrator);
		}

		public Process LaunchUpdates(string updateUrl, IWebProxy proxy, string commandLine, bool runAsAdministrator)
		{
			return this.LaunchUpdates(updateUrl, string.Empty, proxy, commandLine, runAsAdministrator);
		}

		/// <summary>
		/// Downloads the downloader of the new version and starts it with the command line; it
		/// connects back to the updater pipe and reports its progress.
		/// </summary>
		public Process LaunchUpdates(string updateUrl, string tempDir, IWebProxy proxy, string commandLine, bool runAsAdministrator)
		{
			return Utilities.LaunchUpdates(this, updateUrl, tempDir, proxy, this.productInstallDir, commandLine,
				this.SilentMode, 0, runAsAdministrator);
		}

		#endregion

		#region Connections

		public ConnectionData[] ActiveConnections
		{
			get
			{
				lock (this.activeConnections)
				{
					ConnectionData[] connections = new ConnectionData[this.activeConnections.Count];
					this.activeConnections.Values.CopyTo(connections, 0);
					return connections;
				}
			}
		}

		public int ConnectionsCount
		{
			get
			{
				lock (this.activeConnections)
					return this.activeConnections.Count;
			}
		}

		/// <summary>
		/// Records a client (an add-in instance or the downloader) by its window handle.
		/// </summary>
		public void RegisterConnection(long handle, PipeStream pipe, int processId)
		{
			ConnectionData data;
			lock (this.activeConnections)
			{
				if (this.activeConnections.ContainsKey(handle))
				{
					this.activeConnections[handle].Dispose();
					this.activeConnections.Remove(handle);
				}
				data = new ConnectionData(pipe.InternalHandle, processId, (IntPtr)handle);
				this.activeConnections.Add(handle, data);
			}
			this.WriteToLog(string.Format("Client connected (window {0}, process {1}).", handle, processId), true);
			try
			{
				this.DoClientInstanceCreated(data);
			}
			catch (Exception e)
			{
				this.HandleException(e, true);
			}
		}

		public void UnregisterConnection(long handle)
		{
			ConnectionData data = null;
			lock (this.activeConnections)
			{
				if (this.activeConnections.ContainsKey(handle))
					data = this.activeConnections[handle];
			}
			if (data == null)
				return;
			this.WriteToLog(string.Format("Client disconnected (window {0}).", handle), true);
			try
			{
				this.DoClientInstanceClosed(data);
			}
			catch (Exception e)
			{
				this.HandleException(e, true);
			}
			lock (this.activeConnections)
			{
				data.Dispose();
				this.activeConnections.Remove(handle);
			}
		}

		protected virtual void DoClientInstanceCreated(ConnectionData data)
		{
		}

		protected virtual void DoClientInstanceClosed(ConnectionData data)
		{
		}

		/// <summary>
		/// Tells the connected add-in instances that the update was cancelled (registered window
		/// message "ISO_MSG_WM_UPDATER_CANCEL").
		/// </summary>
		public void SendRequestUpdaterCancelMessage(IntPtr wParam, IntPtr lParam)
		{
			this.PostToClients("ISO_MSG_WM_UPDATER_CANCEL", wParam, lParam);
		}

		/// <summary>
		/// Tells the connected add-in instances that the updater disconnects from them
		/// (registered window message "ISO_MSG_WM_UPDATER_DISCONNECTED").
		/// </summary>
		public void SendRequestUpdaterDisconnectedMessage(IntPtr wParam, IntPtr lParam)
		{
			this.PostToClients("ISO_MSG_WM_UPDATER_DISCONNECTED", wParam, lParam);
		}

		private void PostToClients(string message, IntPtr wParam, IntPtr lParam)
		{
			try
			{
				uint msg = (uint)RegisterWindowMessage(message);
				foreach (ConnectionData data in this.ActiveConnections)
				{
					if (data.NativeWindowHandle != IntPtr.Zero)
						PostMessage(data.NativeWindowHandle, msg, wParam, lParam);
				}
				this.WriteToLog(string.Format("{0} sent to {1} client(s).", message, this.ConnectionsCount), true);
			}
			catch (Exception e)
			{
				this.HandleException(e, true);
			}
		}

		#endregion

		#region Pipe server (IPCCallback)

		void IPCCallback.OnAsyncConnect(PipeStream pipe, out object state)
		{
			state = Interlocked.Increment(ref this.pipeCount);
		}

		void IPCCallback.OnAsyncDisconnect(PipeStream pipe, object state)
		{
			List<long> closed = new List<long>();
			foreach (ConnectionData data in this.ActiveConnections)
			{
				if (data.PipeHandle == pipe.InternalHandle)
					closed.Add(data.NativeWindowHandle.ToInt64());
			}
			foreach (long handle in closed)
				this.UnregisterConnection(handle);
			lock (this.pipeBuffer)
			{
				if (state is int)
					this.pipeBuffer.Remove((int)state);
			}
			try
			{
				if (this.OnPipeClosed != null)
					this.OnPipeClosed(this, new OBDELIXUpdaterModulePipeClosedEventArgs(pipe.InternalHandle, closed.Count > 0));
			}
			catch (Exception e)
			{
				this.HandleException(e, true);
			}
		}

		/// <summary>
		/// Gathers the pieces of a request; a whole one is answered on the same pipe.
		/// </summary>
		void IPCCallback.OnAsyncMessage(PipeStream pipe, byte[] data, int bytes, object state)
		{
			int id = (int)state;
			byte[] message;
			lock (this.pipeBuffer)
			{
				MemoryStream buffer;
				if (!this.pipeBuffer.TryGetValue(id, out buffer))
				{
					buffer = new MemoryStream();
					this.pipeBuffer.Add(id, buffer);
				}
				buffer.Write(data, 0, bytes);
				if (!pipe.IsMessageComplete)
					return;
				message = buffer.ToArray();
				this.pipeBuffer.Remove(id);
			}

			byte[] answer;
			try
			{
				using (IPCRequest request = new IPCRequest(message, message.Length))
				using (IPCResponse response = this.HandleRequest(pipe, request))
					answer = response.PrepareResponseData();
			}
			catch (Exception e)
			{
				this.HandleException(e, true);
				using (IPCResponse response = IPCResponse.Empty())
					answer = response.PrepareResponseData();
			}
			try
			{
				pipe.Write(answer, 0, answer.Length);
			}
			catch (Exception)
			{
				pipe.Close();
			}
		}

		private IPCResponse HandleRequest(PipeStream pipe, IPCRequest request)
		{
			object requestData = null;
			if (request.DataType == MessageDataType.Hashtable)
			{
				Hashtable table = request.DataTable;
				string key = new Guid(this.ProductCode).ToString("N").ToLower();
				if (table != null && table.ContainsKey(key))
				{
					// An add-in instance (OBDELIXUpdaterApp) registers or unregisters its window.
					IPCRequestCode code = (IPCRequestCode)(int)table[key];
					long handle = (long)table["Handle"];
					if (code == IPCRequestCode.Register)
						this.RegisterConnection(handle, pipe, (int)table["ProcessID"]);
					else if (code == IPCRequestCode.Unregister)
						this.UnregisterConnection(handle);
					Hashtable result = new Hashtable();
					result["Result"] = code == IPCRequestCode.Register || code == IPCRequestCode.Unregister;
					return new IPCResponse(result);
				}
				requestData = table;
			}
			else if (request.DataType == MessageDataType.Bytes)
				requestData = request.DataBuffer;

			if (requestData != null && this.OnDataReceived != null)
			{
				this.WaitForInitialization();
				OBDELIXUpdaterModuleDataReceivedEventArgs e = new OBDELIXUpdaterModuleDataReceivedEventArgs(requestData, pipe);
				this.OnDataReceived(this, e);
				if (e.ResponseData is Hashtable)
					return new IPCResponse((Hashtable)e.ResponseData);
				if (e.ResponseData is byte[])
					return new IPCResponse((byte[])e.ResponseData);
				if (e.ResponseData != null)
					return new IPCResponse(e.ResponseData);
			}
			return IPCResponse.Empty();
		}

		// The program handles requests once OnInitialize has set it up (initializedCompletely) and
		// its form can take calls; a request that comes earlier waits, at most 30 seconds.
		private void WaitForInitialization()
		{
			for (int wait = 30000; wait > 0; wait -= 100)
			{
				Form form = this.AppForm;
				if (Interlocked.Read(ref initializedCompletely) == 1 && (form == null || form.IsHandleCreated))
					return;
				Thread.Sleep(100);
			}
		}

		#endregion

		#region Errors and logs

		/// <summary>
		/// The text of the last error, for the downloader (message 9); null when there was none.
		/// </summary>
		public byte[] LastErrorData
		{
			get { return this.lastErrorData; }
		}

		/// <summary>
		/// Logs the error and keeps its text as LastErrorData; unless silent (or in silent mode)
		/// it is also shown to the user.
		/// </summary>
		public void HandleException(Exception e, bool silent)
		{
			if (e == null)
				return;
			string text;
			try
			{
				text = OBDELIXExceptionManager.ExceptionToString(e);
			}
			catch (Exception err)
			{
				text = string.Format("'HandleException' failed: {0}", err.Message);
			}
			this.lastErrorData = Encoding.Unicode.GetBytes(text);
			this.WriteToLog(text, true);
			if (!silent && !this.SilentMode)
			{
				try
				{
					OBDELIXExceptionManager.ShowError(this, e);
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// HandleException on the thread of the program's form, when there is one.
		/// </summary>
		public void DoErrorAsync(Exception e, bool silent)
		{
			Form form = this.AppForm;
			if (form != null && form.IsHandleCreated)
			{
				try
				{
					form.BeginInvoke(new Action<Exception, bool>(this.HandleException), e, silent);
					return;
				}
				catch (Exception)
				{
				}
			}
			this.HandleException(e, silent);
		}

		public bool LogEnabled
		{
			get { return this.logWriter != null; }
		}

		public string LogFilePath
		{
			get { return this.logFilePath; }
		}

		// The log is kept when the program's config file names a folder (appSettings logLocation,
		// optional logFileName with $(Date)/$(Time)), as for the updater service.
		private void OpenLog()
		{
			try
			{
				string logLocation = ConfigurationManager.AppSettings["logLocation"];
				if (string.IsNullOrEmpty(logLocation))
					return;
				string logFileName = ConfigurationManager.AppSettings["logFileName"];
				string date = DateTime.Now.ToShortDateString().Replace("/", ".");
				string time = DateTime.Now.ToShortTimeString().Replace(":", ".");
				if (string.IsNullOrEmpty(logFileName))
					logFileName = this.Setting("ProjectName").ToLower() + string.Format(".updater-[{0}-{1}].log", date, time);
				else
					logFileName = logFileName.Replace("$(Date)", date).Replace("$(Time)", time);
				this.logFilePath = Utilities.ParseFilePathTemplate(logLocation, logFileName, this.Setting("ApplicationID") + @"\" + this.Setting("Version"))
					.Replace('\\', Path.DirectorySeparatorChar);
				string dir = Path.GetDirectoryName(this.logFilePath);
				if (!Directory.Exists(dir))
					Directory.CreateDirectory(dir);
				this.logWriter = new StreamWriter(new FileStream(this.logFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8);
				this.logWriter.WriteLine(string.Format("{0} Updater Log File: {1} {2}", this.ProductName, DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString()));
				this.logWriter.WriteLine(string.Format("Version: {0}", this.Setting("Version")));
				this.logWriter.WriteLine(string.Format("Command Line: {0}", Environment.CommandLine));
				this.logWriter.WriteLine("------------------------------------------------------------------------");
				this.logWriter.Flush();
			}
			catch (Exception)
			{
				this.logWriter = null;
			}
		}

		private void CloseLog()
		{
			lock (LockLogObject)
			{
				if (this.logWriter != null)
				{
					this.logWriter.Close();
					this.logWriter = null;
				}
			}
		}

		public void WriteToLog(string text, bool timeStamp)
		{
			lock (LockLogObject)
			{
				if (this.logWriter == null)
					return;
				try
				{
					if (timeStamp)
						text = DateTime.Now.ToString("HH:mm:ss") + " " + text;
					this.logWriter.WriteLine(text);
					this.logWriter.Flush();
				}
				catch (Exception)
				{
				}
			}
		}

		public void WriteToSysLog(string text, EventLogEntryType entryType)
		{
			try
			{
				EventLog.WriteEntry(this.ProductName, text, entryType);
			}
			catch (Exception e)
			{
				this.WriteToLog(string.Format("Event log failed: {0}", e.Message), true);
			}
		}

		#endregion

		[DllImport("user32.dll")]
		private static extern int PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int RegisterWindowMessage(string str);
	}
}
