using System;

namespace ObroVik.MSO
{
	/// <summary>
	/// The event sink the editors and panes connect to a preview server (IADXCommandBar,
	/// IADXContextMenu, IADXRibbon) so that it can call them back. The servers are native and not
	/// part of this build, so no connection point is ever reached: ConnectTo only records the
	/// server and RemoveConnection forgets it.
	/// </summary>
	public class DesignerEvents_SinkHelper : IDisposable
	{
		private object owner;
		private object server;

		public DesignerEvents_SinkHelper()
		{
		}

		public DesignerEvents_SinkHelper(object owner)
		{
			this.owner = owner;
		}

		/// <summary>The designer pane the preview's events go to (a DesignerPaneBase).</summary>
		public object Pane { get; set; }

		public void ConnectTo(IADXCommandBar commandBar)
		{
			this.server = commandBar;
		}

		public void ConnectTo(IADXContextMenu contextMenu)
		{
			this.server = contextMenu;
		}

		public void ConnectTo(IADXRibbon ribbon)
		{
			this.server = ribbon;
		}

		public void RemoveConnection()
		{
			this.server = null;
		}

		public void Dispose()
		{
			this.RemoveConnection();
			this.owner = null;
			this.Pane = null;
		}
	}
}
