/*
 * Turns exceptions into a modal error dialog that carries a technical report, and defining TRACE
 * keeps the Trace.WriteLine calls compiled in. DoError and DoError1 build a caption from the
 * sender's type and a sentence naming where the error happened, write to Trace, and call the
 * exception overload of ShowDialog. That overload builds the details text through ExceptionToMore,
 * ExceptionToString, SysInfoToString and the stack-trace helpers. ShowDialogInternal then fills
 * the error form, maps the buttons, icon and default button, and shows it. The assembly reported
 * on is looked up once and kept in a static field shared by the report helpers.
 */
#define TRACE
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Shows error dialogs with detailed technical information.
	/// </summary>
	internal partial class OBDELIXExceptionManager
	{
		#region Fields
		/// <summary>
		/// Holds the full type name of the exception most recently passed to the exception overload
		/// of ShowDialog; it is shared by all callers.
		/// </summary>
		private static string _strExceptionType;
		/// <summary>
		/// Lead text that GetDefaultMore puts before the system report when no details are
		/// supplied.
		/// </summary>
		private const string _strDefaultMore = "No further information is available. If the problem persists, contact support of ObroVik Ltd. via the following email: support@toolbarvendor.example";
		/// <summary>
		/// Filled on the first ParentAssembly call and reused afterwards, so every report names the
		/// same assembly.
		/// </summary>
		private static Assembly _objParentAssembly;
		#endregion

		#region UserErrorDefaultButton
		/// <summary>
		/// Chooses which of the form's three buttons becomes its AcceptButton and gets TabIndex 0;
		/// Default keeps whatever the button set chose.
		/// </summary>
		public enum UserErrorDefaultButton
		{
			Default = 0,
			Button1 = 1,
			Button2 = 2,
			Button3 = 3
		}
		#endregion

		public OBDELIXExceptionManager()
		{
		}

		#region Error reporting
		/// <summary>
		/// The sender only adds its runtime type name to the caption, and a null sender gives
		/// "Error: ". The dialog offers Continue and Cancel, and Button3 as default makes Enter
		/// press the Cancel button. When the dialog returns Cancel, the same exception object is
		/// thrown to the caller. Any other result lets the caller go on, including the Abort that
		/// ShowDialog returns when it fails itself.
		/// </summary>
		internal static void DoError(Exception e, object sender, string whereHappened)
		{
			string strWhere = "Error occured in " + whereHappened + " . See 'Details' section to get more detailed information about the error.";
			// The location sentence is passed as the trace category. The entry is written before
			// the dialog opens, so it exists even if showing the dialog fails.
			Trace.WriteLine(e.Message, strWhere);
			string strWhat;
			if (sender != null)
				strWhat = String.Format("{0} error: ", sender.GetType().FullName);
			else
				strWhat = "Error: ";
			if (ShowDialog(strWhat, strWhere, e, MessageBoxButtons.OKCancel, MessageBoxIcon.Hand, UserErrorDefaultButton.Button3) == DialogResult.Cancel)
				throw e;
		}

		/// <summary>
		/// Follows the same flow as DoError, but a null sender appears as "Unknown Object error: "
		/// in the caption.
		/// </summary>
		internal static void DoError1(Exception e, object sender, string whereHappened)
		{
			string strWhere = "Error occured in " + whereHappened + " . See 'Details' section to get more detailed information about the error.";
			Trace.WriteLine(e.Message, strWhere);
			string strSource;
			if (sender != null)
				strSource = sender.GetType().FullName;
			else
				strSource = "Unknown Object";
			if (ShowDialog(String.Format("{0} error: ", strSource), strWhere, e, MessageBoxButtons.OKCancel, MessageBoxIcon.Hand, UserErrorDefaultButton.Button3) == DialogResult.Cancel)
				throw e;
		}
		#endregion

		#region Environment information
		/// <summary>
		/// Takes the first address that DNS returns for the local host name, which may be IPv4 or
		/// IPv6; any failure gives the loopback text instead.
		/// </summary>
		private static string GetCurrentIP()
		{
			try
			{
				return Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();
			}
			catch
			{
				return "127.0.0.1";
			}
		}

		private static string CurrentWindowsIdentity()
		{
			try
			{
				return WindowsIdentity.GetCurrent().Name;
			}
			catch
			{
				return String.Empty;
			}
		}

		private static string CurrentEnvironmentIdentity()
		{
			try
			{
				return Environment.UserDomainName + "\\" + Environment.UserName;
			}
			catch
			{
				return String.Empty;
			}
		}

		private static string UserIdentity()
		{
			string strIdentity = CurrentWindowsIdentity();
			if (strIdentity == String.Empty)
				strIdentity = CurrentEnvironmentIdentity();
			return strIdentity;
		}

		/// <summary>
		/// When there is no entry assembly, GetCallingAssembly returns the assembly of the method
		/// calling ParentAssembly; for these private callers that is the assembly holding this
		/// class.
		/// </summary>
		private static Assembly ParentAssembly()
		{
			if (_objParentAssembly == null)
			{
				if (Assembly.GetEntryAssembly() == null)
					_objParentAssembly = Assembly.GetCallingAssembly();
				else
					_objParentAssembly = Assembly.GetEntryAssembly();
			}
			return _objParentAssembly;
		}

		/// <summary>
		/// DateTime.MaxValue marks an unreadable file time, for example when Location cannot be
		/// read.
		/// </summary>
		private static DateTime AssemblyFileTime(Assembly objAssembly)
		{
			try
			{
				return File.GetLastWriteTime(objAssembly.Location);
			}
			catch
			{
				return DateTime.MaxValue;
			}
		}

		/// <summary>
		/// With blnForceFileDate false, the build date comes from the version: Build counts days
		/// after the parsed start date and Revision counts two-second steps. For example, Build 730
		/// and Revision 3600 give 730 days plus 7200 seconds (two hours). The file's last write
		/// time is used instead when the result falls in the future, Build is below 730, or
		/// Revision is 0.
		/// </summary>
		private static DateTime AssemblyBuildDate(Assembly objAssembly, bool blnForceFileDate)
		{
			Version objVersion = objAssembly.GetName().Version;
			DateTime dtBuild;
			if (blnForceFileDate)
				dtBuild = AssemblyFileTime(objAssembly);
			else
			{
				DateTime dtStart = DateTime.Parse("01/01/2000").AddDays(objVersion.Build);
				dtBuild = dtStart.AddSeconds(objVersion.Revision * 2);
				// Adds one hour whenever the current moment, not the build moment, is in daylight
				// saving time.
				if (TimeZone.IsDaylightSavingTime(DateTime.Now, TimeZone.CurrentTimeZone.GetDaylightChanges(DateTime.Now.Year)))
					dtBuild = dtBuild.AddHours(1);
				if (dtBuild > DateTime.Now || objVersion.Build < 730 || objVersion.Revision == 0)
					dtBuild = AssemblyFileTime(objAssembly);
			}
			return dtBuild;
		}
		#endregion

		#region Stack trace
		/// <summary>
		/// Writes two lines. The first is namespace.type.method(name As Type, ...). The second is
		/// the source file with line, column and IL offset, or the assembly file name and an offset
		/// when the frame has no file information.
		/// </summary>
		private static string StackFrameToString(StackFrame sf)
		{
			StringBuilder sb = new StringBuilder();
			MemberInfo objMember = sf.GetMethod();
			sb.Append("   ");
			sb.Append(objMember.DeclaringType.Namespace);
			sb.Append(".");
			sb.Append(objMember.DeclaringType.Name);
			sb.Append(".");
			sb.Append(objMember.Name);

			ParameterInfo[] parameters = sf.GetMethod().GetParameters();
			sb.Append("(");
			int count = 0;
			foreach (ParameterInfo objParameter in parameters)
			{
				count++;
				if (count > 1)
					sb.Append(", ");
				sb.Append(objParameter.Name);
				sb.Append(" As ");
				sb.Append(objParameter.ParameterType.Name);
			}
			sb.Append(")");
			sb.Append(Environment.NewLine);

			sb.Append("       ");
			// Frames without source file information, for example when no debug symbols load, show
			// the cached ParentAssembly file name rather than the frame's own assembly.
			if (sf.GetFileName() == null || sf.GetFileName().Length == 0)
			{
				sb.Append(Path.GetFileName(ParentAssembly().CodeBase));
				sb.Append(": N ");
				// An IL offset of -1 means unknown, so the native (JIT) offset is printed instead.
				if (sf.GetILOffset() != -1)
				{
					sb.Append(String.Format("{0:#0000} (0x{0:X0000})", sf.GetILOffset()));
					sb.Append(" IL ");
				}
				else
				{
					sb.Append(String.Format("{0:#00000} (0x{0:X0000})", sf.GetNativeOffset()));
					sb.Append(" JIT ");
				}
			}
			else
			{
				sb.Append(Path.GetFileName(sf.GetFileName()));
				sb.Append(": line ");
				sb.Append(String.Format("{0:#0000}", sf.GetFileLineNumber()));
				sb.Append(", col ");
				sb.Append(String.Format("{0:#00}", sf.GetFileColumnNumber()));
				if (sf.GetILOffset() != -1)
				{
					sb.Append(", IL ");
					sb.Append(String.Format("{0:#0000} (0x{0:X0000})", sf.GetILOffset()));
				}
			}
			sb.Append(Environment.NewLine);
			return sb.ToString();
		}

		/// <summary>
		/// Drops every frame whose declaring type name contains strSkipClassName as a substring. An
		/// empty skip name keeps all frames.
		/// </summary>
		private static string EnhancedStackTrace(StackTrace objStackTrace, string strSkipClassName)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(Environment.NewLine);
			sb.Append("---- Stack Trace ----");
			sb.Append(Environment.NewLine);
			for (int i = 0; i < objStackTrace.FrameCount; i++)
			{
				StackFrame sf = objStackTrace.GetFrame(i);
				MemberInfo objMember = sf.GetMethod();
				if (strSkipClassName == String.Empty || objMember.DeclaringType.Name.IndexOf(strSkipClassName) < 0)
					sb.Append(StackFrameToString(sf));
			}
			sb.Append(Environment.NewLine);
			return sb.ToString();
		}

		private static string EnhancedStackTrace(Exception objException)
		{
			return EnhancedStackTrace(new StackTrace(objException, true), String.Empty);
		}

		private static string EnhancedStackTrace()
		{
			// Used for the current stack when no exception is given; "ExceptionManager" matches
			// OBDELIXExceptionManager by substring.
			return EnhancedStackTrace(new StackTrace(true), "ExceptionManager");
		}
		#endregion

		#region Formatting
		/// <summary>
		/// Each value is read inside its own try, so a value that throws puts its exception message
		/// in the report instead of ending it. The fixed-width labels line up the values in one
		/// column.
		/// </summary>
		public static string SysInfoToString(bool blnIncludeStackTrace)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("Date and Time:         ");
			sb.Append(DateTime.Now);
			sb.Append(Environment.NewLine);

			sb.Append("Machine Name:          ");
			try
			{
				sb.Append(Environment.MachineName);
			}
			catch (Exception ex)
			{
				sb.Append(ex.Message);
			}
			sb.Append(Environment.NewLine);

			sb.Append("IP Address:            ");
			sb.Append(GetCurrentIP());
			sb.Append(Environment.NewLine);

			sb.Append("Current User:          ");
			sb.Append(UserIdentity());
			sb.Append(Environment.NewLine);
			sb.Append(Environment.NewLine);

			sb.Append("Application Domain:    ");
			try
			{
				sb.Append(AppDomain.CurrentDomain.FriendlyName);
			}
			catch (Exception ex)
			{
				sb.Append(ex.Message);
			}
			sb.Append(Environment.NewLine);

			sb.Append("Assembly Codebase:     ");
			try
			{
				sb.Append(ParentAssembly().CodeBase);
			}
			catch (Exception ex)
			{
				sb.Append(ex.Message);
			}
			sb.Append(Environment.NewLine);

			sb.Append("Assembly Full Name:    ");
			try
			{
				sb.Append(ParentAssembly().FullName);
			}
			catch (Exception ex)
			{
				sb.Append(ex.Message);
			}
			sb.Append(Environment.NewLine);

			sb.Append("Assembly Version:      ");
			try
			{
				sb.Append(ParentAssembly().GetName().Version.ToString());
			}
			catch (Exception ex)
			{
				sb.Append(ex.Message);
			}
			sb.Append(Environment.NewLine);

			sb.Append("Assembly Build Date:   ");
			try
			{
				// Passing false uses the version-derived date, with the file time as the fallback
				// chosen inside AssemblyBuildDate.
				sb.Append(AssemblyBuildDate(ParentAssembly(), false).ToString());
			}
			catch (Exception ex)
			{
				sb.Append(ex.Message);
			}
			sb.Append(Environment.NewLine);
			sb.Append(Environment.NewLine);

			// This trace is of the current call, not of any exception, with this class's own
			// frames filtered out.
			if (blnIncludeStackTrace)
				sb.Append(EnhancedStackTrace());

			return sb.ToString();
		}

		/// <summary>
		/// Non-empty details are returned unchanged. An empty string gives the default lead text
		/// followed by the full system report and the current stack.
		/// </summary>
		private static string GetDefaultMore(string strMoreDetails)
		{
			if (strMoreDetails != String.Empty)
				return strMoreDetails;

			StringBuilder sb = new StringBuilder();
			sb.Append(_strDefaultMore);
			sb.Append(Environment.NewLine);
			sb.Append(Environment.NewLine);
			sb.Append("Basic technical information follows: " + Environment.NewLine);
			sb.Append("---" + Environment.NewLine);
			sb.Append(SysInfoToString(true));
			return sb.ToString();
		}

		/// <summary>
		/// Inner exceptions are written first, recursively, each with its own system report. With
		/// one inner exception, the text is "(Inner Exception)", the inner report, "(Outer
		/// Exception)", then the outer report. Each field is wrapped in try, so a failing getter
		/// leaves its message in place of the value.
		/// </summary>
		internal static string ExceptionToString(Exception objException)
		{
			StringBuilder sb = new StringBuilder();
			if (objException.InnerException != null)
			{
				sb.Append("(Inner Exception)");
				sb.Append(Environment.NewLine);
				sb.Append(ExceptionToString(objException.InnerException));
				sb.Append(Environment.NewLine);
				sb.Append("(Outer Exception)");
				sb.Append(Environment.NewLine);
			}

			sb.Append(SysInfoToString(false));

			sb.Append("Exception Source:      ");
			try
			{
				sb.Append(objException.Source);
			}
			catch (Exception ex)
			{
				sb.Append(ex.Message);
			}
			sb.Append(Environment.NewLine);

			sb.Append("Exception Type:        ");
			try
			{
				sb.Append(objException.GetType().FullName);
			}
			catch (Exception ex)
			{
				sb.Append(ex.Message);
			}
			sb.Append(Environment.NewLine);

			sb.Append("Exception Message:     ");
			try
			{
				sb.Append(objException.Message);
			}
			catch (Exception ex)
			{
				sb.Append(ex.Message);
			}
			sb.Append(Environment.NewLine);

			sb.Append("Exception Target Site: ");
			try
			{
				// A null TargetSite throws here, and the NullReferenceException message is shown
				// in place of the name.
				sb.Append(objException.TargetSite.Name);
			}
			catch (Exception ex)
			{
				sb.Append(ex.Message);
			}
			sb.Append(Environment.NewLine);

			try
			{
				sb.Append(EnhancedStackTrace(objException));
			}
			catch (Exception ex)
			{
				sb.Append(ex.Message);
			}
			sb.Append(Environment.NewLine);

			return sb.ToString();
		}

		private static string ExceptionToMore(Exception objException)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Detailed technical information follows: " + Environment.NewLine);
			sb.Append("---" + Environment.NewLine);
			sb.Append(ExceptionToString(objException));
			return sb.ToString();
		}

		private static void ProcessStrings(ref string strWhatHappened, ref string strHowUserAffected, ref string strMoreDetails)
		{
		}
		#endregion

		#region Dialog
		/// <summary>
		/// Builds a new error form on each call and blocks until the user closes it.
		/// </summary>
		private static DialogResult ShowDialogInternal(string source, string strWhatHappened, string strWhereHappened, string strMoreDetails,
			MessageBoxButtons buttons, MessageBoxIcon icon, UserErrorDefaultButton defaultButton)
		{
			ProcessStrings(ref strWhatHappened, ref strWhereHappened, ref strMoreDetails);

			OBDELIXErrorForm form = new OBDELIXErrorForm();
			// An empty source gives the plain caption "Error".
			if (source == String.Empty)
				form.Text = "Error";
			else
				form.Text = "Error: " + source;
			form.ErrorBox.Text = strWhatHappened;
			form.ScopeBox.Text = strWhereHappened;
			form.txtMore.Text = strMoreDetails;

			// When only one or two buttons are needed, btn3 carries the last choice and btn1 is
			// hidden, along with btn2 for OK. AbortRetryIgnore and YesNoCancel use all three
			// buttons.
			switch (buttons)
			{
				case MessageBoxButtons.AbortRetryIgnore:
					form.btn1.Text = "&Abort";
					form.btn2.Text = "&Retry";
					form.btn3.Text = "&Ignore";
					form.AcceptButton = form.btn2;
					form.CancelButton = form.btn3;
					break;
				case MessageBoxButtons.OK:
					form.btn3.Text = "OK";
					form.btn2.Visible = false;
					form.btn1.Visible = false;
					form.AcceptButton = form.btn3;
					break;
				case MessageBoxButtons.OKCancel:
					form.btn3.Text = "Cancel";
					form.btn2.Text = "Continue";
					form.btn1.Visible = false;
					form.AcceptButton = form.btn2;
					form.CancelButton = form.btn3;
					break;
				case MessageBoxButtons.RetryCancel:
					form.btn3.Text = "Cancel";
					form.btn2.Text = "&Retry";
					form.btn1.Visible = false;
					form.AcceptButton = form.btn2;
					form.CancelButton = form.btn3;
					break;
				case MessageBoxButtons.YesNo:
					form.btn3.Text = "&No";
					form.btn2.Text = "&Yes";
					form.btn1.Visible = false;
					break;
				case MessageBoxButtons.YesNoCancel:
					form.btn3.Text = "Cancel";
					form.btn2.Text = "&No";
					form.btn1.Text = "&Yes";
					form.CancelButton = form.btn3;
					break;
			}

			// Any icon not listed falls back to the error icon.
			switch (icon)
			{
				case MessageBoxIcon.Hand:
					form.PictureBox1.Image = SystemIcons.Error.ToBitmap();
					break;
				case MessageBoxIcon.Exclamation:
					form.PictureBox1.Image = SystemIcons.Exclamation.ToBitmap();
					break;
				case MessageBoxIcon.Asterisk:
					form.PictureBox1.Image = SystemIcons.Information.ToBitmap();
					break;
				case MessageBoxIcon.Question:
					form.PictureBox1.Image = SystemIcons.Question.ToBitmap();
					break;
				default:
					form.PictureBox1.Image = SystemIcons.Error.ToBitmap();
					break;
			}

			// Runs after the button mapping, so it replaces the AcceptButton set there. For
			// example, OKCancel with Button3 ends with Cancel as the accept button.
			switch (defaultButton)
			{
				case UserErrorDefaultButton.Button1:
					form.AcceptButton = form.btn1;
					form.btn1.TabIndex = 0;
					break;
				case UserErrorDefaultButton.Button2:
					form.AcceptButton = form.btn2;
					form.btn2.TabIndex = 0;
					break;
				case UserErrorDefaultButton.Button3:
					form.AcceptButton = form.btn3;
					form.btn3.TabIndex = 0;
					break;
			}

			// The returned value comes from the DialogResult that the form's buttons are set up
			// with.
			return form.ShowDialog();
		}

		/// <summary>
		/// Offers a single OK button with an exclamation icon and empty details text. Any failure
		/// returns Abort.
		/// </summary>
		public static DialogResult ShowDialog(string strWhatHappened, string strWhereHappened)
		{
			try
			{
				return ShowDialogInternal(String.Empty, strWhatHappened, strWhereHappened, "",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation, UserErrorDefaultButton.Default);
			}
			catch
			{
				return DialogResult.Abort;
			}
		}

		public static DialogResult ShowDialog(string strWhatHappened, string strWhereHappened, Exception objException,
			MessageBoxButtons buttons, MessageBoxIcon icon, UserErrorDefaultButton defaultButton)
		{
			try
			{
				_strExceptionType = objException.GetType().FullName;
				string strSource = String.Empty;
				// The caption gets a source only when the outer exception has a null or empty
				// Source and an inner exception exists. In that case the inner Source is used.
				if (objException.Source == String.Empty || objException.Source == null)
				{
					if (objException.InnerException != null)
						strSource = objException.InnerException.Source;
				}
				return ShowDialogInternal(strSource, strWhatHappened, strWhereHappened, ExceptionToMore(objException), buttons, icon, defaultButton);
			}
			catch
			{
				// Abort is returned on any failure, which DoError treats as not Cancel, so nothing
				// is rethrown.
				return DialogResult.Abort;
			}
		}

		/// <summary>
		/// Shows caller-supplied details text unchanged, with an empty caption source.
		/// </summary>
		public static DialogResult ShowDialog(string strWhatHappened, string strWhereHappened, string strMoreDetails,
			MessageBoxButtons buttons, MessageBoxIcon icon, UserErrorDefaultButton defaultButton)
		{
			try
			{
				return ShowDialogInternal(String.Empty, strWhatHappened, strWhereHappened, strMoreDetails, buttons, icon, defaultButton);
			}
			catch
			{
				return DialogResult.Abort;
			}
		}
		#endregion
	}
}
