using UnityEngine;

/// <summary>
/// Helpers on engine types: transforms, vectors, colours, components and animators.
/// </summary>
public static class UnityExtensions
{
	/// <summary>
	/// Re-parents the transform keeping its local position, rotation and scale (so its place in
	/// the world follows the new parent).
	/// </summary>
	public static void SetParentKeepingLocalTransform(this Transform self, Transform parent)
	{
		var localPosition = self.localPosition;
		var localRotation = self.localRotation;
		var localScale = self.localScale;
		self.SetParent(parent, false);
		self.localPosition = localPosition;
		self.localRotation = localRotation;
		self.localScale = localScale;
	}

	public static Vector3 WithY(this Vector3 self, float y)
	{
		self.y = y;
		return self;
	}

	public static Vector3 WithZ(this Vector3 self, float z)
	{
		self.z = z;
		return self;
	}

	/// <summary>
	/// The mean of x, y and z.
	/// </summary>
	public static float Average(this Vector3 self)
	{
		return (self.x + self.y + self.z) / 3f;
	}

	public static Color WithA(this Color self, float a)
	{
		self.a = a;
		return self;
	}

	/// <summary>
	/// Maps the value linearly from one range onto the other, unclamped.
	/// </summary>
	public static float ConvertBetweenRanges(this float self, float fromMin, float fromMax, float toMin, float toMax)
	{
		return Utils.Maths.ConvertBetweenRanges(self, fromMin, fromMax, toMin, toMax);
	}

	public static InterfaceType GetComponentWhichImplements<InterfaceType>(this Component self) where InterfaceType : class
	{
		return self.gameObject.GetComponentWhichImplements<InterfaceType>();
	}

	/// <summary>
	/// Whether every layer's current state has played to its end and no transition is under way.
	/// </summary>
	public static bool AreAllAnimationsFinishedOnAllLayers(this Animator self)
	{
		for (int layer = 0; layer < self.layerCount; layer++)
		{
			if (self.IsInTransition(layer) || self.GetCurrentAnimatorStateInfo(layer).normalizedTime < 1f)
			{
				return false;
			}
		}
		return true;
	}
}
