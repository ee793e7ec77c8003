using System.ComponentModel;
using System.ComponentModel.Design;

namespace ObroVik.MSO
{
	/// <summary>
	/// The Excel XLL add-in module: the root component an XLL project designs (its function
	/// categories sit in its container). The registrar reads LoadAtStartup and calls UninstallXLL
	/// on unregistration.
	/// </summary>
	[Designer("ObroVik.Design.XLLModuleDesigner, ObroVik.Design.2005", typeof(IRootDesigner))]
	public class ADXXLLModule : Component
	{
		public ADXXLLModule()
		{
		}

		public ADXXLLModule(IContainer container) : this()
		{
			container.Add(this);
		}

		/// <summary>Whether Excel opens the XLL when it starts (the registrar's OPEN entry).</summary>
		public bool LoadAtStartup { get; set; } = true;

		/// <summary>
		/// Undoes what the XLL did to Excel while installed. The registrar removes the XLL's Excel
		/// entries itself; outside Excel the module has nothing more to undo.
		/// </summary>
		protected virtual void UninstallXLL()
		{
		}
	}
}
