/*
 * Serializable class deriving from IUnifiedContainer closed over IInfoCardsView, adding no members
 * of its own.
 */
using System;

namespace GameViews.InfoCard
{
	[Serializable]
	public class IInfoCardViewContainer : IUnifiedContainer<IInfoCardsView>
	{ }
}
