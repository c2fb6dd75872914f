/*
 * Watches the sibling NGUI UIWidget and calls _OnVisibilityChanged with the widget and its new
 * isVisible value whenever that value changes, and once at Start with the initial value.
 */
using UnityEngine;
using SelneRa;

[RequireComponent (typeof (UIWidget))]
public class CGUIVisibilityNotify : BaseBehaviour
{
	public OnVisibilityChanged _OnVisibilityChanged;
	
	private UIWidget mWidget;
	private bool mIsVisible = false;

	public UIWidget pWidget
	{
		get
		{
			if(mWidget == null)
			{
				mWidget = GetComponent<UIWidget>();
			}
			
			return mWidget;
		}
	}

	void Start()
	{
		if(pWidget == null)
		{
			CGDebug.LogError("Could not find component of type UIWidget under : " + this.name, CGDebug.Mask.None);
			this.enabled = false;
		}
		else
		{
			mIsVisible = pWidget.isVisible;
			
			if(_OnVisibilityChanged != null)
			{
				_OnVisibilityChanged(pWidget, mIsVisible);
			}
		}
	}

    void Update()
    {
		if(pWidget.isVisible != mIsVisible)
		{
			if(_OnVisibilityChanged != null)
			{
				mIsVisible = pWidget.isVisible;
				_OnVisibilityChanged(pWidget, mIsVisible);
			}
		}
    }
	
	void ResetVisibilityState()
	{
		mIsVisible = pWidget.isVisible;
	}
}
