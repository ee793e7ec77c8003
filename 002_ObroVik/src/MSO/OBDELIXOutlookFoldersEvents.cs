namespace ObroVik.MSO
{
	/// <summary>The base of an add-in's class for the events of the subfolders of an Outlook folder.</summary>
	public abstract class OBDELIXOutlookFoldersEvents : OBDELIXModuleEvents
	{
		protected OBDELIXOutlookFoldersEvents(OBDELIXAddinModule module) : base(module)
		{
		}
	}
}
