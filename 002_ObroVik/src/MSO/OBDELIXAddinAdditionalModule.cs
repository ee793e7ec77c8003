using System.ComponentModel;
using System.ComponentModel.Design;

namespace ObroVik.MSO
{
	/// <summary>An additional module of a COM add-in: more command bars and ribbon components, designed on their own.</summary>
	[Designer("ObroVik.Design.AddinContainerDesigner, ObroVik.Design.2005", typeof(IRootDesigner))]
	public class OBDELIXAddinAdditionalModule : Component
	{
		public OBDELIXAddinAdditionalModule()
		{
		}

		public OBDELIXAddinAdditionalModule(IContainer container) : this()
		{
			container.Add(this);
		}
	}
}
