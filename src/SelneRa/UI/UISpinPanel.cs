/*
 * Spin screen panel driven by the UISpinController on the same object. After a spin update it
 * either ends the flow at once, or shows the won reward, the lever prompt and the reward list,
 * then opens the win popup after a 3.5 second delay. A lever swipe hands control back to the
 * controller's StartSpin, and closing the reward popup reports the spin as done.
 */
using System.Collections;
using System.Collections.Generic;
using SelneRa.Spinner.XML;
using UnityEngine;
using SelneRa.UI.Spinner;

namespace SelneRa.UI
{
    [RequireComponent(typeof(UISpinController))]
    public partial class UISpinPanel : GuiPanel
    {
        public GameObject _SwipeInfoMessage;
        public GameObject _SpinButton;
        public UITweener _LeverUpTweener;
        public UITweener _LeverDownTweener;
        public UnityEngine.UI.Text _Message;

        public UISpinWinItem _SpinWinItem;
        public SpinnerRewardPopUp _SpinnerRewardPopUp;
        public int pDisplayCount { get; private set; }

        public UIInfoPanel _InfoPanel;

        public UISpinController pController { get { return mController; } }
        
        public UISpinWinItem pWinItem { get { return _SpinWinItem; } }
        
        public XMLSpinRuleSet.Spin Spin { get { return mController.Spin; } }

        private UISpinController mController;
        private List<UISpinWinItem> mRewardItems = new List<UISpinWinItem>();
        private bool mShowLocalRewardPopUp = false;

        #region UNITY_STUFF

        private void Awake()
        {
            Debug.Log("<color=cyan>Log: Spin Panel Awake: " + gameObject.name + "</color>");
            // RequireComponent guarantees the controller on this object, so this lookup finds it.
            mController = GetComponent<UISpinController>();
        }
#endregion

#region GUIPANEL
        public override void Show(bool animate = true)
        {
            base.Show(animate);
            _Message.text = Localization.Get("CLICK_HERE_TO_SPIN");
        }   
#endregion
#region IMPLEMENTATION
        /// <summary>
        /// _StartedSpin picks the path. Without a started spin, the flow ends through
        /// OnRewardPopClosed. Otherwise the winnings are shown and the flag is cleared, so the next
        /// update ends the flow.
        /// </summary>
        public void OnUpdateSpin(XMLSpinRuleSet.Spin spin, List<SpinManager.Reward> predefinedWinnings)
        {
            DeactivateLever();
            
            gameObject.SetActive(true);
            _Message.text = Localization.Get("SPIN");

            // Counts the substitute rewards, or 0 when the rule has no Substitute.
            pDisplayCount = spin._Substitute != null ? spin._Substitute.RewardInfos.Count : 0;
            if (!pController._StartedSpin)
            {
                Log("Finished spinning.");
                OnRewardPopClosed();
            }
            else
            {
                DisplaySpin(predefinedWinnings);
                pController._StartedSpin = false;
            }
        }

        /// <summary>
        /// Called by the popup's okay button after the award; reports completion to
        /// UISpinController.
        /// </summary>
        public void OnRewardPopClosed()
        {
            UISpinController.Done();
        }
#endregion

#region EVENTS

        /// <summary>
        /// Fills the info panel from the controller's current rewards before showing it.
        /// </summary>
        void OnShowInfo()
        {
            _InfoPanel.Set (mController.Rewards);
            _InfoPanel.Show ();
        }


        public void OnSwipeLever()
        {
            DeactivateLever();
            mController.StartSpin();
        }

        #endregion

#region UTILITY
        private void SetRandomMessage()
        {
            int msgID = 1;
            string key = ((msgID == 1) ? "START_THE_WHEEL_TAP_SPIN" : "SWIPE_LEVER_TO_START");
            _Message.text = Localization.Get(key);
        }

        private void ActivateLever()
        {
            SetRandomMessage();
            _SpinButton.SetActive(false);
            _SwipeInfoMessage.SetActive(true);
        }

        private void DeactivateLever()
        {
            _Message.text = Localization.Get("SPIN");
            _SpinButton.SetActive(false);
            _SwipeInfoMessage.SetActive(false);
        }

        /// <summary>
        /// rewards[0] is the win: it sets up the win item and the delayed popup, while the full
        /// list goes to the info panel. The list must therefore not be empty.
        /// </summary>
        private void DisplaySpin(List<SpinManager.Reward> rewards)
        {
            pWinItem.Initialise(rewards[0], mController);
            ActivateLever();
            _InfoPanel.Set (rewards);
			StartCoroutine(WaitAndDisplayPopUp(rewards[0]));
        }

		//for delay reward popup
		public IEnumerator WaitAndDisplayPopUp (SpinManager.Reward rewards){
			// A fixed delay before DisplayWin; it does not check IsSpinnerAnimInProgress.
			yield return new WaitForSeconds (3.5f);			
			DisplayWin (rewards);
		}

		//for checking spinner anim in progress
		public bool IsSpinnerAnimInProgress()
		{
			return mController.isSpining;
		}

  #endregion

#region LOGGING
        private void Log(string message)
        {
            CGDebug.Log("Spin Log: " + message);
        }
#endregion
	}

}
