/*
 * Shows tournament header overlays through one instance that is created on first use: a rotating
 * top ticker, a win, lose or draw banner, a stage title and an extra-time label. Callers go
 * through the static ShowText. While the prefab bundle is loading, requests are kept in a static
 * list, and OnHeaderLoaded replays them in order once it creates the instance under the overlay
 * panels. ShowHeader routes each request by its type string to one header method. Callbacks given
 * to ShowText are chained onto one delegate that OnTextShown invokes. OnTickerShown restarts the
 * ticker, with a new random message unless a fixed key was shown.
 */
using System;
using UnityEngine;
using Debug = SelneRa.CGDebug;
using Object = UnityEngine.Object;
using SelneRa;
using System.Collections.Generic;

public class HeaderTextManager : GuiPanel
{
	/// <summary>
	/// Bundle loaded by the first ShowText that finds no instance, and unloaded again in OnDestroy.
	/// </summary>
	public const string BundlePath = "headertext.unity3d/PfHeaderTextManager";
	
	/// <summary>
	/// Type strings matched by ShowHeader; any other type still shows the panel but changes no
	/// header.
	/// </summary>
	public const string TopTicker = "TopTicker";
	public const string MatchResults = "MatchResults";
	public const string ExtraTime = "ExtraTime";
	public const string TournamentStage = "TournamentStage";

    /// <summary>
    /// Localization keys that ShowStageTitle uses in place of the stage enum names.
    /// </summary>
    public string _QuarterFinalKey;
    public string _SemiFinalKey;
    public string _FinalKey;

	public CGWidget _TopTicker;
	public CGWidget _MatchResults;
    public CGWidget _StageTitle;
    public CGWidget _ExtraTime;
    public UILabel _TickerText;
    public UILabel _Win;
    public UILabel _Lose;
    public UILabel _Tie;
    public Anim3D _TickerAnim;
    public Anim3D MatchResultsHeader;
    public GameObject _WinnerParticles;

    /// <summary>
    /// Stays null until a bundle load completes; ShowText uses that null to decide whether to start
    /// a load.
    /// </summary>
    private static HeaderTextManager mInstance;
    /// <summary>
    /// Chains every callback passed to ShowText, so one OnTextShown call invokes all of them with
    /// the same type string.
    /// </summary>
    private Action<string> OnTextShownCallback;
    /// <summary>
    /// Static so that requests made before any instance exists survive until OnHeaderLoaded drains
    /// them.
    /// </summary>
    private static List<HeaderData> mQueuedTexts = new List<HeaderData>();
    /// <summary>
    /// Index of the last random ticker key; it starts at -1 so that the first random pick is never
    /// rejected as a repeat.
    /// </summary>
    private int mTickerIndex = -1;
	private string[] mTickerTextKeys;

    /// <summary>
    /// Set once a specific ticker key is shown; after that OnTickerShown replays that text instead
    /// of drawing random keys, and the shown code never clears it.
    /// </summary>
    private bool mIsFixedTicker;
	
	/// <summary>
	/// True from the start of the bundle load until it completes or fails, so later requests only
	/// queue and no second load starts.
	/// </summary>
	private static bool mIsLoadingUi;

    #region Data
    public class HeaderData
    {
        public string _HeaderType;
        public string _Text;
        public Action<string> Callback;

        public HeaderData(string type, string text, Action<string> callback)
        {
            _HeaderType = type;
            _Text = text;
            Callback = callback;
        }
    }
    #endregion
    protected override void Awake()
    {
        base.Awake();
        // Splitting on commas always yields at least one entry, even for an empty string; for
        // example, "a,b" gives two ticker keys.
        string cutSceneTickers = GameDataConfig.GetString("CutSceneTickers", "ticker1");
        mTickerTextKeys = cutSceneTickers.Split(new char[] { ',' });
    }

    /// <summary>
    /// Takes one of three paths: queue while a load is running, start the load and queue when there
    /// is no instance yet, or show the header at once.
    /// </summary>
    public static void ShowText(string type, string text, Action<string> callback = null)
	{
		if (mIsLoadingUi)
		{
			HeaderData headerData = new HeaderData(type, text, callback);
			mQueuedTexts.Add(headerData);
		}
		else if(mInstance == null)
		{
			// Set before Load is called, so any request that arrives while loading goes to the
			// first branch.
			mIsLoadingUi = true;
			
            HeaderData headerData = new HeaderData(type, text, callback);
            mQueuedTexts.Add(headerData);

            ResourceManager.Load(BundlePath, OnHeaderLoaded, ResourceManager.ResourceType.Object);
        }
        else
        {
            mInstance.ShowHeader(type, text);
            // The callback is added after the header is shown; a null callback adds nothing to the
            // chain.
            mInstance.OnTextShownCallback += callback;
        }
    }

    public static void HideUi()
    {
        if (mInstance != null)
        {
            // Only hides the panel; the instance and its callback chain are kept.
            mInstance.Hide(true);
        }
    }

    private static void OnHeaderLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
		{
			mInstance = Utilities.Instantiate<HeaderTextManager>(inObject, "TournamentHeader", 
			                                  GuiManager.Instance._OverlayPanels.transform);
	        
	        // Replays requests in arrival order, so a later request of the same type overwrites
	        // the text of an earlier one.
	        for (int i = 0; i < mQueuedTexts.Count; i ++)
			{
				mInstance.ShowHeader(mQueuedTexts[i]._HeaderType, mQueuedTexts[i]._Text);
				mInstance.OnTextShownCallback += mQueuedTexts[i].Callback;
			}
			
			mQueuedTexts.Clear();
			
			// Cleared only after the queue is emptied, so calls that arrive afterwards go straight
			// to the instance.
			mIsLoadingUi = false;
        }
        else if (inEvent == ResourceEvent.ERROR)
		{
			Debug.LogError("Tournament Header failed to load.");
			
			// On error the queued requests stay in the list; the next ShowText finds no instance,
			// starts a new load, and they are replayed with it.
			mIsLoadingUi = false;
		}
    }

    private void ShowHeader(string type,string inText)
    {
        // The panel is shown before the switch, so an unmatched type still makes it visible.
        Show(true);
		
		switch (type)
		{
		case TopTicker:
                UpdateTicker(inText);
                break;
		case MatchResults:
                ShowMatchResults(inText);
                break;
		case TournamentStage:
                ShowStageTitle(inText);
                break;
			case ExtraTime:
				ShowExtraTime(inText);
				break;
        }
    }

    #region Headers

	/// <summary>
	/// Updates the ticker.
	/// </summary>
	/// <param name="tickerTextKey">If the key is NULL, it will show a random message</param>
    private void UpdateTicker(string tickerTextKey)
    {
        if (string.IsNullOrEmpty(tickerTextKey))
        {
            int randomTicker;

            // Redraws until the index differs from the last one, unless there is only one key;
            // with three keys and a last index of 1, a draw of 1 repeats and a draw of 2 is kept.
            do
            {
                randomTicker = UnityEngine.Random.Range(0, mTickerTextKeys.Length);
            } while (randomTicker == mTickerIndex && mTickerTextKeys.Length > 1);

            mTickerIndex = randomTicker;
            // The localized ticker text is a format string whose {0} receives the combo booster's
            // stat percentage.
            _TickerText.text = string.Format(Localization.Get(mTickerTextKeys[mTickerIndex]), SelneRa.SoccerHeroes.Gameplay.Booster.BoosterManager.GetRuleSetFor(PowerupType.ComboBooster)._PercentageIncreaseInStat.ToString());
        }
        else
        {
            mIsFixedTicker = true;
            _TickerText.text = Localization.Get(tickerTextKey);
        }

        _TopTicker.gameObject.SetActive(true);
		_TickerAnim.PlayAnim();
    }

    /// <summary>
    /// Either draws a new random message or replays the fixed one, depending on mIsFixedTicker.
    /// </summary>
    public void OnTickerShown()
    {
        if (!mIsFixedTicker)
        {
            UpdateTicker(string.Empty);
        }
        else
        {
            _TickerAnim.PlayAnim();
        }
    }

    private void ShowMatchResults(string inText)
    {
        string resultKey;

		// Compares the incoming text with the localized strings, not with the keys, so any other
		// text, including null, falls through to the draw banner.
		if (inText == Localization.Get("youWin"))
        {
			resultKey = "youWin";
			_Win.text = Localization.Get(resultKey);
            // Only the win branch changes the particles; the lose and draw branches leave them as
            // they were.
            _WinnerParticles.SetActive(true);
            _Win.gameObject.SetActive(true);
            _Lose.gameObject.SetActive(false);
            _Tie.gameObject.SetActive(false);
            AudioController.PlaySFX("Stage_Win");
		}
		else if (inText == Localization.Get("you_lose"))
		{
			resultKey = "you_lose";
			_Lose.text = Localization.Get(resultKey);
			_Win.gameObject.SetActive(false);
			_Lose.gameObject.SetActive(true);
			_Tie.gameObject.SetActive(false);
            AudioController.PlaySFX("Stage_Lose");
		}
		else
		{
			resultKey = "matchDraw";
			_Tie.text = Localization.Get(resultKey);
			_Win.gameObject.SetActive(false);
			_Lose.gameObject.SetActive(false);
			_Tie.gameObject.SetActive(true);
		}
		
		_MatchResults.gameObject.SetActive(true);
        MatchResultsHeader.Play("Show");
		
		// Hides the ticker and the stage title so that only the result banner remains.
		if (_TopTicker.gameObject.activeInHierarchy)
		{
			_TopTicker.gameObject.SetActive(false);
		}

        if (_StageTitle.gameObject.activeInHierarchy)
        {
            _StageTitle.gameObject.SetActive(false);
        }
    }

	private void ShowStageTitle(string inText)
    {
        _StageTitle.gameObject.SetActive(true);

        // Enum names are swapped for the inspector keys, for example "Final" becomes _FinalKey;
        // any other text is used directly as a localization key.
        if (inText == TournamentStages.Final.ToString())
        {
            inText = _FinalKey;
        }
        else if (inText == TournamentStages.SemiFinal.ToString())
        {
            inText = _SemiFinalKey;
        }
        else if (inText == TournamentStages.QuarterFinal.ToString())
        {
            inText = _QuarterFinalKey;
        }

        _StageTitle.SetText(Localization.Get(inText).ToUpper(), true);
    }

    #endregion
    private void ShowExtraTime(string text)
    {
        // The extra-time text is shown as given, without localization.
        _ExtraTime.SetText(text, true);
        _ExtraTime.gameObject.SetActive(true);
    }
	
	#region Event Handlers
	
	public void OnTextShown(string type)
	{
		if(OnTextShownCallback != null)
		{
			OnTextShownCallback(type);
		}
	}
	#endregion // Event Handlers

	#region Unity Disposal
	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Releases the bundle that ShowText loaded.
		ResourceManager.Unload(BundlePath, false);
	}
	#endregion // Unity Disposal
}
