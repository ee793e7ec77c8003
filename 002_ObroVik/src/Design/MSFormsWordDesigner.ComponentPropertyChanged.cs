namespace ObroVik.Design
{
	using System.ComponentModel.Design;

	public partial class MSFormsWordDesigner
	{
		/// <summary>
		/// A component of the module changed: the change that ComponentPropertyChanging flagged
		/// is done, so the next change of the module is checked again.
		/// </summary>
		protected void ComponentPropertyChanged(object sender, ComponentChangedEventArgs e)
		{
			this.changingHandled = false;
		}
	}
}
