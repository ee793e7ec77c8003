namespace ObroVik.MSO
{
	/// <summary>
	/// The common part of the event classes an add-in project adds (Excel worksheet, Outlook
	/// items, folders and item events): each belongs to the add-in module that connects it.
	/// </summary>
	public abstract class OBDELIXModuleEvents
	{
		protected OBDELIXModuleEvents(OBDELIXAddinModule module)
		{
			this.Module = module;
		}

		public OBDELIXAddinModule Module { get; private set; }
	}
}
