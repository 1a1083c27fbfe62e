/*
 * Gives the globe scene's components and conversions in one place: 3D globe space, world space and
 * the 2D UI canvas. Awake finds the named child objects and caches their managers, player, canvas,
 * animator and earth collider, so every other member depends on Awake having run first. Globe
 * conversions use the "3D" child's transform, UI conversions go through the viewport onto the
 * canvas plane, and the horizon tests compare a normal's angle from the camera direction against
 * the tangent angle of the earth sphere.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Globe {
	public class GlobeView : MonoBehaviour, IGlobeView{

		private GameObject _threeDChild;
		private PlayerDot _player;
		private Canvas _uiCanvas;
		private Animator _uiCanvasAnimator;
		private IGradientMap _gradientMap;
		private SphereCollider _earthSphere;
		static int kAnimatorShowParamHash = Animator.StringToHash("Show");

		/// <summary>
		/// Globe-space points are local to the "3D" child, not to this object.
		/// </summary>
		Transform IGlobeView.transform { get { return _threeDChild.transform; } }
		public ICityManager cityManager { get; private set; }
		public IJourneyManager journeyManager { get; private set; }
		public IMultiplayerManager multiplayerManager { get; private set; }
		public IGradientMap gradientMap { get{ return _gradientMap; }}
		public PlayerDot player { get { return _player; } }
		public SphereCollider earthSphere { get{ return _earthSphere; } }

		/// <summary>
		/// Backed by the canvas Animator's "Show" bool; the setter writes only when the value
		/// changes.
		/// </summary>
		public bool show2DLayer {
			get {
				return _uiCanvasAnimator.GetBool(kAnimatorShowParamHash);
			}
			set {
				if (value != show2DLayer) {
					_uiCanvasAnimator.SetBool(kAnimatorShowParamHash, value);
				}
			}
		}
		
		private bool _showMultiplayerLayer=true;
		public bool showMultiplayerLayer {
			get {
				return _showMultiplayerLayer;
			}
			set {
				if (value != showMultiplayerLayer) {
					_showMultiplayerLayer = value;
				}
			}
		}
		private bool _showMultiplayerGhosts = true;
		public bool showMultiplayerGhosts {
			get {
				return _showMultiplayerGhosts;
			}
			set {
				if (value != showMultiplayerGhosts) {
									_showMultiplayerGhosts = value;
				}
			}
		}
		/// <summary>
		/// Holds no state here; reads and writes go straight to the multiplayer manager.
		/// </summary>
		public bool showLocalPlayerIncidentBreadcrumbTrail {
			get {
				return multiplayerManager.showLocalPlayerIncidentBreadcrumbTrail;
			}
			set {
				multiplayerManager.showLocalPlayerIncidentBreadcrumbTrail = value;
			}
		}
	
		/// <summary>
		/// The input is normalized first, so any length maps onto the unit sphere in the "3D"
		/// child's local space before its position, rotation and scale are applied.
		/// </summary>
		public Vector3 GlobeNormalToWorldPosition(Vector3 globePosition)
		{
			return ((IGlobeView)this).transform.TransformPoint (globePosition.normalized);
		}
		public Vector3 WorldPositionToGlobeNormal(Vector3 worldPosition)
		{
			return((IGlobeView)this).transform.InverseTransformPoint (worldPosition).normalized;
		}
		/// <summary>
		/// Projects with the main camera, then rebuilds the point with uiCamera, which may be a
		/// different camera.
		/// </summary>
		public Vector3 WorldPositionToUIPosition(Vector3 worldPosition)
		{
			Vector3 viewportPosition = Camera.main.WorldToViewportPoint (worldPosition);
			return ViewportPositionToUIPosition(viewportPosition);
		}
		public Vector3 ScreenPositionToUIPosition(Vector3 screenPosition)
		{
			Vector3 viewportPosition = uiCamera.ScreenToViewportPoint (screenPosition);
			return ViewportPositionToUIPosition(viewportPosition);
		}
		public Vector3 ViewportPositionToUIPosition(Vector3 viewportPosition)
		{
			// The point is placed on the canvas plane, planeDistance in front of the camera.
			viewportPosition.z = uiCanvas.planeDistance;
			return uiCamera.ViewportToWorldPoint (viewportPosition);
		}
		public Canvas uiCanvas { get { return _uiCanvas; } }
		/// <summary>
		/// Falls back to the main camera when the canvas has no world camera assigned.
		/// </summary>
		Camera uiCamera { get { return uiCanvas.worldCamera != null ? uiCanvas.worldCamera : Camera.main; } }

		/// <summary>
		/// Child names must match exactly; the "3D" child must exist before the lookups beneath it.
		/// </summary>
		void Awake()
		{
			// cache useful references
			_threeDChild = gameObject.FindChildWithName ("3D");

			GameObject cities = _threeDChild.FindChildWithName ("Cities");
			cityManager = cities.GetComponentWhichImplements<ICityManager> ();
			
			GameObject journeys = _threeDChild.FindChildWithName ("Journeys");
			journeyManager = journeys.GetComponentWhichImplements<IJourneyManager> ();

			GameObject multiplayer = _threeDChild.FindChildWithName ("Multiplayer");
			multiplayerManager = multiplayer.GetComponentWhichImplements<IMultiplayerManager> ();

			GameObject player = _threeDChild.FindChildWithName ("Player");
			_player = player.GetComponent<PlayerDot> ();
			
			GameObject uiCanvas = gameObject.FindChildWithName("UICanvas");
			_uiCanvas = uiCanvas.GetComponent<Canvas> ();
			_uiCanvasAnimator = uiCanvas.GetComponent<Animator> ();

			_gradientMap = _threeDChild.FindChildWithName("Earth").GetComponentWhichImplements<IGradientMap> ();
			_earthSphere = _threeDChild.FindChildWithName ("Earth").GetComponent<SphereCollider> ();
		}



		/// <summary>
		/// Angle at the earth centre between the camera direction and the line of sight that just
		/// grazes the sphere, in radians. Example: radius 1, distance 2 gives acos(0.5) ≈ 1.047
		/// (60°). Only the x scale is used. With the camera inside the sphere, acos gets a value
		/// above 1 and returns NaN, so both tests below return false.
		/// </summary>
		float horizonAngle 
		{ 
			get
			{
				Vector3 cameraPos = Camera.main.transform.position;
				Vector3 earthPos = _threeDChild.transform.position;

				float visibleEarthRadius = earthSphere.radius * earthSphere.transform.lossyScale.x;

				float distance=(cameraPos - earthPos).magnitude;
				return Mathf.Acos(visibleEarthRadius / distance);
			}
		}
		
		Vector3 earthToCameraDir
		{
			get
			{
				Vector3 cameraPos = Camera.main.transform.position;
				Vector3 earthPos = _threeDChild.transform.position;

				return (cameraPos - earthPos).normalized;
			}
		}
		
		float CalcEarthCameraAngleForNormal (Vector3 testNormal)
		{
			// Vector3.Angle returns degrees; converting to radians matches the units of
			// horizonAngle.
			return Vector3.Angle(testNormal, earthToCameraDir) * Mathf.Deg2Rad;
		}

		/// <summary>
		/// Uses a narrower cap than the horizon. With a 60° horizon, only normals within 39° of the
		/// camera direction pass.
		/// </summary>
		public bool ShouldShowOverlayWithEarthNormal (Vector3 testNormal)
		{
			return CalcEarthCameraAngleForNormal (testNormal)	< 0.65f * horizonAngle;
		}

		public bool IsNormalOnThisSideOfWorld(Vector3 testNormal)
		{
			return CalcEarthCameraAngleForNormal (testNormal) < horizonAngle;
		}
    }
}
