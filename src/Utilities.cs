using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using SelneRa;
using UnityEngine;

/// <summary>
/// The game's shared helpers: XML data parsing, ids kept in PlayerPrefs, the encoding of saved
/// data, number formatting and small scene helpers.
/// </summary>
public static class Utilities
{
	private const string UNIQUE_ID_KEY = "UniqueID";
	private const string FIRST_LAUNCH_KEY = "FirstLaunchDate";
	private const string GUEST_ACCOUNT_KEY = "GuestAccCrtd";
	private const string ENCODING_PASSPHRASE = "SoccerHeroes.SaveData.v1";

	private static readonly char[] KEY_CHARS = "abcdefghjklmnpqrstuvwxyz23456789".ToCharArray();
	private static readonly System.Random mRandom = new System.Random();
	private static byte[] mKey;
	private static byte[] mIV;

	#region Serialization

	/// <summary>
	/// Parses a data file with XmlSerializer. On a malformed file the error is logged with the url;
	/// the callers that read a shipped data file (forDecompression) get the exception, the others default(T).
	/// The files ship as plain XML here, so there is nothing to decompress.
	/// </summary>
	public static T DeserializeFromXml<T>(string inXml, string inURL, bool forDecompression = false)
	{
		try
		{
			return Deserialize<T>(inXml);
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to parse " + typeof(T).Name + " from " + inURL + " : " + e.Message);
			if (forDecompression)
			{
				throw;
			}
			return default(T);
		}
	}

	public static T Deserialize<T>(string inXml)
	{
		if (string.IsNullOrEmpty(inXml))
		{
			throw new ArgumentException("No XML text to parse for " + typeof(T).Name);
		}
		XmlSerializer serializer = new XmlSerializer(typeof(T));
		using (StringReader reader = new StringReader(inXml.Trim('\uFEFF', ' ', '\r', '\n', '\t')))
		{
			return (T)serializer.Deserialize(reader);
		}
	}

	/// <summary>
	/// Wraps one id as a JSON array, the shape the web service takes for lists of ids.
	/// </summary>
	public static string Jsonify(string inID)
	{
		return JsonConvert.SerializeObject(new string[] { inID });
	}

	#endregion

	#region Ids and accounts

	/// <summary>
	/// The device's guest id: made once and kept in PlayerPrefs.
	/// </summary>
	public static string GetUniqueID()
	{
		string id = PlayerPrefs.GetString(UNIQUE_ID_KEY, string.Empty);
		if (string.IsNullOrEmpty(id))
		{
			id = Guid.NewGuid().ToString("N");
			PlayerPrefs.SetString(UNIQUE_ID_KEY, id);
			PlayerPrefs.Save();
		}
		return id;
	}

	/// <summary>
	/// The player's id: the UUID the server gave the saved data, or the device's guest id.
	/// </summary>
	public static string GetUUID()
	{
		UserData data = UserData.pInstance;
		if (data != null && !string.IsNullOrEmpty(data.UUID))
		{
			return data.UUID;
		}
		return GetUniqueID();
	}

	public static bool IsLocalPlayerID(string inID)
	{
		if (string.IsNullOrEmpty(inID))
		{
			return false;
		}
		UserData data = UserData.pInstance;
		if (data != null && (inID == data.UUID || (!string.IsNullOrEmpty(data.FBID) && inID == data.FBID)))
		{
			return true;
		}
		return inID == GetUniqueID();
	}

	/// <summary>
	/// Facebook ids are all digits; anything else is a guest (or bot) id.
	/// </summary>
	public static bool IsGuestUser(string inID)
	{
		if (string.IsNullOrEmpty(inID))
		{
			return true;
		}
		for (int i = 0; i < inID.Length; i++)
		{
			if (!char.IsDigit(inID[i]))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Whether the player's avatar picture is shown instead of a Facebook picture. Known for the
	/// local player only; others use their avatar picture when they are guests.
	/// </summary>
	public static bool UseAvatarPic(string inID)
	{
		if (IsLocalPlayerID(inID) && UserData.pInstance != null)
		{
			return UserData.pInstance.UseAvatarPic;
		}
		return IsGuestUser(inID);
	}

	public static bool IsGuestAccountCreated()
	{
		return PlayerPrefs.GetInt(GUEST_ACCOUNT_KEY, 0) == 1;
	}

	/// <summary>
	/// A short code of letters and digits (buddy codes, room keys). With inLong it is twice as long.
	/// </summary>
	public static string GetUniqueKey(bool inLong)
	{
		int length = inLong ? 16 : 8;
		StringBuilder sb = new StringBuilder(length);
		lock (mRandom)
		{
			for (int i = 0; i < length; i++)
			{
				sb.Append(KEY_CHARS[mRandom.Next(KEY_CHARS.Length)]);
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// "Guest" followed by a number; with inShort the number has four digits instead of six.
	/// </summary>
	public static string GetGuestName(bool inShort = false)
	{
		int number;
		lock (mRandom)
		{
			number = inShort ? mRandom.Next(1000, 10000) : mRandom.Next(100000, 1000000);
		}
		return "Guest" + number;
	}

	public static string GetFirstName(string inFullName)
	{
		if (string.IsNullOrEmpty(inFullName))
		{
			return string.Empty;
		}
		string trimmed = inFullName.Trim();
		int space = trimmed.IndexOf(' ');
		return space > 0 ? trimmed.Substring(0, space) : trimmed;
	}

	public static bool GetFirstLaunchDate(ref DateTime outDate)
	{
		string stored = PlayerPrefs.GetString(FIRST_LAUNCH_KEY, string.Empty);
		DateTime date;
		if (!string.IsNullOrEmpty(stored) && DateTime.TryParse(stored, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
		{
			outDate = date;
			return true;
		}
		return false;
	}

	public static void SetFirstLaunchDate()
	{
		PlayerPrefs.SetString(FIRST_LAUNCH_KEY, ServerTime.pCurrentTime.ToString("o", CultureInfo.InvariantCulture));
		PlayerPrefs.Save();
	}

	public static BuildRegion GetBuildRegion()
	{
		return BuildRegion.Global;
	}

	public static bool IsIphone4
	{
		get { return PlatformUtilities.GetDeviceModel().StartsWith("iPhone3,", StringComparison.Ordinal); }
	}

	#endregion

	#region PlayerPrefs

	public static void SetPrefBool(string inKey, bool inValue)
	{
		PlayerPrefs.SetInt(inKey, inValue ? 1 : 0);
		PlayerPrefs.Save();
	}

	public static bool GetPrefBool(string inKey, bool inDefault = false)
	{
		return PlayerPrefs.GetInt(inKey, inDefault ? 1 : 0) != 0;
	}

	#endregion

	#region Encoding

	/// <summary>
	/// The game's encoding of its own saved text: AES (fixed key and IV, so equal text gives an
	/// equal code and codes can serve as PlayerPrefs keys), then base64.
	/// </summary>
	public static string EncryptAndEncode(this string inText)
	{
		if (inText == null)
		{
			return null;
		}
		using (Aes aes = CreateAes())
		using (ICryptoTransform encryptor = aes.CreateEncryptor())
		{
			byte[] plain = Encoding.UTF8.GetBytes(inText);
			byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
			return Convert.ToBase64String(cipher);
		}
	}

	/// <summary>
	/// Reverses EncryptAndEncode. Text that is not in that encoding (for example a plain JSON
	/// answer) is returned unchanged.
	/// </summary>
	public static string DecryptAndDecode(string inData)
	{
		if (string.IsNullOrEmpty(inData))
		{
			return inData;
		}
		try
		{
			byte[] cipher = Convert.FromBase64String(inData);
			using (Aes aes = CreateAes())
			using (ICryptoTransform decryptor = aes.CreateDecryptor())
			{
				byte[] plain = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
				return Encoding.UTF8.GetString(plain);
			}
		}
		catch (FormatException)
		{
			return inData;
		}
		catch (CryptographicException)
		{
			return inData;
		}
	}

	public static string MD5Hash(string inText)
	{
		using (MD5 md5 = MD5.Create())
		{
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(inText ?? string.Empty));
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
			}
			return sb.ToString();
		}
	}

	private static Aes CreateAes()
	{
		if (mKey == null)
		{
			using (SHA256 sha = SHA256.Create())
			{
				byte[] digest = sha.ComputeHash(Encoding.UTF8.GetBytes(ENCODING_PASSPHRASE));
				mKey = digest;
				mIV = new byte[16];
				Array.Copy(sha.ComputeHash(digest), mIV, 16);
			}
		}
		Aes aes = Aes.Create();
		aes.Key = mKey;
		aes.IV = mIV;
		aes.Mode = CipherMode.CBC;
		aes.Padding = PaddingMode.PKCS7;
		return aes;
	}

	#endregion

	#region Formatting and lists

	public static string GetNumInUSFormat(long inNumber)
	{
		return inNumber.ToString("N0", CultureInfo.GetCultureInfo("en-US"));
	}

	/// <summary>
	/// Shuffles the list in place (Fisher-Yates with UnityEngine.Random, so a seeded run repeats).
	/// </summary>
	public static void ShuffleList<T>(List<T> inList)
	{
		if (inList == null)
		{
			return;
		}
		for (int i = inList.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T temp = inList[i];
			inList[i] = inList[j];
			inList[j] = temp;
		}
	}

	#endregion

	#region Scene helpers

	/// <summary>
	/// Clones a prefab (a GameObject or a component's object), names it, puts it under inParent
	/// and returns its component T, also when that component's object is inactive (a panel that
	/// hides itself when it wakes).
	/// </summary>
	public static T Instantiate<T>(object inPrefab, string inName, Transform inParent) where T : Component
	{
		GameObject prefab = inPrefab as GameObject;
		if (prefab == null && inPrefab is Component)
		{
			prefab = ((Component)inPrefab).gameObject;
		}
		if (prefab == null)
		{
			Debug.LogError("Utilities.Instantiate: no prefab for " + inName);
			return null;
		}
		GameObject go = AddChild(inParent, prefab);
		if (!string.IsNullOrEmpty(inName))
		{
			go.name = inName;
		}
		T component = go.GetComponent<T>();
		if (component == null)
		{
			component = go.GetComponentInChildren<T>(true);
		}
		return component;
	}

	/// <summary>
	/// Clones inPrefab under inParent, keeping its local position, rotation and scale and taking the
	/// parent's layer.
	/// </summary>
	public static GameObject AddChild(Transform inParent, GameObject inPrefab)
	{
		GameObject go = UnityEngine.Object.Instantiate(inPrefab);
		go.name = inPrefab.name;
		if (inParent != null)
		{
			Transform t = go.transform;
			t.SetParent(inParent, false);
			t.localPosition = inPrefab.transform.localPosition;
			t.localRotation = inPrefab.transform.localRotation;
			t.localScale = inPrefab.transform.localScale;
			go.layer = inParent.gameObject.layer;
		}
		return go;
	}

	/// <summary>
	/// Depth-first search of inRoot's hierarchy for a child named inName.
	/// </summary>
	public static Transform FindChildTransform(GameObject inRoot, string inName)
	{
		if (inRoot == null)
		{
			return null;
		}
		return FindChild(inRoot.transform, inName);
	}

	private static Transform FindChild(Transform inParent, string inName)
	{
		for (int i = 0; i < inParent.childCount; i++)
		{
			Transform child = inParent.GetChild(i);
			if (child.name == inName)
			{
				return child;
			}
			Transform found = FindChild(child, inName);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// The direct children of inParent; inactive ones only with inIncludeInactive.
	/// </summary>
	public static List<Transform> GetChildList(Transform inParent, bool inIncludeInactive)
	{
		List<Transform> children = new List<Transform>();
		if (inParent == null)
		{
			return children;
		}
		for (int i = 0; i < inParent.childCount; i++)
		{
			Transform child = inParent.GetChild(i);
			if (inIncludeInactive || child.gameObject.activeSelf)
			{
				children.Add(child);
			}
		}
		return children;
	}

	public static bool IsMouseOverGameObject(Camera inCamera, GameObject inObject, int inDistance)
	{
		if (inCamera == null || inObject == null)
		{
			return false;
		}
		Ray ray = inCamera.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		return Physics.Raycast(ray, out hit, inDistance) && hit.collider != null && hit.collider.gameObject == inObject;
	}

	public static IEnumerator WaitAndActivateAfterFrameEnd(GameObject inObject, bool inActive)
	{
		yield return new WaitForEndOfFrame();
		if (inObject != null)
		{
			inObject.SetActive(inActive);
		}
	}

	public static int GetQualityIndexByName(string inName)
	{
		string[] names = QualitySettings.names;
		if (names != null)
		{
			for (int i = 0; i < names.Length; i++)
			{
				if (string.Equals(names[i], inName, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
		}
		return -1;
	}

	#endregion

	#region Localization and support

	/// <summary>
	/// Loads the localization table for the saved (or first) language, then calls inOnLoaded.
	/// </summary>
	public static void LoadLocalization(Action inOnLoaded)
	{
		string language = Localization.language;
		Debug.Log("Localization loaded : " + language);
		if (inOnLoaded != null)
		{
			inOnLoaded();
		}
	}

	public static void SendEmail()
	{
		string address = GameDataConfig.GetString("SupportEmail", "support@example.com");
		string subject = Uri.EscapeDataString("Support " + GetUUID());
		Application.OpenURL("mailto:" + address + "?subject=" + subject);
	}

	#endregion
}
