// Stand-in for the Unity engine: colliders, rigidbodies and scene queries over collider bounds (no simulation, no events).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Acceleration = 5,
		Impulse = 1,
		VelocityChange = 2
	}

	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	public class PhysicMaterial : Object
	{
		public PhysicMaterial()
		{
		}

		public PhysicMaterial(string name)
		{
			this.name = name;
		}

		public float bounciness { get; set; }
		public float dynamicFriction { get; set; } = 0.6f;
		public float staticFriction { get; set; } = 0.6f;
	}

	public class Collider : Component
	{
		PhysicMaterial m_Material;

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }

		public PhysicMaterial material
		{
			get
			{
				if (m_Material == null)
				{
					m_Material = sharedMaterial != null ? new PhysicMaterial(sharedMaterial.name + " (Instance)") : new PhysicMaterial("Default (Instance)");
					if (sharedMaterial != null)
					{
						m_Material.bounciness = sharedMaterial.bounciness;
						m_Material.dynamicFriction = sharedMaterial.dynamicFriction;
						m_Material.staticFriction = sharedMaterial.staticFriction;
					}
				}
				return m_Material;
			}
			set { m_Material = value; }
		}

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

		public Vector3 ClosestPoint(Vector3 position)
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
			hitInfo.point = p;
			hitInfo.distance = d;
			hitInfo.normal = NormalAt(p);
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

		internal virtual Vector3 NormalAt(Vector3 point)
		{
			Bounds b = bounds;
			Vector3 d = point - b.center;
			Vector3 e = b.extents;
			float nx = e.x > 0 ? Math.Abs(d.x) / e.x : 0f;
			float ny = e.y > 0 ? Math.Abs(d.y) / e.y : 0f;
			float nz = e.z > 0 ? Math.Abs(d.z) / e.z : 0f;
			if (nx >= ny && nx >= nz)
				return new Vector3(Math.Sign(d.x), 0, 0);
			if (ny >= nz)
				return new Vector3(0, Math.Sign(d.y), 0);
			return new Vector3(0, 0, Math.Sign(d.z));
		}

		internal static float MaxAbs(Vector3 v)
		{
			return Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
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

		internal override Vector3 NormalAt(Vector3 point)
		{
			return (point - WorldCenter).normalized;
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
	}

	public class Rigidbody : Component
	{
		Vector3 m_Velocity;
		Vector3 m_AngularVelocity;
		bool m_Sleeping;

		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool detectCollisions { get; set; } = true;
		public float maxAngularVelocity { get; set; } = 7f;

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

		public void MoveRotation(Quaternion rot)
		{
			transform.rotation = rot;
		}

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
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

		public void AddForce(float x, float y, float z)
		{
			AddForce(new Vector3(x, y, z), ForceMode.Force);
		}

		public void AddForce(float x, float y, float z, ForceMode mode)
		{
			AddForce(new Vector3(x, y, z), mode);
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

		public void WakeUp()
		{
			m_Sleeping = false;
		}
	}

	public struct ContactPoint
	{
		public ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider, float separation)
		{
			this.point = point;
			this.normal = normal;
			this.thisCollider = thisCollider;
			this.otherCollider = otherCollider;
			this.separation = separation;
		}

		public Vector3 point { get; private set; }
		public Vector3 normal { get; private set; }
		public Collider thisCollider { get; private set; }
		public Collider otherCollider { get; private set; }
		public float separation { get; private set; }
	}

	// What OnCollisionEnter receives; built by whoever delivers the message (the engine simulates nothing).
	public class Collision
	{
		ContactPoint[] m_Contacts;

		public Collision()
		{
			m_Contacts = new ContactPoint[0];
		}

		public Collision(Collider other, ContactPoint[] contacts, Vector3 relativeVelocity)
		{
			collider = other;
			m_Contacts = contacts ?? new ContactPoint[0];
			this.relativeVelocity = relativeVelocity;
		}

		public Collider collider { get; private set; }
		public Vector3 relativeVelocity { get; private set; }
		public Vector3 impulse { get; set; }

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

		public int contactCount
		{
			get { return m_Contacts.Length; }
		}

		public ContactPoint GetContact(int index)
		{
			return m_Contacts[index];
		}
	}

	public struct ClothSphereColliderPair
	{
		public ClothSphereColliderPair(SphereCollider a)
		{
			first = a;
			second = null;
		}

		public ClothSphereColliderPair(SphereCollider a, SphereCollider b)
		{
			first = a;
			second = b;
		}

		public SphereCollider first { get; set; }
		public SphereCollider second { get; set; }
	}

	public class Cloth : Component
	{
		ClothSphereColliderPair[] m_Spheres = new ClothSphereColliderPair[0];
		CapsuleCollider[] m_Capsules = new CapsuleCollider[0];

		public bool enabled { get; set; } = true;

		public ClothSphereColliderPair[] sphereColliders
		{
			get { return (ClothSphereColliderPair[])m_Spheres.Clone(); }
			set { m_Spheres = value != null ? (ClothSphereColliderPair[])value.Clone() : new ClothSphereColliderPair[0]; }
		}

		public CapsuleCollider[] capsuleColliders
		{
			get { return (CapsuleCollider[])m_Capsules.Clone(); }
			set { m_Capsules = value != null ? (CapsuleCollider[])value.Clone() : new CapsuleCollider[0]; }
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

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction).Length > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction).Length > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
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
}
