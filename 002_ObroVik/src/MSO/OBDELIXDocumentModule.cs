using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>
	/// The common part of the Excel sheet and Word document modules: the document they belong to
	/// (Document, a file name) and the custom document property that marks it (PropertyId,
	/// PropertyValue). Their MSForms controls sit in the module's container.
	/// </summary>
	public abstract class OBDELIXDocumentModule : Component
	{
		protected OBDELIXDocumentModule()
		{
		}

		protected OBDELIXDocumentModule(IContainer container) : this()
		{
			container.Add(this);
		}

		[TypeConverter("ObroVik.Extensions.Design.OBDELIXForCheckingPurposesConverter, ObroVik.Design.2005")]
		public string Document { get; set; } = string.Empty;

		[Editor("ObroVik.Design.OBDELIXDocumentPropertiesEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[TypeConverter("ObroVik.Extensions.Design.OBDELIXForCheckingPurposesConverter, ObroVik.Design.2005")]
		public string PropertyId { get; set; } = string.Empty;

		[TypeConverter("ObroVik.Extensions.Design.OBDELIXForCheckingPurposesConverter, ObroVik.Design.2005")]
		public string PropertyValue { get; set; } = string.Empty;

		/// <summary>The document the module belongs to (empty when none is chosen yet).</summary>
		public string GetDocumentName()
		{
			return this.Document ?? string.Empty;
		}

		public string ModuleName { get; set; } = string.Empty;
	}
}
