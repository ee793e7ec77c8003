using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The MSForms Image control (Forms.Image) on a document module's sheet or document.</summary>
	public class ADXMSFormsImage : ADXMSFormsControl
	{
		public ADXMSFormsImage()
		{
		}

		public ADXMSFormsImage(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string GetVersionIndependentProgID()
		{
			return "Forms.Image";
		}
	}
}
