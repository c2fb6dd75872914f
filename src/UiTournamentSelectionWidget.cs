/*
 * Shows one tournament card in the selection panel and reports clicks on it. Init fills the card's
 * labels, sets its lock overlay from medals or league, and starts loading its trophy and icon
 * textures. The panel calls the bag methods to refresh the medal progress on the card and on its
 * progress screen. When the unlock animation ends, the card hides its lock and, after a short
 * delay, asks the panel to continue the unlock chain.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using SelneRa.SoccerHeroes.UI.Bag;

public class UiTournamentSelectionWidget : MonoBehaviour
{
    /// <summary>
    /// Must match the key prefix that UiTournamentSelection saves after playing an unlock
    /// animation.
    /// </summary>
    public const string TOURNAMENT_UNLOCK_ANIM = "PlayedTourneyUnlockAnim_";

    /// <summary>
    /// Set by UiTournamentSelection when it creates the card; the panel finds cards by this id and
    /// _GameType.
    /// </summary>
    [HideInInspector]
    public int _Id = -1;
    [HideInInspector]
    public GameType? _GameType;
    public UITexture _Trophy;
    public UITexture _StageIcon;
    public UILabel _TournamentName;
    public UILabel _Reward;
    public UILabel _Fee;
    public UILabel _WinMedalCount;
    public UILabel _LoseMedalCount;
    public UILabel _Duration;
    public UILabel _PlayersCount;
    public UILabel _MedalsRequired;
    public UILabel _RequiredLeagueName;
    public UILabel _LeagueWonCount;
    public UILabel _LeagueLoseCount;
    public GameObject _LockedTier;
    public GameObject _MedalsUnlockType;
    public GameObject _LeagueUnlockType;
    public UiStageBagProgressScreen _BagProgressTemplate;
    public UITexture _BagTexture;
    public UILabel _MedalStats;
    public UIProgressBar _MedalProgress;
    public Anim3D _TournamentUnlockAnim;
    public Anim3D _BagAnim;

    private CGTournamentsList.CGTournament mTournamentInfo;
    private Action<CGTournamentsList.CGTournament> OnSelected;

    /// <summary>
    /// League names come from config as a semicolon list, defaulting to "Beginner;Novice".
    /// </summary>
    public void Init(CGTournamentsList.CGTournament tournament, Action<CGTournamentsList.CGTournament> onSelectedCallback)
    {
        string leagueNames = SelneRa.GameDataConfig.GetString("LeagueNames", "Beginner;Novice");
        List<string> LeageNames = new List<string>(leagueNames.Split(';'));
        mTournamentInfo = tournament;
        OnSelected = onSelectedCallback;

        _Reward.text = Utilities.GetNumInUSFormat(tournament._WinnerAmount);

        _Fee.text = Utilities.GetNumInUSFormat(tournament._BetAmount);

        _Duration.text = tournament._PlayDuration.ToString() + " s";

        _PlayersCount.text = tournament._PlayersCount.ToString();

        _WinMedalCount.text = tournament.pWinMedals.ToString();

        _LoseMedalCount.text = "-" + tournament.pLoseMedals.ToString();

        _TournamentName.text = Localization.Get(tournament._Name);

        if (UserData.pInstance.TournamentsWon.ContainsKey(tournament._TournamentID.ToString()))
        {
            _LeagueWonCount.text = "W: " + UserData.pInstance.TournamentsWon[tournament._TournamentID].ToString();
        }
        else
        {
            _LeagueWonCount.text = "W: 0";
        }

        if (UserData.pInstance.TournamentsLost.ContainsKey(tournament._TournamentID.ToString()))
        {
            _LeagueLoseCount.text = "L: " + UserData.pInstance.TournamentsLost[tournament._TournamentID].ToString();
        }
        else
        {
            _LeagueLoseCount.text = "L: 0";
        }

        if (tournament._UnlockType == TournamentUnlockType.MEDALS)
        {
            // Example: with an unlock value of 40 and 25 medals, 15 remain; with 60 medals, the
            // result clamps to 0.
            int remainingToUnlock = tournament.pUnlockValue - MedalSystemManager.GetPlayersTotalMedals();
            remainingToUnlock = remainingToUnlock < 0 ? 0 : remainingToUnlock;
            if (MedalSystemManager._OverrideMedalsCountForMode)
            {
                _LockedTier.SetActive(false);
            }
            else
            {
                // Stays locked even with enough medals until the unlock animation key is saved, so
                // the animation is what reveals the tier.
                _LockedTier.SetActive(remainingToUnlock > 0 || !UserData.HasKey(TOURNAMENT_UNLOCK_ANIM + tournament._TournamentID));
                // Gives a newly reachable tier a zero-win entry.
                if (!UserData.pInstance.TournamentsWon.ContainsKey(tournament._TournamentID) && remainingToUnlock <= 0)
                {
                    UserData.pInstance.TournamentsWon.Add(tournament._TournamentID, 0);
                }
            }
            _MedalsUnlockType.SetActive(true);
            _LeagueUnlockType.SetActive(false);
            _MedalsRequired.text = Localization.Get("win_more") + " " + remainingToUnlock;
        }
        else
        {
            // The index is -1 when the player's zone is not in the list. With "Beginner;Novice"
            // and zone "Novice", the index is 1: unlock value 1 is open, 2 is locked. The label
            // names a league only when pUnlockValue is a valid index.
            int indexOf = LeageNames.FindIndex((string names) =>
            {
                return names == UserData.pInstance.Zone;
            });
            _LockedTier.SetActive(indexOf < tournament.pUnlockValue);
            _MedalsUnlockType.SetActive(false);
            _LeagueUnlockType.SetActive(true);
            _RequiredLeagueName.text = tournament.pUnlockValue < LeageNames.Count
                ? "You need to be in " + LeageNames[tournament.pUnlockValue]
                : string.Empty;
        }

        // The trophy texture is loaded from the settings bundle under the tournament's ID; both
        // loads finish asynchronously through the callbacks below.
        SelneRa.ResourceManager.Load("tournamentsettings.unity3d/" + tournament._TournamentID, OnTrophyTextureLoaded, SelneRa.ResourceManager.ResourceType.Object);
        SelneRa.ResourceManager.Load(tournament._IconPath, OnStageTextureLoaded, SelneRa.ResourceManager.ResourceType.Object);
    }

    public void ShowBagProgress(int inTier, GameType inGameType, string inBagId)
    {
        _BagAnim.Play("Pump");
        _BagProgressTemplate.ShowProgressScreenFor(inTier, inGameType, inBagId, false);
    }

    /// <summary>
    /// Caps the won count at the required count. Example: 7 won of 5 required shows "5/5" with a
    /// full bar. A requirement of 0 gives an empty bar, avoiding a division by zero.
    /// </summary>
    public void SetBagProgress(int inTier, GameType inType)
    {
        int wonMedalsAmount = MedalSystemManager.GetAmountWonForTier(inTier, inType);
        int requiredCount = MedalSystemManager.GetRequiredAmountToUnlockBagForTier(inTier, inType);
        wonMedalsAmount = wonMedalsAmount > requiredCount ? requiredCount : wonMedalsAmount;
        string medalText = wonMedalsAmount.ToString() + "/" + requiredCount.ToString();
        _MedalStats.text = medalText;

        string bagID = UserData.pInstance.GetTierBagForMode(inTier, inType).ID;
        _BagTexture.mainTexture = UIBagController.GetBagTextureFor(bagID);
        if (requiredCount > 0)
        {
            float progress = ((float)wonMedalsAmount / requiredCount);
            _MedalProgress.value = progress;
        }
        else
        {
            _MedalProgress.value = 0;
        }
    }

    /// <summary>
    /// Applies the same capped progress as SetBagProgress, but to the progress screen's label,
    /// tweener and texture, and passes the capped medal count on to it.
    /// </summary>
    public void SetBagProgressForAnimator(int inTier, GameType inType)
    {
        int wonMedalsAmount = MedalSystemManager.GetAmountWonForTier(inTier, inType);
        int requiredCount = MedalSystemManager.GetRequiredAmountToUnlockBagForTier(inTier, inType);
        wonMedalsAmount = wonMedalsAmount > requiredCount ? requiredCount : wonMedalsAmount;
        string medalText = wonMedalsAmount.ToString() + "/" + requiredCount.ToString();
        _BagProgressTemplate._ProgressLbl.text = medalText;
        if (requiredCount > 0)
        {
            float progress = ((float)wonMedalsAmount / requiredCount);
            _BagProgressTemplate._ProgressTweener.value = progress;
        }
        else
        {
            _BagProgressTemplate._ProgressTweener.value = 0;
        }

        string bagID = UserData.pInstance.GetTierBagForMode(inTier, inType).ID;
        _BagProgressTemplate._BagTexture.mainTexture = UIBagController.GetBagTextureFor(bagID);
        _BagProgressTemplate.SetCurrentMedals(wonMedalsAmount, inTier);
    }

    /// <summary>
    /// Skipped in WithFriends mode; otherwise the card and its progress screen get the same bag
    /// texture.
    /// </summary>
    public void SetBagTexture(int inTier, GameType inType)
    {
        if (KOTournamentManager.CurrentGameType != GameType.WithFriends)
        {
            string bagID = UserData.pInstance.GetTierBagForMode(inTier, inType).ID;
            UITexture t = _BagProgressTemplate._BagTexture;
            Texture texture = UIBagController.GetBagTextureFor(bagID);
            _BagTexture.mainTexture = texture;
            t.mainTexture = texture;
        }
    }

    #region ResourceManager Callbacks
    private void OnTrophyTextureLoaded(SelneRa.ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        if (inEvent == SelneRa.ResourceEvent.COMPLETE)
        {
            _Trophy.mainTexture = inObject as Texture;
        }
        else if (inEvent == SelneRa.ResourceEvent.ERROR)
        {
            Debug.LogError("Error loading Texture :" + inURL);
        }
    }

    private void OnStageTextureLoaded(SelneRa.ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        if (inEvent == SelneRa.ResourceEvent.COMPLETE)
        {
            _StageIcon.mainTexture = inObject as Texture;
        }
        else if (inEvent == SelneRa.ResourceEvent.ERROR)
        {
            Debug.LogError("Error loading Texture :" + inURL);
        }
    }
    #endregion

    /// <summary>
    /// Passes the tournament stored by Init to the callback given in Init.
    /// </summary>
    public void OnClicked()
    {
        if (OnSelected != null)
            OnSelected(mTournamentInfo);
    }

    public void PlayTierUnlockedAnimation()
    {
        if (_TournamentUnlockAnim != null)
        {
            _TournamentUnlockAnim.Play("Show");
        }
    }

    /// <summary>
    /// The 0.4 second wait runs before the panel looks for the next tier to unlock.
    /// </summary>
    public void OnTourneyUnlockAnimDone(Anim3D inAnim, string inName)
    {
        _LockedTier.SetActive(false);
        StartCoroutine(TriggerCheckForTierAnimations());
    }

    private System.Collections.IEnumerator TriggerCheckForTierAnimations()
    {
        yield return new WaitForSeconds(0.4f);
        UiTournamentSelection.Instance.CheckForTourneyUnlockAnimations();
    }

    /// <summary>
    /// Releases the settings bundle and this card's icon path.
    /// </summary>
    public void Unload()
    {
        SelneRa.ResourceManager.Unload("tournamentsettings.unity3d", false, true);
        SelneRa.ResourceManager.Unload(mTournamentInfo._IconPath, false, true);
    }
}
