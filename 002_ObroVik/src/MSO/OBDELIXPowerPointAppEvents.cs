using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The events of the PowerPoint application an add-in module handles.</summary>
	public class OBDELIXPowerPointAppEvents : OBDELIXBaseAppEvents
	{
		public OBDELIXPowerPointAppEvents()
		{
		}

		public OBDELIXPowerPointAppEvents(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string ClassName
		{
			get { return "Microsoft PowerPoint Events"; }
		}
	}
}
