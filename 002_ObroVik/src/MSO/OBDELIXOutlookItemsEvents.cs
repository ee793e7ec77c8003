namespace ObroVik.MSO
{
	/// <summary>The base of an add-in's class for the events of the items of an Outlook folder.</summary>
	public abstract class OBDELIXOutlookItemsEvents : OBDELIXModuleEvents
	{
		protected OBDELIXOutlookItemsEvents(OBDELIXAddinModule module) : base(module)
		{
		}
	}
}
