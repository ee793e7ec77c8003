namespace ObroVik.MSO
{
	/// <summary>The members of a Visual Studio project (EnvDTE.Project) the add-in module designer reads.</summary>
	public interface IVSProject
	{
		string Kind { get; }
		string FullName { get; }
		object Object { get; }
		IVSProperties Properties { get; }
		EnvDTE.ConfigurationManager ConfigurationManager { get; }
		void Save(string fileName);
	}
}
