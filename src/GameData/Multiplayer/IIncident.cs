namespace GameData.Multiplayer {
	/// <summary>
	/// How much an incident matters when choosing which to show.
	/// </summary>
	public enum IncidentPriority {
		Low,
		High,
	}

	/// <summary>
	/// Something that happened to a traveller at a place and clock time, with their money and
	/// health then; shared with other players through the server.
	/// </summary>
	public interface IIncident {
		bool isValid { get; }
		string text { get; set; }
		UnityEngine.Vector2 coordinates { get; set; }
		Utils.Time clockTime { get; set; }
		string transportType { get; set; }
		MoneyValue money { get; set; }
		int health { get; set; }
		int dayAdjustedForDateLine { get; set; }
		global::Parse.ParseObject parseObject { get; }
	}
}
