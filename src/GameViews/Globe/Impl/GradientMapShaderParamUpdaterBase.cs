using UnityEngine;
using Game.Player;
using GameData;

namespace GameViews.Globe.Impl {

	/// <summary>
	/// Pushes gradient, sun and globe projection parameters into this object's material. Subclasses
	/// choose when the update runs.
	/// </summary>
	public class GradientMapShaderParamUpdaterBase : MonoBehaviour {

		private Material material;

		protected void UpdateShaderParameters() {
			// With no renderer or skybox material found in Awake, nothing is updated.
			if(material != null) {
				var gradientMapTex = gradientMap != null ? gradientMap.currentGradient : null;
				var gradientMapSize = gradientMapTex != null ? new Vector2(gradientMapTex.width, gradientMapTex.height) : Vector2.zero;
				// Fraction of the current day: daysFloat 12.25 gives 0.25.
				var tDay = gameClock != null ? gameClock.currentTime.daysFloat % 1 : 0f;
				var playerLon = player != null ? player.coordinates.x : 0.5f;
				var distFromSurf = globeCameraControls != null ? globeCameraControls.distanceFromSurface : 1;
				var camFloor = globeCameraControls != null ? globeCameraControls.userCameraFloor : 0.001f;
				var maxSunAngle = 3f;
				// Maps camera distance from 3 to 50 camera floors onto a 0 to 3 degree sun tilt,
				// clamped to that range.
				var sunAngle = Utils.Maths.Clamp(Utils.Maths.ConvertBetweenRanges(distFromSurf, 3 * camFloor, 50 * camFloor, 0, maxSunAngle), 0, maxSunAngle);
				// Sun phase relative to the player's longitude. tDay 0.2 with longitude 0.7 gives
				// -0.5, which wraps to 0.5.
				var t = Utils.Maths.Wrap(tDay - playerLon, 0, 1);
				var up = earthSphere != null ? earthSphere.transform.up : Vector3.up;
				// Tilt about world right first, then spin about the globe's up by the day phase.
				var midDayNormal = Quaternion.AngleAxis(t * 360, up) * (Quaternion.AngleAxis(sunAngle, Vector3.right) * Vector3.back);
				var earthCentreWorldSpace = earthSphere.transform.position;
				Vector2 screenSize = new Vector2(currCamera.pixelWidth, currCamera.pixelHeight);
				Vector2 centreScreenSpace = earthCentreScreenSpace;
				Vector2 horizonScreenSpace = earthHorizonScreenSpace;
				// push the physical horizon to reference "shadow length" of the glowing earth edge
				//   (kind of a lie, but I don't want to go find this property in the other more complex Atmosphere shader)
				var horizonDiff = (horizonScreenSpace - centreScreenSpace).magnitude;
				// Never longer than the horizon's height above the screen bottom.
				var gradientPixelLength = Mathf.Min(horizonDiff, horizonScreenSpace.y);
				// further, correct for any left+right spread caused by earth's narrow shape by raising the 
				//   center where we reference the hemisphere direcection relative to:
				Vector2 earthCentreScreenSpaceCorrected = centreScreenSpace;
				// Example: screen 1000 wide, radius 800 gives outsideDist = min(300, 200) = 200
				// and a correction of 3, so x += 1.8 and y -= 3.
				if(horizonDiff < screenSize.x) {
					var outsideDist = Mathf.Min(0.3f * screenSize.x, screenSize.x - horizonDiff);
					var heightCorrectionNormalized = 0.015f * outsideDist;
					earthCentreScreenSpaceCorrected.x += 0.6f * heightCorrectionNormalized;
					earthCentreScreenSpaceCorrected.y -= heightCorrectionNormalized;
				}
				material.SetTexture("_GradientMap", gradientMapTex);
				material.SetVector("_GradientMapSize", gradientMapSize);
				material.SetVector("_MidDayNormal", midDayNormal);
				material.SetVector("_ScreenSize", screenSize);
				material.SetFloat("_GradientPixelLength", gradientPixelLength);
				material.SetVector("_EarthCentreWorldSpace", earthCentreWorldSpace);
				material.SetVector("_EarthCentreScreenSpace", (Vector4)centreScreenSpace);
				material.SetVector("_EarthHorizonScreenSpace", (Vector4)horizonScreenSpace);
				material.SetFloat("_EarthRadiusScreenSpace", horizonDiff);
				material.SetVector("_OffsetEarthCentreScreenSpace", (Vector4)earthCentreScreenSpaceCorrected);
			}
		}

		void Awake() {
			material = FindMaterial();
		}

		/// <summary>
		/// Uses only the x scale, and is 0 without a sphere.
		/// </summary>
		float earthRadius { get { return earthSphere != null ? earthSphere.radius * earthSphere.transform.lossyScale.x : 0; } }

		Vector3 earthCentre { get { return earthSphere.transform.position; } }

		Vector3 earthCentreScreenSpace {		// of the projected hemisphere 
			get {
				Vector3 viewDir = currCamera.transform.forward;
				Vector3 earthCentreWorldSpace = earthCentre;
				// Depth of the horizon point relative to the centre along the view direction. The
				// centre is moved to that depth.
				float dist = Vector3.Dot(earthHorizon - earthCentreWorldSpace, viewDir);
				Vector3 center = earthCentreWorldSpace + dist * viewDir;
				return currCamera.WorldToScreenPoint(center) - cameraViewportOffset;
			}
		}

		Vector3 earthHorizon {		// of the projected hemisphere
			get {
				float r = earthRadius;
				Vector3 center = earthCentre;
				Transform camT = currCamera.transform;
				Vector3 camPos = camT.position;
				Vector3 normal;
				Vector3 cameraCenterVector = center - camPos;
				float camDist = cameraCenterVector.magnitude;
				// A camera exactly at the centre falls back to world up.
				if(camDist > 0) {
					// r=1, camDist=2: acos(0.5)=60°, so upAngle = -(90-60) = -30°.
					float upAngle = -(Mathf.PI / 2 - Mathf.Acos(r / camDist)) * Mathf.Rad2Deg;	// hypothetical angle between a tangent and the normal
					Quaternion rot = Quaternion.AngleAxis(upAngle, camT.right);
					Vector3 up = Vector3.Cross(cameraCenterVector, camT.right).normalized;	// has an arbitrary rotation about the axis start-->center
					normal = rot * up;
				} else {
					normal = Vector3.up;
				}
				return center + normal * r;
			}
		}

		Material FindMaterial() {
			var renderer = GetComponent<Renderer>();
			if(renderer != null && renderer.sharedMaterial != null) {
				if(Application.isEditor && !Application.isPlaying) {	// only do this on the first call, when renderer.material == renderer.sharedMaterial
					var clonedMaterial = new Material(renderer.sharedMaterial);
					renderer.material = clonedMaterial;		// set it local so that (a) nothing else accidentally gets disturbed, (b) we can't mess with the actual files by saving the scene
					return clonedMaterial;
				} else {
					// In play mode this returns a per-renderer instance.
					return renderer.material;
				}
			} else {
				var skybox = GetComponent<Skybox>();
				if(skybox != null && skybox.material != null) {
					// Gives this skybox its own copy, so the shared material is not modified.
					skybox.material = new Material(skybox.material);
					return skybox.material;
				} else {
					return null;
				}
			}
		}

		Vector3 earthHorizonScreenSpace {
			get {
				return currCamera.WorldToScreenPoint(earthHorizon) - cameraViewportOffset;
			}
		}

		Camera currCamera {
			get {
				Camera cam = Camera.current;
				// Camera.current is null outside render callbacks, so Update falls back to the
				// main camera.
				return cam != null ? cam : Camera.main;
			}
		}

		Vector3 cameraViewportOffset {						// for accessing rects that don't start at (0, 0)
			get {
				return new Vector3(currCamera.pixelRect.x, currCamera.pixelRect.y, 0);
			}
		}

		static Game.IGame game { get { return Game.Static.game; } }
		static IPlayer player { get { return game != null ? game.player : null; } }
		static Game.GlobeCameraControls globeCameraControls { get { return game != null ? game.globeCameraControls : null; } }
		static IGradientMap gradientMap { get { return Static.globeView != null ? Static.globeView.gradientMap : null; } }
		static IClock gameClock { get { return GameData.Static.clock; } }
		static SphereCollider earthSphere { get { return Static.globeView != null ? Static.globeView.earthSphere : null; } }

	}  // class

} // namespace
