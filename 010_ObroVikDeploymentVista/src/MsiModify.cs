namespace ObroVik.Deployment.Vista
{
    /// <summary>
    /// Modes of MsiViewModify (MSIMODIFY_*). Replace writes a fetched record back to its row.
    /// </summary>
    internal enum MsiModify
    {
        Replace = 4
    }
}
