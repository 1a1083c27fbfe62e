using UnityEngine;

/// <summary>
/// File helpers.
/// </summary>
public static class FileX
{
	/// <summary>
	/// Opens the file or folder with the system's handler for it.
	/// </summary>
	public static void Open(string path)
	{
		Application.OpenURL("file://" + System.IO.Path.GetFullPath(path));
	}
}
