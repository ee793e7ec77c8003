namespace ObroVik.Design
{
	using System.IO;
	using System.Text;

	/// <summary>
	/// Opens the text of a project's .resx file for the resource picker: ResXResourceService reads
	/// and writes resources through these readers and writers.
	/// </summary>
	internal class ResourcePickerService
	{
		public TextReader GetTextReader(string fileName)
		{
			return new StreamReader(fileName, true);
		}

		public TextWriter GetTextWriter(string fileName)
		{
			return new StreamWriter(fileName, false, Encoding.UTF8);
		}
	}
}
