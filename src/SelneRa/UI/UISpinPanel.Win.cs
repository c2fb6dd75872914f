using System;
using System.Collections.Generic;
using System.Linq;
using SelneRa.Spinner.XML;
using UnityEngine;
using SelneRa.UI.Spinner;

namespace SelneRa.UI
{
	/// <summary>
	/// Wheel side of the spin panel: sets the wheel up for a rule, stamps the cooldown when a spin
	/// starts, shows the win popup when it stops and closes or re-arms the panel when the reward is taken.
	/// </summary>
	public partial class UISpinPanel
	{
		public static event Action OnClose;
		public static event Action<UISpinPanel> OnRewardCollected;

		public WheelController _WheelController;

		private bool mRewardWon;
		private int mInitialiseCount;

		public void Initialise(XMLSpinRuleSet.Spin spin)
		{
			// The panel's own controller removes itself in Start when a scene controller exists;
			// its spin state still lives on that object, so only a missing reference is looked up.
			if ((object)mController == null)
			{
				mController = GetComponent<UISpinController>();
			}
			mInitialiseCount++;
			mRewardWon = false;
			mController.Spin = spin;
			mController._StartedSpin = false;
			mController.isSpining = false;
			mController.Rewards = new List<SpinManager.Reward>();

			if (_WheelController != null)
			{
				_WheelController.SpinStartEvent -= HandleSpinStart;
				_WheelController.SpinStartEvent += HandleSpinStart;
				_WheelController.SpinStopEvent -= HandleSpinStop;
				_WheelController.SpinStopEvent += HandleSpinStop;
				_WheelController.mIsRewarding = false;
				_WheelController.initialise(spin);
				mController.Rewards = _WheelController.pWheelItems.Where(x => x.pCanAward).Select(x => x.pSelectedReward).ToList();
				if (_WheelController._SpinCost != null)
				{
					_WheelController._SpinCost.Set(spin._Cost);
				}
				if (_WheelController._CloseButton != null)
				{
					UIEventListener.Get(_WheelController._CloseButton.gameObject).onClick -= OnCloseClicked;
					UIEventListener.Get(_WheelController._CloseButton.gameObject).onClick += OnCloseClicked;
				}
			}

			if (spin._Cost._Value < 1)
			{
				ActivateLever();
			}
			else
			{
				DeactivateLever();
			}
		}

		private void DisplayWin(SpinManager.Reward reward)
		{
			mRewardWon = true;
			if (_SpinnerRewardPopUp == null)
			{
				SpinManager.Award(reward, Spin._Cost);
				OnRewardPopClosed();
				return;
			}
			_SpinnerRewardPopUp._SpinPanel = this;
			_SpinnerRewardPopUp.Show(true);
			_SpinnerRewardPopUp.ShowRewards(reward);
		}

		internal void StartWheel()
		{
			if (_WheelController != null && _WheelController.IsFree)
			{
				_WheelController.Spin();
			}
		}

		internal void Finish()
		{
			if (_SpinnerRewardPopUp != null && _SpinnerRewardPopUp.isShown)
			{
				_SpinnerRewardPopUp.Hide(true);
			}
			if (_WheelController != null)
			{
				_WheelController.mIsRewarding = false;
			}

			bool won = mRewardWon;
			mRewardWon = false;
			int count = mInitialiseCount;
			if (won && OnRewardCollected != null)
			{
				OnRewardCollected(this);
			}
			// A handler that set the panel up for another spin keeps it open.
			if (count == mInitialiseCount)
			{
				Hide(true);
			}
		}

		protected override void OnHidden()
		{
			bool wasShown = isShown;
			base.OnHidden();
			if (wasShown && OnClose != null)
			{
				OnClose();
			}
		}

		void HandleSpinStart(XMLSpinRuleSet.Spin spin)
		{
			mController._StartedSpin = true;
			mController.isSpining = true;
			DeactivateLever();
			SpinManager.SetLastSpinnedTime(spin.ID, ServerTime.pCurrentTime.AddMinutes(spin.CoolDownMin));
		}

		void HandleSpinStop(WheelItem item, WheelSector sector)
		{
			mController.isSpining = false;
			if (_WheelController != null)
			{
				_WheelController.mIsRewarding = true;
			}
			OnUpdateSpin(Spin, new List<SpinManager.Reward> { item.pSelectedReward });
		}

		void OnCloseClicked(GameObject go)
		{
			if ((object)mController != null && (mController.isSpining || mRewardWon))
			{
				return;
			}
			Hide(true);
		}
	}
}
