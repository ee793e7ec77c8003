namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The registry hive an OBDELIXRegistryKey is rooted in.
	/// </summary>
	internal enum OBDELIXRegistryRootKeys
	{
		rrkClassesRoot = 0,
		rrkCurrentUser = 1,
		rrkLocalMachine = 2,
		rrkUsers = 3,
		rrkCurrentConfig = 4
	}
}
