namespace ObroVik.MSO
{
	/// <summary>
	/// The control set of a design-time preview server (IADXCommandBar.ToolBar,
	/// IADXContextMenu.Items, IADXRibbon.Tabs): the editors add, move, select and update the
	/// preview's controls through it, naming each control by its tag. The preview servers are
	/// native COM servers that are not part of this build; nothing here implements it.
	/// </summary>
	public interface IADXDesignerControls
	{
		void BeginUpdate(string tag);
		void EndUpdate(string tag);
		void AddControl(OBDELIXControlType type, string parentTag, string tag, string caption);
		void SetParent(string parentTag, string tag, int index);
		void DeleteControl(string tag);
		void SelectControl(string tag);
		void UpdateProp(string tag, OBDELIXControlPropertyType property, object value);
		void UpdatePicture(string tag, OBDELIXControlPropertyType property, IPicture picture);
	}
}
