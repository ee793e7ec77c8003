namespace ObroVik.Deployment.Vista
{
    /// <summary>
    /// The predefined persistence modes of MsiOpenDatabase (MSIDBOPEN_*). ReadOnly writes nothing
    /// back; Transact keeps changes until MsiDatabaseCommit.
    /// </summary>
    internal enum MsiDbPersistMode
    {
        ReadOnly = 0,
        Transact = 1
    }
}
