/*
 * Advances Localization.language to the next entry of Localization.knownLanguages, wrapping round
 * to the first.
 */
using UnityEngine;

using SelneRa;

public class LocalizationToggle : MonoBehaviour
{
	public KeyCode triggerKey = KeyCode.L;

	void Update()
	{
	}
	void ToggleLanguage()
	{
		int currentIndex = 0;
						
		for (int i = 0; i < Localization.knownLanguages.Length; ++i)
		{
			if (Localization.knownLanguages[i] == Localization.language)
			{
				currentIndex = i;
				break;
			}
		}
		// Example: with three languages and the current one at index 2, (2 + 1) % 3 gives 0; an
		// unrecognised current language leaves currentIndex 0, so index 1 is chosen.
		currentIndex = (currentIndex + 1) % Localization.knownLanguages.Length;
						Localization.language=Localization.knownLanguages[currentIndex];
	}
}
