/*
 * Decides whether a newer app version than the installed one is configured for the current
 * platform and, if so, shows an update popup before letting startup continue. Init copies the
 * platform list from ProductConfig, queues the ready callback, and either loads the popup bundle
 * or invokes the callback at once. Skipping in the popup stores the skipped version and time in
 * PlayerPrefs, which IsNewVersionAvailable reads to hold back the prompt for NotificationFrequency
 * days. Each finishing path invokes the queued callbacks once and clears them.
 */
using System;
using System.Collections.Generic;
using SelneRa;
using UnityEngine;

namespace SelneRa
{
/// <summary>
/// One platform's update entry from the product config; Titles and Changes carry per-language text,
/// picked by the current Localization language with ENGLISH as the fallback.
/// </summary>
public class VersionUpdateInfo
{
    [System.Xml.Serialization.XmlElementAttribute("Name")]
    public PlatformUtilities.Platform PlatformName;
    [System.Xml.Serialization.XmlElementAttribute("Version")]
    public string Version;
    public UpdateType Type;
    public ChangeLog[] Changes;

    [System.Xml.Serialization.XmlElementAttribute ( ElementName = "Titles" )]
    public Locale[] Titles;

    [System.Xml.Serialization.XmlIgnoreAttribute ]
    public bool ForceUpdate = false;

    [System.Xml.Serialization.XmlElementAttribute ( "AppUpdateURL" ) ]
    public string UpdateURL;

    public enum UpdateType
    {
        None,
        Optional,
        Force
    }

    public class ChangeLog
    {
        public string Language;
        public string[] Text;
    }

    /// <summary>
    /// An exact language match returns immediately; otherwise the last ENGLISH entry seen is
    /// returned, or null when neither exists. Example: entries [ENGLISH, FRENCH] with language
    /// FRENCH return the FRENCH lines.
    /// </summary>
    public string[] GetChangeLog()
    {
        string [] lDefaultLogs = null;
        if ( Changes != null )
        {
            for ( int lIter = 0; lIter < Changes.Length; lIter++ )
            {
                if( Localization.language.Equals ( Changes[lIter].Language ) )
                    return Changes[lIter].Text;
                else if( "ENGLISH".Equals (Changes[lIter].Language ) )
                    lDefaultLogs = Changes[lIter].Text;
            }
        }

        return lDefaultLogs;
    }


    /// <summary>
    /// Same selection rule as GetChangeLog, applied to Titles and returning the chosen entry's ID.
    /// </summary>
    public string GetTitle()
    { 
        string lDefaultLog = null;
        if ( Titles != null )
        {
            for ( int lIter = 0; lIter < Titles.Length; lIter++ )
            {
                if( Localization.language.Equals ( Titles[lIter].Language ) )
                    return Titles[lIter].ID;
                else if( "ENGLISH".Equals ( Titles[lIter].Language ) )
                    lDefaultLog = Titles[lIter].ID;
            }
        }

        return lDefaultLog;
    }
}
public class ProductVersionController
{
    private static List<VersionUpdateInfo> Platforms = new List<VersionUpdateInfo>();
    /// <summary>
    /// Multicast: repeated Init calls before completion add more callbacks, and each completion
    /// path invokes all of them once, then sets the field to null.
    /// </summary>
    private static Action mOnReady;

    public const string NotificationKey = "VersionNotificationCount";
    /// <summary>
    /// Set by IsNewVersionAvailable and read when the popup's skip action records which version was
    /// skipped.
    /// </summary>
    private static VersionUpdateInfo UpdatedVersionInfo = null;

    public static void Init( Action onReady = null , bool showUiOnReady = true )
    {
        // With no version data there is nothing to check, so the caller proceeds immediately and
        // the static state is left untouched.
        if ( ProductConfig.pInstance.PlatformVersions == null )
        {
            if ( onReady != null )
                onReady();
            return;
        }

        Platforms = new List<VersionUpdateInfo>( ProductConfig.pInstance.PlatformVersions );

        if ( onReady != null )
            mOnReady += onReady;

        if ( showUiOnReady )
        {
            if ( IsNewVersionAvailable ( ref UpdatedVersionInfo ) )
            {
                // The found entry travels as user data to OnLoadingBundle; mOnReady now waits
                // until the popup is skipped or the bundle fails to load.
                ResourceManager.Load("productupdatepopup.unity3d/NewVersionPopup", OnLoadingBundle, ResourceManager.ResourceType.Object, UpdatedVersionInfo , true, false );
            }
            else if ( mOnReady != null )
            {
                mOnReady();
                mOnReady = null;
            }
        }
        else if ( mOnReady != null )
        {
            mOnReady();
            mOnReady = null;
        }
    }

    /// <summary>
    /// On COMPLETE the popup is created under the overlay panels and wired so that skipping saves
    /// "version,UTC time" under NotificationKey and releases startup. On ERROR startup continues
    /// without the popup.
    /// </summary>
    private static void OnLoadingBundle( ResourceEvent inEvent, string inURL, object inObject, object inUserdata )
    {
        switch (inEvent)
        {
            case ResourceEvent.COMPLETE:
                UiProductVersionController lVersionManager = Utilities.Instantiate<UiProductVersionController> ( inObject , "NewVersionPopup", GuiManager.Instance._OverlayPanels );
                lVersionManager.OnSkipUpdate += () =>
                {
                    UnityEngine.PlayerPrefs.SetString ( NotificationKey , UpdatedVersionInfo.Version + "," + DateTime.UtcNow.ToString() );
                    UnityEngine.PlayerPrefs.Save ();
                    if ( mOnReady != null )
                    {
                        mOnReady();
                        mOnReady = null;
                    }
                };

                lVersionManager.UpdateVersionStatus ( inUserdata as VersionUpdateInfo);
                break;
            case ResourceEvent.ERROR:
                CGDebug.Log( "Failed to load the bundle" + inURL , CGDebug.Mask.None, CGDebug.Priority.Low);
                if ( mOnReady != null )
                {
                    mOnReady();
                    mOnReady = null;
                }
                break;
        }
    }

    /// <summary>
    /// The order of checks matters. The platform entry and product info must exist, and the
    /// configured version must be strictly newer than the installed one. A recent skip of that same
    /// version suppresses the prompt, and an entry of type None never prompts. When CheckSkipDate
    /// is true, the skip record is not consulted. updatedVersionInfo is written only when returning
    /// true.
    /// </summary>
    public static bool IsNewVersionAvailable( ref VersionUpdateInfo updatedVersionInfo , bool CheckSkipDate = false )
    {
        if( Platforms == null || Platforms.Count == 0 )
        {
            CGDebug.Log ( "Not ready to verify version update yet" , CGDebug.Mask.None, CGDebug.Priority.Low );
            return false;
        }

        CGDebug.Log ( "Checking whether new version is available or not" , CGDebug.Mask.None, CGDebug.Priority.Low );

        PlatformUtilities.Platform currentPlatform = PlatformUtilities.GetCurrentPlatform();
        VersionUpdateInfo info = null;

        info = Platforms.Find( ( VersionUpdateInfo info1 ) =>
        {
            return info1.PlatformName == currentPlatform;
        } );

        ProductSettings.ProductInfo lCurrentProductInfo = ProductSettings.GetCurrentProductInfo();

        if ( info == null || lCurrentProductInfo == null )
        {
            CGDebug.LogError(" Failed to compare the product version \t Is product info NULL?" + ( lCurrentProductInfo == null ) + "\t Is version info NULL?" + ( info == null ), CGDebug.Mask.None, CGDebug.Priority.High );
            return false;
        }

        CGDebug.Log ( "Current version is : "+ lCurrentProductInfo.Version  +"\tVersion number in Productconfig xml :" + info.Version, CGDebug.Mask.None, CGDebug.Priority.Low );

        if ( CompareVersions ( info.Version, Convert.ToString ( lCurrentProductInfo.Version ) ) <= 0 )
        {
            CGDebug.Log ( "There wasn't any new update" , CGDebug.Mask.None, CGDebug.Priority.Low );
            return false;
        }

        string lSkippedVersion = UnityEngine.PlayerPrefs.GetString (NotificationKey, string.Empty);
        if (!CheckSkipDate && !string.IsNullOrEmpty (lSkippedVersion))
        {
            string[] data = lSkippedVersion.Split (',');
            string skippedUpdateVersion = data [0];
            DateTime tslaskipped;
            bool lParsed = DateTime.TryParse (data [1], out tslaskipped);
            if (lParsed && skippedUpdateVersion == info.Version) 
            {
                // Counts whole calendar days since the skip, in UTC. Example: a skip 2 days ago
                // with NotificationFrequency 3 gives 2 < 3, so there is no prompt; from day 3 the
                // prompt returns. A recorded skip of a different version has no effect.
                if (DateTime.UtcNow.Date.Subtract (tslaskipped.Date).Days < ProductConfig.pInstance.NotificationFrequency)
                    return false;
            }
        }

        if ( info.Type == VersionUpdateInfo.UpdateType.None )
        {
            CGDebug.Log ( "There wasn't any new update" , CGDebug.Mask.None, CGDebug.Priority.Low );
            return false;
        }
        CGDebug.Log ( "New update available" , CGDebug.Mask.None, CGDebug.Priority.Low );

        updatedVersionInfo = info;
        return true;
    }

    /// <summary>
    /// Compares dot-separated numeric parts left to right, treating missing parts and parts that
    /// fail to parse as 0, and returns a positive value when lhs is newer. Example: "1.10" vs "1.9"
    /// compares 10 with 9 and returns 1, while "1.2" vs "1.2.0" returns 0.
    /// </summary>
    private static int CompareVersions( string lhs, string rhs )
    {
        string[] a = ( lhs ?? string.Empty ).Split ( '.' );
        string[] b = ( rhs ?? string.Empty ).Split ( '.' );
        for ( int i = 0; i < Math.Max ( a.Length, b.Length ); i++ )
        {
            int x, y;
            int.TryParse ( i < a.Length ? a[i] : "0", out x );
            int.TryParse ( i < b.Length ? b[i] : "0", out y );
            if ( x != y )
                return x.CompareTo ( y );
        }
        return 0;
    }
}
}
