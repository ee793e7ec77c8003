namespace ObroVik.MSO
{
	/// <summary>The properties of a Visual Studio project (EnvDTE.Properties), one-based.</summary>
	public interface IVSProperties
	{
		int Count { get; }
		IVSProperty Item(object index);
	}
}
