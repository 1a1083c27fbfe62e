using UnityEngine;

/// <summary>
/// A rigid transform: a rotation followed by a translation (no scale). a * b applies b first,
/// then a.
/// </summary>
public struct Transform3
{
	public Vector3 translation;
	public Quaternion rotation;

	public static Transform3 identity { get { return TR(Vector3.zero, Quaternion.identity); } }

	public static Transform3 TR(Vector3 translation, Quaternion rotation)
	{
		Transform3 result;
		result.translation = translation;
		result.rotation = rotation;
		return result;
	}

	public static Transform3 Translation(Vector3 translation)
	{
		return TR(translation, Quaternion.identity);
	}

	public Vector3 TransformPoint(Vector3 point)
	{
		return rotation * point + translation;
	}

	public Transform3 Inverse()
	{
		var inverseRotation = Quaternion.Inverse(rotation);
		return TR(inverseRotation * -translation, inverseRotation);
	}

	public static Transform3 operator *(Transform3 a, Transform3 b)
	{
		return TR(a.rotation * b.translation + a.translation, a.rotation * b.rotation);
	}
}

/// <summary>
/// Reading a Transform as a Transform3.
/// </summary>
public static class Transform3Extensions
{
	/// <summary>
	/// The world position and rotation; scale is left out.
	/// </summary>
	public static Transform3 ToTransform3(this Transform transform)
	{
		return Transform3.TR(transform.position, transform.rotation);
	}
}
