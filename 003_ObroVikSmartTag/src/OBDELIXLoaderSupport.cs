/*
 * Loads an add-in assembly into the current application domain, then registers or unregisters it;
 * the same object also serves as an application context whose product name comes from that
 * assembly. Each registration entry point attaches AssemblyResolveEventHandler and loads the
 * target into the shared assembly field. It then runs Utilities.Instance registration for the
 * 32-bit registry view, runs it again for the 64-bit view when CheckSystemWow64Support reports
 * true, and detaches the handler. RegistrationService_3 writes progress to an optional log stream
 * and returns a code. The ClickOnce variants also run module classes found in the assembly and
 * report failures through a dialog or an exception.
 */
using System;
using System.Text;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Reflection;
using System.Security.Policy;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using ObroVik.Projects.Common;

namespace ObroVik.SmartTag
{
	[ToolboxItem(false)]
	public class OBDELIXLoaderSupport : Component, ObroVik.Projects.Common.IApplicationContext
	{
		#region IApplicationContext Members
		
		/// <summary>
		/// Before any registration call has loaded an assembly, this reads this library's own
		/// attributes. The first AssemblyProductAttribute found ends the search, and an empty
		/// product text gives string.Empty.
		/// </summary>
		string ObroVik.Projects.Common.IApplicationContext.ProductName
		{
			get
			{
				string res = string.Empty;
				object[] custAttributes = null;

				if (assembly != null)
				{
					custAttributes = assembly.GetCustomAttributes(true);
				}
				else
				{
					custAttributes = this.GetType().Assembly.GetCustomAttributes(true);
				}
				
				if (custAttributes.Length > 0)
				{
					foreach (Attribute attrib in custAttributes)
					{
						if (attrib is System.Reflection.AssemblyProductAttribute)
						{
							string productName = (attrib as System.Reflection.AssemblyProductAttribute).Product;
							if (string.IsNullOrEmpty(productName))
							{
								break;
							}
							else
							{
								res = productName;
								break;
							}
						}
					}
				}
				
				return res;
			}
		}

		/// <summary>
		/// Of the context members below, only TypeName computes a value; the others return
		/// string.Empty, and ParentWindowHandle returns null.
		/// </summary>
		string ObroVik.Projects.Common.IApplicationContext.ModuleName
		{
			get
			{
				return string.Empty;
			}
		}

		string ObroVik.Projects.Common.IApplicationContext.TypeName
		{
			get
			{
				// GetType gives the runtime type, so a derived class reports its own full name.
				return this.GetType().FullName;
			}
		}

		string ObroVik.Projects.Common.IApplicationContext.ProductCode
		{
			get
			{
				return string.Empty;
			}
		}

		string ObroVik.Projects.Common.IApplicationContext.InstallationUrl
		{
			get
			{
				return string.Empty;
			}
		}

		string ObroVik.Projects.Common.IApplicationContext.Privileges
		{
			get
			{
				return string.Empty;
			}
		}

		string ObroVik.Projects.Common.IApplicationContext.Language
		{
			get
			{
				return string.Empty;
			}
		}

		IWin32Window ObroVik.Projects.Common.IApplicationContext.ParentWindowHandle
		{
			get
			{
				return null;
			}
		}
		#endregion

		/// <summary>
		/// Set by every registration entry point and left in place afterwards; ProductName and
		/// RunClickOnceModule read it, so RunClickOnceModule depends on a load having happened
		/// first.
		/// </summary>
		private Assembly assembly;
		/// <summary>
		/// Joined to whichever folder RegistrationService_3 chooses for the log.
		/// </summary>
		private string logFileName = "adxloader.log";
		private const int S_OK = 0;
		private const int ERROR_FILE_NOT_FOUND = 0x2;
		/// <summary>
		/// Opened only by RegistrationService_3 and closed in its finally block; while it is null,
		/// WriteToLog writes nothing.
		/// </summary>
		private FileStream logFile;
		private static OBDELIXLoaderSupport loaderSupportInst;

		public OBDELIXLoaderSupport()
		{
			// Each new instance overwrites the static reference, so it holds the most recently
			// constructed instance.
			loaderSupportInst = this;
		}

		private void WriteToLog(string text)
		{
			// Locking on the instance keeps whole lines from interleaving when several threads log
			// at once; any write error is swallowed so logging never breaks registration.
			lock(this)
			{
				try
				{
					if(logFile != null)
					{
						// Each part is right-aligned to width two with spaces, which the next line
						// turns into zeros; for example, 9:05:03 first becomes " 9: 5: 3" and then
						// "09:05:03".
						string time = string.Format("{0,2:d}:{1,2:d}:{2,2:d}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
						time = time.Replace(' ', '0');
						// The file handle value and the current thread id are each zero-padded to
						// at least four digits; for example, 28 becomes "0028".
						time = time + " " + logFile.SafeFileHandle.DangerousGetHandle().ToInt64().ToString("d4") + " " + AppDomain.GetCurrentThreadId().ToString("d4") + " ";
						byte[] array = System.Text.Encoding.UTF8.GetBytes(time + text + Environment.NewLine);
						logFile.Write(array, 0, array.Length);
					}
				}
				catch
				{ }
			}
		}

		public int RegistrationService(bool register, [MarshalAs(UnmanagedType.LPWStr)]string assemblyIdentity, bool generateLogFile)
		{
			// Defaults to administrator registration.
			return this.RegistrationService_2(register, assemblyIdentity, generateLogFile, true);
		}

		public int RegistrationService_2(bool register, [MarshalAs(UnmanagedType.LPWStr)]string assemblyIdentity, bool generateLogFile, bool adminRegistration)
		{
			// A null log path makes RegistrationService_3 look up the log folder from the loader
			// manifest.
			return this.RegistrationService_3(register, assemblyIdentity, generateLogFile, adminRegistration, null);
		}

		/// <summary>
		/// Returns 0 on success and 2 on any failure, and logs the failure instead of throwing. A
		/// log is written only if the file already exists, because Open never creates it. Without
		/// an explicit path, the folder comes from the loader manifest beside the base directory,
		/// or falls back to "ObroVik" under the user's documents folder.
		/// </summary>
		public int RegistrationService_3(bool register, [MarshalAs(UnmanagedType.LPWStr)]string assemblyIdentity, bool generateLogFile,
			bool adminRegistration, [MarshalAs(UnmanagedType.LPWStr)]string logFilePath)
		{

			AppDomain appDomain = null;
			// Starts as the failure code, so any exception before the end of the try block leaves
			// 2 as the result.
			int result = ERROR_FILE_NOT_FOUND;
			try
			{
				if(generateLogFile)
				{
					if (!string.IsNullOrEmpty(logFilePath))
					{
						// An explicit path that does not exist turns logging off rather than
						// falling back to the default location.
						if (File.Exists(logFilePath))
						{
							logFile = new FileStream(logFilePath, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
							// Seeking to the end makes each new line append to the existing log.
							logFile.Seek(0, SeekOrigin.End);
						}
					}
					else
					{
						string path = Utilities.GetLoaderLogPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adxloader.dll.manifest"));
						if (string.IsNullOrEmpty(path))
						{
							path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ObroVik\\" + logFileName);
						}
						else
						{
							// For a folder returned from the manifest, the log is that folder plus
							// adxloader.log.
							path = Path.Combine(path, logFileName);
						}
						if (File.Exists(path))
						{
							logFile = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
							logFile.Seek(0, SeekOrigin.End);
						}
					}
				}

				WriteToLog("Connecting to the application domain of the ObroVik loader.");
				appDomain = AppDomain.CurrentDomain;
				// The handler maps any requested "ObroVik*" assembly to this library, so that the
				// add-in's references to it resolve while the add-in loads. It is detached in
				// finally so it does not outlive the call.
				appDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);
				WriteToLog("Success.");
				WriteToLog("Loading the '" + assemblyIdentity + "' assembly.");
				// Loaded by assembly identity into the current domain and kept in the field, so
				// ProductName reports this assembly from then on.
				assembly = appDomain.Load(assemblyIdentity);
				WriteToLog("Success.");
				
				bool wow64Reg = false;
				bool onlyOneReg = true;
				// The loop always runs once for the 32-bit view and at most once more for the
				// 64-bit view.
				OBDELIXTargetRegistryHive regView = OBDELIXTargetRegistryHive.trh32Bits;
				do
				{
					if(register)
					{
						// The log messages are written only on the first pass, so the 64-bit pass
						// adds no duplicate lines.
						if (!wow64Reg)
						{
							if (adminRegistration)
							{
								WriteToLog("Registering the '" + assemblyIdentity + "' assembly (administrator).");
							}
							else
							{
								WriteToLog("Registering the '" + assemblyIdentity + "' assembly (user).");
							}
						}
						Utilities.Instance.RegisterAssembly(assembly, true, adminRegistration, regView, true);
						if (!wow64Reg)
						{
							WriteToLog("The ' " + assemblyIdentity + "' assembly has been registered successfully.");
						}
					}
					else
					{
						if (!wow64Reg)
						{
							if (adminRegistration)
							{
								WriteToLog("Unregistering the '" + assemblyIdentity + "' assembly (administrator).");
							}
							else
							{
								WriteToLog("Unregistering the '" + assemblyIdentity + "' assembly (user).");
							}
						}
						Utilities.Instance.UnregisterAssembly(assembly, adminRegistration, regView, true, true);
						if (!wow64Reg)
						{
							WriteToLog("The ' " + assemblyIdentity + "' assembly has been unregistered successfully.");
						}
					}

					if (!wow64Reg)
					{
						// A true result switches the next pass to the 64-bit view; a false result
						// ends the loop after one pass.
						if (Utilities.CheckSystemWow64Support(ref onlyOneReg))
						{
							wow64Reg = true;
							regView = OBDELIXTargetRegistryHive.trh64Bits;
						}
					}
					else
					{
						// Clearing the flag after the 64-bit pass ends the loop.
						wow64Reg = false;
					}
				} while(wow64Reg);

				// Reached only if the load and every registration pass succeed.
				result = S_OK;
			}
			catch(Exception exc)
			{
				// The exception is logged, not rethrown, so the caller learns of the failure only
				// through the returned code.
				WriteToLog("Error: " + exc.Message);
				if(exc.InnerException != null)
				{
					WriteToLog("       Inner Exception: " + exc.InnerException.Message);
				}
			}
			finally
			{
				if (register)
				{
					// Written on success and failure alike, together with the final code.
					WriteToLog("The managed registration process is complete with HRESULT = " + result.ToString() + ".");
				}
				else
				{
					WriteToLog("The managed unregistration process is complete with HRESULT = " + result.ToString() + ".");
				}
				
				if (appDomain != null)
				{
					// A new delegate for the same static method compares equal to the attached
					// one, so this removal detaches the handler added above.
					appDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
				}
				
				if (logFile != null)
				{
					logFile.Close();
				}
			}
			return result;
		}
		
		public bool ClickOnceRegistrationService(bool register, string assemblyIdentity, bool showExceptions, EventHandler closeProgress)
		{
			// Flags of zero mean RunClickOnceModule skips its work.
			return this.ClickOnceRegistrationService_2(register, assemblyIdentity, showExceptions, closeProgress, 0);
		}

		/// <summary>
		/// Registration here always passes false for administrator registration. When
		/// showExceptions is true, a failure calls closeProgress, shows a dialog and returns false;
		/// otherwise the failure is rethrown wrapped in an ApplicationException.
		/// </summary>
		public bool ClickOnceRegistrationService_2(bool register, string assemblyIdentity, bool showExceptions, EventHandler closeProgress, int flags)
		{
			AppDomain appDomain = null;
			try
			{
				appDomain = AppDomain.CurrentDomain;
				appDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);
				assembly = appDomain.Load(assemblyIdentity);
				bool wow64Reg = false;
				bool onlyOneReg = true;
				OBDELIXTargetRegistryHive regView = OBDELIXTargetRegistryHive.trh32Bits;
				do
				{
					if (register)
					{
						Utilities.Instance.RegisterAssembly(assembly,
							true, false, regView, true);
					}
					else
					{
						if (!wow64Reg)
						{
							// When unregistering, the modules run once, before the first registry
							// pass.
							RunClickOnceModule(flags);
						}
						Utilities.Instance.UnregisterAssembly(assembly,
							false, regView, true, true);
					}
					if (!wow64Reg)
					{
						if (Utilities.CheckSystemWow64Support(ref onlyOneReg))
						{
							wow64Reg = true;
							regView = OBDELIXTargetRegistryHive.trh64Bits;
						}
					}
					else
					{
						wow64Reg = false;
					}
				} while (wow64Reg);
				if (register)
				{
					// When registering, the modules run only after every registry pass has
					// succeeded.
					RunClickOnceModule(flags);
				}
			} 
			catch(Exception exc)
			{
				if(closeProgress != null)
				{
					// Called before the dialog or the rethrow, so a progress display is closed in
					// both cases.
					closeProgress(this, EventArgs.Empty);
				}
				if(showExceptions)
				{
					DoError(this, exc);
				}
				else
				{
					throw new ApplicationException(exc.Message, exc); 
				}
				return false;
			}
			finally
			{
				if (appDomain != null)
				{
					appDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
				}
			}
			return true;
		}

		/// <summary>
		/// A flags value of zero or less skips the step. Otherwise every class whose base type name
		/// contains "OBDELIXClickOnceModule" is created with its parameterless constructor, and the
		/// non-public instance method DoClickOnceAction is called on it with the flags. The
		/// instance is disposed even if the call throws.
		/// </summary>
		private void RunClickOnceModule(int flags)
		{
			if (flags > 0)
			{
				Type type1;
                MethodInfo method;
				object objModule = null;
				object[] paramArray1 = new object[1] { flags };

				Type[] types = assembly.GetTypes();
				for (int i = 0; i < types.Length; i++)
				{
					type1 = types[i];
					// Only the direct base type's name is tested, so a class derived two levels
					// below the module base is not matched.
					if(type1.IsClass && (type1.BaseType != null) && 
						(Utilities.IndexOfOBDELIXString(type1.BaseType.Name, "OBDELIXClickOnceModule") >= 0))
					{
						// The method is looked up on the base type, ignoring case, and then
						// invoked on an instance of the derived class.
						method = types[i].BaseType.GetMethod("DoClickOnceAction",
							BindingFlags.IgnoreCase |
							BindingFlags.Instance |
							BindingFlags.NonPublic |
							BindingFlags.InvokeMethod);
						if (method != null)
						{
							try
							{
								// A type without a public parameterless constructor makes
								// CreateInstance throw; the exception reaches the caller's catch.
								objModule = Activator.CreateInstance(types[i]);
								if (objModule != null)
								{
									method.Invoke(objModule, paramArray1);
								}
							}
							finally
							{
								if (objModule is IDisposable)
								{
									((IDisposable)objModule).Dispose();
								}
							}
						}
					}
				}
			}
		}

		public bool ClickOnceRegisterForComInterop(bool register, string dllType, string dllPath, 
			bool showExceptions, EventHandler closeProgress)
		{
			AppDomain appDomain = null;
			try
			{
				// Dll type "assembly" loads the file from dllPath with LoadFrom, instead of by
				// identity, and then runs the same two-view registration loop.
				if (Utilities.CompareOBDELIXStrings(dllType, "assembly"))
				{
					appDomain = AppDomain.CurrentDomain;
					appDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);
					assembly = System.Reflection.Assembly.LoadFrom(dllPath);
					bool wow64Reg = false;
					bool onlyOneReg = true;
					OBDELIXTargetRegistryHive regView = OBDELIXTargetRegistryHive.trh32Bits;
					do
					{
						if (register)
						{
							Utilities.Instance.RegisterAssembly(assembly,
								true, false, regView, true);
						}
						else
						{
							Utilities.Instance.UnregisterAssembly(assembly,
								false, regView, true, true);
						}
						if (!wow64Reg)
						{
							if (Utilities.CheckSystemWow64Support(ref onlyOneReg))
							{
								wow64Reg = true;
								regView = OBDELIXTargetRegistryHive.trh64Bits;
							}
						}
						else
						{
							wow64Reg = false;
						}
					} while (wow64Reg);
				}
				else
				{
					Utilities.CompareOBDELIXStrings(dllType, "dll");
				}
			} 
			catch(Exception exc)
			{
				if(closeProgress != null)
				{
					closeProgress(this, EventArgs.Empty);
				}
				if(showExceptions)
				{
					DoError(this, exc);
				}
				else
				{
					throw new ApplicationException(exc.Message, exc); 
				}
				return false;
			}
			finally
			{
				if (appDomain != null)
				{
					appDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
				}
			}
			return true;
		}

		private void DoError(object sender, Exception e)
		{
			// Shows the exception in a dialog with an OK button and an error icon.
			OBDELIXExceptionManager.ShowDialog(this, sender, e, 
				MessageBoxButtons.OK, MessageBoxIcon.Hand, OBDELIXExceptionManager.UserErrorDefaultButton.Default);
		}

		/// <summary>
		/// Any requested name starting with "ObroVik", in any letter case and with any version,
		/// resolves to this library. For example, a request for "ObroVik.Projects.Common,
		/// Version=..." also returns this library, and every other name gets null.
		/// </summary>
		public static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
		{
			if(!string.IsNullOrEmpty(args.Name) && args.Name.StartsWith("ObroVik", StringComparison.OrdinalIgnoreCase))
			{
				return typeof(OBDELIXLoaderSupport).Assembly;
			}
			return null;
		} 
	}
}
