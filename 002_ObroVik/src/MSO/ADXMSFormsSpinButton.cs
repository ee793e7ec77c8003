using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The MSForms SpinButton control (Forms.SpinButton) on a document module's sheet or document.</summary>
	public class ADXMSFormsSpinButton : ADXMSFormsControl
	{
		public ADXMSFormsSpinButton()
		{
		}

		public ADXMSFormsSpinButton(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string GetVersionIndependentProgID()
		{
			return "Forms.SpinButton";
		}
	}
}
