// Stand-in for the Unity engine: GameObject, its components, activation, tags and messages.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_IsTemplate;
		internal bool m_KeepOnLoad;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, null)
		{
		}

		public GameObject(string name, params Type[] components)
		{
			SetName(name);
			m_IsTemplate = World.BuildingTemplate;
			m_Transform = new Transform();
			AttachComponent(m_Transform);
			World.Register(this);
			if (components != null)
				foreach (Type t in components)
					AddComponent(t);
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (m_IsTemplate || m_Destroyed)
					return false;
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
					if (!t.m_GameObject.m_ActiveSelf)
						return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			m_ActiveSelf = value;
			World.RefreshHierarchy(this);
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is accepted as a tag here, and null or empty becomes Untagged, while
			// Unity throws when a tag that is not defined in the project's tag list is assigned.
			set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool CompareTag(string tag)
		{
			// This is a plain string comparison, so an undefined tag just gives false here, where
			// Unity reports an error for a tag that is not defined.
			return m_Tag == tag;
		}

		/// <summary>
		/// Any integer is stored as the layer in this stub, while Unity accepts only layers 0 to 31
		/// and logs an error otherwise.
		/// </summary>
		public int layer { get; set; }

		public bool isStatic { get; set; }

		internal void AttachComponent(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform))
				return m_Transform;
			if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
			{
				Debug.LogError("AddComponent: cannot add " + componentType.FullName);
				return null;
			}
			foreach (Type need in World.RequiredComponents(componentType))
				if (!need.IsAbstract && GetComponent(need) == null)
					AddComponent(need);
			Component c = World.CreateComponent(componentType, this);
			World.RefreshComponent(c);
			return c;
		}

		// GetComponent family

		static bool Matches(Component c, Type type)
		{
			return c != null && !c.m_Destroyed && type.IsInstanceOfType(c);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (Matches(c, type))
					return c;
			return null;
		}

		public T GetComponent<T>()
		{
			object c = GetComponent(typeof(T));
			return c == null ? default(T) : (T)c;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			GetComponents<T>(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_Components)
				if (Matches(c, typeof(T)))
					results.Add((T)(object)c);
		}

		void CollectInChildren(Type type, bool includeInactive, bool firstOnly, List<Component> results)
		{
			if (!includeInactive && !activeInHierarchy && !m_IsTemplate)
				return;
			if (!includeInactive && m_IsTemplate && !m_ActiveSelf)
				return;
			foreach (Component c in m_Components)
				if (Matches(c, type))
				{
					results.Add(c);
					if (firstOnly)
						return;
				}
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				child.m_GameObject.CollectInChildren(type, includeInactive, firstOnly, results);
				if (firstOnly && results.Count > 0)
					return;
			}
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, true, list);
			return list.Count > 0 ? list[0] : null;
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			object c = GetComponentInChildren(typeof(T), includeInactive);
			return c == null ? default(T) : (T)c;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			GetComponentsInChildren<T>(includeInactive, list);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			List<Component> list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, false, list);
			foreach (Component c in list)
				results.Add((T)(object)c);
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.activeInHierarchy && !m_IsTemplate)
					continue;
				Component c = t.m_GameObject.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			object c = GetComponentInParent(typeof(T));
			return c == null ? default(T) : (T)c;
		}

		// Messages

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Messages.SendTo(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("Nothing on '" + name + "' takes " + methodName + ".");
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
				received |= Messages.SendTo(t.m_GameObject, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("Nothing on '" + name + "' or above it takes " + methodName + ".");
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = false;
			foreach (Transform t in GetComponentsInChildren<Transform>(false))
				received |= Messages.SendTo(t.m_GameObject, methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("Nothing on '" + name + "' or below it takes " + methodName + ".");
		}

		// Find

		public static GameObject Find(string name)
		{
			return World.FindGameObject(name);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// An undefined tag just gives an empty array here, unlike Unity, which throws for a
			// tag that is not defined.
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in World.SceneObjects())
				if (go.m_Tag == tag && go.activeInHierarchy)
					list.Add(go);
			return list.ToArray();
		}
	}
}
