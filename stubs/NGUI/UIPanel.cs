// Stand-in for NGUI: UIPanel holds the alpha and the clip region of the widgets under it.
using UnityEngine;

/// <summary>
/// Without a positive clip size the panel counts as unclipped: everything is visible and the clip
/// region is the screen size at the origin. Otherwise visibility is tested in the panel's local
/// space.
/// </summary>
public class UIPanel : MonoBehaviour
{
	[SerializeField] protected float mAlpha = 1f;
	[SerializeField] protected Vector4 mClipRange = Vector4.zero;
	[SerializeField] protected Vector2 mClipOffset = Vector2.zero;

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public bool hasClipping
	{
		get { return mClipRange.z > 0f && mClipRange.w > 0f; }
	}

	// x, y: centre; z, w: size.
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	public Vector4 finalClipRegion
	{
		get
		{
			if (!hasClipping)
				return new Vector4(0f, 0f, Screen.width, Screen.height);
			return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
		}
	}

	public float height
	{
		get { return finalClipRegion.w; }
	}

	public bool IsVisible(Vector3 worldPos)
	{
		if (!hasClipping)
			return true;
		Vector3 local = transform.InverseTransformPoint(worldPos);
		Vector4 clip = finalClipRegion;
		return Mathf.Abs(local.x - clip.x) <= clip.z * 0.5f && Mathf.Abs(local.y - clip.y) <= clip.w * 0.5f;
	}

	public bool IsVisible(UIWidget w)
	{
		if (w == null)
			return false;
		if (!hasClipping)
			return true;
		Vector3[] corners = w.worldCorners;
		Vector4 clip = finalClipRegion;
		float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
		for (int i = 0; i < 4; ++i)
		{
			Vector3 p = transform.InverseTransformPoint(corners[i]);
			minX = Mathf.Min(minX, p.x);
			minY = Mathf.Min(minY, p.y);
			maxX = Mathf.Max(maxX, p.x);
			maxY = Mathf.Max(maxY, p.y);
		}
		return maxX >= clip.x - clip.z * 0.5f && minX <= clip.x + clip.z * 0.5f && maxY >= clip.y - clip.w * 0.5f && minY <= clip.y + clip.w * 0.5f;
	}
}
