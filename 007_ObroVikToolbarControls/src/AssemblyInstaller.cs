/*
 * Registers and unregisters a .NET assembly file for COM from installer code. RegisterComponent
 * loads the file and registers its types through RegistrationServices. Then, as its flags ask, it
 * points each class's InprocServer32 at mscoree.dll through SetFullPathForMscoree, records the
 * assembly under an InstalledProducts key in HKEY_LOCAL_MACHINE, exports and registers a type
 * library, and hands the file to GACInstall. UnRegisterAssembly undoes the COM registration and
 * removes that pair of keys. Registration errors go to OBDELIXExceptionManager.DoError, while
 * unregistration errors are dropped.
 */
using System;
using System.Configuration.Install;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Security.Permissions;
using System.IO;
using Microsoft.Win32;
using ObroVik.Projects.Common;
using PelteLor;
using Globals = ObroVik.Projects.Common.Utilities;

namespace ObroVik.ToolbarControls
{
	/// <summary>
	/// Summary description for AssemblyInstaller.
	/// </summary>
	public class AssemblyInstaller
	{
		#region Centralized methods

		/// <summary>
		/// A null path does nothing. LoadFrom runs before the try, so a file that fails to load
		/// throws to the caller instead of reaching DoError. The mscoree, registry-record and type
		/// library flags only act when pCOM is set.
		/// </summary>
		private static void RegisterComponent(string AssemblyFullName,
			bool pGAC, bool pCOM, bool pMSCoree, bool pTypeLib, bool pCodeBase, bool pOBDELIX, bool pOBDELIXInstallDir)
		{
			if (AssemblyFullName!=null)
			{
				Assembly A=null;
				RegistrationServices regService = new RegistrationServices();

				A = Assembly.LoadFrom(AssemblyFullName);
				try
				{
					bool bIsRegisteredInCom = false;
					if (pCOM == true)
					{
						if (pCodeBase==true)
							bIsRegisteredInCom = regService.RegisterAssembly(A, AssemblyRegistrationFlags.SetCodeBase);
						else
							bIsRegisteredInCom = regService.RegisterAssembly(A, AssemblyRegistrationFlags.None);

						// A false result means no registrable types. The exception thrown below is
						// caught by the outer catch and reported through DoError.
						if (bIsRegisteredInCom == true)
						{
							if (pMSCoree == true)
							{
								SetFullPathForMscoree(A, regService, String.Empty);
							}
							
							if (pOBDELIX == true)
							{
								// The assembly full name is used twice, so the path is
								// InstalledProducts\Name\Name. UnRegisterAssembly removes the
								// inner key first and the outer key once it is empty.
								RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\ObroVik\\InstalledProducts\\" + A.FullName + "\\" + A.FullName);
								if (key != null)
								{
									if (pOBDELIXInstallDir == true)
									{
										string strDir = System.IO.Path.GetDirectoryName(AssemblyFullName);
										key.SetValue("InstallDir", strDir);
									}
									key.Close();
								}
							}
						}
						else
							throw new System.ApplicationException("The assembly " + A.FullName + " contains no eligible types.");

						if (pTypeLib == true)
						{
							TypelibExporter te = new TypelibExporter();
							ITypeLib itl = te.ExportAssembly(A);

							if (itl != null)
							{
								Win32.RegisterTypeLib(itl, te.TLBName, Path.GetDirectoryName(te.TLBName));
							}

						}
					}
					// here comes the GAC install
					if (pGAC == true && GACInstall.IsInstalled(A.FullName) == false)
					{
						// The GAC step runs even without COM registration, and only when the
						// assembly is not already installed. Its own catch reports failures under
						// a separate location text.
						try
						{
							GACInstall.AddAssemblyToCache(AssemblyFullName, AssemblyFullName);
						}
						catch(Exception eInnerTry2)
						{
							OBDELIXExceptionManager.DoError(eInnerTry2, null, "AssemblyInstaller.InstallComponent");
						}
					}
				}
				catch(Exception eTry)
				{
					OBDELIXExceptionManager.DoError(eTry, null, "AssemblyInstaller.RegisterComponent");
				}
			}
		}

		/// <summary>
		/// Does nothing for a null path or a missing file. Each step is independent: a failed COM
		/// unregistration is ignored and the registry cleanup still runs.
		/// </summary>
		private static void UnRegisterAssembly(string AssemblyFullName)
		{
			if (AssemblyFullName!=null)
			{
				if (!System.IO.File.Exists(AssemblyFullName))
					return;
			
				RegistryKey key = null;
				bool bemptykey = false;

				Assembly A=null;
				A = Assembly.LoadFrom(AssemblyFullName);
				try
				{
					RegistrationServices regService = new RegistrationServices();
					try
					{
						regService.UnregisterAssembly(A);
					}
					catch
					{}
					try
					{
						key=Registry.LocalMachine.OpenSubKey("Software\\ObroVik\\InstalledProducts\\" + A.FullName, true);
						if (key!= null)
							key.DeleteSubKey(A.FullName);
					}
					finally
					{
						if (key!= null)
							key.Close();
					}
					// Clearing key after each finally stops the next finally from closing an
					// already closed key if the following open throws.
					key = null;
					try
					{
						key=Registry.LocalMachine.OpenSubKey("Software\\ObroVik\\InstalledProducts\\" + A.FullName);
						// The outer key is only removed when no other subkeys are left under it.
						if (key!=null && key.GetSubKeyNames().Length==0)
							bemptykey=true;
					}
					finally
					{
						if (key!= null)
							key.Close();
					}
					key = null;
					if (bemptykey)
					{
						try
						{
							key=Registry.LocalMachine.OpenSubKey("Software\\ObroVik\\InstalledProducts", true);
							if (key!=null)
								key.DeleteSubKey(A.FullName, false);
						}
						finally
						{
							if (key!= null)
								key.Close();
						}
					}
				}
				catch
				{
				}
			}
		}
		#endregion

		#region COM utilities
		/// <summary>
		/// Sets full path for mscorree.dll
		/// </summary>
		/// <param name="assembly">the System.Reflection.Assembly instance</param>
		/// <param name="mscoreePath">path of mscorree.dll</param>
		/// <param name="regService">the System.Runtime.InteropServices.RegistrationServices instance</param>
		internal static void SetFullPathForMscoree(Assembly assembly, RegistrationServices regService, string mscoreePath)
		{
			//get all COM-visible and registered types from the assembly
			Guid IDClass = Guid.Empty;
			string ProgID;
			RegistryKey key = null;
			// Each registrable type is handled on its own, and a failure for one type is caught so
			// the loop goes on to the next.
			foreach(Type T in regService.GetRegistrableTypesInAssembly(assembly))
			{
				try
				{
					IDClass = T.GUID;
					ProgID = regService.GetProgIdForType(T);
					// Types without a GUID or ProgID are skipped, since both are needed to find
					// and check the CLSID entry.
					if((IDClass != Guid.Empty) && (ProgID!=String.Empty))
					{
						key = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + IDClass.ToString() + @"}\ProgID", false);
						if (key != null)
						{
							string progID = (string)key.GetValue(String.Empty, string.Empty);
							key.Close();
							// InprocServer32 is rewritten only when the ProgID stored under the
							// CLSID matches the type's ProgID according to the comparison helper.
							if (Globals.CompareOBDELIXStrings(progID, ProgID))
							{
								//we've found the key which corresponds to the type in the registry
								key = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + IDClass.ToString() + @"}\InprocServer32", true);
								if (key != null)
								{
                                    // An empty mscoreePath uses mscoree.dll from the system
                                    // folder; otherwise the file name is combined with the given
                                    // folder.
                                    if (mscoreePath == string.Empty)
										key.SetValue(string.Empty, Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System), "mscoree.dll"));
									else
										key.SetValue(string.Empty, Path.Combine(mscoreePath, "mscoree.dll"));
									key.Close();
								}
							}
                        }
					};
				}
				catch
				{
					if (key != null)
						key.Close();
				}
			}
		}
		#endregion
	}
}
