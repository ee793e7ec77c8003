namespace ObroVik.Design
{
	using System;

	/// <summary>
	/// Marks a property that VisualDesigner shows for a component on its surface; VisualDesigner
	/// finds it by its type name.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class SupportedInVisualDesignerAttribute : Attribute
	{
		private bool visible = true;

		public SupportedInVisualDesignerAttribute()
		{
		}

		public SupportedInVisualDesignerAttribute(bool visible)
		{
			this.visible = visible;
		}

		public bool Visible
		{
			get { return this.visible; }
		}
	}
}
