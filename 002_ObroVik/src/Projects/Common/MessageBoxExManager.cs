using System.Collections.Generic;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Makes and removes the MessageBoxEx boxes by name, and keeps the responses users chose to
	/// save, by box name, for the life of the process.
	/// </summary>
	internal static class MessageBoxExManager
	{
		private static readonly object sync = new object();
		private static Dictionary<string, MessageBoxEx> boxes = new Dictionary<string, MessageBoxEx>();
		private static Dictionary<string, string> savedResponses = new Dictionary<string, string>();

		/// <summary>
		/// A new box under name; a box already made under the name is removed first.
		/// </summary>
		public static MessageBoxEx CreateMessageBox(string name)
		{
			lock (sync)
			{
				MessageBoxEx box;
				if (name != null && boxes.TryGetValue(name, out box))
					box.Dispose();
				box = new MessageBoxEx(name);
				if (name != null)
					boxes[name] = box;
				return box;
			}
		}

		public static MessageBoxEx GetMessageBox(string name)
		{
			lock (sync)
			{
				MessageBoxEx box;
				return (name != null && boxes.TryGetValue(name, out box)) ? box : null;
			}
		}

		/// <summary>
		/// Closes and removes the box made under name.
		/// </summary>
		public static void DeleteMessageBox(string name)
		{
			lock (sync)
			{
				MessageBoxEx box;
				if (name != null && boxes.TryGetValue(name, out box))
				{
					boxes.Remove(name);
					box.Dispose();
				}
			}
		}

		internal static void SaveResponse(string name, string response)
		{
			if (name == null)
				return;
			lock (sync)
				savedResponses[name] = response;
		}

		internal static bool TryGetSavedResponse(string name, out string response)
		{
			response = null;
			if (name == null)
				return false;
			lock (sync)
				return savedResponses.TryGetValue(name, out response);
		}
	}
}
