namespace ObroVik.MSO
{
	/// <summary>The base of an add-in's class for the events of an Outlook item.</summary>
	public abstract class OBDELIXOutlookItemEvents : OBDELIXModuleEvents
	{
		protected OBDELIXOutlookItemEvents(OBDELIXAddinModule module) : base(module)
		{
		}
	}
}
