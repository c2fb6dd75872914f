/*
 * Shows an icon, a tooltip and a seconds countdown while a given player's app is out of focus.
 * Init stores the player and subscribes to its status changes. Each status change, enable and
 * disable recomputes visibility and resets the countdown, which Update then runs down every frame.
 */
using UnityEngine;
using SelneRa.Networking;
using SelneRa.Gameplay;

namespace SelneRa.UI.HUD
{
public class UIHUDPlayerReachabilityIndicator : MonoBehaviour
{
    public CGWidget NotReachableIcon;
    public Anim3D _ConnectionLostTooltip;

    private Player mPlayer;
    /// <summary>
    /// Seconds left before the out-of-focus timeout; zero while the icon is hidden.
    /// </summary>
    private double mReconnectionTimer;

    public void Init(Player player)
    {
        mPlayer = player;
        mPlayer.OnAppStatusChange += OnAppStatusChange;
        UpdateIcon();
    }

    private void Update()
    {
        if(mReconnectionTimer > 0)
        {
            mReconnectionTimer -= Time.deltaTime;
            if(mReconnectionTimer < 0)
            {
                mReconnectionTimer = 0;
            }

            // "{0:00}" rounds to two whole digits, so 17.6 shows as "18".
            NotReachableIcon.SetText(string.Format("{0:00}", mReconnectionTimer), true);
        }
    }

    private void OnDestroy()
    {
        if(mPlayer != null)
        {
            mPlayer.OnAppStatusChange -= OnAppStatusChange;
        }
    }

    private void OnEnable()
    {
        UpdateIcon();
    }

    /// <summary>
    /// Inside OnDisable, enabled is already false, so UpdateIcon hides both objects.
    /// </summary>
    private void OnDisable()
    {
        UpdateIcon();
    }

    void OnAppStatusChange(Player player)
    {
        UpdateIcon();
    }

    void UpdateIcon()
    {
        bool lostConnection = false;
        if (mPlayer != null)
        {
            lostConnection = mPlayer.pAppStatus == Player.AppStatus.OutOfFocus;
        }

        bool show = enabled && lostConnection;
        if(NotReachableIcon != null)
            NotReachableIcon.gameObject.SetActive(show);

        if (_ConnectionLostTooltip != null)
        {
            _ConnectionLostTooltip.gameObject.SetActive(show);
            if (show)
                _ConnectionLostTooltip.PlayDefaultAnim();
        }

        // The countdown is the configured timeout (25 by default) minus the room time since the
        // player lost focus: 7 seconds out of focus gives 18. mPlayer is read only when show is
        // true, which needs a non-null player.
        mReconnectionTimer = show ? GameDataConfig.GetFloat("OutOfFocusTimeOut", 25f) - (CGMultiplayerManager.pRoomTime - mPlayer.pLastOutOfFocus).TotalSeconds : 0;
    }
}
}
