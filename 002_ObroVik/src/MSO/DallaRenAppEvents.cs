using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The events of the Project application an add-in module handles.</summary>
	public class DallaRenAppEvents : OBDELIXBaseAppEvents
	{
		public DallaRenAppEvents()
		{
		}

		public DallaRenAppEvents(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string ClassName
		{
			get { return "Microsoft Project Events"; }
		}
	}
}
