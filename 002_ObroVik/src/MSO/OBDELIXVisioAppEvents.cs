using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The events of the Visio application an add-in module handles.</summary>
	public class OBDELIXVisioAppEvents : OBDELIXBaseAppEvents
	{
		public OBDELIXVisioAppEvents()
		{
		}

		public OBDELIXVisioAppEvents(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string ClassName
		{
			get { return "Microsoft Visio Events"; }
		}
	}
}
