using System;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The entry points the designers, the registrar, the loader support, the publish form and the
	/// updater service call: the error text of an exception and the error dialog for an exception.
	/// </summary>
	internal partial class OBDELIXExceptionManager
	{
		/// <summary>
		/// The technical description of an exception (inner exceptions first), as the dialog's
		/// details show it.
		/// </summary>
		public static string GetErrorText(Exception objException)
		{
			return ExceptionToString(objException);
		}

		/// <summary>
		/// Shows the error dialog for an exception that owner reports.
		/// </summary>
		public static DialogResult ShowError(object owner, Exception objException)
		{
			return ShowDialog(owner, owner, objException, MessageBoxButtons.OK, MessageBoxIcon.Hand, UserErrorDefaultButton.Default);
		}

		/// <summary>
		/// Shows the error dialog for an exception that owner reports.
		/// </summary>
		public static DialogResult ShowDialog(object owner, Exception objException, MessageBoxButtons buttons, MessageBoxIcon icon, UserErrorDefaultButton defaultButton)
		{
			return ShowDialog(owner, owner, objException, buttons, icon, defaultButton);
		}

		/// <summary>
		/// Shows the error dialog for an exception that sender raised; the title names the sender's
		/// type, as DoError1 does.
		/// </summary>
		public static DialogResult ShowDialog(object owner, object sender, Exception objException, MessageBoxButtons buttons, MessageBoxIcon icon, UserErrorDefaultButton defaultButton)
		{
			string strSource = (sender != null) ? sender.GetType().FullName : "Unknown Object";
			string strWhere = "Error occured in " + strSource + " . See 'Details' section to get more detailed information about the error.";
			return ShowDialog(String.Format("{0} error: ", strSource), strWhere, objException, buttons, icon, defaultButton);
		}
	}
}
