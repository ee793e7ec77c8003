namespace ObroVik.Wizard
{
  /// <summary>
  /// The Visual Studio edition the wizard runs in, from DTE.Edition; None (no Express edition
  /// named) is the full version.
  /// </summary>
  internal enum VSHostEdition
  {
    None = 0,
    FullVersion = None,
    VCSharpExpress = 1,
    VBExpress = 2,
    DesktopExpress = 3
  }
}
