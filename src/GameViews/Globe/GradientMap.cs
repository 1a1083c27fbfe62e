/*
 * Keeps an ordered stack of named gradient layers, each fading toward a target opacity, and blends
 * them into one composite texture that RangeForUsage maps into per-usage strips. AddLayer,
 * RemoveLayerWithUsage and SetOpacityOfLayer edit the stack; a replaced or removed layer is marked
 * dying and stays in the list until its opacity reaches zero. Each Update first advances every
 * layer's opacity, marking the composite dirty when any changed, and then rebuilds it if dirty. A
 * rebuild gathers each layer's current opacity and texture and queues the blend through
 * DeferredRenderTask into a RenderTexture sized from the first layer's texture. Layers are kept in
 * ascending priority: the built-in base layer first, then unlisted usage names, then names from
 * prioritisedLayerUsageNames in array order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using InputBlendTexture = Utils.Texture.InputBlendTexture;

namespace GameViews.Globe {
	public interface IGradientMap {

		Texture currentGradient { get; }
		int numUsageTypes { get; }

		void Awake ();

		GradientMap.Range RangeForUsage (GradientMap.UsageType type, float timeOfDay);

		GradientLayerInfo GetLayerInfoForUsage (string layerUsageName);
		string GradientNameForUsage (string layerUsageName);

		bool AddLayer (GradientLayerInfo layerInfo);
		bool RemoveLayerWithUsage (string layerUsageName, float fadeTime);

		string GetCurrentGradientNameForUsageLayer (string layerUsageName);

		void SetOpacityOfLayer (string layerUsageName, float opacity, float fadeTime);

		Texture2D FindBaseGradientMapWithName (string name);
	}

	public class GradientMap : MonoBehaviour, IGradientMap {

		[Serializable]
		public struct GradientMapEntry {
			public string name;
			public Texture2D gradientMap;
		}

		/// <summary>
		/// RangeForUsage uses each value's integer as the index of a horizontal tile, and
		/// numUsageTypes counts the values, so with these four each tile is a quarter of the
		/// texture's width; reordering or adding values moves the tiles.
		/// </summary>
		public enum UsageType {
			Sky,
			Land,
			Sea,
			Landmark,
		}

		public struct Range {
			public Vector2 texCoordMin;
			public Vector2 texCoordMax;
		}

		public GradientMapEntry[] baseGradientMaps;
		public string defaultGradientMapName = "default";

		/// <summary>
		/// An entry at index i gets priority i + 1, so later entries are inserted further along
		/// layerInfos; names not listed get priority 0.
		/// </summary>
		public string[] prioritisedLayerUsageNames;

		/// <summary>
		/// Usage name of the layer Awake adds; it gets priority -1 and is always inserted at index
		/// 0.
		/// </summary>
		string defaultGradientMapLayerName = "baseDefault";

		/// <summary>
		/// Taken only around the rebuild in UpdateCompositeGradientMap; the methods that edit
		/// layerInfos do not take it.
		/// </summary>
		object _gradientMapUpdateLock = new object();

		/// <summary>
		/// Reused for every rebuild and cleared at its start.
		/// </summary>
		List<InputBlendTexture>		_updateCompositeGradientMapBlendTextures = new List<InputBlendTexture>();
		/// <summary>
		/// Sorted by ascending priority. A dying entry and a live entry with the same usage name
		/// can both be present; lookups by usage name skip dying entries.
		/// </summary>
		List<InternalLayerInfo>		layerInfos = new List<InternalLayerInfo>();
		Texture							combinedGradient = null;
		bool							_isCompositeGradientMapDirty = true;

		/// <summary>
		/// Also reports dirty when no composite exists yet, or when the RenderTexture has lost its
		/// GPU contents (IsCreated is false), so a rebuild happens even without a layer change.
		/// </summary>
		bool 							isCompositeGradientMapDirty { 
			get {
				if ( combinedGradient == null ) {
					return true;
				}

				var combinedGradientRenderTexture = combinedGradient as RenderTexture;
				if ( combinedGradientRenderTexture != null && !combinedGradientRenderTexture.IsCreated() ) {
					return true;
				}

				return _isCompositeGradientMapDirty;
			}

			set { _isCompositeGradientMapDirty = value; }
		}

		// PUBLICS

		public int numUsageTypes {
			get { return Enum.GetValues( typeof(UsageType) ).Length; }
		}

		/// <summary>
		/// Builds the composite on first access; because the blend is queued as a deferred task,
		/// the returned RenderTexture may be filled only later.
		/// </summary>
		public Texture currentGradient {
			get {
				if ( combinedGradient == null ) {
					UpdateCompositeGradientMap();
				}
				return combinedGradient;
			}
		}

		/// <summary>
		/// The base layer has full opacity and zero blend time, so it snaps from 0 to 1 on the
		/// first Update; being added under the reserved usage name, it lands at index 0.
		/// </summary>
		public void Awake ()
		{
			var defaultLayerInfo = new GradientLayerInfo();
			defaultLayerInfo.gradientMapName = defaultGradientMapName;
			defaultLayerInfo.desiredOpacity = 1.0f;
			defaultLayerInfo.desiredOpacityBlendTime = 0.0f;
			defaultLayerInfo.layerUsageName = defaultGradientMapLayerName;
			AddLayer( defaultLayerInfo );
		}

		/// <summary>
		/// With four usage types and a 256x64 gradient, Land (index 1) gets u from 0.25 + 0.5/256
		/// to 0.5 - 0.5/256. The half-texel insets keep samples on the tile's own texel centres. v
		/// is one row chosen by timeOfDay; Mathf.Lerp clamps it to 0..1. With no gradient the
		/// zeroed Range is returned.
		/// </summary>
		public Range RangeForUsage (UsageType type, float timeOfDay)
		{
			Range	range = new Range();

			float tileSize = 1.0f / numUsageTypes;
			int typeIdx = (int)type;
			Texture gm = this.currentGradient;
	
			if ( gm != null ) {
				float texelOffsetH = 0.5f / gm.width;
				float texelOffsetV = 0.5f / gm.height;
				float texOffsetV = Mathf.Lerp( texelOffsetV, 1.0f - texelOffsetV, timeOfDay );

				range.texCoordMin = new Vector2( (tileSize * typeIdx) + texelOffsetH, texOffsetV );
				range.texCoordMax = new Vector2( (tileSize * (typeIdx+1)) - texelOffsetH, texOffsetV );
			}

			return range;
		}

		public GradientLayerInfo GetLayerInfoForUsage( string layerUsageName )
		{
			var index = FindCurrentLayerIndexForUsageType( layerUsageName );
			// FindCurrentLayerIndexForUsageType returns layerInfos.Count when nothing matches,
			// giving null here.
			return (index != layerInfos.Count) ? layerInfos[index].userLayerInfo : null;
		}

		public string GradientNameForUsage( string layerUsageName )
		{
			var layerInfo = GetLayerInfoForUsage( layerUsageName );
			return layerInfo != null ? layerInfo.gradientMapName : null;
		}

		/// <summary>
		/// Returns true when a live layer with this usage already existed, whether or not it was
		/// replaced. An identical layer leaves the stack unchanged. Otherwise the old entry starts
		/// dying over the new layer's blend time, and the new one is inserted just before it. The
		/// new entry starts at opacity 0 and fades in. The caller's GradientLayerInfo object is
		/// stored, not copied, so later Updates and SetOpacityOfLayer write into it.
		/// </summary>
		public bool AddLayer( GradientLayerInfo layerInfo )
		{
			var layerAlreadyExists = false;
			var newLayerInfo = new InternalLayerInfo( layerInfo, owner: this );

			{
				var layerIndex = FindCurrentLayerIndexForUsageType(layerInfo.layerUsageName);
				if (layerIndex != layerInfos.Count )
				{
					layerAlreadyExists = true;

					// if it's the same, ignore it.
					if ( !AreLayerInfosEquiv( layerInfo, layerInfos[layerIndex].userLayerInfo) )
					{
						layerInfos[layerIndex].isDying = true;
						layerInfos[layerIndex].dyingFadeTime = layerInfo.desiredOpacityBlendTime;
						layerInfos.Insert( layerIndex, newLayerInfo );
						MarkCompositeGradientMapDirty();
					}
				}
				else
				{
					var insertIndex = CalculateUsageTypeLayerInsertLocation( layerInfo.layerUsageName );
					layerInfos.Insert( insertIndex, newLayerInfo );
					MarkCompositeGradientMapDirty();
				}
			}

			return layerAlreadyExists;
		}

		/// <summary>
		/// Only marks the layer dying. The next Update sees its opacity move toward zero and marks
		/// the composite dirty. With fadeTime 0 the layer drops to 0 and is removed in that same
		/// Update.
		/// </summary>
		public bool RemoveLayerWithUsage( string layerUsageName, float fadeTime )
		{
			var layerIndex = FindCurrentLayerIndexForUsageType(layerUsageName);
			if (layerIndex != layerInfos.Count)
			{
				layerInfos[layerIndex].isDying = true;
				layerInfos[layerIndex].dyingFadeTime = fadeTime;
				return true;
			}

			return false;
		}

		public string GetCurrentGradientNameForUsageLayer (string layerUsageName)
		{
			var layerIndex = FindCurrentLayerIndexForUsageType( layerUsageName );
			// Returns an empty string when no live layer matches, unlike GradientNameForUsage,
			// which returns null.
			return layerIndex != layerInfos.Count ? layerInfos[layerIndex].userLayerInfo.gradientMapName : "";
		}

		/// <summary>
		/// Only sets new targets on the shared layer info; InternalLayerInfo.Update performs the
		/// fade. An unknown or dying usage is ignored.
		/// </summary>
		public void SetOpacityOfLayer (string layerUsageName, float opacity, float fadeTime)
		{
			var layerIndex = FindCurrentLayerIndexForUsageType( layerUsageName );
			if ( layerIndex == layerInfos.Count ) {
				return;
			}
			var info = layerInfos[layerIndex];

			info.userLayerInfo.desiredOpacity = opacity;
			info.userLayerInfo.desiredOpacityBlendTime = fadeTime;
		}

		public Texture2D FindBaseGradientMapWithName( string name ) {
			// Linear search; the first entry with a matching name wins, and null is returned when
			// none match.
			foreach ( var gm in baseGradientMaps ) {
				if (gm.name == name) {
					return gm.gradientMap;
				}
			}
			return null;
		}

		// Unity Overrides

		public void Update ()
		{
			// Run _before_ layer infos are updated to mark the state as dirty, any subsequently modified layers will remain dirty for the next round.
			UpdateLayerInfos( Time.deltaTime);

			// Update background tasks
			UpdateCompositeGradientMap();
		}

		// PRIVATES
		private void UpdateLayerInfos( float deltaTime )
		{
			// Dead layers are collected and removed after the loop, because removing from
			// layerInfos while enumerating it would throw. A layer counts as dead once dying and
			// exactly at 0, which InternalLayerInfo.Update reaches by snapping when its remaining
			// fade time runs out.
			List<InternalLayerInfo> deadLayerInfos = null;
			foreach ( var li in layerInfos ) {
				var dirty = li.Update( deltaTime );
				if (dirty) {
					MarkCompositeGradientMapDirty();
				}

				if ( li.isDying && li.currentOpacity == 0.0f) {
					if ( deadLayerInfos == null ) {
						deadLayerInfos = new List<InternalLayerInfo>();
					}
					deadLayerInfos.Add( li );
				}
			}

			if ( deadLayerInfos != null ) {
				foreach ( var dli in deadLayerInfos ) {
					layerInfos.Remove( dli );
				}
			}
		}

		/// <summary>
		/// With no layers, the composite becomes the named default base texture itself rather than
		/// a blend.
		/// </summary>
		void UpdateCompositeGradientMap ()
		{
			lock ( _gradientMapUpdateLock ) {
				if (isCompositeGradientMapDirty) {
					if ( layerInfos.Count > 0) {
						// Build the InputBlendTexture array from all layers.
						List<InputBlendTexture> blendTextures = _updateCompositeGradientMapBlendTextures;
						blendTextures.Clear();

						foreach ( var li in layerInfos ) {
							var inputTexture = new InputBlendTexture ();
							inputTexture.blendWeight = li.currentOpacity;
							inputTexture.texture = li.GetAssociatedGradientMap();
							blendTextures.Add( inputTexture );
						}

						RenderTexture combinedGradientRenderTexture = null;

						// Size comes from the first layer, normally the base layer at index 0.
						var tex0 = blendTextures.First().texture;
						var combinedGradientTextureWidth = tex0.width;
						var combinedGradientTextureHeight = tex0.height;

						// The RenderTexture cast check covers both the first build and the case
						// where the composite is the Texture2D fallback.
						if ( combinedGradient as RenderTexture == null ||  combinedGradient.width != combinedGradientTextureWidth || combinedGradient.height != combinedGradientTextureHeight ) {
							combinedGradientRenderTexture = new RenderTexture( combinedGradientTextureWidth, combinedGradientTextureHeight, 0 );
						}
						else {
							combinedGradientRenderTexture = combinedGradient as RenderTexture;
						}

						// The blend is drawn later by the deferred task, while the target
						// RenderTexture is published right away on the next line.
						DeferredRenderTask.AddTask( () => {
							Utils.Texture.LayerTextures( blendTextures.ToArray(), combinedGradientRenderTexture );
						} );
						combinedGradient = combinedGradientRenderTexture;
					}
					else {
						combinedGradient = FindBaseGradientMapWithName( defaultGradientMapName );
					}

					isCompositeGradientMapDirty = false;
				}
			}
		}

		/// <summary>
		/// Returns layerInfos.Count as the not-found value; every caller compares against it.
		/// </summary>
		int FindCurrentLayerIndexForUsageType( string layerUsageType )
		{
			for (int i = 0; i < layerInfos.Count; ++i)
			{
				var li = layerInfos[i];
				if ((!li.isDying) && (li.userLayerInfo.layerUsageName == layerUsageType))
				{
					return i;
				}
			}

			return layerInfos.Count;
		}

		/// <summary>
		/// With prioritisedLayerUsageNames {"landmark", "tidalForecast"}: baseDefault gives -1, an
		/// unlisted name 0, landmark 1 and tidalForecast 2.
		/// </summary>
		int CalculatePriorityForUsageType( string layerUsageType )
		{
			if ( layerUsageType == defaultGradientMapLayerName ) {
				return -1;
			}

			var layerCount = prioritisedLayerUsageNames.Length;
			for (int i = 0; i < layerCount; ++i)
			{
				string name = prioritisedLayerUsageNames[i];
				if ( layerUsageType == name ) {
					return i + 1;
				}
			}

			return 0; // unprioritised ones: above the builtin priority -1, below the prioritised ones
		}

		/// <summary>
		/// Returns the first index whose layer priority is at least the new one, so a new layer
		/// goes before existing layers of equal priority. With [baseDefault(-1), landmark(1)], an
		/// unlisted name (priority 0) fails at i = 0 and matches at i = 1, giving index 1.
		/// </summary>
		int CalculateUsageTypeLayerInsertLocation( string layerUsageType )
		{
			if ( layerUsageType == defaultGradientMapLayerName ) {
				return 0;
			}

			int priority = CalculatePriorityForUsageType( layerUsageType );
			for ( int i = 0; i < layerInfos.Count; i++ ) {
				int currentPriority = CalculatePriorityForUsageType( layerInfos[i].userLayerInfo.layerUsageName );
				if ( priority <= currentPriority ) {
					return i;
				}
			}

			return layerInfos.Count;
		}

		void MarkCompositeGradientMapDirty() {
			isCompositeGradientMapDirty = true;
		}

		/// <summary>
		/// Floats are compared exactly, so any change in opacity or blend time counts as a
		/// different layer.
		/// </summary>
		bool AreLayerInfosEquiv( GradientLayerInfo lhs, GradientLayerInfo rhs ) {
			return lhs.desiredOpacity == rhs.desiredOpacity &&
				lhs.gradientMapName == rhs.gradientMapName &&
				lhs.desiredOpacityBlendTime == rhs.desiredOpacityBlendTime &&
				lhs.layerUsageName == rhs.layerUsageName;
		}

		/// <summary>
		/// Pairs the caller's GradientLayerInfo with runtime fade state.
		/// </summary>
		class InternalLayerInfo
		{
			public InternalLayerInfo( GradientLayerInfo layerInfo, GradientMap owner )
			{
				this.userLayerInfo = layerInfo;
				this.owner = owner;
			}

			public GradientLayerInfo userLayerInfo;
			/// <summary>
			/// Starts at 0, so each new layer fades in from invisible.
			/// </summary>
			public float currentOpacity;
			public bool isDying;
			public float dyingFadeTime;

			/// <summary>
			/// Moves currentOpacity toward 0 when dying, otherwise toward desiredOpacity, and
			/// returns true whenever it changed. Each step lerps by deltaTime / remaining time and
			/// then shortens the remaining time. From 0 to 1 over 1s with 0.25s frames, this gives
			/// 0.25, 0.5, 0.75 and then 1, which is linear. When not dying, the remaining time is
			/// written back into the shared desiredOpacityBlendTime.
			/// </summary>
			public bool Update (float deltaTime)
			{
				var actualOpacity = isDying ? 0.0f : userLayerInfo.desiredOpacity;
				
				// if either are dying or the current blend values are equiv, we are 'done'
				if ( currentOpacity != actualOpacity ) {

					var blendTime = isDying ? dyingFadeTime : userLayerInfo.desiredOpacityBlendTime;
					if ( blendTime > 0.0f )
					{
						// lerp to our target value
						currentOpacity = Mathf.Lerp( currentOpacity, actualOpacity, Mathf.Clamp( deltaTime / blendTime, 0.0f,  1.0f ) );

						// update (approximate) remaining fade time
						blendTime = Mathf.Max( 0.0f, blendTime - deltaTime );
						if ( isDying ) { dyingFadeTime = blendTime; } else { userLayerInfo.desiredOpacityBlendTime = blendTime; }
					}
					else {
						currentOpacity = actualOpacity;
					}
					return true;
				}

				return false;
			}

			/// <summary>
			/// Returns the cached texture when set; otherwise it looks up the layer's gradient name
			/// in the owner's base maps each time.
			/// </summary>
			public Texture2D GetAssociatedGradientMap ()
			{
				if ( cachedGradientMap != null ) {
					return cachedGradientMap;
				}

				return owner.FindBaseGradientMapWithName( userLayerInfo.gradientMapName );
			}

			Texture2D cachedGradientMap;
			GradientMap owner;
		}
	}
}
