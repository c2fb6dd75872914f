/*
 * Wraps the Facebook Unity SDK in one persistent MonoBehaviour that the rest of the game reaches
 * through the static Instance. A login runs through OnLoginCallback, which connects the access
 * token to the game's web service and then starts the profile, app-request and currency fetches.
 * The profile callback then fetches game friends and invitable friends, which fill the cached
 * lists exposed by the properties. Most SDK calls hand their result to a private callback that
 * logs, usually shows a popup on failure, applies the UnLinkFBAccount rule to the error text and
 * raises the matching public event. Gift cooldowns are kept in memory, and recent invite times are
 * kept as JSON in PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SelneRa.UI;
using SelneRa.SoccerHeroes.BagSlot.UI;
using Facebook.Unity;
using Facebook.MiniJSON;

namespace SelneRa.Facebook
{
    /// <summary>
    /// Survives scene loads. The first instance to wake becomes Instance and later copies destroy
    /// themselves, so all cached lists and event subscriptions live on a single object.
    /// </summary>
    public class FacebookManager : MonoBehaviour
    {

        /// <summary>
        /// Compared with the data field of incoming app requests; only a request whose data is
        /// exactly this text is read with isAccepted set.
        /// </summary>
        public const string SEND_REQUEST_DATA = "TAKE_ENERGY";
        /// <summary>
        /// Data tag attached to the energy requests sent by RequestGiftFormFbFriends. It differs
        /// from SEND_REQUEST_DATA, so those requests read back with isAccepted false.
        /// </summary>
        public const string GET_REQUEST_DATA = "GET_REQUEST_DATA";

        /// <summary>
        /// Set once in Awake by the first instance. Static helpers such as ShareLink,
        /// GetAdjustedCurrency and OnGetAppLink dereference it.
        /// </summary>
        public static FacebookManager Instance;

        /// <summary>
        /// OnGetFriendsCallback replaces this list with a new one instead of clearing it, so a
        /// reference taken earlier through GameFriends keeps the previous list.
        /// </summary>
        private List<User> mGameFriends = new List<User>();
        /// <summary>
        /// OnGetInvitableFriendsCallback clears this list and the invitable list, then refills both
        /// with the same User objects. Only the invitable list is then filtered for recent invites
        /// and sorted.
        /// </summary>
        private List<User> mNonGameFriends = new List<User>();
        private List<User> mInvitableFriends = new List<User>();
        /// <summary>
        /// Holds only requests whose application id equals FB.AppId. OnReadFBRequestCallback
        /// rebuilds it, and the Delete methods prune it locally before the server replies.
        /// </summary>
        private List<Request> mRequestList = new List<Request>();
        /// <summary>
        /// Built by OnGetUserCallback and null until the first profile reply. GetGameFriendIDs and
        /// the name lookups check for that.
        /// </summary>
        private User mCurrentUser;
        /// <summary>
        /// Maps a friend id to the Unix time, in seconds, when the next gift is allowed; it is held
        /// in memory only.
        /// </summary>
        private Dictionary<string, long> mRecentGifts = new Dictionary<string, long>();
        /// <summary>
        /// The inner currency object of the me?fields=currency reply, or null until that call
        /// succeeds; the conversion helpers read it.
        /// </summary>
        private Dictionary<string, object> mCurrencyInfo;
        /// <summary>
        /// Copied from the last login result so callers can tell a user cancel apart from a failed
        /// login.
        /// </summary>
        private bool mLoginCancelled = false;
        private string mHeartID = "YOUR_FB_HEARTS_OBJECT_ID";

        /// <summary>
        /// Static snapshot of the recipients passed to InviteFriends, which OnInviteFriendCallback
        /// reads and then clears. A second InviteFriends call before that callback replaces it.
        /// </summary>
        private static List<User> tempList = null;

        /// <summary>
        /// PlayerPrefs key for a JSON object that maps a picture-derived id to the Unix time, in
        /// seconds, of the last invite.
        /// </summary>
        public const string mRecentInvitedFriendsKey = "RecentInvitedFriends";
        /// <summary>
        /// Read permissions requested by Login, and therefore also by makeCallWithReadPermission.
        /// </summary>
        public static List<string> mFBPermissions = new List<string>() { "public_profile", "email", "user_friends" };

        #region Properties

        public List<User> GameFriends
        {
            get { return mGameFriends; }
        }

        public List<User> NonGameFriends
        {
            get { return mNonGameFriends; }
        }

        public List<User> InvitableFriends
        {
            get { return mInvitableFriends; }
        }

        public List<Request> pRequestList
        {
            get { return mRequestList; }
        }

        public bool pLoginCancelled
        {
            get { return mLoginCancelled; }
        }

        public string pHeartsID
        {
            get { return mHeartID; }
        }

        /// <summary>
        /// True only when ConnectivityMonitor reports a connection and the SDK holds a login, so an
        /// offline session reads as logged out.
        /// </summary>
        public static bool pIsLoggedIn
        {
            get { return ConnectivityMonitor.pIsInternetAvailable && FB.IsLoggedIn; }
        }

        public static User pCurrentUser
        {
            // Null-safe static access; it returns null when no manager has awoken or when the
            // profile has not loaded yet.
            get { return Instance == null ? null : Instance.mCurrentUser; }
        }

        #endregion

        #region Monobehaviour

        /// <summary>
        /// Instance is assigned before FB.Init is called. A duplicate manager destroys its own
        /// GameObject and subscribes to nothing.
        /// </summary>
        public void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                if (!FB.IsInitialized)
                {
                    // The Init callback only logs the login state once the SDK reports ready.
                    FB.Init(Init);
                }
                // The handler only unsubscribes itself, so this subscription lasts until the first
                // OnReady raise.
                GameDataConfig.OnReady += OnGameDataConfigReady;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public static bool HavePublishActions
        {
            // Short-circuits on pIsLoggedIn, so the token's permission list is read only during a
            // login. The result is true when publish_actions is among the granted permissions.
            get { return pIsLoggedIn && (AccessToken.CurrentAccessToken.Permissions as List<string>).Contains("publish_actions") ? true : false; }
        }

        /// <summary>
        /// The callback of the matching SDK or web-service call raises each event, mostly with a
        /// success flag. Login, GetUserData, GetFriends and OnFBConnect add their argument as a
        /// subscriber that stays after use.
        /// </summary>
        public event Action<bool> OnLogin;
        public event Action<bool> OnSync;
        public event Action<bool> OnShare;
        public event Action<bool> OnGetInvitableFriends;
        public event Action<bool> OnSendAppInvites;
        public event Action OnLogout;
        public event Action<bool> OnGetFriends;
        public event Action<bool> OnReadRequests;
        public event Action<bool> OnReadGiftsState;
        public event Action<bool> OnSendRequest;
        public event Action<bool> OnDeleteFinishedRequest;
        public event Action<int> OnInviteFriends;
        public event Action<bool, int> OnInviteFriend;
        public event Action<User> OnGetUserData;
        public event Action<Texture> OnUserPictureLoaded;

        #endregion

        #region Public Functions

        public void GetCurrencyInfo()
        {
            // OnGetCurrencyInfo parses the reply. Until it succeeds, the conversion helpers fall
            // back to dollar amounts.
            FB.API("me?fields=currency", HttpMethod.GET, OnGetCurrencyInfo);
        }

        /// <summary>
        /// Returns the price in the user's set currency
        /// </summary>
        /// <param name="priceInDollars"></param>
        /// <returns></returns>
        public static double GetAdjustedCurrency(double priceInDollars)
        {
            // All three checks are needed because the currency info arrives asynchronously after
            // login. Example: with usd_exchange_inverse at 70, a price of 0.99 returns 69.3.
            if (Instance != null && Instance.mCurrencyInfo != null && Instance.mCurrencyInfo.ContainsKey("usd_exchange_inverse"))
            {
                return priceInDollars * (double)Instance.mCurrencyInfo["usd_exchange_inverse"];
            }
            // Without currency info, the dollar amount is returned unchanged after an error log,
            // so callers always get a number.
            CGDebug.LogError("Either instance or mCurrencyInfo is null, returning default value", CGDebug.Mask.None);
            return priceInDollars;
        }

        /// <summary>
        /// Returns the price in the user's set currency with his currency symbol
        /// </summary>
        /// <param name="priceInDollars"></param>
        /// <returns></returns>
        public static string GetAdjustedCurrencyWithSymbol(double priceInDollars)
        {
            string symbol = string.Empty;
            // Conversion runs first, so the amount is already in local units. The 00.00 format
            // pads to two integer digits, e.g. 69.3 becomes 69.30 and 1.5 becomes 01.50.
            string price = GetAdjustedCurrency(priceInDollars).ToString("00.00");
            // When Instance or the currency info is missing, the symbol stays empty and the result
            // is the price text alone.
            if (Instance != null && Instance.mCurrencyInfo != null)
            {
                if (Instance.mCurrencyInfo.ContainsKey("user_currency"))
                {
                    symbol = (string)Instance.mCurrencyInfo["user_currency"];
                }
                // Config string of CODE=symbol pairs separated by semicolons; the default shown
                // here is used when the key is absent.
                string rawSymbols = GameDataConfig.GetString("CurrencySymbols", "USD=$;INR=₹;EUR=€;GBP=£");
                string[] list = rawSymbols.Split(';');
                // Picks the first pair that contains the code, e.g. INR matches INR=₹ and the part
                // after '=' gives ₹. When no pair matches, Find returns null and the result is
                // just the price.
                symbol = Array.Find(list, (e) => { return e.Contains(symbol);});
                if (!string.IsNullOrEmpty(symbol))
                    symbol = symbol.Split('=')[1];
            }
            return symbol + price;
        }

        public static void ShareLink(int level, int score, string description)
        {
            // The localized text's {LEVEL} and {SCORE} placeholders are replaced, e.g. "Level
            // {LEVEL}: {SCORE}" with 3 and 1200 gives "Level 3: 1200".
            string title = Localization.Get("fb_Share_text");
            title = title.Replace("{LEVEL}", level.ToString());
            title = title.Replace("{SCORE}", score.ToString());

            ShareLink(title, description);
        }

        /// <summary>
        /// Instance must exist, because the result goes to Instance.HandleResult, which shows
        /// failure popups and raises OnShare.
        /// </summary>
        public static void ShareLink(string title, string description)
        {
            string shareUrlKey = "FBShareUrl";
            string shareUrl = GameDataConfig.GetString(shareUrlKey, "http://www.studio.example");
            string shareIcon = GameDataConfig.GetString("FBShareIcon", "https://cdn.studio.example/SoccerHeroes/FBIcons/SoccerHeroes_1200x630.jpg");
            CGDebug.Log("shareIcon : " + shareIcon, CGDebug.Mask.Facebook);
            CGDebug.Log("shareURl : " + shareUrl, CGDebug.Mask.Facebook);
            CGDebug.Log("Sharing : Link : " + shareUrl + ", Desc : " + description + ", Titile : " + title, CGDebug.Mask.Facebook);
            // Both config values go through new Uri, so a value that is not an absolute URI throws
            // before the share dialog is requested.
            FB.ShareLink(new Uri(shareUrl),
                          title,
                          description,
                          new Uri(shareIcon),
                          Instance.HandleResult);
        }

        /// <summary>
        /// The callback is added to OnLogin and not removed here, so it also fires on later login
        /// outcomes. OnLogin(true) is raised only after the game-server connect in OnFBConnect
        /// completes.
        /// </summary>
        public void Login(Action<bool> callback = null)
        {
            if (callback != null)
            {
                OnLogin += callback;
            }
            FB.LogInWithReadPermissions(mFBPermissions, OnLoginCallback);
        }

        public void Logout()
        {
            // Logs out of the SDK and raises OnLogout at once; cached friends, requests and
            // mCurrentUser are left as they are.
            FB.LogOut();
            if (OnLogout != null)
            {
                OnLogout();
            }
        }


        /// <summary>
        /// The reply handler also calls GetFriends and GetInvitableFriends, so every profile fetch
        /// refreshes both friend lists.
        /// </summary>
        public void GetUserData(Action<User> inCaller)
        {
            if (inCaller != null)
            {
                OnGetUserData += inCaller;
            }
            FB.API("me?fields=id,email,first_name,last_name,picture,birthday,gender", HttpMethod.GET, OnGetUserCallback);
        }

        public void GetFriends(Action<bool> inCallback)
        {
            if (inCallback != null)
            {
                OnGetFriends += inCallback;
            }
            // '&' separates limit and fields inside the query string.
            FB.API("me/friends?limit=1000&fields=id,first_name,last_name,picture,scores", HttpMethod.GET, OnGetFriendsCallback);
        }

        // returns Only Game friends IDs
        public List<string> GetGameFriendIDs(bool addSelf = false)
        {
            // A fresh list is built on each call, so callers may change it without touching
            // mGameFriends.
            List<string> friendIDs = new List<string>();

            foreach (var fb in mGameFriends)
            {
                friendIDs.Add(fb.ID);
            }

            // When the profile has not loaded, the id comes from the current access token instead;
            // this path expects a login to exist.
            if (addSelf)
            {
                if (mCurrentUser != null)
                {
                    friendIDs.Add(mCurrentUser.ID);
                }
                else
                {
                    friendIDs.Add(AccessToken.CurrentAccessToken.UserId);
                }
            }
            return friendIDs;
        }

        // returns game friends as well as non game friends
        public List<string> GetAllFriendIDs()
        {
            // Game friends come first, then non-game friends; the two lists are joined without
            // removing duplicates.
            List<string> allFriendIDs = new List<string>();
            foreach (var fb in mGameFriends)
            {
                allFriendIDs.Add(fb.ID);
            }
            foreach (var fb in mNonGameFriends)
            {
                allFriendIDs.Add(fb.ID);
            }
            return allFriendIDs;
        }


        /// <summary>
        /// Wraps the single id in a list and reuses the multi-recipient request.
        /// </summary>
        public void RequestGiftFormFriend(string friendID)
        {
            RequestGiftFormFbFriends(new List<string>() { friendID });
        }

        public void RequestGiftFormFbFriends(List<string> recipients)
        {
            // Builds a comma-terminated id string for the log only, e.g. "a,b," for two
            // recipients.
            string printRec = string.Empty;
            foreach (var rec in recipients)
                printRec += rec + ",";
            CGDebug.Log("Requesting from : " + printRec, CGDebug.Mask.Facebook);

            // The request data is GET_REQUEST_DATA, so the read path sees these requests with
            // isAccepted false. The result raises OnSendRequest.
            FB.AppRequest(Localization.Get("energy_request_msg"), recipients.ToArray(), null, null, null, GET_REQUEST_DATA, Localization.Get("energy_request_title"), OnSendFBRequestCallback);
        }


        /// <summary>
        /// Checks only that the id is present, not the stored time, so a friend stays blocked until
        /// RemoveFromRecentGiftList or ClearRecentGifts drops the entry.
        /// </summary>
        public bool CanSendGift(string friendId)
        {
            if (mRecentGifts != null && mRecentGifts.ContainsKey(friendId))
            { //means the given friend already has a scheduled gift.
                return false;
            }
            return true;
        }

        public void AddToRecentGifts(string friendId)
        {
            // If mRecentGifts is null, nothing is recorded and every friend stays giftable.
            if (mRecentGifts != null && !mRecentGifts.ContainsKey(friendId))
            {
                CGDebug.Log("Adding " + friendId + " to recent gift list", CGDebug.Mask.Facebook);
                // GiftWaitTime is in minutes. With the default of 1440, a gift sent at Unix time
                // 1000000 stores 1086400 as the next allowed time in seconds.
                int giftWaitTime = GameDataConfig.GetInt("GiftWaitTime", 24 * 60); // by default in minutes 
                long nextGiftTime = (long)(DateTime.UtcNow.AddMinutes(giftWaitTime) - new DateTime(1970, 1, 1)).TotalSeconds;
                // An existing entry is never overwritten, so a repeated call keeps the earlier
                // next-gift time.
                mRecentGifts.Add(friendId, nextGiftTime);
            }
            else
            {
                CGDebug.LogWarning("Failed to add " + friendId + " to recent gift list " + (mRecentGifts == null ? "mRecentGifts is null" : "Key is already present."), CGDebug.Mask.Facebook);
            }
        }

        public long GetTimeRemainingForNextGift(string friendId)
        {
            if (mRecentGifts != null && mRecentGifts.ContainsKey(friendId))
            {
                // Example: a stored value of 1086400 with the current time at 1080000 gives 6400
                // seconds. The value goes below zero once the stored time has passed.
                return (mRecentGifts[friendId] - TimeUtilities.GetEpochTime()); // returns time in seconds
            }
            CGDebug.Log("Could not find " + friendId + " in recent gift list : " + (mRecentGifts == null ? "mRecentGifts is null" : "Key is NOT present."), CGDebug.Mask.Facebook);
            return -1;
        }

        public bool RemoveFromRecentGiftList(string friendId)
        {
            if (mRecentGifts != null && mRecentGifts.ContainsKey(friendId))
            {
                mRecentGifts.Remove(friendId);
                return true;
            }
            return false;
        }

        public void ClearRecentGifts()
        {
            if (mRecentGifts != null)
            {
                mRecentGifts.Clear();
            }
            Debug.Log("Cleared all recent gifts");
        }

        public void ReadRequest()
        {
            FB.API("me/apprequests", HttpMethod.GET, OnReadFBRequestCallback);
        }

        /// <summary>
        /// Consumes the caller's list. The head item gets a DELETE, is dropped from mRequestList
        /// and is removed, so the list passed in is empty afterwards. OnDeleteFinishedRequest fires
        /// once per server reply.
        /// </summary>
        public void DeleteRequests(List<Request> requests)
        {
            while (requests.Count != 0)
            {
                FB.API(requests[0].ID, HttpMethod.DELETE, OnDeleteRequestCallback);
                mRequestList.Remove(requests[0]);
                requests.RemoveAt(0);
            }
        }

        /// <summary>
        /// The local list is updated before the DELETE is sent, so the request is absent from
        /// pRequestList even if the delete later fails, until the next ReadRequest.
        /// </summary>
        public void DeleteRequest(Request request)
        {
            if (request != null)
            {
                mRequestList.Remove(request);
                FB.API(request.ID, HttpMethod.DELETE, OnDeleteRequestCallback);
            }
        }

        /// <summary>
        /// Sends one DELETE per cached request, then clears the cache at once without waiting for
        /// the replies.
        /// </summary>
        public void DeleteAllRequests()
        {
            foreach (var request in mRequestList)
            {
                FB.API(request.ID, HttpMethod.DELETE, OnDeleteRequestCallback);
            }
            mRequestList.Clear();
        }

        /// <summary>
        /// Uses the same config keys and defaults as ShareLink. OnAppInvite handles the result and
        /// raises OnSendAppInvites.
        /// </summary>
        public void SendAppInviteToFriends()
        {
            string shareUrlKey = "FBShareUrl";
            string shareUrl = GameDataConfig.GetString(shareUrlKey, "http://www.studio.example");
            string shareIcon = GameDataConfig.GetString("FBShareIcon", "https://cdn.studio.example/SoccerHeroes/FBIcons/SoccerHeroes_1200x630.jpg");
            CGDebug.Log("shareIcon : " + shareIcon, CGDebug.Mask.Facebook);
            CGDebug.Log("shareURl : " + shareUrl, CGDebug.Mask.Facebook);
            FB.Mobile.AppInvite(new Uri(shareUrl), new Uri(shareIcon), OnAppInvite);
        }

        public void InviteFriends(List<User> recipients)
        {
            List<string> list = new List<string>();
            foreach (var rec in recipients)
            {
                list.Add(rec.ID);
            }
            // 400 is passed as the SDK's maximum-recipients argument. OnInviteFriendCallback
            // records tempList, which is assigned just below, as invited.
            FB.AppRequest(Localization.Get("fb_app_invite_desc"), list.ToArray(), null, null, 400, "IF", Localization.Get("invite_friends"), OnInviteFriendCallback);

            tempList = new List<User>();
            tempList.AddRange(recipients);

            // In the editor the recipients are also recorded at once; a success callback records
            // them again with a newer time.
            if (PlatformUtilities.IsEditor())
                AddToInvitedFriendList(recipients);
        }

        public void GetInvitableFriends()
        {
            // Runs the invitable-friends query directly when logged in, otherwise after a
            // successful login.
            makeCallWithReadPermission(getInvitableFriends);
        }

        /// <summary>
        /// This a callback that is called when the deep link is called.
        /// Using it during first time app invite (i.e playing the app for the first time) will cause the user to
        /// be logged into facebook which is not desirable.
        /// </summary>
        public static void GetAppLink()
        {
            FB.GetAppLink(OnGetAppLink);
        }

        /// <summary>
        /// Searches game friends first, then the current user. It returns null for any other id,
        /// including non-game friends.
        /// </summary>
        public string GetFBNameByID(string fbID)
        {
            if (mGameFriends != null)
            {
                User user = mGameFriends.Find(e => e.ID == fbID);
                if (user != null)
                {
                    return user.FirstName;
                }
            }
            if (mCurrentUser != null && mCurrentUser.ID == fbID)
            {
                return mCurrentUser.FirstName;
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetFBNameByID, but joins the first and last name with a space.
        /// </summary>
        public string GetFBFullNameByID(string fbID)
        {
            if (mGameFriends != null)
            {
                User user = mGameFriends.Find(e => e.ID == fbID);
                if (user != null)
                {
                    return user.FirstName + " " + user.LastName;
                }
            }
            if (mCurrentUser != null && mCurrentUser.ID == fbID)
            {
                return mCurrentUser.FirstName + " " + mCurrentUser.LastName;
            }
            return null;
        }

        #endregion


        // =============================================================================================
        #region Private Methods

        private void Init()
        {
            CGDebug.Log("FB init called. FB Is logged In : " + FB.IsLoggedIn, CGDebug.Mask.Facebook);
        }

        /// <summary>
        /// Only unsubscribes; no config value is read here.
        /// </summary>
        private void OnGameDataConfigReady()
        {
            GameDataConfig.OnReady -= OnGameDataConfigReady;
        }

        /// <summary>
        /// A cancel counts as neither an error nor a success. Only an error shows the failure popup
        /// and applies the unlink rule.
        /// </summary>
        private void OnAppInvite(IAppInviteResult result)
        {
            var success = false;
            if (result.Cancelled)
            {
                CGDebug.LogWarning("OnAppInvite was Cancelled", CGDebug.Mask.Facebook);
            }
            else if (!string.IsNullOrEmpty(result.Error))
            {
                CGDebug.LogError("OnAppInvite Error : " + result.Error, CGDebug.Mask.Facebook);
                GuiManager.Instance.popupPanel.ShowPanel("invite_friends_failed", false);
                UnLinkFBAccount(result.Error);
            }
            else
            {
                CGDebug.Log("OnAppInvite Result : " + result.RawResult, CGDebug.Mask.Facebook);
                Debug.LogError("OnAppInvite Result : " + result.RawResult);
                success = true;
            }

            if (OnSendAppInvites != null)
            {
                OnSendAppInvites(success);
            }
        }

        /// <summary>
        /// Checks the error before the cancel flag. On success, every recipient in tempList is
        /// recorded with the current time, and the count is reported through OnInviteFriend.
        /// </summary>
        private void OnInviteFriendCallback(IResult result)
        {
            var success = false;
            int inviteCount = 0;
            if (!string.IsNullOrEmpty(result.Error))
            {
                CGDebug.LogError("OnInviteCallback Failed, error: " + result.Error, CGDebug.Mask.Facebook);
                GuiManager.Instance.popupPanel.ShowPanel(result.Error, false);
                UnLinkFBAccount(result.Error);
            }
            else if (result.Cancelled)
            {
                CGDebug.Log("OnInviteCallback : Invite cancelled " + result.Error, CGDebug.Mask.Facebook);
            }
            else
            {
                CGDebug.Log("OnInviteCallback result: " + result.RawResult, CGDebug.Mask.Facebook);
                try
                {
                    // A null tempList makes the loop inside throw; the catch turns that into a
                    // popup and leaves success false.
                    AddToInvitedFriendList(tempList);
                    inviteCount = tempList.Count;


                    success = true;
                }
                catch (Exception e)
                {
                    GuiManager.Instance.popupPanel.ShowPanel(e.Message, false);
                }
            }
            // Cleared on every outcome, so a later callback cannot reuse these recipients.
            tempList = null;

            if (OnInviteFriend != null)
            {
                OnInviteFriend(success, inviteCount);
            }
        }

        private void OnGetCurrencyInfo(IGraphResult result)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                CGDebug.LogError("An error occured while reading currency info: " + result.Error, CGDebug.Mask.None);
                return;
            }

            CGDebug.Log("Currency Info : " + result.RawResult, CGDebug.Mask.Facebook);
            // Only the inner currency object is kept, since that is where the helpers look for
            // user_currency and usd_exchange_inverse.
            mCurrencyInfo = result.RawResult.FromJson<Dictionary<string, object>>();
            mCurrencyInfo = (Dictionary<string, object>)mCurrencyInfo["currency"];
        }

        /// <summary>
        /// To be used before any call that requires a read permission.
        /// It checks if the friend is logged in and has the required permissions for the call. 
        /// If he doesn't, we ask for the permission and then try the call again if the permission is granted.
        /// </summary>
        /// <param name="call"></param>
        private void makeCallWithReadPermission(Action call)
        {
            // When not logged in, the call is made once after a successful login; a failed or
            // cancelled login drops it.
            if (pIsLoggedIn)
            {
                call();
            }
            else
            {
                // Declared before it is assigned so the lambda can refer to itself and unsubscribe
                // on its first raise, whatever the status.
                Action<bool> onLogin = null;
                onLogin = status =>
                {
                    OnLogin -= onLogin;
                    if (status)
                    {
                        call();
                    }
                };
                Login(onLogin);
            }
        }

        private void getInvitableFriends()
        {
            // OnGetInvitableFriendsCallback handles the result and rebuilds the invitable and
            // non-game lists.
            FB.API("me/invitable_friends?limit=1000", HttpMethod.GET, OnGetInvitableFriendsCallback);
        }

        private void OnGetInvitableFriendsCallback(IGraphResult result)
        {
            var success = false;

            if (result == null)
            {
                CGDebug.LogWarning("OnGetInvitableFriendsCallback : Null Response.", CGDebug.Mask.Facebook);
            }
            else if (!string.IsNullOrEmpty(result.Error))
            {
                CGDebug.LogError("OnGetInvitableFriendsCallback : Error, Error Respone : " + result.Error, CGDebug.Mask.Facebook);
                UnLinkFBAccount(result.Error);
            }
            else if (result.Cancelled)
            {
                CGDebug.LogError("OnGetInvitableFriendsCallback : Cancelled, Cancelled Respone : " + result.RawResult, CGDebug.Mask.Facebook);
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                {
                    CGDebug.Log("OnGetInvitableFriendsCallback : Success, Success Respone : " + result.RawResult, CGDebug.Mask.Facebook);
                    // Both lists are cleared only on a non-empty reply; null, error, cancelled and
                    // empty replies keep the previous contents.
                    mInvitableFriends.Clear();
                    mNonGameFriends.Clear();
                    success = true;
                    var dict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
                    var data = dict["data"] as List<object>;

                    foreach (var enu in data)
                    {
                        var content = (Dictionary<string, object>)enu;
                        var user = new User();
                        user.ID = TryReadValue(content, "id");
                        user.EMail = string.Empty;
                        // The full name goes into FirstName and LastName is not set, so the sort
                        // below orders by full name.
                        user.FirstName = TryReadValue(content, "name");
                        object picture;
                        // The picture URL sits at picture.data.url; a missing level leaves
                        // UrlToPicture unset.
                        bool success2 = content.TryGetValue("picture", out picture);
                        if (success2 && picture != null)
                        {
                            Dictionary<string, object> pictureData = (Dictionary<string, object>)picture;
                            success2 = pictureData.TryGetValue("data", out picture);
                            if (success2 && picture != null)
                            {
                                Dictionary<string, object> urlData = (Dictionary<string, object>)picture;
                                user.UrlToPicture = TryReadValue(urlData, "url");
                            }
                        }

                        mInvitableFriends.Add(user);
                        mNonGameFriends.Add(user);
                    }

                    // Runs before sorting and needs UrlToPicture on each user, because
                    // ExtractUniqueID reads it.
                    RemoveRecentlyInvitedFriends();
                    mInvitableFriends.Sort((fb1, fb2) =>
                    {
                        return fb1.FirstName.CompareTo(fb2.FirstName);
                    });
                    CGDebug.Log("OnGetInvitableFriendsCallback : Total " + mInvitableFriends.Count + " invitable friends.", CGDebug.Mask.Facebook);
                }
            }
            else
            {
                CGDebug.LogWarning("OnGetInvitableFriendsCallback : Empty Response", CGDebug.Mask.Facebook);
            }
            if (OnGetInvitableFriends != null)
            {
                OnGetInvitableFriends(success);
            }
        }

        /// <summary>
        /// Returns the text between the p50x50 marker and .jpg, skipping the six-character marker
        /// plus one more character. Example: for "p50x50/abc.jpg", start+7 lands on 'a' and the
        /// length 10-0-7 gives "abc".
        /// </summary>
        private string ExtractUniqueID(string pictureURL)
        {
            int start = pictureURL.IndexOf("p50x50");
            int end = pictureURL.IndexOf(".jpg");
            return pictureURL.Substring(start + 7, end - start - 7);
        }

        private void RemoveRecentlyInvitedFriends()
        {
            if (PlayerPrefs.HasKey(mRecentInvitedFriendsKey))
            {
                string dataString = PlayerPrefs.GetString(mRecentInvitedFriendsKey);
                var friendInviteInfo = dataString.FromJson<Dictionary<string, object>>();

                // An unreadable stored value leaves the list unfiltered and the stored value
                // untouched.
                if (friendInviteInfo == null) return;

                DateTime utcNow = TimeZoneInfo.ConvertTimeToUtc(DateTime.Now);
                DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                TimeSpan temepSpan = utcNow.Subtract(epochStart);
                // Seconds since the Unix epoch as an int. The default wait of 86400 is in seconds
                // here, unlike GiftWaitTime, which is in minutes.
                int currentEpochTime = Convert.ToInt32(temepSpan.TotalSeconds);

                int waitTime = GameDataConfig.GetInt("InviteFriendWaitTime", 24 * 60 * 60);
                // Example with a wait of 86400: a friend invited 3600 seconds ago is dropped. A
                // friend invited 90000 seconds ago stays and the entry is deleted. A difference of
                // zero or less also deletes the entry.
                mInvitableFriends.RemoveAll((user) =>
                {
                    long epochTimeDifference = 0;
                    string uniqueID = ExtractUniqueID(user.UrlToPicture);
                    if (friendInviteInfo.ContainsKey(uniqueID))
                    {
                        epochTimeDifference = currentEpochTime - (int)friendInviteInfo[uniqueID];
                        if (epochTimeDifference > 0 && epochTimeDifference < waitTime)
                        {
                            CGDebug.Log("Skipping : " + user.FirstName, CGDebug.Mask.Facebook);
                            return true;
                        }
                        else
                        {
                            friendInviteInfo.Remove(uniqueID);
                        }
                    }
                    return false;
                });
                // Written back after filtering, so expired entries do not build up.
                PlayerPrefs.SetString(mRecentInvitedFriendsKey, friendInviteInfo.ToJson());
            }
        }

        /// <summary>
        /// Loads the stored map, or starts an empty one, and sets the entry of every given user to
        /// the current time, replacing any earlier time.
        /// </summary>
        private void AddToInvitedFriendList(List<User> fbUsers)
        {
            Dictionary<string, object> friendInviteInfo = null;
            if (PlayerPrefs.HasKey(mRecentInvitedFriendsKey))
            {
                string dataString = PlayerPrefs.GetString(mRecentInvitedFriendsKey);
                friendInviteInfo = dataString.FromJson<Dictionary<string, object>>();
            }
            if (friendInviteInfo == null)
            {
                friendInviteInfo = new Dictionary<string, object>();
            }

            DateTime utcNow = TimeZoneInfo.ConvertTimeToUtc(DateTime.Now);
            DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan temepSpan = utcNow.Subtract(epochStart);
            int currentEpochTime = Convert.ToInt32(temepSpan.TotalSeconds);
            foreach (var user in fbUsers)
            {
                string uniqueID = ExtractUniqueID(user.UrlToPicture);
                if (friendInviteInfo.ContainsKey(uniqueID))
                {
                    friendInviteInfo[uniqueID] = currentEpochTime;
                }
                else
                {
                    friendInviteInfo.Add(uniqueID, currentEpochTime);
                }
            }
            PlayerPrefs.SetString(mRecentInvitedFriendsKey, friendInviteInfo.ToJson());
        }

        /// <summary>
        /// Static because GetAppLink is static. It only logs, except on error, where it goes
        /// through Instance to apply the unlink rule.
        /// </summary>
        private static void OnGetAppLink(IAppLinkResult result)
        {
            if (result == null)
            {
                CGDebug.LogWarning("Null Response\n", CGDebug.Mask.Facebook);
                return;
            }

            if (!string.IsNullOrEmpty(result.Error))
            {
                CGDebug.LogError("Error, Error Respone : " + result.Error, CGDebug.Mask.Facebook);
                Instance.UnLinkFBAccount(result.Error);
            }
            else if (result.Cancelled)
            {
                CGDebug.LogError("Cancelled, Cancelled Respone : " + result.RawResult, CGDebug.Mask.Facebook);
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                CGDebug.Log("Success Respone : " + result.RawResult + ", URL : " + result.Url, CGDebug.Mask.Facebook);
            }
            else
            {
                CGDebug.LogWarning("Empty Response", CGDebug.Mask.Facebook);
            }
        }

        /// <summary>
        /// Logs the outcome only; other event kinds are ignored.
        /// </summary>
        private void OnSendGiftsEvent(WebServiceEvent inEvent, string inData, object inUserData)
        {
            if (inEvent == WebServiceEvent.COMPLETE)
            {
                CGDebug.Log("OnSendGiftsEvent : Sent gifts", CGDebug.Mask.Facebook);
            }

            else if (inEvent == WebServiceEvent.ERROR)
            {
                CGDebug.LogError("OnSendGiftsEvent: Error Sending gifts", CGDebug.Mask.Facebook);
            }
        }

        /// <summary>
        /// Shows a failure popup on error, nothing on cancel, and a success popup otherwise.
        /// </summary>
        private void HandleRequestGiftResult(IResult result)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                CGDebug.LogError("handleRequestGiftResult" + result.Error, CGDebug.Mask.Facebook);
                GuiManager.Instance.popupPanel.ShowPanel("gifts_request_failed", false);
                UnLinkFBAccount(result.Error);
                return;
            }

            if (result.Cancelled)
            {
                return;
            }


            GuiManager.Instance.popupPanel.ShowPanel("gifts_requested", false);
        }

        /// <summary>
        /// Shows the share-failed popup for null, error and empty replies but not for a cancel.
        /// OnShare gets true only for a non-empty reply.
        /// </summary>
        private void HandleResult(IResult result)
        {
            var success = false;
            if (result == null)
            {
                CGDebug.LogWarning("Null Response\n", CGDebug.Mask.Facebook);
                GuiManager.Instance.popupPanel.ShowPanel(Localization.Get("fb_share_failed"), false);
            }
            else if (!string.IsNullOrEmpty(result.Error))
            {
                CGDebug.LogError("Error, Error Respone : " + result.Error, CGDebug.Mask.Facebook);
                GuiManager.Instance.popupPanel.ShowPanel(Localization.Get("fb_share_failed"), false);
                UnLinkFBAccount(result.Error);
            }
            else if (result.Cancelled)
            {
                CGDebug.LogError("Cancelled, Cancelled Respone : " + result.RawResult, CGDebug.Mask.Facebook);
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                CGDebug.Log("Success, Success Respone : " + result.RawResult, CGDebug.Mask.Facebook);
                success = true;
            }
            else
            {
                CGDebug.LogWarning("Empty Response", CGDebug.Mask.Facebook);
                GuiManager.Instance.popupPanel.ShowPanel(Localization.Get("fb_share_failed"), false);
            }

            if (OnShare != null)
            {
                OnShare(success);
            }
        }

        private void OnLoginCallback(ILoginResult result)
        {
            // Stored before any branch, so pLoginCancelled reflects this attempt even on error.
            mLoginCancelled = result.Cancelled;

            if (!string.IsNullOrEmpty(result.Error))
            {
                UiLoadingCursor.Show(false);
                CGDebug.LogError("OnLoginCallback Failed, error: " + result.Error, CGDebug.Mask.Facebook);
                // GuiManager is checked here because a login error can arrive when no popup panel
                // exists.
                if (Singleton<GuiManager>.HasInstance() && Singleton<GuiManager>.Instance.popupPanel != null)
                {
                    Singleton<GuiManager>.Instance.popupPanel.ShowPanel(result.Error, false);
                }
                UnLinkFBAccount(result.Error);
                string error = "Error while logging in : " + result.Error;
                // Quit is requested, then the error is logged and OnLogin(false) is raised in the
                // same call.
                Application.Quit();
                Debug.LogError(error);
                if (OnLogin != null)
                {
                    OnLogin(false);
                }
                return;
            }

            CGDebug.Log("OnLoginCallback succeeded : " + result.RawResult, CGDebug.Mask.Facebook);
            if (FB.IsLoggedIn)
            {
                // The web-service connect is started, and OnLoginToFBComplete then starts the
                // other fetches without waiting for it. OnLogin(true) waits for the connect reply.
                WSFacebook.FBConnect(OnFBConnect, AccessToken.CurrentAccessToken.TokenString, UserData.LoadLocalJson());
                OnLoginToFBComplete();
            }
            else
            {
                // No popup is shown when the user cancelled; OnLogin(false) is raised either way.
                if (!mLoginCancelled)
                {
                    if (Singleton<GuiManager>.Instance != null)
                    {
                        UiLoadingCursor.Show(false);
                        GuiManager.Instance.popupPanel.ShowPanel("facebook_login_failed", false);
                    }
                }
                if (OnLogin != null)
                {
                    OnLogin(false);
                }
                return;
            }
        }

        /// <summary>
        /// Needs a current access token, since FBID is taken from it. It then starts the profile,
        /// request, picture and currency fetches.
        /// </summary>
        public void OnLoginToFBComplete()
        {
            UserData.pInstance.FBID = AccessToken.CurrentAccessToken.UserId;
            GetUserData(null);
            ReadRequest();
            UtBehaviour.pInstance.StartCoroutine(UserData.TakePlayerPic(true));
            Instance.GetCurrencyInfo();
        }

        private void OnFBConnect(WebServiceEvent inEvent, string inData, object inUserData)
        {
            if (inEvent == WebServiceEvent.COMPLETE)
            {
                // Drops the first and last character of the reply before saving, e.g. "[payload]"
                // becomes "payload"; an empty reply makes Remove throw.
                string dataString = inData.Remove(0, 1);
                dataString = dataString.Remove(dataString.Length - 1, 1);
                UserData.SetSaveData(dataString);
                // SyncData reloads game data from the saved reply before OnLogin(true) is raised,
                // so login listeners see refreshed state.
                SyncData();
                if (OnLogin != null)
                {
                    OnLogin(true);
                }
            }
            else if (inEvent == WebServiceEvent.ERROR)
            {
                CGDebug.LogError("OnFBConnect : Error : " + inData, CGDebug.Mask.Facebook);
                UiLoadingCursor.Show(false);
                if (OnLogin != null)
                {
                    OnLogin(false);
                }
            }
        }

        /// <summary>
        /// Adds inCallback to OnSync, where it stays after use. It then refreshes the profile and
        /// requests and sends the local save through WSFacebook.FBSync.
        /// </summary>
        public void OnFBConnect(Action<bool> inCallback)
        {
            if (inCallback != null)
            {
                OnSync += inCallback;
            }
            GetUserData(null);
            ReadRequest();
            // OnFBSync stores the reply as it is, without the character trimming done on the
            // connect path.
            WSFacebook.FBSync(OnFBSync, UserData.LoadLocalJson());
        }

        /// <summary>
        /// The database is set before Data and the user data are re-initialised, then the visible
        /// UI is refreshed. Match slots are re-initialised with their list index.
        /// </summary>
        private void SyncData()
        {
            PlayerIOManager.Instance.SetDatabase();
            Data.Instance.Init();
            PlayerIOManager.UserData.RefreshPickedGender();
            PlayerIOManager.UserData.RefreshData();

            if (GuiSingleton<UiBagSlots>.HasInstance())
                GuiSingleton<UiBagSlots>.Instance.RefreshSlots();

            if (CareerMapPanel.matchList != null && CareerMapPanel.matchList.Count > 0)
            {
                for (int i = 0; i < CareerMapPanel.matchList.Count; i++)
                {
                    MatchSlot matchSlot = CareerMapPanel.matchList[i];
                    matchSlot.InitWithData(i);
                }
            }
        }

        private void OnFBSync(WebServiceEvent inEvent, string inData, object inUserData)
        {
            bool bDone = false;
            bool success = false;
            // Only COMPLETE and ERROR end the sync. Any other event kind leaves bDone false, and
            // OnSync is not raised.
            if (inEvent == WebServiceEvent.COMPLETE)
            {
                CGDebug.Log("OnFBSync : Success : " + inData, CGDebug.Mask.Facebook);
                UiLoadingCursor.Show(false);
                UserData.SetSaveData(inData);
                PlayerIOManager.Instance.SetDatabase();
                Data.Instance.Init();
                PlayerIOManager.UserData.RefreshPickedGender();
                PlayerIOManager.UserData.RefreshData();
                // Also reloads the saved gates and takes the player picture, which SyncData on the
                // connect path does not do.
                StageManager.Instance.LoadSavedGates();

                bDone = true;
                success = true;
                UtBehaviour.pInstance.StartCoroutine(UserData.TakePlayerPic(true));
            }
            else if (inEvent == WebServiceEvent.ERROR)
            {
                CGDebug.LogError("OnFBSync : Error : " + inData, CGDebug.Mask.Facebook);
                bDone = true;
            }

            if (bDone)
            {
                UiLoadingCursor.Show(false);
                if (OnSync != null)
                {
                    OnSync(success);
                }
            }
        }

        private void OnGetUserCallback(IGraphResult result)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                CGDebug.LogError("OnGetUser error: " + result.Error, CGDebug.Mask.Facebook);
                GuiManager.Instance.popupPanel.ShowPanel(result.Error, false);
                UnLinkFBAccount(result.Error);
                return;
            }

            CGDebug.Log("OnGetUser result: " + result.RawResult, CGDebug.Mask.Facebook);
            // mCurrentUser is replaced before parsing, so a failure inside the try leaves a partly
            // filled user that is still passed to OnGetUserData.
            var dict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
            mCurrentUser = new User();


            try
            {
                mCurrentUser.ID = TryReadValue(dict, "id");
                mCurrentUser.EMail = TryReadValue(dict, "email");
                mCurrentUser.FirstName = TryReadValue(dict, "first_name");
                mCurrentUser.LastName = TryReadValue(dict, "last_name");
                mCurrentUser.Gender = TryReadValue(dict, "gender");
                string birthDay = TryReadValue(dict, "birthday");
                // Takes the first four-character part as the year, e.g. 07/15/1990 gives 1990. A
                // birthday without such a part leaves YearOfBirth unchanged.
                if (birthDay != null && birthDay.Length > 0)
                {
                    var splits = birthDay.Split('/');
                    foreach (var split in splits)
                    {
                        if (split.Length == 4)
                        {
                            mCurrentUser.YearOfBirth = Convert.ToInt32(split);
                            break;
                        }
                    }
                }

                // Only the large picture has a handler, which stores the texture on mCurrentUser;
                // the normal size is loaded without a callback.
                ResourceManager.LoadURL(UIProfilePictureBase.Facebook.GetQuery(mCurrentUser.ID, UIProfilePictureBase.Facebook.PictureType.large), OnFBUserPictureLoaded, ResourceManager.ResourceType.Texture);
                ResourceManager.LoadURL(UIProfilePictureBase.Facebook.GetQuery(mCurrentUser.ID, UIProfilePictureBase.Facebook.PictureType.normal), null, ResourceManager.ResourceType.Texture);
                CGDebug.Log(mCurrentUser.ToString(), CGDebug.Mask.Facebook);
            }

            catch (Exception e)
            {
                GuiManager.Instance.popupPanel.ShowPanel(e.Message, false);
            }

            if (OnGetUserData != null)
            {
                OnGetUserData(mCurrentUser);
            }

            // Both friend lists are refreshed after each successful profile reply, even when
            // parsing above failed.
            GetFriends(null);
            GetInvitableFriends();
        }

        private void OnFBUserPictureLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
        {
            if (inEvent == ResourceEvent.COMPLETE)
            {
                // Writes to whatever mCurrentUser is when the load completes. Other outcomes are
                // ignored and raise no event.
                mCurrentUser.Picture = inObject as Texture;
                if (OnUserPictureLoaded != null)
                {
                    OnUserPictureLoaded(mCurrentUser.Picture);
                }
            }
        }

        private void OnGetFriendsCallback(IGraphResult result)
        {
            var success = false;
            if (!string.IsNullOrEmpty(result.Error))
            {
                CGDebug.LogError("OnGetFriends Failed! error : " + result.Error, CGDebug.Mask.Facebook);
                GuiManager.Instance.popupPanel.ShowPanel(result.Error, false);
                UnLinkFBAccount(result.Error);
            }
            else if (!result.Cancelled)
            {
                CGDebug.Log("OnGetFriends result: " + result.RawResult, CGDebug.Mask.Facebook);
                // A new list replaces the old one. On a parse error it stays partly filled and
                // success stays false.
                mGameFriends = new List<User>();

                try
                {
                    var dict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
                    var data = dict["data"] as List<object>;
                    foreach (var enu in data)
                    {
                        var content = (Dictionary<string, object>)enu;
                        var user = new User();
                        user.ID = TryReadValue(content, "id");
                        user.EMail = string.Empty;
                        string fullName = TryReadValue(content, "name");
                        if (!string.IsNullOrEmpty(fullName))
                        {
                            // Only the first two words are used, e.g. "Ana Maria Lopez" gives
                            // FirstName Ana and LastName Maria.
                            var nameSplit = fullName.Split(' ');
                            if (nameSplit != null)
                            {
                                if (nameSplit.Length > 0)
                                {
                                    user.FirstName = nameSplit[0];
                                }
                                if (nameSplit.Length > 1)
                                {
                                    user.LastName = nameSplit[1];
                                }
                            }
                        }
                        object picture;
                        bool success2 = content.TryGetValue("picture", out picture);
                        if (success2 && picture != null)
                        {
                            Dictionary<string, object> pictureData = (Dictionary<string, object>)picture;
                            success2 = pictureData.TryGetValue("data", out picture);
                            if (success2 && picture != null)
                            {
                                Dictionary<string, object> urlData = (Dictionary<string, object>)picture;
                                user.UrlToPicture = TryReadValue(urlData, "url");
                            }
                        }

                        mGameFriends.Add(user);
                    }

                    // string.CompareTo is culture-sensitive, so the order follows the current
                    // culture's rules.
                    mGameFriends.Sort((fb1, fb2) =>
                    {
                        return fb1.FirstName.CompareTo(fb2.FirstName);
                    });
                    success = true;
                }
                catch (Exception e)
                {
                    GuiManager.Instance.popupPanel.ShowPanel(e.Message, false);
                }
            }

            if (OnGetFriends != null)
            {
                OnGetFriends(success);
            }
        }

        private void OnReadFBRequestCallback(IGraphResult result)
        {
            var success = false;
            if (!string.IsNullOrEmpty(result.Error))
            {
                CGDebug.LogError("OnReadFBRequest failed!: error: " + result.Error, CGDebug.Mask.Facebook);
                UnLinkFBAccount(result.Error);
            }
            else if (!result.Cancelled)
            {
                CGDebug.Log("OnReadFBRequest result : " + result.RawResult, CGDebug.Mask.Facebook);
                try
                {
                    var dict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
                    object dataJson;
                    // The cached list is cleared only when the reply has a data member, so a reply
                    // without one keeps the previous requests.
                    bool success2 = dict.TryGetValue("data", out dataJson);

                    if (success2 && dataJson != null)
                    {
                        var data = dataJson as List<object>;
                        mRequestList.Clear();
                        foreach (Dictionary<string, object> content in data)
                        {
                            success2 = content.TryGetValue("application", out dataJson);
                            if (success2 && dataJson != null)
                            {
                                Dictionary<string, object> appData = (Dictionary<string, object>)dataJson;
                                // Requests for other apps are skipped, and only requests with a
                                // from object are kept.
                                if (TryReadValue(appData, "id") != FB.AppId) continue;

                                success2 = content.TryGetValue("from", out dataJson);
                                if (success2 && dataJson != null)
                                {
                                    Dictionary<string, object> userData = (Dictionary<string, object>)dataJson;
                                    var request = new Request();
                                    request.ID = TryReadValue(content, "id");
                                    request.fromID = TryReadValue(userData, "id");
                                    request.fromName = TryReadValue(userData, "name");
                                    // isAccepted is true only when the request data equals
                                    // SEND_REQUEST_DATA exactly.
                                    request.isAccepted = TryReadValue(content, "data") == SEND_REQUEST_DATA;
                                    mRequestList.Add(request);
                                    request.message = TryReadValue(content, "message");
                                }
                            }
                        }
                    }
                    success = true;
                }
                catch (Exception e)
                {
                    GuiManager.Instance.popupPanel.ShowPanel(e.Message, false);
                }
            }

            if (OnReadRequests != null)
            {
                OnReadRequests(success);
            }
        }

        private void UnLinkFBAccount(string error)
        {
            // Only error text containing "400" unlinks the account: the SDK logs out and the
            // FB_Linked preference is deleted and saved. Other errors change nothing here.
            if (!string.IsNullOrEmpty(error) && error.Contains("400"))
            {
                FB.LogOut();
                PlayerPrefs.DeleteKey("FB_Linked");
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Result handler for RequestGiftFormFbFriends. It shows a popup and applies the unlink
        /// rule on error, and raises OnSendRequest(true) only on success.
        /// </summary>
        private void OnSendFBRequestCallback(IResult result)
        {
            var success = false;
            if (!string.IsNullOrEmpty(result.Error))
            {
                CGDebug.LogError("OnSendFBRequest failed! Error : " + result.Error, CGDebug.Mask.Facebook);
                GuiManager.Instance.popupPanel.ShowPanel(result.Error, false);
                UnLinkFBAccount(result.Error);
            }
            else if (result.Cancelled)
            {
                CGDebug.Log("OnSendFBRequest cancelled", CGDebug.Mask.Facebook);
            }
            else
            {
                CGDebug.Log("OnSendFBRequest succeedded", CGDebug.Mask.Facebook);
                success = true;
            }
            if (OnSendRequest != null)
            {
                OnSendRequest(success);
            }
        }

        /// <summary>
        /// Runs once per DELETE. A cancel yields false without a popup.
        /// </summary>
        private void OnDeleteRequestCallback(IResult result)
        {
            var success = false;
            if (!string.IsNullOrEmpty(result.Error))
            {
                CGDebug.LogError("OnDeleteRequestCallback failed! Error : " + result.Error, CGDebug.Mask.Facebook);
                GuiManager.Instance.popupPanel.ShowPanel(result.Error, false);
                UnLinkFBAccount(result.Error);
            }
            else if (!result.Cancelled)
            {
                CGDebug.Log("OnDeleteFBRequest succeeded", CGDebug.Mask.Facebook);
                success = true;
            }
            if (OnDeleteFinishedRequest != null)
            {
                OnDeleteFinishedRequest(success);
            }
        }

        /// <summary>
        /// Counts the entries of the reply's to array as the number invited and raises
        /// OnInviteFriends. A parse failure shows a popup and reports 0.
        /// </summary>
        private void OnInviteCallback(IResult result)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                CGDebug.LogError("OnInviteCallback Failed, error: " + result.Error, CGDebug.Mask.Facebook);
                GuiManager.Instance.popupPanel.ShowPanel(result.Error, false);
                UnLinkFBAccount(result.Error);
                return;
            }

            CGDebug.Log("OnInviteCallback result: " + result.RawResult, CGDebug.Mask.Facebook);
            int inviteCount = 0;
            try
            {
                var dict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
                var requestIds = dict["to"] as List<object>;
                inviteCount = requestIds.Count;
            }
            catch (Exception e)
            {
                GuiManager.Instance.popupPanel.ShowPanel(e.Message, false);
            }

            if (OnInviteFriends != null)
            {
                OnInviteFriends(inviteCount);
            }
        }

        /// <summary>
        /// True when no cached request shares the id, meaning the request is not yet in
        /// mRequestList.
        /// </summary>
        private bool ValidateRequest(Request request)
        {
            Request fbRequest = mRequestList.Find(req => req.ID == request.ID);
            return fbRequest == null;
        }

        /// <summary>
        /// Flags every accepted request for deletion and leaves already flagged ones alone.
        /// </summary>
        private void ProcessRequestList()
        {
            foreach (var request in mRequestList)
            {
                if (request.isAccepted && !request.toDelete)
                {
                    request.toDelete = true;
                }
            }
        }

        /// <summary>
        /// Returns string.Empty for both a missing key and a null value, otherwise the value's
        /// ToString, so callers can compare without null checks.
        /// </summary>
        private string TryReadValue(Dictionary<string, object> data, string key)
        {
            string value = string.Empty;
            object valueObj = new object();
            if (data.TryGetValue(key, out (valueObj)))
                value = valueObj != null ? valueObj.ToString() : string.Empty;

            return value;
        }
        #endregion
    }
}
