namespace ObroVik.Projects.VisualDesigner
{
	/// <summary>
	/// The ribbon surface VisualDesigner names in a using alias (RibbonSurface); the designer uses
	/// no member of it.
	/// </summary>
	internal class RibbonSurface
	{
	}
}
