/*
 * Forwards Unity's per-frame and render callbacks on its camera to subscribers: each callback
 * method hands its own event to Raise, which passes along the cached camera.
 */
using UnityEngine;

/// <summary>
/// Sits on a camera and raises its lifecycle as ICameraListener events, each with that camera.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraListener : MonoBehaviour, ICameraListener
{
	public event CameraListenerCallHandler onEnableEvent;
	public event CameraListenerCallHandler onDisableEvent;
	public event CameraListenerCallHandler onUpdateEvent;
	public event CameraListenerCallHandler onPreCullEvent;
	public event CameraListenerCallHandler onPostCullEvent;
	public event CameraListenerCallHandler onPostRenderEvent;

	private Camera _camera;
	public Camera camera
	{
		get
		{
			// Looked up once and then cached; the RequireComponent attribute keeps a Camera beside
			// this component.
			if (_camera == null)
				_camera = GetComponent<Camera>();
			return _camera;
		}
	}

	private void OnEnable() { Raise(onEnableEvent); }
	private void OnDisable() { Raise(onDisableEvent); }
	private void Update() { Raise(onUpdateEvent); }
	private void OnPreCull() { Raise(onPreCullEvent); }
	private void OnPostCull() { Raise(onPostCullEvent); }
	private void OnPostRender() { Raise(onPostRenderEvent); }

	private void Raise(CameraListenerCallHandler handler)
	{
		// An event with no subscribers is null, so it is skipped rather than invoked.
		if (handler != null)
			handler(camera);
	}
}
