using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The events of the InfoPath application an add-in module handles.</summary>
	public class OBDELIXInfoPathAppEvents : OBDELIXBaseAppEvents
	{
		public OBDELIXInfoPathAppEvents()
		{
		}

		public OBDELIXInfoPathAppEvents(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string ClassName
		{
			get { return "Microsoft InfoPath Events"; }
		}
	}
}
