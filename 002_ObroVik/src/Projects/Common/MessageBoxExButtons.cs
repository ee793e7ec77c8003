using System;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The standard buttons of a MessageBoxEx. They combine as flags; YesNo and RetryIgnore
	/// name the usual pairs.
	/// </summary>
	[Flags]
	internal enum MessageBoxExButtons
	{
		Ok = 1,
		Cancel = 2,
		Yes = 4,
		No = 8,
		Abort = 16,
		Retry = 32,
		Ignore = 64,
		OkCancel = Ok | Cancel,
		YesNo = Yes | No,
		YesNoCancel = Yes | No | Cancel,
		RetryCancel = Retry | Cancel,
		RetryIgnore = Retry | Ignore,
		AbortRetryIgnore = Abort | Retry | Ignore
	}

	/// <summary>
	/// The standard icon a MessageBoxEx shows beside its text.
	/// </summary>
	internal enum MessageBoxExIcon
	{
		None = 0,
		Error,
		Warning,
		Information,
		Exclamation,
		Question
	}
}
