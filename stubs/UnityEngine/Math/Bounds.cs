// Stand-in for the Unity engine: Bounds, an axis-aligned box value.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Stores centre and half-size, and min, max and size are derived from them, so setting min or
	/// max goes through SetMinMax and moves the centre too: min (0,0,0) with max (4,2,0) gives
	/// extents (2,1,0) and centre (2,1,0).
	/// </summary>
	public struct Bounds : IEquatable<Bounds>
	{
		private Vector3 mCenter;
		private Vector3 mExtents;

		public Bounds(Vector3 center, Vector3 size)
		{
			mCenter = center;
			mExtents = size * 0.5f;
		}

		public Vector3 center { get { return mCenter; } set { mCenter = value; } }
		public Vector3 size { get { return mExtents * 2f; } set { mExtents = value * 0.5f; } }
		public Vector3 extents { get { return mExtents; } set { mExtents = value; } }

		public Vector3 min
		{
			get { return mCenter - mExtents; }
			set { SetMinMax(value, max); }
		}

		public Vector3 max
		{
			get { return mCenter + mExtents; }
			set { SetMinMax(min, value); }
		}

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			mExtents = (max - min) * 0.5f;
			mCenter = min + mExtents;
		}

		public void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		public Vector3 ClosestPoint(Vector3 point)
		{
			return Vector3.Max(min, Vector3.Min(max, point));
		}

		public float SqrDistance(Vector3 point)
		{
			return (ClosestPoint(point) - point).sqrMagnitude;
		}

		// Slab test; distance is along the ray's (normalized) direction.
		public bool IntersectRay(Ray ray, out float distance)
		{
			float tMin = float.NegativeInfinity;
			float tMax = float.PositiveInfinity;
			Vector3 aMin = min;
			Vector3 aMax = max;
			for (int i = 0; i < 3; i++)
			{
				float o = ray.origin[i];
				float d = ray.direction[i];
				if (Math.Abs(d) < 1E-12f)
				{
					if (o < aMin[i] || o > aMax[i])
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				float t1 = (aMin[i] - o) / d;
				float t2 = (aMax[i] - o) / d;
				if (t1 > t2)
				{
					float t = t1;
					t1 = t2;
					t2 = t;
				}
				tMin = Math.Max(tMin, t1);
				tMax = Math.Min(tMax, t2);
				if (tMin > tMax)
				{
					distance = 0f;
					return false;
				}
			}
			if (tMax < 0f)
			{
				distance = 0f;
				return false;
			}
			distance = tMin > 0f ? tMin : 0f;
			return true;
		}

		public override bool Equals(object other) { return other is Bounds && Equals((Bounds)other); }
		public bool Equals(Bounds other) { return mCenter.Equals(other.mCenter) && mExtents.Equals(other.mExtents); }
		public override int GetHashCode() { return HashCode.Combine(mCenter, mExtents); }

		public override string ToString()
		{
			return "Center: " + mCenter + ", Extents: " + mExtents;
		}
	}
}
