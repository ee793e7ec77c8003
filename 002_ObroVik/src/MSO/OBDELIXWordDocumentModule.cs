/*
 * Word document module, designed by the MSForms Word root designer, whose Document property adds a
 * document-name editor and converter to the base's value.
 */
using System.ComponentModel;
using System.ComponentModel.Design;

namespace ObroVik.MSO
{
	/// <summary>A module bound to a Word document or template; it designs the document's MSForms controls.</summary>
	[Designer("ObroVik.Design.MSFormsWordDesigner, ObroVik.Design.2005", typeof(IRootDesigner))]
	public class OBDELIXWordDocumentModule : OBDELIXDocumentModule
	{
		public OBDELIXWordDocumentModule()
		{
		}

		public OBDELIXWordDocumentModule(IContainer container) : base(container)
		{
		}

		[Editor("ObroVik.Design.OBDELIXWordDocumentNameEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[TypeConverter("ObroVik.Extensions.Design.OBDELIXForCheckingPurposesConverter, ObroVik.Design.2005")]
		public new string Document
		{
			// Both accessors go to the base property, so code holding the base type sees the same
			// value.
			get { return base.Document; }
			set { base.Document = value; }
		}
	}
}
