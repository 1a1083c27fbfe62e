// Stand-in for Unity's Physics, RaycastHit and colliders: raycasts against the enabled colliders of active
// objects (spheres, exactly); no simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
	}

	public abstract class Collider : Component
	{
		public bool enabled = true;

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			if (!RaycastShape(ray, out float distance, out Vector3 normal) || distance > maxDistance) return false;
			hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, collider = this };
			return true;
		}

		/// <summary>Distance along the ray to where it enters the shape (a ray starting inside hits nothing, as in Unity).</summary>
		internal abstract bool RaycastShape(Ray ray, out float distance, out Vector3 normal);
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
		public Vector3 center = Vector3.zero;

		internal override bool RaycastShape(Ray ray, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Transform t = transform;
			Vector3 c = t.TransformPoint(center), s = t.lossyScale;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			Vector3 oc = ray.origin - c;
			float b = Vector3.Dot(oc, ray.direction), cc = Vector3.Dot(oc, oc) - r * r;
			if (cc <= 0f) return false;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			distance = -b - (float)Math.Sqrt(disc);
			if (distance < 0f) return false;
			normal = (ray.GetPoint(distance) - c).normalized;
			return true;
		}
	}

	public static class Physics
	{
		static IEnumerable<RaycastHit> Hits(Ray ray, float maxDistance)
		{
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (c.enabled && c.Raycast(ray, out RaycastHit hit, maxDistance)) yield return hit;
			}
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			bool found = false;
			foreach (RaycastHit hit in Hits(ray, maxDistance))
			{
				if (!found || hit.distance < hitInfo.distance) hitInfo = hit;
				found = true;
			}
			return found;
		}
	}
}
