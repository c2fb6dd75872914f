/*
 * Picks character materials from player types set in the inspector. Each type has an ID and skin
 * sets keyed by SkinType, and each set holds a skin and an eye material. The GetPlayerSkin
 * overloads fill in a random player or skin type and lead to the (Id, type, hiRes) version. That
 * version returns new Material copies ordered [skin, eye], so callers can change them without
 * altering the shared assets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerType
{
	[Serializable]
	public class SkinMaterialSet
	{
		public SkinType _SkinType;
		public Material _SkinMaterial;
		public Material _EyeMaterial;
	}

	public string _ID;
	
	public List<SkinMaterialSet> _SkinMaterialsSet;
}

public class SkinLoader : MonoBehaviour
{
	public List<PlayerType> _PlayerTypes;

	public Material[] GetPlayerSkinReversed()
	{
		Material[] lMaterials = GetPlayerSkin();
		// Same materials in the order [eye, skin].
		return new Material[2] {lMaterials[1],lMaterials[0]};
	}
	
	public Material[] GetPlayerSkin()
	{
		return GetPlayerSkin(false);
	}
	
	public Material[] GetPlayerSkin(bool hiRes)
	{
		// pick up a random player and a random skin type
		return GetPlayerSkin(_PlayerTypes[UnityEngine.Random.Range(0, _PlayerTypes.Count)]._ID, (SkinType)UnityEngine.Random.Range(0, 4), hiRes);
	}

	public Material[] GetPlayerSkin(string Id)
	{
		return GetPlayerSkin(Id, (SkinType)UnityEngine.Random.Range(0, 3), false);
	}

	public Material[] GetPlayerSkin(string Id, SkinType type, bool hiRes = false)
	{
		Material[] lResult = new Material[2];
		
		// Id must match a configured player type that has a set for the requested type.
		PlayerType lPlayerType = _PlayerTypes.Find (p => p._ID == Id);
		
		PlayerType.SkinMaterialSet lSet = GetSkinMatSet(lPlayerType, type);
		
		lResult[0] = new Material(lSet._SkinMaterial);
		lResult[1] = new Material(lSet._EyeMaterial);

		return lResult;
	}
	
	public Material[] GetPlayerSkinMats(string Id)
	{
		Material[] lResult = new Material[2];	
		PlayerType lPlayerType = _PlayerTypes.Find (p => p._ID == Id);
		// Always takes the type's first skin set, whatever its SkinType.
		PlayerType.SkinMaterialSet lSet = lPlayerType._SkinMaterialsSet[0];
		lResult[0] = new Material(lSet._SkinMaterial);
		lResult[1] = new Material(lSet._EyeMaterial);
		return lResult;
	}
	
	private PlayerType.SkinMaterialSet GetSkinMatSet(PlayerType inPlayerType, SkinType type)
	{
		return inPlayerType._SkinMaterialsSet.Find(s => s._SkinType == type);
	}
}
