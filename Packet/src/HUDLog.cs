/*
 * Keeps every logged message in a list and also writes each one to the Unity console.
 */
using System.Collections.Generic;
using UnityEngine;

public static class HUDLog
{
	private static readonly List<string> lines = new List<string>();

	public static void Log(string message)
	{
		lines.Add(message);
		Debug.Log(message);
	}

	public static void Clear()
	{
		lines.Clear();
	}
}
