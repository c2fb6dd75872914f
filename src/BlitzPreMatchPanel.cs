/*
 * Pre-match panel that shows a countdown and turns its play and retry button clicks into
 * OnPlayClicked and OnFinishClicked events. The owner pushes the remaining time through
 * SetTimeSpan, which stores it and redraws the label.
 */
using System;
using UnityEngine;


public class BlitzPreMatchPanel : GuiPanel
{
    public UIButton playButton;
    public UIButton retryButton;
    public UILabel retryPriceLabel;
    public ItemListPanel itemList;

    public UILabel countdownLabel;
    public GameObject canPlayPanel;
    public GameObject cantPlayPanel;

    public event Action OnPlayClicked;
    public event Action OnFinishClicked;

    private TimeSpan _timeSpan;

    private void Start()
    {
        // Clicks are forwarded only from Start, so handlers added to the events before or after
        // that are both reached.
        UIEventListener.Get(playButton.gameObject).onClick += go =>
        {
            OnPlayClicked();
        };
        // The retry button raises OnFinishClicked, not a retry event of its own.
        UIEventListener.Get(retryButton.gameObject).onClick += go =>
        {
            OnFinishClicked();
        };
    }

    private void UpdateUI()
    {
        // Uses only the hour, minute and second parts of the span, each zero-padded to two digits,
        // so 1h 5m 9s becomes "01:05:09".
        string timeStr = string.Format("{0:D2}:{1:D2}:{2:D2}", _timeSpan.Hours, _timeSpan.Minutes, _timeSpan.Seconds);
        countdownLabel.text = timeStr;
    }

    public void SetData(bool canPlay, string rewardId, int retryPrice)
    {
        // Redraws the countdown from the time span stored last.
        UpdateUI();
    }

    public void SetTimeSpan(TimeSpan timeSpan)
    {
        _timeSpan = timeSpan;
        UpdateUI();
    }
}
