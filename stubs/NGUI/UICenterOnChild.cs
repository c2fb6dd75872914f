// Stand-in for NGUI: UICenterOnChild springs the parent scroll view so that a child sits at the panel's centre.
using UnityEngine;

/// <summary>
/// Registers itself with the nearest UIScrollView above it and picks the active child closest to
/// the panel's clip centre. It springs the view by their offset, measured in the panel parent's
/// space, with the unused axis and momentum zeroed, then calls onCenter.
/// </summary>
public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;
	public OnCenterCallback onCenter;

	protected UIScrollView mScrollView;
	protected GameObject mCenteredObject;

	public GameObject centeredObject
	{
		get { return mCenteredObject; }
	}

	protected virtual void Start()
	{
		Recenter();
	}

	protected virtual void OnEnable()
	{
		if (FindScrollView())
			mScrollView.centerOnChild = this;
	}

	bool FindScrollView()
	{
		if (mScrollView == null)
		{
			mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
			if (mScrollView != null && mScrollView.centerOnChild == null)
				mScrollView.centerOnChild = this;
		}
		return mScrollView != null && mScrollView.panel != null;
	}

	Vector3 PanelCenter()
	{
		UIPanel p = mScrollView.panel;
		Vector4 clip = p.finalClipRegion;
		return p.transform.TransformPoint(new Vector3(clip.x, clip.y, 0f));
	}

	// Centres on the active child nearest to the panel's centre.
	public void Recenter()
	{
		if (!FindScrollView())
			return;
		Vector3 center = PanelCenter();
		Transform closest = null;
		float best = float.MaxValue;
		Transform t = transform;
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (!child.gameObject.activeInHierarchy)
				continue;
			float d = (child.position - center).sqrMagnitude;
			if (d < best)
			{
				best = d;
				closest = child;
			}
		}
		CenterOn(closest);
	}

	public void CenterOn(Transform target)
	{
		if (target == null || !FindScrollView())
			return;
		mCenteredObject = target.gameObject;
		Transform panelTrans = mScrollView.panel.transform;
		Transform space = panelTrans.parent;
		Vector3 cp = space != null ? space.InverseTransformPoint(target.position) : target.position;
		Vector3 cc = space != null ? space.InverseTransformPoint(PanelCenter()) : PanelCenter();
		Vector3 offset = cp - cc;
		if (mScrollView.movement == UIScrollView.Movement.Horizontal)
			offset.y = 0f;
		else if (mScrollView.movement == UIScrollView.Movement.Vertical)
			offset.x = 0f;
		offset.z = 0f;
		mScrollView.currentMomentum = Vector3.zero;
		SpringPanel.Begin(mScrollView.gameObject, panelTrans.localPosition - offset, springStrength).onFinished = onFinished;
		if (onCenter != null)
			onCenter(mCenteredObject);
	}
}
