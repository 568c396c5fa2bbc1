/*
 * Formats a message with string.Format and writes it as a Unity warning.
 */
using UnityEngine;

public static class Log
{
	public static void WarnFormat(string format, params object[] args)
	{
		Debug.LogWarning(string.Format(format, args));
	}
}
