using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The events of the FrontPage application an add-in module handles.</summary>
	public class OBDELIXFrontPageAppEvents : OBDELIXBaseAppEvents
	{
		public OBDELIXFrontPageAppEvents()
		{
		}

		public OBDELIXFrontPageAppEvents(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string ClassName
		{
			get { return "Microsoft FrontPage Events"; }
		}
	}
}
