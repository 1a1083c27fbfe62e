using System.Linq;
using NUnit.Framework;
using UnityEngine;
using Game.Luggage;
using GameViews.Item;
using GameViews.Luggage;
using GameViews.Market;

/// <summary>
/// The luggage as the player packs it, in the loaded game, dragged where a player drags: an item
/// packed beside one already in the suitcase, and one of them dragged out again.
/// </summary>
public class LuggageTests
{
	[TearDown]
	public void TearDown()
	{
		GameScenes.Unload();
	}

	static Vector2 Centre(Component component)
	{
		return RectTransformUtility.GetScreenRect((RectTransform)component.transform).center;
	}

	/// <summary>Presses at one point, moves to the other over a few frames, holds there while the item follows, and releases.</summary>
	static void Drag(Vector2 from, Vector2 to)
	{
		Input.SimulatePointer(from, false);
		EngineLoop.RunFrame();
		for (int i = 0; i <= 10; i++)
		{
			Input.SimulatePointer(Vector2.Lerp(from, to, i / 10f), true);
			EngineLoop.RunFrame();
		}
		GameScenes.RunSeconds(0.5f);
		Input.SimulatePointer(to, false);
		GameScenes.RunSeconds(1);
	}

	[Test]
	public void PackingAnItemAndDraggingItOutLeavesTheOtherPacked()
	{
		GameScenes.LoadReadyToLeaveLondon();
		Game.Static.gameController.ShowMarket();
		var view = (MarketAndLuggageView)GameViews.Static.marketAndLuggageView;
		GameScenes.RunUntil(() => view.isFullyVisible && view.GetComponentsInChildren<MarketItemView>().Length > 0, "the market's items");
		GameScenes.RunSeconds(1);
		// London's story packed Fogg's umbrella; the market offers the rest.
		SuitcaseView suitcaseView = view.luggageView.suitcases[0];
		InventoryItemView umbrella = view.GetComponentsInChildren<InventoryItemView>().Single();
		MarketItemView marketItem = view.GetComponentsInChildren<MarketItemView>().First(item => item.item.stats.size == 1);

		Drag(Centre(marketItem), suitcaseView.itemContainer.SuitcasePositionToWorldPosition(new SuitcasePosition(1, 0)));
		Assert.AreEqual(2, suitcaseView.suitcase.contents.Count);
		InventoryItemView packed = view.GetComponentsInChildren<InventoryItemView>().Single(item => item != umbrella);
		Assert.AreSame(marketItem.item, packed.item);
		Rect umbrellaRect = RectTransformUtility.GetScreenRect(umbrella.rectTransform);
		Rect packedRect = RectTransformUtility.GetScreenRect(packed.rectTransform);
		Assert.IsTrue(umbrellaRect.xMax <= packedRect.xMin || packedRect.xMax <= umbrellaRect.xMin || umbrellaRect.yMax <= packedRect.yMin || packedRect.yMax <= umbrellaRect.yMin,
			"the packed items overlap: " + umbrellaRect + " and " + packedRect);

		// Back to the wardrobe: only the item under the pointer goes.
		Drag(Centre(packed), Centre(view.marketView.titleText));
		CollectionAssert.AreEqual(new[] { umbrella.InventoryItem }, suitcaseView.suitcase.contents);
		Assert.IsTrue(umbrella != null && umbrella.slot != null, "the umbrella left its slot");
		Assert.AreEqual(umbrellaRect, RectTransformUtility.GetScreenRect(umbrella.rectTransform));
		CollectionAssert.IsEmpty(GameScenes.exceptions);
	}
}
