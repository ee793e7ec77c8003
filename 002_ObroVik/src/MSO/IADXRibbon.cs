namespace ObroVik.MSO
{
	/// <summary>
	/// The design-time ribbon preview (native COM server "ObdelixNETDesign.ObdelixRibbon", not
	/// part of this build).
	/// </summary>
	public interface IADXRibbon
	{
		void CreateRibbon(int parentWindow);
		void DestroyRibbon();
		IADXDesignerControls Tabs { get; }
	}
}
