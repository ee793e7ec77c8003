using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>
	/// The common part of the Office application events components an add-in module holds;
	/// ClassName names the application's events ("Microsoft Excel Events" ...), as the module
	/// designer's events form lists them.
	/// </summary>
	public abstract class OBDELIXBaseAppEvents : Component
	{
		[Browsable(false)]
		public abstract string ClassName { get; }
	}
}
