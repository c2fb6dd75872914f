/*
 * Lets the player choose between their avatar picture and their Facebook profile picture. When
 * shown, the avatar texture is set at once. The Facebook image is requested by URL only when
 * logged in, and OnImageLoaded applies it. Clicking either picture opens a yes/no confirmation
 * popup. Confirming invokes OnPlayerPictureChanged with true for the avatar or false for Facebook,
 * then hides the panel; cancelling leaves the panel open.
 */
using UnityEngine;
using SelneRa;
using SelneRa.Facebook;

public class UiChoosePicture : GuiPanel
{		
	public System.Action<bool> OnPlayerPictureChanged;
		
	public UITexture _FacebookPic;
	public UITexture _AvatarPic;

	public SelneRa.UI.UIProfilePictureBase.Facebook.PictureType _FBPicType = SelneRa.UI.UIProfilePictureBase.Facebook.PictureType.large;
	
	private void Start()
	{
		UIEventListener.Get(_FacebookPic.gameObject).onClickBegin += HandleOnFacebookPicClicked;
		UIEventListener.Get(_AvatarPic.gameObject).onClickBegin += HandleOnAvatarPicClicked;
		UIEventListener.Get(_BackButton.gameObject).onClickBegin += delegate(GameObject go) {
			Hide(true);
		};
	}
	
	protected override void OnShown()
	{
		base.OnShown ();
		
		_AvatarPic.mainTexture = UserData.pInstance.GetAvatarPicture();
		
		if(FacebookManager.pIsLoggedIn)
		{	
			ResourceManager.LoadURL(SelneRa.UI.UIProfilePictureBase.Facebook.GetQuery(UserData.pInstance.FBID, _FBPicType), OnImageLoaded, ResourceManager.ResourceType.Texture, null, false);
		}
	}
	
	private void OnImageLoaded(SelneRa.ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
	{
		// The load finishes asynchronously, so the panel may already be destroyed. Unity's
		// overloaded equality makes a destroyed object compare equal to null, and this returns
		// before its textures are touched.
		if(this == null)
		{
			return;
		}
		
		if(inEvent == ResourceEvent.COMPLETE)
		{
			_FacebookPic.mainTexture = inObject as Texture2D;
		}
		else if(inEvent == ResourceEvent.ERROR)
		{
			CGDebug.LogError(string.Format("UiChoosePicture: Profile Picture, {0} not loaded", inURL), CGDebug.Mask.None);
		}
	}
	
	private void HandleOnFacebookPicClicked (UnityEngine.GameObject go)
	{			
		ShowConfirmationPopup(false);
	}
	
	private void HandleOnAvatarPicClicked (UnityEngine.GameObject go)
	{	
		ShowConfirmationPopup(true);
	}
	
	private void ShowConfirmationPopup(bool useAvatarPic)
	{
		PopupData popupData = new PopupData();
		
		if(useAvatarPic)
		{
			popupData.message = Localization.Get("choose_pic_avatar");
		}
		else
		{
			popupData.message = Localization.Get("choose_pic_fb");
		}
		
		popupData.showOk = true;
		popupData.showCancel = true;
		popupData.okayText = Localization.Get("yes").ToUpper();
		popupData.cancelText = Localization.Get("no").ToUpper();
		popupData.title = Localization.Get("confirm").ToUpper();
		
		// The closure captures useAvatarPic, so each popup reports the choice that opened it.
		popupData.onOkayClicked += delegate
		{
			if(OnPlayerPictureChanged != null)
			{
				OnPlayerPictureChanged(useAvatarPic);
			}
			
			Hide(true);
		};
		
		Singleton<GuiManager>.Instance.Popup.ShowPanel(popupData);
	}
}
