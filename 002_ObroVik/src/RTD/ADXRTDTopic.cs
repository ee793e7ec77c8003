using System.ComponentModel;

namespace ObroVik.RTD
{
	/// <summary>A topic of an RTD server module: the strings an RTD formula names it by.</summary>
	[Designer("ObroVik.Design.ADXRTDTopicDesigner, ObroVik.Design.2005")]
	public class ADXRTDTopic : Component
	{
		public ADXRTDTopic()
		{
		}

		public ADXRTDTopic(IContainer container) : this()
		{
			container.Add(this);
		}
	}
}
