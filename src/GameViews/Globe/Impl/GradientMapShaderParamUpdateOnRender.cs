/*
 * Refreshes the gradient-map shader parameters whenever any camera is about to render this object.
 */
using UnityEngine;

namespace GameViews.Globe.Impl {

	public class GradientMapShaderParamUpdateOnRender : GradientMapShaderParamUpdaterBase {

		public void OnWillRenderObject() {
			UpdateShaderParameters();
		}

	}  // class

} // namespace
