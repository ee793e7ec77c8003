using System.ComponentModel;
using System.ComponentModel.Design;

namespace ObroVik.Deployment
{
	/// <summary>
	/// The base of a ClickOnce module (the ClickOnceModule item template): the loader support
	/// (OBDELIXLoaderSupport.RunClickOnceModule) creates the module of a ClickOnce-deployed add-in
	/// and calls DoClickOnceAction with the flags of the registration step, which raises
	/// OnClickOnceAction for the module's own code.
	/// </summary>
	[Designer("ObroVik.Design.ClickOnceModuleDesigner, ObroVik.Design.2005", typeof(IRootDesigner))]
	public class OBDELIXClickOnceModule : Component
	{
		public event OBDELIXClickOnceAction_EventHandler OnClickOnceAction;

		public OBDELIXClickOnceModule()
		{
		}

		public OBDELIXClickOnceModule(IContainer container)
			: this()
		{
			container.Add(this);
		}

		internal void DoClickOnceAction(int flags)
		{
			if (this.OnClickOnceAction != null)
				this.OnClickOnceAction(this, new OBDELIXClickOnceActionEventArgs(flags));
		}
	}
}
