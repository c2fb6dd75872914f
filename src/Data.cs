/*
 * Singleton holding one PersistentData object, loaded from StateStorage under the "GameData" key
 * on first enable or when Init is called, and written back by Save. The static Persistent property
 * reads through the registered instance.
 */
using UnityEngine;

public class Data : Singleton<Data>
{
	private bool isInitialized = false;
	private PersistentData _persistent;
	
	//--------------------------------------
	// PROPERTIES
	//--------------------------------------
	
	public static PersistentData Persistent{ get { return Instance._persistent; }}
	
	public void Save()
	{	
		if(_persistent != null){
			StateStorage.SaveData<PersistentData>("GameData", Data.Persistent, true);
		}
	}
	
	public void Clear()
	{
		Singleton<Data>.Instance._persistent = new PersistentData();
		StateStorage.ClearData("GameData");
		// Save runs after the fresh object is assigned, so the store ends up holding default
		// values rather than staying empty.
		Save();
	}
	
	public static string GetPersistantData()
	{
		return StateStorage.GetData("GameData");
	}
	
	public static bool LowEndDevice
	{
		get{ return false; }
	}
	
	//--------------------------------------
	// INITIALIZATION
	//--------------------------------------
	private void OnEnable() 
	{	
		if(isInitialized) return;
		
		isInitialized = true;	

		RegisterSingleton(this);

		_persistent = StateStorage.LoadData<PersistentData>("GameData");
	}
	
	internal void Init()
	{
		_persistent = StateStorage.LoadData<PersistentData>("GameData");
	}
}
