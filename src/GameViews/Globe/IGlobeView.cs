using UnityEngine;

namespace GameViews.Globe {
	/// <summary>
	/// The globe: its managers for cities, journeys and other players, its layers, and conversions
	/// between globe normals, world and UI positions. Implemented by GlobeView.
	/// </summary>
	public interface IGlobeView {
		Transform transform { get; }
		ICityManager cityManager { get; }
		IJourneyManager journeyManager { get; }
		IMultiplayerManager multiplayerManager { get; }
		IGradientMap gradientMap { get; }
		PlayerDot player { get; }
		SphereCollider earthSphere { get; }

		bool show2DLayer { get; set; }
		bool showMultiplayerLayer { get; set; }
		bool showMultiplayerGhosts { get; set; }
		bool showLocalPlayerIncidentBreadcrumbTrail { get; set; }

		Vector3 GlobeNormalToWorldPosition(Vector3 globePosition);
		Vector3 WorldPositionToUIPosition(Vector3 worldPosition);
		bool ShouldShowOverlayWithEarthNormal(Vector3 testNormal);
		bool IsNormalOnThisSideOfWorld(Vector3 testNormal);
	}
}
