/*
 * Wraps a named-pipe client that sends requests from a host process to a per-product updater
 * process, and starts that updater when nobody is listening yet. The three constructors only
 * differ in where the deployment settings come from. Each derives the pipe name, the updater
 * executable name and the updater folder from those settings. Public calls (RegisterInstance,
 * UnregisterInstance, SendData) build an IPC request and pass it to CallUpdater. CallUpdater opens
 * the pipe lazily through OpenPipe, which may call StartUpdaterApplication, and then keeps the
 * connection until a failed exchange or Dispose. A static lock serialises all pipe traffic across
 * every instance in the process.
 */
using ObroVik.Deployment.Pipes;
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;

using ObroVik.Projects.Common;
using static ObroVik.Projects.Common.IPC;

namespace ObroVik.Deployment
{
	internal class OBDELIXUpdaterApp : IDisposable
	{
		private bool disposed = false;
		/// <summary>
		/// Used for its assembly's code base, which gives the install folder passed to the updater;
		/// the server constructors store the instance itself here.
		/// </summary>
		private object module;
		private string application;
		private string url;
		private string language;
		private string version;
		private string productCode;
		private string appId;
		/// <summary>
		/// Stored from the deployment settings; no shown method reads it.
		/// </summary>
		private bool autoUpdatesEnabled;
		private bool silentUpdates;
		private bool allUsers;
		private NamedPipeClientStream m_pipe;
		/// <summary>
		/// Parsed from productCode; its 32-digit "N" form starts the pipe name and is the lowercase
		/// key of register and unregister requests.
		/// </summary>
		private Guid productGuid = Guid.Empty;
		private string pipeName = string.Empty;
		private string updaterAppName = string.Empty;
		private string updaterAppDir = string.Empty;
		private bool updaterAutoDownload = true;
		private string appContainerId = string.Empty;
		private IntPtr nativeWindowHandle = IntPtr.Zero;
		/// <summary>
		/// Optional; OpenPipe only checks it for CancellationPending while waiting for the updater.
		/// </summary>
		private BackgroundWorker thread;
		private bool startUpdaterApp = true;		// 'false' - the updater application is started previuosly and no need to start it again.
		private bool supportService = false;		// 'true' it in case when the service is also used - UpdaterService.exe
		private string appDataDir = string.Empty;
		/// <summary>
		/// Receives the createdNew flag of the start-up mutex, so it is true only for the caller
		/// that created that mutex.
		/// </summary>
		private bool ownerNativeAutoUpdateMutex = true;
		/// <summary>
		/// Static, so requests from every instance in the process are serialised over their pipes.
		/// </summary>
		private static object LockObject = new object();

		// For a client via IPC
		public OBDELIXUpdaterApp(object module, bool allUsers, string appContainerId, IntPtr nativeWindowHandle, BackgroundWorker thread)
		{
			this.module = module;
			this.allUsers = allUsers;
			this.appContainerId = appContainerId;
			this.nativeWindowHandle = nativeWindowHandle;
			this.thread = thread;

			// Reads all settings from the add-in module's deployment manifest; a false result
			// aborts construction, so no half-built instance exists.
			if (!Utilities.GetDeploymentProperties(module, out this.application, out this.url, out this.language, out this.version, out this.productCode,
				out this.appId, out this.autoUpdatesEnabled, out this.updaterAutoDownload, out this.silentUpdates, out this.appDataDir))
			{
				throw new ApplicationException("Failed to obtain the deployment properties from the 'adxloadder.dll.manifest' file.");
			}

			this.productGuid = new Guid(this.productCode);
			this.pipeName = this.productGuid.ToString("N");
			this.pipeName = this.pipeName + "_" + this.version.Replace(".", "_");
			// For silent all-users updates the account part is LocalSystem's translated name (e.g.
			// "NT AUTHORITY\SYSTEM" becomes "NT_AUTHORITY_SYSTEM" after both replacements),
			// otherwise it is the current Windows user.
			if (this.silentUpdates & this.allUsers)
			{
				this.pipeName = this.pipeName + "_" +
				new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).Value.Replace("\\", "_");
			}
			else
			{
				this.pipeName = this.pipeName + "_" + WindowsIdentity.GetCurrent().Name.Replace("\\", "_");
			}
			this.pipeName = this.pipeName.Replace(" ", "_");
			// "C:\App\app.exe" gives "app.exe.updater.exe"; a name without ".exe", such as
			// "Excel", gives "Excel.updater.exe".
			this.updaterAppName = this.application.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? Path.GetFileName(this.application) + ".updater.exe" : this.application + ".updater.exe";
			// All-users installs use the machine-wide program data folder; per-user installs use
			// the manifest's data folder, falling back to the local application data folder when
			// it is empty.
			if (this.allUsers)
			{
				this.updaterAppDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			}
			else
			{
				this.updaterAppDir = this.appDataDir;
				if (string.IsNullOrEmpty(this.updaterAppDir))
				{
					this.updaterAppDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				}
			}
			// Appends "<application>\<appId>\<version>", so each version of each app gets its own
			// updater folder.
			this.updaterAppDir = Path.Combine(this.updaterAppDir, application + "\\" + appId + "\\" + version);
		}

		// For a server (spy+-mode)
		public OBDELIXUpdaterApp(string application, string url, string language, string version, string productCode, string appId, bool autoUpdatesEnabled, bool allUsers,
			string appContainerId, string appDataDir, IntPtr nativeWindowHandle, BackgroundWorker thread, bool startUpdater, bool silent)
		{
			// A server has no add-in module: the installation folder is the one this library is loaded from.
			this.module = this;
			this.application = application;
			this.url = url;
			this.language = language;
			this.version = version;
			this.productCode = productCode;
			this.appId = appId;
			this.autoUpdatesEnabled = autoUpdatesEnabled;
			this.allUsers = allUsers;
			this.appContainerId = appContainerId;
			this.nativeWindowHandle = nativeWindowHandle;
			this.thread = thread;
			this.startUpdaterApp = startUpdater;
			this.silentUpdates = silent;

			// Same derivation as the client constructor, except the settings come from the
			// arguments and startUpdater can stop OpenPipe from launching the updater.
			this.productGuid = new Guid(this.productCode);
			this.pipeName = this.productGuid.ToString("N");
			this.pipeName = this.pipeName + "_" + this.version.Replace(".", "_");
			if (this.silentUpdates & this.allUsers)
			{
				this.pipeName = this.pipeName + "_" +
				new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).Value.Replace("\\", "_");
			}
			else
			{
				this.pipeName = this.pipeName + "_" + WindowsIdentity.GetCurrent().Name.Replace("\\", "_");
			}
			this.pipeName = this.pipeName.Replace(" ", "_");
			this.updaterAppName = this.application.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? Path.GetFileName(this.application) + ".updater.exe" : this.application + ".updater.exe";
			if (this.allUsers)
			{
				this.updaterAppDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			}
			else
			{
				this.updaterAppDir = appDataDir;
				if (string.IsNullOrEmpty(this.updaterAppDir))
				{
					this.updaterAppDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				}
			}
			this.updaterAppDir = Path.Combine(this.updaterAppDir, application + "\\" + appId + "\\" + version);
		}

		// For a server (obdelix-mode)
		public OBDELIXUpdaterApp(string application, string url, string language, string version, string productCode, string appId, bool autoUpdatesEnabled, bool allUsers,
			string appContainerId, string appDataDir, IntPtr nativeWindowHandle, BackgroundWorker thread, bool startUpdater, bool supportService, bool silent)
		{
			// A server has no add-in module: the installation folder is the one this library is loaded from.
			this.module = this;
			this.application = application;
			this.url = url;
			this.language = language;
			this.version = version;
			this.productCode = productCode;
			this.appId = appId;
			this.autoUpdatesEnabled = autoUpdatesEnabled;
			this.allUsers = allUsers;
			this.appContainerId = appContainerId;
			this.nativeWindowHandle = nativeWindowHandle;
			this.thread = thread;
			this.startUpdaterApp = startUpdater;
			this.supportService = supportService;
			this.silentUpdates = silent;

			this.productGuid = new Guid(this.productCode);
			this.pipeName = this.productGuid.ToString("N");
			this.pipeName = this.pipeName + "_" + this.version.Replace(".", "_");
			// With the service in use, an all-users install connects to the service's fixed
			// "_UpdaterService" pipe, and a per-user install always uses the current user's name
			// whether or not updates are silent.
			if (supportService)
			{
				if (allUsers)
				{
					this.pipeName += "_UpdaterService";
				}
				else
				{
					this.pipeName = this.pipeName + "_" + WindowsIdentity.GetCurrent().Name.Replace("\\", "_");
				}
			}
			else
			{
				if (this.silentUpdates & this.allUsers)
				{
					this.pipeName = this.pipeName + "_" +
					new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).Value.Replace("\\", "_");
				}
				else
				{
					this.pipeName = this.pipeName + "_" + WindowsIdentity.GetCurrent().Name.Replace("\\", "_");
				}
			}
			this.pipeName = this.pipeName.Replace(" ", "_");
			this.updaterAppName = this.application.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? Path.GetFileName(this.application) + ".updater.exe" : this.application + ".updater.exe";
			if (this.allUsers)
			{
				this.updaterAppDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			}
			else
			{
				this.updaterAppDir = appDataDir;
				if (string.IsNullOrEmpty(this.updaterAppDir))
				{
					this.updaterAppDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				}
			}
			this.updaterAppDir = Path.Combine(this.updaterAppDir, application + "\\" + appId + "\\" + version);
		}

		~OBDELIXUpdaterApp()
		{
			Dispose();
		}

		/// <summary>
		/// The flag makes repeated calls close the pipe only once; later calls through CallUpdater
		/// would open a new one.
		/// </summary>
		public void Dispose()
		{
			if (!this.disposed)
			{
				this.disposed = true;
				if (this.m_pipe != null)
				{
					try
					{
						this.m_pipe.Close();
						this.m_pipe.Dispose();
					}
					catch (Exception)
					{
					}
					this.m_pipe = null;
				}
			}
			GC.SuppressFinalize(this);
		}

		public IntPtr NativeHandle
		{
			get { return this.nativeWindowHandle; }
		}

		public string PipeName
		{
			get { return this.pipeName; }
		}

		public bool IsServiceSupported
		{
			get { return this.supportService; }
		}

		public bool IsSilent
		{
			get { return this.silentUpdates; }
		}

		public bool AllUsers
		{
			get { return this.allUsers; }
		}

		public string UpdaterAppName
		{
			get { return this.updaterAppName; }
		}

		public string UpdaterAppDir
		{
			get { return this.updaterAppDir; }
		}

		/// <summary>
		/// Returns the updater's boolean "Result" and false when the reply lacks it or holds
		/// another type; pipe or start-up failures propagate as exceptions.
		/// </summary>
		public bool RegisterInstance(int processId)
		{
			lock (LockObject)
			{
				using (IPCRequest request = IPCRequest.New())
				using (IPCResponse response = new IPCResponse(0))
				{
					// The request code is keyed by the lowercase product GUID, followed by the
					// window handle as a 64-bit value and the process id.
					request.DataTable.Add(this.productGuid.ToString("N").ToLower(), (int)IPCRequestCode.Register);
					request.DataTable.Add("Handle", (long)this.nativeWindowHandle.ToInt64());
					request.DataTable.Add("ProcessID", (int)processId);

					this.CallUpdater(request, response);

					if ((response.DataTable != null) && (response.DataTable.ContainsKey("Result")))
					{
						object varObj = response.DataTable["Result"];
						if (varObj is Boolean)
						{
							return (bool)varObj;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Unlike RegisterInstance, every failure is swallowed, so this can be called during
		/// shutdown even when the updater is gone.
		/// </summary>
		public void UnregisterInstance(int processId)
		{
			lock (LockObject)
			{
				try
				{
					using (IPCRequest request = IPCRequest.New())
					using (IPCResponse response = new IPCResponse(0))
					{
						request.DataTable.Add(this.productGuid.ToString("N").ToLower(), (int)IPCRequestCode.Unregister);
						request.DataTable.Add("Handle", (long)this.nativeWindowHandle.ToInt64());
						request.DataTable.Add("ProcessID", (int)processId);

						this.CallUpdater(request, response);
					}
				}
				catch (Exception) { }
			}
		}

		/// <summary>
		/// Passes a byte array or Hashtable through unchanged and returns a copy of the reply as a
		/// Hashtable, a byte array or a plain value; a typed reply with no payload yields null.
		/// </summary>
		public object SendData(object data)
		{
			lock (LockObject)
			{
				// Check data...
				if (data is byte[])
				{
					var buffer = (byte[])data;
					using (var request = new IPCRequest(buffer, buffer.Length, MessageDataType.Bytes))
					using (var response = new IPCResponse(0))
					{
						this.CallUpdater(request, response);

						if (response.DataType == MessageDataType.Hashtable)
						{
							if (response.DataTable != null)
								return ((Hashtable)response.DataTable.Clone());
						}
						else if (response.DataType == MessageDataType.Bytes)
						{
							if (response.DataBuffer != null)
								return ((byte[])response.DataBuffer.Clone());
						}
						else
							return response.Value;
					}
				}
				else if (data is Hashtable)
				{
					using (var request = new IPCRequest((Hashtable)data))
					using (var response = new IPCResponse(0))
					{
						this.CallUpdater(request, response);

						if (response.DataType == MessageDataType.Hashtable)
						{
							if (response.DataTable != null)
								return ((Hashtable)response.DataTable.Clone());
						}
						else if (response.DataType == MessageDataType.Bytes)
						{
							if (response.DataBuffer != null)
								return ((byte[])response.DataBuffer.Clone());
						}
						else
							return response.Value;
					}
				}
				else
				{
					// Any other type, including null, is rejected before the pipe is touched.
					throw new ArgumentException("Only 'Hashtable' and 'byte[]' types are supported.", "input");
				}
			}

			return null;
		}

		/// <summary>
		/// Tries one 200 ms connect; on failure it may start the updater, then polls. The poll
		/// budget is 10000 ms in 200 ms steps, i.e. up to 50 attempts, each sleeping 200 ms and
		/// waiting up to 200 ms to connect.
		/// </summary>
		private NamedPipeClientStream OpenPipe()
		{
			try
			{
				NamedPipeClientStream pipeConnection;
				pipeConnection = new NamedPipeClientStream(".", this.pipeName, PipeDirection.InOut, PipeOptions.None);
				pipeConnection.Connect(200);
				// Message mode is needed so CallUpdater can read whole replies using
				// IsMessageComplete.
				pipeConnection.ReadMode = PipeTransmissionMode.Message;
				return pipeConnection;
			}
			catch (Exception)
			{
				// Start updater...
				if (!this.IsSilent || !this.allUsers)
				{
					if (!this.StartUpdaterApplication())
					{
						throw new ApplicationException("The updater application is not found.");
					}
				}

				int wait = 200;
				int time = 10000;
				while (time > 0)
				{
					// Cancellation ends the wait early but still results in the "Unable to open"
					// exception below.
					if (this.thread != null && this.thread.CancellationPending)
						break;

					System.Threading.Thread.Sleep(wait);
					try
					{
						NamedPipeClientStream pipeConnection;
						pipeConnection = new NamedPipeClientStream(".", this.pipeName, PipeDirection.InOut, PipeOptions.None);
						pipeConnection.Connect(200);
						pipeConnection.ReadMode = PipeTransmissionMode.Message;
						return pipeConnection;
					}
					catch (Exception)
					{
						// do nothing
					}
					time = time - wait;
				}

				throw new ApplicationException("Unable to open updater pipe.");
			}
		}

		/// <summary>
		/// Returns false only when the updater executable is missing; when launching is disabled or
		/// another caller holds the mutex it returns true without starting anything.
		/// </summary>
		private bool StartUpdaterApplication()
		{
			if (this.startUpdaterApp)
			{
				// Only the thread that creates this named mutex launches the updater, so
				// concurrent callers for the same appId start it once; the mutex is released when
				// the using block ends.
				using (new Mutex(false, "OBDELIX.ClickTwice.StartUpdater." + this.appId, out this.ownerNativeAutoUpdateMutex))
				{
					if (this.ownerNativeAutoUpdateMutex)
					{
						// If the updater is not started our updating Providers are not completed.
						// We need to start the updater.
						string updater = Path.Combine(this.updaterAppDir, this.updaterAppName);
						if (!File.Exists(updater))
						{
							return false;
						}

						var installDir = Path.GetDirectoryName(Utilities.GetLocalPathFromCodeBase(this.module.GetType().Assembly.CodeBase));
						// Produces "<updater>" /sid="<container id>" /installDir="<folder>", each
						// value quoted so paths with spaces survive.
						var commandLine = string.Format("\"{0}\" /sid=\"{1}\" /installDir=\"{2}\"", updater, this.appContainerId, installDir);

						// Validate the manifest file if it was signed
						if (Utilities.IsManifestSigned(installDir))
						{
							string manifest = Path.Combine(installDir, "adxloader.dll.manifest");
							if (!Signer.VerifyXml(manifest))
							{
								throw new CryptographicException("Verification failed: The signature of the 'adxloader.dll.manifest' file is not valid.");
							}

							// The updater always has a digital signature. 
							if (Signer.IsBinaryFileUnsigned(updater, false))
							{
								// Haven't a digital signature
								throw new CryptographicException("Verification failed: The updater assembly is not signed or has a signature that is not valid.");
							}

							// Verify the updater and check the publisher
							X509Certificate cert1 = Signer.GetCertificateFromBinaryFile(updater);
							if (cert1 == null)
							{
								throw new CryptographicException("Verification failed: Can't loaded the certificate from the updater assembly.");
							}

							if (!Signer.VerifyBinaryFile(updater))
							{
								throw new CryptographicException("Verification failed: The signature is not valid in the updater assembly.");
							}

							if (!Signer.IsXMLFileSignedWith(new X509Certificate2(cert1.GetRawCertData()), manifest))
							{
								throw new CryptographicException("Verification failed: The updater assembly is signed with different digital signature.");
							}
						}

						Utilities.CreateProcess(commandLine, false, true);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// The lock is re-entrant, so calls from methods already holding it on the same thread do
		/// not block.
		/// </summary>
		private void CallUpdater(IPCRequest request, IPCResponse response)
		{
			lock (LockObject)
			{
				// The pipe is opened on first use and then reused until Dispose or a failed
				// exchange. OpenPipe either returns a connection or throws.
				if (this.m_pipe == null)
				{
					this.m_pipe = this.OpenPipe();
				}
				if (this.m_pipe != null)
				{
					try
					{
						// The whole request goes in one write, which makes it a single message on
						// the message-mode pipe.
						byte[] buffer = request.GetRequestData();
						this.m_pipe.Write(buffer, 0, buffer.Length);

						// Read reply...
						buffer = new byte[this.m_pipe.InBufferSize];
						using (MemoryStream stream = new MemoryStream())
						{
							do
							{
								// Reads in chunks of the pipe's input buffer size and appends each
								// one to the stream until the current message ends, so replies
								// larger than the buffer are reassembled.
								int readed = this.m_pipe.Read(buffer, 0, (int)this.m_pipe.InBufferSize);
								if (readed > 0)
								{
									stream.Write(buffer, 0, readed);
								}
							}
							while (!this.m_pipe.IsMessageComplete);
							response.SetResponseData(stream.ToArray());
						}
					}
					catch (Exception)
					{
						try
						{
							this.m_pipe.Dispose();
						}
						catch (Exception)
						{
						}
						this.m_pipe = null;
						throw;
					}
				}
			}
		}
	}
}
