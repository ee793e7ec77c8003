namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The kind of runtime a project's module targets. The registrar chooses its registration by
	/// it; it crosses AppDomains as an int (Registrator.RegisterAssembly).
	/// </summary>
	public enum OBDELIXRuntimeType
	{
		Unknown = 0,
		Office = 1,
		VSTOCompatible = 2,
		InternetExplorer = 3,
		IEBrokerApp = 4
	}
}
