namespace ObroVik.MSI
{
    /// <summary>
    /// The numeric id of a Win32 resource.
    /// </summary>
    internal class ResourceId
    {
        public ResourceId(uint id)
        {
            Id = id;
        }

        public uint Id { get; private set; }
    }
}
