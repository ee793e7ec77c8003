namespace ObroVik.Wizard
{
    /// <summary>
    /// The processor architectures a ClickOnce manifest can name (-Processor / -p). The first four
    /// are the supported ones that the generator lists in its error message.
    /// </summary>
    internal enum Processors
    {
        msil,
        x86,
        amd64,
        ia64,
        Undefined
    }
}
