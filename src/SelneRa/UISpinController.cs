using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

namespace SelneRa
{
	using Spinner;
	using Spinner.XML;

	namespace UI
	{

		using Spinner;

		/// <summary>
		/// Single instance that queues spin rules and shows one wheel popup at a time, loading a
		/// new panel only when the bundle differs.
		/// </summary>
		public class UISpinController : MonoBehaviour 
		{
			private static UISpinController mInstance;
			public static bool IsReady { get { return mInstance != null; } }

			UISpinPanel mCurrentPanel;

			Queue<XMLSpinRuleSet.Spin> mRuleQueue = new Queue<XMLSpinRuleSet.Spin>();

			/// <summary>
			/// Is Spinner pop up is done
			/// </summary>
			public static bool pIsDone
			{
				// No controller or no panel counts as done, so callers waiting on the spinner are
				// never blocked.
				get 
				{ 
					// Return true by default
					if(mInstance == null ||
						(mInstance != null && mInstance.mCurrentPanel == null))
						return true;

					return !mInstance.mCurrentPanel.isShown; 
				}
			}

			#region Interface

			/// <summary>
			///  Plays the spin which has available rules randomly
			/// </summary>
			public static void Show()
			{
				// Throws if called before Start has set the instance.
				mInstance.ImplShow();
			}

			/// <summary>
			/// Shows the specified spin rule with a count
			/// </summary>
			public static void Show(XMLSpinRuleSet.Spin spin, int count = 1)
			{
				mInstance.ImplShow(spin, count);
			}

			/// <summary>
			/// Shows the specified spins instantly
			/// </summary>
			public static void Show(XMLSpinRuleSet.Spin[] spin)
			{
				Show(spin.ToList());
			}

			/// <summary>
			/// Shows the specified spins instanntly
			/// </summary>
			public static void Show(List<XMLSpinRuleSet.Spin> spin)
			{
				spin.ForEach(x => Show(x, 1));
			}

			/// <summary>
			/// Shows the on show click.
			/// </summary>
			public void OnShowClick()
			{
				Show();
			}
			
			#endregion
			
			#region Props

			/// <summary>
			/// Gets the instance.
			/// </summary>
			public static UISpinController pInstance { get { return mInstance; } }

			public XMLSpinRuleSet.Spin Spin { get; set; }
			public List<SpinManager.Reward> Rewards { get; set; }
			public bool _StartedSpin { get; set; }
			public bool isSpining { get; set; }

			public void StartSpin()
			{
				mInstance.mCurrentPanel.StartWheel();
			}

			public static void Done()
			{
				if (mInstance != null && mInstance.mCurrentPanel != null)
				{
					mInstance.mCurrentPanel.Finish();
				}
			}

			/// <summary>
			/// Gets a value indicating whether this instance is spin pending.
			/// </summary>
			bool IsSpinPending{ get { return mRuleQueue.Count > 0; } }

			#endregion

			#region Implementation

			void Start()
			{
				// A second controller removes only this component and keeps the first one.
				if (mInstance != null)
				{
					Destroy(this); return;
				}

				mInstance = this;
				UISpinPanel.OnClose += OnClose;
				UISpinPanel.OnRewardCollected += OnRewardCollected;
			}

			void OnDestroy()
			{
				UISpinPanel.OnClose -= OnClose;
				UISpinPanel.OnRewardCollected -= OnRewardCollected;
			}

			void OnClose()
			{
				// Closing a popup shows the next queued spin, if any.
				if(IsSpinPending)
				{
					TriggerNextSpin();
				}
			}

			void OnRewardCollected(UISpinPanel panel)
			{
				// After each reward another available spin is looked up and shown.
				Show();
			}

			/// <summary>
			/// Implation of the Show function
			/// </summary>
			void ImplShow()
			{
				var rule = SpinManager.GetAvailableSpin();
				if(rule != null)
				{
					Show(rule, rule.Quantity);
				}
				else
				{
					LogError("All spins are in cool down, cannot show spinner");
				}
			}

			/// <summary>
			/// Adds to queue and triggers the first poup
			/// </summary>
			void ImplShow(XMLSpinRuleSet.Spin rule, int count)
			{
				// The same rule is queued count times, one popup per spin; a count of 0 or less
				// queues nothing.
				for(int i = 0; i< count;i++)
				{
					mRuleQueue.Enqueue(rule);
				}
				
				TriggerNextSpin();
			}

			/// <summary>
			/// Triggers the next spin
			/// </summary>
			void TriggerNextSpin()
			{
				UiLoadingCursor.Show(true);
				// Throws on an empty queue; callers either enqueue first or check IsSpinPending.
				var rule = mRuleQueue.Dequeue();
				// Same bundle reuses the open panel with the new rule instead of reloading.
				var issamePopup = mCurrentPanel != null && mCurrentPanel.Spin.BundlePath == rule.BundlePath;
				
				if (!issamePopup)
				{
					if (mCurrentPanel != null)
					{
						mCurrentPanel.Hide(true);
					}
					
					ResourceManager.Load(
						rule.BundlePath, 
						OnPanelLoaded, 
						ResourceManager.ResourceType.Object, 
						rule,
						true, false
						);
				} 
				else
				{
					UiLoadingCursor.Show(false);
					mCurrentPanel.Initialise(rule);
				}
			}

			/// <summary>
			/// Raises the panel loaded event.
			/// </summary>
			void OnPanelLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inUserData)
			{
				if (inEvent.Equals(ResourceEvent.COMPLETE)) 
				{
					Log(inUrl + " loaded");

					// Do not show the spinner if the tutorial is active or mode unlock pop up is open
					if(!Singleton<TutorialManager>.Instance.IsTutorialActive
						&& !GuiSingleton<UiMainMenu>.Instance._ModeUnlockPopUp.isShown)
					{
						mCurrentPanel = Utilities.Instantiate<UISpinPanel>(inObject, 
						                                                   "Panel - Spinner", 
						                                                   GuiManager.Instance._Root.transform);
						
						mCurrentPanel.Initialise(inUserData as XMLSpinRuleSet.Spin);
						mCurrentPanel.Show(true);
					}
					else
					{
						ResourceManager.Unload(inUrl, false, true);
					}
					UiLoadingCursor.Show(false);
				}
				
				if(inEvent == ResourceEvent.SERVER_REQUEST_FAILED)
				{
					UiLoadingCursor.Show(false);
					// Load failure is treated as fatal; the cursor is hidden first so it does not
					// stay stuck on screen.
					throw new System.IO.FileNotFoundException("UISpinController::FATAL ERROR!!! Failed to load the Gameplay data, " + inUrl);
				}
			}
			
			static void LogError(string message)
			{
				Debug.LogError("UISpinController Log: " + message);
			}
			
			static void Log(string message, CGDebug.Mask mask = CGDebug.Mask.Gameplay)
			{
				CGDebug.Log("UISpinController LOg: " + message, mask, CGDebug.Priority.Low);		
			}
			#endregion
		}
	}
}
