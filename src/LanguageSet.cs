/*
 * Picks the localization language once, on Awake, from the device's system language.
 */
using UnityEngine;

public class LanguageSet : MonoBehaviour {

	// Use this for initialization
	void Awake ()
    {        
       SetLanguage();
	}
    
    void SetLanguage()
    {
        SystemLanguage sysLanguage;
        sysLanguage = Application.systemLanguage;
        // Only SerboCroatian maps to "Serbian"; every other system language falls back to
        // "English".
        switch(sysLanguage)
        {
            case SystemLanguage.SerboCroatian:
						Localization.language = "Serbian";
                        break;
            default:
						Localization.language = "English";
                break;
        }
    }


}
