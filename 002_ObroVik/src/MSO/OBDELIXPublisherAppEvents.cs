using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The events of the Publisher application an add-in module handles.</summary>
	public class OBDELIXPublisherAppEvents : OBDELIXBaseAppEvents
	{
		public OBDELIXPublisherAppEvents()
		{
		}

		public OBDELIXPublisherAppEvents(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string ClassName
		{
			get { return "Microsoft Publisher Events"; }
		}
	}
}
