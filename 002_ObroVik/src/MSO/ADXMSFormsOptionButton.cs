using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The MSForms OptionButton control (Forms.OptionButton) on a document module's sheet or document.</summary>
	public class ADXMSFormsOptionButton : ADXMSFormsControl
	{
		public ADXMSFormsOptionButton()
		{
		}

		public ADXMSFormsOptionButton(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string GetVersionIndependentProgID()
		{
			return "Forms.OptionButton";
		}
	}
}
