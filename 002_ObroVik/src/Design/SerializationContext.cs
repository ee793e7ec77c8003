/*
 * Tracks one ribbon control through a serialization pass. It subscribes to the manager's
 * SerializationComplete event, reports the control to its owner as existing when that event fires,
 * then disposes itself by removing its entry, keyed by the control's site name, from the owner's
 * SerializationContexts and unsubscribing.
 */
using System;
using System.ComponentModel.Design.Serialization;

namespace ObroVik.Design
{
	internal class SerializationContext : IDisposable
	{
		private bool disposed;
		private string controlId = string.Empty;
		private ObroVik.MSO.OBDELIXRibbonCustomControl control;
		private IDesignerSerializationManager manager;
		private IADXDesignerInstance owner;
		
		public SerializationContext(IADXDesignerInstance owner, IDesignerSerializationManager manager, ObroVik.MSO.OBDELIXRibbonCustomControl control)
		{
			this.owner = owner;
			this.manager = manager;
			this.control = control;
			// The Id is read at construction, so control.AsRibbon must be non-null here.
			this.controlId = control.AsRibbon.Id;
			this.manager.SerializationComplete += new EventHandler(manager_SerializationComplete);
		}

		private void manager_SerializationComplete(object sender, EventArgs e)
		{
			try
			{
				this.owner.PerformAction(ActionNames.anComponentExists, this.control, null, null, null);
			}
			finally
			{
				// Disposal runs even if PerformAction throws, so the handler never stays attached.
				Dispose();
			}
		}

		public void Dispose()
		{
			if(!this.disposed)
			{
				this.disposed = true;
				this.owner.SerializationContexts.Remove(control.Site.Name);
				this.manager.SerializationComplete -= new EventHandler(this.manager_SerializationComplete);
			}
			GC.SuppressFinalize(this);
		}
	}
}
