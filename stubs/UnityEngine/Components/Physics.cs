// Stand-in for the Unity engine: colliders, rigidbodies, scene queries over collider shapes, and a plain fixed-step
// simulation (gravity, drag, velocity, trigger and collision messages, a bounce off static solids).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Acceleration = 5,
		Impulse = 1,
	}

	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
	}

	public class PhysicMaterial : Object
	{
		public PhysicMaterial()
		{
		}

		public float bounciness { get; set; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }

		public Rigidbody attachedRigidbody
		{
			get { return GetComponentInParent<Rigidbody>(); }
		}

		public virtual Bounds bounds
		{
			get
			{
				Transform t = transform;
				return new Bounds(t != null ? t.position : Vector3.zero, Vector3.zero);
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			return bounds.ClosestPoint(position);
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float d;
			if (!IntersectRay(ray, out d) || d > maxDistance)
				return false;
			Vector3 p = ray.GetPoint(d);
			hitInfo.distance = d;
			hitInfo.collider = this;
			return true;
		}

		internal virtual bool IntersectRay(Ray ray, out float distance)
		{
			return bounds.IntersectRay(ray, out distance);
		}

		internal virtual bool OverlapsSphere(Vector3 position, float radius)
		{
			return bounds.SqrDistance(position) <= radius * radius;
		}

		internal static float MaxAbs(Vector3 v)
		{
			return Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
		}

		// Bounciness of the shared material; 0 without a material.
		internal float Bounciness
		{
			get
			{
				PhysicMaterial m = sharedMaterial;
				return m != null ? m.bounciness : 0f;
			}
		}

		// World shape for the contact step: its world-axis bounds (boxes and plain colliders).
		internal virtual ColliderShape WorldShape()
		{
			return ColliderShape.Box(bounds);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		// World axis-aligned box around the eight transformed corners.
		public override Bounds bounds
		{
			get
			{
				Transform t = transform;
				Vector3 h = size * 0.5f;
				Bounds b = new Bounds(t.TransformPoint(center), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
					b.Encapsulate(t.TransformPoint(center + corner));
				}
				return b;
			}
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		Vector3 WorldCenter
		{
			get { return transform.TransformPoint(center); }
		}

		float WorldRadius
		{
			get { return radius * MaxAbs(transform.lossyScale); }
		}

		public override Bounds bounds
		{
			get
			{
				float r = WorldRadius;
				return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f);
			}
		}

		internal override bool IntersectRay(Ray ray, out float distance)
		{
			distance = 0f;
			Vector3 oc = ray.origin - WorldCenter;
			float r = WorldRadius;
			float b = Vector3.Dot(oc, ray.direction);
			float c = Vector3.Dot(oc, oc) - r * r;
			if (c <= 0f)
				return true;
			float disc = b * b - c;
			if (b > 0f || disc < 0f)
				return false;
			distance = -b - (float)Math.Sqrt(disc);
			return true;
		}

		internal override bool OverlapsSphere(Vector3 position, float radius)
		{
			float r = WorldRadius + radius;
			return (position - WorldCenter).sqrMagnitude <= r * r;
		}

		// World shape for the contact step: a point with a radius.
		internal override ColliderShape WorldShape()
		{
			Vector3 c = WorldCenter;
			return ColliderShape.Segment(c, c, WorldRadius);
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		public override Bounds bounds
		{
			get
			{
				Transform t = transform;
				Vector3 local = new Vector3(radius * 2f, radius * 2f, radius * 2f);
				float h = Math.Max(height, radius * 2f);
				if (direction == 0)
					local.x = h;
				else if (direction == 2)
					local.z = h;
				else
					local.y = h;
				Vector3 s = t.lossyScale;
				return new Bounds(t.TransformPoint(center), new Vector3(Math.Abs(local.x * s.x), Math.Abs(local.y * s.y), Math.Abs(local.z * s.z)));
			}
		}

		// World shape for the contact step: its axis segment with the radius scaled by the larger cross-axis scale.
		internal override ColliderShape WorldShape()
		{
			Transform t = transform;
			Vector3 s = t.lossyScale;
			Vector3 axis = direction == 0 ? new Vector3(1f, 0f, 0f) : direction == 2 ? new Vector3(0f, 0f, 1f) : new Vector3(0f, 1f, 0f);
			float across = direction == 0 ? Math.Max(Math.Abs(s.y), Math.Abs(s.z)) : direction == 2 ? Math.Max(Math.Abs(s.x), Math.Abs(s.y)) : Math.Max(Math.Abs(s.x), Math.Abs(s.z));
			Vector3 half = axis * Math.Max(0f, height * 0.5f - radius);
			return ColliderShape.Segment(t.TransformPoint(center - half), t.TransformPoint(center + half), radius * across);
		}
	}

	public class Rigidbody : Component
	{
		Vector3 m_Velocity;
		Vector3 m_AngularVelocity;
		bool m_Sleeping;

		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;

		public Vector3 velocity
		{
			get { return m_Velocity; }
			set
			{
				m_Velocity = value;
				if (value != Vector3.zero)
					m_Sleeping = false;
			}
		}

		public Vector3 angularVelocity
		{
			get { return m_AngularVelocity; }
			set
			{
				m_AngularVelocity = value;
				if (value != Vector3.zero)
					m_Sleeping = false;
			}
		}

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void MovePosition(Vector3 position)
		{
			transform.position = position;
		}

		// Forces act over one fixed step; kinematic bodies ignore them.
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic)
				return;
			float m = mass > 0f ? mass : 1f;
			switch (mode)
			{
				case ForceMode.Force:
					velocity = m_Velocity + force * (Time.fixedDeltaTime / m);
					break;
				case ForceMode.Acceleration:
					velocity = m_Velocity + force * Time.fixedDeltaTime;
					break;
				case ForceMode.Impulse:
					velocity = m_Velocity + force * (1f / m);
					break;
				default:
					velocity = m_Velocity + force;
					break;
			}
		}

		public void Sleep()
		{
			m_Velocity = Vector3.zero;
			m_AngularVelocity = Vector3.zero;
			m_Sleeping = true;
		}

		public bool IsSleeping()
		{
			return m_Sleeping;
		}
	}

	public struct ContactPoint
	{
		public ContactPoint(Vector3 point, Collider otherCollider)
		{
			this.point = point;
			this.otherCollider = otherCollider;
		}

		public Vector3 point { get; private set; }
		public Collider otherCollider { get; private set; }
	}

	// What OnCollisionEnter/Exit receive; built by the contact step (PhysicsWorld) for each side of a pair.
	public class Collision
	{
		ContactPoint[] m_Contacts;

		public Collision(Collider other, ContactPoint[] contacts)
		{
			collider = other;
			m_Contacts = contacts ?? new ContactPoint[0];
		}

		public Collider collider { get; private set; }

		public Rigidbody rigidbody
		{
			get { return collider != null ? collider.attachedRigidbody : null; }
		}

		public GameObject gameObject
		{
			get
			{
				Rigidbody rb = rigidbody;
				return rb != null ? rb.gameObject : collider != null ? collider.gameObject : null;
			}
		}

		public Transform transform
		{
			get
			{
				GameObject go = gameObject;
				return go != null ? go.transform : null;
			}
		}

		public ContactPoint[] contacts
		{
			get { return (ContactPoint[])m_Contacts.Clone(); }
		}
	}

	public struct ClothSphereColliderPair
	{
		public ClothSphereColliderPair(SphereCollider a, SphereCollider b)
		{
		}
	}

	public class Cloth : Component
	{
		ClothSphereColliderPair[] m_Spheres = new ClothSphereColliderPair[0];

		public ClothSphereColliderPair[] sphereColliders
		{
			get { return (ClothSphereColliderPair[])m_Spheres.Clone(); }
			set { m_Spheres = value != null ? (ClothSphereColliderPair[])value.Clone() : new ClothSphereColliderPair[0]; }
		}
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		public static bool queriesHitTriggers { get; set; } = true;

		static bool Usable(Collider c, int layerMask, QueryTriggerInteraction q)
		{
			if (c == null || !c.enabled || c.gameObject == null || !c.gameObject.activeInHierarchy)
				return false;
			if ((layerMask & (1 << c.gameObject.layer)) == 0)
				return false;
			if (c.isTrigger)
			{
				if (q == QueryTriggerInteraction.Ignore)
					return false;
				if (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers)
					return false;
			}
			return true;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				RaycastHit hit;
				if (Usable(c, layerMask, queryTriggerInteraction) && c.Raycast(ray, out hit, maxDistance))
					hits.Add(hit);
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction).Length > 0;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			List<Collider> list = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (Usable(c, layerMask, queryTriggerInteraction) && c.OverlapsSphere(position, radius))
					list.Add(c);
			return list.ToArray();
		}
	}

	// A collider's world shape for the contact step: a world-axis box, or a segment with a radius
	// (a sphere is a segment of no length; a sphere moved this step is swept into its path).
	internal struct ColliderShape
	{
		internal bool m_IsBox;
		internal bool m_Swept;
		internal Bounds m_Box;
		internal Vector3 m_A;
		internal Vector3 m_B;
		internal float m_Radius;

		internal static ColliderShape Box(Bounds box)
		{
			ColliderShape s = new ColliderShape();
			s.m_IsBox = true;
			s.m_Box = box;
			return s;
		}

		internal static ColliderShape Segment(Vector3 a, Vector3 b, float radius)
		{
			ColliderShape s = new ColliderShape();
			s.m_A = a;
			s.m_B = b;
			s.m_Radius = radius;
			return s;
		}

		// Radius around the core (the box itself, or the segment).
		internal float Reach
		{
			get { return m_IsBox ? 0f : m_Radius; }
		}

		internal Vector3 Min
		{
			get { return m_IsBox ? m_Box.min : new Vector3(Math.Min(m_A.x, m_B.x) - m_Radius, Math.Min(m_A.y, m_B.y) - m_Radius, Math.Min(m_A.z, m_B.z) - m_Radius); }
		}

		internal Vector3 Max
		{
			get { return m_IsBox ? m_Box.max : new Vector3(Math.Max(m_A.x, m_B.x) + m_Radius, Math.Max(m_A.y, m_B.y) + m_Radius, Math.Max(m_A.z, m_B.z) + m_Radius); }
		}

		// Point of the core nearest to p.
		internal Vector3 CoreClosest(Vector3 p)
		{
			if (m_IsBox)
				return m_Box.ClosestPoint(p);
			Vector3 ab = m_B - m_A;
			float len2 = Vector3.Dot(ab, ab);
			float t = len2 > 0f ? Math.Max(0f, Math.Min(1f, Vector3.Dot(p - m_A, ab) / len2)) : 0f;
			return m_A + ab * t;
		}

		internal float CoreDistance(Vector3 p)
		{
			return (p - CoreClosest(p)).magnitude;
		}

		// Where along from..to (0..1) the point comes nearest the core; the distance is convex along a line, so a ternary search finds it.
		internal float Nearest(Vector3 from, Vector3 to)
		{
			if (from == to)
				return 0f;
			float lo = 0f;
			float hi = 1f;
			for (int i = 0; i < 40; i++)
			{
				float m1 = lo + (hi - lo) / 3f;
				float m2 = hi - (hi - lo) / 3f;
				if (CoreDistance(from + (to - from) * m1) <= CoreDistance(from + (to - from) * m2))
					hi = m2;
				else
					lo = m1;
			}
			return (lo + hi) * 0.5f;
		}

		// Where along from..to (0..1) a point first comes within reach of the core: bisection between the
		// start (if apart) and the nearest approach; 0 if the start is already within reach.
		internal float FirstTouch(Vector3 from, Vector3 to, float reach)
		{
			if (CoreDistance(from) <= reach)
				return 0f;
			float lo = 0f;
			float hi = Nearest(from, to);
			for (int i = 0; i < 30; i++)
			{
				float m = (lo + hi) * 0.5f;
				if (CoreDistance(from + (to - from) * m) > reach)
					lo = m;
				else
					hi = m;
			}
			return lo;
		}

		// Outward normal of the box face nearest to a point inside it, and how far that face is.
		internal Vector3 FaceOut(Vector3 p, out float depth)
		{
			Vector3 lo = m_Box.min;
			Vector3 hi = m_Box.max;
			float[] gaps = { p.x - lo.x, hi.x - p.x, p.y - lo.y, hi.y - p.y, p.z - lo.z, hi.z - p.z };
			Vector3[] normals = { new Vector3(-1f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, -1f, 0f), new Vector3(0f, 1f, 0f), new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, 1f) };
			int best = 0;
			for (int i = 1; i < 6; i++)
				if (gaps[i] < gaps[best])
					best = i;
			depth = Math.Max(0f, gaps[best]);
			return normals[best];
		}
	}

	// The fixed-step simulation, run by ComponentsLoop.FixedStep after the behaviours' FixedUpdate: moves
	// rigidbodies, finds touching colliders and sends OnTriggerEnter/Exit and OnCollisionEnter/Exit.
	internal static class PhysicsWorld
	{
		// A pair of colliders touching at the end of the last step.
		class Pair
		{
			internal Collider m_A;
			internal Collider m_B;
			internal bool m_Trigger;
		}

		// A collider taking part in this step: its body (null if static), its shape and how far its body moved this step.
		class Entry
		{
			internal Collider m_Collider;
			internal Rigidbody m_Body;
			internal bool m_Dynamic;
			internal ColliderShape m_Shape;
			internal Vector3 m_Moved;

			// A moving sphere covers its whole path this step, so a fast ball cannot skip a thin trigger.
			internal ColliderShape Swept
			{
				get
				{
					ColliderShape s = m_Shape;
					if (!s.m_IsBox && s.m_A == s.m_B && m_Moved != Vector3.zero)
					{
						s.m_A -= m_Moved;
						s.m_Swept = true;
					}
					return s;
				}
			}
		}

		// A message waiting to be sent once every pair has been found.
		struct Pending
		{
			internal Collider m_To;
			internal string m_Name;
			internal object m_Arg;
		}

		static Dictionary<long, Pair> s_Pairs = new Dictionary<long, Pair>();

		internal static void Reset()
		{
			s_Pairs.Clear();
		}

		internal static void Step(float dt)
		{
			// Dynamic bodies: gravity, then drag, then move by velocity. Kinematic and sleeping bodies stay put.
			Dictionary<int, Vector3> moved = new Dictionary<int, Vector3>();
			foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
			{
				if (rb.isKinematic || rb.IsSleeping())
					continue;
				Vector3 v = rb.velocity;
				if (rb.useGravity)
					v += Physics.gravity * dt;
				if (rb.drag > 0f)
					v *= Math.Max(0f, 1f - rb.drag * dt);
				rb.velocity = v;
				Vector3 delta = v * dt;
				if (delta != Vector3.zero)
					rb.transform.position += delta;
				moved[rb.GetInstanceID()] = delta;
			}

			List<Entry> entries = new List<Entry>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (!c.enabled)
					continue;
				Entry e = new Entry();
				e.m_Collider = c;
				e.m_Body = c.attachedRigidbody;
				e.m_Dynamic = e.m_Body != null && !e.m_Body.isKinematic;
				e.m_Shape = c.WorldShape();
				if (e.m_Body != null)
					moved.TryGetValue(e.m_Body.GetInstanceID(), out e.m_Moved);
				entries.Add(e);
			}

			// Pairs with a body on at least one side (a has one): triggers need any body, solids a dynamic one.
			Dictionary<long, Pair> touching = new Dictionary<long, Pair>();
			List<Pending> pending = new List<Pending>();
			for (int i = 0; i < entries.Count; i++)
			{
				Entry a = entries[i];
				if (a.m_Body == null)
					continue;
				for (int j = 0; j < entries.Count; j++)
				{
					Entry b = entries[j];
					if (j == i || (b.m_Body != null && (j < i || b.m_Body == a.m_Body)))
						continue;
					bool trigger = a.m_Collider.isTrigger || b.m_Collider.isTrigger;
					if (!trigger && !a.m_Dynamic && !b.m_Dynamic)
						continue;
					Vector3 point;
					if (!Touch(a.Swept, b.Swept, out point))
						continue;
					long key = Key(a.m_Collider, b.m_Collider);
					Pair p;
					if (!s_Pairs.TryGetValue(key, out p))
					{
						p = new Pair();
						p.m_A = a.m_Collider;
						p.m_B = b.m_Collider;
						p.m_Trigger = trigger;
						if (trigger)
						{
							Queue(pending, a.m_Collider, "OnTriggerEnter", b.m_Collider);
							Queue(pending, b.m_Collider, "OnTriggerEnter", a.m_Collider);
						}
						else
						{
							ContactPoint[] onA = { new ContactPoint(point, b.m_Collider) };
							ContactPoint[] onB = { new ContactPoint(point, a.m_Collider) };
							Queue(pending, a.m_Collider, "OnCollisionEnter", new Collision(b.m_Collider, onA));
							Queue(pending, b.m_Collider, "OnCollisionEnter", new Collision(a.m_Collider, onB));
						}
					}
					touching[key] = p;
					if (!trigger)
					{
						Bounce(a, b);
						Bounce(b, a);
					}
				}
			}

			// Pairs that stopped touching; a pair whose collider was destroyed, disabled or deactivated just drops out.
			foreach (KeyValuePair<long, Pair> kv in s_Pairs)
			{
				Pair p = kv.Value;
				if (touching.ContainsKey(kv.Key) || !Live(p.m_A) || !Live(p.m_B))
					continue;
				if (p.m_Trigger)
				{
					Queue(pending, p.m_A, "OnTriggerExit", p.m_B);
					Queue(pending, p.m_B, "OnTriggerExit", p.m_A);
				}
				else
				{
					Queue(pending, p.m_A, "OnCollisionExit", new Collision(p.m_B, null));
					Queue(pending, p.m_B, "OnCollisionExit", new Collision(p.m_A, null));
				}
			}
			s_Pairs = touching;

			foreach (Pending m in pending)
				Deliver(m);
		}

		static long Key(Collider a, Collider b)
		{
			long x = a.GetInstanceID();
			long y = b.GetInstanceID();
			return x < y ? (x << 32) | (uint)y : (y << 32) | (uint)x;
		}

		static bool Live(Collider c)
		{
			return !c.m_Destroyed && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy;
		}

		// Whether two shapes touch; if so a contact point (on b's surface, or on the box when a is one).
		static bool Touch(ColliderShape a, ColliderShape b, out Vector3 point)
		{
			point = Vector3.zero;
			Vector3 aMin = a.Min;
			Vector3 aMax = a.Max;
			Vector3 bMin = b.Min;
			Vector3 bMax = b.Max;
			if (aMin.x > bMax.x || bMin.x > aMax.x || aMin.y > bMax.y || bMin.y > aMax.y || aMin.z > bMax.z || bMin.z > aMax.z)
				return false;
			if (a.m_IsBox && b.m_IsBox)
			{
				// Two boxes: the middle of their overlap.
				Vector3 lo = new Vector3(Math.Max(aMin.x, bMin.x), Math.Max(aMin.y, bMin.y), Math.Max(aMin.z, bMin.z));
				Vector3 hi = new Vector3(Math.Min(aMax.x, bMax.x), Math.Min(aMax.y, bMax.y), Math.Min(aMax.z, bMax.z));
				point = (lo + hi) * 0.5f;
				return true;
			}
			if (a.m_IsBox)
				return Touch(b, a, out point);
			// a is a segment: its point nearest b's core, against the two radii; a swept sphere then takes the point of its path where it first touched.
			Vector3 onA = a.m_A + (a.m_B - a.m_A) * b.Nearest(a.m_A, a.m_B);
			Vector3 onB = b.CoreClosest(onA);
			float d = (onA - onB).magnitude;
			if (d - a.m_Radius - b.Reach > 0f)
				return false;
			if (a.m_Swept)
			{
				onA = a.m_A + (a.m_B - a.m_A) * b.FirstTouch(a.m_A, a.m_B, a.m_Radius + b.Reach);
				onB = b.CoreClosest(onA);
				d = (onA - onB).magnitude;
			}
			Vector3 normal = Vector3.up;
			if (d > 1e-5f)
				normal = (onA - onB) / d;
			else if (b.m_IsBox)
			{
				float depth;
				normal = b.FaceOut(onA, out depth);
			}
			point = onB + normal * b.Reach;
			return true;
		}

		// A dynamic sphere meeting a solid with no dynamic body: it goes back to where it first touched this
		// step (or, if it was already touching, is pushed out along the contact normal), and the normal part
		// of its velocity is reflected, scaled by the average bounciness of the two materials.
		static void Bounce(Entry a, Entry b)
		{
			if (!a.m_Dynamic || b.m_Dynamic || !(a.m_Collider is SphereCollider) || a.m_Collider.isTrigger || b.m_Collider.isTrigger)
				return;
			ColliderShape other = b.m_Shape;
			Vector3 end = a.m_Shape.m_A;
			Vector3 start = end - a.m_Moved;
			float reach = a.m_Shape.m_Radius + other.Reach;
			Vector3 centre;
			Vector3 normal = Vector3.up;
			if (other.CoreDistance(start) > reach)
			{
				centre = start + (end - start) * other.FirstTouch(start, end, reach);
				Vector3 q = other.CoreClosest(centre);
				if ((centre - q).sqrMagnitude > 0f)
					normal = (centre - q).normalized;
			}
			else
			{
				Vector3 q = other.CoreClosest(end);
				float d = (end - q).magnitude;
				float depth = reach;
				if (d > 1e-5f)
				{
					normal = (end - q) / d;
					depth = reach - d;
				}
				else if (other.m_IsBox)
				{
					float inside;
					normal = other.FaceOut(end, out inside);
					depth = reach + inside;
				}
				centre = end + normal * Math.Max(0f, depth);
			}
			Vector3 shift = centre - end;
			if (shift != Vector3.zero)
			{
				a.m_Body.transform.position += shift;
				a.m_Shape.m_A += shift;
				a.m_Shape.m_B += shift;
				a.m_Moved += shift;
			}
			Vector3 v = a.m_Body.velocity;
			float vn = Vector3.Dot(v, normal);
			if (vn < 0f)
				a.m_Body.velocity = v - normal * ((1f + (a.m_Collider.Bounciness + b.m_Collider.Bounciness) * 0.5f) * vn);
		}

		static void Queue(List<Pending> pending, Collider to, string name, object arg)
		{
			Pending m = new Pending();
			m.m_To = to;
			m.m_Name = name;
			m.m_Arg = arg;
			pending.Add(m);
		}

		// To the collider's object and, if the body sits on another object, to the body's object too; never to a gone or inactive one.
		static void Deliver(Pending m)
		{
			if (!Live(m.m_To))
				return;
			GameObject go = m.m_To.gameObject;
			Messages.SendTo(go, m.m_Name, m.m_Arg);
			Rigidbody rb = m.m_To.attachedRigidbody;
			if (rb != null && rb.gameObject != go && rb.gameObject.activeInHierarchy)
				Messages.SendTo(rb.gameObject, m.m_Name, m.m_Arg);
		}
	}
}
