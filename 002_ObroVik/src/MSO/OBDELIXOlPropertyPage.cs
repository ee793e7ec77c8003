using System.Windows.Forms;

namespace ObroVik.MSO
{
	/// <summary>The base of an Outlook property page (a user control the add-in shows in Outlook's Options or folder properties).</summary>
	public class OBDELIXOlPropertyPage : UserControl
	{
	}
}
