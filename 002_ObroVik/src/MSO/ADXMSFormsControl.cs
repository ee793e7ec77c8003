using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>
	/// The common part of the MSForms controls a document module connects to on its sheet or
	/// document; ControlName names the OLE control there.
	/// </summary>
	[Designer("ObroVik.Design.ADXMSFormsControlDesigner, ObroVik.Design.2005")]
	public abstract class ADXMSFormsControl : Component
	{
		[Editor("ObroVik.Design.ADXMSFormsControlNameEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public string ControlName { get; set; } = string.Empty;

		/// <summary>The control's ProgID without version ("Forms.CommandButton" ...).</summary>
		public abstract string GetVersionIndependentProgID();
	}
}
