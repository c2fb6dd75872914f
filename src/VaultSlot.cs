/*
 * Shows one vault entry. SetData stores the item, subscribes to its change event and refreshes the
 * title, description, video path, id and lock state. Clicks raise OnPress with the item, and
 * ToggleLock greys the thumbnail and swaps the play and lock icons.
 */
using UnityEngine;
using System;

public class VaultSlot : MonoBehaviour
{
	public UILabel title;
	public UILabel description;
	
	public UISprite videoFrame;
	public UISprite playVideoIcon;
	public UISprite videoLockedIcon;
	
	public int id;
	public string videoPath = string.Empty;
	
	VaultData _vaultData;
	bool _locked;
	public bool locked{
		get{ return _locked; }
		private set{ ToggleLock(value); }
	}
	
	public event Action<VaultData> OnPress;
	
	public void SetData(VaultData data)
	{
		_vaultData = data;
		// Each SetData call adds another subscription, so giving the same item twice refreshes
		// twice per change.
		_vaultData.OnDataChanged += UpdateUI;
		
		UpdateUI();
	}
	
	/// <summary>
	/// The thumbnail sprite comes from the zero-based id plus one, padded to two digits: id 0 gives
	/// Vault_Thumb_01 and id 11 gives Vault_Thumb_12.
	/// </summary>
	void UpdateUI()
	{
		title.text = _vaultData.title;
		description.text = _vaultData.description;
		videoPath = _vaultData.videoPath;
		id = _vaultData.id;
		locked = _vaultData.locked;
		
		//sprite name
		videoFrame.spriteName = "Vault_Thumb_" + (id+1).ToString("00");
	}
	
	void Awake()
	{
		UIEventListener.Get(gameObject).onClick += delegate(GameObject obj)
		{
			OnPress(_vaultData);
		};
	}
	
	public void ToggleLock(bool lockValue)
	{
		_locked = lockValue;
		videoFrame.color = !_locked ? Color.white : Color.gray;
		playVideoIcon.gameObject.SetActive(!_locked);
		videoLockedIcon.gameObject.SetActive(_locked);
	}
}
