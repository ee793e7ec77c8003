using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The events of the MapPoint application an add-in module handles.</summary>
	public class OBDELIXMapPointAppEvents : OBDELIXBaseAppEvents
	{
		public OBDELIXMapPointAppEvents()
		{
		}

		public OBDELIXMapPointAppEvents(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string ClassName
		{
			get { return "Microsoft MapPoint Events"; }
		}
	}
}
