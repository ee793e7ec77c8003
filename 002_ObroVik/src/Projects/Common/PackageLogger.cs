namespace ObroVik.Projects.Common
{
  using System;
  using System.IO;
  using System.Windows.Forms;

  /// <summary>
  /// Error log of the Visual Studio side (package, wizards, registrar, sign dialog): each error is
  /// appended to a log file in the temp folder and shown to the user.
  /// </summary>
  internal static class PackageLogger
  {
    private static readonly object sync = new object();
    private static string logFile;

    /// <summary>
    /// Opens the log for this session (once): it is the file ObroVik.log in the temp folder, and a
    /// session line is added to it.
    /// </summary>
    public static void Initialize()
    {
      lock (sync)
      {
        if (logFile != null)
          return;
        logFile = Path.Combine(Path.GetTempPath(), "ObroVik.log");
        Write(string.Format("--- {0:u} {1} ---", DateTime.Now, AppDomain.CurrentDomain.FriendlyName));
      }
    }

    /// <summary>
    /// Writes the exception to the log and shows its message, owned by the given window when it has
    /// one (a designer's registrar has no window handle before it has a project).
    /// </summary>
    public static void LogAndMessage(IWin32Window owner, Exception ex)
    {
      Initialize();
      lock (sync)
        Write(string.Format("{0:u} {1}", DateTime.Now, ex));
      if (owner == null || owner.Handle == IntPtr.Zero)
        owner = null;
      MessageBox.Show(owner, ex.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    private static void Write(string text)
    {
      try
      {
        File.AppendAllText(logFile, text + Environment.NewLine);
      }
      catch (IOException)
      {
      }
      catch (UnauthorizedAccessException)
      {
      }
    }
  }
}
