/*
 * holds the player's custom jersey name, number and colour in static fields and sends them,
 * wrapped in colour markup, to the JerseyLogic on the singleton instance. CustomJerseyColorStrings
 * turns a colour into "[hex]" markup, placed before the whole text or, for the rainbow option,
 * before each character. SetJerseyColor sends both texts again so a colour change reaches the
 * jersey, and SaveToDatabase writes the same three values to user data.
 */
using SelneRa;
using UnityEngine;
using System.Collections;

public struct CustomJerseyColorStrings
{
	/// <summary>
	/// indexed by the integer value of CustomJerseyColor, so the enum order must match this array.
	/// </summary>
	public static string[] colorStrings = {
		"141414",
		"e3e3e3",
		"eed507",
		"bb2007",
		"018d18",
		"0934ad",
		"b307c7",
		"FFFFFF"
	};
	
	public static string GetMarkupString(string text, CustomJerseyColor customJerseyColor)
	{
		// rainbow cycles five colours per character: for "ABCDEFG" the letters get red, yellow,
		// green, blue and purple, then red and yellow again as the modulo wraps the index.
		if (customJerseyColor == CustomJerseyColor.RAINBOW)
		{
			string result = string.Empty;
			CustomJerseyColor[] colors = {
				CustomJerseyColor.RED,
				CustomJerseyColor.YELLOW,
				CustomJerseyColor.GREEN,
				CustomJerseyColor.BLUE,
				CustomJerseyColor.PURPLE
			};
			
			int index = 0;
			
			foreach (char character in text)
			{
				result += GetColorMarkup(colors[index]);
				result += character;
				
				index += 1;
				index %= colors.Length;
			}
			
			return result;
		}
		
		// every other colour puts one markup tag in front of the whole text.
		return GetColorMarkup(customJerseyColor) + text;
	}
	
	public static string GetColorMarkup(CustomJerseyColor customJerseyColor)
	{
		return "[" + colorStrings[((int)customJerseyColor)] + "]";
	}
}

public class JerseyManager : Singleton<JerseyManager>
{
	[HideInInspector]
	public static string _jerseyName =  string.Empty;
	private static string _jerseyNumber = string.Empty;
	public static string jerseyName
	{
		get
		{
			return _jerseyName;
		}
	}
	public static string jerseyNumber
	{
		get
		{
			return _jerseyNumber;
		}
	}	
	/// <summary>
	/// instance getter over the static colour that all callers share.
	/// </summary>
	public CustomJerseyColor jerseyColor
	{
		get
		{
			return _jerseyColor;
		}
	}
	private static CustomJerseyColor _jerseyColor;

	public JerseyLogic jerseyLogic;

	void Awake()
	{
		RegisterSingleton(this);
	}
	
	public static void ToggleCaptureSystem(bool toggle)
	{
		Singleton<JerseyManager>.Instance.jerseyLogic.ToggleCapture(toggle);
	}
	
	/// <summary>
	/// stores the values at once but applies them to the texture only after delay seconds, through
	/// a coroutine run on the singleton instance.
	/// </summary>
	public static void SetJerseyTextureWithData(Shirt jersey, string name, string number, CustomJerseyColor color, float delay = 0)
	{
		_jerseyName = name;
		_jerseyNumber = number;
		_jerseyColor = color;

		Singleton<JerseyManager>.Instance.StartCoroutine(Singleton<JerseyManager>.Instance.DelayedJerseySet(jersey, delay));
	}

	private IEnumerator DelayedJerseySet(Shirt jersey, float delay)
	{
		yield return new WaitForSeconds(delay);
		Singleton<JerseyManager>.Instance.jerseyLogic.SetJerseyTextureWithData(jersey, CustomJerseyColorStrings.GetMarkupString(_jerseyName, _jerseyColor), CustomJerseyColorStrings.GetMarkupString(_jerseyNumber, _jerseyColor));

		// this reapplies the colour markup to the current texts.
		SetJerseyColor(_jerseyColor);
	}

	
	/// <summary>
	/// creates a reusable jersey mesh with custom name, number and color retreived properties are taken from the plyaer data.
	/// </summary>
	public static void SetJerseyTexture(Shirt jersey)
	{
		Singleton<JerseyManager>.Instance.jerseyLogic.SetJerseyTexture(jersey);
	}
	
	public static void RefreshJerseyText()
	{
		Singleton<JerseyManager>.Instance.jerseyLogic.Refresh();
	}
	
	public static void UpdateJerseyName(string name)
	{
		_jerseyName = name;
		string markupString = CustomJerseyColorStrings.GetMarkupString(_jerseyName,_jerseyColor);
		Singleton<JerseyManager>.Instance.jerseyLogic.UpdateJerseyName(markupString);
	}
	
	public static void UpdateJerseyNumber(string number)
	{
        _jerseyNumber = number;
        // an empty number is stored as "00" before markup is applied.
        if (string.IsNullOrEmpty(_jerseyNumber))
        {
            _jerseyNumber = "00";
        }

		string markupString = CustomJerseyColorStrings.GetMarkupString(_jerseyNumber,_jerseyColor);
		Singleton<JerseyManager>.Instance.jerseyLogic.UpdateJerseyNumber(markupString);
	}
	
	public static void SetJerseyColor(CustomJerseyColor jerseyColor)
	{
		_jerseyColor = jerseyColor;
		UpdateJerseyName(_jerseyName);
		UpdateJerseyNumber(_jerseyNumber);
	}

	public void SaveToDatabase()
    {
		// the callback only logs on failure; the static values stay as they are either way.
		PlayerIOManager.UserData.SetJersyInfo(_jerseyName, _jerseyNumber, _jerseyColor, status => {
            if(status == false)
            {
				CGDebug.LogError("Failed to save Custom Jersey to Database");
            }
        });
	}

	/// <summary>
	/// determines if the current name matches the default playername.
	/// </summary>
	public bool IsDefaultJerseyName()
	{
		// compares against the configured default player name, with "PLAYER" passed as the
		// fallback value.
		return _jerseyName == GameDataConfig.GetString("DefaultPlayerName", "PLAYER");
	}
}
