// Stand-in for Curvy splines: a spline made of its child control points, a path mesh builder holding its range, and a walker.
using System.Collections.Generic;
using UnityEngine;

public class CurvySpline : MonoBehaviour
{
	// The control points are the child objects carrying a CurvySplineSegment, in child order.
	public List<CurvySplineSegment> ControlPoints
	{
		get
		{
			List<CurvySplineSegment> points = new List<CurvySplineSegment>();
			for (int i = 0; i < transform.childCount; i++)
			{
				CurvySplineSegment segment = transform.GetChild(i).GetComponent<CurvySplineSegment>();
				if (segment != null)
				{
					points.Add(segment);
				}
			}
			return points;
		}
	}

	// World position at tf (0..1 over the whole spline), straight between control points.
	public Vector3 Interpolate(float tf)
	{
		List<CurvySplineSegment> points = ControlPoints;
		if (points.Count == 0)
		{
			return transform.position;
		}
		if (points.Count == 1)
		{
			return points[0].transform.position;
		}
		float along = Mathf.Clamp01(tf) * (points.Count - 1);
		int index = Mathf.Min(Mathf.FloorToInt(along), points.Count - 2);
		return Vector3.Lerp(points[index].transform.position, points[index + 1].transform.position, along - index);
	}
}

public class CurvySplineSegment : MonoBehaviour
{
}

public class SplinePathMeshBuilder : MonoBehaviour
{
	public CurvySpline Spline;
	public float FromTF;
	public float ToTF = 1;
	public float CapWidth = 1;
	public float CapHeight = 1;

	public int RefreshCount { get; private set; }

	public void Refresh()
	{
		FromTF = Mathf.Clamp01(FromTF);
		ToTF = Mathf.Clamp01(ToTF);
		RefreshCount++;
	}
}

// Moves its object along the spline, Speed in tf per second, back to the start at the end.
public class SplineWalker : MonoBehaviour
{
	public CurvySpline Spline;
	public float Speed = 0.5f;
	public float TF;

	private void Update()
	{
		if (Spline == null)
		{
			return;
		}
		TF += Speed * Time.deltaTime;
		if (TF > 1)
		{
			TF -= Mathf.Floor(TF);
		}
		transform.position = Spline.Interpolate(TF);
	}
}
