/*
 * Binds a document module to one worksheet. The workbook goes in Document and the sheet name in
 * Worksheet, while the marking property id and value are inherited from OBDELIXDocumentModule.
 */
using System.ComponentModel;
using System.ComponentModel.Design;

namespace ObroVik.MSO
{
	/// <summary>A module bound to a worksheet of an Excel workbook; it designs the sheet's MSForms controls.</summary>
	[Designer("ObroVik.Design.MSFormsExcelDesigner, ObroVik.Design.2005", typeof(IRootDesigner))]
	public class OBDELIXExcelSheetModule : OBDELIXDocumentModule
	{
		public OBDELIXExcelSheetModule()
		{
		}

		public OBDELIXExcelSheetModule(IContainer container) : base(container)
		{
		}

		/// <summary>
		/// Document is redeclared with new so the workbook name editor applies. Get and set pass
		/// straight to the base property, so GetDocumentName returns the same value, but code
		/// holding an OBDELIXDocumentModule reference sees the base attributes.
		/// </summary>
		[Editor("ObroVik.Design.OBDELIXExcelWorkbookNameEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[TypeConverter("ObroVik.Extensions.Design.OBDELIXForCheckingPurposesConverter, ObroVik.Design.2005")]
		public new string Document
		{
			get { return base.Document; }
			set { base.Document = value; }
		}

		[Editor("ObroVik.Design.OBDELIXExcelWorksheetNameEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[TypeConverter("ObroVik.Extensions.Design.OBDELIXForCheckingPurposesConverter, ObroVik.Design.2005")]
		public string Worksheet { get; set; } = string.Empty;
	}
}
