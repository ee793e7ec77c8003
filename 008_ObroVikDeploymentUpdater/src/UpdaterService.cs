/*
 * Runs a Windows service that hosts a named-pipe IPC server and relays messages between a
 * connecting downloader and a separately launched updater application. OnStart opens an optional
 * log file from app settings and arms a one-shot timer. When the timer fires, it builds the
 * service pipe name from the product code and version and starts an IPCServer with this object as
 * callback; in silent admin mode it also verifies signatures and launches the updater executable.
 * Incoming pipe chunks are reassembled per connection in OnAsyncMessage, interpreted by
 * HandleMessage and DoDataReceived, and forwarded through CallUpdater over a client pipe whose
 * name the updater supplies. Static Interlocked flags carry update, failure and stop state between
 * IPC threads, the timer and OnStop.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.ServiceProcess;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Threading;
using System.ComponentModel;
using System.Timers;
using System.Windows.Forms;

using ObroVik.Projects.Common;
using static ObroVik.Projects.Common.IPC;
using ObroVik.Deployment.Pipes;
using ObroVik.Deployment.Updater.Properties;

namespace ObroVik.Deployment.Updater {
  /// <summary>
  /// The service class is also the IPCCallback, so the IPC server calls its OnAsync* members on
  /// pipe threads; shared state below is therefore guarded by locks or Interlocked calls.
  /// </summary>
  [Localizable(true)]
  [ComVisible(false)]
  [Serializable]

  public class UpdaterService : ServiceBase, IPCCallback {

    /// <summary>
    /// Sequential layout keeps the fields in declaration order for marshalling to the
    /// SetServiceStatus import.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ServiceStatus {
      public long dwServiceType;
      public UpdaterService.ServiceState dwCurrentState;
      public long dwControlsAccepted;
      public long dwWin32ExitCode;
      public long dwServiceSpecificExitCode;
      public long dwCheckPoint;
      public long dwWaitHint;
    };

    /// <summary>
    /// Values match the Win32 SERVICE_* current-state constants.
    /// </summary>
    public enum ServiceState : int {
      SERVICE_STOPPED = 0x00000001,
      SERVICE_START_PENDING = 0x00000002,
      SERVICE_STOP_PENDING = 0x00000003,
      SERVICE_RUNNING = 0x00000004,
      SERVICE_CONTINUE_PENDING = 0x00000005,
      SERVICE_PAUSE_PENDING = 0x00000006,
      SERVICE_PAUSED = 0x00000007,
    }    

    /// <summary>
    /// Set to true only after the log header has been written; WriteToLog and HandleException do
    /// nothing while it is false.
    /// </summary>
    private bool logEnabled = false;
    /// <summary>
    /// Opened in OnStart and closed and nulled at the end of OnStop; HandleMessage checks LogFile
    /// to decide whether failure events mention the log directory.
    /// </summary>
    private static FileStream LogFile = null;
    private static StreamWriter LogWriter = null;
    
    /// <summary>
    /// Fires once, 10 s after OnStart, because AutoReset is false.
    /// </summary>
    private System.Timers.Timer backgroundTimer = null;
    /// <summary>
    /// The flags are longs so Interlocked.Read and Exchange can be used on them; 1 means set and 0
    /// means cleared. This one is 1 while OnTimer is running InitializeService, and OnStop polls
    /// it.
    /// </summary>
    private static long backgroundTimerBusy = 0;
    private static long cancellationPending = 0;
    /// <summary>
    /// Set to 1 by message 6 with any installer code other than 1602, and cleared whenever a
    /// connection is registered or unregistered; message 13 confirms a cancel request only while it
    /// is 1.
    /// </summary>
    private static long downloaderFailedState = 0;
    
    /// <summary>
    /// Set by message 3 and cleared by messages 4 and 6 and by DoPipeClosed; OnStop keeps asking
    /// for more time and message 14 refuses a restart while it is 1.
    /// </summary>
    private static long updateInProgress = 0;
    private static long shutdownInProgress = 0;
    /// <summary>
    /// Makes the success event log entry appear at most once per update; message 3 resets it.
    /// </summary>
    private static long updateSuccessReported = 0;
    
    /// <summary>
    /// productGuid and servicePipeName are filled in by InitializeService before the IPC server
    /// starts.
    /// </summary>
    private Guid productGuid = Guid.Empty;      
    private string logFilePath = String.Empty;
    private string lastErrorText = String.Empty;   
    /// <summary>
    /// Comes from message 14's PipeName with the user name substituted, and is cleared by
    /// DoPipeClosed, so the next message 14 must supply it again.
    /// </summary>
    private string updaterPipeName = String.Empty;
    private string servicePipeName = String.Empty;

    /// <summary>
    /// Connected lazily by CallUpdater and reused for later calls until message 14 or DoPipeClosed
    /// closes and nulls it.
    /// </summary>
    private NamedPipeClientStream updaterPipe = null;
    /// <summary>
    /// Keyed by the Param2 value of message 3; the dictionary is also the lock object for itself
    /// and for reads of connectionCount.
    /// </summary>
    private Dictionary<long, ConnectionData> activeConnections = new Dictionary<long, ConnectionData>();
    /// <summary>
    /// Holds partial incoming messages, keyed by the int state value that OnAsyncConnect assigns.
    /// </summary>
    private Dictionary<int, MemoryStream> pipeBuffer = new Dictionary<int, MemoryStream>();

    private IPCServer m_srv = null;
    private int connectionCount = 0;
    private List<string> startupArguments = null;

    /// <summary>
    /// LockUpdaterObject serializes whole write/read exchanges on updaterPipe so replies from
    /// different callers are not interleaved. Monitor locks are reentrant, so SendDataToUpdater and
    /// CallUpdater can both take it on the same thread.
    /// </summary>
    private static object LockUpdaterObject = new Object();
    private static object LockServerObject = new object();
    private static object LockLogObject = new object();

    #region UpdaterService
    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool SetServiceStatus(IntPtr handle, ref UpdaterService.ServiceStatus serviceStatus);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool AbortSystemShutdown(string lpMachineName);

    /// <summary>
    /// InitializeComponent must run first because the ServiceName assigned after it replaces the
    /// designer default. The first startup argument is later used as the product install directory.
    /// Event source setup is tried only when WriteToSysLog is on, and any failure is swallowed so
    /// construction does not fail on it.
    /// </summary>
    public UpdaterService(string[] args) {
      InitializeComponent();
      this.ServiceName = Resources.ProjectName + "_" + Resources.ApplicationID;      
      this.startupArguments = new List<string>(args);
      this.AutoLog = false;

      if (this.WriteToSysLog) {
        try {
          ((System.ComponentModel.ISupportInitialize)(EventLog)).BeginInit();
          if (!System.Diagnostics.EventLog.SourceExists(Resources.ProductName)) {
            System.Diagnostics.EventLog.CreateEventSource(Resources.ProductName, "Application");
          }
          ((System.ComponentModel.ISupportInitialize)(EventLog)).EndInit();
          EventLog.Source = Resources.ProductName;
          EventLog.Log = "Application";
        } catch (Exception) { }
      }
    }

    protected override void OnStart(string[] args) {
      // Exceptions that nothing catches still reach HandleException through this handler, as long
      // as logging is enabled.
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
      Microsoft.Win32.SystemEvents.SessionEnded += new SessionEndedEventHandler(SystemEvents_SessionEnded);
      
      try {
        // Logging is set up only when app settings exist and logLocation is non-empty; otherwise
        // logEnabled stays false and every WriteToLog call is a no-op.
        if (ConfigurationManager.AppSettings.Count > 0) {
          String logLocation = ConfigurationManager.AppSettings["logLocation"];
          String logFileName = ConfigurationManager.AppSettings["logFileName"];

          if (!String.IsNullOrEmpty(logLocation)) {
            if (String.IsNullOrEmpty(logFileName)) {
              // The default name is the lowercased project name followed by -[date-time].log; '/'
              // and ':' are replaced by '.' so the file name is valid.
              logFileName = Resources.ProjectName.ToLower() + String.Format("-[{0}-{1}].log", DateTime.Now.ToShortDateString().Replace("/", "."), DateTime.Now.ToShortTimeString().Replace(":", "."));
            } else {
              // A configured name may contain the $(Date) and $(Time) placeholders, which get the
              // same sanitized date and time text.
              logFileName = logFileName.Replace("$(Date)", DateTime.Now.ToShortDateString().Replace("/", "."));
              logFileName = logFileName.Replace("$(Time)", DateTime.Now.ToShortTimeString().Replace(":", "."));
            }                        
            this.logFilePath = Utilities.ParseFilePathTemplate(logLocation, logFileName, Resources.ApplicationID + @"\" + Resources.Version);
            // The target directory is created when missing, so a fresh install location does not
            // fail the log setup.
            if (!Directory.Exists(Path.GetDirectoryName(this.logFilePath))) {
              Directory.CreateDirectory(Path.GetDirectoryName(this.logFilePath));
            }
            // The file is created and closed once, then reopened with FileMode.Create and
            // read/write access for the writer, which stays open until OnStop.
            using (FileStream tmp = new FileStream(this.logFilePath, FileMode.Create, FileAccess.Write)) {
              tmp.Close();
            }                       
            LogFile = new FileStream(this.logFilePath, FileMode.Create, FileAccess.ReadWrite);
            LogWriter = new StreamWriter(LogFile, Encoding.UTF8);
            DateTime now = DateTime.Now;
            string tmpStr = String.Format("ObroVik ClickTwice Service Log File: {0} {1}\r\n\r\n", now.ToShortDateString(), now.ToShortTimeString());
            tmpStr += String.Format("Service version: {0}\r\n", Resources.Version);
            tmpStr += String.Format("Command Line: {0}\r\n", typeof(UpdaterService).Assembly.Location);
            tmpStr += String.Format("Operating System: {0}\r\n", Environment.OSVersion.VersionString);
            tmpStr += String.Format("------------------------------------------------------------------------\r\n", Environment.OSVersion.VersionString);

            LogWriter.Write(tmpStr + Environment.NewLine);
            LogWriter.Flush();

            // Enabled only after the header has been flushed, so no entry can precede the header.
            this.logEnabled = true;
            WriteToLog("Service started.");
          }
        }
      } catch (Exception e) {
        if (this.WriteToSysLog) {
          WriteToEventLog(String.Format(@"Log file failed: {0}", e.Message), EventLogEntryType.Error);
        }
      }

      // The flags are static and live as long as the process, so they are cleared here before the
      // timer can start work.
      Interlocked.Exchange(ref UpdaterService.backgroundTimerBusy, 0);
      Interlocked.Exchange(ref UpdaterService.cancellationPending, 0);
      Interlocked.Exchange(ref UpdaterService.updateInProgress, 0);
      Interlocked.Exchange(ref UpdaterService.shutdownInProgress, 0);

      // The one-shot 10 s timer runs InitializeService on a pool thread, so OnStart returns to the
      // service controller without waiting for the IPC setup.
      this.backgroundTimer = new System.Timers.Timer();
      this.backgroundTimer.AutoReset = false;
      this.backgroundTimer.Interval = 10000;
      this.backgroundTimer.Elapsed += new ElapsedEventHandler(this.OnTimer);
      this.backgroundTimer.Start();

      if (this.WriteToSysLog) {
        WriteToEventLog("Service started.", EventLogEntryType.Information);
      }
    }

    /// <summary>
    /// Stops the timer, waits for a running initialization, then waits for any update to finish
    /// before stopping the IPC server and closing the log.
    /// </summary>
    protected override void OnStop() {
      WriteToLog("Service is stopping...");

      Interlocked.Exchange(ref UpdaterService.cancellationPending, 1);
      try {
        if (this.backgroundTimer != null) {
          this.backgroundTimer.Stop();
          int sec = 10000;
          // Polls every 200 ms for up to 10000 ms, so at most 50 checks before the timer is
          // disposed anyway.
          while (Interlocked.Read(ref UpdaterService.backgroundTimerBusy) == 1 && sec > 0) {
            Thread.Sleep(200);
            sec -= 200;
          }
          this.backgroundTimer.Dispose();
          this.backgroundTimer = null;
        }

        int itreration = 1;
        // Each pass asks the service controller for 10 s more and polls the flag for up to 10 s;
        // after 12 passes, about 120 s, the stop goes ahead even if an update is still running.
        while (Interlocked.Read(ref UpdaterService.updateInProgress) == 1 && itreration <= 12) {
          //request additional time
          WriteToLog(string.Format("Service requests additional time to stop (itreration {0}).", itreration));
          RequestAdditionalTime(10000);
          int sec = 10000;
          while (Interlocked.Read(ref UpdaterService.updateInProgress) == 1 && sec > 0) {
            Thread.Sleep(200);
            sec -= 200;
          }
          itreration++;
        }

        // Taken under LockServerObject so stopping cannot race with InitializeService assigning
        // m_srv.
        lock (LockServerObject) {
          if (this.m_srv != null) {
            this.m_srv.ServerStop();
            this.m_srv = null;
          }
        }
      } catch (Exception e) {
        // Errors are logged here, which must happen before the writer is closed below.
        HandleException(e);
      }
      WriteToLog("Service stopped.");

      // After the writer is nulled, later WriteToLog calls fail inside their try block and are
      // silently dropped.
      if (LogWriter != null) {
        LogWriter.Close();
        LogWriter = null;
      }
      if (LogFile != null) {
        LogFile.Close();
        LogFile = null;
      }

      if (this.WriteToSysLog) {
        WriteToEventLog("Service stopped.", EventLogEntryType.Information);
      }
    }

    /// <summary>
    /// Records that the system is shutting down; this is called only because CanShutdown is true in
    /// InitializeComponent.
    /// </summary>
    protected override void OnShutdown() {
      WriteToLog("System is shutting down...");
      Interlocked.Exchange(ref UpdaterService.shutdownInProgress, 1);
      base.OnShutdown();
    }

    private void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e) {
      WriteToLog("The session is ended.");
    }

    /// <summary>
    /// Called because CanHandleSessionChangeEvent is true in InitializeComponent; only the reason
    /// is logged.
    /// </summary>
    protected override void OnSessionChange(SessionChangeDescription changeDescription) {
      WriteToLog(string.Format("The session is changed (reason '{0}').", changeDescription.Reason));
      base.OnSessionChange(changeDescription);
    }

    internal bool LogEnabled {
      get { return this.logEnabled; }
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can iterate without holding it;
    /// OnAsyncDisconnect reads it while already holding the same reentrant lock.
    /// </summary>
    internal ConnectionData[] ActiveConnections {
      get {
        ConnectionData[] conn;
        lock (this.activeConnections) {
          conn = new ConnectionData[this.activeConnections.Values.Count];
          this.activeConnections.Values.CopyTo(conn, 0);
        }
        return conn;
      }
    }

    internal int ConnectionsCount {
      get {
        int res = 0;
        lock (this.activeConnections) {
          res = this.connectionCount;
        }
        return res;
      }
    }

    /// <summary>
    /// Convert.ToBoolean on the resource string accepts only "True" or "False" in any case and
    /// throws FormatException on other text.
    /// </summary>
    internal bool SilentMode {
      get { return Convert.ToBoolean(Resources.SilentMode); }
    }

    /// <summary>
    /// Treats the Privileges resource as admin when it equals "admin" or "administrator", ignoring
    /// case.
    /// </summary>
    internal bool IsAdmin {
      get { return Resources.Privileges.Equals("admin", StringComparison.OrdinalIgnoreCase) || Resources.Privileges.Equals("administrator", StringComparison.OrdinalIgnoreCase); }
    }

    internal bool WriteToSysLog {
      get { return Convert.ToBoolean(Resources.WriteToSysLog); }
    }

    /// <summary>
    /// Reads and writes lock on the service instance, so HandleException on different threads sees
    /// whole strings.
    /// </summary>
    internal string LastErrorText {
      get {
        lock (this) {
          return this.lastErrorText;
        }
      }
      set {
        lock (this) {        
          this.lastErrorText = value;
        }
      }
    }

    /// <summary>
    /// Local pipe namespace paths; messages 3 and 4 compare Param1 with the service path and
    /// rewrite it to the updater path.
    /// </summary>
    internal string FullUpdaterPipeName {
      get { return @"\\.\pipe\" + this.updaterPipeName; }
    }

    internal string FullServicePipeName {
      get { return @"\\.\pipe\" + this.servicePipeName; }
    }

    /// <summary>
    /// OnStop polls backgroundTimerBusy to wait until this initialization has finished.
    /// </summary>
    internal void OnTimer(object sender, ElapsedEventArgs args) {
      Interlocked.Exchange(ref UpdaterService.backgroundTimerBusy, 1);
      InitializeService();
      Interlocked.Exchange(ref UpdaterService.backgroundTimerBusy, 0);
    }

    protected override void OnContinue() { }

    /// <summary>
    /// Writes only when the component's EventLog exists; the constructor sets its source when
    /// WriteToSysLog is on.
    /// </summary>
    private void WriteToEventLog(string text, EventLogEntryType entryType) {
      if (EventLog != null) {
        EventLog.WriteEntry(text, entryType);
      }
    }

    /// <summary>
    /// Builds the service pipe name, starts the IPC server and, in silent admin mode, launches the
    /// updater; any exception is logged and the service keeps running without retrying.
    /// </summary>
    private void InitializeService() {
      if (this.startupArguments != null && this.startupArguments.Count > 0) {
        WriteToLog(String.Format("Initializing the '{0}' service. Command line: {1}", this.ServiceName, this.startupArguments[0]));
      } else {
        WriteToLog(String.Format("Initializing the '{0}' service...", this.ServiceName));
      }
      try {
        this.productGuid = new Guid(Resources.ProductCode);
        // The "N" format gives 32 hex digits without hyphens; with version "1.2.3" the final name
        // is those digits followed by _1_2_3_UpdaterService.
        this.servicePipeName = this.productGuid.ToString("N");
        this.servicePipeName = this.servicePipeName + '_' + Resources.Version.Replace(".", "_");
        this.servicePipeName = this.servicePipeName + "_UpdaterService";

        lock (LockServerObject) {
          // The server receives this instance as its IPCCallback, so pipe events start arriving
          // here once it is constructed.
          this.m_srv = new IPCServer(this.servicePipeName, this);
        }

        // The updater is launched only in silent mode, with admin privileges in the resources, and
        // when an install directory argument was given; the executable is ProjectName.updater.exe
        // next to the service assembly.
        if (this.SilentMode && this.IsAdmin && this.startupArguments.Count > 0) {          
          StartUpdaterApplication(Path.GetDirectoryName(typeof(UpdaterService).Assembly.Location), Resources.ProjectName + ".updater.exe", this.startupArguments[0]);
        }
        
        WriteToLog("Success.");
      } catch (Exception e) {
        HandleException(e);
      }
    }

    /// <summary>
    /// Builds a command line such as "&lt;dir&gt;\&lt;name&gt;.updater.exe" /sid=""
    /// /installDir="&lt;install dir&gt;" after stripping quotes from the install directory, so the
    /// quoting cannot be broken. It throws instead of returning false on any failure.
    /// </summary>
    private bool StartUpdaterApplication(string updaterAppDir, string updaterAppName, string productInstallDir) {
      String updaterAppPath = Path.Combine(updaterAppDir, updaterAppName);
      if (!File.Exists(updaterAppPath)) {
        throw new FileNotFoundException("The updater application doesn't exist.");
      }
      productInstallDir = productInstallDir.Replace("\"", String.Empty);
      String cmdArgs = String.Format("\"{0}\" /sid=\"{1}\" /installDir=\"{2}\"", updaterAppPath, String.Empty, productInstallDir);
      // Checks run only when the install directory's manifest is signed, in this order: manifest
      // XML signature, updater binary is signed, its certificate can be read, binary signature is
      // valid, and the manifest was signed with that same certificate. The first failure throws
      // CryptographicException, which InitializeService logs, and the process is not started.
      if (Utilities.IsManifestSigned(productInstallDir)) {
        String manifestFilePath = Path.Combine(productInstallDir, "adxloader.dll.manifest");        
        if (!ObroVik.Projects.Common.Signer.VerifyXml(manifestFilePath)) {
          throw new CryptographicException("Verification failed: The signature of the 'adxloader.dll.manifest' file is not valid.");
        }
        if (ObroVik.Projects.Common.Signer.IsBinaryFileUnsigned(updaterAppPath, false)) {
          throw new CryptographicException("Verification failed: The updater assembly is not signed or has a signature that is not valid.");
        }
        X509Certificate loaderCertificate = ObroVik.Projects.Common.Signer.GetCertificateFromBinaryFile(updaterAppPath);
        if (loaderCertificate == null) {
          throw new CryptographicException("Verification failed: Can't loaded the certificate from the updater assembly.");
        }
        if (!ObroVik.Projects.Common.Signer.VerifyBinaryFile(updaterAppPath)) {
          throw new CryptographicException("Verification failed: The signature is not valid in the updater assembly.");
        }
        // The raw certificate bytes are rewrapped as X509Certificate2 for the manifest signer
        // comparison.
        if (!ObroVik.Projects.Common.Signer.IsXMLFileSignedWith(new X509Certificate2(loaderCertificate.GetRawCertData()), manifestFilePath)) {
          throw new CryptographicException("Verification failed: The updater assembly is signed with different digital signature.");
        }
      }
      // Returns true whenever this line is reached; every failure above is reported as an
      // exception instead.
      Utilities.CreateProcess(cmdArgs, false, true);
      return true;
    }

    /// <summary>
    /// Wraps the unhandled exception and passes it to HandleException; a non-Exception object
    /// becomes null through the as cast.
    /// </summary>
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
      HandleException(OBDELIXUpdaterAppCriticalException.Wrap(e.ExceptionObject as Exception));
    }

    /// <summary>
    /// Does nothing for null or while logging is disabled, so LastErrorText is updated only when a
    /// log exists. WriteToLog re-enters LockLogObject on the same thread, which the reentrant lock
    /// allows.
    /// </summary>
    public void HandleException(Exception e) {
      if (e == null) return;
      lock (LockLogObject) {
        if (logEnabled) {
          try {
            this.LastErrorText = OBDELIXExceptionManager.ExceptionToString(e);
          } catch (Exception err) {
            this.LastErrorText = string.Format("'HandleException' failed: {0}", err.Message);
          }
          if (!string.IsNullOrEmpty(this.LastErrorText)) {
            this.WriteToLog(this.LastErrorText);
          }
        }
      }
    }

    /// <summary>
    /// Lines are prefixed with the local time; write or flush errors are swallowed so logging never
    /// breaks the caller.
    /// </summary>
    private void WriteToLog(string text, bool append = true) {
      lock (LockLogObject) {
        if (logEnabled) {
          try {
            // The ",2" width pads with spaces, and the replace turns them into zeros, so 9, 5 and
            // 7 become "09:05:07".
            string tmpStr = String.Format("{0,2:d}:{1,2:d}:{2,2:d}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            tmpStr = tmpStr.Replace(' ', '0');
            tmpStr += " ";

            LogWriter.Write(tmpStr + text + Environment.NewLine);
            LogWriter.Flush();
          } catch {}
        }
      }
    }

    /// <summary>
    /// Only byte[] and Hashtable requests are forwarded; any other type returns null without
    /// touching the pipe. Returned tables and buffers are cloned before the response object is
    /// disposed at the end of its using block.
    /// </summary>
    public object SendDataToUpdater(object data) {
      lock (LockUpdaterObject) {
        if (data is byte[]) {
          byte[] dataBuffer = (byte[])data;
          using (IPCRequest request = new IPCRequest(dataBuffer, dataBuffer.Length, MessageDataType.Bytes)) {
            using (IPCResponse response = new IPCResponse(0)) {
              CallUpdater(request, response);
              if (response.DataType == MessageDataType.Hashtable) {
                if (response.DataTable != null) {
                  return (Hashtable)response.DataTable.Clone();
                }
              } else if (response.DataType == MessageDataType.Bytes) {
                if (response.DataBuffer != null) {
                  return (byte[])response.DataBuffer.Clone();
                }
              } else {
                return response.Value;
              }
            }
          }
        } else if (data is Hashtable) {
          using (IPCRequest request = new IPCRequest((Hashtable)data)) {
            using (IPCResponse response = new IPCResponse(0)) {
              CallUpdater(request, response);
              if (response.DataType == MessageDataType.Hashtable) {
                if (response.DataTable != null) {
                  return (Hashtable)response.DataTable.Clone();
                }
              } else if (response.DataType == MessageDataType.Bytes) {
                if (response.DataBuffer != null) {
                  return (byte[])response.DataBuffer.Clone();
                }
              } else {
                return response.Value;
              }
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Opens the updater pipe on first use and keeps it for later calls. It writes the serialized
    /// request, then reads in InBufferSize chunks until IsMessageComplete is true. For example, a
    /// 10 KB reply with a 4 KB buffer arrives in three reads, and the joined bytes go to
    /// SetResponseData.
    /// </summary>
    private void CallUpdater(IPCRequest request, IPCResponse response) {
      lock (LockUpdaterObject) {
        // OpenUpdaterPipe throws when it cannot connect, so that exception propagates to the
        // callers of SendDataToUpdater.
        if (updaterPipe == null) {
          updaterPipe = OpenUpdaterPipe();
        }
        if (updaterPipe == null) {
          return;
        }

        byte[] data = request.GetRequestData();
        updaterPipe.Write(data, 0, data.Length);

        byte[] dataBuffer = new byte[updaterPipe.InBufferSize];
        using (MemoryStream response_data = new MemoryStream()) {
          do {
            int bytes = updaterPipe.Read(dataBuffer, 0, updaterPipe.InBufferSize);            
            if (bytes > 0) response_data.Write(dataBuffer, 0, bytes);
          } while (!updaterPipe.IsMessageComplete);
          response.SetResponseData(response_data.ToArray());
        }
      }
    }

    /// <summary>
    /// Tries once with a 200 ms connect. It then retries after each 200 ms sleep; only the sleeps
    /// count against the 10000 ms budget. That gives 50 retries, roughly 10 to 20 s in total,
    /// before ApplicationException.
    /// </summary>
    private NamedPipeClientStream OpenUpdaterPipe() {
      try {
        NamedPipeClientStream pipe = new NamedPipeClientStream(".", this.updaterPipeName, PipeDirection.InOut, PipeOptions.None);
        pipe.Connect(200);
        // Message read mode can be set only on a connected pipe, and CallUpdater needs it for
        // IsMessageComplete to mark whole replies.
        pipe.ReadMode = PipeTransmissionMode.Message;
        return pipe;
      } catch (Exception) {
        int delay = 200;
        int sec = 10000;
        while (sec > 0) {
          Thread.Sleep(delay); //wait 200 milliseconds
          try {
            NamedPipeClientStream pipe = new NamedPipeClientStream(".", this.updaterPipeName, PipeDirection.InOut, PipeOptions.None);
            pipe.Connect(200);
            pipe.ReadMode = PipeTransmissionMode.Message;
            return pipe;
          } catch (Exception) { }
          sec -= delay;
        }
        throw new ApplicationException("Unable to open updater pipe.");
      }
    }

    private void DoPipeCreated(Microsoft.Win32.SafeHandles.SafePipeHandle handle) {
      WriteToLog(String.Format("A new pipe was created (handle: {0}).", handle.DangerousGetHandle().ToString()));
    }

    /// <summary>
    /// Array.TrueForAll returns true for an empty array, so the updater pipe is also dropped when
    /// no connections are registered. Clearing updaterPipeName means a new message 14 must provide
    /// the name before the next forward.
    /// </summary>
    private void DoPipeClosed(Microsoft.Win32.SafeHandles.SafePipeHandle handle, Boolean crashDetected) {
      WriteToLog(String.Format("The active pipe was closed (handle: {0}).", handle.DangerousGetHandle().ToString()));
      if (Array.TrueForAll(this.ActiveConnections, c => c.PipeHandle == handle)) {
        if (this.updaterPipe != null) {
          this.updaterPipeName = String.Empty;
          this.updaterPipe.Close();
          this.updaterPipe.Dispose();
          this.updaterPipe = null;
        }
        Interlocked.Exchange(ref UpdaterService.updateInProgress, 0);
      }
    }

    /// <summary>
    /// Messages 13, 14 and 15 are answered locally. Every other Hashtable, including one without a
    /// Message key, and every byte[] is forwarded to the updater. Forwarding errors are logged and
    /// leave the response null.
    /// </summary>
    private object DoDataReceived(object request, PipeStream pipe) {
      object response = null;
      if (request is Hashtable) {
        Hashtable data = (Hashtable)request;
        if (data.ContainsKey("Message")) {
          int msgID = (int)data["Message"];

          // The boxed Message value must be an int; any other type throws InvalidCastException,
          // which HandleMessage catches.
          if (msgID == 13) {
            //The updater application requests the cancel of the update procedure.
            if (Interlocked.Read(ref UpdaterService.downloaderFailedState) == 1) {
              response = 0; //confirm the cancellation
            } else {
              // Returns the number of registered connections, so a value of 0 also confirms the
              // cancellation.
              response = this.ActiveConnections.Length; //reject the cancellation if this value is greater than 0
            }
          } else if (msgID == 14) {
            //The updater application queries the ability to restart the service.
            if (Interlocked.Read(ref UpdaterService.updateInProgress) == 1) {
              //reject restart!
              response = 2;
            } else {
              //close prev pipe
              try {
                if (updaterPipe != null) {
                  updaterPipe.Close();
                  updaterPipe.Dispose();
                  updaterPipe = null;
                }
              } catch (Exception) { }
              //query the pipe name
              this.updaterPipeName = (string)data["PipeName"];

              // The "UpdaterService" token in the supplied name is replaced with a user name whose
              // backslashes and spaces become underscores; for example MACHINE\Some User gives
              // MACHINE_Some_User. Silent mode uses the service's own identity.
              if (this.SilentMode) {
                string currUser = WindowsIdentity.GetCurrent().Name.Replace("\\", "_");
                currUser = currUser.Replace(" ", "_");
                this.updaterPipeName = this.updaterPipeName.Replace("UpdaterService", currUser);
              } else {
                // Outside silent mode the user comes from the message's UserName entry.
                string loggedUser = ((string)data["UserName"]).Replace("\\", "_");
                loggedUser = loggedUser.Replace(" ", "_");
                this.updaterPipeName = this.updaterPipeName.Replace("UpdaterService", loggedUser);
              }

              //confirm restart
              response = 1;
            }
          } else if (msgID == 15) {
            //The updater application requests the product's applications statuses.
            int appQty = 0;
            try {
              string appFileName = (string)data["FileName"];
              string appFileDir = (string)data["FileDir"];

              if (!string.IsNullOrEmpty(appFileName)
                  && !string.IsNullOrEmpty(appFileDir)) {
                // Counts processes whose name matches and whose main module path equals FileDir
                // combined with FileName, ignoring case. An exception, such as a module that
                // cannot be read, ends the loop, and the count reached so far is returned.
                Process[] appList = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appFileName));
                if (appList.Length > 0) {
                  foreach (Process p in appList) {
                    if (p.MainModule != null && !string.IsNullOrEmpty(p.MainModule.FileName)) {
                      //compare application path
                      if (p.MainModule.FileName.Equals(Path.Combine(appFileDir, appFileName), StringComparison.OrdinalIgnoreCase)) {
                        appQty++;
                      }
                    }
                  }            
                }
              }
            } catch (Exception) { }

            response = appQty;
          }
        }

        // Silent mode only adds a progress log line; both branches forward the request the same
        // way.
        if (response == null) {
          if (SilentMode) {
            if (data.ContainsKey("Message")) {
              WriteToLog(String.Format("Downloader progress: Message ID = {0}", (int)data["Message"]));
            } else {
              WriteToLog("Downloader progress: Message ID = Unknown");
            }
            try {
              response = this.SendDataToUpdater(request);
            } catch (Exception e) {
              HandleException(e);
            }
          } else {
            try {
              response = this.SendDataToUpdater(request);
            } catch (Exception e) {
              HandleException(e);
            }
          }
        }
      } else if (request is byte[]) {
        // Raw byte messages are always forwarded; silent mode logs their length first.
        if (SilentMode) {
          WriteToLog(string.Format("Downloader progress. Message length: {0}", ((byte[])request).Length));
          try {
            response = this.SendDataToUpdater(request);
          } catch (Exception e) {
            HandleException(e);
          }
        } else {
          try {
            response = this.SendDataToUpdater(request);
          } catch (Exception e) {
            HandleException(e);
          }
        }
      }
      return response;
    }

    private void DoClientInstanceCreated(ConnectionData data) {      
      WriteToLog("The downloader connected to the service.");
    }

    private void DoClientInstanceClosed(ConnectionData data) {      
      WriteToLog("The downloader disconnected from the service.");
    }

    /// <summary>
    /// Runs in two phases. First, Hashtable messages 3 to 6 update the service state and may
    /// rewrite Param1 in place. Then the same, possibly modified, data goes to DoDataReceived,
    /// which mostly forwards it. Only message 5 with code 0x10001006 returns early, and any error
    /// ends in IPCResponse.Empty.
    /// </summary>
    private IPCResponse HandleMessage(PipeStream pipe, IPCRequest request) {
      try {
        if (request.DataType == MessageDataType.Hashtable) {
          Hashtable data = request.DataTable;
          if (data.ContainsKey("Message")) {
            int msg = (int)data["Message"];
            if (msg == 3) {
              string p1 = (string)data["Param1"];
              long p2 = (long)data["Param2"];
              int p3 = (int)data["Param3"];

              // Param2 is the connection key and Param3 the process id; Param1 is swapped to the
              // updater pipe path so the forwarded message names the updater.
              if (p1 == this.FullServicePipeName) {
                data["Param1"] = this.FullUpdaterPipeName;
                //register the new connection
                this.RegisterConnection(p2, pipe, p3);
                Interlocked.Exchange(ref UpdaterService.updateInProgress, 1);
                Interlocked.Exchange(ref UpdaterService.updateSuccessReported, 0);
                if (this.WriteToSysLog) {
                  WriteToEventLog("Update started.", EventLogEntryType.Information);
                }
              }
            } else if (msg == 4) {
              //the updater is closing
              string p1 = (string)data["Param1"];
              long p2 = (long)data["Param2"];

              // The updater is closing: the connection is removed and the update is no longer
              // considered in progress.
              if (p1 == this.FullServicePipeName) {
                data["Param1"] = this.FullUpdaterPipeName;
                //unregister
                this.UnregisterConnection(p2);
                Interlocked.Exchange(ref UpdaterService.updateInProgress, 0);
              }
            } else if (msg == 5) {
              // Read before the branch so the success report below fires only if none was made
              // earlier in this update.
              long sq = Interlocked.Read(ref UpdaterService.updateSuccessReported);
              int p1 = (int)data["Param1"];         
              // For this Param1 value, Param2 names an existing file that is started with the
              // current user's token. The token is closed in finally, and the fixed reply is
              // returned without forwarding.
              if (p1 == 0x10001006) {
                string filePath = (string)data["Param2"];
                if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath)) {
                  IntPtr hUserToken = IntPtr.Zero;
                  try {
                    hUserToken = Utilities.GetCurrentUserToken();
                    if (hUserToken != IntPtr.Zero) {
                      Utilities.CreateProcessAsUser(filePath, null, false, false, false, hUserToken);
                    }
                  } catch(Exception e) {
                    this.HandleException(e);
                  } finally {
                    if (hUserToken != IntPtr.Zero) {
                      Win32.CloseHandle(hUserToken);
                    }
                  }                  
                }
                return new IPCResponse(new Object[]{ true, true });
              } else {
                // Example: p1 = 0x2003 has bit 0x2000 set, and clearing mask 0x3000 removes bits
                // 0x1000 and 0x2000, leaving 3. With Param7 false, that marks success once. The
                // message is still forwarded afterwards.
                if (sq == 0 && (p1 & 0x2000) > 0) {
                  p1 &= ~0x3000;
                  //if this message is the last one in series and the 'DisplayMessage' is set to 'false' report about the success...
                  if ((p1 == 3) && ((bool)data["Param7"] == false)) {
                    Interlocked.Exchange(ref UpdaterService.updateSuccessReported, 1);
                    if (this.WriteToSysLog) {
                      WriteToEventLog("Update successfully completed.", EventLogEntryType.Information);
                    }
                  }
                }
              }
            } else if (msg == 6) {
              /* msiErrorCode
                  ERROR_CANCELLED	1602	The user cancelled installation.              
              */
              uint msiErrorCode = (uint)(int)data["Param2"];
              // Param2 must be a boxed int before it is reinterpreted as uint. Only code 1602
              // avoids setting downloaderFailedState; every other code sets it, so a later message
              // 13 cancel request is confirmed.
              if (msiErrorCode == 1602) {
                Interlocked.Exchange(ref UpdaterService.updateInProgress, 0);
                if (this.WriteToSysLog) {
                  WriteToEventLog("Update cancelled.", EventLogEntryType.Information);
                }
              } else {
                //some Windows Installer error?
                Interlocked.Exchange(ref UpdaterService.downloaderFailedState, 1);
                Interlocked.Exchange(ref UpdaterService.updateInProgress, 0);
                if (this.WriteToSysLog) {
                  string msiErrorDescription = (string)data["Param1"];
                  if (!String.IsNullOrEmpty(msiErrorDescription)) {
                    if (!msiErrorDescription.EndsWith(".")) {
                      msiErrorDescription += ".";
                    }
                    // A trailing period is added to the description, and the log directory is
                    // mentioned only when a log file is open.
                    if (LogFile != null) {
                      WriteToEventLog(String.Format("Update failed. {0} See log files for more details: {1}", msiErrorDescription, Path.GetDirectoryName(this.logFilePath)), EventLogEntryType.Error);
                    } else {
                     WriteToEventLog(String.Format("Update failed. {0}", msiErrorDescription), EventLogEntryType.Error);
                    }
                  } else {
                    if (LogFile != null) {
                      WriteToEventLog(String.Format("Update failed. MSI Error {0}. See log files for more details: {1}", msiErrorCode, Path.GetDirectoryName(this.logFilePath)), EventLogEntryType.Error);
                    } else {
                      WriteToEventLog(String.Format("Update failed. MSI Error {0}", msiErrorCode), EventLogEntryType.Error);
                    }
                  }
                }
              }
            }
          }
        }

        // The second phase runs for every request type, including byte messages, after the state
        // updates above.
        try {
          object dataObj = null;
          if (request.DataType == MessageDataType.Hashtable) {
            dataObj = request.DataTable;
          } else if (request.DataType == MessageDataType.Bytes) {
            dataObj = request.DataBuffer;
          }

          // A null result falls through to IPCResponse.Empty at the end.
          if (dataObj != null) {
            object result = this.DoDataReceived(dataObj, pipe);
            if (result != null) {
              if (result is Hashtable) {
                return new IPCResponse((Hashtable)result);
              } else if (result is Byte[]) {
                return new IPCResponse((Byte[])result);
              } else {
                return new IPCResponse(result);
              }
            }
          }
        } catch (Exception e) {
          this.HandleException(e);
        }
      } catch (Exception e) {
        this.HandleException(e);
      }
      return IPCResponse.Empty();
    }

    /// <summary>
    /// A repeated handle disposes and replaces the old entry, so each key has one live
    /// ConnectionData. A new registration also clears the failure flag, and the notification runs
    /// outside the lock.
    /// </summary>
    private void RegisterConnection(long handle, PipeStream pipe, int processId) {
      ConnectionData data = null;
      lock (this.activeConnections) {
        if (this.activeConnections.ContainsKey(handle)) {
          this.activeConnections[handle].Dispose();
          this.activeConnections.Remove(handle);
        }
        data = new ConnectionData(pipe.InternalHandle, processId, (IntPtr)handle);
        this.activeConnections.Add(handle, data);

        Interlocked.Exchange(ref UpdaterService.downloaderFailedState, 0);
      }
      try {
        this.DoClientInstanceCreated(data);
      } catch (Exception e) {
        this.HandleException(e);
      }
    }

    /// <summary>
    /// An unknown handle still triggers the disconnect log line, with null data. A known entry is
    /// disposed and removed under the lock only after the notification.
    /// </summary>
    private void UnregisterConnection(long handle) {
      ConnectionData data = null;
      lock (this.activeConnections) {
        if (this.activeConnections.ContainsKey(handle)) {
          data = this.activeConnections[handle];
          Interlocked.Exchange(ref UpdaterService.downloaderFailedState, 0);
        }
      }
      try {
        this.DoClientInstanceClosed(data);
      } catch (Exception e) {
        this.HandleException(e);
      }
      if (data != null) {
        lock (this.activeConnections) {
          data.Dispose();
          this.activeConnections.Remove(handle);
        }
      }
    }

    /// <summary>
    /// The incremented count becomes this connection's state value, which the pipeBuffer helpers
    /// use as their cache key.
    /// </summary>
    void IPCCallback.OnAsyncConnect(PipeStream pipe, out object state) {
      int count = Interlocked.Increment(ref this.connectionCount);
      state = count;
      try {
        this.DoPipeCreated(pipe.InternalHandle);
      } catch (Exception e) {
        HandleException(e);
      }
    }

    /// <summary>
    /// Matching entries are collected under the lock, DoPipeClosed runs outside it with
    /// needDisconnect as its second argument, and the entries are then disposed and removed.
    /// </summary>
    void IPCCallback.OnAsyncDisconnect(PipeStream pipe, object state) {
      Interlocked.Decrement(ref this.connectionCount);

      bool needDisconnect = false;
      List<ConnectionData> objs2Remove = new List<ConnectionData>();

      lock (this.activeConnections) {
        foreach (ConnectionData data in this.ActiveConnections) {
          if (data.PipeHandle == pipe.InternalHandle) {
            needDisconnect = true;
            objs2Remove.Add(this.activeConnections[data.NativeWindowHandle.ToInt64()]);
          }
        }
      }

      try {
        this.DoPipeClosed(pipe.InternalHandle, needDisconnect);
      } catch (Exception e) {
        HandleException(e);
      }

      if (objs2Remove.Count > 0) {
        lock (this.activeConnections) {
          foreach (ConnectionData data in objs2Remove) {
            if (data.PipeHandle == pipe.InternalHandle) {
              this.activeConnections[data.NativeWindowHandle.ToInt64()].Dispose();
              this.activeConnections.Remove(data.NativeWindowHandle.ToInt64());
            }
          }
        }
      }
    }

    /// <summary>
    /// A state that is not an int means no cache, so IsPipeDataExists returns false and
    /// CachePipeData does nothing.
    /// </summary>
    private bool IsPipeDataExists(object state) {
      if (state is int) {
        lock (pipeBuffer) {
          int pipeID = (int)state;
          return pipeBuffer.ContainsKey(pipeID);
        }
      }
      return false;
    }

    /// <summary>
    /// Creates the per-connection stream on the first partial chunk and appends each later chunk in
    /// arrival order.
    /// </summary>
    private void CachePipeData(object state, byte[] data, int lenght) {
      if (state is int) {
        lock (pipeBuffer) {
          int pipeID = (int)state;
          if (!pipeBuffer.ContainsKey(pipeID)) {
            pipeBuffer.Add(pipeID, new MemoryStream());
          }
          pipeBuffer[pipeID].Write(data, 0, lenght);
        }
      }
    }

    /// <summary>
    /// Removes and disposes the cached stream after copying its bytes. The indexer throws when
    /// there is no entry, so it is called only after IsPipeDataExists.
    /// </summary>
    private byte[] ExtractPipeData(object state) {
      byte[] res = null;
      if (state is int) {
        lock (pipeBuffer) {
          int pipeID = (int)state;
          using (MemoryStream buffer = pipeBuffer[pipeID]) {
            res = buffer.ToArray();
            pipeBuffer.Remove(pipeID);
          }
        }
      }
      return res;
    }

    /// <summary>
    /// Incomplete chunks are cached. When the final chunk arrives, it is appended to any cache and
    /// the whole message is handled: for example, chunks of 4096, 4096 and 100 bytes become one
    /// 8292-byte request. Replies are written asynchronously, and a failed BeginWrite closes the
    /// pipe.
    /// </summary>
    void IPCCallback.OnAsyncMessage(PipeStream pipe, byte[] data, int bytes, object state) {
      bool isMessageComplete = false;
      try {
        isMessageComplete = pipe.IsMessageComplete;
      } catch (Exception) {
        // If IsMessageComplete cannot be read, an empty response is sent at once;
        // isMessageComplete then stays false, so the chunk still goes to the cache.
        using (IPCResponse response = IPCResponse.Empty()) {
          byte[] byteResp = response.PrepareResponseData();
          try {
            pipe.BeginWrite(byteResp, 0, byteResp.Length, this.OnAsyncWriteComplete, pipe);
          } catch (Exception) {
            pipe.Close();
          }
        }
      }
      
      if (isMessageComplete) {
        int dataLenght = bytes;
        byte[] dataBuffer = data;
        if (this.IsPipeDataExists(state)) {
          this.CachePipeData(state, data, bytes);
          dataBuffer = this.ExtractPipeData(state);
          if (dataBuffer != null) dataLenght = dataBuffer.Length;
        }
        try {
          using (IPCRequest request = new IPCRequest(dataBuffer, dataLenght)) {
            using (IPCResponse response = this.HandleMessage(pipe, request)) {
              byte[] byteResp = response.PrepareResponseData();
              try {
                pipe.BeginWrite(byteResp, 0, byteResp.Length, this.OnAsyncWriteComplete, pipe);
              } catch (Exception) {
                pipe.Close();
              }
            }
          }
        } catch (Exception) {
          using (IPCResponse response = IPCResponse.Empty()) {
            byte[] byteResp = response.PrepareResponseData();
            try {
              pipe.BeginWrite(byteResp, 0, byteResp.Length, this.OnAsyncWriteComplete, pipe);
            } catch (Exception) {
              pipe.Close();
            }
          }
        }
      } else {
        CachePipeData(state, data, bytes);
      }
    }

    /// <summary>
    /// The pipe travels as AsyncState so EndWrite can complete the write on the same stream.
    /// </summary>
    private void OnAsyncWriteComplete(IAsyncResult result) {
      ((PipeStream)result.AsyncState).EndWrite(result);
    }

    /// <summary>
    /// Follows the component dispose pattern: designer components are disposed only when disposing
    /// is true.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Component_Designer_generated_code
    /// <summary>
    /// Designer defaults: ServiceName is overwritten in the constructor, and the Can* flags enable
    /// the OnShutdown and OnSessionChange overrides above.
    /// </summary>
    private void InitializeComponent() {
      this.AutoLog = false;
      this.CanHandlePowerEvent = true;
      this.CanHandleSessionChangeEvent = true;
      this.CanPauseAndContinue = true;
      this.CanShutdown = true;
      this.ServiceName = "ClickTwiceService";
    }

    /// <summary>
    /// Dispose releases the designer container only when it is non-null.
    /// </summary>
    private IContainer components;
    #endregion    
  }
}
