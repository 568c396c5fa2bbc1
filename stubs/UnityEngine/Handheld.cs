// Stand-in for the Unity engine: Handheld (+FullScreenMovieControlMode, FullScreenMovieScalingMode); movies and vibration do nothing.
namespace UnityEngine
{
	public enum FullScreenMovieControlMode
	{
		Full = 0,
		Minimal = 1,
		CancelOnInput = 2,
		Hidden = 3,
	}

	public enum FullScreenMovieScalingMode
	{
		None = 0,
		AspectFit = 1,
		AspectFill = 2,
		Fill = 3,
	}

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			return true;
		}

		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			return true;
		}

		public static bool PlayFullScreenMovie(string path, Color bgColor)
		{
			return true;
		}

		public static bool PlayFullScreenMovie(string path)
		{
			return true;
		}

		public static void Vibrate()
		{
		}
	}
}
