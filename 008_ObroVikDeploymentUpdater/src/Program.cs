using System.ServiceProcess;

namespace ObroVik.Deployment.Updater
{
	internal static class Program
	{
		/// <summary>
		/// Started by the service control manager (mono-service on Linux) with the add-in's install
		/// folder as its argument.
		/// </summary>
		private static void Main(string[] args)
		{
			ServiceBase.Run(new ServiceBase[] { new UpdaterService(args) });
		}
	}
}
