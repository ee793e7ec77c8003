/*
 * Copies grid selections to the clipboard as text prefixed with a caller-chosen tag, reports
 * whether the clipboard text starts with that tag, and pastes tagged tab-separated text back as
 * new rows, so the same tag must be passed to every call.
 */
using System.Windows.Forms;

namespace ObroVik.Installer.Prerequisites
{
	internal class ClipboardHelper
	{
		public static void CopyFromGrid(DataGridView gridView, string dataTypeName)
		{
			DataObject dataObject = gridView.GetClipboardContent();
			// Only the text format gets the tag prefix.
			dataObject.SetText(dataTypeName + dataObject.GetText());
			Clipboard.SetDataObject(dataObject);
		}

		public static bool EnablePasteContextMenu(string dataTypeName)
		{
			return Clipboard.GetText().StartsWith(dataTypeName);
		}

		public static void PasteToGrid(DataGridView gridView, string dataTypeName)
		{
			var iData = (DataObject) Clipboard.GetDataObject();
			if (iData.GetText().StartsWith(dataTypeName))
			{
				// Splits on '\r' alone, so each later line keeps a leading '\n' that is trimmed
				// below.
				string[] sa = iData.GetText().Remove(0, dataTypeName.Length).Split("\r\n".ToCharArray()[0]);
				for (int i = sa.GetLowerBound(0); i <= sa.GetUpperBound(0); i++)
				{
					string[] sb = sa[i].Trim('\n').Trim('\t').Split("\t".ToCharArray()[0]);
					// Adds one new row for each clipboard line.
					int dgIdx = gridView.Rows.Add();
					for (int j = sb.GetLowerBound(0); j <= sb.GetUpperBound(0); j++)
					{
						// Fields fill cells by position, starting at column 0.
						gridView.Rows[dgIdx].Cells[j].Value = sb[j];
					}
				}
			}
		}
	}
}
