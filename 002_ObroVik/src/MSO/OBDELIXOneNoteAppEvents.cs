using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The events of the OneNote application an add-in module handles.</summary>
	public class OBDELIXOneNoteAppEvents : OBDELIXBaseAppEvents
	{
		public OBDELIXOneNoteAppEvents()
		{
		}

		public OBDELIXOneNoteAppEvents(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string ClassName
		{
			get { return "Microsoft OneNote Events"; }
		}
	}
}
