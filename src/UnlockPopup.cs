/*
 * Yes/no popup for a vault item. Open shows it and remembers the item; yes raises OnUnlock with
 * that item and closes, and no just closes.
 */
using UnityEngine;
using System;

public class UnlockPopup : MonoBehaviour
{
	public UIButton yesButton;
	public UIButton noButton;
	
	VaultData focused;
	
	public event Action<VaultData> OnUnlock;
	
	void Awake()
	{
		UIEventListener.Get(yesButton.gameObject).onClick += delegate(GameObject g)
		{
			OnUnlock(focused);
			gameObject.SetActive(false);
		};
		
		UIEventListener.Get(noButton.gameObject).onClick += delegate(GameObject g)
		{
			gameObject.SetActive(false);
		};
	}
	
	public void Open(VaultData vaultData)
	{
		gameObject.SetActive(true);
		focused = vaultData;
	}
}
