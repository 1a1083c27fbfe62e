using UnityEngine;

/// <summary>
/// Moves its object towards a world position that its owner sets each frame, closing a fixed
/// share of the gap per second so that it settles smoothly.
/// </summary>
public class Draggable : MonoBehaviour
{
	const float kFollowRate = 20f;

	Vector3 _dragTargetPosition;
	bool _hasDragTarget;

	public void SetDragTargetPosition(Vector3 position)
	{
		_dragTargetPosition = position;
		_hasDragTarget = true;
	}

	public void UpdateDrag()
	{
		if (!_hasDragTarget)
		{
			return;
		}
		float t = 1f - Mathf.Exp(-kFollowRate * UnityEngine.Time.unscaledDeltaTime);
		transform.position = Vector3.Lerp(transform.position, _dragTargetPosition, t);
	}
}
