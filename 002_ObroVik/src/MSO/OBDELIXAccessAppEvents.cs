using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The events of the Access application an add-in module handles.</summary>
	public class OBDELIXAccessAppEvents : OBDELIXBaseAppEvents
	{
		public OBDELIXAccessAppEvents()
		{
		}

		public OBDELIXAccessAppEvents(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string ClassName
		{
			get { return "Microsoft Access Events"; }
		}
	}
}
