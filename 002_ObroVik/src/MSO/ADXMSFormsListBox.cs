using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The MSForms ListBox control (Forms.ListBox) on a document module's sheet or document.</summary>
	public class ADXMSFormsListBox : ADXMSFormsControl
	{
		public ADXMSFormsListBox()
		{
		}

		public ADXMSFormsListBox(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string GetVersionIndependentProgID()
		{
			return "Forms.ListBox";
		}
	}
}
