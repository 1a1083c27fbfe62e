namespace GameData {
	/// <summary>
	/// How the GameData scene loads its data: in the background (the default), or blocking until
	/// every load has finished.
	/// </summary>
	public enum DataLoadMode {
		Asynchronous,
		Synchronous,
	}
}
