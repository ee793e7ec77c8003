namespace ObroVik.MSO
{
	/// <summary>
	/// The design-time command bar preview (native COM server "ObdelixNETDesign.ObdelixCommandBar",
	/// not part of this build): the command bar and main menu editors draw their bar in it.
	/// </summary>
	public interface IADXCommandBar
	{
		void CreateCommandBar(int parentWindow, OBDELIXDockingStyle dockingStyle);
		void DestroyCommandBar();
		IADXDesignerControls ToolBar { get; }
	}
}
