namespace ObroVik.Design
{
	using System.ComponentModel.Design;

	public partial class MSFormsWordDesigner
	{
		/// <summary>
		/// A component of the module changed: the designer has nothing to do then (the visual
		/// designer and the editors follow changes themselves), as in the XLL designers.
		/// </summary>
		protected void ComponentPropertyChanged(object sender, ComponentChangedEventArgs e)
		{
		}
	}
}
