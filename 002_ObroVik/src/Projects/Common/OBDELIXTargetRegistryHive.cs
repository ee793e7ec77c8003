namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The registry view a key was opened in: the 32-bit or the 64-bit one.
	/// </summary>
	internal enum OBDELIXTargetRegistryHive
	{
		trh32Bits = 0,
		trh64Bits = 1
	}
}
