/*
 * Loads more_games.xml, picks the settings entry whose platform matches the running one, and uses
 * its ShowIconOnMap flag to show or hide the map button. The file is loaded again whenever the
 * update system reports a change to it, and that listener is removed on destroy. Pressing the
 * button opens a MoreGamesPanel filled with the chosen settings.
 */
using UnityEngine;
using System.Collections;
using SelneRa;

public class MoreGamesManager : Singleton<MoreGamesManager> {
  public GameObject _MoreGamesButton;


  MoreGamesItem mMoreGamesItem;
  public MoreGamesItem pMoreGamesItem {
    get { return mMoreGamesItem; }
  }

  void Awake()  {
    if(_MoreGamesButton != null) {
      UIEventListener.Get(_MoreGamesButton).onClick += HandleMoreGames;
      // Hidden until the loaded settings say otherwise.
      _MoreGamesButton.SetActive(false);
    }
    RegisterSingleton(this);
    LoadXML("more_games.xml");
    UpdateManager.AddUpdateListener("more_games.xml", LoadXML);
  }

  void LoadXML(string fileName) {
    ResourceManager.Load(fileName, XMLLoadEvents, ResourceManager.ResourceType.Text, null, true, false);
  }

  void OnDestroy()  {
    UpdateManager.RemoveUpdateListener("more_games.xml", LoadXML);
  }

  void XMLLoadEvents(ResourceEvent inEvent, string inURL, object inObject, object inUserdata)
  {
    if(inEvent == ResourceEvent.COMPLETE) {
      try
      {
        string fileData = inObject as string;
        if(!string.IsNullOrEmpty(fileData)) {
          MoreGamesData data = Utilities.DeserializeFromXml<MoreGamesData>(fileData, inURL);
          PlatformUtilities.Platform platform = PlatformUtilities.GetCurrentPlatform();
          // The first matching platform wins; if none matches, the entry from an earlier load is
          // kept.
          foreach(MoreGamesItem item in data.info) {
            if(item.Platform == platform) {
              mMoreGamesItem = item;
              break;
            }
          }
          if(mMoreGamesItem != null && _MoreGamesButton) {
            _MoreGamesButton.SetActive(mMoreGamesItem.ShowIconOnMap);
          }
        }
      }
      catch(System.Exception exception)
      {
        CGDebug.LogError("MoreGames: Failed to deserialize xml : " + exception.Message, CGDebug.Mask.None, CGDebug.Priority.High);
      }
      
      // The text resource is unloaded after any completed load, whether or not parsing succeeded.
      ResourceManager.Unload(inURL, false);
    }
    else if(inEvent == ResourceEvent.ERROR) {	
      CGDebug.LogError("MoreGames : Failed to load the xml : " + inURL, CGDebug.Mask.None, CGDebug.Priority.High);
    }
  }

  /// <summary>
  /// On regaining focus, FetchIcon shows the button again after a one-second delay, or the button
  /// is hidden at once when the settings turn the icon off.
  /// </summary>
  void OnApplicationFocus(bool inFocus) {
    if(inFocus) {
      if(mMoreGamesItem != null ) {
        if(mMoreGamesItem.ShowIconOnMap) {
          StartCoroutine(FetchIcon());
        }
        else {
          if(_MoreGamesButton != null) {
            _MoreGamesButton.SetActive(false);
          }
        }
      }
    }
  }

  IEnumerator FetchIcon() {
    yield return new WaitForSeconds(1);
    if(mMoreGamesItem != null && _MoreGamesButton) {
      _MoreGamesButton.SetActive(mMoreGamesItem.ShowIconOnMap);
    }
  }

  void LoadIcon(string inPath)
  {
    if( ConnectivityMonitor.pIsInternetAvailable) {
      ResourceManager.LoadURL(inPath, OnIconLoadedEvent, ResourceManager.ResourceType.Texture, null, false);
    }
  }
  
  void OnIconLoadedEvent(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
  {
    if(inEvent == ResourceEvent.COMPLETE) {
      if(inObject != null && inObject is Texture) {
        // Uses the first UITexture under the button, then shows the button even if none was found.
        UITexture icon = _MoreGamesButton.GetComponentInChildren<UITexture>();
        if(icon != null) {
          icon.mainTexture = inObject as Texture;
        }

        if(_MoreGamesButton != null) {
          _MoreGamesButton.SetActive(true);
        }
      }
    }
  }
  public void ShowMoreGamesPanel() {
    if(!ConnectivityMonitor.pIsInternetAvailable) {
      GuiManager.ShowNoInternetPopUp();
      return;
    }
    // A panel is created only when no exclusive UI is open. The loading cursor shown here is
    // hidden again in the panel's Start.
    if(CGUI.pCurrentExclusiveUI == null) {
      UiLoadingCursor.Show(true);
      GameObject go = Instantiate(ResourceManager.LoadFromResources<GameObject>("Panel - MoreGames"));
      MoreGamesPanel panel = go.GetComponent<MoreGamesPanel>();
      panel.SetUpGame(mMoreGamesItem);

      // Parented to the overlay, then reset to its origin at unit scale so the prefab's own
      // transform does not offset it.
      go.transform.parent = GuiManager.Instance._OverlayPanels;
      go.transform.localScale = Vector3.one;
      go.transform.localPosition = Vector3.zero;
    }
    else {
      CGDebug.LogWarning("Trying to show a new popup when exclusive UI is on", CGDebug.Mask.None, CGDebug.Priority.Mid);
    }
  }

  void HandleMoreGames(GameObject inObj) {
    if(inObj == _MoreGamesButton) {
      ShowMoreGamesPanel();
    }
  }
}
