using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>An add-in module made for Excel (the wizard's Excel add-in item derives from it).</summary>
	public class OBDELIXExcelAddinModule : OBDELIXAddinModule
	{
		public OBDELIXExcelAddinModule()
		{
		}

		public OBDELIXExcelAddinModule(IContainer container) : base(container)
		{
		}
	}
}
