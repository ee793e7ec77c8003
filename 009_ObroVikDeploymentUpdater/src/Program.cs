using System;
using System.Windows.Forms;

namespace ObroVik.Deployment.Updater
{
	internal static class Program
	{
		/// <summary>
		/// <app>.updater.exe /sid="..." /installDir="<the add-in's folder>": runs the updater
		/// (UpdaterEngine) until its tray form closes.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			MessageHook.Install();
			using (UpdaterEngine engine = new UpdaterEngine())
				engine.Run(args);
		}
	}
}
