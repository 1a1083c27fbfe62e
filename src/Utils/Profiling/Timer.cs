namespace Utils.Profiling
{
	/// <summary>
	/// A profiling timer, made where the game times its loading and saving.
	/// </summary>
	public class Timer
	{
	}
}
