/*
 * Closes the generic unified container over IMoney as a named, serializable, non-generic class.
 */
namespace GameData
{
	using System;
	[Serializable]
	public class IMoneyContainer : IUnifiedContainer<IMoney> { }
}
