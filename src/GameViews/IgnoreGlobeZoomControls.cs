/*
 * Marker component holding one public flag, ignoreGlobeZoomControls, which defaults to true.
 */
using UnityEngine;

namespace GameViews{
public class IgnoreGlobeZoomControls : MonoBehaviour
	{
		public bool ignoreGlobeZoomControls = true;

	}
}
