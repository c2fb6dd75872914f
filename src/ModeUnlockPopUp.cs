/*
 * Shows a popup for a newly unlocked mode. It fills the title, description, glow, icon and mode
 * text from the first _ModeUnlockData entry whose _Mode matches. If the bag screen is open, the
 * request is stored and replayed by HandleOnOpenBagClosed when that screen closes.
 */
using UnityEngine;
using SelneRa.SoccerHeroes.UI.Bag;

public class ModeUnlockPopUp : GuiPanel 
{
	#region Data Members

	public UILabel _Title;
	public UILabel _Descriptin;
	public UISprite _Glow;
	public UISprite _ModeIcon;
	public UILabel _Mode;
	public CGWidget _RewardData;
	public UnlockData[] _ModeUnlockData;

	private string mCurrentlyShowingFor;

	#endregion

	#region Events

	public void ShowModeUnlocked (string mode)
	{
		// While the bag screen is showing, nothing is displayed yet. The mode is remembered and
		// the close handler is subscribed for a retry.
		if(UIBagController.pIsBagShowing)
		{
			UiRewardsBagScreen.OnOpenBagPanelClosed += HandleOnOpenBagClosed;
			mCurrentlyShowingFor = mode;
			return;
		}

		// If no entry matches the mode, the popup is not shown.
		for (int i = 0; i < _ModeUnlockData.Length; i++) {
			if(_ModeUnlockData[i]._Mode == mode)
			{
				_Title.text = Localization.Get(_ModeUnlockData[i]._TitleText);
				_Descriptin.text = Localization.Get(_ModeUnlockData[i]._DescriptionText);
				_Glow.color = _ModeUnlockData[i]._GlowColor;
				_ModeIcon.spriteName = _ModeUnlockData[i]._IconSprite;
				_Mode.text = _ModeUnlockData[i]._Mode;

				// Only the "Career Map" entry sets the reward label, using the current energy
				// count.
				if(mode == "Career Map")
				{
					_RewardData._Label.text = EnergyManager.GetInstance().EnergyCount.ToString();
				}

				Show(true);
				break;
			}
		}
	}

	private void HandleOnOpenBagClosed (string inBag)
	{
		// Unsubscribing before the retry means that, if the bag is still showing, the retry leaves
		// exactly one subscription.
		UiRewardsBagScreen.OnOpenBagPanelClosed -= HandleOnOpenBagClosed;
		if(!string.IsNullOrEmpty(mCurrentlyShowingFor))
		{
			ShowModeUnlocked(mCurrentlyShowingFor);
		}

	}

	public void OnClose ()
	{
		Hide(true);
	}

	#endregion	

	#region Local Class

	[System.Serializable]
	public class UnlockData
	{
		public string _Mode;
		public string _TitleText;
		public string _DescriptionText;
		public Color _GlowColor;
		public string _IconSprite;
	}

	#endregion
}
