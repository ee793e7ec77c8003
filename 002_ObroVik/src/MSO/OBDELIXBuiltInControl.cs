using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>Connects to a built-in control of the Office host's command bars to handle its events.</summary>
	public class OBDELIXBuiltInControl : Component
	{
		public OBDELIXBuiltInControl()
		{
		}

		public OBDELIXBuiltInControl(IContainer container) : this()
		{
			container.Add(this);
		}
	}
}
