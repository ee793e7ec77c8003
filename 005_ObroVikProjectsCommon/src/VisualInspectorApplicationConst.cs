namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The host application flags of an add-in's SupportedApps (the same bits as
    /// Utilities.AppPlatform), named as the publish form composes its supported-applications string.
    /// </summary>
    internal enum VisualInspectorApplicationConst
    {
        Excel = 0x1,
        Word = 0x2,
        Outlook = 0x4,
        PowerPoint = 0x8,
        Access = 0x10,
        Project = 0x20,
        FrontPage = 0x40,
        MapPoint = 0x80,
        Visio = 0x100,
        Publisher = 0x200,
        InfoPath = 0x400,
        InternetExplorer = 0x1000
    }
}
