namespace ObroVik.Deployment.Vista
{
    /// <summary>
    /// Data types of summary information properties, numbered as the COM VARENUM.
    /// </summary>
    internal enum VariantType : uint
    {
        Empty = 0
    }
}
