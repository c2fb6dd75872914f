// Stand-in for the Unity engine: Object, the base of every engine object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// HideFlags has no named values in this stub, unlike Unity, which defines None,
	/// HideInHierarchy, DontSave and others.
	/// </summary>
	public enum HideFlags
	{
	}

	public class Object
	{
		static int s_NextId;

		string m_Name = "";
		int m_Id;
		internal bool m_Destroyed;

		public Object()
		{
			m_Id = ++s_NextId;
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return m_Name;
		}

		internal virtual void SetName(string value)
		{
			m_Name = value ?? "";
		}

		internal Object CloneRaw()
		{
			Object o = (Object)MemberwiseClone();
			o.m_Id = ++s_NextId;
			o.m_Destroyed = false;
			return o;
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_Id;
		}

		internal virtual bool IsAlive
		{
			get { return !m_Destroyed; }
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
				return false;
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return m_Id;
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || !o.IsAlive;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a);
			bool bn = IsNull(b);
			if (an || bn)
				return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		// Instantiate

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Cloner.Clone(original, parent, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, null, true, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Cloner.Clone(original, parent, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Instantiate((Object)original, parent, worldPositionStays);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation, parent);
		}

		// Destroy

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
				return;
			World.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored in this stub, unlike Unity, which refuses to destroy an
		/// asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj))
				return;
			World.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target))
				return;
			World.KeepOnLoad(target);
		}

		// Find

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T), false);
		}

		public static T FindObjectOfType<T>(bool includeInactive) where T : Object
		{
			return (T)FindObjectOfType(typeof(T), includeInactive);
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectOfType(type, false);
		}

		public static Object FindObjectOfType(Type type, bool includeInactive)
		{
			foreach (Object o in World.FindObjects(type, includeInactive))
				return o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>(false);
		}

		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in World.FindObjects(typeof(T), includeInactive))
				list.Add((T)o);
			return list.ToArray();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return FindObjectsOfType(type, false);
		}

		public static Object[] FindObjectsOfType(Type type, bool includeInactive)
		{
			List<Object> list = new List<Object>(World.FindObjects(type, includeInactive));
			Array a = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), list.Count);
			for (int i = 0; i < list.Count; i++)
				a.SetValue(list[i], i);
			return (Object[])a;
		}
	}
}
