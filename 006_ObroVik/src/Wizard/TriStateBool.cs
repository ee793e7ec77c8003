namespace ObroVik.Wizard
{
    /// <summary>
    /// A command option that may be left out (Undefined), or given as true or false.
    /// </summary>
    internal enum TriStateBool
    {
        Undefined,
        True,
        False
    }
}
