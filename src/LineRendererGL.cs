using UnityEngine;

/// <summary>
/// A straight line between two points in this object's local space, for GL line drawing.
/// </summary>
public class LineRendererGL : MonoBehaviour
{
	public Vector3 startPos;
	public Vector3 endPos;
}
