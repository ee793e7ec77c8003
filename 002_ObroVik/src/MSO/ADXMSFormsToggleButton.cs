using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The MSForms ToggleButton control (Forms.ToggleButton) on a document module's sheet or document.</summary>
	public class ADXMSFormsToggleButton : ADXMSFormsControl
	{
		public ADXMSFormsToggleButton()
		{
		}

		public ADXMSFormsToggleButton(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string GetVersionIndependentProgID()
		{
			return "Forms.ToggleButton";
		}
	}
}
