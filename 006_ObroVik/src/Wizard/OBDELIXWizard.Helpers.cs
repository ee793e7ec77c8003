using System;
using EnvDTE;
using ObroVik.Projects.Common;

namespace ObroVik.Wizard
{
	/// <summary>
	///   The members OBDELIXWizard calls and does not hold; they do for its fields what
	///   OBDELIXWizard17's do for its own.
	/// </summary>
	public partial class OBDELIXWizard
	{
		/// <summary>
		/// One-shot timer: it disables itself first, opens the pending item's designer and clears
		/// the item even when opening it fails.
		/// </summary>
		private void itemDesignerTimer_Tick(object sender, EventArgs e)
		{
			itemDesignerTimer.Enabled = false;
			if (autoOpenItem != null)
			{
				try
				{
					autoOpenItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
				}
				catch (Exception)
				{
				}
				finally
				{
					autoOpenItem = null;
				}
			}
		}

		/// <summary>
		/// Runs File.SaveAll when the IDE has that command and it is available.
		/// </summary>
		private void SaveSolution()
		{
			EnvDTE.Command command = null;
			try
			{
				command = application.Commands.Item("File.SaveAll", -1);
			}
			catch {}
			if (command != null && command.IsAvailable)
			{
				application.ExecuteCommand("File.SaveAll", "");
			}
		}

		/// <summary>
		/// Saves the solution as fileName; a failure is ignored.
		/// </summary>
		private void SaveSolutionSafely(_Solution solution, string fileName)
		{
			try
			{
				solution.SaveAs(fileName);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Sets the active configuration to start the host application when debugging.
		/// </summary>
		private void SetStartExternalProgram(Project project, string pathToHostApp)
		{
			ConfigurationManager projMgr = project.ConfigurationManager;
			if (projMgr != null)
			{
				EnvDTE.Properties projProps = projMgr.ActiveConfiguration.Properties;
				if (projProps != null)
				{
					for (int row = 1; row <= projProps.Count; row++)
					{
						Property prop = projProps.Item(row);
						if (Utilities.CompareOBDELIXStrings(prop.Name, "StartAction"))
						{
							prop.Value = 1;
						}
						if (Utilities.CompareOBDELIXStrings(prop.Name, "StartProgram"))
						{
							prop.Value = pathToHostApp;
						}
					}
				}
			}
		}
	}
}
