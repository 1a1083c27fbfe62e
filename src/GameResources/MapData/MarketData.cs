/*
 * Market name and description for a city; UseDefaults resets both to the constants.
 */
namespace GameResources.MapData {
	public struct MarketData {
		public string marketName;
		public string description;

		public const string defaultMarketName = "Market";
		public const string defaultMarketDescription = "";

		public void UseDefaults() {
			marketName = defaultMarketName;
			description = defaultMarketDescription;
		}
	}
}
