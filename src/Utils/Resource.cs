namespace Utils
{
	/// <summary>
	/// Paths of resources, which always use '/' whatever the platform.
	/// </summary>
	public static class Resource
	{
		public static string PathCombine(string folder, string name)
		{
			if (string.IsNullOrEmpty(folder))
			{
				return name;
			}
			return folder.TrimEnd('/') + "/" + name;
		}
	}
}
