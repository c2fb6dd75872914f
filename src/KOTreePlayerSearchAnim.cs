/*
 * Fills the search animation's sprites with distinct random bot images and notifies listeners when
 * the found animation finishes.
 */
using System.Collections.Generic;
using UnityEngine;

public class KOTreePlayerSearchAnim : MonoBehaviour
{
	public List<string> _BotImages = new List<string>();
	public UISprite[] _PlayerImages;

	public Anim3D _Anim;

	public UITexture _PlayerFinalTexture;

	public System.Action OnFoundAnimComplete;

	void Awake()
	{
		foreach (UISprite i in _PlayerImages)
		{
			int randomIndex = Random.Range(0, _BotImages.Count);
			i.spriteName = _BotImages[randomIndex];
			_BotImages.RemoveAt(randomIndex);
		}

		// The last sprite repeats the first, so the sequence ends on its opening image.
		_PlayerImages[_PlayerImages.Length - 1].spriteName = _PlayerImages[0].spriteName;
	}

	public void OnFoundAnimCompleted()
	{
		if (OnFoundAnimComplete != null)
		{
			OnFoundAnimComplete();
		}
	}
}
