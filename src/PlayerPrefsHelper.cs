/*
 * Exposes a delete-all flag and a key list in the Inspector. Awake logs a high-priority exception
 * message whenever the component wakes.
 */
using UnityEngine;
using SelneRa;

public class PlayerPrefsHelper : MonoBehaviour 
{
	public bool _DeleteAll;
	public string[] _Keys;
	
	void Awake() 
	{
		CGDebug.LogException("The script PlayerPrefsHelper is supposed to be used in IDE only.", CGDebug.Priority.High);
	}
}
