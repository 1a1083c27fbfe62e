using GameResources.MapData;
using GameResources.Facts;
using GameResources.Conversation;
using GameResources.Items;

namespace GameResources {
	/// <summary>
	/// The game's static data providers, found on the GameResources object.
	/// </summary>
	public interface IGameResources {
		IConversationData conversationData { get; }
		IItemData itemData { get; }
		IMapData mapData { get; }
		IImagePlacements imagePlacements { get; }
		IAssetData assetData { get; }
		IAudioscapeData audioscapeData { get; }
		IAudioStingData audioStingData { get; }
		IFactData factData { get; }
	}
}
