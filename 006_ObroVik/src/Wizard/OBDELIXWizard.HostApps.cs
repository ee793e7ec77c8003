/*
 * Helper methods for a Visual Studio project wizard. They read HKLM and HKCR registry keys to tell
 * whether a language project type is installed and which version an Office application's ProgID
 * points to. They add generated files to a project through late-bound automation, create a
 * strong-name .snk key file, and turn a key pair into a hex public key token. They also build
 * language-specific source fragments: a SupportedApps flag assignment, and per-host interop
 * library and namespace text that GenerateHostAccess appends to caller-owned strings. No fields
 * are shared; the class instance serves only as the owner window for the error message box and as
 * the source passed to PackageLogger.
 */
using EnvDTE;
using EnvDTE80;
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.VisualStudio.OLE.Interop;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using ObroVik.Projects.Common;

namespace ObroVik.Wizard
{
	public partial class OBDELIXWizard : IDTWizard, IWin32Window
	{
		#region Added by custom code

		/// <summary>
		/// Adds the optional source file and then the header file to projectItems, and opens the
		/// header in the code view. It sets the header's FileType, saves the owning project, and
		/// reports success or failure as a wizardResult.
		/// </summary>
		private wizardResult AddVCProjectItem(string fileNameH, string fileNameCpp, ProjectItems projectItems, string vsVersion, bool designSupport)
		{
			try
			{
				ProjectItem projectItem;
				// The source file is added only when its name is neither null nor empty; the
				// header is always added.
				if ((fileNameCpp != string.Empty) && (fileNameCpp != null))
					projectItem = projectItems.AddFromFile(fileNameCpp);

				// projectItem now refers to the header, so the FileType change, Open and Activate
				// below all apply to the header only.
				projectItem = projectItems.AddFromFile(fileNameH);
				// FileType is touched only when designSupport is set and the major version is 7 or
				// more; each version range below reaches the file object by a different late-bound
				// route.
				if ((GetMajorVSVersion() >= 07) && designSupport)
				{
					// Below major version 10, FileType is written through Type.InvokeMember with
					// SetProperty; a missing member throws here and ends in the catch.
					if (GetMajorVSVersion() < 10)
					{
						projectItem.Object.GetType().InvokeMember("FileType", BindingFlags.SetProperty, null, projectItem.Object, new object[] { 1 });
					}
					else if (GetMajorVSVersion() == 10 || GetMajorVSVersion() == 11)
					{
						// For versions 10 and 11, the property is looked up first, so a file
						// object without FileType is skipped silently instead of throwing.
						object objFileCLR = projectItem.Object;
						PropertyInfo pInfoFileType = objFileCLR.GetType().GetProperty("FileType");
						if (pInfoFileType != null)
						{
							pInfoFileType.SetValue(objFileCLR, 1, null);
						}
					}
					else if (GetMajorVSVersion() >= 12)
					{
						// From version 12 on, SetFileTypeAsync is looked up among public and
						// non-public instance methods, and invoked only if found. Its return value
						// is not awaited or inspected.
						object objFileCLR = projectItem.Object;
						MethodInfo mInfoFileType = objFileCLR.GetType().GetMethod("SetFileTypeAsync", BindingFlags.Instance | BindingFlags.Public |
							BindingFlags.NonPublic);
						if (mInfoFileType != null)
						{
							mInfoFileType.Invoke(objFileCLR, new object[] { 1 });
						}
					}
				}

				// Opening in the code view and activating brings the header to the front once it
				// has been added.
				projectItem.Open(EnvDTE.Constants.vsViewKindCode).Activate();
                
				// The project is saved through a late-bound Save call on the containing project's
				// automation object, because that object's type is only known at run time.
				object prj = projectItems.ContainingProject.Object;
				prj.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, prj, null);
				return wizardResult.wizardResultSuccess;
			}
			catch(Exception ex)
			{
				// Any failure while adding, retyping, opening or saving is passed to
				// PackageLogger, and the wizard receives wizardResultFailure instead of an
				// exception.
				PackageLogger.LogAndMessage(this, ex);
				return wizardResult.wizardResultFailure;
			}
		}

		/// <summary>
		/// Reads HKLM Software\Microsoft\VisualStudio\&lt;vsVersion&gt;\Projects\&lt;language&gt;
		/// and returns true on the first of three checks that passes. There is no catch here, so
		/// registry or IO exceptions reach the caller.
		/// </summary>
		private bool IsLanguageInstalled(string vsVersion, string language)
		{
			using (OBDELIXRegistry obdelixReg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion +
				"\\Projects\\" + language, false))
			{
				// A missing key leaves CurrentKey null, and the method falls through to false.
				if (obdelixReg.CurrentKey != null)
				{
					// The GetValue default of string.Empty makes a missing value harmless, since
					// Directory.Exists returns false for an empty path.
					if (Directory.Exists((string)obdelixReg.CurrentKey.GetValue("ProjectTemplatesDir",string.Empty)))
						return true;

					if (Directory.Exists((string)obdelixReg.CurrentKey.GetValue("ItemTemplatesDir",string.Empty)))
						return true;

					// Having any subkey counts as installed, except for the one GUID named here,
					// which must pass one of the two directory checks instead.
					if ((obdelixReg.CurrentKey.SubKeyCount > 0) && (language != "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}"))
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Tests a single fixed project-type GUID under the given version. It is true only when
		/// ProjectTemplatesDir is non-empty and names an existing directory; any exception yields
		/// false.
		/// </summary>
		private bool IsVCInstalled(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry obdelixReg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion +
				"\\Projects\\{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}", false))
				{
					if (obdelixReg.CurrentKey != null)
					{
						string strValue = (string)obdelixReg.CurrentKey.GetValue("ProjectTemplatesDir",string.Empty);
						if (strValue != string.Empty && Directory.Exists(strValue))
							return true;
					}
				}
			}
			catch{}
			return false;
		}
		/// <summary>
		/// Tests a fixed project-type GUID under the given version and returns true only when its
		/// Package value matches the expected package GUID. Registry errors are swallowed and yield
		/// false.
		/// </summary>
		private bool IsChromeInstalled(string vsVersion)
		{
			try
			{
					using(OBDELIXRegistry obdelixReg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion +
						"\\Projects\\{656346D9-4656-40DA-A068-22D5425D4639}", false))
					{
						// The && short-circuits, so the Package value is read only after
						// CurrentKey is known to be non-null.
						if ((obdelixReg.CurrentKey != null) && (Utilities.CompareOBDELIXStrings((string)obdelixReg.CurrentKey.GetValue("Package",string.Empty), "{5133A728-E83E-4C0D-BCB9-AB02B9C172C0}")))
								return true;
					}
			}
			catch{}
			return false;

		}
		/// <summary>
		/// Creates &lt;projectLocation&gt;\&lt;projectName&gt;.snk. It first asks the project
		/// object to generate the key pair, and falls back to running the tool at snPath when that
		/// is not possible.
		/// </summary>
		private void CreateSNKFile(object project, string snPath, string projectLocation, string projectName)
		{
			try
			{
				// With a null project, or when the late-bound GenerateKeyPairFiles call throws for
				// any reason, control drops to the external tool below.
				if (project != null)
				{
					try
					{
						// Returning right after a successful call keeps the external tool from
						// running and writing the same file a second time.
						project.GetType().InvokeMember("GenerateKeyPairFiles", BindingFlags.InvokeMethod, null, project, new object[] { Path.Combine(projectLocation, projectName + ".snk"), false});
						return;
					}
					catch {}
				}

				// Runs snPath with "-k" and the quoted key path. The quotes keep a location
				// containing spaces as a single argument.
				System.Diagnostics.Process startInfo = new System.Diagnostics.Process();
				startInfo.StartInfo.FileName = snPath;
				startInfo.StartInfo.Arguments = "-k \"" + Path.Combine(projectLocation, projectName + ".snk") + "\"";
				// With UseShellExecute true, output cannot be redirected, which matches
				// RedirectStandardOutput being false; the window is hidden.
				startInfo.StartInfo.UseShellExecute = true;
				startInfo.StartInfo.RedirectStandardOutput = false;
				startInfo.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				startInfo.Start();
				// Waiting for exit means the .snk file is complete, or the tool has failed, before
				// this method returns.
				startInfo.WaitForExit();
				startInfo.Close();
				startInfo.Dispose();
			}
			catch(Exception ex)
			{
				PackageLogger.LogAndMessage(this, ex);
			}
		}
		/// <summary>
		/// Writes each string as one line to fileName. FileMode.Create replaces any existing file,
		/// and an empty array leaves an empty file.
		/// </summary>
		private void WriteStrings(string fileName, string[] strings)
		{
			FileStream fs = null;
			StreamWriter sw = null;
			try
			{
				fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
				sw = new StreamWriter(fs);
				for (int i = 0; i < strings.Length; i++)
					sw.WriteLine(strings[i]);

				sw.Close();
				fs.Close();
			}
			catch(Exception ex)
			{
				// On failure, whichever of the writer and stream were opened are closed before
				// logging, and the exception is not rethrown.
				if (sw != null)
					sw.Close();

				if (fs != null)
					fs.Close();

				PackageLogger.LogAndMessage(this, ex);
			}
		}
		/// <summary>
		/// Loads a strong-name key pair from fileName and returns its public key token as lowercase
		/// hex. It returns an empty string when the file does not exist, when token extraction
		/// fails, or when an exception occurs.
		/// </summary>
		private string ExtractPublicKeyToken(string fileName)
		{
			string publicKeyToken = string.Empty;
			if (File.Exists(fileName))
			{
				FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				if (file != null)
				{
					try
					{
						// The whole file stream is handed to StrongNameKeyPair, so the file must
						// hold a key pair blob such as an .snk file.
						StrongNameKeyPair snKeyPair = new StrongNameKeyPair(file);

						IntPtr pbStronglToken = IntPtr.Zero;
						int cbStrongToken = 0;
						// The managed public key is copied into unmanaged memory because
						// StrongNameTokenFromPublicKey takes a pointer and length. On success it
						// returns a separate token buffer and its size.
						IntPtr pbPublicKeyBlob = Marshal.AllocHGlobal(snKeyPair.PublicKey.Length);
						Marshal.Copy(snKeyPair.PublicKey, 0, pbPublicKeyBlob, snKeyPair.PublicKey.Length);
						if (StrongNameTokenFromPublicKey(pbPublicKeyBlob, snKeyPair.PublicKey.Length, ref pbStronglToken, ref cbStrongToken))
						{
							byte[] bKeyToken = new byte[cbStrongToken];
							Marshal.Copy(pbStronglToken, bKeyToken, 0, cbStrongToken);
							// Each byte becomes two hex digits. Values up to 0x0F get a leading
							// zero, so 0x0A gives "0a" and 0xAB gives "ab", and an 8-byte token
							// gives 16 characters.
							for(int i = 0; i < bKeyToken.Length; i++)
								if (bKeyToken[i] > 0x0F)
									publicKeyToken += bKeyToken[i].ToString("x");
								else
									publicKeyToken += "0" + bKeyToken[i].ToString("x");
						}
						else
						{
							// On failure, the last Win32 error code is shown in a message box
							// owned by this wizard window, and the token stays empty.
							MessageBox.Show(this, "Public key token extracting error (ErrorCode: " +
								Marshal.GetLastWin32Error().ToString() + ").", "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, 
								MessageBoxIcon.Error);
						}
						// The key blob copy is freed with FreeHGlobal, while the token buffer
						// belongs to the strong-name API and is released through
						// StrongNameFreeBuffer.
						Marshal.FreeHGlobal(pbPublicKeyBlob);
						StrongNameFreeBuffer(pbStronglToken);
						file.Close();
					}
					catch(Exception ex)
					{
						PackageLogger.LogAndMessage(this, ex);
					}
				}
			}
			return publicKeyToken;
		}
		/// <summary>
		/// Returns one statement in the given language that assigns SupportedApps the bitwise OR of
		/// each TargetApplications flag set in targetApps. A language with no case returns an empty
		/// string.
		/// </summary>
		private string GenerateSupportedApps(DallaRenLang lang, TargetApplications targetApps)
		{
			string retStr = string.Empty;

			// Every case checks the twelve flags in the same order, so the output order is fixed
			// whatever order the caller chose.
			switch (lang)
			{
				// C# output with Excel and Word set is the header line, then "...ohaExcel |", then
				// "...ohaWord |"; the final "|" is trimmed and the closing "));" line is appended.
				case DallaRenLang.CSharp:
					retStr = "this.SupportedApps = ((ObroVik.MSO.OBDELIXOfficeHostApp)(";
					if ((targetApps & TargetApplications.ohaExcel) == TargetApplications.ohaExcel)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaExcel |";
					if ((targetApps & TargetApplications.ohaWord) == TargetApplications.ohaWord)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaWord |";
                    if ((targetApps & TargetApplications.ohaOutlook) == TargetApplications.ohaOutlook)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaOutlook |";
                    if ((targetApps & TargetApplications.ohaPowerPoint) == TargetApplications.ohaPowerPoint)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaPowerPoint |";
                    if ((targetApps & TargetApplications.ohaAccess) == TargetApplications.ohaAccess)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaAccess |";
                    if ((targetApps & TargetApplications.ohaProject) == TargetApplications.ohaProject)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaProject |";
                    if ((targetApps & TargetApplications.ohaFrontPage) == TargetApplications.ohaFrontPage)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaFrontPage |";
                    if ((targetApps & TargetApplications.ohaMapPoint) == TargetApplications.ohaMapPoint)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaMapPoint |";
                    if ((targetApps & TargetApplications.ohaVisio) == TargetApplications.ohaVisio)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaVisio |";
                    if ((targetApps & TargetApplications.ohaPublisher) == TargetApplications.ohaPublisher)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaPublisher |";
                    if ((targetApps & TargetApplications.ohaInfoPath) == TargetApplications.ohaInfoPath)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaInfoPath |";
                    if ((targetApps & TargetApplications.ohaOneNote) == TargetApplications.ohaOneNote)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaOneNote |";
                    // Only one trailing "|" is removed. When no flag is set, the string ends in
                    // "(", nothing is trimmed, and the parentheses stay empty.
                    if (retStr[retStr.Length -1] == '|')
						retStr = retStr.Remove(retStr.Length -1, 1);
					retStr += "\r\n\t\t\t\t));";
					break;
				// The VB form uses "Or _" line continuations and wraps the whole expression in
				// CType to the host-app enum type.
				case DallaRenLang.VB:
					retStr = "Me.SupportedApps = CType(( _";
					if ((targetApps & TargetApplications.ohaExcel) == TargetApplications.ohaExcel)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaExcel Or _";
					if ((targetApps & TargetApplications.ohaWord) == TargetApplications.ohaWord)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaWord Or _";
                    if ((targetApps & TargetApplications.ohaOutlook) == TargetApplications.ohaOutlook)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaOutlook Or _";
                    if ((targetApps & TargetApplications.ohaPowerPoint) == TargetApplications.ohaPowerPoint)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaPowerPoint Or _";
                    if ((targetApps & TargetApplications.ohaAccess) == TargetApplications.ohaAccess)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaAccess Or _";
                    if ((targetApps & TargetApplications.ohaProject) == TargetApplications.ohaProject)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaProject Or _";
                    if ((targetApps & TargetApplications.ohaFrontPage) == TargetApplications.ohaFrontPage)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaFrontPage Or _";
                    if ((targetApps & TargetApplications.ohaMapPoint) == TargetApplications.ohaMapPoint)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaMapPoint Or _";
                    if ((targetApps & TargetApplications.ohaVisio) == TargetApplications.ohaVisio)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaVisio Or _";
                    if ((targetApps & TargetApplications.ohaPublisher) == TargetApplications.ohaPublisher)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaPublisher Or _";
                    if ((targetApps & TargetApplications.ohaInfoPath) == TargetApplications.ohaInfoPath)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaInfoPath Or _";
                    if ((targetApps & TargetApplications.ohaOneNote) == TargetApplications.ohaOneNote)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaOneNote Or _";
                    // Removing the 4 characters of "Or _" leaves the space before them. The
                    // appended " _" then continues the line to the closing "),
                    // ObroVik.MSO.OBDELIXOfficeHostApp)".
                    if (retStr.EndsWith("Or _"))
						retStr = retStr.Remove(retStr.Length -4, 4);
					retStr += " _\r\n\t\t\t), ObroVik.MSO.OBDELIXOfficeHostApp)";
					break;
				// The C++ form differs from C# only in using "this->" and "::" scope separators;
				// it is trimmed the same way.
				case DallaRenLang.CPP:
					retStr = "this->SupportedApps = ((ObroVik::MSO::OBDELIXOfficeHostApp)(";
					if ((targetApps & TargetApplications.ohaExcel) == TargetApplications.ohaExcel)
						retStr += "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaExcel |";
					if ((targetApps & TargetApplications.ohaWord) == TargetApplications.ohaWord)
						retStr += "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaWord |";
                    if ((targetApps & TargetApplications.ohaOutlook) == TargetApplications.ohaOutlook)
						retStr += "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaOutlook |";
                    if ((targetApps & TargetApplications.ohaPowerPoint) == TargetApplications.ohaPowerPoint)
						retStr += "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaPowerPoint |";
                    if ((targetApps & TargetApplications.ohaAccess) == TargetApplications.ohaAccess)
						retStr += "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaAccess |";
                    if ((targetApps & TargetApplications.ohaProject) == TargetApplications.ohaProject)
						retStr += "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaProject |";
                    if ((targetApps & TargetApplications.ohaFrontPage) == TargetApplications.ohaFrontPage)
						retStr += "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaFrontPage |";
                    if ((targetApps & TargetApplications.ohaMapPoint) == TargetApplications.ohaMapPoint)
						retStr += "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaMapPoint |";
                    if ((targetApps & TargetApplications.ohaVisio) == TargetApplications.ohaVisio)
						retStr += "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaVisio |";
                    if ((targetApps & TargetApplications.ohaPublisher) == TargetApplications.ohaPublisher)
						retStr += "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaPublisher |";
                    if ((targetApps & TargetApplications.ohaInfoPath) == TargetApplications.ohaInfoPath)
						retStr += "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaInfoPath |";
                    if ((targetApps & TargetApplications.ohaOneNote) == TargetApplications.ohaOneNote)
						retStr += "\r\n\t\t\t\tObroVik::MSO::OBDELIXOfficeHostApp::ohaOneNote |";
                    if (retStr[retStr.Length -1] == '|')
						retStr = retStr.Remove(retStr.Length -1, 1);
					retStr += "\r\n\t\t\t\t));";
					break;
				// The J# form assigns through the set_SupportedApps accessor method instead of a
				// property, and closes with "));".
				case DallaRenLang.JSharp:
					retStr = "this.set_SupportedApps((ObroVik.MSO.OBDELIXOfficeHostApp)(";
					if ((targetApps & TargetApplications.ohaExcel) == TargetApplications.ohaExcel)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaExcel |";
					if ((targetApps & TargetApplications.ohaWord) == TargetApplications.ohaWord)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaWord |";
                    if ((targetApps & TargetApplications.ohaOutlook) == TargetApplications.ohaOutlook)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaOutlook |";
                    if ((targetApps & TargetApplications.ohaPowerPoint) == TargetApplications.ohaPowerPoint)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaPowerPoint |";
                    if ((targetApps & TargetApplications.ohaAccess) == TargetApplications.ohaAccess)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaAccess |";
                    if ((targetApps & TargetApplications.ohaProject) == TargetApplications.ohaProject)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaProject |";
                    if ((targetApps & TargetApplications.ohaFrontPage) == TargetApplications.ohaFrontPage)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaFrontPage |";
                    if ((targetApps & TargetApplications.ohaMapPoint) == TargetApplications.ohaMapPoint)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaMapPoint |";
                    if ((targetApps & TargetApplications.ohaVisio) == TargetApplications.ohaVisio)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaVisio |";
                    if ((targetApps & TargetApplications.ohaPublisher) == TargetApplications.ohaPublisher)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaPublisher |";
                    if ((targetApps & TargetApplications.ohaInfoPath) == TargetApplications.ohaInfoPath)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaInfoPath |";
                    if ((targetApps & TargetApplications.ohaOneNote) == TargetApplications.ohaOneNote)
						retStr += "\r\n\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaOneNote |";
                    if (retStr[retStr.Length -1] == '|')
						retStr = retStr.Remove(retStr.Length -1, 1);
					retStr += "\r\n\t\t\t));";
					break;
				// The Chrome form uses "self", ":=" and lowercase "or" without a type cast.
				case DallaRenLang.Chrome:
					retStr = "self.SupportedApps := (";
					if ((targetApps & TargetApplications.ohaExcel) == TargetApplications.ohaExcel)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaExcel or";
					if ((targetApps & TargetApplications.ohaWord) == TargetApplications.ohaWord)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaWord or";
                    if ((targetApps & TargetApplications.ohaOutlook) == TargetApplications.ohaOutlook)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaOutlook or";
                    if ((targetApps & TargetApplications.ohaPowerPoint) == TargetApplications.ohaPowerPoint)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaPowerPoint or";
                    if ((targetApps & TargetApplications.ohaAccess) == TargetApplications.ohaAccess)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaAccess or";
                    if ((targetApps & TargetApplications.ohaProject) == TargetApplications.ohaProject)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaProject or";
                    if ((targetApps & TargetApplications.ohaFrontPage) == TargetApplications.ohaFrontPage)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaFrontPage or";
                    if ((targetApps & TargetApplications.ohaMapPoint) == TargetApplications.ohaMapPoint)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaMapPoint or";
                    if ((targetApps & TargetApplications.ohaVisio) == TargetApplications.ohaVisio)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaVisio or";
                    if ((targetApps & TargetApplications.ohaPublisher) == TargetApplications.ohaPublisher)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaPublisher or";
                    if ((targetApps & TargetApplications.ohaInfoPath) == TargetApplications.ohaInfoPath)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaInfoPath or";
                    if ((targetApps & TargetApplications.ohaOneNote) == TargetApplications.ohaOneNote)
						retStr += "\r\n\t\t\t\tObroVik.MSO.OBDELIXOfficeHostApp.ohaOneNote or";
                    // The 3 characters of " or" are removed only when the string actually ends
                    // with them.
                    if (retStr.EndsWith(" or"))
						retStr = retStr.Remove(retStr.Length -3, 3);
					retStr += "\r\n\t\t\t\t);";
					break;
			}
			return retStr;
		}
		private void WriteToLog(string text)
		{
		}
		/// <summary>
		/// Reads the CurVer default value of the progID key in HKCR and returns the number after
		/// its last dot. It returns -1 when the key, CurVer or the value is missing, or when
		/// nothing follows the dot.
		/// </summary>
		private int GetAppVersion(string progID)
		{
			string currentVersion = string.Empty;
			// The CurVer subkey is opened only when the progID key exists. Each OBDELIXRegistry
			// wrapper is disposed by its using block.
			using (OBDELIXRegistry obdelixReg = OBDELIXRegistry.ClassesRoot.OpenKey(progID, false))
			{
				if (obdelixReg.CurrentKey != null)
				{
					using (OBDELIXRegistry obdelixCurver = OBDELIXRegistry.OpenSubKey(obdelixReg, "CurVer", false))
					{
						if (obdelixCurver.CurrentKey != null)
						{
							// string.Empty as the value name reads the key's default value, and a
							// missing value also yields string.Empty.
							currentVersion = (string)obdelixCurver.CurrentKey.GetValue(string.Empty, string.Empty);
						}
					}
				}
			}

			// 1) Excel.Application.12
			// 2) Visio.Application.11
			// 3) MSProject.Application
			if (currentVersion != string.Empty)
			{
				// pos > 0 requires a dot after the first character, so a value with no dot, or
				// only a leading dot, returns -1.
				int pos = currentVersion.LastIndexOf('.');
				if (pos > 0)
				{
					if (currentVersion.Length > pos + 1)
					{
						// The text after the last dot is kept. "Excel.Application.12" leaves "12",
						// and "MSProject.Application" leaves "Application".
						currentVersion = currentVersion.Substring(pos + 1, currentVersion.Length - (pos + 1));
						int ver = 0;
						// A non-numeric suffix makes Convert throw. ver stays 0, so
						// "MSProject.Application" returns 0, not -1.
						try {ver = System.Convert.ToInt32(currentVersion);} catch {};
						return ver;
					}
				}
			}
			return -1;
		}
		/// <summary>
		/// For each interop assembly path in piaList whose name contains "INTEROP.", it fills the
		/// library template for the known Office hosts and appends the result to piasTemplate.
		/// Where the language allows it, it also appends a namespace alias or import to
		/// namespaceTemplate. Both strings belong to the caller and are only appended to.
		/// </summary>
		private void GenerateHostAccess(DallaRenLang lang, ArrayList piaList, SupportedOfficeVersion officeSupport, string template, ref string piasTemplate, ref string namespaceTemplate)
		{
			int pos;
			string templHostItem;
			string item;
			string libraryName;
			bool omitNamespaceTempl;
			// Entries without the marker, or with an unrecognised host name after it, are skipped
			// and add nothing.
			for (int i = 0; i < piaList.Count; i++)
			{
				// Directory and extension are dropped, so matching works on the assembly name
				// alone.
				item = Path.GetFileNameWithoutExtension((string)piaList[i]);
				pos = Utilities.IndexOfOBDELIXString(item, "INTEROP.");
				if (pos >= 0)
				{
					omitNamespaceTempl = false;
					// pos + 8 skips the marker, because "INTEROP." has 8 characters. If the marker
					// starts at index 17, the first 25 characters are removed and the host part
					// after it, such as EXCEL, remains.
					templHostItem = item.Remove(0, pos + 8);
					// When all Office versions are supported, item is cut to the bare host name
					// and no alias line is written. InfoPath and OneNote are handled differently
					// below.
					if (officeSupport == SupportedOfficeVersion.AllSupportedOfficeVersions)
					{
						omitNamespaceTempl = true;
						item = item.Remove(0, pos + 8);
					}
					else
					{
						// For a single Office version, item becomes
						// "Microsoft.Office.Interop.<host>" when the registered application
						// version is 12 or more. Otherwise it keeps the full assembly name.
						// FrontPage has no branch, so it always keeps that name.
						if (Utilities.CompareOBDELIXStrings(templHostItem, "EXCEL"))
						{
							if (GetAppVersion("Excel.Application") >= 12) // Excel.Application.12
								item = "Microsoft.Office.Interop." + templHostItem;
						}
						else if (Utilities.CompareOBDELIXStrings(templHostItem, "WORD"))
						{
							if (GetAppVersion("Word.Application") >= 12) // Word.Application.12
								item = "Microsoft.Office.Interop." + templHostItem;
						}
						else if (Utilities.CompareOBDELIXStrings(templHostItem, "OUTLOOK"))
						{
							if (GetAppVersion("Outlook.Application") >= 12) // Outlook.Application.12
								item = "Microsoft.Office.Interop." + templHostItem;
						}
						else if (Utilities.CompareOBDELIXStrings(templHostItem, "POWERPOINT"))
						{
							if (GetAppVersion("PowerPoint.Application") >= 12) // PowerPoint.Application.12
								item = "Microsoft.Office.Interop." + templHostItem;
						}
						else if (Utilities.CompareOBDELIXStrings(templHostItem, "ACCESS"))
						{
							if (GetAppVersion("Access.Application") >= 12) // Access.Application.12
								item = "Microsoft.Office.Interop." + templHostItem;
						}
						else if (Utilities.CompareOBDELIXStrings(templHostItem, "MSPROJECT"))
						{
							if (GetAppVersion("MSProject.Application") >= 12) // MSProject.Application.12
								item = "Microsoft.Office.Interop." + templHostItem;
							// For MSProject under OfficeXP, the namespace alias is left out,
							// whatever version was found.
							if (officeSupport == SupportedOfficeVersion.OfficeXP)
								omitNamespaceTempl = true;
						}
						else if (Utilities.CompareOBDELIXStrings(templHostItem, "MAPPOINT"))
						{
							if (GetAppVersion("MapPoint.Application") >= 12) // MapPoint.Application.12
								item = "Microsoft.Office.Interop." + templHostItem;
						}
						else if (Utilities.CompareOBDELIXStrings(templHostItem, "VISIO"))
						{
							if (GetAppVersion("Visio.Application") >= 12) // Visio.Application.12
								item = "Microsoft.Office.Interop." + templHostItem;
						}
						else if (Utilities.CompareOBDELIXStrings(templHostItem, "PUBLISHER"))
						{
							if (GetAppVersion("Publisher.Application") >= 12) // Publisher.Application.12
								item = "Microsoft.Office.Interop." + templHostItem;
						}
						else if (Utilities.CompareOBDELIXStrings(templHostItem, "INFOPATH"))
						{
							// InfoPath and OneNote always use the Microsoft.Office.Interop
							// namespace, without a registry version check.
							item = "Microsoft.Office.Interop." + templHostItem;
						}
						else if (Utilities.CompareOBDELIXStrings(templHostItem, "ONENOTE"))
						{
							item = "Microsoft.Office.Interop." + templHostItem;
						}
					}
					
					// Only these twelve host names produce output; other names found after the
					// marker are ignored.
					if (Utilities.CompareOBDELIXStrings(templHostItem, "EXCEL") || Utilities.CompareOBDELIXStrings(templHostItem, "WORD") || 
						Utilities.CompareOBDELIXStrings(templHostItem, "OUTLOOK") || Utilities.CompareOBDELIXStrings(templHostItem, "POWERPOINT") ||
						Utilities.CompareOBDELIXStrings(templHostItem, "ACCESS") || Utilities.CompareOBDELIXStrings(templHostItem, "MSPROJECT") ||
						Utilities.CompareOBDELIXStrings(templHostItem, "FRONTPAGE") || Utilities.CompareOBDELIXStrings(templHostItem, "MAPPOINT") ||
						Utilities.CompareOBDELIXStrings(templHostItem, "VISIO") || Utilities.CompareOBDELIXStrings(templHostItem, "PUBLISHER") ||
						Utilities.CompareOBDELIXStrings(templHostItem, "INFOPATH") || Utilities.CompareOBDELIXStrings(templHostItem, "ONENOTE"))
					{
						// %SAFE_HOST_NAME% becomes the host part. %SAFE_HOST_INTERFACE% becomes a
						// per-host application interface name, with "_Application" as the default.
						libraryName = template.Replace("%SAFE_HOST_NAME%", templHostItem);
						// MSProject and Visio take their own interface names; every other host
						// except InfoPath and OneNote gets "_Application".
						if (Utilities.CompareOBDELIXStrings(templHostItem, "MSPROJECT"))
							libraryName = libraryName.Replace("%SAFE_HOST_INTERFACE%", "_MSProject");
						else if (Utilities.CompareOBDELIXStrings(templHostItem, "VISIO"))
							libraryName = libraryName.Replace("%SAFE_HOST_INTERFACE%", "IVApplication");
                        else if (Utilities.CompareOBDELIXStrings(templHostItem, "INFOPATH"))
                        {
                            libraryName = libraryName.Replace("%SAFE_HOST_INTERFACE%", "_Application3");
                            // InfoPath always ends with its alias enabled. In the all-versions
                            // case, item held only the bare host name and is prefixed with the
                            // interop namespace here.
                            if (omitNamespaceTempl)
                            {
                                omitNamespaceTempl = false;
                                item = "Microsoft.Office.Interop." + item;
                            }
                            else omitNamespaceTempl = false;
                        }
                        else if (Utilities.CompareOBDELIXStrings(templHostItem, "ONENOTE"))
                        {
                            libraryName = libraryName.Replace("%SAFE_HOST_INTERFACE%", "Application");
                            // OneNote follows the same rule as InfoPath: its alias is always
                            // emitted, with the full interop namespace.
                            if (omitNamespaceTempl)
                            {
                                omitNamespaceTempl = false;
                                item = "Microsoft.Office.Interop." + item;
                            }
                            else omitNamespaceTempl = false;
                        }
						else
							libraryName = libraryName.Replace("%SAFE_HOST_INTERFACE%", "_Application");

						// Each language puts the filled template into piasTemplate its own way. C#
						// and VB separate entries with blank lines and add a "using" or "Imports"
						// alias line for the host.
						switch(lang)
						{
							case DallaRenLang.CSharp:
								piasTemplate += "\r\n" + libraryName + "\r\n";
								if (!omitNamespaceTempl)
									namespaceTemplate += "using " + templHostItem + " = " + item + ";\r\n";
								break;
							case DallaRenLang.VB:
								piasTemplate += "\r\n" + libraryName + "\r\n";
								if (!omitNamespaceTempl)
									namespaceTemplate += "Imports " + templHostItem + " = " + item + "\r\n";
								break;
							// C++ gets no alias line; instead the namespace placeholder receives
							// item with dots turned into "::" scope separators.
							case DallaRenLang.CPP:
								libraryName = libraryName.Replace("%SAFE_HOST_NAMESPACE%", item.Replace(".", "::"));
								piasTemplate += "\r\n" + libraryName + "\r\n";
								break;
							// J# also gets no alias line and takes the dotted namespace as it
							// stands.
							case DallaRenLang.JSharp:
								libraryName = libraryName.Replace("%SAFE_HOST_NAMESPACE%", item);
								piasTemplate += "\r\n" + libraryName + "\r\n";
								break;
							// Chrome appends the template without a trailing line break, and adds
							// the namespace to a comma-separated list in namespaceTemplate.
							case DallaRenLang.Chrome:
								libraryName = libraryName.Replace("%SAFE_HOST_NAMESPACE%", item);
								piasTemplate += "\r\n" + libraryName;
								if (!omitNamespaceTempl)
									namespaceTemplate += ",\r\n  " + item;
								break;
						}
					}
				}
			}			
		}
		#endregion
	}
}
