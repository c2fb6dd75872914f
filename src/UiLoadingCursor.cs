/*
 * Keeps a single loading-cursor instance and offers static helpers. Show(true) opens the GUI
 * manager's transition panel with the "loading" key, and Show(false) hides it. IsActive reports
 * whether the registered instance is active in the hierarchy.
 */
using SelneRa;
using SelneRa.Gameplay;
using UnityEngine;

public class UiLoadingCursor : CGUI
{
	static UiLoadingCursor mInstance = null;
	
	/// <summary>
	/// The first instance registers itself and runs base Awake; any later copy destroys its whole
	/// game object.
	/// </summary>
	protected override void Awake()
	{
		if(mInstance == null)
		{
			mInstance = this;
			base.Awake();
		}
		else
		{
			Destroy(this.gameObject);
		}
	}
	
	public static void Show(bool inShow = true)
	{
        if (inShow)
            GuiManager.ShowTransitionPanel("loading");
        else
            GuiManager.HideTransitionPanel();
	}
	
	public static bool IsActive()
	{
		if(mInstance != null)
			return mInstance.gameObject.activeInHierarchy;
		
		return false;
	}
	
	private static void CreateInstance()
	{
		var prefab = ResourceManager.LoadFromResources("PfUiLoadingCursor") as GameObject;
		prefab = GameObject.Instantiate(prefab) as GameObject;
		prefab.name = "PfUiLoadingCursor";
	}
}
