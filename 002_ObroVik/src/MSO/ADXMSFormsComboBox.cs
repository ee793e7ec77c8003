using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The MSForms ComboBox control (Forms.ComboBox) on a document module's sheet or document.</summary>
	public class ADXMSFormsComboBox : ADXMSFormsControl
	{
		public ADXMSFormsComboBox()
		{
		}

		public ADXMSFormsComboBox(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string GetVersionIndependentProgID()
		{
			return "Forms.ComboBox";
		}
	}
}
