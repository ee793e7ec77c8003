namespace ObroVik.Projects.Common
{
    /// <summary>
    /// Summary information property ids (PID_*) the publish form reads from an .msi.
    /// </summary>
    internal enum PropertyId : uint
    {
        PID_CODEPAGE = 1,
        PID_AUTHOR = 4,
        PID_COMMENTS = 6,
        PID_TEMPLATE = 7,
        PID_REVNUMBER = 9
    }
}
