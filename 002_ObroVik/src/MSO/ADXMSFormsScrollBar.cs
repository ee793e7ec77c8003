using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The MSForms ScrollBar control (Forms.ScrollBar) on a document module's sheet or document.</summary>
	public class ADXMSFormsScrollBar : ADXMSFormsControl
	{
		public ADXMSFormsScrollBar()
		{
		}

		public ADXMSFormsScrollBar(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string GetVersionIndependentProgID()
		{
			return "Forms.ScrollBar";
		}
	}
}
