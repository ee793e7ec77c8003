using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The events of the Outlook application an add-in module handles.</summary>
	public class OBDELIXOutlookAppEvents : OBDELIXBaseAppEvents
	{
		public OBDELIXOutlookAppEvents()
		{
		}

		public OBDELIXOutlookAppEvents(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string ClassName
		{
			get { return "Microsoft Outlook Events"; }
		}
	}
}
