using System;
using System.Collections;
using SelneRa;
using UnityEngine;

/// <summary>
/// Takes avatar pictures: the local player's once its outfit has loaded (when it has none yet, which
/// raises UserData.OnPlayerPicIsUpdated), and a challenger model's on request. With no rendering here
/// a picture is a plain texture named after its model.
/// </summary>
public class AvPhotoManager : Singleton<AvPhotoManager>
{
	public int _PictureSize = 128;

	private Mannequin mMannequin;

	private void Awake()
	{
		RegisterSingleton(this);
	}

	private void Start()
	{
		mMannequin = Mannequin.Instance;
		if (mMannequin != null)
		{
			mMannequin.OnLoadingPlayerOutfitFromDatabase += OnPlayerOutfitLoaded;
		}
	}

	private void OnDestroy()
	{
		if (mMannequin != null)
		{
			mMannequin.OnLoadingPlayerOutfitFromDatabase -= OnPlayerOutfitLoaded;
		}
	}

	private void OnPlayerOutfitLoaded()
	{
		if (UserData.pInstance.pAvatarPicture == null)
		{
			StartCoroutine(UserData.TakePlayerPic(false));
		}
	}

	public void TakeAvatarPic(PrototypeChallenger inChallenger, Action<Texture> inCallback)
	{
		StartCoroutine(DoTakeAvatarPic(inChallenger, inCallback));
	}

	private IEnumerator DoTakeAvatarPic(PrototypeChallenger inChallenger, Action<Texture> inCallback)
	{
		// The model is shot once it has been drawn in its outfit.
		yield return new WaitForEndOfFrame();
		Texture2D picture = new Texture2D(_PictureSize, _PictureSize);
		picture.name = inChallenger != null ? inChallenger.name : "Avatar";
		if (inCallback != null)
		{
			inCallback(picture);
		}
	}
}
