/*
 * Fills one stage card in the stage selection list from arena settings: fee, duration, medal gains
 * and losses, button colors, rewards and icon. Depending on KOTournamentManager's current game
 * type, rewards show as a single amount or as winner and runner-up amounts. Play-with-friends mode
 * hides the disable group and centers the clock. Bag progress compares the medals won in the
 * current state against the tier's requirement. When a tier unlock animation finishes, it removes
 * the lock overlay and, after a short delay, asks UiStageSelection to check for more unlock
 * animations.
 */
using SelneRa;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using SelneRa.SoccerHeroes.UI.Bag;

public class UiStageInfo : CGWidget
{
	public UILabel 			_Reward;
	public UILabel 			_TournamentReward;
	public UILabel 			_RunnerUpReward;
	public UILabel  		_Fee;
	public UILabel 			_Time;
	public UILabel 			_PlayerMultValue;
	public UILabel 			_Win;
	public UILabel 			_Loss;
	public UILabel 			_MedalsRequired;
	public UILabel 			_BagToolTipText;
	public UITable 			_ContentTable;
	public UIWidget 			_Clock;
	
	public Anim3D			_Anim;
	public UIButton 		_Button;
	public BoxCollider 		_Blocker;
	public GameObject 		_DisableDummy;
	public GameObject 		_LockedState;
	public Transform 		_MainContainer;
	public GameObject 		_ComingSoon;

	public UiStageBagProgressScreen _BagProgressTemplate;

	[HideInInspector]
	public int 				_Id = -1;

	public GameObject _SingleRewardGroup;
	public GameObject _TournamentRewardGroup;
	public Anim3D _TierUnlockAnimation;

	public List<GameObject> _DisableGroup = new List<GameObject>();

	
	/// <summary>
	/// Clock position captured in Awake and restored when leaving the play-with-friends layout.
	/// </summary>
	private Vector3 			mClockStartPos;

	public void SetStageInfo(CGMatchArenaSettings.CGMatchAreana stage)
	{
		// Taps on the disabled overlay play the locked sound.
		UIEventListener.Get(_DisableDummy).onClick += (go) =>
		{
			PlayLockedTierSFX();
		};

		_Fee.text = Utilities.GetNumInUSFormat(stage._BetAmount);
		_Time.text = stage._PlayDuration.ToString();
		_Win.text = MedalSystemManager.GetAmountOnWinForMode(KOTournamentManager.CurrentGameType, stage._Id).ToString();
		_Loss.text = "-" + MedalSystemManager.GetAmountOnLoseForMode(KOTournamentManager.CurrentGameType, stage._Id).ToString();
		_Button.defaultColor = stage._NormalColor;
		_Button.hover = stage._HoverColor;
		_Button.pressed = stage._PressedColor;
		_Sprite.color = stage._NormalColor;
		
		SetRewardData(stage._WinnerAmount, stage._RunnerUpAmount);

		SetTextureFromBundle (stage._IconPath);
		
		HandlePlayWithFriends(KOTournamentManager.CurrentGameType == GameType.WithFriends);
		
		gameObject.SetActive(true);
	}

	public void SetOnlinePlayers(CGMatchArenaSettings.CGMatchAreana stage)
	{
		// Integer Random.Range excludes the maximum, so a min of 100 and a max of 200 give 100 to
		// 199. Unavailable stages show 0.
		_PlayerMultValue.text = stage._IsAvailableToPlay ? Random.Range(stage._MinOnlinePlayers, stage._MaxOnlinePlayers).ToString() : "0";
	}

	public override void Awake()
	{
		base.Awake();

		// Must run before HandlePlayWithFriends, which moves the clock relative to this position.
		mClockStartPos = _Clock.transform.localPosition;
	}
	
	public void SetUnlockMedals(int inCount)
	{
		if(_MedalsRequired != null)
		{
			_MedalsRequired.text = Localization.Get("win") + " " + inCount.ToString();
		}
	}

	public void ShowBagProgress(int inTier, GameType inGameType, string inBagId, bool showFirstBag = false)
	{
		_BagProgressTemplate.ShowProgressScreenFor(inTier, inGameType, inBagId, showFirstBag);
	}

	public void SetBagProgress(int inTier)
	{
		int medalsWon = MedalSystemManager.GetAmountWonForState(DalvarenFSM.pInstance.current.name, inTier);
		int gameTypeWinReq = MedalSystemManager.GetRequiredAmountToUnlockBagForTier(inTier, KOTournamentManager.CurrentGameType);

		// The count is capped at the requirement: 7 won out of 5 shows 5/5, a full bar and 0 left
		// in the tooltip.
		medalsWon = medalsWon > gameTypeWinReq ? gameTypeWinReq : medalsWon;

		int totalMedalsRequired = gameTypeWinReq;

		_BagProgressTemplate._ProgressLbl.text = medalsWon.ToString() + "/" + totalMedalsRequired.ToString();

		SetBagTexture(inTier);

		// A zero requirement leaves the bar empty instead of dividing by zero.
		if(totalMedalsRequired > 0)
		{
			_BagProgressTemplate._ProgressTweener.value = medalsWon / (float)totalMedalsRequired;
		}
		else
		{
			_BagProgressTemplate._ProgressTweener.value = 0;
		}

		_BagProgressTemplate.SetCurrentMedals(medalsWon , inTier);
		_BagToolTipText.text = string.Format(Localization.Get("win_to_unlock_bag"), (totalMedalsRequired - medalsWon));
	}

	public void SetBagTexture(int inTier)
	{
		// Play-with-friends keeps the current bag texture.
		if(KOTournamentManager.CurrentGameType != GameType.WithFriends)
		{
			string bagId = null;
			bagId = UserData.pInstance.GetTierBagForMode(inTier, KOTournamentManager.CurrentGameType).ID;
			_BagProgressTemplate._BagTexture.mainTexture = UIBagController.GetBagTextureFor(bagId);
		}
	}
	
	public void PlayLockedTierSFX()
	{
		if(_LockedState.activeInHierarchy)
		{
			// The sound plays only while the lock overlay is active and the card is at full
			// vertical scale.
			if(transform.localScale.y >= 1.0f)
			{
				AudioController.PlaySFX("Stage_Locked", false);
			}
		}
	}

	public void PlayTierUnlockedAnimation()
	{
		if(_TierUnlockAnimation != null)
		{
			_TierUnlockAnimation.Play("Shake");
		}
	}

	public void OnTierAnimationDone(Anim3D inAnim, string inName)
	{
		_LockedState.gameObject.SetActive(false);

		StartCoroutine(TriggerCheckForTierAnimations());
	}

	IEnumerator TriggerCheckForTierAnimations()
	{
		// Waits 0.4 seconds before asking the selection screen to check for further unlocks.
		yield return new WaitForSeconds(.4f);
		UiStageSelection.Instance.CheckForTierUnlockAnimations();
	}

	void HandlePlayWithFriends(bool isPlayWithFriends)
	{
		foreach (var item in _DisableGroup) {
			item.SetActive(!isPlayWithFriends);
		}
		
		// The table lays itself out again, because hiding the group changes its contents.
		_ContentTable.repositionNow = true;
		
		if(isPlayWithFriends)
		{
			// In this mode the clock is centered horizontally at its original height, and the lock
			// overlay is dropped.
			_Clock.transform.localPosition = new Vector3(0, mClockStartPos.y, 0);
			_LockedState.SetActive(false);
		}
		else
		{
			_Clock.transform.localPosition = mClockStartPos;
		}
	}	

	void SetRewardData(int winnerAmout, int runnerUpAmount)
	{
		// TwoRounds and ThreeRounds are the tournament modes that show winner and runner-up
		// amounts. Other modes write only the single reward.
		if (KOTournamentManager.CurrentGameType == GameType.ThreeRounds || 
		    KOTournamentManager.CurrentGameType == GameType.TwoRounds)
		{
			_TournamentReward.text = Utilities.GetNumInUSFormat(winnerAmout);
			_RunnerUpReward.text = Utilities.GetNumInUSFormat(runnerUpAmount);
		}
		else
		{
			_Reward.text = Utilities.GetNumInUSFormat(winnerAmout);
		}

		_SingleRewardGroup.SetActive(KOTournamentManager.CurrentGameType != GameType.ThreeRounds &&
			                             KOTournamentManager.CurrentGameType != GameType.TwoRounds);
		_TournamentRewardGroup.SetActive(KOTournamentManager.CurrentGameType == GameType.ThreeRounds ||
			                             KOTournamentManager.CurrentGameType == GameType.TwoRounds);
	}
}
