// Stand-in for NGUI: NGUIMath, the widget-bounds and spring helpers.
using UnityEngine;

public static class NGUIMath
{
	// Bounds in world space of the active widgets under trans.
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		if (trans == null)
			return new Bounds(Vector3.zero, Vector3.zero);
		UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
		bool any = false;
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		foreach (UIWidget w in widgets)
		{
			if (!w.enabled)
				continue;
			foreach (Vector3 corner in w.worldCorners)
				Encapsulate(ref any, ref min, ref max, corner);
		}
		if (!any)
			return new Bounds(trans.position, Vector3.zero);
		Bounds b = new Bounds((min + max) * 0.5f, Vector3.zero);
		b.SetMinMax(min, max);
		return b;
	}

	// Bounds of the active widgets under content, in the local space of relativeTo.
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		if (relativeTo == null || content == null)
			return new Bounds(Vector3.zero, Vector3.zero);
		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>();
		bool any = false;
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		foreach (UIWidget w in widgets)
		{
			if (!w.enabled)
				continue;
			foreach (Vector3 corner in w.worldCorners)
				Encapsulate(ref any, ref min, ref max, relativeTo.InverseTransformPoint(corner));
		}
		if (!any)
			return new Bounds(Vector3.zero, Vector3.zero);
		Bounds b = new Bounds((min + max) * 0.5f, Vector3.zero);
		b.SetMinMax(min, max);
		return b;
	}

	static void Encapsulate(ref bool any, ref Vector3 min, ref Vector3 max, Vector3 p)
	{
		if (!any)
		{
			min = p;
			max = p;
			any = true;
			return;
		}
		min = Vector3.Min(min, p);
		max = Vector3.Max(max, p);
	}

	// Fraction of the remaining distance covered in deltaTime by a spring of the given strength.
	public static float SpringFactor(float strength, float deltaTime)
	{
		return 1f - Mathf.Exp(-strength * deltaTime);
	}

	public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		return Vector3.Lerp(from, to, SpringFactor(strength, deltaTime));
	}
}
