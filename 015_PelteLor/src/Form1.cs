/*
 * Main is a command-line install and uninstall step that never creates the form: args[0] picks
 * "Install" or "Uninstall", args[1] is the product folder and args[2] to args[7] are per-version
 * flags. Install writes product values under HKLM, calls InstallWorkflow.AfterInstall, registers
 * the Bin folder under AssemblyFoldersEx for each .NET version key, then prunes leftover Pelnonia
 * keys under HKLM and HKCU. Uninstall calls InstallWorkflow.BeforeUninstall, removes those
 * AssemblyFoldersEx entries, deletes product values, removes each parent key only once it has no
 * subkeys left, and finally deletes the Demo Projects folder. Install errors and missing arguments
 * end in a message box and exit code 1, while uninstall failures are swallowed and it returns 0.
 * TurnOffDEP and TurnOnDEP add and remove an AppCompatFlags Layers entry for guid_util.exe in a
 * given Bin folder.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using ObroVik.Projects.Common;
using System.Globalization;
using System.Security;
using System.IO;


namespace PelteLor
{
	/// <summary>
	/// This is the primary form for the EmptyProject WinForms application.
	/// Note that you may remove the form MainClass, since all processing of the 
	/// application occurs in Main(), or you may leave MainClass instantiated 
	/// and disable visibility above.
	/// </summary>
	public class MainClass : System.Windows.Forms.Form
	{
		/// <summary>
		/// Never assigned by InitializeComponent, so it stays null, and Dispose checks for that.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Only sets the form's size, name and caption, because InitializeComponent adds no
		/// controls.
		/// </summary>
		public MainClass()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only for an explicit Dispose call; on the finalizer
			// path (disposing false) only the base class cleans up.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Form Designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			//
			// MainClass
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Name = "MainClass";
			this.Text = "Form1";

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static int Main(string[] args) 
		{
			
			// Any exception not caught further in, including an IndexOutOfRangeException from too
			// few arguments, reaches the handler at the end and makes Main return 1.
			try 
			{
				string binPath = string.Empty;
				string frameworkPath = string.Empty;

				// With no arguments this throws, which leads to exit code 1; a verb matching
				// neither case skips the switch and returns 0.
				string s = args[0];
				switch(s)
				{
					case "Install":
						// Quotes are stripped so the path can be combined; for example an argument
						// "C:\App\" in quotes gives frameworkPath C:\App\ and binPath C:\App\Bin.
						frameworkPath = args[1].Replace("\"", string.Empty);
						binPath = Path.Combine(args[1].Replace("\"", string.Empty), "Bin");

						// At least eight arguments are needed; with fewer, an exception is thrown
						// here, before any registry write.
						args[2] = args[2].Replace("\"", string.Empty);
						args[3] = args[3].Replace("\"", string.Empty);
						args[4] = args[4].Replace("\"", string.Empty);
						args[5] = args[5].Replace("\"", string.Empty);
						args[6] = args[6].Replace("\"", string.Empty);
						args[7] = args[7].Replace("\"", string.Empty);

                        // CreateKey opens the product key or creates it; values are written only
                        // if a key object was actually obtained.
                        using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.CreateKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 9 for Microsoft Office and .NET\"))
						{
							if (reg_key.CurrentKey != null)
							{
								// Each flag equal to "1" in args[2] to args[7] sets VS2010, VS11,
								// VS12, VS14, VS15 or VS16 to 1 in that order; any other value
								// leaves an existing value in place rather than clearing it.
								if (Utilities.CompareOBDELIXStrings(args[2], "1"))
								{
									reg_key.CurrentKey.SetValue("VS2010", 1);
								}

								if (Utilities.CompareOBDELIXStrings(args[3], "1"))
								{
									reg_key.CurrentKey.SetValue("VS11", 1);
								}

								if (Utilities.CompareOBDELIXStrings(args[4], "1"))
								{
									reg_key.CurrentKey.SetValue("VS12", 1);
								}

								if (Utilities.CompareOBDELIXStrings(args[5], "1"))
								{
									reg_key.CurrentKey.SetValue("VS14", 1);
								}

								if (Utilities.CompareOBDELIXStrings(args[6], "1"))
								{
									reg_key.CurrentKey.SetValue("VS15", 1);
								}

                                if (Utilities.CompareOBDELIXStrings(args[7], "1"))
                                {
                                    reg_key.CurrentKey.SetValue("VS16", 1);
                                }

                                reg_key.CurrentKey.SetValue("Version", typeof(MainClass).Assembly.GetName().Version.ToString(3) + " .NET");
								reg_key.CurrentKey.SetValue("Edition", "Trial");
							}
						}

						// The three framework options are always passed to AfterInstall as false
						// from this path.
						bool visioFramework = false;
                        bool proplusFramework = false;
                        bool offApp15Framework = false;

                        // AfterInstall receives the flag strings with quotes removed, not parsed
                        // booleans.
                        InstallWorkflow.AfterInstall(frameworkPath, args[2], args[3], args[4], args[5], args[6], args[7], visioFramework, proplusFramework, offApp15Framework);
                        
                        RegisterAssemblyLocation(binPath);

                        // Each cleanup block below starts with the flag true and clears it if the
                        // opened key still has subkeys, so a parent is deleted only when it is
                        // empty or could not be opened.
                        bool deleteFlag = true;
                        using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Pelnonia\InstalledProducts\ObroVik", true))
                        {
                            if (reg_key.CurrentKey != null)
                            {
                                try
                                {
                                    // DeleteSubKey throws if ".NET" has its own subkeys; the empty
                                    // catch lets cleanup carry on in that case.
                                    reg_key.CurrentKey.DeleteSubKey(".NET", false);
                                }
                                catch { }

                                if (reg_key.CurrentKey.SubKeyCount > 0)
                                {
                                    deleteFlag = false;
                                }
                            }
                        }
                        if (deleteFlag)
                        {
                            using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Pelnonia\InstalledProducts", true))
                            {
                                if (reg_key.CurrentKey != null)
                                {
                                    // Reached when "ObroVik" had no subkeys left, or when
                                    // it could not be opened at all. The false argument makes a
                                    // missing key harmless.
                                    reg_key.CurrentKey.DeleteSubKey("ObroVik", false);
                                }
                            }
                        }

                        // The second pass removes the old product keys from InstalledProducts and
                        // then, if it is empty, the whole Pelnonia tree.
                        deleteFlag = true;
                        using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Pelnonia\InstalledProducts", true))
                        {
                            if (reg_key.CurrentKey != null)
                            {
                                // Matching names are gathered first and deleted in a separate
                                // loop, where each failed deletion is swallowed so one failure
                                // does not stop the rest.
                                ArrayList keysToDelete = new ArrayList();
                                string [] subKeys = reg_key.CurrentKey.GetSubKeyNames();
                                for (int i = 0; i < subKeys.Length; i++)
                                {
                                    // IndexOfOBDELIXString >= 0 is a substring match, so every product
                                    // key whose name contains one of these names is removed.
                                    if ((Globals.IndexOfOBDELIXString(subKeys[i], @"ObroVik.MSO") >= 0) ||
                                        (Globals.IndexOfOBDELIXString(subKeys[i], @"ObroVik.RTD") >= 0) ||
                                        (Globals.IndexOfOBDELIXString(subKeys[i], @"ObroVik.SmartTag") >= 0))
                                    {
                                        keysToDelete.Add(subKeys[i]);
                                    }
                                }

                                for (int i = 0; i < keysToDelete.Count; i++)
                                {
                                    try
                                    {
                                        reg_key.CurrentKey.DeleteSubKeyTree((string)keysToDelete[i]);
                                    }
                                    catch { }
                                }

                                // Any key left over, matching or not, keeps Pelnonia in place.
                                if (reg_key.CurrentKey.SubKeyCount > 0)
                                {
                                    deleteFlag = false;
                                }
                            }
                        }
                        if (deleteFlag)
                        {
                            // DeleteSubKeyTree removes everything under Pelnonia, not just
                            // InstalledProducts, once InstalledProducts is empty.
                            using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE", true))
                            {
                                if (reg_key.CurrentKey != null)
                                {
                                    try
                                    {
                                        reg_key.CurrentKey.DeleteSubKeyTree("Pelnonia");
                                    }
                                    catch { }
                                }
                            }
                        }

                        // Same pattern for the current user: OBDELIX2NET goes, then Pelnonia if
                        // empty. No try surrounds these deletions, so an exception here reaches
                        // the outer handler and gives exit code 1.
                        deleteFlag = true;
                        using (OBDELIXRegistry reg_key = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\Pelnonia", true))
                        {
                            if (reg_key.CurrentKey != null)
                            {
                                reg_key.CurrentKey.DeleteSubKey("OBDELIX2NET", false);
                                if (reg_key.CurrentKey.SubKeyCount > 0)
                                {
                                    deleteFlag = false;
                                }
                            }
                        }
                        if (deleteFlag)
                        {
                            using (OBDELIXRegistry reg_key = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE", true))
                            {
                                if (reg_key.CurrentKey != null)
                                {
                                    // DeleteSubKey, not DeleteSubKeyTree, so Pelnonia is removed
                                    // only if it has no subkeys.
                                    reg_key.CurrentKey.DeleteSubKey("Pelnonia", false);
                                }
                            }
                        }

						break;

					case "Uninstall":
						// The whole uninstall is wrapped in an empty catch, so even too few
						// arguments end with exit code 0 and no message.
						try
						{
							frameworkPath = args[1].Replace("\"", string.Empty);
							binPath = Path.Combine(args[1].Replace("\"", string.Empty), "Bin");

							args[2] = args[2].Replace("\"", string.Empty);
							args[3] = args[3].Replace("\"", string.Empty);
							args[4] = args[4].Replace("\"", string.Empty);
							args[5] = args[5].Replace("\"", string.Empty);
							args[6] = args[6].Replace("\"", string.Empty);
						    args[7] = args[7].Replace("\"", string.Empty);

							// Unlike Install, the uninstall flags also have every '#' removed
							// before they reach BeforeUninstall.
							args[2] = args[2].Replace("#", string.Empty);
							args[3] = args[3].Replace("#", string.Empty);
							args[4] = args[4].Replace("#", string.Empty);
							args[5] = args[5].Replace("#", string.Empty);
							args[6] = args[6].Replace("#", string.Empty);
						    args[7] = args[7].Replace("#", string.Empty);

							// BeforeUninstall runs while the product's registry values still
							// exist, because they are deleted only afterwards.
							InstallWorkflow.BeforeUninstall(frameworkPath , args[2], args[3], args[4], args[5], args[6], args[7]);

							// Removes the AssemblyFoldersEx entries that RegisterAssemblyLocation
							// wrote during install.
							UnregisterAssemblyLocation();

							try
							{
								bool clearFlag = true;
								// Opened read-only just to count subkeys; if Plugins is empty or
								// missing, the flag stays true and the delete below does nothing
								// for a missing key.
								using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 9 for Microsoft Office and .NET\Plugins", false))
								{
									if (reg_key.CurrentKey != null)
									{
										if (reg_key.CurrentKey.SubKeyCount > 0)
										{
											clearFlag = false;
										}
									}
								}
								if (clearFlag)
								{
									using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 9 for Microsoft Office and .NET\", true))
									{
										if (reg_key.CurrentKey != null)
										{
											reg_key.CurrentKey.DeleteSubKey("Plugins", false);
										}
									}
								}

								clearFlag = true;
								using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 9 for Microsoft Office and .NET\", true))
								{
									if (reg_key.CurrentKey != null)
									{
										// Deletes every value Install can write; the false
										// argument means a value that was never written raises no
										// error.
										reg_key.CurrentKey.DeleteValue("VS2010", false);
										reg_key.CurrentKey.DeleteValue("VS11", false);
										reg_key.CurrentKey.DeleteValue("VS12", false);
										reg_key.CurrentKey.DeleteValue("VS14", false);
										reg_key.CurrentKey.DeleteValue("VS15", false);
									    reg_key.CurrentKey.DeleteValue("VS16", false);
										reg_key.CurrentKey.DeleteValue("Version", false);
										reg_key.CurrentKey.DeleteValue("Edition", false);
										// Subkeys such as a non-empty Plugins keep the product key
										// from being deleted.
										if (reg_key.CurrentKey.SubKeyCount > 0)
										{
											clearFlag = false;
										}
									}
								}
								if (clearFlag)
								{
									using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\ObroVik\InstalledProducts\", true))
									{
										if (reg_key.CurrentKey != null)
										{
											try
											{
												reg_key.CurrentKey.DeleteSubKey("ObroVik 9 for Microsoft Office and .NET", false);
											}
											catch {}
										}
									}
								}

								clearFlag = true;
								// ObroVik is removed from HKLM only once no product remains
								// under InstalledProducts.
								using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\ObroVik\InstalledProducts\", false))
								{
									if (reg_key.CurrentKey != null)
									{
										if (reg_key.CurrentKey.SubKeyCount > 0)
										{
											clearFlag = false;
										}
									}
								}
								// Also reached when InstalledProducts could not be opened;
								// DeleteSubKeyTree then removes HKLM\SOFTWARE\ObroVik with all
								// remaining subkeys.
								if (clearFlag)
								{
									using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE", true))
									{
										if (reg_key.CurrentKey != null)
										{
											try
											{
												reg_key.CurrentKey.DeleteSubKeyTree("ObroVik");
											}
											catch {}
										}
									}
								}

								clearFlag = true;
								// Per-user settings for this product are removed, then User
								// Settings itself if nothing else remains under it.
								using (OBDELIXRegistry reg_key = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik\User Settings\", true))
								{
									if (reg_key.CurrentKey != null)
									{
										try
										{
											reg_key.CurrentKey.DeleteSubKey("ObroVik 9 for Microsoft Office and .NET", false);
										}
										catch{}
										if (reg_key.CurrentKey.SubKeyCount > 0)
										{
											clearFlag = false;
										}
									}
								}
								if (clearFlag)
								{
									using (OBDELIXRegistry reg_key = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik", true))
									{
										if (reg_key.CurrentKey != null)
										{
											try
											{
												reg_key.CurrentKey.DeleteSubKey("User Settings", false);
											}
											catch{}
										}
									}
								}

								clearFlag = true;
								// These two flags only record whether the sibling product keys
								// under HKLM exist; their contents are not read.
								bool dotNETInstalled = false;
								bool vbNETInstalled = false;
								using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 9 for Microsoft Office and VB.NET\", false))
								{
									vbNETInstalled = (reg_key.CurrentKey != null);
								}
								// RunTimeData under the user's ObroVik key is removed only
								// when neither the VB.NET nor the C# product key exists.
								using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 9 for Microsoft Office and C#\", false))
								{
									dotNETInstalled = (reg_key.CurrentKey != null);
								}
								if (!dotNETInstalled && !vbNETInstalled)
								{
									using (OBDELIXRegistry reg_key = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik", true))
									{
										if (reg_key.CurrentKey != null)
										{
											try
											{
												reg_key.CurrentKey.DeleteSubKeyTree("RunTimeData");
											}
											catch{}
											// Other subkeys under the user's ObroVik key, such as
											// User Settings, keep the ObroVik key itself from
											// being deleted.
											if (reg_key.CurrentKey.SubKeyCount > 0)
											{
												clearFlag = false;
											}
										}
									}
									if (clearFlag)
									{
										using (OBDELIXRegistry reg_key = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE", true))
										{
											if (reg_key.CurrentKey != null)
											{
												reg_key.CurrentKey.DeleteSubKey("ObroVik", false);
											}
										}
									}
								}
							}
							catch {}

							// Runs after the inner try, so registry cleanup failures do not skip
							// deleting the folder; its own failure is caught by the outer
							// uninstall handler.
							InstallWorkflow.DeleteDirectory(Path.Combine(frameworkPath, "Demo Projects"), true);
						}
						catch {}
						break;
				}
				// Reached for Install, Uninstall and unknown verbs alike.
				return 0;
			}
			catch (Exception ex)
			{
				// The exception's Source is used as the dialog caption and its Message as the
				// text.
				System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return 1;
			}
		}

		/// <summary>
		/// Writes the default value of an "ObroVik for Microsoft Office and .NET" subkey
		/// under AssemblyFoldersEx. It does this for every framework key whose name starts with "v"
		/// (case-insensitive), such as "v2.0.50727" or "v4.0.30319".
		/// </summary>
		private static void RegisterAssemblyLocation(string assembliesDir)
		{
			// The .NETFramework key is read-only here; only AssemblyFoldersEx is opened writable.
			// A version key without AssemblyFoldersEx is skipped, not given one.
			using (RegistryKey frameworkKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework", false))
			{
				if (frameworkKey != null)
				{
					string[] kns = frameworkKey.GetSubKeyNames();
					for (int i = 0; i < kns.Length; i++)
					{
						if (kns[i].StartsWith("v", true, CultureInfo.InvariantCulture))
						{
							using (RegistryKey subKey = frameworkKey.OpenSubKey(kns[i], false))
							{
								if (subKey != null)
								{
									using (RegistryKey afExKey = subKey.OpenSubKey("AssemblyFoldersEx", true))
									{
										if (afExKey != null)
										{
											using (RegistryKey obdelixKey = afExKey.CreateSubKey(string.Concat("ObroVik for Microsoft Office and .NET")))
											{
												if (obdelixKey != null)
												{
													// An empty name writes the key's default value, so a
													// version key gets the folder path such as
													// C:\App\Bin as its default.
													obdelixKey.SetValue(string.Empty, assembliesDir);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Mirrors RegisterAssemblyLocation over the same version keys, deleting the product
		/// subkey; the false argument makes a missing subkey harmless.
		/// </summary>
		private static void UnregisterAssemblyLocation()
		{
			using (RegistryKey frameworkKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework", false))
			{
				if (frameworkKey != null)
				{
					string[] kns = frameworkKey.GetSubKeyNames();
					for (int i = 0; i < kns.Length; i++)
					{
						if (kns[i].StartsWith("v", true, CultureInfo.InvariantCulture))
						{
							using (RegistryKey subKey = frameworkKey.OpenSubKey(kns[i], false))
							{
								if (subKey != null)
								{
									using (RegistryKey afExKey = subKey.OpenSubKey("AssemblyFoldersEx", true))
									{
										if (afExKey != null)
										{
											afExKey.DeleteSubKey(string.Concat("ObroVik for Microsoft Office and .NET"), false);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Stores a Layers value named by the full path of guid_util.exe in binPath, with data
		/// "DisableNXShowUI". Every exception is swallowed, so a failure leaves no trace.
		/// </summary>
		private static void TurnOffDEP(string binPath)
		{
			try
			{
				bool OSWow64Support = false;
				// The direct HKLM path is used when CheckSystemWow64Support returns false.
				// Otherwise the write goes through an OBDELIXRegistryKey opened on HKEY_LOCAL_MACHINE.
				if (!Utilities.CheckSystemWow64Support(ref OSWow64Support))
				{
					using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", true))
					{
						if (reg_key.CurrentKey != null)
						{
							RegistryKey appCompat64Key;
							// CreateSubKey opens AppCompatFlags and Layers, or creates them if
							// missing, and both are closed explicitly because they are not in
							// using blocks.
							appCompat64Key = reg_key.CurrentKey.CreateSubKey("AppCompatFlags", RegistryKeyPermissionCheck.ReadWriteSubTree);
							if (appCompat64Key != null)
							{
								RegistryKey layerKey;
								layerKey = appCompat64Key.CreateSubKey("Layers", RegistryKeyPermissionCheck.ReadWriteSubTree);
								if (layerKey != null)
								{
									layerKey.SetValue(Path.Combine(binPath,"guid_util.exe"), "DisableNXShowUI",Microsoft.Win32.RegistryValueKind.String);
									layerKey.Close();
								}
								appCompat64Key.Close();
							}
						}
					}
				}
				else
				{
					// The other branch does the same writes through an OBDELIXRegistryKey opened
					// on HKEY_LOCAL_MACHINE, disposing each key by hand.
					OBDELIXRegistryKey rkHKLMWow64 = new OBDELIXRegistryKey(OBDELIXNativeConstants.HKEY_LOCAL_MACHINE,
							OBDELIXRegistryRootKeys.rrkLocalMachine,
							string.Empty,
							false,
							true,
							true,false,null);

					if (rkHKLMWow64 != null)
					{
						using (OBDELIXRegistryKey key = rkHKLMWow64.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", true))
						{
							if (key != null)
							{
								OBDELIXRegistryKey appCompat64;
								appCompat64 = key.CreateSubKey("AppCompatFlags");
								if (appCompat64 != null)
								{
									OBDELIXRegistryKey layerKey;
									layerKey = appCompat64.CreateSubKey("Layers");
									if (layerKey != null)
									{
                                        layerKey.SetValue(Path.Combine(binPath, "guid_util.exe"), "DisableNXShowUI");
										layerKey.Dispose();
									}
									appCompat64.Dispose();
								}
							}
						}
						rkHKLMWow64.Dispose();
					}
				}
			}
			catch{}
		}
		
		/// <summary>
		/// Removes the Layers value that TurnOffDEP writes, following the same two registry
		/// branches.
		/// </summary>
		private static void TurnOnDEP(string binPath)
		{
			try
			{
				bool OSWow64Support = false;
				if (!Utilities.CheckSystemWow64Support(ref OSWow64Support))
				{
					using (OBDELIXRegistry reg_key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers", true))
					{
						if (reg_key.CurrentKey != null)
						{
							try
							{
								// DeleteValue without false throws if the value is absent; the
								// catch makes a repeated call harmless.
								reg_key.CurrentKey.DeleteValue(Path.Combine(binPath,"guid_util.exe"));
							}
							catch {}
						}
					}
				}
				else
				{
					OBDELIXRegistryKey rkHKLMWow64 = new OBDELIXRegistryKey(OBDELIXNativeConstants.HKEY_LOCAL_MACHINE,
						OBDELIXRegistryRootKeys.rrkLocalMachine,
						string.Empty,
						false,
						true,
						true,false,null);

					if (rkHKLMWow64 != null)
					{
						using (OBDELIXRegistryKey key = rkHKLMWow64.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers", true))
						{
							if (key != null)
							{
								try
								{
                                    key.DeleteValue(Path.Combine(binPath, "guid_util.exe"));
								}
								catch {}
								finally
								{
									key.Dispose();
								}
							}
						}
						rkHKLMWow64.Dispose();
					}
				}
			}
			catch{}
		}

	}

	/// <summary>
	/// Keeps the wrapped exception only in its own field and passes nothing to the base
	/// constructor, so Message and InnerException do not come from it.
	/// </summary>
	class AccessDenideException : Exception
	{
		System.Exception appException;

		public AccessDenideException(System.Exception err)
		{
			appException = err;
		}

		public System.Exception AppException
		{
			get
			{
				return appException;
			}
		}
	}
}
