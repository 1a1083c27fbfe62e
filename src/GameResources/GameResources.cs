/*
 * Registers the most recently enabled GameResources component as the shared instance and, on
 * enable, resolves each game-data interface it exposes through GetComponentWhichImplements. Other
 * code reaches these through the Static facade, whose getters return null while no instance is
 * registered. OnDisable releases the instance slot and every cached interface, so these references
 * are only valid while the owning component is enabled.
 */
using System;
using UnityEngine;
using Utils;
using GameResources.MapData;
using GameResources.Facts;
using GameResources.Conversation;
using GameResources.Items;

namespace GameResources {
	public class GameResources : MonoBehaviour, IGameResources {
		// ---------------------------------------------------------------------------------
		
		private static WeakReference<GameResources> _instance = new WeakReference<GameResources>();

		public static IGameResources instance {
			// Reads null when nothing is registered or the slot has been cleared by OnDisable.
			get { return _instance != null ? _instance.Target : null; }
		}
		
		// ---------------------------------------------------------------------------------

		private IConversationData _conversationData;
		public IConversationData conversationData { get { return _conversationData; } }
		
		private IItemData _itemData;
		public IItemData itemData { get { return _itemData; } }
		
		private IMapData _mapData;
		public IMapData mapData { get { return _mapData; } }
		
		private IImagePlacements _imagePlacements;
		public IImagePlacements imagePlacements { get { return _imagePlacements; } }
		
		private IAssetData _assetData;
		public IAssetData assetData { get { return _assetData; } }
		
		private IAudioscapeData _audioscapeData;
		public IAudioscapeData audioscapeData { get { return _audioscapeData; } }
		
		private IAudioStingData _audioStingData;
		public IAudioStingData audioStingData { get { return _audioStingData; } }
		
		private IFactData _factData;
		public IFactData factData { get { return _factData; } }
		
		// ---------------------------------------------------------------------------------

		void OnEnable () {
			// A later-enabled instance replaces an earlier one here. The lookups below run on
			// every enable, so components swapped in while disabled are picked up when it is
			// enabled again.
			_instance.Target = this;

			_conversationData = this.GetComponentWhichImplements<IConversationData>();
			_itemData = this.GetComponentWhichImplements<IItemData>();
			_mapData = this.GetComponentWhichImplements<IMapData>();
			_imagePlacements = this.GetComponentWhichImplements<IImagePlacements>();
			_assetData = this.GetComponentWhichImplements<IAssetData>();
			_audioscapeData = this.GetComponentWhichImplements<IAudioscapeData>();
			_audioStingData = this.GetComponentWhichImplements<IAudioStingData>();
			_factData = this.GetComponentWhichImplements<IFactData>();
		}

		void OnDisable () {
			// Only clears the slot if it still points at this component, so disabling an older
			// instance does not unregister a newer one that has since been enabled.
			if (_instance.Target == this) {
				_instance.Target = null;
			}

			_conversationData = null;
			_itemData = null;
			_mapData = null;
			_imagePlacements = null;
			_assetData = null;
			_audioscapeData = null;
			_audioStingData = null;
			_factData = null;
		}
		
		// ---------------------------------------------------------------------------------
	}
	
	/// <summary>
	/// Each property returns null instead of throwing when no GameResources instance is registered,
	/// so callers such as CityInfo still have to handle a null result.
	/// </summary>
	public static class Static {
		public static IGameResources resources { get { return GameResources.instance; } }
		public static IConversationData conversationData { get { return resources != null ? resources.conversationData : null; } }
		public static IItemData itemData { get { return resources != null ? resources.itemData : null; } }
		public static IMapData mapData { get { return resources != null ? resources.mapData : null; } }
		public static IImagePlacements imagePlacements { get { return resources != null ? resources.imagePlacements : null; } }
		public static IAssetData assetData { get { return resources != null ? resources.assetData : null; } }
		public static IAudioscapeData audioscapeData { get { return resources != null ? resources.audioscapeData : null; } }
		public static IAudioStingData audioStingData { get { return resources != null ? resources.audioStingData : null; } }
		public static IFactData factData { get { return resources != null ? resources.factData : null; } }
	}
}
