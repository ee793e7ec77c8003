/*
 * Launches a downloaded or copied update executable after checking it against a version_info.xml
 * file, and supplies helpers for downloads, process creation under tokens and locating SDK tools.
 * LaunchUpdates resolves the update source as a web URL or a local path, stages the executable in
 * a temp or Internet cache folder, and fetches or loads the version_info.xml that sits two folders
 * above it. ReadVersionInfo then checks signatures, certificate match, resource metadata and the
 * MD5 hash before the process starts. The named mutex result is written to the shared
 * ownerNativeAutoUpdateMutex field.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Threading;
using System.Xml;
using System.Text;

namespace ObroVik.Projects.Common
{
  internal partial class Utilities : MarshalByRefObject, IDisposable
  {
    #region Publish
    /// <summary>
    /// Returns the started process, or null when another holder owns the named mutex or when the
    /// launch raises a Win32Exception with native code 0x4C7. Inputs that fit neither the web nor
    /// the path branch, or that lack an extension or enough URL segments, end at the "not correctly
    /// formed" exception.
    /// </summary>
    public static Process LaunchUpdates(object module, string updateUrl, string tempFolder, IWebProxy proxy, string appDir, string commandLine, 
      bool hideDownloaderWindow, int msiUILevel, bool runAsAdministrator)
    {
      Process process = null;
      // The mutex name comes from the module's runtime type, so each module type gets its own
      // update lock; module must be non-null or this line throws.
      string mutextName = "OBDELIX.ClickTwice.AutoUpdate_" + module.GetType().FullName;
      // With initiallyOwned false, the out flag only reports whether this call created the named
      // mutex. When another handle already exists, nothing below runs and null is returned.
      using (Mutex m = new Mutex(false, mutextName, out ownerNativeAutoUpdateMutex))
      {
        if (ownerNativeAutoUpdateMutex)
        {
          try
          {
            if (PathUtil.IsWebUrl(updateUrl))
            {
              Uri uri = new Uri(updateUrl);
              if (!string.IsNullOrEmpty(uri.Query))
              {
                int pos = uri.AbsoluteUri.IndexOf(uri.Query);
                if (pos != -1)
                  updateUrl = uri.AbsoluteUri.Substring(0, pos);
              }
              if (!PathUtil.UrlExists(updateUrl))
                throw new FileNotFoundException("File '" + updateUrl + "' is not found.");

              string[] segments = PathUtil.GetPathSegments(updateUrl);
              // Three or fewer segments skip everything below and fall through to the
              // malformed-URL exception.
              if (segments.Length > 3)
              {
                string fileName = segments[segments.Length - 1]; // setup.exe
                if (Path.HasExtension(fileName))
                {
                  if (Path.GetExtension(fileName) == ".exe")
                  {
                    string downloaderPath = string.Empty;
                    // Inside Internet Explorer the file is staged through the URL cache or a "Low"
                    // subfolder of the Internet cache; in every other process it goes to
                    // tempFolder, or the system temp path when tempFolder is empty.
                    if (Process.GetCurrentProcess().ProcessName.Equals("iexplore", StringComparison.OrdinalIgnoreCase))
                    {
                      if (fileName.ToLowerInvariant() == "setup.exe")
                      {
                        var fileNameBuilder = new StringBuilder(256);
                        // URLDownloadToCacheFile writes the cached file's local path into the
                        // 256-character builder; a non-zero HRESULT-style result is raised as a
                        // Win32Exception.
                        var res = URLDownloadToCacheFile(null, updateUrl, fileNameBuilder, (uint)fileNameBuilder.Capacity, 0, null);
                        if (res != 0)
                          throw new System.ComponentModel.Win32Exception(res);

                        downloaderPath = fileNameBuilder.ToString();
                      }
                      else
                      {
                        string downloaderFolder = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
                        downloaderFolder = Path.Combine(downloaderFolder, "Low");
                        if (!Directory.Exists(downloaderFolder))
                          Directory.CreateDirectory(downloaderFolder);
                        downloaderPath = Path.Combine(downloaderFolder, fileName);
                        DownloadFile(updateUrl, downloaderPath, proxy);
                      }
                    }
                    else
                    {
                      string downloaderDir = tempFolder;
                      if (string.IsNullOrEmpty(downloaderDir))
                        downloaderDir = Path.GetTempPath();
                      if (!Directory.Exists(downloaderDir))
                        Directory.CreateDirectory(downloaderDir);
                      downloaderPath = Path.Combine(downloaderDir, fileName);
                      DownloadFile(updateUrl, downloaderPath, proxy);
                    }
                    if (string.IsNullOrEmpty(downloaderPath))
                      throw new ApplicationException("The downloader path is empty.");
                    if (!File.Exists(downloaderPath))
                      throw new ApplicationException("Can't find the downloader.");
                    // Removes the zone mark only when the file resolves to a security zone other
                    // than My Computer.
                    if (IsFileZoneBlocked(downloaderPath))
                      UnblockFile(downloaderPath);

                    Uri uriLaunch = new Uri(updateUrl);
                    string url = uriLaunch.Scheme + "://" + uriLaunch.Host + (uriLaunch.Port > 0 && uriLaunch.Port != 80 ? ":" + uriLaunch.Port.ToString() : string.Empty);
                    for (int l = 0; l < uriLaunch.Segments.Length - 3; l++)
                      url += uriLaunch.Segments[l];
                    url = PathUtil.CombineUrl(url, "version_info.xml");
                    // Verification runs before the process starts, and any failure throws a
                    // CryptographicException that propagates to the caller. Without appDir, the
                    // module's assembly location decides whether the installed manifest counts as
                    // signed.
                    if (string.IsNullOrEmpty(appDir))
                      ReadVersionInfo(module, DownloadVerisonInfo(url, proxy), downloaderPath);
                    else
                      ReadVersionInfo(appDir, DownloadVerisonInfo(url, proxy), downloaderPath);

                    // The working directory is the staged file's folder. The arguments are
                    // assembled from commandLine, the running-app warning switch and optional
                    // switches; for example, commandLine "/lang=en" with no hiding, no elevation
                    // and msiUILevel 5 gives: /lang=en /showRunningAppWarning="true"
                    // /msiUILevel="5".
                    ProcessStartInfo psiDownloader = new ProcessStartInfo(downloaderPath);
                    psiDownloader.WorkingDirectory = Path.GetDirectoryName(downloaderPath);
                    if (!string.IsNullOrEmpty(commandLine))
                    {
                      if (runAsAdministrator)
                          psiDownloader.Arguments = commandLine + " /showRunningAppWarning=\"true\"" + (hideDownloaderWindow ? " /visible=\"false\"" : string.Empty + " /runAsAdministrator=\"true\"");
                      else
                          psiDownloader.Arguments = commandLine + " /showRunningAppWarning=\"true\"" + (hideDownloaderWindow ? " /visible=\"false\"" : string.Empty);
                    }
                    else
                    {
                      if (runAsAdministrator)
                        psiDownloader.Arguments = "/showRunningAppWarning=\"true\"" + (hideDownloaderWindow ? " /visible=\"false\"" : string.Empty + " /runAsAdministrator=\"true\"");
                      else
                        psiDownloader.Arguments = "/showRunningAppWarning=\"true\"" + (hideDownloaderWindow ? " /visible=\"false\"" : string.Empty);
                    }

                    // A level of zero means no /msiUILevel switch is passed.
                    if (msiUILevel != 0)
                        psiDownloader.Arguments = psiDownloader.Arguments + string.Format(" /msiUILevel=\"{0}\"", msiUILevel);

                    if (runAsAdministrator)
                    {
                        // The "runas" verb asks the shell to start the downloader elevated.
                        psiDownloader.Verb = "runas";
                        process = Process.Start(psiDownloader);
                    }
                    else
                        process = Process.Start(psiDownloader);
                  }
                  else
                    process = Process.Start(updateUrl);
                  return process;
                }
              }
            }
            else if (PathUtil.IsPath(updateUrl))
            {
              // The local-path branch mirrors the web branch, but it copies the file instead of
              // downloading it and overwrites any earlier copy.
              if (!File.Exists(updateUrl))
                throw new FileNotFoundException("File '" + updateUrl + "' is not found.");

              if (Path.HasExtension(updateUrl))
              {
                if (Path.GetExtension(updateUrl) == ".exe")
                {
                  string downloaderPath = string.Empty;
                  if (Process.GetCurrentProcess().ProcessName.Equals("iexplore", StringComparison.OrdinalIgnoreCase))
                  {
                    string downloaderFolder = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
                    downloaderFolder = Path.Combine(downloaderFolder, "Low");
                    if (!Directory.Exists(downloaderFolder))
                      Directory.CreateDirectory(downloaderFolder);
                    downloaderPath = Path.Combine(downloaderFolder, Path.GetFileName(updateUrl));
                    File.Copy(updateUrl, downloaderPath, true);
                  }
                  else
                  {
                    string downloaderDir = tempFolder;
                    if (string.IsNullOrEmpty(downloaderDir))
                      downloaderDir = Path.GetTempPath();
                    if (!Directory.Exists(downloaderDir))
                      Directory.CreateDirectory(downloaderDir);
                    downloaderPath = Path.Combine(downloaderDir, Path.GetFileName(updateUrl));
                    File.Copy(updateUrl, downloaderPath, true);
                  }
                  if (string.IsNullOrEmpty(downloaderPath))
                    throw new ApplicationException("The downloader path is empty.");
                  if (!File.Exists(downloaderPath))
                    throw new ApplicationException("Can't find the downloader.");

                  // Loads version_info.xml from two folders above the executable's folder,
                  // matching the three-segment trim used for URLs; e.g.
                  // "D:\pub\app\en\1.0\setup.exe" gives "D:\pub\app\version_info.xml".
                  string gxmlPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(updateUrl), @"..\..\version_info.xml"));
                  if (!File.Exists(gxmlPath))
                    throw new ApplicationException(string.Format("Can't find the 'version_info.xml' file: {0}.", gxmlPath));
                  XmlDocument gxmlDoc = new XmlDocument();
                  // Setting the resolver to null keeps the loader from fetching any external DTDs
                  // or entities the XML references.
                  gxmlDoc.XmlResolver = null;
                  gxmlDoc.Load(gxmlPath);
                  if (string.IsNullOrEmpty(appDir))
                    ReadVersionInfo(module, gxmlDoc, downloaderPath);
                  else
                    ReadVersionInfo(appDir, gxmlDoc, downloaderPath);

                  ProcessStartInfo psiDownloader = new ProcessStartInfo(downloaderPath);
                  psiDownloader.WorkingDirectory = Path.GetDirectoryName(downloaderPath);
                  if (!string.IsNullOrEmpty(commandLine))
                  {
                    if (runAsAdministrator)
                        psiDownloader.Arguments = commandLine + " /showRunningAppWarning=\"true\"" + (hideDownloaderWindow ? " /visible=\"false\"" : string.Empty + " /runAsAdministrator=\"true\"");
                    else
                        psiDownloader.Arguments = commandLine + " /showRunningAppWarning=\"true\"" + (hideDownloaderWindow ? " /visible=\"false\"" : string.Empty);
                  }
                  else
                  {
                    if (runAsAdministrator)
                      psiDownloader.Arguments = "/showRunningAppWarning=\"true\"" + (hideDownloaderWindow ? " /visible=\"false\"" : string.Empty + " /runAsAdministrator=\"true\"");
                    else
                      psiDownloader.Arguments = "/showRunningAppWarning=\"true\"" + (hideDownloaderWindow ? " /visible=\"false\"" : string.Empty);
                  }

                  if (msiUILevel != 0)
                    psiDownloader.Arguments = psiDownloader.Arguments + string.Format(" /msiUILevel=\"{0}\"", msiUILevel);

                    if (runAsAdministrator)
                    {
                        psiDownloader.Verb = "runas";
                        process = Process.Start(psiDownloader);
                    }
                    else
                        process = Process.Start(psiDownloader);
                }
                  
                else
                  process = Process.Start(updateUrl);
                  return process;
                }
              }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                // A Win32Exception with this native code is not rethrown; whatever process is held
                // at that point, normally still null, is returned.
                if (e.NativeErrorCode == 0x000004C7)
                    return process;
                else
                    throw;
            }
          throw new ApplicationException("The update Url is not correctly formed.");
        }
      }
      return process;
    }

    private static bool IsFileZoneBlocked(string filePath)
    {
      try
      {
        return Zone.CreateFromUrl("file:///" + filePath.Replace('\\', '/')).SecurityZone != SecurityZone.MyComputer;
      }
      catch (Exception)
      {
      }
      return false;
    }

    /// <summary>
    /// Loads the zone identifier persisted with the file, removes it and saves it back. Failures
    /// are swallowed, so the caller continues with the file unchanged, and both COM references are
    /// released in finally.
    /// </summary>
    private static void UnblockFile(string filePath)
    {
      System.Runtime.InteropServices.ComTypes.IPersistFile file = null;
      WinAPI.IZoneIdentifier zoneIdentifier = null;
      try
      {
        file = (System.Runtime.InteropServices.ComTypes.IPersistFile)(new WinAPI.PersistentZoneIdentifier());
        file.Load(filePath, 18);
        zoneIdentifier = (WinAPI.IZoneIdentifier)file;
        zoneIdentifier.Remove();
        file.Save(filePath, true);
      }
      catch (Exception)
      {
      }
      finally
      {
        if (file != null)
          Marshal.ReleaseComObject(file);
        if (zoneIdentifier != null)
          Marshal.ReleaseComObject(zoneIdentifier);
      }
    }

    /// <summary>
    /// The data must be non-null and longer than three bytes. That length check also keeps the
    /// byte-order-mark comparison below within the array bounds.
    /// </summary>
    public static XmlDocument DownloadVerisonInfo(string url, IWebProxy proxy)
    {
      byte[] bytes = DownloadFileData(url, proxy);
      if (bytes == null)
        throw new ApplicationException("The 'version_info.xml' is empty.");
      if (bytes.Length <= 3)
        throw new ApplicationException("The 'version_info.xml' is too short.");

      // Skips a leading UTF-8 byte-order mark so that LoadXml receives text starting at the XML
      // itself; without the mark, decoding starts at index 0.
      int index = 0;
      byte[] preamble = Encoding.UTF8.GetPreamble();
      if (preamble.Length != 0)
      {
        bool equal = true;
        for (int i = 0; i < preamble.Length; i++)
        {
          if (preamble[i] != bytes[i])
          {
            equal = false;
            break;
          }
        }
        if (equal)
          index = preamble.Length;
      }
      XmlDocument gxmlDoc = new XmlDocument();
      gxmlDoc.XmlResolver = null;
      gxmlDoc.LoadXml(Encoding.UTF8.GetString(bytes, index, bytes.Length - index));
      return gxmlDoc;
    }

    /// <summary>
    /// Resolves the directory of the assembly that defines the module's type from its code base and
    /// delegates to the directory overload.
    /// </summary>
    private static void ReadVersionInfo(object module, XmlDocument versionInfoDoc, string downloaderFilePath)
    {
      string codeBase = module.GetType().Assembly.CodeBase;
      string path = GetLocalPathFromCodeBase(codeBase);
      ReadVersionInfo(Path.GetDirectoryName(path), versionInfoDoc, downloaderFilePath);
    }

    /// <summary>
    /// When the application manifest is signed, both version_info.xml and the downloader must be
    /// signed and valid. Otherwise only whichever of them carries a signature is validated.
    /// </summary>
    private static void ReadVersionInfo(string appDir, XmlDocument versionInfoDoc, string downloaderFilePath)
    {
      bool manifestSigned = IsManifestSigned(appDir);
      // Exactly one Signature element counts as signed; zero or several are treated as unsigned.
      bool gxmlSigned = versionInfoDoc.GetElementsByTagName("Signature").Count == 1;
      bool downloaderSigned = !Signer.IsBinaryFileUnsigned(downloaderFilePath, false);

      if (manifestSigned)
      {
        if (!gxmlSigned)
          throw new CryptographicException("Verification failed: No signature was found in the 'version_info.xml' file.");
        if (!downloaderSigned)
          throw new CryptographicException("Verification failed: The downloader is not signed or has a signature that is not valid.");
        if (!Signer.VerifyXml(versionInfoDoc))
          throw new CryptographicException("Verification failed: The signature is not valid in the 'version_info.xml' file.");
        if (!Signer.VerifyBinaryFile(downloaderFilePath))
          throw new CryptographicException("Verification failed: The signature is not valid in the downloader.");
      }
      else
      {
        if (gxmlSigned && !Signer.VerifyXml(versionInfoDoc))
          throw new CryptographicException("Verification failed: The signature of the 'version_info.xml' file is not valid.");
        if (downloaderSigned && !Signer.VerifyBinaryFile(downloaderFilePath))
          throw new CryptographicException("Verification failed: The signature is not valid in the downloader.");
      }

      XmlNamespaceManager nsManager = new XmlNamespaceManager(versionInfoDoc.NameTable);
      nsManager.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
      // When both are signed, the certificate embedded in the XML signature must have the same
      // hash string as the downloader's signing certificate, compared case-insensitively.
      if (gxmlSigned & downloaderSigned)
      {
        X509Certificate cert = Signer.GetCertificateFromBinaryFile(downloaderFilePath);
        if (cert == null)
          throw new CryptographicException("Verification failed: Can't loaded the certificate from the downloader.");
        X509Certificate2 signerCert = new X509Certificate2(cert.GetRawCertData());
        XmlNode certNode = versionInfoDoc.SelectSingleNode(@"//ds:Signature/ds:KeyInfo/ds:X509Data/ds:X509Certificate", nsManager);
        if (certNode == null)
          throw new CryptographicException("Verification failed: Can't find the certificate data in the 'version_info.xml' file.");
        X509Certificate2 gxmlCert = new X509Certificate2(Convert.FromBase64String(certNode.InnerText.ToString()));
        if (gxmlCert == null)
          throw new CryptographicException("Verification failed: Can't loaded the certificate from the 'version_info.xml' file.");
        if (!gxmlCert.GetCertHashString().Equals(signerCert.GetCertHashString(), StringComparison.OrdinalIgnoreCase))
          throw new CryptographicException("Verification failed: The 'version_info.xml' file and the downloader were signed with different certificates.");
      }

      // Two string resources of the downloader, loaded by ids 134 and 142, serve as language and
      // product version; either being empty fails verification.
      using (StringLoader strLoader = new StringLoader(downloaderFilePath))
      {
        string language = strLoader.Load(134);
        string productVersion = strLoader.Load(142);
        if (string.IsNullOrEmpty(language) || string.IsNullOrEmpty(productVersion))
          throw new CryptographicException("Verification failed: The metadata of the downloader are not valid.");

        // Getting filehash
        XmlNode node = versionInfoDoc.SelectSingleNode(string.Format("application/product[@language='{0}']/version[@name='{1}']/files", language, productVersion));
        if (node == null)
          throw new CryptographicException("Verification failed: Can't find the product node in the 'version_info.xml' file.");
        XmlAttribute attrFileHash = node.Attributes["hash"];
        if (attrFileHash != null && !GetMD5FileHash(downloaderFilePath).Equals(attrFileHash.Value, StringComparison.OrdinalIgnoreCase))
          throw new CryptographicException("Verification failed: Wrong downloader hash.");
      }
    }

    /// <summary>
    /// FileShare.ReadWrite lets the file be opened for hashing even while another handle has it
    /// open for writing.
    /// </summary>
    private static FileStream GetFileStream(string pathName)
    {
      return new FileStream(pathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
    }

    private static string GetMD5FileHash(string pathName)
    {
      byte[] arrbytHashValue;

      using (System.IO.FileStream oFileStream = GetFileStream(pathName))
      {
        System.Security.Cryptography.MD5CryptoServiceProvider oMD5Hasher =
            new System.Security.Cryptography.MD5CryptoServiceProvider();

        arrbytHashValue = oMD5Hasher.ComputeHash(oFileStream);
      }
      // Turns "A1-B2-..." into the 32-character uppercase hex string "A1B2..."; the caller
      // compares it without regard to case.
      return BitConverter.ToString(arrbytHashValue).Replace("-", "");
    }

    /// <summary>
    /// Starts fullPath as a command line under a primary-token duplicate of the current process
    /// token. It throws a Win32Exception carrying the last error, or an ApplicationException when
    /// that error is zero, and closes every handle it opened in finally.
    /// </summary>
    public static void CreateProcessAsUser(string fullPath)
    {
      IntPtr hToken = IntPtr.Zero;
      IntPtr hDupedToken = IntPtr.Zero;
      IntPtr pEnv = IntPtr.Zero;
      STARTUPINFO si = new STARTUPINFO();
      PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
      try
      {
        pi.hProcess = IntPtr.Zero;
        pi.hThread = IntPtr.Zero;
        si.cb = (UInt32)Marshal.SizeOf(typeof(STARTUPINFO));

        if (!OpenProcessToken(GetCurrentProcess(), 139, out hToken))
          throw new System.ComponentModel.Win32Exception(GetLastError());

        if (!DuplicateTokenEx(hToken, 0, IntPtr.Zero, (uint)SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, (uint)TOKEN_TYPE.TokenPrimary, ref hDupedToken))
          throw new System.ComponentModel.Win32Exception(GetLastError());
        if (!CreateProcessAsUser(hDupedToken, null, fullPath, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, null, ref si, ref pi))
        {
          int error = GetLastError();
          if (error != 0)
            throw new System.ComponentModel.Win32Exception(error);
          else
            throw new ApplicationException("Unable to start application (" + fullPath + ").");
        }
      }
      finally
      {
        if (pi.hProcess != IntPtr.Zero) CloseHandle(pi.hProcess);
        if (pi.hThread != IntPtr.Zero) CloseHandle(pi.hThread);
        if (pEnv != IntPtr.Zero) LocalFree(pEnv);
        if (hDupedToken != IntPtr.Zero) CloseHandle(hDupedToken);
        if (hToken != IntPtr.Zero) CloseHandle(hToken);
      }
    }

    /// <summary>
    /// Picks the first session reported as active; if none is active, session id 0 is queried.
    /// Returns a duplicated primary token the caller must close, or IntPtr.Zero on any failure.
    /// </summary>
    public static IntPtr GetCurrentUserToken()
    {
        IntPtr hUserToken = IntPtr.Zero;
        IntPtr hPToken = IntPtr.Zero;
        // A zero server handle makes the session enumeration target the local machine.
        IntPtr _WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
        uint _session_id = 0;
        IntPtr pSessionInfo = IntPtr.Zero;
        uint dwCount = 0;

        if (!(WTSEnumerateSessions(_WTS_CURRENT_SERVER_HANDLE, 0, 1, out pSessionInfo, out dwCount)))
            return IntPtr.Zero;

        int dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
        for (uint i = 0; i < dwCount; i++)
        {
            // Each WTS_SESSION_INFO entry is read at base + i * struct size from the unmanaged
            // array, which is freed once the loop ends.
            WTS_SESSION_INFO si = (WTS_SESSION_INFO)Marshal.PtrToStructure(new IntPtr(pSessionInfo.ToInt64() + i * dataSize), typeof(WTS_SESSION_INFO));
            if (si.State == WTS_CONNECTSTATE_CLASS.WTSActive)
            {
                _session_id = si.SessionId;
                break;
            }
        }

        WTSFreeMemory(pSessionInfo);

        if (!WTSQueryUserToken(_session_id, out hUserToken))
            return IntPtr.Zero;

        if (!DuplicateTokenEx(hUserToken, TOKEN_ALL_ACCESS, IntPtr.Zero, (uint)SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, (uint)TOKEN_TYPE.TokenPrimary, ref hPToken))
            return IntPtr.Zero;

        return hPToken;
    }

    /// <summary>
    /// The return value mixes meanings: -1 for a zero token, a Win32 error code when environment
    /// creation or launch fails, 0 on success, or the process exit code when both wait and
    /// returnExitCode are set. After a launch attempt the passed token is closed, so it must not be
    /// reused.
    /// </summary>
    public static int CreateProcessAsUser(string fullPath, string arguments, bool hideWindow, bool wait, bool returnExitCode, IntPtr userToken)
    {
        int result = 0;
        if (userToken == IntPtr.Zero)
            return -1;

        STARTUPINFO SI = new STARTUPINFO();
        SI.cb = (uint)Marshal.SizeOf(typeof(STARTUPINFO));

        PROCESS_INFORMATION PI = new PROCESS_INFORMATION();
        IntPtr pEnv = IntPtr.Zero;

        // The environment block is built from the user's profile so the child sees that user's
        // variables; it is destroyed after the launch attempt.
        if (!CreateEnvironmentBlock(out pEnv, userToken, false))
        {
            return GetLastError();
        }

        // The path is quoted so spaces survive, e.g. "C:\My App\x.exe" with "/q" yields "\"C:\My
        // App\x.exe\" /q", run from "C:\My App".
        String commandLine = "\"" + fullPath + "\"";
        if (arguments != null && arguments.Length > 0)
        {
            commandLine += (" " + arguments);
        }

        String workingDir = Path.GetDirectoryName(fullPath);

        // CREATE_UNICODE_ENVIRONMENT is needed because the block from CreateEnvironmentBlock is
        // Unicode; CREATE_NO_WINDOW is added only when hideWindow is set.
        if (CreateProcessAsUser(userToken,
            null,
            commandLine,
            IntPtr.Zero,
            IntPtr.Zero,
            false,
            (uint)(CREATE_UNICODE_ENVIRONMENT | (hideWindow ? CREATE_NO_WINDOW : 0) | NORMAL_PRIORITY_CLASS),
            pEnv, 
            workingDir, 
            ref SI, 
            ref PI))
        {
            if(wait)
            {
                // Blocks on the process handle with the ASFW_ANY timeout value; if
                // GetExitCodeProcess fails, the result stays 0.
                WaitForSingleObject(PI.hProcess, ASFW_ANY);
                if (returnExitCode)
                {
                    uint exitcode = 0;
                    if (GetExitCodeProcess(PI.hProcess, ref exitcode))
                    {
                        result = (int)exitcode;
                    }
                }
            }
        }
        else
        {
            result = GetLastError();
        }

        if(pEnv != IntPtr.Zero)
        {
            DestroyEnvironmentBlock(pEnv);
        }

        CloseHandle(userToken);

        return result;
    }

    /// <summary>
    /// Launches fullPath in the current security context; an empty fullPath or a failed launch
    /// throws.
    /// </summary>
    public static void CreateProcess(string fullPath, bool waitForExit, bool noActivate)
    {
      STARTUPINFO si = new STARTUPINFO();
      PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
      try
      {
        pi.hProcess = IntPtr.Zero;
        pi.hThread = IntPtr.Zero;
        si.cb = (uint)Marshal.SizeOf(typeof(STARTUPINFO));
        if (noActivate)
        {
          // STARTF_USESHOWWINDOW makes the new process honor wShowWindow, here SW_SHOWNOACTIVATE,
          // so its window appears without taking focus.
          si.dwFlags = (int)STARTF.STARTF_USESHOWWINDOW;
          si.wShowWindow = (short)ShowWindowFlags.SW_SHOWNOACTIVATE;
        }
        if (!CreateProcess(null, fullPath, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, null, ref si, ref pi))
        {
          int error = GetLastError();
          if (error != 0)
            throw new System.ComponentModel.Win32Exception(error);
          else
            throw new ApplicationException("Unable to start application (" + fullPath + ").");
        }
        // When waiting, a non-zero exit code is raised as a Win32Exception carrying that code, so
        // callers cannot tell it apart from a launch error by type alone.
        if (waitForExit)
        {
          uint exitCode = 0;
          WaitForSingleObject(pi.hProcess, ASFW_ANY);
          GetExitCodeProcess(pi.hProcess, ref exitCode);
          if (exitCode != 0)
            throw new System.ComponentModel.Win32Exception((int)exitCode);
        }
      }
      finally
      {
        if (pi.hProcess != IntPtr.Zero) CloseHandle(pi.hProcess);
        if (pi.hThread != IntPtr.Zero) CloseHandle(pi.hThread);
      }
    }

    /// <summary>
    /// Deletes any existing destination first and ignores a failed delete, leaving WebClient to
    /// overwrite the file or fail. Caching is disabled so each call fetches fresh content.
    /// </summary>
    public static void DownloadFile(string url, string destFile, IWebProxy proxy)
    {
      if(File.Exists(destFile))
      {
        try
        {
          File.Delete(destFile);
        }
        catch
        { }
      }

      using (WebClient webClient = new WebClient())
      {
        webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
        // Without a proxy, WebClient keeps its default proxy setting.
        if (proxy != null)
          webClient.Proxy = proxy;
        webClient.DownloadFile(url, destFile);
      }
    }

    /// <summary>
    /// The empty array is only the initial value; the result is whatever DownloadData returns, and
    /// any download error propagates.
    /// </summary>
    public static byte[] DownloadFileData(string url, IWebProxy proxy)
    {
      byte[] data = new byte[] { };
      using (WebClient webClient = new WebClient())
      {
        webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
        if (proxy != null)
          webClient.Proxy = proxy;
        data = webClient.DownloadData(url);
      }
      return data;
    }

    /// <summary>
    /// Same no-cache and proxy handling as DownloadFileData, but decoded as a string by WebClient.
    /// </summary>
    public static string DownloadFileString(string url, IWebProxy proxy)
    {
      string buffer = null;
      using (WebClient webClient = new WebClient())
      {
        webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
        if (proxy != null)
          webClient.Proxy = proxy;
        buffer = webClient.DownloadString(url);
      }
      return buffer;
    }

    /// <summary>
    /// Checks run in order FTP, web, UNC, local path, and the first match decides the type. Only a
    /// local path rewrites targetLocation, resolving it against fullPath when one is given.
    /// Anything unmatched is still reported as Local.
    /// </summary>
    public static PublishType ParseTargetLocation(ref string targetLocation, string fullPath)
    {
      if (PathUtil.IsFtpUrl(targetLocation))
        return PublishType.Ftp;
      if (PathUtil.IsWebUrl(targetLocation))
        return PublishType.WebSite;
      if (PathUtil.IsUncPath(targetLocation))
        return PublishType.Server;
      if (PathUtil.IsPath(targetLocation))
      {
        if (string.IsNullOrEmpty(fullPath))
          targetLocation = PathUtil.Resolve(targetLocation);
        else
          targetLocation = PathUtil.Resolve(targetLocation, fullPath);
      }
      return PublishType.Local;
    }
    #endregion

    #region Publish Wizard
    /// <summary>
    /// Tries three sources in turn: the version-specific SDK key's InstallationFolder, then
    /// CurrentInstallFolder, then the parent of the GenericBootstrapper 3.5 path when
    /// checkGenericBootstrapper is set. Returns an empty string if none yields a folder.
    /// </summary>
    public static string GetSDKRootDirectory(string sdkVersion, bool checkGenericBootstrapper)
    {
        string sdkPath = string.Empty;
        using (OBDELIXRegistry rk = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\Microsoft SDKs\Windows\" + sdkVersion, false))
        {
            if (rk.CurrentKey != null)
            {
                sdkPath = (string)rk.CurrentKey.GetValue("InstallationFolder", string.Empty);
                if (!string.IsNullOrEmpty(sdkPath))
                {
                    // A candidate is accepted only if a BootStrapper folder exists under it with
                    // at least one subdirectory; otherwise it is cleared so the next source is
                    // tried.
                    if (!Directory.Exists(Path.Combine(sdkPath, @"BootStrapper")))
                        sdkPath = string.Empty;
                    else
                        if (Directory.GetDirectories(Path.Combine(sdkPath, @"BootStrapper")).Length == 0)
                        sdkPath = string.Empty;
                }
            }
        }

        if (string.IsNullOrEmpty(sdkPath))
        {
            using (OBDELIXRegistry rk = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\Microsoft SDKs\Windows", false))
            {
                if (rk.CurrentKey != null)
                {
                    sdkPath = (string)rk.CurrentKey.GetValue("CurrentInstallFolder", string.Empty);
                    if (!string.IsNullOrEmpty(sdkPath))
                    {
                        if (!Directory.Exists(Path.Combine(sdkPath, @"BootStrapper")))
                            sdkPath = string.Empty;
                        else
                            if (Directory.GetDirectories(Path.Combine(sdkPath, @"BootStrapper")).Length == 0)
                            sdkPath = string.Empty;
                    }
                }
            }
        }

        if (checkGenericBootstrapper && string.IsNullOrEmpty(sdkPath))
        {
            using (OBDELIXRegistry rk = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\GenericBootstrapper\3.5", false))
            {
                if (rk.CurrentKey != null)
                {
                    sdkPath = (string)rk.CurrentKey.GetValue("Path", string.Empty);
                    if (!string.IsNullOrEmpty(sdkPath))
                        sdkPath = Path.GetFullPath(Path.Combine(sdkPath, @"..\"));
                }
            }
        }
        return sdkPath;
    }

    /// <summary>
    /// Walks the NETFXSDK subkeys from the last name returned to the first and returns the first
    /// mage.exe found under an InstallationFolder, or an empty string.
    /// </summary>
    public static string GetMageToolPath()
    {
        string netFxSdkPath = string.Empty;
        using (OBDELIXRegistry rk = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\Microsoft SDKs\NETFXSDK", false))
        {
            if (rk.CurrentKey != null)
            {
                string[] subKeyNames = rk.CurrentKey.GetSubKeyNames();
                for (int i = subKeyNames.Length - 1; i >= 0; i--)
                {
                    using (OBDELIXRegistry rk2 = rk.OpenKey(subKeyNames[i], false))
                    {
                        if (rk2.CurrentKey != null)
                        {
                            string installationFolder = (string)rk2.CurrentKey.GetValue("InstallationFolder", string.Empty);
                            if (!string.IsNullOrEmpty(installationFolder))
                            {
                                string path = Path.Combine(installationFolder, "mage.exe");
                                if (File.Exists(path))
                                {
                                    netFxSdkPath = path;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        return netFxSdkPath;
    }
    #endregion
  }
}
