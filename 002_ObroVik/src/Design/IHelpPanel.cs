namespace ObroVik.Design
{
	using System.Collections;

	/// <summary>
	/// The help panel of DesignerSurface asks the root designer for its help verbs (index and
	/// caption), tells it when the panel shows or hides, and runs the verb the user picks.
	/// </summary>
	public interface IHelpPanel
	{
		SortedList GetVerbs();
		void VisibleChanged(bool visible);
		void ExecuteVerb(int index);
	}
}
