using System;
using static SelneRa.WSMessaging;
using SelneRa;
using UnityEngine.Networking;
using UnityEngine;

/// <summary>
/// This Message item is instatiated based on data obtained from WSMessaging.
/// </summary>

public class UiMessageItem : MonoBehaviour
{
    /// <summary>
    /// Reference to the Message in the Message card
    /// </summary>
    public UILabel _Message;
    /// <summary>
    /// Button message that is shown in the Message card
    /// </summary>
    public UILabel _ButtonText;
    private SegmentData mSegmentData;
    /// <summary>
    /// Icon to be displayed on the Message card
    /// </summary>
    public UITextureDownloader _Icon;

    /// <summary>
    /// Use this method to set the message title, image and data url
    /// </summary>
    /// <param name="segmentData">Segment data.</param>
    internal void Init(SegmentData segmentData)
    {
        mSegmentData = segmentData;
       _Message.text = segmentData.GetMessage();
       _ButtonText.text = segmentData.buttonText;
       _Icon.pUrl = segmentData.imageURL;
    }

    /// <summary>
    /// On click view will redirect the user to the URl specified if the message has URL attached
    /// </summary>
    public void OnClickView()
    {
        if (mSegmentData.messageType == MessageType.Redirect)
        {
            Application.OpenURL(mSegmentData.userData);
        }
        var _uiInboxInstance = GuiSingleton<UiInbox>.Instance;
        // The message id is stored as a PlayerPrefs key so OnGetMessages skips this message on
        // later loads; the stored value itself is never read.
        PlayerPrefs.SetInt(mSegmentData.id, 1);
        gameObject.SetActive(false);
        // Reposition runs after SetActive(false) so the grid closes the gap this card leaves,
        // since Destroy only takes effect at the end of the frame.
        _uiInboxInstance._MessagePanel._Grid.Reposition();
        // The inbox count is decremented here rather than recounted, so it stays correct only if
        // every shown card was counted once when added.
        _uiInboxInstance._CurrentMessageCount--;
        _uiInboxInstance.UpdateMessagesCount(_uiInboxInstance._CurrentMessageCount);
        Destroy(gameObject);
    }
}
/// <summary>
/// This is the Message card where messages and sales promos will be shown the the messages tab.
/// </summary>
public class UiMessages : GuiPanel
{
    /// <summary>
    /// Template for the Update Notification, which will be shown if a new version is available
    /// </summary>
    public GameObject _UpdateTemplate;
    /// <summary>
    /// Sales promo template tab, which will be cloned and nsahpw ubthe MEssage card on the Messages tab
    /// </summary>
    public GameObject _SalePromoTemplate;
    /// <summary>
    /// Message item, which is instantiated once for each message obtained after requesting via WSMessaging 
    /// </summary>
    public UiMessageItem _MessagesTemplete;
    /// <summary>
    /// Grid where all the message IItems are shown
    /// </summary>
    public UIGrid _Grid;
    /// <summary>
    /// Card for the Message Card
    /// </summary>
    public UIScrollView _ScrollView;
    /// <summary>
    /// If update is available, this label will be highlighted to notify user that update is available
    /// </summary>
    public UILabel _UpdateVersion;
    private VersionUpdateInfo mUpdateInfo;

    /// <summary>
    /// Reference to the sales promo template, which will be shown in the Message card if there is any upcoming sales event or currently a sales event is in progress.
    /// </summary>
    public SalesPromoMessages _SalesPromoMessagesTemplate;
    private GameObject mSalePromoItem;

    /// <summary>
    /// Runs each time the panel is shown: relays out the grid and resets the scroll view after a
    /// short delay so it measures the laid-out content.
    /// </summary>
    void OnEnable()
    {
        _Grid.Reposition();
        _ScrollView.Invoke("ResetPosition", 0.2f);
        if (UiStageSelection.Instance != null)
        {
            UiStageSelection.HideStageSelection();
        }
    }

    void Start()
    {
        // The update card and sale card are added before the message request, so they are placed
        // in the grid ahead of server messages as long as the grid keeps insertion order.
        CheckForUpdate();
        CheckForSale();
        WSMessaging.GetMessages(OnGetMessages, null);
    }

    /// <summary>
    /// Use WSMessaging to create message card instances which will be shown in the Messages card on inbox
    /// </summary>
    /// <param name="inEvent">In event.</param>
    /// <param name="inData">In data.</param>
    /// <param name="inUserData">In user data.</param>
    void OnGetMessages(WebServiceEvent inEvent, string inData, object inUserData)
    {
        // Progress callbacks carry no data; only COMPLETE is parsed, and error events are silently
        // ignored.
        if (inEvent == WebServiceEvent.PROGRESS)
        {
            return;
        }
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            // A malformed reply is logged and leaves the inbox without server messages instead of
            // breaking Start.
            try
            {
                CGDebug.Log(inData);
                SegmentData[] _result = inData.FromJson<SegmentData[]>();
                for (int j = 0; j < _result.Length; j++)
                {
                    // Messages already opened through OnClickView have their id saved in
                    // PlayerPrefs and are skipped.
                    if (PlayerPrefs.HasKey(_result[j].id))
                    {
                        continue;
                    }
                    // The name uses the index in the server array, so skipped messages leave gaps
                    // such as "Message-0", "Message-2".
                    UiMessageItem _item = Utilities.Instantiate<UiMessageItem>(_MessagesTemplete.gameObject, "Message-" + j,
                        _Grid.transform);
                    // The template is kept inactive in the scene; each clone has to be activated.
                    _item.gameObject.SetActive(true);
                    _item.Init(_result[j]);
                }
                if(_result.Length > 0)
                _Grid.Reposition();
            }
            catch (Exception _ex)
            {
                CGDebug.LogException(_ex);
            }
        }
    }

    /// <summary>
    /// Create an instance of a sales promo card where all the sale info is shown.
    /// </summary>
    void CheckForSale()
    {
        // The card is added even when pSalePromoItem is null, in which case the template keeps
        // whatever text it last had.
        if (SalePromoManager.IsSalePromoAvailable())
        {
            if (SalePromoManager.pSalePromoItem != null)
            {
                _SalesPromoMessagesTemplate._SaleName.text = SalePromoManager.pSalePromoItem.GetTitle();
                _SalesPromoMessagesTemplate._Discount.text = SalePromoManager.pSalePromoItem._Discount + "%";
                _SalesPromoMessagesTemplate._Downloader.pUrl = SalePromoManager.pSalePromoItem._IconPath;
            }
            mSalePromoItem = GameObject.Instantiate(_SalePromoTemplate, _Grid.transform, true);
            mSalePromoItem.SetActive(true);
            mSalePromoItem.name = "Sale Promo";
            _Grid.Reposition();
        }
    }

    void CheckForUpdate()
    {
        mUpdateInfo = null;
        // mUpdateInfo is reset first because the check fills it by ref only when a newer version
        // exists.
        if (ProductVersionController.IsNewVersionAvailable(ref mUpdateInfo, true))
        {
            _UpdateVersion.text = string.Format(Localization.Get("update_available"), mUpdateInfo.Version.ToString());
            GameObject _go = GameObject.Instantiate(_UpdateTemplate, _Grid.transform, true);
            _go.SetActive(true);
            _go.name = "Update Notification";
            _Grid.Reposition();
        }
    }

    /// <summary>
    /// Listener is added in OnClickShowSale; once the sale ends it removes itself and hides the
    /// sale card. Null checks cover the panel having been torn down meanwhile.
    /// </summary>
    void OnSalePromoEvent(bool isAvailable)
    {
        if (!isAvailable)
        {
            SalePromoManager.RemoveListener(OnSalePromoEvent);
            if (mSalePromoItem != null)
            {
                mSalePromoItem.SetActive(false);
            }
            if (_Grid != null)
            {
                _Grid.Reposition();
            }
        }
    }

    /// <summary>
    /// OnClick, the purchase panel is opened, from which the sale purchase can be made by the user.
    /// </summary>
    public void OnClickShowSale()
    {
        SalePromoPanel.ShowSalePromoPanel(false);
        SalePromoManager.AddListener(OnSalePromoEvent);
        // Saves the sale id so this sale counts as viewed; this is skipped when pSalePromoItem
        // is null when the button is clicked.
        if (SalePromoManager.pSalePromoItem != null)
        {
            PlayerPrefs.SetString("SalePromoViewed", SalePromoManager.pSalePromoItem._SaleId);
        }
        GuiSingleton<UiInbox>.Instance.UpdateMessagesCount(0);
    }

    /// <summary>
    /// OnClick, the user is redirected to the specified URL to download the newest version.
    /// </summary>
    public void OnUpdateClicked()
    {
        // Looks up the current platform's entry from config again instead of reusing the result
        // from CheckForUpdate.
        mUpdateInfo = Array.Find(ProductConfig.pInstance.PlatformVersions, (e) => e.PlatformName == PlatformUtilities.GetCurrentPlatform());
        if (mUpdateInfo != null)
        {
            Application.OpenURL(mUpdateInfo.UpdateURL);
            // The stored version marks this update as seen, and the inbox badge is then cleared.
            PlayerPrefs.SetString("AppUpdateChecked", mUpdateInfo.Version);
            GuiSingleton<UiInbox>.Instance.UpdateMessagesCount(0);
        }
    }

    public override void Hide(bool animate = true)
    {
        base.Hide(animate);
        // destroy all the message objects.
        if (_Grid != null)
        {
            // Children are detached before DestroyImmediate so childCount falls on every pass;
            // otherwise the loop would keep reading the same child. This also removes the update
            // and sale cards, which only Start adds again.
            while (_Grid.transform.childCount > 0)
            {
                Transform _child = _Grid.transform.GetChild(0);
                _child.parent = null;
                DestroyImmediate(_child.gameObject);
            }
        }
    }
}
