// Stand-in for NGUI: SpringPanel eases a scroll view (or any object) to a target local position over the frames.
using UnityEngine;

/// <summary>
/// Each frame it spring-lerps toward target, snaps to it and disables itself once within 0.1 units,
/// then calls onFinished.
/// </summary>
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null)
			sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}

	protected virtual void Update()
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = NGUIMath.SpringLerp(before, target, strength, Time.unscaledDeltaTime);
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done)
			after = target;
		UIScrollView sv = GetComponent<UIScrollView>();
		if (sv != null)
			sv.MoveRelative(after - before);
		else
			t.localPosition = after;
		if (done)
		{
			enabled = false;
			if (onFinished != null)
				onFinished();
		}
	}
}
