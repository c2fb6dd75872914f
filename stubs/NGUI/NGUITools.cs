// Stand-in for NGUI: NGUITools, helpers to add, find, activate and destroy objects.
using UnityEngine;

/// <summary>
/// AddChild instantiates a prefab under the parent, resets its local transform and gives it the
/// parent's layer. The other helpers ignore null objects and walk up the parents to find a
/// component.
/// </summary>
public static class NGUITools
{
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (prefab != null)
			go.name = prefab.name;
		Attach(parent, go);
		return go;
	}

	static void Attach(GameObject parent, GameObject go)
	{
		if (go == null || parent == null)
			return;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go == null ? null : FindInParents<T>(go.transform);
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		while (trans != null)
		{
			T comp = trans.GetComponent<T>();
			if (comp != null)
				return comp;
			trans = trans.parent;
		}
		return null;
	}

	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null)
			go.SetActive(state);
	}

	public static void Destroy(Object obj)
	{
		if (obj == null)
			return;
		GameObject go = obj as GameObject;
		if (go != null)
			go.transform.parent = null;
		Object.Destroy(obj);
	}

	public static void DestroyImmediate(Object obj)
	{
		if (obj != null)
			Object.DestroyImmediate(obj);
	}

	// Destroys every child of the transform (an extension method, as the scripts call it).
	public static void DestroyChildren(this Transform t)
	{
		for (int i = t.childCount - 1; i >= 0; i--)
			Object.Destroy(t.GetChild(i).gameObject);
	}
}
