using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// Play an sound on scrollview drag start. Make sure to map the CG sounds
	/// </summary>
	public class CGScrollViewDragSound : MonoBehaviour
	{
		public string _DragSound = "Whoosh_Level_Objective";
		
		UIScrollView mScrollView;
		
		void Start()
		{
			// Needs a UIScrollView on the same object; without one, no drag sound is ever played.
			mScrollView = GetComponent<UIScrollView>();
			if(mScrollView != null)
			{
				mScrollView.onDragStarted += OnPlayDragStartSound;
			}
		}
		
		void OnPlayDragStartSound()
		{
			if(AudioController.SoundMuted == false)
			{
				AudioController.PlaySFX(_DragSound, false);
			}
		}
		
		/// <summary>
		/// Unmap so the scroll view stops calling into this destroyed component.
		/// </summary>
		void OnDestroy()
		{
			if(mScrollView != null)
			{
				mScrollView.onDragStarted -= OnPlayDragStartSound;
			}
		}
	}
}
