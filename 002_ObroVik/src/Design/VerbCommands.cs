namespace ObroVik.Design
{
	/// <summary>
	/// The command ids of the module designer's commands, as the designer surface's toolbar runs
	/// them (DesignerSurface.ExecuteCommand / QueryCommandStatus) and the designers dispatch them
	/// (VerbCommandExecute / QueryCommandStatus).
	/// </summary>
	internal enum VerbCommands : uint
	{
		AddCommandBar = 0x0108,
		AddMainMenu = 0x0109,
		AddContextMenu = 0x0110,
		AddOlExplorerCommandBar = 0x0111,
		AddOlExplorerMainMenu = 0x0112,
		AddOlInspectorCommandBar = 0x0113,
		AddOlInspectorMainMenu = 0x0114,
		AddBuiltInControl = 0x0115,
		AddShortcut = 0x0116,
		AddOlShortcut = 0x0117,
		AddRibbonTab = 0x0118,
		AddRibbonCommand = 0x0119,
		AddRibbonQAT = 0x0120,
		AddRibbonOfficeMenu = 0x0121,
		AddRibbonContextMenu = 0x0122,
		AddRibbonBackstageView = 0x0123,
		AddSolutionModule = 0x0124,
		AddOBDELIXAllExcelTaskPanesManager = 0x0125,
		AddOBDELIXAllOlFormsManager = 0x0126,
		AddOBDELIXAllPowerPointTaskPanesManager = 0x0127,
		AddOBDELIXAllWordTaskPanesManager = 0x0128,
		AutoArrange = 0x0129,
		HelpPanel = 0x0333
	}
}
