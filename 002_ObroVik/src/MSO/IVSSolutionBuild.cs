namespace ObroVik.MSO
{
	/// <summary>The build settings of a Visual Studio solution (EnvDTE.SolutionBuild).</summary>
	public interface IVSSolutionBuild
	{
		EnvDTE.SolutionConfiguration ActiveConfiguration { get; }
	}
}
