namespace ObroVik.MSO
{
	/// <summary>The custom task panes of an add-in module (OBDELIXAddinModule.TaskPanes); the registrar registers each ControlProgID.</summary>
	public class OBDELIXTaskPaneCollection : OBDELIXComponentCollection<OBDELIXAddinModule, OBDELIXTaskPane>
	{
		public OBDELIXTaskPaneCollection(OBDELIXAddinModule owner) : base(owner)
		{
		}
	}
}
