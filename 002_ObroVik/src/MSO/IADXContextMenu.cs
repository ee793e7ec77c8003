namespace ObroVik.MSO
{
	/// <summary>
	/// The design-time context menu preview (native COM server "ObdelixNETDesign.ObdelixContextMenu",
	/// not part of this build).
	/// </summary>
	public interface IADXContextMenu
	{
		void CreateMenu(int parentWindow);
		void DestroyMenu();
		IADXDesignerControls Items { get; }
	}
}
