// Stand-in for the Unity engine: Handheld (+FullScreenMovieControlMode, FullScreenMovieScalingMode); a movie prints that it plays, vibration does nothing.
using System;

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
		// Prints the movie the screen would play, with its controls and scaling.
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			// bgColor is not used; in Unity it colours the bars around the movie.
			Console.WriteLine("movie " + path + " plays full screen (controls " + controlMode + ", scaling " + scalingMode + ")");
			return true;
		}

		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			return PlayFullScreenMovie(path, bgColor, controlMode, FullScreenMovieScalingMode.AspectFit);
		}

		public static bool PlayFullScreenMovie(string path, Color bgColor)
		{
			return PlayFullScreenMovie(path, bgColor, FullScreenMovieControlMode.Full);
		}

		public static bool PlayFullScreenMovie(string path)
		{
			return PlayFullScreenMovie(path, Color.black);
		}

		public static void Vibrate()
		{
		}
	}
}
