using System.ComponentModel;
using System.ComponentModel.Design;

namespace ObroVik.MSO
{
	/// <summary>An add-in module made for Excel (the wizard's Excel add-in item derives from it).</summary>
	[Designer("ObroVik.Design.ExcelAddinModuleDesigner, ObroVik.Design.2005", typeof(IRootDesigner))]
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
