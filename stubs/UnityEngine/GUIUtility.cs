// Stand-in for the Unity engine: GUIUtility; the clipboard is a stored string (the game reaches it by reflection).
namespace UnityEngine
{
	public static class GUIUtility
	{
		// Non-public on purpose: the game sets it through reflection with BindingFlags.NonPublic, as old Unity had it.
		static string systemCopyBuffer { get; set; } = "";

		public static int hotControl { get; set; }
		public static int keyboardControl { get; set; }
	}
}
