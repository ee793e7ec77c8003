namespace ObroVik.MSO
{
	/// <summary>A property of a Visual Studio project (EnvDTE.Property).</summary>
	public interface IVSProperty
	{
		string Name { get; }
		object Value { get; set; }
	}
}
