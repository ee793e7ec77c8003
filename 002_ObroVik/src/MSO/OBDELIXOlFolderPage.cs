using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>An Outlook folder property page: the page control (PageProgID) and the folder kind it shows for (PageType).</summary>
	public class OBDELIXOlFolderPage : Component
	{
		public OBDELIXOlFolderPage()
		{
		}

		public OBDELIXOlFolderPage(IContainer container) : this()
		{
			container.Add(this);
		}

		[Editor("ObroVik.Design.OBDELIXProgIdEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[TypeConverter("ObroVik.Extensions.Design.OBDELIXForCheckingPurposesConverter, ObroVik.Design.2005")]
		public string PageProgID { get; set; } = string.Empty;

		[Editor("ObroVik.Design.OBDELIXProgIdEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[TypeConverter("ObroVik.Extensions.Design.OBDELIXForCheckingPurposesConverter, ObroVik.Design.2005")]
		public string PageType { get; set; } = string.Empty;
	}
}
