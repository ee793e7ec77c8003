using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The events of the Excel application an add-in module handles.</summary>
	public class OBDELIXExcelAppEvents : OBDELIXBaseAppEvents
	{
		public OBDELIXExcelAppEvents()
		{
		}

		public OBDELIXExcelAppEvents(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string ClassName
		{
			get { return "Microsoft Excel Events"; }
		}
	}
}
