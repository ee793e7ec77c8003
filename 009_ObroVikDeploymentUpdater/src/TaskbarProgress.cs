namespace ObroVik.Deployment.Updater
{
	/// <summary>
	/// The progress states of the updater window's taskbar button (MainForm.UpdateTaskBarProgress).
	/// </summary>
	internal static class TaskbarProgress
	{
		public enum TaskbarStates
		{
			NoProgress = 0,
			Indeterminate = 0x1,
			Normal = 0x2,
			Error = 0x4,
			Paused = 0x8
		}
	}
}
