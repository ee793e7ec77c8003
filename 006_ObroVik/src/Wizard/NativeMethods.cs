namespace ObroVik.Wizard
{
  using System;
  using System.Windows.Forms;

  /// <summary>
  /// Error reporting of the package's resource and command code.
  /// </summary>
  internal static class NativeMethods
  {
    /// <summary>
    /// Shows the error to the user, owned by the given window (the IDE main window).
    /// </summary>
    public static void DoError(IWin32Window owner, Exception ex)
    {
      MessageBox.Show(owner, ex.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
  }
}
