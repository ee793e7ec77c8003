namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The persistence modes of MsiOpenDatabase (MSIDBOPEN_*) the publish form uses.
    /// </summary>
    internal enum MsiDbPersistMode
    {
        ReadOnly = 0
    }
}
