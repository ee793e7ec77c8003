using System;

namespace ObroVik.Deployment
{
	/// <summary>
	/// An error raised by the publisher's custom-action code that the updater calls, wrapping its cause.
	/// </summary>
	[Serializable]
	public class OBDELIXUpdaterAppExternalException : Exception
	{
		public OBDELIXUpdaterAppExternalException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// The exception wrapped in this type with its message; null stays null.
		/// </summary>
		public static OBDELIXUpdaterAppExternalException Wrap(Exception e)
		{
			if (e == null)
				return null;
			return e as OBDELIXUpdaterAppExternalException ?? new OBDELIXUpdaterAppExternalException(e.Message, e);
		}
	}
}
