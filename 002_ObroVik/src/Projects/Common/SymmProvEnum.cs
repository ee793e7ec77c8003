namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The symmetric algorithm a Crypto instance encrypts with.
    /// </summary>
    internal enum SymmProvEnum
    {
        DES,
        RC2,
        Rijndael
    }
}
