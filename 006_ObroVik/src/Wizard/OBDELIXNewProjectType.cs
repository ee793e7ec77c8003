namespace ObroVik.Wizard
{
  /// <summary>
  /// The kind of project the new-project wizard makes, chosen by the .vsz WIZARD_NAME.
  /// </summary>
  internal enum OBDELIXNewProjectType
  {
    Addin,
    RTDServer,
    SmartTags,
    XLLAddin,
    Deployment,
    COMAddin
  }
}
