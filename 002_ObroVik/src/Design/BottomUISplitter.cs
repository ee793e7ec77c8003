using System.Windows.Forms;

namespace ObroVik.Design
{
    /// <summary>
    /// The splitter between the Visual Studio designer and the bottom pane of DesignerSurface.
    /// The surface sets its MinSize/MinExtra; the pane (DesignerPaneManager) enables it only while
    /// the pane is expanded (DPState.Default).
    /// </summary>
    internal class BottomUISplitter : Splitter
    {
    }
}
