/*
 * Picks a random tip or fact, treating both arrays as one index range with tips first, and returns
 * it localized with a matching label.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SelneRa;

public struct Trivia
{
	public string text;
	public string type;
}

public class TriviaManager : SelneRa.Singleton<TriviaManager>
{
	public string[] tipArray;
	public string[] factArray;

	/// <summary>
	/// Minus one means random; any other value replaces the random pick.
	/// </summary>
	public int forcedIndex = -1;
	
	void Awake ()
	{
		RegisterSingleton(this);
	}

	public Trivia GetTrivia ()
	{
		int totalLength = tipArray.Length + factArray.Length;
		
		int randomIndex = UnityEngine.Random.Range (0, totalLength);
		
		if (forcedIndex != -1) {
			randomIndex = forcedIndex;
		}

		Trivia trivia = new Trivia();

		// Example: with 3 tips and 2 facts, index 4 gives factArray[1].
		if (randomIndex < tipArray.Length) {

			trivia.type = Localization.Get("TIP:");
			trivia.text = Localization.Get(tipArray[randomIndex]);

		} else {
			trivia.type = Localization.Get("FACT:");
			trivia.text = Localization.Get(factArray[randomIndex - tipArray.Length]);

		}

		return(trivia);
	}

	//Used for the bundle
	public string[] GetLocalizedStrings()
	{
		// Holds the tip keys, then the fact keys, as stored.
		string[] localizedStrings = new string[tipArray.Length + factArray.Length];
		tipArray.CopyTo(localizedStrings, 0);
		factArray.CopyTo(localizedStrings, tipArray.Length);
		return localizedStrings;
	}
}
