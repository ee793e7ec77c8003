namespace ObroVik.Design
{
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;

	/// <summary>
	/// Stand-in for System.Windows.Forms.Design.ComponentDocumentDesigner, the base of the module
	/// root designers: Mono's System.Design has the class only as a stub whose Initialize, Control
	/// and Dispose throw NotImplementedException. It does the part the designers use: a root
	/// designer whose view (Control) is a component tray that shows the module's components as
	/// they are added and removed. The designers name it unqualified in namespace ObroVik.Design,
	/// so this class is the one they build on.
	/// </summary>
	public class ComponentDocumentDesigner : ComponentDesigner, IRootDesigner
	{
		private ComponentTray tray;
		private IComponentChangeService changeService;

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			this.tray = new ComponentTray(this, component.Site);
			this.tray.Dock = DockStyle.Fill;
			this.changeService = (IComponentChangeService)this.GetService(typeof(IComponentChangeService));
			if (this.changeService != null)
			{
				this.changeService.ComponentAdded += new ComponentEventHandler(this.OnComponentAdded);
				this.changeService.ComponentRemoved += new ComponentEventHandler(this.OnComponentRemoved);
			}
		}

		/// <summary>The designer's view: the tray of the module's components.</summary>
		public Control Control
		{
			get { return this.tray; }
		}

		public bool TrayAutoArrange
		{
			get { return this.tray != null && this.tray.AutoArrange; }
			set { if (this.tray != null) this.tray.AutoArrange = value; }
		}

		public bool TrayLargeIcon
		{
			get { return this.tray != null && this.tray.ShowLargeIcons; }
			set { if (this.tray != null) this.tray.ShowLargeIcons = value; }
		}

		ViewTechnology[] IRootDesigner.SupportedTechnologies
		{
			get { return new ViewTechnology[] { ViewTechnology.Default }; }
		}

		object IRootDesigner.GetView(ViewTechnology technology)
		{
			return this.Control;
		}

		private void OnComponentAdded(object sender, ComponentEventArgs e)
		{
			if (this.tray != null && e.Component != this.Component && !(e.Component is Control))
				this.tray.AddComponent(e.Component);
		}

		private void OnComponentRemoved(object sender, ComponentEventArgs e)
		{
			if (this.tray != null && e.Component != this.Component)
				this.tray.RemoveComponent(e.Component);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.changeService != null)
				{
					this.changeService.ComponentAdded -= new ComponentEventHandler(this.OnComponentAdded);
					this.changeService.ComponentRemoved -= new ComponentEventHandler(this.OnComponentRemoved);
					this.changeService = null;
				}
				if (this.tray != null)
				{
					this.tray.Dispose();
					this.tray = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
