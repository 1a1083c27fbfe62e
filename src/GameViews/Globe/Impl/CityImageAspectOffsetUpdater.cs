/*
 * Slides the landmark image between two local offsets according to the current render aspect
 * ratio, every frame while the city's image is shown.
 */
using UnityEngine;
using Utils;
using Vector3 = UnityEngine.Vector3;

namespace GameViews.Globe.Impl {
	public class CityImageAspectOffsetUpdater : MonoBehaviour {
		public City city = null;

		public float minAspectRatio = 1.25f;
		public float maxAspectRatio = 16f / 9f;

		public Vector3 minAspectRatioOffset = Vector3.zero;
		public Vector3 maxAspectRatioOffset = Vector3.zero;

		//==================PRIVATE IMPLEMENTATIONS==================//

		void Start() {
			DoUpdate();
		}

		void Update() {
			DoUpdate();
		}

		void DoUpdate() {
			if (city.showCityImage) { // this doesn't actually really help, but doesn't hurt for simplifying the logic
				float aspect = Render.CurrentRenderAspect();
				// With the defaults, aspect 1.25 maps to 0 and 16:9 maps to 1; Vector3.Lerp clamps
				// the parameter, so wider or narrower screens stay at the nearer offset.
				float lerpParam = Maths.ConvertBetweenRanges(aspect, minAspectRatio, maxAspectRatio, 0f, 1f);
				transform.localPosition = Vector3.Lerp(minAspectRatioOffset, maxAspectRatioOffset, lerpParam);
			}
		}
	}
}
