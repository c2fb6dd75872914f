/*
 * Trigger that offers a free spin at most once per session, from the second session on. It needs
 * the main menu to exist with its mode changed in this session, no reward or mini-game popup
 * showing, and a free spin out of cooldown. Show checks again, then a coroutine waits for the menu
 * and one second before opening the spinner.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SelneRa.UI;
using SelneRa.Spinner.XML;

namespace SelneRa.Trigger
{
    public class UserNotifyFreeSpin : UserNotify
    {
        /// <summary>
        /// Starts at -1 so the first eligible session never matches it. Show stores the session
        /// count to block a repeat.
        /// </summary>
        int mPreviousSessionCount = -1;
        public override bool IsDone ()
        {
            return UISpinController.pIsDone;
        }

        public override bool CanShow ()
        {
            return UISpinController.IsReady &&
                   SpinManager.pIsReady &&
                   SpinManager.GetAvailableFreeSpin() != null &&
                   !RewardPopupPanel.pIsPopupShown &&
                   SpinManager.pIsSpinAvailable &&
                   mPreviousSessionCount != UserData.pInstance.SessionCount &&
                   UserData.pInstance.SessionCount > 1 &&
                   GuiSingleton<UiMainMenu>.Instance != null &&
                   GuiSingleton<UiMainMenu>.Instance._ModeChangedInSession &&
                   (GuiSingleton<MiniGamePopup>.Instance == null ||
                   (GuiSingleton<MiniGamePopup>.Instance != null && !GuiSingleton<MiniGamePopup>.Instance.isShown));
        }

        public override void Show()
        {
            base.Show ();
            if (CanShow())
            {
                UiLoadingCursor.Show (true);
                StartCoroutine (WaitAndDoOnReady());
                mPreviousSessionCount = UserData.pInstance.SessionCount;
            }
        }

        IEnumerator WaitAndDoOnReady()
        {
            
            while (GuiSingleton<UiMainMenu>.Instance == null)
            {
                yield return null;
            }
			yield return new WaitForSeconds(1f);
            UiLoadingCursor.Show(false);
            // Fetched again after the wait instead of reusing the earlier check; if no free spin
            // is ready, the spinner stays closed.
            XMLSpinRuleSet.Spin free_spin = SpinManager.GetAvailableFreeSpin ();
            if (free_spin != null)
            {
				
                UISpinController.Show (free_spin, 1);
            }
        }
    }
}
