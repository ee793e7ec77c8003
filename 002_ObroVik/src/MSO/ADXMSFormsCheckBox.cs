using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The MSForms CheckBox control (Forms.CheckBox) on a document module's sheet or document.</summary>
	public class ADXMSFormsCheckBox : ADXMSFormsControl
	{
		public ADXMSFormsCheckBox()
		{
		}

		public ADXMSFormsCheckBox(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string GetVersionIndependentProgID()
		{
			return "Forms.CheckBox";
		}
	}
}
