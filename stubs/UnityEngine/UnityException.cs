// Stand-in for the Unity engine: UnityEngine.UnityException (errors the engine throws).
using System;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException()
		{
		}

		public UnityException(string message) : base(message)
		{
		}
	}
}
