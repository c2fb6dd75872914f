/*
 * Carousel panel listing other games. SetUpGame clones the template item once for each game marked
 * ShowGame into the grid, refreshes each row's launch or install text and shows the panel. The
 * arrows move a selected index and center the grid on that row. As a popup, closing hides it, and
 * after the hide tween it leaves the exclusive UI and is destroyed; OnMoreGamesPanelClosed is
 * raised for popups and non-popups alike.
 */
using UnityEngine;
using System;
using SelneRa;
using System.Collections.Generic;
using System.Linq;

public class MoreGamesPanel : GuiPanel {
  public UILabel _TitleLabel;
  public MoreGameItem _TemplateItem;
  public UIGrid _Grid;
  public GameObject _RightArrow;	
  public GameObject _LeftArrow;	
  public bool _IsPopUp;	
  public UICenterOnChild mCenterOnChild;	
  int mGameItemSelected = 0;	
  List<MoreGameItem> mGameItems = new List<MoreGameItem>();	
  public static event Action OnMoreGamesPanelClosed;
  static public  bool _IsMoreGamesShowing = false;
  
  protected override void Awake()
  {
    base.Awake();
    _IsMoreGamesShowing = true;
  }

  void Start() {
    if(_BackButton != null) {
      UIEventListener.Get(_BackButton.gameObject).onClickBegin += (go) =>
      {
        OnClose();
      };
    }
    UiLoadingCursor.Show(false);
    OnTweenOutComplete += OnHideUI;
    // A press on any item closes a popup panel; this handler is removed in OnHideUI, for popups
    // only.
    MoreGameItem.OnButtonClicked += OnClose;
  }


  protected override void OnShown() {
    base.OnShown();
    if(_LeftArrow != null) {
      _LeftArrow.SetActive(false);
    }
  }

  void CheckGameItems() {
    if (mGameItems != null && mGameItems.Count > 0) {
      mGameItems.ForEach(p => p.CheckIfAppInstalled());
    }
  }
  
  /// <summary>
  /// Returning from the store or another app re-checks install state, so a row's text can switch to
  /// launch.
  /// </summary>
  void OnApplicationFocus (bool inFocus) {
  	if (inFocus) {
      CheckGameItems();
  	}
  }	

  public void SetUpGame (MoreGamesItem inGameData) {
    if (inGameData != null) {
      if (_TitleLabel != null) {
        _TitleLabel.text = Localization.Get ("moregame_title");
      }
      // Rows are built only while the list is empty, so a second call reuses them and only
      // refreshes their text.
      if (mGameItems.Count == 0 && _TemplateItem != null && inGameData.MoreGames != null && inGameData.MoreGames.Count > 0) {
        foreach(MoreGames mGameItem in inGameData.MoreGames) {
          if(mGameItem.ShowGame == true) {
            GameObject go = Instantiate(_TemplateItem.gameObject) as GameObject;	
            if (go != null) {	
              go.SetActive(true);	
              if(_Grid != null) {
                _Grid.AddChild(go.transform);
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
              }
              MoreGameItem newItem = go.GetComponent<MoreGameItem>();	
              if (newItem != null) {	
                newItem.SetGameData(mGameItem);
                mGameItems.Add(newItem);
              }
            }
          }
        }
      }
      CheckGameItems();
      Show(true);
    }
  }

  void OnHideUI() {
    // Unhooked first so this handler runs once per hide.
    OnTweenOutComplete -= OnHideUI;
    
    if(_IsPopUp) {
      MoreGameItem.OnButtonClicked -= OnClose;
      CGUI.RemoveExclusive(this);
      Destroy(gameObject);
    }
    if(OnMoreGamesPanelClosed != null) {
      OnMoreGamesPanelClosed ();
    }
  }

  void OnClose() {
    if(_IsPopUp) {
      Hide(true);		
    }
  }	
  public void OnClickRightArrow() {	
    // Stops at the last row.
    if (mGameItemSelected >= mGameItems.Count - 1) {
      return;
    }
    mGameItemSelected++;	
    UpdateCenterItem();	
  }	
  public void OnClickLeftArrow() {	
    mGameItemSelected--;	
    UpdateCenterItem();		
  }	
  /// <summary>
  /// The right arrow does not step past the last item; hiding the arrows at the ends keeps the index in 0..Count-1. With 3
  /// items, index 2 hides the right arrow.
  /// </summary>
  void UpdateCenterItem() {	
    // Prints index and count with no separator: index 2 of 3 logs 23.
    Debug.Log(mGameItemSelected + "" + mGameItems.Count);	
    if(_LeftArrow != null) {	
      _LeftArrow.SetActive(mGameItemSelected == 0 ? false: true);	
    }	
    if (_RightArrow != null)      {	
      _RightArrow.SetActive(mGameItemSelected == mGameItems.Count - 1 ? false : true);	
    }	
    mCenterOnChild.CenterOn(mGameItems[mGameItemSelected].transform);	
  }	
}
