// Stand-in for NGUI: UIGrid lays its active children out in cells of cellWidth x cellHeight, maxPerLine per line.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Children are placed from the origin to the right and downward, wrapping after maxPerLine (never
/// when it is 0). Vertical swaps the two axes.
/// </summary>
public class UIGrid : UIWidgetContainer
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	protected override void Sort(List<Transform> result)
	{
		if (sorting == Sorting.Alphabetic)
			result.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		else if (sorting == Sorting.Horizontal)
			result.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		else if (sorting == Sorting.Vertical)
			result.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
	}

	public void AddChild(Transform trans)
	{
		if (trans == null)
			return;
		trans.parent = transform;
		Reposition();
	}

	public override void Reposition()
	{
		mReposition = false;
		List<Transform> children = GetChildList();
		int x = 0;
		int y = 0;
		foreach (Transform child in children)
		{
			float z = child.localPosition.z;
			if (arrangement == Arrangement.Horizontal)
				child.localPosition = new Vector3(cellWidth * x, -cellHeight * y, z);
			else
				child.localPosition = new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
		if (onReposition != null)
			onReposition();
	}
}
