/*
 * After each frame's updates, aligns this object's rotation with the main camera's forward and up
 * axes.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour
{
    //-------------------------
    // Monobehaviour
    //-------------------------

    private void LateUpdate()
    {
        Camera cam = Camera.main;

        transform.LookAt(transform.position + (cam.transform.rotation * Vector3.forward),
            cam.transform.rotation * Vector3.up);
    }
}
