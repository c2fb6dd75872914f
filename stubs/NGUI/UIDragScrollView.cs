// Stand-in for NGUI: UIDragScrollView passes the presses and drags its object gets on to a scroll view.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	protected virtual void Start()
	{
		if (scrollView == null || scrollView.panel == null)
		{
			UIScrollView found = NGUITools.FindInParents<UIScrollView>(gameObject);
			if (found != null)
				scrollView = found;
		}
	}

	void OnPress(bool pressed)
	{
		if (scrollView != null && enabled)
			scrollView.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (scrollView != null && enabled)
			scrollView.Drag();
	}
}
