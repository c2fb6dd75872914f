/*
 * XML data classes: the MoreGames root holds a list of per-platform settings, each with its games
 * and display flags.
 */
using System;
using System.Xml.Serialization; 
using SelneRa;
using System.Collections.Generic;

public class MoreGames {
  public string Name;
  public string AssetURL;
  public string IconPath;
  public string BundleIdentifier;
  public string StoreLink;
  public string Description;
  public bool ShowGame;

}
[Serializable]
public class MoreGamesItem {
  public PlatformUtilities.Platform Platform;
  /// <summary>
  /// Games are read from repeated Games elements placed directly inside the item, with no wrapping
  /// list element.
  /// </summary>
  [XmlElement("Games")]
  public List<MoreGames> MoreGames;
  public int LaunchSessionsToShowMoreGames;
  public int ShowMoreGamesAfterSession;
  public bool ShowIconOnMap; 
  public bool ShowOnLaunch;
  public bool ShowFullScreen;
}

[Serializable]
[XmlRootAttribute(ElementName="MoreGames", Namespace="")]
public class MoreGamesData {
  public List<MoreGamesItem> info = null;
}
