// Stand-in for NGUI: Localization reads Resources/Localization (CSV: KEY,<language>...) and returns the key when a text is missing.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The CSV is read once, on first use, into a map from each key to one text per language column,
/// with a literal \n turned into a line break. The language comes from PlayerPrefs or the first
/// column, and an unknown name falls back to the first known language. Setting it saves the choice
/// and raises onLocalize.
/// </summary>
public static class Localization
{
	public delegate void OnLocalizeNotification();

	public static OnLocalizeNotification onLocalize;

	public static bool localizationHasBeenSet = false;

	static string[] mLanguages;
	static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
	static int mLanguageIndex = -1;
	static string mLanguage;

	public static string[] knownLanguages
	{
		get
		{
			EnsureLoaded();
			return mLanguages;
		}
	}

	public static string language
	{
		get
		{
			EnsureLoaded();
			if (string.IsNullOrEmpty(mLanguage))
			{
				string stored = PlayerPrefs.GetString("Language", mLanguages != null && mLanguages.Length > 0 ? mLanguages[0] : "English");
				Select(stored);
			}
			return mLanguage;
		}
		set
		{
			if (mLanguage == value && localizationHasBeenSet)
				return;
			EnsureLoaded();
			Select(value);
			PlayerPrefs.SetString("Language", mLanguage);
			if (onLocalize != null)
				onLocalize();
		}
	}

	public static string Get(string key)
	{
		if (string.IsNullOrEmpty(key))
			return key;
		EnsureLoaded();
		if (mLanguageIndex < 0)
		{
			string unused = language;
		}
		string[] values;
		if (mLanguageIndex >= 0 && mDictionary.TryGetValue(key, out values) && mLanguageIndex < values.Length && !string.IsNullOrEmpty(values[mLanguageIndex]))
			return values[mLanguageIndex];
		return key;
	}

	static void Select(string name)
	{
		mLanguageIndex = -1;
		if (mLanguages != null)
		{
			for (int i = 0; i < mLanguages.Length; ++i)
			{
				if (mLanguages[i] == name)
				{
					mLanguageIndex = i;
					break;
				}
			}
			if (mLanguageIndex < 0 && mLanguages.Length > 0)
				mLanguageIndex = 0;
		}
		mLanguage = mLanguageIndex >= 0 ? mLanguages[mLanguageIndex] : name;
	}

	static void EnsureLoaded()
	{
		if (localizationHasBeenSet)
			return;
		localizationHasBeenSet = true;
		mDictionary.Clear();
		mLanguages = new string[0];
		mLanguage = null;
		mLanguageIndex = -1;
		TextAsset asset = Resources.Load<TextAsset>("Localization");
		if (asset == null || string.IsNullOrEmpty(asset.text))
			return;
		List<List<string>> rows = ParseCsv(asset.text);
		if (rows.Count == 0 || rows[0].Count < 1)
			return;
		List<string> header = rows[0];
		mLanguages = header.GetRange(1, header.Count - 1).ToArray();
		for (int r = 1; r < rows.Count; ++r)
		{
			List<string> row = rows[r];
			if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
				continue;
			string[] values = new string[mLanguages.Length];
			for (int c = 0; c < values.Length; ++c)
				values[c] = c + 1 < row.Count ? row[c + 1].Replace("\\n", "\n") : null;
			mDictionary[row[0]] = values;
		}
	}

	static List<List<string>> ParseCsv(string text)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder cell = new StringBuilder();
		bool quoted = false;
		bool any = false;
		for (int i = 0; i < text.Length; ++i)
		{
			char ch = text[i];
			if (quoted)
			{
				if (ch == '"')
				{
					if (i + 1 < text.Length && text[i + 1] == '"')
					{
						cell.Append('"');
						++i;
					}
					else
						quoted = false;
				}
				else
					cell.Append(ch);
				continue;
			}
			if (ch == '"')
			{
				quoted = true;
				any = true;
			}
			else if (ch == ',')
			{
				row.Add(cell.ToString());
				cell.Length = 0;
				any = true;
			}
			else if (ch == '\r' || ch == '\n')
			{
				if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
					++i;
				if (any || cell.Length > 0)
				{
					row.Add(cell.ToString());
					rows.Add(row);
				}
				row = new List<string>();
				cell.Length = 0;
				any = false;
			}
			else if (ch != '\uFEFF' || i > 0)
			{
				cell.Append(ch);
				any = true;
			}
		}
		if (any || cell.Length > 0)
		{
			row.Add(cell.ToString());
			rows.Add(row);
		}
		return rows;
	}
}
