// Stand-in for Unity's Camera and Skybox: a perspective (or orthographic) projection from the camera's transform;
// nothing is drawn (Render is a no-op).
using System;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public RenderTexture targetTexture;
		/// <summary>The normalised viewport rectangle on the screen.</summary>
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		float m_Aspect = -1f;

		static Camera s_Main;
		static int s_MainFrame = -1;

		/// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera (cached for the
		/// frame while it stays enabled).</summary>
		public static Camera main
		{
			get
			{
				if (s_MainFrame == Time.frameCount && s_Main != null && s_Main.isActiveAndEnabled) return s_Main;
				Camera[] cameras = Object.FindObjectsOfType<Camera>();
				// With no enabled camera tagged "MainCamera" this stub falls back to the first
				// camera it finds, unlike Unity, whose Camera.main then gives null.
				s_Main = cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
				s_MainFrame = Time.frameCount;
				return s_Main;
			}
		}
		/// <summary>The camera being rendered; nothing renders here, so null.</summary>
		public static Camera current => null;
		public static Camera[] allCameras => Object.FindObjectsOfType<Camera>();

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
			set
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}
		public int pixelWidth => (int)pixelRect.width;
		public int pixelHeight => (int)pixelRect.height;
		public float aspect
		{
			get { return m_Aspect > 0f ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
			set { m_Aspect = value; }
		}

		public void Render() { }

		// Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
		float HalfHeight => orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			float hh = HalfHeight, hw = hh * aspect;
			float scale = orthographic ? 1f : local.z;
			return new Vector3(0.5f + local.x / (scale * hw) * 0.5f, 0.5f + local.y / (scale * hh) * 0.5f, local.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Transform t = transform;
			float hh = HalfHeight, hw = hh * aspect;
			float scale = orthographic ? 1f : position.z;
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * hw * scale, (position.y - 0.5f) * 2f * hh * scale, position.z);
			return t.position + t.rotation * local;
		}
		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.forward : origin - transform.position;
			return new Ray(origin, direction);
		}
		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
	}

	public class Skybox : Behaviour
	{
		public Material material;
	}
}
