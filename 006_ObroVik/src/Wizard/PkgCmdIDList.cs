namespace ObroVik.Wizard
{
  /// <summary>
  /// Command IDs of the package's command set (GuidList.guidOBDELIXPackageCmdSet): the project
  /// context-menu commands, their "Case" twins on the solution-explorer project node, and the
  /// designer commands the package passes to the active module designer
  /// (QueryCommandStatus/VerbCommandExecute; the designers answer 0x0108..0x0128).
  /// </summary>
  internal static class PkgCmdIDList
  {
    public const uint cmdRegisterInVisualStudio = 0x0100;
    public const uint cmdUnregisterFromVisualStudio = 0x0101;
    public const uint cmdCreateWebSetup = 0x0102;
    public const uint cmdSignAssemblies = 0x0103;
    public const uint cmdCreateMSI = 0x0104;

    public const uint cmdRegisterInVisualStudioCase = 0x0200;
    public const uint cmdUnregisterFromVisualStudioCase = 0x0201;
    public const uint cmdCreateWebSetupCase = 0x0202;
    public const uint cmdSignAssembliesCase = 0x0203;
    public const uint cmdCreateSetup4VS2017Case = 0x0204;

    public const uint cmd_adxnet_wizard = 0x0108;
    public const uint cmd_adxnet_wizard1 = 0x0109;
    public const uint cmd_adxnet_wizard2 = 0x0110;
    public const uint cmd_adxnet_wizard3 = 0x0111;
    public const uint cmd_adxnet_wizard4 = 0x0112;
    public const uint cmd_adxnet_wizard5 = 0x0113;
    public const uint cmd_adxnet_wizard6 = 0x0114;
    public const uint cmd_adxnet_wizard7 = 0x0115;
    public const uint cmd_adxnet_wizard8 = 0x0116;
    public const uint cmd_adxnet_wizard9 = 0x0117;
    public const uint cmd_adxnet_wizard10 = 0x0118;
    public const uint cmd_adxnet_wizard11 = 0x0119;
    public const uint cmd_adxnet_wizard12 = 0x0120;
    public const uint cmd_adxnet_wizard13 = 0x0121;
    public const uint cmd_adxnet_wizard14 = 0x0122;
    public const uint cmd_adxnet_wizard15 = 0x0123;
    public const uint cmd_adxnet_wizard16 = 0x0124;
    public const uint cmd_adxnet_wizard17 = 0x0125;
    public const uint cmd_adxnet_wizard18 = 0x0126;
    public const uint cmd_adxnet_wizard19 = 0x0127;
    public const uint cmd_adxnet_wizard20 = 0x0128;
  }
}
