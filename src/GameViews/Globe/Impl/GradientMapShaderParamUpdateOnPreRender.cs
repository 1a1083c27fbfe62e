/*
 * Refreshes the gradient-map shader parameters just before this object's own camera renders,
 * skipping other cameras.
 */
using UnityEngine;

namespace GameViews.Globe.Impl {

	public class GradientMapShaderParamUpdateOnPreRender : GradientMapShaderParamUpdaterBase {

		public void OnPreRender() {
			if(Camera.current == GetComponent<Camera>()) {
				UpdateShaderParameters();
			}
		}

	}  // class

} // namespace
