using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The MSForms Label control (Forms.Label) on a document module's sheet or document.</summary>
	public class ADXMSFormsLabelControl : ADXMSFormsControl
	{
		public ADXMSFormsLabelControl()
		{
		}

		public ADXMSFormsLabelControl(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string GetVersionIndependentProgID()
		{
			return "Forms.Label";
		}
	}
}
