using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Raised by a MessageBoxEx when its window closes: the result (the value of the button
	/// pressed) and why it closed.
	/// </summary>
	internal delegate void MessageBoxClosedEventHandler(object sender, string result, CloseReason reason);
}
