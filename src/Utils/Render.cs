namespace Utils
{
	/// <summary>
	/// Facts about what is rendered.
	/// </summary>
	public static class Render
	{
		/// <summary>
		/// Width over height of the screen being rendered to.
		/// </summary>
		public static float CurrentRenderAspect()
		{
			return (float)UnityEngine.Screen.width / UnityEngine.Screen.height;
		}
	}
}
