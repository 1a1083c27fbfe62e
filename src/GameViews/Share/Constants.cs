/*
 * Holds the event-name string for the share-tap event.
 */
namespace GameViews.Share {
	public static class Constants
	{
		public static string kEvent_GameDidTapShare = "GameDidTapShare";
	}
}
