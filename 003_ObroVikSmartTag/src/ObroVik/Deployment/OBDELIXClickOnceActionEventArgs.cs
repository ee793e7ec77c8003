using System;

namespace ObroVik.Deployment
{
	/// <summary>
	/// OBDELIXClickOnceModule.OnClickOnceAction: the flags the loader support passes for the
	/// registration step it runs.
	/// </summary>
	public class OBDELIXClickOnceActionEventArgs : EventArgs
	{
		private readonly int flags;

		public OBDELIXClickOnceActionEventArgs(int flags)
		{
			this.flags = flags;
		}

		public int Flags
		{
			get { return this.flags; }
		}
	}
}
