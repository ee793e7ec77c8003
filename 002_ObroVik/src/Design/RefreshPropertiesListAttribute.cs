namespace ObroVik.Design
{
	using System;
	using System.Collections;

	/// <summary>
	/// On a component property: the other properties (by name) that VisualDesigner refreshes in the
	/// bottom pane when this one changes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class RefreshPropertiesListAttribute : Attribute
	{
		private readonly ArrayList properties;

		public RefreshPropertiesListAttribute(params string[] properties)
		{
			this.properties = new ArrayList(properties);
		}

		public ArrayList Properties
		{
			get { return this.properties; }
		}
	}
}
