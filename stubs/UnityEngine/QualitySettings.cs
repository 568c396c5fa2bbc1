// Stand-in for the Unity engine: QualitySettings; the level and vsync count are stored.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
		public static string[] names { get { return new string[] { "Low", "Medium", "High" }; } }

		static int level = 2;

		public static int GetQualityLevel()
		{
			return level;
		}

		public static void SetQualityLevel(int index)
		{
			level = index;
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = index;
		}
	}
}
