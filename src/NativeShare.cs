using System;
using System.IO;
using UnityEngine;

using SelneRa;

#if UNITY_IOS
#endif

// Allows user to share stuff with other people on social media.
// Supports screenshot if the game would like to share that.
public class NativeShare : MonoBehaviour
{
    #region CONSTANTS

    public enum App
    {
        Default,
        SMS,
        Email,        
        WhatsApp,
        Facebook,
        FBMessenger,
        LinkedIn,
        Twitter,
    }
    
    private const string APPID_SMS = "sms";
    private const string ANDRD_APPID_WHATSAPP = "com.whatsapp";
    private const string ANDRD_APPID_TWITTER = "com.twitter.android";
    private const string ANDRD_APPID_LINKEDIN = "com.linkedin.android";
    private const string ANDRD_APPID_FACEBOOK = "com.facebook.katana";
    private const string ANDRD_APPID_FBMESSENGER = "com.facebook.messenger";
    private const string ANDRD_APPID_EMAIL = "email";
    
    private const string IOS_APPID_WHATSAPP  = "whatsapp";
    private const string IOS_APPID_TWITTER   = "twitter";
    private const string IOS_APPID_LINKEDIN  = "linkedin";
    private const string IOS_APPID_FACEBOOK  = "fb";
    private const string IOS_APPID_FBMESSENGER  = "fb-messenger";
    private const string IOS_APPID_EMAIL     = "mailto";
    
    private const string Prefix_Log = "Native Share: ";

    #endregion

    #region INSPECTOR_VARIABLES

    [Header("File extn should be .bytes")]
    [Space(-10)]
    [Header("It should be under Resources(non-bundled) folder")]
    public string _ShareImageName = "ShareImage";

    #endregion

    #region PRIVATE_VARIABLES

    private static NativeShare mInstance = null;
    
    #endregion

    public static string ShareImagePath  { get { return Application.persistentDataPath + "/" + mInstance._ShareImageName + ".png"; } }

    private void Awake()
    {
        mInstance = this;

        if (!PlayerPrefs.HasKey("ShareImageSaved") || !File.Exists(ShareImagePath))
        {
            TextAsset bytes = Resources.Load(_ShareImageName) as TextAsset;
            if (bytes != null)
            {
                File.WriteAllBytes(ShareImagePath, bytes.bytes);
            }
            else
            {
                CGDebug.LogException("Could not load file " + _ShareImageName + ", either the file is missing or the file extn is not .bytes.", CGDebug.Priority.High);
            }

            PlayerPrefs.SetInt("ShareImageSaved", 1);
        }
    }

    public static void CGSendAppInvite(string subject, string message)
    {
        Share(message + " " + GameDataConfig.GetString("NativeAppStoreURL", "www.studio.example"), null, string.Empty);
    }

    public static void CGShareScreenshotWithText(string text)
    {
        string fileName = "screenshot.png";
        string shareImagePath = Application.persistentDataPath + "/" + fileName;

        ScreenCapture.CaptureScreenshot(fileName);

        Share(text, shareImagePath, string.Empty);
    }

    public static void CGShare(App app, string subject, string message, string url = null)
    {
        string appid = GetAppID(app);

        if (!MobileUtilities.IsAppInstalled(appid))
        {
            LogError("NativeShare: " + app.ToString() + " not installed, ignoring CGShare() call");
            return;
        }

        CGShareAndroid(appid, subject, message, url);
    }

    public static void Share(string shareText, string imagePath = null, string subject = "") 
    {
        if (Application.isEditor)
        {
            Debug.LogWarning("This feature runs on device only.");
            return;
        }

        try
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareText);
            intentObject.Call<AndroidJavaObject>("setType", "text/plain");

            if (!string.IsNullOrEmpty(imagePath))
            {
                AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
                AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + imagePath);
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);

                // setting type to image
                intentObject.Call<AndroidJavaObject>("setType", "image/png");
            }

            // get current activity
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, subject);
            currentActivity.Call("startActivity", jChooser);
        }
        catch (Exception e)
        {
            CGDebug.LogError(e.Message, CGDebug.Mask.None, CGDebug.Priority.High);
            CGDebug.LogException(e, CGDebug.Priority.High);
        }
    }    

    #region  HELPER_METHODS

    public static string GetAppID(App app)
    {
        string appid = string.Empty;

        switch (app)
        {
            case App.WhatsApp:
            appid = ANDRD_APPID_WHATSAPP;
                break;
            
            case App.FBMessenger:
            appid = ANDRD_APPID_FBMESSENGER;
            break;
            
            case App.Facebook:
            appid = ANDRD_APPID_FACEBOOK;
                break;
            
            case App.LinkedIn:
            appid = ANDRD_APPID_LINKEDIN;
                break;
            
            case App.Twitter:
            appid = ANDRD_APPID_TWITTER;
                break;
            
            case App.Email:
            appid = ANDRD_APPID_EMAIL;
                break;

            case App.SMS:
            appid = APPID_SMS;
                break;

            default:
                break;
        }

        return appid;
    }

    #endregion

    #region CGSHARE

    static void CGShareAndroid(string appid, string subject, string message, string url)
    {
        // Send the appid separately, to allow sending to Chooser as well.
        message += string.IsNullOrEmpty(url) ? string.Empty : " " + url;
        MobileUtilities.ShareOn(message, subject, appid, null);
    }

    static void SendEmail(string emailid, string subject, string message)
    {
        subject = Uri.EscapeDataString(subject);
        message = Uri.EscapeDataString(message);
        string email = "mailto:" + emailid + "?subject=" + subject + "&body=" + message;
        Application.OpenURL(email);
    }

    static void SendSMS(string mobile_number, string message)
    {
        message = Uri.EscapeDataString(message);
        string sms = "sms:"+ mobile_number + "?&body="+ message;
        Application.OpenURL(sms);
    }

    #endregion

    #region LOG

    private static void LogError(string message)
    {
        Debug.LogError(Prefix_Log + message);
    }

    private static void Log(string message, CGDebug.Mask mask = CGDebug.Mask.Social)
    {
        CGDebug.Log(Prefix_Log + message, mask, CGDebug.Priority.Low);
    }

    #endregion
}
