/*
 * Converts between the stored 2D globe coordinates and points on a unit sphere at the origin, and
 * builds distances, great-circle interpolation, wrap-aware offsets, ray hits and point-set spread
 * on that mapping. CoordinatesToWorld turns x into a full turn about the Y axis and y times pi
 * into the angle from +Y; WorldToCoordinates inverts it. Distances are angles in radians until
 * scaled to miles.
 */
using UnityEngine;

using System;

public static class GlobeMaths
{
    // A 2D coordinate on the surface of the globe
    // latlon.x is longitude from (about) [ 0:1 ] (earth circumference)
    // latlon.y is latitude from (about) [ -0.5:0.5 ] (-90:90)
    // This is the format in which we store the locations of cities.

    //-------------------------------------------------------------

    public const float kRadiusOfEarthInMiles = 3963.1675f;

    //-------------------------------------------------------------

    public struct PointsSeparation
    {
        public Vector2 midPoint;
        public float maxRadius;
    }

    //-------------------------------------------------------------

    public static Vector3 PolarToWorld(float theta, float phi)
    {
        // Project a point with longitude theta 
        // and latitude phi onto the unit sphere at the origin

        float sintheta = Mathf.Sin(theta);
        float costheta = Mathf.Cos(theta);
        float sinphi = Mathf.Sin(phi);
        float cosphi = Mathf.Cos(phi);

        // Phi is measured from the +Y axis and theta around it from +Z, e.g. theta 0 and phi pi/2
        // give (0, 0, 1).
        return new Vector3(sinphi * sintheta, cosphi, sinphi * costheta);
    }

    //-------------------------------------------------------------

    public static Vector3 CoordinatesToWorld(Vector2 surfaceCoordinates)
    {
        // Transform the latlon into a point on the sphere

        float theta = Utils.Maths.Wrap(-surfaceCoordinates.x, 0, 1) * 2 * Mathf.PI;
        // With y times pi as the polar angle, y = 0 lands on (0, 1, 0).
        float phi = surfaceCoordinates.y * Mathf.PI;

        return PolarToWorld(theta, phi);
    }

    //-------------------------------------------------------------

    public static Vector2 WorldToCoordinates(Vector3 worldPoint)
    {
        float xz_dist = Mathf.Sqrt(worldPoint.x * worldPoint.x + worldPoint.z * worldPoint.z);
        // The quarter-turn offset lines theta up with PolarToWorld, and xz_dist is never negative,
        // so phi lies in [0, pi] and the returned y in [0, 1]; (0, 0, 1) gives phi pi/2 and y 0.5.
        float theta = Mathf.Atan2(-worldPoint.z, worldPoint.x) + Mathf.PI * 0.5f;
        float phi = Mathf.Atan2(xz_dist, worldPoint.y);

        return new Vector2(Utils.Maths.Wrap(-(Utils.Maths.Wrap(theta,0,Mathf.PI*2) / (Mathf.PI * 2)),0,1), phi / Mathf.PI);
    }

    //-------------------------------------------------------------

    public static Transform3 WorldPosToTransform(Vector3 worldPos)
    {
        // The two extra rotations turn the local up axis onto the look direction, so the object's
        // up points out from the sphere centre along worldPos.
        Quaternion rotation = Quaternion.LookRotation(worldPos, Vector3.up) * Quaternion.AngleAxis(90, Vector3.right) * Quaternion.AngleAxis(180, Vector3.up);

        return Transform3.TR(worldPos, rotation);
    }

    //-------------------------------------------------------------

    public static Vector2 OffsetBetweenCoordinates(Vector2 fromCoord, Vector2 toCoord)
    {
        // "Plus wrap" is not an addition
        // i.e. OffsetBetweenCoordinates(0.2, 0.6) != OffsetBetweenCoordinates(0.2, 0.4) + OffsetBetweenCoordinates(0.6, 0.4)

        // Return the distance and direction from the latlon1 to latlon2 as an offset on the surface of the globe, 
        // accounting for wrapping horizontally

        Vector2 offset = toCoord - fromCoord;
        // Wrapping the x difference into the width-one range around zero picks the shorter way
        // round, e.g. from 0.9 to 0.1 the raw -0.8 becomes 0.2.
        offset.x = Utils.Maths.Wrap(offset.x, -0.5f, 0.5f);

        return offset;
    }

    //-------------------------------------------------------------

    public static Vector2 LocationToLocationEastOf(Vector2 originLocation, Vector2 testLocation)
    {
        // Re-expresses testLocation's longitude relative to originLocation, keeping latitude;
        // LocationFromLocationEastOf adds the origin back.
        return new Vector2(Utils.Maths.Wrap(testLocation.x - originLocation.x, 0, 1), testLocation.y);
    }

    //-------------------------------------------------------------

    public static Vector2 LocationFromLocationEastOf(Vector2 originLocation, Vector2 locationEastOf)
    {
        return new Vector2(Utils.Maths.Wrap(locationEastOf.x + originLocation.x, 0, 1), locationEastOf.y);
    }

    //-------------------------------------------------------------

    public static float SurfaceDistanceBetweenCoordinates(Vector2 coordinates1, Vector2 coordinates2)
    {
        Vector3 sphere_point1 = CoordinatesToWorld(coordinates1);
        Vector3 sphere_point2 = CoordinatesToWorld(coordinates2);

        float distance = 0.0f;
        float cos = Vector3.Dot(sphere_point1, sphere_point2);
        // The dot of two unit vectors is the cosine of the angle between them; rounding can push
        // it just above 1, where Acos gives NaN, so that case returns 0.
        if (cos < 1)
        {
            distance = Mathf.Acos(cos);
        }

        return distance;
    }

    //-------------------------------------------------------------

    public static float SurfaceDistanceInMiles(float distance)
    {
        // Arc length is angle times radius, so opposite points (pi radians) come to about 12,450
        // miles.
        return distance * kRadiusOfEarthInMiles;
    }

    //-------------------------------------------------------------

    public static Vector2 LerpCoordinates(Vector2 coordinates1, Vector2 coordinates2, float t)
    {
        if (coordinates1 == coordinates2)
        {
            return coordinates2;
        }

        Vector3 sphere_point1 = CoordinatesToWorld(coordinates1);
        Vector3 sphere_point2 = CoordinatesToWorld(coordinates2);

        // Slerp follows the great circle, so t = 0.5 gives the midpoint of the shortest arc.
        Vector3 mid_sphere_point = Vector3.Slerp(sphere_point1, sphere_point2, t);

        return WorldToCoordinates(mid_sphere_point);
    }

    //-------------------------------------------------------------

    public static bool IntersectUnitSphereWithRay(Vector3 origin, Vector3 direction)
    {
        Vector3 dummy;
        return IntersectUnitSphereWithRay(origin, direction, out dummy);
    }

    public static bool IntersectUnitSphereWithRay(Vector3 origin, Vector3 direction, out Vector3 intersectionPoint)
    {
        // https://www.scratchapixel.com/code.php?id=34&origin=/lessons/mathematics-physics-for-computer-graphics/lineAndRayIntersection/ray-sphere-intersection

        intersectionPoint = Vector3.zero;

        // A, B and C are the coefficients of |origin + t*direction|² = 1, a quadratic in the ray
        // distance t.
        float A = Vector3.Dot(direction, direction); // normalised ray direction should be 1
        float B = 2 * Vector3.Dot(direction, origin);
        float C = Vector3.Dot(origin, origin) - Utils.Maths.Square(1);

        float D = B * B - 4 * A * C;

        if (D < 0)
        {
            // no intersection
            return false;
        }

        float DRoot = Mathf.Sqrt(D);

        // numerically stable version recommended by text book
        float q;
        // Giving q the sign of -B avoids cancellation, and q/A and C/q are both roots since their
        // product is C/A. Example: origin (0,0,-3), direction (0,0,1) gives A 1, B -6, C 8, D 4, q
        // 4, roots 4 and 2, swapped to 2 and 4.
        if (B < 0)
        {
            q = (-B - DRoot) / 2;
        }
        else
        {
            q = (-B + DRoot) / 2;
        }

        float t1 = q / A;
        float t2 = C / q;

        if (t1 > t2)
        {
            (t1, t2) = (t2, t1);
        }

        if (t2 < 0)
        {
            // no intersection
            return false;
        }

        float t;
        // An origin inside the sphere makes t1 negative, so the far root gives the exit point; in
        // the example t is 2 and the hit is (0, 0, -1).
        if (t1 < 0)
        {
            t = t2;
        }
        else
        {
            t = t1;
        }

        intersectionPoint = origin + direction * t;
        return true;
    }

    //-------------------------------------------------------------

    public static PointsSeparation SeparationOfCoordintes(Vector2[] points)
    {
        PointsSeparation sep;

        // need a new 3d pos vector3
        Vector3 meanPos3d = Vector3.zero;

        // calc the mean pos3d in there
        Array.ForEach(points,
                        (x) =>
                        {
                            meanPos3d += GlobeMaths.CoordinatesToWorld(x);
                        }
                    );

        // Summing unit vectors and normalising gives the mean direction; an empty array divides
        // zero by zero, and vectors that cancel sum to zero.
        meanPos3d /= (float)points.Length;
        meanPos3d = meanPos3d.normalized;

        sep.midPoint = GlobeMaths.WorldToCoordinates(meanPos3d);

        sep.maxRadius = 0.0f;
        Array.ForEach(points,
                        (x) =>
                        {
                            // maxRadius ends as the largest angular distance in radians from the
                            // midpoint to any point.
                            sep.maxRadius = Mathf.Max(sep.maxRadius, GlobeMaths.SurfaceDistanceBetweenCoordinates(x, sep.midPoint));
                        }
                    );

        return sep;
    }
    public static Transform3 WorldToTransform(Vector3 worldPos)
	{
		// Builds the same rotation as WorldPosToTransform.
		Quaternion rotation = Quaternion.LookRotation(worldPos, Vector3.up) * Quaternion.AngleAxis(90, Vector3.right) * Quaternion.AngleAxis(180, Vector3.up);

		return Transform3.TR(worldPos, rotation);
	}

}
