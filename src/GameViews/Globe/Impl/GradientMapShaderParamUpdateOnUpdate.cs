/*
 * Refreshes the gradient-map shader parameters once per frame, from the Update loop.
 */
using UnityEngine;

namespace GameViews.Globe.Impl {

	public class GradientMapShaderParamUpdateOnUpdate : GradientMapShaderParamUpdaterBase {

		public void Update() {
			UpdateShaderParameters();
		}

	}  // class

} // namespace
