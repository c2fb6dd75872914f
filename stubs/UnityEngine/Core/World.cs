// Stand-in for the Unity engine: the set of live objects, activation messages and destruction.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Holds every scene object, template and asset of the stub engine in static lists that
	/// activation, destruction and the Find queries all read. RefreshHierarchy walks a tree and
	/// sends Awake, OnEnable and OnDisable by comparing each behaviour's flags with whether it is
	/// now active. Destroy calls are only queued with a due time and run by FlushDestroyQueue,
	/// which tears down children before their parent. Templates stay out of the scene lists, get no
	/// messages and refuse Destroy, and Clear empties every list.
	/// </summary>
	internal static class World
	{
		static int s_TemplateDepth;
		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<GameObject> s_Templates = new List<GameObject>();
		internal static readonly List<Object> s_Assets = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();

		internal static bool BuildingTemplate
		{
			get { return s_TemplateDepth > 0; }
		}

		internal static void BeginTemplate()
		{
			s_TemplateDepth++;
		}

		internal static void EndTemplate()
		{
			s_TemplateDepth--;
		}

		internal static void Register(GameObject go)
		{
			if (go.m_IsTemplate)
				s_Templates.Add(go);
			else
				s_Objects.Add(go);
		}

		internal static void RegisterAsset(Object o)
		{
			s_Assets.Add(o);
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject go in s_Objects.ToArray())
				if (!go.m_Destroyed)
					yield return go;
		}

		internal static Component CreateComponent(Type type, GameObject go)
		{
			Component c;
			try
			{
				c = (Component)Activator.CreateInstance(type, true);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
			go.AttachComponent(c);
			Serializer.InitDefaults(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !go.m_IsTemplate)
				s_Behaviours.Add(mb);
			return c;
		}

		internal static List<Type> RequiredComponents(Type componentType)
		{
			List<Type> list = new List<Type>();
			foreach (object a in componentType.GetCustomAttributes(true))
			{
				Type at = a.GetType();
				if (at.Name != "RequireComponent" && at.Name != "RequireComponentAttribute")
					continue;
				foreach (FieldInfo f in at.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					Type t = f.FieldType == typeof(Type) ? (Type)f.GetValue(a) : null;
					if (t != null && !list.Contains(t))
						list.Add(t);
				}
			}
			return list;
		}

		// Activation

		internal static void RefreshComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.m_Destroyed)
				return;
			GameObject go = mb.m_GameObject;
			if (go == null || go.m_IsTemplate || go.m_Destroyed)
				return;
			if (!go.activeInHierarchy)
			{
				Coroutines.StopAll(mb);
				if (mb.m_OnEnableCalled)
				{
					mb.m_OnEnableCalled = false;
					Messages.Call(mb, "OnDisable");
				}
				return;
			}
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Messages.Call(mb, "Awake");
				if (mb.m_Destroyed || !go.activeInHierarchy)
					return;
			}
			if (mb.enabled && !mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = true;
				Messages.Call(mb, "OnEnable");
			}
			else if (!mb.enabled && mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = false;
				Messages.Call(mb, "OnDisable");
			}
		}

		internal static void RefreshHierarchy(GameObject go)
		{
			if (go.m_IsTemplate || go.m_Destroyed)
				return;
			foreach (Component c in go.m_Components.ToArray())
				RefreshComponent(c);
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				RefreshHierarchy(child.m_GameObject);
		}

		// Destruction

		internal static void QueueDestroy(Object obj, float delay)
		{
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if ((go != null && go.m_IsTemplate) || (comp != null && comp.m_GameObject != null && comp.m_GameObject.m_IsTemplate))
			{
				Debug.LogError("Destroy skipped: '" + obj.name + "' is a loaded template, not a scene object.");
				return;
			}
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void FlushDestroyQueue(bool all)
		{
			List<Object> due = new List<Object>();
			for (int i = 0; i < s_DestroyQueue.Count; i++)
				if (all || s_DestroyQueue[i].Value <= Time.time)
				{
					due.Add(s_DestroyQueue[i].Key);
					s_DestroyQueue.RemoveAt(i);
					i--;
				}
			foreach (Object o in due)
				if (!o.m_Destroyed)
					DestroyNow(o);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed)
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				// Unlike Unity, which refuses to destroy a Transform and logs an error, this stub
				// destroys the Transform's whole GameObject.
				if (c is Transform)
				{
					DestroyGameObject(c.m_GameObject);
					return;
				}
				DestroyComponent(c, true);
				return;
			}
			ScriptableObject so = obj as ScriptableObject;
			if (so != null)
			{
				Messages.CallAny(so, "OnDisable");
				Messages.CallAny(so, "OnDestroy");
			}
			obj.m_Destroyed = true;
			s_Assets.Remove(obj);
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.m_Destroyed)
				return;
			Transform p = go.m_Transform.m_Parent;
			bool wasActive = go.activeInHierarchy;
			if (wasActive)
				DisableTree(go);
			DestroyTree(go);
			if (p != null)
				p.m_Children.Remove(go.m_Transform);
			go.m_Transform.m_Parent = null;
		}

		static void DisableTree(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.m_OnEnableCalled && !mb.m_Destroyed)
				{
					mb.m_OnEnableCalled = false;
					Messages.Call(mb, "OnDisable");
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				DisableTree(child.m_GameObject);
		}

		static void DestroyTree(GameObject go)
		{
			if (go.m_Destroyed)
				return;
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				DestroyTree(child.m_GameObject);
			foreach (Component c in go.m_Components.ToArray())
				if (!(c is Transform))
					DestroyComponent(c, false);
			go.m_Destroyed = true;
			go.m_Transform.m_Destroyed = true;
			s_Objects.Remove(go);
			s_Templates.Remove(go);
		}

		static void DestroyComponent(Component c, bool detach)
		{
			if (c.m_Destroyed)
				return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				if (mb.m_OnEnableCalled)
				{
					mb.m_OnEnableCalled = false;
					Messages.Call(mb, "OnDisable");
				}
				Coroutines.StopAll(mb);
				Invokes.Cancel(mb, null);
				if (mb.m_Awoken)
					Messages.Call(mb, "OnDestroy");
				s_Behaviours.Remove(mb);
			}
			c.m_Destroyed = true;
			if (detach && c.m_GameObject != null)
				c.m_GameObject.m_Components.Remove(c);
		}

		internal static void KeepOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
				go = ((Component)target).m_GameObject;
			if (go == null)
				return;
			// Unlike Unity, which keeps only root objects and warns when given a child, this stub
			// marks the child's root, so the whole tree survives a load.
			go.m_Transform.root.m_GameObject.m_KeepOnLoad = true;
		}

		// Queries

		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
			{
				foreach (GameObject go in s_Objects.ToArray())
				{
					if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
						continue;
					if (type.IsInstanceOfType(go))
						yield return go;
					foreach (Component c in go.m_Components.ToArray())
						if (!c.m_Destroyed && type.IsInstanceOfType(c))
							yield return c;
				}
			}
			if (!typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type))
				foreach (Object o in s_Assets.ToArray())
					if (!o.m_Destroyed && type.IsInstanceOfType(o))
						yield return o;
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (Object o in FindObjects(type, true))
				yield return o;
			foreach (GameObject go in s_Templates.ToArray())
			{
				if (go.m_Destroyed)
					continue;
				if (type.IsInstanceOfType(go))
					yield return go;
				foreach (Component c in go.m_Components.ToArray())
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
						yield return c;
			}
		}

		internal static GameObject FindGameObject(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			bool rootOnly = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split(new char[] { '/' }, 2);
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (go.m_Destroyed || go.name != parts[0] || !go.activeInHierarchy)
					continue;
				if (rootOnly && go.m_Transform.m_Parent != null)
					continue;
				if (parts.Length == 1)
					return go;
				Transform t = go.m_Transform.Find(parts[1]);
				if (t != null && t.m_GameObject.activeInHierarchy)
					return t.m_GameObject;
			}
			return null;
		}

		internal static List<GameObject> Roots()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in s_Objects)
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
					list.Add(go);
			return list;
		}

		internal static void DestroySceneRoots(bool includeKept)
		{
			foreach (GameObject go in Roots())
				if (includeKept || !go.m_KeepOnLoad)
					DestroyNow(go);
		}

		internal static void Clear()
		{
			FlushDestroyQueue(true);
			DestroySceneRoots(true);
			foreach (Object o in s_Assets.ToArray())
				DestroyNow(o);
			foreach (GameObject go in s_Templates.ToArray())
				DestroyTree(go);
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_Templates.Clear();
			s_Assets.Clear();
			s_DestroyQueue.Clear();
		}
	}
}
