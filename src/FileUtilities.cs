using System.IO;
using UnityEngine;

/// <summary>
/// Plain text files in the app's persistent data folder (debug dumps and inputs of the consoles).
/// </summary>
public static class FileUtilities
{
	public static void WriteToFile(string inFileName, string inText, bool inAppend)
	{
		string path = GetPath(inFileName);
		if (inAppend)
		{
			File.AppendAllText(path, inText ?? string.Empty);
		}
		else
		{
			File.WriteAllText(path, inText ?? string.Empty);
		}
	}

	/// <summary>
	/// The file's text, or an empty string when there is no such file.
	/// </summary>
	public static string ReadFromFile(string inFileName)
	{
		string path = GetPath(inFileName);
		return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
	}

	private static string GetPath(string inFileName)
	{
		return Path.Combine(Application.persistentDataPath, inFileName);
	}
}
