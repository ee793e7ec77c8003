namespace ObroVik.MSO
{
	/// <summary>The base of an add-in's class for the events of an Excel worksheet.</summary>
	public abstract class OBDELIXExcelWorksheetEvents : OBDELIXModuleEvents
	{
		protected OBDELIXExcelWorksheetEvents(OBDELIXAddinModule module) : base(module)
		{
		}
	}
}
