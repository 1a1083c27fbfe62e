using GameData;
using GameData.Clues;
using GameData.Journeys;
using GameData.Multiplayer;
using GameResources;
using GameResources.Conversation.Impl;
using GameResources.Facts;
using GameResources.Items;
using GameResources.MapData;
using Parse;
using UnityEngine;

/// <summary>
/// The "GameData" scene: the GameData root with its subsystems, its "Multiplayer" and "Resources"
/// children, and the Parse initialiser.
/// </summary>
public static class GameDataScene
{
	public static void Build()
	{
		// The project's Script Execution Order for this scene: the map and item data load before the
		// markets (and the facts and cast) wait on them, and the load gate is made after every load started.
		EngineLoop.SetExecutionOrder(typeof(MapData), -100);
		EngineLoop.SetExecutionOrder(typeof(ItemData), -100);
		EngineLoop.SetExecutionOrder(typeof(GameDataLoadFinished), 100);

		GameObject root = global::Build.Object("GameData", null,
			typeof(GameData.GameData), typeof(Clock), typeof(Money), typeof(GameRandom), typeof(Markets), typeof(Cities),
			typeof(JourneyData), typeof(Items), typeof(ClueGeneration), typeof(VersionNumber), typeof(GameDataLoadFinished));
		global::Build.Object("Multiplayer", root.transform, typeof(MultiplayerData));
		GameObject resources = global::Build.Object("Resources", root.transform,
			typeof(GameResources.GameResources), typeof(MapData), typeof(ItemData), typeof(FactData), typeof(ConversationData),
			typeof(ImagePlacements), typeof(AssetData), typeof(AudioscapeData), typeof(AudioStingData));

		var markets = root.GetComponent<Markets>();
		markets._mapData = new IMapDataContainer { Result = resources.GetComponent<MapData>() };
		markets._itemData = new IItemDataContainer { Result = resources.GetComponent<ItemData>() };

		GameObject parseInitPrefab = global::Build.Prefab("ParseInitializeBehaviour", typeof(ParseInitializeBehaviour));
		global::Build.Object("Parse", null, typeof(ParseInitialiser)).GetComponent<ParseInitialiser>().parseInitPrefab =
			parseInitPrefab.GetComponent<ParseInitializeBehaviour>();
	}
}
