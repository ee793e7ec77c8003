using System;

namespace ObroVik.Deployment
{
	/// <summary>
	/// An unexpected error of the updater or its service, wrapping its cause.
	/// </summary>
	[Serializable]
	public class OBDELIXUpdaterAppCriticalException : Exception
	{
		public OBDELIXUpdaterAppCriticalException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// The exception wrapped in this type with its message; null stays null.
		/// </summary>
		public static OBDELIXUpdaterAppCriticalException Wrap(Exception e)
		{
			if (e == null)
				return null;
			return e as OBDELIXUpdaterAppCriticalException ?? new OBDELIXUpdaterAppCriticalException(e.Message, e);
		}
	}
}
