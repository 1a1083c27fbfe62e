namespace Utils
{
	/// <summary>
	/// URL text helpers.
	/// </summary>
	public static class WWW
	{
		/// <summary>
		/// Escapes the text for use inside a URL.
		/// </summary>
		public static string EscapeURL(string text)
		{
			return System.Uri.EscapeDataString(text);
		}
	}
}
