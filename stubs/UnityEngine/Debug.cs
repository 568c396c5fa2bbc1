// Stand-in for the Unity engine: UnityEngine.Debug (log lines go to standard error; a release player, so isDebugBuild is false).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild
		{
			// Always false here, unlike Unity, where it is true in the editor and in development
			// builds.
			get { return false; }
		}

		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
			Application.RaiseLogMessage(Convert.ToString(message), LogType.Log);
		}

		public static void Log(object message, Object context)
		{
			// The context object is ignored here; Unity uses it to link the log entry to that
			// object.
			Log(message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Console.Error.WriteLine("Warning: " + message);
			Application.RaiseLogMessage(Convert.ToString(message), LogType.Warning);
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			LogWarning(string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
			Application.RaiseLogMessage(Convert.ToString(message), LogType.Error);
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			LogError(string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine("Exception: " + exception);
			Application.RaiseLogMessage(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace);
		}

		public static void LogException(Exception exception, Object context)
		{
			LogException(exception);
		}

		public static void Assert(bool condition)
		{
			if (!condition)
				LogError("Assertion failed");
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition)
				LogError("Assertion failed: " + message);
		}

		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}
	}
}
