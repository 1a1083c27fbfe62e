/*
 * Gives the IMutableMoney specialization of the unified container its own serializable class.
 */
using System;

namespace GameData {

	[Serializable]
	public class IMutableMoneyContainer : IUnifiedContainer<IMutableMoney> { }

} // namespace GameData
