using System.ComponentModel;
using System.ComponentModel.Design;

namespace ObroVik.MSO
{
	/// <summary>An additional module of an XLL add-in: more function categories, designed on their own.</summary>
	[Designer("ObroVik.Design.XLLContainerDesigner, ObroVik.Design.2005", typeof(IRootDesigner))]
	public class ADXXLLAdditionalModule : Component
	{
		public ADXXLLAdditionalModule()
		{
		}

		public ADXXLLAdditionalModule(IContainer container) : this()
		{
			container.Add(this);
		}
	}
}
