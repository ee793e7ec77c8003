using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>Gives the add-in Outlook's MAPI store events.</summary>
	public class ADXMAPIManager : Component
	{
		public ADXMAPIManager()
		{
		}

		public ADXMAPIManager(IContainer container) : this()
		{
			container.Add(this);
		}
	}
}
