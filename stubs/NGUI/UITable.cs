// Stand-in for NGUI: UITable lays its active children out in rows and columns sized by their widgets' bounds.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each column is as wide and each row as tall as its largest widget bounds plus twice the padding.
/// Children are laid out left to right, then top down.
/// </summary>
public class UITable : UIWidgetContainer
{
	public int columns = 0;
	public Vector2 padding = Vector2.zero;
	public bool sorted = false;

	protected override void Sort(List<Transform> result)
	{
		if (sorted)
			result.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
	}

	public override void Reposition()
	{
		mReposition = false;
		List<Transform> children = GetChildList();
		int count = children.Count;
		if (count > 0)
		{
			int cols = columns > 0 ? columns : count;
			int rows = (count + cols - 1) / cols;
			Bounds[] bounds = new Bounds[count];
			float[] colWidth = new float[cols];
			float[] rowHeight = new float[rows];
			for (int i = 0; i < count; ++i)
			{
				bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(children[i], children[i]);
				colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x);
				rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y);
			}
			float y = 0f;
			for (int r = 0; r < rows; ++r)
			{
				float x = 0f;
				for (int c = 0; c < cols && r * cols + c < count; ++c)
				{
					int i = r * cols + c;
					Bounds b = bounds[i];
					float z = children[i].localPosition.z;
					float posY = -y - b.max.y;
					children[i].localPosition = new Vector3(x - b.min.x, posY, z);
					x += colWidth[c] + padding.x * 2f;
				}
				y += rowHeight[r] + padding.y * 2f;
			}
		}
		if (onReposition != null)
			onReposition();
	}
}
