namespace ObroVik.MSO
{
	/// <summary>The additional modules an add-in module loads (OBDELIXAddinModule.Modules).</summary>
	public class OBDELIXAddinAdditionalModuleCollection : OBDELIXComponentCollection<OBDELIXAddinModule, OBDELIXAddinAdditionalModuleItem>
	{
		public OBDELIXAddinAdditionalModuleCollection(OBDELIXAddinModule owner) : base(owner)
		{
		}
	}
}
