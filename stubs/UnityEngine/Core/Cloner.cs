// Stand-in for the Unity engine: Object.Instantiate, cloning objects and GameObject hierarchies.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("Instantiate was given no object.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp != null)
				go = comp.m_GameObject;
			if (go != null)
			{
				Dictionary<Object, Object> map = new Dictionary<Object, Object>();
				GameObject root = CloneHierarchy(go, map, position, rotation, parent, worldSpace);
				return comp != null ? map[comp] : root;
			}
			ScriptableObject so = original as ScriptableObject;
			if (so != null)
			{
				ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
				Serializer.CopyFields(so, copy, null);
				copy.name = so.name + "(Clone)";
				Messages.CallAny(copy, "Awake");
				Messages.CallAny(copy, "OnEnable");
				return copy;
			}
			Object clone = original.CloneRaw();
			clone.name = original.name + "(Clone)";
			return clone;
		}

		internal static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map, Vector3? position, Quaternion? rotation, Transform parent, bool worldSpace)
		{
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = Create(src, null, map, pairs);
			root.name = src.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				Serializer.CopyFields(p.Key, p.Value, map);
				Behaviour sb = p.Key as Behaviour;
				if (sb != null)
					((Behaviour)p.Value).SetEnabledSilently(sb.enabled);
				Assets.ApplyOverrides(p.Key, p.Value, map);
			}
			Transform t = root.m_Transform;
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			if (position.HasValue)
			{
				t.position = position.Value;
				t.rotation = rotation ?? Quaternion.identity;
			}
			else if (worldSpace && parent != null)
			{
				t.position = src.m_Transform.position;
				t.rotation = src.m_Transform.rotation;
			}
			World.RefreshHierarchy(root);
			return root;
		}

		static GameObject Create(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			go.isStatic = src.isStatic;
			go.hideFlags = src.hideFlags;
			Transform st = src.m_Transform;
			Transform t = go.m_Transform;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			map[src] = go;
			map[st] = t;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
					continue;
				Component copy = World.CreateComponent(c.GetType(), go);
				if (copy == null)
					continue;
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in st.m_Children)
				if (!child.m_GameObject.m_Destroyed)
					Create(child.m_GameObject, t, map, pairs);
			return go;
		}
	}
}
