using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.MSO
{
	/// <summary>
	/// A ribbon component (tab, group, control, menu, quick access toolbar, backstage item ...):
	/// its Ribbon XML element (XmlType), its place in the tree (Collection, Root) and the child
	/// collections it has (null where the element has none).
	/// </summary>
	public interface IADXRibbonComponent : IComponent
	{
		string Id { get; set; }
		string XmlType { get; }
		OBDELIXRibbonCustomControl AsRibbon { get; }
		OBDELIXRibbonButton AsRibbonButton { get; }
		OBDELIXRibbonControlCollection Collection { get; }
		IADXRibbonComponent Root { get; }
		OBDELIXRibbonControlCollection Controls { get; set; }
		OBDELIXRibbonControlCollection Items { get; set; }
		OBDELIXRibbonControlCollection TopItems { get; set; }
		OBDELIXRibbonControlCollection BottomItems { get; set; }
		OBDELIXRibbonControlCollection FirstColumn { get; set; }
		OBDELIXRibbonControlCollection SecondColumn { get; set; }
		OBDELIXRibbonControlCollection PrimaryItem { get; set; }
		int ControlsRestricted { get; }
		bool IsMovable { get; }
		bool IsControlAllowed(IADXRibbonComponent control, string collectionName);
		string Caption { get; set; }
		string Description { get; set; }
		string KeyTip { get; set; }
		string ScreenTip { get; set; }
		string SuperTip { get; set; }
		string Text { get; set; }
		string Title { get; set; }
		string SelectedItemId { get; set; }
		int SelectedItemIndex { get; set; }
		bool Enabled { get; set; }
		bool Visible { get; set; }
		bool Pressed { get; set; }
		bool ShowCaption { get; set; }
		int Image { get; set; }
		ImageList ImageList { get; set; }
		Color ImageTransparentColor { get; set; }
		OBDELIXRibbonXControlSize Size { get; set; }
		OBDELIXRibbons Ribbons { get; set; }
	}
}
