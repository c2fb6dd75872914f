/*
 * Drives one entry of the more-games list. SetGameData fills the name, description and background
 * from a MoreGames record, and CheckIfAppInstalled sets the button to launch or install. A press
 * launches the installed app or opens its store link, then raises the static OnButtonClicked
 * event.
 */
using UnityEngine;
using System;
using SelneRa;

public class MoreGameItem : MonoBehaviour {
  public CGWidget _Name;
  public CGWidget _Description;
  public CGWidget _GetButton;
  public CGWidget _Bkg;
  
  public GameObject _LoadingCursor;
  
  MoreGames mInGame;
  /// <summary>
  /// Shared by every item; MoreGamesPanel subscribes its OnClose to it.
  /// </summary>
  public static event Action OnButtonClicked ;

  void Awake()  {
    if(_GetButton != null) {
      UIEventListener.Get(_GetButton.gameObject).onClickBegin += (go) =>
      {
        HandleGetButton();
      };
    }
  }
  public void SetGameData(MoreGames inGame) {
    mInGame = inGame;

    if(_Name!= null) {
      _Name.SetText(inGame.Name);
    }
    if(_Description != null) {
      _Description.SetText(inGame.Description);
    }
    if(_Bkg != null) {
      _Bkg.SetTexture(inGame.AssetURL);
    }
    
  }

  public void CheckIfAppInstalled() {
    if( mInGame != null) {
      if( MobileUtilities.IsAppInstalled(mInGame.BundleIdentifier)) {
        _GetButton.SetText(Localization.Get("launch"));
      }
      else {
        _GetButton.SetText(Localization.Get("install"));
      }
    }
  }

  void HandleGetButton() {
  
    if( mInGame != null) {
      if(MobileUtilities.IsAppInstalled(mInGame.BundleIdentifier)) {
        MobileUtilities.LaunchApp(mInGame.BundleIdentifier);
      }
      else {
        if(ConnectivityMonitor.pIsInternetAvailable) {
          Application.OpenURL(mInGame.StoreLink);
        }
        else {
          // Offline, the popup is shown instead of the store link and the event is skipped, so the
          // panel stays open.
          GuiManager.ShowNoInternetPopUp();
          return;
        }
      }
    }
    if(OnButtonClicked != null) {
      OnButtonClicked();
    }
  }

}
