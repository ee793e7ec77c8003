namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Constants of the Win32 resource classes (VersionResource).
	/// </summary>
	internal static class ResourceUtil
	{
		/// <summary>
		/// The language-neutral id: a resource of any language is taken.
		/// </summary>
		public const ushort NEUTRALLANGID = 0;
	}
}
