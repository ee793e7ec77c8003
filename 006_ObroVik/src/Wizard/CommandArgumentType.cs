namespace ObroVik.Wizard
{
    /// <summary>
    /// How often a command argument may be given (CommandArgumentAttribute).
    /// </summary>
    internal enum CommandArgumentType
    {
        AtMostOnce
    }
}
