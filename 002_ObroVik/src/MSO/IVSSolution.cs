namespace ObroVik.MSO
{
	/// <summary>The Visual Studio solution (EnvDTE.Solution), for its build settings.</summary>
	public interface IVSSolution
	{
		IVSSolutionBuild SolutionBuild { get; }
	}
}
