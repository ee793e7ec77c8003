using System.ComponentModel;
using System.ComponentModel.Design;

namespace ObroVik.RTD
{
	/// <summary>
	/// The Excel RTD server module: the root component an RTD server project designs; its
	/// topics (ADXRTDTopic) sit in its container.
	/// </summary>
	[Designer("ObroVik.Design.ADXRTDServerModuleDesigner, ObroVik.Design.2005", typeof(IRootDesigner))]
	public class ADXRTDServerModule : Component
	{
		public ADXRTDServerModule()
		{
		}

		public ADXRTDServerModule(IContainer container) : this()
		{
			container.Add(this);
		}
	}
}
