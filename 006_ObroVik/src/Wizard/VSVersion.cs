namespace ObroVik.Wizard
{
  /// <summary>
  /// Visual Studio versions by major version number.
  /// </summary>
  internal enum VSVersion
  {
    VS2022 = 17
  }
}
