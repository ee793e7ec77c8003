namespace ObroVik.Projects.Common
{
    /// <summary>
    /// Data types of summary information properties, numbered as the COM VARENUM.
    /// </summary>
    internal enum VariantType : uint
    {
        Empty = 0,
        I2 = 2,
        LPStr = 30
    }
}
