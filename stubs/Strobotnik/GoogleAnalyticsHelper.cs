// Stand-in for the analytics package's helper: whether the player lets analytics be recorded.
public static class GoogleAnalyticsHelper
{
	public static bool analyticsEnabled = true;
}
