using System;

namespace ObroVik.Deployment
{
	/// <summary>
	/// An error of the updater's own work, wrapping its cause.
	/// </summary>
	[Serializable]
	public class OBDELIXUpdaterAppException : Exception
	{
		public OBDELIXUpdaterAppException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// The exception wrapped in this type with its message; null stays null.
		/// </summary>
		public static OBDELIXUpdaterAppException Wrap(Exception e)
		{
			if (e == null)
				return null;
			return e as OBDELIXUpdaterAppException ?? new OBDELIXUpdaterAppException(e.Message, e);
		}
	}
}
