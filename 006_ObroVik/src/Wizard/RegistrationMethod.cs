namespace ObroVik.Wizard
{
  /// <summary>
  /// How a package's location is written at registration: the assembly's CodeBase (a file path)
  /// or its name in the GAC.
  /// </summary>
  public enum RegistrationMethod
  {
    Default,
    CodeBase,
    Assembly
  }
}
