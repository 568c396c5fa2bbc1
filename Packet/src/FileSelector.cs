/*
 * Clears the remembered last file, which is stored under a PlayerPrefs key.
 */
using UnityEngine;

public static class FileSelector
{
	public enum Status
	{
		OK,
		Cancelled,
	}

	private const string lastFileKey = "FileSelector.lastFile";

	public static void ResetLastFile()
	{
		PlayerPrefs.DeleteKey(lastFileKey);
	}
}
