using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The MSForms CommandButton control (Forms.CommandButton) on a document module's sheet or document.</summary>
	public class ADXMSFormsCommandButton : ADXMSFormsControl
	{
		public ADXMSFormsCommandButton()
		{
		}

		public ADXMSFormsCommandButton(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string GetVersionIndependentProgID()
		{
			return "Forms.CommandButton";
		}
	}
}
