/*
 * Reads a strong-name key file to produce its public key token as a lowercase hex string, and
 * finds Visual Studio installations through the setup configuration API. GetVSInstallDir walks the
 * registered setup instances and keeps the install path and full version of those whose major
 * version is in the requested list. CheckInstalledVSVersion2 wraps it and reports success only
 * when at least one folder matched. The key-token method and the installation lookup share no
 * state.
 */
namespace ObroVik.Wizard
{
	#region System Usings
	using EnvDTE;
	using EnvDTE100;
	using System;
	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio.Shell.Interop;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Reflection;
	using System.IO;
	using System.Collections.Generic;
	using Microsoft.VisualStudio.Setup.Configuration;
	using ObroVik.Projects.Common;

	#endregion

	#region Enums

	#endregion

	#region Custom Attributes

	#endregion

	#region Interfaces

	#endregion

	#region Event Args Classes
	#endregion

	#region Delegates
	#endregion

	#region Class:   OBDELIXWizard17
	/// <summary>Wizard Class OBDELIXWizard17</summary>
	public partial class OBDELIXWizard17 : IDTWizard, System.Windows.Forms.IWin32Window
	{
		#region Private Consts

		#endregion

		#region Private Variables

		#endregion

		#region Event Properties

		#endregion

		#region Public Methods

		#endregion

		#region Protected and Private Methods

		/// <summary>
		/// Returns an empty string when the file does not exist or the token cannot be computed.
		/// </summary>
		private string ExtractPublicKeyToken(string fileName)
		{
			string retVal = String.Empty;
			if (File.Exists(fileName))
			{
				FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				if (fs != null)
				{
					try
					{
						System.Reflection.StrongNameKeyPair pair = new System.Reflection.StrongNameKeyPair(fs);

						IntPtr token = IntPtr.Zero;
						int tokenLength = 0;

						// The public key is copied into unmanaged memory because the token call
						// takes a pointer and a length.
						IntPtr pointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(pair.PublicKey.Length);
						System.Runtime.InteropServices.Marshal.Copy(pair.PublicKey, 0, pointer, pair.PublicKey.Length);

						if (OBDELIXWizard17.StrongNameTokenFromPublicKey(pointer, pair.PublicKey.Length, ref token, ref tokenLength))
						{
							byte[] tokenArray = new byte[tokenLength];
							System.Runtime.InteropServices.Marshal.Copy(token, tokenArray, 0, tokenLength);

							// Each byte becomes two lowercase hex digits, with bytes up to 15
							// zero-padded: 0x0A gives "0a" and 0xB7 gives "b7", so an 8-byte token
							// yields 16 characters.
							for (int i = 0; i < tokenArray.Length; i++)
							{
								if (tokenArray[i] > 15)
									retVal += tokenArray[i].ToString("x");
								else
									retVal += "0" + tokenArray[i].ToString("x");
							}
						}
						else
						{
							MessageBox.Show(this, "Public key token extracting error (ErrorCode: " + Marshal.GetLastWin32Error().ToString() + ").", "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						System.Runtime.InteropServices.Marshal.FreeHGlobal(pointer);
						// Releases the token buffer that the token call returned.
						OBDELIXWizard17.StrongNameFreeBuffer(token);
					}
					catch (Exception ex)
					{
						PackageLogger.LogAndMessage(this, ex);
					}
					finally
					{
						// Closing in finally closes the stream even when reading the key pair
						// throws.
						fs.Close();
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// On success installDirs holds the matching folders; otherwise it stays null.
		/// </summary>
		internal static bool CheckInstalledVSVersion2(List<int> versions, out List<string> installDirs, out List<string> builds)
		{
			installDirs = null;
			builds = null;
			try
			{
				List<string> folders = OBDELIXWizard17.GetVSInstallDir(versions, out builds);
				if (folders.Count > 0)
				{
					installDirs = folders;
					return true;
				}
				else
				{
					return false;
				}
			}
			catch { }

			return false;
		}

		internal static List<string> GetVSInstallDir(List<int> vsVersions, out List<string> builds)
		{
			builds = new List<string>();
			List<string> vsFullPaths = new List<string>();
			try
			{
				var configuration = new SetupConfiguration() as ISetupConfiguration2;
				IEnumSetupInstances instances = configuration.EnumInstances();

				instances.Reset();
				int pceltFetched;
				ISetupInstance[] rgelt = new ISetupInstance[1];
				int number = 1;
				// Next is asked for one instance at a time and sets number to how many it
				// returned, so the loop ends once it returns none.
				while (number == 1)
				{
					instances.Next(1, rgelt, out number);
					if (rgelt.Length > 0 && rgelt[0] != null)
					{
						var vsPath = rgelt[0].GetInstallationPath();
						var id = rgelt[0].GetInstallationVersion();
						// A version such as "17.8.34330.188" yields major part 17, which is
						// checked against the requested versions.
						var idParts = id.Split('.');
						if (idParts.Length > 0)
							if (int.TryParse(idParts[0], out pceltFetched))
							{
								if (vsVersions.Contains(pceltFetched))
								{
									builds.Add(id);
									vsFullPaths.Add(vsPath.TrimEnd(Path.DirectorySeparatorChar));
								}
							}

						Marshal.ReleaseComObject(rgelt[0]);
						// Clearing the slot keeps an already released instance from being read
						// again when Next fetches nothing.
						rgelt[0] = null;
					}
				}
			}
			catch (Exception) { }
			
			// Returns whatever was collected before any exception stopped the enumeration.
			return vsFullPaths;
		}
		#endregion

		#region Event Trigger Methods

		#endregion
	}
	#endregion

}
