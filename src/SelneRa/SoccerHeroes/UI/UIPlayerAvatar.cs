/*
 * A player avatar whose visibility is driven by an integer animator parameter rather than by
 * deactivating the object. Show keeps the object active, fires the Reset trigger and sets SetState
 * to the in or out state. Update watches the in state and, once its current animation has played
 * through, switches the parameter to idle. The static SetSlot and Hide route through
 * UIMapAvatarController's single player avatar.
 */
using UnityEngine;

namespace SelneRa.SoccerHeroes.UI
{
	public class UIPlayerAvatar : UIMapAvatar
    {
        #region CONSTANTS
        public const string AnimParamKey_SetState = "SetState";
        public int _IdleState = 1;
        public int _InState = 0;
        public int _OutState = 2;
        #endregion


        #region PROPERTIES
        Animator mAnimator;
        protected Animator pAnimator
        {
            get
            {
                if (mAnimator == null)
                    mAnimator = GetComponent<Animator>();

                return mAnimator;
            }
        }

        protected AnimatorStateInfo pCurrentStateInfo
        {
            get
            {
                return pAnimator.GetCurrentAnimatorStateInfo(0);
            }
        }
        #endregion


        void Update()
        {
            if (pAnimator.GetInteger(AnimParamKey_SetState) == _InState)
            {
                // normalizedTime counts plays of the current layer-0 state, so 1.0 means the
                // animation has finished once.
                if (pCurrentStateInfo.normalizedTime >= 1.0f)
                {
                    pAnimator.SetInteger(AnimParamKey_SetState, _IdleState);
                }
            }
        }



		void	ResetAnimatorState()
		{
			pAnimator.SetTrigger( "Reset" );
		}

        void SetAnimatorState( int inState )
        {
            ResetAnimatorState();
            pAnimator.SetInteger(AnimParamKey_SetState, inState);
        }


		//PUBLIC
		public override void Show(bool show)
			{
                gameObject.SetActive( true );
                int setState = show?_InState:_OutState;
                SetAnimatorState( setState );
			}

        public static void SetSlot(MapSlot slot, bool show = true)
        {
	    UIMapAvatarController.SetPlayer(slot, show);
        }

        public static void Hide()
        {
            // Nothing happens when no player avatar has been created yet.
            if ( UIMapAvatarController.pPlayer != null )
            {
                UIMapAvatarController.pPlayer.Show( false );
            }
        }
    }
}
