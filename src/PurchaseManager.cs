/*
 * Opens the currency purchase panel on a given sub-tab, loading the panel prefab on first use and
 * reusing it afterwards. The callback given to ShowPurchaseUI is attached to the panel's OnClosed
 * when it is shown, and OnPurchaseUiShown fires each time the panel appears.
 */
using SelneRa;
using UnityEngine;
using System;

public class PurchaseManager : Singleton<PurchaseManager> 
{
	public GameObject _Anchor;
	public System.Action OnPurchaseUiShown;
	public System.Action OnPurchaseUiClosed;

	System.Action mCallBack;

	public UiPurchase _PurchasePanel;

	void Awake()
	{
        RegisterSingleton(this);
	}
	
    public void ShowPurchaseUI(CurrencyType inType, System.Action inCallback = null) 
    {
        gameObject.SetActive(true);
		mCallBack = inCallback;
		// The sub-tab is stored statically before any load, so it is already set whether the panel
		// is new or reused.
		UiPurchase._SubTab = inType;
		if (_PurchasePanel == null)
		{
            UiLoadingCursor.Show(true);
            ResourceManager.Load("purchasepanel.unity3d/Panel - Purchase", OnCashPanelLoaded, ResourceManager.ResourceType.Object);
        }
        else
        {
            InitUIPurchase();
        }
	}

	void InitUIPurchase()
	{
		if (mCallBack != null)
		{
			_PurchasePanel.OnClosed += mCallBack;
		}
		_PurchasePanel.Show();
		OnPurchaseUiVisible();
	}

    private void OnCashPanelLoaded( ResourceEvent inEvent, string inUrl, object inObject, object inData )
    {
        if( inEvent.Equals( ResourceEvent.COMPLETE ) )
        {
            GameObject purchasePanelObj = Instantiate(inObject as GameObject) as GameObject;

            // Setting the parent keeps the world transform, so local position and scale are reset
            // afterwards.
            purchasePanelObj.transform.parent = Singleton<GuiManager>.Instance._StatePanels;
            purchasePanelObj.transform.localPosition = Vector3.zero;
            purchasePanelObj.transform.localScale = Vector3.one;

            _PurchasePanel = purchasePanelObj.GetComponent<UiPurchase>();

            InitUIPurchase();

            UiLoadingCursor.Show(false);
        }
        else if(inEvent.Equals(ResourceEvent.ERROR))
        {
            // On a load error the cursor is cleared and no panel is shown, so the stored callback
            // is never attached.
            UiLoadingCursor.Show(false);
        }
    }

	void OnPurchaseUiVisible()
	{
		if(OnPurchaseUiShown != null)
		{
			OnPurchaseUiShown();
		}
	}
}
