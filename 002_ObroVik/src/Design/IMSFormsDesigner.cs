namespace ObroVik.Design
{
	using System.Collections;
	using System.Windows.Forms;

	/// <summary>
	/// The document-module root designers (Excel sheet, Word document) as their property editors
	/// and the create-document form use them: they list the project's documents, the document's
	/// properties and MSForms controls, and add or exclude documents.
	/// </summary>
	public interface IMSFormsDesigner
	{
		void ScanMSFormsControls(ListBox listBox, ObroVik.MSO.ADXMSFormsControl control);
		void ScanProperties(ListBox listBox, string documentName, ArrayList values);
		void ScanDocuments(ListBox listBox, string documentExt, string templateExt);
		string AddDocument(string fileName);
		void ExcludeDocument(string fileName);
		object FindDocument(object collection, string docFullName);
		void GetDTE();
		string GetProjectFullName();
		string GetActiveDocument();
	}
}
