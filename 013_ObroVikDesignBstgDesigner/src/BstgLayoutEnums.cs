using System;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// The directions in which a backstage control stretches to fill its parent.
	/// </summary>
	public enum ExpandEnum
	{
		Neither,
		Horizontal,
		Both
	}

	/// <summary>
	/// The item size of a backstage menu group.
	/// </summary>
	public enum ItemSizesEnum
	{
		Normal,
		Large
	}

	/// <summary>
	/// The task heights of task groups in pixels at 96 DPI; the values are read as heights.
	/// </summary>
	public enum TaskSizesHeight
	{
		Small = 30,
		Medium = 44,
		Large = 76
	}

	/// <summary>
	/// The task sizes a task group may use, combined as flags.
	/// </summary>
	[Flags]
	public enum AllowedTaskSizesEnum
	{
		Small = 1,
		Medium = 2,
		Large = 4
	}

	/// <summary>
	/// The direction in which a layout container stacks its children.
	/// </summary>
	public enum ChildrenLayoutEnum
	{
		Vertical,
		Horizontal
	}

	/// <summary>
	/// The alignment of a layout container's children.
	/// </summary>
	public enum ChildrenAlignEnum
	{
	}

	/// <summary>
	/// The looks of a backstage group button.
	/// </summary>
	public enum BstgGroupButtonStyles
	{
		Normal,
		Large,
		Borderless
	}

	/// <summary>
	/// The direction of a MoveControlUp/MoveControlDown call.
	/// </summary>
	public enum BstgMoveAvenues
	{
		Up,
		Down
	}
}
