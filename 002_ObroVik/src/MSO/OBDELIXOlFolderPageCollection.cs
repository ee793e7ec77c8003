namespace ObroVik.MSO
{
	/// <summary>The Outlook folder property pages of an add-in module (OBDELIXAddinModule.FolderPages).</summary>
	public class OBDELIXOlFolderPageCollection : OBDELIXComponentCollection<OBDELIXAddinModule, OBDELIXOlFolderPage>
	{
		public OBDELIXOlFolderPageCollection(OBDELIXAddinModule owner) : base(owner)
		{
		}
	}
}
