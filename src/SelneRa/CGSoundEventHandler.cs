using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// Sound event handler. Handles UI events and play sounds
	/// </summary>
	public class CGSoundEventHandler : MonoBehaviour
	{
		/// <summary>
		/// AnimatorEvent adds no UI hook; the sound then comes only from an Animator event calling
		/// PlaySound.
		/// </summary>
		public enum EventType
		{
			Toggles_Buttons,
			AnyObjectClick,
			AnimatorEvent,
		}

		/// <summary>
		/// The event we wish to handle sound for
		/// </summary>
		public EventType _EventType = EventType.Toggles_Buttons;

		/// <summary>
		/// Use the UIButton even if a UIToggle is detected on object
		/// </summary>
		public bool _ForceButton = false;

		/// <summary>
		/// The click sound file name
		/// </summary>
		[Header("To play the sound directly from Animator use \"PlaySound\"")]
		public string _ClickSound = "Click_Small";

		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start() 
		{
			if(_EventType == EventType.Toggles_Buttons)
			{
				// see if we got a toggle component
				UIToggle toggle = GetComponent<UIToggle>();
				// A toggle takes priority over a button unless _ForceButton is set.
				if(toggle == null || _ForceButton)
				{
					UIButton button = GetComponent<UIButton>();
					if(button != null)
					{
						EventDelegate.Add(button.onClick, PlaySound);
					}
					else
					{
						CGDebug.LogWarning("Missing UIButton/UIToggle component on object", CGDebug.Mask.None);
					}
				}
				else
				{
					EventDelegate.Add(toggle.onChange, OnPlayValueChanged);
				}
			}
		}
		
		/// <summary>
		/// Upon clicking any collider based object, play the related sound clip
		/// </summary>
		void OnMouseDown()
		{				
			// OnMouseDown needs a collider on this object.
			if (_EventType == EventType.AnyObjectClick)
			{
				// Clicks stay silent while GuiPanel._ExclusiveCount is above zero.
				if (GuiPanel._ExclusiveCount <= 0)
					PlaySound ();
			}
		}	

		/// <summary>
		/// Play event sound
		/// </summary>
		void PlaySound()
		{
			if(AudioController.SoundMuted == false)
			{
				AudioController.PlaySFX(_ClickSound, false);
			}
		}

		/// <summary>
		/// Upon the toggle being switched on, play the sound
		/// </summary>
		void OnPlayValueChanged()
		{
			// UIToggle.current is the toggle raising onChange; the sound plays only when it turns
			// on, not off.
			if(AudioController.SoundMuted == false && UIToggle.current.value == true)
			{
				AudioController.PlaySFX(_ClickSound, false);
			}
		}
	}
}
