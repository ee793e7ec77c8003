/*
 * Connects the host process to a separate updater application and reports the outcome to a native
 * window through posted Win32 messages. Registration runs either on the calling thread or on a
 * background worker after a delay. Once connected, the process can send hashtables or byte arrays
 * to the updater and get replies back. When an error is logged and the deployment properties ask
 * for a fallback install, a named mutex lets one process run a second worker. That worker fetches
 * the updater files again, verifies them, stops any running updater, installs the files and posts
 * a restart message. Both worker threads and callers read the updater app reference under
 * lock(this), and the connection flag gates every send.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using ObroVik.Projects.Common;

namespace ObroVik.Deployment
{
    internal class OBDELIXUpdaterManager : IDisposable
    {
        /// <summary>
        /// Message id that RegisterWindowMessage returns for a fixed string, so every process
        /// registering the same string gets the same value. Each constructor call overwrites it,
        /// and the fallback worker posts it to connected windows to ask them to restart.
        /// </summary>
        public static volatile int WM_UPDATER_RESTART;

        private bool disposed;
        /// <summary>
        /// Set to true only after RegisterInstance on the updater app reports success, either
        /// synchronously or in the async completion handler. UnregisterInstance and both
        /// SendDataToUpdater overloads do nothing while it is false, and CloseInstance clears it.
        /// </summary>
        private bool updaterAppConnected;
        /// <summary>
        /// Makes WriteUpdaterLog try the fallback download at most once per manager, on the first
        /// qualifying error message.
        /// </summary>
        private bool fallbackDownloadOccured;
        private BackgroundWorker updaterWorker = null;
        private BackgroundWorker fallbackWorker = null;
        private object module;
        private bool allUsers = false;
        private OBDELIXUpdaterApp updaterAppInstance = null;
        private string appContainerId = string.Empty;
        private IntPtr nativeWindowHandle = IntPtr.Zero;
        /// <summary>
        /// Named mutex held for the manager's lifetime once the fallback path opens it. Dispose
        /// closes the handle.
        /// </summary>
        private Mutex nativeFallbackMutex = null;
        /// <summary>
        /// True when the mutex constructor created the named mutex, meaning no other process had it
        /// open. Only then is the fallback download started.
        /// </summary>
        private bool ownerNativeFallbackMutex;

        /// <summary>
        /// Stores the host settings and registers the restart message. No connection is made here;
        /// a caller must follow with RegisterInstance.
        /// </summary>
        public OBDELIXUpdaterManager(object module, bool allUsers, string appContainerId, IntPtr nativeWindowHandle)
        {
            this.module = module;
            this.allUsers = allUsers;
            this.appContainerId = appContainerId;
            this.nativeWindowHandle = nativeWindowHandle;
            OBDELIXUpdaterManager.WM_UPDATER_RESTART = RegisterWindowMessage("ISO_MSG_WM_UPDATER_RESTART");
        }

        /// <summary>
        /// Finalizer routes into Dispose, which also calls SuppressFinalize.
        /// </summary>
        ~OBDELIXUpdaterManager()
        {
            this.Dispose();
        }

        /// <summary>
        /// The disposed flag turns repeat calls into no-ops apart from SuppressFinalize. Workers
        /// are cancelled and waited on before the updater app is disposed.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                this.disposed = true;
                if (updaterWorker != null)
                {
                    // Wait budget of 3000 ms, polled in 200 ms steps, so at most 15 sleeps (about
                    // 3 seconds) pass before the worker is disposed whether or not it has
                    // finished.
                    int num1 = 3000;
                    if (updaterWorker.IsBusy)
                    {
                        // CancelAsync only raises CancellationPending. The DoWork handlers must
                        // check that flag themselves, so a worker stuck in a long call can outlast
                        // the wait.
                        updaterWorker.CancelAsync();
                        while (updaterWorker.IsBusy && num1 > 0)
                        {
                            Thread.Sleep(200);
                            num1 -= 200;
                        }
                        updaterWorker.Dispose();
                        updaterWorker = null;
                    }
                }

                // Closing this handle lets the named kernel mutex disappear once no process holds
                // it, so a later run can create it again and become the owner.
                if (nativeFallbackMutex != null)
                {
                    nativeFallbackMutex.Dispose();
                    nativeFallbackMutex = null;
                }

                // Same bounded cancel-and-wait as the updater worker, applied to the fallback
                // download.
                if (fallbackWorker != null)
                {
                    int num1 = 3000;
                    if (fallbackWorker.IsBusy)
                    {
                        fallbackWorker.CancelAsync();
                        while (fallbackWorker.IsBusy && num1 > 0)
                        {
                            Thread.Sleep(200);
                            num1 -= 200;
                        }
                        fallbackWorker.Dispose();
                        fallbackWorker = null;
                    }
                }

                if (updaterAppInstance != null)
                {
                    updaterAppInstance.Dispose();
                    updaterAppInstance = null;
                }
            }
            GC.SuppressFinalize(this);
        }

        #region Properties
        /// <summary>
        /// Every property reads under lock(this), the same lock that guards writes to
        /// UpdaterAppInstance from the background worker thread.
        /// </summary>
        public object Module
        {
            get
            {
                lock (this)
                {
                    return module;
                }
            }
        }

        public OBDELIXUpdaterApp UpdaterAppInstance
        {
            get
            {
                lock (this)
                {
                    return updaterAppInstance;
                }
            }
            // Written both by the synchronous RegisterInstance path and by updaterWorker_DoWork on
            // a pool thread, which is why it takes the lock.
            private set
            {
                lock (this)
                {
                    updaterAppInstance = value;
                }
            }
        }

        public bool AllUsers
        {
            get
            {
                lock (this)
                {
                    return allUsers;
                }
            }
        }

        public string AppContainerId
        {
            get
            {
                lock (this)
                {
                    return appContainerId;
                }
            }
        }
        public IntPtr NativeWindowHandle
        {
             get
            {
                lock (this)
                {
                    return nativeWindowHandle;
                }
             }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Passes the current OS process id so the updater can drop this instance. Nothing is sent
        /// unless a registration has succeeded.
        /// </summary>
        public void UnregisterInstance()
        {
            if (updaterAppConnected)
            {
                OBDELIXUpdaterApp app = UpdaterAppInstance;
                if (app != null)
                {
                    app.UnregisterInstance((int)GetCurrentProcessId());
                }
            }
        }

        /// <summary>
        /// With async set, the work moves to updaterWorker_DoWork, which waits 5 seconds first, and
        /// the result is handled in the completion handler. Otherwise the same registration blocks
        /// the caller. Either path ends by posting WM_UPDATER_STARTED_EVENT or
        /// WM_UPDATER_ERROR_EVENT to nativeWindowHandle, except in the silent all-users case, which
        /// posts nothing.
        /// </summary>
        public void RegisterInstance(bool async)
        {
            if (async)
            {
                // A previous worker is disposed without being cancelled before it is replaced.
                if (updaterWorker != null)
                {
                    updaterWorker.Dispose();
                    updaterWorker = null;
                }

                updaterWorker = new BackgroundWorker();
                updaterWorker.WorkerSupportsCancellation = true;
                updaterWorker.DoWork += new DoWorkEventHandler(updaterWorker_DoWork);
                updaterWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(updaterWorker_RunWorkerCompleted);
                // The manager itself is the worker argument; DoWork type-checks it before using
                // it.
                updaterWorker.RunWorkerAsync(this);
            }
            else
            {
                OBDELIXUpdaterApp app = new OBDELIXUpdaterApp(Module, AllUsers, AppContainerId, NativeWindowHandle, null);
                UpdaterAppInstance = app;
                // A silent all-users updater is created but not registered. The connection flag
                // stays false, so later sends return false.
                if (!(app.IsSilent && app.AllUsers))
                {
                    try
                    {
                        if (app.RegisterInstance((int)GetCurrentProcessId()))
                        {
                            updaterAppConnected = true;
                            PostMessage(nativeWindowHandle, (uint)Utilities.WM_UPDATER_STARTED_EVENT, IntPtr.Zero, IntPtr.Zero);
                        }
                        else
                        {
                            // The error text travels as a CoTaskMem Unicode string pointer in
                            // wParam. This method does not free it after posting.
                            PostMessage(nativeWindowHandle, (uint)Utilities.WM_UPDATER_ERROR_EVENT, Marshal.StringToCoTaskMemUni("Failed to start the updater application."), IntPtr.Zero);
                        }
                    }
                    catch (Exception e)
                    {
                        PostMessage(nativeWindowHandle, (uint)Utilities.WM_UPDATER_ERROR_EVENT, Marshal.StringToCoTaskMemUni(e.Message), IntPtr.Zero);
                    }
                }
            }
        }

        /// <summary>
        /// The flag is cleared before the app is disposed, so a concurrent SendDataToUpdater is
        /// turned away by the flag check.
        /// </summary>
        public void CloseInstance()
        {
            if (updaterAppConnected)
            {
                updaterAppConnected = false;
            }
            if (UpdaterAppInstance != null)
            {
                UpdaterAppInstance.Dispose();
                UpdaterAppInstance = null;
            }
        }

        /// <summary>
        /// Returns true only when input is non-null, a registration has succeeded, an app instance
        /// exists and its reply is non-null. The reply is handed back through output.
        /// </summary>
        public bool SendDataToUpdater(Hashtable input, out Object output)
        {
            output = null;
            if (input == null)
                return false;
            if (updaterAppConnected)
            {
                OBDELIXUpdaterApp app = UpdaterAppInstance;
                if (app != null)
                {
                    output = app.SendData(input);
                    return (output != null);
                }
            }
            return false;
        }
        /// <summary>
        /// Byte-array counterpart of the hashtable overload, with the same rules for the result and
        /// output.
        /// </summary>
        public bool SendDataToUpdater(byte[] input, out Object output)
        {
            output = null;
            if (input == null)
                return false;
            if (updaterAppConnected)
            {
                OBDELIXUpdaterApp app = UpdaterAppInstance;
                if (app != null)
                {
                    output = app.SendData(input);
                    return (output != null);
                }
            }
            return false;
        }
        #endregion

        #region OBDELIXUpdaterApp
        /// <summary>
        /// Runs on a pool thread. The 5-second sleep comes first and does not check for
        /// cancellation.
        /// </summary>
        private void updaterWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(5000);
            if (e.Argument is OBDELIXUpdaterManager)
            {
                OBDELIXUpdaterManager obdelixUpdaterManager = e.Argument as OBDELIXUpdaterManager;
                BackgroundWorker worker = (BackgroundWorker)sender;
                try
                {
                    // The worker is passed into the app constructor along with the manager's
                    // settings.
                    OBDELIXUpdaterApp newApp = new OBDELIXUpdaterApp(obdelixUpdaterManager.Module, 
                        obdelixUpdaterManager.AllUsers, 
                        obdelixUpdaterManager.AppContainerId,
                       obdelixUpdaterManager.NativeWindowHandle, 
                       worker);
                    obdelixUpdaterManager.UpdaterAppInstance = newApp;
                    // Marking the work as cancelled makes the completion handler return without
                    // posting any message.
                    if (newApp.IsSilent && newApp.AllUsers)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        // A bool result tells the completion handler whether registration
                        // succeeded.
                        e.Result = newApp.RegisterInstance((int)GetCurrentProcessId());
                    }
                }
                catch (Exception exc)
                {
                    // Exceptions are stored in Result rather than rethrown, so they reach the
                    // completion handler through Result and not Error. If cancellation was
                    // pending, the handler stays silent instead.
                    e.Result = exc;
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                    }
                }
            }
            else e.Result = false;
        }

        /// <summary>
        /// Cancelled is tested first because RunWorkerCompletedEventArgs.Result throws when the
        /// work was cancelled or failed. Error is tested before Result for the same reason.
        /// </summary>
        private void updaterWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                // Don't do anything
                return;
            }
            else if (e.Error != null)
            {
                if (!e.Cancelled)
                    PostMessage(nativeWindowHandle, (uint)Utilities.WM_UPDATER_ERROR_EVENT, Marshal.StringToCoTaskMemUni(e.Error.Message), IntPtr.Zero);
                return;
            }
            else if (e.Result is Boolean)
            {
                if ((bool)e.Result == false)
                {
                    PostMessage(nativeWindowHandle, (uint)Utilities.WM_UPDATER_ERROR_EVENT, Marshal.StringToCoTaskMemUni("Failed to start the updater application."), IntPtr.Zero);
                    return;
                }
                // This is where the async path marks the connection live. Sends work only after
                // this handler has run.
                updaterAppConnected = true; 
                PostMessage(nativeWindowHandle, (uint)Utilities.WM_UPDATER_STARTED_EVENT, IntPtr.Zero, IntPtr.Zero);
            }
            else if (e.Result is Exception )
            {
                if (!e.Cancelled)
                {
                    Exception ex = (Exception)e.Result;
                    PostMessage(nativeWindowHandle, (uint)Utilities.WM_UPDATER_ERROR_EVENT, Marshal.StringToCoTaskMemUni(ex.Message), IntPtr.Zero);
                }
                return;
            }
        }
        #endregion

        #region Misc
        /// <summary>
        /// Re-reads the deployment properties on every call. It may start the fallback download,
        /// then appends one timestamped line to a per-version log under the temp folder. Any
        /// exception, including a failed property read, goes to OnError, and exceptions thrown by
        /// that handler are swallowed.
        /// </summary>
        internal void WriteUpdaterLog(string text, bool errorMessage)
        {
            bool sample_buttons, fallback_to_install, fallback_to_abort;
            string application = string.Empty;
            string url_manifest = String.Empty;
            string language = String.Empty;
            string version = string.Empty;
            string code = string.Empty;
            string appId = string.Empty;
            string appDataDir = string.Empty;
            try
            {
                bool result = Utilities.GetDeploymentProperties(module, 
                    out application, 
                    out url_manifest,
                    out language,
                    out version,
                    out code,
                    out appId,
                    out sample_buttons,
                    out fallback_to_install,
                    out fallback_to_abort,
                    out appDataDir);
                if (!result)
                {
                    // Caught by the handler at the end of this method, so no log line is written
                    // and OnError receives this exception.
                    throw new ApplicationException("Failed to obtain the deployment properties from the 'adxloadder.dll.manifest' file.");
                }
                OBDELIXUpdaterApp app = UpdaterAppInstance;
                // The fallback needs an updater app instance, the manifest flag
                // fallback_to_install, an error message, and no earlier attempt by this manager.
                if ((app != null)
                    && (fallback_to_install && errorMessage) // The error has occurred
                    && (!fallbackDownloadOccured)          // Send a 1st error notification
                    && (app != null))
                {
                    // The flag is set before the mutex check, so a process that does not own the
                    // mutex also never retries.
                    fallbackDownloadOccured = true;
                    // The mutex name is keyed by appId. While this manager keeps the handle open,
                    // other processes logging errors for the same appId get createdNew as false
                    // and skip the download.
                    nativeFallbackMutex = new Mutex(false, "OBDELIX.ClickTwice.StartUpdater.Fallback." + appId, out ownerNativeFallbackMutex);
                    if (ownerNativeFallbackMutex)
                    {
                        StartFallbackDownload(module, application, url_manifest, language, version, code, appId, appDataDir);
                    }
                }
                // Example: application "App", appId "X1" and version "1.0" give %TEMP%\App_X1\1.0,
                // with the log at App.log inside it.
                string append_tmp_dir = Path.Combine(Path.GetTempPath(), string.Concat(application, "_", appId, "\\", version));
                string log_file = Path.Combine(append_tmp_dir, string.Concat(application, ".log"));
                if (!Directory.Exists(append_tmp_dir))
                {
                    Directory.CreateDirectory(append_tmp_dir);
                }
                // Append mode positions the stream at the end of the file. FileShare.Write lets
                // other processes append to the same log at the same time.
                using (FileStream stream = new FileStream(log_file, FileMode.Append, FileAccess.Write, FileShare.Write))
                {
                    // Pads each field to width 2 with spaces. For 9:05:07 the format yields " 9:
                    // 5: 7", and the next line turns the spaces into zeros, giving "09:05:07".
                    string date = string.Format("{0,2:d}:{1,2:d}:{2,2:d}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    date = date.Replace(' ', '0');
                    // The short date uses the current culture's format.
                    date = DateTime.Now.ToShortDateString() + " " + date;
                    // Adds the numeric value of the file handle padded to at least four digits;
                    // for example 56 becomes "0056". The finished prefix is date, time and handle.
                    date = date + " " + stream.SafeFileHandle.DangerousGetHandle().ToInt64().ToString("d4") + " ";
                    // Encoding.UTF8 carries a byte-order mark, which StreamWriter writes only when
                    // the stream is at position zero, so lines appended to an existing log get
                    // none.
                    using (StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.UTF8))
                    {
                        writer.Write(date + text + Environment.NewLine);
                    }
                }
            }
            catch (Exception e)
            {
                // OnError is read here on whichever thread logged the message. A throwing handler
                // cannot escape this method.
                if (this.OnError != null)
                {
                    try { this.OnError(e); }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Packs the parameters into a Hashtable whose keys must match the reads in
        /// fallbackWorker_DoWork. The "Manager" entry is only type-checked there.
        /// </summary>
        public void StartFallbackDownload(object module, string application, string url, string language, string version, string productCode, string appId, string appDataDir)
        {
            fallbackWorker = new BackgroundWorker();
            fallbackWorker.WorkerSupportsCancellation = true;
            fallbackWorker.DoWork += new DoWorkEventHandler(fallbackWorker_DoWork);
            fallbackWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(fallbackWorker_RunWorkerCompleted);
            Hashtable table = new Hashtable();
            table.Add("Manager", this);
            table.Add("Module", module);
            table.Add("Application", application);
            table.Add("Url", url);
            table.Add("Language", language);
            table.Add("Version", version);
            table.Add("ProductCode", productCode);
            table.Add("AppId", appId);
            // Captures the field's value at the moment the download starts.
            table.Add("AllUsers", allUsers);
            table.Add("AppDataDir", appDataDir);
            fallbackWorker.RunWorkerAsync(table);
        }

        /// <summary>
        /// Steps: pick a per-version app directory, confirm it is writable, get the updater URLs
        /// and hashes, and mark which files need fetching. Then stop a running updater if its exe
        /// is locked, download and verify each file into a staging area, and copy everything into
        /// the app directory only once all files pass. Finally it posts restart messages.
        /// Cancellation is checked between steps and ends the work silently.
        /// </summary>
        private void fallbackWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool deployCabFile;
            string[] md5Hashes;
            string[] URLsWithUpdaterFiles;
            string tempSubDir = String.Empty;
            if (e.Argument is Hashtable)
            {
                Hashtable args = e.Argument as Hashtable;
                if (args[("Manager")] is OBDELIXUpdaterManager)
                {
                    object module = args["Module"];
                    string application = (string)args["Application"];
                    string url = (string)args["Url"];
                    string language = (string)args["Language"];
                    string version = (string)args["Version"];
                   string appId = (string)args["AppId"];
                    bool allUsers = (bool)args["AllUsers"];
                    string appDataDir = (string)args["AppDataDir"];
                    BackgroundWorker worker = (BackgroundWorker)sender;
                    try
                    {
                        string tempAppDir;
                        // All-users installs use CommonApplicationData. Otherwise it uses
                        // appDataDir, falling back to LocalApplicationData when that is null or
                        // empty.
                        if (allUsers)
                        { 
                            tempAppDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        }
                        else
                        {
                            tempAppDir = appDataDir;
                            if (string.IsNullOrEmpty(tempAppDir))
                            {
                                tempAppDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                            }
                        }
                        // Example: a LocalApplicationData base becomes ...\App\X1\1.0, with "temp"
                        // under it as the staging subdirectory.
                        tempAppDir = Path.Combine(tempAppDir, application + "\\" + appId + "\\" + version);
                        tempSubDir = Path.Combine(tempAppDir, "temp");
                        if (!Directory.Exists(tempAppDir))
                        {
                            Directory.CreateDirectory(tempAppDir);
                        }
                        // Without write permission, the whole download is skipped and execution
                        // falls through to a true result with no message posted.
                        if (Utilities.HasWritePermissionOnDir(tempAppDir, true))
                        {
                            if (!Directory.Exists(tempSubDir))
                            {
                                Directory.CreateDirectory(tempSubDir);
                            }
                            // Writes and deletes a one-byte file to prove the directory is
                            // writable. IO failures land in the catch and are reported as errors.
                            string testFile = Path.Combine(tempAppDir, "writetest.txt");
                            using (FileStream output = new FileStream(testFile, FileMode.Create, FileAccess.ReadWrite))
                            {
                                output.WriteByte(1);
                                output.Flush();
                                output.Close();
                            }
                            if (!File.Exists(testFile))
                            {
                                new FileNotFoundException("Can't create a test file in the updater directory.");
                            }
                            File.Delete(testFile);
                            // "C:\x\Tool.exe" gives "Tool.exe.updater.exe" via GetFileName. A name
                            // without .exe, such as "Tool", gives "Tool.updater.exe" unchanged.
                            string exeName = (application.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? Path.GetFileName(application) + ".updater.exe" :
                                application + ".updater.exe");
                            string newUpdaterPath = Path.Combine(tempAppDir, exeName);
                            
                            // Returns the file URLs along with md5Hashes, whose entries line up
                            // with the URLs by index, and the flag that turns on signature checks
                            // for the updater exe.
                            URLsWithUpdaterFiles = Utilities.GetSafeUpdaterUrl(
                                module, url, null, version, language, out md5Hashes, out deployCabFile);
                            if (URLsWithUpdaterFiles == null)
                            {
                                throw new FileNotFoundException("Can't find the updater location.");
                            }

                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }
                            if (URLsWithUpdaterFiles != null && URLsWithUpdaterFiles.Length != 0)
                            {
                                string fileName;
                                string uriPath;
                                string localFilePath;
                                List<string> checkedFilePaths = new List<string>();
                                // Builds a list parallel to the URLs. An empty string means the
                                // local copy already matches its hash and can be skipped. Without
                                // a hash list, every file is fetched again.
                                for (int index = 0; index < URLsWithUpdaterFiles.Length; index++)
                                {
                                    uriPath = URLsWithUpdaterFiles[index];
                                    fileName = Path.GetFileName(uriPath);
                                    if (fileName.EndsWith(".deploy", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Strips the seven-character ".deploy" suffix, so
                                        // "Tool.updater.exe.deploy" is stored as
                                        // "Tool.updater.exe".
                                        fileName = fileName.Substring(0, fileName.Length - 7);
                                    }
                                    localFilePath = Path.Combine(tempAppDir, fileName);
                                    if (File.Exists(localFilePath))
                                    {
                                        if (md5Hashes != null)
                                        {
                                            if (!GetMD5FileHash(localFilePath).Equals(md5Hashes[index], StringComparison.OrdinalIgnoreCase))
                                            {
                                                checkedFilePaths.Add(uriPath);
                                            }
                                            else
                                                checkedFilePaths.Add(string.Empty);
                                        }
                                        else
                                            checkedFilePaths.Add(uriPath);
                                    }
                                    else
                                        checkedFilePaths.Add(uriPath);
                                    if (worker.CancellationPending)
                                    {
                                        e.Cancel = true;
                                        return;
                                    }
                                }

                                // Count always equals the number of URLs, so this block runs
                                // whenever URLs exist, even if every entry is empty.
                                if (checkedFilePaths.Count > 0)
                                {
                                    // A missing exe means a fresh install, which needs a restart.
                                    // A locked exe means the updater is running: it is asked to
                                    // shut down, waited for, then killed. An existing unlocked exe
                                    // is replaced without any restart message.
                                    bool restart = false;
                                    List<IntPtr> connectedWindows = null;
                                    if (!File.Exists(newUpdaterPath))
                                    {
                                        restart = true;
                                    }
                                    else if (Utilities.IsFileLocked(newUpdaterPath))
                                    {
                                        restart = true;
                                        // The window list is fetched before shutdown, while the
                                        // updater can still answer.
                                        connectedWindows = GetConnectedWindows();
                                        // ShutdownUpdater returns true unless the updater replies
                                        // with false. The loop therefore retries every 2 seconds
                                        // only while the updater declines, and checks for
                                        // cancellation each time.
                                        while (!ShutdownUpdater())
                                        {
                                            if (worker.CancellationPending)
                                            {
                                                e.Cancel = true;
                                                return;
                                            }
                                            Thread.Sleep(2000);
                                        }
                                        if (worker.CancellationPending)
                                        {
                                            e.Cancel = true;
                                            return;
                                        }
                                        int count;
                                        // Polls once a second for up to 60000 ms, which is at most
                                        // 60 checks, for an updater process with this name in the
                                        // current session to exit.
                                        for (count = 60000; IsUpdaterAppRunning(Path.GetFileNameWithoutExtension(newUpdaterPath)) != 0 && count > 0; count -= 1000)
                                        {
                                            Thread.Sleep(1000);
                                        }
                                        // Anything still running after the wait is killed so its
                                        // files can be overwritten.
                                        int upId = IsUpdaterAppRunning(Path.GetFileNameWithoutExtension(newUpdaterPath));
                                        if (upId > 0)
                                        {
                                            using (Process upProcess = Process.GetProcessById(upId))
                                            {
                                                if (upProcess != null)
                                                {
                                                    upProcess.Kill();
                                                }
                                            }
                                        }
                                    }

                                    List<string> downloadedFiles = new List<string>();
                                    
                                    // Files are staged in the InternetCache "Low" folder first,
                                    // then copied into tempSubDir after they are verified.
                                    string tempLocalPath = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
                                    tempLocalPath = Path.Combine(tempLocalPath, "Low");
                                    if (!Directory.Exists(tempLocalPath))
                                    {
                                        Directory.CreateDirectory(tempLocalPath);
                                    }
                                    for (int index = 0; index < checkedFilePaths.Count; index++)
                                    {
                                        uriPath = checkedFilePaths[index];
                                        // Empty entries are files already verified locally and are
                                        // skipped.
                                        if (!string.IsNullOrEmpty(uriPath))
                                        {
                                            fileName = Path.GetFileName(checkedFilePaths[index]);
                                            if (fileName.EndsWith(".deploy", StringComparison.OrdinalIgnoreCase))
                                            {
                                                fileName = fileName.Substring(0, fileName.Length - 7);
                                            }
                                            localFilePath = Path.Combine(tempSubDir, fileName);
                                            string tempLocalFilePath = Path.Combine(tempLocalPath, fileName);
                                            // ParseTargetLocation can rewrite uriPath by
                                            // reference. Only the WebSite case uses the rewritten
                                            // value; the else branch copies from the original list
                                            // entry as a file path.
                                            Utilities.PublishType publish_type = Utilities.ParseTargetLocation(ref uriPath, null);
                                            if (publish_type == Utilities.PublishType.WebSite)
                                            {
                                                Utilities.DownloadFile(uriPath, tempLocalFilePath, null);
                                                // A hash mismatch throws. The catch stores the
                                                // exception for an error message, and the finally
                                                // removes the staging subdirectory. The signature is
                                                // checked only on the updater exe, and only when the
                                                // URL lookup set deployCabFile.
                                                if (md5Hashes != null && !GetMD5FileHash(tempLocalFilePath).Equals(md5Hashes[index], StringComparison.OrdinalIgnoreCase))
                                                {
                                                    throw new CryptographicException(string.Format("Verification failed: Wrong file hash: '{0}'", Path.GetFileName(tempLocalFilePath)));
                                                }
                                                else if (fileName.Equals(exeName, StringComparison.OrdinalIgnoreCase) & deployCabFile)
                                                {
                                                    ValidateSignature(tempLocalFilePath);
                                                }
                                                File.Copy(tempLocalFilePath, localFilePath, true);
                                            }
                                            else
                                            {
                                                File.Copy(checkedFilePaths[index], tempLocalFilePath, true);
                                                if (md5Hashes != null && !GetMD5FileHash(tempLocalFilePath).Equals(md5Hashes[index], StringComparison.OrdinalIgnoreCase))
                                                {
                                                    throw new CryptographicException(string.Format("Verification failed: Wrong file hash: '{0}'", Path.GetFileName(tempLocalFilePath)));
                                                }
                                                else if (fileName.Equals(exeName, StringComparison.OrdinalIgnoreCase) & deployCabFile)
                                                {
                                                    ValidateSignature(tempLocalFilePath);
                                                }
                                                File.Copy(tempLocalFilePath, localFilePath, true);
                                            }

                                            // Records the verified copy in tempSubDir for the
                                            // final install pass.
                                            downloadedFiles.Add(localFilePath);
                                        }
                                        if (worker.CancellationPending)
                                        {
                                            e.Cancel = true;
                                            return;
                                        }
                                    }

                                    // Files reach tempAppDir only after every file has downloaded
                                    // and verified, so a failure midway leaves that directory as
                                    // it was.
                                    foreach (string localPath in downloadedFiles)
                                    {
                                        string fileCopyPath = Path.Combine(tempAppDir, Path.GetFileName(localPath));
                                        File.Copy(localPath, fileCopyPath, true);
                                    }

                                    // When no window list came back, only this host's window is
                                    // told to restart. An empty reply list posts nothing.
                                    if (restart)
                                    {
                                        if (connectedWindows == null)
                                        {
                                            connectedWindows = new List<IntPtr>();
                                            connectedWindows.Add(nativeWindowHandle);
                                        }
                                        foreach (IntPtr wnd in connectedWindows)
                                        {
                                            PostMessage(wnd, (uint)WM_UPDATER_RESTART, IntPtr.Zero, IntPtr.Zero);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // The stored exception becomes an error message in the completion handler.
                        // The early return skips the true result below.
                        e.Result = exc;
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                        }
                        return;
                    }
                    finally
                    {
                        // remove download directory
                        if (!String.IsNullOrEmpty(tempSubDir) && Directory.Exists(tempSubDir))
                        {
                            // The staging directory is always removed. Delete failures are ignored
                            // so they cannot replace the real outcome.
                            try { Directory.Delete(tempSubDir, true); }
                            catch (Exception) { }
                        }
                    }
                }
            }
            // Also reached when the argument is not the expected Hashtable, when the directory is
            // not writable, or when the URL list is empty. All of these count as success.
            e.Result = true;
        }

        /// <summary>
        /// Returns the id of the first process with this name in the caller's session, or 0 when
        /// there is none or any call throws. Every Process object returned by the lookup is
        /// disposed in the finally block.
        /// </summary>
        public int IsUpdaterAppRunning(string processName)
        {
            Process[] processes = null;
            try
            {
                using (Process proc = Process.GetCurrentProcess())
                {
                    processes = Process.GetProcessesByName(processName);
                    if (processes.Length != 0)
                    {
                        foreach (Process proc2 in processes)
                        {
                            if (proc2.SessionId == proc.SessionId)
                            {
                                return proc2.Id;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if ((processes != null) && (processes.Length != 0))
                {
                    foreach (Process process in processes)
                    {
                        process.Dispose();
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Asks the updater for its connected windows. Returns null if it is not connected, does
        /// not reply, or the reply is not a Hashtable.
        /// </summary>
        private List<IntPtr> GetConnectedWindows()
        {
            List<IntPtr> connectedWindows = null;
            try
            {
                Object output;
                Hashtable table = new Hashtable();
                table[(object)"Message"] = (object)(Int32)OBDELIXUpdaterClient.MODULE_MSG.MODULE_MSG_GETCONNECTEDWINDOWS;
                if (SendDataToUpdater(table, out output))
                {
                    Hashtable windows = output as Hashtable;
                    if (windows != null)
                    {
                        Int32 i = 0, count = windows.Count;
                        connectedWindows = new List<IntPtr>();
                        for (; i < count; i++)
                        {
                            // Entries are looked up by integer keys 0 to Count-1 and unboxed as
                            // long. If a cast fails, the catch returns the list filled so far.
                            connectedWindows.Add((IntPtr)(long)windows[i]);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return connectedWindows;
        }

        /// <summary>
        /// Defaults to true, so an unconnected or silent updater counts as shut down. Only a false
        /// Boolean reply makes the caller wait and retry.
        /// </summary>
        private bool ShutdownUpdater()
        {
            Boolean result = true;
            try
            {
                Object output;
                Hashtable table = new Hashtable();
                table[(object)"Message"] = (object)(Int32)OBDELIXUpdaterClient.MODULE_MSG.MODULE_MSG_SHUTDOWN;
                if (SendDataToUpdater(table, out output))
                {
                    if (output is Boolean)
                    {
                        result = (Boolean)output;
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Runs three checks in order: a signature is present, a certificate can be loaded, and
        /// verification passes. The first failure throws a CryptographicException, which aborts the
        /// whole fallback download.
        /// </summary>
        private void ValidateSignature(string filePath)
        {
            if (Signer.IsBinaryFileUnsigned(filePath, false))
            {
                throw new CryptographicException("Verification failed: The updater assembly is not signed or has a signature that is not valid.");
            }
            else if (Signer.GetCertificateFromBinaryFile(filePath) == null)
            {
                throw new CryptographicException("Verification failed: Can't loaded the certificate from the updater assembly.");
            }
            else if (!Signer.VerifyBinaryFile(filePath))
            {
                throw new CryptographicException("Verification failed: The signature is not valid in the updater assembly.");
            }
        }

        /// <summary>
        /// Same ordering as the registration handler. Success posts nothing here, because DoWork
        /// has already posted any restart messages.
        /// </summary>
        private void fallbackWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                return;
            }
            else if (e.Error != null)
            {
                if (!e.Cancelled)
                    PostMessage(nativeWindowHandle, (uint)Utilities.WM_UPDATER_ERROR_EVENT, Marshal.StringToCoTaskMemUni(e.Error.Message), IntPtr.Zero);
                return;
            }
            else if (e.Result is Boolean)
            {
                if ((bool)e.Result == false)
                {
                    PostMessage(nativeWindowHandle, (uint)Utilities.WM_UPDATER_ERROR_EVENT, Marshal.StringToCoTaskMemUni("Failed to re-download the updater application."), IntPtr.Zero);
                    return;
                }
            }
            else if (e.Result is Exception)
            {
                if (!e.Cancelled)
                {
                    Exception ex = (Exception)e.Result;
                    PostMessage(nativeWindowHandle, (uint)Utilities.WM_UPDATER_ERROR_EVENT, Marshal.StringToCoTaskMemUni(ex.Message), IntPtr.Zero);
                }
                return;
            }
        }

        /// <summary>
        /// Read-only access with FileShare.ReadWrite lets hashing open files that other processes
        /// still have open for writing.
        /// </summary>
        private static FileStream GetFileStream(string pathName)
        {
            return new FileStream(pathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        /// <summary>
        /// Produces uppercase hex without separators; for example, bytes 0A FF become "0A-FF" and
        /// then "0AFF". Callers compare the result against manifest hashes case-insensitively.
        /// </summary>
        private string GetMD5FileHash(string pathName)
        {
            byte[] buffer;
            using (FileStream stream = GetFileStream(pathName))
            {
                MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
                buffer = provider.ComputeHash(stream);
            }
            return BitConverter.ToString(buffer).Replace("-", "");
        }
        #endregion

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        extern static UInt32 GetCurrentProcessId();

        /// <summary>
        /// PostMessage queues the message and returns at once. Every call in this class ignores its
        /// return value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern int PostMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern int RegisterWindowMessage(string str);

        /// <summary>
        /// Raised only by WriteUpdaterLog, on the thread that logged the message.
        /// </summary>
        public event OBDELIXUpdaterManagerError_EventHandler OnError;
    }
}
