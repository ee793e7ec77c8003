using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The events of the Word application an add-in module handles.</summary>
	public class OBDELIXWordAppEvents : OBDELIXBaseAppEvents
	{
		public OBDELIXWordAppEvents()
		{
		}

		public OBDELIXWordAppEvents(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string ClassName
		{
			get { return "Microsoft Word Events"; }
		}
	}
}
