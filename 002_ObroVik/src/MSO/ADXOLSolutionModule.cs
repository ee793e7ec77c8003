using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>An Outlook solution module: folders in the Outlook navigation pane (Outlook 2010 and later).</summary>
	public class ADXOLSolutionModule : Component
	{
		public ADXOLSolutionModule()
		{
		}

		public ADXOLSolutionModule(IContainer container) : this()
		{
			container.Add(this);
		}
	}
}
