using System;
using UnityEngine;

/// <summary>
/// One video of the vault: its text, its video and whether it is still locked. Unlocking (or
/// locking) raises OnDataChanged so the slots showing it refresh.
/// </summary>
[Serializable]
public class VaultData
{
	public int id;
	public string title;
	public string description;
	public string videoPath;

	[SerializeField]
	private bool _locked = true;

	public event Action OnDataChanged;

	public bool locked
	{
		get { return _locked; }
		set
		{
			if (_locked == value)
			{
				return;
			}
			_locked = value;
			if (OnDataChanged != null)
			{
				OnDataChanged();
			}
		}
	}
}
