/*
 * Builds requests to the messaging service. GetMessages sends the country, a login-based user
 * type, the paying status and a fixed live environment as JSON, together with the device UUID.
 * DeleteMessages sends only the UUID, and both hand the reply to the caller's handler with the
 * given user data.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa.Facebook;

namespace SelneRa
{
  public static class WSMessaging
  {
    public enum UserType { All = 0, Facebook = 1, Guest = 2};
    public enum PayingStatus { All = 0, Paying = 1, NonPaying = 2};
    public enum Platforms { All, Android, iOS};
    /// <summary>
    /// Numbered from 1, so Redirect is 2 and End is 3.
    /// </summary>
    public enum MessageType { Simple = 1, Redirect, End};

    
    public class SegmentData {
      public string imageURL;
      public string userData;
      public MessageType messageType = MessageType.Simple;
      public string buttonText = "View";
      public string id;
      public string environment;
      public Locale[] _Messages ;

      public SegmentData()    {    }

      /// <summary>
      /// Returns the ID of the first locale whose language equals the current one, or an empty
      /// string when none matches or no messages are set.
      /// </summary>
      public string GetMessage()
      {
        if(_Messages != null) {
          for(int i=0; i<_Messages.Length; i++) {
            if (Localization.language.Equals(_Messages[i].Language)) {
              return _Messages[i].ID;
            }
          }
        }
        return string.Empty;
      }
    }

    public static void GetMessages(WebServiceEventHandler handler, object inUserData = null)  {
      WebRequest webRequest = new WebRequest(ProductConfig.pInstance.GetMessages, handler, inUserData);
      Dictionary<string,string> payload  = new Dictionary<string, string>();
      payload.Add("country", UserData.pInstance.Country );
      // Enum ToString sends the name, such as Facebook or NonPaying, not the number.
      payload.Add("userType", (FacebookManager.pIsLoggedIn ? UserType.Facebook : UserType.Guest).ToString() );
      payload.Add("payingStatus", (UserData.IsPayingUser() ? PayingStatus.Paying : PayingStatus.NonPaying).ToString() );
      payload.Add("environment", "live" );
      webRequest.AddUUID(Utilities.GetUUID());
      webRequest.AddData(payload.ToJson());
      webRequest.Execute();
    }
    
    public static void DeleteMessages(WebServiceEventHandler handler, object inUserData = null)  {
      WebRequest webRequest = new WebRequest(ProductConfig.pInstance.DeleteMessages, handler, inUserData);
      webRequest.AddUUID(Utilities.GetUUID());
      webRequest.Execute();
    }
  }
}
