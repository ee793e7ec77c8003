using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The MSForms TextBox control (Forms.TextBox) on a document module's sheet or document.</summary>
	public class ADXMSFormsTextBox : ADXMSFormsControl
	{
		public ADXMSFormsTextBox()
		{
		}

		public ADXMSFormsTextBox(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string GetVersionIndependentProgID()
		{
			return "Forms.TextBox";
		}
	}
}
