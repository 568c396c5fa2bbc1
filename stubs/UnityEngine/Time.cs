// Stand-in for the Unity engine: UnityEngine.Time (advances only through EngineLoop.Frame, so runs are repeatable).
namespace UnityEngine
{
	public static class Time
	{
		static float s_TimeScale = 1f;

		public static float time { get; private set; }

		public static float deltaTime { get; private set; }

		public static float unscaledTime { get; private set; }

		public static float unscaledDeltaTime { get; private set; }

		/// <summary>
		/// Grows only through Advance, not with the wall clock as in Unity.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }

		/// <summary>
		/// Equals time; Unity restarts it on scene load.
		/// </summary>
		public static float timeSinceLevelLoad
		{
			get { return time; }
		}

		public static int frameCount { get; private set; }

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
			deltaTime = dt * s_TimeScale;
			time += deltaTime;
		}

		internal static void ResetTime()
		{
			time = 0f;
			deltaTime = 0f;
			unscaledTime = 0f;
			unscaledDeltaTime = 0f;
			realtimeSinceStartup = 0f;
			frameCount = 0;
			s_TimeScale = 1f;
		}
	}
}
