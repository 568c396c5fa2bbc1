// Stand-in for the Unity engine: UnityEngine.Caching (the asset bundle cache; there is none).
namespace UnityEngine
{
	public static class Caching
	{
		public static bool CleanCache()
		{
			return true;
		}
	}
}
