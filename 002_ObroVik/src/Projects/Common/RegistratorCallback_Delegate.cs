namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Called by the registrar with true when a build starts and false when it is done.
	/// </summary>
	public delegate void RegistratorCallback_Delegate(bool busy);
}
