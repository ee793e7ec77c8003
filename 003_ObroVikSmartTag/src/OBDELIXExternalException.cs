/*
 * Wraps an exception thrown by smart tag code in an internal exception with a fixed message and
 * keeps the original as the inner exception.
 */
using System;

namespace ObroVik.SmartTag
{
	/// <summary>
	/// Summary description for OBDELIXExternalException.
	/// </summary>
	internal class OBDELIXExternalException : Exception
	{
		public OBDELIXExternalException(string message, Exception innerException): base(message, innerException) 
		{
		}

		public static OBDELIXExternalException Wrap(Exception err)
		{
			return new OBDELIXExternalException("Error occurred in the code of the smart tag.", err);
		}
	}
}
