namespace GameData {
	/// <summary>
	/// The cash the player can spend.
	/// </summary>
	public interface IMoney {
		MoneyValue GetCurrentAvailableCash();
	}

	/// <summary>
	/// The cash the player can spend, with the means to change it.
	/// </summary>
	public interface IMutableMoney : IMoney {
		void SetCurrentAvailableCash(MoneyValue newValue);
		void Reset();
	}
}
