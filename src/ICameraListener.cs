/*
 * Lets code subscribe to a camera's enable, disable, update, culling and post-render stages; every
 * handler receives the Camera that raised it.
 */
using UnityEngine;

public delegate void CameraListenerCallHandler(Camera camera);

public interface ICameraListener
{
    Camera camera { get; }

    event CameraListenerCallHandler onEnableEvent;
    event CameraListenerCallHandler onDisableEvent;
    event CameraListenerCallHandler onUpdateEvent;
    event CameraListenerCallHandler onPreCullEvent;
    event CameraListenerCallHandler onPostCullEvent;
    event CameraListenerCallHandler onPostRenderEvent;
}
