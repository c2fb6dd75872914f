using UnityEngine;
using SelneRa;

/// <summary>
/// The bar under the main menu: back, locker room, ball store and challenges, with badges for new
/// items not yet seen and for pending challenges. It lives in the scene.
/// </summary>
public class UiBottomBar : GuiSingleton<UiBottomBar>
{
	private const string VisitedLockerRoomKey = "VisitedLockerRoom";
	private const string VisitedBallStoreKey = "VisitedBallStore";

	public UIButton _LockerRoomButton;
	public UIButton _BallStoreButton;
	public GameObject _LockerRoomNew;
	public GameObject _BallStoreNew;
	public UILabel _ChallengesCount;
	public Anim3D _ShowGiftsAnim;

	/// <summary>
	/// Set when a match was played; the next showing refreshes the badges.
	/// </summary>
	[HideInInspector]
	public bool _MatchPlayed = false;

	private int mChallengesCount = 0;

	/// <summary>
	/// False while the locker room holds items the player has not seen since they arrived; kept
	/// in PlayerPrefs.
	/// </summary>
	public static bool pVisitedLockerRoom
	{
		get { return PlayerPrefs.GetInt(VisitedLockerRoomKey, 1) == 1; }
		set { SetFlag(VisitedLockerRoomKey, value); }
	}

	/// <summary>
	/// False while the ball store holds ball cards the player has not seen since they arrived.
	/// </summary>
	public static bool pVisitedBallStore
	{
		get { return PlayerPrefs.GetInt(VisitedBallStoreKey, 1) == 1; }
		set { SetFlag(VisitedBallStoreKey, value); }
	}

	private static void SetFlag(string inKey, bool inValue)
	{
		PlayerPrefs.SetInt(inKey, inValue ? 1 : 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Pending challenges; the badge shows while there are any.
	/// </summary>
	public int pChallengesCount
	{
		get { return mChallengesCount; }
		set
		{
			mChallengesCount = Mathf.Max(0, value);
			if (_ChallengesCount != null)
			{
				_ChallengesCount.text = mChallengesCount.ToString();
				_ChallengesCount.gameObject.SetActive(mChallengesCount > 0);
			}
		}
	}

	/// <summary>
	/// Shows the new-item badges from the visited flags.
	/// </summary>
	public static void RefreshItemsHistoryCount()
	{
		if (HasInstance())
		{
			Instance.RefreshBadges();
		}
	}

	protected override void Awake()
	{
		if (_LockerRoomButton != null)
		{
			EventDelegate.Add(_LockerRoomButton.onClick, OnClickLockerRoom);
		}
		if (_BallStoreButton != null)
		{
			EventDelegate.Add(_BallStoreButton.onClick, OnClickBallStore);
		}
		if (_BackButton != null)
		{
			EventDelegate.Add(_BackButton.onClick, OnClickBack);
		}
		base.Awake();
	}

	protected override void OnShown()
	{
		base.OnShown();
		_MatchPlayed = false;
		RefreshBadges();
		pChallengesCount = mChallengesCount;
	}

	private void RefreshBadges()
	{
		if (_LockerRoomNew != null)
		{
			_LockerRoomNew.SetActive(!pVisitedLockerRoom);
		}
		if (_BallStoreNew != null)
		{
			_BallStoreNew.SetActive(!pVisitedBallStore);
		}
	}

	/// <summary>
	/// The flag is set after the state change, so the locker room still sees an unseen visit
	/// while it opens.
	/// </summary>
	public void OnClickLockerRoom()
	{
		UiMainMenu.HideMainMenu(true);
		DalvarenFSM.pInstance.ChangeState("Locker Room");
		pVisitedLockerRoom = true;
		RefreshBadges();
	}

	public void OnClickBallStore()
	{
		pVisitedBallStore = true;
		RefreshBadges();
		UiShop.ShowUi("Balls", string.Empty);
	}

	/// <summary>
	/// Back from a screen opened over the menu returns to the "MainMenu" state.
	/// </summary>
	public void OnClickBack()
	{
		if (DalvarenFSM.pInstance != null && DalvarenFSM.pInstance.current != null && DalvarenFSM.pInstance.current.name != "MainMenu")
		{
			DalvarenFSM.pInstance.ChangeState("MainMenu");
		}
	}
}
